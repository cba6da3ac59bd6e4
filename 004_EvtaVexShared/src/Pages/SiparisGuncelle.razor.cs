/*
 * Shows an authenticated user's customer order lines in a filterable, paged table and lets the
 * user edit or delete a line. The filter and paging handlers reset or move currentPage and then
 * call LoadOrdersAsync. That method fetches a total count and one page from IOrderData, scoped to
 * the user's company_id claim. Editing works on a copy held in editOrder: the modal's inputs write
 * into that copy, the linked quantity handlers keep the two quantities in step through the
 * conversion ratio, and SaveEditAsync validates the copy, sends it and reloads the list. The
 * markup is built by hand in BuildRenderTree, and each helper method sits inside a region so it
 * can number its frames from zero.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using System.Globalization;

namespace EvtaVex.Shared.Pages;

/// <summary>
/// Only authenticated users reach this route; the company claim read in OnInitializedAsync scopes
/// every query the page sends.
/// </summary>
[Authorize]
[Route("/orders/edit")]
public class SiparisGuncelle : ComponentBase
{
    // ── data ──
    private List<CustomerOrder> orders = new();
    /// <summary>
    /// Holds the company_id claim value, or empty when the claim is absent; both the count query
    /// and the page query receive it unchanged.
    /// </summary>
    private string companyId = string.Empty;

    // ── edit modal ──
    private CustomerOrder? editOrder;
    /// <summary>
    /// Non-empty text here is shown as a red alert inside the edit modal; opening or closing the
    /// modal clears it.
    /// </summary>
    private string editError = string.Empty;

    // ── filters ──
    private string filterSiparisNo = string.Empty;
    private string filterCariIsim = string.Empty;
    private string filterStokKodu = string.Empty;
    /// <summary>
    /// Empty means no production filter; otherwise it holds the option value chosen in the select,
    /// passed as-is to both data queries.
    /// </summary>
    private string filterUretildiMi = string.Empty;

    // ── paging ──
    private int currentPage = 1;
    private int pageSize = 50;
    private int totalCount = 0;
    /// <summary>
    /// Derived from the last loaded count, with a floor of one so the pager never shows page 0 of
    /// 0. For example, 101 orders at 50 per page gives ceil(2.02) = 3 pages, and zero orders gives
    /// 1.
    /// </summary>
    private int totalPages => totalCount == 0 ? 1 : (int)Math.Ceiling((double)totalCount / pageSize);

    /// <summary>
    /// Starts true so the first render shows the skeleton before the load in OnInitializedAsync has
    /// finished.
    /// </summary>
    private bool isLoading = true;
    private bool isSaving = false;

    /// <summary>
    /// Kept as strings because they are written straight into option values; the page-size binder
    /// converts the chosen one back to int.
    /// </summary>
    private static readonly string[] pageSizeOptions = { "25", "50", "100" };

    /// <summary>
    /// Titles are keys passed to Localizer.Get at render time, and a null style leaves the header
    /// cell without a style attribute. The order must match the AddCell calls in RenderOrderTable.
    /// </summary>
    private static readonly (string Title, string? Style)[] tableColumns =
    {
        ("Customer Order Number", null),
        ("Order Line Number", "width:60px"),
        ("Customer Code", null),
        ("Customer Name", null),
        ("Product Code", null),
        ("Product Name", null),
        ("Quantity", "width:60px"),
        ("Unit Package Quantity", "width:60px"),
        ("Unit", "width:50px"),
        ("Is Produced?", "width:60px"),
        ("Shipped", "width:60px"),
        ("Loaded", "width:60px"),
    };

    protected override async Task OnInitializedAsync()
    {
        // The claim must be read before LoadOrdersAsync runs, because the queries are filtered by
        // companyId.
        var authState = await AuthStateProvider.GetAuthenticationStateAsync();
        companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;

        // Sets this page's breadcrumb trail; the two entries with a null link are passed without a
        // target.
        BreadcrumbService.Set(
            new(Localizer.Get("Dashboard"), "/"),
            new(Localizer.Get("Master Data"), null),
            new(Localizer.Get("Orders"), "orders"),
            new(Localizer.Get("Order Update"), null)
        );
        await LoadOrdersAsync();
    }

    /// <summary>
    /// Shows the skeleton, then asks IOrderData for the total matching count and for the rows of
    /// currentPage at pageSize. Both calls get the same filter arguments, so the count and the page
    /// agree. The string.Empty arguments fill filter positions this page does not expose. Any
    /// exception becomes an error notification, and isLoading is cleared in every case.
    /// </summary>
    private async Task LoadOrdersAsync()
    {
        isLoading = true;
        // The forced render lets the skeleton appear while the awaits below are pending; without
        // it the old table would stay on screen until the load ends.
        StateHasChanged();
        try
        {
            // The count comes first, so totalPages is current when the pager is drawn for the new
            // page.
            totalCount = await OrderData.GetTotalCustomersCountAsync(
                companyId,
                filterSiparisNo,
                string.Empty,
                filterCariIsim,
                filterStokKodu,
                string.Empty,
                string.Empty,
                string.Empty,
                filterUretildiMi);

            orders = await OrderData.GetCustomersAsync(
                companyId,
                currentPage,
                pageSize,
                filterSiparisNo,
                string.Empty,
                filterCariIsim,
                filterStokKodu,
                string.Empty,
                string.Empty,
                string.Empty,
                filterUretildiMi);
        }
        catch
        {
            // orders is reassigned only when the page query returns, so after a failure the
            // previous rows stay in place; after a failed first load the list stays empty.
            NotificationService.ShowError(Localizer.Get("An error occurred while loading the page."));
        }
        finally
        {
            // No StateHasChanged is needed here: Blazor re-renders after an awaited event handler
            // or OnInitializedAsync completes, and that render removes the skeleton.
            isLoading = false;
        }
    }

    /// <summary>
    /// New filter criteria start again from page 1, since the old page number may lie past the end
    /// of a smaller result.
    /// </summary>
    private async Task ApplyFilterAsync() { currentPage = 1; await LoadOrdersAsync(); }

    /// <summary>
    /// Resets all four filters and the page number, then reloads the unfiltered first page.
    /// </summary>
    private async Task ClearFiltersAsync()
    {
        filterSiparisNo = string.Empty;
        filterCariIsim = string.Empty;
        filterStokKodu = string.Empty;
        filterUretildiMi = string.Empty;
        currentPage = 1;
        await LoadOrdersAsync();
    }

    /// <summary>
    /// The filter text is bound on oninput, so the field already holds the typed text when the
    /// keydown for Enter arrives, and Enter filters with exactly what is shown.
    /// </summary>
    private async Task OnFilterKeyDown(KeyboardEventArgs e) { if (e.Key == "Enter") await ApplyFilterAsync(); }
    private async Task PrevPageAsync() { if (currentPage > 1) { currentPage--; await LoadOrdersAsync(); } }
    /// <summary>
    /// The guards mirror the disabled state of the pager buttons; for example, with 3 pages, Next
    /// on page 3 does nothing and sends no query.
    /// </summary>
    private async Task NextPageAsync() { if (currentPage < totalPages) { currentPage++; await LoadOrdersAsync(); } }

    // ── Edit ──
    private void OpenEditModal(CustomerOrder order)
    {
        // The modal edits a field-by-field copy, so typing in it never changes the row object
        // shown in the table. Cancel simply drops the copy, and saved changes reach the table only
        // through the reload in SaveEditAsync. A field added to CustomerOrder that should survive
        // editing has to be copied here as well.
        editError = string.Empty;
        editOrder = new CustomerOrder
        {
            SiparisNumarasi = order.SiparisNumarasi,
            SiparisSira = order.SiparisSira,
            CariKodu = order.CariKodu,
            CariIsim = order.CariIsim,
            StokKodu = order.StokKodu,
            StokAdi = order.StokAdi,
            Miktar = order.Miktar,
            UrunPaketAdedi = order.UrunPaketAdedi,
            Birim = order.Birim,
            Birim2 = order.Birim2,
            Miktar2 = order.Miktar2,
            IsProduced = order.IsProduced,
            KonfigurasyonKodu = order.KonfigurasyonKodu,
            SubeKodu = order.SubeKodu,
            Sube = order.Sube,
            Kullanici = order.Kullanici,
            Address = order.Address,
            Address2 = order.Address2,
            Sehir = order.Sehir,
            Ilce = order.Ilce,
            Country = order.Country,
            Model = order.Model,
            Size = order.Size,
            HSCode = order.HSCode,
            PONo = order.PONo,
            UnitPrice = order.UnitPrice,
            PriceCurrency = order.PriceCurrency,
            Type = order.Type,
            Description = order.Description,
            Phone = order.Phone,
            Email = order.Email,
            ImagePath = order.ImagePath,
            DonusumOrani = order.DonusumOrani
        };
    }

    /// <summary>
    /// Runs on every keystroke in Quantity. Text that does not parse, such as an empty box, leaves
    /// both quantities unchanged. When the conversion ratio is positive, Quantity 2 follows:
    /// Quantity 10 with ratio 2.5 gives Quantity 2 = 25.
    /// </summary>
    private void OnMiktarChanged(ChangeEventArgs e)
    {
        if (editOrder == null) return;
        if (double.TryParse(e.Value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
        {
            editOrder.Miktar = val;
            if (editOrder.DonusumOrani > 0)
                editOrder.Miktar2 = Math.Round(val * editOrder.DonusumOrani, 4);
        }
    }

    /// <summary>
    /// Commas become dots before parsing, so both decimal marks work: "12,345" becomes 12.345,
    /// which Math.Round's default to-even rounding turns into 12.34. A null value parses as "0" and
    /// sets the price to zero. Text with both separators, such as "1,234.5", becomes "1.234.5",
    /// fails to parse and leaves the price as it was.
    /// </summary>
    private void OnUnitPriceChanged(ChangeEventArgs e)
    {
        if (editOrder == null) return;
        if (decimal.TryParse((e.Value?.ToString() ?? "0").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal val))
            editOrder.UnitPrice = Math.Round(val, 2);
    }

    /// <summary>
    /// The inverse of OnMiktarChanged: Quantity 2 of 7 with ratio 3 sets Quantity to 7/3 rounded to
    /// four places, 2.3333. When the ratio is zero or less, the two quantities stay independent.
    /// </summary>
    private void OnMiktar2Changed(ChangeEventArgs e)
    {
        if (editOrder == null) return;
        if (double.TryParse(e.Value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
        {
            editOrder.Miktar2 = val;
            if (editOrder.DonusumOrani > 0)
                editOrder.Miktar = Math.Round(val / editOrder.DonusumOrani, 4);
        }
    }

    /// <summary>
    /// Setting editOrder to null is what removes the modal on the next render.
    /// </summary>
    private void CloseEditModal() { editOrder = null; editError = string.Empty; }

    /// <summary>
    /// Validates the copy, sends it to IOrderData, and on success closes the modal and reloads the
    /// current page. If the data layer returns a failure message or throws, the modal stays open
    /// with the text in editError, so the user can correct the input and retry.
    /// </summary>
    private async Task SaveEditAsync()
    {
        if (editOrder == null) return;

        // Quantity and package count must be above zero and a unit must be set; any failure
        // returns before isSaving is touched.
        if (editOrder.Miktar <= 0 || editOrder.UrunPaketAdedi <= 0 || string.IsNullOrWhiteSpace(editOrder.Birim))
        { editError = Localizer.Get("Order No, Quantity and Unit are required."); return; }

        // For continuous units, the second unit and a positive second quantity are also required;
        // this matches the asterisks RenderEditFields shows when floatUnit is true.
        if (Enumeration.IsFloatBirim(editOrder.Birim))
        {
            if (string.IsNullOrWhiteSpace(editOrder.Birim2) || editOrder.Miktar2 <= 0)
            { editError = Localizer.Get("Unit 2 required for continuous measure"); return; }
        }

        // isSaving is passed to the save button as Disabled and switches its spinner on until the
        // finally block resets it.
        isSaving = true;
        editError = string.Empty;
        try
        {
            var (success, message) = await OrderData.UpdateCustomerOrderAsync(editOrder);
            if (success)
            {
                NotificationService.ShowSuccess(Localizer.Get("Order updated successfully."));
                // The modal closes before the reload, so the table comes back without it even
                // while the list is loading.
                CloseEditModal();
                await LoadOrdersAsync();
            }
            else
            {
                // Shows the localized text when Localizer.Get returns something other than the key
                // itself; otherwise it shows the raw message from the data layer.
                editError = Localizer.Get(message) != message ? Localizer.Get(message) : message;
            }
        }
        catch
        {
            // An exception is reported inside the modal rather than as a notification, and the
            // edit copy is kept, so nothing the user typed is lost.
            editError = Localizer.Get("An error occurred while loading the page.");
        }
        finally { isSaving = false; }
    }

    // ── Delete ──
    private async Task DeleteOrderAsync(CustomerOrder order)
    {
        // The prompt names the order number and line, the same pair that identifies the row in the
        // delete call below.
        bool ok = await NotificationService.AskConfirmationAsync($"{Localizer.Get("Do you confirm deletion?")} ({order.SiparisNumarasi} / {order.SiparisSira})");
        if (!ok) return;

        try
        {
            var (success, message) = await OrderData.DeleteCustomerOrderAsync(order.SiparisNumarasi, order.SiparisSira);
            if (success)
            {
                NotificationService.ShowSuccess(Localizer.Get("Order deleted successfully."));
                await LoadOrdersAsync();
            }
            else
            {
                // The same translation choice as in SaveEditAsync, but shown as a notification
                // because no modal is open.
                string msg = Localizer.Get(message) != message ? Localizer.Get(message) : message;
                NotificationService.ShowError(msg);
            }
        }
        catch
        {
            // After an exception nothing is reloaded, so the row stays in the table.
            NotificationService.ShowError(Localizer.Get("An error occurred while deleting."));
        }
    }

    // ── Rendering ──
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers here are literal constants per call site, as Blazor's diff requires.
        // Each helper runs inside OpenRegion, which gives it a fresh sequence space, so helpers
        // can start again at 0 without clashing with the numbers used here.
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Order Update"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container-fluid");

        builder.OpenRegion(5);
        RenderFilters(builder);
        builder.CloseRegion();

        // While loading, the skeleton replaces the pager and the table, but the filter row stays,
        // so typed filters remain on screen.
        if (isLoading)
        {
            builder.OpenComponent<PageSkeleton>(6);
            builder.AddComponentParameter(7, "Kind", PageSkeletonKind.Document);
            builder.CloseComponent();
        }
        else if (orders == null || !orders.Any())
        {
            // Shown when the last load left no rows, including after a failed first load, when
            // orders is still the initial empty list.
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "alert alert-info");
            builder.AddContent(10, Localizer.Get("Shipment orders couldn't be found..."));
            builder.CloseElement();
        }
        else
        {
            builder.OpenRegion(11);
            RenderPager(builder);
            builder.CloseRegion();

            builder.OpenRegion(12);
            RenderOrderTable(builder, orders);
            builder.CloseRegion();
        }

        builder.CloseElement();

        // The modal is rendered after the container and outside it whenever an edit copy exists,
        // whether or not the list is loading.
        if (editOrder != null)
        {
            builder.OpenRegion(13);
            RenderEditModal(builder, editOrder);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Builds the filter row: three text filters, the production select, and the Filter and Clear
    /// Filters buttons. Sequences 2 to 5 each wrap their own region, so the numbers inside restart.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row g-2 mb-3 align-items-end");

        // Each setter writes straight into a filter field, and a null value from the browser is
        // stored as empty.
        RenderFilterInput(builder, 2, "Customer Order Number", filterSiparisNo, value => filterSiparisNo = value ?? string.Empty);
        RenderFilterInput(builder, 3, "Customer Name", filterCariIsim, value => filterCariIsim = value ?? string.Empty);
        RenderFilterInput(builder, 4, "Product Code", filterStokKodu, value => filterStokKodu = value ?? string.Empty);

        builder.OpenRegion(5);
        OpenField(builder, "col-md-2", Localizer.Get("Is Produced?"));
        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "class", "form-select form-select-sm");
        // The select is two-way bound the way @bind would generate it: a value attribute, an
        // onchange binder, and SetUpdatesAttributeName so the renderer knows the event updates
        // value. Choosing an option only stores it; the query runs on Filter or Enter.
        builder.AddAttribute(12, "value", BindConverter.FormatValue(filterUretildiMi));
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => filterUretildiMi = value ?? string.Empty, filterUretildiMi));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(14, "option");
        builder.AddAttribute(15, "value");
        builder.AddContent(16, Localizer.Get("No Filter"));
        builder.CloseElement();
        builder.OpenElement(17, "option");
        builder.AddAttribute(18, "value", "Uretildi");
        builder.AddContent(19, Localizer.Get("Produced"));
        builder.CloseElement();
        builder.OpenElement(20, "option");
        builder.AddAttribute(21, "value", "Tamamlanmadi");
        builder.AddContent(22, Localizer.Get("Not Ready"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();

        // Sequences 6 to 15 sit directly in the filter row's sequence space; they do not clash
        // with the region contents above, which number their own frames.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-12 col-sm-6 col-md-auto d-flex gap-2");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "btn btn-primary btn-sm");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilterAsync));
        builder.AddContent(11, Localizer.Get("Filter"));
        builder.CloseElement();
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "btn btn-outline-secondary btn-sm");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFiltersAsync));
        builder.AddContent(15, Localizer.Get("Clear Filters"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one labelled text filter inside a region numbered by the caller. OpenField uses
    /// sequences 0 to 6 and the input uses 10 to 15; the second CloseElement closes the column div
    /// that OpenField left open.
    /// </summary>
    private void RenderFilterInput(RenderTreeBuilder builder, int sequence, string label, string value, Action<string?> setter)
    {
        builder.OpenRegion(sequence);
        OpenField(builder, "col-md-2", Localizer.Get(label));
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "class", "form-control form-control-sm");
        // Enter in any filter box applies all the filters at once through OnFilterKeyDown.
        builder.AddAttribute(12, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnFilterKeyDown));
        builder.AddAttribute(13, "placeholder", Localizer.Get("Enter Filter"));
        builder.AddAttribute(14, "value", BindConverter.FormatValue(value));
        // Bound on oninput rather than onchange, so the field is current after each keystroke;
        // OnFilterKeyDown depends on this.
        builder.AddAttribute(15, "oninput", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws the total count, the page-size select, and the Previous and Next buttons with "current
    /// / total" between them.
    /// </summary>
    private void RenderPager(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-content-between align-items-center mb-2 flex-wrap gap-2");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "small text-muted");
        builder.AddContent(4, Localizer.Get("Total"));
        builder.AddContent(5, ": ");
        builder.OpenElement(6, "strong");
        builder.AddContent(7, totalCount);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex align-items-center gap-2");

        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "class", "form-select form-select-sm");
        builder.AddAttribute(12, "style", "width:auto");
        builder.AddAttribute(13, "value", BindConverter.FormatValue(pageSize));
        // Changing the page size stores it and reloads through ApplyFilterAsync, which returns to
        // page 1; for example, switching from page 3 at 50 rows to 100 rows shows page 1 under the
        // new size.
        builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, async (int value) => { pageSize = value; await ApplyFilterAsync(); }, pageSize));
        builder.SetUpdatesAttributeName("value");
        // Every option reuses sequences 15 to 17; the diff allows the same sequence numbers to
        // repeat inside a loop.
        foreach (var size in pageSizeOptions)
        {
            builder.OpenElement(15, "option");
            builder.AddAttribute(16, "value", size);
            builder.AddContent(17, size);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "class", "btn btn-outline-secondary btn-sm");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrevPageAsync));
        // Disabled at the edges, matching the guards in PrevPageAsync and NextPageAsync.
        builder.AddAttribute(21, "disabled", currentPage <= 1);
        builder.AddContent(22, Localizer.Get("Previous"));
        builder.CloseElement();

        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "small");
        builder.AddContent(25, currentPage);
        builder.AddContent(26, " / ");
        builder.AddContent(27, totalPages);
        builder.CloseElement();

        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "class", "btn btn-outline-secondary btn-sm");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPageAsync));
        builder.AddAttribute(31, "disabled", currentPage >= totalPages);
        builder.AddContent(32, Localizer.Get("Next"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the header from tableColumns plus an empty action column, then one row per order
    /// with twelve data cells and the edit and delete buttons.
    /// </summary>
    private void RenderOrderTable(RenderTreeBuilder builder, List<CustomerOrder> rows)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "table-responsive");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "table table-sm table-bordered table-hover");
        builder.AddAttribute(4, "style", "min-width:1100px; font-size:0.82rem;");

        builder.OpenElement(5, "thead");
        builder.AddAttribute(6, "class", "table-dark");
        builder.OpenElement(7, "tr");
        foreach (var (title, style) in tableColumns)
        {
            builder.OpenElement(8, "th");
            if (style != null)
                builder.AddAttribute(9, "style", style);
            builder.AddContent(10, Localizer.Get(title));
            builder.CloseElement();
        }
        // The header cell for the button column, which has no title.
        builder.AddMarkupContent(11, "<th style=\"width:90px\"></th>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "tbody");
        foreach (var order in rows)
        {
            // Rows with any shipped or loaded quantity get the warning highlight; all other rows
            // get an empty class.
            bool hasMovement = order.SevkMiktar > 0 || order.YuklenenMiktar > 0;
            builder.OpenElement(13, "tr");
            builder.AddAttribute(14, "class", hasMovement ? "table-warning" : "");

            AddCell(builder, 15, order.SiparisNumarasi);
            AddCell(builder, 16, order.SiparisSira, "text-center");
            AddCell(builder, 17, order.CariKodu);
            AddCell(builder, 18, order.CariIsim);
            AddCell(builder, 19, order.StokKodu);
            AddCell(builder, 20, order.StokAdi);
            AddCell(builder, 21, order.Miktar, "text-end");
            AddCell(builder, 22, order.UrunPaketAdedi, "text-end");
            AddCell(builder, 23, Enumeration.GetBirimAd(order.Birim));
            AddCell(builder, 24,
                order.IsProduced == 1 ? Localizer.Get("Yes") : Localizer.Get("No"),
                "text-center " + (order.IsProduced == 1 ? "text-success fw-bold" : "text-danger"));
            AddCell(builder, 25, order.SevkMiktar, "text-end");
            AddCell(builder, 26, order.YuklenenMiktar, "text-end");

            builder.OpenElement(27, "td");
            builder.AddAttribute(28, "class", "text-center");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "class", "btn btn-outline-primary btn-sm py-0 px-1 me-1");
            // Each lambda captures that iteration's order, so every button acts on its own row;
            // editing opens a copy, not this object.
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditModal(order)));
            builder.AddAttribute(32, "title", Localizer.Get("Edit"));
            builder.AddMarkupContent(33, "&#9998;");
            builder.CloseElement();
            builder.AddContent(34, " ");
            // Delete goes through WriteButton, with the handler passed as OnClick, unlike the
            // plain edit button.
            builder.OpenComponent<WriteButton>(35);
            builder.AddComponentParameter(36, "Class", "btn btn-outline-danger btn-sm py-0 px-1");
            builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create(this, () => DeleteOrderAsync(order)));
            builder.AddComponentParameter(38, "Title", Localizer.Get("Delete"));
            builder.AddComponentParameter(39, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(40, "&#128465;")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps each cell in its own region, so callers pass a distinct sequence per column while the
    /// cell's frames always use 0 to 2. A null cssClass leaves out the class attribute.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, object? content, string? cssClass = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "td");
        if (cssClass != null)
            builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, content);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws a Bootstrap-styled modal entirely from component state. "show d-block" makes it
    /// visible and the semi-transparent background acts as the backdrop, so nothing more is needed
    /// to open it; it disappears once editOrder is null.
    /// </summary>
    private void RenderEditModal(RenderTreeBuilder builder, CustomerOrder order)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal show d-block");
        builder.AddAttribute(2, "tabindex", "-1");
        builder.AddAttribute(3, "style", "background:rgba(0,0,0,0.4)");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-dialog modal-xl modal-dialog-scrollable");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-content");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-header");
        builder.OpenElement(10, "h5");
        builder.AddAttribute(11, "class", "modal-title");
        builder.AddContent(12, $"{Localizer.Get("Edit")} — {order.SiparisNumarasi} / {order.SiparisSira}");
        builder.CloseElement();
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "btn-close");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditModal));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "modal-body");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "row g-2");
        builder.OpenRegion(21);
        RenderEditFields(builder, order);
        builder.CloseRegion();
        builder.CloseElement();
        // Validation errors, save failures and exceptions from SaveEditAsync all appear here,
        // inside the body under the fields.
        if (!string.IsNullOrEmpty(editError))
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "alert alert-danger py-1 mt-2 mb-0 small");
            builder.AddContent(24, editError);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "modal-footer");
        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "class", "btn btn-secondary btn-sm");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditModal));
        builder.AddContent(30, Localizer.Get("Cancel"));
        builder.CloseElement();
        builder.OpenComponent<WriteButton>(31);
        builder.AddComponentParameter(32, "Class", "btn btn-primary btn-sm");
        builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create(this, SaveEditAsync));
        // Passes isSaving as Disabled, and the spinner inside the content is drawn while isSaving
        // is true.
        builder.AddComponentParameter(34, "Disabled", isSaving);
        builder.AddComponentParameter(35, "ChildContent", (RenderFragment)(content =>
        {
            if (isSaving)
                content.AddMarkupContent(36, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            content.AddContent(37, Localizer.Get("Save"));
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderEditFields(RenderTreeBuilder builder, CustomerOrder order)
    {
        // Continuous units get step "any" so the browser accepts fractional quantities; other
        // units get step 1. The same flag marks Unit 2 and Quantity 2 as required, in line with
        // the check in SaveEditAsync.
        bool floatUnit = Enumeration.IsFloatBirim(order.Birim);

        builder.OpenRegion(0);
        OpenField(builder, "col-md-2", Localizer.Get("Quantity"), required: true);
        // Inside each region, OpenField uses 0 to 6 and the input starts at 10; the CloseElement
        // after it closes the column div.
        RenderNumberInput(builder, floatUnit ? "any" : "1", order.Miktar, OnMiktarChanged);
        builder.CloseElement();
        builder.CloseRegion();

        builder.OpenRegion(1);
        OpenField(builder, "col-md-2", Localizer.Get("Unit Package Quantity"), required: true);
        RenderIntInput(builder, order.UrunPaketAdedi, value => order.UrunPaketAdedi = value);
        builder.CloseElement();
        builder.CloseRegion();

        builder.OpenRegion(2);
        OpenField(builder, "col-md-2", Localizer.Get("Unit"), required: true);
        // Units are shown by name and disabled, so this modal cannot change them.
        RenderDisabledInput(builder, Enumeration.GetBirimAd(order.Birim));
        builder.CloseElement();
        builder.CloseRegion();

        builder.OpenRegion(3);
        // An empty markPrefix puts the asterisk right after the label instead of after a space.
        OpenField(builder, "col-md-2", Localizer.Get("Unit 2"), required: floatUnit, markPrefix: "");
        RenderDisabledInput(builder, Enumeration.GetBirimAd(order.Birim2));
        builder.CloseElement();
        builder.CloseRegion();

        builder.OpenRegion(4);
        OpenField(builder, "col-md-2", Localizer.Get("Quantity 2"), required: floatUnit, markPrefix: "");
        // The step for Quantity 2 depends on the second unit, not the first.
        RenderNumberInput(builder, Enumeration.IsFloatBirim(order.Birim2) ? "any" : "1", order.Miktar2, OnMiktar2Changed);
        builder.CloseElement();
        builder.CloseRegion();

        builder.OpenRegion(5);
        OpenField(builder, "col-md-2", Localizer.Get("Is Produced?"));
        builder.OpenElement(10, "select");
        // The colour class follows the stored value of IsProduced, so it changes once the select's
        // onchange has written the new value.
        builder.AddAttribute(11, "class", "form-select form-select-sm fw-bold " + (order.IsProduced == 1 ? "text-success" : "text-danger"));
        builder.AddAttribute(12, "value", BindConverter.FormatValue(order.IsProduced));
        // The binder parses the option value "1" or "0" into an int and writes it into the edit
        // copy.
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => order.IsProduced = value, order.IsProduced));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(14, "option");
        builder.AddAttribute(15, "value", "1");
        builder.AddAttribute(16, "class", "text-success");
        builder.AddContent(17, Localizer.Get("Yes"));
        builder.CloseElement();
        builder.OpenElement(18, "option");
        builder.AddAttribute(19, "value", "0");
        builder.AddAttribute(20, "class", "text-danger");
        builder.AddContent(21, Localizer.Get("No"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();

        builder.OpenRegion(6);
        OpenField(builder, "col-md-2", Localizer.Get("Configuration Code"));
        RenderIntInput(builder, order.KonfigurasyonKodu, value => order.KonfigurasyonKodu = value);
        builder.CloseElement();
        builder.CloseRegion();

        // Each setter writes into the order passed in, which is the edit copy held in editOrder.
        RenderTextField(builder, 7, "col-md-2", Localizer.Get("Customer Code"), order.CariKodu, value => order.CariKodu = value);
        RenderTextField(builder, 8, "col-md-4", Localizer.Get("Customer Name"), order.CariIsim, value => order.CariIsim = value);
        RenderTextField(builder, 9, "col-md-2", Localizer.Get("Product Code"), order.StokKodu, value => order.StokKodu = value);
        RenderTextField(builder, 10, "col-md-4", Localizer.Get("Product Name"), order.StokAdi, value => order.StokAdi = value);

        RenderTextField(builder, 11, "col-md-2", Localizer.Get("Branch Code"), order.SubeKodu, value => order.SubeKodu = value);
        RenderTextField(builder, 12, "col-md-2", Localizer.Get("Branch"), order.Sube, value => order.Sube = value);
        RenderTextField(builder, 13, "col-md-2", Localizer.Get("User"), order.Kullanici, value => order.Kullanici = value);

        RenderTextField(builder, 14, "col-md-3", Localizer.Get("Address"), order.Address, value => order.Address = value);
        RenderTextField(builder, 15, "col-md-3", Localizer.Get("Address") + " 2", order.Address2, value => order.Address2 = value);
        RenderTextField(builder, 16, "col-md-2", Localizer.Get("City"), order.Sehir, value => order.Sehir = value);
        RenderTextField(builder, 17, "col-md-2", Localizer.Get("District"), order.Ilce, value => order.Ilce = value);
        RenderTextField(builder, 18, "col-md-2", Localizer.Get("Country of Origin"), order.Country, value => order.Country = value);

        RenderTextField(builder, 19, "col-md-2", Localizer.Get("Model"), order.Model, value => order.Model = value);
        RenderTextField(builder, 20, "col-md-2", Localizer.Get("Size"), order.Size, value => order.Size = value);
        RenderTextField(builder, 21, "col-md-2", Localizer.Get("HS Code"), order.HSCode, value => order.HSCode = value);
        RenderTextField(builder, 22, "col-md-2", Localizer.Get("PO No"), order.PONo, value => order.PONo = value);

        builder.OpenRegion(23);
        OpenField(builder, "col-md-2", Localizer.Get("Unit Price"));
        // The price is rendered with a dot, so a number input reads it whatever the server culture
        // is, and unformatted, so the re-render after each keystroke leaves the typed text as it is.
        RenderNumberInput(builder, "0.01", order.UnitPrice, OnUnitPriceChanged);
        builder.CloseElement();
        builder.CloseRegion();

        RenderTextField(builder, 24, "col-md-3", Localizer.Get("Type"), order.Type, value => order.Type = value);
        RenderTextField(builder, 25, "col-md-3", Localizer.Get("Description"), order.Description, value => order.Description = value);

        RenderTextField(builder, 26, "col-md-3", Localizer.Get("Phone"), order.Phone, value => order.Phone = value);
        RenderTextField(builder, 27, "col-md-3", Localizer.Get("Email"), order.Email, value => order.Email = value);
    }

    // Opens the column wrapper and writes its label; the caller closes the wrapper.
    private static void OpenField(RenderTreeBuilder builder, string colClass, string label, bool required = false, string markPrefix = " ")
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 col-sm-6 " + colClass);
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label mb-1 small");
        builder.AddContent(4, label);
        if (required)
        {
            builder.AddContent(5, markPrefix);
            builder.AddMarkupContent(6, "<span class=\"text-danger\">*</span>");
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Text fields bind on onchange, so the edit copy is updated when the field loses focus or is
    /// committed, not on every keystroke.
    /// </summary>
    private void RenderTextField(RenderTreeBuilder builder, int sequence, string colClass, string label, string? value, Action<string?> setter)
    {
        builder.OpenRegion(sequence);
        OpenField(builder, colClass, label);
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "class", "form-control form-control-sm");
        builder.AddAttribute(12, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Unlike the other inputs this is a one-way binding on oninput, so the linked-quantity
    /// handlers run on every keystroke. The given value is written as the attribute in the
    /// invariant culture.
    /// </summary>
    private void RenderNumberInput(RenderTreeBuilder builder, string step, object value, Action<ChangeEventArgs> onInput)
    {
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "number");
        builder.AddAttribute(12, "min", "0");
        builder.AddAttribute(13, "step", step);
        builder.AddAttribute(14, "class", "form-control form-control-sm");
        builder.AddAttribute(15, "value", Convert.ToString(value, CultureInfo.InvariantCulture));
        builder.AddAttribute(16, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, onInput));
        builder.CloseElement();
    }

    /// <summary>
    /// Integer fields use a two-way onchange binder with the invariant culture for both formatting
    /// and parsing, so the value attribute and the parsed number use the same format.
    /// </summary>
    private void RenderIntInput(RenderTreeBuilder builder, int value, Action<int> setter)
    {
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "type", "number");
        builder.AddAttribute(12, "min", "0");
        builder.AddAttribute(13, "class", "form-control form-control-sm");
        builder.AddAttribute(14, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    }

    /// <summary>
    /// Read-only display with no handler attached, so the shown value changes only when the model
    /// changes.
    /// </summary>
    private static void RenderDisabledInput(RenderTreeBuilder builder, string? value)
    {
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "class", "form-control form-control-sm bg-light");
        builder.AddAttribute(12, "value", value);
        builder.AddAttribute(13, "disabled");
        builder.CloseElement();
    }

    /// <summary>
    /// Blazor sets these injected services before OnInitializedAsync runs; default! only silences
    /// the nullable warning.
    /// </summary>
    [Inject] private IOrderData OrderData { get; set; } = default!;
    [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
}
