/*
 * Produces the booking exports: a CSV file of the period's grouped rows, a PDF list of members,
 * and per-member PDF statements sent by mail. The PDF paths fill placeholders in a caller-supplied
 * HTML template and render it through GeneratePdfFromHtml; statements then go to EmailPDF, whose
 * subject and body get their dates from ReplaceDate. Booking data comes from the bookings service
 * and mail settings from the settings provider. Each public method does its work on a thread-pool
 * task.
 */
using QuadaRel.Core.Models;
using CsvHelper;
using CsvHelper.Configuration;
using iText.Html2pdf;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using LightInject;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Threading.Tasks;
using QuadaRel.Core.Helpers;
using System.Text;
using QuadaRel.Core.Others;

namespace QuadaRel.Core.Services
{
    public class ExportService : IExportService
    {
        /// <summary>
        /// Both services are taken from the IoC container when the instance is created, so the
        /// container has to be set up before an ExportService is constructed.
        /// </summary>
        private ISettingsProvider settingsProvider = IoC_Manager.ServiceContainer.GetInstance<ISettingsProvider>();
        private IBookingsService bookingsService = IoC_Manager.ServiceContainer.GetInstance<IBookingsService>();
        /// <summary>
        /// Raised from inside the export task, so handlers run on that worker thread, not on the
        /// thread that started the export.
        /// </summary>
        public event EventHandler<PdfExportStatusEventArgs> PdfExportStatusUpdate;

        /// <summary>
        /// Writes the grouped rows of the period as German CSV (";" and decimal comma), headed by
        /// the VereinsfliegerModel property names; fetching the rows stamps them exported. The
        /// caller's stream stays open.
        /// </summary>
        public Task GenerateCsvExport(DateTime startDate, DateTime endDate, Stream stream)
        {
            return Task.Run(() =>
            {
                var rows = bookingsService.GetVereinsfliegerExport(startDate, endDate);
                var config = new CsvConfiguration(CultureInfo.GetCultureInfo("de-DE")) { Delimiter = ";" };
                using var writer = new StreamWriter(stream, Encoding.UTF8, 1024, true);
                using var csv = new CsvWriter(writer, config);
                csv.WriteRecords(rows);
            });
        }

        /// <summary>
        /// Renders a numbered list of the members, in list order, into the template's ${trMembers}
        /// placeholder and writes the PDF into the caller's stream, which stays open. Each row
        /// holds the position with "LastName, Name", then two empty cells of 5% and 70% width; the
        /// third member, for example, starts with "3 ".
        /// </summary>
        public Task GeneratePdfMemberExportAsync(List<MemberModel> members, string htmlTemplate, Stream stream)
        {
            return Task.Run(() =>
            {
                StringBuilder results = new StringBuilder();
                string html = htmlTemplate;
                for (int i = 0; i < members.Count; i++) 
                {
                    var member = members[i];                
                    var td = "<td>";
                    var tdStyle1 = "<td style=\"width:5%\">";
                    var tdStyle2 = "<td style=\"width:70%\">";
                    var tdEnd = "</td>";
                    
                    var memStr = (i+1).ToString() + " " + member.LastName + ", " + member.Name;
                    results.Append("<tr>" + td + memStr + tdEnd + tdStyle1 + tdEnd + tdStyle2 + tdEnd + "</tr>");
                }

                html = html.Replace("${trMembers}", results.ToString());
                GeneratePdfFromHtml(stream, html);
            });
        }

        /// <summary>
        /// Sends one PDF statement per member who has bookings in the period, then marks those
        /// bookings as exported. Progress is reported before the first member and after each
        /// member. A member whose address is missing, invalid or refused gets no statement but
        /// doesn't stop the others; such members are named in the AggregateException the task
        /// ends with.
        /// </summary>
        public Task GeneratePdfExportAsync(List<MemberModel> members, string htmlTemplate, DateTime startDate, DateTime endDate)
        {
            return Task.Run(() =>
            {                
                PdfExportStatusUpdate.Invoke(this, new PdfExportStatusEventArgs(members.Count, 0));
                List<Exception> mailErrors = new List<Exception>();
                for (int i = 0; i < members.Count; i++)
                {                    
                    var member = members[i];
                    // Blocks on the booking query for this member; a member with no bookings in
                    // the period gets no statement but still counts toward progress.
                    List<BookingModel> bookings = bookingsService.GetBookingsforPdfExport((int)member.MemberID, startDate, endDate).Result.ToList();
                    // Collects the ids of the bookings put on this statement; they are marked as
                    // PDF-exported only if the mail goes out.
                    List<int> exportedTransactions = new List<int>();
                    if (bookings.Count > 0)
                    {
                        string html = htmlTemplate;
                        html = html.Replace("${dateFrom}", startDate.ToString("dd. MMM. yyyy"));
                        html = html.Replace("${dateTo}", endDate.ToString("dd. MMM. yyyy"));
                        html = html.Replace("${member}", member.FullName);
                        StringBuilder results = new StringBuilder();
                        decimal bookingsTotal = 0;
                        for (int y = 0; y < bookings.Count; y++)
                        {
                            var booking = bookings[y];
                            var td = "<td>";
                            var tdEnd = "</td>";
                            string brutPriceStr = booking.BrutPriceTotal.ToString("0.00");
                            string priceStr = booking.ArticleSalesPrice.ToString("0.00");
                            string articleStr = booking.ArticleName;

                            // Purchase bookings show as credits: the text is the comment, or
                            // "Einkauf" when there is none, the prices carry a minus sign and the
                            // gross total is subtracted. A sale of 12.50 and a purchase of 5.00
                            // give a total of 12.50 - 5.00 = 7.50.
                            if (booking.BookingType.Equals("Einkauf"))
                            {
                                if (booking.Comment != null && !booking.Comment.Equals(""))
                                {
                                    articleStr = booking.Comment;
                                }
                                else
                                {
                                    articleStr = "Einkauf";
                                }
                                brutPriceStr = "-" + brutPriceStr;
                                // A purchase unit price that formats as "0,00" is left blank; the
                                // comparison uses a decimal comma, so it matches when the current
                                // culture formats that way.
                                if (priceStr.Equals("0,00"))
                                {
                                    priceStr = "";
                                }
                                else
                                {
                                    priceStr = "-" + priceStr + " €";
                                }
                                bookingsTotal = bookingsTotal - booking.BrutPriceTotal;
                            }
                            else
                            {
                                priceStr = priceStr + " €";
                                bookingsTotal = bookingsTotal + booking.BrutPriceTotal;
                            }
                            results.Append("<tr>" +
                            string.Format("{0}{1}{2}", td, (y + 1), tdEnd) +
                            td + booking.DocumentDateShown + tdEnd +
                            td + articleStr + tdEnd +
                            td + priceStr + tdEnd +
                            string.Format("{0}{1}{2}", td, booking.Quantity, tdEnd) +
                            td + brutPriceStr + " €" + tdEnd +
                            "</tr>");
                            exportedTransactions.Add((int)booking.TransactionID);
                        }
                        html = html.Replace("${trPosition}", results.ToString());
                        html = html.Replace("${trTotal}", bookingsTotal.ToString("0.00") + " €");
                        // Each statement gets its own memory stream, rewound after rendering so
                        // the mail attachment reads the PDF from the start.
                        var stream = new MemoryStream();
                        GeneratePdfFromHtml(stream, html);
                        stream.Seek(0, SeekOrigin.Begin);
                        try
                        {
                            EmailPDF(member, stream, startDate, endDate);
                        }
                        catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is SmtpFailedRecipientException)
                        {
                            mailErrors.Add(new Exception($"Die Abrechnung für {member.FullName} wurde nicht versendet: {ex.Message}", ex));
                            // Clearing the ids skips the UpdateExportPDF call below, so this
                            // member's bookings get no PDF mark.
                            exportedTransactions.Clear();
                        }
                        stream.Close();
                        if(exportedTransactions.Count>0)
                            bookingsService.UpdateExportPDF(exportedTransactions);
                    }
                    PdfExportStatusUpdate.Invoke(this, new PdfExportStatusEventArgs(members.Count, (i+1)));
                }
                if (mailErrors.Count > 0)
                    throw new AggregateException(mailErrors);


            });                        
        }

        /// <summary>
        /// Renders the HTML into pdfStream with A3 as the default page size and UTF-8 as the
        /// charset. SetCloseStream(false) keeps the stream open after iText finishes, which the
        /// callers need in order to rewind and attach it or to hand it back.
        /// </summary>
        private void GeneratePdfFromHtml(Stream pdfStream, string html)
        {
            PdfWriter writer = new PdfWriter(pdfStream);
            writer.SetCloseStream(false);            
            PdfDocument pdf = new PdfDocument(writer);
            pdf.SetDefaultPageSize(PageSize.A3);
            ConverterProperties props = new ConverterProperties();
            props.SetCharset("UTF-8");            
            HtmlConverter.ConvertToPdf(html, pdf, props);
        }

        /// <summary>
        /// Builds an HTML mail from the configured sender, with subject and body passed through
        /// ReplaceDate, and attaches the PDF under a file name made of the member's full name and
        /// the start and end dates as yyyy.MM.dd. It sends synchronously through the configured
        /// host, port and SSL setting.
        /// </summary>
        private void EmailPDF(MemberModel member, Stream pdfStream, DateTime startDate, DateTime endDate)
        {
            //Object to build the message 
            using MailMessage mailMessage = new MailMessage();
            mailMessage.Body = ReplaceDate(settingsProvider.SMTP_MailBody, startDate, endDate);
            mailMessage.IsBodyHtml = true;
            mailMessage.Subject = ReplaceDate(settingsProvider.SMTP_Subject, startDate, endDate);
            mailMessage.From = new MailAddress(settingsProvider.SMTP_Sender);
            // Throws if the member has no valid mail address.
            mailMessage.To.Add(member.EMail);
            Attachment attachment = new Attachment(pdfStream, new ContentType("application/pdf"));
            attachment.ContentDisposition.FileName = string.Format("MIRINIA Kantine - {0} - {1:yyyy.MM.dd} - {2:yyyy.MM.dd}.pdf",
                member.FullName, startDate, endDate);
            mailMessage.Attachments.Add(attachment);
            
            //Send the message.
            using SmtpClient client = new SmtpClient()
            {
                Host = settingsProvider.SMTP_Host,
                Port = settingsProvider.SMTP_Port,
                EnableSsl = settingsProvider.SMTP_SSL
            };

            // Credentials are set only when authentication is enabled; otherwise the client sends
            // without them.
            if (settingsProvider.SMTP_Authentication)
                client.Credentials = new NetworkCredential(settingsProvider.SMTP_User, settingsProvider.SMTP_Password);
            
            client.Send(mailMessage);
        }


        
        /// <summary>
        /// Replaces $Zeitraum with "start - end", $Startdatum with the start and $Enddatum with the
        /// end, each formatted as dd.MMM.yyyy in the current culture; text without these tokens
        /// comes back unchanged, and text must not be null.
        /// </summary>
        private string ReplaceDate(string text, DateTime startDate, DateTime endDate)
        {
            string dateFormat = "dd.MMM.yyyy";
            if (text.Contains("$Zeitraum"))
            {
                string period = startDate.ToString(dateFormat) + " - " + endDate.ToString(dateFormat);
                text = text.Replace("$Zeitraum", period);
            }
            if (text.Contains("$Startdatum"))
            {
                string period = startDate.ToString(dateFormat);
                text = text.Replace("$Startdatum", period);
            }
            if (text.Contains("$Enddatum"))
            {
                string period = endDate.ToString(dateFormat);
                text = text.Replace("$Enddatum", period);
            }
            return text;
        }    
    }
}
