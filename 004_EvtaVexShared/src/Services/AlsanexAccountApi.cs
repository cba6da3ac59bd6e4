/*
 * Posts account requests to the server configured under Licensing:BaseUrl. Each request carries
 * the licence id (the stored JWT's id) and the device fingerprint. It returns success, an error
 * code and the parsed JSON body. The Get helpers read typed fields from that body. They return
 * null, or false for GetBool, when the body is not an object or the field is missing or of another
 * kind.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Alsanex sunucusundaki hesap istekleri (veri silme, hesap silme). Her istek cihazın lisans
/// kimliği (jti) ve parmak iziyle POST edilir; lisans yoksa hiç gönderilmez ve "NO_LICENSE" döner.
/// </summary>
internal static class AlsanexAccountApi
{
    public static async Task<(bool Success, string? Error, JsonElement Body)> PostAsync(
        IConfiguration config, IStorageService storage, string path, Dictionary<string, object?>? fields = null)
    {
        // Both values are read from storage on every call. If either is missing, "NO_LICENSE" is
        // returned without any network call.
        var jwt = await storage.GetAsync(EntitlementService.JwtStorageKey);
        var deviceFp = await storage.GetAsync(EntitlementService.DeviceFpStorageKey);
        if (string.IsNullOrEmpty(jwt) || string.IsNullOrEmpty(deviceFp))
            return (false, "NO_LICENSE", default);
        try
        {
            // The caller's fields are copied first, so licenseId and deviceFp overwrite any caller
            // field with the same name. ReadJwtToken only parses the token, and a malformed token
            // throws into the outer catch.
            var body = new Dictionary<string, object?>(fields ?? new())
            {
                ["licenseId"] = new JwtSecurityTokenHandler().ReadJwtToken(jwt).Id,
                ["deviceFp"] = deviceFp,
            };
            var baseUrl = (config["Licensing:BaseUrl"] ?? "https://www.alsanex.com").TrimEnd('/');
            // A new client is created for each call, with a 20-second timeout. A timeout throws
            // and its message becomes the error.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            using var resp = await http.PostAsJsonAsync(baseUrl + path, body);
            JsonElement json = default;
            // An empty or non-JSON body leaves json as default, which every Get helper treats as
            // missing.
            try { json = await resp.Content.ReadFromJsonAsync<JsonElement>(); } catch { }
            if (resp.IsSuccessStatusCode) return (true, null, json);
            // The server's own code ("NO_LICENSE", "email-mismatch", "not-owner", ...) wins over the status.
            return (false, GetString(json, "error") ?? $"HTTP_{(int)resp.StatusCode}", json);
        }
        catch (Exception ex) { return (false, ex.Message, default); }
    }

    public static string? GetString(JsonElement obj, string name) =>
        obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String
            ? p.GetString() : null;

    public static bool GetBool(JsonElement obj, string name) =>
        obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.True;

    /// <summary>
    /// A number that does not fit a whole Int32, such as 2.5, gives null.
    /// </summary>
    public static int? GetInt(JsonElement obj, string name) =>
        obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var p) && p.TryGetInt32(out var n) ? n : null;

    /// <summary>
    /// A value with an offset is converted to UTC. A value without one keeps its written time and
    /// is marked as UTC.
    /// </summary>
    public static DateTime? GetDate(JsonElement obj, string name) =>
        obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String
            && p.TryGetDateTime(out var d)
            // Server times are UTC; a time without a zone is read as UTC too.
            ? (d.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(d, DateTimeKind.Utc) : d.ToUniversalTime())
            : null;
}
