using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Services.Tmp
{
    /// <summary>
    /// Draft carts kept in the device's own SQLite file, for when the system database cannot be
    /// reached.
    /// </summary>
    public interface ITmpLocalStore
    {
        /// <summary>True when the system store already is this device's SQLite file.</summary>
        bool IsSameAsSystemDb { get; }
        Task EnsureSchemaAsync();
        Task<bool> SaveAsync(List<TmpLoadingLine> lines, List<TmpBarcode> packages);
        Task<List<TmpLoadingSummary>> ListAsync(string companyId);
        Task<(List<TmpLoadingLine> Lines, List<TmpBarcode> Packages)> GetAsync(string tmpNo);
        Task<bool> DeleteAsync(string tmpNo);
    }
}
