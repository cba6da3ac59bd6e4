using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Shared plumbing of the Api*Data classes. Every reply of the data API is the envelope
    /// <c>{"data": …, "error": "CODE"}</c>; reads unwrap <c>data</c>, writes turn the HTTP status and
    /// <c>error</c> into a <see cref="SaveResult"/>.
    /// </summary>
    public static class DataApiHttp
    {
        /// <summary>Web defaults: camelCase names, case-insensitive reads.</summary>
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        public static string Esc(string? s) => Uri.EscapeDataString(s ?? "");

        /// <summary>
        /// Gives the signed-in user's company id; set by the start, like DataLite.TenantResolver.
        /// The Api*Data classes send it in place of their companyId arguments.
        /// </summary>
        public static Func<string?>? CompanyResolver { get; set; }

        /// <summary>The current company id, escaped for a query string.</summary>
        public static string Co() => Esc(CompanyResolver?.Invoke());

        /// <summary>"&amp;name=value", or nothing when the value is empty (no filter).</summary>
        public static string Opt(string name, string? value) =>
            string.IsNullOrEmpty(value) ? "" : "&" + name + "=" + Esc(value);

        private sealed class Envelope<T> { public T? Data { get; set; } public string? Error { get; set; } }

        public sealed class ExistsResult { public bool Exists { get; set; } }
        public sealed class WriteResult { public bool Success { get; set; } public string? Error { get; set; } }
        public sealed class CountResult { public int Total { get; set; } }

        public static async Task<T?> GetDataAsync<T>(HttpClient http, string url) where T : class
        {
            using var resp = await http.GetAsync(url);
            return await ReadDataAsync<T>(resp);
        }

        /// <summary>
        /// The envelope's data, or null when the body is not the envelope (an error page, an
        /// empty body); callers then give their own "not found" value.
        /// </summary>
        public static async Task<T?> ReadDataAsync<T>(HttpResponseMessage resp) where T : class
        {
            try { return (await resp.Content.ReadFromJsonAsync<Envelope<T>>(Json))?.Data; }
            catch (Exception ex) when (ex is JsonException or NotSupportedException) { return null; }
        }

        /// <summary>
        /// 429 gives RATE_LIMITED; otherwise the envelope's error becomes Code. A success status
        /// without an error is Ok.
        /// </summary>
        public static async Task<SaveResult> WriteAsync(HttpResponseMessage resp)
        {
            if (resp.StatusCode == HttpStatusCode.TooManyRequests)
                return SaveResult.Fail("RATE_LIMITED");

            string? error = null;
            try { error = (await resp.Content.ReadFromJsonAsync<Envelope<JsonElement>>(Json))?.Error; }
            catch (Exception ex) when (ex is JsonException or NotSupportedException) { }

            if (resp.IsSuccessStatusCode && string.IsNullOrEmpty(error))
                return SaveResult.Success();
            return SaveResult.Fail(string.IsNullOrEmpty(error) ? null : error, $"HTTP {(int)resp.StatusCode}");
        }

        /// <summary>
        /// Runs the request itself, so that a network failure or a timeout (also while the data
        /// token is fetched) returns OFFLINE instead of throwing.
        /// </summary>
        public static async Task<SaveResult> WriteAsync(Func<Task<HttpResponseMessage>> send)
        {
            HttpResponseMessage resp;
            try { resp = await send(); }
            catch (HttpRequestException ex) { return SaveResult.Fail("OFFLINE", ex.Message); }
            catch (TaskCanceledException ex) { return SaveResult.Fail("OFFLINE", ex.Message); }
            using (resp)
                return await WriteAsync(resp);
        }
    }
}
