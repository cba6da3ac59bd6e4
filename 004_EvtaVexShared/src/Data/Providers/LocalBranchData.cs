/*
 * Answers branch queries and edits for a company straight from DataLite, adding nothing of its
 * own. Save and delete return DataLite's success flag and message as they are, without LocalWrite,
 * so they carry no SaveResult code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Local variant of <see cref="IBranchData"/> over DataLite.</summary>
    public sealed class LocalBranchData : IBranchData
    {
        public Task<List<CompanyBranch>> GetCompanyBranchesAsync(string companyId, string? subeKodu = null) =>
            DataLite.GetCompanyBranchesAsync(companyId, subeKodu);

        public Task<bool> BranchExistsAsync(string subeKodu, string companyId) =>
            DataLite.BranchExistsAsync(subeKodu, companyId);

        /// <summary>
        /// The router and callers read only the flag and message; no exception is caught here.
        /// </summary>
        public Task<(bool Success, string Message)> SaveCompanyBranchAsync(CompanyBranch b) =>
            DataLite.SaveCompanyBranchAsync(b);

        public Task<(bool Success, string Message)> DeleteCompanyBranchAsync(string subeKodu, string companyId) =>
            DataLite.DeleteCompanyBranchAsync(subeKodu, companyId);
    }
}
