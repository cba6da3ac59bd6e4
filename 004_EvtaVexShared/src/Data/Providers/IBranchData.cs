/*
 * Contract for the company's branch records. AddDataProviders registers LocalBranchData and
 * ApiBranchData, and callers of this interface get RoutedBranchData.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>The company's branches (şubeler).</summary>
    public interface IBranchData
    {
        Task<List<CompanyBranch>> GetCompanyBranchesAsync(string companyId, string? subeKodu = null);
        Task<bool> BranchExistsAsync(string subeKodu, string companyId);
        /// <summary>
        /// Save and delete return a success flag paired with a message for the caller to show.
        /// </summary>
        Task<(bool Success, string Message)> SaveCompanyBranchAsync(CompanyBranch b);
        Task<(bool Success, string Message)> DeleteCompanyBranchAsync(string subeKodu, string companyId);
    }
}
