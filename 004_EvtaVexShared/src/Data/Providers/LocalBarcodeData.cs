/*
 * Serves barcode reads and writes from DataLite. Only the two writes, save and remove, pass
 * through LocalWrite, which turns DataLite's bool into a SaveResult with a code; every read hands
 * back DataLite's task directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Local variant of <see cref="IBarcodeData"/> over DataLite.</summary>
    public sealed class LocalBarcodeData : IBarcodeData
    {
        /// <summary>
        /// A false from DataLite becomes LICENSE_READONLY when the licence is read-only at that
        /// moment, otherwise a plain failure.
        /// </summary>
        public Task<SaveResult> SaveBarcodeAsync(Barcode barcode) =>
            LocalWrite.RunAsync(() => DataLite.SaveBarcodeAsync(barcode));

        public Task<List<Barcode>> GetExistingBarcodesForOrderLineAsync(string orderNo, int orderLine) =>
            DataLite.GetExistingBarcodesForOrderLineAsync(orderNo, orderLine);

        /// <summary>
        /// The package is addressed by order number, order line, unit-quantity sequence and package
        /// sequence together, and the awaited result may be null.
        /// </summary>
        public async Task<Barcode?> GetBarcodeForPackageAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq) =>
            await DataLite.GetBarcodeForPackageAsync(orderNo, orderLine, unitQtySeq, pkgSeq);

        public Task<SaveResult> RemoveBarcodeAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq) =>
            LocalWrite.RunAsync(() => DataLite.RemoveBarcodeAsync(orderNo, orderLine, unitQtySeq, pkgSeq));

        public Task<PackingListInfo> GetPackagingListInfoAsync(string orderNo, int orderLine) =>
            DataLite.GetPackagingListInfoAsync(orderNo, orderLine);

        public Task<PackingListInfo> GetPackingListInfoAsync(string orderNo, int orderLine) =>
            DataLite.GetPackingListInfoAsync(orderNo, orderLine);

        public Task<int> GetYuklenenPaketMiktarAsync(string orderNo, int orderLine) =>
            DataLite.GetYuklenenPaketMiktarAsync(orderNo, orderLine);
    }
}
