namespace QuadaRel.Core.Models
{
    public class ArtikelModel
    {
        public ArtikelModel()
        {

        }
        public ArtikelModel(ulong artikelid,
                            string matchcode,
                            string description,
                            decimal sellingprice_members,
                            decimal sellingprice_guests,
                            int taxId,
                            int mwSt)
        {
            ArtikelID = artikelid;
            Matchcode = matchcode;
            Description = description;
            SellingPrice_Members = sellingprice_members;
            SellingPrice_Guests = sellingprice_guests;
            TaxId = taxId;
            MwSt = mwSt;
        }

        public ulong ArtikelID { get; set; }
        public string Matchcode { get; set; }
        public string Description { get; set; }
        public decimal SellingPrice_Members { get; set; }
        public decimal SellingPrice_Guests { get; set; }
        public int TaxId { get; set; }
        /// <summary>
        /// Tax percent, carried next to TaxId.
        /// </summary>
        public int MwSt { get; set; }
    }
}
