using System.Security.Claims;
using AngleSharp.Dom;
using Bunit;
using ClosedXML.Excel;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Pages;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Tests;

/// <summary>The operations pages on a fresh data folder, with order lines the tests import on /orders/add.</summary>
[Collection("DataLite")]
public class OperationsTests : IAsyncDisposable
{
    private const string Company = "c1";
    private readonly BunitContext _ctx = TestHost.NewContext(TestHost.Start());

    public OperationsTests()
    {
        var auth = _ctx.AddAuthorization();
        auth.SetAuthorized("ada");
        auth.SetClaims(new Claim("company_id", Company), new Claim("sub", "u1"));
    }

    public ValueTask DisposeAsync() => _ctx.DisposeAsync();

    private T Get<T>() where T : notnull => _ctx.Services.GetRequiredService<T>();

    private static byte[] Sheet(params (string Order, int Line, string Product, double Qty)[] rows)
    {
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Orders");
        string[] head = { "Order No", "Order Line", "Customer Code", "Product Code", "Quantity", "Package Quantity" };
        for (int c = 0; c < head.Length; c++) ws.Cell(1, c + 1).Value = head[c];
        for (int r = 0; r < rows.Length; r++)
        {
            ws.Cell(r + 2, 1).Value = rows[r].Order;
            if (rows[r].Line > 0) ws.Cell(r + 2, 2).Value = rows[r].Line;
            ws.Cell(r + 2, 3).Value = "C-1";
            ws.Cell(r + 2, 4).Value = rows[r].Product;
            ws.Cell(r + 2, 5).Value = rows[r].Qty;
            ws.Cell(r + 2, 6).Value = 2;
        }
        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }

    private static void Upload(IRenderedComponent<SiparisGirisEkle> page, byte[] sheet) =>
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(sheet, "orders.xlsx"));

    /// <summary>A customer and a product, then the rows imported and saved on /orders/add (2 packages per unit).</summary>
    private async Task ImportAsync(params (string Order, int Line, string Product, double Qty)[] rows)
    {
        await Get<ICustomerData>().SaveCustomerMasterAsync(new Customer { CompanyId = Company, CariKodu = "C-1", CariIsim = "Çelik A.Ş." });
        await Get<IStockData>().SaveProductAsync(new StockCard { CompanyId = Company, StokKodu = "P-1", StokAdi = "Masa", Birim = "Adet", UrunPaketAdedi = 2 });
        var page = _ctx.Render<SiparisGirisEkle>();
        Upload(page, Sheet(rows));
        page.WaitForAssertion(() => Assert.Equal(rows.Length, page.FindAll("#previewTable tbody tr").Count));
        page.Find("#saveOrders").Click();
        page.WaitForElement("#confirmSave").Click();
        page.WaitForAssertion(() => Assert.EndsWith("/orders", Get<NavigationManager>().Uri));
    }

    private Task<List<CustomerOrder>> LinesAsync(string order) => Get<IOrderData>().GetOrderLinesForOrderAsync(order, Company);

    [Fact]
    public async Task AddOrders_FromTheFormAndAnExcelSheet_CheckedNumberedAndSavedAfterConfirmation()
    {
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
        page.Find("#productCode").Change("P-1");
        page.Find("button[title='New Product']").Click();
        page.Find("#newStokAdi").Change("Masa");
        page.Find("#saveNewProduct").Click();

        page.Find("#orderNo").Change("SO-1");
        page.Find("#quantity").Change("3");
        page.Find("#addLine").Click();
        Upload(page, Sheet(("SO-2", 5, "P-1", 2.5), ("SO-2", 0, "P-1", 1), ("SO-2", 0, "NOPE", 1)));
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll("#previewTable tbody tr").Count));

        // The unknown product is refused before any confirmation; without it the lines are saved.
        page.Find("#saveOrders").Click();
        Assert.Contains("NOPE", page.Find("#validationErrors").TextContent);
        Assert.Empty(page.FindAll("#saveConfirm"));
        page.FindAll("#previewTable tbody tr")[3].QuerySelector("button")!.Click();
        page.Find("#saveOrders").Click();
        page.Find("#confirmSave").Click();
        page.WaitForAssertion(() => Assert.EndsWith("/orders", Get<NavigationManager>().Uri));

        var so1 = Assert.Single(await LinesAsync("SO-1"));
        Assert.Equal((1, "C-1", "B-1", 3.0, 1), (so1.SiparisSira, so1.CariKodu, so1.SubeKodu, so1.Miktar, so1.UrunPaketAdedi));
        Assert.Equal(new[] { (5, 2.5), (6, 1.0) }, (await LinesAsync("SO-2")).Select(l => (l.SiparisSira, l.Miktar)));
    }

    [Fact]
    public async Task EditAndDeleteAnOrderLine_AreRefusedOnceTheLineIsShipped()
    {
        await ImportAsync(("SO-1", 1, "P-1", 4), ("SO-1", 2, "P-1", 2), ("SO-1", 3, "P-1", 1));
        var ship = await Get<IShipmentData>().SaveCekiListAsync(new List<SevkEmriDetay>
        {
            new() { SiparisNumarasi = "SO-1", SiparisSira = 2, CariKodu = "C-1", StokKodu = "P-1", SevkEmriMiktar = 2, UrunPaketAdedi = 2, CompanyId = Company },
        });
        Assert.True(ship.Ok);

        var page = _ctx.Render<SiparisGuncelle>();
        IElement Row(int line) => page.FindAll("tbody tr").Single(r => r.Children[1].TextContent == line.ToString());
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count));

        Row(1).QuerySelector("button[title=Edit]")!.Click();
        page.Find(".modal input[type=number]").Input("6");
        page.Find(".modal-footer .btn-primary").Click();
        page.WaitForAssertion(() => Assert.Equal("6", Row(1).Children[6].TextContent));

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
        page.WaitForAssertion(() => Assert.Contains("shipment", Get<NotificationService>().ErrorMessage));
        Assert.Equal(new[] { (1, 6.0), (2, 2.0) }, (await LinesAsync("SO-1")).Select(l => (l.SiparisSira, l.Miktar)));
    }
}
