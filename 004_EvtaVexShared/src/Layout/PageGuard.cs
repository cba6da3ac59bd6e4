/*
 * Shows its child content only when the page permission service allows the current page, and draws
 * a warning alert when it refuses. The check runs on each parameter update and after each
 * navigation, through a LocationChanged handler added in OnInitialized and removed in Dispose.
 * While no answer has arrived yet, nothing is rendered.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Layout;

/// <summary>
/// Sayfa gövdesini, kullanıcının o sayfaya erişimi varsa gösterir; reddedilen sayfada erişim
/// uyarısı çizer. Her gezinmede yeniden denetler.
/// </summary>
public sealed class PageGuard : ComponentBase, IDisposable
{
    [Inject] private IPagePermissions PagePermissions { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Null until the first IsAllowedAsync answer, then the latest result; BuildRenderTree renders
    /// nothing, the child content or the alert for null, true and false.
    /// </summary>
    private bool? _allowed;

    protected override void OnInitialized() => Nav.LocationChanged += OnLocationChanged;

    protected override async Task OnParametersSetAsync() => await CheckAsync();

    private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        await CheckAsync();
        // The handler runs outside the renderer's own lifecycle, so the re-render is marshalled
        // through InvokeAsync after the new result is stored.
        await InvokeAsync(StateHasChanged);
    }

    private async Task CheckAsync()
    {
        // The permission key is built from the address relative to the app base, not the full URI,
        // and passed through PagePermissionKey.Normalize before the lookup.
        var key = PagePermissionKey.Normalize(Nav.ToBaseRelativePath(Nav.Uri));
        _allowed = await PagePermissions.IsAllowedAsync(key);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_allowed == true)
        {
            builder.AddContent(0, ChildContent);
            return;
        }
        if (_allowed == false)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "alert alert-warning mt-4");
            builder.AddAttribute(3, "role", "alert");
            builder.AddMarkupContent(4, "<i class=\"bi bi-shield-lock me-2\"></i>");
            builder.AddContent(5, Localizer.Get("You do not have permission to view this page."));
            builder.CloseElement();
        }
    }

    public void Dispose() => Nav.LocationChanged -= OnLocationChanged;
}
