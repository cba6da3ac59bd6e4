/*
 * Forwards each draft-cart operation to DataLite with device: true, so drafts go to the device's
 * file whichever database DataLite is using.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Services.Tmp
{
    /// <summary>
    /// <see cref="ITmpLocalStore"/> over the device's sevkiyat.sqlite (DatabaseConfig's local
    /// file), whatever database DataLite works on.
    /// </summary>
    public sealed class LocalTmpStore : ITmpLocalStore
    {
        /// <summary>
        /// True only when DataLite is not on MySQL and its connection string equals the local
        /// SQLite one exactly. The comparison is ordinal, so two different spellings of the same
        /// file count as different.
        /// </summary>
        public bool IsSameAsSystemDb =>
            !DataLite.IsMySQL && DataLite.EffectiveConnectionString == DatabaseConfig.LocalSqliteConnectionString;

        public Task EnsureSchemaAsync() => DataLite.EnsureLocalTmpSchemaAsync();

        public Task<bool> SaveAsync(List<TmpLoadingLine> lines, List<TmpBarcode> packages) =>
            DataLite.SaveTmpLoadingAsync(lines, packages, device: true);

        public Task<List<TmpLoadingSummary>> ListAsync(string companyId) => DataLite.ListTmpLoadingAsync(companyId, device: true);

        public Task<(List<TmpLoadingLine> Lines, List<TmpBarcode> Packages)> GetAsync(string tmpNo) =>
            DataLite.GetTmpLoadingAsync(tmpNo, device: true);

        public Task<bool> DeleteAsync(string tmpNo) => DataLite.DeleteTmpLoadingAsync(tmpNo, device: true);
    }
}
