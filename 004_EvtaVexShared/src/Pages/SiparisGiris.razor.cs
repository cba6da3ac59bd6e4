/*
 * Serves the authenticated orders page. It loads one page of order headers from the order data
 * service using the server-side order-number and customer filters, then narrows and sorts that
 * loaded page in memory with per-column filters before a list view shows it as table rows or flip
 * cards. Order lines are fetched lazily when a row is expanded or a card is flipped. Lines can be
 * edited through a modal copy or deleted, after which the parent header's totals are recomputed
 * locally. Column visibility is read from and saved to per-user settings, and the Excel export
 * repeats the list's filters over all pages. The company and user ids read from claims in
 * OnInitializedAsync must be set before any data call.
 */
#nullable disable
using System.ComponentModel.DataAnnotations;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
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

namespace EvtaVex.Shared.Pages;

/// <summary>
/// Requires an authenticated user and maps the component to the /orders route; the claims read in
/// OnInitializedAsync come from that user.
/// </summary>
[Authorize]
[Route("/orders")]
public class SiparisGiris : ComponentBase
{
    /// <summary>
    /// Read-only flag checked while rendering each order line; while it is set, the line's delete
    /// button is disabled and shows an explanatory tooltip.
    /// </summary>
    [Inject] private IReadOnlyState ReadOnlyState { get; set; }
    [Inject] private ISettingsData SettingsData { get; set; }
    [Inject] private IBranchData BranchData { get; set; }
    [Inject] private ICustomerData CustomerData { get; set; }
    [Inject] private IOrderData OrderData { get; set; }
    [Inject] private IJSRuntime JS { get; set; }
    /// <summary>
    /// Gatekeeper for the Excel export: AuthorizeAsync is checked before any data is loaded, and
    /// LogAsync records the number of exported headers after the file is handed to the browser.
    /// </summary>
    [Inject] private IExportPolicy ExportPolicy { get; set; }
    [Inject] private Interfaces.IExcelService ExcelService { get; set; }
    [Inject] private BreadcrumbService BreadcrumbService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private AppAuthStateProvider AuthStateProvider { get; set; }
    [Inject] private NotificationService NotificationService { get; set; }

    /// <summary>
    /// Company id from the "company_id" claim. It scopes every order, customer, branch and settings
    /// call and stays an empty string when the claim is missing.
    /// </summary>
    private string companyId = string.Empty;
    /// <summary>
    /// User id from the subject claim, used only together with companyId to key the saved column
    /// preferences.
    /// </summary>
    private string userId = string.Empty;
    /// <summary>
    /// Messages shown at the top of the edit modal; SaveEditLineAsync refuses to save while this
    /// list is non-empty. BuildEditValidationErrors rebuilds it from the three per-field error
    /// fields rather than appending to it.
    /// </summary>
    private List<string> editValidationErrors = new();

    /// <summary>
    /// Shows the column visibility modal; set by the Hide Columns button and cleared by its close
    /// button or after a successful save.
    /// </summary>
    private bool showHideColumns;
    /// <summary>
    /// Column visibility flags, all visible by default. OnInitializedAsync overrides each one only
    /// when the saved preferences contain its key, and SaveColumnPreferencesAsync writes the same
    /// keys back.
    /// </summary>
    private bool ShowOrderNo = true;
    private bool ShowCustomerCode = true;
    private bool ShowCustomerName = true;
    private bool ShowBranch = true;
    private bool ShowLineCount = true;
    private bool ShowTotalQty = true;
    private bool ShowLastCreated = true;

    /// <summary>
    /// Holds only the current server page of headers, so the client-side column filters and sorting
    /// in DisplayedHeaders never reach rows on other pages.
    /// </summary>
    private List<OrderHeader> orderHeaders = new();
    /// <summary>
    /// Server-side filters sent with every GetOrderHeadersAsync call; the order-number and
    /// customer-name column headers edit these fields instead of colFilters.
    /// </summary>
    private string filterOrderNo = string.Empty;
    private string filterCustomer = string.Empty;
    /// <summary>
    /// Starts at 20 rows per page; each load overwrites TotalItems with the count returned by the
    /// server.
    /// </summary>
    private PaginationModel listPagination = new() { PageSize = 20 };
    /// <summary>
    /// Client-side column filters keyed by column name. SetF removes a key instead of storing an
    /// empty value, so every entry here holds text; date columns store operator and value as
    /// "op|value".
    /// </summary>
    private readonly Dictionary<string, string> colFilters = new();
    /// <summary>
    /// Empty means no client sort, which leaves the server order. Otherwise it holds a column name
    /// matched by the sort switches, with sortAsc giving the direction.
    /// </summary>
    private string sortCol = string.Empty;
    private bool sortAsc = true;
    /// <summary>
    /// Column whose filter modal is open; null means no filter is being edited, and the apply and
    /// clear handlers rely on it being set when they run.
    /// </summary>
    private string? filterModalCol;
    private string filterModalLabel = string.Empty;
    private string filterModalFieldType = "string";
    private string filterModalValue = string.Empty;
    /// <summary>
    /// Comparison operator for date filters: one of "&lt;", "&lt;=", "&gt;", "&gt;=" or "=".
    /// ApplyDateFilter treats any other text as equality.
    /// </summary>
    private string filterModalDateOp = "=";

    /// <summary>
    /// Currency codes accepted by the edit modal, compared case-insensitively; a code outside this
    /// set produces a validation error that blocks saving.
    /// </summary>
    private static readonly HashSet<string> KnownCurrencies = new(StringComparer.OrdinalIgnoreCase)
    {
        "USD","EUR","TRY","GBP","JPY","CHF","CAD","AUD","CNY","SEK","NOK","DKK",
        "AED","SAR","RUB","INR","BRL","MXN","PLN","HUF","CZK","HKD","SGD","NZD",
        "ZAR","KRW","THB","IDR","MYR","PHP","PKR","EGP","NGN","BDT","UAH","KZT","VND"
    };

    // Edit modal
    private CustomerOrder? editingLine;
    /// <summary>
    /// Header that owns the line being edited; after a successful save its Lines and TotalQty are
    /// refreshed from the database. A non-null editingLine, a detached copy made by OpenEditModal,
    /// is what opens the modal.
    /// </summary>
    private OrderHeader? editingHeader;
    /// <summary>
    /// Per-field error texts for the edit modal, null when the field is valid or blank;
    /// BuildEditValidationErrors collects the non-null ones into editValidationErrors.
    /// </summary>
    private string? editCariKoduError;
    private string? editSubeKoduError;
    private string? editCurrencyError;

    // Edit: live validation helpers
    private void OnEditUnitPriceChanged(ChangeEventArgs e)
    {
        // Ignores change events that arrive after the modal has been closed.
        if (editingLine == null) return;
        // A comma decimal separator is mapped to a dot, so the invariant-culture parse reads both
        // "12,5" and "12.5" as 12.5. A null value becomes "0", which sets the price to 0.
        var s = (e.Value?.ToString() ?? "0").Replace(",", ".");
        // When parsing fails the existing price is kept; for example "1,234.5" becomes "1.234.5",
        // which does not parse. A parsed value is rounded to two places with Math.Round's default
        // midpoint-to-even rule, so 1.255 gives 1.26 and 1.245 gives 1.24.
        if (decimal.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var p))
            editingLine.UnitPrice = Math.Round(p, 2);
    }

    /// <summary>
    /// Stores the typed currency on the edited copy and revalidates it on every committed change of
    /// the field.
    /// </summary>
    private void OnEditCurrencyChanged(ChangeEventArgs e)
    {
        if (editingLine == null) return;
        // Trimmed and upper-cased before storing, so " usd " is saved and checked as "USD".
        var c = (e.Value?.ToString() ?? string.Empty).Trim().ToUpperInvariant();
        editingLine.PriceCurrency = c;
        // A blank code is allowed. Only a non-blank code missing from KnownCurrencies, such as
        // "XYZ", sets the error.
        editCurrencyError = !string.IsNullOrEmpty(c) && !KnownCurrencies.Contains(c)
            ? Localizer.Get("Invalid currency.") : null;
        // Refreshes the combined list so the warning banner and the save check see the new state.
        BuildEditValidationErrors();
    }

    /// <summary>
    /// Rebuilds the combined list from scratch in a fixed order: customer code, branch code,
    /// currency. An error cleared on one field therefore drops out of the banner on the next
    /// render.
    /// </summary>
    private void BuildEditValidationErrors()
    {
        editValidationErrors = new List<string>();
        if (editCariKoduError != null) editValidationErrors.Add(editCariKoduError);
        if (editSubeKoduError != null) editValidationErrors.Add(editSubeKoduError);
        if (editCurrencyError != null) editValidationErrors.Add(editCurrencyError);
    }

    // === Birim helpers ===
    private static bool IsLegacyBirim(string? birim)
        => !string.IsNullOrWhiteSpace(birim)
           && !Enumeration.BirimKodlar.Contains(birim, StringComparer.Ordinal);

    // === Client-side filtered + sorted headers ===
    private List<OrderHeader> DisplayedHeaders
    {
        // Recomputed on every access, including each render, from orderHeaders, colFilters,
        // sortCol and sortAsc. ExportToExcelAsync repeats the same filter and sort rules, so the
        // two must change together.
        get
        {
            var result = orderHeaders.AsEnumerable();
            // Filters are chained one after another, so several non-blank entries combine as AND.
            foreach (var kv in colFilters.Where(x => !string.IsNullOrWhiteSpace(x.Value)))
            {
                // Text columns match by case-insensitive substring, with null fields treated as
                // empty. A numeric filter that parses is compared exactly; otherwise it is matched
                // as a substring of the formatted number. With a comma-decimal current culture, a
                // TotalQty filter of "2,5" parses to 2.5 and keeps only totals equal to 2.5.
                // Unknown keys leave the sequence unchanged.
                result = kv.Key switch
                {
                    "OrderNo"      => result.Where(x => (x.OrderNo      ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "CustomerCode" => result.Where(x => (x.CustomerCode ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "CustomerName" => result.Where(x => (x.CustomerName ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "Branch"       => result.Where(x => (x.Branch       ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "LineCount"    => int.TryParse(kv.Value, out var lc)
                                       ? result.Where(x => x.LineCount == lc)
                                       : result.Where(x => x.LineCount.ToString().Contains(kv.Value)),
                    "TotalQty"     => double.TryParse(kv.Value, System.Globalization.NumberStyles.Any,
                                         System.Globalization.CultureInfo.CurrentCulture, out var tq)
                                       ? result.Where(x => x.TotalQty == tq)
                                       : result.Where(x => x.TotalQty.ToString("0.##").Contains(kv.Value)),
                    "LastCreated"  => result.Where(x => ApplyDateFilter(x.LastCreated, kv.Value)),
                    _              => result
                };
            }
            // Sorting runs after filtering, and LINQ OrderBy is stable, so rows with equal keys
            // keep the server order. LastCreated is ordered as its stored text, not as a parsed
            // date.
            if (!string.IsNullOrEmpty(sortCol))
            {
                result = sortCol switch
                {
                    "OrderNo"      => sortAsc ? result.OrderBy(x => x.OrderNo)      : result.OrderByDescending(x => x.OrderNo),
                    "CustomerCode" => sortAsc ? result.OrderBy(x => x.CustomerCode) : result.OrderByDescending(x => x.CustomerCode),
                    "CustomerName" => sortAsc ? result.OrderBy(x => x.CustomerName) : result.OrderByDescending(x => x.CustomerName),
                    "Branch"       => sortAsc ? result.OrderBy(x => x.Branch)       : result.OrderByDescending(x => x.Branch),
                    "LineCount"    => sortAsc ? result.OrderBy(x => x.LineCount)    : result.OrderByDescending(x => x.LineCount),
                    "TotalQty"     => sortAsc ? result.OrderBy(x => x.TotalQty)     : result.OrderByDescending(x => x.TotalQty),
                    "LastCreated"  => sortAsc ? result.OrderBy(x => x.LastCreated)  : result.OrderByDescending(x => x.LastCreated),
                    _              => result
                };
            }
            // Materialised so the list view gets a concrete list and the query is not run again
            // while it enumerates.
            return result.ToList();
        }
    }

    /// <summary>
    /// The order matters: claims come first because every later call needs companyId and userId,
    /// then the breadcrumbs, then the saved column preferences, and only then the first list load.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var auth = await AuthStateProvider.GetAuthenticationStateAsync();
        // A missing claim leaves the id as an empty string rather than failing.
        companyId = auth.User.FindFirst("company_id")?.Value ?? string.Empty;
        userId = auth.User.FindFirst(System.IdentityModel.Tokens.Jwt.JwtRegisteredClaimNames.Sub)?.Value
                 ?? auth.User.FindFirst("sub")?.Value ?? string.Empty;
        // Only the dashboard item carries a link; the last two breadcrumb items have a null
        // target.
        BreadcrumbService.Set(
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Master Data"), null),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Orders"), null));
        // Preferences are stored under the "orders" key for this company and user; a missing entry
        // keeps the column's default of visible.
        var prefs = await SettingsData.GetColumnPreferencesAsync(companyId, userId, "orders");
        if (prefs.TryGetValue("OrderNo", out var v1)) ShowOrderNo = v1;
        if (prefs.TryGetValue("CustomerCode", out var v2)) ShowCustomerCode = v2;
        if (prefs.TryGetValue("CustomerName", out var v3)) ShowCustomerName = v3;
        if (prefs.TryGetValue("Branch", out var v4)) ShowBranch = v4;
        if (prefs.TryGetValue("LineCount", out var v5)) ShowLineCount = v5;
        if (prefs.TryGetValue("TotalQty", out var v6)) ShowTotalQty = v6;
        if (prefs.TryGetValue("LastCreated", out var v7)) ShowLastCreated = v7;
        await LoadListAsync();
    }

    /// <summary>
    /// Writes all seven flags under the same keys OnInitializedAsync reads, then closes the modal
    /// and confirms. If the save call throws, the modal stays open and no success message appears.
    /// </summary>
    private async Task SaveColumnPreferencesAsync()
    {
        var prefs = new Dictionary<string, bool>
        {
            ["OrderNo"] = ShowOrderNo, ["CustomerCode"] = ShowCustomerCode,
            ["CustomerName"] = ShowCustomerName, ["Branch"] = ShowBranch,
            ["LineCount"] = ShowLineCount, ["TotalQty"] = ShowTotalQty, ["LastCreated"] = ShowLastCreated
        };
        await SettingsData.SaveColumnPreferencesAsync(companyId, userId, "orders", prefs);
        showHideColumns = false;
        NotificationService.ShowSuccess(Localizer.Get("Selection saved."));
    }

    private bool isLoadingList = false;

    /// <summary>
    /// Sets the loading flag and forces a render before the await, so the skeleton shows while the
    /// request runs. The request uses the current page, the page size and the two server-side
    /// filters; client-side colFilters are never sent.
    /// </summary>
    private async Task LoadListAsync()
    {
        isLoadingList = true;
        StateHasChanged();
        try
        {
            var (list, total) = await OrderData.GetOrderHeadersAsync(companyId,
                listPagination.CurrentPage, listPagination.PageSize, filterOrderNo, filterCustomer);
            // Replaces the loaded page, which drops the previous headers together with their
            // expanded state and cached lines.
            orderHeaders = list;
            listPagination.TotalItems = total;
        }
        finally
        {
            // The finally resets the flag even when the request throws; the exception still
            // propagates to the caller.
            isLoadingList = false;
        }
    }

    /// <summary>
    /// Any change to a server-side filter returns to page 1, since the old page number may lie past
    /// the end of the new result.
    /// </summary>
    private async Task FilterAndLoad() { listPagination.CurrentPage = 1; await LoadListAsync(); }

    /// <summary>
    /// Resets server filters, client column filters, sort and the filter modal together, then
    /// reloads page 1; the page size is kept.
    /// </summary>
    private async Task ClearListFilter()
    {
        filterOrderNo = string.Empty; filterCustomer = string.Empty;
        colFilters.Clear(); sortCol = string.Empty; sortAsc = true; filterModalCol = null;
        listPagination.CurrentPage = 1;
        await LoadListAsync();
    }

    /// <summary>
    /// Only re-renders. DisplayedHeaders reads colFilters and the sort state on each render, so no
    /// server reload is needed.
    /// </summary>
    private void ApplyClientSort()
    {
        // colFilters changed — reorder the already-loaded list locally
        StateHasChanged();
    }

    /// <summary>
    /// Opens the filter modal for a column, prefilled with its current value. OrderNo and
    /// CustomerName read from the server-side filter fields; every other column reads from
    /// colFilters.
    /// </summary>
    private void OpenFilterModal(string col, string fieldType, string label)
    {
        filterModalCol = col;
        filterModalFieldType = fieldType;
        filterModalLabel = label;
        var cur = col switch { "OrderNo" => filterOrderNo, "CustomerName" => filterCustomer, _ => GetF(col) };
        // A stored date spec is split once, on its first '|', into operator and value. A date
        // column without '|', or any non-date column, starts with "=" and the raw value.
        if (fieldType == "date" && cur.Contains('|'))
        {
            var parts = cur.Split('|', 2);
            filterModalDateOp = parts[0];
            filterModalValue = parts[1];
        }
        else { filterModalDateOp = "="; filterModalValue = cur; }
    }

    /// <summary>
    /// Closing this way discards the modal's edits; the stored filters stay as they were.
    /// </summary>
    private void CloseFilterModal() => filterModalCol = null;

    /// <summary>
    /// Commits the modal. Date columns are packed again as "op|value". OrderNo and CustomerName go
    /// to the server filters and reload page 1; other columns go to colFilters and only re-render.
    /// filterModalCol must be set when this runs.
    /// </summary>
    private async Task ApplyFilterModalAsync()
    {
        string col = filterModalCol!;
        string val = filterModalFieldType == "date"
            ? $"{filterModalDateOp}|{filterModalValue}"
            : filterModalValue;
        // Cleared before any await, so the modal is gone from the next render while the reload is
        // still running.
        filterModalCol = null;
        switch (col)
        {
            case "OrderNo": filterOrderNo = val; await FilterAndLoad(); break;
            case "CustomerName": filterCustomer = val; await FilterAndLoad(); break;
            default: SetF(col, val); ApplyClientSort(); break;
        }
    }

    /// <summary>
    /// Mirrors ApplyFilterModalAsync but empties the column's filter; for a client column, SetF
    /// with an empty value removes the key entirely.
    /// </summary>
    private async Task ClearFilterModalAsync()
    {
        string col = filterModalCol!;
        filterModalCol = null;
        switch (col)
        {
            case "OrderNo": filterOrderNo = string.Empty; await FilterAndLoad(); break;
            case "CustomerName": filterCustomer = string.Empty; await FilterAndLoad(); break;
            default: SetF(col, ""); ApplyClientSort(); break;
        }
    }

    /// <summary>
    /// Keeps colFilters free of empty entries: a null or empty value removes the column's key, and
    /// anything else overwrites it.
    /// </summary>
    private void SetF(string col, string val)
    {
        if (string.IsNullOrEmpty(val)) colFilters.Remove(col);
        else colFilters[col] = val;
    }

    /// <summary>
    /// Returns an empty string, not null, for columns without a filter, since callers compare and
    /// display the result directly.
    /// </summary>
    private string GetF(string col) => colFilters.TryGetValue(col, out var v) ? v : string.Empty;

    /// <summary>
    /// Clicking the active sort column flips its direction; clicking another column sorts that
    /// column ascending. Clicking OrderNo, OrderNo, then Branch gives OrderNo ascending, OrderNo
    /// descending, then Branch ascending.
    /// </summary>
    private void SetSort(string col)
    {
        if (sortCol == col) sortAsc = !sortAsc;
        else { sortCol = col; sortAsc = true; }
        StateHasChanged();
    }

    /// <summary>
    /// Decides whether a row's date text passes a filter spec of "op|date", or of a bare date
    /// treated as "=". A row with an empty date, or a spec or value that fails to parse, is
    /// excluded rather than kept.
    /// </summary>
    private static bool ApplyDateFilter(string fieldValue, string filterSpec)
    {
        if (string.IsNullOrEmpty(fieldValue)) return false;
        string op, dateStr;
        if (filterSpec.Contains('|'))
        { var p = filterSpec.Split('|', 2); op = p[0]; dateStr = p[1]; }
        else { op = "="; dateStr = filterSpec; }

        // The filter date is parsed with the current culture, while the field value is tried with
        // the invariant culture first and the current culture second.
        if (!DateTime.TryParse(dateStr, out var filterDate)) return false;
        if (!DateTime.TryParse(fieldValue, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var fieldDate) &&
            !DateTime.TryParse(fieldValue, out fieldDate)) return false;

        // Compare only the date portion — LastCreated may include time
        var fd = fieldDate.Date;
        // After truncation to the day, "<" excludes rows created later on the filter day itself,
        // while "<=" keeps them.
        var fd2 = filterDate.Date;
        // Any unrecognised operator falls back to equality of the two calendar days.
        return op switch
        {
            "<"  => fd <  fd2,
            "<=" => fd <= fd2,
            ">"  => fd >  fd2,
            ">=" => fd >= fd2,
            _    => fd == fd2
        };
    }

    /// <summary>
    /// GoToPage updates the pagination model, then the new page is fetched. Client filters and sort
    /// stay in effect and are applied to the new page.
    /// </summary>
    private async Task HandlePageChanged(int page)
    {
        listPagination.GoToPage(page);
        await LoadListAsync();
    }

    /// <summary>
    /// A new page size makes the current page number meaningless, so the list returns to page 1
    /// before reloading.
    /// </summary>
    private async Task HandlePageSizeChanged(int size)
    {
        listPagination.PageSize = size;
        listPagination.CurrentPage = 1;
        await LoadListAsync();
    }

    private bool isExporting = false;

    /// <summary>
    /// Exports every header that matches the server filters, narrowed and ordered by the same
    /// client column filters and sort as the list, with each header row followed by its line rows.
    /// </summary>
    private async Task ExportToExcelAsync()
    {
        // An unauthorized user gets an error notification before any data is loaded, and no log
        // entry is written.
        if (!await ExportPolicy.AuthorizeAsync(ExportScope.Orders))
        {
            NotificationService.ShowError(Localizer.Get("You are not authorized to export this data. Ask an administrator for the export permission."));
            return;
        }
        // The flag disables the export button and shows its spinner; the finally clears it on
        // success, on an early return and on an exception.
        isExporting = true;
        try
        {
            // 1. Load all headers (no pagination) and apply the SAME filters as the
            //    visible list — otherwise we would export data the user isn't seeing.
            var (allHeaders, _) = await OrderData.GetOrderHeadersAsync(companyId,
                1, int.MaxValue, filterOrderNo, filterCustomer);
            // Mirrors DisplayedHeaders step for step; if only one of them changes, the exported
            // rows and the rows on screen will disagree.
            var filteredHeaders = allHeaders.AsEnumerable();

            foreach (var kv in colFilters.Where(x => !string.IsNullOrWhiteSpace(x.Value)))
            {
                filteredHeaders = kv.Key switch
                {
                    "OrderNo"      => filteredHeaders.Where(x => (x.OrderNo      ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "CustomerCode" => filteredHeaders.Where(x => (x.CustomerCode ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "CustomerName" => filteredHeaders.Where(x => (x.CustomerName ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "Branch"       => filteredHeaders.Where(x => (x.Branch       ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "LineCount"    => int.TryParse(kv.Value, out var lc)
                                       ? filteredHeaders.Where(x => x.LineCount == lc)
                                       : filteredHeaders.Where(x => x.LineCount.ToString().Contains(kv.Value)),
                    "TotalQty"     => double.TryParse(kv.Value, System.Globalization.NumberStyles.Any,
                                         System.Globalization.CultureInfo.CurrentCulture, out var tq)
                                       ? filteredHeaders.Where(x => x.TotalQty == tq)
                                       : filteredHeaders.Where(x => x.TotalQty.ToString("0.##").Contains(kv.Value)),
                    "LastCreated"  => filteredHeaders.Where(x => ApplyDateFilter(x.LastCreated, kv.Value)),
                    _              => filteredHeaders
                };
            }

            // Same sort rules as DisplayedHeaders, applied after the filters.
            if (!string.IsNullOrEmpty(sortCol))
            {
                filteredHeaders = sortCol switch
                {
                    "OrderNo"      => sortAsc ? filteredHeaders.OrderBy(x => x.OrderNo)      : filteredHeaders.OrderByDescending(x => x.OrderNo),
                    "CustomerCode" => sortAsc ? filteredHeaders.OrderBy(x => x.CustomerCode) : filteredHeaders.OrderByDescending(x => x.CustomerCode),
                    "CustomerName" => sortAsc ? filteredHeaders.OrderBy(x => x.CustomerName) : filteredHeaders.OrderByDescending(x => x.CustomerName),
                    "Branch"       => sortAsc ? filteredHeaders.OrderBy(x => x.Branch)       : filteredHeaders.OrderByDescending(x => x.Branch),
                    "LineCount"    => sortAsc ? filteredHeaders.OrderBy(x => x.LineCount)    : filteredHeaders.OrderByDescending(x => x.LineCount),
                    "TotalQty"     => sortAsc ? filteredHeaders.OrderBy(x => x.TotalQty)     : filteredHeaders.OrderByDescending(x => x.TotalQty),
                    "LastCreated"  => sortAsc ? filteredHeaders.OrderBy(x => x.LastCreated)  : filteredHeaders.OrderByDescending(x => x.LastCreated),
                    _              => filteredHeaders
                };
            }

            // When nothing matches, no file is produced and nothing is logged.
            var headers = filteredHeaders.ToList();
            if (headers.Count == 0) return;

            // 2. Build flat DataTable: header row shape + line row shape (blank where n/a)
            var dt = new DataTable();
            dt.Columns.Add(Localizer.Get("Customer Order Number")); dt.Columns.Add(Localizer.Get("Customer Code")); dt.Columns.Add(Localizer.Get("Customer Name"));
            // The "#" column holds the line count on header rows and the line sequence number on
            // line rows.
            dt.Columns.Add(Localizer.Get("Branch")); dt.Columns.Add(Localizer.Get("Created At")); dt.Columns.Add("#");
            dt.Columns.Add(Localizer.Get("Product Code")); dt.Columns.Add(Localizer.Get("Quantity")); dt.Columns.Add(Localizer.Get("Unit"));
            dt.Columns.Add(Localizer.Get("Quantity 2")); dt.Columns.Add(Localizer.Get("Unit 2")); dt.Columns.Add(Localizer.Get("Package Quantity"));
            dt.Columns.Add(Localizer.Get("Is Produced?")); dt.Columns.Add(Localizer.Get("PO No")); dt.Columns.Add(Localizer.Get("Unit Price"));
            dt.Columns.Add(Localizer.Get("Currency"));

            // Lines are fetched with only the server filters and joined to the kept headers by
            // order number, so lines of headers dropped by client filters are never written.
            var allLines = await OrderData.GetOrderLinesForExportAsync(companyId, filterOrderNo, filterCustomer);
            // Lines without an order number are grouped under an empty key.
            var linesByOrder = allLines.GroupBy(l => l.SiparisNumarasi ?? string.Empty)
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (var h in headers)
            {
                // Header rows fill only the order columns and leave the line columns blank.
                dt.Rows.Add(h.OrderNo, h.CustomerCode, h.CustomerName, h.Branch, h.LastCreated, h.LineCount,
                            "", "", "", "", "", "", "", "", "");
                // Each line row repeats the order number and leaves the other header columns
                // blank. Quantities use "0.##", so 3.456 gives "3.46" and 3 gives "3". A second
                // quantity or price that is zero or below is left blank, and prices use invariant
                // "F2", so 12.5 gives "12.50".
                if (linesByOrder.TryGetValue(h.OrderNo, out var hLines))
                    foreach (var l in hLines)
                        dt.Rows.Add(h.OrderNo, "", "", "", "", l.SiparisSira, l.StokKodu,
                                    l.Miktar.ToString("0.##"), Enumeration.GetBirimAd(l.Birim),
                                    l.Miktar2 > 0 ? l.Miktar2.ToString("0.##") : "",
                                    Enumeration.GetBirimAd(l.Birim2), l.UrunPaketAdedi,
                                    l.IsProduced == 1 ? Localizer.Get("Yes") : Localizer.Get("No"), l.PONo,
                                    l.UnitPrice > 0 ? l.UnitPrice.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) : "",
                                    l.PriceCurrency);
            }

            // 3. Generate the workbook and hand it to the browser for download.
            var excelBytes = await ExcelService.ExportSimpleListToBytesAsync(dt, Localizer.Get("Orders"));
            // Calls a browser-side function of that name with the file name (the localized title
            // plus today's date as yyyyMMdd) and the workbook bytes.
            await JS.InvokeVoidAsync("downloadFileFromBytes",
                $"{Localizer.Get("Orders")}_{DateTime.Now:yyyyMMdd}.xlsx", excelBytes);
            // Logged only after the download call returns, with the number of headers rather than
            // lines.
            await ExportPolicy.LogAsync(ExportScope.Orders, headers.Count);
        }
        finally { isExporting = false; }
    }

    /// <summary>
    /// Lines are fetched only on the first expansion. Collapsing keeps them cached on the header,
    /// and re-expanding reuses them until a save or a delete reloads them.
    /// </summary>
    private async Task ToggleLines(OrderHeader h)
    {
        if (h.IsExpanded) { h.IsExpanded = false; return; }
        // Set before the await so the arrow flips at once; the line table itself waits until Lines
        // is non-null.
        h.IsExpanded = true;
        if (h.Lines == null)
            h.Lines = await OrderData.GetOrderLinesForOrderAsync(h.OrderNo, companyId);
    }

    /// <summary>
    /// Used by the card view when a card is flipped to its back; it shares the header's Lines cache
    /// with ToggleLines.
    /// </summary>
    private async Task EnsureLinesAsync(OrderHeader h)
    {
        if (h.Lines != null) return;
        h.Lines = await OrderData.GetOrderLinesForOrderAsync(h.OrderNo, companyId);
    }

    /// <summary>
    /// Clears all edit errors from any earlier session and edits a field-by-field copy of the line.
    /// The table row is untouched until a save succeeds, and closing or cancelling just drops the
    /// copy.
    /// </summary>
    private void OpenEditModal(CustomerOrder line, OrderHeader h)
    {
        editCariKoduError = null;
        editSubeKoduError = null;
        editCurrencyError = null;
        editValidationErrors = new List<string>();
        editingHeader = h;
        // Only the listed fields are copied; any other property of the copy sent to
        // UpdateCustomerOrderAsync keeps its default value.
        editingLine = new CustomerOrder
        {
            SiparisNumarasi = line.SiparisNumarasi, SiparisSira = line.SiparisSira,
            StokKodu = line.StokKodu, CariKodu = line.CariKodu, SubeKodu = line.SubeKodu,
            Miktar = line.Miktar, Birim = line.Birim, Miktar2 = line.Miktar2, Birim2 = line.Birim2,
            UrunPaketAdedi = line.UrunPaketAdedi, IsProduced = line.IsProduced, PONo = line.PONo,
            UnitPrice = line.UnitPrice, PriceCurrency = line.PriceCurrency,
            Description = line.Description, CompanyId = line.CompanyId, CreatedByUserId = line.CreatedByUserId
        };
    }

    /// <summary>
    /// Validates the customer code against the database for the current company. A blank value
    /// clears the error without a lookup; a code that is not found sets an error that blocks
    /// saving.
    /// </summary>
    private async Task OnEditCariKoduChangedAsync(ChangeEventArgs e)
    {
        if (editingLine == null) return;
        string val = e.Value?.ToString() ?? string.Empty;
        // Stored before validation, so the typed code stays in the field even when it is rejected.
        editingLine.CariKodu = val;
        if (string.IsNullOrWhiteSpace(val))
            editCariKoduError = null;
        else
        {
            bool exists = await CustomerData.CustomerExistsAsync(val, companyId);
            editCariKoduError = exists ? null : Localizer.Get("Customer not found in database.");
        }
        BuildEditValidationErrors();
    }

    /// <summary>
    /// Same pattern as the customer code handler, checked against the branch data for the current
    /// company.
    /// </summary>
    private async Task OnEditSubeKoduChangedAsync(ChangeEventArgs e)
    {
        if (editingLine == null) return;
        string val = e.Value?.ToString() ?? string.Empty;
        editingLine.SubeKodu = val;
        if (string.IsNullOrWhiteSpace(val))
            editSubeKoduError = null;
        else
        {
            bool exists = await BranchData.BranchExistsAsync(val, companyId);
            editSubeKoduError = exists ? null : Localizer.Get("Branch not found in database.");
        }
        BuildEditValidationErrors();
    }

    /// <summary>
    /// Both edit targets must be set. Only errors raised by the change handlers in this session
    /// block the save; fields the user never changed are not re-validated here.
    /// </summary>
    private async Task SaveEditLineAsync()
    {
        if (editingLine == null || editingHeader == null) return;
        if (editValidationErrors.Any())
        {
            NotificationService.ShowError(Localizer.Get("Please fix validation errors before saving."));
            return;
        }
        // On failure the modal stays open and shows the service's message, so the user can correct
        // the line and try again.
        var (success, message) = await OrderData.UpdateCustomerOrderAsync(editingLine);
        if (success)
        {
            NotificationService.ShowSuccess(Localizer.Get("Saved successfully."));
            // Reloads the lines rather than patching the cached list, then recomputes TotalQty
            // from them. LineCount is left as it is because an edit neither adds nor removes
            // lines.
            editingHeader.Lines = await OrderData.GetOrderLinesForOrderAsync(editingHeader.OrderNo, companyId);
            editingHeader.TotalQty = editingHeader.Lines.Sum(l => l.Miktar);
            // Clearing both fields closes the modal.
            editingLine = null;
            editingHeader = null;
        }
        else
        {
            NotificationService.ShowError(message);
        }
    }

    private async Task DeleteLineAsync(CustomerOrder line, OrderHeader h)
    {
        // The prompt shows the order number and sequence; declining returns without deleting.
        if (!await NotificationService.AskConfirmationAsync($"{Localizer.Get("Do you confirm deletion?")} ({line.SiparisNumarasi} / {line.SiparisSira})")) return;
        var (success, message) = await OrderData.DeleteCustomerOrderAsync(
            line.SiparisNumarasi ?? "", line.SiparisSira);
        if (success)
        {
            NotificationService.ShowSuccess(Localizer.Get("Deleted successfully."));
            // Reloads the lines and recomputes LineCount and TotalQty from them. When the last
            // line is gone, the header is removed from the loaded page only; TotalItems stays as
            // it is until the next load.
            h.Lines = await OrderData.GetOrderLinesForOrderAsync(h.OrderNo, companyId);
            h.LineCount = h.Lines.Count;
            h.TotalQty = h.Lines.Sum(l => l.Miktar);
            if (h.LineCount == 0) orderHeaders.Remove(h);
        }
        else
        {
            NotificationService.ShowError(message);
        }
    }

    // === Markup ===
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each call site passes a fixed sequence number, which the renderer uses to match nodes
        // between renders; numbers must stay unique and increasing within a builder scope, while a
        // loop may repeat its own. RenderColHeader and RenderColumnCheckbox open regions, so their
        // inner numbering restarts at 0.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, Localizer.Get("Orders"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "container-fluid");
        // The list view receives the filtered and sorted page plus the server pagination; its page
        // and page-size events come back to the handlers that reload from the server.
        builder.OpenComponent<RecordListView<OrderHeader>>(6);
        builder.AddComponentParameter(7, "Items", DisplayedHeaders);
        builder.AddComponentParameter(8, "IsLoading", isLoadingList);
        // Eight columns: the expand-arrow column plus the seven data columns.
        builder.AddComponentParameter(9, "ColSpan", 8);
        builder.AddComponentParameter(10, "SkeletonHeight", "320px");
        builder.AddComponentParameter(11, "TotalItems", listPagination.TotalItems);
        builder.AddComponentParameter(12, "PageSize", listPagination.PageSize);
        builder.AddComponentParameter(13, "CurrentPage", listPagination.CurrentPage);
        builder.AddComponentParameter(14, "OnPageChanged", EventCallback.Factory.Create<int>(this, HandlePageChanged));
        builder.AddComponentParameter(15, "OnPageSizeChanged", EventCallback.Factory.Create<int>(this, HandlePageSizeChanged));

        // Toolbar holding the clear-all-filters button and the export button, which is disabled
        // while an export runs.
        builder.AddAttribute(16, "Toolbar", (RenderFragment)(b =>
        {
            b.OpenElement(17, "button");
            b.AddAttribute(18, "class", "btn btn-outline-secondary btn-sm");
            b.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearListFilter));
            b.AddContent(20, Localizer.Get("Clear Filters"));
            b.CloseElement();
            b.AddMarkupContent(21, "\r\n            ");
            b.OpenElement(22, "button");
            b.AddAttribute(23, "class", "btn btn-outline-success btn-sm");
            b.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcelAsync));
            b.AddAttribute(25, "disabled", isExporting);
            if (isExporting)
                b.AddMarkupContent(26, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            b.AddContent(27, Localizer.Get("Export to Excel"));
            b.CloseElement();
        }));

        // Opens the column visibility modal rendered further down in this method.
        builder.AddAttribute(28, "ColumnToggle", (RenderFragment)(b =>
        {
            b.OpenElement(29, "button");
            b.AddAttribute(30, "class", "btn btn-outline-secondary btn-sm");
            b.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showHideColumns = true; }));
            b.AddContent(32, Localizer.Get("Hide Columns"));
            b.CloseElement();
        }));

        // Both inputs update their fields on every keystroke but only load on Enter or the Filter
        // button; typing alone does not reload.
        builder.AddAttribute(33, "CardFilters", (RenderFragment)(b =>
        {
            b.OpenElement(34, "div");
            b.AddAttribute(35, "class", "d-flex gap-2 align-items-center flex-wrap");

            b.OpenElement(36, "input");
            b.AddAttribute(37, "class", "form-control form-control-sm");
            b.AddAttribute(38, "style", "max-width:200px");
            b.AddAttribute(39, "placeholder", Localizer.Get("Customer Order Number"));
            b.AddAttribute(40, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, async (KeyboardEventArgs e) =>
            {
                if (e.Key == "Enter") await FilterAndLoad();
            }));
            b.AddAttribute(41, "value", BindConverter.FormatValue(filterOrderNo));
            b.AddAttribute(42, "oninput", EventCallback.Factory.CreateBinder(this, value => filterOrderNo = value, filterOrderNo));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.AddMarkupContent(43, "\r\n                ");

            b.OpenElement(44, "input");
            b.AddAttribute(45, "class", "form-control form-control-sm");
            b.AddAttribute(46, "style", "max-width:200px");
            b.AddAttribute(47, "placeholder", Localizer.Get("Customer Name"));
            b.AddAttribute(48, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, async (KeyboardEventArgs e) =>
            {
                if (e.Key == "Enter") await FilterAndLoad();
            }));
            b.AddAttribute(49, "value", BindConverter.FormatValue(filterCustomer));
            b.AddAttribute(50, "oninput", EventCallback.Factory.CreateBinder(this, value => filterCustomer = value, filterCustomer));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.AddMarkupContent(51, "\r\n                ");

            b.OpenElement(52, "button");
            b.AddAttribute(53, "class", "btn btn-primary btn-sm");
            b.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FilterAndLoad));
            b.AddMarkupContent(55, "<span class=\"bi bi-funnel me-1\"></span>");
            b.AddContent(56, Localizer.Get("Filter"));
            b.CloseElement();

            b.CloseElement();
        }));

        builder.AddAttribute(57, "PrimaryAction", (RenderFragment)(b =>
        {
            b.OpenElement(58, "button");
            b.AddAttribute(59, "class", "btn btn-success btn-sm");
            // Navigates to the add page relative to the base URI without forcing a full page load.
            b.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("orders/add", false, false)));
            b.AddContent(61, Localizer.Get("Add New"));
            b.CloseElement();
        }));

        // An empty narrow header cell sits above the expand arrows. Region start numbers are
        // spaced by eight, matching the eight sequence numbers used inside RenderColHeader.
        // OrderNo and CustomerName show the server filter values, and other columns show their
        // colFilters entries.
        builder.AddAttribute(62, "TableHead", (RenderFragment)(b =>
        {
            b.AddMarkupContent(63, "<th style=\"width:28px\"></th>");
            if (ShowOrderNo) RenderColHeader(b, 64, "OrderNo", Localizer.Get("Customer Order Number"), "string", filterOrderNo);
            if (ShowCustomerCode) RenderColHeader(b, 72, "CustomerCode", Localizer.Get("Customer Code"), "string", GetF("CustomerCode"));
            if (ShowCustomerName) RenderColHeader(b, 80, "CustomerName", Localizer.Get("Customer Name"), "string", filterCustomer);
            if (ShowBranch) RenderColHeader(b, 88, "Branch", Localizer.Get("Branch"), "string", GetF("Branch"));
            if (ShowLineCount) RenderColHeader(b, 96, "LineCount", Localizer.Get("Order Line Number"), "int", GetF("LineCount"));
            if (ShowTotalQty) RenderColHeader(b, 104, "TotalQty", Localizer.Get("Quantity"), "float", GetF("TotalQty"));
            if (ShowLastCreated) RenderColHeader(b, 112, "LastCreated", Localizer.Get("Created At"), "date", GetF("LastCreated"));
        }));

        // Clicking the header row toggles its lines. Hidden columns are skipped here by the same
        // flags as in TableHead, so cells stay under their headers.
        builder.AddAttribute(120, "TableRow", (RenderFragment<OrderHeader>)(h => b =>
        {
            b.OpenElement(121, "tr");
            b.AddAttribute(122, "class", "table-secondary");
            b.AddAttribute(123, "style", "cursor:pointer;");
            b.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleLines(h)));
            b.OpenElement(125, "td");
            b.AddAttribute(126, "class", "text-center");
            b.OpenElement(127, "span");
            b.AddContent(128, h.IsExpanded ? "▲" : "▼");
            b.CloseElement();
            b.CloseElement();
            if (ShowOrderNo)
            {
                b.OpenElement(129, "td");
                b.OpenElement(130, "strong");
                b.AddContent(131, h.OrderNo);
                b.CloseElement();
                b.CloseElement();
            }
            if (ShowCustomerCode)
            {
                b.OpenElement(132, "td");
                b.AddContent(133, h.CustomerCode);
                b.CloseElement();
            }
            if (ShowCustomerName)
            {
                b.OpenElement(134, "td");
                b.AddContent(135, h.CustomerName);
                b.CloseElement();
            }
            if (ShowBranch)
            {
                b.OpenElement(136, "td");
                b.AddContent(137, h.Branch);
                b.CloseElement();
            }
            if (ShowLineCount)
            {
                b.OpenElement(138, "td");
                b.AddAttribute(139, "class", "text-center");
                b.AddContent(140, h.LineCount);
                b.CloseElement();
            }
            if (ShowTotalQty)
            {
                b.OpenElement(141, "td");
                b.AddAttribute(142, "class", "text-end");
                b.AddContent(143, h.TotalQty.ToString("0.##"));
                b.CloseElement();
            }
            if (ShowLastCreated)
            {
                b.OpenElement(144, "td");
                b.AddContent(145, h.LastCreated);
                b.CloseElement();
            }
            b.CloseElement();

            // The nested line table appears only when the row is expanded and its lines have
            // loaded, and it spans the whole row.
            if (h.IsExpanded && h.Lines != null)
            {
                b.OpenElement(146, "tr");
                b.OpenElement(147, "td");
                b.AddAttribute(148, "colspan", "9");
                b.AddAttribute(149, "class", "p-0");
                b.OpenElement(150, "table");
                b.AddAttribute(151, "class", "table table-sm table-bordered mb-0");
                b.AddAttribute(152, "style", "font-size:0.78rem; background:#f8f9fa;");

                b.OpenElement(153, "thead");
                b.AddAttribute(154, "class", "table-light");
                b.OpenElement(155, "tr");
                b.AddMarkupContent(156, "<th>#</th>");
                // The label loop reuses one pair of sequence numbers for every header cell, which
                // the renderer accepts inside a loop.
                foreach (var label in new[] { "Product Code", "Quantity", "Unit", "Quantity 2", "Unit 2", "Package Quantity",
                                              "Is Produced?", "Customer Code", "Branch", "PO No", "Unit Price", "Currency" })
                {
                    b.OpenElement(157, "th");
                    b.AddContent(158, Localizer.Get(label));
                    b.CloseElement();
                }
                b.AddMarkupContent(192, "<th style=\"width:60px\"></th>");
                b.CloseElement();
                b.CloseElement();

                b.OpenElement(194, "tbody");
                foreach (var line in h.Lines)
                {
                    b.OpenElement(195, "tr");
                    b.OpenElement(196, "td");
                    b.AddContent(197, line.SiparisSira);
                    b.CloseElement();
                    b.OpenElement(199, "td");
                    b.AddContent(200, line.StokKodu);
                    b.CloseElement();
                    b.OpenElement(202, "td");
                    // Screen cells use "F2" numbers and "-" for a missing second quantity, second
                    // unit or price, while the export uses "0.##" and blanks.
                    b.AddContent(203, line.Miktar.ToString("F2"));
                    b.CloseElement();
                    b.OpenElement(205, "td");
                    b.AddContent(206, Enumeration.GetBirimAd(line.Birim));
                    b.CloseElement();
                    b.OpenElement(208, "td");
                    b.AddContent(209, line.Miktar2 > 0 ? line.Miktar2.ToString("F2") : "-");
                    b.CloseElement();
                    b.OpenElement(211, "td");
                    b.AddContent(212, string.IsNullOrEmpty(line.Birim2) ? "-" : Enumeration.GetBirimAd(line.Birim2));
                    b.CloseElement();
                    b.OpenElement(214, "td");
                    b.AddContent(215, line.UrunPaketAdedi);
                    b.CloseElement();
                    b.OpenElement(217, "td");
                    b.AddContent(218, line.IsProduced == 1 ? Localizer.Get("Yes") : Localizer.Get("No"));
                    b.CloseElement();
                    b.OpenElement(220, "td");
                    b.AddContent(221, line.CariKodu);
                    b.CloseElement();
                    b.OpenElement(223, "td");
                    b.AddContent(224, line.Sube);
                    b.CloseElement();
                    b.OpenElement(226, "td");
                    b.AddContent(227, line.PONo);
                    b.CloseElement();
                    b.OpenElement(229, "td");
                    b.AddAttribute(230, "class", "text-end");
                    b.AddContent(231, line.UnitPrice > 0 ? line.UnitPrice.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) : "-");
                    b.CloseElement();
                    b.OpenElement(233, "td");
                    b.AddContent(234, line.PriceCurrency);
                    b.CloseElement();

                    // The edit and delete buttons stop click propagation, so a click on them does
                    // not also toggle the parent header row.
                    b.OpenElement(236, "td");
                    b.OpenElement(237, "button");
                    b.AddAttribute(238, "class", "btn btn-outline-primary btn-sm py-0 px-1 me-1");
                    b.AddAttribute(239, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(line, h)));
                    b.AddEventStopPropagationAttribute(240, "onclick", true);
                    b.AddMarkupContent(241, "✎");
                    b.CloseElement();
                    b.AddMarkupContent(242, "\r\n                                                        ");
                    b.OpenElement(243, "button");
                    b.AddAttribute(244, "class", "btn btn-outline-danger btn-sm py-0 px-1");
                    // A null title value leaves the attribute off, so the tooltip appears only in
                    // read-only mode.
                    b.AddAttribute(245, "disabled", ReadOnlyState.IsReadOnly);
                    b.AddAttribute(246, "title", ReadOnlyState.IsReadOnly
                        ? Localizer.Get("Your subscription has expired — data is read-only. Renew to save changes.") : null);
                    b.AddAttribute(247, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteLineAsync(line, h)));
                    b.AddEventStopPropagationAttribute(248, "onclick", true);
                    b.AddMarkupContent(249, "×");
                    b.CloseElement();
                    b.CloseElement();

                    b.CloseElement();
                }
                b.CloseElement();

                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
        }));

        // Card view: flipping to the back triggers the lazy line load. The back shows a loading
        // text until Lines is set, an empty-state text when there are no lines, and otherwise one
        // sequence, product, quantity and unit entry per line.
        builder.AddAttribute(250, "Card", (RenderFragment<OrderHeader>)(h => b =>
        {
            b.OpenComponent<FlipCard>(251);
            b.AddComponentParameter(252, "Title", h.OrderNo);
            b.AddComponentParameter(253, "Accent", "#7C5CFF");
            b.AddComponentParameter(254, "OnFlipped", EventCallback.Factory.Create<bool>(this, async (bool back) =>
            {
                if (back) await EnsureLinesAsync(h);
            }));
            b.AddAttribute(255, "Badge", (RenderFragment)(b3 => b3.AddContent(256, h.LastCreated)));
            b.AddAttribute(257, "Front", (RenderFragment)(b3 =>
            {
                b3.OpenElement(258, "div");
                b3.AddAttribute(259, "class", "flip-card-name");
                b3.AddContent(260, h.CustomerName);
                b3.CloseElement();

                b3.OpenElement(262, "div");
                b3.AddAttribute(263, "class", "flip-field");
                b3.OpenElement(264, "span");
                b3.AddAttribute(265, "class", "flip-field-label");
                b3.AddContent(266, Localizer.Get("Customer Code"));
                b3.CloseElement();
                b3.OpenElement(268, "span");
                b3.AddAttribute(269, "class", "flip-field-value");
                b3.AddContent(270, h.CustomerCode);
                b3.CloseElement();
                b3.CloseElement();

                b3.OpenElement(272, "div");
                b3.AddAttribute(273, "class", "flip-field");
                b3.OpenElement(274, "span");
                b3.AddAttribute(275, "class", "flip-field-label");
                b3.AddContent(276, Localizer.Get("Branch"));
                b3.CloseElement();
                b3.OpenElement(278, "span");
                b3.AddAttribute(279, "class", "flip-field-value");
                b3.AddContent(280, h.Branch);
                b3.CloseElement();
                b3.CloseElement();

                b3.OpenElement(282, "div");
                b3.AddAttribute(283, "class", "flip-stats");
                b3.OpenElement(284, "div");
                b3.OpenElement(285, "div");
                b3.AddAttribute(286, "class", "flip-stat-value");
                b3.AddContent(287, h.LineCount);
                b3.CloseElement();
                b3.OpenElement(289, "div");
                b3.AddAttribute(290, "class", "flip-stat-label");
                b3.AddContent(291, Localizer.Get("Order Line Number"));
                b3.CloseElement();
                b3.CloseElement();
                b3.OpenElement(293, "div");
                b3.OpenElement(294, "div");
                b3.AddAttribute(295, "class", "flip-stat-value");
                b3.AddContent(296, h.TotalQty.ToString("0.##"));
                b3.CloseElement();
                b3.OpenElement(298, "div");
                b3.AddAttribute(299, "class", "flip-stat-label");
                b3.AddContent(300, Localizer.Get("Quantity"));
                b3.CloseElement();
                b3.CloseElement();
                b3.CloseElement();
            }));
            b.AddAttribute(301, "Back", (RenderFragment)(b3 =>
            {
                // Null means not loaded yet, which is distinct from an empty list for an order
                // with no lines.
                if (h.Lines == null)
                {
                    b3.OpenElement(302, "div");
                    b3.AddAttribute(303, "class", "text-muted small");
                    b3.AddContent(304, Localizer.Get("Loading..."));
                    b3.CloseElement();
                    return;
                }
                if (h.Lines.Count == 0)
                {
                    b3.OpenElement(305, "div");
                    b3.AddAttribute(306, "class", "text-muted small");
                    b3.AddContent(307, Localizer.Get("No records found."));
                    b3.CloseElement();
                    return;
                }
                foreach (var n in h.Lines)
                {
                    b3.OpenElement(308, "div");
                    b3.AddAttribute(309, "class", "flip-field");
                    b3.OpenElement(310, "span");
                    b3.AddAttribute(311, "class", "flip-field-label");
                    b3.AddContent(312, n.SiparisSira);
                    b3.AddContent(313, ". ");
                    b3.AddContent(314, n.StokKodu);
                    b3.CloseElement();
                    b3.OpenElement(316, "span");
                    b3.AddAttribute(317, "class", "flip-field-value");
                    b3.AddContent(318, n.Miktar.ToString("F2"));
                    b3.AddContent(319, " ");
                    b3.AddContent(320, Enumeration.GetBirimAd(n.Birim));
                    b3.CloseElement();
                    b3.CloseElement();
                }
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(321, "\r\n\r\n\r\n");

        // The column filter modal is always rendered and driven by filterModalCol. Value and
        // operator edits flow back through callbacks, and apply, clear and close call the handlers
        // above.
        builder.OpenComponent<ColFilterModal>(322);
        builder.AddComponentParameter(323, "FilterCol", filterModalCol);
        builder.AddComponentParameter(324, "Label", filterModalLabel);
        builder.AddComponentParameter(325, "FieldType", filterModalFieldType);
        builder.AddComponentParameter(326, "FilterValue", filterModalValue);
        builder.AddComponentParameter(327, "DateOp", filterModalDateOp);
        builder.AddComponentParameter(328, "FilterValueChanged", EventCallback.Factory.Create<string>(this, (string v) => { filterModalValue = v; }));
        builder.AddComponentParameter(329, "DateOpChanged", EventCallback.Factory.Create<string>(this, (string op) => { filterModalDateOp = op; }));
        builder.AddComponentParameter(330, "FilterApplied", EventCallback.Factory.Create(this, ApplyFilterModalAsync));
        builder.AddComponentParameter(331, "FilterCleared", EventCallback.Factory.Create(this, ClearFilterModalAsync));
        builder.AddComponentParameter(332, "Closed", EventCallback.Factory.Create(this, CloseFilterModal));
        builder.CloseComponent();

        // Checkbox changes apply to the table immediately. Save Selection persists them, while the
        // close button only hides the modal and keeps the changes for this session.
        if (showHideColumns)
        {
            builder.OpenElement(333, "div");
            builder.AddAttribute(334, "class", "modal show d-block");
            builder.AddAttribute(335, "tabindex", "-1");
            builder.AddAttribute(336, "style", "background-color:rgba(0,0,0,0.5);");
            builder.OpenElement(337, "div");
            builder.AddAttribute(338, "class", "modal-dialog");
            builder.OpenElement(339, "div");
            builder.AddAttribute(340, "class", "modal-content");

            builder.OpenElement(341, "div");
            builder.AddAttribute(342, "class", "modal-header");
            builder.OpenElement(343, "h5");
            builder.AddAttribute(344, "class", "modal-title");
            builder.AddContent(345, Localizer.Get("Change Visibility"));
            builder.CloseElement();
            builder.OpenElement(347, "button");
            builder.AddAttribute(348, "type", "button");
            builder.AddAttribute(349, "class", "btn-close");
            builder.AddAttribute(350, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showHideColumns = false; }));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(352, "div");
            builder.AddAttribute(353, "class", "modal-body");
            builder.OpenComponent<WriteButton>(354);
            builder.AddComponentParameter(355, "Class", "btn btn-primary btn-sm mb-3");
            builder.AddComponentParameter(356, "OnClick", EventCallback.Factory.Create(this, SaveColumnPreferencesAsync));
            builder.AddAttribute(357, "ChildContent", (RenderFragment)(b => b.AddContent(358, Localizer.Get("Save Selection"))));
            builder.CloseComponent();
            RenderColumnCheckbox(builder, 360, "scol1", Localizer.Get("Customer Order Number"), ShowOrderNo, v => ShowOrderNo = v);
            RenderColumnCheckbox(builder, 373, "scol2", Localizer.Get("Customer Code"), ShowCustomerCode, v => ShowCustomerCode = v);
            RenderColumnCheckbox(builder, 386, "scol3", Localizer.Get("Customer Name"), ShowCustomerName, v => ShowCustomerName = v);
            RenderColumnCheckbox(builder, 399, "scol4", Localizer.Get("Branch"), ShowBranch, v => ShowBranch = v);
            RenderColumnCheckbox(builder, 412, "scol5", Localizer.Get("Order Line Number"), ShowLineCount, v => ShowLineCount = v);
            RenderColumnCheckbox(builder, 425, "scol6", Localizer.Get("Quantity"), ShowTotalQty, v => ShowTotalQty = v);
            RenderColumnCheckbox(builder, 438, "scol7", Localizer.Get("Created At"), ShowLastCreated, v => ShowLastCreated = v);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The edit modal shows whenever a detached line copy exists; the close and cancel buttons
        // drop the copy without saving.
        if (editingLine != null)
        {
            builder.OpenElement(450, "div");
            builder.AddAttribute(451, "class", "modal show d-block");
            builder.AddAttribute(452, "tabindex", "-1");
            builder.AddAttribute(453, "style", "background-color:rgba(0,0,0,0.5);");
            builder.OpenElement(454, "div");
            builder.AddAttribute(455, "class", "modal-dialog modal-lg");
            builder.OpenElement(456, "div");
            builder.AddAttribute(457, "class", "modal-content");

            builder.OpenElement(458, "div");
            builder.AddAttribute(459, "class", "modal-header");
            builder.OpenElement(460, "h5");
            builder.AddAttribute(461, "class", "modal-title");
            builder.AddContent(462, Localizer.Get("Order Update"));
            builder.CloseElement();
            builder.OpenElement(464, "button");
            builder.AddAttribute(465, "type", "button");
            builder.AddAttribute(466, "class", "btn-close");
            builder.AddAttribute(467, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { editingLine = null; }));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(469, "div");
            builder.AddAttribute(470, "class", "modal-body");
            // Warning banner listing the current field errors in the order
            // BuildEditValidationErrors gives them.
            if (editValidationErrors.Any())
            {
                builder.OpenElement(471, "div");
                builder.AddAttribute(472, "class", "alert alert-warning py-1 mb-2 small");
                foreach (var error in editValidationErrors)
                {
                    builder.OpenElement(473, "div");
                    builder.AddMarkupContent(474, "⚠ ");
                    builder.AddContent(475, error);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(476, "div");
            builder.AddAttribute(477, "class", "row g-2");

            // Product code
            builder.OpenElement(478, "div");
            builder.AddAttribute(479, "class", "col-md-4");
            builder.OpenElement(480, "label");
            builder.AddAttribute(481, "class", "form-label");
            builder.AddContent(482, Localizer.Get("Product Code"));
            builder.CloseElement();
            builder.OpenElement(484, "input");
            builder.AddAttribute(485, "class", "form-control form-control-sm");
            builder.AddAttribute(486, "value", BindConverter.FormatValue(editingLine.StokKodu));
            // Plain text fields bind on change and write straight to the detached copy, with no
            // validation.
            builder.AddAttribute(487, "onchange", EventCallback.Factory.CreateBinder(this, value => editingLine.StokKodu = value, editingLine.StokKodu));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Customer code
            builder.OpenElement(489, "div");
            builder.AddAttribute(490, "class", "col-md-4");
            builder.OpenElement(491, "label");
            builder.AddAttribute(492, "class", "form-label");
            builder.AddContent(493, Localizer.Get("Customer Code"));
            builder.CloseElement();
            // The customer and branch code inputs use a plain value plus an async change handler
            // instead of a binder, so the database check runs on each committed change and the
            // is-invalid class shows the result.
            builder.OpenElement(495, "input");
            builder.AddAttribute(496, "class", "form-control form-control-sm " + (editCariKoduError != null ? "is-invalid" : ""));
            builder.AddAttribute(497, "value", editingLine.CariKodu);
            builder.AddAttribute(498, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEditCariKoduChangedAsync));
            builder.CloseElement();
            if (editCariKoduError != null)
            {
                builder.OpenElement(499, "div");
                builder.AddAttribute(500, "class", "invalid-feedback");
                builder.AddContent(501, editCariKoduError);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Branch code
            builder.OpenElement(503, "div");
            builder.AddAttribute(504, "class", "col-md-4");
            builder.OpenElement(505, "label");
            builder.AddAttribute(506, "class", "form-label");
            builder.AddContent(507, Localizer.Get("Branch Code"));
            builder.CloseElement();
            builder.OpenElement(509, "input");
            builder.AddAttribute(510, "class", "form-control form-control-sm " + (editSubeKoduError != null ? "is-invalid" : ""));
            builder.AddAttribute(511, "value", editingLine.SubeKodu);
            builder.AddAttribute(512, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEditSubeKoduChangedAsync));
            builder.CloseElement();
            if (editSubeKoduError != null)
            {
                builder.OpenElement(513, "div");
                builder.AddAttribute(514, "class", "invalid-feedback");
                builder.AddContent(515, editSubeKoduError);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Quantity
            builder.OpenElement(517, "div");
            builder.AddAttribute(518, "class", "col-md-3");
            builder.OpenElement(519, "label");
            builder.AddAttribute(520, "class", "form-label");
            builder.AddContent(521, Localizer.Get("Quantity"));
            builder.CloseElement();
            builder.OpenElement(523, "input");
            builder.AddAttribute(524, "type", "number");
            builder.AddAttribute(525, "class", "form-control form-control-sm");
            // Formatted and parsed with the invariant culture, so the number input always sees a
            // dot as the decimal separator.
            builder.AddAttribute(526, "value", BindConverter.FormatValue(editingLine.Miktar, System.Globalization.CultureInfo.InvariantCulture));
            builder.AddAttribute(527, "onchange", EventCallback.Factory.CreateBinder(this, value => editingLine.Miktar = value, editingLine.Miktar, System.Globalization.CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Unit
            builder.OpenElement(529, "div");
            builder.AddAttribute(530, "class", "col-md-3");
            builder.OpenElement(531, "label");
            builder.AddAttribute(532, "class", "form-label");
            builder.AddContent(533, Localizer.Get("Unit"));
            builder.CloseElement();
            builder.OpenElement(535, "select");
            builder.AddAttribute(536, "class", "form-select form-select-sm");
            builder.AddAttribute(537, "value", BindConverter.FormatValue(editingLine.Birim));
            builder.AddAttribute(538, "onchange", EventCallback.Factory.CreateBinder(this, value => editingLine.Birim = value, editingLine.Birim));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(539, "option");
            builder.AddAttribute(540, "value");
            builder.AddContent(541, "--");
            builder.CloseElement();
            // When the stored unit is non-blank but not a known code, an extra option for it is
            // added, so the select still shows the current value instead of falling back to "--".
            if (IsLegacyBirim(editingLine.Birim))
            {
                builder.OpenElement(542, "option");
                builder.AddAttribute(543, "value", editingLine.Birim);
                builder.AddContent(544, Enumeration.GetBirimAd(editingLine.Birim));
                builder.CloseElement();
            }
            foreach (var unit in Enumeration.GetBirimListesi())
            {
                builder.OpenElement(545, "option");
                builder.AddAttribute(546, "value", unit.Kod);
                builder.AddContent(547, unit.Ad);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Quantity 2
            builder.OpenElement(549, "div");
            builder.AddAttribute(550, "class", "col-md-3");
            builder.OpenElement(551, "label");
            builder.AddAttribute(552, "class", "form-label");
            builder.AddContent(553, Localizer.Get("Quantity 2"));
            builder.CloseElement();
            builder.OpenElement(555, "input");
            builder.AddAttribute(556, "type", "number");
            builder.AddAttribute(557, "class", "form-control form-control-sm");
            builder.AddAttribute(558, "value", BindConverter.FormatValue(editingLine.Miktar2, System.Globalization.CultureInfo.InvariantCulture));
            builder.AddAttribute(559, "onchange", EventCallback.Factory.CreateBinder(this, value => editingLine.Miktar2 = value, editingLine.Miktar2, System.Globalization.CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Unit 2 (no fractional units)
            builder.OpenElement(561, "div");
            builder.AddAttribute(562, "class", "col-md-3");
            builder.OpenElement(563, "label");
            builder.AddAttribute(564, "class", "form-label");
            builder.AddContent(565, Localizer.Get("Unit 2"));
            builder.CloseElement();
            builder.OpenElement(567, "select");
            builder.AddAttribute(568, "class", "form-select form-select-sm");
            builder.AddAttribute(569, "value", BindConverter.FormatValue(editingLine.Birim2));
            builder.AddAttribute(570, "onchange", EventCallback.Factory.CreateBinder(this, value => editingLine.Birim2 = value, editingLine.Birim2));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(571, "option");
            builder.AddAttribute(572, "value");
            builder.AddContent(573, "--");
            builder.CloseElement();
            if (IsLegacyBirim(editingLine.Birim2))
            {
                builder.OpenElement(574, "option");
                builder.AddAttribute(575, "value", editingLine.Birim2);
                builder.AddContent(576, Enumeration.GetBirimAd(editingLine.Birim2));
                builder.CloseElement();
            }
            // The second unit offers only units for which IsFloatBirim is false; a stored legacy
            // value is still kept as an option above them.
            foreach (var unit in Enumeration.GetBirimListesi().Where(x => !Enumeration.IsFloatBirim(x.Kod)))
            {
                builder.OpenElement(577, "option");
                builder.AddAttribute(578, "value", unit.Kod);
                builder.AddContent(579, unit.Ad);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Package quantity
            builder.OpenElement(581, "div");
            builder.AddAttribute(582, "class", "col-md-3");
            builder.OpenElement(583, "label");
            builder.AddAttribute(584, "class", "form-label");
            builder.AddContent(585, Localizer.Get("Package Quantity"));
            builder.CloseElement();
            builder.OpenElement(587, "input");
            builder.AddAttribute(588, "type", "number");
            builder.AddAttribute(589, "class", "form-control form-control-sm");
            builder.AddAttribute(590, "value", BindConverter.FormatValue(editingLine.UrunPaketAdedi, System.Globalization.CultureInfo.InvariantCulture));
            builder.AddAttribute(591, "onchange", EventCallback.Factory.CreateBinder(this, value => editingLine.UrunPaketAdedi = value, editingLine.UrunPaketAdedi, System.Globalization.CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Is produced
            builder.OpenElement(593, "div");
            builder.AddAttribute(594, "class", "col-md-3");
            builder.OpenElement(595, "label");
            builder.AddAttribute(596, "class", "form-label");
            builder.AddContent(597, Localizer.Get("Is Produced?"));
            builder.CloseElement();
            builder.OpenElement(599, "select");
            builder.AddAttribute(600, "class", "form-select form-select-sm");
            // The options "0" and "1" are written back through the binder; the table and export
            // show "Yes" only for 1.
            builder.AddAttribute(601, "value", BindConverter.FormatValue(editingLine.IsProduced));
            builder.AddAttribute(602, "onchange", EventCallback.Factory.CreateBinder(this, value => editingLine.IsProduced = value, editingLine.IsProduced));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(603, "option");
            builder.AddAttribute(604, "value", "0");
            builder.AddContent(605, Localizer.Get("No"));
            builder.CloseElement();
            builder.OpenElement(607, "option");
            builder.AddAttribute(608, "value", "1");
            builder.AddContent(609, Localizer.Get("Yes"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // PO number
            builder.OpenElement(611, "div");
            builder.AddAttribute(612, "class", "col-md-3");
            builder.OpenElement(613, "label");
            builder.AddAttribute(614, "class", "form-label");
            builder.AddContent(615, Localizer.Get("PO No"));
            builder.CloseElement();
            builder.OpenElement(617, "input");
            builder.AddAttribute(618, "class", "form-control form-control-sm");
            builder.AddAttribute(619, "value", BindConverter.FormatValue(editingLine.PONo));
            builder.AddAttribute(620, "onchange", EventCallback.Factory.CreateBinder(this, value => editingLine.PONo = value, editingLine.PONo));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Unit price
            builder.OpenElement(622, "div");
            builder.AddAttribute(623, "class", "col-md-2");
            builder.OpenElement(624, "label");
            builder.AddAttribute(625, "class", "form-label");
            builder.AddContent(626, Localizer.Get("Unit Price"));
            builder.CloseElement();
            builder.OpenElement(628, "input");
            builder.AddAttribute(629, "type", "number");
            builder.AddAttribute(630, "min", "0");
            builder.AddAttribute(631, "step", "0.01");
            builder.AddAttribute(632, "class", "form-control form-control-sm text-end");
            // Shown with two decimals and a dot, the same form OnEditUnitPriceChanged stores after
            // rounding.
            builder.AddAttribute(633, "value", editingLine.UnitPrice.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
            // This uses onchange so the price updates when the field is committed, leaving the
            // text being typed untouched. Unparsable text is ignored by the handler.
            builder.AddAttribute(634, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEditUnitPriceChanged));
            builder.CloseElement();
            builder.CloseElement();

            // Currency
            builder.OpenElement(636, "div");
            builder.AddAttribute(637, "class", "col-md-1");
            builder.OpenElement(638, "label");
            builder.AddAttribute(639, "class", "form-label");
            builder.AddContent(640, Localizer.Get("Currency"));
            builder.CloseElement();
            builder.OpenElement(642, "input");
            // An invalid currency marks the field and shows the error text beneath it.
            builder.AddAttribute(643, "class", "form-control form-control-sm " + (editCurrencyError != null ? "is-invalid" : ""));
            builder.AddAttribute(644, "value", editingLine.PriceCurrency);
            builder.AddAttribute(645, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEditCurrencyChanged));
            builder.CloseElement();
            if (editCurrencyError != null)
            {
                builder.OpenElement(646, "div");
                builder.AddAttribute(647, "class", "invalid-feedback");
                builder.AddContent(648, editCurrencyError);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Description
            builder.OpenElement(650, "div");
            builder.AddAttribute(651, "class", "col-12");
            builder.OpenElement(652, "label");
            builder.AddAttribute(653, "class", "form-label");
            builder.AddContent(654, Localizer.Get("Description"));
            builder.CloseElement();
            builder.OpenElement(656, "input");
            builder.AddAttribute(657, "class", "form-control form-control-sm");
            builder.AddAttribute(658, "value", BindConverter.FormatValue(editingLine.Description));
            builder.AddAttribute(659, "onchange", EventCallback.Factory.CreateBinder(this, value => editingLine.Description = value, editingLine.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(661, "div");
            builder.AddAttribute(662, "class", "modal-footer");
            builder.OpenElement(663, "button");
            builder.AddAttribute(664, "class", "btn btn-secondary btn-sm");
            builder.AddAttribute(665, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { editingLine = null; }));
            builder.AddContent(666, Localizer.Get("Cancel"));
            builder.CloseElement();
            builder.AddMarkupContent(667, "\r\n                    ");
            // Save goes through SaveEditLineAsync, which refuses while any validation error is
            // listed.
            builder.OpenComponent<WriteButton>(668);
            builder.AddComponentParameter(669, "Class", "btn btn-primary btn-sm");
            builder.AddComponentParameter(670, "OnClick", EventCallback.Factory.Create(this, SaveEditLineAsync));
            builder.AddAttribute(671, "ChildContent", (RenderFragment)(b => b.AddContent(672, Localizer.Get("Save"))));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders one sortable, filterable column header inside its own region, so the caller's
    /// sequence number only places the region. The callbacks capture col, fieldType and label, so
    /// each header sorts and filters its own column.
    /// </summary>
    private void RenderColHeader(RenderTreeBuilder b, int sequence, string col, string label, string fieldType, string filterValue)
    {
        b.OpenRegion(sequence);
        b.OpenComponent<ColHeader>(0);
        b.AddComponentParameter(1, "ColName", col);
        b.AddComponentParameter(2, "Label", label);
        b.AddComponentParameter(3, "SortCol", sortCol);
        b.AddComponentParameter(4, "SortAsc", sortAsc);
        b.AddComponentParameter(5, "FilterValue", filterValue);
        b.AddComponentParameter(6, "SortClicked", EventCallback.Factory.Create(this, () => SetSort(col)));
        b.AddComponentParameter(7, "FilterToggled", EventCallback.Factory.Create(this, () => OpenFilterModal(col, fieldType, label)));
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>
    /// Renders one labelled checkbox inside a region. The id links the label to the input, and on
    /// change the binder passes the new checked state to setter.
    /// </summary>
    private void RenderColumnCheckbox(RenderTreeBuilder b, int sequence, string id, string label, bool value, Action<bool> setter)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "form-check");
        b.OpenElement(2, "input");
        b.AddAttribute(3, "class", "form-check-input");
        b.AddAttribute(4, "type", "checkbox");
        b.AddAttribute(5, "id", id);
        b.AddAttribute(6, "checked", BindConverter.FormatValue(value));
        b.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.OpenElement(8, "label");
        b.AddAttribute(9, "class", "form-check-label");
        b.AddAttribute(10, "for", id);
        b.AddContent(11, label);
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }
}
