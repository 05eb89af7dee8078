/*
 * Reads, updates, inserts and deletes rows of the Account table, and each method opens its own
 * MySQL connection using the connection string from the settings provider. The list query can be
 * narrowed by a word search on the description and is always sorted by description. The write
 * methods find a row by its account number k_acct and pass every text value as a parameter,
 * storing null fields as empty strings.
 */
using QuadaRel.Core.Helpers;
using QuadaRel.Core.Models;
using LightInject;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuadaRel.Core.Services
{
    public class AccountService : DatabaseService, IAccountService
    {
        /// <summary>
        /// Resolved from the container when the service is constructed, separately from the
        /// inherited currentSettingsProvider; only its connection string is used here.
        /// </summary>
        private ISettingsProvider settingsProvider = IoC_Manager.ServiceContainer.GetInstance<ISettingsProvider>();

        public async Task<IEnumerable<AccountModel>> GetAllAccountsAsync(string searchText)
        {
            // Awaiting an already completed task does not yield, so the query below runs
            // synchronously on the caller's thread and the returned task is already finished.
            await Task.CompletedTask;
            var accounts = new List<AccountModel>();

            var sql = "select * from Account ";
            string regexText = null;
            // Null, empty or blank-only search text leaves regexText null, so no WHERE clause and
            // no parameter are added and all accounts are returned.
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // Blank-separated words become a regex alternation, e.g. "bar  fuel" ->
                // "bar|fuel", matching descriptions that contain either word. Each word is escaped,
                // so "(7%)" is matched as plain text.
                var words = searchText.Split(' ').Where(w => !string.IsNullOrWhiteSpace(w)).ToArray();
                regexText = string.Join("|", words.Select(Regex.Escape));

                sql = sql + "where k_desc REGEXP @regexText ";
            }
            sql = sql + "order by k_desc ";

            using var connection = new MySqlConnection(settingsProvider.Db_ConnectionString);
            connection.Open();
            var command = new MySqlCommand(sql, connection);
            if (regexText != null) command.Parameters.AddWithValue("@regexText", regexText);
            MySqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                var acc = new AccountModel();
                accounts.Add(acc);

                acc.Account = readDbString(reader, "k_acct");
                acc.TaxAccount = readDbString(reader, "k_taxAcct");
                acc.Description = readDbString(reader, "k_desc");
            }
            connection.Close();

            return accounts;
        }

        public void UpdateAccount(AccountModel account)
        {
            // The same @account value is both assigned and used to find the row, so the account
            // number itself cannot be changed here. An AccountModel whose number is not in the
            // table updates zero rows without an error.
            string sqlString =
                "update Account " +
                "set k_acct = @account, k_desc = @description, k_taxAcct = @taxAccount " +
                "where k_acct = @account";

            using MySqlConnection connection = new MySqlConnection(settingsProvider.Db_ConnectionString);
            connection.Open();
            MySqlCommand command = new MySqlCommand(sqlString, connection);
            command.Parameters.AddWithValue("@account", account.Account ?? "");
            command.Parameters.AddWithValue("@description", account.Description ?? "");
            command.Parameters.AddWithValue("@taxAccount", account.TaxAccount ?? "");
            command.ExecuteNonQuery();
        }

        public void NewAccount(AccountModel account)
        {
            string sqlString =
                "INSERT INTO Account (k_acct, k_desc, k_taxAcct) VALUES (" +
                "@account, @description, @taxAccount);";

            using MySqlConnection connection = new MySqlConnection(settingsProvider.Db_ConnectionString);
            connection.Open();
            MySqlCommand command = new MySqlCommand(sqlString, connection);
            command.Parameters.AddWithValue("@account", account.Account ?? "");
            command.Parameters.AddWithValue("@description", account.Description ?? "");
            command.Parameters.AddWithValue("@taxAccount", account.TaxAccount ?? "");
            command.ExecuteNonQuery();
        }

        public void DeleteAccount(AccountModel account)
        {
            string sqlString =
                "DELETE FROM Account WHERE k_acct = @account";

            using MySqlConnection connection = new MySqlConnection(settingsProvider.Db_ConnectionString);
            connection.Open();
            MySqlCommand command = new MySqlCommand(sqlString, connection);
            // A null Account becomes the empty string, so the delete then matches only a row whose
            // k_acct is empty.
            command.Parameters.AddWithValue("@account", account.Account ?? "");
            command.ExecuteNonQuery();
        }
    }
}
