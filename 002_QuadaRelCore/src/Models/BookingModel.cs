using QuadaRel.Core.Services;
using System;

namespace QuadaRel.Core.Models
{
    public class BookingModel
    {
        public BookingModel()
        {
        }

        public BookingModel(ulong transactionID, DateTime? transactionDate, DateTime? documentDate,
            ulong? article, string artikelName, decimal articleSalesPrice, 
            string bookingType, ulong? member, string memberName, ulong? vendor, string debitAccount, 
            string creditAccount, decimal netSinglePrice, decimal netPriceTotal, decimal brutPriceTotal, 
            int mwSt, int quantity, string comment, string vendorName, DateTime? export_csv, DateTime? export_pdf, ulong? relatedBookingId)
        {
            TransactionID = transactionID; 
            TransactionDate = transactionDate;
            DocumentDate = documentDate;
            Article = article;
            ArticleName = artikelName;
            ArticleSalesPrice = articleSalesPrice;
            BookingType = bookingType;
            Member = member;
            MemberName = memberName;
            Vendor = vendor;
            VendorName = vendorName;
            DebitAccount = debitAccount;
            CreditAccount = creditAccount;
            NetSinglePrice = netSinglePrice;
            NetPriceTotal = netPriceTotal;
            BrutPriceTotal = brutPriceTotal;
            MwSt = mwSt;
            Quantity = quantity;
            Comment = comment;
            Export_csv = export_csv;
            Export_pdf = export_pdf;
            RelatedBookingId = relatedBookingId;
        }

        public ulong TransactionID { get; set; }
        public DateTime? TransactionDate { get; set; }
        /// <summary>
        /// Returns dd.MM.yyyy, or null when no date is set.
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
        /// <summary>
        /// The date shown on PDF statements; it is null, and renders empty, when unset.
        /// </summary>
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
        /// Get-only, so it is set only through the full constructor; the parameterless constructor
        /// leaves it null.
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
        /// True once the booking has gone out by either CSV or PDF.
        /// </summary>
        public bool IsExported {
            get { return Export_csv.HasValue || Export_pdf.HasValue; }
        }
        public DateTime? Export_csv { get; set; }
        public DateTime? Export_pdf { get; set; }        
        public ulong? RelatedBookingId { get; set; }
    }
}
