/*
 * Runs despatch notes, reports and the dashboard end to end through bUnit: each test first calls
 * FlowAsync, which writes its data through the app's data services and signs a user in. The test
 * then renders a page, clicks buttons found by their text and checks the markup, the files the
 * page sent through the downloadFileFromBytes JS call, and the export audit entries. The DataLite
 * collection keeps these tests from running in parallel with other classes in that collection.
 * Each test builds its own context and disposes it.
 */
using System.Xml.Linq;
using AngleSharp.Dom;
using Bunit;
using ClosedXML.Excel;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Pages;
using EvtaVex.Shared.Services;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Tests;

/// <summary>
/// Despatch notes, reports and the dashboard, rendered with the app's registration on data the
/// flow writes: two order lines, a shipment order for each, the first one scanned into a loading order.
/// </summary>
[Collection("DataLite")]
public class DocumentsTests : IAsyncDisposable
{
    private const string Company = "c1";
    private const string Password = "Engine#1843";
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own context from
    /// TestHost.
    /// </summary>
    private readonly BunitContext _ctx = TestHost.NewContext(TestHost.Start());
    /// <summary>
    /// FlowAsync sets this after signing in, and the tests pass it as the acting user to saves and
    /// deletes.
    /// </summary>
    private string _userId = string.Empty;

    public ValueTask DisposeAsync() => _ctx.DisposeAsync();

    /// <summary>
    /// Resolves from the context's container, the one the rendered pages draw on, so data written
    /// here is what they read.
    /// </summary>
    private T Get<T>() where T : notnull => _ctx.Services.GetRequiredService<T>();

    /// <summary>Signs the first administrator in and runs the flow; returns the loading order's number.</summary>
    private async Task<string> FlowAsync()
    {
        // Bootstraps the first administrator of company c1. Its login result is handed to the auth
        // state provider so that pages render as that user.
        var login = await Get<IAuthService>().BootstrapAdminAsync(new BootstrapAdminRequest
        {
            Email = "ada@example.com", FirstName = "Ada", LastName = "Lovelace", TenantId = Company,
            CompanyName = "Analytical Engines", Password = Password, ConfirmPassword = Password,
        });
        Assert.True(login.Success, login.Error);
        await Get<AppAuthStateProvider>().LoginAsync(login);
        // The null-forgiving operator relies on the login just above having set a current user.
        _userId = (await Get<AppAuthStateProvider>().GetCurrentUserIdAsync())!;

        // The product is packed two packages per unit (UrunPaketAdedi = 2). The four barcodes
        // below and the HS code and sizes checked in the loading documents depend on it.
        Assert.True((await Get<IStockData>().SaveProductAsync(new StockCard
        {
            StokKodu = "P1", StokAdi = "Masa", Model = "M-1", HSCode = "9403.60", Width = 120, Length = 80, Height = 75,
            NetWeight = 1.5m, GrossWeight = 2m, CBM = 0.5m, Birim = "Adet", UrunPaketAdedi = 2, CompanyId = Company,
        })).ok);
        foreach (var (code, name) in new[] { ("C1", "Alıcı Bir"), ("C2", "Alıcı İki") })
            Assert.True((await Get<ICustomerData>().SaveCustomerMasterAsync(new Customer { CariKodu = code, CariIsim = name, CompanyId = Company })).Success);
        await Get<IOrderData>().SaveCustomerOrdersBulkAsync(new List<CustomerOrder>
        {
            new() { SiparisNumarasi = "S1", SiparisSira = 1, CariKodu = "C1", StokKodu = "P1", Miktar = 3, UnitPrice = 10, Birim = "Adet", UrunPaketAdedi = 2, CompanyId = Company },
            new() { SiparisNumarasi = "S2", SiparisSira = 1, CariKodu = "C2", StokKodu = "P1", Miktar = 1, UnitPrice = 10, Birim = "Adet", UrunPaketAdedi = 2, CompanyId = Company },
        });
        var shipments = Get<IShipmentData>();
        // Shipment orders for 2 of S1's 3 and all of S2's 1. Later asserts expect these
        // quantities, such as 2 loaded and 1 in the S2 export.
        foreach (var (order, customer, qty) in new[] { ("S1", "C1", 2d), ("S2", "C2", 1d) })
            Assert.True((await shipments.SaveCekiListAsync(new()
            {
                new() { SiparisNumarasi = order, SiparisSira = 1, CariKodu = customer, StokKodu = "P1", Birim = "Adet", UrunPaketAdedi = 2, SevkEmriMiktar = qty, CompanyId = Company },
            })).Ok);

        // Filters the not-shipped list by C1's name. Single fails unless exactly one shipment
        // order matches.
        var first = (await shipments.GetNotShippedOrdersAsync(1, 20, "", "Alıcı Bir", "")).Single();
        var lines = await shipments.GetShipmentDetails(first.SevkEmriNo);
        var line = lines.Single();
        // 2 units times 2 packages gives 4 barcodes, one for every package of the 2 units on the
        // line. The loop values go into both the barcode text and UrunMiktarSirasi/PaketSirasi, so
        // no two are alike.
        for (int unit = 1; unit <= 2; unit++)
            for (int pkg = 1; pkg <= 2; pkg++)
                Assert.True((await Get<IBarcodeData>().SaveBarcodeAsync(new Barcode
                {
                    BarcodeNumber = $"S1 1 P1 MNL 2 2 {pkg} {unit}", SevkEmriNo = line.SevkEmriNo, SevkEmriSira = line.SevkEmriSira,
                    SiparisNumarasi = "S1", SiparisSira = 1, StokKodu = "P1", Miktar = 2, UrunPaketAdedi = 2, UrunMiktarSirasi = unit, PaketSirasi = pkg,
                })).Ok);
        // Saving the fully scanned lines makes the loading order. Single then requires that
        // exactly one exists.
        Assert.True((await shipments.SaveShipmentAsync(lines, _userId)).Ok);
        return (await Get<ILoadingData>().GetYuklemeListesiAsync(0, 0, "", "", "", "", "", "")).Single().YuklemeEmriNo;
    }

    /// <summary>
    /// Matches the trimmed text exactly. First throws when the page shows no such button, so a
    /// missing button fails the test.
    /// </summary>
    private static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text);

    /// <summary>The bytes of the last file the page handed to the browser, and its name.</summary>
    private (string Name, byte[] Bytes) LastDownload()
    {
        // bUnit records each JS interop call. The page passes the file name first and the bytes
        // second. Last throws when nothing has been downloaded yet.
        var call = _ctx.JSInterop.Invocations["downloadFileFromBytes"].Last();
        return ((string)call.Arguments[0]!, (byte[])call.Arguments[1]!);
    }

    /// <summary>
    /// Opens the downloaded workbook from memory and takes its first sheet.
    /// </summary>
    private static IXLWorksheet Sheet(byte[] bytes) => new XLWorkbook(new MemoryStream(bytes)).Worksheet(1);

    [Fact]
    public async Task DespatchNote_FromALoadingOrder_SavedReopenedAndPrinted_OnlyADraftIsEditableOrDeletable()
    {
        var loadingNo = await FlowAsync();

        var create = _ctx.Render<DespatchNoteEdit>();
        // The select lists loading orders with lines still to despatch, so the page waits until
        // the flow's one appears.
        create.WaitForAssertion(() => Assert.Contains(loadingNo, create.Find("select").TextContent));
        create.Find("select").Change(loadingNo);
        Button(create, "Get Lines").Click();
        create.WaitForAssertion(() => Assert.Contains("Masa", create.Find("tbody").TextContent));
        Button(create, "Save").Click();
        // A successful save navigates back to the list, and that URI is the signal the save
        // finished.
        create.WaitForAssertion(() => Assert.EndsWith("/despatch-notes", Get<Microsoft.AspNetCore.Components.NavigationManager>().Uri));
        var despatchNo = (await Get<IDespatchData>().GetDespatchNotesAsync(Company)).Single().DespatchNo;

        var edit = _ctx.Render<DespatchNoteEdit>(p => p.Add(x => x.No, despatchNo));
        edit.WaitForAssertion(() => Assert.Contains("Masa", edit.Find("tbody").TextContent));
        // The line's quantity input holds the 2 loaded units, not the 3 ordered.
        Assert.Equal("2", edit.Find("tbody input").GetAttribute("value"));
        Button(edit, "PDF").Click();
        edit.WaitForAssertion(() => Assert.StartsWith("data:application/pdf;base64,", edit.Find("iframe").GetAttribute("src")));
        Button(edit, "Excel").Click();
        edit.WaitForAssertion(() => Assert.Equal($"{despatchNo}.xlsx", LastDownload().Name));
        var sheet = Sheet(LastDownload().Bytes);
        // Row 9 is the first line row of the Excel note. Column 3 joins the code and name, and
        // column 4 holds the quantity.
        Assert.Equal(("P1 Masa", 2d), (sheet.Cell(9, 3).GetString(), sheet.Cell(9, 4).GetDouble()));
        Button(edit, "e-İrsaliye XML").Click();
        edit.WaitForAssertion(() => Assert.Equal($"{despatchNo}.xml", LastDownload().Name));
        var xml = XDocument.Parse(System.Text.Encoding.UTF8.GetString(LastDownload().Bytes));
        var line = xml.Descendants().Single(e => e.Name.LocalName == "DespatchLine");
        Assert.Equal("2", line.Elements().Single(e => e.Name.LocalName == "DeliveredQuantity").Value);
        Assert.Contains(line.Descendants(), e => e.Name.LocalName == "Name" && e.Value == "Masa");

        // A draft is listed with Update and Delete; deleting it frees the loaded quantity again.
        var list = _ctx.Render<DespatchNotes>();
        list.WaitForAssertion(() => Assert.Contains(despatchNo, list.Markup));
        Button(list, "Delete").Click();
        // The list's Delete asks through NotificationService. This answers yes to that pending
        // question.
        Get<NotificationService>().RespondToConfirmation(true);
        list.WaitForAssertion(() => Assert.DoesNotContain(despatchNo, list.Markup));
        var despatch = Get<IDespatchData>();
        var free = await despatch.GetDespatchableLinesAsync(Company, loadingNo);
        // With the draft gone, the whole loaded quantity of 2 can be despatched again.
        Assert.Equal(2, free.Single().Quantity);

        // Once issued, the note only opens for viewing and cannot be deleted.
        Assert.True((await Get<ICarrierData>().SaveCarrierAsync(new Carrier { CarrierCode = "K1", CarrierName = "Kargo", VehiclePlate = "34 ABC 12", CompanyId = Company })).Success);
        // Saved straight through the data service with status issued, reusing the freed lines and
        // a carrier. The page only ever produces drafts in this test.
        var issued = new DespatchNoteMaster { CustomerCode = "C1", CustomerName = "Alıcı Bir", CompanyId = Company, DespatchDate = DateTime.Today, Status = "issued", CarrierCode = "K1", Lines = free };
        var (saved, message, issuedNo) = await despatch.SaveDespatchNoteAsync(issued, _userId);
        Assert.True(saved, message);
        list = _ctx.Render<DespatchNotes>();
        list.WaitForAssertion(() => Assert.Contains(issuedNo, list.Markup));
        Assert.DoesNotContain(list.FindAll("button"), b => b.TextContent.Trim() == "Delete");
        Assert.Contains(list.FindAll("button"), b => b.TextContent.Trim() == "View");
        var view = _ctx.Render<DespatchNoteEdit>(p => p.Add(x => x.No, issuedNo));
        view.WaitForAssertion(() => Assert.Contains("Masa", view.Find("tbody").TextContent));
        Assert.True(view.Find("tbody input").HasAttribute("disabled"));
        Assert.DoesNotContain(view.FindAll("button"), b => b.TextContent.Trim() is "Save" or "Get Lines");
        // The carrier's vehicle stage comes before the delivery, in the order the UBL schema gives a shipment.
        Button(view, "e-İrsaliye XML").Click();
        view.WaitForAssertion(() => Assert.Equal($"{issuedNo}.xml", LastDownload().Name));
        var shipment = XDocument.Parse(System.Text.Encoding.UTF8.GetString(LastDownload().Bytes)).Descendants().Single(e => e.Name.LocalName == "Shipment");
        // Checks the exact order of Shipment's child elements, not just their presence.
        Assert.Equal(new[] { "ID", "ShipmentStage", "Delivery" }, shipment.Elements().Select(e => e.Name.LocalName));
        Assert.Contains(shipment.Descendants(), e => e.Name.LocalName == "LicensePlateID" && e.Value == "34 ABC 12");
        // The data layer refuses the delete as well, not only the list's hidden button.
        Assert.False((await despatch.DeleteDespatchNoteAsync(issuedNo, Company, _userId)).Success);
    }

    /// <summary>Reports open on the chosen report; the table view is asked for.</summary>
    private IRenderedComponent<Reports> OpenReport(string type)
    {
        // Starts on the report picker. The report's button selects it and the Table button
        // switches to the table view.
        var cut = _ctx.Render<Reports>();
        Button(cut, type).Click();
        cut.Find("button[title=Table]").Click();
        return cut;
    }

    private void FilterBy(IRenderedComponent<Reports> cut, string column, string text)
    {
        // Each filterable header holds a button that opens the filter input. Filter then applies
        // the text typed there.
        cut.FindAll("th").First(th => th.TextContent.Trim() == column).QuerySelector("button")!.Click();
        cut.Find("input[placeholder='Enter Filter']").Input(text);
        Button(cut, "Filter").Click();
    }

    [Fact]
    public async Task SalesReport_ListsFiltersAndExportsTheOrderLines()
    {
        await FlowAsync();
        var cut = OpenReport("Sales Report");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));

        FilterBy(cut, "Customer Order Number", "S2");
        cut.WaitForAssertion(() => Assert.Contains("Alıcı İki", cut.Find("tbody tr").TextContent));
        Assert.Single(cut.FindAll("tbody tr"));
        // Applying the filter must close the filter dialog.
        Assert.Empty(cut.FindAll(".custom-modal"));

        Button(cut, "Excel").Click();
        cut.WaitForAssertion(() => Assert.StartsWith("Sales Report-", LastDownload().Name));
        var sheet = Sheet(LastDownload().Bytes);
        // Row 2 is the first data row. Column 18 comes out as text with two decimals, for example
        // 1 as "1.00".
        Assert.Equal(("S2", "1.00"), (sheet.Cell(2, 2).GetString(), sheet.Cell(2, 18).GetString()));
        // An empty row 3 shows the export holds only the one filtered line.
        Assert.True(sheet.Cell(3, 1).IsEmpty());
        // Every export attempt is audited. The latest entry records the scope, the outcome and the
        // rows written.
        var logged = (await ExportAuditStore.GetRecentAsync(null, Company, 1)).Single();
        Assert.Equal(("Reports", "allowed", 1), (logged.Scope, logged.Outcome, logged.RowCount));

        // Clear Filters lifts every filter, the order-line one too.
        FilterBy(cut, "Order Line Number", "2");
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("tbody tr")));
        Button(cut, "Clear Filters").Click();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));
    }

    [Fact]
    public async Task Export_WithoutTheReportsExportPermission_IsRefusedAndAudited()
    {
        await FlowAsync();
        var auth = Get<IAuthService>();
        // The added user is given no permissions here, so the reports export is refused.
        var (added, error) = await auth.AddCompanyUserAsync(new AddCompanyUserRequest
        {
            FirstName = "Bob", LastName = "Clerk", Email = "bob@example.com", Password = Password, CompanyId = Company,
        }, _userId);
        Assert.True(added, error);
        await Get<AppAuthStateProvider>().LoginAsync(await auth.LoginAsync(new LoginRequest { Email = "bob@example.com", Password = Password }));

        var cut = OpenReport("Sales Report");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));
        Button(cut, "Excel").Click();
        cut.WaitForAssertion(() => Assert.StartsWith("You are not authorized", Get<NotificationService>().ErrorMessage));
        // A refused export sends nothing to the browser.
        Assert.Empty(_ctx.JSInterop.Invocations["downloadFileFromBytes"]);
        var logged = (await ExportAuditStore.GetRecentAsync(null, Company, 1)).Single();
        Assert.Equal(("bob@example.com", "Reports", "denied"), (logged.UserEmail, logged.Scope, logged.Outcome));
    }

    [Fact]
    public async Task ShipmentReport_ListsFiltersExports_AndDeletesOnlyAnOrderNotLoaded()
    {
        await FlowAsync();
        var cut = OpenReport("Shipment Report");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));

        FilterBy(cut, "Customer Name", "İki");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));
        Button(cut, "Excel").Click();
        cut.WaitForAssertion(() => Assert.StartsWith("Shipment Report-", LastDownload().Name));
        // Row 2, column 3 holds the customer and column 7 the shipment order's quantity.
        Assert.Equal(("Alıcı İki", 1d), (Sheet(LastDownload().Bytes).Cell(2, 3).GetString(), Sheet(LastDownload().Bytes).Cell(2, 7).GetDouble()));
        Button(cut, "Detail").Click();
        cut.WaitForAssertion(() => Assert.Contains("Masa", cut.Find(".modal-body").TextContent));
        cut.Find(".modal .btn-close").Click();
        Assert.Empty(cut.FindAll(".modal"));
        Button(cut, "Shipment List").Click();
        cut.WaitForAssertion(() => Assert.StartsWith("Shipment List-", LastDownload().Name));
        // Row 8 is the first line row of the shipment list, shown as order number and line joined
        // by a dash.
        Assert.Equal("S2-1", Sheet(LastDownload().Bytes).Cell(8, 2).GetString());

        // The loaded shipment order stays: its lines have a loading order.
        Button(cut, "Clear Filters").Click();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));
        // Finds a row by customer name, because deleting one changes the row order.
        IElement Row(string customer) => cut.FindAll("tbody tr").First(r => r.TextContent.Contains(customer));
        Row("Alıcı Bir").QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Delete").Click();
        // This delete is confirmed with the page's own Yes button, not through
        // NotificationService.
        Button(cut, "Yes").Click();
        // C1's shipment order has a loading order, so the delete fails with an error and both rows
        // stay.
        cut.WaitForAssertion(() => Assert.NotNull(Get<NotificationService>().ErrorMessage));
        Assert.Equal(2, cut.FindAll("tbody tr").Count);

        Row("Alıcı İki").QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Delete").Click();
        Button(cut, "Yes").Click();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));
        var returned = (await Get<IOrderData>().GetCustomersAsync(Company, 0, 0, "S2", "", "", "", "", "", "", "")).Single();
        // Deleting S2's shipment order puts its shipped quantity back to 0.
        Assert.Equal(0, returned.SevkMiktar);
    }

    [Fact]
    public async Task LoadingReport_ListsFiltersExports_AndItsDocumentsCarryTheProductData()
    {
        var loadingNo = await FlowAsync();
        var cut = OpenReport("Loading Report");
        cut.WaitForAssertion(() => Assert.Contains(loadingNo, cut.Find("tbody tr").TextContent));
        FilterBy(cut, "Customer Name", "İki");
        // Only C1's order was loaded, so filtering for the other customer empties the table.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("tbody tr")));
        FilterBy(cut, "Customer Name", "Bir");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));
        Button(cut, "Excel").Click();
        cut.WaitForAssertion(() => Assert.StartsWith("Loading Report-", LastDownload().Name));
        Assert.Equal(loadingNo, Sheet(LastDownload().Bytes).Cell(2, 1).GetString());

        // Loading list: Size and Unit filled, the volume total under Volume; package label: the HS code in its row.
        cut.Find("button.dropdown-toggle[aria-expanded]").Click();
        Button(cut, "Loading Detail").Click();
        cut.WaitForAssertion(() => Assert.StartsWith("Loading List-", LastDownload().Name));
        var list = Sheet(LastDownload().Bytes);
        // Row 20 is the loading list's first line row: the size in cm, the unit quantity, the unit
        // in English and the HS code.
        Assert.Equal(("120x80x75 cm", "2", "PCS", "9403.60"), (list.Cell(20, 10).GetString(), list.Cell(20, 14).GetString(), list.Cell(20, 15).GetString(), list.Cell(20, 6).GetString()));
        // Row 21 under the Volume column carries the total, which equals the one line's volume.
        Assert.Equal(list.Cell(20, 22).GetString(), list.Cell(21, 22).GetString());
        Button(cut, "Label Info").Click();
        cut.WaitForAssertion(() => Assert.StartsWith("Package Label-", LastDownload().Name));
        Assert.Equal("9403.60", Sheet(LastDownload().Bytes).Cell("B11").GetString());
    }

    [Fact]
    public async Task Dashboard_FiguresAndChartSeries_MatchTheFlow()
    {
        await FlowAsync();
        var home = _ctx.Render<Home>();
        home.WaitForAssertion(() => Assert.NotEmpty(home.FindAll(".kpi")));
        // Order lines, produced, open lines, shipment orders, loading orders, shipped gross weight.
        Assert.Equal(new[] { "2", "0", "1", "2", "1", "6" }, home.FindAll(".kpi-value").Select(e => e.TextContent.Trim()));
        // Each chart point carries a title with the series name, the label and the value, and the
        // test reads them all.
        var points = home.FindAll("svg title").Select(t => t.TextContent).ToList();
        // The date labels are expected in yyyy-MM-dd form, built here for today.
        var today = DateTime.Today.ToString("yyyy-MM-dd");
        Assert.Contains($"Total Shipped · {today}: 2", points);
        Assert.Contains($"Total Loaded · {today}: 1", points);
        Assert.Contains("Total Shipped · Alıcı Bir: 2", points);
        Assert.Contains("Total Shipped · Alıcı İki: 1", points);
        // Only the start is compared because more text follows the donut's value.
        Assert.Contains(points, p => p.StartsWith("Not Produced: 2 "));
        Assert.Contains(points, p => p.StartsWith("Total Loaded: 1 "));
        // The dashboard table has one row per order line.
        Assert.Equal(2, home.FindAll(".dash-table tbody tr").Count);
    }
}
