using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Fully-permissive <see cref="IPagePermissions"/> for hosts with nothing to guard against
/// locally — currently the public Customer Portal, whose user belongs to the main
/// Alsanex database rather than this per-domain app database, so the per-page matrix
/// does not apply (the portal gate is the customer account's `portal` module grant instead).
/// </summary>
public sealed class NoPagePermissions : IPagePermissions
{
    /// <summary>
    /// One shared empty set is returned on every call, so callers must not cast it back and modify
    /// it.
    /// </summary>
    private static readonly IReadOnlySet<string> Empty = new HashSet<string>();

    public Task<IReadOnlySet<string>> GetDeniedAsync() => Task.FromResult(Empty);

    /// <summary>
    /// Every href is allowed without normalizing it, because nothing is denied.
    /// </summary>
    public Task<bool> IsAllowedAsync(string href) => Task.FromResult(true);

    /// <summary>Nothing to guard, so no role — the account's menu/report grants are the
    /// only other gate for this host.</summary>
    public Task<string?> GetRoleAsync() => Task.FromResult<string?>(null);

    /// <summary>
    /// Nothing is cached here, so there is nothing to invalidate.
    /// </summary>
    public void Invalidate()
    {
    }
}
