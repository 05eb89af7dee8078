/*
 * Exercises the bookings service against the database, with members and articles that carry fresh
 * tokens so their bookings can be picked out of the shared table. The first test books three
 * sales, then checks the age window and the four sort orders of the list, the fields of a listed
 * booking, and the two-way link of a booking pair. It also checks that an update and a delete
 * reach the stored row. The second test checks that a booking stamped by the Vereinsflieger export
 * can be hidden from the list, and that a later update or delete leaves it as it was.
 */
using System;
using System.Linq;
using QuadaRel.Core.Services;
using Xunit;
using static QuadaRel.Core.Tests.TestServices;

namespace QuadaRel.Core.Tests
{
    public class BookingsTests
    {
        [Fact]
        public void Bookings_ListNewerThanMaxAge_InTheFourSortings_AddPairChangeDelete()
        {
            var service = Get<IBookingsService>();
            var artikel = NewArtikel("Brezel " + Token(), 1.20m);
            var zoe = NewMember("Zoe", "Zz" + Token());
            var adam = NewMember("Adam", "Aa" + Token());

            // The transaction dates put older 11 months back, inside the window, and tooOld 13
            // months back, outside it. The document dates are yesterday, two days ago and today,
            // so the sort orders by transaction and by document date differ.
            var older = Sale(adam, artikel, 1, DateTime.Today.AddDays(-1), transactionDate: DateTime.Now.AddMonths(-11));
            var newer = Sale(zoe, artikel, 2, DateTime.Today.AddDays(-2), transactionDate: DateTime.Now.AddMinutes(-1), type: "Einkauf");
            var tooOld = Sale(zoe, artikel, 3, DateTime.Today, transactionDate: DateTime.Now.AddMonths(-13));
            service.NewBooking(older);
            service.NewBooking(newer);
            service.NewBooking(tooOld);
            Assert.NotEqual(0ul, older.TransactionID);

            // Db_BookingsMaxAge is unset, so it is 12 months.
            var ids = new[] { older.TransactionID, newer.TransactionID };
            // Keeps only the two ids from the full list, dropping bookings made by other tests,
            // while keeping the order in which the list returned them.
            ulong[] Order(string sorting) => AllBookings(false, sorting).Select(b => b.TransactionID).Where(ids.Contains).ToArray();
            // Newer was booked a minute ago and comes first, so this sorting is newest first.
            // Under Belegdatum, older (yesterday) is expected before newer (two days ago).
            Assert.Equal(new[] { newer.TransactionID, older.TransactionID }, Order("Transaktionsdatum"));
            Assert.Equal(new[] { older.TransactionID, newer.TransactionID }, Order("Belegdatum"));
            // Under Mitglied, Adam's booking comes before Zoe's. Under Buchungsart, older
            // (Verkauf) is expected before newer (Einkauf).
            Assert.Equal(new[] { older.TransactionID, newer.TransactionID }, Order("Mitglied"));
            Assert.Equal(new[] { older.TransactionID, newer.TransactionID }, Order("Buchungsart"));
            Assert.DoesNotContain(AllBookings(), b => b.TransactionID == tooOld.TransactionID);

            var listed = AllBookings().Single(b => b.TransactionID == newer.TransactionID);
            // Sale gives 2 × 1.20 = 2.40 as the gross total and 8400 as the default credit
            // account.
            Assert.Equal((zoe.FullName, artikel.Description, 2, 2.40m, "8400"), (listed.MemberName, listed.ArticleName, listed.Quantity, listed.BrutPriceTotal, listed.CreditAccount));

            var low = Sale(adam, artikel, 1, DateTime.Today, mwst: 7, type: "Einkauf");
            var high = Sale(adam, artikel, 1, DateTime.Today, mwst: 19, type: "Einkauf");
            service.NewBookingPair(low, high);
            var pair = AllBookings().Where(b => b.TransactionID == low.TransactionID || b.TransactionID == high.TransactionID).ToList();
            Assert.Equal(2, pair.Count);
            // Each half of the pair must carry the other half's TransactionID as RelatedBookingId.
            Assert.All(pair, b => Assert.Equal(pair.Single(other => other != b).TransactionID, b.RelatedBookingId));

            // Edits the copy the list returned, not the model passed to NewBooking, so the update
            // goes through what GetAllBookingsAsync produced.
            listed.Comment = "geändert";
            listed.Quantity = 5;
            service.UpdateBooking(listed);
            var changed = AllBookings().Single(b => b.TransactionID == newer.TransactionID);
            Assert.Equal(("geändert", 5), (changed.Comment, changed.Quantity));

            service.DeleteBooking(changed);
            Assert.DoesNotContain(AllBookings(), b => b.TransactionID == newer.TransactionID);
        }

        [Fact]
        public void ExportedBooking_IsHiddenOnRequest_AndNotChangedOrDeleted()
        {
            var service = Get<IBookingsService>();
            var booking = Sale(NewMember("Emil", Token()), NewArtikel("Cola " + Token(), 1.50m), 1, new DateTime(2003, 6, 1));
            service.NewBooking(booking);
            // Exporting June 2003 marks the booking as exported. The export content itself is not
            // checked here.
            service.GetVereinsfliegerExport(new DateTime(2003, 6, 1), new DateTime(2003, 6, 30));

            Assert.DoesNotContain(AllBookings(hideExported: true), b => b.TransactionID == booking.TransactionID);
            var exported = AllBookings().Single(b => b.TransactionID == booking.TransactionID);
            Assert.True(exported.IsExported);

            exported.Comment = "geändert";
            service.UpdateBooking(exported);
            service.DeleteBooking(exported);
            // The comment is still Kommentar, the value Sale sets, and the row is still found. So
            // neither the update nor the delete touched the exported booking.
            Assert.Equal("Kommentar", AllBookings().Single(b => b.TransactionID == booking.TransactionID).Comment);
        }
    }
}
