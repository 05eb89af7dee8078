/*
 * Data holder for an article with its matchcode, description, member and guest selling prices and
 * tax data, filled either property by property or through the full constructor.
 */
namespace QuadaRel.Core.Models
{
    public class ArtikelModel
    {
        public ArtikelModel()
        {

        }
        /// <summary>
        /// The mwst argument becomes TaxId and mwstPercentage becomes MwSt, so the tax id is passed
        /// before the percentage.
        /// </summary>
        public ArtikelModel(ulong itemId,
                            string matchcode,
                            string description,
                            decimal sellingPrice_Members,
                            decimal sellingPrice_Guests,
                            int mwst,
                            int mwstPercentage)
        {
            ArtikelID = itemId;
            Matchcode = matchcode;
            Description = description;
            SellingPrice_Members = sellingPrice_Members;
            SellingPrice_Guests = sellingPrice_Guests;
            TaxId = mwst;
            MwSt = mwstPercentage;
        }

        public ulong ArtikelID { get; set; }
        public string Matchcode { get; set; }
        public string Description { get; set; }
        public decimal SellingPrice_Members { get; set; }
        public decimal SellingPrice_Guests { get; set; }
        public int TaxId { get; set; }
        public int MwSt { get; set; }
    }
}
