/*
 * Runs a Blazor page for signed-in users that lists one page of customer order lines and lets them
 * filter it, sort it, hide columns, edit package counts and produce a label PDF per line.
 * OnInitializedAsync reads the company and user claims, loads label settings and saved column
 * preferences, then fetches the first page and the total count. Every filter, clear, page and
 * page-size action refetches through GetCustomersAsync with all eight filter values, while sorting
 * only reorders the rows already loaded. BuildRenderTree and the Render* helpers build the markup
 * by hand from shared flag fields. Printing generates barcode (and optionally QR) images for every
 * unit and package, passes them to the PDF service and shows the returned data URL in an iframe
 * overlay.
 */
using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages;

/// <summary>
/// The page answers at /print-label and only for authenticated users, which is what lets
/// OnInitializedAsync read the company_id and sub claims from the authentication state.
/// </summary>
[Authorize]
[Route("/print-label")]
public class PrintLabel : ComponentBase
{
    /// <summary>
    /// All services arrive through Blazor property injection and are set before OnInitializedAsync
    /// runs; the null! initializers only satisfy nullable analysis and never hold at run time.
    /// </summary>
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private IConfiguration Config { get; set; } = null!;
    [Inject] private IOrderData OrderData { get; set; } = null!;
    [Inject] private ISettingsData SettingsData { get; set; } = null!;
    [Inject] private BreadcrumbService BreadcrumbService { get; set; } = null!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private BarcodeService BarcodeService { get; set; } = null!;
    [Inject] private IFileService Files { get; set; } = null!;
    [Inject] private IPDFService PDFService { get; set; } = null!;

    /// <summary>
    /// Identifiers read from the company_id and sub claims during initialization. Every order query
    /// is scoped by companyId, and column preferences are stored and read per companyId and userId.
    /// A missing claim leaves the value empty, and that empty value is still passed to the data
    /// calls.
    /// </summary>
    private string companyId = string.Empty;
    private string userId = string.Empty;
    /// <summary>
    /// Company label settings, replaced in OnInitializedAsync. PrintPackageAsync reads
    /// ShowBarcodeQr from it to decide whether QR images are generated, and passes the whole object
    /// on to the PDF service.
    /// </summary>
    private LabelSettings labelSettings = new();

    /// <summary>
    /// Paging state shared with RecordListView. CurrentPage and PageSize drive every fetch;
    /// TotalItems is refreshed by initialization, by each filter apply and by clearing filters.
    /// PageSize is forced to 25 before the first fetch.
    /// </summary>
    private PaginationModel pagination = new();
    /// <summary>
    /// Data URL of the last generated label PDF. While it is non-empty, BuildRenderTree shows an
    /// overlay whose iframe loads it. ClosePrintModal sets it back to null.
    /// </summary>
    private string? pdfDataUrl;
    /// <summary>
    /// True for the whole run of PrintPackageAsync. Because it is a single field for the page, it
    /// disables the print button and shows a spinner on every row and card, not only the one being
    /// printed. It also makes a second click return at once.
    /// </summary>
    private bool isPrintingLabel;
    /// <summary>
    /// Last image and text produced by the sequential barcode loop in PrintPackageAsync; the
    /// parallel branch uses locals instead. ClosePrintModal resets both fields.
    /// </summary>
    private byte[] barcodeImageArray = null!;
    private string barcodeContent = null!;

    /// <summary>
    /// Current value of each server-side filter. All eight values are passed to GetCustomersAsync
    /// and GetTotalCustomersCountAsync on every reload, so applying one filter keeps the others in
    /// effect. ClearFilterClickedAsync sets them all back to empty strings.
    /// </summary>
    private string siparisNumarasiFilterValue = "";
    private string siparisSiraFilterValue = "";
    private string cariIsimFilterValue = "";
    private string stokKoduFilterValue = "";
    private string stokAdiFilterValue = "";
    private string temsilciFilterValue = "";
    private string magazaFilterValue = "";
    /// <summary>
    /// Production-state filter value. The dropdown sets it to Uretildi or Tamamlanmadi, or to an
    /// empty string for the No Filter entry.
    /// </summary>
    private string uretildiMiValue = string.Empty;
    /// <summary>
    /// Visibility flags for the filter modals. OpenFilterModal clears all of them before setting
    /// one, so at most one filter modal is open right after it runs.
    /// </summary>
    private bool showSiparisNumarasiFilter;
    private bool showSiparisSiraFilter;
    private bool showCariIsimFilter;
    private bool showStokKoduFilter;
    private bool showStokAdiFilter;
    private bool showTemsilciFilter;
    private bool showMagazaFilter;
    private bool showUretildiMiFilter;
    /// <summary>
    /// Shows the confirmation dialog for the bulk Apply Changes action; UpdateConfirmationYes and
    /// UpdateConfirmationNo both clear it.
    /// </summary>
    private bool updateContinuePopup;
    private bool packageAmountChanged;

    /// <summary>
    /// Column visibility flags, all true by default. They decide which header and row cells are
    /// rendered and feed VisibleColumnCount. ApplyColumnPreferences can overwrite them from saved
    /// preferences, and the checkboxes in the column modal change them live.
    /// </summary>
    private bool ShowCustomerOrderNumber = true;
    private bool ShowOrderLineNumber = true;
    private bool ShowCustomerName = true;
    private bool ShowBranch = true;
    private bool ShowRepresentative = true;
    private bool ShowProductCode = true;
    private bool ShowProductName = true;
    private bool ShowIsProduced = true;
    private bool ShowQuantity = true;
    private bool ShowPackageQuantity = true;
    private bool ShowShippingQuantity = true;
    private bool ShowLoadedQuantity = true;
    /// <summary>
    /// Whether the Select list in the production-state modal is expanded. ToggleDropdown flips it
    /// and CloseModal clears it.
    /// </summary>
    private bool isDropdownVisible;
    /// <summary>
    /// Shows the column visibility modal; the modal's close button and SaveColumnPreferencesAsync
    /// clear it.
    /// </summary>
    private bool showHideColumns;
    /// <summary>
    /// Ascending/descending flag pairs, one pair per sortable column. ToggleSort moves a pair
    /// through none, ascending, descending and back to none, and clears every other pair, so at
    /// most one pair holds a true flag. RenderHeaderCell reads a pair to choose the sort icon.
    /// </summary>
    private bool customerOrderSortAscending;
    private bool customerOrderSortDescending;
    private bool customerOrderLineAscending;
    private bool customerOrderLineDescending;
    private bool customerNameAscending;
    private bool customerNameDescending;
    private bool productCodeAscending;
    private bool productCodeDescending;
    private bool productNameAscending;
    private bool productNameDescending;
    private bool branchAscending;
    private bool branchDescending;
    private bool representativeAscending;
    private bool representativeDescending;
    private bool isProducedAscending;
    private bool isProducedDescending;
    private bool quantityAscending;
    private bool quantityDescending;
    private bool packageQuantityAscending;
    private bool packageQuantityDescending;
    private bool shippingQuantityAscending;
    private bool shippingQuantityDescending;
    private bool loadedQuantityAscending;
    private bool loadedQuantityDescending;

    /// <summary>
    /// Rows of the current page as returned by OrderData, or a deferred ordered sequence once
    /// ToggleSort has run. It stays null until a load succeeds, and the list view is rendered only
    /// while it is non-null.
    /// </summary>
    private IEnumerable<CustomerOrder>? CustomerOrders { get; set; }

    /// <summary>
    /// Read-only view handed to RecordListView. A result that already implements IReadOnlyList is
    /// used as it is. A sorted LINQ sequence does not implement it, so it is materialized with
    /// ToList on each access. Null gives an empty array.
    /// </summary>
    private IReadOnlyList<CustomerOrder> OrderList => CustomerOrders as IReadOnlyList<CustomerOrder>
                                                      ?? (IReadOnlyList<CustomerOrder>?)CustomerOrders?.ToList()
                                                      ?? Array.Empty<CustomerOrder>();

    /// <summary>
    /// Column count passed to RecordListView as ColSpan: one per visible data column, plus 2 for
    /// the always-present print column and the trailing action column. With all twelve flags true
    /// it is 14; hiding Branch and User gives 12.
    /// </summary>
    private int VisibleColumnCount => new[]
    {
        ShowCustomerOrderNumber, ShowOrderLineNumber, ShowCustomerName, ShowBranch, ShowRepresentative,
        ShowProductCode, ShowProductName, ShowIsProduced, ShowQuantity, ShowPackageQuantity,
        ShowShippingQuantity, ShowLoadedQuantity
    }.Count(v => v) + 2;

    private string result;

    /// <summary>
    /// Builds the page by hand. Sequence numbers are fixed per source position, and each
    /// conditional block uses its own range (10–40 dialog, 50–87 list and PDF overlay, 100–106
    /// filter modals, 110–141 production modal, 150–185 column modal). Blazor's diffing matches
    /// frames between renders by these numbers, so any change to the structure must keep them
    /// constant and unique.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // Sets the browser tab title through the PageTitle component, using the localized page
        // name.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, Resources.Localization.Localizer.Get("Print Label"))));
        builder.CloseComponent();

        // Confirmation dialog for the bulk update. The X and the No button only hide it; Yes hides
        // it and runs UpdateAllClickedAsync. As with the other data-writing actions on this page,
        // the Yes action is a WriteButton rather than a plain button.
        if (updateContinuePopup)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal show d-block");
            builder.AddAttribute(12, "tabindex", "-1");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "modal-dialog");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "modal-content border-warning");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "modal-header bg-warning text-dark");
            builder.OpenElement(19, "h5");
            builder.AddAttribute(20, "class", "modal-title");
            builder.AddContent(21, Resources.Localization.Localizer.Get("Continue?"));
            builder.CloseElement();
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "btn-close");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateConfirmationNo));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "modal-body");
            builder.OpenElement(28, "p");
            builder.AddContent(29, Resources.Localization.Localizer.Get("Do you confirm the record process?"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "modal-footer");
            builder.OpenComponent<WriteButton>(32);
            builder.AddAttribute(33, "Class", "btn btn-primary");
            builder.AddAttribute(34, "OnClick", EventCallback.Factory.Create(this, UpdateConfirmationYes));
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(content => content.AddContent(0, Resources.Localization.Localizer.Get("Yes"))));
            builder.CloseComponent();
            builder.AddMarkupContent(36, "\n");
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "btn btn-secondary");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateConfirmationNo));
            builder.AddContent(40, Resources.Localization.Localizer.Get("No"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The list and the PDF overlay exist only after a successful load. When initialization
        // throws before the fetch, or the fetch returns null, the page shows only the title and
        // any modal whose flag is set.
        if (CustomerOrders != null)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "container");
            builder.OpenComponent<RecordListView<CustomerOrder>>(52);
            // Items, paging values and callbacks go to the generic list view. ColumnToggle,
            // CardFilters, TableHead, TableRow and Card are the Render* methods below passed as
            // fragments, so their output appears wherever RecordListView places them.
            builder.AddAttribute(53, "Items", OrderList);
            builder.AddAttribute(54, "WideScroll", true);
            // Keeps the list view's column span equal to the number of cells that RenderTableHead
            // and RenderTableRow emit.
            builder.AddAttribute(55, "ColSpan", VisibleColumnCount);
            builder.AddAttribute(56, "SkeletonHeight", "300px");
            builder.AddAttribute(57, "TotalItems", pagination.TotalItems);
            builder.AddAttribute(58, "PageSize", pagination.PageSize);
            builder.AddAttribute(59, "CurrentPage", pagination.CurrentPage);
            builder.AddAttribute(60, "OnPageChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
            builder.AddAttribute(61, "OnPageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
            builder.AddAttribute(62, "ColumnToggle", (RenderFragment)RenderColumnToggle);
            builder.AddAttribute(63, "CardFilters", (RenderFragment)RenderCardFilters);
            builder.AddAttribute(64, "TableHead", (RenderFragment)RenderTableHead);
            builder.AddAttribute(65, "TableRow", (RenderFragment<CustomerOrder>)RenderTableRow);
            builder.AddAttribute(66, "Card", (RenderFragment<CustomerOrder>)RenderCard);
            builder.CloseComponent();

            // PDF preview overlay, rendered inside the container after the list whenever a print
            // has produced a data URL. The iframe loads that URL directly, and the close button
            // calls ClosePrintModal.
            if (!string.IsNullOrEmpty(pdfDataUrl))
            {
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "custom-modal-overlay");
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "custom-modal");
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "custom-modal-header");
                builder.OpenElement(76, "h5");
                builder.AddContent(77, Resources.Localization.Localizer.Get("Print Label"));
                builder.CloseElement();
                builder.OpenElement(78, "button");
                builder.AddAttribute(79, "type", "button");
                builder.AddAttribute(80, "class", "btn-close");
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePrintModal));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "custom-modal-body");
                builder.OpenElement(84, "iframe");
                builder.AddAttribute(85, "src", pdfDataUrl);
                builder.AddAttribute(86, "width", "100%");
                builder.AddAttribute(87, "height", "600px");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // One text-filter modal per text column. Each receives the column's current filter value
        // and its Apply method. The close callback only clears that modal's own flag, so closing
        // without applying leaves the filter as it was. The Branch modal edits magazaFilterValue
        // and the User modal edits temsilciFilterValue.
        if (showSiparisNumarasiFilter)
            RenderFilterModal(builder, 100, Resources.Localization.Localizer.Get("Customer Order Number"), siparisNumarasiFilterValue,
                ApplySiparisNumarasiFilter, () => showSiparisNumarasiFilter = false);
        if (showSiparisSiraFilter)
            RenderFilterModal(builder, 101, Resources.Localization.Localizer.Get("Order Line Number"), siparisSiraFilterValue,
                ApplySiparisSiraFilter, () => showSiparisSiraFilter = false);
        if (showCariIsimFilter)
            RenderFilterModal(builder, 102, Resources.Localization.Localizer.Get("Customer Name"), cariIsimFilterValue,
                ApplyCariIsimFilter, () => showCariIsimFilter = false);
        if (showStokKoduFilter)
            RenderFilterModal(builder, 103, Resources.Localization.Localizer.Get("Product Code"), stokKoduFilterValue,
                ApplyStokKoduFilter, () => showStokKoduFilter = false);
        if (showStokAdiFilter)
            RenderFilterModal(builder, 104, Resources.Localization.Localizer.Get("Product Name"), stokAdiFilterValue,
                ApplyStokAdiFilter, () => showStokAdiFilter = false);
        if (showMagazaFilter)
            RenderFilterModal(builder, 105, Resources.Localization.Localizer.Get("Branch"), magazaFilterValue,
                ApplyMagazaFilter, () => showMagazaFilter = false);
        if (showTemsilciFilter)
            RenderFilterModal(builder, 106, Resources.Localization.Localizer.Get("User"), temsilciFilterValue,
                ApplyTemsilciFilter, () => showTemsilciFilter = false);

        // The production-state filter uses a dropdown instead of a text modal. Its three entries
        // call UretildiSelected, TamamlanmadiSelected and IptalSelected, each of which closes the
        // modal and reloads. The X calls CloseModal, which also collapses the list.
        if (showUretildiMiFilter)
        {
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "modal show d-block");
            builder.AddAttribute(112, "tabindex", "-1");
            builder.AddAttribute(113, "style", "background-color: rgba(0,0,0,0.5);");
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "modal-dialog");
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "modal-content");
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "modal-header");
            builder.OpenElement(120, "h5");
            builder.AddAttribute(121, "class", "modal-title");
            builder.AddContent(122, Resources.Localization.Localizer.Get("Filter: Production State"));
            builder.CloseElement();
            builder.OpenElement(123, "button");
            builder.AddAttribute(124, "type", "button");
            builder.AddAttribute(125, "class", "btn-close");
            builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "modal-body text-center align-content-center align-self-center my-3");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "dropdown text-center align-content-center align-self-center");
            builder.OpenElement(131, "button");
            builder.AddAttribute(132, "class", "btn btn-info");
            builder.AddAttribute(133, "style", "font-weight:bold");
            builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropdown));
            builder.AddContent(135, Resources.Localization.Localizer.Get("Select"));
            builder.CloseElement();
            // The entry list is added to the tree only while isDropdownVisible is true, so
            // ToggleDropdown alone controls whether it appears. The dropdown-menu show classes and
            // the inline display:block style it as open whenever it is present.
            if (isDropdownVisible)
            {
                builder.OpenElement(136, "ul");
                builder.AddAttribute(137, "class", "dropdown-menu show");
                builder.AddAttribute(138, "style", "display:block; position: absolute;");
                RenderDropdownItem(builder, 139, UretildiSelected, Resources.Localization.Localizer.Get("Produced"));
                RenderDropdownItem(builder, 140, TamamlanmadiSelected, Resources.Localization.Localizer.Get("Not Ready"));
                RenderDropdownItem(builder, 141, IptalSelected, Resources.Localization.Localizer.Get("No Filter"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Column visibility modal. Each checkbox writes its Show flag immediately, so the table
        // changes while the modal is still open. Save Selection persists the current flags and
        // closes the modal. The red X only closes it, which leaves the changes active for this
        // visit but unsaved.
        if (showHideColumns)
        {
            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "class", "modal show d-block");
            builder.AddAttribute(152, "tabindex", "-1");
            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "modal-dialog custom-modal-width");
            builder.OpenElement(155, "div");
            builder.AddAttribute(156, "class", "modal-content ");
            builder.OpenElement(157, "div");
            builder.AddAttribute(158, "class", "modal-header");
            builder.OpenElement(159, "h5");
            builder.AddAttribute(160, "class", "modal-title");
            builder.AddContent(161, Resources.Localization.Localizer.Get("Change Visibility"));
            builder.CloseElement();
            builder.OpenElement(162, "button");
            builder.AddAttribute(163, "type", "button");
            builder.AddAttribute(164, "class", "close");
            builder.AddAttribute(165, "style", "border:none;background-color:red");
            // Closing through the X only hides the modal and does not undo checkbox changes
            // already applied to the flags.
            builder.AddAttribute(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showHideColumns = false));
            builder.AddMarkupContent(167, "<span aria-hidden=\"true\">&times;</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "modal-body");
            builder.OpenComponent<WriteButton>(170);
            builder.AddAttribute(171, "Class", "btn btn-primary btn-sm mb-3");
            // Saves all twelve flags at once, including any the user did not touch in this visit.
            builder.AddAttribute(172, "OnClick", EventCallback.Factory.Create(this, SaveColumnPreferencesAsync));
            builder.AddAttribute(173, "ChildContent", (RenderFragment)(content => content.AddContent(0, Resources.Localization.Localizer.Get("Save Selection"))));
            builder.CloseComponent();
            // The ids defaultCheck1 to defaultCheck12 link each label to its input through the for
            // attribute, so they must stay unique on the page.
            RenderColumnCheckbox(builder, 174, "defaultCheck1", Resources.Localization.Localizer.Get("Customer Order Number"), ShowCustomerOrderNumber, v => ShowCustomerOrderNumber = v);
            RenderColumnCheckbox(builder, 175, "defaultCheck2", Resources.Localization.Localizer.Get("Order Line Number"), ShowOrderLineNumber, v => ShowOrderLineNumber = v);
            RenderColumnCheckbox(builder, 176, "defaultCheck3", Resources.Localization.Localizer.Get("Customer Name"), ShowCustomerName, v => ShowCustomerName = v);
            RenderColumnCheckbox(builder, 177, "defaultCheck4", Resources.Localization.Localizer.Get("Branch"), ShowBranch, v => ShowBranch = v);
            RenderColumnCheckbox(builder, 178, "defaultCheck5", Resources.Localization.Localizer.Get("User"), ShowRepresentative, v => ShowRepresentative = v);
            RenderColumnCheckbox(builder, 179, "defaultCheck6", Resources.Localization.Localizer.Get("Product Code"), ShowProductCode, v => ShowProductCode = v);
            RenderColumnCheckbox(builder, 180, "defaultCheck7", Resources.Localization.Localizer.Get("Product Name"), ShowProductName, v => ShowProductName = v);
            RenderColumnCheckbox(builder, 181, "defaultCheck8", Resources.Localization.Localizer.Get("Is Produced?"), ShowIsProduced, v => ShowIsProduced = v);
            RenderColumnCheckbox(builder, 182, "defaultCheck9", Resources.Localization.Localizer.Get("Quantity"), ShowQuantity, v => ShowQuantity = v);
            RenderColumnCheckbox(builder, 183, "defaultCheck10", Resources.Localization.Localizer.Get("Package Quantity"), ShowPackageQuantity, v => ShowPackageQuantity = v);
            RenderColumnCheckbox(builder, 184, "defaultCheck11", Resources.Localization.Localizer.Get("Shipment Ready Quantity"), ShowShippingQuantity, v => ShowShippingQuantity = v);
            RenderColumnCheckbox(builder, 185, "defaultCheck12", Resources.Localization.Localizer.Get("Loaded Quantity"), ShowLoadedQuantity, v => ShowLoadedQuantity = v);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Toolbar fragment for the list view: a Hide Columns label whose button opens the column
    /// modal, then the clear-filters button. RenderClearFiltersButton wraps its output in a region,
    /// so this fragment and RenderCardFilters can each place the same button under their own outer
    /// sequence number.
    /// </summary>
    private void RenderColumnToggle(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "style", "font-weight:bold");
        builder.AddContent(2, Resources.Localization.Localizer.Get("Hide Columns"));
        builder.AddContent(3, ":");
        builder.CloseElement();
        builder.AddMarkupContent(4, "\n");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "transparent-button");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowHideColumnsModal));
        builder.AddMarkupContent(8, "<span class=\"bi minus-icon\"></span>");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n");
        RenderClearFiltersButton(builder, 10);
    }

    /// <summary>
    /// Filter buttons for the card layout. Only six columns get a card button, so the order line
    /// and user filters can be reached only from the table header. Each button passes the same
    /// property name the header uses, so OpenFilterModal opens the same modal in both layouts.
    /// </summary>
    private void RenderCardFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "text-muted me-1");
        builder.AddContent(2, Resources.Localization.Localizer.Get("Filter"));
        builder.AddContent(3, ":");
        builder.CloseElement();
        RenderCardFilterButton(builder, 10, "SiparisNumarasi", Resources.Localization.Localizer.Get("Customer Order Number"));
        RenderCardFilterButton(builder, 11, "CariIsim", Resources.Localization.Localizer.Get("Customer Name"));
        RenderCardFilterButton(builder, 12, "Sube", Resources.Localization.Localizer.Get("Branch"));
        RenderCardFilterButton(builder, 13, "StokKodu", Resources.Localization.Localizer.Get("Product Code"));
        RenderCardFilterButton(builder, 14, "StokAdi", Resources.Localization.Localizer.Get("Product Name"));
        RenderCardFilterButton(builder, 15, "IsProduced", Resources.Localization.Localizer.Get("Is Produced?"));
        builder.AddMarkupContent(16, "\n");
        RenderClearFiltersButton(builder, 17);
    }

    /// <summary>
    /// Each button sits in its own region, so its inner sequence numbers 0–4 do not collide when
    /// the helper is called several times with different outer values. The lambda captures the
    /// property name and hands it to OpenFilterModal on click.
    /// </summary>
    private void RenderCardFilterButton(RenderTreeBuilder builder, int sequence, string filterPropertyName, string label)
    {
        builder.OpenRegion(sequence);
        builder.AddMarkupContent(0, "\n");
        builder.OpenElement(1, "button");
        builder.AddAttribute(2, "class", "btn btn-outline-secondary btn-sm");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFilterModal(filterPropertyName)));
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Eraser button that resets every filter through ClearFilterClickedAsync. The button holds
    /// only an icon, so the title and aria-label carry the localized text.
    /// </summary>
    private void RenderClearFiltersButton(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "transparent-button");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilterClickedAsync));
        builder.AddAttribute(3, "title", Resources.Localization.Localizer.Get("Clear Filters"));
        builder.AddAttribute(4, "aria-label", Resources.Localization.Localizer.Get("Clear Filters"));
        builder.AddMarkupContent(5, "<span class=\"bi eraser-icon\"></span>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Header cells in the same order and under the same flags as RenderTableRow's cells. Adding or
    /// reordering a column means changing both methods, or headers and values will no longer line
    /// up.
    /// </summary>
    private void RenderTableHead(RenderTreeBuilder builder)
    {
        if (ShowCustomerOrderNumber)
            RenderHeaderCell(builder, 0, "90px", Resources.Localization.Localizer.Get("Customer Order Number"), "SiparisNumarasi", "SiparisNumarasi",
                customerOrderSortAscending, customerOrderSortDescending);
        if (ShowOrderLineNumber)
            RenderHeaderCell(builder, 1, "50px", Resources.Localization.Localizer.Get("Order Line Number"), "SiparisSira", "SiparisSira",
                customerOrderLineAscending, customerOrderLineDescending);
        if (ShowCustomerName)
            RenderHeaderCell(builder, 2, "140px", Resources.Localization.Localizer.Get("Customer Name"), "CariIsim", "CariIsim",
                customerNameAscending, customerNameDescending);
        if (ShowBranch)
            RenderHeaderCell(builder, 3, "100px", Resources.Localization.Localizer.Get("Branch"), "Sube", "Sube",
                branchAscending, branchDescending);
        if (ShowRepresentative)
            RenderHeaderCell(builder, 4, "100px", Resources.Localization.Localizer.Get("User"), "Kullanici", "Kullanici",
                representativeAscending, representativeDescending);
        if (ShowProductCode)
            RenderHeaderCell(builder, 5, "100px", Resources.Localization.Localizer.Get("Product Code"), "StokKodu", "StokKodu",
                productCodeAscending, productCodeDescending);
        if (ShowProductName)
            RenderHeaderCell(builder, 6, "120px", Resources.Localization.Localizer.Get("Product Name"), "StokAdi", "StokAdi",
                productNameAscending, productNameDescending);
        if (ShowIsProduced)
            RenderHeaderCell(builder, 7, "80px", Resources.Localization.Localizer.Get("Is Produced?"), "IsProduced", "IsProduced",
                isProducedAscending, isProducedDescending);
        // The four quantity columns pass null as the filter name, so they get a sort button but no
        // filter button.
        if (ShowQuantity)
            RenderHeaderCell(builder, 8, "40px", Resources.Localization.Localizer.Get("Order Quantity"), null, "Miktar",
                quantityAscending, quantityDescending);
        if (ShowPackageQuantity)
            RenderHeaderCell(builder, 9, "40px", Resources.Localization.Localizer.Get("Number of Package"), null, "UrunPaketAdedi",
                packageQuantityAscending, packageQuantityDescending);
        if (ShowShippingQuantity)
            RenderHeaderCell(builder, 10, "40px", Resources.Localization.Localizer.Get("Shipment Ready Quantity"), null, "SevkMiktar",
                shippingQuantityAscending, shippingQuantityDescending);
        if (ShowLoadedQuantity)
            RenderHeaderCell(builder, 11, "40px", Resources.Localization.Localizer.Get("Loaded Quantity"), null, "YuklenenMiktar",
                loadedQuantityAscending, loadedQuantityDescending);

        // The print column header is always present; it is one of the two columns
        // VisibleColumnCount adds on top of the flags.
        builder.OpenElement(20, "th");
        builder.AddAttribute(21, "scope", "col");
        builder.AddAttribute(22, "style", "width:60px;");
        builder.AddContent(23, Resources.Localization.Localizer.Get("Print Label"));
        builder.CloseElement();

        // When any loaded row has an edited package count, the last header cell holds the bulk
        // Apply Changes button, which opens the confirmation dialog. Otherwise an empty cell keeps
        // the column count equal to VisibleColumnCount. The null-forgiving operator relies on this
        // fragment being passed to the list view only while CustomerOrders is non-null.
        if (CustomerOrders!.Any(x => x.PackageAmountChanged))
        {
            builder.OpenElement(24, "th");
            builder.AddAttribute(25, "style", "width:60px;");
            builder.OpenComponent<WriteButton>(26);
            builder.AddAttribute(27, "Class", "btn btn-success");
            builder.AddAttribute(28, "OnClick", EventCallback.Factory.Create(this, ShowUpdateConfirmation));
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(content => content.AddContent(0, Resources.Localization.Localizer.Get("Apply Changes"))));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(30, "<th scope=\"col\" style=\"width:60px;\"></th>");
        }
    }

    /// <summary>
    /// Renders one sortable header cell in its own region. filterPropertyName and sortPropertyName
    /// are separate parameters because the quantity columns sort but do not filter; a null filter
    /// name leaves the filter button out. The icon shows the state a click moves to: no sort shows
    /// sort-asc-icon, ascending shows sort-desc-icon, and descending shows sort-icon for the return
    /// to the default order.
    /// </summary>
    private void RenderHeaderCell(RenderTreeBuilder builder, int sequence, string width, string title,
        string? filterPropertyName, string sortPropertyName, bool ascending, bool descending)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "th");
        builder.AddAttribute(1, "scope", "col");
        builder.AddAttribute(2, "style", $"width:{width};");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex flex-column align-items-start");
        builder.OpenElement(5, "span");
        builder.AddContent(6, title);
        builder.CloseElement();
        builder.OpenElement(7, "div");
        if (filterPropertyName != null)
        {
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "transparent-button");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFilterModal(filterPropertyName)));
            builder.AddMarkupContent(11, "<span class=\"bi filter-button-icon\"></span>");
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n");
        }
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "transparent-button");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSort(sortPropertyName)));
        if (ascending)
            builder.AddMarkupContent(16, "<span class=\"bi sort-desc-icon\"></span>");
        else if (descending)
            builder.AddMarkupContent(17, "<span class=\"bi sort-icon\"></span>");
        else
            builder.AddMarkupContent(18, "<span class=\"bi sort-asc-icon\"></span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds one table row, emitting cells under the same Show flags and in the same order as
    /// RenderTableHead.
    /// </summary>
    private RenderFragment RenderTableRow(CustomerOrder item) => builder =>
    {
        // An IsProduced value of exactly 1 is shown as produced in green. Any other value,
        // including 0 or an unexpected code, is shown as not ready in red.
        var produced = item.IsProduced == 1
            ? Resources.Localization.Localizer.Get("Produced")
            : Resources.Localization.Localizer.Get("Not Ready");
        var producedCss = item.IsProduced == 1 ? "text-success" : "text-danger";

        builder.OpenElement(0, "tr");
        if (ShowCustomerOrderNumber)
        {
            builder.OpenElement(1, "td");
            builder.AddContent(2, item.SiparisNumarasi);
            builder.CloseElement();
        }
        if (ShowOrderLineNumber)
        {
            builder.OpenElement(3, "td");
            builder.AddContent(4, item.SiparisSira);
            builder.CloseElement();
        }
        if (ShowCustomerName)
        {
            builder.OpenElement(5, "td");
            builder.AddContent(6, item.CariIsim);
            builder.CloseElement();
        }
        if (ShowBranch)
        {
            builder.OpenElement(7, "td");
            builder.AddContent(8, item.Sube);
            builder.CloseElement();
        }
        if (ShowRepresentative)
        {
            builder.OpenElement(9, "td");
            builder.AddContent(10, item.Kullanici);
            builder.CloseElement();
        }
        if (ShowProductCode)
        {
            builder.OpenElement(11, "td");
            builder.AddContent(12, item.StokKodu);
            builder.CloseElement();
        }
        if (ShowProductName)
        {
            builder.OpenElement(13, "td");
            builder.AddContent(14, item.StokAdi);
            builder.CloseElement();
        }
        if (ShowIsProduced)
        {
            builder.OpenElement(15, "td");
            builder.AddAttribute(16, "class", producedCss);
            builder.AddContent(17, produced);
            builder.CloseElement();
        }
        if (ShowQuantity)
        {
            builder.OpenElement(18, "td");
            builder.AddAttribute(19, "style", "max-width:70px");
            RenderQuantity(builder, 20, item);
            builder.CloseElement();
        }
        if (ShowPackageQuantity)
        {
            builder.OpenElement(21, "td");
            builder.AddAttribute(22, "style", "min-width:70px;max-width:100px;");
            // The package count is an editable number input shared with the card back. Editing it
            // marks the row as changed, which makes the row's Update button and the header's Apply
            // Changes button appear.
            RenderPackageInput(builder, 23, item, "form-control", "width: 100%;");
            builder.CloseElement();
        }
        if (ShowShippingQuantity)
        {
            builder.OpenElement(24, "td");
            builder.AddAttribute(25, "style", "max-width:70px");
            // Shipping and loaded quantities are shown with two decimals in the current culture,
            // so 12 becomes 12.00.
            builder.AddContent(26, item.SevkMiktar.ToString("F2"));
            builder.CloseElement();
        }
        if (ShowLoadedQuantity)
        {
            builder.OpenElement(27, "td");
            builder.AddAttribute(28, "style", "max-width:70px");
            builder.AddContent(29, item.YuklenenMiktar.ToString("F2"));
            builder.CloseElement();
        }

        builder.OpenElement(30, "td");
        // The print button is replaced by a disabled one with a fixed, non-localized warning when
        // Miktar and Miktar2 are both fractional. For example, Miktar 2.5 with Miktar2 3 keeps the
        // button active, while Miktar 2.5 with Miktar2 3.5 disables it. A whole Miktar such as 4
        // keeps it active whatever Miktar2 is. PrintPackageAsync repeats and extends this check,
        // so Miktar 2.5 with Miktar2 0 shows an active button but reports an error when clicked.
        if (item.Miktar % 1 != 0 && item.Miktar2 % 1 != 0)
        {
            builder.AddMarkupContent(31, "<div class=\"d-flex flex-column align-items-center\"><button class=\"btn btn-danger\" style=\"max-width:46px;max-height:34px;\" disabled><span class=\"bi bi-house-door-fill-nav-menu text-center\"></span></button>\n<small class=\"text-danger\" style=\"font-size:10px;\">Miktar2 tam sayı değil</small></div>");
        }
        else
        {
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "class", "btn btn-danger");
            builder.AddAttribute(34, "style", "max-width:46px;max-height:34px;");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PrintPackageAsync(item)));
            // The shared isPrintingLabel flag disables every row's button during any print and
            // swaps the icon for a spinner.
            builder.AddAttribute(36, "disabled", isPrintingLabel);
            if (isPrintingLabel)
                builder.AddMarkupContent(37, "<span class=\"spinner-border spinner-border-sm\" role=\"status\"></span>");
            else
                builder.AddMarkupContent(38, "<span class=\"bi bi-house-door-fill-nav-menu text-center\"></span>");
            builder.CloseElement();
        }
        builder.CloseElement();

        // Per-row Update button, present only for a row whose package count was edited. It saves
        // just this row through UpdatePackageAmountAsync. Its extra cell sits under the Apply
        // Changes header cell, which appears in the same situation.
        if (item.PackageAmountChanged)
        {
            builder.OpenElement(39, "td");
            builder.OpenComponent<WriteButton>(40);
            builder.AddAttribute(41, "Class", "btn btn-success");
            builder.AddAttribute(42, "OnClick", EventCallback.Factory.Create(this, () => UpdatePackageAmountAsync(item)));
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(content => content.AddContent(0, Resources.Localization.Localizer.Get("Update"))));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Card layout for one order, built on FlipCard with the order number as title. The front shows
    /// product name, customer, quantity, package count and production state. The back shows the
    /// remaining fields and the editable package input. The produced text and colour follow the
    /// same IsProduced == 1 rule as the table row.
    /// </summary>
    private RenderFragment RenderCard(CustomerOrder item) => builder =>
    {
        var produced = item.IsProduced == 1
            ? Resources.Localization.Localizer.Get("Produced")
            : Resources.Localization.Localizer.Get("Not Ready");
        var producedCss = item.IsProduced == 1 ? "text-success" : "text-danger";
        // Same rule as the table row's print cell: the print action gives way to a warning only
        // when both quantities are fractional.
        var bothDecimal = item.Miktar % 1 != 0 && item.Miktar2 % 1 != 0;

        builder.OpenComponent<FlipCard>(0);
        builder.AddAttribute(1, "Title", item.SiparisNumarasi);
        builder.AddAttribute(2, "Accent", "#7C5CFF");
        // The badge repeats the localized production state text computed above.
        builder.AddAttribute(3, "Badge", (RenderFragment)(badge => badge.AddContent(0, produced)));
        builder.AddAttribute(4, "Front", (RenderFragment)(front =>
        {
            front.OpenElement(0, "div");
            front.AddAttribute(1, "class", "flip-card-name");
            front.AddContent(2, item.StokAdi);
            front.CloseElement();
            RenderFlipField(front, 3, Resources.Localization.Localizer.Get("Customer Name"), value => value.AddContent(0, item.CariIsim));
            RenderFlipField(front, 4, Resources.Localization.Localizer.Get("Quantity"), value => RenderQuantity(value, 0, item));
            RenderFlipField(front, 5, Resources.Localization.Localizer.Get("Package Quantity"), value => value.AddContent(0, item.UrunPaketAdedi));
            RenderFlipField(front, 6, Resources.Localization.Localizer.Get("Is Produced?"), value => value.AddContent(0, produced),
                "flip-field-value " + producedCss);
        }));
        builder.AddAttribute(5, "Back", (RenderFragment)(back =>
        {
            RenderFlipField(back, 0, Resources.Localization.Localizer.Get("Order Line Number"), value => value.AddContent(0, item.SiparisSira));
            RenderFlipField(back, 1, Resources.Localization.Localizer.Get("Branch"), value => value.AddContent(0, item.Sube));
            RenderFlipField(back, 2, Resources.Localization.Localizer.Get("User"), value => value.AddContent(0, item.Kullanici));
            RenderFlipField(back, 3, Resources.Localization.Localizer.Get("Product Code"), value => value.AddContent(0, item.StokKodu));
            RenderFlipField(back, 4, Resources.Localization.Localizer.Get("Shipment Ready Quantity"), value => value.AddContent(0, item.SevkMiktar.ToString("F2")));
            RenderFlipField(back, 5, Resources.Localization.Localizer.Get("Loaded Quantity"), value => value.AddContent(0, item.YuklenenMiktar.ToString("F2")));
            // The back side hosts the same package input as the table, with a smaller class, so
            // editing it flags the order in the same way.
            RenderFlipField(back, 6, Resources.Localization.Localizer.Get("Package Quantity"),
                value => RenderPackageInput(value, 0, item, "form-control form-control-sm", "max-width:90px"));
        }));
        // Actions area: the print button or the warning, plus the Update button when the package
        // count was edited. The card's print button shares isPrintingLabel with every row and
        // card.
        builder.AddAttribute(6, "Actions", (RenderFragment)(actions =>
        {
            if (bothDecimal)
            {
                actions.AddMarkupContent(0, "<span class=\"text-danger\" style=\"font-size:11px;\">Miktar2 tam sayı değil</span>");
            }
            else
            {
                actions.OpenElement(1, "button");
                actions.AddAttribute(2, "class", "btn btn-danger btn-sm");
                actions.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PrintPackageAsync(item)));
                actions.AddAttribute(4, "disabled", isPrintingLabel);
                if (isPrintingLabel)
                    actions.AddMarkupContent(5, "<span class=\"spinner-border spinner-border-sm\" role=\"status\"></span>");
                else
                    actions.AddMarkupContent(6, "<span class=\"bi bi-house-door-fill-nav-menu\"></span>");
                actions.OpenElement(7, "span");
                actions.AddAttribute(8, "class", "ms-1");
                actions.AddContent(9, Resources.Localization.Localizer.Get("Print Label"));
                actions.CloseElement();
                actions.CloseElement();
            }
            if (item.PackageAmountChanged)
            {
                actions.OpenComponent<WriteButton>(10);
                actions.AddAttribute(11, "Class", "btn btn-success btn-sm");
                actions.AddAttribute(12, "OnClick", EventCallback.Factory.Create(this, () => UpdatePackageAmountAsync(item)));
                actions.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(0, Resources.Localization.Localizer.Get("Update"))));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Label and value pair used on both sides of the flip card. The value is a fragment, so a
    /// field can hold plain text, the formatted quantity or the package input. valueCss lets the
    /// production-state field add its colour class.
    /// </summary>
    private static void RenderFlipField(RenderTreeBuilder builder, int sequence, string label, RenderFragment value,
        string valueCss = "flip-field-value")
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flip-field");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "flip-field-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", valueCss);
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes Miktar with two decimals and, when it is fractional, adds Miktar2 in parentheses. For
    /// example, Miktar 2.5 with Miktar2 3 renders as 2.50 (3.00), and Miktar 4 renders as 4.00
    /// without Miktar2. Both the table cell and the card front use it.
    /// </summary>
    private static void RenderQuantity(RenderTreeBuilder builder, int sequence, CustomerOrder item)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddContent(1, item.Miktar.ToString("F2"));
        if (item.Miktar % 1 != 0)
        {
            builder.AddContent(2, " (");
            builder.AddContent(3, item.Miktar2.ToString("F2"));
            builder.AddContent(4, ")");
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Number input bound to UrunPaketAdedi in both directions. oninput parses each change with the
    /// invariant culture and writes it straight into the order object, while onchange, fired when
    /// the edit is committed, flags the row through PackageAmountChanged. Because the object
    /// already holds the typed value, the save methods read UrunPaketAdedi directly.
    /// </summary>
    private void RenderPackageInput(RenderTreeBuilder builder, int sequence, CustomerOrder item, string cssClass, string style)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "style", style);
        builder.AddAttribute(3, "type", "number");
        builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => PackageAmountChanged(item)));
        builder.AddAttribute(5, "value", BindConverter.FormatValue(item.UrunPaketAdedi, CultureInfo.InvariantCulture));
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, (int value) => item.UrunPaketAdedi = value,
            item.UrunPaketAdedi, CultureInfo.InvariantCulture));
        // Tells the renderer that the value attribute is updated by the bound event, so a
        // re-render does not overwrite what the user is typing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps FilterStringModal in a region so each of the seven calls in BuildRenderTree needs only
    /// one outer sequence number. The localized column name goes in as FilterPropertyName. onApply
    /// and onClose become EventCallbacks with this component as receiver, which re-renders the page
    /// after each handler finishes.
    /// </summary>
    private void RenderFilterModal(RenderTreeBuilder builder, int sequence, string title, string filterText,
        Func<string, Task> onApply, Action onClose)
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
    /// One dropdown entry. The async handler is wrapped in an EventCallback, so the page re-renders
    /// after the selected filter has been reloaded.
    /// </summary>
    private void RenderDropdownItem(RenderTreeBuilder builder, int sequence, Func<Task> onClick, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "li");
        builder.OpenElement(1, "button");
        builder.AddAttribute(2, "class", "dropdown-item");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Checkbox bound to one column flag. checked is formatted from the current value, and onchange
    /// uses a binder that passes the new bool to the setter lambda. SetUpdatesAttributeName keeps
    /// the renderer from resetting the checked state the browser has just changed.
    /// </summary>
    private void RenderColumnCheckbox(RenderTreeBuilder builder, int sequence, string id, string label, bool value,
        Action<bool> setter)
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

    // Column Settings Modal
    private void ShowHideColumnsModal() => showHideColumns = true;

    /// <summary>
    /// Copies saved preferences onto the column flags. Keys must match those written by
    /// SaveColumnPreferencesAsync. A missing key leaves that flag at its current value, so a column
    /// with no saved entry stays visible, and extra keys are ignored.
    /// </summary>
    private void ApplyColumnPreferences(Dictionary<string, bool> prefs)
    {
        if (prefs.TryGetValue("CustomerOrderNumber", out var v)) ShowCustomerOrderNumber = v;
        if (prefs.TryGetValue("OrderLineNumber", out v)) ShowOrderLineNumber = v;
        if (prefs.TryGetValue("CustomerName", out v)) ShowCustomerName = v;
        if (prefs.TryGetValue("Branch", out v)) ShowBranch = v;
        if (prefs.TryGetValue("Representative", out v)) ShowRepresentative = v;
        if (prefs.TryGetValue("ProductCode", out v)) ShowProductCode = v;
        if (prefs.TryGetValue("ProductName", out v)) ShowProductName = v;
        if (prefs.TryGetValue("IsProduced", out v)) ShowIsProduced = v;
        if (prefs.TryGetValue("Quantity", out v)) ShowQuantity = v;
        if (prefs.TryGetValue("PackageQuantity", out v)) ShowPackageQuantity = v;
        if (prefs.TryGetValue("ShippingQuantity", out v)) ShowShippingQuantity = v;
        if (prefs.TryGetValue("LoadedQuantity", out v)) ShowLoadedQuantity = v;
    }

    private async Task SaveColumnPreferencesAsync()
    {
        // The dictionary keys are the contract with ApplyColumnPreferences; renaming one here
        // without renaming it there makes that column fall back to its default on the next load.
        var prefs = new Dictionary<string, bool>
        {
            ["CustomerOrderNumber"] = ShowCustomerOrderNumber,
            ["OrderLineNumber"] = ShowOrderLineNumber,
            ["CustomerName"] = ShowCustomerName,
            ["Branch"] = ShowBranch,
            ["Representative"] = ShowRepresentative,
            ["ProductCode"] = ShowProductCode,
            ["ProductName"] = ShowProductName,
            ["IsProduced"] = ShowIsProduced,
            ["Quantity"] = ShowQuantity,
            ["PackageQuantity"] = ShowPackageQuantity,
            ["ShippingQuantity"] = ShowShippingQuantity,
            ["LoadedQuantity"] = ShowLoadedQuantity
        };
        // Saves under the page key print-label for the current company and user, the same key
        // OnInitializedAsync reads back. The modal closes and the success message appears only
        // after this call returns.
        await SettingsData.SaveColumnPreferencesAsync(companyId, userId, "print-label", prefs);
        showHideColumns = false;
        NotificationService.ShowSuccess(Resources.Localization.Localizer.Get("Selection saved."));
    }

    // Toggle Sorting
    private void ToggleSort(string propertyName)
    {
        // Cycles the sort on one column through ascending, descending and back to the default
        // order by SiparisNumarasi then SiparisSira, and resets every other column's flags.
        // Sorting is done in memory on the rows already loaded, so it reorders only the current
        // page. A null list returns at once, and an unknown property name matches no case and
        // changes nothing.
        if (CustomerOrders == null) return;
        // Count() enumerates the sequence. With an empty page there is nothing to reorder, so the
        // flags are left as they are.
        if (CustomerOrders.Count() <= 0) { return; }

        switch (propertyName)
        {
            case "SiparisNumarasi":
                // First click (both flags false) sorts ascending, the second descending, the third
                // restores the default order. For example, false/false becomes ascending,
                // true/false becomes descending, and false/true clears both and orders by
                // SiparisNumarasi then SiparisSira. Every case below follows this three-step
                // pattern for its own field.
                if (customerOrderSortDescending == false && customerOrderSortAscending == false)
                {
                    customerOrderSortAscending = true;
                    customerOrderSortDescending = false;
                    // OrderBy sorts the current sequence again without evaluating it. After
                    // several clicks CustomerOrders is a chain of deferred sorts that runs
                    // whenever the list is read.
                    CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi);
                }
                else if (customerOrderSortAscending == true)
                {
                    customerOrderSortAscending = false;
                    customerOrderSortDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.SiparisNumarasi);
                }
                else if (customerOrderSortDescending == true)
                {
                    customerOrderSortAscending = false;
                    customerOrderSortDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
                }

                // Clearing every other pair keeps a single active sort indicator across the
                // header.
                customerOrderLineAscending = false;
                customerOrderLineDescending = false;
                customerNameAscending = false;
                customerNameDescending = false;
                productCodeAscending = false;
                productCodeDescending = false;
                productNameAscending = false;
                productNameDescending = false;
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                return;
            case "SiparisSira":
                if (customerOrderLineDescending == false && customerOrderLineAscending == false)
                {
                    customerOrderLineAscending = true;
                    customerOrderLineDescending = false;
                    CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisSira);
                }
                else if (customerOrderLineAscending == true)
                {
                    customerOrderLineAscending = false;
                    customerOrderLineDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.SiparisSira);
                }
                else if (customerOrderLineDescending == true)
                {
                    customerOrderLineAscending = false;
                    customerOrderLineDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
                }

                customerOrderSortAscending = false;
                customerOrderSortDescending = false;
                customerNameAscending = false;
                customerNameDescending = false;
                productCodeAscending = false;
                productCodeDescending = false;
                productNameAscending = false;
                productNameDescending = false;
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                break;
            case "CariIsim":
                if (customerNameDescending == false && customerNameAscending == false)
                {
                    customerNameAscending = true;
                    customerNameDescending = false;
                    CustomerOrders = CustomerOrders.OrderBy(o => o.CariIsim);
                }
                else if (customerNameAscending == true)
                {
                    customerNameAscending = false;
                    customerNameDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.CariIsim);
                }
                else if (customerNameDescending == true)
                {
                    customerNameAscending = false;
                    customerNameDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
                }

                customerOrderSortAscending = false;
                customerOrderSortDescending = false;
                customerOrderLineAscending = false;
                customerOrderLineDescending = false;
                productCodeAscending = false;
                productCodeDescending = false;
                productNameAscending = false;
                productNameDescending = false;
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                return;
            case "StokKodu":
                if (productCodeDescending == false && productCodeAscending == false)
                {
                    productCodeAscending = true;
                    productCodeDescending = false;
                    CustomerOrders = CustomerOrders.OrderBy(o => o.StokKodu);
                }
                else if (productCodeAscending == true)
                {
                    productCodeAscending = false;
                    productCodeDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.StokKodu);
                }
                else if (productCodeDescending == true)
                {
                    productCodeAscending = false;
                    productCodeDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
                }

                customerOrderSortAscending = false;
                customerOrderSortDescending = false;
                customerOrderLineAscending = false;
                customerOrderLineDescending = false;
                customerNameAscending = false;
                customerNameDescending = false;
                productNameAscending = false;
                productNameDescending = false;
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                break;
            case "StokAdi":
                if (productNameDescending == false && productNameAscending == false)
                {
                    productNameAscending = true;
                    productNameDescending = false;
                    CustomerOrders = CustomerOrders.OrderBy(o => o.StokAdi);
                }
                else if (productNameAscending == true)
                {
                    productNameAscending = false;
                    productNameDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.StokAdi);
                }
                else if (productNameDescending == true)
                {
                    productNameAscending = false;
                    productNameDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
                }

                customerOrderSortAscending = false;
                customerOrderSortDescending = false;
                customerOrderLineAscending = false;
                customerOrderLineDescending = false;
                customerNameAscending = false;
                customerNameDescending = false;
                productCodeAscending = false;
                productCodeDescending = false;
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                break;
            case "Sube":
                if (branchDescending == false && branchAscending == false)
                {
                    branchAscending = true;
                    branchDescending = false;
                    CustomerOrders = CustomerOrders.OrderBy(o => o.Sube);
                }
                else if (branchAscending == true)
                {
                    branchAscending = false;
                    branchDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.Sube);
                }
                else if (branchDescending == true)
                {
                    branchAscending = false;
                    branchDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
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
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                break;
            case "Kullanici":
                if (representativeDescending == false && representativeAscending == false)
                {
                    representativeAscending = true;
                    representativeDescending = false;
                    CustomerOrders = CustomerOrders.OrderBy(o => o.Kullanici);
                }
                else if (representativeAscending == true)
                {
                    representativeAscending = false;
                    representativeDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.Kullanici);
                }
                else if (representativeDescending == true)
                {
                    representativeAscending = false;
                    representativeDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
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
                branchAscending = false;
                branchDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                break;
            case "IsProduced":
                if (isProducedDescending == false && isProducedAscending == false)
                {
                    isProducedAscending = true;
                    isProducedDescending = false;
                    // Sorts by the raw IsProduced value rather than by the produced or not-ready
                    // text shown in the cell.
                    CustomerOrders = CustomerOrders.OrderBy(o => o.IsProduced);
                }
                else if (isProducedAscending == true)
                {
                    isProducedAscending = false;
                    isProducedDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.IsProduced);
                }
                else if (isProducedDescending == true)
                {
                    isProducedAscending = false;
                    isProducedDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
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
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                break;
            case "Miktar":
                if (quantityDescending == false && quantityAscending == false)
                {
                    quantityAscending = true;
                    quantityDescending = false;
                    // Quantity columns sort numerically on the raw values, not on the two-decimal
                    // text shown in the cells.
                    CustomerOrders = CustomerOrders.OrderBy(o => o.Miktar);
                }
                else if (quantityAscending == true)
                {
                    quantityAscending = false;
                    quantityDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.Miktar);
                }
                else if (quantityDescending == true)
                {
                    quantityAscending = false;
                    quantityDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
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
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                break;
            case "UrunPaketAdedi":
                if (packageQuantityDescending == false && packageQuantityAscending == false)
                {
                    packageQuantityAscending = true;
                    packageQuantityDescending = false;
                    // Sorts by the current UrunPaketAdedi of each row, including counts edited but
                    // not yet saved, since the input writes into the row object as the user types.
                    CustomerOrders = CustomerOrders.OrderBy(o => o.UrunPaketAdedi);
                }
                else if (packageQuantityAscending == true)
                {
                    packageQuantityAscending = false;
                    packageQuantityDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.UrunPaketAdedi);
                }
                else if (packageQuantityDescending == true)
                {
                    packageQuantityAscending = false;
                    packageQuantityDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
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
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                break;
            case "SevkMiktar":
                if (shippingQuantityDescending == false && shippingQuantityAscending == false)
                {
                    shippingQuantityAscending = true;
                    shippingQuantityDescending = false;
                    CustomerOrders = CustomerOrders.OrderBy(o => o.SevkMiktar);
                }
                else if (shippingQuantityAscending == true)
                {
                    shippingQuantityAscending = false;
                    shippingQuantityDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.SevkMiktar);
                }
                else if (shippingQuantityDescending == true)
                {
                    shippingQuantityAscending = false;
                    shippingQuantityDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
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
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                loadedQuantityAscending = false;
                loadedQuantityDescending = false;
                break;
            case "YuklenenMiktar":
                if (loadedQuantityDescending == false && loadedQuantityAscending == false)
                {
                    loadedQuantityAscending = true;
                    loadedQuantityDescending = false;
                    CustomerOrders = CustomerOrders.OrderBy(o => o.YuklenenMiktar);
                }
                else if (loadedQuantityAscending == true)
                {
                    loadedQuantityAscending = false;
                    loadedQuantityDescending = true;
                    CustomerOrders = CustomerOrders.OrderByDescending(o => o.YuklenenMiktar);
                }
                else if (loadedQuantityDescending == true)
                {
                    loadedQuantityAscending = false;
                    loadedQuantityDescending = false;
                    CustomerOrders = CustomerOrders = CustomerOrders.OrderBy(o => o.SiparisNumarasi)
                        .ThenBy(o => o.SiparisSira);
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
                branchAscending = false;
                branchDescending = false;
                representativeAscending = false;
                representativeDescending = false;
                isProducedAscending = false;
                isProducedDescending = false;
                quantityAscending = false;
                quantityDescending = false;
                packageQuantityAscending = false;
                packageQuantityDescending = false;
                shippingQuantityAscending = false;
                shippingQuantityDescending = false;
                break;
        }
    }

    /// <summary>
    /// Loads what the page needs in order: claims, breadcrumb, label settings, saved column
    /// preferences, the first page of orders and the total count. Preferences and the page size of
    /// 25 are set before the first fetch, so the first query already uses that size. An exception
    /// before the order fetch leaves CustomerOrders null, so only the generic load error shows and
    /// the list is not rendered.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            // A missing claim gives an empty identifier, which is still passed to every later data
            // call.
            companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
            userId = authState.User.FindFirst("sub")?.Value
                     ?? authState.User.FindFirst("sub")?.Value ?? string.Empty;
            // Breadcrumb trail: Dashboard linking to the root, then this page with no link.
            BreadcrumbService.Set(
                new BreadcrumbService.BreadcrumbItem(Resources.Localization.Localizer.Get("Dashboard"), "/"),
                new BreadcrumbService.BreadcrumbItem(Resources.Localization.Localizer.Get("Print Label"), null)
            );
            // Label settings are fetched once per page load; later changes are seen only when the
            // page is initialized again.
            labelSettings = await SettingsData.GetLabelSettingsAsync(companyId);
            var prefs =
                await SettingsData.GetColumnPreferencesAsync(companyId, userId, "print-label");
            ApplyColumnPreferences(prefs);
            pagination.PageSize = 25;
            // No filter has been applied yet, so all filter values are still their initial empty
            // strings, and CurrentPage keeps its PaginationModel default.
            CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
                siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
                stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
            // A null order result counts as a load failure. The error is shown and the count query
            // is skipped, so TotalItems keeps its default.
            if (CustomerOrders == null) { NotificationService.ShowError(Resources.Localization.Localizer.Get("An error occurred while loading the page.")); return; }
            pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
                siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue,
                temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        }
        catch (Exception ex)
        {
            NotificationService.ShowError(Resources.Localization.Localizer.Get("An error occurred while loading the page."));
        }
    }

    /// <summary>
    /// After the first render only, asks the browser to run the syncTableScroll JavaScript
    /// function; later renders do not call it again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
            await JS.InvokeVoidAsync("syncTableScroll");
    }

    /// <summary>
    /// Called from the input's onchange after the binder has already written the new number. The
    /// flag drives the Update and Apply Changes buttons and the selection made in
    /// UpdateAllClickedAsync.
    /// </summary>
    private void PackageAmountChanged(CustomerOrder item)
    {
        item.PackageAmountChanged = true;
    }

    /// <summary>
    /// Saves one row's package count. A zero or negative count is rejected before any call. On
    /// success the row's flag is cleared, which removes its Update button and, when no other row is
    /// edited, the header's Apply Changes button. On failure the flag stays set so the user can
    /// retry, and SaveResultMessage.Describe builds the message from the result and a fallback
    /// text. Exceptions show a generic localized error.
    /// </summary>
    private async Task UpdatePackageAmountAsync(CustomerOrder item)
    {
        try
        {
            if (item.UrunPaketAdedi <= 0) { NotificationService.ShowError(Resources.Localization.Localizer.Get("Please enter a valid amount.")); return; }
            var result = await OrderData.UpdatePackageAmountAsync(item.SiparisNumarasi, item.SiparisSira, item.UrunPaketAdedi);
            if (result.Ok) { item.PackageAmountChanged = false; }
            else NotificationService.ShowError(SaveResultMessage.Describe(result, "Price didn't change. Please try again."));
        }
        catch (Exception ex)
        {
            NotificationService.ShowError(Resources.Localization.Localizer.Get("An error occurred while changing the price."));
        }
    }

    /// <summary>
    /// Builds a label PDF for one order line. The isPrintingLabel guard and StateHasChanged before
    /// the first await disable every print button and show the spinner at once. The finally block
    /// clears the flag on every path, including the early returns for invalid input. Steps:
    /// validate, load an optional product photo, convert the guide path for the QR, generate one
    /// barcode per unit and package, then pass everything to PDFService and show the returned data
    /// URL.
    /// </summary>
    private async Task PrintPackageAsync(CustomerOrder order)
    {
        if (isPrintingLabel) return;
        isPrintingLabel = true;
        StateHasChanged();
        try
        {
            // A label needs at least one package; with zero the inner barcode loop would not run
            // at all.
            if (order.UrunPaketAdedi <= 0) { NotificationService.ShowError(Resources.Localization.Localizer.Get("Package amount must greater than zero.")); return; }

            // When Miktar is fractional, Miktar2 supplies the whole unit count, so it must be
            // non-zero and whole. For example, Miktar 2.5 with Miktar2 3 passes, while Miktar2 0
            // or 3.5 is rejected. A whole Miktar skips this check.
            if (order.Miktar % 1 != 0 && (order.Miktar2 == 0 || order.Miktar2 % 1 != 0)) { NotificationService.ShowError(Resources.Localization.Localizer.Get("When quantity is fractional, Quantity2 cannot be zero or fractional.")); return; }

            // The photo is optional: no path, a null stream or any read failure leaves photoBytes
            // null, and printing goes on without it. The stream is copied into a MemoryStream so
            // the bytes outlive the stream that await using disposes.
            byte[]? photoBytes = null;
            if (!string.IsNullOrEmpty(order.ImagePath))
            {
                try
                {
                    await using var stream = await Files.OpenReadAsync(order.ImagePath);
                    if (stream != null) { using var ms = new MemoryStream(); await stream.CopyToAsync(ms); photoBytes = ms.ToArray(); }
                }
                catch (Exception ex) { }
            }
            // Replaces GuidePath on the order with the value GuideLink.ForQr builds from it, the
            // configuration and the app's base URI, before the order reaches the PDF service.
            order.GuidePath = GuideLink.ForQr(order.GuidePath, Config, NavManager.BaseUri);
            // Both maps are keyed by the barcode text. The QR map is null when the company's label
            // settings turn QR off, and that null is passed on to the PDF service.
            var barcodeArray = new Dictionary<string, byte[]>();
            var barcodeQrArray = labelSettings.ShowBarcodeQr ? new Dictionary<string, byte[]>() : null;
            // Unit count for the labels: Miktar when it is whole, otherwise Miktar2. For example,
            // Miktar 4 gives 4, and Miktar 2.5 with Miktar2 3 gives 3.
            var quantity = order.Miktar % 1 != 0 ? order.Miktar2 : order.Miktar;
            // More than four labels take the parallel branch; four or fewer take the sequential
            // one. The test truncates quantity and multiplies it by the package count: 3 units × 2
            // packages = 6 goes parallel, 2 × 2 = 4 stays sequential. Both branches loop i from 1
            // to Math.Ceiling(quantity) and j from 1 to UrunPaketAdedi, so they build the same set
            // of barcode texts.
            if ((int)quantity * order.UrunPaketAdedi > 4)
            {
                var barcodeTasks = new List<Task>();
                // Every dictionary insert made by the worker tasks happens under this lock. Image
                // generation runs outside it, so the generation of different images can overlap.
                var lockObj = new object();
                var maxI = (int)Math.Ceiling(quantity);
                for (int i = 1; i <= maxI; i++)
                {
                    // A for-loop variable is shared across iterations, so without these copies the
                    // tasks could all see the final values of i and j.
                    var captI = i;
                    for (int j = 1; j <= order.UrunPaketAdedi; j++)
                    {
                        var captJ = j;
                        barcodeTasks.Add(Task.Run(() =>
                        {
                            // Barcode text: SiparisNumarasi, SiparisSira, StokKodu,
                            // KonfigurasyonKodu, Miktar and UrunPaketAdedi, then the package index
                            // and the unit index, separated by spaces. Each (i, j) pair gives a
                            // different text, so TryAdd never drops an entry here. For example,
                            // with UrunPaketAdedi 2, the second package of the first unit ends in
                            // 2 1.
                            var bc = $"{order.SiparisNumarasi} {order.SiparisSira} {order.StokKodu} {order.KonfigurasyonKodu} {order.Miktar} {order.UrunPaketAdedi} {captJ} {captI}";
                            // The barcode and QR calls use the same arguments as the sequential
                            // branch, so both paths yield the same images for the same text.
                            var barcodeBitmap = BarcodeService.GenerateBarcodeImage(bc, 4.0, 2.5);
                            var qrBitmap = barcodeQrArray == null ? null : BarcodeService.GenerateQRCodeImage(bc, 1.75);
                            lock (lockObj)
                            {
                                barcodeArray.TryAdd(bc, barcodeBitmap);
                                if (qrBitmap != null) barcodeQrArray!.TryAdd(bc, qrBitmap);
                            }
                        }));
                    }
                }
                // Waits for every generation task; an exception in any of them is rethrown here
                // and reported by the outer catch.
                await Task.WhenAll(barcodeTasks);
            }
            else
            {
                // The sequential branch writes the current indices onto the order itself
                // (UrunMiktarSirasi and PaketSirasi) and keeps the last barcode in the page
                // fields. After the loops those order fields hold the last values when the order
                // reaches the PDF service, for example 2 and 2 for two units of two packages.
                var maxI = (int)Math.Ceiling(quantity);
                for (int i = 1; i <= maxI; i++)
                {
                    order.UrunMiktarSirasi = i;
                    for (int j = 1; j <= order.UrunPaketAdedi; j++)
                    {
                        order.PaketSirasi = j;
                        barcodeContent = $"{order.SiparisNumarasi} {order.SiparisSira} {order.StokKodu} {order.KonfigurasyonKodu} {order.Miktar} {order.UrunPaketAdedi} {order.PaketSirasi} {order.UrunMiktarSirasi}";
                        barcodeImageArray = BarcodeService.GenerateBarcodeImage(barcodeContent, 4.0, 2.5);
                        barcodeArray.TryAdd(barcodeContent, barcodeImageArray);
                        if (barcodeQrArray != null)
                            barcodeQrArray.TryAdd(barcodeContent, BarcodeService.GenerateQRCodeImage(barcodeContent, 1.75));
                    }
                }
            }

            // PDF generation runs on a thread-pool task, and its result becomes pdfDataUrl. A
            // non-empty value opens the preview overlay on the render triggered by the finally
            // block; an empty one shows an error instead. The fourth argument is always null here.
            pdfDataUrl = await Task.Run(async () => await PDFService.PrintOrderToPdf(order, barcodeArray, labelSettings, null, photoBytes, barcodeQrArray));
            if (string.IsNullOrEmpty(pdfDataUrl))
                NotificationService.ShowError(Resources.Localization.Localizer.Get("An error occurred while printing label."));
        }
        catch (Exception ex)
        {
            // Unexpected failures show the localized text followed by the exception message.
            NotificationService.ShowError($"{Resources.Localization.Localizer.Get("An error occurred while printing label.")} {ex.Message}");
        }
        finally
        {
            isPrintingLabel = false;
            StateHasChanged();
        }
    }

    // Open Filter Modal
    private void OpenFilterModal(string filterPropertyName)
    {
        // Closes every filter modal, then opens the one for the given property name. Sube opens
        // the magaza modal, Kullanici the temsilci modal, and IsProduced the dropdown modal. An
        // unknown name leaves all of them closed. The names match those passed by the header cells
        // and the card buttons.
        showSiparisNumarasiFilter = false;
        showSiparisSiraFilter = false;
        showCariIsimFilter = false;
        showStokKoduFilter = false;
        showStokAdiFilter = false;
        showTemsilciFilter = false;
        showMagazaFilter = false;
        showUretildiMiFilter = false;

        switch (filterPropertyName)
        {
            case "SiparisNumarasi":
                showSiparisNumarasiFilter = true;
                break;
            case "SiparisSira":
                showSiparisSiraFilter = true;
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
            case "Sube":
                showMagazaFilter = true;
                break;
            case "Kullanici":
                showTemsilciFilter = true;
                break;
            case "IsProduced":
                showUretildiMiFilter = true;
                break;
            default:
                showSiparisNumarasiFilter = false;
                showCariIsimFilter = false;
                showStokKoduFilter = false;
                showStokAdiFilter = false;
                showTemsilciFilter = false;
                showMagazaFilter = false;
                showUretildiMiFilter = false;
                break;
        }
    }

    private void ToggleVisibility(string filterPropertyName, bool visibility)
    {
        // Maps a column's property name to its visibility flag, using the same names as the sort
        // and filter switches; an unknown name changes nothing.
        switch (filterPropertyName)
        {
            case "SiparisNumarasi":
                ShowCustomerOrderNumber = visibility;
                break;
            case "SiparisSira":
                ShowOrderLineNumber = visibility;
                break;
            case "CariIsim":
                ShowCustomerName = visibility;
                break;
            case "StokKodu":
                ShowProductCode = visibility;
                break;
            case "StokAdi":
                ShowProductName = visibility;
                break;
            case "Sube":
                ShowBranch = visibility;
                break;
            case "Kullanici":
                ShowRepresentative = visibility;
                break;
            case "IsProduced":
                ShowIsProduced = visibility;
                break;
            case "Miktar":
                ShowQuantity = visibility;
                break;
            case "UrunPaketAdedi":
                ShowPackageQuantity = visibility;
                break;
            case "SevkMiktar":
                ShowShippingQuantity = visibility;
                break;
            case "YuklenenMiktar":
                ShowLoadedQuantity = visibility;
                break;
        }
    }

    /// <summary>
    /// Every Apply method follows the same order: store the new value, go back to page 1, fetch
    /// that page with all eight filter values, then recount with the same values so the pager
    /// matches the filtered set. Resetting the page first keeps the request from asking for a page
    /// beyond a smaller filtered total, such as page 4 when only 30 rows remain at 25 per page.
    /// </summary>
    private async Task ApplySiparisNumarasiFilter(string value)
    {
        siparisNumarasiFilterValue = value;
        pagination.CurrentPage = 1;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
            siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue,
            magazaFilterValue, uretildiMiValue);
    }

    /// <summary>
    /// Order line filter; its modal is opened only from the Order Line Number header button, since
    /// the card layout has no button for it.
    /// </summary>
    private async Task ApplySiparisSiraFilter(string value)
    {
        siparisSiraFilterValue = value;
        pagination.CurrentPage = 1;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
            siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue,
            magazaFilterValue, uretildiMiValue);
    }

    /// <summary>
    /// Customer name filter, opened from both the table header and the card layout.
    /// </summary>
    private async Task ApplyCariIsimFilter(string value)
    {
        cariIsimFilterValue = value;
        pagination.CurrentPage = 1;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
            siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue,
            magazaFilterValue, uretildiMiValue);
    }

    /// <summary>
    /// Product code filter; the stored value is sent alongside the seven others on this and every
    /// later reload.
    /// </summary>
    private async Task ApplyStokKoduFilter(string value)
    {
        stokKoduFilterValue = value;
        pagination.CurrentPage = 1;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
            siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue,
            magazaFilterValue, uretildiMiValue);
    }

    /// <summary>
    /// Product name filter, following the same store, reset, fetch and recount order.
    /// </summary>
    private async Task ApplyStokAdiFilter(string value)
    {
        stokAdiFilterValue = value;
        pagination.CurrentPage = 1;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
            siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue,
            magazaFilterValue, uretildiMiValue);
    }

    /// <summary>
    /// Stores the value entered in the modal opened for the Kullanici column.
    /// </summary>
    private async Task ApplyTemsilciFilter(string value)
    {
        temsilciFilterValue = value;
        pagination.CurrentPage = 1;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
            siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue,
            magazaFilterValue, uretildiMiValue);
    }

    /// <summary>
    /// Stores the value entered in the modal opened for the Sube column.
    /// </summary>
    private async Task ApplyMagazaFilter(string value)
    {
        magazaFilterValue = value;
        pagination.CurrentPage = 1;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
            siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue,
            magazaFilterValue, uretildiMiValue);
    }

    /// <summary>
    /// Called by the three dropdown handlers, which have already stored the value and reset the
    /// page; setting them again here gives the same result.
    /// </summary>
    private async Task ApplyUretildimiFilter(string value)
    {
        uretildiMiValue = value;
        pagination.CurrentPage = 1;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
            siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue,
            magazaFilterValue, uretildiMiValue);
    }

    /// <summary>
    /// Resets all eight filter values, closes the text-filter modals, returns to page 1 and reloads
    /// both the list and the total, so the pager reflects the unfiltered count.
    /// </summary>
    private async Task ClearFilterClickedAsync()
    {
        siparisNumarasiFilterValue = string.Empty;
        siparisSiraFilterValue = string.Empty;
        cariIsimFilterValue = string.Empty;
        stokKoduFilterValue = string.Empty;
        stokAdiFilterValue = string.Empty;
        magazaFilterValue = string.Empty;
        temsilciFilterValue = string.Empty;
        uretildiMiValue = string.Empty;

        showSiparisNumarasiFilter = false;
        showCariIsimFilter = false;
        showStokKoduFilter = false;
        showStokAdiFilter = false;
        showMagazaFilter = false;
        showTemsilciFilter = false;

        pagination.CurrentPage = 1;

        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        pagination.TotalItems = await OrderData.GetTotalCustomersCountAsync(companyId, siparisNumarasiFilterValue,
            siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue,
            magazaFilterValue, uretildiMiValue);
    }

    /// <summary>
    /// Hides the PDF overlay by clearing the data URL, and drops the barcode fields left by the
    /// sequential print loop.
    /// </summary>
    private void ClosePrintModal()
    {
        pdfDataUrl = null;
        barcodeImageArray = null!;
        barcodeContent = null!;
    }

    /// <summary>
    /// Opened by the header's Apply Changes button; the save itself happens only after Yes in the
    /// dialog.
    /// </summary>
    private void ShowUpdateConfirmation()
    {
        updateContinuePopup = true;
    }

    /// <summary>
    /// The dialog is hidden before the save starts, so it is gone while the request runs and also
    /// if it fails.
    /// </summary>
    private async Task UpdateConfirmationYes()
    {
        updateContinuePopup = false;
        await UpdateAllClickedAsync();
    }

    private void UpdateConfirmationNo()
    {
        updateContinuePopup = false;
    }

    /// <summary>
    /// Saves every edited row of the loaded page in one call, and stops with an error when no row
    /// is flagged. UpdateAllPackageAmountsAsync returns a success count. Any count above zero shows
    /// success and replaces CustomerOrders with a fresh fetch of the current page. Zero keeps the
    /// rows and their flags as they are. Only rows on the loaded page can be included, because
    /// CustomerOrders holds one page.
    /// </summary>
    private async Task UpdateAllClickedAsync()
    {
        try
        {
            if (!CustomerOrders.Any(x => x.PackageAmountChanged))
            {
                NotificationService.ShowError(Resources.Localization.Localizer.Get("Package amount to be updated couldn't be found."));
                return;
            }

            var updatedItems = CustomerOrders.Where(x => x.PackageAmountChanged).ToList();
            var successCount = await OrderData.UpdateAllPackageAmountsAsync(updatedItems);

            if (successCount > 0)
            {
                NotificationService.ShowSuccess(Resources.Localization.Localizer.Get("Package quantities are updated."));
                CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize, siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue, stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
            }
            else
            {
                NotificationService.ShowError(Resources.Localization.Localizer.Get("An error occurred while updating package quantities."));
            }
        }
        catch (Exception ex)
        {
            NotificationService.ShowError(Resources.Localization.Localizer.Get("An error occurred while updating package quantities."));
        }
    }

    /// <summary>
    /// Loads the requested page with the current filters, waits 100 ms and then forces a re-render.
    /// TotalItems is not refetched, since the filters have not changed.
    /// </summary>
    private async Task OnPageChanged(int page)
    {
        pagination.CurrentPage = page;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        await Task.Delay(100);
        StateHasChanged();
    }

    /// <summary>
    /// A new page size restarts at page 1 because the old page number may not exist under the new
    /// size. Page 10 at size 25 covers rows 226–250, but page 10 at size 100 would start at row
    /// 901, past a 250-row total.
    /// </summary>
    private async Task OnPageSizeChanged(int pageSize)
    {
        pagination.CurrentPage = 1;
        pagination.PageSize = pageSize;
        CustomerOrders = await OrderData.GetCustomersAsync(companyId, pagination.CurrentPage, pagination.PageSize,
            siparisNumarasiFilterValue, siparisSiraFilterValue, cariIsimFilterValue, stokKoduFilterValue,
            stokAdiFilterValue, temsilciFilterValue, magazaFilterValue, uretildiMiValue);
        await Task.Delay(100);
        StateHasChanged();
    }

    /// <summary>
    /// Flips the entry list in the production-state modal between shown and hidden.
    /// </summary>
    private void ToggleDropdown()
    {
        isDropdownVisible = !isDropdownVisible;
    }

    /// <summary>
    /// Filters to produced rows: stores Uretildi, closes the modal and reloads page 1 through
    /// ApplyUretildimiFilter.
    /// </summary>
    private async Task UretildiSelected()
    {
        uretildiMiValue = "Uretildi";
        showUretildiMiFilter = false;
        pagination.CurrentPage = 1;
        await ApplyUretildimiFilter(uretildiMiValue);
    }

    /// <summary>
    /// Same flow with Tamamlanmadi, the value behind the Not Ready entry.
    /// </summary>
    private async Task TamamlanmadiSelected()
    {
        uretildiMiValue = "Tamamlanmadi";
        showUretildiMiFilter = false;
        pagination.CurrentPage = 1;
        await ApplyUretildimiFilter(uretildiMiValue);
    }

    /// <summary>
    /// The No Filter entry: clears the production-state value and reloads the list without it.
    /// </summary>
    private async Task IptalSelected()
    {
        uretildiMiValue = string.Empty;
        showUretildiMiFilter = false;
        pagination.CurrentPage = 1;
        await ApplyUretildimiFilter(uretildiMiValue);
    }

    /// <summary>
    /// Closes the production-state modal without applying anything and collapses its list, leaving
    /// uretildiMiValue unchanged.
    /// </summary>
    private void CloseModal()
    {
        showUretildiMiFilter = false;
        isDropdownVisible = false;
    }
}
