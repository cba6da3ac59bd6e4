/*
 * Implements the barcode data layer over HTTP. Every method asks the injected IDataApiClient for
 * an HttpClient and sends one request to an api/data route. Reads go through
 * DataApiHttp.GetDataAsync into a small private class that matches the reply shape. A missing
 * reply becomes an empty list, null, a default PackingListInfo or -1. The save and remove methods
 * hand the whole request to DataApiHttp.WriteAsync as a lambda and return its SaveResult.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Remote/REST variant of the barcode-data layer (<see cref="IBarcodeData"/>). Each
    /// call is a single HTTP request to the data API.
    /// </summary>
    public sealed class ApiBarcodeData : IBarcodeData
    {
        private readonly IDataApiClient _client;
        public ApiBarcodeData(IDataApiClient client) { _client = client; }

        // ---- Barkod kayıt ------------------------------------------------------

        public Task<SaveResult> SaveBarcodeAsync(Barcode barcode) =>
            DataApiHttp.WriteAsync(async () => await (await _client.GetAsync()).PostAsJsonAsync("api/data/barcode", barcode, DataApiHttp.Json));

        /// <summary>
        /// Reply shape for the list route. Items starts as an empty list, so a reply that lacks the
        /// property still gives a usable list.
        /// </summary>
        private sealed class BarcodeList { public List<Barcode> Items { get; set; } = new(); }

        /// <summary>
        /// Reads every barcode of one order line. The order number goes through DataApiHttp.Esc,
        /// while the int line number is formatted straight into the query.
        /// </summary>
        public async Task<List<Barcode>> GetExistingBarcodesForOrderLineAsync(string orderNo, int orderLine)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<BarcodeList>(c,
                $"api/data/barcodes?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}");
            // When no wrapper is parsed, the method returns an empty list, so callers can iterate
            // without a null check.
            return r?.Items ?? new();
        }

        private sealed class BarcodeResult { public Barcode? Barcode { get; set; } }

        /// <summary>
        /// One package is addressed by four keys: order number, order line, unit-quantity sequence
        /// and package sequence. RemoveBarcodeAsync builds the same query string.
        /// </summary>
        public async Task<Barcode?> GetBarcodeForPackageAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<BarcodeResult>(c,
                $"api/data/barcode?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}&unitQtySeq={unitQtySeq}&pkgSeq={pkgSeq}");
            // Null comes back both when no wrapper is parsed and when the reply has no Barcode.
            return r?.Barcode;
        }

        /// <summary>
        /// Uses the same api/data/barcode path as the POST save and the single GET read; only the
        /// HTTP verb tells them apart.
        /// </summary>
        public Task<SaveResult> RemoveBarcodeAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq)
        {
            var url = $"api/data/barcode?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}&unitQtySeq={unitQtySeq}&pkgSeq={pkgSeq}";
            // The client is fetched inside the lambda, so WriteAsync covers the client lookup as
            // well as the DELETE.
            return DataApiHttp.WriteAsync(async () => await (await _client.GetAsync()).DeleteAsync(url));
        }

        private sealed class OkResult { public bool Ok { get; set; } }

        // ---- Paket listesi özeti ----------------------------------------------

        private sealed class InfoResult { public PackingListInfo? Info { get; set; } }

        /// <summary>
        /// The packaging and packing methods share InfoResult but call different routes. Neither
        /// returns null: both fall back to a default PackingListInfo.
        /// </summary>
        public async Task<PackingListInfo> GetPackagingListInfoAsync(string orderNo, int orderLine)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<InfoResult>(c,
                $"api/data/packaging-info?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}");
            return r?.Info ?? new PackingListInfo();
        }

        public async Task<PackingListInfo> GetPackingListInfoAsync(string orderNo, int orderLine)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<InfoResult>(c,
                $"api/data/packing-info?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}");
            return r?.Info ?? new PackingListInfo();
        }

        // Yüklenen paket sayısı.
        private sealed class QtyResult { public int Qty { get; set; } }

        public async Task<int> GetYuklenenPaketMiktarAsync(string orderNo, int orderLine)
        {
            var c = await _client.GetAsync();
            // The -1 only appears when the wrapper itself is null. A reply that parses but lacks
            // Qty yields 0, the int default of QtyResult.Qty.
            var r = await DataApiHttp.GetDataAsync<QtyResult>(c,
                $"api/data/loaded-pkg-qty?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}");
            // An unreadable response gives -1, as DataLite's read error does; callers test for it.
            return r?.Qty ?? -1;
        }
    }
}
