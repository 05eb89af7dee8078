/*
 * Holds one row of the Vereinsflieger export.
 */
namespace QuadaRel.Core.Models
{
    public class VereinsfliegerModel
    {
        public string Datum { get; set; }
        public string Sollkonto { get; set; }
        public string Habenkonto { get; set; }
        public decimal Betrag { get; set; }
        public string Steuerkonto { get; set; }
        public int MwSt { get; set; }
        public string Buchungstext { get; set; }
        /// <summary>
        /// These three have no setter, initializer or constructor here, so they stay null.
        /// </summary>
        public string BelegArt { get; }
        public string BelegNr { get; }
        public string Gebührenbereich { get; }
        /// <summary>
        /// Fixed at "1" for every instance.
        /// </summary>
        public string Ausgabe_auf_Rechnung { get; } = "1";
    }
}
