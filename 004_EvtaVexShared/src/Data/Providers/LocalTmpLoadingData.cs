using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// The system store of draft carts over DataLite's business database. There is no cloud
    /// variant. A database that cannot be opened gives OFFLINE, so TmpLoadingStore keeps the
    /// cart on the device instead.
    /// </summary>
    public sealed class LocalTmpLoadingData : ITmpLoadingData
    {
        public async Task<SaveResult> SaveAsync(List<TmpLoadingLine> lines, List<TmpBarcode> packages)
        {
            try { return await LocalWrite.RunAsync(() => DataLite.SaveTmpLoadingAsync(lines, packages)); }
            catch (DbException ex) { return SaveResult.Fail("OFFLINE", ex.Message); }
        }

        public Task<List<TmpLoadingSummary>> ListAsync(string companyId) => DataLite.ListTmpLoadingAsync(companyId);

        public Task<(List<TmpLoadingLine> Lines, List<TmpBarcode> Packages)> GetAsync(string tmpNo) =>
            DataLite.GetTmpLoadingAsync(tmpNo);

        public async Task<SaveResult> DeleteAsync(string tmpNo)
        {
            try { return await LocalWrite.RunAsync(() => DataLite.DeleteTmpLoadingAsync(tmpNo)); }
            catch (DbException ex) { return SaveResult.Fail("OFFLINE", ex.Message); }
        }
    }
}
