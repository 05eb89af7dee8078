/*
 * Data holder for one booking row: dates, article, member or vendor, accounts, prices, tax,
 * quantity, comment and the time stamps of its CSV and PDF exports. The display strings and the
 * exported flag are computed from the stored values on each read.
 */
using QuadaRel.Core.Services;
using System;

namespace QuadaRel.Core.Models
{
    public class BookingModel
    {
        public BookingModel()
        {
        }

        /// <summary>
        /// Only the transaction id, the two dates, the article with its name and price, and the
        /// booking type are required; every other value defaults to null or zero. The mwst argument
        /// fills MwSt, not TaxId, and exportTime and pdfExportTime fill Export_csv and Export_pdf.
        /// TaxId and CashSettled are never set here.
        /// </summary>
        public BookingModel(ulong transactionId, DateTime? transactionDate, DateTime? documentDate,
            ulong? article, string itemDescription, decimal price_Member, 
            string bookingType, ulong? member = null, string MemberName = null, ulong? vendorId = null, string debitAccount = null, 
            string creditAccount = null, decimal netSinglePrice = 0, decimal netPriceTotal = 0, decimal brutPriceTotal = 0, 
            int mwst = 0, int quantity = 0, string comment = null, string vendorName = null, DateTime? exportTime = null, DateTime? pdfExportTime = null, ulong? relatedB = null)
        {
            TransactionID = transactionId; 
            TransactionDate = transactionDate;
            DocumentDate = documentDate;
            Article = article;
            ArticleName = itemDescription;
            ArticleSalesPrice = price_Member;
            BookingType = bookingType;
            Member = member;
            // The parameter shares the property's name, so this. is needed to assign the property
            // rather than the parameter itself.
            this.MemberName = MemberName;
            Vendor = vendorId;
            VendorName = vendorName;
            DebitAccount = debitAccount;
            CreditAccount = creditAccount;
            NetSinglePrice = netSinglePrice;
            NetPriceTotal = netPriceTotal;
            BrutPriceTotal = brutPriceTotal;
            MwSt = mwst;
            Quantity = quantity;
            Comment = comment;
            Export_csv = exportTime;
            Export_pdf = pdfExportTime;
            RelatedBookingId = relatedB;
        }

        public ulong TransactionID { get; set; }
        public DateTime? TransactionDate { get; set; }
        /// <summary>
        /// Formats TransactionDate as dd.MM.yyyy with two-digit day and month, or returns null when
        /// there is no date; DocumentDateShown works the same way.
        /// </summary>
        public string TransactionDateShown
        {
            get
            {
                if (TransactionDate != null)
                    return TransactionDate?.ToString("dd.MM.yyyy");                                    
                else
                    return null;
            }
        }
        public DateTime? DocumentDate { get; set; }
        public string DocumentDateShown
        {
            get
            {
                if (DocumentDate != null)
                    return DocumentDate?.ToString("dd.MM.yyyy");
                else
                    return null;
            }
        }
        public ulong? Article { get; set; }
        /// <summary>
        /// ArticleName, MemberName, VendorName and MwSt have no setter, so only the full
        /// constructor fills them; the empty constructor leaves them null or zero.
        /// </summary>
        public string ArticleName { get; }
        public decimal ArticleSalesPrice { get; set; }
        public string BookingType { get; set; }
        public Boolean CashSettled { get; set; }
        public ulong? Member { get; set; }
        public string MemberName { get; }
        public ulong? Vendor { get; set; }
        public string VendorName { get; }
        public string DebitAccount { get; set; }
        public string CreditAccount { get; set; }
        public decimal NetSinglePrice { get; set; }
        public decimal NetPriceTotal { get; set; }
        public decimal BrutPriceTotal { get; set; }
        public int TaxId { get; set; }
        public int MwSt { get; }
        public int Quantity { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// True once either the CSV or the PDF export stamp is set.
        /// </summary>
        public bool IsExported {
            get { return Export_csv.HasValue || Export_pdf.HasValue; }
        }
        public DateTime? Export_csv { get; set; }
        public DateTime? Export_pdf { get; set; }        
        public ulong? RelatedBookingId { get; set; }
    }
}
