/*
 * Implements the branch data layer over HTTP, with one request per method through a client from
 * IDataApiClient. Reads parse a reply wrapper with DataApiHttp.GetDataAsync. Save and delete send
 * the request directly and parse DataApiHttp.WriteResult from the response with ReadDataAsync.
 * That result becomes a (Success, Message) pair.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Remote/REST variant of the branch-data layer (<see cref="IBranchData"/>). Each
    /// call is a single HTTP request to the data API.
    /// </summary>
    public sealed class ApiBranchData : IBranchData
    {
        private readonly IDataApiClient _client;
        public ApiBranchData(IDataApiClient client) { _client = client; }

        private sealed class BranchList { public List<CompanyBranch> Items { get; set; } = new(); }

        /// <summary>
        /// The optional branch code is appended through DataApiHttp.Opt under the name "code". The
        /// company part of the query comes from DataApiHttp.Co().
        /// </summary>
        public async Task<List<CompanyBranch>> GetCompanyBranchesAsync(string companyId, string? subeKodu = null)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<BranchList>(c,
                "api/data/branches?companyId=" + DataApiHttp.Co() + DataApiHttp.Opt("code", subeKodu));
            return r?.Items ?? new();
        }

        public async Task<bool> BranchExistsAsync(string subeKodu, string companyId)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<DataApiHttp.ExistsResult>(c,
                "api/data/branch-exists?subeKodu=" + DataApiHttp.Esc(subeKodu) + "&companyId=" + DataApiHttp.Co());
            // A missing or unreadable reply counts as the branch not existing.
            return r?.Exists ?? false;
        }

        public async Task<(bool Success, string Message)> SaveCompanyBranchAsync(CompanyBranch b)
        {
            var c = await _client.GetAsync();
            // The branch goes as the JSON body with the shared DataApiHttp.Json options. The
            // response is disposed when the method returns, after ReadDataAsync has read it.
            using var resp = await c.PostAsJsonAsync("api/data/branch", b, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            // With no parsed WriteResult, Success is false and Message is empty, so a failure can
            // arrive without any text.
            return (r?.Success ?? false, r?.Error ?? "");
        }

        public async Task<(bool Success, string Message)> DeleteCompanyBranchAsync(string subeKodu, string companyId)
        {
            var c = await _client.GetAsync();
            var url = "api/data/branch?subeKodu=" + DataApiHttp.Esc(subeKodu) + "&companyId=" + DataApiHttp.Co();
            // DELETE carries its keys in the query string and sends no body. The branch code is
            // escaped.
            using var resp = await c.DeleteAsync(url);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            return (r?.Success ?? false, r?.Error ?? "");
        }
    }
}
