/*
 * Maintains the Article table: lists articles with the tax percentage joined from Taxes, and
 * updates, inserts and deletes single articles by itm_id. Matchcode and description travel as
 * parameters, while prices, tax id and article id are written into the SQL text, with prices as
 * invariant-culture strings with two decimals. Inserting runs a batch that ends with
 * last_insert_id(), and that value is written back into the passed model so the caller's object
 * holds its new key.
 */
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using LightInject;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MySqlConnector;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuadaRel.Core.Services
{
    public class ArtikelService : DatabaseService, IArtikelService
    {
        private ISettingsProvider settingsProvider = IoC_Manager.ServiceContainer.GetInstance<ISettingsProvider>();

        public async Task<IEnumerable<ArtikelModel>> GetAllArtikelAsync(string searchText)
        {
            await Task.CompletedTask;
            var artikels = new List<ArtikelModel>();

            // The LEFT JOIN keeps articles whose itm_tax has no matching Taxes row; their
            // sales_percent is NULL and reaches the model as 0 through readDbInt32.
            var sql = "select itm_id, itm_code, itm_description, itm_salesprice, itm_extprice, itm_tax, sales_percent from Article " +
                    " left join Taxes on itm_tax = sales_taxid ";
            string regexText = null;
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                var words = searchText.Split(' ').Where(w => !string.IsNullOrWhiteSpace(w)).ToArray();
                regexText = string.Join("|", words.Select(Regex.Escape));

                // The tax id is matched as text, so a search for "7" finds tax ids 7 and 17 as
                // well as descriptions containing a 7.
                sql = sql +
                    "where itm_description REGEXP @regexText " +
                    "or itm_tax REGEXP @regexText ";
            }
            sql = sql + "ORDER BY itm_description asc";

            using var connection = new MySqlConnection(settingsProvider.Db_ConnectionString);
            connection.Open();
            var command = new MySqlCommand(sql, connection);
            if (regexText != null) command.Parameters.AddWithValue("@regexText", regexText);
            MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // itm_id is read without a NULL check; prices read as NULL become 0.
                var artikel = new ArtikelModel(
                    itemId: readDbUInt64_notNull(reader, "itm_id"),
                    matchcode: readDbString(reader, "itm_code"),
                    description: readDbString(reader, "itm_description"),
                    sellingPrice_Members: readDbDecimal(reader, "itm_salesprice"),
                    sellingPrice_Guests: readDbDecimal(reader, "itm_extprice"),
                    mwst: readDbInt32(reader, "itm_tax"),
                    mwstPercentage: readDbInt32(reader, "sales_percent"));

                artikels.Add(artikel);
            }
            connection.Close();

            return artikels;
        }

        public void UpdateArtikel(ArtikelModel artikel)
        {
            string sqlString =
                "update Article " +
                "set itm_code = @matchcode," +
                "itm_description = @description," +
                "itm_salesprice = '" + artikel.SellingPrice_Members.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "'," +
                $"itm_extprice = '{artikel.SellingPrice_Guests.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}'," +
                $"itm_tax = '{artikel.TaxId}' " +
                $"where itm_id = '{artikel.ArtikelID}'";

            using MySqlConnection connection = new MySqlConnection(settingsProvider.Db_ConnectionString);
            connection.Open();
            MySqlCommand command = new MySqlCommand(sqlString, connection);
            command.Parameters.AddWithValue("@matchcode", artikel.Matchcode ?? "");
            command.Parameters.AddWithValue("@description", artikel.Description ?? "");
            command.ExecuteNonQuery();
        }

        public void NewArtikel(ArtikelModel artikel)
        {
            string sqlString =
                "INSERT INTO Article (itm_code,itm_description, itm_salesprice, itm_extprice, itm_tax)" +
                $"VALUES (@matchcode, @description, '{artikel.SellingPrice_Members.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}', " +
                $"'{artikel.SellingPrice_Guests.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}', '{artikel.TaxId}'); select last_insert_id()";

            using MySqlConnection connection = new MySqlConnection(settingsProvider.Db_ConnectionString);
            connection.Open();
            MySqlCommand command = new MySqlCommand(sqlString, connection);
            command.Parameters.AddWithValue("@matchcode", artikel.Matchcode ?? "");
            command.Parameters.AddWithValue("@description", artikel.Description ?? "");
            // ExecuteScalar returns the first value of the first result set; the INSERT yields
            // none, so that value is the id from last_insert_id(). The unboxing cast needs the
            // driver to return it as a ulong.
            ulong id = (ulong)command.ExecuteScalar();
            // The new key is stored on the caller's model, so later UpdateArtikel or DeleteArtikel
            // calls with this object address the inserted row.
            artikel.ArtikelID = id;
        }

        public void DeleteArtikel(ArtikelModel artikel)
        {
            // Rows are matched by itm_id alone; an id with no row deletes nothing and raises no
            // error.
            string sqlString =
                $"DELETE FROM Article WHERE itm_id = '{artikel.ArtikelID}'";

            using MySqlConnection connection = new MySqlConnection(settingsProvider.Db_ConnectionString);
            connection.Open();
            MySqlCommand command = new MySqlCommand(sqlString, connection);
            command.ExecuteNonQuery();
        }
    }
}
