/*
 * Renders the product master list for the signed-in user's company as a hand-built Blazor render
 * tree, with column filters, sorting, paging, per-user column visibility, Excel export, an edit
 * modal, deletion, and photo and guide attachments. On start it reads the company and user claims,
 * loads app settings and saved column preferences, then LoadAsync fetches every product into
 * allRecords. ApplyFilters derives filteredRecords from allRecords, colFilters, sortCol and
 * sortAsc, and PagedRecords slices that list on each render, so filtering, sorting and paging all
 * happen in memory. After a successful save, delete, photo upload or guide change, LoadAsync
 * refetches and reapplies the current filters.
 */
using NotificationService = EvtaVex.Shared.Services.NotificationService;
using AppAuthStateProvider = EvtaVex.Shared.Services.AppAuthStateProvider;
using Localizer = EvtaVex.Shared.Resources.Localization.Localizer;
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
using System.Data;
using System.Globalization;
using BreadcrumbService = EvtaVex.Shared.Services.BreadcrumbService;

namespace EvtaVex.Shared.Pages;

/// <summary>
/// The page is routed at /products and requires an authenticated user; OnInitializedAsync reads the
/// company and user claims from that authentication state.
/// </summary>
[Authorize]
[Route("/products")]
public class UrunGiris : ComponentBase
{
    [Inject] protected ISettingsData SettingsData { get; set; } = null!;
    [Inject] protected IStockData StockData { get; set; } = null!;
    [Inject] protected IJSRuntime JS { get; set; } = null!;
    /// <summary>
    /// Consulted before each Excel export to allow or refuse it, and told the row count after the
    /// file has been handed to the browser.
    /// </summary>
    [Inject] protected EvtaVex.Shared.Services.IExportPolicy ExportPolicy { get; set; } = null!;
    [Inject] protected IExcelService ExcelService { get; set; } = null!;
    [Inject] protected BreadcrumbService BreadcrumbService { get; set; } = null!;
    [Inject] protected NavigationManager NavigationManager { get; set; } = null!;
    [Inject] protected AppAuthStateProvider AuthStateProvider { get; set; } = null!;
    /// <summary>
    /// Used both to turn a stored ImagePath into a displayable image source and to upload photo and
    /// guide files for a product.
    /// </summary>
    [Inject] protected IFileService FileService { get; set; } = null!;
    [Inject] protected NotificationService NotificationService { get; set; } = null!;

    /// <summary>
    /// allRecords holds the full list from the last fetch and is replaced only by LoadAsync;
    /// filteredRecords is rebuilt from it by ApplyFilters and feeds the table, the paging total and
    /// the Excel export.
    /// </summary>
    private List<StockCard> allRecords = new();
    private List<StockCard> filteredRecords = new();
    /// <summary>
    /// Maps a column key such as "StokAdi" to its filter text; SetF removes a key instead of
    /// storing an empty value, and ApplyFilters combines all entries with AND.
    /// </summary>
    private readonly Dictionary<string, string> colFilters = new();
    /// <summary>
    /// An empty sortCol leaves rows in the order the data store returned them; SetSort stores a key
    /// that is matched against the cases of the sort switch in ApplyFilters.
    /// </summary>
    private string sortCol = string.Empty;
    private bool sortAsc = true;
    /// <summary>
    /// currentPage is 1-based and pageSize is rows per page; with the default of 20, page 2 shows
    /// rows 21 to 40 of filteredRecords.
    /// </summary>
    private int currentPage = 1;
    private int pageSize = 20;

    // Filter modal
    private string? filterModalCol;
    /// <summary>
    /// Label, field type and draft value passed to ColFilterModal; ApplyFilterModal and
    /// ClearFilterModal write the draft under filterModalCol, so that key must be set when either
    /// runs.
    /// </summary>
    private string filterModalLabel = string.Empty;
    private string filterModalFieldType = "string";
    private string filterModalValue = string.Empty;
    /// <summary>
    /// Reset to "=" each time the filter modal opens and updated through the modal's DateOpChanged
    /// callback; ApplyFilters does not read it.
    /// </summary>
    private string filterModalDateOp = "=";

    /// <summary>
    /// isLoading starts true so the list shows its skeleton until the first LoadAsync finishes;
    /// isSaving and isExporting disable their buttons and show spinners while those operations run.
    /// </summary>
    private bool isLoading = true;
    private bool isSaving;
    private bool isExporting;
    /// <summary>
    /// editItem is a detached copy built by EditProduct, so typing in the form never touches the
    /// row in allRecords until a save succeeds and the list is refetched.
    /// </summary>
    private bool showModal;
    private bool isNew;
    private StockCard editItem = new();
    /// <summary>
    /// Loaded once per visit; its lock flags disable the dimension-unit, weight-unit and currency
    /// selects in the edit form.
    /// </summary>
    private AppSettings appSettings = new();
    /// <summary>
    /// Filled from the "company_id" and "sub" claims, or empty when a claim is missing; they scope
    /// the settings, preference, product, guide and upload calls.
    /// </summary>
    private string companyId = string.Empty;
    private string userId = string.Empty;

    // Column visibility
    private bool UShowStokKodu = true, UShowStokAdi = true, UShowModel = true, UShowType = true;
    /// <summary>
    /// Each flag shows or hides one column in both the header and the rows; all start true and are
    /// overridden only by keys present in the saved preferences. showHideColumns opens the
    /// visibility modal.
    /// </summary>
    private bool UShowDimensions = true, UShowCBM = true, UShowNetWeight = true, UShowGrossWeight = true;
    private bool UShowUnitPrice = true, UShowHSCode = true, UShowPkgUnit = true;
    private bool showHideColumns;

    // Photo modal
    private bool showPhotoModal;
    /// <summary>
    /// photoFile is the file chosen in the photo modal and photoPreviewUrl a data URL built from
    /// it; both are cleared when the modal opens and when it closes, so one product's selection
    /// never carries over to another.
    /// </summary>
    private bool isPhotoSaving;
    private StockCard? photoProduct;
    private IBrowserFile? photoFile;
    private string photoPreviewUrl = string.Empty;

    // Guide modal
    private bool showGuideModal;
    /// <summary>
    /// guideFile and guideLink are the two alternative inputs of the guide modal; SaveGuideAsync
    /// uses the file when one is chosen and only otherwise looks at the link.
    /// </summary>
    private bool isGuideSaving;
    private StockCard? guideProduct;
    private IBrowserFile? guideFile;
    private string guideLink = string.Empty;
    /// <summary>
    /// Displayable source for the photo product's stored ImagePath, resolved by FileService when
    /// the photo modal opens and shown as the current photo in RenderPhotoBody.
    /// </summary>
    private string existingPhotoSrc = string.Empty;

    /// <summary>
    /// Order matters: the claims are read first because every later call is scoped by companyId,
    /// and settings and preferences load before LoadAsync so the first rendered table already uses
    /// the saved column layout and the edit form gets its lock flags.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var authState = await AuthStateProvider.GetAuthenticationStateAsync();
        companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
        userId = authState.User.FindFirst("sub")?.Value ?? string.Empty;

        appSettings = await SettingsData.GetAppSettingsAsync(companyId);

        // Dashboard links to the root; the two inner crumbs are passed a null link.
        BreadcrumbService.Set(
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Master Data"), null),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Product"), null));

        // Preferences are stored under the page key "products"; only keys found in the result
        // change a flag, so a column absent from the saved set stays visible. The key names must
        // match those written by SaveUrunColumnPreferencesAsync.
        var prefs = await SettingsData.GetColumnPreferencesAsync(companyId, userId, "products");
        if (prefs.TryGetValue("StokKodu", out var sk)) UShowStokKodu = sk;
        if (prefs.TryGetValue("StokAdi", out var sa)) UShowStokAdi = sa;
        if (prefs.TryGetValue("Model", out var m)) UShowModel = m;
        if (prefs.TryGetValue("Type", out var t)) UShowType = t;
        if (prefs.TryGetValue("Dimensions", out var d)) UShowDimensions = d;
        if (prefs.TryGetValue("CBM", out var c)) UShowCBM = c;
        if (prefs.TryGetValue("NetWeight", out var nw)) UShowNetWeight = nw;
        if (prefs.TryGetValue("GrossWeight", out var gw)) UShowGrossWeight = gw;
        if (prefs.TryGetValue("UnitPrice", out var up)) UShowUnitPrice = up;
        if (prefs.TryGetValue("HSCode", out var hs)) UShowHSCode = hs;
        if (prefs.TryGetValue("PkgUnit", out var pk)) UShowPkgUnit = pk;

        await LoadAsync();
    }

    /// <summary>
    /// Writes all eleven column flags at once, under the same keys and page key that
    /// OnInitializedAsync reads back, then closes the visibility modal. The flags already changed
    /// live as the checkboxes were clicked, so saving is what makes the layout survive the next
    /// visit.
    /// </summary>
    private async Task SaveUrunColumnPreferencesAsync()
    {
        var prefs = new Dictionary<string, bool>
        {
            ["StokKodu"] = UShowStokKodu, ["StokAdi"] = UShowStokAdi,
            ["Model"] = UShowModel, ["Type"] = UShowType,
            ["Dimensions"] = UShowDimensions, ["CBM"] = UShowCBM,
            ["NetWeight"] = UShowNetWeight, ["GrossWeight"] = UShowGrossWeight,
            ["UnitPrice"] = UShowUnitPrice, ["HSCode"] = UShowHSCode, ["PkgUnit"] = UShowPkgUnit
        };
        await SettingsData.SaveColumnPreferencesAsync(companyId, userId, "products", prefs);
        showHideColumns = false;
        NotificationService.ShowSuccess(Localizer.Get("Selection saved."));
    }

    private async Task LoadAsync()
    {
        // StateHasChanged forces a render with isLoading true before the await, so the skeleton
        // replaces the old rows during the fetch; on the first call from OnInitializedAsync the
        // flag is already true.
        isLoading = true;
        StateHasChanged();
        try
        {
            // Both extra arguments are passed empty, so the whole list comes back; ApplyFilters
            // then reapplies the existing filters and sort to the new data and returns to page 1.
            allRecords = await StockData.GetProductsAsync(companyId, string.Empty, string.Empty);
            ApplyFilters();
        }
        catch
        {
            // Any exception becomes one generic notification; allRecords and filteredRecords keep
            // whatever they held before the call.
            NotificationService.ShowError(Localizer.Get("An error occurred while loading the page."));
        }
        finally
        {
            // Reset in finally so the skeleton never stays up after a failure; the render that
            // follows the awaiting handler or initialization shows the change.
            isLoading = false;
        }
    }

    /// <summary>
    /// Builds filteredRecords in three steps: each non-blank entry in colFilters narrows the
    /// sequence, the optional sort is applied, and ToList materialises the result. The Where calls
    /// are deferred until ToList, and each loop iteration gets its own val, so every lambda keeps
    /// the filter text of its own column.
    /// </summary>
    private void ApplyFilters()
    {
        var q = allRecords.AsEnumerable();

        // Whitespace-only values are skipped here, on top of SetF removing empty ones, so a filter
        // of a few spaces never hides rows.
        foreach (var (col, val) in colFilters.Where(x => !string.IsNullOrWhiteSpace(x.Value)))
        {
            // Text columns keep rows whose value contains the filter case-insensitively, with null
            // treated as "". Numeric columns first try to parse the text in the current culture
            // with NumberStyles.Any and then require exact equality, falling back to a substring
            // match on the value formatted as in the table when parsing fails. Example: PkgUnit
            // "12" keeps only 12, not 120. Dimensions is matched against Width, Length and Height
            // joined by "x", so values printing as 50, 40 and 30 give "50x40x30" and match
            // "40x30". Unknown keys leave the sequence unchanged.
            q = col switch
            {
                "StokKodu" => q.Where(x => (x.StokKodu ?? "").Contains(val, StringComparison.OrdinalIgnoreCase)),
                "StokAdi" => q.Where(x => (x.StokAdi ?? "").Contains(val, StringComparison.OrdinalIgnoreCase)),
                "Model" => q.Where(x => (x.Model ?? "").Contains(val, StringComparison.OrdinalIgnoreCase)),
                "Type" => q.Where(x => (x.Type ?? "").Contains(val, StringComparison.OrdinalIgnoreCase)),
                "HSCode" => q.Where(x => (x.HSCode ?? "").Contains(val, StringComparison.OrdinalIgnoreCase)),
                "Dimensions" => q.Where(x => $"{x.Width}x{x.Length}x{x.Height}".Contains(val, StringComparison.OrdinalIgnoreCase)),
                "CBM" when decimal.TryParse(val,
                    System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var cbm) =>
                    q.Where(x => x.CBM == cbm),
                "CBM" => q.Where(x => x.CBM.ToString("0.0000").Contains(val)),
                "NetWeight" when decimal.TryParse(val,
                    System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var nw) =>
                    q.Where(x => x.NetWeight == nw),
                "NetWeight" => q.Where(x => x.NetWeight.ToString("0.00").Contains(val)),
                "GrossWeight" when decimal.TryParse(val,
                    System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var gw) =>
                    q.Where(x => x.GrossWeight == gw),
                "GrossWeight" => q.Where(x => x.GrossWeight.ToString("0.00").Contains(val)),
                "UnitPrice" when decimal.TryParse(val,
                    System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var up) =>
                    q.Where(x => x.UnitPrice == up),
                "UnitPrice" => q.Where(x => x.UnitPrice.ToString("0.00").Contains(val)),
                "PkgUnit" when int.TryParse(val, out var pu) => q.Where(x => x.UrunPaketAdedi == pu),
                "PkgUnit" => q.Where(x => x.UrunPaketAdedi.ToString().Contains(val)),
                _ => q
            };
        }

        // No sort is applied while sortCol is empty. String keys use the default comparer, which
        // puts nulls first in ascending order. There is no "Dimensions" case; that header passes
        // "CBM" as its sort key.
        if (!string.IsNullOrEmpty(sortCol))
        {
            q = sortCol switch
            {
                "StokKodu" => sortAsc ? q.OrderBy(x => x.StokKodu) : q.OrderByDescending(x => x.StokKodu),
                "StokAdi" => sortAsc ? q.OrderBy(x => x.StokAdi) : q.OrderByDescending(x => x.StokAdi),
                "Model" => sortAsc ? q.OrderBy(x => x.Model) : q.OrderByDescending(x => x.Model),
                "Type" => sortAsc ? q.OrderBy(x => x.Type) : q.OrderByDescending(x => x.Type),
                "CBM" => sortAsc ? q.OrderBy(x => x.CBM) : q.OrderByDescending(x => x.CBM),
                "NetWeight" => sortAsc ? q.OrderBy(x => x.NetWeight) : q.OrderByDescending(x => x.NetWeight),
                "GrossWeight" => sortAsc ? q.OrderBy(x => x.GrossWeight) : q.OrderByDescending(x => x.GrossWeight),
                "UnitPrice" => sortAsc ? q.OrderBy(x => x.UnitPrice) : q.OrderByDescending(x => x.UnitPrice),
                "HSCode" => sortAsc ? q.OrderBy(x => x.HSCode) : q.OrderByDescending(x => x.HSCode),
                "PkgUnit" => sortAsc ? q.OrderBy(x => x.UrunPaketAdedi) : q.OrderByDescending(x => x.UrunPaketAdedi),
                _ => q
            };
        }

        // Materialising freezes the result for paging and export. Returning to page 1 keeps a
        // shrunken result from leaving the user past its end, e.g. on page 5 at 20 rows per page
        // when only 30 rows still match.
        filteredRecords = q.ToList();
        currentPage = 1;
    }

    /// <summary>
    /// Drops every filter, the sort and any open filter modal, then refetches from the data store
    /// instead of only reapplying, so the list also picks up changes saved elsewhere.
    /// </summary>
    private async Task ClearFiltersAsync()
    {
        colFilters.Clear();
        sortCol = string.Empty;
        sortAsc = true;
        filterModalCol = null;
        await LoadAsync();
    }

    /// <summary>
    /// Prefills the modal with the column's current filter text, so reopening a filtered column
    /// edits the active value rather than starting blank.
    /// </summary>
    private void OpenFilterModal(string col, string fieldType, string label)
    {
        filterModalCol = col;
        filterModalFieldType = fieldType;
        filterModalLabel = label;
        filterModalValue = GetF(col);
        filterModalDateOp = "=";
    }

    private void CloseFilterModal() => filterModalCol = null;

    /// <summary>
    /// SetF must run before filterModalCol is cleared, since that is the key being written; the
    /// null-forgiving operator assumes the modal was opened through OpenFilterModal.
    /// </summary>
    private void ApplyFilterModal()
    {
        SetF(filterModalCol!, filterModalValue);
        filterModalCol = null;
        ApplyFilters();
    }

    /// <summary>
    /// Writing "" makes SetF remove the key, so this column's filter is dropped completely before
    /// the list is rebuilt.
    /// </summary>
    private void ClearFilterModal()
    {
        SetF(filterModalCol!, "");
        filterModalCol = null;
        ApplyFilters();
    }

    /// <summary>
    /// Null or empty removes the entry; any other text, whitespace included, is stored, and
    /// ApplyFilters later skips it if it is blank.
    /// </summary>
    private void SetF(string col, string? val)
    {
        if (string.IsNullOrEmpty(val)) colFilters.Remove(col);
        else colFilters[col] = val;
    }

    /// <summary>
    /// Returns "" for an unfiltered column; the same value goes to ColHeader as its FilterValue and
    /// prefills the filter modal.
    /// </summary>
    private string GetF(string col) => colFilters.TryGetValue(col, out var v) ? v : string.Empty;

    /// <summary>
    /// Clicking the active column flips direction; clicking another column starts ascending.
    /// Example: StokAdi, StokAdi, Model gives name ascending, name descending, then model
    /// ascending.
    /// </summary>
    private void SetSort(string col)
    {
        if (sortCol == col) sortAsc = !sortAsc;
        else { sortCol = col; sortAsc = true; }
        ApplyFilters();
    }

    /// <summary>
    /// Recomputed on every render. Example: currentPage 3 with pageSize 20 skips 40 rows and takes
    /// rows 41 to 60; on a short last page Take returns only what remains.
    /// </summary>
    private List<StockCard> PagedRecords =>
        filteredRecords.Skip((currentPage - 1) * pageSize).Take(pageSize).ToList();

    private void HandlePageChanged(int page) => currentPage = page;
    /// <summary>
    /// A new page size resets to page 1 because the old page number may not exist under it, e.g.
    /// page 4 at 20 rows has no match once pages hold 100 rows and there are 70 rows.
    /// </summary>
    private void HandlePageSizeChanged(int size) { pageSize = size; currentPage = 1; }

    /// <summary>
    /// Exports all of filteredRecords, not just the visible page, in the current filter and sort
    /// order. With no rows it returns before the permission check and shows nothing. The finally
    /// only resets isExporting, so an exception from the Excel service or the browser call still
    /// propagates, and the export is logged only when both have completed.
    /// </summary>
    private async Task ExportToExcelAsync()
    {
        if (!filteredRecords.Any()) return;
        if (!await ExportPolicy.AuthorizeAsync(EvtaVex.Shared.Services.ExportScope.Products))
        {
            NotificationService.ShowError(Localizer.Get("You are not authorized to export this data. Ask an administrator for the export permission."));
            return;
        }
        isExporting = true;
        try
        {
            // Ten text columns with localized headers, filled in the same order for each row;
            // Dimensions is not exported, numbers are written as strings formatted like the table,
            // and the unit price carries its currency code in front.
            var dt = new DataTable();
            dt.Columns.Add(Localizer.Get("Product Code")); dt.Columns.Add(Localizer.Get("Product Name")); dt.Columns.Add(Localizer.Get("Model"));
            dt.Columns.Add(Localizer.Get("Type")); dt.Columns.Add(Localizer.Get("CBM")); dt.Columns.Add(Localizer.Get("Net Weight"));
            dt.Columns.Add(Localizer.Get("Gross Weight")); dt.Columns.Add(Localizer.Get("Unit Price")); dt.Columns.Add(Localizer.Get("HS Code")); dt.Columns.Add(Localizer.Get("Pkg/Unit"));
            foreach (var p in filteredRecords)
                dt.Rows.Add(p.StokKodu, p.StokAdi, p.Model, p.Type,
                    p.CBM.ToString("0.0000"), p.NetWeight.ToString("0.00"), p.GrossWeight.ToString("0.00"),
                    $"{p.PriceCurrency} {p.UnitPrice:0.00}", p.HSCode, p.UrunPaketAdedi);
            // The bytes go to the browser function "downloadFileFromBytes" with a file name built
            // from the localized title and the local date in yyyyMMdd form.
            var bytes = await ExcelService.ExportSimpleListToBytesAsync(dt, Localizer.Get("Product Entry"));
            await JS.InvokeVoidAsync("downloadFileFromBytes",
                $"{Localizer.Get("Product Entry")}_{DateTime.Now:yyyyMMdd}.xlsx", bytes);
            await ExportPolicy.LogAsync(EvtaVex.Shared.Services.ExportScope.Products, filteredRecords.Count);
        }
        finally { isExporting = false; }
    }

    // ── Dimensions / CBM ─────────────────────────────────────────────────────
    private static readonly string[] DimUnits = ["cm", "m", "mm", "in", "ft"];
    /// <summary>
    /// Fixed option lists for the edit form's selects; each DimUnits entry has its own case in the
    /// factor switch of RecalcCBM.
    /// </summary>
    private static readonly string[] Currencies = ["USD", "EUR", "TRY", "GBP", "CNY", "JPY", "RUB", "CAD", "AUD", "SAR", "AED", "CHF"];
    private static readonly string[] WeightUnits = ["kg", "g", "lbs", "oz"];

    /// <summary>
    /// Multiplies the three dimensions and scales by the cube of the unit's length in metres. Runs
    /// only when all three are positive, so a manually entered CBM stays while any dimension is
    /// zero; an unknown or empty unit uses the cm factor. Example: 50 × 40 × 30 cm = 60000 ×
    /// 0.000001 = 0.06 m³; 10 × 10 × 10 in = 1000 × 0.000016387064 = 0.016387064, rounded to
    /// 0.016387.
    /// </summary>
    private void RecalcCBM()
    {
        if (editItem.Width > 0 && editItem.Length > 0 && editItem.Height > 0)
        {
            var factor = editItem.DimensionUnit switch
            {
                "cm" => 0.000001m,
                "m" => 1m,
                "mm" => 0.000000001m,
                "in" => 0.000016387064m,
                "ft" => 0.028316846592m,
                _ => 0.000001m
            };
            // Six decimals match the CBM input's step of 0.000001.
            editItem.CBM = Math.Round(editItem.Width * editItem.Length * editItem.Height * factor, 6);
        }
    }

    /// <summary>
    /// Copies the listed fields into a new StockCard so edits stay off the list row until SaveAsync
    /// succeeds and LoadAsync refetches; closing the modal just drops the copy. Any StockCard
    /// property not listed here starts at its default in editItem.
    /// </summary>
    private void EditProduct(StockCard p)
    {
        editItem = new StockCard
        {
            StokKodu = p.StokKodu,
            StokAdi = p.StokAdi,
            Model = p.Model,
            ImagePath = p.ImagePath,
            GuidePath = p.GuidePath,
            Type = p.Type,
            UnitPrice = p.UnitPrice,
            PriceCurrency = p.PriceCurrency,
            Width = p.Width,
            Length = p.Length,
            Height = p.Height,
            DimensionUnit = p.DimensionUnit,
            HSCode = p.HSCode,
            UrunPaketAdedi = p.UrunPaketAdedi,
            Birim = p.Birim,
            Birim2 = p.Birim2,
            DonusumOrani = p.DonusumOrani,
            NetWeight = p.NetWeight,
            GrossWeight = p.GrossWeight,
            CBM = p.CBM,
            WeightUnit = p.WeightUnit,
            BirimAgirlik = p.BirimAgirlik,
            CompanyId = p.CompanyId,
            CreatedByUserId = p.CreatedByUserId
        };
        // isNew false also makes the product-code input read-only in RenderEditForm, since the
        // code together with the company identifies the record being edited.
        isNew = false; showModal = true;
    }

    private void CloseModal() => showModal = false;

    /// <summary>
    /// Validation runs before isSaving is set, so a rejected form never shows the spinner: code and
    /// name must be non-blank and the package quantity at least 1. On success the modal closes and
    /// the list reloads; on failure the modal stays open with the message returned by the data
    /// layer.
    /// </summary>
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(editItem.StokKodu) || string.IsNullOrWhiteSpace(editItem.StokAdi))
        { NotificationService.ShowError(Localizer.Get("Please fill in required fields.")); return; }
        if (editItem.UrunPaketAdedi <= 0)
        { NotificationService.ShowError(Localizer.Get("Package quantity required")); return; }

        isSaving = true;
        try
        {
            var (ok, err) = await StockData.SaveProductAsync(editItem);
            if (ok)
            {
                NotificationService.ShowSuccess(Localizer.Get("Saved successfully."));
                showModal = false;
                await LoadAsync();
            }
            else NotificationService.ShowError(err);
        }
        finally { isSaving = false; }
    }

    /// <summary>
    /// Asks for confirmation showing the product code and stops if declined. The delete uses the
    /// row's own CompanyId rather than the page's companyId; success reloads the list and failure
    /// shows the returned message.
    /// </summary>
    private async Task DeleteProductAsync(StockCard p)
    {
        if (!await NotificationService.AskConfirmationAsync(Localizer.Get("Do you confirm deletion?") + " (" + p.StokKodu + ")")) return;

        var (ok, err) = await StockData.DeleteProductAsync(p.StokKodu, p.CompanyId);
        if (ok)
        { NotificationService.ShowSuccess(Localizer.Get("Deleted successfully.")); await LoadAsync(); }
        else NotificationService.ShowError(err);
    }

    // ── Photo Modal ───────────────────────────────────────────────────────────

    private async Task OpenPhotoModal(StockCard p)
    {
        // Resetting the file and preview first drops any selection made for another product. The
        // modal is shown before the await, so it opens at once and the current photo appears once
        // ResolveSrcAsync returns; a product without ImagePath skips the lookup.
        photoProduct = p;
        photoFile = null;
        photoPreviewUrl = string.Empty;
        showPhotoModal = true;
        existingPhotoSrc = string.IsNullOrEmpty(p.ImagePath)
            ? string.Empty
            : await FileService.ResolveSrcAsync(p.ImagePath);
    }

    /// <summary>
    /// Clears every piece of photo-modal state, including the resolved current photo, so the next
    /// open starts from nothing.
    /// </summary>
    private void ClosePhotoModal()
    {
        showPhotoModal = false;
        photoProduct = null;
        photoFile = null;
        photoPreviewUrl = string.Empty;
        existingPhotoSrc = string.Empty;
    }

    private async Task OnPhotoFileSelected(InputFileChangeEventArgs e)
    {
        // The file is kept even when the preview below fails, so the Save button enables and
        // SavePhotoAsync can still read it with its own larger limit.
        photoFile = e.File;
        // Build a data-URL preview (max 5 MB)
        try
        {
            // OpenReadStream throws when the file is larger than the given limit; that and any
            // other read failure land in the catch, which only clears the preview.
            using var stream = photoFile.OpenReadStream(maxAllowedSize: 5 * 1024 * 1024);
            using var ms = new System.IO.MemoryStream();
            await stream.CopyToAsync(ms);
            var b64 = Convert.ToBase64String(ms.ToArray());
            var ct = photoFile.ContentType;
            // A data URL needs a media type, so an empty content type from the browser falls back
            // to image/jpeg.
            if (string.IsNullOrEmpty(ct)) ct = "image/jpeg";
            photoPreviewUrl = $"data:{ct};base64,{b64}";
        }
        catch
        {
            photoPreviewUrl = string.Empty;
        }
    }

    /// <summary>
    /// Reads the same browser file again through a new stream, allowing up to 20 MB, and uploads it
    /// targeted at this product's image. A failed result shows its error and leaves the modal open
    /// for a retry. A queued result is announced with its own message but still closes the modal
    /// and reloads. Only IOException is caught here; other exceptions propagate after isPhotoSaving
    /// is reset.
    /// </summary>
    private async Task SavePhotoAsync()
    {
        if (photoFile == null || photoProduct == null) return;
        isPhotoSaving = true;
        try
        {
            await using var stream = photoFile.OpenReadStream(maxAllowedSize: 20 * 1024 * 1024);
            var result = await FileService.UploadAsync(
                stream,
                photoFile.Name,
                photoFile.ContentType,
                "product-photo",
                companyId,
                userId,
                EvtaVex.Shared.Model.FileTarget.ForStockImage(photoProduct.StokKodu));
            if (!result.Success)
            {
                NotificationService.ShowError(Localizer.Get("Upload error") + ": " + result.Error);
                return;
            }
            NotificationService.ShowSuccess(result.Queued ? Localizer.Get("Offline - queued for upload") : Localizer.Get("Photo uploaded successfully."));
            showPhotoModal = false;
            await LoadAsync();
        }
        catch (IOException ex)
        {
            NotificationService.ShowError(Localizer.Get("Upload error") + ": " + ex.Message);
        }
        finally { isPhotoSaving = false; }
    }

    // ── Guide Modal ───────────────────────────────────────────────────────────

    private void OpenGuideModal(StockCard p)
    {
        // Prefills the link box with the product's current GuidePath. guideFile is not reset here;
        // CloseGuideModal clears it.
        guideProduct = p;
        guideLink = p.GuidePath ?? string.Empty;
        showGuideModal = true;
    }

    /// <summary>
    /// Clears the product, link and chosen file so the next guide modal starts empty.
    /// </summary>
    private void CloseGuideModal()
    {
        showGuideModal = false;
        guideProduct = null;
        guideLink = string.Empty;
        guideFile = null;
    }

    /// <summary>
    /// Only records the chosen file; unlike the photo modal no preview is built, and the file is
    /// read only when saving.
    /// </summary>
    private void OnGuideFileSelected(InputFileChangeEventArgs e)
    {
        guideFile = e.File;
    }

    /// <summary>
    /// A chosen file wins: it is uploaded targeted at the product's guide and the link is ignored.
    /// Otherwise a non-blank link is trimmed and stored directly with UpdateStockCardGuideAsync.
    /// With neither, the method returns and the modal stays open, the case in which the Save button
    /// is already disabled. Every failure path returns before the modal closes, so the user can
    /// retry.
    /// </summary>
    private async Task SaveGuideAsync()
    {
        if (guideProduct == null) return;
        isGuideSaving = true;
        try
        {
            FileUploadResult result;
            if (guideFile != null)
            {
                await using var stream = guideFile.OpenReadStream(maxAllowedSize: 20 * 1024 * 1024);
                result = await FileService.UploadAsync(
                    stream,
                    guideFile.Name,
                    guideFile.ContentType,
                    "guide",
                    companyId,
                    userId,
                    EvtaVex.Shared.Model.FileTarget.ForStockGuide(guideProduct.StokKodu));
                if (!result.Success)
                {
                    NotificationService.ShowError(Localizer.Get("Upload error") + ": " + result.Error);
                    return;
                }
                NotificationService.ShowSuccess(result.Queued ? Localizer.Get("Offline - queued for upload") : Localizer.Get("Guide uploaded successfully."));
            }
            else if (!string.IsNullOrWhiteSpace(guideLink))
            {
                // Save as URL reference
                var (ok, err) = await StockData.UpdateStockCardGuideAsync(
                    guideProduct.StokKodu, companyId, guideLink.Trim());
                if (!ok)
                {
                    NotificationService.ShowError(err);
                    return;
                }
                NotificationService.ShowSuccess(Localizer.Get("Guide uploaded successfully."));
            }
            else
            {
                return;
            }
            // Reached only after one branch succeeded; the reload refreshes GuidePath and the
            // colour of the row's Guide button.
            showGuideModal = false;
            await LoadAsync();
        }
        catch (IOException ex)
        {
            NotificationService.ShowError(Localizer.Get("Upload error") + ": " + ex.Message);
        }
        finally { isGuideSaving = false; }
    }

    // ── Rendering ─────────────────────────────────────────────────────────────

    private const string SpinnerMarkup = "<span class=\"spinner-border spinner-border-sm me-1\"></span>";
    /// <summary>
    /// Shared markup and CSS: NoValueMarkup is the muted dash shown when a product has no
    /// dimensions, and the two Dim classes size the five fields of the dimensions row.
    /// </summary>
    private const string NoValueMarkup = "<span class=\"text-muted\">—</span>";
    private const string DimColClass = "col-6 col-sm-3 col-md-2";
    private const string DimLabelClass = "form-label mb-0 small text-muted";

    /// <summary>
    /// Emits the page title, the list view with its paging values and fragments, the filter modal,
    /// and then whichever of the other modals is open. Sequence numbers are literal constants so
    /// the diff can match frames between renders; each conditional block and helper opens its own
    /// region, so helpers can restart numbering at 0 without clashing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, Localizer.Get("Product Entry"))));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "container-fluid");
        builder.OpenComponent<RecordListView<StockCard>>(4);
        // The list view receives only the current page's rows, while TotalItems passes the full
        // filtered count for paging; e.g. 45 matching rows at 20 per page give pages of 20, 20 and
        // 5.
        builder.AddComponentParameter(5, "Items", PagedRecords);
        builder.AddComponentParameter(6, "IsLoading", isLoading);
        // Twelve spans the eleven optional data columns plus the action column.
        builder.AddComponentParameter(7, "ColSpan", 12);
        builder.AddComponentParameter(8, "SkeletonHeight", "320px");
        builder.AddComponentParameter(9, "TotalItems", filteredRecords.Count);
        builder.AddComponentParameter(10, "PageSize", pageSize);
        builder.AddComponentParameter(11, "CurrentPage", currentPage);
        builder.AddComponentParameter(12, "OnPageChanged", EventCallback.Factory.Create<int>(this, HandlePageChanged));
        builder.AddComponentParameter(13, "OnPageSizeChanged", EventCallback.Factory.Create<int>(this, HandlePageSizeChanged));
        // The fragments are methods of this instance, so they read the current fields each time
        // the list view renders them.
        builder.AddComponentParameter(14, "Toolbar", (RenderFragment)RenderToolbar);
        builder.AddComponentParameter(15, "PrimaryAction", (RenderFragment)RenderPrimaryAction);
        builder.AddComponentParameter(16, "TableHead", (RenderFragment)RenderTableHead);
        builder.AddComponentParameter(17, "TableRow", (RenderFragment<StockCard>)RenderTableRow);
        builder.AddComponentParameter(18, "Card", (RenderFragment<StockCard>)RenderCard);
        builder.CloseComponent();
        builder.CloseElement();

        // ColFilterModal is rendered on every pass with FilterCol set to the column being edited,
        // or null when none is. Typed values and operator changes come back through the two change
        // callbacks, so ApplyFilterModal sees the latest draft.
        builder.OpenComponent<ColFilterModal>(19);
        builder.AddComponentParameter(20, "FilterCol", filterModalCol);
        builder.AddComponentParameter(21, "Label", filterModalLabel);
        builder.AddComponentParameter(22, "FieldType", filterModalFieldType);
        builder.AddComponentParameter(23, "FilterValue", filterModalValue);
        builder.AddComponentParameter(24, "DateOp", filterModalDateOp);
        builder.AddComponentParameter(25, "FilterValueChanged", EventCallback.Factory.Create<string>(this, (string v) => filterModalValue = v));
        builder.AddComponentParameter(26, "DateOpChanged", EventCallback.Factory.Create<string>(this, (string op) => filterModalDateOp = op));
        builder.AddComponentParameter(27, "FilterApplied", EventCallback.Factory.Create(this, ApplyFilterModal));
        builder.AddComponentParameter(28, "FilterCleared", EventCallback.Factory.Create(this, ClearFilterModal));
        builder.AddComponentParameter(29, "Closed", EventCallback.Factory.Create(this, CloseFilterModal));
        builder.CloseComponent();

        if (showHideColumns)
        {
            builder.OpenRegion(30);
            RenderColumnsModal(builder);
            builder.CloseRegion();
        }

        // The title switches between Add and Update on isNew; Save is disabled and shows its
        // spinner while isSaving is true.
        if (showModal)
        {
            RenderModal(builder, 31, "modal-dialog modal-xl",
                (isNew ? Localizer.Get("Add") : Localizer.Get("Update")) + " – " + Localizer.Get("Product Entry"),
                CloseModal, RenderEditForm, SaveFooter(CloseModal, SaveAsync, isSaving, isSaving));
        }

        // Save stays disabled until a photo is chosen and while an upload runs; the spinner
        // follows isPhotoSaving alone.
        if (showPhotoModal)
        {
            RenderModal(builder, 32, "modal-dialog modal-md",
                Localizer.Get("Photo") + " – " + photoProduct?.StokKodu + " " + photoProduct?.StokAdi,
                ClosePhotoModal, RenderPhotoBody,
                SaveFooter(ClosePhotoModal, SavePhotoAsync, photoFile == null || isPhotoSaving, isPhotoSaving));
        }

        // Save needs a chosen file or a non-blank link, and is disabled while the guide is being
        // saved.
        if (showGuideModal)
        {
            RenderModal(builder, 33, "modal-dialog modal-md",
                Localizer.Get("Guide") + " – " + guideProduct?.StokKodu + " " + guideProduct?.StokAdi,
                CloseGuideModal, RenderGuideBody,
                SaveFooter(CloseGuideModal, SaveGuideAsync,
                    (guideFile == null && string.IsNullOrWhiteSpace(guideLink)) || isGuideSaving, isGuideSaving));
        }
    }

    /// <summary>
    /// Clear Filters runs ClearFiltersAsync, which also refetches; the export button is disabled
    /// and shows a spinner while isExporting is true.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-outline-secondary btn-sm");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFiltersAsync));
        builder.AddContent(3, Localizer.Get("Clear Filters"));
        builder.CloseElement();
        builder.AddContent(4, " ");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "btn btn-outline-success btn-sm");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcelAsync));
        builder.AddAttribute(8, "disabled", isExporting);
        if (isExporting) builder.AddMarkupContent(9, SpinnerMarkup);
        builder.AddContent(10, Localizer.Get("Export to Excel"));
        builder.CloseElement();
        builder.AddContent(11, " ");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "btn btn-outline-secondary btn-sm");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showHideColumns = true));
        builder.AddContent(15, Localizer.Get("Hide Columns"));
        builder.CloseElement();
    }

    /// <summary>
    /// Adding navigates to the relative path products/add rather than opening the edit modal used
    /// for updates.
    /// </summary>
    private void RenderPrimaryAction(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-success btn-sm");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("products/add")));
        builder.AddContent(3, Localizer.Get("Add New"));
        builder.CloseElement();
    }

    /// <summary>
    /// Each header uses the same visibility flag as its body cell, so columns stay aligned. The
    /// Dimensions header filters under the "Dimensions" key but sorts on "CBM". The last,
    /// fixed-width header sits over the row actions.
    /// </summary>
    private void RenderTableHead(RenderTreeBuilder builder)
    {
        if (UShowStokKodu) RenderColHeader(builder, 0, "StokKodu", Localizer.Get("Product Code"), null, "StokKodu", "string");
        if (UShowStokAdi) RenderColHeader(builder, 1, "StokAdi", Localizer.Get("Product Name"), null, "StokAdi", "string");
        if (UShowModel) RenderColHeader(builder, 2, "Model", Localizer.Get("Model"), null, "Model", "string");
        if (UShowType) RenderColHeader(builder, 3, "Type", Localizer.Get("Type"), null, "Type", "string");
        if (UShowDimensions) RenderColHeader(builder, 4, "Dimensions", Localizer.Get("Dimensions"), null, "CBM", "string");
        if (UShowCBM) RenderColHeader(builder, 5, "CBM", Localizer.Get("CBM"), "90px", "CBM", "float");
        if (UShowNetWeight) RenderColHeader(builder, 6, "NetWeight", Localizer.Get("Net Weight"), "95px", "NetWeight", "float");
        if (UShowGrossWeight) RenderColHeader(builder, 7, "GrossWeight", Localizer.Get("Gross Weight"), "95px", "GrossWeight", "float");
        if (UShowUnitPrice) RenderColHeader(builder, 8, "UnitPrice", Localizer.Get("Unit Price"), null, "UnitPrice", "float");
        if (UShowHSCode) RenderColHeader(builder, 9, "HSCode", Localizer.Get("HS Code"), null, "HSCode", "string");
        if (UShowPkgUnit) RenderColHeader(builder, 10, "PkgUnit", Localizer.Get("Pkg/Unit"), "80px", "PkgUnit", "int");
        builder.AddMarkupContent(11, "<th style=\"width:170px\"></th>");
    }

    /// <summary>
    /// Each header gets its own region. The callbacks capture sortKey, col, fieldType and label, so
    /// a click calls SetSort or OpenFilterModal for exactly this column; Width is passed only when
    /// one is given.
    /// </summary>
    private void RenderColHeader(RenderTreeBuilder builder, int seq, string col, string label, string? width, string sortKey, string fieldType)
    {
        builder.OpenRegion(seq);
        builder.OpenComponent<ColHeader>(0);
        builder.AddComponentParameter(1, "ColName", col);
        builder.AddComponentParameter(2, "Label", label);
        if (width != null) builder.AddComponentParameter(3, "Width", width);
        builder.AddComponentParameter(4, "SortCol", sortCol);
        builder.AddComponentParameter(5, "SortAsc", sortAsc);
        builder.AddComponentParameter(6, "FilterValue", GetF(col));
        builder.AddComponentParameter(7, "SortClicked", EventCallback.Factory.Create(this, () => SetSort(sortKey)));
        builder.AddComponentParameter(8, "FilterToggled", EventCallback.Factory.Create(this, () => OpenFilterModal(col, fieldType, label)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Any single positive dimension counts, e.g. width 10 with length and height 0 still shows 10
    /// × 0 × 0 instead of the dash.
    /// </summary>
    private static bool HasDimensions(StockCard p) => p.Width > 0 || p.Length > 0 || p.Height > 0;

    /// <summary>
    /// Cells follow the header's order and flags; the Dimensions cell shows the three values
    /// separated by × with the unit in small muted text, or the dash placeholder.
    /// </summary>
    private RenderFragment RenderTableRow(StockCard p) => builder =>
    {
        builder.OpenElement(0, "tr");
        if (UShowStokKodu) RenderCell(builder, 1, "text-break", p.StokKodu);
        if (UShowStokAdi) RenderCell(builder, 2, "text-break", p.StokAdi);
        if (UShowModel) RenderCell(builder, 3, "text-break", p.Model);
        if (UShowType) RenderCell(builder, 4, "text-break", p.Type);
        if (UShowDimensions)
        {
            builder.OpenElement(5, "td");
            builder.AddAttribute(6, "class", "text-break");
            if (HasDimensions(p))
            {
                builder.OpenElement(7, "span");
                builder.AddContent(8, $"{p.Width} × {p.Length} × {p.Height} ");
                builder.OpenElement(9, "small");
                builder.AddAttribute(10, "class", "text-muted");
                builder.AddContent(11, p.DimensionUnit);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(12, NoValueMarkup);
            }
            builder.CloseElement();
        }
        if (UShowCBM) RenderCell(builder, 13, "text-end", p.CBM.ToString("0.0000"));
        if (UShowNetWeight) RenderCell(builder, 14, "text-end", p.NetWeight.ToString("0.00"));
        if (UShowGrossWeight) RenderCell(builder, 15, "text-end", p.GrossWeight.ToString("0.00"));
        if (UShowUnitPrice) RenderCell(builder, 16, "text-end", $"{p.PriceCurrency} {p.UnitPrice:0.00}");
        if (UShowHSCode) RenderCell(builder, 17, "text-break", p.HSCode);
        if (UShowPkgUnit) RenderCell(builder, 18, "text-center", p.UrunPaketAdedi.ToString());
        builder.OpenElement(19, "td");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex flex-wrap gap-1");
        RenderRowActions(builder, 22, p, "btn-sm py-0 px-1");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Wrapping each cell in a region keyed by seq keeps sequence numbers distinct and stable while
    /// conditional cells come and go.
    /// </summary>
    private static void RenderCell(RenderTreeBuilder builder, int seq, string cssClass, string? text)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shared by table rows and cards with different size classes. The Photo and Guide buttons are
    /// coloured when the product already has an ImagePath or GuidePath and grey otherwise. Each
    /// lambda captures p, so a click acts on that product.
    /// </summary>
    private void RenderRowActions(RenderTreeBuilder builder, int seq, StockCard p, string sizeClass)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-outline-primary " + sizeClass);
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditProduct(p)));
        builder.AddContent(3, Localizer.Get("Update"));
        builder.CloseElement();
        builder.AddContent(4, " ");
        builder.OpenComponent<WriteButton>(5);
        builder.AddComponentParameter(6, "Class", "btn btn-outline-danger " + sizeClass);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create(this, () => DeleteProductAsync(p)));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer.Get("Delete"))));
        builder.CloseComponent();
        builder.AddContent(9, " ");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "btn " + (string.IsNullOrEmpty(p.ImagePath) ? "btn-outline-secondary" : "btn-outline-success") + " " + sizeClass);
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPhotoModal(p)));
        builder.AddContent(13, Localizer.Get("Photo"));
        builder.CloseElement();
        builder.AddContent(14, " ");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "btn " + (string.IsNullOrEmpty(p.GuidePath) ? "btn-outline-secondary" : "btn-outline-info") + " " + sizeClass);
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenGuideModal(p)));
        builder.AddContent(18, Localizer.Get("Guide"));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The front shows name, model, type and price; the back shows dimensions, the CBM and weight
    /// stats, HS code and package quantity; Actions reuses the same row buttons with a larger size
    /// class.
    /// </summary>
    private RenderFragment RenderCard(StockCard p) => builder =>
    {
        builder.OpenComponent<FlipCard>(0);
        builder.AddComponentParameter(1, "Title", p.StokKodu);
        builder.AddComponentParameter(2, "Accent", "#2DD4BF");
        builder.AddComponentParameter(3, "Front", (RenderFragment)(front =>
        {
            front.OpenElement(0, "div");
            front.AddAttribute(1, "class", "flip-card-name");
            front.AddContent(2, p.StokAdi);
            front.CloseElement();
            RenderFlipField(front, 3, Localizer.Get("Model"), p.Model);
            RenderFlipField(front, 4, Localizer.Get("Type"), p.Type);
            RenderFlipField(front, 5, Localizer.Get("Unit Price"), $"{p.PriceCurrency} {p.UnitPrice:0.00}");
        }));
        builder.AddComponentParameter(4, "Back", (RenderFragment)(back =>
        {
            RenderFlipField(back, 0, Localizer.Get("Dimensions"), value =>
            {
                if (HasDimensions(p))
                    value.AddContent(0, $"{p.Width} × {p.Length} × {p.Height} {p.DimensionUnit}");
                else
                    value.AddMarkupContent(1, NoValueMarkup);
            });
            back.OpenElement(1, "div");
            back.AddAttribute(2, "class", "flip-stats");
            RenderFlipStat(back, 3, p.CBM.ToString("0.0000"), Localizer.Get("CBM"));
            RenderFlipStat(back, 4, p.NetWeight.ToString("0.00"), Localizer.Get("Net Weight"));
            RenderFlipStat(back, 5, p.GrossWeight.ToString("0.00"), Localizer.Get("Gross Weight"));
            back.CloseElement();
            RenderFlipField(back, 6, Localizer.Get("HS Code"), p.HSCode);
            RenderFlipField(back, 7, Localizer.Get("Pkg/Unit"), p.UrunPaketAdedi.ToString());
        }));
        builder.AddComponentParameter(5, "Actions", (RenderFragment)(actions => RenderRowActions(actions, 0, p, "btn-sm")));
        builder.CloseComponent();
    };

    /// <summary>
    /// Wraps the text in a fragment and defers to the fragment overload, so text and custom content
    /// produce the same field markup.
    /// </summary>
    private static void RenderFlipField(RenderTreeBuilder builder, int seq, string label, string? value) =>
        RenderFlipField(builder, seq, label, content => content.AddContent(0, value));

    private static void RenderFlipField(RenderTreeBuilder builder, int seq, string label, RenderFragment value)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flip-field");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "flip-field-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.AddContent(5, " ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "flip-field-value");
        builder.AddContent(8, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one value above its label inside a region keyed by seq, used for the CBM and weight
    /// figures on the card back.
    /// </summary>
    private static void RenderFlipStat(RenderTreeBuilder builder, int seq, string value, string label)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "flip-stat-value");
        builder.AddContent(3, value);
        builder.CloseElement();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flip-stat-label");
        builder.AddContent(6, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The checkboxes write straight into the flags, so the table changes as they are clicked. The
    /// close button only hides the modal, leaving the changed flags in place for this visit without
    /// saving them; Save Selection persists them.
    /// </summary>
    private void RenderColumnsModal(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal show d-block");
        builder.AddAttribute(2, "tabindex", "-1");
        builder.AddAttribute(3, "style", "background-color:rgba(0,0,0,0.5);");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-dialog");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-content");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-header");
        builder.OpenElement(10, "h5");
        builder.AddAttribute(11, "class", "modal-title");
        builder.AddContent(12, Localizer.Get("Change Visibility"));
        builder.CloseElement();
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "btn-close");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showHideColumns = false));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "modal-body");
        builder.OpenComponent<WriteButton>(19);
        builder.AddComponentParameter(20, "Class", "btn btn-primary btn-sm mb-3");
        builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, SaveUrunColumnPreferencesAsync));
        builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer.Get("Save Selection"))));
        builder.CloseComponent();
        RenderVisibilityCheck(builder, 23, "ucol1", UShowStokKodu, v => UShowStokKodu = v, Localizer.Get("Product Code"));
        RenderVisibilityCheck(builder, 24, "ucol2", UShowStokAdi, v => UShowStokAdi = v, Localizer.Get("Product Name"));
        RenderVisibilityCheck(builder, 25, "ucol3", UShowModel, v => UShowModel = v, Localizer.Get("Model"));
        RenderVisibilityCheck(builder, 26, "ucol4", UShowType, v => UShowType = v, Localizer.Get("Type"));
        RenderVisibilityCheck(builder, 27, "ucol5", UShowDimensions, v => UShowDimensions = v, Localizer.Get("Dimensions"));
        RenderVisibilityCheck(builder, 28, "ucol6", UShowCBM, v => UShowCBM = v, Localizer.Get("CBM"));
        RenderVisibilityCheck(builder, 29, "ucol7", UShowNetWeight, v => UShowNetWeight = v, Localizer.Get("Net Weight"));
        RenderVisibilityCheck(builder, 30, "ucol8", UShowGrossWeight, v => UShowGrossWeight = v, Localizer.Get("Gross Weight"));
        RenderVisibilityCheck(builder, 31, "ucol9", UShowUnitPrice, v => UShowUnitPrice = v, Localizer.Get("Unit Price"));
        RenderVisibilityCheck(builder, 32, "ucol10", UShowHSCode, v => UShowHSCode = v, Localizer.Get("HS Code"));
        RenderVisibilityCheck(builder, 33, "ucol11", UShowPkgUnit, v => UShowPkgUnit = v, Localizer.Get("Pkg/Unit"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderVisibilityCheck(RenderTreeBuilder builder, int seq, string id, bool value, Action<bool> setter, string label)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-check");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "class", "form-check-input");
        builder.AddAttribute(4, "type", "checkbox");
        builder.AddAttribute(5, "id", id);
        builder.AddAttribute(6, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "form-check-label");
        builder.AddAttribute(10, "for", id);
        builder.AddContent(11, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Common shell for the edit, photo and guide modals: a full-screen semi-transparent backdrop
    /// div, a header whose close button calls onClose, the body fragment and the footer fragment.
    /// </summary>
    private void RenderModal(RenderTreeBuilder builder, int seq, string dialogClass, string title, Action onClose, RenderFragment body, RenderFragment footer)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal d-block");
        builder.AddAttribute(2, "tabindex", "-1");
        builder.AddAttribute(3, "style", "background:rgba(0,0,0,0.4)");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", dialogClass);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-content");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-header py-2");
        builder.OpenElement(10, "h6");
        builder.AddAttribute(11, "class", "modal-title");
        builder.AddContent(12, title);
        builder.CloseElement();
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "btn-close");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClose));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "modal-body");
        builder.AddContent(18, body);
        builder.CloseElement();
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "modal-footer py-2");
        builder.AddContent(21, footer);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Cancel calls onCancel and Save is a WriteButton calling onSave. disabled and busy are
    /// separate so the photo and guide modals can keep Save disabled without showing a spinner.
    /// </summary>
    private RenderFragment SaveFooter(Action onCancel, Func<Task> onSave, bool disabled, bool busy) => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-secondary btn-sm");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onCancel));
        builder.AddContent(3, Localizer.Get("Cancel"));
        builder.CloseElement();
        builder.AddContent(4, " ");
        builder.OpenComponent<WriteButton>(5);
        builder.AddComponentParameter(6, "Class", "btn btn-primary btn-sm");
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create(this, onSave));
        builder.AddComponentParameter(8, "Disabled", disabled);
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(content =>
        {
            if (busy) content.AddMarkupContent(0, SpinnerMarkup);
            content.AddContent(1, Localizer.Get("Save"));
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Every input writes straight into editItem through its setter; nothing is validated here,
    /// SaveAsync does that.
    /// </summary>
    private void RenderEditForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row g-2");
        // The product code is editable only when isNew is true.
        RenderField(builder, 2, "col-12 col-sm-6 col-md-3", Localizer.Get("Product Code"), true,
            TextInput(editItem.StokKodu, v => editItem.StokKodu = v, !isNew));
        RenderField(builder, 3, "col-12 col-sm-6 col-md-5", Localizer.Get("Product Name"), true,
            TextInput(editItem.StokAdi, v => editItem.StokAdi = v));
        RenderField(builder, 4, "col-12 col-sm-6 col-md-4", Localizer.Get("Model"), false,
            TextInput(editItem.Model, v => editItem.Model = v));
        RenderField(builder, 5, "col-12 col-sm-6 col-md-4", Localizer.Get("Type"), false,
            TextInput(editItem.Type, v => editItem.Type = v));

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-12");
        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "form-label mb-1 small fw-semibold");
        builder.AddContent(10, Localizer.Get("Dimensions"));
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "row g-2");
        // Each dimension and unit change reruns RecalcCBM, so CBM follows the dimensions while all
        // three are positive.
        RenderField(builder, 13, DimColClass, Localizer.Get("Width (En)"), false,
            NumberInput(editItem.Width, v => { editItem.Width = v; RecalcCBM(); }, "0.01"), DimLabelClass);
        RenderField(builder, 14, DimColClass, Localizer.Get("Length (Boy)"), false,
            NumberInput(editItem.Length, v => { editItem.Length = v; RecalcCBM(); }, "0.01"), DimLabelClass);
        RenderField(builder, 15, DimColClass, Localizer.Get("Height (Yük.)"), false,
            NumberInput(editItem.Height, v => { editItem.Height = v; RecalcCBM(); }, "0.01"), DimLabelClass);
        RenderField(builder, 16, DimColClass, Localizer.Get("Dim. Unit"), false,
            SelectInput(editItem.DimensionUnit, v => { editItem.DimensionUnit = v; RecalcCBM(); },
                DimUnits.Select(u => (u, u)), appSettings.LockDimensionUnit), DimLabelClass);
        // CBM stays editable; a typed value holds until the next dimension or unit change with all
        // three dimensions positive overwrites it.
        RenderField(builder, 17, DimColClass + " d-flex flex-column justify-content-end", Localizer.Get("CBM") + " (m³)", false, content =>
        {
            content.AddContent(0, NumberInput(editItem.CBM, v => editItem.CBM = v, "0.000001"));
            content.OpenElement(1, "div");
            content.AddAttribute(2, "class", "form-text text-muted");
            content.AddAttribute(3, "style", "font-size:0.7rem;");
            content.AddContent(4, Localizer.Get("Auto-calculated"));
            content.CloseElement();
        }, DimLabelClass);
        builder.CloseElement();
        builder.CloseElement();

        RenderField(builder, 18, "col-12 col-sm-6 col-md-2", Localizer.Get("Weight Unit"), false,
            SelectInput(editItem.WeightUnit, v => editItem.WeightUnit = v, WeightUnits.Select(u => (u, u)), appSettings.LockWeightUnit));
        RenderField(builder, 19, "col-12 col-sm-6 col-md-2", Localizer.Get("Net Weight"), false,
            NumberInput(editItem.NetWeight, v => editItem.NetWeight = v, "0.01"));
        RenderField(builder, 20, "col-12 col-sm-6 col-md-2", Localizer.Get("Gross Weight"), false,
            NumberInput(editItem.GrossWeight, v => editItem.GrossWeight = v, "0.01"));
        RenderField(builder, 21, "col-12 col-sm-6 col-md-2", Localizer.Get("Unit Weight"), false,
            NumberInput(editItem.BirimAgirlik, v => editItem.BirimAgirlik = v, "0.0001"));
        // Currency select and amount share one input group; passing null for min leaves the amount
        // input without a min attribute.
        RenderField(builder, 22, "col-12 col-sm-6 col-md-3", Localizer.Get("Unit Price"), false, content =>
        {
            content.OpenElement(0, "div");
            content.AddAttribute(1, "class", "input-group input-group-sm");
            content.AddContent(2, SelectInput(editItem.PriceCurrency, v => editItem.PriceCurrency = v,
                Currencies.Select(c => (c, c)), appSettings.LockCurrency, "max-width:90px;"));
            content.AddContent(3, NumberInput(editItem.UnitPrice, v => editItem.UnitPrice = v, "0.01", null));
            content.CloseElement();
        });
        RenderField(builder, 23, "col-12 col-sm-6 col-md-3", Localizer.Get("HS Code"), false,
            TextInput(editItem.HSCode, v => editItem.HSCode = v));
        // An int binder with invariant culture; the min of 1 is a browser hint, and SaveAsync's
        // check is what rejects 0 or less.
        RenderField(builder, 24, "col-12 col-sm-6 col-md-3", Localizer.Get("Pkg/Unit"), true, content =>
        {
            content.OpenElement(0, "input");
            content.AddAttribute(1, "type", "number");
            content.AddAttribute(2, "min", "1");
            content.AddAttribute(3, "step", "1");
            content.AddAttribute(4, "class", "form-control form-control-sm");
            content.AddAttribute(5, "value", BindConverter.FormatValue(editItem.UrunPaketAdedi, CultureInfo.InvariantCulture));
            content.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => editItem.UrunPaketAdedi = v, editItem.UrunPaketAdedi, CultureInfo.InvariantCulture));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
        });
        RenderField(builder, 25, "col-12 col-sm-6 col-md-3", Localizer.Get("Unit"), true,
            SelectInput(editItem.Birim, v => editItem.Birim = v,
                Enumeration.GetBirimListesi().Select(i => (i.Kod, i.Ad)), withEmpty: true));
        // The second unit appears only when IsFloatBirim is true for the chosen unit and lists
        // only units for which it is false. Birim2 keeps its value when the field is hidden again.
        if (Enumeration.IsFloatBirim(editItem.Birim))
        {
            RenderField(builder, 26, "col-12 col-sm-6 col-md-3", Localizer.Get("Unit 2"), true, content =>
            {
                content.AddContent(0, SelectInput(editItem.Birim2, v => editItem.Birim2 = v,
                    Enumeration.GetBirimListesi().Where(u => !Enumeration.IsFloatBirim(u.Kod)).Select(u => (u.Kod, u.Ad)),
                    withEmpty: true));
                content.OpenElement(1, "div");
                content.AddAttribute(2, "class", "form-text text-warning small");
                content.AddContent(3, Localizer.Get("A second unit is required for units such as Kg, Lt, Metre..."));
                content.CloseElement();
            });
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps a label and an input in a column div; required only adds a red asterisk and enforces
    /// nothing.
    /// </summary>
    private static void RenderField(RenderTreeBuilder builder, int seq, string colClass, string label, bool required,
        RenderFragment input, string labelClass = "form-label mb-1 small")
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", colClass);
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", labelClass);
        builder.AddContent(4, label);
        if (required)
        {
            builder.AddContent(5, " ");
            builder.AddMarkupContent(6, "<span class=\"text-danger\">*</span>");
        }
        builder.CloseElement();
        builder.AddContent(7, input);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Binds on the browser's change event, so the value is written when the user commits the edit
    /// rather than on each keystroke.
    /// </summary>
    private RenderFragment TextInput(string? value, Action<string?> setter, bool disabled = false, string? placeholder = null) => builder =>
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "class", "form-control form-control-sm");
        if (placeholder != null) builder.AddAttribute(2, "placeholder", placeholder);
        builder.AddAttribute(3, "disabled", disabled);
        builder.AddAttribute(4, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    };

    /// <summary>
    /// Formats and parses with invariant culture, matching the dot separator of number inputs,
    /// whereas the list filters parse with the current culture. The default min of "0" is a browser
    /// hint only.
    /// </summary>
    private RenderFragment NumberInput(decimal value, Action<decimal> setter, string step, string? min = "0") => builder =>
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "number");
        builder.AddAttribute(2, "step", step);
        if (min != null) builder.AddAttribute(3, "min", min);
        builder.AddAttribute(4, "class", "form-control form-control-sm");
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    };

    private RenderFragment SelectInput(string? value, Action<string?> setter, IEnumerable<(string Value, string Text)> options,
        bool disabled = false, string? style = null, bool withEmpty = false) => builder =>
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "form-select form-select-sm");
        if (style != null) builder.AddAttribute(2, "style", style);
        builder.AddAttribute(3, "disabled", disabled);
        builder.AddAttribute(4, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        if (withEmpty)
        {
            // The leading "--" option gets a value attribute with no text, so it can stand for
            // "nothing chosen" in required selects.
            builder.OpenElement(6, "option");
            builder.AddAttribute(7, "value");
            builder.AddContent(8, "--");
            builder.CloseElement();
        }
        // The loop reuses sequence numbers 9 to 11 for every option, the usual pattern for
        // repeated content in a render tree.
        foreach (var (optionValue, optionText) in options)
        {
            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", optionValue);
            builder.AddContent(11, optionText);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private void RenderPhotoBody(RenderTreeBuilder builder)
    {
        if (!string.IsNullOrEmpty(existingPhotoSrc))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3 text-center");
            RenderPhotoPreview(builder, 2, Localizer.Get("Current Photo"), existingPhotoSrc, "300px");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "alert alert-light py-2 text-center text-muted small mb-3");
            builder.AddContent(5, Localizer.Get("No Photo"));
            builder.CloseElement();
        }
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "mb-2");
        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "form-label mb-1 small");
        builder.AddContent(10, Localizer.Get("Select New Photo"));
        builder.CloseElement();
        builder.OpenComponent<InputFile>(11);
        builder.AddComponentParameter(12, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnPhotoFileSelected));
        builder.AddComponentParameter(13, "accept", "image/*");
        builder.AddComponentParameter(14, "class", "form-control form-control-sm");
        builder.CloseComponent();
        builder.CloseElement();
        if (!string.IsNullOrEmpty(photoPreviewUrl))
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "text-center mt-2");
            RenderPhotoPreview(builder, 17, Localizer.Get("Photo preview"), photoPreviewUrl, "200px");
            builder.CloseElement();
        }
    }

    /// <summary>
    /// maxHeight lets the same helper show the current photo at up to 300px and the new preview at
    /// up to 200px.
    /// </summary>
    private static void RenderPhotoPreview(RenderTreeBuilder builder, int seq, string caption, string src, string maxHeight)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "small text-muted mb-1");
        builder.AddContent(2, caption);
        builder.CloseElement();
        builder.OpenElement(3, "img");
        builder.AddAttribute(4, "src", src);
        builder.AddAttribute(5, "alt", Localizer.Get("Photo preview"));
        builder.AddAttribute(6, "style", $"max-width:100%; max-height:{maxHeight}; border-radius:6px; border:1px solid #dee2e6;");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows the stored GuidePath as plain text, then the file picker, the chosen file's name, and
    /// the link box.
    /// </summary>
    private void RenderGuideBody(RenderTreeBuilder builder)
    {
        if (!string.IsNullOrEmpty(guideProduct?.GuidePath))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert alert-info py-2 small mb-3");
            builder.OpenElement(2, "strong");
            builder.AddContent(3, Localizer.Get("Guide Path") + ":");
            builder.CloseElement();
            builder.AddContent(4, " ");
            builder.AddContent(5, guideProduct.GuidePath);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "alert alert-light py-2 text-center text-muted small mb-3");
            builder.AddContent(8, Localizer.Get("No Guide"));
            builder.CloseElement();
        }
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "mb-2");
        builder.OpenElement(11, "label");
        builder.AddAttribute(12, "class", "form-label mb-1 small");
        builder.AddContent(13, Localizer.Get("Upload Guide File"));
        builder.CloseElement();
        builder.OpenComponent<InputFile>(14);
        builder.AddComponentParameter(15, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnGuideFileSelected));
        builder.AddComponentParameter(16, "accept", ".pdf,.doc,.docx");
        builder.AddComponentParameter(17, "class", "form-control form-control-sm");
        builder.CloseComponent();
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "form-text text-muted");
        builder.AddContent(20, Localizer.Get("Guide file hint"));
        builder.CloseElement();
        if (guideFile != null)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "small text-success mt-1");
            builder.AddMarkupContent(23, "<i class=\"bi bi-paperclip me-1\"></i>");
            builder.AddContent(24, guideFile.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "text-center text-muted small my-2");
        builder.AddContent(27, $"— {Localizer.Get("or")} —");
        builder.CloseElement();
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "mb-2");
        builder.OpenElement(30, "label");
        builder.AddAttribute(31, "class", "form-label mb-1 small");
        builder.AddContent(32, Localizer.Get("Guide Link"));
        builder.CloseElement();
        // The link box is disabled once a file is chosen, matching SaveGuideAsync's preference for
        // the file; a null from the binder is stored as "".
        builder.AddContent(33, TextInput(guideLink, v => guideLink = v ?? string.Empty, guideFile != null, "https://..."));
        builder.CloseElement();
    }
}
