/*
 * Holds a supplier's id, matchcode, name and free-text comment.
 */
namespace QuadaRel.Core.Models
{
    public class SupplierModel
    {
        public ulong ID { get; set; }
        public string Matchcode { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
    }
}
