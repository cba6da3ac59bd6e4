/*
 * Implements the carrier data layer over HTTP, with one request per method through a client from
 * IDataApiClient. The list read parses an Items wrapper. Save (POST with a JSON body) and delete
 * (DELETE with query keys) parse DataApiHttp.WriteResult and map it to a (Success, Message) pair.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Remote/REST variant of the carrier-data layer (<see cref="ICarrierData"/>). Each
    /// call is a single HTTP request to the data API — same pattern as ApiBranchData /
    /// ApiCustomerData.
    /// </summary>
    public sealed class ApiCarrierData : ICarrierData
    {
        private readonly IDataApiClient _client;
        public ApiCarrierData(IDataApiClient client) { _client = client; }

        private sealed class CarrierList { public List<Carrier> Items { get; set; } = new(); }

        /// <summary>
        /// The code and name filters are each appended through DataApiHttp.Opt after the company
        /// part of the query.
        /// </summary>
        public async Task<List<Carrier>> GetCarriersAsync(string companyId, string? code = null, string? name = null)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<CarrierList>(c,
                "api/data/carriers?companyId=" + DataApiHttp.Co() +
                DataApiHttp.Opt("code", code) + DataApiHttp.Opt("name", name));
            return r?.Items ?? new();
        }

        public async Task<(bool Success, string Message)> SaveCarrierAsync(Carrier c)
        {
            var client = await _client.GetAsync();
            // The carrier is serialized as the body with the shared DataApiHttp.Json options. The
            // response is disposed after its result is read.
            using var resp = await client.PostAsJsonAsync("api/data/carrier", c, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            // When no WriteResult is parsed, Success is false and Message is empty.
            return (r?.Success ?? false, r?.Error ?? "");
        }

        public async Task<(bool Success, string Message)> DeleteCarrierAsync(string carrierCode, string companyId)
        {
            var c = await _client.GetAsync();
            // The carrier code is escaped, and the company value comes from DataApiHttp.Co().
            var url = "api/data/carrier?carrierCode=" + DataApiHttp.Esc(carrierCode) + "&companyId=" + DataApiHttp.Co();
            using var resp = await c.DeleteAsync(url);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            return (r?.Success ?? false, r?.Error ?? "");
        }
    }
}
