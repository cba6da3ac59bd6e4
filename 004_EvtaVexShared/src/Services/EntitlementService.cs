/*
 * Reads the stored license token and its verification key, checks them through LicenseVerifier,
 * and turns the claims into an Entitlement that stays cached until Invalidate or ClearLicenseAsync
 * resets it. Missing values or a failed check yield Entitlement.None, which is cached too, so a
 * license stored later is seen only after invalidation. The linked owner is read separately as
 * JSON.
 */
using System.Text.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Services.Licensing;

namespace EvtaVex.Shared.Services;

public sealed class EntitlementService : IEntitlement
{
    public const string JwtStorageKey = "alsanex.license.jwt";
    public const string JwkStorageKey = "alsanex.license.jwk";
    public const string OwnerStorageKey = "alsanex.license.owner";
    public const string DeviceFpStorageKey = "alsanex.device.fp";
    private readonly IStorageService _storage;
    private readonly LicenseVerifier _verifier;
    private Entitlement _cached;

    public EntitlementService(IStorageService storage, LicenseVerifier verifier)
    {
        _storage = storage;
        _verifier = verifier;
    }

    public async Task<LinkedOwner> GetOwnerAsync()
    {
        var json = await _storage.GetAsync(OwnerStorageKey);
        if (string.IsNullOrEmpty(json)) return null;
        // Malformed stored JSON is treated as no owner rather than an error.
        try { return JsonSerializer.Deserialize<LinkedOwner>(json); } catch { return null; }
    }

    public async Task<Entitlement> GetAsync()
    {
        if (_cached != null) return _cached;
        var jwt = await _storage.GetAsync(JwtStorageKey);
        var jwk = await _storage.GetAsync(JwkStorageKey);
        if (string.IsNullOrEmpty(jwt) || string.IsNullOrEmpty(jwk))
            return _cached = Entitlement.None;
        // A null result from VerifyAsync is treated as unlicensed.
        var claims = await _verifier.VerifyAsync(jwt, jwk);
        if (claims == null) return _cached = Entitlement.None;
        // A token that is valid but past its expiry still counts as licensed, only with active
        // false. Active is fixed when cached, so it does not flip at expiry until the cache is
        // reset.
        _cached = new Entitlement(licensed: true,
                                  active: claims.ExpiresUtc > System.DateTime.UtcNow,
                                  plan: claims.Plan,
                                  userLimit: claims.UserLimit,
                                  dbMode: claims.DbMode,
                                  features: claims.Features,
                                  expiresAt: claims.ExpiresUtc,
                                  cloudMigrationPending: claims.CloudMigrationPending,
                                  tenantId: claims.TenantId);
        return _cached;
    }

    /// <summary>Lisans/cihaz degistiginde onbellegi temizle.</summary>
    public void Invalidate() => _cached = null;

    /// <summary>Lisansi tamamen kaldirir: JWT + JWK + bagli hesap + veri
    /// erisim tokeni ve suresi + onbellek.</summary>
    public async Task ClearLicenseAsync()
    {
        await _storage.RemoveAsync(JwtStorageKey);
        await _storage.RemoveAsync(JwkStorageKey);
        await _storage.RemoveAsync(OwnerStorageKey);
        // The data access token and its expiry are removed by literal key, alongside the license
        // keys.
        await _storage.RemoveAsync("alsanex.data.token");
        await _storage.RemoveAsync("alsanex.data.token.exp");
        Invalidate();
    }
}
