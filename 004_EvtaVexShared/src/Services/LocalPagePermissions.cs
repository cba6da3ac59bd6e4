/*
 * Reads the signed-in user's denied page keys from the auth SQLite database and caches them for
 * the life of this instance. IsAllowedAsync checks a normalised href against that set. Invalidate
 * drops the cache so the next call reads the database again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using EvtaVex.Shared.Data;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Cihazdaki <see cref="IPagePermissions"/>: oturumdaki kullanıcının reddedilen sayfaları yerel
/// UserPageDenials aynasından okunur. Satır yoksa tüm sayfalar açıktır. Önizleme rolü yoktur.
/// </summary>
public sealed class LocalPagePermissions : IPagePermissions
{
    private readonly AuthenticationStateProvider _authState;
    /// <summary>
    /// Null means not loaded yet. An empty set is a valid loaded result, meaning no denials or no
    /// signed-in user.
    /// </summary>
    private IReadOnlySet<string>? _denied;

    public LocalPagePermissions(AuthenticationStateProvider authState) => _authState = authState;

    public async Task<IReadOnlySet<string>> GetDeniedAsync()
    {
        if (_denied is not null) return _denied;
        var denied = new HashSet<string>();
        // If there is no "sub" claim, no query runs and an empty set is cached. A user who signs
        // in later is only checked after Invalidate is called.
        var userId = (await _authState.GetAuthenticationStateAsync()).User.FindFirst("sub")?.Value;
        if (!string.IsNullOrEmpty(userId))
        {
            using var conn = DataLite.CreateAuthConnection();
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT PageKey FROM UserPageDenials WHERE UserId = @u";
            cmd.Parameters.AddWithValue("@u", userId);
            using var r = cmd.ExecuteReader();
            while (r.Read()) denied.Add(PagePermissionKey.Normalize(r.GetString(0)));
        }
        return _denied = denied;
    }

    public async Task<bool> IsAllowedAsync(string href)
        => !(await GetDeniedAsync()).Contains(PagePermissionKey.Normalize(href));

    /// <summary>
    /// This local implementation has no roles, so it always answers null.
    /// </summary>
    public Task<string?> GetRoleAsync() => Task.FromResult<string?>(null);

    public void Invalidate() => _denied = null;
}
