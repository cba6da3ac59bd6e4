/*
 * Keeps one ordered route list that the side menu, the mobile pages and help all read, with each
 * route tagged by a group and optional access gates. IsVisible checks one route against a session
 * context. VisibleByGroup filters the whole list, groups it and orders the groups by enum value.
 * GroupLabelKey and GroupIcon map a group to its label key and its icon class, while TopBarGroups
 * and BottomNav supply fixed sets of mobile buttons.
 */
using System.Collections.Generic;
using System.Linq;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Layout;

/// <summary>Menü grupları; sıra, menüde ve yardım sayfasında grupların sırasıdır.</summary>
public enum NavGroup { Dashboard, Operations, Reports, MasterData, Settings, Account, Help, Auth }

/// <summary>
/// Katalogdaki bir rota. <see cref="Href"/> baştaki '/' olmadan yazılır; gösterge paneli "" dir.
/// </summary>
public sealed record NavRoute(
    string Href,
    string LabelKey,
    string Icon,
    NavGroup Group,
    bool AdminOnly = false,
    bool RequiresUserManagement = false,
    bool RequiresBackupEligible = false);

/// <summary>Menü görünürlüğü için oturum bağlamı (rol, lisans kapıları, reddedilen sayfalar).</summary>
public sealed record NavContext(
    bool IsRoleAdmin,
    bool IsAdmin,
    bool HasUserManagement,
    bool BackupEligible,
    IReadOnlySet<string> DeniedPages)
{
    /// <summary>
    /// Empty has every flag false and no denied pages, so only routes without an admin,
    /// user-management or backup gate pass IsVisible with it.
    /// </summary>
    public static readonly NavContext Empty = new(false, false, false, false, new HashSet<string>());
}

/// <summary>
/// Uygulamanın rota kataloğu: kenar menüsü, mobil sayfalar ve yardım aynı listeden okur.
/// </summary>
public static class NavRoutes
{
    /// <summary>
    /// Unlike NavRoute, Href is nullable here and Group is optional. Of the BottomNav entries, the
    /// first and third carry an Href and no group.
    /// </summary>
    public sealed record BottomNavItem(string? Href, string Icon, string LabelKey, NavGroup? Group);

    /// <summary>
    /// Entry order becomes the item order inside each menu group, because GroupBy keeps the source
    /// order and OrderBy only sorts the groups themselves. Href is also the value that denied pages
    /// are matched against.
    /// </summary>
    public static IReadOnlyList<NavRoute> All { get; } = new List<NavRoute>
    {
        new("", "Dashboard", "bi-speedometer-nav-menu", NavGroup.Dashboard),
        new("print-label", "Print Label", "bi-house-door-fill-nav-menu", NavGroup.Operations),
        new("dispatch-list", "Shipment Order", "bi-plus-square-fill-nav-menu", NavGroup.Operations),
        new("scan", "Loading Order", "bi-list-nested-nav-menu", NavGroup.Operations),
        new("despatch-notes", "Despatch Notes", "bi-truck-nav-menu", NavGroup.Operations),
        new("photo-upload", "Photo Upload", "bi-camera-fill-nav-menu", NavGroup.Operations),
        new("guide-upload", "Guide Upload", "bi-howto-nav-menu", NavGroup.Operations),
        new("reports", "Reports", "bi-report", NavGroup.Reports),
        new("orders", "Order", "bi-cart-nav-menu", NavGroup.MasterData),
        new("products", "Product", "bi-box-seam-nav-menu", NavGroup.MasterData),
        new("customers", "Customer", "bi-person-nav-menu", NavGroup.MasterData),
        new("branches", "Branch", "bi-building-nav-menu", NavGroup.MasterData),
        new("carriers", "Carrier", "bi-truck-nav-menu", NavGroup.MasterData),
        new("units", "Units", "bi-rulers-nav-menu", NavGroup.MasterData),
        new("settings/units", "Unit Settings", "bi-rulers-nav-menu", NavGroup.Settings),
        new("settings/language", "Language Settings", "bi-translate-nav-menu", NavGroup.Settings),
        new("settings/database-transfer", "Data Transfer", "bi-veritabani-nav-menu", NavGroup.Settings),
        new("settings/backup", "Backup", "bi-yedekleme-nav-menu", NavGroup.Settings, AdminOnly: true, RequiresBackupEligible: true),
        new("settings/label", "Label Settings", "bi-tag-nav-menu", NavGroup.Settings),
        new("settings/seller", "Seller Info", "bi-hesap-nav-menu", NavGroup.Settings, AdminOnly: true),
        new("account/profile", "Account", "bi-hesap-nav-menu", NavGroup.Account),
        new("account/users", "User Management", "bi-kullanici-nav-menu", NavGroup.Account, RequiresUserManagement: true),
        new("help/ticket", "Create Ticket", "bi-ticket-nav-menu", NavGroup.Help),
        new("help/assistant", "Assistant", "bi-asistan-nav-menu", NavGroup.Help),
        new("help/how-to", "How To", "bi-howto-nav-menu", NavGroup.Help),
    };

    /// <summary>Reddedilen sayfalar gizlenir; rol, kullanıcı yönetimi ve yedekleme kapıları bayraklardan okunur.</summary>
    public static bool IsVisible(NavRoute route, NavContext ctx)
    {
        // A denied page is hidden regardless of every flag. The Href goes through
        // PagePermissionKey.Normalize before the lookup, so DeniedPages must hold keys in that
        // normalised form.
        if (ctx.DeniedPages.Contains(PagePermissionKey.Normalize(route.Href))) return false;
        // AdminOnly is gated by IsRoleAdmin. A route with several flags must pass every check; for
        // example, Backup needs both IsRoleAdmin and BackupEligible.
        if (route.AdminOnly && !ctx.IsRoleAdmin) return false;
        if (route.RequiresUserManagement && !ctx.HasUserManagement) return false;
        if (route.RequiresBackupEligible && !ctx.BackupEligible) return false;
        return true;
    }

    /// <summary>
    /// Filtering runs before grouping, so a group whose routes are all hidden yields no grouping at
    /// all. Sorting by the enum key puts Dashboard first and Auth last.
    /// </summary>
    public static IEnumerable<IGrouping<NavGroup, NavRoute>> VisibleByGroup(NavContext ctx)
        => All.Where(r => IsVisible(r, ctx)).GroupBy(r => r.Group).OrderBy(g => g.Key);

    /// <summary>
    /// Any value not listed, which in this enum is only Auth, falls back to "Account".
    /// NavGroup.Account itself maps to "Account Management".
    /// </summary>
    public static string GroupLabelKey(NavGroup group) => group switch
    {
        NavGroup.Dashboard => "Dashboard",
        NavGroup.Operations => "Operations",
        NavGroup.Reports => "Reports",
        NavGroup.MasterData => "Master Data",
        NavGroup.Settings => "Settings",
        NavGroup.Account => "Account Management",
        NavGroup.Help => "Help",
        _ => "Account",
    };

    /// <summary>
    /// The switch result is prefixed with "bi ", so callers get a complete class string. For
    /// example, Reports gives "bi bi-report" and Auth falls back to "bi bi-person".
    /// </summary>
    public static string GroupIcon(NavGroup group) => "bi " + group switch
    {
        NavGroup.Dashboard => "bi-speedometer-nav-menu",
        NavGroup.Operations => "bi-islemler-nav-menu",
        NavGroup.Reports => "bi-report",
        NavGroup.MasterData => "bi-layers-nav-menu",
        NavGroup.Settings => "bi-gear-fill-nav-menu",
        NavGroup.Account => "bi-hesapy-nav-menu",
        NavGroup.Help => "bi-yardim-nav-menu",
        _ => "bi-person",
    };

    /// <summary>Mobil üst çubuktaki grup düğmeleri.</summary>
    public static IEnumerable<(NavGroup, string)> TopBarGroups { get; } = new[]
    {
        (NavGroup.Settings, "bi bi-gear"),
        (NavGroup.Account, "bi bi-person-circle"),
        (NavGroup.Help, "bi bi-question-circle"),
    };

    /// <summary>Mobil alt menü: Href'li öğeler sayfaya gider, Href'siz öğeler grubun sayfasını açar (grup yoksa tüm menü).</summary>
    public static IEnumerable<BottomNavItem> BottomNav { get; } = new[]
    {
        new BottomNavItem("", "bi bi-speedometer2", "Dashboard", null),
        new BottomNavItem(null, "bi bi-box-seam", "Operations", NavGroup.Operations),
        new BottomNavItem("reports", "bi bi-bar-chart", "Reports", null),
        new BottomNavItem(null, "bi bi-layers", "Master Data", NavGroup.MasterData),
        new BottomNavItem(null, "bi bi-list", "Menu", null),
    };
}
