/*
 * Reads and saves per-company settings and per-user column preferences through the HTTP data API.
 * Each read fetches an HttpClient from IDataApiClient, requests a company-scoped endpoint and
 * unwraps a Settings or Prefs property from a private wrapper type. Each save posts the object as
 * JSON and turns the reply into a success flag with error text, or into a SaveResult for column
 * preferences. Settings are read and saved at the same endpoint path, using GET for reads and POST
 * for writes.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    public sealed class ApiSettingsData : ISettingsData
    {
        /// <summary>
        /// Supplies the HttpClient that each method awaits per call.
        /// </summary>
        private readonly IDataApiClient _client;
        public ApiSettingsData(IDataApiClient client) { _client = client; }

        public async Task<EInvoicingSettings?> GetEInvoicingSettingsAsync(string companyId)
        {
            var http = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<EInvoicingResult>(http, "api/data/einvoicing-settings?companyId=" + DataApiHttp.Co());
            // Unlike the app and label settings, this returns null when nothing comes back, so
            // callers must handle a missing e-invoicing configuration themselves.
            return r?.Settings;
        }

        public async Task<(bool success, string error)> SaveEInvoicingSettingsAsync(EInvoicingSettings s)
        {
            var http = await _client.GetAsync();
            using var resp = await http.PostAsJsonAsync("api/data/einvoicing-settings", s, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            return (r?.Success == true, r?.Error ?? "");
        }

        public async Task<AppSettings> GetAppSettingsAsync(string companyId)
        {
            var http = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<AppSettingsResult>(http, "api/data/app-settings?companyId=" + DataApiHttp.Co());
            // Falls back to a new AppSettings, so callers receive default values rather than null.
            return r?.Settings ?? new AppSettings();
        }

        public async Task<(bool success, string error)> SaveAppSettingsAsync(AppSettings s)
        {
            var http = await _client.GetAsync();
            using var resp = await http.PostAsJsonAsync("api/data/app-settings", s, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            // (false, "") when the reply cannot be read.
            return (r?.Success == true, r?.Error ?? "");
        }

        public async Task<LabelSettings> GetLabelSettingsAsync(string companyId)
        {
            var http = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<LabelSettingsResult>(http, "api/data/label-settings?companyId=" + DataApiHttp.Co());
            return r?.Settings ?? new LabelSettings();
        }

        public async Task<(bool success, string error)> SaveLabelSettingsAsync(LabelSettings s)
        {
            var http = await _client.GetAsync();
            using var resp = await http.PostAsJsonAsync("api/data/label-settings", s, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<DataApiHttp.WriteResult>(resp);
            return (r?.Success == true, r?.Error ?? "");
        }

        public async Task<Dictionary<string, bool>> GetColumnPreferencesAsync(string companyId, string userId, string pageName)
        {
            var http = await _client.GetAsync();
            // The user and page names are escaped because they are free text placed in the query
            // string.
            var url = $"api/data/column-prefs?companyId={DataApiHttp.Co()}&userId={DataApiHttp.Esc(userId)}&pageName={DataApiHttp.Esc(pageName)}";
            var r = await DataApiHttp.GetDataAsync<PrefsResult>(http, url);
            // A reply with no prefs gives an empty dictionary, leaving every key unset.
            return r?.Prefs ?? new Dictionary<string, bool>();
        }

        public Task<SaveResult> SaveColumnPreferencesAsync(string companyId, string userId, string pageName, Dictionary<string, bool> prefs)
        {
            // Identity goes in the query string and the preference map goes in the JSON body. The
            // client is fetched only when WriteAsync invokes the delegate.
            var url = $"api/data/column-prefs?companyId={DataApiHttp.Co()}&userId={DataApiHttp.Esc(userId)}&pageName={DataApiHttp.Esc(pageName)}";
            return DataApiHttp.WriteAsync(async () => await (await _client.GetAsync()).PostAsJsonAsync(url, prefs, DataApiHttp.Json));
        }

        /// <summary>
        /// Wrapper shapes for the API payloads. Each inner value is nullable, so an absent property
        /// reaches the fallbacks above as null.
        /// </summary>
        private sealed class EInvoicingResult { public EInvoicingSettings? Settings { get; set; } }
        private sealed class AppSettingsResult { public AppSettings? Settings { get; set; } }
        private sealed class LabelSettingsResult { public LabelSettings? Settings { get; set; } }
        private sealed class PrefsResult { public Dictionary<string, bool>? Prefs { get; set; } }
        private sealed class OkResult { public bool Ok { get; set; } }
    }
}
