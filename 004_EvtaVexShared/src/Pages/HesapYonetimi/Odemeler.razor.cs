/*
 * Renders the account payments page as a hand-written render tree that shows the device's
 * entitlement (plan, status, user limit, cloud flag, expiry) and offers link, unlink and purchase
 * actions. On initialization it sets the breadcrumb trail, loads the entitlement and then works
 * out whether the signed-in user holds an admin role. BuildRenderTree reads the fields ent, _busy,
 * _isAdmin and _error, which the link and unlink handlers change. After a link or unlink,
 * Invalidate is called on the entitlement service before GetAsync reads it again. The link and
 * unlink buttons and the database-transfer link appear only when the link service reports CanLink.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages.HesapYonetimi;

[Authorize]
[Route("/account/payments")]
public class Odemeler : ComponentBase
{
    /// <summary>
    /// The framework fills these injected services before OnInitializedAsync runs; the default!
    /// initializers only silence nullability warnings.
    /// </summary>
    [Inject] private NotificationService             Notify               { get; set; } = default!;
    [Inject] private BreadcrumbService               BreadcrumbService    { get; set; } = default!;
    [Inject] private AppAuthStateProvider            AuthStateProvider    { get; set; } = default!;
    [Inject] private IAuthService                    AuthService          { get; set; } = default!;
    [Inject] private ILicenseLinkService             LinkService          { get; set; } = default!;
    [Inject] private IEntitlement                    EntitlementSvc       { get; set; } = default!;
    [Inject] private StoreOptions                    Store                { get; set; } = default!;

    /// <summary>
    /// Starts as Entitlement.None so that a render which happens before GetAsync completes still
    /// has a value to read.
    /// </summary>
    private Entitlement ent       = Entitlement.None;
    /// <summary>
    /// True while a link or unlink call is in flight; it disables the action buttons and shows the
    /// spinner on the link button.
    /// </summary>
    private bool        _busy;
    /// <summary>
    /// Set only by ComputeIsAdminAsync and left false whenever the role lookup fails.
    /// </summary>
    private bool        _isAdmin;
    /// <summary>
    /// Holds the error text from a failed link; each link or unlink clears it at the start.
    /// </summary>
    private string?     _error;

    /// <summary>
    /// Each sequence number is a fixed literal tied to its position in the code, so elements inside
    /// conditional blocks keep the same numbers across renders and the diff can match them;
    /// renumbering or reusing numbers can cause needless re-creation of elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container-fluid px-0");

        builder.OpenElement(2, "h4");
        builder.AddAttribute(3, "class", "mb-4");
        builder.AddContent(4, Localizer.Get("Subscription & License"));
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "alert alert-danger");
            builder.AddContent(7, _error);
            builder.CloseElement();
        }

        // The read-only banner picks its wording from IsTrial: trial users are told to purchase,
        // everyone else to renew.
        if (ent.IsReadOnly)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "alert alert-warning d-flex align-items-center gap-2");
            builder.AddAttribute(10, "style", "max-width:560px;");
            builder.AddMarkupContent(11, "<i class=\"bi bi-lock-fill\"></i>\n            ");
            builder.OpenElement(12, "span");
            builder.AddContent(13, ent.IsTrial
                ? Localizer.Get("Your trial has ended. Data is read-only — view and export only. Purchase to re-enable editing.")
                : Localizer.Get("Your subscription has expired. Data is read-only — renew to re-enable editing."));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "card shadow-sm mb-4");
        builder.AddAttribute(16, "style", "max-width:560px;");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "card-header fw-semibold");
        builder.AddMarkupContent(19, "<i class=\"bi bi-star me-2\"></i>");
        builder.AddContent(20, Localizer.Get("Current Plan"));
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n        ");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "card-body");

        // Linked devices see plan details and management actions; unlinked devices only see a
        // notice and the link or purchase options.
        if (ent.IsLinked)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "d-flex justify-content-between align-items-center mb-2");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "fw-bold fs-5");
            builder.AddContent(28, ent.Plan);
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n                    ");
            builder.OpenElement(30, "span");
            // The badge class is built by concatenation, e.g. an active plan gives "badge
            // bg-success fs-6" and an expired one "badge bg-danger fs-6".
            builder.AddAttribute(31, "class", "badge " + (ent.IsActive ? "bg-success" : "bg-danger") + " fs-6");
            builder.AddContent(32, ent.IsActive ? Localizer.Get("Active") : Localizer.Get("Expired"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n                ");

            builder.OpenElement(34, "ul");
            builder.AddAttribute(35, "class", "list-unstyled small mb-3");
            builder.OpenElement(36, "li");
            builder.AddMarkupContent(37, "<i class=\"bi bi-people me-2 text-primary\"></i>");
            // The localized template carries a {0} placeholder that receives UserLimit, so a limit
            // of 5 renders as "Max 5 users" in English.
            builder.AddContent(38, string.Format(Localizer.Get("Max {0} users"), ent.UserLimit));
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n                    ");
            builder.OpenElement(40, "li");
            builder.OpenElement(41, "i");
            // A check icon marks a cloud entitlement and a muted cross marks any other.
            builder.AddAttribute(42, "class", "bi " + (ent.IsCloud ? "bi-check-circle-fill text-success" : "bi-x-circle-fill text-muted") + " me-2");
            builder.CloseElement();
            builder.AddContent(43, Localizer.Get("Cloud database"));
            builder.CloseElement();
            // The expiry row is skipped when there is no expiry; dots in the custom format are
            // literals, so the date always shows as two-digit day, two-digit month and four-digit
            // year joined by dots.
            if (ent.ExpiresAt.HasValue)
            {
                builder.OpenElement(44, "li");
                builder.AddMarkupContent(45, "<i class=\"bi bi-calendar me-2\"></i>");
                builder.AddContent(46, Localizer.Get("Expires"));
                builder.AddContent(47, ": ");
                builder.AddContent(48, ent.ExpiresAt.Value.ToString("dd.MM.yyyy"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n                ");

            // Purchase links stay hidden when the store options turn them off, as on every other page.
            if (!Store.NoPurchaseLinks)
            {
                builder.OpenElement(50, "a");
                builder.AddAttribute(51, "class", "btn btn-outline-primary w-100 mb-2");
                builder.AddAttribute(52, "href", "https://alsanex.com");
                builder.AddAttribute(53, "target", "_blank");
                builder.AddAttribute(54, "rel", "noopener");
                builder.AddMarkupContent(55, "<i class=\"bi bi-box-arrow-up-right me-1\"></i>");
                builder.AddContent(56, Localizer.Get("Manage Subscription"));
                builder.CloseElement();
            }

            // The database-transfer link needs DbMode to equal "custom" exactly (ordinal,
            // case-sensitive) as well as CanLink.
            if (ent.DbMode == "custom" && LinkService.CanLink)
            {
                builder.OpenElement(57, "a");
                builder.AddAttribute(58, "class", "btn btn-outline-secondary w-100 mb-2");
                builder.AddAttribute(59, "href", "/settings/database-transfer");
                builder.AddMarkupContent(60, "<i class=\"bi bi-database-gear me-1\"></i>");
                builder.AddContent(61, Localizer.Get("Connect / transfer to your own database"));
                builder.CloseElement();
            }

            if (LinkService.CanLink)
            {
                // Non-admins get an explanatory note in place of the unlink button.
                if (_isAdmin)
                {
                    builder.OpenElement(62, "button");
                    builder.AddAttribute(63, "class", "btn btn-outline-danger w-100");
                    // Creating the callback with this as receiver makes the component re-render
                    // when the handler yields at its first await and again when it completes,
                    // which is what lets the _busy state show while the call is running.
                    builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UnlinkAsync));
                    // Disabling on _busy stops a second unlink from being started while one is
                    // still running.
                    builder.AddAttribute(65, "disabled", _busy);
                    builder.AddContent(66, Localizer.Get("Unlink this device"));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(67, "p");
                    builder.AddAttribute(68, "class", "text-muted small mb-0 mt-2");
                    builder.AddMarkupContent(69, "<i class=\"bi bi-info-circle me-1\"></i>");
                    builder.AddContent(70, Localizer.Get("Only administrators can unlink this device."));
                    builder.CloseElement();
                }
            }
        }
        else
        {
            builder.OpenElement(71, "p");
            builder.AddAttribute(72, "class", "text-muted mb-3");
            builder.AddContent(73, Localizer.Get("This device is not linked to a Alsanex account."));
            builder.CloseElement();

            if (LinkService.CanLink)
            {
                builder.OpenElement(74, "button");
                builder.AddAttribute(75, "class", "btn btn-primary w-100 mb-2");
                builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LinkAsync));
                builder.AddAttribute(77, "disabled", _busy);
                // The spinner sits inside the button, before its label, and appears only while
                // _busy is true.
                if (_busy)
                {
                    builder.AddMarkupContent(78, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
                }
                builder.AddContent(79, Localizer.Get("Link Account"));
                builder.CloseElement();
            }

            if (!Store.NoPurchaseLinks)
            {
                builder.OpenElement(80, "a");
                builder.AddAttribute(81, "class", "btn btn-outline-primary w-100");
                builder.AddAttribute(82, "href", "https://alsanex.com");
                builder.AddAttribute(83, "target", "_blank");
                builder.AddAttribute(84, "rel", "noopener");
                builder.AddMarkupContent(85, "<i class=\"bi bi-box-arrow-up-right me-1\"></i>");
                builder.AddContent(86, Localizer.Get("Buy / manage on alsanex.com"));
                builder.CloseElement();
            }
        }

        // These three closes end, in order, the card body, the card and the outer container; the
        // count must match the opens above it on every branch.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The breadcrumb is set first, then the entitlement is loaded, then the admin check runs, one
    /// after the other.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        BreadcrumbService.Set(
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Home"), "/"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Account"), "/account/profile"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Payments"), "/account/payments"));

        ent = await EntitlementSvc.GetAsync();
        await ComputeIsAdminAsync();
    }

    /// <summary>
    /// The user id comes from the "sub" claim, falling back to the NameIdentifier claim; with
    /// neither present there is no lookup and the user is not treated as admin.
    /// </summary>
    private async Task ComputeIsAdminAsync()
    {
        try
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            var userId    = authState.User.FindFirst("sub")?.Value
                        ?? authState.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value
                        ?? string.Empty;
            var appUser   = string.IsNullOrEmpty(userId) ? null : await AuthService.GetUserByIdAsync(userId);
            // Only the exact role names CompanyAdmin and SystemAdmin count as admin; a missing
            // user or any other role gives false.
            _isAdmin      = appUser?.RoleName is "CompanyAdmin" or "SystemAdmin";
        }
        catch { _isAdmin = false; }
    }

    /// <summary>
    /// _busy is cleared right after the link call returns and before the entitlement reload, so the
    /// button re-enables while that reload is still running.
    /// </summary>
    private async Task LinkAsync()
    {
        _busy  = true;
        _error = null;

        var result = await LinkService.LinkAsync();
        _busy = false;

        if (result.Success)
        {
            // Invalidate is called before GetAsync, so the linked state shows up in the
            // entitlement that is reloaded.
            EntitlementSvc.Invalidate();
            ent = await EntitlementSvc.GetAsync();
            Notify.ShowSuccess(Localizer.Get("Saved successfully."));
        }
        else
        {
            // If the failed result carries a null or empty Error, the error alert stays hidden and
            // nothing is shown.
            _error = result.Error;
        }
    }

    /// <summary>
    /// The result of UnlinkAsync is not checked; the page shows whatever the reloaded entitlement
    /// reports, and _busy stays true until that reload returns.
    /// </summary>
    private async Task UnlinkAsync()
    {
        _busy = true;
        _error = null;
        await LinkService.UnlinkAsync();
        EntitlementSvc.Invalidate();
        ent = await EntitlementSvc.GetAsync();
        _busy = false;
    }
}
