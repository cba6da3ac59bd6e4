/*
 * Shows the signed-in user's company customers in a sortable, filterable, paged list, with an edit
 * modal, Excel export and delete. OnInitializedAsync reads the company from the auth claims and
 * calls LoadAsync, which replaces allRecords with a fresh server copy. Every filter or sort change
 * then runs ApplyFilters, which rebuilds filteredRecords in memory. PagedRecords slices
 * filteredRecords for display. Saves and deletes go through ICustomerData and then reload the
 * whole list, so the table always shows server state after a write.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages
{
    [Authorize]
    [Route("/customers")]
    public class CariGiris : ComponentBase
    {
        [Inject] private ICustomerData CustomerData { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IExportPolicy ExportPolicy { get; set; } = default!;
        [Inject] private IExcelService ExcelService { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        /// <summary>
        /// Full server result for the company. It is only replaced by LoadAsync, and filtering
        /// never changes it.
        /// </summary>
        private List<Customer> allRecords = new();
        /// <summary>
        /// allRecords after the column filters and sort. It feeds the pager, the total count and
        /// the Excel export.
        /// </summary>
        private List<Customer> filteredRecords = new();
        /// <summary>
        /// Column key (such as "CariKodu") mapped to a substring filter. Keys whose value is empty
        /// are removed, not stored.
        /// </summary>
        private readonly Dictionary<string, string> colFilters = new();
        /// <summary>
        /// An empty string means no sort is applied, and rows keep the order the server returned.
        /// </summary>
        private string sortCol = string.Empty;
        private bool sortAsc = true;
        private int currentPage = 1;
        private int pageSize = 20;
        /// <summary>
        /// Column whose filter modal is open. Null means no filter modal is showing, which is how
        /// close, apply and clear dismiss it.
        /// </summary>
        private string? filterModalCol;
        private string filterModalLabel = string.Empty;
        private string filterModalFieldType = "string";
        private string filterModalValue = string.Empty;
        private string filterModalDateOp = "=";
        private bool isLoading = true;
        private bool isSaving = false;
        private bool isExporting = false;
        private bool showModal = false;
        private bool isNew = false;
        /// <summary>
        /// Working copy bound to the edit modal's inputs. EditCustomer fills it with a copy, so
        /// typing never touches the rows in allRecords.
        /// </summary>
        private Customer editItem = new();
        private string companyId = string.Empty;

        /// <summary>
        /// Page slice of filteredRecords, using 1-based pages. For example, currentPage 3 with
        /// pageSize 20 skips 40 and takes 20, which are items 41–60. If there are only 45 records,
        /// page 3 holds 5.
        /// </summary>
        private List<Customer> PagedRecords => filteredRecords.Skip((currentPage - 1) * pageSize).Take(pageSize).ToList();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The tab title uses the same localized text as the edit modal heading.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, Localizer.Get("Customer Entry"))));
            builder.CloseComponent();
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid");
            builder.OpenComponent<RecordListView<Customer>>(4);
            builder.AddComponentParameter(5, "Items", PagedRecords);
            builder.AddComponentParameter(6, "IsLoading", isLoading);
            // Seven columns: the six data columns plus the trailing action column added by
            // RenderTableHead.
            builder.AddComponentParameter(7, "ColSpan", 7);
            // The total is the filtered count, not the page count, so the pager's page count
            // tracks the active filters.
            builder.AddComponentParameter(8, "TotalItems", filteredRecords.Count);
            builder.AddComponentParameter(9, "PageSize", pageSize);
            builder.AddComponentParameter(10, "CurrentPage", currentPage);
            builder.AddComponentParameter(11, "OnPageChanged", EventCallback.Factory.Create<int>(this, HandlePageChanged));
            builder.AddComponentParameter(12, "OnPageSizeChanged", EventCallback.Factory.Create<int>(this, HandlePageSizeChanged));
            builder.AddAttribute(13, "Toolbar", (RenderFragment)RenderToolbar);
            builder.AddAttribute(14, "PrimaryAction", (RenderFragment)RenderPrimaryAction);
            builder.AddAttribute(15, "TableHead", (RenderFragment)RenderTableHead);
            // RenderFragment<Customer> turns each item into a fragment that RenderTableRow fills.
            // The card view at sequence 17 works the same way through RenderCard.
            builder.AddAttribute(16, "TableRow", (RenderFragment<Customer>)(c => b => RenderTableRow(b, c)));
            builder.AddAttribute(17, "Card", (RenderFragment<Customer>)(c => b => RenderCard(b, c)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<ColFilterModal>(18);
            // Passing filterModalCol lets the modal know which column it is editing. The callbacks
            // below write the modal's edits back into this component's fields.
            builder.AddComponentParameter(19, "FilterCol", filterModalCol);
            builder.AddComponentParameter(20, "Label", filterModalLabel);
            builder.AddComponentParameter(21, "FieldType", filterModalFieldType);
            builder.AddComponentParameter(22, "FilterValue", filterModalValue);
            builder.AddComponentParameter(23, "DateOp", filterModalDateOp);
            // These two callbacks only keep the draft value and operator in sync. Nothing is
            // filtered until FilterApplied runs ApplyFilterModal.
            builder.AddComponentParameter(24, "FilterValueChanged", EventCallback.Factory.Create<string>(this, v => filterModalValue = v));
            builder.AddComponentParameter(25, "DateOpChanged", EventCallback.Factory.Create<string>(this, op => filterModalDateOp = op));
            builder.AddComponentParameter(26, "FilterApplied", EventCallback.Factory.Create(this, ApplyFilterModal));
            builder.AddComponentParameter(27, "FilterCleared", EventCallback.Factory.Create(this, ClearFilterModal));
            builder.AddComponentParameter(28, "Closed", EventCallback.Factory.Create(this, CloseFilterModal));
            builder.CloseComponent();

            // The region gives RenderEditModal its own sequence-number space. Its internal numbers
            // starting at 0 therefore cannot clash with the numbers used in this method.
            if (showModal)
            {
                builder.OpenRegion(29);
                RenderEditModal(builder);
                builder.CloseRegion();
            }
        }

        private void RenderToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-outline-secondary btn-sm");
            // Clearing resets filters and sort and then reloads from the server through
            // ClearFiltersAsync, not just re-filtering the cached rows.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFiltersAsync));
            builder.AddContent(3, Localizer.Get("Clear Filters"));
            builder.CloseElement();
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "btn btn-outline-success btn-sm");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcelAsync));
            // The button is disabled and shows a spinner while an export runs, so a second click
            // cannot start a parallel export.
            builder.AddAttribute(7, "disabled", isExporting);
            if (isExporting)
                builder.AddMarkupContent(8, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            builder.AddContent(9, Localizer.Get("Export to Excel"));
            builder.CloseElement();
        }

        private void RenderPrimaryAction(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-success btn-sm");
            // Adding a customer happens on a separate route. The modal on this page is only opened
            // by EditCustomer.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("customers/add")));
            builder.AddContent(3, Localizer.Get("Add New"));
            builder.CloseElement();
        }

        private void RenderTableHead(RenderTreeBuilder builder)
        {
            // The column keys passed here must match the case labels in ApplyFilters' filter and
            // sort switches. A key missing there would show a header whose filter and sort do
            // nothing.
            RenderColHeader(builder, 0, "CariKodu", Localizer.Get("Customer Code"));
            RenderColHeader(builder, 1, "CariIsim", Localizer.Get("Customer Name"));
            RenderColHeader(builder, 2, "Sehir", Localizer.Get("City"));
            RenderColHeader(builder, 3, "Country", Localizer.Get("Country of Origin"));
            RenderColHeader(builder, 4, "Phone", Localizer.Get("Phone"));
            RenderColHeader(builder, 5, "Email", Localizer.Get("Email"));
            // Empty header cell above the Update/Delete buttons in each row.
            builder.AddMarkupContent(6, "<th style=\"width:100px\"></th>");
        }

        private void RenderColHeader(RenderTreeBuilder builder, int sequence, string col, string label)
        {
            // Each header gets its own region at the given sequence, so the fixed sequence numbers
            // inside stay stable across the six calls.
            builder.OpenRegion(sequence);
            builder.OpenComponent<ColHeader>(0);
            builder.AddComponentParameter(1, "ColName", col);
            builder.AddComponentParameter(2, "Label", label);
            builder.AddComponentParameter(3, "SortCol", sortCol);
            builder.AddComponentParameter(4, "SortAsc", sortAsc);
            // The current filter text for this column lets the header show whether a filter is
            // active.
            builder.AddComponentParameter(5, "FilterValue", GetF(col));
            builder.AddComponentParameter(6, "SortClicked", EventCallback.Factory.Create(this, () => SetSort(col)));
            // Every header opens the filter modal as a plain "string" field. The date operator is
            // therefore never relevant for these columns.
            builder.AddComponentParameter(7, "FilterToggled", EventCallback.Factory.Create(this, () => OpenFilterModal(col, "string", label)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderTableRow(RenderTreeBuilder builder, Customer c)
        {
            builder.OpenElement(0, "tr");
            RenderCell(builder, 1, c.CariKodu);
            RenderCell(builder, 2, c.CariIsim);
            RenderCell(builder, 3, c.Sehir);
            RenderCell(builder, 4, c.Country);
            RenderCell(builder, 5, c.Phone);
            RenderCell(builder, 6, c.Email);
            builder.OpenElement(7, "td");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "btn btn-outline-primary btn-sm py-0 px-1 me-1");
            // The lambda captures this row's Customer, so the click edits the exact item that was
            // rendered.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditCustomer(c)));
            builder.AddContent(11, Localizer.Get("Update"));
            builder.CloseElement();
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "btn btn-outline-danger btn-sm py-0 px-1");
            // Deletion asks for confirmation inside DeleteCustomerAsync before any data call.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCustomerAsync(c)));
            builder.AddContent(15, Localizer.Get("Delete"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The region wrapper lets several cells reuse sequence numbers 0 and 1 under different
        /// outer sequences.
        /// </summary>
        private static void RenderCell(RenderTreeBuilder builder, int sequence, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            builder.AddContent(1, value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Card layout for the same records. The front shows the name, city and country, the back
        /// shows phone and email, and the actions offer Update and Delete like the table row.
        /// </summary>
        private void RenderCard(RenderTreeBuilder builder, Customer c)
        {
            builder.OpenComponent<FlipCard>(0);
            builder.AddComponentParameter(1, "Title", c.CariKodu);
            builder.AddComponentParameter(2, "Accent", "#5B8CFF");
            builder.AddAttribute(3, "Front", (RenderFragment)(b =>
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "flip-card-name");
                b.AddContent(2, c.CariIsim);
                b.CloseElement();
                RenderFlipField(b, 3, Localizer.Get("City"), c.Sehir);
                RenderFlipField(b, 4, Localizer.Get("Country of Origin"), c.Country);
            }));
            builder.AddAttribute(4, "Back", (RenderFragment)(b =>
            {
                RenderFlipField(b, 0, Localizer.Get("Phone"), c.Phone);
                RenderFlipField(b, 1, Localizer.Get("Email"), c.Email);
            }));
            builder.AddAttribute(5, "Actions", (RenderFragment)(b =>
            {
                // The card actions use WriteButton components instead of the plain buttons used in
                // the table row.
                b.OpenComponent<WriteButton>(0);
                b.AddComponentParameter(1, "Class", "btn btn-outline-primary btn-sm");
                b.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, () => EditCustomer(c)));
                b.AddAttribute(3, "ChildContent", (RenderFragment)(b2 => b2.AddContent(0, Localizer.Get("Update"))));
                b.CloseComponent();
                b.OpenComponent<WriteButton>(4);
                b.AddComponentParameter(5, "Class", "btn btn-outline-danger btn-sm");
                b.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, () => DeleteCustomerAsync(c)));
                b.AddAttribute(7, "ChildContent", (RenderFragment)(b2 => b2.AddContent(0, Localizer.Get("Delete"))));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Label/value pair inside the flip card. The region keeps its inner sequence numbers
        /// independent of the caller's.
        /// </summary>
        private static void RenderFlipField(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flip-field");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "flip-field-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "flip-field-value");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderEditModal(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "style", "background:rgba(0,0,0,0.4)");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog modal-lg");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-content");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-header py-2");
            builder.OpenElement(10, "h6");
            builder.AddAttribute(11, "class", "modal-title");
            // The heading switches between Add and Update using isNew.
            builder.AddContent(12, isNew ? Localizer.Get("Add") : Localizer.Get("Update"));
            builder.AddMarkupContent(13, " – ");
            builder.AddContent(14, Localizer.Get("Customer Entry"));
            builder.CloseElement();
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "btn-close");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "modal-body");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "row g-2");
            // The customer code is disabled unless isNew is set. When editing an existing
            // customer, the code that identifies the record cannot be changed.
            RenderTextField(builder, 22, "col-12 col-sm-6 col-md-3", Localizer.Get("Customer Code"), true, editItem.CariKodu, v => editItem.CariKodu = v, !isNew);
            // Only code and name are flagged as required, and these are the same two fields that
            // SaveAsync checks.
            RenderTextField(builder, 23, "col-12 col-sm-6 col-md-5", Localizer.Get("Customer Name"), true, editItem.CariIsim, v => editItem.CariIsim = v);
            RenderTextField(builder, 24, "col-12 col-sm-6 col-md-4", Localizer.Get("Trade Licence No"), false, editItem.TradeLicenceNo, v => editItem.TradeLicenceNo = v);
            RenderTextField(builder, 25, "col-12 col-sm-6 col-md-3", Localizer.Get("City"), false, editItem.Sehir, v => editItem.Sehir = v);
            RenderTextField(builder, 26, "col-12 col-sm-6 col-md-3", Localizer.Get("District"), false, editItem.Ilce, v => editItem.Ilce = v);
            RenderTextField(builder, 27, "col-12 col-sm-6 col-md-5", Localizer.Get("Address"), false, editItem.Address, v => editItem.Address = v);
            RenderTextField(builder, 28, "col-12 col-sm-6 col-md-5", Localizer.Get("Address") + " 2", false, editItem.Address2, v => editItem.Address2 = v);
            RenderTextField(builder, 29, "col-12 col-sm-6 col-md-2", Localizer.Get("Country of Origin"), false, editItem.Country, v => editItem.Country = v);
            RenderTextField(builder, 30, "col-12 col-sm-6 col-md-4", Localizer.Get("Phone"), false, editItem.Phone, v => editItem.Phone = v);
            RenderTextField(builder, 31, "col-12 col-sm-6 col-md-4", Localizer.Get("Email"), false, editItem.Email, v => editItem.Email = v);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "modal-footer py-2");
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "class", "btn btn-secondary btn-sm");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
            builder.AddContent(37, Localizer.Get("Cancel"));
            builder.CloseElement();
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "class", "btn btn-primary btn-sm");
            // The save button is disabled while isSaving is true, which blocks a double submit
            // during the awaited save.
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddAttribute(41, "disabled", isSaving);
            if (isSaving)
                builder.AddMarkupContent(42, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            builder.AddContent(43, Localizer.Get("Save"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderTextField(RenderTreeBuilder builder, int sequence, string colClass, string label, bool required, string? value, Action<string?> setter, bool disabled = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", colClass);
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label mb-1 small");
            builder.AddContent(4, label);
            if (required)
            {
                builder.AddContent(5, " ");
                builder.AddMarkupContent(6, "<span class=\"text-danger\">*</span>");
            }
            builder.CloseElement();
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "class", "form-control form-control-sm");
            builder.AddAttribute(9, "disabled", disabled);
            builder.AddAttribute(10, "value", BindConverter.FormatValue(value));
            // "onchange" fires when the input commits, such as on blur, not on every keystroke.
            // editItem is therefore only updated once the user leaves the field.
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            // This tells the renderer that the change event updates the "value" attribute. The
            // next diff then treats the DOM value as already current instead of overwriting what
            // the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            // A missing company_id claim gives an empty company id, which is still passed to the
            // data call.
            companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
            // The breadcrumb is set before loading, so it appears even if the load fails.
            BreadcrumbService.Set(
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Master Data"), null),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Customer"), null));
            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // StateHasChanged before the first await lets the loading state render while the
            // server call is pending.
            isLoading = true;
            StateHasChanged();
            try
            {
                // Any exception leaves allRecords and filteredRecords as they were. Only the error
                // notification is shown, and the finally still clears isLoading.
                allRecords = await CustomerData.GetCustomerMastersAsync(companyId, string.Empty, string.Empty);
                // The current filters and sort are reapplied to the fresh data, so a reload after
                // save or delete keeps the user's view settings.
                ApplyFilters();
            }
            catch
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while loading the page."));
            }
            finally { isLoading = false; }
        }

        /// <summary>
        /// Rebuilds filteredRecords from allRecords. Each non-blank filter adds a Where clause, so
        /// filters combine with AND. Matching is a case-insensitive substring test, and a null
        /// field counts as "". For example, a "Sehir" filter of "ank" with an "Email" filter of "@"
        /// keeps only customers whose city contains "ank" and whose email contains "@".
        /// </summary>
        private void ApplyFilters()
        {
            IEnumerable<Customer> query = allRecords;
            // The query stays deferred until ToList. Each lambda still sees its own kv, because a
            // foreach iteration variable is fresh for each pass.
            foreach (var kv in colFilters.Where(x => !string.IsNullOrWhiteSpace(x.Value)))
                query = kv.Key switch
                {
                    "CariKodu" => query.Where(x => (x.CariKodu ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "CariIsim" => query.Where(x => (x.CariIsim ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "Sehir" => query.Where(x => (x.Sehir ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "Country" => query.Where(x => (x.Country ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "Phone" => query.Where(x => (x.Phone ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    "Email" => query.Where(x => (x.Email ?? "").Contains(kv.Value, StringComparison.OrdinalIgnoreCase)),
                    _ => query
                };
            // Sorting comes after filtering, on one column only, using the default string
            // comparer. In ascending order null values come first.
            if (!string.IsNullOrEmpty(sortCol))
                query = sortCol switch
                {
                    "CariKodu"  => sortAsc ? query.OrderBy(x => x.CariKodu) : query.OrderByDescending(x => x.CariKodu),
                    "CariIsim"  => sortAsc ? query.OrderBy(x => x.CariIsim) : query.OrderByDescending(x => x.CariIsim),
                    "Sehir"     => sortAsc ? query.OrderBy(x => x.Sehir)   : query.OrderByDescending(x => x.Sehir),
                    "Country"   => sortAsc ? query.OrderBy(x => x.Country) : query.OrderByDescending(x => x.Country),
                    "Phone"     => sortAsc ? query.OrderBy(x => x.Phone)   : query.OrderByDescending(x => x.Phone),
                    "Email"     => sortAsc ? query.OrderBy(x => x.Email)   : query.OrderByDescending(x => x.Email),
                    _ => query
                };
            filteredRecords = query.ToList();
            // Any filter or sort change returns to page 1, so the current page can never point
            // past the new result count.
            currentPage = 1;
        }

        /// <summary>
        /// Unlike ClearFilterModal, this clears every column and the sort, closes any open filter
        /// modal, and refetches from the server.
        /// </summary>
        private async Task ClearFiltersAsync() { colFilters.Clear(); sortCol = string.Empty; sortAsc = true; filterModalCol = null; await LoadAsync(); }

        /// <summary>
        /// Loads the modal draft from the column's current filter, so reopening it shows what is
        /// applied. The date operator is reset to "=" on every open.
        /// </summary>
        private void OpenFilterModal(string? col, string fieldType, string label)
        {
            filterModalCol = col;
            filterModalFieldType = fieldType;
            filterModalLabel = label;
            filterModalValue = GetF(col);
            filterModalDateOp = "=";
        }
        private void CloseFilterModal() => filterModalCol = null;
        /// <summary>
        /// SetF must run before filterModalCol is cleared, because it uses that field as the
        /// dictionary key.
        /// </summary>
        private void ApplyFilterModal() { SetF(filterModalCol, filterModalValue); filterModalCol = null; ApplyFilters(); }
        private void ClearFilterModal() { SetF(filterModalCol, ""); filterModalCol = null; ApplyFilters(); }

        /// <summary>
        /// An empty value removes the key instead of storing "", which keeps colFilters limited to
        /// active filters.
        /// </summary>
        private void SetF(string? col, string? val) { if (string.IsNullOrEmpty(val)) colFilters.Remove(col!); else colFilters[col!] = val; }
        /// <summary>
        /// A null column is looked up as "". An absent key yields an empty string, meaning no
        /// filter.
        /// </summary>
        private string GetF(string? col) => colFilters.TryGetValue(col ?? "", out var v) ? v : string.Empty;

        /// <summary>
        /// Clicking the sorted column flips the direction, and clicking another column starts
        /// ascending. For example, with sortCol "Sehir" ascending, clicking "Sehir" gives
        /// descending, and then clicking "Email" gives Email ascending.
        /// </summary>
        private void SetSort(string col)
        {
            if (sortCol == col) sortAsc = !sortAsc;
            else { sortCol = col; sortAsc = true; }
            ApplyFilters();
        }

        private void HandlePageChanged(int page) => currentPage = page;
        /// <summary>
        /// The page resets to 1 because the old page may not exist at the new size. Page 5 at size
        /// 20 starts at item 81, but with 90 records and size 50 there are only 2 pages.
        /// </summary>
        private void HandlePageSizeChanged(int size) { pageSize = size; currentPage = 1; }

        private async Task ExportToExcelAsync()
        {
            // An empty result exports nothing and shows no message.
            if (!filteredRecords.Any()) return;
            // Permission is checked before any file is built. A denial shows a notification and
            // leaves isExporting untouched.
            if (!await ExportPolicy.AuthorizeAsync(ExportScope.Customers))
            {
                NotificationService.ShowError(Localizer.Get("You are not authorized to export this data. Ask an administrator for the export permission."));
                return;
            }
            isExporting = true;
            try
            {
                // Headers are added in the same order as the values in each row below. The columns
                // mirror the six table columns and export all filtered rows, not just the current
                // page.
                var dt = new System.Data.DataTable();
                dt.Columns.Add(Localizer.Get("Customer Code")); dt.Columns.Add(Localizer.Get("Customer Name")); dt.Columns.Add(Localizer.Get("City"));
                dt.Columns.Add(Localizer.Get("Country of Origin")); dt.Columns.Add(Localizer.Get("Phone")); dt.Columns.Add(Localizer.Get("Email"));
                foreach (var r in filteredRecords)
                    dt.Rows.Add(r.CariKodu, r.CariIsim, r.Sehir, r.Country, r.Phone, r.Email);
                var bytes = await ExcelService.ExportSimpleListToBytesAsync(dt, Localizer.Get("Customer Entry"));
                // The browser download goes through the JS function "downloadFileFromBytes". The
                // file name is the localized title plus the local date, such as
                // <title>_20240131.xlsx.
                await JS.InvokeVoidAsync("downloadFileFromBytes", $"{Localizer.Get("Customer Entry")}_{DateTime.Now:yyyyMMdd}.xlsx", bytes);
                // The export is recorded with its row count only after the download call has
                // returned.
                await ExportPolicy.LogAsync(ExportScope.Customers, filteredRecords.Count);
            }
            finally { isExporting = false; }
        }

        private void EditCustomer(Customer c)
        {
            // Copies the fields into a new object. Edits in the modal stay separate from the
            // listed row, and closing the modal discards them with no undo needed.
            editItem = new Customer
            {
                CariKodu = c.CariKodu, CariIsim = c.CariIsim, Sehir = c.Sehir,
                Ilce = c.Ilce, Phone = c.Phone, Email = c.Email, Address = c.Address,
                Address2 = c.Address2, Country = c.Country, TradeLicenceNo = c.TradeLicenceNo,
                CompanyId = c.CompanyId
            };
            isNew = false;
            showModal = true;
        }
        private void CloseModal() => showModal = false;

        private async Task SaveAsync()
        {
            // Whitespace-only code or name counts as missing. The check returns before isSaving is
            // set, so the modal stays open for correction.
            if (string.IsNullOrWhiteSpace(editItem.CariKodu) || string.IsNullOrWhiteSpace(editItem.CariIsim))
            {
                NotificationService.ShowError(Localizer.Get("Please fill in required fields.")); return;
            }
            isSaving = true;
            try
            {
                var (success, error) = await CustomerData.SaveCustomerMasterAsync(editItem);
                // On success the modal closes and the list reloads from the server. On failure the
                // service's error text is shown and the modal keeps the user's input.
                if (success) { NotificationService.ShowSuccess(Localizer.Get("Saved successfully.")); showModal = false; await LoadAsync(); }
                else NotificationService.ShowError(error);
            }
            finally { isSaving = false; }
        }

        private async Task DeleteCustomerAsync(Customer c)
        {
            // The prompt appends the customer code, so the user sees which record will go.
            // Declining returns without any data call.
            if (!await NotificationService.AskConfirmationAsync(Localizer.Get("Do you confirm deletion?") + $" ({c.CariKodu})")) return;
            // The delete is keyed by both customer code and the record's own CompanyId. The list
            // is reloaded only when the delete succeeds.
            var (success, error) = await CustomerData.DeleteCustomerMasterAsync(c.CariKodu, c.CompanyId);
            if (success) { NotificationService.ShowSuccess(Localizer.Get("Deleted successfully.")); await LoadAsync(); }
            else NotificationService.ShowError(error);
        }
    }
}
