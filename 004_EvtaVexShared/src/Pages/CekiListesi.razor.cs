/*
 * Routed, authorized Blazor page that shows not-yet-shipped customer order lines one page at a
 * time. The user can filter, sort and hide columns, then gather lines into an in-memory shipment
 * list that is saved in one call. OnInitializedAsync reads the user's claims, applies saved column
 * preferences, then loads the first page and the total count. Every page, filter and refresh
 * handler re-queries with all five current filter fields, so those fields are state shared by
 * every fetch. AddProductToBeShipped checks each line against the order amount, the quantity
 * already shipped and the pending list before appending it to ToBeShippedOrders, and
 * SaveCekiListAsync sends that list. The markup is built by hand in BuildRenderTree and helper
 * methods that use regions, so each helper numbers its own frames from zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages
{
    /// <summary>
    /// Unauthenticated users never reach this page. The route string is reused as the settings key
    /// "dispatch-list" when column preferences are loaded and saved.
    /// </summary>
    [Authorize]
    [Route("/dispatch-list")]
    public class CekiListesi : ComponentBase
    {
        /// <summary>
        /// Source of the paged line list, the matching total count, each line's order amount, and
        /// the call that marks a line as produced.
        /// </summary>
        [Inject] IOrderData OrderData { get; set; }
        /// <summary>
        /// Stores the visibility flags of the seven optional columns per company and user.
        /// </summary>
        [Inject] ISettingsData SettingsData { get; set; }
        /// <summary>
        /// Supplies the quantity already shipped for a line, and receives the finished list in
        /// SaveCekiListAsync.
        /// </summary>
        [Inject] IShipmentData ShipmentData { get; set; }
        /// <summary>
        /// Holds the current page. It stays null until the first fetch succeeds. Every fetch
        /// replaces it, and ToggleSort wraps it in an ordered sequence. CustomerOrder is a
        /// reference type: its members are assigned inside foreach loops, which a struct would not
        /// allow. So IsChecked and Miktar edits live on the item objects and survive re-sorting.
        /// </summary>
        private IEnumerable<CustomerOrder>? CustomerOrders { get; set; }
        [Inject] BreadcrumbService BreadcrumbService { get; set; }
        [Inject] AuthenticationStateProvider AuthStateProvider { get; set; }
        [Inject] IJSRuntime JS { get; set; }
        [Inject] NotificationService NotificationService { get; set; }
        [Inject] BarcodeService BarcodeService { get; set; }
        [Inject] IPDFService PDFService { get; set; }
        /// <summary>
        /// Read from the "company_id" claim, or left empty when the claim is missing. It is passed
        /// to every order query and preference call and copied into each pending SevkEmriDetay.
        /// </summary>
        private string companyId = string.Empty;
        /// <summary>
        /// Taken from the "sub" claim and used only as part of the column-preference key.
        /// </summary>
        private string userId = string.Empty;
        private Notification NotificationForm = new();
        /// <summary>
        /// Holds CurrentPage, PageSize and TotalItems. The page size is forced to 200 before the
        /// first fetch, and the three values are passed to RecordListView on every render.
        /// </summary>
        private PaginationModel pagination = new();
        /// <summary>
        /// The four text filters start empty. ClearFilterClickedAsync puts them back to empty, and
        /// every fetch passes them together, so the filters combine.
        /// </summary>
        private string siparisNumarasiFilterValue = "";
        private string cariIsimFilterValue = "";
        private string stokKoduFilterValue = "";
        private string stokAdiFilterValue = "";
        /// <summary>
        /// Only the three selection handlers set this field, to "Uretildi", "Tamamlanmadi" or
        /// empty. Empty is the state behind the "No Filter" choice.
        /// </summary>
        private string uretildiMiValue = string.Empty;
        /// <summary>
        /// Lines waiting to be saved. Fetches never touch this list, so it survives page changes,
        /// filters and refreshes. It is emptied by a successful save, by EmptyOrder, or by removing
        /// its last line.
        /// </summary>
        private List<SevkEmriDetay> ToBeShippedOrders = new();
        /// <summary>
        /// OpenFilterModal clears all five filter-modal flags before setting one, so at most one
        /// filter modal is open at a time.
        /// </summary>
        private bool showSiparisNumarasiFilter = false;
        private bool showCariIsimFilter = false;
        private bool showStokKoduFilter = false;
        private bool showStokAdiFilter = false;
        private bool showUretildiMiFilter = false;
        /// <summary>
        /// Opens or closes the option list inside the production-state modal. CloseModal does not
        /// reset it, so the list opens again in whatever state it was left.
        /// </summary>
        private bool toggleUretildiMi = false;
        /// <summary>
        /// Shows the "Show Shipping Order" button. It becomes true when a line is added and false
        /// when the list is emptied or saved.
        /// </summary>
        private bool hasAnyAdded = false;
        private bool ShowCekiList = false;
        /// <summary>
        /// Opens the "Continue?" modal shown between pressing Save in the list modal and the actual
        /// save.
        /// </summary>
        private bool insertContinuePopup = false;
        private bool isDropdownVisible = false;
        private bool showHideColumns = false;
        /// <summary>
        /// The seven column flags below start true. ApplyColumnPreferences may override them on
        /// load, and the checkboxes in the hide-columns modal change them directly.
        /// </summary>
        private bool ShowCustomerOrderNumber = true;
        private bool ShowOrderLineNumber = true;
        private bool ShowCustomerName = true;
        private bool ShowBranchName = true;
        private bool ShowProductCode = true;
        private bool ShowProductName = true;
        private bool ShowIsProduced = true;

        // Grid'de birebir dolu görünmesi için: 1 satır seçimi + aktif kolonlar + (SM) + (+ Ekle).
        private IReadOnlyList<CustomerOrder> OrderList => CustomerOrders as IReadOnlyList<CustomerOrder> ?? (IReadOnlyList<CustomerOrder>?)CustomerOrders?.ToList() ?? Array.Empty<CustomerOrder>();

        /// <summary>
        /// Gives the column span used by RecordListView: one checkbox column, plus each visible
        /// optional column, plus three fixed columns (order quantity, shipment quantity, Add). With
        /// all seven optional columns shown the span is 1 + 7 + 3 = 11. Hiding Branch Name and
        /// Product Name gives 1 + 5 + 3 = 9. This must match the cells that BuildTableHead and
        /// BuildTableRow emit.
        /// </summary>
        private int VisibleColumnCount
            => 1 + (new[] { ShowCustomerOrderNumber, ShowOrderLineNumber, ShowCustomerName, ShowBranchName, ShowProductCode, ShowProductName, ShowIsProduced })
                    .Count(v => v) + 3;
        /// <summary>
        /// Handler for the header checkbox. It copies the box's checked state onto every line of
        /// the current page, and only this page. Lines loaded later keep whatever IsChecked value
        /// the data layer gives them.
        /// </summary>
        private void ToggleAll(ChangeEventArgs e)
        {
            // With no page loaded, or an empty page, the handler does nothing. The cast of e.Value
            // is never reached in that case.
            if (CustomerOrders == null) return;
            if (CustomerOrders.Count() <= 0) return;
            bool isChecked = (bool)e.Value!;
            foreach (var n in CustomerOrders)
            {
                n.IsChecked = isChecked;
            }
        }
        private void ShowHideColumnsModal()
        {
            showHideColumns = true;
        }

        /// <summary>
        /// Only keys found in the stored dictionary override a flag, and every other column keeps
        /// its current value, which is true on first load. The seven key strings must match those
        /// written in SaveColumnPreferencesAsync, or a saved choice is never read back.
        /// </summary>
        private void ApplyColumnPreferences(Dictionary<string, bool> prefs)
        {
            if (prefs.TryGetValue("CustomerOrderNumber", out var v1)) ShowCustomerOrderNumber = v1;
            if (prefs.TryGetValue("OrderLineNumber", out var v2)) ShowOrderLineNumber = v2;
            if (prefs.TryGetValue("CustomerName", out var v3)) ShowCustomerName = v3;
            if (prefs.TryGetValue("BranchName", out var v4)) ShowBranchName = v4;
            if (prefs.TryGetValue("ProductCode", out var v5)) ShowProductCode = v5;
            if (prefs.TryGetValue("ProductName", out var v6)) ShowProductName = v6;
            if (prefs.TryGetValue("IsProduced", out var v7)) ShowIsProduced = v7;
        }

        /// <summary>
        /// Saves the current state of all seven column flags, including any the user did not touch
        /// in the modal. It then closes the modal and shows a success message. The checkboxes have
        /// already changed the table before this runs.
        /// </summary>
        private async Task SaveColumnPreferencesAsync()
        {
            var prefs = new Dictionary<string, bool>
            {
                ["CustomerOrderNumber"] = ShowCustomerOrderNumber,
                ["OrderLineNumber"] = ShowOrderLineNumber,
                ["CustomerName"] = ShowCustomerName,
                ["BranchName"] = ShowBranchName,
                ["ProductCode"] = ShowProductCode,
                ["ProductName"] = ShowProductName,
                ["IsProduced"] = ShowIsProduced
            };
            // Uses the same company, user and "dispatch-list" key that OnInitializedAsync reads
            // from, so the saved choice comes back on the next visit.
            await SettingsData.SaveColumnPreferencesAsync(companyId, userId, "dispatch-list", prefs);
            showHideColumns = false;
            NotificationService.ShowSuccess(Localizer.Get("Selection saved."));
        }

        /// <summary>
        /// Each column has a pair of sort flags below. Within a pair at most one is true.
        /// ToggleSort clears the pairs of all other columns, so at most one column shows a
        /// direction. AddSortableHeader reads each pair to pick that column's icon.
        /// </summary>
        private bool customerOrderSortAscending = false;
        private bool customerOrderSortDescending = false;
        private bool customerOrderLineAscending = false;
        private bool customerOrderLineDescending = false;
        private bool customerNameAscending = false;
        private bool customerNameDescending = false;
        private bool productCodeAscending = false;
        private bool productCodeDescending = false;
        private bool productNameAscending = false;
        private bool productNameDescending = false;
        private bool isProducedAscending = false;
        private bool isProducedDescending = false;
        /// <summary>
        /// Cycles one column through three states on each click: ascending, then descending, then
        /// the default order by SiparisNumarasi then SiparisSira with both flags cleared. Only the
        /// lines already on the current page are reordered in memory. Nothing is fetched again, and
        /// the next fetch replaces the list with the server's order.
        /// </summary>
        private void ToggleSort(string propertyName)
        {
            // Count() enumerates the sequence, which may itself be an earlier ordering. An empty
            // or missing page leaves every flag unchanged.
            if (CustomerOrders == null) return;
            if (CustomerOrders.Count() <= 0) return;

            // Cases are matched against the propertyName strings passed from AddSortableHeader. A
            // new sortable column needs a case here and a header call that uses the same string.
            switch (propertyName)
            {
                // ───────── Sipariş Numarası (+ Sıra) ─────────
                case "SiparisNumarasi":
                    // First click on this column: neither flag is set, so the cycle starts at
                    // ascending.
                    if (!customerOrderSortDescending && !customerOrderSortAscending)
                    {
                        customerOrderSortAscending = true;
                        customerOrderSortDescending = false;
                        // OrderBy wraps the current sequence lazily, so each click stacks another
                        // ordering over the previous one. Only the outermost ordering decides the
                        // result.
                        CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi);
                    }
                    else if (customerOrderSortAscending)
                    {
                        customerOrderSortAscending = false;
                        customerOrderSortDescending = true;
                        CustomerOrders = CustomerOrders.OrderByDescending(o => o.SiparisNumarasi);
                    }
                    else if (customerOrderSortDescending)
                    {
                        customerOrderSortAscending = false;
                        customerOrderSortDescending = false;
                        // The third click returns to the composite order. For example (B,1),
                        // (A,2), (A,1) becomes (A,1), (A,2), (B,1), where each pair is
                        // SiparisNumarasi and SiparisSira.
                        CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi).ThenBy(o => o.SiparisSira);
                    }

                    // Diğer sütunların sıralamalarını sıfırla
                    customerOrderLineAscending = false;
                    customerOrderLineDescending = false;
                    customerNameAscending = false;
                    customerNameDescending = false;
                    productCodeAscending = false;
                    productCodeDescending = false;
                    productNameAscending = false;
                    productNameDescending = false;
                    isProducedAscending = false;
                    isProducedDescending = false;
                    break;

                // ───────── Sipariş Sırası ─────────
                case "SiparisSira":
                    // Sorting by SiparisSira alone compares line numbers across all orders, so
                    // lines of different orders interleave. For example (A,2), (B,1), (A,1)
                    // ascending gives (B,1), (A,1) or (A,1), (B,1), because OrderBy is stable and
                    // keeps the input order among equal keys.
                    if (!customerOrderLineAscending && !customerOrderLineDescending)
                    {
                        customerOrderLineAscending = true;
                        customerOrderLineDescending = false;
                        CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisSira);
                    }
                    else if (customerOrderLineAscending)
                    {
                        customerOrderLineAscending = false;
                        customerOrderLineDescending = true;
                        CustomerOrders = CustomerOrders.OrderByDescending(o => o.SiparisSira);
                    }
                    else if (customerOrderLineDescending)
                    {
                        customerOrderLineAscending = false;
                        customerOrderLineDescending = false;
                        // The third click here also returns to the two-key default rather than to
                        // an order on SiparisSira alone.
                        CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi).ThenBy(o => o.SiparisSira);
                    }
                    // Diğer sütunların sıralamalarını sıfırla
                    customerOrderSortAscending = false;
                    customerOrderSortDescending = false;
                    customerNameAscending = false;
                    customerNameDescending = false;
                    productCodeAscending = false;
                    productCodeDescending = false;
                    productNameAscending = false;
                    productNameDescending = false;
                    isProducedAscending = false;
                    isProducedDescending = false;
                    break;

                // ───────── Cari İsim ─────────
                case "CariIsim":
                    // The default string comparer is culture-sensitive, so names are ordered by
                    // the current culture's rules. A null CariIsim sorts first when ascending.
                    if (!customerNameAscending && !customerNameDescending)
                    {
                        customerNameAscending = true;
                        customerNameDescending = false;
                        CustomerOrders = CustomerOrders.OrderBy(o => o.CariIsim);
                    }
                    else if (customerNameAscending)
                    {
                        customerNameAscending = false;
                        customerNameDescending = true;
                        CustomerOrders = CustomerOrders.OrderByDescending(o => o.CariIsim);
                    }
                    else if (customerNameDescending)
                    {
                        customerNameAscending = false;
                        customerNameDescending = false;
                        CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi).ThenBy(o => o.SiparisSira);
                    }
                    // The same reset as in the other cases: only the clicked column's pair may be
                    // set afterwards.
                    customerOrderSortAscending = false;
                    customerOrderSortDescending = false;
                    customerOrderLineAscending = false;
                    customerOrderLineDescending = false;
                    productCodeAscending = false;
                    productCodeDescending = false;
                    productNameAscending = false;
                    productNameDescending = false;
                    isProducedAscending = false;
                    isProducedDescending = false;
                    break;

                // ───────── Stok Kodu ─────────
                case "StokKodu":
                    // Product codes are ordered like names, with the default comparer on the
                    // StokKodu value.
                    if (!productCodeAscending && !productCodeDescending)
                    {
                        productCodeAscending = true;
                        productCodeDescending = false;
                        CustomerOrders = CustomerOrders.OrderBy(o => o.StokKodu);
                    }
                    else if (productCodeAscending)
                    {
                        productCodeAscending = false;
                        productCodeDescending = true;
                        // When a second click finds the ascending flag set, it moves this column
                        // to descending.
                        CustomerOrders = CustomerOrders.OrderByDescending(o => o.StokKodu);
                    }
                    else if (productCodeDescending)
                    {
                        productCodeAscending = false;
                        productCodeDescending = false;
                        CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi).ThenBy(o => o.SiparisSira);
                    }
                    customerOrderSortAscending = false;
                    customerOrderSortDescending = false;
                    customerOrderLineAscending = false;
                    customerOrderLineDescending = false;
                    customerNameAscending = false;
                    customerNameDescending = false;
                    productNameAscending = false;
                    productNameDescending = false;
                    isProducedAscending = false;
                    isProducedDescending = false;
                    break;

                // ───────── Stok Adı ─────────
                case "StokAdi":
                    // Product names follow the same three-state cycle. Its reset branch also falls
                    // back to the two-key default order.
                    if (!productNameAscending && !productNameDescending)
                    {
                        productNameAscending = true;
                        productNameDescending = false;
                        CustomerOrders = CustomerOrders.OrderBy(o => o.StokAdi);
                    }
                    else if (productNameAscending)
                    {
                        productNameAscending = false;
                        productNameDescending = true;
                        CustomerOrders = CustomerOrders.OrderByDescending(o => o.StokAdi);
                    }
                    else if (productNameDescending)
                    {
                        productNameAscending = false;
                        productNameDescending = false;
                        CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi).ThenBy(o => o.SiparisSira);
                    }
                    customerOrderSortAscending = false;
                    customerOrderSortDescending = false;
                    customerOrderLineAscending = false;
                    customerOrderLineDescending = false;
                    customerNameAscending = false;
                    customerNameDescending = false;
                    productCodeAscending = false;
                    productCodeDescending = false;
                    isProducedAscending = false;
                    isProducedDescending = false;
                    break;

                // ───────── Üretildi Mi? ─────────
                case "IsProduced":
                    // IsProduced is compared numerically. Elsewhere 1 means produced, so ascending
                    // puts lower values such as 0 before produced lines.
                    if (!isProducedAscending && !isProducedDescending)
                    {
                        isProducedAscending = true;
                        isProducedDescending = false;
                        CustomerOrders = CustomerOrders.OrderBy(o => o.IsProduced);
                    }
                    else if (isProducedAscending)
                    {
                        isProducedAscending = false;
                        isProducedDescending = true;
                        // Descending puts produced lines (value 1) ahead of lower values.
                        CustomerOrders = CustomerOrders.OrderByDescending(o => o.IsProduced);
                    }
                    else if (isProducedDescending)
                    {
                        isProducedAscending = false;
                        isProducedDescending = false;
                        CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi).ThenBy(o => o.SiparisSira);
                    }
                    customerOrderSortAscending = false;
                    customerOrderSortDescending = false;
                    customerOrderLineAscending = false;
                    customerOrderLineDescending = false;
                    customerNameAscending = false;
                    customerNameDescending = false;
                    productCodeAscending = false;
                    productCodeDescending = false;
                    productNameAscending = false;
                    productNameDescending = false;
                    break;

                default:
                    // Bilinmeyen property gelirse hiçbir işlem yapma
                    break;
            }
        }
        /// <summary>
        /// The steps run in a fixed order. Claims come first because companyId and userId feed
        /// every later call. Preferences are applied before the data arrives, so the first filled
        /// render already uses the saved columns. A failure at any step is caught, shows one error,
        /// and leaves the remaining steps undone. In that case CustomerOrders stays null and the
        /// grid gets an empty list.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                // A missing claim yields an empty company id. That empty id is still sent to every
                // query below.
                companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
                userId = authState.User.FindFirst("sub")?.Value
                         ?? authState.User.FindFirst("sub")?.Value
                         ?? string.Empty;

                // The second breadcrumb has no link and shares its label with the page title.
                BreadcrumbService.Set(new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                                    new BreadcrumbService.BreadcrumbItem(Localizer.Get("Create Shipment Order")));

                var prefs = await SettingsData.GetColumnPreferencesAsync(companyId, userId, "dispatch-list");
                ApplyColumnPreferences(prefs);

                // Set before the first fetch so that the first request asks for 200 rows.
                // CurrentPage keeps whatever initial value PaginationModel has.
                pagination.PageSize = 200;
                // The page and the count are fetched with identical filter arguments, so
                // TotalItems describes the same result set that is being paged.
                CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
                pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
            }
            catch (Exception)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while loading the page."));
            }
        }

        /// <summary>
        /// syncTableScroll runs once, after the first render, when the table markup exists in the
        /// browser. Later renders do not call it again.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JS.InvokeVoidAsync("syncTableScroll");
            }
        }

        /// <summary>
        /// Changing the page fetches only the rows. TotalItems keeps its last value because the
        /// filters have not changed.
        /// </summary>
        private async Task HandlePageChanged(int page)
        {
            pagination.CurrentPage = page;
            CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
        }

        /// <summary>
        /// The page size change resets to page 1 because the old page number may not exist at the
        /// new size. With 900 lines, page 9 at size 100 would be past the end at size 500, which
        /// has only 2 pages. The count is fetched again as well.
        /// </summary>
        private async Task HandlePageSizeChanged(int size)
        {
            pagination.PageSize = size;
            pagination.CurrentPage = 1;
            CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
            pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
        }
        /// <summary>
        /// Reloads the current page and count with the current filters. Pending lines and sort
        /// flags are left as they are.
        /// </summary>
        private async Task RefreshClickedAsync()
        {
            CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
            pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
        }

        /// <summary>
        /// Any IsProduced value other than 1 gets the warning style, which marks a line whose add
        /// will first ask to set it as produced. Cards append " btn-sm" to the returned class.
        /// </summary>
        private static string AddButtonClass(CustomerOrder item)
        {
            if (item.IsProduced != 1)
                return "btn btn-warning";
            return "btn btn-success";
        }

        /// <summary>
        /// Produced lines get a null title. Only lines that will trigger the produced prompt carry
        /// an explanatory tooltip text.
        /// </summary>
        private static string? AddButtonTitle(CustomerOrder item)
        {
            if (item.IsProduced != 1)
                return Localizer.Get("Order is not produced yet — you will be asked to mark it as produced.");
            return null;
        }

        /// <summary>
        /// Adds one page line to the pending shipment list after a chain of checks. It rejects a
        /// non-positive quantity, a duplicate line, a failed shipped-quantity lookup and
        /// over-shipment. It may ask to mark the line as produced, then builds the SevkEmriDetay.
        /// Each rejection shows its own message and returns, and nothing is added. AddSelected
        /// calls this once per checked line, so every check applies to bulk adds too.
        /// </summary>
        private async Task AddProductToBeShipped(CustomerOrder item)
        {
            try
            {
                // Miktar is the value typed into the row's number input, bound in
                // AddQuantityInput. Zero or a negative number stops here, before any data call.
                if (item.Miktar <= 0)
                {
                    NotificationService.ShowError(Localizer.Get("Please enter a valid amount."));
                    return;
                }

                // A line is identified by its SiparisNumarasi and SiparisSira pair, and it may be
                // pending only once. The quantity can be changed by removing the line and adding
                // it again.
                if (ToBeShippedOrders.Where(n => n.SiparisNumarasi == item.SiparisNumarasi && n.SiparisSira == item.SiparisSira).Any())
                {
                    NotificationService.ShowError(Localizer.Get("Sales order already added."));
                    return;
                }

                // Both amounts are read fresh from the data layer for this line rather than taken
                // from the page item, so they reflect the latest saved shipments.
                var customerOrderAmount = await OrderData.GetSiparisMiktarAsync(item.SiparisNumarasi, item.SiparisSira);
                var sevkMiktarFromDb = await ShipmentData.GetSevkMiktarAsync(item.SiparisNumarasi, item.SiparisSira);

                // A negative shipped quantity is treated as a failed lookup, and the add stops.
                if (sevkMiktarFromDb < 0)
                {
                    NotificationService.ShowError(Localizer.Get("An error occurred while fetching data from the system."));
                    return;
                }

                // Sums the quantities already pending for the same line and counts them against
                // the order amount.
                var sevkEmriMiktar = ToBeShippedOrders.Where(n => n.SiparisNumarasi == item.SiparisNumarasi && n.SiparisSira == item.SiparisSira)
                    .Sum(n => n.SevkEmriMiktar);
                // Example: order amount 100, pending 0, already shipped 30 and a request of 80
                // gives 100 − (0 + 30 + 80) = −10, which is rejected. A request of 70 leaves
                // exactly 0 and is accepted.
                var remain = customerOrderAmount - (sevkEmriMiktar + sevkMiktarFromDb + item.Miktar);

                if (remain < 0)
                {
                    NotificationService.ShowError(Localizer.Get("Shipment order quantity can not be greater than sales order quantity."));
                    return;
                }

                // Satır henüz üretildi değilse, kullanıcı onayı ile tamamlanmış olarak işaretlenir.
                if (item.IsProduced != 1)
                {
                    // Declining the prompt adds nothing and leaves the line unproduced.
                    if (!await NotificationService.AskConfirmationAsync(Localizer.Get("Creating a shipment order requires the sales order to be produced. Set the order as produced?")))
                        return;

                    // The line is marked produced in the data store before it joins the pending
                    // list. If the later save fails or the line is removed, it stays produced.
                    var producedResult = await OrderData.SetOrderProducedAsync(item.SiparisNumarasi, item.SiparisSira);
                    if (!producedResult.Ok)
                    {
                        NotificationService.ShowError(SaveResultMessage.Describe(producedResult, "Order could not be set as produced. Please try again."));
                        return;
                    }
                    // Updates the page item in place, so its button turns to the success style and
                    // its status reads "Produced" without a refetch.
                    item.IsProduced = 1;
                }

                // Copies the line into a pending record and turns null strings into empty ones.
                // When UrunPaketMiktar is 1, the total packages are 1 × UrunPaketAdedi. Otherwise
                // they are scaled from the share of the order being shipped in
                // RecalculateTotalPackageAmount. For example, UrunPaketMiktar 1 with
                // UrunPaketAdedi 6 gives 6.
                var cekiListesi = new SevkEmriDetay
                {
                    SiparisNumarasi = item.SiparisNumarasi,
                    SiparisSira = item.SiparisSira,
                    SevkEmriMiktar = item.Miktar,
                    SevkEmriMiktar2 = item.Miktar2,
                    Birim = item.Birim ?? string.Empty,
                    CariKodu = item.CariKodu ?? string.Empty,
                    SubeKodu = item.SubeKodu ?? string.Empty,
                    Sube = item.Sube ?? string.Empty,
                    StokKodu = item.StokKodu ?? string.Empty,
                    StokAdi = item.StokAdi ?? string.Empty,
                    CariIsim = item.CariIsim ?? string.Empty,
                    UrunPaketAdedi = item.UrunPaketAdedi,
                    UrunPaketMiktar = item.UrunPaketMiktar,
                    CompanyId = companyId,
                    ToplamPaketAdedi = item.UrunPaketMiktar != 1
                        ? RecalculateTotalPackageAmount(item.Miktar, customerOrderAmount, item.Miktar2, item.UrunPaketAdedi)
                        : item.UrunPaketMiktar * item.UrunPaketAdedi
                };

                // hasAnyAdded is set along with the add, which reveals the button that opens the
                // list modal.
                ToBeShippedOrders.Add(cekiListesi);
                hasAnyAdded = true;

                NotificationService.ShowSuccess(Localizer.Get("Sales order added..."));

            }
            catch (Exception e)
            {
                // Any exception in the chain ends here with a generic message. Steps already done,
                // such as marking the line produced, are not undone.
                NotificationService.ShowError(Localizer.Get("An error occurred while adding the product."));
            }
        }

        /// <summary>
        /// Works out packages as the shipped share of the order times qty2 times packagePerUnit,
        /// rounded up. For example, 25 of 100 with qty2 40 and 3 per unit gives 0.25 × 40 × 3 = 30.
        /// Shipping 10 of 30 with qty2 7 and 2 per unit gives 4.67, which rounds up to 5. A zero or
        /// negative order amount returns 0 instead of dividing by it.
        /// </summary>
        private static int RecalculateTotalPackageAmount(double shippedQty, double systemQty1, double qty2, int packagePerUnit)
        {
            if (systemQty1 <= 0)
                return 0;
            return (int)Math.Ceiling((shippedQty / systemQty1) * qty2 * packagePerUnit);
        }

        private void ShowCekiListClicked()
        {
            ShowCekiList = true;
        }

        /// <summary>
        /// All five flags are cleared first, so switching from one filter to another closes the
        /// first. A name matching no case leaves every filter modal closed.
        /// </summary>
        private void OpenFilterModal(string filterPropertyName)
        {
            showSiparisNumarasiFilter = false;
            showCariIsimFilter = false;
            showStokKoduFilter = false;
            showStokAdiFilter = false;
            showUretildiMiFilter = false;
            // The case strings are the same property names that AddFilterButton and
            // AddSortableHeader pass in.
            switch (filterPropertyName)
            {
                case "SiparisNumarasi":
                    showSiparisNumarasiFilter = true;
                    break;
                case "CariIsim":
                    showCariIsimFilter = true;
                    break;
                case "StokKodu":
                    showStokKoduFilter = true;
                    break;
                case "StokAdi":
                    showStokAdiFilter = true;
                    break;
                case "IsProduced":
                    showUretildiMiFilter = true;
                    break;
                default:
                    showSiparisNumarasiFilter = false;
                    showCariIsimFilter = false;
                    showStokKoduFilter = false;
                    showStokAdiFilter = false;
                    showUretildiMiFilter = false;
                    break;
            }
        }

        /// <summary>
        /// Stores the new order-number filter and goes back to page 1, because the old page may lie
        /// beyond the filtered result. It then reloads the page and the count with all five filter
        /// fields, so this filter narrows whatever the others already select.
        /// </summary>
        private async Task ApplySiparisNumarasiFilter(string value)
        {
            siparisNumarasiFilterValue = value;
            pagination.CurrentPage = 1;
            CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
            pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
        }

        /// <summary>
        /// Same flow for the customer name filter: store it, return to page 1, and reload rows and
        /// count with every active filter.
        /// </summary>
        private async Task ApplyCariIsimFilter(string value)
        {
            cariIsimFilterValue = value;
            pagination.CurrentPage = 1;
            CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
            pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
        }

        /// <summary>
        /// Same flow for the product code filter. Pending lines are kept even if the new filter
        /// hides their source rows.
        /// </summary>
        private async Task ApplyStokKoduFilter(string value)
        {
            stokKoduFilterValue = value;
            pagination.CurrentPage = 1;
            CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
            pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
        }

        /// <summary>
        /// Same flow for the product name filter.
        /// </summary>
        private async Task ApplyStokAdiFilter(string value)
        {
            stokAdiFilterValue = value;
            pagination.CurrentPage = 1;
            CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
            pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
        }

        /// <summary>
        /// Entry point for the three production-state choices. They have already set the field and
        /// page before calling, so setting them again here changes nothing.
        /// </summary>
        private async Task ApplyUretildimiFilter(string value)
        {
            uretildiMiValue = value;
            pagination.CurrentPage = 1;
            CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
            pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
        }

        /// <summary>
        /// Clears the four text filters and closes their modals, then reloads from page 1.
        /// uretildiMiValue is left as it is, so a production-state filter stays in force until "No
        /// Filter" is chosen in its own modal.
        /// </summary>
        private async Task ClearFilterClickedAsync()
        {
            siparisNumarasiFilterValue = string.Empty;
            cariIsimFilterValue = string.Empty;
            stokKoduFilterValue = string.Empty;
            stokAdiFilterValue = string.Empty;
            showSiparisNumarasiFilter = false;
            showCariIsimFilter = false;
            showStokKoduFilter = false;
            showStokAdiFilter = false;
            pagination.CurrentPage = 1;
            CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
            pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
        }

        /// <summary>
        /// Hides the list modal only. The pending lines stay, and the "Show Shipping Order" button
        /// can open it again.
        /// </summary>
        private void CloseCekilistModel()
        {
            ShowCekiList = false;
        }

        /// <summary>
        /// Removes one pending line using the list's own equality. When the last line goes, the
        /// show button and the modal are hidden together, so an empty list modal is never left
        /// open.
        /// </summary>
        private void RemoveProductFromToBeShipped(SevkEmriDetay item)
        {
            try
            {
                if (ToBeShippedOrders.Contains(item))
                {
                    ToBeShippedOrders.Remove(item);
                }
                else
                {
                    NotificationService.ShowError(Localizer.Get("Product not found in the list."));
                }

                if (ToBeShippedOrders.Count == 0)
                {
                    hasAnyAdded = false;
                    ShowCekiList = false;
                }
            }
            catch (Exception e)
            {
                NotificationService.ShowError(Localizer.Get("Product not found in the list."));
            }
        }

        /// <summary>
        /// Saves the pending list and returns whether the save went through. An empty list or a
        /// failed save keeps the list as it is, so the user can fix it and retry. A success clears
        /// the list, closes the modal, and reloads the current page and count so the grid reflects
        /// the new shipments.
        /// </summary>
        private async Task<bool> SaveCekiListAsync()
        {
            try
            {
                if (ToBeShippedOrders.Count == 0)
                {
                    NotificationService.ShowError(Localizer.Get("Please add at least one product."));
                    return false;
                }

                // The whole pending list goes in one call. The result's Ok flag decides between
                // the error and success paths.
                var result = await ShipmentData.SaveCekiListAsync(ToBeShippedOrders);

                if (!result.Ok)
                {
                    NotificationService.ShowError(SaveResultMessage.Describe(result, "Shipment order could not be saved. Please try again."));
                    return false;
                }

                NotificationService.ShowSuccess(Localizer.Get("Shipment order saved successfully."));
                ShowCekiList = false;
                ToBeShippedOrders.Clear();
                hasAnyAdded = false;

                // Reloads with the same page and filters the user was viewing. Pagination is not
                // reset.
                CustomerOrders = await OrderData.GetNotShippedCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);
                pagination.TotalItems = await OrderData.GetTotalCustomersNotShippedCountAsync(companyId, siparisNumarasiFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, uretildiMiValue);

                return true;
            }
            catch (Exception e)
            {
                NotificationService.ShowError(Localizer.Get("Shipment order could not be saved. Please try again."));
                return false;
            }
        }

        /// <summary>
        /// The list modal's Save button only opens this confirmation. The save itself waits for
        /// "Yes".
        /// </summary>
        private void ShowInsertConfirmation()
        {
            insertContinuePopup = true;
        }

        /// <summary>
        /// Closes the confirmation before awaiting the save, so the dialog is already gone while
        /// the save runs.
        /// </summary>
        private async Task<bool> InsertConfirmationYes()
        {
            insertContinuePopup = false;
            bool success = await SaveCekiListAsync();
            return success;
        }

        private void InsertConfirmationNo()
        {
            insertContinuePopup = false;
        }

        /// <summary>
        /// Marks every line of the current page and closes the bulk menu. Lines on other pages are
        /// unaffected.
        /// </summary>
        private void SelectAll()
        {
            foreach (var item in CustomerOrders)
            {
                item.IsChecked = true;
            }
            isDropdownVisible = false;
        }

        /// <summary>
        /// Takes a snapshot of the checked lines with ToList before the loop. The snapshot fixes
        /// the set even though each add is awaited and CustomerOrders may be a lazily ordered
        /// sequence. Lines are added one at a time, so a line needing production confirmation
        /// prompts in turn. A rejected line shows its own error, and the loop carries on with the
        /// next.
        /// </summary>
        private async Task AddSelected()
        {
            isDropdownVisible = false;
            var list = CustomerOrders.Where(n => n.IsChecked).ToList();
            foreach (var item in list)
            {
                await AddProductToBeShipped(item);
            }
        }

        /// <summary>
        /// Empties the pending list by replacing it with a new list and hides the show button. The
        /// bulk menu is closed on every path, including the early returns.
        /// </summary>
        private void EmptyOrder()
        {
            try
            {
                if (ToBeShippedOrders == null)
                {
                    isDropdownVisible = false;
                    return;
                }
                if (ToBeShippedOrders.Count() <= 0)
                {
                    isDropdownVisible = false;
                    return;
                }
                ToBeShippedOrders = new List<SevkEmriDetay>();
                hasAnyAdded = false;
                isDropdownVisible = false;
            }
            catch (Exception e)
            {
                NotificationService.ShowError(Localizer.Get("An error encountered while removing orders."));
                isDropdownVisible = false;
            }
        }

        /// <summary>
        /// Unchecks every line of the current page and closes the bulk menu.
        /// </summary>
        private void ClearSelection()
        {
            foreach (var item in CustomerOrders)
            {
                item.IsChecked = false;
            }
            isDropdownVisible = false;
        }

        private void ToggleDropdown()
        {
            isDropdownVisible = !isDropdownVisible;
        }

        private void ToggleUretildiMi()
        {
            toggleUretildiMi = !toggleUretildiMi;
        }

        /// <summary>
        /// The string stored here is sent to the data layer as the production-state filter. The
        /// modal closes and paging restarts at 1 before the reload.
        /// </summary>
        private async Task UretildiSelected()
        {
            uretildiMiValue = "Uretildi";
            showUretildiMiFilter = false;
            pagination.CurrentPage = 1;
            await ApplyUretildimiFilter(uretildiMiValue);
        }

        /// <summary>
        /// Same as UretildiSelected, with the other value.
        /// </summary>
        private async Task TamamlanmadiSelected()
        {
            uretildiMiValue = "Tamamlanmadi";
            showUretildiMiFilter = false;
            pagination.CurrentPage = 1;
            await ApplyUretildimiFilter(uretildiMiValue);
        }

        /// <summary>
        /// An empty value stands for the "No Filter" choice. The reload then runs with the text
        /// filters alone.
        /// </summary>
        private async Task IptalSelected()
        {
            uretildiMiValue = String.Empty;
            showUretildiMiFilter = false;
            pagination.CurrentPage = 1;
            await ApplyUretildimiFilter(uretildiMiValue);
        }

        /// <summary>
        /// Used by the production modal's close button. It also hides the bulk menu in case both
        /// were open.
        /// </summary>
        private void CloseModal()
        {
            showUretildiMiFilter = false;
            isDropdownVisible = false;
        }

        /// <summary>
        /// Builds the whole page in code. A header button appears only while lines are pending,
        /// followed by the RecordListView grid with its table and card templates. Each modal is
        /// rendered after the main container, controlled by its own flag. The fixed sequence
        /// numbers 31 to 38 let the renderer match each optional modal between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The page title's child content is a fragment holding the localized title.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, Localizer.Get("Create Shipment Order"))));
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid px-0");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-12");
            if (hasAnyAdded)
            {
                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "class", "btn btn-primary my-3");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowCekiListClicked));
                builder.AddAttribute(11, "style", "max-width:200px;");
                builder.AddContent(12, Localizer.Get("Show Shipping Order"));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-12");
            // The grid receives the page as a read-only list, the pagination values, page
            // callbacks and several fragments. Per-item templates are passed as
            // RenderFragment<CustomerOrder>, a function from a line to the fragment that draws it.
            builder.OpenComponent<RecordListView<CustomerOrder>>(15);
            builder.AddAttribute(16, "Items", OrderList);
            builder.AddAttribute(17, "WideScroll", true);
            // The column span changes whenever a column is hidden or shown. A new render passes
            // the new count.
            builder.AddAttribute(18, "ColSpan", VisibleColumnCount);
            builder.AddAttribute(19, "SkeletonHeight", "280px");
            builder.AddAttribute(20, "TotalItems", pagination.TotalItems);
            builder.AddAttribute(21, "PageSize", pagination.PageSize);
            builder.AddAttribute(22, "CurrentPage", pagination.CurrentPage);
            builder.AddAttribute(23, "OnPageChanged", EventCallback.Factory.Create<int>(this, HandlePageChanged));
            builder.AddAttribute(24, "OnPageSizeChanged", EventCallback.Factory.Create<int>(this, HandlePageSizeChanged));
            builder.AddAttribute(25, "Toolbar", (RenderFragment)BuildToolbar);
            builder.AddAttribute(26, "ColumnToggle", (RenderFragment)BuildColumnToggle);
            builder.AddAttribute(27, "CardFilters", (RenderFragment)BuildCardFilters);
            builder.AddAttribute(28, "TableHead", (RenderFragment)BuildTableHead);
            // Each row template calls BuildTableRow with the builder of that row's fragment. The
            // card template does the same with BuildCard.
            builder.AddAttribute(29, "TableRow", (RenderFragment<CustomerOrder>)(item => row => BuildTableRow(row, item)));
            builder.AddAttribute(30, "Card", (RenderFragment<CustomerOrder>)(item => card => BuildCard(card, item)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The list modal is drawn after the grid, and its markup follows the grid in the
            // rendered output.
            if (ShowCekiList)
                BuildCekiListModal(builder, 31);

            // Each filter modal gets its current value, so it opens already filled in. Its close
            // action is a lambda that clears only its own flag.
            if (showSiparisNumarasiFilter)
                AddFilterStringModal(builder, 32, Localizer.Get("Customer Order Number"), siparisNumarasiFilterValue, ApplySiparisNumarasiFilter, () => showSiparisNumarasiFilter = false);
            if (showCariIsimFilter)
                AddFilterStringModal(builder, 33, Localizer.Get("Customer Name"), cariIsimFilterValue, ApplyCariIsimFilter, () => showCariIsimFilter = false);
            if (showStokKoduFilter)
                AddFilterStringModal(builder, 34, Localizer.Get("Product Code"), stokKoduFilterValue, ApplyStokKoduFilter, () => showStokKoduFilter = false);
            if (showStokAdiFilter)
                AddFilterStringModal(builder, 35, Localizer.Get("Product Name"), stokAdiFilterValue, ApplyStokAdiFilter, () => showStokAdiFilter = false);

            // The production-state filter uses its own modal with fixed choices instead of a text
            // filter.
            if (showUretildiMiFilter)
                BuildUretildiMiModal(builder, 36);

            // The confirmation is drawn after the list modal, so when both are open its markup
            // comes later.
            if (insertContinuePopup)
                BuildInsertConfirmationModal(builder, 37);

            if (showHideColumns)
                BuildHideColumnsModal(builder, 38);
        }

        /// <summary>
        /// Renders the "Bulk Actions" button and, while isDropdownVisible is set, the menu below
        /// it. Every menu handler except Add Selected and Clear Filters closes the menu itself.
        /// </summary>
        private void BuildToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dropdown");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "btn btn-info btn-sm");
            builder.AddAttribute(4, "style", "font-weight:bold");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropdown));
            builder.AddContent(6, Localizer.Get("Bulk Actions"));
            builder.CloseElement();
            if (isDropdownVisible)
            {
                builder.OpenElement(7, "ul");
                builder.AddAttribute(8, "class", "dropdown-menu show");
                builder.AddAttribute(9, "style", "display:block; position: absolute; z-index:1050;");
                builder.OpenElement(10, "li");
                // Add Selected is a WriteButton component wrapped in a list item by hand. The
                // other entries are plain buttons built by AddDropdownItem.
                AddWriteButton(builder, 11, "dropdown-item", EventCallback.Factory.Create(this, AddSelected), Localizer.Get("Add Selected"));
                builder.CloseElement();
                AddDropdownItem(builder, 12, Localizer.Get("Remove All"), EventCallback.Factory.Create<MouseEventArgs>(this, EmptyOrder));
                AddDropdownItem(builder, 13, Localizer.Get("Select All"), EventCallback.Factory.Create<MouseEventArgs>(this, SelectAll));
                AddDropdownItem(builder, 14, Localizer.Get("Deselect All"), EventCallback.Factory.Create<MouseEventArgs>(this, ClearSelection));
                // The divider is a static markup item that separates the filter reset from the
                // selection actions.
                builder.AddMarkupContent(15, "<li><hr class=\"dropdown-divider\"></li>");
                AddDropdownItem(builder, 16, Localizer.Get("Clear Filters"), EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilterClickedAsync));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Label and minus-icon button that open the hide-columns modal.
        /// </summary>
        private void BuildColumnToggle(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "style", "font-weight:bold");
            builder.AddContent(2, Localizer.Get("Hide Columns"));
            builder.AddContent(3, ":");
            builder.CloseElement();
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "transparent-button");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowHideColumnsModal));
            builder.AddMarkupContent(7, "<span class=\"bi minus-icon\"></span>");
            builder.CloseElement();
        }

        /// <summary>
        /// Filter buttons shown in card view. Each passes the property name that OpenFilterModal
        /// switches on.
        /// </summary>
        private void BuildCardFilters(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "text-muted me-1");
            builder.AddContent(2, Localizer.Get("Filter"));
            builder.AddContent(3, ":");
            builder.CloseElement();
            AddFilterButton(builder, 4, Localizer.Get("Customer Order Number"), "SiparisNumarasi");
            AddFilterButton(builder, 5, Localizer.Get("Customer Name"), "CariIsim");
            AddFilterButton(builder, 6, Localizer.Get("Product Code"), "StokKodu");
            AddFilterButton(builder, 7, Localizer.Get("Product Name"), "StokAdi");
            AddFilterButton(builder, 8, Localizer.Get("Is Produced?"), "IsProduced");
        }

        /// <summary>
        /// The region lets the inner frames restart at 0, so one helper can be called many times
        /// with different outer sequence numbers.
        /// </summary>
        private void AddFilterButton(RenderTreeBuilder builder, int sequence, string text, string propertyName)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-outline-secondary btn-sm");
            // The lambda captures propertyName, so each button opens its own filter.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFilterModal(propertyName)));
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The cells emitted here must follow the same order and the same Show* flags as
        /// BuildTableRow, or headers and values shift apart. Branch Name has a plain header with no
        /// sort or filter buttons, and the last three headers are always present.
        /// </summary>
        private void BuildTableHead(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "th");
            builder.OpenElement(1, "input");
            builder.AddAttribute(2, "type", "checkbox");
            builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleAll));
            builder.CloseElement();
            builder.CloseElement();

            if (ShowCustomerOrderNumber)
                AddSortableHeader(builder, 4, Localizer.Get("Customer Order Number"), "min-width:100px;", "SiparisNumarasi", customerOrderSortAscending, customerOrderSortDescending);
            if (ShowOrderLineNumber)
                AddSortableHeader(builder, 5, Localizer.Get("Order Line Number"), "max-width:60px", "SiparisSira", customerOrderLineAscending, customerOrderLineDescending);
            if (ShowCustomerName)
                AddSortableHeader(builder, 6, Localizer.Get("Customer Name"), "min-width:100px;", "CariIsim", customerNameAscending, customerNameDescending);
            if (ShowBranchName)
                AddHeaderCell(builder, 7, Localizer.Get("Branch Name"), "min-width:100px;");
            if (ShowProductCode)
                AddSortableHeader(builder, 8, Localizer.Get("Product Code"), "min-width:100px;", "StokKodu", productCodeAscending, productCodeDescending);
            if (ShowProductName)
                AddSortableHeader(builder, 9, Localizer.Get("Product Name"), "min-width:100px;", "StokAdi", productNameAscending, productNameDescending);
            if (ShowIsProduced)
                AddSortableHeader(builder, 10, Localizer.Get("Is Produced?"), "min-width:80px;", "IsProduced", isProducedAscending, isProducedDescending);

            AddHeaderCell(builder, 11, Localizer.Get("Customer Order Quantity"), "min-width:110px;max-width:130px;");
            AddHeaderCell(builder, 12, Localizer.Get("Shipment Order Quantity"), "max-width:90px;");
            AddHeaderCell(builder, 13, Localizer.Get("Add"), null);
        }

        /// <summary>
        /// Header cell with a filter button and a sort button. The sort flags are passed in by
        /// value, so the icon reflects the state at render time, and any ToggleSort change shows on
        /// the next render.
        /// </summary>
        private void AddSortableHeader(RenderTreeBuilder builder, int sequence, string title, string style, string propertyName, bool ascending, bool descending)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "scope", "col");
            builder.AddAttribute(2, "style", style);
            builder.AddContent(3, title);
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "transparent-button");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFilterModal(propertyName)));
            builder.AddMarkupContent(7, "<span class=\"bi filter-button-icon\"></span>");
            builder.CloseElement();
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "transparent-button");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSort(propertyName)));
            builder.AddMarkupContent(11, $"<span class=\"bi {SortIconClass(ascending, descending)}\"></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Picks the sort icon's CSS class from the two flags, checking the ascending flag first.
        /// If neither flag is set, it returns the third class.
        /// </summary>
        private static string SortIconClass(bool ascending, bool descending)
        {
            if (ascending)
                return "sort-desc-icon";
            if (descending)
                return "sort-icon";
            return "sort-asc-icon";
        }

        /// <summary>
        /// A null style adds no style attribute at all.
        /// </summary>
        private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text, string? style)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "scope", "col");
            if (style != null)
                builder.AddAttribute(2, "style", style);
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The content is passed as an object, so numbers such as SiparisSira are turned into text
        /// by the renderer.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string element, object? content, string? style = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, element);
            if (style != null)
                builder.AddAttribute(1, "style", style);
            builder.AddContent(2, content);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Only the value 1 counts as produced. Any other value shows "Not Ready".
        /// </summary>
        private static string ProducedText(CustomerOrder item)
            => item.IsProduced == 1 ? Localizer.Get("Produced") : Localizer.Get("Not Ready");

        /// <summary>
        /// Uses the same test as ProducedText, so the colour always matches the text.
        /// </summary>
        private static string ProducedCss(CustomerOrder item)
            => item.IsProduced == 1 ? "text-success" : "text-danger";

        /// <summary>
        /// Draws one table row. Optional cells appear in the same order and under the same flags as
        /// BuildTableHead. The quantity input edits this line's Miktar, which AddProductToBeShipped
        /// then reads. The shipment column shows SevkMiktar with two decimals in the current
        /// culture.
        /// </summary>
        private void BuildTableRow(RenderTreeBuilder builder, CustomerOrder item)
        {
            builder.OpenElement(0, "tr");
            builder.OpenElement(1, "td");
            builder.AddAttribute(2, "style", "text-align:center;justify-content:center");
            AddSelectCheckbox(builder, 3, item, null);
            builder.CloseElement();

            if (ShowCustomerOrderNumber)
                AddCell(builder, 4, "td", item.SiparisNumarasi);
            if (ShowOrderLineNumber)
                AddCell(builder, 5, "td", item.SiparisSira);
            if (ShowCustomerName)
                AddCell(builder, 6, "td", item.CariIsim);
            if (ShowBranchName)
                AddCell(builder, 7, "td", item.Sube);
            if (ShowProductCode)
                AddCell(builder, 8, "td", item.StokKodu);
            if (ShowProductName)
                AddCell(builder, 9, "td", item.StokAdi);
            if (ShowIsProduced)
            {
                builder.OpenElement(10, "td");
                builder.AddAttribute(11, "class", ProducedCss(item));
                builder.AddContent(12, ProducedText(item));
                builder.CloseElement();
            }

            builder.OpenElement(13, "td");
            builder.AddAttribute(14, "style", "min-width:110px;max-width:130px;");
            AddQuantityInput(builder, 15, item, "form-control", null);
            builder.CloseElement();

            AddCell(builder, 16, "td", item.SevkMiktar.ToString("F2"), "max-width:70px");

            builder.OpenElement(17, "td");
            AddAddButton(builder, 18, item, AddButtonClass(item));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Hand-built equivalent of a bound checkbox. The checked attribute is rendered from
        /// IsChecked, and the onchange binder writes the new value back to the item.
        /// SetUpdatesAttributeName tells the renderer that this event updates "checked", so it can
        /// keep the element in step with the browser.
        /// </summary>
        private void AddSelectCheckbox(RenderTreeBuilder builder, int sequence, CustomerOrder item, string? cssClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            if (cssClass != null)
                builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "type", "checkbox");
            builder.AddAttribute(3, "checked", BindConverter.FormatValue(item.IsChecked));
            builder.AddAttribute(4, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => item.IsChecked = value, item.IsChecked));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Formats and parses with the invariant culture, so the number input always uses a dot for
        /// decimals. Under a culture that writes decimals with a comma, 12.5 is still shown as
        /// "12.5" and read back as 12.5.
        /// </summary>
        private void AddQuantityInput(RenderTreeBuilder builder, int sequence, CustomerOrder item, string cssClass, string? style)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", cssClass);
            if (style != null)
                builder.AddAttribute(2, "style", style);
            builder.AddAttribute(3, "type", "number");
            builder.AddAttribute(4, "value", BindConverter.FormatValue(item.Miktar, CultureInfo.InvariantCulture));
            // The binder parses the typed text as a double and stores it in Miktar. A negative or
            // zero value is accepted here and rejected only when the line is added.
            builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => item.Miktar = value, item.Miktar, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The click lambda captures this line, so each button adds its own row.
        /// </summary>
        private void AddAddButton(RenderTreeBuilder builder, int sequence, CustomerOrder item, string cssClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<WriteButton>(0);
            builder.AddAttribute(1, "Class", cssClass);
            builder.AddAttribute(2, "Title", AddButtonTitle(item));
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create(this, () => AddProductToBeShipped(item)));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer.Get("Add"))));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps a WriteButton with a fixed click callback and text content. The toolbar, the list
        /// modal, the confirmation and the column modal all use it.
        /// </summary>
        private static void AddWriteButton(RenderTreeBuilder builder, int sequence, string cssClass, EventCallback onClick, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<WriteButton>(0);
            builder.AddAttribute(1, "Class", cssClass);
            builder.AddAttribute(2, "OnClick", onClick);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each entry is its own list item holding a button, built inside a region so the caller
        /// chooses only the outer sequence number.
        /// </summary>
        private static void AddDropdownItem(RenderTreeBuilder builder, int sequence, string text, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.OpenElement(1, "button");
            builder.AddAttribute(2, "class", "dropdown-item");
            builder.AddAttribute(3, "onclick", onClick);
            builder.AddContent(4, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The produced text and CSS class are computed once and shared by the badge and the front
        /// face, so both read the same value.
        /// </summary>
        private void BuildCard(RenderTreeBuilder builder, CustomerOrder item)
        {
            string producedText = ProducedText(item);
            string producedCss = ProducedCss(item);

            builder.OpenComponent<FlipCard>(0);
            builder.AddAttribute(1, "Title", item.SiparisNumarasi);
            builder.AddAttribute(2, "Accent", "#7C5CFF");
            builder.AddAttribute(3, "Badge", (RenderFragment)(badge => badge.AddContent(0, producedText)));
            builder.AddAttribute(4, "Front", (RenderFragment)(front => BuildCardFront(front, item, producedText, producedCss)));
            builder.AddAttribute(5, "Back", (RenderFragment)(back => BuildCardBack(back, item)));
            // Cards reuse the row's Add button with the smaller size class, so the same checks run
            // from either view.
            builder.AddAttribute(6, "Actions", (RenderFragment)(actions => AddAddButton(actions, 0, item, AddButtonClass(item) + " btn-sm")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Front face of a card: product name, customer, shipment quantity, production state and
        /// the select checkbox.
        /// </summary>
        private void BuildCardFront(RenderTreeBuilder builder, CustomerOrder item, string producedText, string producedCss)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flip-card-name");
            builder.AddContent(2, item.StokAdi);
            builder.CloseElement();

            AddFlipField(builder, 3, Localizer.Get("Customer Name"), item.CariIsim);
            AddFlipField(builder, 4, Localizer.Get("Shipment Order Quantity"), item.SevkMiktar.ToString("F2"));
            AddFlipField(builder, 5, Localizer.Get("Is Produced?"), producedText, "flip-field-value " + producedCss);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flip-field");
            // Stops the checkbox field's click from reaching onclick handlers on enclosing
            // elements.
            builder.AddEventStopPropagationAttribute(8, "onclick", true);
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "flip-field-label");
            builder.AddContent(11, Localizer.Get("Select"));
            builder.CloseElement();
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "flip-field-value");
            AddSelectCheckbox(builder, 14, item, "form-check-input");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Back face of a card: line number, branch, product code and a smaller quantity input
        /// bound to the same Miktar.
        /// </summary>
        private void BuildCardBack(RenderTreeBuilder builder, CustomerOrder item)
        {
            AddFlipField(builder, 0, Localizer.Get("Order Line Number"), item.SiparisSira);
            AddFlipField(builder, 1, Localizer.Get("Branch Name"), item.Sube);
            AddFlipField(builder, 2, Localizer.Get("Product Code"), item.StokKodu);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flip-field");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "flip-field-label");
            builder.AddContent(7, Localizer.Get("Customer Order Quantity"));
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "flip-field-value");
            AddQuantityInput(builder, 10, item, "form-control form-control-sm", "max-width:110px");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Label and value pair inside a region. The value class defaults to the plain style and is
        /// extended with a colour class for the production state.
        /// </summary>
        private static void AddFlipField(RenderTreeBuilder builder, int sequence, string label, object? value, string valueClass = "flip-field-value")
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flip-field");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "flip-field-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", valueClass);
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Modal listing the pending lines, each with a Remove button. Its Save button opens the
        /// confirmation rather than saving. Within each loop pass the row reuses the same sequence
        /// numbers 29 to 41, so rows are matched by position between renders.
        /// </summary>
        private void BuildCekiListModal(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "custom-modal-overlay");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "custom-modal");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "custom-modal-header");
            builder.OpenElement(6, "h5");
            builder.AddContent(7, Localizer.Get("Shipment Order List"));
            builder.CloseElement();
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "btn-close");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCekilistModel));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "custom-modal-body");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "table-responsive");
            builder.OpenElement(16, "table");
            builder.AddAttribute(17, "class", "table");
            builder.OpenElement(18, "thead");
            builder.OpenElement(19, "tr");
            AddHeaderCell(builder, 20, Localizer.Get("Customer Order Number"), "min-width:130px;");
            AddHeaderCell(builder, 21, Localizer.Get("Order Line Number"), "max-width:60px");
            AddHeaderCell(builder, 22, Localizer.Get("Customer Name"), "min-width:100px;");
            AddHeaderCell(builder, 23, Localizer.Get("Branch Name"), "min-width:100px;");
            AddHeaderCell(builder, 24, Localizer.Get("Product Code"), "min-width:120px;");
            AddHeaderCell(builder, 25, Localizer.Get("Product Name"), "min-width:100px;");
            AddHeaderCell(builder, 26, Localizer.Get("Quantity to Send"), "max-width:100px;");
            AddHeaderCell(builder, 27, Localizer.Get("Remove"), null);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(28, "tbody");
            foreach (var item in ToBeShippedOrders)
            {
                builder.OpenElement(29, "tr");
                AddCell(builder, 30, "th", item.SiparisNumarasi);
                AddCell(builder, 31, "th", item.SiparisSira);
                AddCell(builder, 32, "th", item.CariIsim);
                AddCell(builder, 33, "th", item.Sube);
                AddCell(builder, 34, "th", item.StokKodu);
                AddCell(builder, 35, "th", item.StokAdi);
                AddCell(builder, 36, "th", item.SevkEmriMiktar, "max-width:70px;");
                builder.OpenElement(37, "th");
                builder.OpenElement(38, "button");
                builder.AddAttribute(39, "class", "btn btn-danger");
                // The lambda captures the loop's item, so each Remove button targets its own
                // pending line.
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveProductFromToBeShipped(item)));
                builder.AddContent(41, Localizer.Get("Remove"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "modal-footer");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", "btn btn-secondary");
            // The footer Close button does the same as the header's close button: it hides the
            // modal and keeps the list.
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCekilistModel));
            builder.AddContent(48, Localizer.Get("Close"));
            builder.CloseElement();
            AddWriteButton(builder, 49, "btn btn-success", EventCallback.Factory.Create(this, ShowInsertConfirmation), Localizer.Get("Save"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Hosts the shared FilterStringModal. The apply delegate is wrapped as
        /// EventCallback&lt;string&gt; bound to this page, so applying a value re-renders the page
        /// after the reload.
        /// </summary>
        private void AddFilterStringModal(RenderTreeBuilder builder, int sequence, string title, string filterText, Func<string, Task> onApply, Action onClose)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<FilterStringModal>(0);
            builder.AddAttribute(1, "FilterPropertyName", title);
            builder.AddAttribute(2, "FilterText", filterText);
            builder.AddAttribute(3, "OnApply", EventCallback.Factory.Create<string>(this, onApply));
            builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, onClose));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Production-state filter modal. The Select button shows or hides the three choices, and
        /// each choice closes the modal and reloads from page 1.
        /// </summary>
        private void BuildUretildiMiModal(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal show d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "style", "background-color: rgba(0,0,0,0.5);");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-content");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-header");
            builder.OpenElement(10, "h5");
            builder.AddAttribute(11, "class", "modal-title");
            builder.AddContent(12, Localizer.Get("Filter: Production State"));
            builder.CloseElement();
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "btn-close");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "modal-body text-center align-content-center align-self-center my-3");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "dropdown text-center align-content-center align-self-center");
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "btn btn-info");
            builder.AddAttribute(23, "style", "font-weight:bold");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleUretildiMi));
            builder.AddContent(25, Localizer.Get("Select"));
            builder.CloseElement();
            if (toggleUretildiMi)
            {
                builder.OpenElement(26, "ul");
                builder.AddAttribute(27, "class", "dropdown-menu show");
                builder.AddAttribute(28, "style", "display:block; position: absolute;");
                AddDropdownItem(builder, 29, Localizer.Get("Produced"), EventCallback.Factory.Create<MouseEventArgs>(this, UretildiSelected));
                AddDropdownItem(builder, 30, Localizer.Get("Not Ready"), EventCallback.Factory.Create<MouseEventArgs>(this, TamamlanmadiSelected));
                AddDropdownItem(builder, 31, Localizer.Get("No Filter"), EventCallback.Factory.Create<MouseEventArgs>(this, IptalSelected));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// "Yes" goes through InsertConfirmationYes and saves. Both the header close button and
        /// "No" only hide the dialog and leave the list as it is.
        /// </summary>
        private void BuildInsertConfirmationModal(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal show d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal-dialog");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-content border-warning");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-header bg-warning text-dark");
            builder.OpenElement(9, "h5");
            builder.AddAttribute(10, "class", "modal-title");
            builder.AddContent(11, Localizer.Get("Continue?"));
            builder.CloseElement();
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "btn-close");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InsertConfirmationNo));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "modal-body");
            builder.OpenElement(18, "p");
            builder.AddContent(19, Localizer.Get("Do you confirm the record process?"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "modal-footer");
            AddWriteButton(builder, 22, "btn btn-primary", EventCallback.Factory.Create(this, InsertConfirmationYes), Localizer.Get("Yes"));
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "btn btn-secondary");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InsertConfirmationNo));
            builder.AddContent(26, Localizer.Get("No"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The checkboxes change the Show* flags at once, so the table updates while the modal is
        /// open. "Save Selection" stores them. Closing with the red button keeps the changes for
        /// this visit without storing them.
        /// </summary>
        private void BuildHideColumnsModal(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal show d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal-dialog custom-modal-width");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-content ");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-header");
            builder.OpenElement(9, "h5");
            builder.AddAttribute(10, "class", "modal-title");
            builder.AddContent(11, Localizer.Get("Change Visibility"));
            builder.CloseElement();
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "close");
            builder.AddAttribute(15, "style", "border:none;background-color:red");
            // Closing only hides the modal. Column flags keep their current values whether or not
            // they were saved.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showHideColumns = false));
            builder.AddMarkupContent(17, "<span aria-hidden=\"true\">&times;</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "modal-body");
            AddWriteButton(builder, 20, "btn btn-primary btn-sm mb-3", EventCallback.Factory.Create(this, SaveColumnPreferencesAsync), Localizer.Get("Save Selection"));
            AddColumnCheck(builder, 21, "defaultCheck1", Localizer.Get("Customer Order Number"), ShowCustomerOrderNumber, v => ShowCustomerOrderNumber = v);
            AddColumnCheck(builder, 22, "defaultCheck2", Localizer.Get("Order Line Number"), ShowOrderLineNumber, v => ShowOrderLineNumber = v);
            AddColumnCheck(builder, 23, "defaultCheck3", Localizer.Get("Customer Name"), ShowCustomerName, v => ShowCustomerName = v);
            AddColumnCheck(builder, 24, "defaultCheckBranch", Localizer.Get("Branch Name"), ShowBranchName, v => ShowBranchName = v);
            AddColumnCheck(builder, 25, "defaultCheck6", Localizer.Get("Product Code"), ShowProductCode, v => ShowProductCode = v);
            AddColumnCheck(builder, 26, "defaultCheck7", Localizer.Get("Product Name"), ShowProductName, v => ShowProductName = v);
            AddColumnCheck(builder, 27, "defaultCheck8", Localizer.Get("Is Produced?"), ShowIsProduced, v => ShowIsProduced = v);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Column checkbox built with the same binder pattern as AddSelectCheckbox. The setter
        /// lambda from the caller decides which Show* flag changes. The id links the label to the
        /// input, so clicking the label also toggles the box.
        /// </summary>
        private void AddColumnCheck(RenderTreeBuilder builder, int sequence, string id, string label, bool value, Action<bool> setter)
        {
            builder.OpenRegion(sequence);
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
    }
}
