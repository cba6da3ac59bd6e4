/*
 * Provides two navigation-only components that end or start a session, each choosing its target by
 * whether centralized web-auth mode is active. Logout clears the local auth state first, then
 * forces a full page load to either the web logout route or the login page. RedirectToLogin sends
 * the user to sign in and, in centralized mode, passes the current page as the return address.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages.Auth;

[AllowAnonymous]
[Route("/logout")]

public class Logout : ComponentBase
{
    [Inject] private IConfiguration Configuration { get; set; } = default!;
    [Inject] private IFormFactor FormFactor { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        await AuthStateProvider.LogoutAsync();
        if (Services.WebAuthMode.IsCentralized(FormFactor, Configuration))
            NavManager.NavigateTo("/web-auth/logout", forceLoad: true);
        else
            NavManager.NavigateTo("/login", forceLoad: true);
    }
}

// Girişe yönlendiren component — merkezi build'de web-auth bootstrap akışına,
// diğerlerinde /login sayfasına gider.
public class RedirectToLogin : ComponentBase
{
    [Inject] private IConfiguration Configuration { get; set; } = default!;
    [Inject] private IFormFactor FormFactor { get; set; } = default!;
    [Inject] private NavigationManager NavManager { get; set; } = default!;

    protected override void OnInitialized()
    {
        if (Services.WebAuthMode.IsCentralized(FormFactor, Configuration))
        {
            // oturum açıldıktan sonra dönülecek adres — şu anki sayfa
            var returnUrl = "/" + NavManager.ToBaseRelativePath(NavManager.Uri);
            // Example: at base-relative path orders/5?x=1 the return address is /orders/5?x=1,
            // escaped to %2Forders%2F5%3Fx%3D1 so it stays a single query value.
            NavManager.NavigateTo(
                "/web-auth/bootstrap?returnUrl=" + Uri.EscapeDataString(returnUrl),
                forceLoad: true);
        }
        else
        {
            // replace: true drops the page that triggered the redirect from history, so Back does
            // not return to it.
            NavManager.NavigateTo("/login", forceLoad: false, replace: true);
        }
    }
}
