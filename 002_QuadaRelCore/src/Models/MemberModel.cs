namespace QuadaRel.Core.Models
{
    /// <summary>
    /// Mirrors a Member row; the Count values are filled only by the export query.
    /// </summary>
    public class MemberModel
    {
        public ulong MemberID { get; set; }
        public string Matchcode { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public bool ActiveStatus { get; set; }
        public string EMail { get; set; }
        public string VereinsfliegerAcct { get; set; }
        public ulong CountPDFNotExported { get; set; }
        public ulong CountPDFExported { get; set; }
        public ulong CountCSVNotExported { get; set; }
        public ulong CountCSVExported { get; set; }

        /// <summary>
        /// First name, a space, last name, as the bookings query builds Fullname.
        /// </summary>
        public string FullName => Name + " " + LastName;
    }
}
