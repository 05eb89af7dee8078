/*
 * Declares supplier storage: an awaitable listing, optionally narrowed by searchText, plus create,
 * update and delete calls that return nothing.
 */
using QuadaRel.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaRel.Core.Services
{
    public interface ISupplierService
    {
        Task<IEnumerable<SupplierModel>> GetAllSuppliersAsync(string searchText = null);

        void NewSupplier(SupplierModel supplier);

        void UpdateSupplier(SupplierModel supplier);

        void DeleteSupplier(SupplierModel supplier);
    }
}
