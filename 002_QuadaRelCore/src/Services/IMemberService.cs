/*
 * Declares member storage: a listing optionally narrowed by searchText, a listing of members for
 * an export period, and create, update and delete.
 */
using QuadaRel.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaRel.Core.Services
{
    public interface IMemberService
    {
        /// <summary>
        /// searchText defaults to null, so callers may omit it.
        /// </summary>
        Task<IEnumerable<MemberModel>> GetAllMembersAsync(string searchText = null);

        Task<IEnumerable<MemberModel>> GetAllMembersAsyncForExport(DateTime startDate, DateTime endDate);

        void NewMember(MemberModel member);

        void UpdateMember(MemberModel member);

        void DeleteMember(MemberModel member);
    }
}
