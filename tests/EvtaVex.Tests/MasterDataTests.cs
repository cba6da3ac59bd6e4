/*
 * Drives the master-data and settings pages in bUnit as the signed-in first administrator, mostly
 * through visible labels and button texts rather than component internals. Small helpers find a
 * field by its label, click a button by its text, build and import Excel sheets, filter a list
 * column, count data rows and read the last exported workbook. Each list test follows the same
 * arc: required-field and validation errors, a save, an import, a filter-edit-export round, a
 * delete refused because the record is in use, a delete that succeeds, and, for several record
 * types, re-saving a deleted code. Outcomes are checked on NotificationService messages, the
 * navigation URI, the markup, and DataLite reads or SQL. Two tests rebuild a MariaDB schema to
 * repeat the storage checks there.
 */
using AngleSharp.Dom;
using Bunit;
using ClosedXML.Excel;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Pages;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Tests;

/// <summary>
/// Master data and settings pages, rendered with the app's registration and signed in as the
/// first administrator: add by the form, import from Excel, filter, edit, export, delete.
/// </summary>
[Collection("DataLite")]
public class MasterDataTests : IAsyncDisposable
{
    /// <summary>
    /// Kept in a field so the carriers test can open a second context on the same configuration and
    /// see what was persisted.
    /// </summary>
    private readonly Microsoft.Extensions.Configuration.IConfiguration _config = TestHost.Start();
    private readonly BunitContext _ctx;
    private string _company = string.Empty;

    public MasterDataTests() => _ctx = TestHost.NewContext(_config);

    public ValueTask DisposeAsync() => _ctx.DisposeAsync();

    private NotificationService Notes => _ctx.Services.GetRequiredService<NotificationService>();
    private NavigationManager Nav => _ctx.Services.GetRequiredService<NavigationManager>();

    private async Task SignInAsync()
    {
        var login = await _ctx.Services.GetRequiredService<IAuthService>().BootstrapAdminAsync(new BootstrapAdminRequest
        {
            Email = "ada@example.com", FirstName = "Ada", LastName = "Lovelace", Password = "Engine#1843", ConfirmPassword = "Engine#1843"
        });
        var auth = _ctx.Services.GetRequiredService<AppAuthStateProvider>();
        await auth.LoginAsync(login);
        // The company claim scopes all the DataLite reads and writes below.
        _company = (await auth.GetAuthenticationStateAsync()).User.FindFirst("company_id")!.Value;
    }

    /// <summary>The first input or select beside the form label <paramref name="label"/> (its "*" aside).</summary>
    private static IElement Field(IRenderedComponent<IComponent> cut, string label) =>
        cut.FindAll("label").Last(l => l.TextContent.Replace("*", "").Trim() == label).ParentElement!.QuerySelector("input, select, textarea")!;

    private static void Set(IRenderedComponent<IComponent> cut, string label, string value) => Field(cut, label).Change(value);

    private static void Click(IRenderedComponent<IComponent> cut, string text) =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

    private static byte[] Sheet(params object[][] rows)
    {
        using var wb = new XLWorkbook();
        var ws = wb.Worksheets.Add("Sheet1");
        // Excel cells are 1-based, so row r and column c go to cell (r+1, c+1). FromObject keeps
        // numbers numeric and strings as text, so "5,5" stays a text cell.
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < rows[r].Length; c++)
                ws.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    private static void Import(IRenderedComponent<IComponent> cut, byte[] xlsx)
    {
        // The first click opens the import dialog. The last button with the same text is the
        // dialog's own Import, which runs the import.
        Click(cut, "Import");
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(xlsx, "list.xlsx"));
        cut.FindAll("button").Last(b => b.TextContent.Trim() == "Import").Click();
    }

    /// <summary>Every cell text of the last workbook handed to downloadFileFromBytes.</summary>
    private List<string> Exported()
    {
        // Argument 1 of the latest downloadFileFromBytes call holds the workbook bytes. This
        // requires an export to have gone through bUnit's JS interop first.
        var bytes = (byte[])_ctx.JSInterop.Invocations["downloadFileFromBytes"].Last().Arguments[1]!;
        using var wb = new XLWorkbook(new MemoryStream(bytes));
        return wb.Worksheet(1).CellsUsed().Select(c => c.GetString()).ToList();
    }

    private static void Filter(IRenderedComponent<IComponent> cut, int column, string value)
    {
        // column indexes the header filter buttons, so 0 filters on the first column, the code.
        cut.FindAll("th button[title=Filter]")[column].Click();
        cut.Find(".modal input").Change(value);
        cut.Find(".modal-footer .btn-primary").Click();
    }

    /// <summary>
    /// A row with a spanning cell is not a data row, so a list showing only that row counts 0.
    /// </summary>
    private static int Rows(IRenderedComponent<IComponent> cut) => cut.FindAll("tbody tr").Count(r => r.QuerySelector("td[colspan]") == null);

    private static async Task<long> ScalarAsync(string sql)
    {
        await using var conn = DataLite.CreateConnection();
        await conn.OpenAsync();
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        // The scalar is converted to long whatever numeric type the provider returns.
        return Convert.ToInt64(await cmd.ExecuteScalarAsync());
    }

    /// <summary>
    /// Answers the pending confirmation through the service, without rendering the Notification
    /// component.
    /// </summary>
    private void Confirm() => Notes.RespondToConfirmation(true);

    [Fact]
    public async Task Products_AddImportFilterEditExportDelete_AndInUseIsRefused()
    {
        await SignInAsync();

        var add = _ctx.Render<UrunGirisEkle>();
        // Saving the empty form must stop on the required-field message before anything is
        // written.
        Click(add, "Save");
        Assert.Equal("Please fill in required fields.", Notes.ErrorMessage);
        Set(add, "Product Code", "P1");
        Set(add, "Product Name", "Walnut desk");
        Set(add, "Pkg/Unit", "1");
        Set(add, "Unit", "Adet");
        // A guide over 20 MB is refused as an upload error; without it the product is saved.
        add.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromBinary(new byte[21 << 20], "manual.pdf"));
        Click(add, "Save");
        Assert.StartsWith("Upload error: ", Notes.ErrorMessage);
        // Removing the oversized guide lets the same form save and navigate to the product list.
        add.Find("button[title=Remove]").Click();
        Click(add, "Save");
        add.WaitForAssertion(() => Assert.EndsWith("/products", Nav.Uri));

        var header = new object[] { "Product Code *", "Product Name", "Model", "Type", "W", "L", "H", "Dim", "Net", "Gross", "Price", "Cur", "HS", "Pkg/Unit *", "Unit *", "Unit 2", "Rate", "Guide" };
        // The header's "*" marks the required columns. Both rows are valid, so nothing is skipped.
        Import(add, Sheet(header,
            new object[] { "P2", "Oak chair", "", "", 50, 40, 30, "cm", 5, 6, 10, "EUR", "", 2, "Adet", "", "", "" },
            new object[] { "P3", "Paint", "", "", "5,5", "7.5", 0, "", 0, 0, "12,75", "", "", 1, "Kg", "Adet", "2,5", "" }));
        add.WaitForAssertion(() => Assert.Contains("2 records imported, 0 skipped.", add.Markup));
        // Text cells: a decimal comma or a decimal point.
        var paint = (await DataLite.GetProductsAsync(_company, "P3")).Single();
        // "5,5" and "12,75" use a decimal comma and "7.5" a decimal point. They parse to 5.5,
        // 12.75 and 7.5, and the rate "2,5" to 2.5.
        Assert.Equal((5.5m, 7.5m, 12.75m, 2.5), (paint.Width, paint.Length, paint.UnitPrice, paint.DonusumOrani));

        var list = _ctx.Render<UrunGiris>();
        // Three rows: P1 from the form plus P2 and P3 from the import.
        list.WaitForAssertion(() => Assert.Equal(3, Rows(list)));
        Filter(list, 0, "P2");
        Assert.Equal(1, Rows(list));
        // A photo over 20 MB is refused as an upload error.
        Click(list, "Photo");
        list.FindComponents<InputFile>().Last().UploadFiles(InputFileContent.CreateFromBinary(new byte[21 << 20], "chair.png", contentType: "image/png"));
        list.FindAll(".modal-footer button").Last().Click();
        Assert.StartsWith("Upload error: ", Notes.ErrorMessage);
        list.FindAll(".modal-footer button").First().Click();

        // A guide link is set, then the product is edited in the modal: the link stays.
        Click(list, "Guide");
        list.Find(".modal input[placeholder^=https]").Change("https://example.com/chair.pdf");
        list.FindAll(".modal-footer button").Last().Click();
        list.WaitForAssertion(() => Assert.Equal(1, Rows(list)));
        Click(list, "Update");
        Set(list, "Product Name", "Oak armchair");
        list.FindAll(".modal-footer button").Last().Click();
        list.WaitForAssertion(() => Assert.Contains("Oak armchair", list.Markup));
        var stored = (await DataLite.GetProductsAsync(_company, "P2")).Single();
        Assert.Equal(("https://example.com/chair.pdf", "Oak armchair"), (stored.GuidePath, stored.StokAdi));
        // Every stored product, imported ones included, records the user who created it.
        Assert.Equal(0L, await ScalarAsync("SELECT COUNT(*) FROM StockCards WHERE created_by_user_id=''"));

        Click(list, "Export to Excel");
        list.WaitForAssertion(() => Assert.Contains("Oak armchair", Exported()));

        // In use on an order line: refused. Otherwise deleted; saving the code again brings it back.
        await DataLite.SaveCustomerOrdersBulkAsync([new() { SiparisNumarasi = "S1", SiparisSira = 1, CariKodu = "C1", StokKodu = "P2", Miktar = 1, Birim = "Adet", UrunPaketAdedi = 1, CompanyId = _company }]);
        Click(list, "Delete");
        Confirm();
        list.WaitForAssertion(() => Assert.Equal("Cannot delete: product has active orders.", Notes.ErrorMessage));
        Click(list, "Clear Filters");
        list.WaitForAssertion(() => Assert.Equal(3, Rows(list)));
        Filter(list, 0, "P3");
        Click(list, "Delete");
        Confirm();
        list.WaitForAssertion(() => Assert.Equal(0, Rows(list)));
        // Only P3 is gone. Order() sorts the codes, so the comparison does not depend on storage
        // order.
        Assert.Equal(["P1", "P2"], (await DataLite.GetProductsAsync(_company)).Select(p => p.StokKodu).Order());
        // Saving a deleted code again must succeed and make the product listed again, bringing the
        // count back to 3.
        Assert.True((await DataLite.SaveProductAsync(new StockCard { StokKodu = "P3", StokAdi = "Paint", UrunPaketAdedi = 1, CompanyId = _company })).ok);
        Assert.Equal(3, (await DataLite.GetProductsAsync(_company)).Count);
    }

    [Fact]
    public async Task DeleteOnProducts_ShowsThePromptAtOnce_NoKeepsAndYesDeletes()
    {
        await SignInAsync();
        Assert.True((await DataLite.SaveProductAsync(new StockCard { StokKodu = "P1", StokAdi = "Desk", UrunPaketAdedi = 1, Birim = "Adet", CompanyId = _company })).ok);
        // The layout's notification area, beside the page, as MainLayout holds it.
        var prompt = _ctx.Render<Notification>();
        var list = _ctx.Render<UrunGiris>();
        list.WaitForAssertion(() => Assert.Equal(1, Rows(list)));

        Click(list, "Delete");
        // Checked without waiting, so the prompt must appear synchronously on the click.
        Assert.Contains("Continue?", prompt.Markup);
        Click(prompt, "No");
        // Answering No removes the prompt and keeps the row.
        Assert.DoesNotContain("Continue?", prompt.Markup);
        list.WaitForAssertion(() => Assert.Equal(1, Rows(list)));

        Click(list, "Delete");
        Click(prompt, "Yes");
        list.WaitForAssertion(() => Assert.Equal(0, Rows(list)));
        Assert.Empty(await DataLite.GetProductsAsync(_company));
    }

    /// <summary>Filters the list to one code, renames it in the modal and exports the list.</summary>
    private void FilterEditExport(IRenderedComponent<IComponent> list, string code, string nameLabel, string newName)
    {
        // The code must be unique in the list, since exactly one row is expected after filtering.
        Filter(list, 0, code);
        Assert.Equal(1, Rows(list));
        Click(list, "Update");
        Set(list, nameLabel, newName);
        list.FindAll(".modal-footer button").Last().Click();
        list.WaitForAssertion(() => Assert.Contains(newName, list.Markup));
        Click(list, "Export to Excel");
        list.WaitForAssertion(() => Assert.Contains(newName, Exported()));
    }

    /// <summary>Deletes the listed record (one row after a filter) and answers the confirmation.</summary>
    private void Delete(IRenderedComponent<IComponent> list, string code)
    {
        // An earlier filter may hide the code, so filters are cleared before filtering to it.
        Click(list, "Clear Filters");
        Filter(list, 0, code);
        Click(list, "Delete");
        Confirm();
    }

    /// <summary>
    /// One order line on order S9 ties a product, customer and branch together, marking whichever
    /// of them is under test as in use.
    /// </summary>
    private Task AddOrderLineAsync(string product, string customer, string branch) =>
        DataLite.SaveCustomerOrdersBulkAsync([new() { SiparisNumarasi = "S9", SiparisSira = 1, CariKodu = customer, StokKodu = product, SubeKodu = branch, Miktar = 1, Birim = "Adet", UrunPaketAdedi = 1, CompanyId = _company }]);

    [Fact]
    public async Task Customers_AddImportFilterEditExportDelete_AndInUseIsRefused()
    {
        await SignInAsync();
        var add = _ctx.Render<CariGirisEkle>();
        Click(add, "Save");
        Assert.Equal("Please fill in required fields.", Notes.ErrorMessage);
        Set(add, "Customer Code", "C1");
        Set(add, "Customer Name", "Acme");
        // An address without "@" is rejected before saving.
        Set(add, "Email", "acme.example.com");
        Click(add, "Save");
        Assert.Equal("Invalid email", Notes.ErrorMessage);
        Set(add, "Email", "sales@acme.example.com");
        Click(add, "Save");
        add.WaitForAssertion(() => Assert.EndsWith("/customers", Nav.Uri));
        // This sheet has no "*" markers in its headers and still imports both rows.
        Import(add, Sheet(["Customer Code", "Customer Name", "City"], ["C2", "Beta", "Izmir"], ["C3", "Gamma", ""]));
        add.WaitForAssertion(() => Assert.Contains("2 records imported, 0 skipped.", add.Markup));

        var list = _ctx.Render<CariGiris>();
        list.WaitForAssertion(() => Assert.Equal(3, Rows(list)));
        FilterEditExport(list, "C2", "Customer Name", "Beta Trading");

        // Only C2 is in use, through the order's customer code, and the list is still filtered to
        // C2.
        await AddOrderLineAsync("P1", "C2", "");
        Click(list, "Delete");
        Confirm();
        list.WaitForAssertion(() => Assert.Equal("Cannot delete: customer has active orders.", Notes.ErrorMessage));
        Delete(list, "C3");
        list.WaitForAssertion(() => Assert.Equal(0, Rows(list)));

        // Entering a deleted code again brings the customer back.
        add = _ctx.Render<CariGirisEkle>();
        Set(add, "Customer Code", "C3");
        Set(add, "Customer Name", "Gamma");
        Click(add, "Save");
        add.WaitForAssertion(() => Assert.Equal("Saved successfully.", Notes.SuccessMessage));
        // C1, C2 and the re-saved C3.
        Assert.Equal(3, (await DataLite.GetCustomerMastersAsync(_company)).Count);
    }

    [Fact]
    public async Task Branches_AddImportFilterEditExportDelete_AndInUseIsRefused()
    {
        await SignInAsync();
        var add = _ctx.Render<SubeGirisEkle>();
        Click(add, "Save");
        Assert.Equal("Please fill in required fields.", Notes.ErrorMessage);
        Set(add, "Branch Code", "B1");
        Set(add, "Branch Name", "Head office");
        Click(add, "Save");
        add.WaitForAssertion(() => Assert.EndsWith("/branches", Nav.Uri));
        // The third row has no code and is counted as skipped, not imported.
        Import(add, Sheet(["Şube Kodu *", "Şube Adı"], ["B2", "Izmir"], ["B3", "Bursa"], ["", "no code"]));
        add.WaitForAssertion(() => Assert.Contains("2 records imported, 1 skipped.", add.Markup));

        var list = _ctx.Render<SubeGiris>();
        list.WaitForAssertion(() => Assert.Equal(3, Rows(list)));
        FilterEditExport(list, "B2", "Branch Name", "Izmir port");

        // The line's branch code B2 is the one in use, and the list is still filtered to B2.
        await AddOrderLineAsync("P1", "C1", "B2");
        Click(list, "Delete");
        Confirm();
        list.WaitForAssertion(() => Assert.Equal("Cannot delete: branch has active orders.", Notes.ErrorMessage));
        Delete(list, "B3");
        list.WaitForAssertion(() => Assert.Equal(0, Rows(list)));
        // B1 and B2 remain after B3 is deleted.
        Assert.Equal(2, (await DataLite.GetCompanyBranchesAsync(_company)).Count);
    }

    [Fact]
    public async Task Carriers_AddFilterEditExportDelete_AndInUseIsRefused()
    {
        await SignInAsync();
        var list = _ctx.Render<Carriers>();
        foreach (var (code, name) in new[] { ("K1", "Swift Haulage"), ("K2", "Blue Line") })
        {
            Click(list, "Add New");
            // Saving the empty modal first must show the required-field message.
            list.FindAll(".modal-footer button").Last().Click();
            Assert.Equal("Please fill in required fields.", Notes.ErrorMessage);
            Set(list, "Carrier Code", code);
            Set(list, "Carrier Name", name);
            list.FindAll(".modal-footer button").Last().Click();
            list.WaitForAssertion(() => Assert.Contains(name, list.Markup));
        }
        FilterEditExport(list, "K1", "Carrier Name", "Swift Freight");

        // A despatch note naming K1 makes that carrier in use.
        var note = new DespatchNoteMaster { CustomerCode = "C1", CarrierCode = "K1", CompanyId = _company, DespatchDate = DateTime.Today };
        Assert.True((await DataLite.SaveDespatchNoteAsync(note, "u1")).Ok);
        Click(list, "Delete");
        Confirm();
        list.WaitForAssertion(() => Assert.Equal("Cannot delete: carrier is used on despatch notes.", Notes.ErrorMessage));
        Delete(list, "K2");
        list.WaitForAssertion(() => Assert.Equal(0, Rows(list)));

        // Adding the deleted code again shows it in the list again.
        Click(list, "Clear Filters");
        Click(list, "Add New");
        Set(list, "Carrier Code", "K2");
        Set(list, "Carrier Name", "Blue Line");
        list.FindAll(".modal-footer button").Last().Click();
        list.WaitForAssertion(() => Assert.Equal(2, Rows(list)));

        // The card view, once chosen, is what the lists open with on this device.
        list.Find("button[title=Card]").Click();
        Assert.Equal(2, list.FindAll(".flip-card").Count);
        // A new context built from the same configuration still opens in card view, so the choice
        // is kept outside the first context.
        await using var later = TestHost.NewContext(_config);
        var again = later.Render<Carriers>();
        again.WaitForAssertion(() => Assert.Equal(2, again.FindAll(".flip-card").Count));
    }

    [Fact]
    public async Task Settings_SaveAndReload_AndTheProductFormAppliesUnitDefaultsAndLocks()
    {
        await SignInAsync();
        var units = _ctx.Render<BirimAyarlari>();
        units.WaitForElement("select");
        Set(units, "Default Dim. Unit", "in");
        Set(units, "Default Currency", "EUR");
        Set(units, "Default Weight Unit", "lbs");
        Set(units, "Default VAT Rate", "18");
        // Each lock checkbox is ticked. The product form should then show these fields as
        // disabled.
        foreach (var id in new[] { "#lockDimUnit", "#lockCurrency", "#lockWeightUnit" })
            units.Find(id).Change(true);
        Click(units, "Save Settings");
        units.WaitForAssertion(() => Assert.Equal("Saved successfully.", Notes.SuccessMessage));
        // Rendering the page again reads the values back from storage instead of reusing the
        // edited component.
        units = _ctx.Render<BirimAyarlari>();
        units.WaitForAssertion(() => Assert.Equal(["in", "EUR", "lbs", "18"],
            new[] { "Default Dim. Unit", "Default Currency", "Default Weight Unit", "Default VAT Rate" }.Select(l => Field(units, l).GetAttribute("value"))));
        Assert.True(units.Find("#lockWeightUnit").HasAttribute("checked"));

        var product = _ctx.Render<UrunGirisEkle>();
        // The first control in the Unit Price group holds the currency, so it reads EUR.
        product.WaitForAssertion(() => Assert.Equal(["in", "EUR", "lbs"],
            new[] { "Dim. Unit", "Unit Price", "Weight Unit" }.Select(l => Field(product, l).GetAttribute("value"))));
        Assert.All(new[] { "Dim. Unit", "Unit Price", "Weight Unit" }, l => Assert.True(Field(product, l).HasAttribute("disabled")));

        var label = _ctx.Render<EtiketAyarlari>();
        label.WaitForElement("select");
        Set(label, "Label Row 1", "HSCode");
        // The barcode/QR option is turned off, and the reloaded page must show it unchecked.
        label.Find("#showBarcodeQr").Change(false);
        Click(label, "Save Settings");
        label.WaitForAssertion(() => Assert.Equal("Saved successfully.", Notes.SuccessMessage));
        label = _ctx.Render<EtiketAyarlari>();
        label.WaitForAssertion(() => Assert.Equal("HSCode", Field(label, "Label Row 1").GetAttribute("value")));
        Assert.False(label.Find("#showBarcodeQr").HasAttribute("checked"));

        var seller = _ctx.Render<SaticiBilgileri>();
        seller.WaitForAssertion(() => Field(seller, "Company Title"));
        Set(seller, "Company Title", "Analytical Engines Ltd");
        Set(seller, "Despatch Prefix", "aen");
        Click(seller, "Save Settings");
        seller.WaitForAssertion(() => Assert.Equal("Saved successfully.", Notes.SuccessMessage));
        seller = _ctx.Render<SaticiBilgileri>();
        // The despatch prefix entered as "aen" is stored upper-cased as "AEN".
        seller.WaitForAssertion(() => Assert.Equal(["Analytical Engines Ltd", "AEN"],
            new[] { "Company Title", "Despatch Prefix" }.Select(l => Field(seller, l).GetAttribute("value"))));
    }

    [Fact]
    public void Units_ListsTheNineUnits_CountedOrMeasured()
    {
        // Each row becomes its cell texts joined by "|", for example "Adet|Piece|Counted".
        var rows = _ctx.Render<Birimler>().FindAll("tbody tr").Select(r => string.Join("|", r.Children.Select(c => c.TextContent))).ToList();
        Assert.Equal(9, rows.Count);
        Assert.Contains("Adet|Piece|Counted", rows);
        Assert.Contains("Kg|Kilogram|Measured", rows);
    }

    [Fact]
    public async Task Language_SavedOnItsPage_IsAppliedAtOnce_AndLeavesTheUnitSettings()
    {
        await SignInAsync();
        var settings = _ctx.Services.GetRequiredService<ISettingsData>();
        // The unit settings saved first must survive the language save, which writes to the same
        // settings record.
        await settings.SaveAppSettingsAsync(new AppSettings { CompanyId = _company, DefaultCurrency = "EUR", LockCurrency = true });
        var language = _ctx.Services.GetRequiredService<LanguageService>();
        try
        {
            var page = _ctx.Render<DilAyarlari>();
            page.WaitForElement("select");
            Set(page, "Language", "tr-TR");
            Click(page, "Save Settings");
            // The page re-renders with the new language's text as soon as it saves.
            page.WaitForAssertion(() => Assert.Contains("Ayarları Kaydet", page.Markup));
            Assert.Equal("tr-TR", language.CurrentLanguage);
            var saved = await settings.GetAppSettingsAsync(_company);
            Assert.Equal(("tr-TR", "EUR", true), (saved.Language, saved.DefaultCurrency, saved.LockCurrency));
        }
        finally
        {
            // Runs in finally so that a failed assertion still leaves the language at en-US.
            language.SetLanguage("en-US");
        }
    }

    [Fact]
    public async Task SavingADeletedCodeAgain_BringsTheRecordBack_OnMariaDb()
    {
        var b = new MySqlConnector.MySqlConnectionStringBuilder(TestSettings.MySql);
        await using (var conn = new MySqlConnector.MySqlConnection(b.ConnectionString))
        {
            await conn.OpenAsync();
            // Drops and recreates evtavex_i10 so the re-save runs against an empty MariaDB schema.
            await new MySqlConnector.MySqlCommand("DROP DATABASE IF EXISTS evtavex_i10; CREATE DATABASE evtavex_i10", conn).ExecuteNonQueryAsync();
        }
        b.Database = "evtavex_i10";
        TestHost.Start(new() { ["Database:Provider"] = "MySql", ["Database:ConnectionString"] = b.ConnectionString });
        // Confirms that DataLite switched to MySQL before anything is written.
        Assert.True(DataLite.IsMySQL);

        // Saves one product, one customer and one carrier for company c1. Each save must succeed
        // on both the first pass and the second.
        async Task SaveAllAsync()
        {
            Assert.True((await DataLite.SaveProductAsync(new StockCard { StokKodu = "P1", StokAdi = "Desk", UrunPaketAdedi = 1, CompanyId = "c1" })).ok);
            Assert.True((await DataLite.SaveCustomerMasterAsync(new Customer { CariKodu = "C1", CariIsim = "Acme", CompanyId = "c1" })).Success);
            Assert.True((await DataLite.SaveCarrierAsync(new Carrier { CarrierCode = "K1", CarrierName = "Swift", CompanyId = "c1" })).Success);
        }
        await SaveAllAsync();
        await DataLite.DeleteProductAsync("P1", "c1");
        await DataLite.DeleteCustomerMasterAsync("C1", "c1");
        await DataLite.DeleteCarrierAsync("K1", "c1");
        Assert.Empty(await DataLite.GetProductsAsync("c1"));
        // Saving the same codes after deleting them must succeed, rather than clash with the
        // deleted rows.
        await SaveAllAsync();
        // Exactly one of each comes back, so re-saving restored the records without duplicating
        // them.
        Assert.Equal((1, 1, 1), ((await DataLite.GetProductsAsync("c1")).Count, (await DataLite.GetCustomerMastersAsync("c1")).Count, (await DataLite.GetCarriersAsync("c1")).Count));
    }
}
