/*
 * Checks the exports that read the bookings of a period and stamp them as exported: the CSV export
 * for Vereinsflieger and the PDF statements mailed to members. It also checks the PDF member list
 * written into a caller's stream. Each test creates its own members, articles and account under a
 * fresh token and books sales on fixed past dates. The output is read back as CSV lines from a
 * memory stream, as mails from the SMTP server's Maildir, and as PDF words through PdfPig. Running
 * an export a second time over the same period shows which bookings were stamped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QuadaRel.Core.Models;
using QuadaRel.Core.Others;
using QuadaRel.Core.Services;
using Xunit;
using static QuadaRel.Core.Tests.TestServices;

namespace QuadaRel.Core.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Reads a template file from the Assets folder next to the test binaries.
        /// </summary>
        private static string Template(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", name));

        /// <summary>
        /// Blocks on the export task, decodes the stream as UTF-8 and strips a leading byte-order
        /// mark. It then splits on CRLF and drops empty entries, so an export with nothing but its
        /// header yields a single line.
        /// </summary>
        private static string[] CsvExport(DateTime start, DateTime end)
        {
            var stream = new MemoryStream();
            Get<IExportService>().GenerateCsvExport(start, end, stream).Wait();
            return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF').Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void CsvExport_WritesGroupedRowsOfThePeriod_AndStampsThemExported()
        {
            string token = Token();
            // The account number is E plus seven token characters. Its TaxAccount is expected in
            // the Steuerkonto column.
            var sales = new AccountModel { Account = "E" + token.Substring(0, 7), Description = "Kantine", TaxAccount = "1776" };
            Get<IAccountService>().NewAccount(sales);
            var member = NewMember("Fritz", token);
            // This is set only on the in-memory member after it is saved. Sale copies it into each
            // booking, and it is expected as the Sollkonto.
            member.VereinsfliegerAcct = "10" + token.Substring(1, 4);
            var bookings = Get<IBookingsService>();
            var beer = NewArtikel("Bier " + token, 2.50m);
            var cake = NewArtikel("Kuchen " + token, 1.80m, taxId: 2);
            bookings.NewBooking(Sale(member, beer, 2, new DateTime(2007, 1, 5), sales.Account));
            // Noon on January 31 falls inside a period ending that day, and the February 1 sale
            // below falls outside.
            bookings.NewBooking(Sale(member, beer, 1, new DateTime(2007, 1, 31, 12, 0, 0), sales.Account));
            bookings.NewBooking(Sale(member, cake, 1, new DateTime(2007, 1, 20), sales.Account, mwst: 7));
            bookings.NewBooking(Sale(member, beer, 1, new DateTime(2007, 2, 1), sales.Account));

            var lines = CsvExport(new DateTime(2007, 1, 1), new DateTime(2007, 1, 31));
            Assert.Equal("Datum;Sollkonto;Habenkonto;Betrag;Steuerkonto;MwSt;Buchungstext;BelegArt;BelegNr;Gebührenbereich;Ausgabe_auf_Rechnung", lines[0]);
            // Rows are grouped per member, account and tax rate, dated at the period start, and
            // carry this text. Beer gives 2 × 2.50 + 1 × 2.50 = 7,50 at 19 percent, and cake gives
            // 1,80 at 7 percent.
            var text = $"Fritz {token} - Kantine - 01.01.2007 bis 31.01.2007";
            // The rows are compared after sorting, because their order in the file is not
            // asserted.
            Assert.Equal(new[]
            {
                $"01.01.2007;{member.VereinsfliegerAcct};{sales.Account};1,80;1776;7;{text};;;;1",
                $"01.01.2007;{member.VereinsfliegerAcct};{sales.Account};7,50;1776;19;{text};;;;1",
            }, lines.Skip(1).OrderBy(line => line));

            // A second run over January returns only the header, so the first run stamped all
            // three January bookings.
            Assert.Single(CsvExport(new DateTime(2007, 1, 1), new DateTime(2007, 1, 31)));
            // February still has its one unstamped booking: the header plus one row.
            Assert.Equal(2, CsvExport(new DateTime(2007, 2, 1), new DateTime(2007, 2, 1)).Length);
        }

        [Fact]
        public void PdfExport_MailsOneStatementPerMemberWithBookings_AndStampsThem()
        {
            string token = Token();
            var connections = ServerConnections();
            var start = new DateTime(2009, 5, 1);
            var end = new DateTime(2009, 5, 31);
            var gina = NewMember("Gina", token, $"gina-{token}@example.test");
            var hans = NewMember("Hans", token, $"hans-{token}@example.test");
            var ida = NewMember("Ida", token, $"ida-{token}@example.test");
            var falk = NewMember("Falk", token);
            var bookings = Get<IBookingsService>();
            var beer = NewArtikel("Bier " + token, 2.50m);
            // Gina has 4 beers at 2.50, which is 10,00. Her purchase of 1 has its total overridden
            // to 3.00 and carries a comment.
            bookings.NewBooking(Sale(gina, beer, 4, new DateTime(2009, 5, 2)));
            var purchase = Sale(gina, beer, 1, new DateTime(2009, 5, 3), type: "Einkauf");
            purchase.BrutPriceTotal = 3.00m;
            purchase.Comment = "Milch gekauft";
            bookings.NewBooking(purchase);
            bookings.NewBooking(Sale(hans, beer, 1, new DateTime(2009, 5, 31)));
            bookings.NewBooking(Sale(falk, beer, 1, new DateTime(2009, 5, 4)));

            // The members with bookings in May under this token are Gina, Hans and Falk. Ida has
            // no bookings and is added by hand, which makes four.
            var members = Get<IMemberService>().GetAllMembersAsyncForExport(start, end).Result.Where(m => m.LastName == token).ToList();
            members.Add(ida);
            var progress = new List<(int, int)>();
            var export = Get<IExportService>();
            export.PdfExportStatusUpdate += (sender, e) => progress.Add((e.ProcessedMembersCount, e.TotalMembersCount));
            // Falk has no mail address: his statement fails, the members after him still get theirs.
            var error = Assert.Throws<AggregateException>(() => export.GeneratePdfExportAsync(members, Template("PdfExportTemplate.html"), start, end).Wait());
            // Wait wraps the failure in an AggregateException, and the inner message must name
            // Falk.
            Assert.Contains(falk.FullName, error.InnerException.Message);

            // One update comes before the first member and one after each member, including Falk's
            // failure and Ida, who is skipped.
            Assert.Equal(new[] { (0, 4), (1, 4), (2, 4), (3, 4), (4, 4) }, progress);
            // Ida has an address but no bookings in the period, so no mail is sent to her.
            Assert.Empty(MailsTo(ida.EMail));
            var mail = Assert.Single(MailsTo(gina.EMail));
            // The subject comes from the SMTP_Subject setting, with the period formatted in the
            // de-DE culture set by TestServices.
            Assert.Contains("Subject: Abrechnung 01.Mai.2009 - 31.Mai.2009", mail);
            var pdf = PdfText(PdfAttachment(mail));
            Assert.Contains($"Mitglied: Gina {token}", pdf);
            Assert.Contains($"1 02.05.2009 Bier {token} 2,50 € 4 10,00 €", pdf);
            // The purchase is listed with its comment instead of the article name and with
            // negative amounts. The sum is 10,00 − 3,00 = 7,00.
            Assert.Contains("2 03.05.2009 Milch gekauft -2,50 € 1 -3,00 €", pdf);
            Assert.Contains("Summe: 7,00 €", pdf);
            Assert.Contains("Summe: 2,50 €", PdfText(PdfAttachment(Assert.Single(MailsTo(hans.EMail)))));

            // After a successful mail, Gina has nothing left to export, and her two bookings count
            // as PDF-exported.
            Assert.Empty(bookings.GetBookingsforPdfExport((int)gina.MemberID, start, end).Result);
            var stamped = Get<IMemberService>().GetAllMembersAsyncForExport(start, end).Result.Single(m => m.MemberID == gina.MemberID);
            Assert.Equal((0ul, 2ul), (stamped.CountPDFNotExported, stamped.CountPDFExported));
            // Falk's mail failed, so his booking was not stamped and is still pending.
            Assert.Single(bookings.GetBookingsforPdfExport((int)falk.MemberID, start, end).Result);
            Assert.Equal(connections, ServerConnections());
        }

        [Fact]
        public void PdfMemberExport_WritesTheNumberedListIntoTheCallersStream()
        {
            var members = new List<MemberModel>
            {
                new MemberModel { Name = "Anna", LastName = "Albers" },
                new MemberModel { Name = "Bert", LastName = "Brandt" },
            };
            var stream = new MemoryStream();
            Get<IExportService>().GeneratePdfMemberExportAsync(members, Template("PdfMemberExportTemplate.html"), stream).Wait();

            // The export leaves the caller's stream open and readable.
            Assert.True(stream.CanRead);
            var text = PdfText(stream.ToArray());
            // Members are numbered in the given order and written as last name, first name.
            Assert.Contains("Mitgliederliste 1 Albers, Anna 2 Brandt, Bert", text);
        }
    }
}
