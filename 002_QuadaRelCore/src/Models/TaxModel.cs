/*
 * Holds one tax entry: an ID, an integer value and a description.
 */
namespace QuadaRel.Core.Models
{
    public class TaxModel
    {
        public int TaxID { get; set; }
        public int Value { get; set; }
        public string Description { get; set; }
    }
}
