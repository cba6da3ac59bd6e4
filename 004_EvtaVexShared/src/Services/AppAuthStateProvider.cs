/*
 * Keeps the Blazor authentication state in step with an access token and a refresh token stored
 * under the "auth_token" and "refresh_token" keys. GetAuthenticationStateAsync reads the stored
 * token and decodes its claims with ParseJwt. Outside centralized mode it also refreshes the token
 * through IAuthService when it is near expiry, and it confirms that the token's subject still
 * exists and is active. The refresh and user-check failures clear both keys, raise SessionExpired
 * and return the shared anonymous state. LoginAsync and LogoutAsync write or clear the same keys
 * and push the new state through NotifyAuthenticationStateChanged. The user-id and role helpers
 * read the stored token directly, with no refresh or database check.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using EvtaVex.Shared.Data.Auth;

namespace EvtaVex.Shared.Services;

/// <summary>
/// JWT tabanlı AuthenticationStateProvider. Tarayıcı ortamlarında olduğu gibi
/// MAUI WebView'da da kullanılır (WebAuthMode.IsCentralized). Token olmadan
/// ya da yenilenemediğinde anonymous'e düşürür; UI tarafı login ekranına dönmek
/// için AuthenticationState'i dinleyebilir.
/// </summary>
public class AppAuthStateProvider : AuthenticationStateProvider
{
    /// <summary>
    /// Shared anonymous state built from an identity with no authentication type, so
    /// IsAuthenticated is false; every anonymous return and LogoutAsync reuse this one instance.
    /// </summary>
    private static readonly AuthenticationState Anonymous =
        new(new ClaimsPrincipal(new ClaimsIdentity()));

    private readonly IStorageService _storage;
    private readonly IAuthService _authService;
    private readonly ILogger<AppAuthStateProvider> _logger;
    private readonly IFormFactor _formFactor;
    private readonly IConfiguration _config;

    public AppAuthStateProvider(
        IStorageService storage,
        IAuthService authService,
        ILogger<AppAuthStateProvider> logger,
        IFormFactor formFactor,
        IConfiguration config)
    {
        _storage = storage;
        _authService = authService;
        _logger = logger;
        _formFactor = formFactor;
        _config = config;
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        try
        {
            var accessToken = await _storage.GetAsync("auth_token");
            // A missing or whitespace token returns anonymous without touching storage or raising
            // SessionExpired.
            if (string.IsNullOrWhiteSpace(accessToken))
                return Anonymous;

            var jwt = ParseJwt(accessToken);
            // An unreadable token also returns anonymous and leaves the stored keys in place.
            if (jwt == null)
                return Anonymous;

            // MAUI: merkezi sunucu sözleşmesi (WebAuthMode.IsCentralized) — token'ın claim'leri doğrudan kullanılır.
            if (WebAuthMode.IsCentralized(_formFactor, _config))
            {
                // Centralized mode skips the expiry check, the refresh and the database user
                // check. The "jwt" authentication type makes the identity authenticated, and
                // "name" and "role" become the claim types behind Identity.Name and IsInRole.
                return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(jwt.Claims, "jwt", "name", "role")));
            }

            // ValidTo is in UTC and gets a 30-second margin: a token expiring at 12:00:20 that is
            // checked at 12:00:00 is already refreshed.
            if (jwt.ValidTo < DateTime.UtcNow.AddSeconds(30))
            {
                // Refresh dene
                var refreshToken = await _storage.GetAsync("refresh_token");
                if (string.IsNullOrEmpty(refreshToken))
                {
                    await ClearStorageAsync();
                    _logger.LogInformation("Refresh token yok, kullanıcı anonymous'a düşürüldü.");
                    SessionExpired?.Invoke();
                    return Anonymous;
                }

                // The refresh request carries both the current access token and the refresh token.
                var result = await _authService.RefreshTokenAsync(new RefreshTokenRequest
                {
                    AccessToken = accessToken,
                    RefreshToken = refreshToken
                });

                if (!result.Success)
                {
                    await ClearStorageAsync();
                    _logger.LogWarning("Refresh başarısız ({Error}), oturum sonlandırıldı.", result.Error);
                    SessionExpired?.Invoke();
                    return Anonymous;
                }

                // Both new tokens are stored before the new access token is parsed. If that parse
                // returns null, the dereference below throws and the catch returns anonymous.
                await _storage.SetAsync("auth_token", result.AccessToken!);
                await _storage.SetAsync("refresh_token", result.RefreshToken!);
                jwt = ParseJwt(result.AccessToken!);
            }

            // Token geçerli olsa bile DB'de kullanıcı silinmiş/disable edilmiş olabilir
            // (admin'in kullanıcı silmesi anlık geçerliliği kesmez). Her sayfa açılışında
            // DB'ye sor — silinmiş/inactive ise anonymous'a düşür → login sayfasına yönlen.
            var sub = jwt!.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
            // A token with no "sub" claim skips the database lookup and is accepted as it is.
            if (!string.IsNullOrEmpty(sub))
            {
                var dbUser = await _authService.GetUserByIdAsync(sub);
                // A user that is missing or has IsActive false ends the session the same way a
                // failed refresh does.
                if (dbUser == null || !dbUser.IsActive)
                {
                    await ClearStorageAsync();
                    _logger.LogInformation("JWT'deki kullanıcı DB'de yok/inaktif, oturum sonlandırıldı.");
                    SessionExpired?.Invoke();
                    return Anonymous;
                }
            }

            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(jwt!.Claims, "jwt", "name", "role")));
        }
        catch (Exception ex)
        {
            // Any exception from storage, refresh or lookup returns anonymous without clearing
            // storage, so the next call retries with the same stored tokens.
            _logger.LogWarning(ex, "Auth state alınırken hata oluştu, anonymous döndürülüyor.");
            return Anonymous;
        }
    }

    /// <summary>
    /// Stores the tokens and announces the new state without the refresh or user checks. If the
    /// token cannot be parsed, the announced identity is unauthenticated while the tokens stay
    /// stored.
    /// </summary>
    public async Task LoginAsync(LoginResult result)
    {
        await _storage.SetAsync("auth_token", result.AccessToken!);
        await _storage.SetAsync("refresh_token", result.RefreshToken!);

        var jwt = ParseJwt(result.AccessToken!);
        var identity = jwt != null
            ? new ClaimsIdentity(jwt.Claims, "jwt", "name", "role")
            : new ClaimsIdentity();

        NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(new ClaimsPrincipal(identity))));
    }

    /// <summary>
    /// The server-side logout is best effort and its errors are only logged. Storage is cleared and
    /// anonymous is announced in every case, without raising SessionExpired.
    /// </summary>
    public async Task LogoutAsync()
    {
        try
        {
            var token = await _storage.GetAsync("auth_token");
            var jwt = string.IsNullOrEmpty(token) ? null : ParseJwt(token);
            var sub = jwt?.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
            if (!string.IsNullOrEmpty(sub))
                await _authService.LogoutAsync(sub);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Logout sırasında hata.");
        }

        await ClearStorageAsync();
        NotifyAuthenticationStateChanged(Task.FromResult(Anonymous));
    }

    /// <summary>
    /// Returns the "sub" claim of the stored token without checking expiry. It returns null when
    /// there is no token, the token cannot be read, or the claim is absent.
    /// </summary>
    public async Task<string?> GetCurrentUserIdAsync()
    {
        var accessToken = await _storage.GetAsync("auth_token");
        if (string.IsNullOrEmpty(accessToken))
            return null;

        var jwt = ParseJwt(accessToken);
        return jwt?.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
    }

    public async Task<string?> GetCurrentRoleAsync()
    {
        var accessToken = await _storage.GetAsync("auth_token");
        if (string.IsNullOrEmpty(accessToken))
            return null;

        var jwt = ParseJwt(accessToken);
        // Takes the first claim, in token order, whose type matches any of the three accepted role
        // claim type names.
        return jwt?.Claims
            .FirstOrDefault(c => c.Type == ClaimTypes.Role
                              || c.Type == "role"
                              || c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role")
            ?.Value;
    }

    /// <summary>
    /// Raised only by GetAuthenticationStateAsync, when the refresh token is missing, the refresh
    /// fails, or the user is missing or inactive.
    /// </summary>
    public event Action? SessionExpired;

    /// <summary>
    /// Any token the handler cannot read becomes null instead of an exception, so callers treat a
    /// malformed token like a missing one.
    /// </summary>
    private static JwtSecurityToken? ParseJwt(string token)
    {
        try
        {
            var handler = new JwtSecurityTokenHandler();
            // Bu okuma yalnızca claim/rol/süre görüntüleme amaçlıdır; burada imza doğrulaması yapılmaz.
            return handler.ReadJwtToken(token);
        }
        catch
        {
            return null;
        }
    }

    private async Task ClearStorageAsync()
    {
        await _storage.RemoveAsync("auth_token");
        await _storage.RemoveAsync("refresh_token");
    }
}
