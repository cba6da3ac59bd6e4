/*
 * Builds a navigation context from the current sign-in, page permissions, backup eligibility and
 * entitlement, and caches it until Invalidate clears it. GetAsync reads the role claim and lets a
 * preview role replace it. It then looks up the user to decide company-admin status and whether
 * user management is available. Any exception yields NavContext.Empty, which is cached like a
 * normal result. The constructor hooks Invalidate to authentication state changes, so a sign-in or
 * sign-out clears this cache and also calls Invalidate on the page permissions.
 */
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using EvtaVex.Shared.Layout;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Navigasyon bağlamını (kimlik anahtarlarından rol + lisans kapıları) tek yerde üretir ve
/// önbelleğe alır. Giriş/çıkış sonrası kimlik durumu değişince <see cref="Invalidate"/> kendiliğinden çağrılır.
/// </summary>
public sealed class NavContextProvider
{
    private readonly IAuthService _auth;
    private readonly IEntitlement _entitlement;
    private readonly AuthenticationStateProvider _authState;
    private readonly IPagePermissions _pages;
    /// <summary>
    /// Null means the next GetAsync rebuilds the context; failed builds are cached too, so they are
    /// not retried until Invalidate runs.
    /// </summary>
    private NavContext? _cached;

    public NavContextProvider(IAuthService auth, IEntitlement entitlement, AuthenticationStateProvider authState, IPagePermissions pages)
    {
        _auth = auth;
        _entitlement = entitlement;
        _authState = authState;
        _pages = pages;
        // A sign-in or sign-out changes the role and denied pages, so the context is read again.
        _authState.AuthenticationStateChanged += _ => Invalidate();
    }

    public async Task<NavContext> GetAsync()
    {
        if (_cached is not null) return _cached;
        try
        {
            var state = await _authState.GetAuthenticationStateAsync();
            // The standard role claim is tried first, then a plain "role" claim; the empty
            // fallback matches neither admin role.
            var roleClaim = state.User.FindFirst(ClaimTypes.Role)?.Value
                         ?? state.User.FindFirst("role")?.Value
                         ?? string.Empty;
            var isRoleAdmin = roleClaim is "CompanyAdmin" or "SystemAdmin";
            var backupEligible = BackupService.IsBackupEligible;
            var deniedPages = await _pages.GetDeniedAsync();

            // Önizleme rolü seçiliyse kimlik anahtarındaki rolün yerine geçer.
            var previewRole = await _pages.GetRoleAsync();
            // The admin flag is recomputed so it follows the preview role: a SystemAdmin
            // previewing a non-admin role gets isRoleAdmin false.
            if (!string.IsNullOrEmpty(previewRole)) { roleClaim = previewRole; isRoleAdmin = roleClaim is "CompanyAdmin" or "SystemAdmin"; }

            var userId = state.User.FindFirst("sub")?.Value ?? state.User.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? string.Empty;
            // Without a user id only the role-based flag can be set; admin and user-management
            // stay false, and this result is cached as well.
            if (string.IsNullOrEmpty(userId)) return _cached = new NavContext(isRoleAdmin, false, false, backupEligible, deniedPages);

            // Kullanıcı bulunamazsa token'daki rol kullanılır.
            var user = await _auth.GetUserByIdAsync(userId);
            // Only CompanyAdmin counts here, not SystemAdmin, and a stored user's role wins over
            // the claim (including any preview role).
            var isAdmin = user != null ? user.RoleName == "CompanyAdmin" : roleClaim == "CompanyAdmin";

            var hasUserManagement = false;
            // Entitlement is consulted only for a found admin user with a company id; an admin
            // known only from the token never gets user management.
            if (isAdmin && user != null && !string.IsNullOrEmpty(user.CompanyId))
            {
                var entitlement = await _entitlement.GetAsync();
                hasUserManagement = entitlement.IsMultiUser;
            }

            return _cached = new NavContext(isRoleAdmin, isAdmin, hasUserManagement, backupEligible, deniedPages);
        }
        catch
        {
            return _cached = NavContext.Empty;
        }
    }

    public void Invalidate()
    {
        _cached = null;
        _pages.Invalidate();
    }
}
