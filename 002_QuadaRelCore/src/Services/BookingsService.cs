/*
 * Reads and writes the Bookings table through the inherited settings provider, and each method
 * uses its own MySQL connection. The list query joins member, vendor and article names and limits
 * rows by age. Single and paired bookings go through InsertBooking, which builds its column and
 * value lists together and returns the new key; pairs are cross-linked through buch_relatedB
 * inside one transaction. Update and delete touch a booking only while buch_export is NULL. Two
 * export paths read bookings by document date and then stamp them: GetVereinsfliegerExport sets
 * buch_export in the same SQL batch, while the PDF path reads first and stamps buch_pdf later
 * through UpdateExportPDF.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MySqlConnector;
using QuadaRel.Core.Models;
using LightInject;
using QuadaRel.Core.Helpers;
using System.Linq;

namespace QuadaRel.Core.Services
{
    public class BookingsService : DatabaseService, IBookingsService
    {
        /// <summary>
        /// Returns bookings newer than Db_BookingsMaxAge months, optionally without exported ones,
        /// in the order named by selectedSorting. Awaiting the completed task does not yield, so
        /// the work runs synchronously and the returned task is already finished.
        /// </summary>
        public async Task<IEnumerable<BookingModel>> GetAllBookingsAsync(bool hideExportedBookings, string selectedSorting)
        {
            await Task.CompletedTask;
            var bookings = new List<BookingModel>();

            // CONCAT yields NULL when the first or last name is NULL, which includes bookings with
            // no matching member, so MemberName can be null; Vendorname is coalesced to an empty
            // string instead. The cutoff is formatted as a date only, so a max age of 3 compares
            // against midnight of the same day three months back.
            var sql =
                "SELECT buch_id, " +
                "       buch_trdate, " +
                "       buch_rcdate, " +
                "       buch_item, " +
                "       itm_description, " +
                "       buch_type, " +
                "       buch_paid, " +
                "       buch_member, " +
                "       buch_vendor, " +
                "       buch_accountd, " +
                "       buch_accountc, " +
                "       buch_nettpr, " +
                "       buch_nettprg, " +
                "       buch_brutprg, " +
                "       buch_vat, " +
                "       buch_qty, " +
                "       buch_text, " +
                "       Concat(acct_firstname, ' ', acct_lastname) AS Fullname, " +
                "       Coalesce(vnd_name, '')                     AS Vendorname, " +
                "       buch_export, " +
                "       buch_pdf, " +
                "       buch_relatedB " +
                "FROM   Bookings " +
                "       LEFT JOIN Member " +
                "              ON buch_member = acct_id " +
                "       LEFT JOIN Vendor " +
                "              ON buch_vendor = vnd_id " +
                "       LEFT JOIN Article " +
                "              ON buch_item = itm_id " +
                $"WHERE  buch_trdate > '{DateTime.Now.AddMonths(-currentSettingsProvider.Db_BookingsMaxAge):yyyy-MM-dd}' ";

            // A booking counts as exported when either stamp is set, so only bookings with neither
            // buch_export nor buch_pdf remain.
            if (hideExportedBookings) sql += "AND buch_export is null AND buch_pdf is null ";                

            // The labels are compared exactly; any other value, null included, falls back to
            // transaction date descending. Member sorting is by last name ascending.
            if (selectedSorting == "Transaktionsdatum") sql += "ORDER BY buch_trdate DESC ";
            else if (selectedSorting == "Belegdatum") sql += "ORDER BY buch_rcdate DESC ";
            else if (selectedSorting == "Mitglied") sql += "ORDER BY acct_lastname ";
            else if (selectedSorting == "Buchungsart") sql += "ORDER BY buch_type DESC ";
            else sql += "ORDER BY buch_trdate DESC ";

            using var connection = new MySqlConnection(currentSettingsProvider.Db_ConnectionString);
            connection.Open();
            var command = new MySqlCommand(sql, connection);
            MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // price_Member is always 0 here; only GetBookingsforPdfExport fills it. The names
                // buch_accountD and buch_accountC differ only in case from the selected
                // buch_accountd and buch_accountc. buch_id and buch_member are read without a NULL
                // check.
                var booking = new BookingModel(
                    transactionId: readDbUInt64_notNull(reader, "buch_id"),
                    transactionDate: readDbDateTime(reader, "buch_trdate"),
                    documentDate: readDbDateTime(reader, "buch_rcdate"),
                    article: readDbUInt64(reader, "buch_item"),
                    itemDescription: readDbString(reader, "itm_description"),
                    price_Member: 0,
                    bookingType: readDbString(reader, "buch_type"),
                    member: readDbUInt64_notNull(reader, "buch_member"),
                    MemberName: readDbString(reader, "Fullname"),
                    vendorId: readDbUInt64(reader, "buch_vendor"),
                    debitAccount: readDbString(reader, "buch_accountD"),
                    creditAccount: readDbString(reader, "buch_accountC"),
                    netSinglePrice: readDbDecimal(reader, "buch_nettpr"),
                    netPriceTotal: readDbDecimal(reader, "buch_nettprg"),
                    brutPriceTotal: readDbDecimal(reader, "buch_brutprg"),
                    mwst: readDbInt32(reader, "buch_vat"),
                    quantity: readDbInt32(reader, "buch_qty"),
                    comment: readDbString(reader, "buch_text"),
                    vendorName: readDbString(reader, "Vendorname"),
                    exportTime: readDbDateTime(reader, "buch_export"),
                    pdfExportTime: readDbDateTime(reader, "buch_pdf"),
                    relatedB: readDbUInt64(reader, "buch_relatedB")
                    );

                bookings.Add(booking);

            }
            connection.Close();

            return bookings;
        }

        public void NewBooking(BookingModel booking)
        {
            using var connection = new MySqlConnection(currentSettingsProvider.Db_ConnectionString);
            connection.Open();

            // No transaction is passed, so the insert commits on its own.
            InsertBooking(booking, connection, null);

            connection.Close();
        }

        public void NewBookingPair(BookingModel booking1, BookingModel booking2)
        {
            using MySqlConnection connection = new MySqlConnection(currentSettingsProvider.Db_ConnectionString);

            connection.Open();

            // Disposed uncommitted when an insert or update throws, which rolls it back.
            using MySqlTransaction transaction = connection.BeginTransaction();

            // Both inserts run before the links are written because each link needs the other
            // row's generated key.
            ulong bookingId1 = InsertBooking(booking1, connection, transaction);
            ulong bookingId2 = InsertBooking(booking2, connection, transaction);

            // Each row points at its partner: with keys 41 and 42, row 41 gets buch_relatedB = 42
            // and row 42 gets 41.
            var insertRelatedB1 = new MySqlCommand($"update Bookings set buch_relatedB = {bookingId2} where buch_id = {bookingId1};", connection, transaction);
            insertRelatedB1.ExecuteNonQuery();
            var insertRelatedB2 = new MySqlCommand($"update Bookings set buch_relatedB = {bookingId1} where buch_id = {bookingId2};", connection, transaction);
            insertRelatedB2.ExecuteNonQuery();

            // InsertBooking has already written the new keys into booking1 and booking2, so if a
            // later step throws, the models keep keys of rows that were rolled back.
            transaction.Commit();

            connection.Close();
        }

        /// <summary>
        /// Inserts a booking and returns the new Primary Key (buch_id)
        /// </summary>
        private ulong InsertBooking(BookingModel booking, MySqlConnection connection, MySqlTransaction transaction)
        {
            // sqlColumn and sqlValue grow in lock step, so each column added to one must get its
            // value at the same position in the other.
            string sqlColumn = "";
            string sqlValue = "";
            
            // Dates, article and vendor are left out of the INSERT when null, so those columns
            // take the table's default.
            if (booking.TransactionDate is not null)
            {
                sqlColumn += "buch_trdate, ";
                sqlValue += $"'{booking.TransactionDate?.ToString("yyyy-MM-dd HH;mm;ss")}', ";
            }
            if (booking.DocumentDate is not null)
            {
                sqlColumn += "buch_rcdate, ";
                sqlValue += $"'{booking.DocumentDate?.ToString("yyyy-MM-dd HH;mm;ss")}', ";
            }
            
            // Totals and prices are formatted with the invariant culture, giving a '.' separator
            // and two decimals, so 12.5 becomes '12.50'.
            sqlColumn += "buch_paid, ";
            sqlValue += $"{booking.CashSettled}, ";
            sqlColumn += "buch_nettprg, ";
            sqlValue += "'" + booking.NetPriceTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "', ";                
            sqlColumn += "buch_brutprg, ";
            sqlValue += "'" + booking.BrutPriceTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "', ";
            sqlColumn += "buch_text, ";
            // Free-text fields go in as parameters; numbers and ids are written into the SQL text.
            sqlValue += "@comment, ";
            sqlColumn += "buch_accountD, ";
            sqlValue += "@debitAccount, ";
            sqlColumn += "buch_accountC, ";
            sqlValue += "@creditAccount, ";
            sqlColumn += "buch_nettpr, ";
            sqlValue += "'" + booking.NetSinglePrice.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "', ";
            if (booking.Article is not null)
            {
                sqlColumn += "buch_item, ";
                sqlValue += $"'{booking.Article}', ";
            }
            if(booking.Vendor is not null)
            {
                sqlColumn += "buch_vendor, ";
                sqlValue += $"'{booking.Vendor}', ";
            }
            sqlColumn += "buch_vat, ";
            sqlValue += $"'{booking.MwSt}', ";
            sqlColumn += "buch_qty, ";
            sqlValue += $"'{booking.Quantity}', ";
                            
            sqlColumn += "buch_type, ";
            sqlValue += "@bookingType, ";
            // buch_member is appended last and without the trailing ', ' that every earlier entry
            // carries, so it must stay the final column.
            sqlColumn += "buch_member";
            sqlValue += $"'{booking.Member}'";

            string sqlString =
                "INSERT INTO Bookings (" + sqlColumn + ") VALUES (" + sqlValue + "); select last_insert_id()";

            var command = new MySqlCommand(sqlString, connection, transaction);
            command.Parameters.AddWithValue("@comment", booking.Comment ?? "");
            command.Parameters.AddWithValue("@debitAccount", booking.DebitAccount ?? "");
            command.Parameters.AddWithValue("@creditAccount", booking.CreditAccount ?? "");
            command.Parameters.AddWithValue("@bookingType", booking.BookingType ?? "");
            
            // The batch's only result is last_insert_id() on this connection, unboxed as ulong and
            // stored on the model as well as returned.
            var bookingId = (ulong)command.ExecuteScalar();
            booking.TransactionID = bookingId;

            return bookingId;
        }

        public void DeleteBooking(BookingModel booking)
        {            
            // The buch_export IS NULL guard means deleting a booking already stamped by
            // GetVereinsfliegerExport affects zero rows without an error; a booking with only a
            // buch_pdf stamp can still be deleted.
            string sqlString =
                $"DELETE FROM Bookings WHERE buch_id = '{booking.TransactionID}' and buch_export IS NULL ";

            using MySqlConnection connection = new MySqlConnection(currentSettingsProvider.Db_ConnectionString);
            connection.Open();
            
            var command = new MySqlCommand(sqlString, connection);
            command.ExecuteNonQuery();

            connection.Close();
        }

        public void UpdateBooking(BookingModel booking)
        {
            string sqlTable = "set ";
            // Null dates, article or vendor leave the stored values unchanged rather than clearing
            // them; all other fields are overwritten.
            if (booking.TransactionDate is not null) sqlTable += $"buch_trdate = '{booking.TransactionDate?.ToString("yyyy-MM-dd HH;mm;ss")}', ";
            if (booking.DocumentDate is not null) sqlTable += $"buch_rcdate = '{booking.DocumentDate?.ToString("yyyy-MM-dd HH;mm;ss")}', ";
            sqlTable += $"buch_paid ={booking.CashSettled},";
            sqlTable += " buch_nettprg = " + booking.NetPriceTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + ",";
            sqlTable += "buch_brutprg = " + booking.BrutPriceTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "," ;
            sqlTable += "buch_text = @comment," ;
            sqlTable += "buch_accountD = @debitAccount," ;
            sqlTable += "buch_accountC = @creditAccount," ;
            sqlTable += "buch_nettpr = " + booking.NetSinglePrice.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "," ;
            sqlTable += $"buch_vat = {booking.MwSt}," ;
            sqlTable += $"buch_qty = {booking.Quantity} ," ;
            sqlTable += "buch_type = @bookingType ," ;
            sqlTable += $"buch_member = {booking.Member}";
            if (booking.Article is not null) sqlTable += $", buch_item = {booking.Article}";
            if (booking.Vendor is not null) sqlTable += $", buch_vendor = {booking.Vendor}";


            // As in DeleteBooking, a booking already stamped with buch_export is not changed and
            // no error is raised.
            string sqlString =
                $"update Bookings {sqlTable} where buch_id = '{booking.TransactionID}' and buch_export IS NULL;";

            using MySqlConnection connection = new MySqlConnection(currentSettingsProvider.Db_ConnectionString);
            connection.Open();
            var command = new MySqlCommand(sqlString, connection);
            command.Parameters.AddWithValue("@comment", booking.Comment ?? "");
            command.Parameters.AddWithValue("@debitAccount", booking.DebitAccount ?? "");
            command.Parameters.AddWithValue("@creditAccount", booking.CreditAccount ?? "");
            command.Parameters.AddWithValue("@bookingType", booking.BookingType ?? "");
            command.ExecuteNonQuery();

            connection.Close();
        }

        /// <summary>
        /// Sums the unexported bookings whose document date lies in the range, one row per
        /// credit/debit account pair, member and VAT rate. In the same batch it stamps buch_export
        /// on those bookings so the next call skips them.
        /// </summary>
        public List<VereinsfliegerModel> GetVereinsfliegerExport(DateTime startDate, DateTime endDate)
        {
            var vereinsfliegerExportbuchungen = new List<VereinsfliegerModel>();

            // The range is inclusive, from startDate at 00:00:00 to endDate at 23:59:59. Every
            // row's Datum is startDate as dd.MM.yyyy, and Buchungstext has the form "first last -
            // credit account description - start bis end". Steuerkonto takes the credit account's
            // tax account, else the debit account's. buch_export receives the current time as
            // yyyy-MM-dd-HH-mm.
            var sql = $"SELECT '{startDate:dd.MM.yyyy}'                                                                                                    AS Datum, \n" +
                            "       buch_accountc                                                                                                               AS Sollkonto, \n" +
                            "       buch_accountd                                                                                                               AS Habenkonto, \n" +
                            "       buch_vat                                                                                                                    AS MwSt, \n" +
                            "       Sum(buch_brutprg)                                                                                                           AS Bruttobetrag, \n" +
                            "       COALESCE(Account_C.k_taxacct, Account_D.k_taxacct)                                                                          AS Steuerkonto, \n" +
                            $"       Concat(acct_firstname, ' ', acct_lastname, ' - ', Account_C.k_desc, ' - {startDate:dd.MM.yyyy} bis {endDate:dd.MM.yyyy}')   AS Buchungstext \n" +
                            "FROM   Bookings \n" +
                            "       LEFT JOIN Member \n" +
                            "              ON buch_member = acct_id \n" +
                            "       LEFT JOIN Account AS Account_C \n" +
                            "              ON buch_accountc = Account_C.k_acct \n" +
                            "       LEFT JOIN Account AS Account_D \n" +
                            "              ON buch_accountd = Account_D.k_acct \n" +
                            $"WHERE  buch_rcdate >='{startDate:yyyy-MM-dd} 00:00:00' "+
                                $"AND buch_rcdate <='{endDate:yyyy-MM-dd} 23:59:59' \n" +
                            "       AND buch_export IS NULL \n" +
                            "GROUP  BY buch_accountc, \n" +
                            "          buch_accountd, \n" +
                            "          acct_firstname, \n" +
                            "          acct_lastname, \n" +
                            "          buch_vat, \n" +
                            "          Account_C.k_desc, \n" +
                            "          Account_D.k_desc, \n" +
                            "          Account_C.k_taxacct, \n" +
                            "          Account_D.k_taxacct; \n"+

                            "UPDATE Bookings \n" +
                            $"SET    buch_export = '{DateTime.Now:yyyy-MM-dd-HH-mm}' \n" +
                            $"WHERE  buch_rcdate >='{startDate:yyyy-MM-dd} 00:00:00' "+
                                $"AND buch_rcdate <='{endDate:yyyy-MM-dd} 23:59:59' \n" +
                            "       AND buch_export IS NULL;";

            using var connection = new MySqlConnection(currentSettingsProvider.Db_ConnectionString);
            connection.Open();
            var command = new MySqlCommand(sql, connection);
            MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                var buchung = new VereinsfliegerModel();
                vereinsfliegerExportbuchungen.Add(buchung);

                buchung.Datum =       readDbString(reader, "Datum");
                // Sollkonto and Habenkonto are read from each other's alias, so in the end
                // Sollkonto holds buch_accountd and Habenkonto holds buch_accountc.
                buchung.Sollkonto =   readDbString(reader, "Habenkonto");
                buchung.Habenkonto =  readDbString(reader, "Sollkonto");
                // A NULL sum reaches the model as 0 through readDbDecimal.
                buchung.Betrag =      Convert.ToDecimal(readDbDecimal(reader, "Bruttobetrag"));
                buchung.Steuerkonto = readDbString(reader, "Steuerkonto");
                buchung.MwSt =        readDbInt32(reader, "MwSt");
                buchung.Buchungstext= readDbString(reader, "Buchungstext");
            }
            connection.Close();

            return vereinsfliegerExportbuchungen;
        }

        /// <summary>
        /// Returns one member's bookings in the document-date range that have no buch_pdf stamp,
        /// whether or not they carry buch_export. VAT and net total are set to 0 and the member
        /// name to null; price_Member carries the article's sales price, or 0 when there is no
        /// article.
        /// </summary>
        public async Task<IEnumerable<BookingModel>> GetBookingsforPdfExport(int memberId, DateTime startDate, DateTime endDate)
        {
            await Task.CompletedTask;
            var bookings = new List<BookingModel>();

            var sql =
                "SELECT book.buch_id, book.buch_rcdate, book.buch_trdate, book.buch_item, book.buch_type, book.buch_qty, book.buch_brutprg, book.buch_text, art.itm_salesprice, art.itm_description " +
                "FROM  Bookings book LEFT JOIN Article art ON book.buch_item = art.itm_id" + 

                $" WHERE book.buch_rcdate >='{startDate:yyyy-MM-dd} 00:00:00' " +
                $"AND book.buch_rcdate <='{endDate:yyyy-MM-dd} 23:59:59'" +
                $" AND book.buch_pdf IS NULL AND book.buch_member = {memberId}";

            using var connection = new MySqlConnection(currentSettingsProvider.Db_ConnectionString);
            connection.Open();
            var command = new MySqlCommand(sql, connection);
            MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                var booking = new BookingModel(
                    transactionDate: readDbDateTime(reader, "buch_trdate"),
                    documentDate: readDbDateTime(reader, "buch_rcdate"),
                    article: readDbUInt64(reader, "buch_item"),
                    transactionId: readDbUInt64_notNull(reader, "buch_id"),
                    itemDescription: readDbString(reader,"itm_description"),
                    quantity: readDbInt32(reader, "buch_qty"),
                    mwst: 0,
                    netPriceTotal: 0,
                    brutPriceTotal: readDbDecimal(reader, "buch_brutprg"),
                    comment: readDbString(reader, "buch_text"),
                    bookingType: readDbString(reader, "buch_type"),
                    price_Member: readDbDecimal(reader, "itm_salesprice"),
                    MemberName: null);

                bookings.Add(booking);

            }

            return bookings;
        }

        /// <summary>
        /// Stamps buch_pdf on the given bookings with a single timestamp and returns that same
        /// value, so the caller can use exactly what was stored.
        /// </summary>
        public DateTime UpdateExportPDF(List<int> bookingIDs)
        {
            DateTime exportTime = DateTime.Now;
            var sqlTable = $"set buch_pdf = '{exportTime:yyyy-MM-dd HH;mm;ss}'";

            string whereValues = "";
            // Joins the ids with commas, so [3, 8, 15] gives '3,8,15'; an empty list leaves
            // whereValues empty and produces 'in ()'.
            for(int i = 0; i < bookingIDs.Count; i++)
            {
                whereValues += bookingIDs[i].ToString();
                if(i+1 < bookingIDs.Count)
                {
                    whereValues += ",";
                }
            }

            string sql = "update Bookings " + sqlTable + " where buch_id in (" + whereValues + ")";

            using MySqlConnection connection = new MySqlConnection(currentSettingsProvider.Db_ConnectionString);
            connection.Open();
            var command = new MySqlCommand(sql, connection);
            command.ExecuteNonQuery();

            return exportTime;
        }
    }
}
