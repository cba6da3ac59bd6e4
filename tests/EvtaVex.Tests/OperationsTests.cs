/*
 * Drives the operations pages through bUnit on a fresh data store: each test signs in a
 * bootstrapped administrator, imports order lines from a generated Excel sheet on the add-orders
 * page, then works those lines through editing, shipment picking, label printing and package
 * scanning. Helpers build the sheet, seed the customer and products, and read back saved lines, so
 * each test checks both the rendered markup and what the data providers stored.
 * NotificationService carries confirmations and messages between page and test, and the scanning
 * tests need ShipAsync to have created a not-yet-shipped shipment order first.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Bunit;
using ClosedXML.Excel;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Pages;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Tests;

/// <summary>
/// The operations pages on a fresh data folder, signed in as the device's first administrator, with
/// order lines the tests import on /orders/add.
/// </summary>
[Collection("DataLite")]
public class OperationsTests : IAsyncLifetime
{
    private const string Company = "c1";
    /// <summary>
    /// One bUnit context per test-class instance, and xUnit makes a new instance for each test, so
    /// every test gets its own services; the DataLite collection keeps these tests from running
    /// alongside the other tests in that collection.
    /// </summary>
    private readonly BunitContext _ctx = TestHost.NewContext(TestHost.Start());

    /// <summary>
    /// The bootstrap must come first, because the login it returns is what signs the auth state
    /// provider in; pages rendered afterwards see an authenticated administrator of company c1.
    /// </summary>
    public async Task InitializeAsync()
    {
        var login = await Get<IAuthService>().BootstrapAdminAsync(new BootstrapAdminRequest
        {
            Email = "ada@example.com", FirstName = "Ada", LastName = "Lovelace", TenantId = Company,
            Password = "Engine#1843", ConfirmPassword = "Engine#1843",
        });
        await Get<AppAuthStateProvider>().LoginAsync(login);
    }

    public async Task DisposeAsync() => await _ctx.DisposeAsync();

    /// <summary>
    /// Resolves from the same container the rendered pages use, so the test reads and answers the
    /// very NotificationService and NavigationManager the pages talk to.
    /// </summary>
    private T Get<T>() where T : notnull => _ctx.Services.GetRequiredService<T>();

    /// <summary>Rows of customer C-1; P-1 is counted in pieces, K-1 weighed in kg with pieces as its second quantity.</summary>
    private static byte[] Sheet(params (string Order, int Line, string Product, double Qty, double Qty2, int PkgPerUnit)[] rows)
    {
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Orders");
        // Row 1 holds these headers and the data starts on row 2, so tuple index r lands on sheet
        // row r + 2.
        string[] head = { "Order No", "Order Line", "Customer Code", "Product Code", "Quantity", "Quantity 2", "Package Quantity" };
        for (int c = 0; c < head.Length; c++) ws.Cell(1, c + 1).Value = head[c];
        for (int r = 0; r < rows.Length; r++)
        {
            var (order, line, product, qty, qty2, pkg) = rows[r];
            ws.Cell(r + 2, 1).Value = order;
            if (line > 0) ws.Cell(r + 2, 2).Value = line;
            // Every row belongs to customer C-1, the one ImportAsync seeds before uploading.
            ws.Cell(r + 2, 3).Value = "C-1";
            ws.Cell(r + 2, 4).Value = product;
            ws.Cell(r + 2, 5).Value = qty;
            ws.Cell(r + 2, 6).Value = qty2;
            ws.Cell(r + 2, 7).Value = pkg;
        }
        // Saving into memory and taking ToArray gives the xlsx bytes that InputFileContent
        // uploads.
        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Uploading through the page's InputFile component runs its change handler as a browser file
    /// pick would.
    /// </summary>
    private static void Upload(IRenderedComponent<SiparisGirisEkle> page, byte[] sheet) =>
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(sheet, "orders.xlsx"));

    /// <summary>The customer and the products, then the rows imported and saved on /orders/add.</summary>
    private async Task ImportAsync(params (string Order, int Line, string Product, double Qty, double Qty2, int PkgPerUnit)[] rows)
    {
        // The customer and both products must exist before the upload, since the page refuses rows
        // whose product it does not know (the NOPE row in the first test).
        await Get<ICustomerData>().SaveCustomerMasterAsync(new Customer { CompanyId = Company, CariKodu = "C-1", CariIsim = "Çelik A.Ş." });
        await Get<IStockData>().SaveProductAsync(new StockCard { CompanyId = Company, StokKodu = "P-1", StokAdi = "Masa", Birim = "Adet" });
        await Get<IStockData>().SaveProductAsync(new StockCard { CompanyId = Company, StokKodu = "K-1", StokAdi = "Kum", Birim = "Kg", Birim2 = "Adet" });
        var page = _ctx.Render<SiparisGirisEkle>();
        Upload(page, Sheet(rows));
        // Waiting for one preview row per sheet row makes sure parsing has finished before Save is
        // clicked.
        page.WaitForAssertion(() => Assert.Equal(rows.Length, page.FindAll("#previewTable tbody tr").Count));
        page.Find("#saveOrders").Click();
        // Save only opens a confirmation; #confirmSave does the write, and the move to /orders is
        // the signal that saving finished.
        page.WaitForElement("#confirmSave").Click();
        page.WaitForAssertion(() => Assert.EndsWith("/orders", Get<NavigationManager>().Uri));
    }

    private Task<List<CustomerOrder>> LinesAsync(string order) => Get<IOrderData>().GetOrderLinesForOrderAsync(order, Company);

    [Fact]
    public async Task AddOrders_FromTheFormAndAnExcelSheet_CheckedNumberedAndSavedAfterConfirmation()
    {
        // One line entered on the form plus three sheet rows gives the four preview rows waited
        // for below.
        var page = _ctx.Render<SiparisGirisEkle>();
        // Customer, branch and product made on the page's own forms.
        page.Find("#pickCustomer").Click();
        page.Find("#newCari").Click();
        page.Find("#newCariKodu").Change("C-1");
        page.Find("#newCariIsim").Change("Çelik A.Ş.");
        page.Find("#saveNewCari").Click();
        page.Find("#pickBranch").Click();
        page.Find("#newSube").Click();
        page.Find("#newSubeKodu").Change("B-1");
        page.Find("#newSubeAdi").Change("Merkez");
        page.Find("#saveNewSube").Click();
        // The product code is typed first, so the New Product form opened next only needs the
        // name.
        page.Find("#productCode").Change("P-1");
        page.Find("button[title='New Product']").Click();
        page.Find("#newStokAdi").Change("Masa");
        page.Find("#saveNewProduct").Click();

        // No line number is entered, so the page numbers SO-1's line itself.
        page.Find("#orderNo").Change("SO-1");
        page.Find("#quantity").Change("3");
        page.Find("#addLine").Click();
        Upload(page, Sheet(("SO-2", 5, "P-1", 2.5, 0, 2), ("SO-2", 0, "P-1", 1, 0, 2), ("SO-2", 0, "NOPE", 1, 0, 2)));
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll("#previewTable tbody tr").Count));

        // The unknown product is refused before any confirmation; without it the lines are saved.
        page.Find("#saveOrders").Click();
        // The refusal is shown while no confirmation dialog exists yet, so nothing could have been
        // saved.
        Assert.Contains("NOPE", page.Find("#validationErrors").TextContent);
        Assert.Empty(page.FindAll("#saveConfirm"));
        // Preview row index 3 is the fourth row, the NOPE line; its first button drops it from the
        // preview.
        page.FindAll("#previewTable tbody tr")[3].QuerySelector("button")!.Click();
        page.Find("#saveOrders").Click();
        page.Find("#confirmSave").Click();
        page.WaitForAssertion(() => Assert.EndsWith("/orders", Get<NavigationManager>().Uri));

        var so1 = Assert.Single(await LinesAsync("SO-1"));
        // The form line is numbered 1, keeps the quantity 3, takes customer C-1 and branch B-1
        // from the pickers and gets 1 package per unit.
        Assert.Equal((1, "C-1", "B-1", 3.0, 1), (so1.SiparisSira, so1.CariKodu, so1.SubeKodu, so1.Miktar, so1.UrunPaketAdedi));
        Assert.Equal(new[] { (5, 2.5), (6, 1.0) }, (await LinesAsync("SO-2")).Select(l => (l.SiparisSira, l.Miktar)));
    }

    [Fact]
    public async Task EditAndDeleteAnOrderLine_AreRefusedOnceTheLineIsShipped()
    {
        // Three lines of 4, 2 and 1 pieces, each at two packages per unit.
        await ImportAsync(("SO-1", 1, "P-1", 4, 0, 2), ("SO-1", 2, "P-1", 2, 0, 2), ("SO-1", 3, "P-1", 1, 0, 2));
        var ship = await Get<IShipmentData>().SaveCekiListAsync(new List<SevkEmriDetay>
        {
            new() { SiparisNumarasi = "SO-1", SiparisSira = 2, CariKodu = "C-1", StokKodu = "P-1", SevkEmriMiktar = 2, UrunPaketAdedi = 2, CompanyId = Company },
        });
        Assert.True(ship.Ok);

        var page = _ctx.Render<SiparisGuncelle>();
        // The edit page shows the line number in column index 1, so rows are found by line rather
        // than by position, which shifts after a delete.
        IElement Row(int line) => page.FindAll("tbody tr").Single(r => r.Children[1].TextContent == line.ToString());
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count));

        Row(1).QuerySelector("button[title=Edit]")!.Click();
        page.Find(".modal input[type=number]").Input("6");
        page.Find(".modal-footer .btn-primary").Click();
        page.WaitForAssertion(() => Assert.Equal("6", Row(1).Children[6].TextContent));
        // Under a decimal-comma server culture the number input still gets the quantity with a dot.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
        try
        {
            Row(1).QuerySelector("button[title=Edit]")!.Click();
            page.Find(".modal input[type=number]").Input("6.5");
            Assert.Equal("6.5", page.Find(".modal input[type=number]").GetAttribute("value"));
            page.Find(".modal-footer .btn-secondary").Click();
        }
        finally { CultureInfo.CurrentCulture = culture; }

        Row(3).QuerySelector("button[title=Delete]")!.Click();
        Get<NotificationService>().RespondToConfirmation(true);
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));

        Row(2).QuerySelector("button[title=Edit]")!.Click();
        page.Find(".modal input[type=number]").Input("1");
        page.Find(".modal-footer .btn-primary").Click();
        page.WaitForAssertion(() => Assert.Contains("shipment", page.Find(".modal .alert-danger").TextContent));
        page.Find(".modal-footer .btn-secondary").Click();
        Row(2).QuerySelector("button[title=Delete]")!.Click();
        Get<NotificationService>().RespondToConfirmation(true);
        // The delete is refused the same way, but its message arrives through NotificationService
        // instead of the modal.
        page.WaitForAssertion(() => Assert.Contains("shipment", Get<NotificationService>().ErrorMessage));
        Assert.Equal(new[] { (1, 6.0), (2, 2.0) }, (await LinesAsync("SO-1")).Select(l => (l.SiparisSira, l.Miktar)));

        // /orders lists the order with its two lines left, 8 pieces in all.
        var headers = _ctx.Render<SiparisGiris>();
        headers.WaitForElement("tbody tr");
        var cells = headers.Find("tbody tr").Children.Select(td => td.TextContent.Trim()).ToList();
        // Cells 1, 5 and 6 give the order number, its line count and the total quantity, 6 + 2 =
        // 8.
        Assert.Equal(("SO-1", "2", "8"), (cells[1], cells[5], cells[6]));

        // Imported again under another customer, the order's unshipped line takes it and the shipped line keeps its own.
        var order = new CustomerOrder { SiparisNumarasi = "SO-1", SiparisSira = 1, CariKodu = "C-2", StokKodu = "P-1", Miktar = 6, Birim = "Adet", UrunPaketAdedi = 2, CompanyId = Company };
        Assert.Equal((0, 1, 0, 0), await Get<IOrderData>().SaveCustomerOrdersBulkAsync(new List<CustomerOrder> { order }));
        Assert.Equal(new[] { "C-2", "C-1" }, (await LinesAsync("SO-1")).Select(l => l.CariKodu));
    }

    [Fact]
    public async Task PickLinesIntoAShipmentOrder_MoreThanOrderedIsRefused()
    {
        // Lines of 4, 2 and 1 pieces, each at two packages per unit.
        await ImportAsync(("SO-1", 1, "P-1", 4, 0, 2), ("SO-1", 2, "P-1", 2, 0, 2), ("SO-1", 3, "P-1", 1, 0, 2));
        var page = _ctx.Render<CekiListesi>();
        // The picking page shows the line number in column index 2.
        IElement Row(int line) => page.FindAll("tbody tr").Single(r => r.Children[2].TextContent == line.ToString());
        var notes = Get<NotificationService>();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count));

        // Clears notifications first so the success message checked belongs to this add, then
        // answers the confirmation with yes.
        void Add(int line, string qty)
        {
            notes.Clear();
            Row(line).QuerySelector("input[type=number]")!.Change(qty);
            Row(line).QuerySelector("button.btn-warning")!.Click();
            notes.RespondToConfirmation(true);
            page.WaitForAssertion(() => Assert.Equal("Sales order added...", notes.SuccessMessage));
        }
        Row(1).QuerySelector("input[type=number]")!.Change("5");
        Row(1).QuerySelector("button.btn-warning")!.Click();
        page.WaitForAssertion(() => Assert.Contains("can not be greater", notes.ErrorMessage));
        Add(1, "3");
        Add(2, "2");
        // The main button and the two dialog confirmations save the picked lines as one shipment
        // order.
        page.Find("button.btn-primary.my-3").Click();
        page.Find(".custom-modal .modal-footer button.btn-success").Click();
        page.Find(".modal .modal-footer button.btn-primary").Click();
        page.WaitForAssertion(() => Assert.Equal("Shipment order saved successfully.", notes.SuccessMessage));

        // Exactly one not-shipped shipment order exists, totalling 3 + 2 = 5.
        var shipment = Assert.Single(await Get<IShipmentData>().GetNotShippedOrdersAsync(1, 10, "", "", ""));
        Assert.Equal(5, shipment.ToplamSevkMiktar);
        Assert.Equal(new[] { 3.0, 2.0, 0 }, (await LinesAsync("SO-1")).Select(l => l.SevkMiktar));

        // Line 2 is all shipped; of lines 1 and 3 only line 1 (marked produced on adding) is produced.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        page.FindAll("th").Single(th => th.TextContent.StartsWith("Is Produced?")).QuerySelector("button")!.Click();
        page.Find(".modal .btn-info").Click();
        page.FindAll(".dropdown-item").Single(b => b.TextContent == "Produced").Click();
        page.WaitForAssertion(() => Assert.Equal("1", page.Find("tbody tr").Children[2].TextContent));
        Assert.Single(page.FindAll("tbody tr"));
    }

    [Fact]
    public async Task PackagesPerUnitAndLabels_OnePdfPagePerPackage()
    {
        // One line of 3 pieces at 2 packages per unit.
        await ImportAsync(("SO-1", 1, "P-1", 3, 0, 2));
        var page = _ctx.Render<PrintLabel>();
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        var packages = page.Find("tbody input[type=number]");
        // Both input and change events are raised so the new value reaches the page whichever
        // event it binds.
        packages.Input("4");
        packages.Change("4");
        // ClickAsync awaits the save handler, so the stored package count of 4 can be read at
        // once.
        await page.Find("tbody button.btn-success").ClickAsync(new MouseEventArgs());
        Assert.Equal(4, Assert.Single(await LinesAsync("SO-1")).UrunPaketAdedi);

        page.Find("tbody button.btn-danger").Click();
        var src = page.WaitForElement("iframe").GetAttribute("src")!;
        // The PDF comes as a base64 data URI; after the prefix is cut off and the bytes decoded as
        // Latin-1, each byte maps to one character, so the PDF syntax can be searched by regex.
        var pdf = System.Text.Encoding.Latin1.GetString(Convert.FromBase64String(src["data:application/pdf;base64,".Length..]));
        // 3 units × 4 packages = 12 label pages; \b keeps /Pages objects from being counted.
        Assert.Equal(12, Regex.Matches(pdf, @"/Type\s*/Page\b").Count);
        // "Show Company Logo" is on by default: the app's logo.png (256 px) is drawn in the logo box.
        Assert.Matches(@"/Width\s*256\b", pdf);
    }

    /// <summary>SO-1: line 1 of 2 pieces (2 packages each), line 2 of 1.5 kg in 2 pieces (1 package each), in one shipment order.</summary>
    private async Task<string> ShipAsync()
    {
        await ImportAsync(("SO-1", 1, "P-1", 2, 0, 2), ("SO-1", 2, "K-1", 1.5, 2, 1));
        // Each stored line is shipped in full by copying its quantities, second quantity and
        // packages per unit.
        var ship = await Get<IShipmentData>().SaveCekiListAsync((await LinesAsync("SO-1")).Select(l => new SevkEmriDetay
        {
            SiparisNumarasi = l.SiparisNumarasi, SiparisSira = l.SiparisSira, CariKodu = l.CariKodu, StokKodu = l.StokKodu, Birim = l.Birim,
            SevkEmriMiktar = l.Miktar, SevkEmriMiktar2 = l.Miktar2, UrunPaketAdedi = l.UrunPaketAdedi, CompanyId = Company,
        }).ToList());
        Assert.True(ship.Ok);
        // The single not-shipped shipment order's number lets the scan tests check its loading
        // later.
        return Assert.Single(await Get<IShipmentData>().GetNotShippedOrdersAsync(1, 10, "", "", "")).SevkEmriNo;
    }

    /// <summary>The label texts PrintLabel prints for these lines: order, line, product, configuration, quantity, packages per unit, package, unit.</summary>
    private static IEnumerable<string> Labels() =>
        from u in new[] { 1, 2 } from p in new[] { 1, 2 } select $"SO-1 1 P-1 0 2 2 {p} {u}";

    /// <summary>Types a code into the scan field as a wedge scanner does, ending with Enter; the refusal, if any.</summary>
    private async Task<string?> ScanAsync(IRenderedComponent<Okutma> page, string code)
    {
        // Clearing first keeps an earlier refusal from being read as this scan's result.
        Get<NotificationService>().Clear();
        await page.Find("input[autocomplete=off]").InputAsync(new ChangeEventArgs { Value = code });
        await page.Find("input[autocomplete=off]").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" });
        // Null means the scan was accepted.
        return Get<NotificationService>().ErrorMessage;
    }

    [Fact]
    public async Task ScanEveryPackageByTypedBarcode_SavesTheLoadingOrder_AWrongBarcodeIsRefused()
    {
        var shipmentNo = await ShipAsync();
        var notes = Get<NotificationService>();
        var page = _ctx.Render<Okutma>();
        // WaitForAssertion retries the click until the Add button has rendered.
        page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent == "Add").Click());
        page.WaitForElement("input[autocomplete=off]");
        Assert.Empty(page.FindAll(".custom-modal-overlay"));

        // A well-formed label for package 9 of unit 9 is refused as not found, not as a format
        // error.
        Assert.Contains("couldn't be found", await ScanAsync(page, "SO-1 1 P-1 0 2 2 9 9"));
        Assert.Equal("Wrong barcode format.", await ScanAsync(page, "not a label"));
        // Line 2's labels carry the fractional quantity, printed in either culture.
        foreach (var label in Labels().Append("SO-1 2 K-1 0 1.5 1 1 1").Append(string.Format(CultureInfo.GetCultureInfo("tr-TR"), "SO-1 2 K-1 0 {0} 1 1 2", 1.5)))
            Assert.Null(await ScanAsync(page, label));

        // Once all six packages are scanned, saving records the loading: the shipment leaves the
        // not-shipped list and a loading exists for it.
        page.FindAll("button").Last(b => b.TextContent == "Save").Click();
        page.FindAll("button").Last(b => b.TextContent == "Yes").Click();
        page.WaitForAssertion(() => Assert.Equal("Shipment orders recorded successfully.", notes.SuccessMessage));
        Assert.Empty(await Get<IShipmentData>().GetNotShippedOrdersAsync(1, 10, "", "", ""));
        // Greater than 0 rules out both 0 (no loading) and -1 (failed look-up).
        Assert.True(await Get<ILoadingData>().CheckIfYuklemeExists(shipmentNo) > 0);
    }

    [Fact]
    public async Task DraftCart_SavedAndLoadedBack()
    {
        await ShipAsync();
        var notes = Get<NotificationService>();
        var page = _ctx.Render<Okutma>();
        page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent == "Add").Click());
        page.WaitForElement("input[autocomplete=off]");
        // One of the six packages is scanned and a note entered before saving as a draft.
        Assert.Null(await ScanAsync(page, Labels().First()));
        page.Find("textarea").Change("Gate 3");
        page.FindAll("button").First(b => b.TextContent.Contains("Save as draft")).Click();
        page.WaitForAssertion(() => Assert.Equal("Draft saved.", notes.SuccessMessage));

        // A new visit: the draft list is offered beside the lines being scanned.
        var again = _ctx.Render<Okutma>();
        // Rendering the page again plays a new visit with nothing carried over in the component.
        again.WaitForAssertion(() => again.FindAll("button").First(b => b.TextContent == "Add").Click());
        again.WaitForAssertion(() => again.FindAll("button").First(b => b.TextContent.Contains("Load drafts")).Click());
        // "1 / 6" is the draft's scanned count against its total packages.
        again.WaitForAssertion(() => Assert.Contains("1 / 6", again.Find(".card-body").TextContent));
        again.FindAll("button").First(b => b.TextContent == "Load").Click();
        again.WaitForAssertion(() => Assert.Equal("Draft loaded.", notes.SuccessMessage));
        // Loading the draft brings back its note as well as its scans.
        Assert.Equal("Gate 3", again.Find("textarea").GetAttribute("value"));
    }
}
