/*
 * Runs the member, article, supplier and account services through search, insert, update and
 * delete against the test database. It also checks the tax table and the per-period booking counts
 * of members. Searches take words separated by spaces. The tests check that words are OR-ed, that
 * words with regex characters such as ( or + are matched as plain text, and that results come
 * sorted by name or description. Four tests compare the server's connection count before and
 * after. Two tests check failures: a booked article cannot be deleted, and a missing high tax rate
 * raises TaxNotFoundException.
 */
using System;
using System.Linq;
using MySqlConnector;
using QuadaRel.Core.Exceptions;
using QuadaRel.Core.Models;
using QuadaRel.Core.Services;
using Xunit;
using static QuadaRel.Core.Tests.TestServices;

namespace QuadaRel.Core.Tests
{
    public class MasterDataTests
    {
        [Fact]
        public void Members_SearchAddChangeDelete_AndListThoseWithBookingsInAPeriod()
        {
            var service = Get<IMemberService>();
            var connections = ServerConnections();
            string first = Token(), second = Token();
            // Anna's last name is the first token, while her mail uses a separate token. Bert's
            // mail contains the second token, so the search below can find each by a different
            // field.
            var anna = NewMember("Anna", first, $"{Token()}@example.test");
            var bert = NewMember("Bert", "Berg", $"{second}@example.test");
            Assert.NotEqual(0ul, anna.MemberID);
            Assert.NotEqual(anna.MemberID, bert.MemberID);

            // Words are OR-ed: one matches a last name, the other a mail address.
            var found = service.GetAllMembersAsync($" {first}  {second} ").Result.ToList();
            // Both sides are sorted by id, so the order of the search result is not asserted.
            Assert.Equal(new[] { anna.MemberID, bert.MemberID }.OrderBy(id => id), found.Select(m => m.MemberID).OrderBy(id => id));
            Assert.Contains(service.GetAllMembersAsync().Result, m => m.MemberID == anna.MemberID);

            anna.Name = "Annette";
            service.UpdateMember(anna);
            // FullName is the first name and the last name joined by a space.
            Assert.Equal("Annette " + first, service.GetAllMembersAsync(first).Result.Single().FullName);

            var artikel = NewArtikel("Kaffee " + Token(), 2.00m);
            // The period runs from March 1 to April 30. The sale at 18:00 on April 30 still
            // counts, while Bert's sale on May 1 keeps him out of the result.
            Get<IBookingsService>().NewBooking(Sale(anna, artikel, 2, new DateTime(2001, 3, 1)));
            Get<IBookingsService>().NewBooking(Sale(anna, artikel, 1, new DateTime(2001, 4, 30, 18, 0, 0)));
            Get<IBookingsService>().NewBooking(Sale(bert, artikel, 1, new DateTime(2001, 5, 1)));
            var forExport = service.GetAllMembersAsyncForExport(new DateTime(2001, 3, 1), new DateTime(2001, 4, 30)).Result.ToList();
            var counted = Assert.Single(forExport);
            Assert.Equal(anna.MemberID, counted.MemberID);
            // Anna's two sales are counted as pending for both the PDF and the CSV export, with
            // none exported yet.
            Assert.Equal((2ul, 0ul, 2ul, 0ul), (counted.CountPDFNotExported, counted.CountPDFExported, counted.CountCSVNotExported, counted.CountCSVExported));

            // A word with a regex metacharacter is searched as plain text.
            var carl = NewMember("Carl", $"({Token()})");
            // Trimming the closing parenthesis leaves an unbalanced "(" in the search word.
            Assert.Equal(carl.MemberID, service.GetAllMembersAsync(carl.LastName.TrimEnd(')')).Result.Single().MemberID);
            service.DeleteMember(carl);
            Assert.DoesNotContain(service.GetAllMembersAsync().Result, m => m.MemberID == carl.MemberID);
            Assert.Equal(connections, ServerConnections());
        }

        [Fact]
        public void Articles_SearchWithTaxPercent_AddChangeDelete()
        {
            var service = Get<IArtikelService>();
            var connections = ServerConnections();
            string token = Token();
            // Tax ids 3 and 2 are expected to resolve to 19 and 7 percent.
            var beer = NewArtikel("Bier " + token, 2.50m, taxId: 3);
            var cake = NewArtikel("Kuchen " + token, 1.80m, taxId: 2);
            Assert.NotEqual(0ul, beer.ArtikelID);

            var found = service.GetAllArtikelAsync(token).Result.ToList();
            // Results are sorted by description, so Bier comes before Kuchen.
            Assert.Equal(new[] { "Bier " + token, "Kuchen " + token }, found.Select(a => a.Description));
            Assert.Equal(new[] { 19, 7 }, found.Select(a => a.MwSt));
            Assert.Equal(new[] { 3, 2 }, found.Select(a => a.TaxId));
            // The extra word (+ neither raises an error nor adds results.
            Assert.Equal(2, service.GetAllArtikelAsync($"{token} (+").Result.Count());

            beer.SellingPrice_Members = 2.75m;
            beer.TaxId = 2;
            service.UpdateArtikel(beer);
            var changed = service.GetAllArtikelAsync(token).Result.Single(a => a.ArtikelID == beer.ArtikelID);
            // The guest price stays at 3.50, since NewArtikel set it to the member price plus 1.
            // MwSt follows the new tax id 2 and becomes 7.
            Assert.Equal((2.75m, 3.50m, 7), (changed.SellingPrice_Members, changed.SellingPrice_Guests, changed.MwSt));

            service.DeleteArtikel(cake);
            Assert.Single(service.GetAllArtikelAsync(token).Result);
            Assert.Equal(connections, ServerConnections());
        }

        [Fact]
        public void DeleteArtikel_FailsOnTheConstraint_WhenTheArticleIsBooked()
        {
            var artikel = NewArtikel("Wasser " + Token(), 1.00m);
            Get<IBookingsService>().NewBooking(Sale(NewMember("Dora", Token()), artikel, 1, DateTime.Today));

            // The foreign key from bookings makes the delete fail with the database's own
            // exception, and the article remains.
            var error = Assert.Throws<MySqlException>(() => Get<IArtikelService>().DeleteArtikel(artikel));
            Assert.Contains("CONSTRAINT", error.Message.ToUpper());
            Assert.Single(Get<IArtikelService>().GetAllArtikelAsync(artikel.Description).Result);
        }

        [Fact]
        public void Suppliers_SearchAddChangeDelete()
        {
            var service = Get<ISupplierService>();
            var connections = ServerConnections();
            string first = Token(), second = Token();
            var metro = new SupplierModel { Matchcode = first, Name = "Metro", Comment = "Getränke" };
            var baker = new SupplierModel { Matchcode = "BK", Name = "Bäcker " + second };
            service.NewSupplier(metro);
            service.NewSupplier(baker);
            Assert.NotEqual(0ul, metro.ID);

            // The first token matches Metro's matchcode and the second matches the baker's name.
            // Results are sorted by name.
            var found = service.GetAllSuppliersAsync($"{first} {second}").Result.ToList();
            Assert.Equal(new[] { "Bäcker " + second, "Metro" }, found.Select(s => s.Name));
            Assert.Equal(found.Count, service.GetAllSuppliersAsync($"{first} {second} (+").Result.Count());

            metro.Comment = "Großhandel";
            service.UpdateSupplier(metro);
            Assert.Equal("Großhandel", service.GetAllSuppliersAsync(first).Result.Single().Comment);

            service.DeleteSupplier(baker);
            Assert.Empty(service.GetAllSuppliersAsync(second).Result);
            Assert.Equal(connections, ServerConnections());
        }

        [Fact]
        public void Accounts_SearchAddChangeDelete()
        {
            var service = Get<IAccountService>();
            var connections = ServerConnections();
            string token = Token();
            // Two overlapping 8-character slices of the token make account numbers that no other
            // test uses.
            var sales = new AccountModel { Account = token.Substring(0, 8), Description = "Erlöse " + token, TaxAccount = "1776" };
            var purchase = new AccountModel { Account = token.Substring(1, 8), Description = "Aufwand " + token, TaxAccount = "1576" };
            service.NewAccount(sales);
            service.NewAccount(purchase);

            // The word nothing matches neither account, but the token OR-ed with it finds both,
            // sorted by description.
            var found = service.GetAllAccountsAsync("nothing " + token).Result.ToList();
            Assert.Equal(new[] { "Aufwand " + token, "Erlöse " + token }, found.Select(a => a.Description));
            Assert.Equal(2, service.GetAllAccountsAsync($"{token} (+").Result.Count());

            sales.TaxAccount = "1771";
            service.UpdateAccount(sales);
            Assert.Equal("1771", service.GetAllAccountsAsync(token).Result.Single(a => a.Account == sales.Account).TaxAccount);

            service.DeleteAccount(purchase);
            Assert.Single(service.GetAllAccountsAsync(token).Result);
            Assert.Equal(connections, ServerConnections());
        }

        [Fact]
        public void Taxes_ListAndTheNoLowHighRatesById()
        {
            ITaxService service = Get<ITaxService>();
            // Expects exactly these three rows in the Taxes table.
            Assert.Equal(new[] { (1, 0), (2, 7), (3, 19) }, service.GetTaxes().Result.Select(t => (t.TaxID, t.Value)));
            Assert.Equal(0, service.GetNoTax().Result.Value);
            Assert.Equal(7, service.GetLowTax().Result.Value);
            Assert.Equal(19, service.GetHighTax().Result.Value);
        }

        [Fact]
        public void GetHighTax_ThrowsTaxNotFound_WhenTheRateIsMissing()
        {
            // The tests share one database, so the finally block puts rate 3 back for the tests
            // that follow.
            Sql("DELETE FROM Taxes WHERE sales_taxid = 3");
            try
            {
                var error = Assert.Throws<AggregateException>(() => Get<ITaxService>().GetHighTax().Result);
                Assert.IsType<TaxNotFoundException>(error.InnerException);
                // The low rate still resolves while the high one is missing.
                Assert.Equal(7, Get<ITaxService>().GetLowTax().Result.Value);
            }
            finally
            {
                Sql("INSERT INTO Taxes (sales_taxid, sales_percent) VALUES (3, 19)");
            }
        }
    }
}
