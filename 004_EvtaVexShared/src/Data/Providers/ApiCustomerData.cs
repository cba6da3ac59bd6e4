/*
 * Implements the customer data layer over HTTP, with one request per method through a client from
 * IDataApiClient. Two read routes return customers, one paged with a total and one as a plain
 * list. Both take optional code and name filters. An existence check returns a bool. Save and
 * delete parse DataApiHttp.WriteResult into a (Success, Message) pair.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Remote/REST variant of the customer-data layer (<see cref="ICustomerData"/>). Each
    /// call is a single HTTP request to the data API — same pattern as ApiBranchData.
    /// </summary>
    public sealed class ApiCustomerData : ICustomerData
    {
        private readonly IDataApiClient _client;
        public ApiCustomerData(IDataApiClient client) { _client = client; }

        /// <summary>
        /// Holds Items and Total together, and the paged method returns them as a tuple.
        /// </summary>
        private sealed class PagedCustomers { public int Total { get; set; } public List<Customer> Items { get; set; } = new(); }

        /// <summary>
        /// page and pageSize go into the query unchanged, with defaults of 1 and 25. There is no
        /// range check here, so page 0 or a negative page size is sent as given.
        /// </summary>
        public async Task<(List<Customer> Items, int Total)> GetCustomerMastersPagedAsync(
            string companyId, int page = 1, int pageSize = 25, string? cariKodu = null, string? cariIsim = null)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<PagedCustomers>(c,
                $"api/data/customers?companyId={DataApiHttp.Co()}&page={page}&pageSize={pageSize}" +
                DataApiHttp.Opt("code", cariKodu) + DataApiHttp.Opt("name", cariIsim));
            // A null wrapper yields an empty list and a Total of 0.
            return (r?.Items ?? new List<Customer>(), r?.Total ?? 0);
        }

        private sealed class CustomerList { public List<Customer> Items { get; set; } = new(); }

        /// <summary>
        /// The unpaged list uses a separate route, customers-list. It takes the same optional code
        /// and name filters, appended through DataApiHttp.Opt.
        /// </summary>
        public async Task<List<Customer>> GetCustomerMastersAsync(string companyId, string? cariKodu = null, string? cariIsim = null)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<CustomerList>(c,
                "api/data/customers-list?companyId=" + DataApiHttp.Co() +
                DataApiHttp.Opt("code", cariKodu) + DataApiHttp.Opt("name", cariIsim));
            return r?.Items ?? new();
        }

        public async Task<bool> CustomerExistsAsync(string cariKodu, string companyId)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<DataApiHttp.ExistsResult>(c,
                "api/data/customer-exists?cariKodu=" + DataApiHttp.Esc(cariKodu) + "&companyId=" + DataApiHttp.Co());
            // Any missing or unreadable reply is reported as false.
            return r?.Exists ?? false;
        }

        public async Task<(bool Success, string Message)> SaveCustomerMasterAsync(Customer c)
        {
            var client = await _client.GetAsync();
            // The customer goes as the JSON body with the shared DataApiHttp.Json options. The
            // response is disposed after the result is read.
            using var resp = await client.PostAsJsonAsync("api/data/customer", c, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            // No parsed WriteResult means Success false and an empty Message.
            return (r?.Success ?? false, r?.Error ?? "");
        }

        public async Task<(bool Success, string Message)> DeleteCustomerMasterAsync(string cariKodu, string companyId)
        {
            var c = await _client.GetAsync();
            // The customer code is escaped into the DELETE query, and the company value comes from
            // DataApiHttp.Co().
            var url = "api/data/customer?cariKodu=" + DataApiHttp.Esc(cariKodu) + "&companyId=" + DataApiHttp.Co();
            using var resp = await c.DeleteAsync(url);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            return (r?.Success ?? false, r?.Error ?? "");
        }
    }
}
