/*
 * Declares account storage: an awaitable listing, optionally narrowed by searchText, plus create,
 * update and delete calls that return nothing.
 */
using QuadaRel.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaRel.Core.Services
{
    public interface IAccountService
    {
        Task<IEnumerable<AccountModel>> GetAllAccountsAsync(string searchText = null);

        void NewAccount(AccountModel account);

        void UpdateAccount(AccountModel account);

        void DeleteAccount(AccountModel account);
    }
}
