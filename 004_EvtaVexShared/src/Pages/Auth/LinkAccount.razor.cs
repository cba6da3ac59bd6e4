/*
 * Renders the page where an anonymous user links this device to an online account, shown inside
 * AuthLayout. OnInitializedAsync loads the current entitlement into _ent, and that value picks
 * between the expired-license warning and the not-linked text. The link button runs LinkAsync,
 * which calls the link service, refreshes the entitlement cache, and then either goes home at once
 * or stores a notice from BuildSwitchNotice. When a notice is stored, the page waits for its
 * Continue button before navigating. The purchase link is left out when the store options set
 * NoPurchaseLinks, but linking stays available whenever the link service allows it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Pages.Auth;

[AllowAnonymous]
[Route("/link-account")]

[Layout(typeof(AuthLayout))]
public class LinkAccount : ComponentBase
{
    [Inject] private StoreOptions Store { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ILicenseLinkService LinkService { get; set; } = default!;
    [Inject] private IEntitlement EntitlementSvc { get; set; } = default!;

    private bool _busy;
    private string? _error;
    /// <summary>
    /// Starts as Entitlement.None so the first render, which can run before GetAsync completes,
    /// reads a non-null value.
    /// </summary>
    private EvtaVex.Shared.Model.Entitlement _ent = EvtaVex.Shared.Model.Entitlement.None;

    // Bir bağlantı işleminden sonra (hesap değiştiyse) ekranda gösterilen
    // bilgilendirme — arşivlendi / arşivlenemedi. null ise şu an gösterilmiyor.
    private string? _switchNotice;
    /// <summary>
    /// Set only by BuildSwitchNotice, together with the notice text: true picks the warning styling
    /// for a failed archive, false picks the info styling.
    /// </summary>
    private bool _switchIsWarning;

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position, and the renderer diffs by them,
    /// so they must stay constant and unique when elements are added or moved.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-content-center align-items-center");
        builder.AddAttribute(2, "style", "min-height: 90vh;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card shadow-sm");
        builder.AddAttribute(5, "style", "width: 100%; max-width: 460px;");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card-body p-4 text-center");

        builder.OpenElement(8, "h4");
        builder.AddAttribute(9, "class", "fw-bold mb-1");
        builder.AddContent(10, Localizer.Get("EvtaVex"));
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n");
        builder.OpenElement(12, "p");
        builder.AddAttribute(13, "class", "text-muted small mb-4");
        builder.AddContent(14, Localizer.Get("Subscription & License"));
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "alert alert-danger small text-start");
            builder.AddContent(17, _error);
            builder.CloseElement();
        }

        // Appears only after a link that changed the owner and produced a notice; its Continue
        // button performs the navigation that LinkAsync skipped.
        if (_switchNotice is not null)
        {
            var alertClass = _switchIsWarning ? "alert-warning" : "alert-info";
            var iconClass = _switchIsWarning ? "bi-exclamation-triangle" : "bi-info-circle";

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", $"alert {alertClass} small text-start");
            builder.OpenElement(20, "i");
            builder.AddAttribute(21, "class", $"bi {iconClass} me-1");
            builder.CloseElement();
            builder.AddContent(22, _switchNotice);
            builder.AddMarkupContent(23, "\n");
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "btn btn-primary btn-sm w-100 mt-3");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ContinueAsync));
            builder.AddContent(27, Localizer.Get("Continue"));
            builder.CloseElement();
            builder.CloseElement();
        }

        // The expired warning needs both conditions, linked and not active; any other combination
        // falls to the not-linked text.
        if (_ent.IsLinked && !_ent.IsActive)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "alert alert-warning small");
            builder.AddMarkupContent(30, "<i class=\"bi bi-exclamation-triangle me-1\"></i>\n");
            builder.AddContent(31, Localizer.Get("Your license has expired. Renew it to continue."));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(32, "p");
            builder.AddAttribute(33, "class", "text-muted mb-4");
            builder.AddContent(34, Localizer.Get("This device is not linked to a Alsanex account."));
            builder.CloseElement();
        }

        if (LinkService.CanLink)
        {
            builder.OpenElement(35, "p");
            builder.AddAttribute(36, "class", "text-muted small mb-3");
            builder.AddContent(37, Localizer.Get("Linking opens alsanex.com in your browser to sign in. No password is entered on this device. You will set a local device password afterwards for offline use."));
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n");
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "btn btn-primary w-100 mb-2");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LinkAsync));
            // Disabled while a link call is pending, so a second click cannot start another call.
            builder.AddAttribute(42, "disabled", _busy);
            if (_busy)
                builder.AddMarkupContent(43, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
            builder.AddContent(44, Localizer.Get("Link Account"));
            builder.CloseElement();
        }

        if (!Store.NoPurchaseLinks)
        {
            builder.OpenElement(45, "a");
            builder.AddAttribute(46, "class", "btn btn-outline-primary w-100");
            builder.AddAttribute(47, "href", PricingUrl);
            builder.AddAttribute(48, "target", "_blank");
            builder.AddAttribute(49, "rel", "noopener");
            builder.AddMarkupContent(50, "<i class=\"bi bi-box-arrow-up-right me-1\"></i>");
            builder.AddContent(51, Localizer.Get("Buy / manage on alsanex.com"));
            builder.CloseElement();
        }

        builder.OpenElement(52, "a");
        builder.AddAttribute(53, "class", "d-block small mt-3");
        builder.AddAttribute(54, "href", "https://www.alsanex.com/Account/Register");
        builder.AddAttribute(55, "target", "_blank");
        builder.AddAttribute(56, "rel", "noopener");
        builder.AddContent(57, Localizer.Get("Don't have an account? Create one on alsanex.com"));
        builder.CloseElement();
        builder.AddMarkupContent(58, "\n");

        builder.OpenComponent<LegalLinks>(59);
        builder.AddComponentParameter(60, "CssClass", "mt-4");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Lisans satın alma/yönetim sayfası — mağaza modunda (NoPurchaseLinks)
    /// yalnız bu link gizleniyor (Bağlan/Devam yine çalışır).</summary>
    private static string PricingUrl
    {
        // Maps the UI culture's two-letter code to one of three supported language segments and
        // falls back to English. For example, a German culture gives "de", which is not in the
        // set, so "en" is used; a Turkish culture keeps "tr".
        get
        {
            var lang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (lang is not ("tr" or "en" or "es")) lang = "en";
            return $"https://alsanex.com/{lang}/Home/Logistic";
        }
    }

    protected override async Task OnInitializedAsync()
    {
        _ent = await EntitlementSvc.GetAsync();
    }

    /// <summary>
    /// Blazor re-renders when this handler first yields at the service call, so the spinner and
    /// disabled button show during the call. It renders again when the handler finishes, showing
    /// either the error or the notice.
    /// </summary>
    private async Task LinkAsync()
    {
        _busy = true;
        _error = null;
        var r = await LinkService.LinkAsync();
        _busy = false;
        // A failed link shows the service's own error text and leaves the entitlement cache and
        // any notice untouched.
        if (!r.Success) { _error = r.Error; return; }

        // Lisans cache'ini yenile.
        EntitlementSvc.Invalidate();

        // Hesap değiştiyse kullanıcıya önce bildir, Devam'a basılmasını bekle.
        _switchNotice = BuildSwitchNotice(r);
        if (_switchNotice is not null) return;

        // replace: true swaps this page out of the browser history, so Back does not return to it.
        Nav.NavigateTo("/", forceLoad: false, replace: true);
    }

    private void ContinueAsync()
        => Nav.NavigateTo("/", forceLoad: false, replace: true);

    /// <summary>
    /// Returns null when no notice is needed: the owner is unchanged, or it changed with no archive
    /// error and no archived path. An archive error takes precedence over a path. Example:
    /// OwnerChanged true, blank PreviousOwnerEmail, empty ArchiveError and ArchivedPath set give
    /// the info notice with the generic account phrase and the path, with _switchIsWarning false.
    /// </summary>
    private string? BuildSwitchNotice(LinkResult r)
    {
        if (!r.OwnerChanged) return null;

        // A blank previous email falls back to a localized generic phrase, so the first format
        // slot is never empty.
        var prevEmail = string.IsNullOrWhiteSpace(r.PreviousOwnerEmail)
            ? Localizer.Get("the previous account")
            : r.PreviousOwnerEmail;

        if (!string.IsNullOrEmpty(r.ArchiveError))
        {
            _switchIsWarning = true;
            return string.Format(Localizer.Get("This device was previously linked to {0} and that account's data is still on the device — it could not be moved aside ({1}). Close and reopen the app; if it persists, back up and use Account > Delete Data."), prevEmail, r.ArchiveError);
        }

        if (string.IsNullOrEmpty(r.ArchivedPath)) return null; // taşınan eski veri yoktu — sessiz devam

        _switchIsWarning = false;
        return string.Format(Localizer.Get("This device was previously linked to {0}. That account's data was moved aside so it does not mix with this account; it was NOT deleted and is kept here: {1}"), prevEmail, r.ArchivedPath);
    }
}
