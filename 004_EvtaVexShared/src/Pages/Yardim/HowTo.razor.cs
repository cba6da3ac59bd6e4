/*
 * Renders a help page listing the app's pages and, for the chosen one, shows its description,
 * videos, blog posts, a localized user guide and a button that opens that page. The selection
 * lives in the URL query parameter "p". Clicks only navigate, and OnParametersSet resolves the key
 * against visiblePages whenever parameters are set. OnInitializedAsync sets the breadcrumbs. It
 * also removes the "backup" entry from visiblePages unless the backup flag is on and the user's
 * role is CompanyAdmin or SystemAdmin. Blazor awaits that method before the first OnParametersSet,
 * so the first lookup already sees the filtered list. The static pages list and guidePages set are
 * catalogs shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages.Yardim;

/// <summary>
/// Only authenticated users reach this component through the router's authorization, and it answers
/// at /help/how-to with or without a "p" query.
/// </summary>
[Authorize]
[Route("/help/how-to")]
public class HowTo : ComponentBase
{
    /// <summary>
    /// Read only once, in OnInitializedAsync, to get the current user's role claim.
    /// </summary>
    [Inject]
    private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

    /// <summary>
    /// Used for every selection change: SelectPage, ClearSelection and the "Go To Page" button all
    /// call NavigateTo instead of setting selectedPage directly.
    /// </summary>
    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private BreadcrumbService BreadcrumbService { get; set; } = default!;

    /// <summary>
    /// Bound from the query string, so /help/how-to?p=scan sets this to "scan". It becomes null
    /// when the query has no "p", which is how ClearSelection returns to the placeholder view.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "p")]
    public string? SelectedKey { get; set; }

    /// <summary>
    /// Null means no page is chosen and the right column shows the placeholder. Otherwise it is the
    /// PageInfo whose Key equals SelectedKey within visiblePages.
    /// </summary>
    private PageInfo? selectedPage;
    /// <summary>
    /// Starts as the whole static catalog, which is initialized before any instance field.
    /// OnInitializedAsync replaces it with a filtered copy only when the user may not see the
    /// backup guide.
    /// </summary>
    private List<PageInfo> visiblePages = pages;

    /// <summary>
    /// Builds the markup by hand with fixed sequence numbers. Blazor's diff relies on these, so a
    /// number must keep pointing at the same element across renders. Frames inside loops reuse the
    /// same numbers on each iteration, which is allowed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Gives "howto " with no selection and "howto howto-detail" with one. Concatenating a null
        // string adds nothing.
        builder.AddAttribute(1, "class", "howto " + (selectedPage == null ? null : "howto-detail"));
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row g-3");

        // Left column: page list (desktop) and grouped hub (mobile)
        builder.OpenElement(4, "div");
        // The left column holds two lists built from the same visiblePages: a flat card list, then
        // a grouped hub.
        builder.AddAttribute(5, "class", "col-12 col-md-4 col-xl-3 howto-side");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card shadow-sm howto-desk");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "card-header fw-semibold");
        builder.AddContent(10, Localizer.Get("Select Page"));
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "list-group list-group-flush");
        // visiblePages is iterated in catalog order, so hiding "backup" simply drops its button
        // and shifts nothing else.
        foreach (var page in visiblePages)
        {
            builder.OpenElement(13, "button");
            // Marks the row whose Key matches the current selection. The comparison uses Key
            // rather than record equality, so it works for any PageInfo holding the same key.
            builder.AddAttribute(14, "class", "list-group-item list-group-item-action " + (selectedPage?.Key == page.Key ? "active" : ""));
            // The foreach variable is new on each iteration, so each button's lambda selects its
            // own page rather than the last one in the list.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPage(page)));
            builder.OpenElement(16, "i");
            builder.AddAttribute(17, "class", "bi " + page.Icon + " me-2");
            builder.CloseElement();
            builder.AddContent(18, Localizer.Get(page.TitleKey));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "howto-hub");
        // GroupBy keeps groups in the order their first member appears and keeps members in source
        // order. With the catalog as written, the hub shows Dashboard, Operations, Reports,
        // MasterData, Settings, Account, Help.
        foreach (var group in visiblePages.GroupBy(p => p.Group))
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "hub-title");
            // The group heading text is the localized string for the key that
            // NavRoutes.GroupLabelKey returns for this group.
            builder.AddContent(23, Localizer.Get(NavRoutes.GroupLabelKey(group.Key)));
            builder.CloseElement();
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "hub-group");
            foreach (var page in group)
            {
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "type", "button");
                builder.AddAttribute(28, "class", "hub-row");
                // Hub rows navigate exactly like the desktop list buttons, so both lists stay in
                // step through the URL.
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPage(page)));
                builder.OpenElement(30, "i");
                builder.AddAttribute(31, "class", "bi " + page.Icon + " hub-ico");
                builder.AddAttribute(32, "aria-hidden", "true");
                builder.CloseElement();
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "hub-txt");
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "hub-lbl");
                builder.AddContent(37, Localizer.Get(page.TitleKey));
                builder.CloseElement();
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "hub-sub");
                // Hub rows also show the localized description, which the flat desktop list leaves
                // out.
                builder.AddContent(40, Localizer.Get(page.DescriptionKey));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(41, "<i class=\"bi bi-chevron-right hub-chev\" aria-hidden=\"true\"></i>");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Right column: selected page details
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "col-12 col-md-8 col-xl-9 howto-main");
        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "type", "button");
        builder.AddAttribute(46, "class", "howto-back");
        // Navigates to the route without "p". SelectedKey then becomes null, so OnParametersSet
        // clears selectedPage and the placeholder returns.
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSelection));
        builder.AddMarkupContent(48, "<i class=\"bi bi-chevron-left\" aria-hidden=\"true\"></i> ");
        builder.AddContent(49, Localizer.Get("How To"));
        builder.CloseElement();

        // Also reached when "p" names a key missing from visiblePages. For example, ?p=backup for
        // a user without backup rights finds no match and shows the placeholder.
        if (selectedPage == null)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "text-center text-muted py-5 border rounded bg-light");
            builder.AddMarkupContent(52, "<i class=\"bi bi-book fs-1 d-block mb-3\"></i>");
            builder.OpenElement(53, "p");
            builder.AddAttribute(54, "class", "fw-semibold");
            builder.AddContent(55, Localizer.Get("Select a page from the left"));
            builder.CloseElement();
            builder.OpenElement(56, "p");
            builder.AddAttribute(57, "class", "small");
            builder.AddContent(58, Localizer.Get("Page guide description"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(59, "h5");
            builder.AddAttribute(60, "class", "mb-3");
            builder.OpenElement(61, "i");
            builder.AddAttribute(62, "class", "bi " + selectedPage.Icon + " me-2 text-primary");
            builder.CloseElement();
            builder.AddContent(63, Localizer.Get(selectedPage.TitleKey));
            builder.CloseElement();
            builder.OpenElement(64, "p");
            builder.AddAttribute(65, "class", "text-muted small");
            builder.AddContent(66, Localizer.Get(selectedPage.DescriptionKey));
            builder.CloseElement();

            // Videos
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "mb-4");
            builder.OpenElement(69, "h6");
            builder.AddAttribute(70, "class", "fw-semibold border-bottom pb-2 mb-3");
            builder.AddMarkupContent(71, "<i class=\"bi bi-youtube text-danger me-2\"></i>");
            builder.AddContent(72, Localizer.Get("Videos"));
            builder.CloseElement();
            // An empty Videos list shows the "No videos yet." note instead of cards. Every entry
            // in the shown catalog has an empty Videos list.
            if (selectedPage.Videos.Any())
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "row g-3");
                foreach (var video in selectedPage.Videos)
                {
                    builder.OpenElement(75, "div");
                    builder.AddAttribute(76, "class", "col-12 col-sm-6");
                    builder.OpenElement(77, "div");
                    builder.AddAttribute(78, "class", "card shadow-sm");
                    builder.OpenElement(79, "div");
                    builder.AddAttribute(80, "class", "card-body text-center py-4 bg-light");
                    builder.AddMarkupContent(81, "<i class=\"bi bi-play-circle-fill text-danger fs-1\"></i>");
                    builder.OpenElement(82, "p");
                    builder.AddAttribute(83, "class", "mt-2 mb-0 small fw-semibold");
                    // The video string is rendered as given, without passing through the
                    // localizer.
                    builder.AddContent(84, video);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(85, "p");
                builder.AddAttribute(86, "class", "text-muted small fst-italic");
                builder.AddContent(87, Localizer.Get("No videos yet."));
                builder.CloseElement();
            }
            builder.CloseElement();

            // Blog posts
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "mb-4");
            builder.OpenElement(90, "h6");
            builder.AddAttribute(91, "class", "fw-semibold border-bottom pb-2 mb-3");
            builder.AddMarkupContent(92, "<i class=\"bi bi-newspaper text-secondary me-2\"></i>");
            builder.AddContent(93, Localizer.Get("Blog Posts"));
            builder.CloseElement();
            // In the shown catalog, only "print-label" has a blog post. All other pages take the
            // "No blog posts yet." branch.
            if (selectedPage.BlogPosts.Any())
            {
                foreach (var post in selectedPage.BlogPosts)
                {
                    builder.OpenElement(94, "div");
                    builder.AddAttribute(95, "class", "card shadow-sm mb-2");
                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "card-body py-3");
                    builder.OpenElement(98, "h6");
                    builder.AddAttribute(99, "class", "mb-1");
                    builder.AddContent(100, Localizer.Get(post.TitleKey));
                    builder.CloseElement();
                    // A post with a null or empty Url, which is the BlogPost default, shows
                    // "Coming soon..." instead of a link.
                    if (!string.IsNullOrEmpty(post.Url))
                    {
                        builder.OpenElement(101, "a");
                        builder.AddAttribute(102, "href", post.Url);
                        builder.AddAttribute(103, "target", "_blank");
                        // noopener stops the opened tab from reaching this window through
                        // window.opener.
                        builder.AddAttribute(104, "rel", "noopener");
                        builder.AddAttribute(105, "class", "small");
                        builder.AddMarkupContent(106, "<i class=\"bi bi-box-arrow-up-right me-1\"></i>");
                        builder.AddContent(107, Localizer.Get("Read article"));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(108, "small");
                        builder.AddAttribute(109, "class", "text-muted");
                        builder.AddContent(110, Localizer.Get("Coming soon..."));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(111, "p");
                builder.AddAttribute(112, "class", "text-muted small fst-italic");
                builder.AddContent(113, Localizer.Get("No blog posts yet."));
                builder.CloseElement();
            }
            builder.CloseElement();

            // User guide
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "mb-4");
            builder.OpenElement(116, "h6");
            builder.AddAttribute(117, "class", "fw-semibold border-bottom pb-2 mb-3");
            builder.AddMarkupContent(118, "<i class=\"bi bi-info-circle text-info me-2\"></i>");
            builder.AddContent(119, Localizer.Get("User Guide"));
            builder.CloseElement();
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "alert alert-light border");
            // The guide body comes from the localizer key "Guide.<Key>.body", so "scan" reads
            // "Guide.scan.body". A key missing from guidePages gets the "coming soon" note
            // instead.
            if (guidePages.Contains(selectedPage.Key))
            {
                // MarkupString inserts the localized text as raw HTML, so guide bodies can contain
                // markup.
                builder.AddContent(122, new MarkupString(Localizer.Get("Guide." + selectedPage.Key + ".body")));
            }
            else
            {
                builder.OpenElement(123, "p");
                builder.AddAttribute(124, "class", "text-muted small fst-italic mb-0");
                builder.AddContent(125, Localizer.Get("User guide coming soon."));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(126, "button");
            builder.AddAttribute(127, "class", "btn btn-outline-primary howto-goto");
            // The lambda reads selectedPage when the button is clicked, not when it is rendered.
            // The button exists only in the non-null branch. For example, "db-transfer" navigates
            // to /settings/database-transfer.
            builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(selectedPage!.Route)));
            builder.AddMarkupContent(129, "<i class=\"bi bi-box-arrow-up-right me-2\"></i>");
            builder.AddContent(130, Localizer.Get("Go To Page"));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The middle breadcrumb labelled Help points to the ticket page, because the help section
        // has no index route here.
        BreadcrumbService.Set(new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Help"), "/help/ticket"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("How To"), "/help/how-to"));
        var auth = await AuthStateProvider.GetAuthenticationStateAsync();
        var user = auth.User;
        // Takes the first claim of the standard role type, then the first plain "role" claim, then
        // an empty string. Only one role is ever checked, so a user whose first role claim is
        // something else is not eligible even if a later claim is an admin role.
        var role = user.FindFirst(System.Security.Claims.ClaimTypes.Role)?.Value
            ?? user.FindFirst("role")?.Value
            ?? string.Empty;
        // Both conditions must hold: the static BackupService.IsBackupEligible flag and one of the
        // two exact, case-sensitive admin role names.
        var backupEligible = BackupService.IsBackupEligible
            && (role == "CompanyAdmin" || role == "SystemAdmin");
        if (!backupEligible)
        {
            // Builds a new list rather than changing the shared static catalog, so other users'
            // instances still see every entry.
            visiblePages = pages.Where(p => p.Key != "backup").ToList();
        }
        // Initial selection handled in OnParametersSet (route-driven).
    }

    // Resolve the page from the route every time the URL changes, so the left
    // sidebar items navigate via the URL instead of toggling local state. That
    // keeps back-forward / refresh working properly.
    protected override void OnParametersSet() =>
        selectedPage = string.IsNullOrEmpty(SelectedKey)
            ? null
            : visiblePages.FirstOrDefault(p => p.Key == SelectedKey);

    // Tile/row click — push the URL; the actual selection is synced from the
    // route in OnParametersSet when NavigationManager raises LocationChanged.
    private void SelectPage(PageInfo page) => Nav.NavigateTo("help/how-to?p=" + page.Key);

    /// <summary>
    /// Used by the back button in the right column. Going through the URL lets browser back/forward
    /// restore or clear the selection the same way.
    /// </summary>
    private void ClearSelection() => Nav.NavigateTo("help/how-to");

    /// <summary>
    /// Keys whose guide body exists in the localization resources. Every key in pages appears here;
    /// "payments" has no entry in pages.
    /// </summary>
    private static readonly HashSet<string> guidePages = new()
    {
        "dashboard", "dispatch-list", "scan", "reports", "print-label", "photo-upload", "guide-upload",
        "orders", "products", "customers", "branches", "units",
        "settings-units", "settings-language", "settings-label", "db-transfer", "backup",
        "account", "payments",
        "help-ticket", "help-assistant", "help-how-to"
    };

    /// <summary>
    /// One help entry. Key is used in the "p" query and in the guide resource key; TitleKey and
    /// DescriptionKey are localizer keys; Route is where "Go To Page" navigates; Group decides the
    /// hub section.
    /// </summary>
    private record PageInfo(
        string Key,
        string TitleKey,
        string Icon,
        string Route,
        string DescriptionKey,
        NavGroup Group,
        List<string> Videos,
        List<BlogPost> BlogPosts
    );

    /// <summary>
    /// Url defaults to null, which renders the post as "Coming soon..." with no link.
    /// </summary>
    private record BlogPost(string TitleKey, string? Url = null);

    // Grouped like the sidebar so the hub reads like the side nav.
    private static readonly List<PageInfo> pages = new()
    {
        // --- Dashboard ---
        new("dashboard", "Dashboard", "bi-speedometer2", "/", "Guide.dashboard.desc", NavGroup.Dashboard,
            Videos: new(), BlogPosts: new()),

        // --- Live Operations ---
        new("print-label", "Print Label", "bi-printer", "/print-label", "Guide.print-label.desc", NavGroup.Operations,
            Videos: new(),
            BlogPosts: new() { new("Blog.etiket-bas.title", "https://vendor.example/blog/etiket-bas") }),
        new("dispatch-list", "Shipment Order", "bi-truck", "/dispatch-list", "Guide.dispatch-list.desc", NavGroup.Operations,
            Videos: new(), BlogPosts: new()),
        new("scan", "Loading Order", "bi-upc-scan", "/scan", "Guide.scan.desc", NavGroup.Operations,
            Videos: new(), BlogPosts: new()),
        new("photo-upload", "Photo Upload", "bi-camera", "/photo-upload", "Guide.photo-upload.desc", NavGroup.Operations,
            Videos: new(), BlogPosts: new()),
        new("guide-upload", "Guide Upload", "bi-file-earmark-arrow-up", "/guide-upload", "Guide.guide-upload.desc", NavGroup.Operations,
            Videos: new(), BlogPosts: new()),

        // --- Reports ---
        new("reports", "Reports", "bi-bar-chart", "/reports", "Guide.reports.desc", NavGroup.Reports,
            Videos: new(), BlogPosts: new()),

        // --- Master Data ---
        new("orders", "Orders", "bi-cart", "/orders", "Guide.orders.desc", NavGroup.MasterData,
            Videos: new(), BlogPosts: new()),
        new("products", "Products", "bi-box-seam", "/products", "Guide.products.desc", NavGroup.MasterData,
            Videos: new(), BlogPosts: new()),
        new("customers", "Customers", "bi-people", "/customers", "Guide.customers.desc", NavGroup.MasterData,
            Videos: new(), BlogPosts: new()),
        new("branches", "Branches", "bi-building", "/branches", "Guide.branches.desc", NavGroup.MasterData,
            Videos: new(), BlogPosts: new()),
        new("units", "Units", "bi-rulers", "/units", "Guide.units.desc", NavGroup.MasterData,
            Videos: new(), BlogPosts: new()),

        // --- Settings ---
        new("settings-units", "Unit Settings", "bi-gear", "/settings/units", "Guide.settings-units.desc", NavGroup.Settings,
            Videos: new(), BlogPosts: new()),
        new("settings-language", "Language Settings", "bi-translate", "/settings/language", "Guide.settings-language.desc", NavGroup.Settings,
            Videos: new(), BlogPosts: new()),
        new("settings-label", "Label Settings", "bi-tag", "/settings/label", "Guide.settings-label.desc", NavGroup.Settings,
            Videos: new(), BlogPosts: new()),
        new("db-transfer", "Database Transfer", "bi-database", "/settings/database-transfer", "Guide.db-transfer.desc", NavGroup.Settings,
            Videos: new(), BlogPosts: new()),
        new("backup", "Backup", "bi-shield-check", "/settings/backup", "Guide.backup.desc", NavGroup.Settings,
            Videos: new(), BlogPosts: new()),

        // --- Account ---
        new("account", "My Account", "bi-person-circle", "/account/profile", "Guide.account.desc", NavGroup.Account,
            Videos: new(), BlogPosts: new()),
        // --- Help ---
        new("help-ticket", "Create Ticket", "bi-ticket-detailed", "/help/ticket", "Guide.help-ticket.desc", NavGroup.Help,
            Videos: new(), BlogPosts: new()),
        new("help-assistant", "Assistant", "bi-robot", "/help/assistant", "Guide.help-assistant.desc", NavGroup.Help,
            Videos: new(), BlogPosts: new()),
        new("help-how-to", "How To", "bi-book", "/help/how-to", "Guide.help-how-to.desc", NavGroup.Help,
            Videos: new(), BlogPosts: new())
    };
}
