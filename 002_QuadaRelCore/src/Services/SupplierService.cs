/*
 * Reads and writes rows of the Vendor table: a searchable list and single-row update, insert and
 * delete. Each call uses its own connection, opened from the settings provider's connection
 * string, and null strings are written as empty strings.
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
    public class SupplierService: DatabaseService, ISupplierService
    {
        private ISettingsProvider settingsProvider = IoC_Manager.ServiceContainer.GetInstance<ISettingsProvider>();

        /// <summary>
        /// Blank search text returns every supplier; otherwise a row matches when its name or code
        /// contains any space-separated word, each escaped and joined with "|", so "ab cd" becomes
        /// the pattern "ab|cd".
        /// </summary>
        public async Task<IEnumerable<SupplierModel>> GetAllSuppliersAsync(string searchText)
        {
            await Task.CompletedTask;
            List<SupplierModel> suppliers = new List<SupplierModel>();
            string GetTable = "select * from Vendor ";
            string regexText = "";

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                string[] words = searchText.Split(' ').Where(w => !string.IsNullOrWhiteSpace(w)).ToArray();
                regexText = string.Join("|", words.Select(Regex.Escape));
                GetTable = GetTable +
                    "where vnd_name REGEXP @regexText " +
                    "or vnd_code REGEXP @regexText ";
            }
            // The sort is appended after the optional filter so that it follows any where clause,
            // giving names in ascending order.
            GetTable = GetTable + "ORDER BY vnd_name asc";
            using MySqlConnection conn = new MySqlConnection(settingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(GetTable, conn);
            cmd.Parameters.AddWithValue("@regexText", regexText);
            var reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                var supplier = new SupplierModel();
                suppliers.Add(supplier);
                // When the helper yields null, the ID falls back to 0.
                supplier.ID = readDbUInt64(reader, "vnd_id") ?? default(ulong); ;
                supplier.Matchcode = readDbString(reader, "vnd_code");
                supplier.Name = readDbString(reader, "vnd_name");
                supplier.Comment = readDbString(reader, "vnd_info");
            }
            conn.Close();
            return suppliers;
        }

        /// <summary>
        /// Overwrites code, name and comment of the row whose vnd_id equals ID; when no row
        /// matches, nothing changes and no error is raised.
        /// </summary>
        public void UpdateSupplier(SupplierModel supplier)
        {
            string UpdateSupplier = "update Vendor set vnd_code = @matchcode, vnd_name = @name, " +
                "vnd_info = @comment " +
                "where vnd_id = @id";
            using MySqlConnection conn = new MySqlConnection(settingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(UpdateSupplier, conn);
            cmd.Parameters.AddWithValue("@matchcode", supplier.Matchcode ?? "");
            cmd.Parameters.AddWithValue("@name", supplier.Name ?? "");
            cmd.Parameters.AddWithValue("@comment", supplier.Comment ?? "");
            cmd.Parameters.AddWithValue("@id", supplier.ID);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts the supplier and fetches last_insert_id() in the same command and connection,
        /// then stores the new id in the passed model so the caller can go on using that object.
        /// </summary>
        public void NewSupplier(SupplierModel supplier)
        {
            string NewSupplier = "INSERT INTO Vendor (vnd_code, vnd_name, vnd_info)" +
                "VALUES (@matchcode, @name, @comment); " +
                "select last_insert_id();";
            using MySqlConnection conn = new MySqlConnection(settingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(NewSupplier, conn);
            cmd.Parameters.AddWithValue("@matchcode", supplier.Matchcode ?? "");
            cmd.Parameters.AddWithValue("@name", supplier.Name ?? "");
            cmd.Parameters.AddWithValue("@comment", supplier.Comment ?? "");
            var id = (ulong)cmd.ExecuteScalar();
            supplier.ID = id;
        }

        /// <summary>
        /// Deletes by ID only; the model's other fields play no part.
        /// </summary>
        public void DeleteSupplier(SupplierModel supplier)
        {
            string DeleteSupplier = "DELETE FROM Vendor WHERE vnd_id = @id";
            using MySqlConnection conn = new MySqlConnection(settingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(DeleteSupplier, conn);
            cmd.Parameters.AddWithValue("@id", supplier.ID);

            cmd.ExecuteNonQuery();            
        }
    }
}
