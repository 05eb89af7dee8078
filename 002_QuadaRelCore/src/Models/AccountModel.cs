/*
 * Holds an account number with its description and tax account.
 */
namespace QuadaRel.Core.Models
{
    public class AccountModel
    {
        public string Account { get; set; }
        public string Description { get; set; }
        public string TaxAccount { get; set; }
    }
}
