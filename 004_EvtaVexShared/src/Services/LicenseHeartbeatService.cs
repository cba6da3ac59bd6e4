/*
 * Checks at startup whether the stored licence is still active. It reads the licence JWT and
 * device fingerprint from IStorageService under EntitlementService's keys. The token's id claim
 * and the fingerprint are posted to the heartbeat endpoint. A success status gives Ok; 401, 403 or
 * 410 give Deactivated. Any other status, a missing stored value or any exception gives Offline.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Açılışta lisansın hâlâ etkin olduğunu lisans sunucusuna sorar. Sunucu lisansı reddederse
/// (401/403/410) <see cref="HeartbeatOutcome.Deactivated"/>; ulaşılamazsa ya da lisans yoksa
/// <see cref="HeartbeatOutcome.Offline"/>. Kapı beklediği için zaman aşımı kısadır.
/// </summary>
public sealed class LicenseHeartbeatService : ILicenseHeartbeatService
{
    private readonly IStorageService _storage;
    private readonly IConfiguration _config;

    public LicenseHeartbeatService(IStorageService storage, IConfiguration config)
    {
        _storage = storage;
        _config = config;
    }

    /// <summary>
    /// Licensing:BaseUrl overrides the built-in default. The trailing slash is trimmed so joining
    /// "/api/..." does not give a double slash.
    /// </summary>
    private string BaseUrl => (_config["Licensing:BaseUrl"] ?? "https://www.alsanex.com").TrimEnd('/');

    public async Task<HeartbeatOutcome> CheckAsync()
    {
        try
        {
            var jwt = await _storage.GetAsync(EntitlementService.JwtStorageKey);
            var deviceFp = await _storage.GetAsync(EntitlementService.DeviceFpStorageKey);
            if (string.IsNullOrEmpty(jwt) || string.IsNullOrEmpty(deviceFp)) return HeartbeatOutcome.Offline;
            // The token is only parsed here, and Id is its jti claim. A malformed token throws and
            // ends in the catch as Offline.
            var licenseId = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().ReadJwtToken(jwt).Id;

            // With a 5-second limit, a timeout throws and is reported as Offline rather than
            // blocking startup.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            var resp = await http.PostAsJsonAsync(BaseUrl + "/api/license/heartbeat", new { licenseId, deviceFp });
            if (resp.IsSuccessStatusCode) return HeartbeatOutcome.Ok;
            return resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or HttpStatusCode.Gone
                ? HeartbeatOutcome.Deactivated
                : HeartbeatOutcome.Offline;
        }
        catch
        {
            return HeartbeatOutcome.Offline;
        }
    }
}
