using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Services;
using Microsoft.Extensions.Configuration;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// The device's client of the cloud data API. Its base URL is the setting DataApi:BaseUrl,
    /// else Licensing:BaseUrl. Every client it gives carries the bearer data token, which is kept
    /// in storage with its expiry and fetched again from the licensing server when missing or
    /// expired: POST {Licensing:BaseUrl}/api/license/data-token {licenseId, deviceFp} →
    /// {token, expiresAt}.
    /// </summary>
    public sealed class DataApiClient : IDataApiClient
    {
        public const string TokenStorageKey = "alsanex.data.token";
        public const string TokenExpiryStorageKey = "alsanex.data.token.exp";

        /// <summary>One handler for every client, so connections are pooled across calls.</summary>
        private static readonly SocketsHttpHandler Handler = new();

        private readonly IStorageService _storage;
        private readonly IConfiguration _config;

        public DataApiClient(IStorageService storage, IConfiguration config)
        {
            _storage = storage;
            _config = config;
        }

        private string LicensingBaseUrl => (_config["Licensing:BaseUrl"] ?? "https://www.alsanex.com").TrimEnd('/');

        private string ApiBaseUrl =>
            (string.IsNullOrWhiteSpace(_config["DataApi:BaseUrl"]) ? LicensingBaseUrl : _config["DataApi:BaseUrl"]!.TrimEnd('/')) + "/";

        public async Task<HttpClient> GetAsync()
        {
            var token = await GetTokenAsync();
            var http = new HttpClient(Handler, disposeHandler: false)
            {
                BaseAddress = new Uri(ApiBaseUrl),
                Timeout = TimeSpan.FromSeconds(30)
            };
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return http;
        }

        private sealed class TokenReply { public string? Token { get; set; } public DateTimeOffset? ExpiresAt { get; set; } }

        /// <summary>
        /// The stored token while it has more than a minute left; otherwise a new one. Throws
        /// HttpRequestException when the server is unreachable and InvalidOperationException when
        /// the device has no licence or the server refuses.
        /// </summary>
        private async Task<string> GetTokenAsync()
        {
            var token = await _storage.GetAsync(TokenStorageKey);
            var exp = await _storage.GetAsync(TokenExpiryStorageKey);
            if (!string.IsNullOrEmpty(token)
                && DateTimeOffset.TryParse(exp, CultureInfo.InvariantCulture, DateTimeStyles.None, out var until)
                && until > DateTimeOffset.UtcNow.AddMinutes(1))
                return token;

            var jwt = await _storage.GetAsync(EntitlementService.JwtStorageKey);
            var fp = await _storage.GetAsync(EntitlementService.DeviceFpStorageKey);
            var licenseId = string.IsNullOrEmpty(jwt) ? null : SeatSecretClient.ExtractLicenseId(jwt);
            if (string.IsNullOrEmpty(licenseId) || string.IsNullOrEmpty(fp))
                throw new InvalidOperationException("No linked licence on this device: no data token.");

            using var http = new HttpClient(Handler, disposeHandler: false) { Timeout = TimeSpan.FromSeconds(15) };
            using var resp = await http.PostAsJsonAsync(LicensingBaseUrl + "/api/license/data-token",
                new { licenseId, deviceFp = fp }, DataApiHttp.Json);
            if (!resp.IsSuccessStatusCode)
                throw new InvalidOperationException($"Data token refused ({(int)resp.StatusCode}).");

            var reply = await resp.Content.ReadFromJsonAsync<TokenReply>(DataApiHttp.Json);
            if (string.IsNullOrEmpty(reply?.Token) || reply.ExpiresAt is null)
                throw new InvalidOperationException("Invalid data token reply.");

            await _storage.SetAsync(TokenStorageKey, reply.Token);
            await _storage.SetAsync(TokenExpiryStorageKey, reply.ExpiresAt.Value.ToString("O", CultureInfo.InvariantCulture));
            return reply.Token;
        }
    }
}
