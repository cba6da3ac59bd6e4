/*
 * Carries out customer-order reads and writes over the same HTTP data API used by the other
 * providers. Read methods fetch an HttpClient from IDataApiClient, build a query from a company
 * value, paging and optional filters, and deserialize the reply into a private wrapper type. A
 * null reply is turned into a neutral fallback. Writes either post or put JSON and read a result
 * wrapper themselves, or hand a request delegate to DataApiHttp.WriteAsync, which produces a
 * SaveResult. Paged line lists and their counts are separate calls, so each pair must receive
 * matching filters.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    public sealed class ApiOrderData : IOrderData
    {
        /// <summary>
        /// Supplies the HttpClient. Every method awaits it per call; the delegate-based writes
        /// await it only when the delegate runs.
        /// </summary>
        private readonly IDataApiClient _client;
        public ApiOrderData(IDataApiClient client) { _client = client; }

        public async Task<(List<OrderHeader> Items, int Total)> GetOrderHeadersAsync(
            string companyId, int page = 1, int pageSize = 20, string? filterOrderNo = null, string? filterCustomer = null)
        {
            var http = await _client.GetAsync();
            // Unlike the line listings, this endpoint returns the page and the total together, so
            // a single request fills both parts of the tuple.
            var url = $"api/data/order-headers?companyId={DataApiHttp.Co()}&page={page}&pageSize={pageSize}"
                      + DataApiHttp.Opt("orderNo", filterOrderNo) + DataApiHttp.Opt("customer", filterCustomer);
            var r = await DataApiHttp.GetDataAsync<PagedLines>(http, url);
            // An unreadable reply gives an empty list with a total of 0.
            return (r?.Items ?? new List<OrderHeader>(), r?.Total ?? 0);
        }

        public async Task<List<CustomerOrder>> GetOrderLinesForOrderAsync(string orderNo, string companyId)
        {
            var http = await _client.GetAsync();
            // The order number becomes a path segment, so it is escaped with Uri.EscapeDataString:
            // "A/12" becomes "A%2F12" and stays one segment instead of splitting the route.
            var url = "api/data/order/" + Uri.EscapeDataString(orderNo) + "?companyId=" + DataApiHttp.Co();
            var r = await DataApiHttp.GetDataAsync<LineList>(http, url);
            return r?.Items ?? new List<CustomerOrder>();
        }

        public async Task<List<CustomerOrder>> GetOrderLinesForExportAsync(string companyId, string? filterOrderNo = null, string? filterCustomer = null)
        {
            var http = await _client.GetAsync();
            var url = "api/data/order-lines-export?companyId=" + DataApiHttp.Co() + DataApiHttp.Opt("orderNo", filterOrderNo) + DataApiHttp.Opt("customer", filterCustomer);
            var r = await DataApiHttp.GetDataAsync<LineList>(http, url);
            return r?.Items ?? new List<CustomerOrder>();
        }

        public async Task<List<CustomerOrder>> GetCustomersAsync(string companyId, int pageNumber, int pageSize, string orderNo, string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced)
        {
            var http = await _client.GetAsync();
            // The filter set must match GetTotalCustomersCountAsync so that paging and the total
            // line up. The orderLine and isProduced values are sent as strings, exactly as given.
            var url = $"api/data/order-lines?companyId={DataApiHttp.Co()}&page={pageNumber}&pageSize={pageSize}"
                      + DataApiHttp.Opt("orderNo", orderNo) + DataApiHttp.Opt("orderLine", orderLine)
                      + DataApiHttp.Opt("customerName", customerName) + DataApiHttp.Opt("productCode", productCode)
                      + DataApiHttp.Opt("productName", productName) + DataApiHttp.Opt("userName", userName)
                      + DataApiHttp.Opt("branch", branch) + DataApiHttp.Opt("isProduced", isProduced);
            var r = await DataApiHttp.GetDataAsync<LineList>(http, url);
            return r?.Items ?? new List<CustomerOrder>();
        }

        public async Task<int> GetTotalCustomersCountAsync(string companyId, string orderNo, string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced)
        {
            var http = await _client.GetAsync();
            // This is the count counterpart of GetCustomersAsync and takes the same eight filters
            // without paging.
            var url = "api/data/order-lines-count?companyId=" + DataApiHttp.Co()
                      + DataApiHttp.Opt("orderNo", orderNo) + DataApiHttp.Opt("orderLine", orderLine)
                      + DataApiHttp.Opt("customerName", customerName) + DataApiHttp.Opt("productCode", productCode)
                      + DataApiHttp.Opt("productName", productName) + DataApiHttp.Opt("userName", userName)
                      + DataApiHttp.Opt("branch", branch) + DataApiHttp.Opt("isProduced", isProduced);
            var r = await DataApiHttp.GetDataAsync<DataApiHttp.CountResult>(http, url);
            return r?.Total ?? 0;
        }

        public async Task<bool> SiparisExistsAsync(string orderNo, int orderLine)
        {
            var http = await _client.GetAsync();
            var url = $"api/data/order-exists?orderNo={Uri.EscapeDataString(orderNo)}&orderLine={orderLine}";
            var r = await DataApiHttp.GetDataAsync<DataApiHttp.ExistsResult>(http, url);
            // An unreadable reply reads as "does not exist".
            return r?.Exists ?? false;
        }

        public async Task<int> GetMaxSiparisSiraAsync(string orderNo)
        {
            var http = await _client.GetAsync();
            var url = "api/data/order-max-line?orderNo=" + Uri.EscapeDataString(orderNo);
            var r = await DataApiHttp.GetDataAsync<MaxLineResult>(http, url);
            // Zero is returned both for an order with no lines and for an unreadable reply, so a
            // caller that adds 1 to get the next line number gets 1 in either case.
            return r?.MaxLine ?? 0;
        }

        public async Task<(int inserted, int updated, int skipped, int failed)> SaveCustomerOrdersBulkAsync(List<CustomerOrder> orders)
        {
            var http = await _client.GetAsync();
            // The whole list goes out in one request, and the server reports counts rather than
            // per-order results.
            using var resp = await http.PostAsJsonAsync("api/data/orders", orders, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<BulkResult>(resp);
            // If the reply cannot be read, every order is counted as failed. For example, 12
            // orders with no readable body give (0, 0, 0, 12).
            return (r?.Inserted ?? 0, r?.Updated ?? 0, r?.Skipped ?? 0, r?.Failed ?? orders.Count);
        }

        public async Task<(bool success, string error)> UpdateCustomerOrderAsync(CustomerOrder order)
        {
            var http = await _client.GetAsync();
            using var resp = await http.PutAsJsonAsync("api/data/order", order, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            // (false, "") when no result can be read, so the error text may be empty even on
            // failure.
            return (r?.Success == true, r?.Error ?? "");
        }

        public Task<SaveResult> SetOrderProducedAsync(string orderNo, int orderLine)
        {
            // The URL is built right away, while the client fetch and the PUT happen only when
            // WriteAsync invokes the delegate. That is why this method needs no async of its own.
            var url = $"api/data/order-produced?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}";
            return DataApiHttp.WriteAsync(async () => await (await _client.GetAsync()).PutAsync(url, null));
        }

        public async Task<(bool success, string error)> DeleteCustomerOrderAsync(string orderNo, int orderLine)
        {
            var http = await _client.GetAsync();
            var url = $"api/data/order?orderNo={Uri.EscapeDataString(orderNo)}&orderLine={orderLine}";
            // The order key travels in the query string of the DELETE; there is no request body.
            using var resp = await http.DeleteAsync(url);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            return (r?.Success == true, r?.Error ?? "");
        }

        public async Task<List<CustomerOrder>> GetNotShippedCustomersAsync(string companyId, int pageNumber, int pageSize, string orderNo, string customerName, string productCode, string productName, string isProduced)
        {
            var http = await _client.GetAsync();
            // This is the not-shipped variant of GetCustomersAsync. It takes fewer filters, and
            // GetTotalCustomersNotShippedCountAsync must receive the same ones.
            var url = $"api/data/order-lines-notshipped?companyId={DataApiHttp.Co()}&page={pageNumber}&pageSize={pageSize}"
                      + DataApiHttp.Opt("orderNo", orderNo) + DataApiHttp.Opt("customerName", customerName)
                      + DataApiHttp.Opt("productCode", productCode) + DataApiHttp.Opt("productName", productName)
                      + DataApiHttp.Opt("isProduced", isProduced);
            var r = await DataApiHttp.GetDataAsync<LineList>(http, url);
            return r?.Items ?? new List<CustomerOrder>();
        }

        public async Task<int> GetTotalCustomersNotShippedCountAsync(string companyId, string orderNo, string customerName, string productCode, string productName, string isProduced)
        {
            var http = await _client.GetAsync();
            var url = "api/data/order-lines-notshipped-count?companyId=" + DataApiHttp.Co()
                      + DataApiHttp.Opt("orderNo", orderNo) + DataApiHttp.Opt("customerName", customerName)
                      + DataApiHttp.Opt("productCode", productCode) + DataApiHttp.Opt("productName", productName)
                      + DataApiHttp.Opt("isProduced", isProduced);
            var r = await DataApiHttp.GetDataAsync<DataApiHttp.CountResult>(http, url);
            // Zero covers both "no matching lines" and an unreadable reply.
            return r?.Total ?? 0;
        }

        public Task<SaveResult> UpdatePackageAmountAsync(string orderNo, int orderLine, int pkgPerUnit)
        {
            var url = $"api/data/package-amount?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}&pkgPerUnit={pkgPerUnit}";
            // WriteAsync runs the request and disposes the response after reading it.
            return DataApiHttp.WriteAsync(async () => await (await _client.GetAsync()).PutAsync(url, null));
        }

        public async Task<int> UpdateAllPackageAmountsAsync(List<CustomerOrder> orders)
        {
            var http = await _client.GetAsync();
            // All orders are sent in one PUT body, and the reply reports a single affected-row
            // count for the batch.
            using var resp = await http.PutAsJsonAsync("api/data/package-amounts", orders, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<AffectedResult>(resp);
            // Returns -1 rather than 0 for an unreadable reply, so callers can tell a failed call
            // apart from one that changed no rows.
            return r?.Affected ?? -1;
        }

        public async Task<double> GetSiparisMiktarAsync(string orderNo, int orderLine)
        {
            var http = await _client.GetAsync();
            var url = $"api/data/order-qty?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}";
            var r = await DataApiHttp.GetDataAsync<QtyResult>(http, url);
            // -1 for an unreadable response, as DataLite's read error does.
            return r?.Qty ?? -1;
        }

        public async Task<string> GetCariIsimAsync(string orderNo, int orderLine)
        {
            var http = await _client.GetAsync();
            var url = $"api/data/order-customer-name?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}";
            var r = await DataApiHttp.GetDataAsync<NameResult>(http, url);
            // Returns an empty string when no name comes back, never null.
            return r?.Name ?? "";
        }

        public async Task<string> GetStokAdiAsync(string orderNo, int orderLine)
        {
            var http = await _client.GetAsync();
            var url = $"api/data/order-stock-name?orderNo={DataApiHttp.Esc(orderNo)}&orderLine={orderLine}";
            var r = await DataApiHttp.GetDataAsync<NameResult>(http, url);
            // Works the same way as GetCariIsimAsync, but against the stock-name endpoint.
            return r?.Name ?? "";
        }

        /// <summary>
        /// Wrapper shapes for the API payloads. The list-bearing ones start with empty lists rather
        /// than null.
        /// </summary>
        private sealed class OkResult { public bool Ok { get; set; } }
        private sealed class AffectedResult { public int Affected { get; set; } }
        private sealed class QtyResult { public double Qty { get; set; } }
        private sealed class NameResult { public string Name { get; set; } = ""; }
        private sealed class PagedLines { public int Total { get; set; } public List<OrderHeader> Items { get; set; } = new(); }
        private sealed class LineList { public List<CustomerOrder> Items { get; set; } = new(); }
        private sealed class MaxLineResult { public int MaxLine { get; set; } }
        /// <summary>
        /// Carries the four counts returned by the bulk save. The caller supplies its own fallback
        /// for each count, described at the save method.
        /// </summary>
        private sealed class BulkResult { public int Inserted { get; set; } public int Updated { get; set; } public int Skipped { get; set; } public int Failed { get; set; } }
    }
}
