/*
 * Carries out the loading-order data operations by calling an HTTP data API rather than querying
 * storage directly. Each method awaits an HttpClient from the injected IDataApiClient, builds a
 * relative URL or a JSON body, and passes the call or response to the DataApiHttp helpers, which
 * deserialize it into one of the small private wrapper types at the bottom. When that wrapper
 * comes back null, the method returns a fixed fallback instead: an empty list, zero, -1, a new
 * object or a failed tuple. Listing and counting are separate round trips that take the same set
 * of filters.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    public sealed class ApiLoadingData : ILoadingData
    {
        /// <summary>
        /// Supplies the HttpClient. Every method awaits it again on each call, so this provider
        /// keeps no HTTP state of its own.
        /// </summary>
        private readonly IDataApiClient _client;
        public ApiLoadingData(IDataApiClient client) { _client = client; }

        public async Task<List<YuklemeEmriMaster>> GetYuklemeListesiAsync(
            int pageNumber, int pageSize, string? loadingNo, string? shipmentNo, string? customerName,
            string branch, string? orderNo = null, string? productName = null)
        {
            var http = await _client.GetAsync();
            // Pass the same filters here as to CountYuklemeListesiAsync, so that the page and the
            // total describe the same set of rows. The customer name is sent under the key
            // "customer".
            var url = $"api/data/loading-list?page={pageNumber}&pageSize={pageSize}"
                      + DataApiHttp.Opt("loadingNo", loadingNo) + DataApiHttp.Opt("shipmentNo", shipmentNo)
                      + DataApiHttp.Opt("customer", customerName) + DataApiHttp.Opt("branch", branch)
                      + DataApiHttp.Opt("orderNo", orderNo) + DataApiHttp.Opt("productName", productName);
            var r = await DataApiHttp.GetDataAsync<MasterList>(http, url);
            // A missing or unreadable payload gives an empty list, so callers never receive null.
            return r?.Items ?? new List<YuklemeEmriMaster>();
        }

        public async Task<int> CountYuklemeListesiAsync(
            string? loadingNo, string? shipmentNo, string? customerName, string branch,
            string? orderNo = null, string? productName = null)
        {
            var http = await _client.GetAsync();
            // The fixed "_=1" parameter opens the query string. The optional filter fragments then
            // follow an existing parameter, just as they follow page and pageSize in the list URL.
            var url = "api/data/loading-list-count?_=1"
                      + DataApiHttp.Opt("loadingNo", loadingNo) + DataApiHttp.Opt("shipmentNo", shipmentNo)
                      + DataApiHttp.Opt("customer", customerName) + DataApiHttp.Opt("branch", branch)
                      + DataApiHttp.Opt("orderNo", orderNo) + DataApiHttp.Opt("productName", productName);
            var r = await DataApiHttp.GetDataAsync<DataApiHttp.CountResult>(http, url);
            // Zero here can mean either that no rows matched or that the response was unreadable.
            return r?.Total ?? 0;
        }

        public async Task<List<YuklemeEmriDetay>> GetYuklemeEmriDetaylariAsync(YuklemeEmriMaster master)
        {
            var http = await _client.GetAsync();
            // The whole master object is posted as the JSON body instead of being sent as query
            // keys. The using declaration disposes the response once ReadDataAsync has read it.
            using var resp = await http.PostAsJsonAsync("api/data/loading-details", master, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<DetailList>(resp);
            return r?.Items ?? new List<YuklemeEmriDetay>();
        }

        public async Task<int> DeleteYuklemeEmriAsync(YuklemeEmriMaster yuklemeEmri)
        {
            var http = await _client.GetAsync();
            using var resp = await http.PostAsJsonAsync("api/data/loading-delete", yuklemeEmri, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<AffectedResult>(resp);
            // Returns the affected-row count. An unreadable response also yields 0, the same as a
            // delete that removed nothing.
            return r?.Affected ?? 0;
        }

        public async Task<int> CheckIfYuklemeExists(string shipmentNo)
        {
            var http = await _client.GetAsync();
            // Returns a count, not a bool; -1 for an unreadable response, which callers test for.
            var url = "api/data/loading-exists?shipmentNo=" + DataApiHttp.Esc(shipmentNo);
            var r = await DataApiHttp.GetDataAsync<DataApiHttp.CountResult>(http, url);
            return r?.Total ?? -1;
        }

        public async Task<int> CheckIfYuklemeExists(string shipmentNo, int shipmentLine)
        {
            var http = await _client.GetAsync();
            // Narrows the check to a single shipment line and uses the same -1 fallback as the
            // single-argument overload.
            var url = $"api/data/loading-exists?shipmentNo={DataApiHttp.Esc(shipmentNo)}&shipmentLine={shipmentLine}";
            var r = await DataApiHttp.GetDataAsync<DataApiHttp.CountResult>(http, url);
            return r?.Total ?? -1;
        }

        public async Task<List<YuklemeEmriDetay>> GetAllLoadingOrderLinesAsync(string companyId)
        {
            var http = await _client.GetAsync();
            var url = "api/data/loading-all-lines?companyId=" + DataApiHttp.Co();
            var r = await DataApiHttp.GetDataAsync<DetailList>(http, url);
            return r?.Items ?? new List<YuklemeEmriDetay>();
        }

        public async Task<LoadingListInfo> GetLoadingListInfoAsync(string orderNo, int orderLine)
        {
            var http = await _client.GetAsync();
            var url = $"api/data/loading-list-info?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}";
            var r = await DataApiHttp.GetDataAsync<InfoResult>(http, url);
            // Returns a new, default LoadingListInfo rather than null when no info comes back.
            return r?.Info ?? new LoadingListInfo();
        }

        public async Task<(bool success, string error)> UpdateLoadingLineImageAsync(
            string loadingNo, int loadingLine, string companyId, string? imagePath)
        {
            var http = await _client.GetAsync();
            var url = $"api/data/loading-line-image?loadingNo={DataApiHttp.Esc(loadingNo)}&loadingLine={loadingLine}&companyId={DataApiHttp.Co()}&imagePath={DataApiHttp.Esc(imagePath)}";
            // This is a PUT with no content: every value travels in the query string built above.
            using var resp = await http.PutAsync(url, null);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            // An unreadable response becomes (false, ""), so a failure can arrive with an empty
            // error message.
            return (r?.Success == true, r?.Error ?? "");
        }

        /// <summary>
        /// Wrapper shapes for the API payloads. Items starts as an empty list rather than null.
        /// </summary>
        private sealed class MasterList { public List<YuklemeEmriMaster> Items { get; set; } = new(); }
        private sealed class DetailList { public List<YuklemeEmriDetay> Items { get; set; } = new(); }
        private sealed class AffectedResult { public int Affected { get; set; } }
        private sealed class InfoResult { public LoadingListInfo? Info { get; set; } }
    }
}
