/*
 * Decides whether the signed-in user may export a given scope, and writes audit rows for denied
 * checks and for allowed exports. Every public call goes through ResolveAsync, which builds a
 * principal from the authentication state, a role lookup, the local user record and the user's
 * module permissions. That principal is cached per user id. CanExportAsync lets admins through and
 * otherwise needs a "Module:Export" permission. AuthorizeAsync audits the denials, and LogAsync
 * records an allowed outcome with its row count.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using EvtaVex.Shared.Data;

namespace EvtaVex.Shared.Services;

/// <summary>
/// The export authorization front door. Internal pages call
/// <see cref="CanExportAsync"/> and <see cref="AuthorizeAsync"/> so the
/// RBAC lookup lives in ONE place.
/// </summary>
public sealed class ExportPolicy : IExportPolicy
{
    private readonly AuthenticationStateProvider _authState;
    private readonly IPagePermissions _pagePermissions;
    private readonly IAuthService _auth;
    private readonly IServiceProvider _services;

    public const string ExportPermission = "Export";

    public ExportPolicy(
        AuthenticationStateProvider authState,
        IPagePermissions pagePermissions,
        IAuthService auth,
        IServiceProvider services)
    {
        _authState = authState;
        _pagePermissions = pagePermissions;
        _auth = auth;
        _services = services;
    }

    /// <summary>
    /// The last resolved principal, reused only while the current user id matches. Two resolutions
    /// with an empty user id also share it.
    /// </summary>
    private ExportPolicy.Principal? _cached;

    /// <summary>
    /// Maps an export scope to the module whose export permission gates it.
    /// Returns null for scopes that have no module.
    /// </summary>
    public static string? ModuleOf(ExportScope scope) => scope switch
    {
        ExportScope.Customers => "Customers",
        ExportScope.Carriers => "Carriers",
        ExportScope.Products => "Products",
        ExportScope.Branches => "Branches",
        ExportScope.Orders => "Orders",
        ExportScope.Reports => "Reports",
        ExportScope.Database => "Settings",
        _ => null,
    };

    /// <inheritdoc />
    public async Task<bool> CanExportAsync(ExportScope scope)
    {
        var principal = await ResolveAsync();
        // Admins skip the module check. Their permission set is never loaded.
        if (principal.IsAdmin)
            return true;

        var module = ModuleOf(scope);
        if (module is null)
            return true; // scopes without a module are not gated

        // For example, ExportScope.Database maps to "Settings", so it needs "Settings:Export". The
        // match is ordinal and so case-sensitive.
        return principal.Permissions.Contains($"{module}:{ExportPermission}");
    }

    /// <inheritdoc />
    public async Task<bool> AuthorizeAsync(ExportScope scope)
    {
        var allowed = await CanExportAsync(scope);
        if (!allowed)
        {
            // The denial is the interesting forensic event – record it.
            var denied = await ResolveAsync();
            await ExportAuditStore.WriteAsync(
                tenantId: denied.TenantId, companyId: denied.CompanyId, userId: denied.UserId,
                userEmail: denied.Email, scope: scope.ToString(), outcome: "denied", rowCount: 0);
        }
        return allowed;
    }

    /// <inheritdoc />
    public async Task LogAsync(ExportScope scope, int rowCount)
    {
        var principal = await ResolveAsync();
        await ExportAuditStore.WriteAsync(
            tenantId: principal.TenantId, companyId: principal.CompanyId, userId: principal.UserId,
            userEmail: principal.Email, scope: scope.ToString(), outcome: "allowed", rowCount: rowCount);
    }

    private async Task<Principal> ResolveAsync()
    {
        var authState = await _authState.GetAuthenticationStateAsync();
        var user = authState.User;
        // Tries each claim type in order and takes the first non-empty value. If none has a value
        // the id is empty.
        var userId = First(user, "sub", JwtRegisteredClaimNames.Sub, ClaimTypes.NameIdentifier);

        if (_cached is not null && string.Equals(_cached.UserId, userId, StringComparison.Ordinal))
            return _cached;
        // Cleared before rebuilding, so a stale principal from a different user is not kept if a
        // later await throws.
        _cached = null;

        var email = First(user, "email", JwtRegisteredClaimNames.Email, ClaimTypes.Email);
        var companyId = First(user, "company_id");

        // The role comes first from the central lookup, then from the role claims, then from the
        // local user record. A later source is used only when the earlier one gave null or empty.
        var role = await SafeCentralRoleAsync();
        if (string.IsNullOrEmpty(role))
            role = First(user, ClaimTypes.Role, "role");

        AppUser? localUser = string.IsNullOrEmpty(userId)
            ? null
            : await SafeLocalUserAsync(userId);
        if (string.IsNullOrEmpty(role))
            role = localUser?.RoleName ?? string.Empty;
        // A company_id claim wins over the local user's company. Either may end up empty.
        companyId = string.IsNullOrEmpty(companyId) ? localUser?.CompanyId ?? string.Empty : companyId;

        // Only these two exact role names count as admin.
        var isAdmin = role is "CompanyAdmin" or "SystemAdmin";

        var permissions = new HashSet<string>(StringComparer.Ordinal);
        // With no user id nothing is loaded. A non-admin without an id is then denied every scope
        // that has a module.
        if (!isAdmin && !string.IsNullOrEmpty(userId))
        {
            try
            {
                var rows = await _auth.GetUserPermissionsAsync(userId);
                foreach (var row in rows)
                    permissions.Add($"{row.Module}:{row.Permission}");
            }
            catch (Exception)
            {
                // Fail-closed: a failed lookup leaves the permission set empty.
            }
        }

        // Prefer the registered ITenantState (live value), then the active tenant.
        var tenantId = (_services.GetService(typeof(ITenantState)) as ITenantState)?.TenantId
                       ?? DataLite.CurrentTenant
                       ?? string.Empty;

        // The tenant is read only when the principal is rebuilt. For the same user id, a later
        // tenant change is not seen while the cache holds.
        return _cached = new Principal(userId, email, companyId, tenantId, isAdmin, permissions);
    }

    // A failing role lookup yields null, so the role falls back to the
    // JWT claim and then to the local user.
    private async Task<string?> SafeCentralRoleAsync()
    {
        try { return await _pagePermissions.GetRoleAsync(); }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Returns null on failure, so the role and company fall back to empty strings.
    /// </summary>
    private async Task<AppUser?> SafeLocalUserAsync(string userId)
    {
        try { return await _auth.GetUserByIdAsync(userId); }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Returns an empty string when no listed claim type has a non-empty value, never null.
    /// </summary>
    private static string First(ClaimsPrincipal user, params string[] types)
    {
        foreach (var type in types)
        {
            var value = user.FindFirst(type)?.Value;
            if (!string.IsNullOrEmpty(value))
                return value;
        }
        return string.Empty;
    }

    /// <summary>
    /// Identity snapshot shared by the check, denial-audit and log paths.
    /// </summary>
    private sealed record Principal(
        string UserId,
        string Email,
        string CompanyId,
        string TenantId,
        bool IsAdmin,
        IReadOnlySet<string> Permissions);
}
