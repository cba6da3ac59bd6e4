/*
 * Drives the app's shell in bUnit against a fresh data folder per test: routing without a licence,
 * a licence link the server refuses, the main layout with its role-dependent menu, and the page
 * guard. Tests create their own users through IAuthService and sign them in through
 * AppAuthStateProvider, which is where rendered components read the current user from. The
 * DataLite collection keeps these tests from running alongside the others that share process-wide
 * state.
 */
using AlsanexServer;
using Bunit;
using EvtaVex.Shared;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Pages.Auth;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Tests;

/// <summary>The shell behind the licence gate: the link page, the layout, the menu and the page guard.</summary>
[Collection("DataLite")]
public class ShellTests : IAsyncDisposable
{
    /// <summary>
    /// Every account the tests create, and every sign-in, uses this one password.
    /// </summary>
    private const string Password = "Compiler#1952";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts on its own data folder and
    /// service container; one test replaces this context to change settings.
    /// </summary>
    private BunitContext _ctx = TestHost.NewContext(TestHost.Start());

    public ValueTask DisposeAsync() => _ctx.DisposeAsync();

    private T Get<T>() where T : notnull => _ctx.Services.GetRequiredService<T>();

    /// <summary>
    /// Authenticates through the auth service, then hands the result to the state provider so
    /// rendered components see the user; a failed login fails the test with the service's error
    /// text.
    /// </summary>
    private async Task SignInAsync(string email)
    {
        var login = await Get<IAuthService>().LoginAsync(new LoginRequest { Email = email, Password = Password });
        Assert.True(login.Success, login.Error);
        await Get<AppAuthStateProvider>().LoginAsync(login);
    }

    /// <summary>The first administrator (Grace) and a plain user (Alan) of her company; Grace is signed in.</summary>
    private async Task<AppUser> AdminAndUserAsync()
    {
        // Creates the first administrator together with her company; the response goes straight to
        // the state provider, which signs her in.
        var boot = await Get<IAuthService>().BootstrapAdminAsync(new BootstrapAdminRequest
        {
            Email = "grace@example.com", FirstName = "Grace", LastName = "Hopper", CompanyName = "Navy",
            Password = Password, ConfirmPassword = Password,
        });
        await Get<AppAuthStateProvider>().LoginAsync(boot);
        // The company id is read from the stored user record, so the current user id is fetched
        // from the provider and the full record loaded by it.
        var admin = (await Get<IAuthService>().GetUserByIdAsync((await Get<AppAuthStateProvider>().GetCurrentUserIdAsync())!))!;
        var added = await Get<IAuthService>().AddCompanyUserAsync(new AddCompanyUserRequest
        {
            FirstName = "Alan", LastName = "Turing", Email = "alan@example.com", Password = Password,
            RoleName = "CompanyUser", CompanyId = admin.CompanyId!,
        }, admin.UserId);
        Assert.True(added.Success, added.Error);
        // Single throws unless exactly one company user has that email.
        return (await Get<IAuthService>().GetCompanyUsersAsync(admin.CompanyId!)).Single(u => u.Email == "alan@example.com");
    }

    [Fact]
    public void WithoutLicence_TheGateOpensOnlyTheLinkPage()
    {
        var nav = Get<NavigationManager>();
        // Navigating before the render makes the router start on a protected page.
        nav.NavigateTo("/products");
        var app = _ctx.Render<Routes>();

        app.WaitForAssertion(() => Assert.EndsWith("/link-account", nav.Uri));
        app.WaitForAssertion(() => Assert.Contains("Link Account", app.Markup));
        // Even the sign-in page stays behind the gate until a licence is linked.
        nav.NavigateTo("/login");
        app.WaitForAssertion(() => Assert.EndsWith("/link-account", nav.Uri));
    }

    [Fact]
    public async Task ALinkTheServerRefuses_IsReported_AndStoresNoLicence()
    {
        await using var server = new WebApplicationFactory<TicketStore>()
            .WithWebHostBuilder(b => b.UseSetting("urls", "http://127.0.0.1:0"));
        // Moves the factory off its in-memory test server onto a real Kestrel listener on an
        // OS-chosen port (port 0), so the app's HTTP client can reach it by URL.
        server.UseKestrel();
        server.StartServer();
        // Settings are fixed when a context is built, so the default one is disposed and rebuilt;
        // the in-memory setting is added after appsettings.json and overrides its base URL.
        await _ctx.DisposeAsync();
        _ctx = TestHost.NewContext(TestHost.Start(new() { ["Licensing:BaseUrl"] = server.ClientOptions.BaseAddress.ToString() }));

        var page = _ctx.Render<LinkAccount>();
        page.Find("button.btn-primary").Click();

        // The link request travels over the network, hence the longer wait.
        page.WaitForAssertion(() => Assert.NotEmpty(page.Find(".alert-danger").TextContent), TimeSpan.FromSeconds(20));
        Assert.Null(await Get<IStorageService>().GetAsync(EntitlementService.JwtStorageKey));
        Assert.False((await Get<IEntitlement>().GetAsync()).IsLinked);
    }

    [Fact]
    public async Task MainLayout_ShowsTheUser_AndTheMenuFollowsTheRole()
    {
        await AdminAndUserAsync();
        // Wraps the layout in CascadingAuthenticationState so it receives the signed-in user,
        // waits for that user's name, opens the Settings group and waits for the units link before
        // handing back the menu for the role check.
        IRenderedComponent<NavMenu> RenderLayout(string name)
        {
            var layout = _ctx.Render<Microsoft.AspNetCore.Components.Authorization.CascadingAuthenticationState>(p => p
                .AddChildContent<MainLayout>(l => l.Add(x => x.Body, (RenderFragment)(b => b.AddContent(0, "page body")))));
            layout.WaitForAssertion(() => Assert.Contains(name, layout.Markup));
            var menu = layout.FindComponent<NavMenu>();
            menu.WaitForElement("button.nav-group-btn[title=Settings]").Click();
            menu.WaitForElement("a[href='settings/units']");
            return menu;
        }
        Assert.NotEmpty(RenderLayout("Grace Hopper").FindAll("a[href='settings/seller']"));

        // Another user signs in on the same device (the sign-in page has its own layout): the
        // menu is read again for Alan's role.
        await SignInAsync("alan@example.com");
        Assert.Empty(RenderLayout("Alan Turing").FindAll("a[href='settings/seller']"));
    }

    [Fact]
    public async Task ADeniedPage_ShowsThePageGuardsRefusal()
    {
        var alan = await AdminAndUserAsync();
        // The denial row is written straight into the auth database for the plain user and the
        // products page key.
        using (var conn = DataLite.CreateAuthConnection())
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "INSERT INTO UserPageDenials (UserId, PageKey, DeniedAt) VALUES (@u, 'products', '2026-12-14')";
            cmd.Parameters.AddWithValue("@u", alan.UserId);
            cmd.ExecuteNonQuery();
        }
        await SignInAsync("alan@example.com");

        var nav = Get<NavigationManager>();
        nav.NavigateTo("/products");
        var guard = _ctx.Render<PageGuard>(p => p.AddChildContent("secret list"));
        guard.WaitForAssertion(() => Assert.Contains("You do not have permission to view this page.", guard.Markup));
        Assert.DoesNotContain("secret list", guard.Markup);

        // The same guard instance re-checks on navigation; no denial exists for orders, so the
        // child content shows.
        nav.NavigateTo("/orders");
        guard.WaitForAssertion(() => Assert.Contains("secret list", guard.Markup));
    }
}
