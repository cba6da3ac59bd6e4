using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Fetches the per-seat sign-in secret from the central licensing backend. The reply is the
/// backend's deviceKey1 — a SHA256 hash, never the raw password — so it is used directly as the
/// LoginProvider's new local password. Uses the device's stored license JWT + fingerprint as the
/// binding proof the backend requires, plus the Alsanex account email so it resolves that
/// account's own key. Returns null on any failure so the caller falls back to its existing
/// sign-in flow (reconcile + retry).
/// </summary>
public sealed class SeatSecretClient : ISeatSecretClient
{
    private readonly IStorageService _storage;
    private readonly IConfiguration _config;

    public SeatSecretClient(IStorageService storage, IConfiguration config)
    {
        _storage = storage;
        _config = config;
    }

    /// <summary>
    /// The trailing slash is trimmed so that appending the path never produces a double slash.
    /// </summary>
    private string BaseUrl => (_config["Licensing:BaseUrl"] ?? "https://www.alsanex.com").TrimEnd('/');

    public async Task<string?> TryFetchAsync(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return null;
        try
        {
            var jwt = await _storage.GetAsync("alsanex.license.jwt");
            var fp = await _storage.GetAsync("alsanex.device.fp");
            var licenseId = string.IsNullOrEmpty(jwt) ? null : ExtractLicenseId(jwt);
            // Both the license id and the fingerprint are needed as the binding proof, so without
            // either one no request is sent.
            if (string.IsNullOrEmpty(licenseId) || string.IsNullOrEmpty(fp))
                return null;

            // The 8-second timeout caps how long sign-in waits before falling back to its existing
            // flow.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            var resp = await http.PostAsJsonAsync(BaseUrl + "/api/license/seat-secret", new
            {
                licenseJwt = licenseId,
                fingerprint = fp,
                email = email.Trim()
            });
            if (!resp.IsSuccessStatusCode)
                return null;

            var json = await resp.Content.ReadFromJsonAsync<JsonElement>();
            // A reply that is valid JSON but not an object, such as an array or a bare string, is
            // treated as no secret.
            if (json.ValueKind != JsonValueKind.Object)
                return null;

            // Only a string devicePasswordHash counts. A missing, null or non-string value returns
            // null, the same as a failure.
            return json.TryGetProperty("devicePasswordHash", out var kEl)
                && kEl.ValueKind == JsonValueKind.String
                    ? kEl.GetString()
                    : null;
        }
        catch
        {
            return null;
        }
    }

    internal static string? ExtractLicenseId(string jwt)
    {
        try
        {
            var parts = jwt.Split('.');
            if (parts.Length < 2)
                return null;

            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            // JWT segments are base64url without padding. A remainder of 1 is never valid, so the
            // decode throws and the method returns null.
            switch (payload.Length % 4)
            {
                case 2: payload += "=="; break;
                case 3: payload += "="; break;
            }

            using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            // A missing "jti" yields null. A non-string "jti" throws in GetString and also ends as
            // null.
            return doc.RootElement.TryGetProperty("jti", out var jti) ? jti.GetString() : null;
        }
        catch
        {
            return null;
        }
    }
}
