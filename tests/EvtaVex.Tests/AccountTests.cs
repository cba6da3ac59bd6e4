/*
 * Drives the account, user-management, help, assistant, payment and ticket pages through bUnit,
 * and every test first creates the company administrator through the auth service and passes that
 * login to the app's auth state provider, so rendered pages see a signed-in user. Tests act on the
 * markup by CSS selector, then check the outcome on the page and through the services, for example
 * by logging in again with old and new passwords. Each test instance gets a context built on a
 * freshly started host, disposed at the end. The collection attribute keeps these tests from
 * running in parallel with others in the same collection.
 */
using System.Text.Json;
using AlsanexServer;
using Bunit;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Pages.HesapYonetimi;
using EvtaVex.Shared.Pages.Yardim;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Tests;

/// <summary>The account and help pages, signed in as the company administrator created through IAuthService.</summary>
[Collection("DataLite")]
public class AccountTests : IAsyncDisposable
{
    private const string AdminEmail = "grace@example.com";
    private const string Password = "Compiler#1952";
    /// <summary>
    /// Not readonly: the ticket test disposes this context and replaces it with one whose host has
    /// another licensing base URL, and DisposeAsync then disposes whichever context is current.
    /// </summary>
    private BunitContext _ctx = TestHost.NewContext(TestHost.Start());

    public ValueTask DisposeAsync() => _ctx.DisposeAsync();

    private IAuthService Auth => _ctx.Services.GetRequiredService<IAuthService>();

    /// <summary>
    /// Fails the test with the login's own error text before the state provider is given an
    /// unsuccessful result.
    /// </summary>
    private async Task SignInAsync(LoginResult login)
    {
        Assert.True(login.Success, login.Error);
        await _ctx.Services.GetRequiredService<AppAuthStateProvider>().LoginAsync(login);
    }

    /// <summary>
    /// Creates the company administrator with the bootstrap request and signs in as it; every test
    /// starts here.
    /// </summary>
    private async Task SignInAdminAsync() => await SignInAsync(await Auth.BootstrapAdminAsync(new BootstrapAdminRequest
    {
        Email = AdminEmail, FirstName = "Grace", LastName = "Hopper", CompanyName = "Navy", Password = Password, ConfirmPassword = Password
    }));

    private Task<LoginResult> LoginAsync(string email, string password) =>
        Auth.LoginAsync(new LoginRequest { Email = email, Password = password });

    [Fact]
    public async Task Profile_IsEdited_AndPasswordChanged()
    {
        await SignInAdminAsync();
        var page = _ctx.Render<Hesap>();
        page.WaitForElement("form");

        // The first form input is the first name, as the FirstName check at the end confirms;
        // submitting the form saves the profile.
        page.FindAll("form input")[0].Change("Amazing Grace");
        page.Find("form").Submit();
        // The three password inputs are current, new and confirmation, in that order; the
        // warning-styled button submits the change.
        page.FindAll("input[type=password]")[0].Change(Password);
        page.FindAll("input[type=password]")[1].Change("Cobol#1959");
        page.FindAll("input[type=password]")[2].Change("Cobol#1959");
        page.Find("button.btn-warning").Click();

        // All password fields cleared is taken as the sign that the change was handled, so the
        // service checks below run only after it.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("input[type=password]").Where(i => i.GetAttribute("value") != "")));
        Assert.True((await LoginAsync(AdminEmail, "Cobol#1959")).Success);
        var adminId = await _ctx.Services.GetRequiredService<AppAuthStateProvider>().GetCurrentUserIdAsync();
        Assert.Equal("Amazing Grace", (await Auth.GetUserByIdAsync(adminId!))!.FirstName);
        Assert.False((await LoginAsync(AdminEmail, Password)).Success);
    }

    [Fact]
    public async Task Users_AreAdded_Deactivated_Reset_AndTheirExportPermissionHolds()
    {
        await SignInAdminAsync();
        var page = _ctx.Render<KullaniciIslemleri>();
        // The small primary button opens the add-user modal, whose four inputs are first name,
        // last name, email and password, filled in that order.
        page.WaitForElement("button.btn-sm.btn-primary").Click();
        string[] fields = ["Betty", "Holberton", "betty@example.com", "Eniac#1946x"];
        for (var i = 0; i < fields.Length; i++)
            page.FindAll(".modal-backdrop-custom input")[i].Change(fields[i]);
        page.Find(".modal-backdrop-custom button.btn-primary").Click();

        // Queries the table afresh on every call because each click re-renders it and older
        // element references go stale; it waits for the user's row and requires exactly one.
        AngleSharp.Dom.IElement Row()
        {
            page.WaitForState(() => page.FindAll("tr").Any(r => r.TextContent.Contains("betty@example.com")));
            return page.FindAll("tr").Single(r => r.TextContent.Contains("betty@example.com"));
        }
        Row().QuerySelector("button.btn-outline-warning")!.Click();   // Deactivate
        page.WaitForAssertion(() => Assert.Contains("Passive", Row().TextContent));
        // A passive user cannot log in, checked before the account is activated again.
        Assert.False((await LoginAsync("betty@example.com", "Eniac#1946x")).Success);
        Row().QuerySelector("button.btn-outline-success")!.Click();   // Activate
        page.WaitForAssertion(() => Assert.Contains("Active", Row().TextContent));

        Row().QuerySelector("button.btn-outline-secondary")!.Click(); // Reset Password
        page.Find(".modal-backdrop-custom button.btn-primary").Click();
        // The reset shows the generated password in a read-only input; it is kept for the later
        // sign-in, and the full-width secondary button closes the modal.
        var newPassword = page.WaitForElement(".modal-backdrop-custom input[readonly]").GetAttribute("value")!;
        page.Find(".modal-backdrop-custom button.btn-outline-secondary.w-100").Click();

        Row().QuerySelector("button.btn-outline-primary")!.Click();   // Permissions
        // Ticks the product export permission and saves; the modal disappearing marks the save as
        // done.
        page.WaitForElement("input[id='Products:Export']").Change(true);
        page.Find(".modal-backdrop-custom button.btn-primary").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal-backdrop-custom")));

        // Betty may export products but not customers; each attempt lands in the export log.
        await SignInAsync(await LoginAsync("betty@example.com", newPassword));
        var policy = _ctx.Services.GetRequiredService<IExportPolicy>();
        Assert.True(await policy.AuthorizeAsync(ExportScope.Products));
        await policy.LogAsync(ExportScope.Products, 3);
        Assert.False(await policy.AuthorizeAsync(ExportScope.Customers));

        await SignInAsync(await LoginAsync(AdminEmail, Password));
        // Exactly two entries, newest first: the denied customer attempt, logged by AuthorizeAsync
        // itself, then the product export logged by LogAsync with 3 rows; the allowed
        // AuthorizeAsync call adds no entry.
        var log = _ctx.Render<KullaniciIslemleri>().WaitForElements(".list-group-item");
        Assert.Collection(log,
            e => Assert.Matches("betty@example.com.*Customers.*Denied", e.TextContent),
            e => Assert.Matches("betty@example.com.*Products · 3 rows.*Allowed", e.TextContent));
    }

    [Fact]
    public async Task HowTo_Topic_ShowsItsGuide()
    {
        await SignInAdminAsync();
        // The address is set before rendering so the page reads its topic from the query string on
        // its first render.
        _ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/help/how-to?p=help-ticket");
        var page = _ctx.Render<HowTo>();
        page.WaitForAssertion(() => Assert.Contains("Optionally attach an image of up to 5 MB", page.Find(".alert-light").TextContent));
    }

    [Fact]
    public async Task Assistant_SendsAQuestion_AndShowsTheRefusalOfAnUnlinkedDevice()
    {
        await SignInAdminAsync();
        var page = _ctx.Render<Asistan>();
        page.WaitForAssertion(() => Assert.Contains("Current Plan: Trial · About 20 messages left this month.", page.Markup));
        // Sending with an empty question shows no alert.
        page.Find("button.btn-primary").Click();
        Assert.Empty(page.FindAll(".alert"));
        page.Find("textarea").Change("How do I print a label?");
        page.Find("button.btn-primary").Click();
        // The device is not linked, so the question is refused, and the typed text stays in the
        // textarea.
        page.WaitForAssertion(() => Assert.Equal("This device is not linked to a Alsanex account.", page.Find(".alert").TextContent));
        Assert.Equal("How do I print a label?", page.Find("textarea").GetAttribute("value"));
    }

    [Fact]
    public async Task Payments_HidesPurchaseLinks_WhenTheStoreSaysSo()
    {
        await SignInAdminAsync();
        // The store option is set before rendering; the link-account button still appears while no
        // purchase link does.
        _ctx.Services.GetRequiredService<StoreOptions>().NoPurchaseLinks = true;
        var page = _ctx.Render<Odemeler>();
        page.WaitForElement("button.btn-primary"); // Link Account
        Assert.Empty(page.FindAll("a[href*='alsanex.com']"));
    }

    [Fact]
    public async Task Ticket_WithAttachment_IsReceivedByTheServer_AndOneWithoutMessageRefused()
    {
        // A temporary folder receives the server's tickets, and port 0 lets the system pick a free
        // port.
        var tickets = Directory.CreateTempSubdirectory("evtavex-tickets-").FullName;
        // The stand-in on a free loopback port (its start binds the port "urls" names).
        await using var server = new WebApplicationFactory<TicketStore>()
            .WithWebHostBuilder(b => b.UseSetting("Support:TicketFolder", tickets).UseSetting("urls", "http://127.0.0.1:0"));
        // UseKestrel with StartServer gives a real listener, so the app's own HTTP client can
        // reach the server at BaseAddress.
        server.UseKestrel();
        server.StartServer();
        var baseUrl = server.ClientOptions.BaseAddress.ToString();
        // The old context is disposed and a new host is started whose licensing base URL is this
        // server.
        await _ctx.DisposeAsync();
        _ctx = TestHost.NewContext(TestHost.Start(new() { ["Licensing:BaseUrl"] = baseUrl }));
        await SignInAdminAsync();

        // The database transfer page sends its topic and message along.
        _ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/help/ticket?topic=Database&message=Move%20me");
        var page = _ctx.Render<TicketOlustur>();
        // A four-byte PNG upload; the green small text confirms it was accepted before submitting.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary([1, 2, 3, 4], "screen.png", contentType: "image/png"));
        page.WaitForAssertion(() => page.Find("small.text-success"));
        page.Find("button.btn-primary").Click();
        page.WaitForAssertion(() => Assert.Contains("Ticket Submitted!", page.Markup));

        // Each ticket is stored as one subdirectory named by its id, which is then fetched back
        // through the server's API.
        var id = Path.GetFileName(Assert.Single(Directory.GetDirectories(tickets)));
        using var stored = JsonDocument.Parse(await server.CreateClient().GetStringAsync("/api/support/tickets/" + id));
        var t = stored.RootElement;
        // Topic and message come from the query string and the email from the signed-in
        // administrator.
        Assert.Equal(("Database", "Move me", AdminEmail, "Hata Giderme"),
            (t.GetProperty("topic").GetString(), t.GetProperty("message").GetString(), t.GetProperty("email").GetString(), t.GetProperty("type").GetString()));
        Assert.Equal(("screen.png", 4), (t.GetProperty("attachment").GetProperty("fileName").GetString(), t.GetProperty("attachment").GetProperty("size").GetInt32()));

        // A whitespace-only message is refused by the service with its validation message, and no
        // second ticket folder appears.
        var refused = await _ctx.Services.GetRequiredService<SupportTicketService>().SendTicketAsync(new SupportTicket { Topic = "Other", Message = " " });
        Assert.Equal((false, "Please fill in topic and message fields."), refused);
        Assert.Single(Directory.GetDirectories(tickets));
    }
}
