/*
 * Drives the app's sign-in flows through bUnit, each test on a fresh context from TestHost. Tests
 * either render the auth pages (administrator setup, login, logout, forced password change) or
 * call IAuthService and AppAuthStateProvider directly. A CascadingAuthenticationState with an
 * AuthorizeView probe renders "#user" as the identity name and the CompanyAdmin role check, or
 * "anonymous", so sign-in and sign-out are judged by its text. The class joins the "DataLite"
 * collection, so it runs one test at a time with the other data tests, and each context is
 * disposed after its test.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Text.Json;
using Bunit;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Pages.Auth;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

namespace EvtaVex.Tests;

[Collection("DataLite")]
public class AuthTests : IAsyncDisposable
{
    /// <summary>
    /// Shared by BootstrapAsync, the setup page and SignIn, so the account created first is the one
    /// later signed in.
    /// </summary>
    private const string AdminEmail = "ada@example.com";
    private const string AdminPassword = "Engine#1843";
    /// <summary>
    /// Each test instance gets its own context: TestHost.Start runs first and its result is passed
    /// to NewContext.
    /// </summary>
    private readonly BunitContext _ctx = TestHost.NewContext(TestHost.Start());

    public AuthTests() =>
        // bUnit puts a placeholder in front of the authorization service that AuthorizeView asks.
        _ctx.Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();

    public ValueTask DisposeAsync() => _ctx.DisposeAsync();

    private NavigationManager Nav => _ctx.Services.GetRequiredService<NavigationManager>();
    private IAuthService Auth => _ctx.Services.GetRequiredService<IAuthService>();
    private IStorageService Storage => _ctx.Services.GetRequiredService<IStorageService>();

    /// <summary>
    /// Creates the first administrator through the service instead of the page; the returned
    /// LoginResult carries the access token that later tests read the user id from.
    /// </summary>
    private Task<LoginResult> BootstrapAsync() => Auth.BootstrapAdminAsync(new BootstrapAdminRequest
    {
        Email = AdminEmail, FirstName = "Ada", LastName = "Lovelace", Password = AdminPassword, ConfirmPassword = AdminPassword
    });

    /// <summary>
    /// Navigating first makes /login the current URI when Login renders; the email and password
    /// inputs are then filled and the form submitted. The rendered component is returned so callers
    /// can wait on its alert or on the navigation it causes.
    /// </summary>
    private IRenderedComponent<Login> SignIn(string email, string password)
    {
        Nav.NavigateTo("/login");
        var login = _ctx.Render<Login>();
        login.Find("input[type=email]").Change(email);
        login.Find("input[type=password]").Change(password);
        login.Find("form").Submit();
        return login;
    }

    [Fact]
    public async Task FirstAdministrator_SetUp_SignIn_ShowsName_SignOut()
    {
        // No name or email is typed into the setup form below, so the administrator the probe
        // later shows comes from this stored owner record.
        await Storage.SetAsync(EntitlementService.OwnerStorageKey, JsonSerializer.Serialize(new LinkedOwner(AdminEmail, "Ada", "Lovelace")));
        var user = _ctx.Render<CascadingAuthenticationState>(p => p.AddChildContent<AuthorizeView>(v => v
            .Add(x => x.Authorized, s => $"<span id=\"user\">{s.User.Identity!.Name} {s.User.IsInRole("CompanyAdmin")}</span>")
            .Add(x => x.NotAuthorized, _ => "<span id=\"user\">anonymous</span>")));

        Nav.NavigateTo("/setup-admin");
        var setup = _ctx.Render<SetupAdmin>();
        // The setup form appears only after the page's own asynchronous work, so its inputs are
        // looked up after waiting.
        setup.WaitForElement("form");
        setup.Find("input[placeholder='Company Name']").Change("Analytical Engines");
        // Fills the first two password inputs (password, then confirmation) with the same value.
        for (var i = 0; i < 2; i++)
            setup.FindAll("input[type=password]")[i].Change(AdminPassword);
        setup.Find("form").Submit();
        // A successful setup is recognised by the navigation to the root URI.
        setup.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav.Uri));

        _ctx.Render<Logout>();
        user.WaitForAssertion(() => Assert.Equal("anonymous", user.Find("#user").TextContent));

        SignIn(AdminEmail, AdminPassword);
        // "True" is the CompanyAdmin check, so the bootstrapped account signs in with that role.
        user.WaitForAssertion(() => Assert.Equal("Ada Lovelace True", user.Find("#user").TextContent));
        Assert.Equal("http://localhost/", Nav.Uri);

        _ctx.Render<Logout>();
        user.WaitForAssertion(() => Assert.Equal("anonymous", user.Find("#user").TextContent));
        Assert.Equal("http://localhost/login", Nav.Uri);
    }

    [Fact]
    public async Task WrongPassword_IsRefusedOnTheForm_AndFiveLockTheAccount()
    {
        await BootstrapAsync();

        var login = SignIn(AdminEmail, "Wrong#1843");
        // A wrong password is refused on the form: the alert shows and the browser stays on
        // /login.
        login.WaitForAssertion(() => Assert.Contains("Invalid email or password.", login.Find(".alert-danger").TextContent));
        Assert.Equal("http://localhost/login", Nav.Uri);

        // Together with the form attempt these make five failures; the sixth call uses the correct
        // password and is still refused, so the lock does not depend on the password.
        for (var i = 0; i < 4; i++)
            await Auth.LoginAsync(new LoginRequest { Email = AdminEmail, Password = "Wrong#1843" });
        var locked = await Auth.LoginAsync(new LoginRequest { Email = AdminEmail, Password = AdminPassword });
        Assert.False(locked.Success);
        Assert.StartsWith("Too many failed sign-in attempts", locked.Error);
    }

    [Fact]
    public async Task AdminReset_SendsTheUserToTheChangePage_ThenTheNewPasswordSignsIn()
    {
        var admin = await BootstrapAsync();
        // The administrator's user id is the "sub" claim of the access token, read without
        // validating it.
        var adminId = new JwtSecurityTokenHandler().ReadJwtToken(admin.AccessToken).Subject;
        var companyId = (await Auth.GetUserByIdAsync(adminId))!.CompanyId!;
        Assert.True((await Auth.AddCompanyUserAsync(new AddCompanyUserRequest
        {
            FirstName = "Charles", LastName = "Babbage", Email = "charles@example.com", Password = "Difference#1", CompanyId = companyId
        }, adminId)).Success);
        var userId = (await Auth.GetCompanyUsersAsync(companyId)).Single(u => u.Email == "charles@example.com").UserId;
        // The reset returns a (success, error) pair; (true, null) means it succeeded with no
        // message.
        Assert.Equal((true, null), await Auth.AdminResetPasswordAsync(userId, "Temporary#7", adminId));

        SignIn("charles@example.com", "Temporary#7").WaitForAssertion(() => Assert.Equal("http://localhost/account/change-password-required", Nav.Uri));

        var change = _ctx.Render<ChangePasswordRequired>();
        // Current temporary password, then the new password and its confirmation, in the order the
        // inputs appear.
        string[] typed = ["Temporary#7", "Analytical#2", "Analytical#2"];
        for (var i = 0; i < typed.Length; i++)
            change.FindAll("input[type=password]")[i].Change(typed[i]);
        change.Find("button").Click();
        change.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav.Uri));

        // Signing out through the provider lets SignIn below start anonymous; the temporary
        // password must no longer work.
        await _ctx.Services.GetRequiredService<AppAuthStateProvider>().LogoutAsync();
        Assert.False((await Auth.LoginAsync(new LoginRequest { Email = "charles@example.com", Password = "Temporary#7" })).Success);
        SignIn("charles@example.com", "Analytical#2").WaitForAssertion(() => Assert.Equal("http://localhost/", Nav.Uri));
    }

    [Fact]
    public async Task TokenNearExpiry_IsRefreshed_AndTheOldRefreshTokenIsSpent()
    {
        var provider = _ctx.Services.GetRequiredService<AppAuthStateProvider>();
        await provider.LoginAsync(await BootstrapAsync());
        var oldRefresh = await Storage.GetAsync("refresh_token");

        // The same token, signed with the device key, but 10 seconds from expiry.
        var issued = new JwtSecurityTokenHandler().ReadJwtToken(await Storage.GetAsync("auth_token"));
        // The device signing key is stored in base64; signing with it keeps the new token valid,
        // so only its validity window differs.
        var key = new SymmetricSecurityKey(Convert.FromBase64String((await Storage.GetAsync(AuthService.SigningKeyStorageKey))!));
        // Only the identity claims are copied; the token is valid from one minute ago until 10
        // seconds from now.
        var nearExpiry = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(issued.Issuer, issued.Audiences.Single(),
            issued.Claims.Where(c => c.Type is "sub" or "role" or "company_id" or "email" or "name"),
            DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddSeconds(10), new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));
        await Storage.SetAsync("auth_token", nearExpiry);

        // Reading the state with a token this close to expiry makes the provider refresh: the user
        // stays signed in while both stored tokens change.
        var state = await provider.GetAuthenticationStateAsync();
        Assert.Equal("Ada Lovelace", state.User.Identity!.Name);
        Assert.NotEqual(nearExpiry, await Storage.GetAsync("auth_token"));
        Assert.NotEqual(oldRefresh, await Storage.GetAsync("refresh_token"));

        // Presenting the old pair again is refused, so a refresh token works only once.
        var reuse = await Auth.RefreshTokenAsync(new RefreshTokenRequest { AccessToken = nearExpiry, RefreshToken = oldRefresh! });
        Assert.False(reuse.Success);
    }
}
