/*
 * Exercises backup, archive-and-reset, data export and database transfer against a real local
 * SQLite data folder and a test MariaDB server. LocalDataAsync seeds each test with one product
 * and its photo, one customer, one order line and one shipment order line. Page tests then sign in
 * an administrator and click through Yedekleme or VeritabaniAktarim. Transfer tests call
 * MigrationEngine with a source, a target and a connection string, then compare the copy table by
 * table or switch the app onto it. All MariaDB tests in a process share one database named from
 * the process id, and Dispose drops it after each test.
 */
using System.IO.Compression;
using Alsanex.Storage;
using Alsanex.Storage.MySql;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Services.Migration;
using Microsoft.Data.Sqlite;
using AngleSharp.Dom;
using Bunit;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Pages.Ayarlar;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using SkiaSharp;

namespace EvtaVex.Tests;

/// <summary>Backups, archive and reset, the business-data zip, and transfers to MariaDB.</summary>
[Collection("DataLite")]
public class BackupTransferTests : IDisposable
{
    /// <summary>
    /// Every seeded row and the uploaded photo belong to this company id.
    /// </summary>
    private const string Company = "c1";

    /// <summary>The app started on a fresh data folder, with a product and its photo, a customer and a shipment order.</summary>
    private static async Task<(BunitContext App, string Folder, IObjectStore Store)> LocalDataAsync()
    {
        // TestHost.Start gives a fresh data folder; the folder returned is taken from the first
        // local SQLite path DatabaseConfig points at after the start.
        var app = TestHost.NewContext(TestHost.Start());
        var folder = Path.GetDirectoryName(DatabaseConfig.LocalSqliteFilePaths[0])!;
        // Seeding order follows the references: the product exists before its photo and the order
        // line, and the shipment line names order line S1/1 for customer C1.
        Assert.True((await DataLite.SaveProductAsync(new StockCard { StokKodu = "P1", StokAdi = "Masa", Birim = "Adet", UrunPaketAdedi = 1, CompanyId = Company })).ok);
        await AddPhotoAsync(app, "P1", SKColors.Red);
        Assert.True((await DataLite.SaveCustomerMasterAsync(new Customer { CariKodu = "C1", CariIsim = "Alıcı", CompanyId = Company })).Success);
        await DataLite.SaveCustomerOrdersBulkAsync(new List<CustomerOrder>
        {
            new() { SiparisNumarasi = "S1", SiparisSira = 1, CariKodu = "C1", StokKodu = "P1", Miktar = 2, Birim = "Adet", UrunPaketAdedi = 1, CompanyId = Company },
        });
        // Shipping 2 of the 2 ordered units leaves one shipment order line for the backup, export
        // and transfer tests to carry.
        Assert.True(await DataLite.SaveCekiListAsync(new()
        {
            new() { SiparisNumarasi = "S1", SiparisSira = 1, CariKodu = "C1", StokKodu = "P1", Birim = "Adet", UrunPaketAdedi = 1, SevkEmriMiktar = 2, CompanyId = Company },
        }));
        return (app, folder, app.Services.GetRequiredService<IObjectStore>());
    }

    /// <summary>A product photo uploaded as the photo page does, through the registered file service.</summary>
    private static async Task AddPhotoAsync(BunitContext app, string productCode, SKColor color)
    {
        // An 8x8 bitmap filled with one colour and encoded as JPEG at quality 90 gives real image
        // bytes; the colour only keeps photos of different products apart.
        using var bitmap = new SKBitmap(8, 8);
        bitmap.Erase(color);
        using var jpeg = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90);
        // Uploading through IFileService with the stock-image target stores the photo the way the
        // app does, in the object store that transfers later count.
        var r = await app.Services.GetRequiredService<IFileService>().UploadAsync(new MemoryStream(jpeg.ToArray()), "photo.jpg", "image/jpeg",
            "product-photo", Company, "u1", FileTarget.ForStockImage(productCode));
        Assert.True(r.Success, r.Error);
    }

    /// <summary>
    /// Throws unless exactly one customer of the company has the code.
    /// </summary>
    private static async Task<string> CustomerNameAsync(string code) =>
        (await DataLite.GetCustomerMastersAsync(Company)).Single(c => c.CariKodu == code).CariIsim;

    /// <summary>The company administrator, created and signed in through the app's auth services.</summary>
    private static async Task SignInAdminAsync(BunitContext app)
    {
        const string password = "Backup#2024";
        // Bootstrap must succeed on the fresh data; its LoginResult is then handed to the state
        // provider so pages render as this signed-in administrator.
        var login = await app.Services.GetRequiredService<IAuthService>().BootstrapAdminAsync(new BootstrapAdminRequest
        {
            Email = "ada@example.com", FirstName = "Ada", LastName = "Lovelace", CompanyName = "Engine", Password = password, ConfirmPassword = password
        });
        Assert.True(login.Success, login.Error);
        await app.Services.GetRequiredService<AppAuthStateProvider>().LoginAsync(login);
    }

    /// <summary>
    /// Takes the first button whose text contains the given text, and throws if there is none.
    /// </summary>
    private static IElement Button<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.FindAll("button").First(b => b.TextContent.Contains(text));

    /// <summary>Clicks a button whose handler asks for a typed confirmation, and confirms.</summary>
    private static async Task ClickAndConfirmAsync(BunitContext app, IElement button)
    {
        // The click is started but not awaited, because its handler waits for a confirmation;
        // answering it through NotificationService lets the handler go on, and only then is the
        // click awaited.
        var click = button.ClickAsync(new MouseEventArgs());
        app.Services.GetRequiredService<NotificationService>().RespondToConfirmation(true);
        await click;
    }

    [Fact]
    public async Task BackupNow_IsListed_AndContinuingWithItBringsTheDataBack()
    {
        var (app, _, _) = await LocalDataAsync();
        await using var _app = app;
        await SignInAdminAsync(app);
        var page = app.Render<Yedekleme>();
        var notify = app.Services.GetRequiredService<NotificationService>();

        // "Backup Now" takes one backup and reports through NotificationService.
        await Button(page, "Backup Now").ClickAsync(new MouseEventArgs());
        Assert.Equal("Backup successful.", notify.SuccessMessage);
        // A backup the scheduler took (prefix "sevkiyat") is listed as well.
        Assert.True(await app.Services.GetRequiredService<BackupService>().CreateBackupAsync("sevkiyat"));
        // The third tab lists backups: the page's backup and the one taken with the "sevkiyat"
        // prefix make two rows.
        await page.FindAll("button.nav-link")[2].ClickAsync(new MouseEventArgs());
        Assert.Equal(2, page.FindAll("tbody tr").Count);

        // The customer is renamed after both backups, so continuing with a backup must bring the
        // old name back.
        Assert.True((await DataLite.SaveCustomerMasterAsync(new Customer { CariKodu = "C1", CariIsim = "Değişti", CompanyId = Company })).Success);
        // Picks the single row whose text contains "shipment_", continues with it after
        // confirming, and expects the old name and a navigation to the root.
        var row = page.FindAll("tbody tr").Single(r => r.TextContent.Contains("shipment_"));
        await ClickAndConfirmAsync(app, row.QuerySelectorAll("button").First(b => b.TextContent.Contains("Continue with this database")));
        Assert.Equal("Alıcı", await CustomerNameAsync("C1"));
        Assert.Equal("http://localhost/", app.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task ArchiveAndReset_KeepsTheDataInTheArchiveAndEmptiesTheDatabase()
    {
        var (app, _, _) = await LocalDataAsync();
        await using var _app = app;
        await SignInAdminAsync(app);
        var page = app.Render<Yedekleme>();

        // The second tab holds the archive action; "Archive and Reset" shows the confirm button
        // that is then clicked and confirmed.
        await page.FindAll("button.nav-link")[1].ClickAsync(new MouseEventArgs());
        await Button(page, "Archive and Reset").ClickAsync(new MouseEventArgs());
        await ClickAndConfirmAsync(app, Button(page, "Confirm and Archive"));

        Assert.Empty(await DataLite.GetCustomerMastersAsync(Company));
        // After the reset the company's customers are gone and the page lists a single archive.
        Assert.Single(page.FindAll(".list-group-item"));
        var archive = Assert.Single(await app.Services.GetRequiredService<IBackupService>().GetArchivesAsync());
        // Restoring that archive brings the customer back, so the reset kept the data in the
        // archive.
        Assert.True(await app.Services.GetRequiredService<IBackupService>().RestoreAndSwitchAsync(archive.FilePath));
        Assert.Equal("Alıcı", await CustomerNameAsync("C1"));
    }

    [Fact]
    public async Task ExportData_DownloadsEveryTable_AsCsvAndAsJson()
    {
        var (app, _, _) = await LocalDataAsync();
        await using var _app = app;
        await SignInAdminAsync(app);
        var page = app.Render<VeritabaniAktarim>();

        // Runs the export once per format, choosing the format through its radio input first.
        foreach (var (radio, ext) in new[] { ("#expfmtCsv", ".csv"), ("#expfmtJson", ".json") })
        {
            await page.Find(radio).ChangeAsync(new ChangeEventArgs());
            await Button(page, "Export Data").ClickAsync(new MouseEventArgs());
            // The export reaches the browser through JS interop; the zip bytes are the second
            // argument of the last downloadFileFromBytes call.
            var zip = (byte[])app.JSInterop.Invocations["downloadFileFromBytes"].Last().Arguments[1]!;
            using var archive = new ZipArchive(new MemoryStream(zip));
            // The zip must hold exactly one entry per MigrationCatalog table, named table name
            // plus extension; both lists are sorted before comparing.
            Assert.Equal(MigrationCatalog.Tables.Select(t => t.Name + ext).Order(), archive.Entries.Select(e => e.FullName).Order());
            using var customers = new StreamReader(archive.GetEntry("Customers" + ext)!.Open());
            Assert.Contains("Alıcı", await customers.ReadToEndAsync());
        }
    }

    // ── transfer to MariaDB ────────────────────────────────────────────────

    /// <summary>evtavex_i13 with the process id: other checkouts may run these tests on the same server at once.</summary>
    private static readonly string Database = $"evtavex_i13_{Environment.ProcessId}";

    /// <summary>
    /// Drops and recreates the shared database, then returns the TestSettings.MySql connection
    /// string pointed at it.
    /// </summary>
    private static string FreshMariaDb()
    {
        MySqlExec($"DROP DATABASE IF EXISTS {Database}; CREATE DATABASE {Database}");
        return new MySqlConnectionStringBuilder(TestSettings.MySql) { Database = Database }.ConnectionString;
    }

    /// <summary>
    /// Each call opens its own connection on the TestSettings.MySql string and runs the SQL, which
    /// may hold several statements, without reading results.
    /// </summary>
    private static void MySqlExec(string sql)
    {
        using var conn = new MySqlConnection(TestSettings.MySql);
        conn.Open();
        new MySqlCommand(sql, conn).ExecuteNonQuery();
    }

    /// <summary>
    /// IF EXISTS lets this run after tests that never created the database.
    /// </summary>
    public void Dispose() => MySqlExec($"DROP DATABASE IF EXISTS {Database}");

    /// <summary>Every row of the table, as text, in key order, columns by name; MySQL's tenant_id left out.</summary>
    private static List<string> Rows(System.Data.Common.DbConnection conn, TableSpec spec)
    {
        using var cmd = conn.CreateCommand();
        // Rows come back in primary key order, so local and remote lists compare position by
        // position.
        cmd.CommandText = $"SELECT * FROM {spec.Name} ORDER BY {string.Join(",", spec.Pk)}";
        using var r = cmd.ExecuteReader();
        var rows = new List<string>();
        while (r.Read())
            rows.Add(MigrationKey.Of(Enumerable.Range(0, r.FieldCount).Where(i => r.GetName(i) != "tenant_id").OrderBy(r.GetName, StringComparer.Ordinal)
                .Select(i => r.IsDBNull(i) ? null : r.GetValue(i) is bool b ? (b ? 1 : 0) : r.GetValue(i)).ToArray()));
        return rows;
    }

    private static void AssertSameRows(string localFolder, string mysqlCs)
    {
        // The local side is whatever SQLite connection DatabaseConfig holds now; every catalog
        // table must match row for row.
        using var local = new SqliteConnection(DatabaseConfig.LocalSqliteConnectionString);
        using var remote = new MySqlConnection(mysqlCs);
        local.Open();
        remote.Open();
        foreach (var spec in MigrationCatalog.Tables)
            Assert.Equal(Rows(local, spec), Rows(remote, spec));
    }

    /// <summary>
    /// The source reads the local data through the given object store, and the target writes to
    /// MySQL with its own object store over the same connection string; the incremental flag is
    /// passed last.
    /// </summary>
    private static Task<MigrationResult> TransferAsync(IObjectStore store, string cs, bool incremental = false) =>
        new MigrationEngine().RunAsync(new DataLiteMigrationSource(store), new MySqlMigrationTarget(new MySqlObjectStore(() => cs)), cs, null, default, incremental);

    [Fact]
    public async Task FullTransfer_CopiesRowsAndPhotos_AndTheAppRunsOnTheCopy()
    {
        var (app, folder, store) = await LocalDataAsync();
        using var _app = app;
        var cs = FreshMariaDb();

        var res = await TransferAsync(store, cs);
        Assert.True(res.Ok, res.Error);
        // The object sync summary is compared as a whole record for the single seeded photo, and
        // every table must then match.
        Assert.Equal(new ObjectSyncSummary(true, 1, 1, 0, 0), res.Objects);
        AssertSameRows(folder, cs);

        // What the page does next: switch the app to the customer's database.
        DatabaseConfig.SetCustomConnection(DatabaseConfig.CustomProviderMySql, cs);
        Assert.Equal("SUCCESS", DatabaseConfig.ApplyDbMode("custom"));
        Assert.Equal("Alıcı", await CustomerNameAsync("C1"));
        // The photo now comes from the customer's database (file_blobs).
        var photo = await app.Services.GetRequiredService<IFileService>().OpenReadAsync((await DataLite.GetProductsAsync(Company)).Single().ImagePath);
        Assert.NotNull(photo);
    }

    [Fact]
    public async Task IncrementalTransfer_BringsOnlyTheChange_AndKeepsTheTargetsOwnRows()
    {
        var (app, folder, store) = await LocalDataAsync();
        using var _app = app;
        var cs = FreshMariaDb();
        // A full transfer first, so the incremental run has a copy to update.
        Assert.True((await TransferAsync(store, cs)).Ok);
        // A customer written only to the target, which the incremental run must keep.
        using (var conn = new MySqlConnection(cs))
        {
            conn.Open();
            using var cmd = new MySqlCommand("INSERT INTO Customers (customer_code, customer_name, company_id) VALUES (@c, @n, @co)", conn);
            cmd.Parameters.AddWithValue("@c", "C9");
            cmd.Parameters.AddWithValue("@n", "Yalnız hedefte");
            cmd.Parameters.AddWithValue("@co", Company);
            cmd.ExecuteNonQuery();
        }
        // Local changes for the incremental run: C1 renamed and a second product, P2, added with
        // its own photo.
        Assert.True((await DataLite.SaveCustomerMasterAsync(new Customer { CariKodu = "C1", CariIsim = "Yeni ad", CompanyId = Company })).Success);
        Assert.True((await DataLite.SaveProductAsync(new StockCard { StokKodu = "P2", StokAdi = "Sandalye", Birim = "Adet", UrunPaketAdedi = 1, CompanyId = Company })).ok);
        await AddPhotoAsync(app, "P2", SKColors.Blue);

        var res = await TransferAsync(store, cs, incremental: true);
        Assert.True(res.Ok, res.Error);
        // With two photos now, the summary must differ from the full transfer's.
        Assert.Equal(new ObjectSyncSummary(true, 2, 1, 1, 0), res.Objects);
        // Overwrites are reported per table; ShipmentOrderLines must show 0 updated and 1
        // refreshed.
        var shipments = Assert.Single(res.Overwrites!, o => o.Table == "ShipmentOrderLines");
        Assert.Equal((0, 1), (shipments.Updated, shipments.Refreshed));

        DatabaseConfig.SetCustomConnection(DatabaseConfig.CustomProviderMySql, cs);
        Assert.Equal("SUCCESS", DatabaseConfig.ApplyDbMode("custom"));
        // Both C1 and the target-only C9 remain, and C1 carries the new name.
        Assert.Equal(new[] { "C1", "C9" }, (await DataLite.GetCustomerMastersAsync(Company)).Select(c => c.CariKodu).Order());
        Assert.Equal("Yeni ad", await CustomerNameAsync("C1"));
        Assert.Equal(2, (await DataLite.GetProductsAsync(Company)).Count);
    }

    [Fact]
    public async Task EmptySource_IsRefusedBeforeTheTargetIsCleared()
    {
        var (app, _, store) = await LocalDataAsync();
        using var _app = app;
        var cs = FreshMariaDb();
        Assert.True((await TransferAsync(store, cs)).Ok);

        // Starting TestHost again moves the app to a fresh, empty data folder, so the same
        // transfer now has nothing to copy.
        TestHost.Start();
        var res = await TransferAsync(store, cs);

        Assert.False(res.Ok);
        using var conn = new MySqlConnection(cs);
        conn.Open();
        // The refused run left the target untouched: the one customer from the first transfer
        // remains (COUNT(*) comes back as a long).
        Assert.Equal(1L, new MySqlCommand("SELECT COUNT(*) FROM Customers", conn).ExecuteScalar());
    }

    [Fact]
    public async Task IncrementalTransferIntoALocalDatabase_TakesTheSettingsRowUnderTheTargetCompany()
    {
        // The first seeded database is the source; its connection string is captured before the
        // second LocalDataAsync moves DatabaseConfig to a new folder.
        var (from, _, store) = await LocalDataAsync();
        using var _from = from;
        await DataLite.UpdateCompanyLogoRefAsync(Company, "obj:logo");
        var fromCs = DatabaseConfig.LocalSqliteConnectionString;
        var (app, _, toStore) = await LocalDataAsync();
        using var _app = app;
        // The target company already has a logo reference, which the transfer must replace.
        await DataLite.UpdateCompanyLogoRefAsync("c2", "obj:old");
        // The target writes into the current local database under company c2, and the source reads
        // company c1 from the first file.
        var target = new SqliteMigrationTarget(toStore, "c2");

        var res = await new MigrationEngine().RunAsync(new SqliteFileMigrationSource(fromCs, store, Company), target,
            DatabaseConfig.LocalSqliteConnectionString, null, default, true);

        Assert.True(res.Ok, res.Error);
        // The settings row and the customers arrive under c2, and the old logo reference is
        // replaced.
        Assert.Equal("obj:logo", await DataLite.GetCompanyLogoRefAsync("c2"));
        Assert.Equal("Alıcı", (await DataLite.GetCustomerMastersAsync("c2")).Single().CariIsim);
    }

    [Fact]
    public void MsSqlSchema_BracketsBackQuotedNames_AndStoresBlobsAsVarbinary()
    {
        // The shared schema is translated for SQL Server: no backquotes may remain, names such as
        // type and language come out in brackets, and the blob column becomes VARBINARY(MAX) NOT
        // NULL.
        var tsql = string.Join("\n", MsSqlMigrationTarget.TranslateSchema(DataLite.SchemaSql));
        Assert.DoesNotContain("`", tsql);
        Assert.DoesNotContain("LONGBLOB", tsql);
        Assert.Contains("[type] ", tsql);
        Assert.Contains("[language] ", tsql);
        Assert.Matches(@"\bdata\s+VARBINARY\(MAX\)\s+NOT NULL", tsql);
    }

    [Fact]
    public async Task CloudTransfer_WithoutALinkedLicence_FailsCleanly()
    {
        var (app, _, store) = await LocalDataAsync();
        using var _app = app;
        var api = app.Services.GetRequiredService<IDataApiClient>();

        // The API target is given an empty connection string and no linked licence; the run must
        // come back not Ok with an error message.
        var res = await new MigrationEngine().RunAsync(new SqliteFileMigrationSource(DatabaseConfig.LocalSqliteConnectionString, store, Company),
            new ApiMigrationTarget(api), string.Empty, null, default, true);

        Assert.False(res.Ok);
        Assert.False(string.IsNullOrEmpty(res.Error));
    }

    [Fact]
    public async Task TransferPage_TestsTheConnection_AndWithoutTheAddOnOffersNoTransfer()
    {
        var (app, _, _) = await LocalDataAsync();
        await using var _app = app;
        await SignInAdminAsync(app);
        var page = app.Render<VeritabaniAktarim>();

        // Chooses MySQL, pastes a fresh database's connection string into the textarea and runs
        // the connection test.
        await Button(page, "MySQL").ClickAsync(new MouseEventArgs());
        await page.Find("textarea").ChangeAsync(new ChangeEventArgs { Value = FreshMariaDb() });
        await Button(page, "Test Connection").ClickAsync(new MouseEventArgs());

        page.WaitForAssertion(() => Assert.Contains("Connection OK.", page.Markup));
        // The connection works, yet without the Custom DB add-on the page shows no Transfer button
        // and offers the add-on.
        Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent.Trim() == "Transfer");
        Assert.Contains("Get the Custom DB add-on", page.Markup);
    }
}
