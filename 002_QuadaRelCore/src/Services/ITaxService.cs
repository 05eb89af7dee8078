/*
 * Gives awaitable access to the full tax list and to the no, low and high tax entries.
 */
using QuadaRel.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaRel.Core.Services
{
    public interface ITaxService
    {
        Task<List<TaxModel>> GetTaxes();

        Task<TaxModel> GetNoTax();

        Task<TaxModel> GetLowTax();

        Task<TaxModel> GetHighTax();
    }
}
