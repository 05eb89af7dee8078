/*
 * Reads and writes rows of the MySQL Member table: a search list, a list of members with bookings
 * in a period along with their export counts, and single-row update, insert and delete. Each call
 * opens its own connection from the settings provider's connection string and runs synchronously;
 * the async methods return an already completed task. Column values are copied into MemberModel
 * objects through the base class's reader helpers, and null strings are written as empty strings.
 */
using QuadaRel.Core.Models;
using LightInject;
using MySqlConnector;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using QuadaRel.Core.Helpers;

namespace QuadaRel.Core.Services
{
    public class MemberService: DatabaseService, IMemberService
    {
        /// <summary>
        /// Resolved from the IoC container when the service is created.
        /// </summary>
        private ISettingsProvider settingsProvider = IoC_Manager.ServiceContainer.GetInstance<ISettingsProvider>();

        /// <summary>
        /// Blank search text returns all members; otherwise a row matches when its last name, first
        /// name, mail or code contains any of the words. Words are split on spaces, blank ones are
        /// dropped, and each is escaped before they are joined with "|", so "ab  cd" becomes the
        /// pattern "ab|cd". Results are ordered by last name.
        /// </summary>
        public async Task<IEnumerable<MemberModel>> GetAllMembersAsync(string searchText)
        {
            await Task.CompletedTask;
            List<MemberModel> members = new List<MemberModel>();
            string GetTable = "select * from Member ";
            string regexText = "";

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                string[] words = searchText.Split(' ').Where(w => !string.IsNullOrWhiteSpace(w)).ToArray();
                regexText = string.Join("|", words.Select(Regex.Escape));
                GetTable = GetTable +
                    "where acct_lastname REGEXP @regexText " +
                    "or acct_firstname REGEXP @regexText " +
                    "or acct_mail REGEXP @regexText " +
                    "or acct_code REGEXP @regexText ";
            }
            GetTable = GetTable + "order by acct_lastname ";
            using MySqlConnection conn = new MySqlConnection(settingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(GetTable, conn);
            cmd.Parameters.AddWithValue("@regexText", regexText);

            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {                                          
                var member = new MemberModel();
                members.Add(member);
                member.Matchcode = readDbString(reader, "acct_code");
                member.LastName = readDbString(reader, "acct_lastname");
                member.Name = readDbString(reader, "acct_firstname");
                member.MemberID = readDbUInt64_notNull(reader, "acct_id");
                member.ActiveStatus = readDbBool(reader, "acct_active");
                member.EMail = readDbString(reader, "acct_mail");
                member.VereinsfliegerAcct = readDbString(reader, "acct_vfacct");                
            }
            conn.Close();
            return members;
        }

        /// <summary>
        /// Returns only members with at least one booking whose receipt date lies in the period,
        /// each with four counts: bookings without and with a PDF stamp, and without and with a CSV
        /// stamp. The range runs from 00:00:00 on the start date to 23:59:59 on the end date, so a
        /// start and end on the same day cover that whole day. Results are ordered by first name,
        /// then last name.
        /// </summary>
        public async Task<IEnumerable<MemberModel>> GetAllMembersAsyncForExport(System.DateTime startDate, System.DateTime endDate)
        {
            await Task.CompletedTask;
            List<MemberModel> members = new List<MemberModel>();
            // The dates are formatted into the SQL text as yyyy-MM-dd rather than bound as
            // parameters, so any time of day in the arguments never reaches the query.
            string GetTable = "select *, " + string.Format
                ("(SELECT COUNT(*) from Bookings WHERE buch_member = acct_id AND buch_pdf IS NULL " +
                "AND buch_rcdate >='{0:yyyy-MM-dd} 00:00:00' AND buch_rcdate <='{1:yyyy-MM-dd} 23:59:59') AS CountPDFNotExported, ", startDate, endDate) +
                string.Format("(SELECT COUNT(*) from Bookings WHERE buch_member = acct_id AND buch_pdf IS NOT NULL " +
                "AND buch_rcdate >='{0:yyyy-MM-dd} 00:00:00' AND buch_rcdate <='{1:yyyy-MM-dd} 23:59:59') AS CountPDFExported, ", startDate, endDate) +
                string.Format("(SELECT COUNT(*) from Bookings WHERE buch_member = acct_id AND buch_export IS NULL " +
                "AND buch_rcdate >='{0:yyyy-MM-dd} 00:00:00' AND buch_rcdate <='{1:yyyy-MM-dd} 23:59:59') AS CountCSVNotExported, ", startDate, endDate) +
                string.Format("(SELECT COUNT(*) from Bookings WHERE buch_member = acct_id AND buch_export IS NOT NULL " +
                "AND buch_rcdate >='{0:yyyy-MM-dd} 00:00:00' AND buch_rcdate <='{1:yyyy-MM-dd} 23:59:59') AS CountCSVExported " , startDate, endDate) +
                "from Member having CountPDFNotExported > 0 or CountPDFExported > 0 or CountCSVNotExported > 0 or CountCSVExported > 0 order by acct_firstname, acct_lastname";
            using MySqlConnection conn = new MySqlConnection(settingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(GetTable, conn);

            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var member = new MemberModel();
                members.Add(member);
                member.Matchcode = readDbString(reader, "acct_code");
                member.LastName = readDbString(reader, "acct_lastname");
                member.Name = readDbString(reader, "acct_firstname");
                member.MemberID = readDbUInt64_notNull(reader, "acct_id");
                member.ActiveStatus = readDbBool(reader, "acct_active");
                member.EMail = readDbString(reader, "acct_mail");
                member.VereinsfliegerAcct = readDbString(reader, "acct_vfacct");
                member.CountPDFNotExported = readDbUInt64_notNull(reader, "CountPDFNotExported");
                member.CountPDFExported = readDbUInt64_notNull(reader, "CountPDFExported");
                member.CountCSVNotExported = readDbUInt64_notNull (reader, "CountCSVNotExported");
                member.CountCSVExported = readDbUInt64_notNull(reader, "CountCSVExported"); 
            }
            conn.Close();
            return members;
        }

        /// <summary>
        /// Overwrites every editable column of the row whose acct_id equals MemberID; when no row
        /// matches, nothing changes and no error is raised.
        /// </summary>
        public void UpdateMember(MemberModel member)
        {
            string UpdateMember = "update Member set acct_code = @matchcode, acct_lastname = @lastName, acct_firstname = @name, acct_active = @active, acct_mail = @mail," +
                " acct_vfacct = @vfAcct where acct_id = @id";
            using MySqlConnection conn = new MySqlConnection(settingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(UpdateMember, conn);
            cmd.Parameters.AddWithValue("@matchcode", member.Matchcode ?? "");
            cmd.Parameters.AddWithValue("@lastName", member.LastName ?? "");
            cmd.Parameters.AddWithValue("@name", member.Name ?? "");
            cmd.Parameters.AddWithValue("@active", member.ActiveStatus);
            cmd.Parameters.AddWithValue("@mail", member.EMail ?? "");
            cmd.Parameters.AddWithValue("@vfAcct", member.VereinsfliegerAcct ?? "");
            cmd.Parameters.AddWithValue("@id", member.MemberID);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts the member and reads the new id in the same command, because last_insert_id()
        /// only sees inserts made on its own connection. The id is written back into the passed
        /// model, so the caller's object refers to the new row afterwards; the cast expects the
        /// value as an unsigned 64-bit number.
        /// </summary>
        public void NewMember(MemberModel member)
        {
            string NewMember = "INSERT INTO Member (acct_code, acct_lastname, acct_firstname, acct_active, acct_mail, acct_vfacct)" +
                "VALUES (@matchcode, @lastName, @name, @active, @mail, @vfAcct); select last_insert_id()";
            using MySqlConnection conn = new MySqlConnection(settingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(NewMember, conn);
            cmd.Parameters.AddWithValue("@matchcode", member.Matchcode ?? "");
            cmd.Parameters.AddWithValue("@lastName", member.LastName ?? "");
            cmd.Parameters.AddWithValue("@name", member.Name ?? "");
            cmd.Parameters.AddWithValue("@active", member.ActiveStatus);
            cmd.Parameters.AddWithValue("@mail", member.EMail ?? "");
            cmd.Parameters.AddWithValue("@vfAcct", member.VereinsfliegerAcct ?? "");
            var id = (ulong)cmd.ExecuteScalar();
            member.MemberID = id;            
        }

        /// <summary>
        /// Deletes the row whose acct_id equals MemberID; the model's other fields are ignored.
        /// </summary>
        public void DeleteMember(MemberModel member)
        {
            string DeleteMember = "DELETE FROM Member WHERE acct_id = @id";
            using MySqlConnection conn = new MySqlConnection(settingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(DeleteMember, conn);
            cmd.Parameters.AddWithValue("@id", member.MemberID);

            cmd.ExecuteNonQuery();            
        }

    }
}
