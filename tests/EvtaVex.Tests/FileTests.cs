/*
 * Runs the photo and guide upload pages in bUnit against the app's registered services and checks
 * where each file ends up. Each test first bootstraps and signs in an administrator with one
 * product, then drives FotoYukle or KilavuzYukle through DOM clicks and InputFile uploads. Results
 * are read back from the NotificationService messages, the stored product, user or company, and
 * the file service. The cloud path swaps in FakeDataApi, which the tests can switch online and
 * whose requests they can read. DataProviderMode.UseApi is static state, so every test that
 * changes it puts it back to false.
 */
using Bunit;
using Alsanex.Storage;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Pages;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Services.Upload;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MySqlConnector;
using SkiaSharp;

namespace EvtaVex.Tests;

/// <summary>Photos and guides uploaded from their pages, with the app's registered services.</summary>
[Collection("DataLite")]
public sealed class FileTests : IDisposable
{
    private readonly BunitContext _ctx;
    /// <summary>
    /// The same instance is handed out for IDataApiClient, so a test can flip Offline and read
    /// Requests on the object the app calls.
    /// </summary>
    private readonly FakeDataApi _api = new();
    private string _company = string.Empty;

    public FileTests()
    {
        // Static and shared across tests. It is reset here so a test that left API mode on cannot
        // change the next one.
        DataProviderMode.UseApi = false;
        _ctx = TestHost.NewContext(TestHost.Start());
        _ctx.Services.AddScoped<IDataApiClient>(_ => _api);
    }

    public void Dispose() => _ctx.Dispose();

    private T Get<T>() where T : notnull => _ctx.Services.GetRequiredService<T>();

    /// <summary>The first administrator, set up through IAuthService and signed in, with one product.</summary>
    private async Task SignInWithProductAsync()
    {
        // Creates the first admin account and its company. The returned login is then fed to the
        // auth state provider so pages render as that user.
        var login = await Get<IAuthService>().BootstrapAdminAsync(new BootstrapAdminRequest
        {
            Email = "ada@example.com", FirstName = "Ada", LastName = "Lovelace",
            Password = "Engine#1843", ConfirmPassword = "Engine#1843",
        });
        await Get<AppAuthStateProvider>().LoginAsync(login);
        var user = (await Get<AppAuthStateProvider>().GetAuthenticationStateAsync()).User;
        // Every later lookup is scoped by this company id, taken from the signed-in user's claim.
        _company = user.FindFirst("company_id")!.Value;
        Assert.True((await Get<IStockData>().SaveProductAsync(new StockCard { StokKodu = "P1", StokAdi = "Pump", CompanyId = _company })).ok);
    }

    /// <summary>
    /// A minimal PDF header and end marker. Each read builds a new array, and Assert.Equal compares
    /// the contents.
    /// </summary>
    private static byte[] Pdf => "%PDF-1.4\n%%EOF\n"u8.ToArray();

    /// <summary>
    /// Encodes a real 40×20 teal PNG, so image decoding on upload has valid pixels to work with.
    /// </summary>
    private static byte[] Png()
    {
        using var bitmap = new SKBitmap(40, 20);
        using (var canvas = new SKCanvas(bitmap)) canvas.Clear(SKColors.Teal);
        using var image = SKImage.FromBitmap(bitmap);
        return image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    /// <summary>On the photo page: the type, its first record (none for the logo), and the file.</summary>
    private IRenderedComponent<FotoYukle> PickPhoto(string type, byte[]? file = null, string name = "photo.png", string mime = "image/png")
    {
        var page = _ctx.Render<FotoYukle>();
        page.Find("select").Change(type);
        // LOGO has no record to pick. Every other type opens the picker, clicks the first
        // clickable row and confirms the modal.
        if (type != "LOGO")
        {
            page.Find("button.btn-outline-primary").Click();
            page.WaitForElement("tbody tr[style*=cursor]").Click();
            page.Find(".modal-footer .btn-primary").Click();
        }
        // With no file, the page is only opened on the chosen record, which is how a test views a
        // photo that is already stored.
        if (file != null)
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(file, name, contentType: mime));
        return page;
    }

    private string UploadPhoto(string type, byte[] file, string name = "photo.png", string mime = "image/png")
    {
        var page = PickPhoto(type, file, name, mime);
        var notes = Get<NotificationService>();
        // Cleared first, so the message awaited below can only come from this save.
        notes.Clear();
        // The :not(.btn-sm) excludes the smaller primary buttons on the page and hits the main
        // upload button.
        page.Find("button.btn-primary:not(.btn-sm)").Click();
        page.WaitForAssertion(() => Assert.NotNull(notes.SuccessMessage ?? notes.ErrorMessage));
        return notes.SuccessMessage ?? notes.ErrorMessage!;
    }

    /// <summary>On the guide page: the product and a PDF (or the given bytes), saved.</summary>
    private IRenderedComponent<KilavuzYukle> UploadGuide(byte[]? file = null)
    {
        // Does not wait for the save to finish. Each caller waits on the message or link it needs.
        var page = _ctx.Render<KilavuzYukle>();
        page.Find("button.btn-outline-primary").Click();
        page.WaitForElement("tbody tr").Click();
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(file ?? Pdf, "pump.pdf", contentType: "application/pdf"));
        page.Find("button.btn-primary").Click();
        return page;
    }

    /// <summary>
    /// Single throws unless the company has exactly one product, which holds because sign-in saves
    /// only P1.
    /// </summary>
    private async Task<StockCard> ProductAsync() => (await Get<IStockData>().GetProductsAsync(_company)).Single();

    [Fact]
    public async Task ProductPhotoAndGuide_UploadedOnTheirPages_ShowOnTheProduct_GuideOpensAtItsAddress()
    {
        await SignInWithProductAsync();
        Assert.Equal("Photo uploaded successfully. (1 Records)", UploadPhoto("URUN", Png()));

        // A guide over 20 MB is refused as an upload error.
        UploadGuide(new byte[21 << 20]);
        Assert.StartsWith("Upload error: ", Get<NotificationService>().ErrorMessage);
        // The second upload uses the small PDF. Its link only appears once the guide is stored.
        var href = UploadGuide().WaitForElement("a[href^='/files/']").GetAttribute("href")!;
        Assert.Equal("Guide uploaded successfully.", Get<NotificationService>().SuccessMessage);

        // The product carries both; the photo page shows its photo, the guide page its guide.
        var product = await ProductAsync();
        // The link's id is the file id inside the product's GuidePath reference.
        Assert.Equal("/files/" + StorageRef.TryGetFileId(product.GuidePath), href);
        var photoPage = PickPhoto("URUN");
        // The PNG upload is served back as a JPEG data URI.
        photoPage.WaitForAssertion(() => Assert.StartsWith("data:image/jpeg;base64,", photoPage.Find("img").GetAttribute("src")));
        Assert.Equal(await Get<IFileService>().ResolveSrcAsync(product.ImagePath), photoPage.Find("img").GetAttribute("src"));

        // The IResult needs a service provider to execute. The MemoryStream body captures the
        // bytes it writes.
        var http = new DefaultHttpContext { RequestServices = _ctx.Services };
        http.Response.Body = new MemoryStream();
        // The id is the part of the href after "/files/".
        var result = await FileEndpoints.ServeAsync(href["/files/".Length..], Get<IFileService>(), default);
        await result.ExecuteAsync(http);
        Assert.Equal("application/pdf", http.Response.ContentType);
        Assert.Equal(Pdf, ((MemoryStream)http.Response.Body).ToArray());
    }

    [Fact]
    public async Task CompanyLogoAndUserPhoto_AreUploadedAndWrittenToTheCompanyAndUser()
    {
        await SignInWithProductAsync();
        var auth = Get<IAuthService>();
        var cache = Get<PhotoCacheService>();

        Assert.Equal("Photo uploaded successfully. (1 Records)", UploadPhoto("LOGO", Png()));
        // An "obj:" reference points at a stored file object. The same value must be written to
        // the company.
        Assert.StartsWith("obj:", cache.CompanyLogoUrl);
        Assert.Equal(cache.CompanyLogoUrl, (await auth.GetCompanyAsync(_company))!.LogoUrl);

        Assert.Equal("Photo uploaded successfully. (1 Records)", UploadPhoto("KULLANICI", Png()));
        var userId = (await Get<AppAuthStateProvider>().GetCurrentUserIdAsync())!;
        Assert.StartsWith("obj:", cache.CurrentUserPhotoUrl);
        Assert.Equal(cache.CurrentUserPhotoUrl, (await auth.GetUserByIdAsync(userId))!.PhotoUrl);
        Assert.StartsWith("data:image/jpeg;base64,", await Get<IFileService>().ResolveSrcAsync(cache.CurrentUserPhotoUrl));
    }

    [Fact]
    public async Task ANonImage_IsRefusedWithThePagesMessage_AndNothingIsWritten()
    {
        await SignInWithProductAsync();
        // The refusal text is the page's own message, passed through after the "Upload error: "
        // prefix.
        Assert.Equal("Upload error: Desteklenmeyen dosya türü.", UploadPhoto("URUN", "not a photo"u8.ToArray(), "notes.txt", "text/plain"));
        // The product keeps its empty ImagePath, so a refused file leaves no partial write.
        Assert.Equal(string.Empty, (await ProductAsync()).ImagePath);
    }

    [Fact]
    public async Task ProductPhoto_WithTheBusinessDataOnMariaDb_LandsInFileBlobs_AndIsReadBack()
    {
        // Drops and recreates evtavex_i11 so the test always starts from an empty MariaDB schema.
        var b = new MySqlConnectionStringBuilder(TestSettings.MySql);
        using (var conn = new MySqlConnection(b.ConnectionString))
        {
            conn.Open();
            using var cmd = new MySqlCommand("DROP DATABASE IF EXISTS evtavex_i11; CREATE DATABASE evtavex_i11", conn);
            cmd.ExecuteNonQuery();
        }
        b.Database = "evtavex_i11";
        var cs = b.ConnectionString;
        TestHost.Start(new() { ["Database:Provider"] = "MySql", ["Database:ConnectionString"] = cs });
        // Switches the business data to the custom MySQL connection. ApplyDbMode must report
        // SUCCESS before signing in writes there.
        DatabaseConfig.SetCustomConnection(DatabaseConfig.CustomProviderMySql, cs);
        Assert.Equal("SUCCESS", DatabaseConfig.ApplyDbMode("custom"));
        await SignInWithProductAsync();

        Assert.Equal("Photo uploaded successfully. (1 Records)", UploadPhoto("URUN", Png()));
        var product = await ProductAsync();
        // The file row maps the file id from the product's ImagePath to the storage key used in
        // file_blobs.
        var row = (await DataLite.GetFileObjectAsync(StorageRef.TryGetFileId(product.ImagePath)!))!;
        byte[] blob;
        using (var conn = new MySqlConnection(cs))
        {
            conn.Open();
            using var cmd = new MySqlCommand("SELECT data FROM file_blobs WHERE obj_key=@k", conn);
            cmd.Parameters.AddWithValue("@k", row.StorageKey);
            // Reads the raw bytes straight from MariaDB, bypassing the file service.
            blob = (byte[])cmd.ExecuteScalar()!;
        }
        // The data URI served by the file service must be exactly the base64 of the stored blob.
        Assert.Equal("data:image/jpeg;base64," + Convert.ToBase64String(blob), await Get<IFileService>().ResolveSrcAsync(product.ImagePath));
        // No local files directory exists, so the bytes went only to the database.
        Assert.False(Directory.Exists(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "files")));
    }

    /// <summary>The cloud data API: refuses while offline, else takes the file and the target update.</summary>
    private sealed class FakeDataApi : HttpMessageHandler, IDataApiClient
    {
        /// <summary>
        /// Starts offline, so the first upload attempt fails and goes into the queue.
        /// </summary>
        public bool Offline = true;
        public readonly List<string> Requests = new();

        /// <summary>
        /// disposeHandler is false, so disposing one returned client does not dispose this shared
        /// handler.
        /// </summary>
        public Task<HttpClient> GetAsync() =>
            Task.FromResult(new HttpClient(this, false) { BaseAddress = new Uri("https://data.test/") });

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            if (Offline) throw new HttpRequestException("offline");
            // Paths and queries are unescaped so that expected strings, such as the obj:f-1 in a
            // query, can be written in plain form.
            Requests.Add(request.Method + " " + Uri.UnescapeDataString(request.RequestUri!.PathAndQuery));
            // Every online call answers with file id f-1, which then shows up in the target
            // update's guidePath.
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
        // Restored in finally, because the constructor of the next test is not the only place that
        // reads the flag.
        DataProviderMode.UseApi = true;
        try
        {
            var page = UploadGuide();
            page.WaitForAssertion(() => Assert.Equal("Offline - queued for upload", Get<NotificationService>().SuccessMessage));

            // The queued file is still served locally. Its link id turned into an "obj:" reference
            // opens the same PDF bytes.
            var queuedRef = "obj:" + page.Find("a[href^='/files/']").GetAttribute("href")!["/files/".Length..];
            await using (var local = await Get<IFileService>().OpenReadAsync(queuedRef))
            {
                using var ms = new MemoryStream();
                await local!.CopyToAsync(ms);
                Assert.Equal(Pdf, ms.ToArray());
            }

            _api.Offline = false;
            // The worker is taken from the registered hosted services rather than started, so its
            // sending can be triggered directly.
            var worker = _ctx.Services.GetServices<IHostedService>().OfType<UploadQueueWorker>().Single();
            await worker.SendPendingAsync(default);
            await worker.SendPendingAsync(default);
            // The requests must be exactly these, in order: the file upload, then the product's
            // guide update pointing at the id the upload returned.
            Assert.Equal(new[] { "POST /api/data/files", $"PUT /api/data/stock-guide?productCode=P1&companyId={_company}&guidePath=obj:f-1" }, _api.Requests);
        }
        finally { DataProviderMode.UseApi = false; }
    }
}
