/*
 * Checks DataLite on both providers: schema creation and upgrade through DatabaseConfig, and one
 * business flow from order line to despatch note run on SQLite and on MariaDB. Each test calls
 * DatabaseConfig.Initialize with an in-memory configuration and a new temp folder, after which
 * DataLite works through static state. For that reason the collection defined here turns off
 * parallel runs, and the other test classes join it. The MariaDB tests drop and recreate the same
 * database, evtavex_i4, each time.
 */
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Model;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using MySqlConnector;

namespace EvtaVex.Tests;

/// <summary>DataLite keeps its provider and connection in statics: these tests run alone, one by one.</summary>
[CollectionDefinition("DataLite", DisableParallelization = true)]
public class DataLiteCollection { }

[Collection("DataLite")]
public class DataLayerTests
{
    private const string Company = "c1";

    /// <summary>
    /// Each call creates a new, uniquely named temp folder with the "evtavex-data-" prefix.
    /// </summary>
    private static string NewFolder() => Directory.CreateTempSubdirectory("evtavex-data-").FullName;

    /// <summary>
    /// Config() with no arguments leaves both keys null, which the tests here use for the local
    /// SQLite setup; "MySql" plus a connection string selects MariaDB.
    /// </summary>
    private static IConfiguration Config(string? provider = null, string? connectionString = null) =>
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Database:Provider"] = provider,
            ["Database:ConnectionString"] = connectionString,
        }).Build();

    /// <summary>A fresh, empty evtavex_i4 database on the test MariaDB.</summary>
    private static string FreshMariaDb()
    {
        // Connects with TestSettings.MySql as given to drop and recreate the database, then
        // returns the same settings with Database set to it.
        var b = new MySqlConnectionStringBuilder(TestSettings.MySql);
        using (var conn = new MySqlConnection(b.ConnectionString))
        {
            conn.Open();
            MySqlExec(conn, "DROP DATABASE IF EXISTS evtavex_i4; CREATE DATABASE evtavex_i4");
        }
        b.Database = "evtavex_i4";
        return b.ConnectionString;
    }

    private static void MySqlExec(MySqlConnection conn, string sql)
    {
        using var cmd = new MySqlCommand(sql, conn);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Reads table names from sqlite_master of the file at the given path.
    /// </summary>
    private static HashSet<string> SqliteTables(string file)
    {
        using var conn = new SqliteConnection($"Data Source={file}");
        conn.Open();
        using var cmd = new SqliteCommand("SELECT name FROM sqlite_master WHERE type='table'", conn);
        using var r = cmd.ExecuteReader();
        var names = new HashSet<string>();
        while (r.Read()) names.Add(r.GetString(0));
        return names;
    }

    /// <summary>
    /// Lists the columns of one table in the connection's current database, compared
    /// case-insensitively.
    /// </summary>
    private static HashSet<string> MySqlColumns(string cs, string table)
    {
        using var conn = new MySqlConnection(cs);
        conn.Open();
        using var cmd = new MySqlCommand("SELECT column_name FROM information_schema.columns WHERE table_schema=DATABASE() AND table_name=@t", conn);
        cmd.Parameters.AddWithValue("@t", table);
        using var r = cmd.ExecuteReader();
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        while (r.Read()) names.Add(r.GetString(0));
        return names;
    }

    [Fact]
    public void Initialize_CreatesBusinessAndAuthSchemas_OnSqliteAndMariaDb()
    {
        var local = NewFolder();
        // The local setup puts business tables (OrderLines, DespatchNotes) and auth tables
        // (AppUsers) together in sevkiyat.sqlite.
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(Config(), local));
        Assert.Superset(new HashSet<string> { "OrderLines", "Barcodes", "DespatchNotes", "AppUsers", "ExportAuditLog" },
            SqliteTables(Path.Combine(local, "sevkiyat.sqlite")));

        var cs = FreshMariaDb();
        var folder = NewFolder();
        // With MySql, the business schema goes to MariaDB at the expected version, while the auth
        // tables stay local in sevkiyat_auth.sqlite.
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(Config("MySql", cs), folder));
        Assert.Equal(DataLite.ExpectedSchemaVersion, DataLite.ReadSchemaVersion());
        Assert.Contains("photo_ref", MySqlColumns(cs, "TenantUsers"));
        Assert.Contains("obj_key", MySqlColumns(cs, "file_blobs"));
        Assert.Contains("AppUsers", SqliteTables(Path.Combine(folder, "sevkiyat_auth.sqlite")));
    }

    [Fact]
    public void ApplyDbModeCustom_UpgradesAnOlderSchemaAndCreatesTheAuthTables()
    {
        var cs = FreshMariaDb();
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(Config("MySql", cs), NewFolder()));
        // A version-1 database: the marker says 1 and a later column is missing.
        using (var conn = new MySqlConnection(cs))
        {
            conn.Open();
            // Makes it look like a version-1 database: the version marker is set to 1 and a column
            // added later is dropped.
            MySqlExec(conn, $"ALTER TABLE AppSettings DROP COLUMN company_logo_ref; UPDATE {DataLite.SchemaMarkerTable} SET version=1");
        }

        var folder = NewFolder();
        // The app is first set up locally and only then pointed at the older MariaDB database, as
        // custom mode would be.
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(Config(), folder));
        DatabaseConfig.SetCustomConnection(DatabaseConfig.CustomProviderMySql, cs);

        // Applying custom mode moves DataLite to MySQL, upgrades the marker to 2, adds the dropped
        // column back and creates the local auth file.
        Assert.Equal("SUCCESS", DatabaseConfig.ApplyDbMode("custom"));
        Assert.True(DataLite.IsMySQL);
        Assert.Equal(2, DataLite.ReadSchemaVersion());
        Assert.Contains("company_logo_ref", MySqlColumns(cs, "AppSettings"));
        Assert.Contains("AppUsers", SqliteTables(Path.Combine(folder, "sevkiyat_auth.sqlite")));
    }

    [Fact]
    public async Task BusinessFlow_OnSqlite()
    {
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(Config(), NewFolder()));
        await WalkThroughTheFlow();
    }

    [Fact]
    public async Task BusinessFlow_OnMariaDb()
    {
        Assert.Equal("SUCCESS", DatabaseConfig.Initialize(Config("MySql", FreshMariaDb()), NewFolder()));
        // MariaDB rows are written under tenant t1 for the whole flow; the scope ends when the
        // test ends.
        using var tenant = DataLite.BeginTenantScope("t1");
        await WalkThroughTheFlow();
    }

    /// <summary>
    /// Order line in, shipment order (with the over-shipment refusal), every package scanned,
    /// loading order, despatch note; each step's quantities read back.
    /// </summary>
    private static async Task WalkThroughTheFlow()
    {
        // The product comes in 2 packages per unit and has a net weight of 1.5.
        Assert.True((await DataLite.SaveProductAsync(new StockCard
        {
            StokKodu = "P1", StokAdi = "Masa", Model = "M-1", Width = 120, Length = 80, Height = 75,
            NetWeight = 1.5m, GrossWeight = 2m, CBM = 0.5m, Birim = "Adet", UrunPaketAdedi = 2, CompanyId = Company,
        })).ok);
        var saved = await DataLite.SaveCustomerOrdersBulkAsync(new List<CustomerOrder>
        {
            new() { SiparisNumarasi = "S1", SiparisSira = 1, CariKodu = "C1", StokKodu = "P1", Miktar = 3, Birim = "Adet", UrunPaketAdedi = 2, CompanyId = Company },
        });
        Assert.Equal((1, 0), (saved.Inserted, saved.Failed));
        // Open order lines of the company: page 1, 20 per page, no filters.
        Task<List<CustomerOrder>> OpenLines() => DataLite.GetNotShippedCustomersAsync(Company, 1, 20, "", "", "", "", null);
        // 3 units at 2 packages each give 6 packages on the open line.
        Assert.Equal(6, Assert.Single(await OpenLines()).ToplamPaketAdedi);

        SevkEmriDetay Pick(double qty) => new()
        {
            SiparisNumarasi = "S1", SiparisSira = 1, CariKodu = "C1", StokKodu = "P1", Birim = "Adet",
            UrunPaketAdedi = 2, SevkEmriMiktar = qty, CompanyId = Company,
        };
        // Shipping 2 of 3 is accepted; a second pick of 2 would make 4 against 3 ordered and is
        // refused with OVER_SHIPMENT, leaving the shipped quantity at 2.
        Assert.True(await DataLite.SaveCekiListAsync(new() { Pick(2) }));
        var refused = await Assert.ThrowsAsync<IntegrityViolationException>(() => DataLite.SaveCekiListAsync(new() { Pick(2) }));
        Assert.Equal("OVER_SHIPMENT", refused.Code);
        Assert.Equal(2, Assert.Single(await OpenLines()).SevkMiktar);
        var shipment = Assert.Single(await DataLite.GetNotShippedOrdersAsync(1, 20, "", "", ""));
        // The shipment order holds 2 units, and its net weight is 2 × 1.5 = 3.
        Assert.Equal((2d, 3d), (shipment.ToplamSevkMiktar, shipment.ToplamNetAgirlik));

        var lines = await DataLite.GetShipmentDetails(shipment.SevkEmriNo);
        var line = Assert.Single(lines);
        // The shipment line needs 2 units × 2 packages = 4 package barcodes.
        Assert.Equal(4, line.ToplamPaketAdedi);
        // One barcode for each unit and package, 4 in all, each carrying its unit and package
        // position.
        for (int unit = 1; unit <= 2; unit++)
            for (int pkg = 1; pkg <= 2; pkg++)
                Assert.True(await DataLite.SaveBarcodeAsync(new Barcode
                {
                    BarcodeNumber = $"S1 1 P1 MNL 2 2 {pkg} {unit}", SevkEmriNo = line.SevkEmriNo, SevkEmriSira = line.SevkEmriSira,
                    SiparisNumarasi = "S1", SiparisSira = 1, StokKodu = "P1", Miktar = 2, UrunPaketAdedi = 2,
                    UrunMiktarSirasi = unit, PaketSirasi = pkg,
                }));
        Assert.Equal(4, (await DataLite.GetExistingBarcodesForOrderLineAsync("S1", 1)).Count);

        // Saving the shipment uses up the scanned barcodes, so none remain for the order line.
        Assert.True(await DataLite.SaveShipmentAsync(lines, "u1"));
        Assert.Empty(await DataLite.GetExistingBarcodesForOrderLineAsync("S1", 1));
        var ordered = Assert.Single(await DataLite.GetCustomersAsync(Company, 1, 20, "S1", "", "", "", "", "", "", ""));
        // The order line now shows 2 shipped and 2 loaded, and the shipment order leaves the
        // not-shipped list.
        Assert.Equal((2d, 2d), (ordered.SevkMiktar, ordered.YuklenenMiktar));
        Assert.Empty(await DataLite.GetNotShippedOrdersAsync(1, 20, "", "", ""));
        // The loading order is found by order number; its line shows 2 loaded against 2 on the
        // shipment order.
        var loading = Assert.Single(await DataLite.GetYuklemeListesiAsync(1, 20, "", "", "", "", orderNo: "S1"));
        var loaded = Assert.Single(await DataLite.GetYuklemeEmriDetaylariAsync(loading));
        Assert.Equal((2d, 2d), (loaded.YuklenenMiktar, loaded.SevkEmriMiktar));
        var info = await DataLite.GetPackingListInfoAsync("S1", 1);
        // The packing list joins width, length and height as 120x80x75 cm.
        Assert.Equal(("M-1", "120x80x75 cm"), (info.Model, info.Size));

        // The loading order offers one despatchable line of 2 Adet.
        var despatchable = Assert.Single(await DataLite.GetDespatchableLinesAsync(Company, loading.YuklemeEmriNo));
        Assert.Equal((2d, "Adet"), (despatchable.Quantity, despatchable.Unit));
        var note = new DespatchNoteMaster { CustomerCode = "C1", CustomerName = "Müşteri", CompanyId = Company, DespatchDate = DateTime.Today };
        note.Lines.Add(despatchable);
        var (ok, error, despatchNo) = await DataLite.SaveDespatchNoteAsync(note, "u1");
        Assert.True(ok, error);
        // After the note is saved, the loading order has no despatchable lines left, so a line is
        // despatched only once.
        Assert.Empty(await DataLite.GetDespatchableLinesAsync(Company, loading.YuklemeEmriNo));
        var stored = await DataLite.GetDespatchNoteAsync(Company, despatchNo);
        var storedLine = Assert.Single(stored!.Lines);
        // The stored note keeps 2 Adet, with total net weight 2 × 1.5 = 3.
        Assert.Equal((2d, "Adet", 3d), (storedLine.Quantity, storedLine.Unit, stored.TotalNetWeight));
    }
}
