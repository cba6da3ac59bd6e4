using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace EvtaVex.Shared.Services.Licensing;

/// <summary>
/// Verifies a data JWT offline using a public JWK.
/// Signature, iss and lifetime are validated; the scope must be "data" and tenant_id must be present.
/// The audience is not validated.
/// </summary>
public sealed class DataTokenVerifier
{
    private const string ExpectedIssuer = "alsanex.com";

    /// <summary>
    /// Verifies a data JWT. Returns null on any failure (bad signature, wrong scope, expired, missing tenant).
    /// <paramref name="jwkJson"/> is the public JWK (JSON string).
    /// </summary>
    public async Task<DataTokenClaims?> VerifyAsync(string jwt, string jwkJson)
    {
        if (string.IsNullOrWhiteSpace(jwt) || string.IsNullOrWhiteSpace(jwkJson))
            return null;

        try
        {
            var jwk    = new JsonWebKey(jwkJson);
            var handler = new JsonWebTokenHandler();

            var parameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey         = jwk,
                ValidateIssuer           = true,
                ValidIssuer              = ExpectedIssuer,
                ValidateAudience         = false,
                ValidateLifetime         = true,
                ValidAlgorithms          = [SecurityAlgorithms.EcdsaSha256]
            };

            var result = await handler.ValidateTokenAsync(jwt, parameters);
            // A valid signature alone is not enough; the scope and tenant checks below must also
            // pass.
            if (!result.IsValid || result.SecurityToken is not JsonWebToken token)
                return null;

            // scope must be "data"
            if (GetStr(token, "scope") != "data")
                return null;

            var tenantId = GetStr(token, "tenant_id");
            // A data token without a tenant is unusable, so an empty or missing tenant_id rejects
            // the whole token.
            if (string.IsNullOrEmpty(tenantId))
                return null;

            // Only a real JSON true makes the token read-only; missing or non-boolean values mean
            // writable.
            var isReadonly = token.TryGetPayloadValue<bool>("readonly", out var ro) && ro;

            return new DataTokenClaims(
                Sub:        GetStr(token, "sub"),
                TenantId:   tenantId,
                Role:       GetStr(token, "role", "user"),
                DbMode:     GetStr(token, "dbMode", "central-mysql"),
                ProductId:  GetStr(token, "productId"),
                Fp:         GetStr(token, "fp"),
                IsReadonly: isReadonly);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A null or non-string claim yields the fallback, so an empty string never reaches the scope
    /// check as null.
    /// </summary>
    private static string GetStr(JsonWebToken t, string claim, string fallback = "")
        => t.TryGetPayloadValue<string>(claim, out var v) ? (v ?? fallback) : fallback;
}
