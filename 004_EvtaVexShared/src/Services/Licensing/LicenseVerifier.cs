using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Services.Licensing;

/// <summary>
/// Verifies an app license JWT locally using a public JWK. No network call is made here.
/// </summary>
public sealed class LicenseVerifier
{
    /// <summary>
    /// Only tokens whose iss claim equals this value exactly are accepted; the data token verifier
    /// holds its own copy.
    /// </summary>
    private const string ExpectedIssuer = "alsanex.com";

    /// <summary>
    /// Verifies an app license JWT against the provided JWK (public key). Returns null when
    /// validation fails for any reason (bad signature, wrong issuer, wrong algorithm).
    ///
    /// <paramref name="jwkJson"/> is the public JWK (JSON string).
    ///
    /// The token lifetime is not validated here; callers check expiry themselves.
    /// </summary>
    public async Task<LicenseClaims?> VerifyAsync(string jwt, string jwkJson)
    {
        // Empty or whitespace input fails fast instead of throwing inside the key or token
        // parsers.
        if (string.IsNullOrWhiteSpace(jwt) || string.IsNullOrWhiteSpace(jwkJson))
            return null;

        // A malformed JWK or token throws, and the catch turns that into the same null as a failed
        // check.
        try
        {
            // Parse the public JWK into a SecurityKey.
            var jwk    = new JsonWebKey(jwkJson);
            var handler = new JsonWebTokenHandler();

            var parameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey  = true,
                IssuerSigningKey          = jwk,
                ValidateIssuer            = true,
                ValidIssuer               = ExpectedIssuer,
                ValidateAudience          = false,
                ValidateLifetime          = false, // offline grace: caller checks expiry
                ValidAlgorithms           = [SecurityAlgorithms.EcdsaSha256]
            };

            var result = await handler.ValidateTokenAsync(jwt, parameters);
            // Validation failures come back in the result instead of being thrown, so both this
            // check and the catch are needed.
            if (!result.IsValid || result.SecurityToken is not JsonWebToken token)
                return null;

            return Parse(token);
        }
        catch
        {
            return null;
        }
    }

    // ================================================= parse =================================================

    private static LicenseClaims? Parse(JsonWebToken t)
    {
        // Stays empty when the claim is missing, null or not a string array, so callers never get
        // null.
        var features = new List<string>();
        // "features" is read as a JSON array of strings.
        if (t.TryGetPayloadValue<string[]>("features", out var fa) && fa is not null)
            features.AddRange(fa);

        DateTime? heartbeatDueUtc = null;
        // Zero or negative values leave the heartbeat unset instead of mapping to the Unix epoch.
        if (t.TryGetPayloadValue<long>("heartbeatBy", out var hb) && hb > 0)
            heartbeatDueUtc = DateTimeOffset.FromUnixTimeSeconds(hb).UtcDateTime;

        return new LicenseClaims(
            CustomerId:             GetStr(t, "sub"),
            Jti:                    GetStr(t, "jti"),
            ProductId:              GetStr(t, "productId"),
            Variant:                GetStr(t, "variant"),
            Plan:                   GetStr(t, "plan"),
            Features:               features,
            UserLimit:              GetInt(t, "userLimit"),
            DeviceLimit:            GetInt(t, "deviceLimit"),
            DbMode:                 GetStr(t, "dbMode", "sqlite-local"),
            ExpiresUtc:             t.ValidTo,
            HeartbeatDueUtc:        heartbeatDueUtc,
            CloudMigrationPending:  GetBool(t, "cloudMigrationPending"),
            TenantId:               GetStr(t, "tenantId"));
    }

    private static string GetStr(JsonWebToken t, string claim, string fallback = "")
        => t.TryGetPayloadValue<string>(claim, out var v) ? (v ?? fallback) : fallback;

    private static bool GetBool(JsonWebToken t, string claim)
        => t.TryGetPayloadValue<bool>(claim, out var v) && v;

    /// <summary>
    /// A missing or non-integer limit reads as 0, which callers cannot tell apart from an explicit
    /// zero.
    /// </summary>
    private static int GetInt(JsonWebToken t, string claim)
        => t.TryGetPayloadValue<int>(claim, out var v) ? v : 0;
}
