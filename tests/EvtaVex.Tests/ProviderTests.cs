/*
 * Exercises the data providers as AddDataProviders registers them on three backends: a fresh
 * SQLite folder, a freshly created MariaDB database and a fake HTTP data API. SQLite tests turn
 * API mode off and initialise a new temp folder, then resolve providers from a new scope; seeding
 * puts product P1 and order line S1/1 through those same providers. Static switches shared across
 * the process (DataProviderMode.UseApi, DataLite.ReadOnly, DataLite.ConnectionString,
 * DataApiHttp.CompanyResolver) are set and put back in finally blocks so later tests see them
 * reset. Refusals are checked through the string codes that reach SaveResult.
 */
using System.Net;
using System.Text;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Services.Tmp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;

namespace EvtaVex.Tests;

/// <summary>The I*Data providers as AddDataProviders registers them; DataLite's statics put them in its collection.</summary>
[Collection("DataLite")]
public class ProviderTests
{
    private const string Co = "c1";

    /// <summary>The cloud data API: records each request and answers it with Reply.</summary>
    private sealed class FakeDataApi : HttpMessageHandler, IDataApiClient
    {
        /// <summary>
        /// Each entry reads as method, path with query, then the body after a space when there is
        /// one.
        /// </summary>
        public readonly List<string> Requests = new();
        /// <summary>
        /// Replaceable per test; the default answers 200 with no content.
        /// </summary>
        public Func<HttpRequestMessage, HttpResponseMessage> Reply = _ => new HttpResponseMessage(HttpStatusCode.OK);

        /// <summary>
        /// disposeHandler is false, so disposing a returned HttpClient leaves the fake and its
        /// Requests log usable.
        /// </summary>
        public Task<HttpClient> GetAsync() =>
            Task.FromResult(new HttpClient(this, false) { BaseAddress = new Uri("https://data.test/") });

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // The body is read before Reply runs, so a Reply that throws still leaves the request
            // logged.
            var body = request.Content == null ? "" : " " + await request.Content.ReadAsStringAsync(ct);
            Requests.Add(request.Method + " " + request.RequestUri!.PathAndQuery + body);
            return Reply(request);
        }
    }

    /// <summary>
    /// Builds a UTF-8 application/json reply with the given status, 200 by default.
    /// </summary>
    private static HttpResponseMessage Json(string json, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

    private static IServiceProvider Providers(FakeDataApi? api = null)
    {
        // The real registrations come first; the fake is added after them, so resolving
        // IDataApiClient gets it.
        var services = new ServiceCollection().AddDataProviders();
        // Without an argument each scope gets its own new fake answering 200.
        services.AddScoped<IDataApiClient>(_ => api ?? new FakeDataApi());
        // Returned from a scope so scoped providers can be resolved.
        return services.BuildServiceProvider().CreateScope().ServiceProvider;
    }

    /// <summary>
    /// Called without arguments both keys are null; OnFreshSqlite relies on Initialize accepting
    /// that with a new folder.
    /// </summary>
    private static IConfiguration Config(string? provider = null, string? cs = null) =>
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Database:Provider"] = provider,
            ["Database:ConnectionString"] = cs,
        }).Build();

    private static IServiceProvider OnFreshSqlite()
    {
        // API mode is switched off first so the router picks the local SQL providers.
        DataProviderMode.UseApi = false;
        // A new temp subdirectory per call gives each test its own empty database.
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(Config(), Directory.CreateTempSubdirectory("evtavex-prov-").FullName));
        return Providers();
    }

    /// <summary>A fresh evtavex_i5 database on the test MariaDB.</summary>
    private static string FreshMariaDb()
    {
        // The configured test server is used without a database for the drop and create, then
        // pointed at the new database.
        var b = new MySqlConnectionStringBuilder(TestSettings.MySql);
        using (var conn = new MySqlConnection(b.ConnectionString))
        {
            conn.Open();
            // Dropping first removes anything left by an earlier run, so every run starts empty.
            new MySqlCommand("DROP DATABASE IF EXISTS evtavex_i5; CREATE DATABASE evtavex_i5", conn).ExecuteNonQuery();
        }
        b.Database = "evtavex_i5";
        return b.ConnectionString;
    }

    /// <summary>Product P1 (2 packages per unit) and order line S1/1 for 3 units, through the providers.</summary>
    private static async Task SeedOrderAsync(IServiceProvider sp)
    {
        Assert.True((await sp.GetRequiredService<IStockData>().SaveProductAsync(new StockCard
        {
            StokKodu = "P1", StokAdi = "Masa", Birim = "Adet", UrunPaketAdedi = 2, NetWeight = 1.5m, CompanyId = Co,
        })).ok);
        var saved = await sp.GetRequiredService<IOrderData>().SaveCustomerOrdersBulkAsync(new List<CustomerOrder>
        {
            new() { SiparisNumarasi = "S1", SiparisSira = 1, CariKodu = "C1", StokKodu = "P1", Miktar = 3, Birim = "Adet", UrunPaketAdedi = 2, CompanyId = Co },
        });
        // The new line counts as inserted, not updated.
        Assert.Equal(1, saved.inserted);
    }

    /// <summary>
    /// A pick on S1/1, whose seeded quantity is 3, so two picks of 2 exceed it.
    /// </summary>
    private static SevkEmriDetay Pick(double qty) => new()
    {
        SiparisNumarasi = "S1", SiparisSira = 1, CariKodu = "C1", StokKodu = "P1", Birim = "Adet",
        UrunPaketAdedi = 2, SevkEmriMiktar = qty, CompanyId = Co,
    };

    /// <summary>Runs a write with the licence read-only.</summary>
    private static async Task<SaveResult> ReadOnly(Func<Task<SaveResult>> write)
    {
        // Only the wrapped write sees the read-only flag; finally resets it even when the write
        // throws.
        DataLite.ReadOnly = true;
        try { return await write(); }
        finally { DataLite.ReadOnly = false; }
    }

    [Fact]
    public async Task StockData_SavesListsLinksAGuideAndDeletes()
    {
        var stock = OnFreshSqlite().GetRequiredService<IStockData>();
        Assert.True((await stock.SaveProductAsync(new StockCard { StokKodu = "P1", StokAdi = "Masa", Birim = "Adet", CompanyId = Co })).ok);
        Assert.True((await stock.UpdateStockCardGuideAsync("P1", Co, "https://example.test/p1.pdf")).ok);
        Assert.Equal("https://example.test/p1.pdf", Assert.Single(await stock.GetProductsAsync(Co)).GuidePath);
        // Setting a guide on unknown product P9 reports failure instead of creating a product.
        Assert.False((await stock.UpdateStockCardGuideAsync("P9", Co, "x")).ok);
        Assert.True((await stock.DeleteProductAsync("P1", Co)).ok);
        Assert.Empty(await stock.GetProductsAsync(Co));
    }

    [Fact]
    public async Task OrderData_ListsAndUpdatesLines_AndAReadOnlyLicenceGivesItsCode()
    {
        var sp = OnFreshSqlite();
        await SeedOrderAsync(sp);
        var orders = sp.GetRequiredService<IOrderData>();
        // The headers come back with the total count of orders.
        var (headers, total) = await orders.GetOrderHeadersAsync(Co);
        Assert.Equal((1, "S1"), (total, Assert.Single(headers).OrderNo));
        Assert.Equal(3, await orders.GetSiparisMiktarAsync("S1", 1));
        Assert.True((await orders.UpdatePackageAmountAsync("S1", 1, 3)).Ok);
        Assert.True((await orders.SetOrderProducedAsync("S1", 1)).Ok);
        Assert.Equal(1, Assert.Single(await orders.GetOrderLinesForOrderAsync("S1", Co)).IsProduced);

        // Under the read-only flag the update's SaveResult carries LICENSE_READONLY.
        var refused = await ReadOnly(() => orders.UpdatePackageAmountAsync("S1", 1, 4));
        Assert.Equal("LICENSE_READONLY", refused.Code);
    }

    [Fact]
    public async Task ShipmentData_RefusalsReachSaveResultCode()
    {
        var sp = OnFreshSqlite();
        await SeedOrderAsync(sp);
        var shipments = sp.GetRequiredService<IShipmentData>();

        // The first pick of 2 fits in 3; a second one would make 4 and is refused as
        // OVER_SHIPMENT.
        Assert.True((await shipments.SaveCekiListAsync(new() { Pick(2) })).Ok);
        Assert.Equal("OVER_SHIPMENT", (await shipments.SaveCekiListAsync(new() { Pick(2) })).Code);
        // A read-only pick is refused before the quantity rule, and the shipped amount stays at 2.
        Assert.Equal("LICENSE_READONLY", (await ReadOnly(() => shipments.SaveCekiListAsync(new() { Pick(1) }))).Code);
        Assert.Equal(2, await shipments.GetSevkMiktarAsync("S1", 1));

        var shipment = Assert.Single(await shipments.GetNotShippedOrdersAsync(1, 20, "", "", ""));
        var lines = await shipments.GetShipmentDetails(shipment.SevkEmriNo);
        // Raising the fetched line to 5 against its shipped 2 makes the loading save refuse with
        // OVER_LOADING.
        Assert.Single(lines).SevkEmriMiktar = 5;
        Assert.Equal("OVER_LOADING", (await shipments.SaveShipmentAsync(lines, "u1")).Code);

        // Deleting the shipment list leaves none to count.
        Assert.True((await shipments.DeleteCekiListAsync(shipment.SevkEmriNo, "u1", Co)).Ok);
        Assert.Equal(0, await shipments.CountSevkListesiAsync("", "", ""));
    }

    [Fact]
    public async Task BarcodeAndLoadingData_ScanAndLoadAShipment()
    {
        var sp = OnFreshSqlite();
        await SeedOrderAsync(sp);
        var shipments = sp.GetRequiredService<IShipmentData>();
        var barcodes = sp.GetRequiredService<IBarcodeData>();
        var loadings = sp.GetRequiredService<ILoadingData>();
        Assert.True((await shipments.SaveCekiListAsync(new() { Pick(1) })).Ok);
        var line = Assert.Single(await shipments.GetShipmentDetails(Assert.Single(await shipments.GetNotShippedOrdersAsync(1, 20, "", "", "")).SevkEmriNo));

        // Barcodes for packages 1 and 2 of unit 1 of the one shipped line.
        foreach (var pkg in new[] { 1, 2 })
            Assert.True((await barcodes.SaveBarcodeAsync(new Barcode
            {
                BarcodeNumber = $"S1-1-{pkg}", SevkEmriNo = line.SevkEmriNo, SevkEmriSira = line.SevkEmriSira, SiparisNumarasi = "S1",
                SiparisSira = 1, StokKodu = "P1", Miktar = 1, UrunPaketAdedi = 2, UrunMiktarSirasi = 1, PaketSirasi = pkg,
            })).Ok);
        // Removing the second barcode leaves exactly one for the order line.
        Assert.True((await barcodes.RemoveBarcodeAsync("S1", 1, 1, 2)).Ok);
        Assert.Null(await barcodes.GetBarcodeForPackageAsync("S1", 1, 1, 2));
        Assert.Single(await barcodes.GetExistingBarcodesForOrderLineAsync("S1", 1));
        // 0 means no loading yet, unlike -1, which the router test shows for a failed look-up.
        Assert.Equal(0, await loadings.CheckIfYuklemeExists(line.SevkEmriNo));

        // Saving the shipment is what creates the loading and its detail line.
        Assert.True((await shipments.SaveShipmentAsync(new() { line }, "u1")).Ok);
        Assert.Equal(1, await loadings.CheckIfYuklemeExists(line.SevkEmriNo, line.SevkEmriSira));
        Assert.Equal(1, await loadings.CountYuklemeListesiAsync("", "", "", ""));
        var loading = Assert.Single(await loadings.GetYuklemeListesiAsync(1, 20, "", "", "", ""));
        Assert.Equal(1, Assert.Single(await loadings.GetYuklemeEmriDetaylariAsync(loading)).YuklenenMiktar);
    }

    [Fact]
    public async Task CustomerCarrierDespatchAndDashboardData_Locally()
    {
        var sp = OnFreshSqlite();
        var customers = sp.GetRequiredService<ICustomerData>();
        var carriers = sp.GetRequiredService<ICarrierData>();
        Assert.True((await customers.SaveCustomerMasterAsync(new Customer { CariKodu = "C1", CariIsim = "Şişli Mobilya", CompanyId = Co })).Success);
        Assert.True(await customers.CustomerExistsAsync("C1", Co));
        // The search term "sisli" finds "Şişli", so the name filter ignores case and Turkish
        // letters.
        Assert.Equal("C1", Assert.Single(await customers.GetCustomerMastersAsync(Co, cariIsim: "sisli")).CariKodu);
        Assert.True((await customers.DeleteCustomerMasterAsync("C1", Co)).Success);
        Assert.False(await customers.CustomerExistsAsync("C1", Co));

        Assert.True((await carriers.SaveCarrierAsync(new Carrier { CarrierCode = "K1", CarrierName = "Kargo", CompanyId = Co })).Success);
        Assert.Equal("Kargo", Assert.Single(await carriers.GetCarriersAsync(Co)).CarrierName);
        Assert.True((await carriers.DeleteCarrierAsync("K1", Co)).Success);

        // No despatch notes exist before anything is shipped.
        Assert.Empty(await sp.GetRequiredService<IDespatchData>().GetDespatchNotesAsync(Co));
        await SeedOrderAsync(sp);
        Assert.True((await sp.GetRequiredService<IShipmentData>().SaveCekiListAsync(new() { Pick(2) })).Ok);
        // A shipment list saved through the providers shows up among the dashboard's recent
        // shipments with a number.
        var recent = Assert.Single(await sp.GetRequiredService<IDashboardData>().GetRecentShipmentsAsync(Co));
        Assert.NotEmpty(recent.ShipmentNo);
    }

    /// <summary>The branch SQL that DataLite.Providers adds.</summary>
    private static async Task CheckBranchesAsync(IServiceProvider sp)
    {
        var branches = sp.GetRequiredService<IBranchData>();
        // Saving code B1 twice renames the branch rather than adding a second one.
        Assert.True((await branches.SaveCompanyBranchAsync(new CompanyBranch { SubeKodu = "B1", SubeAdi = "Merkez", CompanyId = Co })).Success);
        Assert.True((await branches.SaveCompanyBranchAsync(new CompanyBranch { SubeKodu = "B1", SubeAdi = "Kadıköy", CompanyId = Co })).Success);
        // The lower-case filter "b1" still finds B1.
        Assert.Equal("Kadıköy", Assert.Single(await branches.GetCompanyBranchesAsync(Co, "b1")).SubeAdi);
        Assert.True(await branches.BranchExistsAsync("B1", Co));
        Assert.True((await branches.DeleteCompanyBranchAsync("B1", Co)).Success);
        Assert.Empty(await branches.GetCompanyBranchesAsync(Co));
    }

    /// <summary>The settings SQL that DataLite.Providers adds.</summary>
    private static async Task CheckSettingsAsync(IServiceProvider sp)
    {
        var settings = sp.GetRequiredService<ISettingsData>();
        // Null before any e-invoicing settings are saved.
        Assert.Null(await settings.GetEInvoicingSettingsAsync(Co));
        Assert.True((await settings.SaveEInvoicingSettingsAsync(new EInvoicingSettings { CompanyId = Co, CompanyTitle = "Evta", DespatchPrefix = "EVT" })).success);
        Assert.Equal("EVT", (await settings.GetEInvoicingSettingsAsync(Co))!.DespatchPrefix);

        Assert.True((await settings.SaveAppSettingsAsync(new AppSettings { CompanyId = Co, DefaultCurrency = "EUR", LockCurrency = true, Language = "tr" })).success);
        var app = await settings.GetAppSettingsAsync(Co);
        Assert.Equal(("EUR", true, "tr"), (app.DefaultCurrency, app.LockCurrency, app.Language));

        Assert.True((await settings.SaveLabelSettingsAsync(new LabelSettings { CompanyId = Co, ShowBranch = false, Row1 = "City" })).success);
        var label = await settings.GetLabelSettingsAsync(Co);
        // Row2 was never set and reads back as ProductName.
        Assert.Equal((false, "City", "ProductName"), (label.ShowBranch, label.Row1, label.Row2));

        Assert.Empty(await settings.GetColumnPreferencesAsync(Co, "u1", "orders"));
        Assert.True((await settings.SaveColumnPreferencesAsync(Co, "u1", "orders", new() { ["col1"] = false })).Ok);
        Assert.True((await settings.SaveColumnPreferencesAsync(Co, "u1", "orders", new() { ["col1"] = true, ["col2"] = false })).Ok);
        // The second save replaces col1 and adds col2, leaving two entries, not three.
        Assert.Equal(2, (await settings.GetColumnPreferencesAsync(Co, "u1", "orders")).Count);
    }

    /// <summary>
    /// One loading line with two packages, only the first scanned; TmpNo ties them to the same
    /// draft.
    /// </summary>
    private static (List<TmpLoadingLine>, List<TmpBarcode>) Draft(string tmpNo) => (
        new() { new() { TmpNo = tmpNo, LineNo = 1, TmpCode = "GK-1", CompanyId = Co, SevkEmriNo = "SI1", SiparisNumarasi = "S1", SiparisSira = 1, ToplamPaketAdedi = 2, OkutulanMiktar = 1, CreatedAt = "2026-01-01 10:00" } },
        new() { new() { TmpNo = tmpNo, SiparisNumarasi = "S1", SiparisSira = 1, UrunMiktarSirasi = 1, PaketSirasi = 1, BarcodeNumber = "S1-1-1", OkutulduMu = true },
                new() { TmpNo = tmpNo, SiparisNumarasi = "S1", SiparisSira = 1, UrunMiktarSirasi = 1, PaketSirasi = 2 } });

    /// <summary>The draft-cart SQL that DataLite.Providers adds, through TmpLoadingStore and the system store.</summary>
    private static async Task CheckDraftCartsAsync(IServiceProvider sp)
    {
        var store = sp.GetRequiredService<TmpLoadingStore>();
        var (lines, packages) = Draft("d1");
        // A first save with the server reachable lands in the system store.
        Assert.Equal(TmpOrigin.System, (await store.SaveAsync(lines, packages)).Origin);
        // Saving again with a higher scanned count updates the same draft, so the summary shows 2
        // scanned of 2.
        lines[0].OkutulanMiktar = 2;
        Assert.True((await store.SaveAsync(lines, packages)).Ok);
        var summary = Assert.Single(await store.ListAsync(Co));
        Assert.Equal(("GK-1", 2, 2), (summary.TmpCode, summary.ScannedCount, summary.TotalPackageCount));
        var (readLines, readPackages) = await store.GetAsync("d1", TmpOrigin.System);
        Assert.Equal((1, 2, true), (readLines.Count, readPackages.Count, readPackages[0].OkutulduMu));
        Assert.True(await store.DeleteAsync("d1", TmpOrigin.System));
        // After the store's delete, a direct delete of the same draft fails because it is already
        // gone.
        Assert.False((await sp.GetRequiredService<ITmpLoadingData>().DeleteAsync("d1")).Ok);
    }

    [Fact]
    public async Task BranchData_OnSqlite() => await CheckBranchesAsync(OnFreshSqlite());

    [Fact]
    public async Task SettingsData_OnSqlite() => await CheckSettingsAsync(OnFreshSqlite());

    [Fact]
    public async Task DraftCarts_OnSqlite_StayInTheOneDatabase()
    {
        var sp = OnFreshSqlite();
        // On SQLite the system store is the same database as the device store.
        Assert.True(sp.GetRequiredService<TmpLoadingStore>().SystemIsLocal);
        await CheckDraftCartsAsync(sp);
    }

    [Fact]
    public async Task NewDataLiteSql_OnMariaDb_AndADraftFallsBackToTheDeviceWhenTheServerIsDown()
    {
        var cs = FreshMariaDb();
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(Config("MySql", cs), Directory.CreateTempSubdirectory("evtavex-prov-").FullName));
        // The tenant scope lasts until the test ends.
        using var tenant = DataLite.BeginTenantScope("t1");
        var sp = Providers();
        await CheckBranchesAsync(sp);
        await CheckSettingsAsync(sp);
        await CheckDraftCartsAsync(sp);

        var store = sp.GetRequiredService<TmpLoadingStore>();
        var (lines, packages) = Draft("d2");
        // Nothing listens on port 1, so the server save fails and the store falls back to the
        // device, marking the draft Local.
        DataLite.ConnectionString = "Server=127.0.0.1;Port=1;Database=x;User ID=x;Password=x;";
        try
        {
            var offline = await store.SaveAsync(lines, packages);
            Assert.True(offline.FellBackToLocal);
            Assert.Equal(TmpOrigin.Local, Assert.Single(await store.ListAsync(Co)).Origin);
        }
        finally { DataLite.ConnectionString = cs; }

        // Promoting moves the device draft to the system store; the single list entry shows it was
        // moved, not copied.
        Assert.Equal(TmpOrigin.System, (await store.PromoteToSystemAsync("d2")).Origin);
        Assert.Equal(TmpOrigin.System, Assert.Single(await store.ListAsync(Co)).Origin);
    }

    [Fact]
    public async Task Router_WithUseApi_SendsTheCallToTheApiClass_WhichReadsTheEnvelope()
    {
        var api = new FakeDataApi();
        var sp = Providers(api);
        // API mode routes providers to the API classes, and CompanyResolver supplies the company,
        // so the "ignored" argument never reaches the request.
        DataProviderMode.UseApi = true;
        DataApiHttp.CompanyResolver = () => "c 1";
        try
        {
            // Replies are wrapped in an envelope of data and error.
            api.Reply = _ => Json("""{"data":{"total":7,"items":[{"orderNo":"S/1","lineCount":2}]},"error":null}""");
            var (items, total) = await sp.GetRequiredService<IOrderData>().GetOrderHeadersAsync("ignored", 2, 10, "S/1");
            // The query string is escaped: the space becomes %20 and the slash %2F.
            Assert.Equal("GET /api/data/order-headers?companyId=c%201&page=2&pageSize=10&orderNo=S%2F1", Assert.Single(api.Requests));
            Assert.Equal((7, "S/1", 2), (total, Assert.Single(items).OrderNo, items[0].LineCount));

            // An unreadable reply is a failed look-up (-1), not "nothing loaded".
            api.Reply = _ => new HttpResponseMessage(HttpStatusCode.BadGateway) { Content = new StringContent("<html>") };
            // A 502 with an HTML body yields -1 from both look-ups.
            Assert.Equal(-1, await sp.GetRequiredService<IBarcodeData>().GetYuklenenPaketMiktarAsync("S1", 1));
            Assert.Equal(-1, await sp.GetRequiredService<ILoadingData>().CheckIfYuklemeExists("SI1"));
        }
        finally
        {
            DataProviderMode.UseApi = false;
            DataApiHttp.CompanyResolver = null;
        }
    }

    [Fact]
    public async Task ApiWrites_GiveOfflineRateLimitedAndTheServersCode()
    {
        var api = new FakeDataApi();
        // The API classes are built directly around the fake, without the router or DI.
        var orders = new ApiOrderData(api);
        var barcodes = new ApiBarcodeData(api);

        // A thrown HttpRequestException comes back as OFFLINE from both writes instead of
        // escaping.
        api.Reply = _ => throw new HttpRequestException("no route to host");
        Assert.Equal("OFFLINE", (await barcodes.RemoveBarcodeAsync("S1", 1, 1, 2)).Code);
        Assert.Equal("OFFLINE", (await orders.UpdatePackageAmountAsync("S1", 1, 2)).Code);

        // 429 maps to RATE_LIMITED.
        api.Reply = _ => new HttpResponseMessage(HttpStatusCode.TooManyRequests);
        Assert.Equal("RATE_LIMITED", (await orders.SetOrderProducedAsync("S1", 1)).Code);

        // On a 403 carrying an error envelope, the error string becomes the code.
        api.Reply = _ => Json("""{"data":null,"error":"LICENSE_READONLY"}""", HttpStatusCode.Forbidden);
        Assert.Equal("LICENSE_READONLY", (await barcodes.SaveBarcodeAsync(new Barcode { BarcodeNumber = "B1" })).Code);
        // The request body is serialised with camelCase property names.
        Assert.StartsWith("POST /api/data/barcode {\"barcodeNumber\":\"B1\"", api.Requests[^1]);

        // An envelope with ok true gives a successful result.
        api.Reply = _ => Json("""{"data":{"ok":true}}""");
        Assert.True((await orders.SetOrderProducedAsync("S1", 1)).Ok);
    }
}
