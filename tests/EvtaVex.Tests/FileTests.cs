using Bunit;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Pages;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EvtaVex.Tests;

/// <summary>Photos and guides uploaded from their pages, with the app's registered services.</summary>
[Collection("DataLite")]
public sealed class FileTests : IDisposable
{
    private readonly BunitContext _ctx;
    private readonly FakeDataApi _api = new();
    private string _company = string.Empty;

    public FileTests()
    {
        DataProviderMode.UseApi = false;
        _ctx = TestHost.NewContext(TestHost.Start());
        // Local sign-in, until MauiProgram registers it (issue 6).
        _ctx.Services.TryAddScoped<IAuthService, AuthService>();
        _ctx.Services.TryAddScoped<AppAuthStateProvider>();
        _ctx.Services.TryAddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<AppAuthStateProvider>());
        _ctx.Services.AddScoped<IDataApiClient>(_ => _api);
    }

    public void Dispose() => _ctx.Dispose();

    private T Get<T>() where T : notnull => _ctx.Services.GetRequiredService<T>();

    /// <summary>The first administrator, set up through IAuthService and signed in, with one product.</summary>
    private async Task SignInWithProductAsync()
    {
        var login = await Get<IAuthService>().BootstrapAdminAsync(new BootstrapAdminRequest
        {
            Email = "ada@example.com", FirstName = "Ada", LastName = "Lovelace",
            Password = "Engine#1843", ConfirmPassword = "Engine#1843",
        });
        await Get<AppAuthStateProvider>().LoginAsync(login);
        var user = (await Get<AppAuthStateProvider>().GetAuthenticationStateAsync()).User;
        _company = user.FindFirst("company_id")!.Value;
        Assert.True((await Get<IStockData>().SaveProductAsync(new StockCard { StokKodu = "P1", StokAdi = "Pump", CompanyId = _company })).ok);
    }

    private static byte[] Pdf => "%PDF-1.4\n%%EOF\n"u8.ToArray();

    [Fact]
    public async Task Guide_UploadedOnItsPage_ShowsOnTheProduct_AndOpensAtItsAddress()
    {
        await SignInWithProductAsync();
        var page = _ctx.Render<KilavuzYukle>();
        page.Find("button.btn-outline-primary").Click();
        page.WaitForElement("tbody tr").Click();
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Pdf, "pump.pdf", contentType: "application/pdf"));
        page.Find("button.btn-primary").Click();

        var href = page.WaitForElement("a[href^='/files/']").GetAttribute("href")!;
        Assert.Equal("Guide uploaded successfully.", Get<NotificationService>().SuccessMessage);
        var product = (await Get<IStockData>().GetProductsAsync(_company)).Single();
        Assert.Equal("/files/" + Alsanex.Storage.StorageRef.TryGetFileId(product.GuidePath), href);

        var http = new DefaultHttpContext { RequestServices = _ctx.Services };
        http.Response.Body = new MemoryStream();
        var result = await FileEndpoints.ServeAsync(href["/files/".Length..], Get<IFileService>(), default);
        await result.ExecuteAsync(http);
        Assert.Equal("application/pdf", http.Response.ContentType);
        Assert.Equal(Pdf, ((MemoryStream)http.Response.Body).ToArray());
    }

    /// <summary>The cloud data API: refuses while offline, else takes the file and the target update.</summary>
    private sealed class FakeDataApi : HttpMessageHandler, IDataApiClient
    {
        public bool Offline = true;
        public readonly List<string> Requests = new();

        public Task<HttpClient> GetAsync() =>
            Task.FromResult(new HttpClient(this, false) { BaseAddress = new Uri("https://data.test/") });

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            if (Offline) throw new HttpRequestException("offline");
            Requests.Add(request.Method + " " + Uri.UnescapeDataString(request.RequestUri!.PathAndQuery));
            return Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK)
            {
                Content = new StringContent("{\"data\":{\"fileId\":\"f-1\"}}", System.Text.Encoding.UTF8, "application/json")
            });
        }
    }

    [Fact]
    public async Task CloudUpload_Offline_IsQueuedAndServedLocally_ThenSentAgainWithItsTarget()
    {
        await SignInWithProductAsync();
        DataProviderMode.UseApi = true;
        try
        {
            var page = _ctx.Render<KilavuzYukle>();
            page.Find("button.btn-outline-primary").Click();
            page.WaitForElement("tbody tr").Click();
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Pdf, "pump.pdf", contentType: "application/pdf"));
            page.Find("button.btn-primary").Click();
            page.WaitForAssertion(() => Assert.Equal("Offline - queued for upload", Get<NotificationService>().SuccessMessage));

            var queuedRef = "obj:" + page.Find("a[href^='/files/']").GetAttribute("href")!["/files/".Length..];
            await using (var local = await Get<IFileService>().OpenReadAsync(queuedRef))
            {
                using var ms = new MemoryStream();
                await local!.CopyToAsync(ms);
                Assert.Equal(Pdf, ms.ToArray());
            }

            _api.Offline = false;
            var worker = _ctx.Services.GetServices<Microsoft.Extensions.Hosting.IHostedService>().OfType<EvtaVex.Shared.Services.Upload.UploadQueueWorker>().Single();
            await worker.SendPendingAsync(default);
            await worker.SendPendingAsync(default);
            Assert.Equal(new[] { "POST /api/data/files", $"PUT /api/data/stock-guide?productCode=P1&companyId={_company}&guidePath=obj:f-1" }, _api.Requests);
        }
        finally { DataProviderMode.UseApi = false; }
    }
}
