using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Scanned package barcodes and the packing-list summaries of an order line.</summary>
    public interface IBarcodeData
    {
        Task<SaveResult> SaveBarcodeAsync(Barcode barcode);
        Task<List<Barcode>> GetExistingBarcodesForOrderLineAsync(string orderNo, int orderLine);
        Task<Barcode?> GetBarcodeForPackageAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq);
        Task<SaveResult> RemoveBarcodeAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq);
        Task<PackingListInfo> GetPackagingListInfoAsync(string orderNo, int orderLine);
        Task<PackingListInfo> GetPackingListInfoAsync(string orderNo, int orderLine);
        /// <summary>Loaded package count; -1 when it could not be read.</summary>
        Task<int> GetYuklenenPaketMiktarAsync(string orderNo, int orderLine);
    }
}
