/*
 * Declares article storage: an awaitable listing, optionally narrowed by searchText, plus update,
 * delete and create calls that return nothing.
 */
using QuadaRel.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaRel.Core.Services
{
    public interface IArtikelService
    {
        Task<IEnumerable<ArtikelModel>> GetAllArtikelAsync(string searchText = null);

        void UpdateArtikel(ArtikelModel artikel);
        
        void DeleteArtikel(ArtikelModel artikel);
        
        void NewArtikel(ArtikelModel artikel);
    }
}
