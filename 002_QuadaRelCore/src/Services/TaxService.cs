/*
 * Loads the tax rates from the Taxes table and picks the three fixed rates by id. Each lookup
 * reloads the whole table through GetTaxes, and the lookups are explicit interface members,
 * reachable only through ITaxService.
 */
using QuadaRel.Core.Exceptions;
using QuadaRel.Core.Models;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuadaRel.Core.Services
{
    public class TaxService : DatabaseService, ITaxService
    {
        /// <summary>
        /// Takes its connection string from the base class's settings provider and maps sales_taxid
        /// and sales_percent, read as 32-bit integers, to TaxID and Value.
        /// </summary>
        public async Task<List<TaxModel>> GetTaxes()
        {
            await Task.CompletedTask;
            List<TaxModel> taxModels = new List<TaxModel>();
            String GetTable = "select * from Taxes";

            using MySqlConnection conn = new MySqlConnection(currentSettingsProvider.Db_ConnectionString);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand(GetTable, conn);

            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var taxModel = new TaxModel();
                taxModels.Add(taxModel);
                taxModel.TaxID = reader.GetInt32(reader.GetOrdinal("sales_taxid"));
                taxModel.Value = reader.GetInt32(reader.GetOrdinal("sales_percent"));
            }
            conn.Close();
            return taxModels;
        }

        /// <summary>
        /// Id 1 is no tax, 2 the low rate and 3 the high rate; when the id is absent, a
        /// TaxNotFoundException is thrown instead of returning null.
        /// </summary>
        async Task<TaxModel> ITaxService.GetNoTax()
        {
            await Task.CompletedTask;
            var taxes = await GetTaxes();
            var result = taxes?.Find(tax => tax.TaxID == 1);
            if (result != null) return result;
            throw new TaxNotFoundException("Steuer mit ID 1 (Keine Steuer) nicht gefunden. Prüfen Sie die Datenbank-Konfiguration.");
        }

        async Task<TaxModel> ITaxService.GetLowTax()
        {
            await Task.CompletedTask;
            var taxes = await GetTaxes();
            var result = taxes?.Find(tax => tax.TaxID == 2);
            if (result != null) return result;
            throw new TaxNotFoundException("Steuer mit ID 2 (Niedrige Steuer) nicht gefunden. Prüfen Sie die Datenbank-Konfiguration.");
        }

        async Task<TaxModel> ITaxService.GetHighTax()
        {
            await Task.CompletedTask;
            var taxes = await GetTaxes();
            var result = taxes?.Find(tax => tax.TaxID == 3);
            if (result != null) return result;
            throw new TaxNotFoundException("Steuer mit ID 3 (Hohe Steuer) nicht gefunden. Prüfen Sie die Datenbank-Konfiguration.");
        }
    }
}
