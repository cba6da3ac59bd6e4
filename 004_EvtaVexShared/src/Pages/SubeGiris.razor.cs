/*
 * Renders the branch list page. It loads the signed-in company's branches once, then filters,
 * sorts and pages them in memory and shows them as a table or as cards. Data flows from LoadAsync
 * into allRecords, then through ApplyFilters into filteredRecords, and PagedRecords slices that
 * list on every render. Column headers and the shared filter dialog write into colFilters, sortCol
 * and sortAsc, and each change re-runs ApplyFilters, which also returns the view to page 1.
 * Editing works on a copy in editItem inside a modal; saving or deleting goes through the branch
 * data service and then reloads everything. Export writes the whole filtered list to an Excel
 * file.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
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

namespace EvtaVex.Shared.Pages
{
    /// <summary>
    /// Marked as needing an authorized user; the route attribute maps this component to /branches.
    /// </summary>
    [Authorize]
    [Route("/branches")]
    public class SubeGiris : ComponentBase
    {
        /// <summary>
        /// The framework sets injected services before OnInitializedAsync runs; the null!
        /// initializers only silence nullable warnings.
        /// </summary>
        [Inject] private IBranchData BranchData { get; set; } = null!;
        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private IExportPolicy ExportPolicy { get; set; } = null!;
        [Inject] private IExcelService ExcelService { get; set; } = null!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;

        /// <summary>
        /// Holds the full result of the last successful load. Filtering and sorting never change
        /// it, and a failed load leaves the previous contents in place.
        /// </summary>
        private List<CompanyBranch> allRecords = [];
        /// <summary>
        /// Holds allRecords after the column filters and sort, in display order; both paging and
        /// export read from it.
        /// </summary>
        private List<CompanyBranch> filteredRecords = [];
        /// <summary>
        /// Holds the active text filters keyed by column name, with the same keys as sortCol
        /// ("SubeKodu", "SubeAdi"); SetF removes keys whose value is empty.
        /// </summary>
        private readonly Dictionary<string, string> colFilters = [];
        /// <summary>
        /// Empty means no sort, so rows keep the order the data service returned.
        /// </summary>
        private string sortCol = string.Empty;
        private bool sortAsc = true;
        /// <summary>
        /// One-based page number; ApplyFilters and a page-size change reset it to 1.
        /// </summary>
        private int currentPage = 1;
        private int pageSize = 20;
        /// <summary>
        /// Names the column whose filter dialog is open and is passed to the dialog as FilterCol.
        /// It is set by OpenFilterModal and set back to null by the apply, clear and close
        /// handlers.
        /// </summary>
        private string filterModalCol = null!;
        private string filterModalLabel = string.Empty;
        /// <summary>
        /// Draft state of the filter dialog: the typed value lives here until applied, so closing
        /// the dialog discards it. Both columns on this page open it as a string field, and every
        /// open resets the date operator to "=".
        /// </summary>
        private string filterModalFieldType = "string";
        private string filterModalValue = string.Empty;
        private string filterModalDateOp = "=";
        /// <summary>
        /// Starts true so the first render, before OnInitializedAsync finishes, shows the list in
        /// its loading state.
        /// </summary>
        private bool isLoading = true;
        private bool isSaving = false;
        private bool isExporting = false;
        /// <summary>
        /// showModal decides whether the edit dialog markup is rendered at all, and isNew switches
        /// the dialog title and whether the code input can be edited.
        /// </summary>
        private bool showModal = false;
        private bool isNew = false;
        /// <summary>
        /// Working copy bound to the dialog inputs; EditBranch replaces it with a fresh copy, so
        /// typing never touches the listed record.
        /// </summary>
        private CompanyBranch editItem = new();
        /// <summary>
        /// Company taken from the signed-in user's claims; it is used to load branches and is
        /// stamped onto every saved branch.
        /// </summary>
        private string companyId = string.Empty;

        /// <summary>
        /// Slices the current page out of filteredRecords and is recomputed on every render. For
        /// example, page 3 with size 20 skips 40 rows and takes rows 41 to 60; a page past the end
        /// gives an empty list.
        /// </summary>
        private List<CompanyBranch> PagedRecords => filteredRecords.Skip((currentPage - 1) * pageSize).Take(pageSize).ToList();

        /// <summary>
        /// Builds the markup by hand with RenderTreeBuilder. The diffing matches frames between
        /// renders by their sequence numbers, so keep them as literal constants that increase
        /// through the code, and never compute them at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Sets the document title through PageTitle.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, Localizer.Get("Branch Entry"))));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container-fluid");
            builder.OpenComponent<RecordListView<CompanyBranch>>(5);
            // Items receives only the current page, while TotalItems carries the full filtered
            // count so the list can work out the number of pages.
            builder.AddAttribute(6, "Items", (IReadOnlyList<CompanyBranch>)PagedRecords);
            builder.AddAttribute(7, "IsLoading", isLoading);
            // Three columns: code, name, and the actions cell added at the end of TableHead.
            builder.AddAttribute(8, "ColSpan", 3);
            builder.AddAttribute(9, "SkeletonHeight", "180px");
            builder.AddAttribute(10, "TotalItems", filteredRecords.Count);
            builder.AddAttribute(11, "PageSize", pageSize);
            builder.AddAttribute(12, "CurrentPage", currentPage);
            // A page change only moves the slice; a page-size change also goes back to page 1 (see
            // the handlers).
            builder.AddAttribute(13, "OnPageChanged", EventCallback.Factory.Create<int>(this, HandlePageChanged));
            builder.AddAttribute(14, "OnPageSizeChanged", EventCallback.Factory.Create<int>(this, HandlePageSizeChanged));

            builder.AddAttribute(15, "Toolbar", (RenderFragment)(t =>
            {
                t.OpenElement(16, "button");
                t.AddAttribute(17, "class", "btn btn-outline-secondary btn-sm");
                // Clears filters and sort, then reloads from the data service instead of only
                // re-filtering the cached list.
                t.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFiltersAsync));
                t.AddContent(19, Localizer.Get("Clear Filters"));
                t.CloseElement();
                t.AddMarkupContent(20, " ");
                t.OpenElement(21, "button");
                t.AddAttribute(22, "class", "btn btn-outline-success btn-sm");
                t.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcelAsync));
                // Disabled while an export runs, so a second click cannot start another export;
                // the spinner shows for the same period.
                t.AddAttribute(24, "disabled", isExporting);
                if (isExporting) t.AddMarkupContent(25, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                t.AddContent(26, Localizer.Get("Export to Excel"));
                t.CloseElement();
            }));

            builder.AddAttribute(27, "PrimaryAction", (RenderFragment)(p =>
            {
                p.OpenElement(28, "button");
                p.AddAttribute(29, "class", "btn btn-success btn-sm");
                // Adding a branch navigates to a separate route instead of opening the dialog
                // below.
                p.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("branches/add")));
                p.AddContent(31, Localizer.Get("Add New"));
                p.CloseElement();
            }));

            builder.AddAttribute(32, "TableHead", (RenderFragment)(h =>
            {
                // Each ColHeader receives the current sort column and direction plus its own
                // filter value. It reports sort clicks and filter-icon clicks through callbacks
                // tied to its column key.
                h.OpenComponent<ColHeader>(33);
                h.AddAttribute(34, "ColName", "SubeKodu");
                h.AddAttribute(35, "Label", Localizer.Get("Branch Code"));
                h.AddAttribute(36, "SortCol", sortCol);
                h.AddAttribute(37, "SortAsc", sortAsc);
                h.AddAttribute(38, "FilterValue", GetF("SubeKodu"));
                h.AddAttribute(39, "SortClicked", EventCallback.Factory.Create(this, () => SetSort("SubeKodu")));
                h.AddAttribute(40, "FilterToggled", EventCallback.Factory.Create(this, () => OpenFilterModal("SubeKodu", "string", Localizer.Get("Branch Code"))));
                h.CloseComponent();
                h.OpenComponent<ColHeader>(41);
                h.AddAttribute(42, "ColName", "SubeAdi");
                h.AddAttribute(43, "Label", Localizer.Get("Branch Name"));
                h.AddAttribute(44, "SortCol", sortCol);
                h.AddAttribute(45, "SortAsc", sortAsc);
                h.AddAttribute(46, "FilterValue", GetF("SubeAdi"));
                h.AddAttribute(47, "SortClicked", EventCallback.Factory.Create(this, () => SetSort("SubeAdi")));
                h.AddAttribute(48, "FilterToggled", EventCallback.Factory.Create(this, () => OpenFilterModal("SubeAdi", "string", Localizer.Get("Branch Name"))));
                h.CloseComponent();
                // Empty header cell over the action buttons, matching the third column counted in
                // ColSpan.
                h.AddMarkupContent(49, "<th style=\"width:110px\"></th>");
            }));

            // Row template: the lambda takes the branch and returns a fragment, so each row's
            // buttons capture that row's record.
            builder.AddAttribute(50, "TableRow", (RenderFragment<CompanyBranch>)(b => r =>
            {
                r.OpenElement(51, "tr");
                r.OpenElement(52, "td");
                r.AddContent(53, b.SubeKodu);
                r.CloseElement();
                r.OpenElement(54, "td");
                r.AddContent(55, b.SubeAdi);
                r.CloseElement();
                r.OpenElement(56, "td");
                r.OpenElement(57, "button");
                r.AddAttribute(58, "class", "btn btn-outline-primary btn-sm py-0 px-1 me-1");
                // Update opens the dialog on a copy of this row; Delete asks for confirmation
                // first.
                r.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditBranch(b)));
                r.AddContent(60, Localizer.Get("Update"));
                r.CloseElement();
                r.AddMarkupContent(61, " ");
                r.OpenElement(62, "button");
                r.AddAttribute(63, "class", "btn btn-outline-danger btn-sm py-0 px-1");
                r.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(b)));
                r.AddContent(65, Localizer.Get("Delete"));
                r.CloseElement();
                r.CloseElement();
                r.CloseElement();
            }));

            // The card layout shows the same two fields and the same update and delete actions as
            // the table row.
            builder.AddAttribute(66, "Card", (RenderFragment<CompanyBranch>)(b => c =>
            {
                c.OpenComponent<FlipCard>(67);
                c.AddAttribute(68, "Title", b.SubeKodu);
                c.AddAttribute(69, "Accent", "#FF8C42");
                c.AddAttribute(70, "Front", (RenderFragment)(f =>
                {
                    f.OpenElement(71, "div");
                    f.AddAttribute(72, "class", "flip-card-name");
                    f.AddContent(73, b.SubeAdi);
                    f.CloseElement();
                    f.OpenElement(74, "div");
                    f.AddAttribute(75, "class", "flip-field");
                    f.OpenElement(76, "span");
                    f.AddAttribute(77, "class", "flip-field-label");
                    f.AddContent(78, Localizer.Get("Branch Code"));
                    f.CloseElement();
                    f.AddMarkupContent(79, " ");
                    f.OpenElement(80, "span");
                    f.AddAttribute(81, "class", "flip-field-value");
                    f.AddContent(82, b.SubeKodu);
                    f.CloseElement();
                    f.CloseElement();
                }));
                c.AddAttribute(83, "Actions", (RenderFragment)(a =>
                {
                    a.OpenComponent<WriteButton>(84);
                    a.AddAttribute(85, "Class", "btn btn-outline-primary btn-sm");
                    a.AddAttribute(86, "OnClick", EventCallback.Factory.Create(this, () => EditBranch(b)));
                    a.AddAttribute(87, "ChildContent", (RenderFragment)(x => x.AddContent(88, Localizer.Get("Update"))));
                    a.CloseComponent();
                    a.AddMarkupContent(89, " ");
                    a.OpenComponent<WriteButton>(90);
                    a.AddAttribute(91, "Class", "btn btn-outline-danger btn-sm");
                    a.AddAttribute(92, "OnClick", EventCallback.Factory.Create(this, () => DeleteAsync(b)));
                    a.AddAttribute(93, "ChildContent", (RenderFragment)(x => x.AddContent(94, Localizer.Get("Delete"))));
                    a.CloseComponent();
                }));
                c.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<ColFilterModal>(95);
            // One filter dialog serves all columns; FilterCol tells it which column is being
            // edited.
            builder.AddAttribute(96, "FilterCol", filterModalCol);
            builder.AddAttribute(97, "Label", filterModalLabel);
            builder.AddAttribute(98, "FieldType", filterModalFieldType);
            builder.AddAttribute(99, "FilterValue", filterModalValue);
            builder.AddAttribute(100, "DateOp", filterModalDateOp);
            // Typing only updates the draft value; nothing is filtered until FilterApplied fires.
            builder.AddAttribute(101, "FilterValueChanged", EventCallback.Factory.Create<string>(this, v => filterModalValue = v));
            builder.AddAttribute(102, "DateOpChanged", EventCallback.Factory.Create<string>(this, op => filterModalDateOp = op));
            builder.AddAttribute(103, "FilterApplied", EventCallback.Factory.Create(this, ApplyFilterModal));
            builder.AddAttribute(104, "FilterCleared", EventCallback.Factory.Create(this, ClearFilterModal));
            builder.AddAttribute(105, "Closed", EventCallback.Factory.Create(this, CloseFilterModal));
            builder.CloseComponent();

            // The edit dialog exists in the DOM only while showModal is true. It is drawn as a
            // modal forced visible with d-block over a dimmed backdrop.
            if (showModal)
            {
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "modal d-block");
                builder.AddAttribute(108, "tabindex", "-1");
                builder.AddAttribute(109, "style", "background:rgba(0,0,0,0.4)");
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "modal-dialog");
                builder.OpenElement(112, "div");
                builder.AddAttribute(113, "class", "modal-content");

                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "class", "modal-header py-2");
                builder.OpenElement(116, "h6");
                builder.AddAttribute(117, "class", "modal-title");
                // The title reads Add or Update depending on isNew, followed by the localized word
                // for branch.
                builder.AddContent(118, isNew ? Localizer.Get("Add") : Localizer.Get("Update"));
                builder.AddMarkupContent(119, " – ");
                builder.AddContent(120, Localizer.Get("Branch"));
                builder.CloseElement();
                builder.OpenElement(121, "button");
                builder.AddAttribute(122, "class", "btn-close");
                builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class", "modal-body");
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "row g-2");
                builder.OpenElement(128, "div");
                builder.AddAttribute(129, "class", "col-12 col-sm-6");
                builder.OpenElement(130, "label");
                builder.AddAttribute(131, "class", "form-label mb-1 small");
                builder.AddContent(132, Localizer.Get("Branch Code"));
                builder.AddContent(133, " ");
                // The asterisk marks the code as required, which matches the check in SaveAsync;
                // the name has no such check.
                builder.AddMarkupContent(134, "<span class=\"text-danger\">*</span>");
                builder.CloseElement();
                builder.OpenElement(135, "input");
                builder.AddAttribute(136, "class", "form-control form-control-sm");
                // The code cannot be edited for an existing branch, so an update keeps the code
                // the record was opened with.
                builder.AddAttribute(137, "disabled", !isNew);
                builder.AddAttribute(138, "value", BindConverter.FormatValue(editItem.SubeKodu));
                // Two-way binding on change: the binder writes the typed text into editItem.
                // SetUpdatesAttributeName tells the renderer that this event updates the value
                // attribute, so the next diff stays in step with the input.
                builder.AddAttribute(139, "onchange", EventCallback.Factory.CreateBinder(this, v => editItem.SubeKodu = v, editItem.SubeKodu));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(140, "div");
                builder.AddAttribute(141, "class", "col-12 col-sm-6");
                builder.OpenElement(142, "label");
                builder.AddAttribute(143, "class", "form-label mb-1 small");
                builder.AddContent(144, Localizer.Get("Branch Name"));
                builder.CloseElement();
                builder.OpenElement(145, "input");
                builder.AddAttribute(146, "class", "form-control form-control-sm");
                builder.AddAttribute(147, "value", BindConverter.FormatValue(editItem.SubeAdi));
                builder.AddAttribute(148, "onchange", EventCallback.Factory.CreateBinder(this, v => editItem.SubeAdi = v, editItem.SubeAdi));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "modal-footer py-2");
                builder.OpenElement(151, "button");
                builder.AddAttribute(152, "class", "btn btn-secondary btn-sm");
                builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                builder.AddContent(154, Localizer.Get("Cancel"));
                builder.CloseElement();
                builder.AddMarkupContent(155, " ");
                builder.OpenElement(156, "button");
                builder.AddAttribute(157, "class", "btn btn-primary btn-sm");
                builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                // Disabled during a save, so the same item is not sent twice while the first call
                // is pending.
                builder.AddAttribute(159, "disabled", isSaving);
                if (isSaving) builder.AddMarkupContent(160, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                builder.AddContent(161, Localizer.Get("Save"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Reads the company claim first because LoadAsync loads by it. A missing claim leaves an
        /// empty string, which is passed to the data service unchanged.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
            // Breadcrumb trail: only the Dashboard entry has a link; the other two entries get
            // null.
            BreadcrumbService.Set(new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"), new BreadcrumbService.BreadcrumbItem(Localizer.Get("Master Data"), null), new BreadcrumbService.BreadcrumbItem(Localizer.Get("Branch"), null));
            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // StateHasChanged forces the loading state to render before the await. This matters on
            // reloads after save, delete or clear, when isLoading was false before.
            isLoading = true; StateHasChanged();
            try
            {
                // Any exception is caught below and shown as a notification. allRecords and
                // filteredRecords then keep their previous values, and isLoading is cleared either
                // way.
                allRecords = await BranchData.GetCompanyBranchesAsync(companyId, string.Empty);
                // Re-applying the filters here keeps the user's filters and sort across reloads,
                // but it also returns the view to page 1.
                ApplyFilters();
            }
            catch { NotificationService.ShowError(Localizer.Get("An error occurred while loading the page.")); }
            finally { isLoading = false; }
        }

        /// <summary>
        /// Rebuilds filteredRecords from allRecords. Each non-blank filter adds a case-insensitive
        /// substring test, so filters combine with AND, and null fields count as empty text. For
        /// example, a code filter of "ist" keeps "IST01" and "Mist", and a name filter then narrows
        /// that set further. Unknown column keys are ignored.
        /// </summary>
        private void ApplyFilters()
        {
            IEnumerable<CompanyBranch> q = allRecords.AsEnumerable();
            // SetF can store whitespace-only filters, but they are skipped here. The query stays
            // deferred until ToList, and each Where captures its own kv because the foreach
            // variable is fresh on every iteration.
            foreach (var kv in colFilters.Where(x => !string.IsNullOrWhiteSpace(x.Value)))
            {
                q = kv.Key switch
                {
                    "SubeKodu" => q.Where(x => (x.SubeKodu ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "SubeAdi" => q.Where(x => (x.SubeAdi ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    _ => q
                };
            }
            // OrderBy is stable and uses the default string comparer, so ties keep the filtered
            // order and nulls come first when ascending.
            if (!string.IsNullOrEmpty(sortCol))
            {
                q = sortCol switch
                {
                    "SubeKodu" => sortAsc ? q.OrderBy(x => x.SubeKodu) : q.OrderByDescending(x => x.SubeKodu),
                    "SubeAdi" => sortAsc ? q.OrderBy(x => x.SubeAdi) : q.OrderByDescending(x => x.SubeAdi),
                    _ => q
                };
            }
            filteredRecords = q.ToList();
            // Any change to filters or sort shows the first page, so the view never points past
            // the end of a shorter list.
            currentPage = 1;
        }

        /// <summary>
        /// Resets the filters, the sort and the open filter dialog, then reloads from the data
        /// service.
        /// </summary>
        private async Task ClearFiltersAsync()
        {
            colFilters.Clear(); sortCol = string.Empty; sortAsc = true; filterModalCol = null!;
            await LoadAsync();
        }

        /// <summary>
        /// Seeds the dialog from the column's current filter, so it opens showing what is already
        /// applied.
        /// </summary>
        private void OpenFilterModal(string col, string fieldType, string label)
        {
            filterModalCol = col; filterModalFieldType = fieldType; filterModalLabel = label;
            filterModalValue = GetF(col); filterModalDateOp = "=";
        }

        /// <summary>
        /// Clearing the column name is the only step this page takes to close the filter dialog.
        /// The draft value is left as it is and reseeded on the next open.
        /// </summary>
        private void CloseFilterModal() { filterModalCol = null!; }

        /// <summary>
        /// Commits the draft. SetF removes the key when the value is empty, so applying an empty
        /// value works the same as clearing.
        /// </summary>
        private void ApplyFilterModal()
        {
            SetF(filterModalCol, filterModalValue);
            filterModalCol = null!; ApplyFilters();
        }
        private void ClearFilterModal()
        {
            SetF(filterModalCol, "");
            filterModalCol = null!; ApplyFilters();
        }
        /// <summary>
        /// An empty value removes the key instead of storing an empty filter; GetF returns an empty
        /// string for columns with no entry.
        /// </summary>
        private void SetF(string col, string val) { if (string.IsNullOrEmpty(val)) colFilters.Remove(col); else colFilters[col] = val; }
        private string GetF(string col) => colFilters.TryGetValue(col, out var v) ? v : string.Empty;

        /// <summary>
        /// Clicking the current column flips the direction; clicking another column sorts it
        /// ascending. For example, SubeKodu ascending, then SubeKodu again gives descending, then
        /// SubeAdi gives SubeAdi ascending.
        /// </summary>
        private void SetSort(string col)
        {
            if (sortCol == col) sortAsc = !sortAsc; else { sortCol = col; sortAsc = true; }
            ApplyFilters();
        }

        /// <summary>
        /// Only the page number changes; no re-filtering is needed, because PagedRecords slices on
        /// every render.
        /// </summary>
        private void HandlePageChanged(int page) { currentPage = page; }
        /// <summary>
        /// Goes back to page 1 because the old page number may lie past the last page at the new
        /// size.
        /// </summary>
        private void HandlePageSizeChanged(int size) { pageSize = size; currentPage = 1; }

        /// <summary>
        /// Exports every row of filteredRecords in the current sort, across all pages and not just
        /// the visible one. An empty list does nothing. A denied policy check shows an error and
        /// stops before any work is done.
        /// </summary>
        private async Task ExportToExcelAsync()
        {
            if (!filteredRecords.Any()) return;
            if (!await ExportPolicy.AuthorizeAsync(ExportScope.Branches))
            {
                NotificationService.ShowError(Localizer.Get("You are not authorized to export this data. Ask an administrator for the export permission."));
                return;
            }
            isExporting = true;
            try
            {
                var dt = new DataTable();
                // The column headers are the localized labels, and each row adds code and name in
                // that same order.
                dt.Columns.Add(Localizer.Get("Branch Code")); dt.Columns.Add(Localizer.Get("Branch Name"));
                foreach (var x in filteredRecords) { dt.Rows.Add(x.SubeKodu, x.SubeAdi); }
                var bytes = await ExcelService.ExportSimpleListToBytesAsync(dt, Localizer.Get("Branch Entry"));
                // Sends the bytes to a JavaScript function registered as downloadFileFromBytes.
                // The file name is the localized page title, an underscore and the local date in
                // yyyyMMdd form.
                await JS.InvokeVoidAsync("downloadFileFromBytes", $"{Localizer.Get("Branch Entry")}_{DateTime.Now:yyyyMMdd}.xlsx", bytes);
                // The export is logged with its row count only after the download call returns. An
                // exception skips the log and reaches the caller, while finally still clears
                // isExporting.
                await ExportPolicy.LogAsync(ExportScope.Branches, filteredRecords.Count);
            }
            finally { isExporting = false; }
        }

        /// <summary>
        /// Copies the three fields into a new object, so edits in the dialog do not change the
        /// listed record. Cancel only hides the dialog, and the copy is dropped.
        /// </summary>
        private void EditBranch(CompanyBranch b)
        {
            editItem = new CompanyBranch { SubeKodu = b.SubeKodu, SubeAdi = b.SubeAdi, CompanyId = b.CompanyId };
            isNew = false; showModal = true;
        }

        private void CloseModal() { showModal = false; }

        /// <summary>
        /// Only the code is required. A blank or whitespace-only code shows an error and keeps the
        /// dialog open.
        /// </summary>
        private async Task SaveAsync()
        {
            if (string.IsNullOrWhiteSpace(editItem.SubeKodu))
            { NotificationService.ShowError(Localizer.Get("Please fill in required fields.")); return; }
            isSaving = true;
            try
            {
                // CompanyId is overwritten with the signed-in user's company before saving,
                // whatever the copied record held.
                editItem.CompanyId = companyId;
                var (ok, err) = await BranchData.SaveCompanyBranchAsync(editItem);
                // On success the dialog closes and the list reloads with the current filters. On
                // failure the service's error text is shown and the dialog stays open for
                // correction.
                if (ok) { NotificationService.ShowSuccess(Localizer.Get("Saved successfully.")); showModal = false; await LoadAsync(); }
                else NotificationService.ShowError(err);
            }
            finally { isSaving = false; }
        }

        /// <summary>
        /// Asks for confirmation with the branch code added in parentheses; declining returns
        /// without calling the service.
        /// </summary>
        private async Task DeleteAsync(CompanyBranch b)
        {
            if (!await NotificationService.AskConfirmationAsync(Localizer.Get("Do you confirm deletion?") + " (" + b.SubeKodu + ")")) return;
            // Deletes by code and the record's own CompanyId as loaded. On success the list
            // reloads; otherwise the service's error text is shown.
            var (ok, err) = await BranchData.DeleteCompanyBranchAsync(b.SubeKodu, b.CompanyId);
            if (ok) { NotificationService.ShowSuccess(Localizer.Get("Deleted successfully.")); await LoadAsync(); }
            else NotificationService.ShowError(err);
        }
    }
}
