namespace EvtaVex.Shared.Services;

/// <summary>
/// Canonical key for a page-level permission. UserPagePermissions keys rows by the
/// page route (PageUrl = NavigatorMenu.HrefTrim), so the guard must reduce a NavLink
/// href ("/Transaction/Sales?x=1#top") to the same route ("Transaction/Sales") before
/// matching. Shared by the shell's page guard and the role editor's page list.
/// </summary>
public static class PagePermissionKey
{
    public static string Normalize(string? href)
    {
        // A null href becomes an empty key rather than throwing.
        var key = href ?? string.Empty;
        var cut = key.IndexOfAny(new[] { '?', '#' });
        // The query and fragment are removed before trimming, so "/Transaction/Sales/?x=1" still
        // reduces to "Transaction/Sales".
        if (cut >= 0) key = key[..cut];
        return key.Trim().Trim('/');
    }
}
