using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// The system store of draft loading carts (tmp_loading / tmp_barcodes in the business
    /// database). A failure to reach the database returns Fail("OFFLINE"): only then does
    /// TmpLoadingStore fall back to the device's own store.
    /// </summary>
    public interface ITmpLoadingData
    {
        Task<SaveResult> SaveAsync(List<TmpLoadingLine> lines, List<TmpBarcode> packages);
        Task<List<TmpLoadingSummary>> ListAsync(string companyId);
        Task<(List<TmpLoadingLine> Lines, List<TmpBarcode> Packages)> GetAsync(string tmpNo);
        Task<SaveResult> DeleteAsync(string tmpNo);
    }
}
