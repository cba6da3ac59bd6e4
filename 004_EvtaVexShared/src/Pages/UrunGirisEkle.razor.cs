/*
 * Serves an authorized page at /products/add that creates product stock cards in one of two ways:
 * one at a time through a form, or in bulk from an Excel sheet. The render tree is written by
 * hand. BuildRenderTree picks a tab, and small helpers emit labels, inputs and selects inside
 * their own regions, with each input's change event writing back into editItem. OnInitializedAsync
 * reads the company and user ids from the signed-in user, loads the company settings and seeds
 * editItem, and both save paths stamp those ids on every card. A manual save validates the form,
 * uploads any chosen photo and guide through IFileService, then hands the card to IStockData. The
 * import reads the first sheet by fixed column positions and saves each valid row on its own, and
 * both paths turn the three dimensions into cubic meters with the same unit factors.
 */
using System.Data;
using ClosedXML.Excel;
using ExcelDataReader;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using System.Text;
using static EvtaVex.Shared.Helper.ExcelSheetMethods;
using System.Globalization;

namespace EvtaVex.Shared.Pages;

/// <summary>
/// Only authenticated users reach the page. OnInitializedAsync depends on this, because it reads
/// the company and user ids from the signed-in principal's claims.
/// </summary>
[Authorize]
[Route("/products/add")]
public class UrunGirisEkle : ComponentBase
{
    /// <summary>
    /// Files stores uploaded photos and guides, SettingsData supplies the per-company defaults and
    /// locks, and StockData persists stock cards. JS is used once, to hand the generated template
    /// to the browser as a download.
    /// </summary>
    [Inject] private IFileService Files { get; set; } = default!;
    [Inject] private ISettingsData SettingsData { get; set; } = default!;
    [Inject] private IStockData StockData { get; set; } = default!;
    [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;

    /// <summary>
    /// Holds "manual" or "import". BuildRenderTree shows the manual form only for "manual" and
    /// shows the import tab for any other value.
    /// </summary>
    private string activeTab = "manual";
    /// <summary>
    /// The card the manual form edits, and every input's change handler writes straight into it.
    /// OnInitializedAsync replaces it with an instance seeded from the company settings.
    /// </summary>
    private StockCard editItem = new();
    /// <summary>
    /// Company settings. The Lock flags disable the unit and currency selects, and the Default
    /// values fill both the new form and blank import cells.
    /// </summary>
    private AppSettings appSettings = new();
    private string companyId = string.Empty;
    private string userId = string.Empty;
    /// <summary>
    /// True while SaveAsync runs; it disables the save button and shows the spinner.
    /// </summary>
    private bool isSaving;
    /// <summary>
    /// Files picked in the browser are only held here. Nothing is read from them until SaveAsync
    /// uploads them, apart from the photo preview.
    /// </summary>
    private IBrowserFile? guideFile;
    private IBrowserFile? photoFile;
    /// <summary>
    /// A data URL of the chosen photo. When it is empty the preview block is not rendered.
    /// </summary>
    private string photoPreview = string.Empty;
    /// <summary>
    /// Set by ImportAsync and cleared when a new import file is picked; importSuccess chooses its
    /// alert colour.
    /// </summary>
    private string importMessage = string.Empty;

    /// <summary>
    /// Choosing a guide file also disables the guide link input. On save, the uploaded file's
    /// reference replaces any typed link.
    /// </summary>
    private void OnGuideFileSelected(InputFileChangeEventArgs e) { guideFile = e.File; }
    private void ClearGuideFile() => guideFile = null;

    /// <summary>
    /// Reads the whole photo into memory to build an inline preview. The file itself stays in
    /// photoFile so SaveAsync can upload it.
    /// </summary>
    private async Task OnPhotoSelected(InputFileChangeEventArgs e)
    {
        photoFile = e.File;
        // Önizleme için base64 (kısa, ≤ 5 MB varsayılan).
        try
        {
            // 5_242_880 is 5 × 1024 × 1024 bytes. A larger photo throws here, and the catch below
            // only drops the preview.
            using var stream = photoFile.OpenReadStream(5_242_880);
            using var ms = new System.IO.MemoryStream();
            await stream.CopyToAsync(ms);
            // Falls back to image/jpeg when the browser reports a non-image type, so the data URL
            // always carries an image type. For example, "image/png" gives
            // "data:image/png;base64,...".
            var contentType = photoFile.ContentType.StartsWith("image/") ? photoFile.ContentType : "image/jpeg";
            photoPreview = $"data:{contentType};base64,{System.Convert.ToBase64String(ms.ToArray())}";
        }
        catch
        {
            photoPreview = string.Empty;
        }
    }
    /// <summary>
    /// Clearing both fields removes the preview and means SaveAsync uploads no photo.
    /// </summary>
    private void ClearPhoto() { photoFile = null; photoPreview = string.Empty; }

    /// <summary>
    /// Short alias for Enumeration.GetBirimAd, used for unit names in placeholders, hints and
    /// template rows.
    /// </summary>
    private static string BirimAd(string kod) => Enumeration.GetBirimAd(kod);

    /// <summary>
    /// Option lists for the selects, where each value is also its display text. The DimUnits
    /// entries are the cases handled by the CBM factor switches, which treat any other value as
    /// centimeters.
    /// </summary>
    private static readonly string[] DimUnits = ["cm", "m", "mm", "in", "ft"];
    private static readonly string[] Currencies = ["USD", "EUR", "TRY", "GBP", "CNY", "JPY", "RUB", "CAD", "AUD", "SAR", "AED", "CHF"];
    private static readonly string[] WeightUnits = ["kg", "g", "lbs", "oz"];

    private const string MutedLabel = "form-label mb-0 small text-muted";
    /// <summary>
    /// Spinner markup shared by the save button and the import button.
    /// </summary>
    private const string Spinner = "<span class=\"spinner-border spinner-border-sm me-1\"></span>";

    /// <summary>
    /// Controls how each import column is marked in the format table: Required gets a red badge,
    /// IfFloatUnit a yellow one, and Optional a grey one.
    /// </summary>
    private enum ColumnNeed { Required, Optional, IfFloatUnit }

    /// <summary>
    /// Key is localized for display, Strong puts the name in bold, and Note is shown after the name
    /// without translation.
    /// </summary>
    private sealed record ImportColumn(string Key, bool Strong, string? Note, ColumnNeed Need);

    // Excel içe aktarma sütunları, şablondaki sırayla.
    private static readonly ImportColumn[] ImportColumns =
    [
        new("Product Code", true, null, ColumnNeed.Required),
        new("Product Name", false, null, ColumnNeed.Optional),
        new("Model", false, null, ColumnNeed.Optional),
        new("Type", false, null, ColumnNeed.Optional),
        new("Width (En)", false, null, ColumnNeed.Optional),
        new("Length (Boy)", false, null, ColumnNeed.Optional),
        new("Height (Yük.)", false, null, ColumnNeed.Optional),
        new("Dim. Unit", false, "(cm/m/mm/in/ft)", ColumnNeed.Optional),
        new("Net Weight", false, null, ColumnNeed.Optional),
        new("Gross Weight", false, null, ColumnNeed.Optional),
        new("Unit Price", false, null, ColumnNeed.Optional),
        new("Currency", false, "(USD/EUR...)", ColumnNeed.Optional),
        new("HS Code", false, null, ColumnNeed.Optional),
        new("Pkg/Unit", true, null, ColumnNeed.Required),
        new("Unit", true, "(Kg/Adet...)", ColumnNeed.Required),
        new("Unit 2", false, "(Kg→Adet ise Adet)", ColumnNeed.IfFloatUnit),
        new("Conversion Rate", false, "(1 Kg = ?)", ColumnNeed.IfFloatUnit),
        new("Guide Link", false, null, ColumnNeed.Optional),
    ];

    /// <summary>
    /// Writes the page by hand: a title, two tab buttons, and the active tab's content. The integer
    /// arguments are Blazor sequence numbers, which must stay fixed per code position so the diff
    /// can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, Localizer.Get("Product Entry"))));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "container-fluid");

        builder.OpenElement(4, "ul");
        builder.AddAttribute(5, "class", "nav nav-tabs");
        RenderTab(builder, 6, "manual", Localizer.Get("Manual Entry"));
        RenderTab(builder, 7, "import", Localizer.Get("Import"));
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "tab-content border border-top-0 rounded-bottom p-3 bg-white");
        // The two tab bodies use different sequence numbers, so switching tabs replaces the whole
        // region instead of diffing one tab into the other.
        if (activeTab == "manual") RenderManualTab(builder, 10);
        else RenderImportTab(builder, 11);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Each helper opens a region at the caller's sequence number. This lets its own numbering
    /// restart at 0 without clashing with the caller's frames.
    /// </summary>
    private void RenderTab(RenderTreeBuilder builder, int seq, string tab, string text)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "nav-item");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "nav-link " + (activeTab == tab ? "active" : ""));
        // The lambda captures this call's tab value. Because the callback targets this component,
        // Blazor re-renders after the click and the chosen tab appears.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => activeTab = tab));
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds the manual entry form. Every input writes back into editItem on change, and the
    /// dimension and dimension-unit handlers also recompute CBM.
    /// </summary>
    private void RenderManualTab(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row g-2");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12 col-sm-6 col-md-3");
        RenderLabel(builder, 4, Localizer.Get("Product Code"), required: true);
        RenderTextInput(builder, 5, editItem.StokKodu, v => editItem.StokKodu = v);
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-12 col-sm-6 col-md-5");
        RenderLabel(builder, 8, Localizer.Get("Product Name"), required: true);
        RenderTextInput(builder, 9, editItem.StokAdi, v => editItem.StokAdi = v);
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col-12 col-sm-6 col-md-4");
        RenderLabel(builder, 12, Localizer.Get("Model"));
        RenderTextInput(builder, 13, editItem.Model, v => editItem.Model = v);
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "col-12 col-sm-6 col-md-4");
        RenderLabel(builder, 16, Localizer.Get("Type"));
        RenderTextInput(builder, 17, editItem.Type, v => editItem.Type = v);
        builder.CloseElement();

        // Ölçüler ve otomatik hesaplanan hacim (CBM).
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "col-12");
        RenderLabel(builder, 20, Localizer.Get("Dimensions"), cls: "form-label mb-1 small fw-semibold");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "row g-2");
        // Each dimension input runs RecalcCBM after setting its value, so CBM follows width,
        // length and height as they are typed.
        RenderDimensionInput(builder, 23, Localizer.Get("Width (En)"), editItem.Width, v => editItem.Width = v);
        RenderDimensionInput(builder, 24, Localizer.Get("Length (Boy)"), editItem.Length, v => editItem.Length = v);
        RenderDimensionInput(builder, 25, Localizer.Get("Height (Yük.)"), editItem.Height, v => editItem.Height = v);

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "col-6 col-sm-3 col-md-2");
        RenderLabel(builder, 28, Localizer.Get("Dim. Unit"), cls: MutedLabel);
        // Changing the unit also recalculates CBM. When settings lock the unit, the select is
        // disabled and keeps the company default from OnInitializedAsync.
        RenderSelect(builder, 29, editItem.DimensionUnit, v => { editItem.DimensionUnit = v; RecalcCBM(); },
            DimUnits.Select(u => (u, u)), disabled: appSettings.LockDimensionUnit);
        if (appSettings.LockDimensionUnit) RenderHint(builder, 30, Localizer.Get("Locked by settings"));
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "col-6 col-sm-3 col-md-2 d-flex flex-column justify-content-end");
        RenderLabel(builder, 33, Localizer.Get("CBM"), cls: MutedLabel);
        builder.OpenElement(34, "input");
        builder.AddAttribute(35, "type", "number");
        builder.AddAttribute(36, "step", "0.000001");
        builder.AddAttribute(37, "min", "0");
        builder.AddAttribute(38, "class", "form-control form-control-sm bg-light");
        // The CBM box is display only. Its value is formatted with the invariant culture so the
        // number input gets a dot decimal, it is read-only, and tabindex -1 keeps it out of the
        // Tab order.
        builder.AddAttribute(39, "value", editItem.CBM.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(40, "readonly", true);
        builder.AddAttribute(41, "tabindex", "-1");
        builder.CloseElement();
        RenderHint(builder, 42, Localizer.Get("Auto-calculated"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "col-12 col-sm-6 col-md-2");
        RenderLabel(builder, 45, Localizer.Get("Weight Unit"));
        RenderSelect(builder, 46, editItem.WeightUnit, v => editItem.WeightUnit = v, WeightUnits.Select(u => (u, u)),
            disabled: appSettings.LockWeightUnit);
        builder.CloseElement();

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "col-12 col-sm-6 col-md-2");
        RenderLabel(builder, 49, Localizer.Get("Net Weight"));
        // Step and min are only browser hints. The value itself is not limited here, and SaveAsync
        // does not check the weights.
        RenderNumberInput(builder, 50, "0.01", "0", editItem.NetWeight, v => editItem.NetWeight = v);
        builder.CloseElement();

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "col-12 col-sm-6 col-md-2");
        RenderLabel(builder, 53, Localizer.Get("Gross Weight"));
        RenderNumberInput(builder, 54, "0.01", "0", editItem.GrossWeight, v => editItem.GrossWeight = v);
        builder.CloseElement();

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "col-12 col-sm-6 col-md-2");
        RenderLabel(builder, 57, Localizer.Get("Unit Weight"));
        RenderNumberInput(builder, 58, "0.0001", "0", editItem.BirimAgirlik, v => editItem.BirimAgirlik = v);
        builder.CloseElement();

        // Fiyat ve para birimi.
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "col-12 col-sm-6 col-md-3");
        RenderLabel(builder, 61, Localizer.Get("Unit Price"));
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "input-group input-group-sm");
        RenderSelect(builder, 64, editItem.PriceCurrency, v => editItem.PriceCurrency = v, Currencies.Select(c => (c, c)),
            disabled: appSettings.LockCurrency, style: "max-width:90px;");
        // Unit price passes no min, so the browser offers no lower bound for it.
        RenderNumberInput(builder, 65, "0.01", null, editItem.UnitPrice, v => editItem.UnitPrice = v);
        builder.CloseElement();
        if (appSettings.LockCurrency) RenderHint(builder, 66, Localizer.Get("Locked by settings"));
        builder.CloseElement();

        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "col-12 col-sm-6 col-md-3");
        RenderLabel(builder, 69, Localizer.Get("HS Code"));
        RenderTextInput(builder, 70, editItem.HSCode, v => editItem.HSCode = v);
        builder.CloseElement();

        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "col-12 col-sm-6 col-md-3");
        RenderLabel(builder, 73, Localizer.Get("Pkg/Unit"), required: true);
        // Pkg/Unit starts from a browser minimum of 1, and SaveAsync refuses values of zero or
        // less.
        RenderNumberInput(builder, 74, "1", "1", editItem.UrunPaketAdedi, v => editItem.UrunPaketAdedi = v);
        builder.CloseElement();

        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "col-12 col-sm-6 col-md-3");
        RenderLabel(builder, 77, Localizer.Get("Unit"), required: true);
        // withEmpty adds a "--" option with an empty value, which SaveAsync treats as a missing
        // unit.
        RenderSelect(builder, 78, editItem.Birim, v => editItem.Birim = v,
            Enumeration.GetBirimListesi().Select(b => (b.Kod, b.Ad)), withEmpty: true);
        builder.CloseElement();

        // Sıvı/tartı birimlerinde ikinci birim ve dönüşüm oranı zorunlu.
        if (Enumeration.IsFloatBirim(editItem.Birim))
        {
            // This block renders only when the chosen unit passes IsFloatBirim. The second-unit
            // list leaves out units that pass it, and SaveAsync then requires both the second unit
            // and the rate.
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "col-12 col-sm-6 col-md-3");
            RenderLabel(builder, 81, Localizer.Get("Unit 2"), required: true);
            RenderSelect(builder, 82, editItem.Birim2, v => editItem.Birim2 = v,
                Enumeration.GetBirimListesi().Where(b => !Enumeration.IsFloatBirim(b.Kod)).Select(b => (b.Kod, b.Ad)), withEmpty: true);
            builder.CloseElement();

            // Display text for the second unit: its name once one is chosen, otherwise the generic
            // "Unit 2" text. It feeds both the placeholder and the hint below.
            var secondUnit = string.IsNullOrEmpty(editItem.Birim2) ? Localizer.Get("Unit 2") : BirimAd(editItem.Birim2);
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "col-12 col-sm-6 col-md-3");
            RenderLabel(builder, 85, Localizer.Get("Conversion Rate"), required: true);
            RenderNumberInput(builder, 86, "0.0001", "0.0001", editItem.DonusumOrani, v => editItem.DonusumOrani = v,
                placeholder: "1 " + BirimAd(editItem.Birim) + " = ? " + secondUnit);
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "form-text text-muted small");
            // The localized hint carries {0} and {1}, which Replace fills with the second unit and
            // the first unit respectively.
            builder.AddContent(89, Localizer.Get("Conversion Rate hint").Replace("{0}", secondUnit).Replace("{1}", BirimAd(editItem.Birim)));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Kılavuz: dosya ya da bağlantı.
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "col-12 col-md-6");
        RenderLabel(builder, 92, Localizer.Get("Guide"), cls: "form-label mb-1 small fw-semibold");
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "border rounded p-2");
        RenderLabel(builder, 95, Localizer.Get("Upload Guide File"));
        builder.OpenComponent<InputFile>(96);
        builder.AddAttribute(97, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnGuideFileSelected));
        builder.AddAttribute(98, "accept", ".pdf,.doc,.docx");
        builder.AddAttribute(99, "class", "form-control form-control-sm");
        builder.CloseComponent();
        RenderHint(builder, 100, Localizer.Get("Guide file hint"));
        // After a guide file is picked, its name is shown with a remove button that calls
        // ClearGuideFile.
        if (guideFile is not null)
        {
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "small text-success mt-1 d-flex align-items-center gap-1");
            builder.AddMarkupContent(103, "<i class=\"bi bi-paperclip\"></i>");
            builder.OpenElement(104, "span");
            builder.AddAttribute(105, "class", "text-truncate");
            builder.AddContent(106, guideFile.Name);
            builder.CloseElement();
            builder.OpenElement(107, "button");
            builder.AddAttribute(108, "type", "button");
            builder.AddAttribute(109, "class", "btn btn-sm btn-link text-danger p-0 ms-auto");
            builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearGuideFile));
            builder.AddAttribute(111, "title", Localizer.Get("Remove"));
            builder.AddMarkupContent(112, "<i class=\"bi bi-x-circle\"></i>");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "text-center text-muted small my-1");
        builder.AddContent(115, "— ");
        builder.AddContent(116, Localizer.Get("or"));
        builder.AddContent(117, " —");
        builder.CloseElement();
        RenderLabel(builder, 118, Localizer.Get("Guide Link"));
        // The link input is disabled while a guide file is selected, because SaveAsync would
        // overwrite GuidePath with the uploaded file's reference.
        RenderTextInput(builder, 119, editItem.GuidePath, v => editItem.GuidePath = v, placeholder: "https://...", disabled: guideFile is not null);
        RenderHint(builder, 120, Localizer.Get("Guide Link hint"));
        builder.CloseElement();
        builder.CloseElement();

        // Fotoğraf ve önizleme.
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "col-12 col-md-6");
        RenderLabel(builder, 123, Localizer.Get("Photo"), cls: "form-label mb-1 small fw-semibold");
        builder.OpenElement(124, "div");
        builder.AddAttribute(125, "class", "border rounded p-2");
        builder.OpenComponent<InputFile>(126);
        // OnPhotoSelected is async, so the preview appears only after the file has been read.
        builder.AddAttribute(127, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnPhotoSelected));
        builder.AddAttribute(128, "accept", "image/*");
        builder.AddAttribute(129, "class", "form-control form-control-sm");
        builder.CloseComponent();
        RenderHint(builder, 130, Localizer.Get("File hint"));
        if (!string.IsNullOrEmpty(photoPreview))
        {
            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "mt-2 text-center");
            builder.OpenElement(133, "img");
            builder.AddAttribute(134, "src", photoPreview);
            builder.AddAttribute(135, "alt", Localizer.Get("Photo preview"));
            builder.AddAttribute(136, "style", "max-width:100%;max-height:180px;border-radius:6px;border:1px solid #dee2e6;");
            builder.CloseElement();
            builder.OpenElement(137, "div");
            builder.OpenElement(138, "button");
            builder.AddAttribute(139, "type", "button");
            builder.AddAttribute(140, "class", "btn btn-sm btn-outline-danger mt-1");
            builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPhoto));
            builder.AddMarkupContent(142, "<i class=\"bi bi-trash me-1\"></i>");
            builder.AddContent(143, Localizer.Get("Remove"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "d-flex gap-2 mt-3");
        builder.OpenElement(146, "button");
        builder.AddAttribute(147, "class", "btn btn-secondary btn-sm");
        // Cancel leaves the page without saving, so anything picked or typed on the form is
        // dropped.
        builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("products")));
        builder.AddContent(149, Localizer.Get("Cancel"));
        builder.CloseElement();
        builder.OpenComponent<WriteButton>(150);
        builder.AddAttribute(151, "Class", "btn btn-primary btn-sm");
        // Save runs SaveAsync. isSaving is passed as Disabled and adds the spinner to the button
        // content while a save is in progress.
        builder.AddAttribute(152, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
        builder.AddAttribute(153, "Disabled", isSaving);
        builder.AddAttribute(154, "ChildContent", (RenderFragment)(content =>
        {
            if (isSaving) content.AddMarkupContent(0, Spinner);
            content.AddContent(1, Localizer.Get("Save"));
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds the import tab. One side has a column table generated from ImportColumns and a
    /// template download button; the other has a file picker, the Import button and the last result
    /// message.
    /// </summary>
    private void RenderImportTab(RenderTreeBuilder builder, int seq)
    {
        // The badge texts are localized once here instead of once per row.
        string required = Localizer.Get("Required");
        string optional = Localizer.Get("Optional");
        string ifFloat = Localizer.Get("If float unit");

        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row g-3");

        // Sütun açıklamaları ve şablon indirme.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12 col-lg-5");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card h-100");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card-header py-2 bg-light");
        builder.OpenElement(8, "strong");
        builder.AddContent(9, Localizer.Get("Import Format"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "card-body small");
        builder.OpenElement(12, "p");
        builder.AddAttribute(13, "class", "mb-1");
        builder.AddContent(14, Localizer.Get("Excel file must contain the following columns:"));
        builder.CloseElement();
        builder.OpenElement(15, "table");
        builder.AddAttribute(16, "class", "table table-sm table-bordered mb-2");
        builder.AddAttribute(17, "style", "font-size:0.8rem;");
        builder.OpenElement(18, "thead");
        builder.AddAttribute(19, "class", "table-light");
        builder.OpenElement(20, "tr");
        builder.OpenElement(21, "th");
        builder.AddContent(22, "#");
        builder.CloseElement();
        builder.OpenElement(23, "th");
        builder.AddContent(24, Localizer.Get("Column"));
        builder.CloseElement();
        builder.OpenElement(25, "th");
        builder.AddContent(26, Localizer.Get("Required"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(27, "tbody");
        // Row numbers start at 1 to follow the template's column order. Every row reuses sequence
        // 28, which works because RenderImportColumnRow wraps each row in its own region.
        for (int i = 0; i < ImportColumns.Length; i++)
        {
            var column = ImportColumns[i];
            var (badgeClass, badgeText) = column.Need switch
            {
                ColumnNeed.Required => ("badge bg-danger", required),
                ColumnNeed.IfFloatUnit => ("badge bg-warning text-dark", ifFloat),
                _ => ("badge bg-secondary", optional),
            };
            RenderImportColumnRow(builder, 28, i + 1, column, badgeClass, badgeText);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "class", "btn btn-outline-success btn-sm");
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadTemplate));
        builder.AddMarkupContent(32, "<span>&#8659;</span> ");
        builder.AddContent(33, Localizer.Get("Download Template"));
        builder.AddContent(34, " (.xlsx)");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Dosya seçimi ve içe aktarma.
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "col-12 col-lg-7");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "card h-100");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "card-header py-2 bg-light");
        builder.OpenElement(41, "strong");
        builder.AddContent(42, Localizer.Get("Import"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "card-body");
        builder.OpenComponent<InputFile>(45);
        builder.AddAttribute(46, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
        builder.AddAttribute(47, "accept", ".xlsx,.xls");
        builder.AddAttribute(48, "class", "form-control form-control-sm mb-2");
        builder.CloseComponent();
        if (!string.IsNullOrEmpty(importMessage))
        {
            builder.OpenElement(49, "div");
            // The alert is green when an import loop finished, even if rows were skipped. It is
            // red when no sheet was found or an exception was thrown.
            builder.AddAttribute(50, "class", "alert " + (importSuccess ? "alert-success" : "alert-danger") + " py-1 small");
            builder.AddContent(51, importMessage);
            builder.CloseElement();
        }
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "class", "btn btn-primary btn-sm");
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportAsync));
        // Import is enabled only when a file has been picked and no import is running, so a second
        // run cannot start on top of the first.
        builder.AddAttribute(55, "disabled", selectedFile is null || isImporting);
        if (isImporting) builder.AddMarkupContent(56, Spinner);
        builder.AddContent(57, Localizer.Get("Import"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one row of the format table: the number, the localized column name (bold when
    /// Strong) with its optional note, and the need badge.
    /// </summary>
    private static void RenderImportColumnRow(RenderTreeBuilder builder, int seq, int no, ImportColumn column, string badgeClass, string badgeText)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "tr");
        builder.OpenElement(1, "td");
        builder.AddContent(2, no.ToString(CultureInfo.InvariantCulture));
        builder.CloseElement();
        builder.OpenElement(3, "td");
        if (column.Strong)
        {
            builder.OpenElement(4, "strong");
            builder.AddContent(5, Localizer.Get(column.Key));
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(6, Localizer.Get(column.Key));
        }
        if (column.Note is not null)
        {
            builder.AddContent(7, " ");
            builder.OpenElement(8, "small");
            builder.AddAttribute(9, "class", "text-muted");
            builder.AddContent(10, column.Note);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(11, "td");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", badgeClass);
        builder.AddContent(14, badgeText);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Required fields get a red asterisk after the label. The asterisk is added as markup, while
    /// the label text is added as plain content.
    /// </summary>
    private static void RenderLabel(RenderTreeBuilder builder, int seq, string text, bool required = false, string cls = "form-label mb-1 small")
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", cls);
        builder.AddContent(2, text);
        if (required)
        {
            builder.AddContent(3, " ");
            builder.AddMarkupContent(4, "<span class=\"text-danger\">*</span>");
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderHint(RenderTreeBuilder builder, int seq, string text)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-text text-muted");
        builder.AddAttribute(2, "style", "font-size:0.7rem;");
        builder.AddContent(3, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderTextInput(RenderTreeBuilder builder, int seq, string value, Action<string> setter, string? placeholder = null, bool disabled = false)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "class", "form-control form-control-sm");
        if (placeholder is not null) builder.AddAttribute(2, "placeholder", placeholder);
        builder.AddAttribute(3, "disabled", disabled);
        builder.AddAttribute(4, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses the same binding as RenderTextInput for any numeric T, but formats and parses with the
    /// invariant culture. This matches the dot decimals a number input sends.
    /// </summary>
    private void RenderNumberInput<T>(RenderTreeBuilder builder, int seq, string step, string? min, T value, Action<T> setter, string? placeholder = null)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "number");
        builder.AddAttribute(2, "step", step);
        if (min is not null) builder.AddAttribute(3, "min", min);
        builder.AddAttribute(4, "class", "form-control form-control-sm");
        if (placeholder is not null) builder.AddAttribute(5, "placeholder", placeholder);
        builder.AddAttribute(6, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps the setter so that every dimension change is followed by RecalcCBM.
    /// </summary>
    private void RenderDimensionInput(RenderTreeBuilder builder, int seq, string label, decimal value, Action<decimal> setter)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-6 col-sm-3 col-md-2");
        RenderLabel(builder, 2, label, cls: MutedLabel);
        RenderNumberInput<decimal>(builder, 3, "0.01", "0", value, v => { setter(v); RecalcCBM(); });
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Options are (value, text) pairs. When requested, the empty option is rendered before them.
    /// </summary>
    private void RenderSelect(RenderTreeBuilder builder, int seq, string value, Action<string> setter, IEnumerable<(string Value, string Text)> options,
        bool withEmpty = false, bool disabled = false, string? style = null)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "form-select form-select-sm");
        if (style is not null) builder.AddAttribute(2, "style", style);
        builder.AddAttribute(3, "disabled", disabled);
        builder.AddAttribute(4, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        if (withEmpty)
        {
            builder.OpenElement(6, "option");
            builder.AddAttribute(7, "value", string.Empty);
            builder.AddContent(8, "--");
            builder.CloseElement();
        }
        // Every option reuses sequence numbers 9 to 11, which Blazor allows for frames emitted in
        // a loop. No keys are set.
        foreach (var (optionValue, text) in options)
        {
            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", optionValue);
            builder.AddContent(11, text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Missing claims leave the ids empty instead of failing. The company id is used to load the
    /// settings and goes with every upload and every card this page saves.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var authState = await AuthStateProvider.GetAuthenticationStateAsync();
        companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
        userId = authState.User.FindFirst("sub")?.Value ?? string.Empty;
        appSettings = await SettingsData.GetAppSettingsAsync(companyId);
        // The dimension unit, currency and weight unit start from the company settings, and CompanyId and the
        // creating user are stamped here so the form never sets them.
        editItem = new StockCard
        {
            CompanyId = companyId,
            CreatedByUserId = userId,
            DimensionUnit = appSettings.DefaultDimensionUnit,
            PriceCurrency = appSettings.DefaultCurrency,
            WeightUnit = appSettings.DefaultWeightUnit,
        };
        // Builds a four-level breadcrumb. Dashboard and Product link back, while Master Data and
        // the current page have no link.
        BreadcrumbService.Set(new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"), new BreadcrumbService.BreadcrumbItem(Localizer.Get("Master Data")), new BreadcrumbService.BreadcrumbItem(Localizer.Get("Product"), "products"), new BreadcrumbService.BreadcrumbItem(Localizer.Get("Product Entry")));
    }

    /// <summary>
    /// Updates CBM only when all three dimensions are positive. For example, 120 × 80 × 75 cm is
    /// 720,000 cm³, and multiplying by 0.000001 gives 0.72 m³.
    /// </summary>
    private void RecalcCBM()
    {
        if (editItem.Width > 0 && editItem.Length > 0 && editItem.Height > 0)
        {
            // The factors turn the product of the three dimensions into cubic meters. A cubic
            // millimeter is 0.000000001 m³, a cubic inch 0.000016387064 m³ and a cubic foot
            // 0.028316846592 m³; cm and any unlisted unit use 0.000001. ImportAsync repeats this
            // table, so the two must change together.
            decimal factor = editItem.DimensionUnit switch
            {
                "m" => 1m,
                "mm" => 0.000000001m,
                "in" => 0.000016387064m,
                "ft" => 0.028316846592m,
                _ => 0.000001m,
            };
            // Rounding to six decimal places matches the CBM input's step of 0.000001.
            editItem.CBM = Math.Round(editItem.Width * editItem.Length * editItem.Height * factor, 6);
        }
    }

    /// <summary>
    /// Validates the form, uploads any pending files, then saves. Any failure shows a notification
    /// and leaves the user on the form with their input intact.
    /// </summary>
    private async Task SaveAsync()
    {
        // Code, name and unit must not be blank. The unit is blank when the "--" option is
        // selected.
        if (string.IsNullOrWhiteSpace(editItem.StokKodu) || string.IsNullOrWhiteSpace(editItem.StokAdi) || string.IsNullOrWhiteSpace(editItem.Birim))
        {
            NotificationService.ShowError(Localizer.Get("Please fill in required fields."));
            return;
        }
        if (editItem.UrunPaketAdedi <= 0)
        {
            NotificationService.ShowError(Localizer.Get("Package quantity required"));
            return;
        }
        // A unit that passes IsFloatBirim needs a second unit and a positive conversion rate, the
        // same rule the import applies to each row.
        if (Enumeration.IsFloatBirim(editItem.Birim))
        {
            if (string.IsNullOrWhiteSpace(editItem.Birim2) || editItem.DonusumOrani <= 0)
            {
                NotificationService.ShowError(Localizer.Get("Conversion Rate required"));
                return;
            }
        }

        // Set before the first await so the button is disabled during the uploads. The finally
        // block clears it on every exit, including the early returns below.
        isSaving = true;
        try
        {
            // Fotoğraf upload (varsa).
            if (photoFile is not null)
            {
                // A null reference means the upload failed, and err already holds the localized
                // message. The return stops before the guide upload and before the save.
                var (ref_, err) = await UploadOneAsync(photoFile, "product-photo");
                if (ref_ is null) { NotificationService.ShowError(err); return; }
                editItem.ImagePath = ref_;
            }
            // Kılavuz (PDF/Doc) upload (varsa).
            if (guideFile is not null)
            {
                var (ref_, err) = await UploadOneAsync(guideFile, "guide");
                if (ref_ is null) { NotificationService.ShowError(err); return; }
                // The uploaded guide's reference replaces any link typed into the form.
                editItem.GuidePath = ref_;
            }

            // SaveProductAsync reports success with a flag and a message. On failure, the message
            // is shown as it comes back.
            var (ok, msg) = await StockData.SaveProductAsync(editItem);
            if (ok)
            {
                NotificationService.ShowSuccess(Localizer.Get("Saved successfully."));
                NavigationManager.NavigateTo("products");
            }
            else NotificationService.ShowError(msg);
        }
        catch (IOException ex)
        {
            // Only IOException is caught here, which covers a file over the read limit. Other
            // exceptions leave the method after the finally block resets isSaving.
            NotificationService.ShowError(Localizer.Get("Upload error") + ": " + ex.Message);
        }
        finally
        {
            isSaving = false;
        }
    }

    /// <summary>
    /// Uploads one browser file and turns the service result into a pair. On success the pair holds
    /// the reference and an empty error; otherwise it holds a null reference and a localized
    /// message.
    /// </summary>
    private async Task<(string? Ref, string Error)> UploadOneAsync(IBrowserFile file, string kind)
    {
        // 20 * 1024 * 1024 = 20,971,520 bytes. A larger file throws from here, and SaveAsync
        // shows that as an upload error.
        using var stream = file.OpenReadStream(20 * 1024 * 1024);
        // kind tags the upload as "product-photo" or "guide". The company and user ids from
        // OnInitializedAsync go with it.
        var result = await Files.UploadAsync(stream, file.Name, file.ContentType, kind, companyId, userId);
        return result.Success ? (result.Ref, string.Empty) : (null, Localizer.Get("Upload error") + ": " + result.Error);
    }

    /// <summary>
    /// Import state: selectedFile is the workbook picked on the import tab, isImporting drives the
    /// button's disabled state and spinner, and importSuccess chooses the alert colour.
    /// </summary>
    private IBrowserFile? selectedFile;
    private bool isImporting;
    private bool importSuccess;

    private void OnFileSelected(InputFileChangeEventArgs e)
    {
        // A new pick clears the previous result message. Nothing is read from the file until
        // ImportAsync runs.
        selectedFile = e.File;
        importMessage = string.Empty;
    }

    /// <summary>
    /// Builds a template workbook in memory with a header row and two example rows, then sends it
    /// to the browser. Any failure is reported through a notification.
    /// </summary>
    private async Task DownloadTemplate()
    {
        try
        {
            // The header order follows the fixed column indexes that ImportAsync reads, from 0 for
            // product code to 17 for guide link. Required headers end in " *".
            string[] hdr =
            [
                Localizer.Get("Product Code") + " *",
                Localizer.Get("Product Name"),
                Localizer.Get("Model"),
                Localizer.Get("Type"),
                Localizer.Get("Width (En)"),
                Localizer.Get("Length (Boy)"),
                Localizer.Get("Height (Yük.)"),
                Localizer.Get("Dim. Unit") + " (cm/m/mm/in/ft)",
                Localizer.Get("Net Weight"),
                Localizer.Get("Gross Weight"),
                Localizer.Get("Unit Price"),
                Localizer.Get("Currency") + " (USD/EUR...)",
                Localizer.Get("HS Code"),
                Localizer.Get("Pkg/Unit") + " *",
                Localizer.Get("Unit") + " *",
                Localizer.Get("Unit 2") + " (Kg/Lt→)",
                Localizer.Get("Conversion Rate") + " (Kg/Lt→)",
                Localizer.Get("Guide Link"),
            ];
            // The example unit cells carry BirimAd names rather than raw codes.
            string tmplAdet = BirimAd("Adet");
            // The first example has all three dimensions (120 × 80 × 75 cm) and an ordinary unit
            // with no second unit or rate. The second uses a Kg unit with a second unit and a rate
            // of 12, which fills columns 15 and 16.
            object[] ex0 = ["S001", "Örnek Ürün", "MODEL-X", "Masa",
                            120, 80, 75, "cm", 15.5, 17.0, 150.0, "USD", "9403.30", 1, tmplAdet, "", "", "https://example.com/guide"];
            object[] ex1 = ["S002", "Sıvı Ürün", "", "",
                            0, 0, 0, "cm", 0, 0, 0, "USD", "", 1, BirimAd("Kg"), tmplAdet, 12, ""];

            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add(ExcelSheetName.Safe(Localizer.Get("Product")));
            for (int i = 0; i < hdr.Length; i++)
            {
                var cell = ws.Cell(1, i + 1);
                cell.Value = hdr[i];
                cell.Style.Font.Bold = true;
                cell.Style.Fill.PatternType = XLFillPatternValues.Solid;
                // A header counts as required when it contains " *". Only the three starred
                // columns get the required fill, and every other column gets the optional fill.
                bool required = hdr[i].Contains(" *");
                cell.Style.Fill.BackgroundColor = ParseHtmlColor(required ? "#FFE699" : "#C6E0B4");
            }
            // The example rows land in sheet rows 2 and 3. ImportAsync skips only the first row,
            // so these rows are imported too if they are left in the file.
            for (int i = 0; i < ex0.Length; i++) SetCellObject(ws.Cell(2, i + 1), ex0[i]);
            for (int i = 0; i < ex1.Length; i++) SetCellObject(ws.Cell(3, i + 1), ex1[i]);
            ExcelFit.FitColumns(ws);
            // The workbook bytes and a localized file name are passed to the JavaScript function
            // downloadFileFromBytes.
            await JS.InvokeVoidAsync("downloadFileFromBytes", Localizer.Get("Template.File.Products"), ToBytes(wb));
            NotificationService.ShowSuccess(Localizer.Get("Template Downloaded"));
        }
        catch (Exception ex)
        {
            // Template failures reuse the "Import error" text.
            NotificationService.ShowError(Localizer.Get("Import error") + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Reads the first sheet of the chosen workbook and saves one card per valid data row. Rows
    /// that fail a check or fail to save count as skipped, and rows already saved stay saved if a
    /// later row throws.
    /// </summary>
    private async Task ImportAsync()
    {
        if (selectedFile is null) return;
        isImporting = true;
        importMessage = string.Empty;
        // Forces a render before the long work so the spinner and the disabled button appear. The
        // render after completion comes from the event callback once the task ends.
        StateHasChanged();

        try
        {
            // 10 * 1024 * 1024 = 10,485,760 bytes. A larger workbook throws here and ends up in
            // the catch as an import error.
            using var stream = selectedFile.OpenReadStream(10 * 1024 * 1024);
            using var ms = new System.IO.MemoryStream();
            await stream.CopyToAsync(ms);
            // Rewinds the copy, because CopyToAsync leaves the position at the end and the reader
            // must start from byte 0.
            ms.Position = 0;

            // ExcelDataReader needs the code-page encodings registered before it can read legacy
            // .xls files on .NET Core.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using var reader = ExcelReaderFactory.CreateReader(ms);
            // UseHeaderRow = false keeps the header as row 0 and leaves the columns unnamed, so
            // every field is read by its position.
            var ds = reader.AsDataSet(new ExcelDataSetConfiguration
            {
                ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = false }
            });

            if (ds.Tables.Count == 0)
            {
                importMessage = Localizer.Get("No table found in file.");
                importSuccess = false;
                return;
            }

            // Only the first sheet is read, and any other sheets are ignored.
            var table = ds.Tables[0];
            int saved = 0, skipped = 0;
            // Kültüre duyarsız sayı parse: "7,5" (Türkçe) ve "7.5" (İngilizce) birlikte geçerli.
            var inv = CultureInfo.InvariantCulture;
            // No thousands separator, so the invariant culture does not read "5,5" as 55.
            var numStyle = NumberStyles.Any & ~NumberStyles.AllowThousands;

            // Starts at 1 to skip the header row.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                int cols = table.Columns.Count;
                // Türkçe kültür: ondalık virgül
                CultureInfo tr = CultureInfo.GetCultureInfo("tr-TR");
                // Returns the trimmed cell text, or empty when the row has fewer columns than
                // requested or the cell is null. An empty cell's DBNull value also turns into an
                // empty string.
                string Val(int col) => cols > col ? row[col]?.ToString()?.Trim() ?? string.Empty : string.Empty;
                // Tries the invariant culture, then tr-TR, then the invariant culture with commas
                // changed to dots, and returns 0 when all three fail. For example, "7.5" parses in
                // the first step and "7,5" in the second, both giving 7.5, while "abc" gives 0.
                decimal Dec(int col) {
                    string s = Val(col);
                    if (decimal.TryParse(s, numStyle, inv, out var d)) return d;
                    if (decimal.TryParse(s, numStyle, tr, out var d2)) return d2;
                    if (decimal.TryParse(s.Replace(",", "."), numStyle, inv, out var d3)) return d3;
                    return 0;
                }
                // Uses the default culture and style. "12" gives 12, and empty or unparsable text
                // gives 0, which skips the row when it is the Pkg/Unit cell.
                int Int(int col) => int.TryParse(Val(col), out var v) ? v : 0;

                string stokKodu = Val(0);
                int paket = Int(13);
                // A row needs a product code and a positive package count. For example, an empty
                // code or a Pkg/Unit of "0" counts the row as skipped.
                if (string.IsNullOrEmpty(stokKodu) || paket <= 0) { skipped++; continue; }

                // Both unit cells go through ResolveBirimKod. An unresolved main unit skips the
                // row, while an unresolved second unit just stays empty.
                var birim = Enumeration.ResolveBirimKod(Val(14)) ?? string.Empty;
                var birim2 = Enumeration.ResolveBirimKod(Val(15)) ?? string.Empty;
                if (string.IsNullOrEmpty(birim)) { skipped++; continue; }

                // Dönüşüm oranı: "1" tam sayı, "12.5" veya "12,5" ondalık. Ondalık oran da geçerli.
                var dorani = double.TryParse(Val(16), numStyle, inv, out var d1) ? d1
                           : double.TryParse(Val(16), numStyle, tr, out var d2) ? d2
                           : double.TryParse(Val(16).Replace(",", "."), numStyle, inv, out var d3) ? d3 : 0;

                // Sıvı/tartı seçilmişse birim2 mutlaka olmalı ve kendisi sıvı/tartı birimi olamaz.
                if (Enumeration.IsFloatBirim(birim))
                {
                    // Applies the same rule as SaveAsync, plus one more check: the second unit
                    // itself may not pass IsFloatBirim.
                    if (string.IsNullOrEmpty(birim2) || dorani <= 0 || Enumeration.IsFloatBirim(birim2)) { skipped++; continue; }
                }

                // Blank unit and currency cells take the company defaults. Non-blank text is used
                // as written, so an unlisted unit falls to the centimeter factor below.
                var dimUnit = Val(7);
                if (string.IsNullOrEmpty(dimUnit)) dimUnit = appSettings.DefaultDimensionUnit;
                var currency = Val(11);
                if (string.IsNullOrEmpty(currency)) currency = appSettings.DefaultCurrency;

                // Unparsable dimensions become 0, which leaves CBM at 0.
                var width  = Dec(4);
                var length = Dec(5);
                var height = Dec(6);

                decimal cbm = 0;
                if (width > 0 && length > 0 && height > 0)
                {
                    // Uses the same factors as RecalcCBM. For example, 2 × 1 × 0.5 in "m" gives 1
                    // m³.
                    decimal factor = dimUnit switch
                    {
                        "m"  => 1m,
                        "mm" => 0.000000001m,
                        "in" => 0.000016387064m,
                        "ft" => 0.028316846592m,
                        _    => 0.000001m,
                    };
                    cbm = Math.Round(width * length * height * factor, 6);
                }

                // Every card gets the company and user ids from OnInitializedAsync. Blank text
                // cells stay as empty strings, and blank number cells become 0.
                var item = new StockCard
                {
                    CompanyId = companyId,
                    CreatedByUserId = userId,
                    StokKodu = stokKodu,
                    StokAdi = Val(1),
                    Model = Val(2),
                    Type = Val(3),
                    Width = width,
                    Length = length,
                    Height = height,
                    DimensionUnit = dimUnit,
                    CBM = cbm,
                    NetWeight = Dec(8),
                    GrossWeight = Dec(9),
                    UnitPrice = Dec(10),
                    PriceCurrency = currency,
                    HSCode = Val(12),
                    UrunPaketAdedi = paket,
                    Birim = birim,
                    Birim2 = birim2,
                    DonusumOrani = dorani,
                    GuidePath = Val(17),
                };

                // Rows are saved one at a time. On failure the returned message is discarded, and
                // the row only counts as skipped.
                var (ok, _) = await StockData.SaveProductAsync(item);
                if (ok) saved++; else skipped++;
            }

            // The localized pattern receives saved as {0} and skipped as {1}.
            importMessage = string.Format(Localizer.Get("{0} records imported, {1} skipped."), saved, skipped);
            // Success only means the loop finished; it is set even when no row was saved.
            importSuccess = true;
        }
        catch (Exception ex)
        {
            // Any exception ends the import here, including a file over 10 MB or an unreadable
            // workbook. The counts of rows already saved are not reported.
            importMessage = Localizer.Get("Import error") + ": " + ex.Message;
            importSuccess = false;
        }
        finally
        {
            // Cleared on every exit, including the early return when the file has no sheet.
            isImporting = false;
        }
    }
}
