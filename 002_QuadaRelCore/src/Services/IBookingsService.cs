/*
 * Declares booking storage and export queries: a listing that can hide exported bookings and takes
 * a sort key, single and paired inserts, updates and deletes, Vereinsflieger rows for a date
 * range, and one member's bookings for PDF export.
 */
using QuadaRel.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaRel.Core.Services
{
    public interface IBookingsService
    {
        Task<IEnumerable<BookingModel>> GetAllBookingsAsync(bool hideExportedBookings, string selectedSorting);

        void NewBooking(BookingModel booking);

        void NewBookingPair(BookingModel booking1, BookingModel booking2);

        void DeleteBooking(BookingModel booking);

        void UpdateBooking(BookingModel booking);

        List<VereinsfliegerModel> GetVereinsfliegerExport(DateTime startDate, DateTime endDate);

        Task<IEnumerable<BookingModel>> GetBookingsforPdfExport(int memberId, DateTime startDate, DateTime endDate);

        DateTime UpdateExportPDF(List<int> bookingIDs);
    }
}
