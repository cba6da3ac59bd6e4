/*
 * Shows the signed-in user's company carriers as a grid or as flip cards, with column filters,
 * sorting, paging, Excel export, and add, edit and delete through a modal. On initialisation it
 * reads the company and user claims, sets the breadcrumb trail and fetches every carrier for that
 * company once into allRecords. ApplyFilters turns allRecords, colFilters and the sort fields into
 * filteredRecords and returns to page 1, and PagedRecords slices that list on each render. The
 * filter modal and the edit modal each keep their state in fields on this page, and a successful
 * save or delete reloads the whole list from CarrierData.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using System.Data;
using System.Security.Claims;

namespace EvtaVex.Shared.Pages
{
    [Authorize]
    [Route("/carriers")]
    public class Carriers : ComponentBase
    {
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private ICarrierData CarrierData { get; set; } = default!;
        [Inject] private IExportPolicy ExportPolicy { get; set; } = default!;
        [Inject] private IExcelService ExcelService { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;

        /// <summary>
        /// Holds the full list as fetched and is never narrowed in place. Every filter or sort
        /// change has to go through ApplyFilters to refresh filteredRecords, which is what the
        /// grid, the pager and the export read.
        /// </summary>
        private List<EvtaVex.Shared.Model.Carrier> allRecords = new();
        private List<EvtaVex.Shared.Model.Carrier> filteredRecords = new();
        /// <summary>
        /// Keys are column names that must match the cases in ApplyFilters and the col values
        /// passed to RenderColHeader. Keys that match no case are ignored by the filter.
        /// </summary>
        private readonly Dictionary<string, string> colFilters = new();
        private string sortCol = string.Empty;
        private bool sortAsc = true;
        /// <summary>
        /// One-based, so page 1 covers items 0 to pageSize-1.
        /// </summary>
        private int currentPage = 1;
        private int pageSize = 20;

        /// <summary>
        /// These fields are passed to ColFilterModal as parameters. filterModalCol is null when no
        /// column's filter is being edited.
        /// </summary>
        private string filterModalLabel = string.Empty;
        private string filterModalFieldType = "string";
        private string filterModalValue = string.Empty;
        private string filterModalDateOp = "=";

        /// <summary>
        /// Recomputed on every render. For example, page 3 at size 20 skips 40 and takes up to 20,
        /// so it shows items 41 to 60. A page beyond the end gives an empty list.
        /// </summary>
        private List<EvtaVex.Shared.Model.Carrier> PagedRecords =>
            filteredRecords.Skip((currentPage - 1) * pageSize).Take(pageSize).ToList();

        /// <summary>
        /// Starts true, so the first render shows the loading state before OnInitializedAsync has
        /// fetched anything.
        /// </summary>
        private bool isLoading = true;
        private string? filterModalCol;
        private bool isSaving;
        private bool isExporting;
        private bool showModal, isNew;
        /// <summary>
        /// A detached copy that the modal inputs write into, so the grid rows stay unchanged until
        /// a save succeeds and the list reloads.
        /// </summary>
        private EvtaVex.Shared.Model.Carrier editItem = new();
        /// <summary>
        /// Filled from claims in OnInitializedAsync and left empty when a claim is absent.
        /// companyId scopes the fetch and is stamped on new carriers.
        /// </summary>
        private string companyId = string.Empty;
        private string userId = string.Empty;

        /// <summary>
        /// Sequence numbers are fixed literals and must stay unique and stable for each position.
        /// The helper methods claim a range starting at the seq they are given: eight numbers for
        /// RenderColHeader and RenderFlipField, eleven for RenderTextField. That is why their call
        /// sites are spaced apart, such as 33, 42, 51 and 211, 225, 238.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, Localizer.Get("Carrier"))));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container-fluid");
            builder.OpenComponent<RecordListView<EvtaVex.Shared.Model.Carrier>>(6);
            // Items receives only the current page slice, while TotalItems receives the full
            // filtered count so the pager can work out the number of pages. ColSpan 6 covers the
            // five data columns plus the action column.
            builder.AddComponentParameter(7, "Items", (IReadOnlyList<EvtaVex.Shared.Model.Carrier>)PagedRecords);
            builder.AddComponentParameter(8, "IsLoading", isLoading);
            builder.AddComponentParameter(9, "ColSpan", 6);
            builder.AddComponentParameter(10, "TotalItems", filteredRecords.Count);
            builder.AddComponentParameter(11, "PageSize", pageSize);
            builder.AddComponentParameter(12, "CurrentPage", currentPage);
            // These handlers only assign fields. The rerender that follows an EventCallback
            // re-slices PagedRecords.
            builder.AddComponentParameter(13, "OnPageChanged", EventCallback.Factory.Create<int>(this, HandlePageChanged));
            builder.AddComponentParameter(14, "OnPageSizeChanged", EventCallback.Factory.Create<int>(this, HandlePageSizeChanged));
            builder.AddComponentParameter(15, "Toolbar", (RenderFragment)(b =>
            {
                b.OpenElement(16, "button");
                b.AddAttribute(17, "class", "btn btn-outline-secondary btn-sm");
                b.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFiltersAsync));
                b.AddContent(19, Localizer.Get("Clear Filters"));
                b.CloseElement();
                b.AddMarkupContent(20, " ");
                b.OpenElement(21, "button");
                b.AddAttribute(22, "class", "btn btn-outline-success btn-sm");
                b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcelAsync));
                // Bound to isExporting, so the button stays disabled and shows a spinner while an
                // export is running.
                b.AddAttribute(24, "disabled", isExporting);
                if (isExporting)
                    b.AddMarkupContent(25, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                b.AddContent(26, Localizer.Get("Export to Excel"));
                b.CloseElement();
            }));
            builder.AddComponentParameter(27, "PrimaryAction", (RenderFragment)(b =>
            {
                b.OpenElement(28, "button");
                b.AddAttribute(29, "class", "btn btn-success btn-sm");
                b.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNew));
                b.AddContent(31, Localizer.Get("Add New"));
                b.CloseElement();
            }));
            builder.AddComponentParameter(32, "TableHead", (RenderFragment)(b =>
            {
                // The column keys passed here are the same strings ApplyFilters switches on for
                // filtering and sorting. Renaming one on only one side silently disables that
                // column.
                RenderColHeader(b, 33, "CarrierCode", Localizer.Get("Carrier Code"));
                RenderColHeader(b, 42, "CarrierName", Localizer.Get("Carrier Name"));
                RenderColHeader(b, 51, "VehiclePlate", Localizer.Get("Vehicle Plate"));
                RenderColHeader(b, 60, "DriverName", Localizer.Get("Driver Name"));
                RenderColHeader(b, 69, "Phone", Localizer.Get("Phone"));
                // An empty header cell above the per-row Update and Delete buttons.
                b.AddMarkupContent(77, "<th style=\"width:100px\"></th>");
            }));
            // Built once per record. Each row's button lambdas capture that row's own carrier c.
            builder.AddComponentParameter(78, "TableRow", (RenderFragment<EvtaVex.Shared.Model.Carrier>)(c => b =>
            {
                b.OpenElement(79, "tr");
                b.OpenElement(80, "td");
                b.AddContent(81, c.CarrierCode);
                b.CloseElement();
                b.OpenElement(83, "td");
                b.AddContent(84, c.CarrierName);
                b.CloseElement();
                b.OpenElement(86, "td");
                b.AddContent(87, c.VehiclePlate);
                b.CloseElement();
                b.OpenElement(89, "td");
                b.AddContent(90, c.DriverName);
                b.CloseElement();
                b.OpenElement(92, "td");
                b.AddContent(93, c.Phone);
                b.CloseElement();
                b.OpenElement(95, "td");
                b.OpenElement(96, "button");
                b.AddAttribute(97, "class", "btn btn-outline-primary btn-sm py-0 px-1 me-1");
                // Captures the row's carrier, so Update opens the modal on a copy of exactly this
                // record.
                b.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditCarrier(c)));
                b.AddContent(99, Localizer.Get("Update"));
                b.CloseElement();
                b.AddMarkupContent(100, " ");
                b.OpenElement(101, "button");
                b.AddAttribute(102, "class", "btn btn-outline-danger btn-sm py-0 px-1");
                b.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCarrierAsync(c)));
                b.AddContent(104, Localizer.Get("Delete"));
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }));
            // Renders the same record as a FlipCard. The front shows the name, plate, driver and
            // phone, and the back shows the code and name. Its Update and Delete actions call the
            // same handlers as the table row.
            builder.AddComponentParameter(105, "Card", (RenderFragment<EvtaVex.Shared.Model.Carrier>)(c => b =>
            {
                b.OpenComponent<FlipCard>(106);
                b.AddComponentParameter(107, "Title", c.CarrierCode);
                b.AddComponentParameter(108, "Accent", "#FF497C");
                b.AddComponentParameter(109, "Front", (RenderFragment)(f =>
                {
                    f.OpenElement(110, "div");
                    f.AddAttribute(111, "class", "flip-card-name");
                    f.AddContent(112, c.CarrierName);
                    f.CloseElement();
                    RenderFlipField(f, 114, Localizer.Get("Vehicle Plate"), c.VehiclePlate);
                    RenderFlipField(f, 124, Localizer.Get("Driver Name"), c.DriverName);
                    RenderFlipField(f, 134, Localizer.Get("Phone"), c.Phone);
                }));
                b.AddComponentParameter(143, "Back", (RenderFragment)(f =>
                {
                    RenderFlipField(f, 144, Localizer.Get("Carrier Code"), c.CarrierCode);
                    RenderFlipField(f, 154, Localizer.Get("Carrier Name"), c.CarrierName);
                }));
                b.AddComponentParameter(163, "Actions", (RenderFragment)(a =>
                {
                    a.OpenComponent<WriteButton>(164);
                    a.AddComponentParameter(165, "Class", "btn btn-outline-primary btn-sm");
                    a.AddComponentParameter(166, "OnClick", EventCallback.Factory.Create(this, () => EditCarrier(c)));
                    a.AddComponentParameter(167, "ChildContent", (RenderFragment)(t => t.AddContent(168, Localizer.Get("Update"))));
                    a.CloseComponent();
                    a.AddMarkupContent(169, " ");
                    a.OpenComponent<WriteButton>(170);
                    a.AddComponentParameter(171, "Class", "btn btn-outline-danger btn-sm");
                    a.AddComponentParameter(172, "OnClick", EventCallback.Factory.Create(this, () => DeleteCarrierAsync(c)));
                    a.AddComponentParameter(173, "ChildContent", (RenderFragment)(t => t.AddContent(174, Localizer.Get("Delete"))));
                    a.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Rendered on every pass and given filterModalCol as FilterCol. Edits inside the modal
            // flow back into the page fields through FilterValueChanged and DateOpChanged, and
            // apply or clear then go through ApplyFilterModal or ClearFilterModal.
            builder.OpenComponent<ColFilterModal>(176);
            builder.AddComponentParameter(177, "FilterCol", filterModalCol);
            builder.AddComponentParameter(178, "Label", filterModalLabel);
            builder.AddComponentParameter(179, "FieldType", filterModalFieldType);
            builder.AddComponentParameter(180, "FilterValue", filterModalValue);
            builder.AddComponentParameter(181, "DateOp", filterModalDateOp);
            builder.AddComponentParameter(182, "FilterValueChanged", EventCallback.Factory.Create<string>(this, v => filterModalValue = v));
            builder.AddComponentParameter(183, "DateOpChanged", EventCallback.Factory.Create<string>(this, op => filterModalDateOp = op));
            builder.AddComponentParameter(184, "FilterApplied", EventCallback.Factory.Create(this, ApplyFilterModal));
            builder.AddComponentParameter(185, "FilterCleared", EventCallback.Factory.Create(this, ClearFilterModal));
            builder.AddComponentParameter(186, "Closed", EventCallback.Factory.Create(this, CloseFilterModal));
            builder.CloseComponent();

            // The edit modal exists in the tree only while showModal is true. The inline style
            // draws a semi-transparent backdrop behind it.
            if (showModal)
            {
                builder.OpenElement(187, "div");
                builder.AddAttribute(188, "class", "modal d-block");
                builder.AddAttribute(189, "tabindex", "-1");
                builder.AddAttribute(190, "style", "background:rgba(0,0,0,0.4)");
                builder.OpenElement(191, "div");
                builder.AddAttribute(192, "class", "modal-dialog modal-lg");
                builder.OpenElement(193, "div");
                builder.AddAttribute(194, "class", "modal-content");

                builder.OpenElement(195, "div");
                builder.AddAttribute(196, "class", "modal-header py-2");
                builder.OpenElement(197, "h6");
                builder.AddAttribute(198, "class", "modal-title");
                // isNew selects the title, so the same markup serves both create and edit.
                builder.AddContent(199, isNew ? Localizer.Get("Add") : Localizer.Get("Update"));
                builder.AddMarkupContent(200, " – ");
                builder.AddContent(201, Localizer.Get("Carrier"));
                builder.CloseElement();
                builder.OpenElement(203, "button");
                builder.AddAttribute(204, "class", "btn-close");
                builder.AddAttribute(205, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(207, "div");
                builder.AddAttribute(208, "class", "modal-body");
                builder.OpenElement(209, "div");
                builder.AddAttribute(210, "class", "row g-2");
                // The code is read-only when editing, because DeleteCarrierAsync identifies a
                // record by its code and company. The required flag only adds an asterisk; the
                // real check is in SaveAsync.
                RenderTextField(builder, 211, "col-12 col-sm-6 col-md-3", Localizer.Get("Carrier Code"), true, editItem.CarrierCode, v => editItem.CarrierCode = v, !isNew);
                RenderTextField(builder, 225, "col-12 col-sm-6 col-md-5", Localizer.Get("Carrier Name"), true, editItem.CarrierName, v => editItem.CarrierName = v);
                RenderTextField(builder, 238, "col-12 col-sm-6 col-md-4", Localizer.Get("Tax Number"), false, editItem.TaxNumber, v => editItem.TaxNumber = v);
                RenderTextField(builder, 249, "col-12 col-sm-6 col-md-3", Localizer.Get("Vehicle Plate"), false, editItem.VehiclePlate, v => editItem.VehiclePlate = v);
                RenderTextField(builder, 260, "col-12 col-sm-6 col-md-5", Localizer.Get("Driver Name"), false, editItem.DriverName, v => editItem.DriverName = v);
                RenderTextField(builder, 271, "col-12 col-sm-6 col-md-4", Localizer.Get("Driver National ID"), false, editItem.DriverNationalId, v => editItem.DriverNationalId = v);
                RenderTextField(builder, 282, "col-12 col-sm-6 col-md-4", Localizer.Get("Phone"), false, editItem.Phone, v => editItem.Phone = v);
                RenderTextField(builder, 293, "col-12 col-md-8", Localizer.Get("Notes"), false, editItem.Notes, v => editItem.Notes = v);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(304, "div");
                builder.AddAttribute(305, "class", "modal-footer py-2");
                builder.OpenElement(306, "button");
                builder.AddAttribute(307, "class", "btn btn-secondary btn-sm");
                builder.AddAttribute(308, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                builder.AddContent(309, Localizer.Get("Cancel"));
                builder.CloseElement();
                builder.AddMarkupContent(310, " ");
                builder.OpenElement(311, "button");
                builder.AddAttribute(312, "class", "btn btn-primary btn-sm");
                builder.AddAttribute(313, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                // Disables Save while a save is in flight so the record cannot be submitted twice.
                builder.AddAttribute(314, "disabled", isSaving);
                if (isSaving)
                    builder.AddMarkupContent(315, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                builder.AddContent(316, Localizer.Get("Save"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Uses sequence numbers seq through seq+7. It passes the current sort state so the header
        /// can show which column is sorted and in which direction. Every column opens the filter
        /// modal with the "string" field type.
        /// </summary>
        private void RenderColHeader(RenderTreeBuilder b, int seq, string col, string label)
        {
            b.OpenComponent<ColHeader>(seq);
            b.AddComponentParameter(seq + 1, "ColName", col);
            b.AddComponentParameter(seq + 2, "Label", label);
            b.AddComponentParameter(seq + 3, "SortCol", sortCol);
            b.AddComponentParameter(seq + 4, "SortAsc", sortAsc);
            b.AddComponentParameter(seq + 5, "FilterValue", GetF(col));
            b.AddComponentParameter(seq + 6, "SortClicked", EventCallback.Factory.Create(this, () => SetSort(col)));
            b.AddComponentParameter(seq + 7, "FilterToggled", EventCallback.Factory.Create(this, () => OpenFilterModal(col, "string", label)));
            b.CloseComponent();
        }

        /// <summary>
        /// Static, and uses sequence numbers seq through seq+7. A null value leaves the value span
        /// empty.
        /// </summary>
        private static void RenderFlipField(RenderTreeBuilder b, int seq, string label, string? value)
        {
            b.OpenElement(seq, "div");
            b.AddAttribute(seq + 1, "class", "flip-field");
            b.OpenElement(seq + 2, "span");
            b.AddAttribute(seq + 3, "class", "flip-field-label");
            b.AddContent(seq + 4, label);
            b.CloseElement();
            b.OpenElement(seq + 5, "span");
            b.AddAttribute(seq + 6, "class", "flip-field-value");
            b.AddContent(seq + 7, value);
            b.CloseElement();
            b.CloseElement();
        }

        /// <summary>
        /// Hand-written two-way binding. The value attribute shows the current text, the onchange
        /// binder passes the new text to setter, and SetUpdatesAttributeName tells the renderer
        /// that onchange updates "value" so the diff keeps the input consistent. Updates arrive on
        /// change, when the input loses focus, not on each keystroke. Uses sequence numbers seq
        /// through seq+10.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder b, int seq, string colClass, string label, bool required, string? value, Action<string?> setter, bool disabled = false)
        {
            b.OpenElement(seq, "div");
            b.AddAttribute(seq + 1, "class", colClass);
            b.OpenElement(seq + 2, "label");
            b.AddAttribute(seq + 3, "class", "form-label mb-1 small");
            b.AddContent(seq + 4, label);
            if (required)
                b.AddMarkupContent(seq + 5, " <span class=\"text-danger\">*</span>");
            b.CloseElement();
            b.OpenElement(seq + 6, "input");
            b.AddAttribute(seq + 7, "class", "form-control form-control-sm");
            b.AddAttribute(seq + 8, "disabled", disabled);
            b.AddAttribute(seq + 9, "value", BindConverter.FormatValue(value));
            b.AddAttribute(seq + 10, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
        }

        /// <summary>
        /// The claims must be read before LoadAsync, because companyId scopes the query. Missing
        /// claims become empty strings and are passed on as they are.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var user = (await AuthStateProvider.GetAuthenticationStateAsync()).User;
            companyId = user.FindFirst("company_id")?.Value ?? string.Empty;
            userId = user.FindFirst("sub")?.Value ?? string.Empty;
            BreadcrumbService.Set(
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Master Data"), null),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Carrier"), null)
            );
            await LoadAsync();
        }

        /// <summary>
        /// The early StateHasChanged makes the loading state render before the await. If the fetch
        /// throws, allRecords and filteredRecords keep their previous contents and only an error
        /// notification is shown. The finally block clears the loading flag either way.
        /// </summary>
        private async Task LoadAsync()
        {
            isLoading = true;
            StateHasChanged();
            try
            {
                allRecords = await CarrierData.GetCarriersAsync(companyId);
                ApplyFilters();
            }
            catch
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while loading the page."));
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Each non-blank filter adds a case-insensitive substring test, and the tests combine with
        /// AND; a null field counts as "". For example, {CarrierName:"ex", Phone:"555"} keeps only
        /// carriers whose name contains "ex" in any case and whose phone contains "555". Sorting
        /// then uses OrderBy's default string comparer, under which nulls come first in ascending
        /// order.
        /// </summary>
        private void ApplyFilters()
        {
            var q = allRecords.AsEnumerable();
            // Whitespace-only values are skipped here even though SetF stores them. A filter of "
            // " therefore stays in colFilters but narrows nothing.
            foreach (var kv in colFilters.Where(x => !string.IsNullOrWhiteSpace(x.Value)))
            {
                // The query is deferred, so each Where keeps its own kv, since the foreach
                // variable is fresh on each iteration, and nothing runs until ToList.
                q = kv.Key switch
                {
                    "CarrierCode" => q.Where(x => (x.CarrierCode ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "CarrierName" => q.Where(x => (x.CarrierName ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "VehiclePlate" => q.Where(x => (x.VehiclePlate ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "DriverName" => q.Where(x => (x.DriverName ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "Phone" => q.Where(x => (x.Phone ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    _ => q
                };
            }
            if (!string.IsNullOrEmpty(sortCol))
            {
                q = sortCol switch
                {
                    "CarrierCode" => sortAsc ? q.OrderBy(x => x.CarrierCode) : q.OrderByDescending(x => x.CarrierCode),
                    "CarrierName" => sortAsc ? q.OrderBy(x => x.CarrierName) : q.OrderByDescending(x => x.CarrierName),
                    "VehiclePlate" => sortAsc ? q.OrderBy(x => x.VehiclePlate) : q.OrderByDescending(x => x.VehiclePlate),
                    "DriverName" => sortAsc ? q.OrderBy(x => x.DriverName) : q.OrderByDescending(x => x.DriverName),
                    "Phone" => sortAsc ? q.OrderBy(x => x.Phone) : q.OrderByDescending(x => x.Phone),
                    _ => q
                };
            }
            // Materialises the list once, so paging and export do not rerun the filters. Resetting
            // to page 1 keeps the view from sitting on a page past the new end, for example page 4
            // after a filter leaves 30 rows at size 20.
            filteredRecords = q.ToList();
            currentPage = 1;
        }

        /// <summary>
        /// Clears filters, sort and the open filter column, then refetches from CarrierData instead
        /// of just reapplying, so the grid also picks up changes stored since the last load.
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
        /// Preloads the column's existing filter so the modal shows it. The date operator is reset
        /// to "=" each time the modal opens.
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
        /// Relies on OpenFilterModal having set filterModalCol. Closing the modal before
        /// ApplyFilters means the next render shows the grid already refiltered and back on page 1.
        /// </summary>
        private void ApplyFilterModal() { SetF(filterModalCol!, filterModalValue); filterModalCol = null; ApplyFilters(); }
        private void ClearFilterModal() { SetF(filterModalCol!, ""); filterModalCol = null; ApplyFilters(); }

        /// <summary>
        /// Empty strings remove the key, so colFilters only holds columns with a non-empty filter.
        /// </summary>
        private void SetF(string col, string val)
        {
            if (string.IsNullOrEmpty(val)) colFilters.Remove(col);
            else colFilters[col] = val;
        }
        /// <summary>
        /// Returns "" for a column with no filter, which is what the header and the modal display.
        /// </summary>
        private string GetF(string col) => colFilters.TryGetValue(col, out var v) ? v : string.Empty;

        /// <summary>
        /// Clicking the same column flips the direction, and a new column starts ascending. For
        /// example, Name gives ascending, Name again gives descending, then Phone gives ascending.
        /// </summary>
        private void SetSort(string col)
        {
            if (sortCol == col) sortAsc = !sortAsc;
            else { sortCol = col; sortAsc = true; }
            ApplyFilters();
        }

        /// <summary>
        /// Stores the page exactly as the list view reports it.
        /// </summary>
        private void HandlePageChanged(int page) => currentPage = page;
        /// <summary>
        /// Returns to page 1 because the old page may not exist at the new size. For example, page
        /// 5 at size 20 with 100 rows becomes out of range at size 50, which has only 2 pages.
        /// </summary>
        private void HandlePageSizeChanged(int size) { pageSize = size; currentPage = 1; }

        /// <summary>
        /// Exits silently when the filtered list is empty, and checks the export policy before
        /// building anything. It exports every filtered and sorted row across all pages, not just
        /// the visible one, and adds Tax Number, which the grid does not show.
        /// </summary>
        private async Task ExportToExcelAsync()
        {
            if (!filteredRecords.Any()) return;
            if (!await ExportPolicy.AuthorizeAsync(ExportScope.Carriers))
            {
                NotificationService.ShowError(Localizer.Get("You are not authorized to export this data. Ask an administrator for the export permission."));
                return;
            }
            isExporting = true;
            try
            {
                var dt = new System.Data.DataTable();
                dt.Columns.Add(Localizer.Get("Carrier Code"));
                dt.Columns.Add(Localizer.Get("Carrier Name"));
                dt.Columns.Add(Localizer.Get("Tax Number"));
                dt.Columns.Add(Localizer.Get("Vehicle Plate"));
                dt.Columns.Add(Localizer.Get("Driver Name"));
                dt.Columns.Add(Localizer.Get("Phone"));
                // The value order in each row must match the column order added above.
                foreach (var c in filteredRecords)
                    dt.Rows.Add(c.CarrierCode, c.CarrierName, c.TaxNumber, c.VehiclePlate, c.DriverName, c.Phone);
                var bytes = await ExcelService.ExportSimpleListToBytesAsync(dt, Localizer.Get("Carrier"));
                // Calls a browser function by this name with a file name made of the localized
                // title and the local date as yyyyMMdd. The export is logged only after this call
                // returns; an exception skips the log, and finally still clears isExporting.
                await JS.InvokeVoidAsync("downloadFileFromBytes", $"{Localizer.Get("Carrier")}_{DateTime.Now:yyyyMMdd}.xlsx", bytes);
                await ExportPolicy.LogAsync(ExportScope.Carriers, filteredRecords.Count);
            }
            finally { isExporting = false; }
        }

        /// <summary>
        /// A new carrier is stamped with the current company and user before the modal opens.
        /// </summary>
        private void AddNew() { editItem = new EvtaVex.Shared.Model.Carrier { CompanyId = companyId, CreatedByUserId = userId }; isNew = true; showModal = true; }
        /// <summary>
        /// Copies the fields into a fresh object, so Cancel discards edits without touching the
        /// row. CompanyId comes from the record, while CreatedByUserId is set to the current user
        /// rather than copied.
        /// </summary>
        private void EditCarrier(EvtaVex.Shared.Model.Carrier c)
        {
            editItem = new EvtaVex.Shared.Model.Carrier
            {
                CarrierCode = c.CarrierCode,
                CarrierName = c.CarrierName,
                TaxNumber = c.TaxNumber,
                VehiclePlate = c.VehiclePlate,
                DriverName = c.DriverName,
                DriverNationalId = c.DriverNationalId,
                Phone = c.Phone,
                Notes = c.Notes,
                CompanyId = c.CompanyId,
                CreatedByUserId = userId
            };
            isNew = false; showModal = true;
        }
        private void CloseModal() => showModal = false;

        /// <summary>
        /// Code and name must be non-blank before anything is sent. The same SaveCarrierAsync call
        /// handles both create and update, since isNew is not passed to it. On failure the modal
        /// stays open with the entered values and shows the returned error, and on success it
        /// closes and reloads the list.
        /// </summary>
        private async Task SaveAsync()
        {
            if (string.IsNullOrWhiteSpace(editItem.CarrierCode) ||
                string.IsNullOrWhiteSpace(editItem.CarrierName))
            {
                NotificationService.ShowError(Localizer.Get("Please fill in required fields."));
                return;
            }
            isSaving = true;
            try
            {
                var (ok, err) = await CarrierData.SaveCarrierAsync(editItem);
                if (ok) { NotificationService.ShowSuccess(Localizer.Get("Saved successfully.")); showModal = false; await LoadAsync(); }
                else NotificationService.ShowError(err);
            }
            finally { isSaving = false; }
        }

        /// <summary>
        /// Asks for confirmation and appends the carrier code to the prompt. The record is
        /// identified by code and company, and the list reloads only when the delete succeeds.
        /// </summary>
        private async Task DeleteCarrierAsync(EvtaVex.Shared.Model.Carrier c)
        {
            if (!await NotificationService.AskConfirmationAsync(Localizer.Get("Do you confirm deletion?") + $" ({c.CarrierCode})")) return;
            var (ok, err) = await CarrierData.DeleteCarrierAsync(c.CarrierCode, c.CompanyId);
            if (ok) { NotificationService.ShowSuccess(Localizer.Get("Deleted successfully.")); await LoadAsync(); }
            else NotificationService.ShowError(err);
        }
    }
}
