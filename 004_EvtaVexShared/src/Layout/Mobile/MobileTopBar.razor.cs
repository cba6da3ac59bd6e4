using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Layout.Mobile;

/// <summary>
/// The mobile top bar: back target, then the page
/// title, then the page's primary action, then a row of small group icons.
///
/// The back target is <c>PageActionService.BackHref</c> when a sub-page set
/// one, else <c>history.back()</c> — shown only when the URL is not already
/// at the base path. Each group icon invokes <see cref="OnGroupClick"/>;
/// the owner handles the BottomSheet open state.
/// </summary>
public class MobileTopBar : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private PageActionService PageActions { get; set; } = default!;
    [Inject] private BreadcrumbService Breadcrumb { get; set; } = default!;

    /// <summary>
    /// Fires when a group icon is tapped — the owning layout is what opens
    /// the matching <see cref="BottomSheet"/>.
    /// </summary>
    [Parameter] public EventCallback<NavGroup> OnGroupClick { get; set; }

    // true when the current URL is not already the base path. Re-evaluated
    // on LocationChanged so the in-app Back hides the instant the URL
    // reaches the base path.
    private bool _canGoBack;

    /// <summary>
    /// A sub-page's explicit back link takes precedence over browser history in the render below.
    /// </summary>
    private string? BackHref => PageActions.BackHref;

    // Page title ?? breadcrumb ?? default app title: a page's own title
    // wins, else the current breadcrumb entry, else the default title.
    private string Title => PageActions.Title
        ?? (Breadcrumb.Items.Count > 0 ? Breadcrumb.Items[^1].Label : Localizer.Get("Logistic Application"));

    protected override void OnInitialized()
    {
        // Every subscription here is removed in Dispose; a missing removal would keep this
        // component alive through the services' events after it leaves the page.
        Breadcrumb.OnChange += OnChanged;
        PageActions.OnChange += OnChanged;
        Nav.LocationChanged += OnLocationChanged;
        UpdateCanGoBack();
    }

    /// <summary>
    /// Service events can fire off the renderer's sync context, so the re-render is marshalled
    /// through InvokeAsync and not awaited.
    /// </summary>
    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // The flag must be recomputed before the render, or Back would lag one navigation behind.
        UpdateCanGoBack();
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// For the base URL the relative path is empty, so Back hides; any non-empty path such as
    /// "orders/12" shows it.
    /// </summary>
    private void UpdateCanGoBack() =>
        _canGoBack = !string.IsNullOrEmpty(Nav.ToBaseRelativePath(Nav.Uri).TrimStart('/'));

    private async Task GoBackAsync()
    {
        // A JS failure falls back to the base path so Back still leaves the page; a gone circuit
        // has no page left to move.
        try { await JS.InvokeVoidAsync("alsanexMobileShell.back"); }
        catch (JSException) { Nav.NavigateTo(""); }
        catch (InvalidOperationException) { /* circuit gone — nothing to do */ }
    }

    public void Dispose()
    {
        Breadcrumb.OnChange -= OnChanged;
        PageActions.OnChange -= OnChanged;
        Nav.LocationChanged -= OnLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "mtopbar");
        // The link wins when a page sets BackHref, even at the base path; the history button
        // appears only when no link is set and the URL is below the base.
        if (BackHref is not null)
        {
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "class", "mtopbar-back");
            builder.AddAttribute(4, "href", BackHref);
            builder.AddAttribute(5, "aria-label", Localizer.Get("Back"));
            builder.AddMarkupContent(6, "<span class=\"bi bi-chevron-left\" aria-hidden=\"true\"></span>");
            builder.CloseElement();
        }
        else if (_canGoBack)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "mtopbar-back");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBackAsync));
            builder.AddAttribute(11, "aria-label", Localizer.Get("Back"));
            builder.AddMarkupContent(12, "<span class=\"bi bi-chevron-left\" aria-hidden=\"true\"></span>");
            builder.CloseElement();
        }
        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "mtopbar-title");
        builder.AddContent(15, Title);
        builder.CloseElement();
        // The markup string is fixed whitespace between the title and the action slot.
        builder.AddMarkupContent(16, "\n\n");
        // Fixed side regions (see mobile.css .mtopbar): an action that grows
        // must wrap inside its own slot, not push the title.
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "mtopbar-action");
        builder.AddContent(19, PageActions.PrimaryAction);
        builder.CloseElement();
        // Group buttons come from a fixed list, not the user's visible groups, so a tap can open a
        // sheet whose group has no routes for this user.
        foreach (var (group, icon) in NavRoutes.TopBarGroups)
        {
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "mtopbar-icon");
            // The lambda captures the loop's own deconstructed variable, so each button reports
            // its own group.
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGroupClick.InvokeAsync(group)));
            builder.AddAttribute(24, "aria-label", Localizer.Get(NavRoutes.GroupLabelKey(group)));
            builder.AddAttribute(25, "title", Localizer.Get(NavRoutes.GroupLabelKey(group)));
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", icon);
            builder.AddAttribute(28, "aria-hidden", "true");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
