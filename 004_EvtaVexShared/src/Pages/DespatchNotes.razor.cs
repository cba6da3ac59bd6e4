/*
 * Renders an authorised page that lists despatch notes for the signed-in user's company, with two
 * text filters, paging, a table layout, a card layout and edit or delete actions per record. On
 * initialisation it reads the company and user claims, sets the breadcrumb trail and calls
 * LoadAsync, which fetches the filtered list from IDespatchData into filteredRecords. Rendering
 * passes the current page slice of that list to RecordListView, together with render fragments for
 * the toolbar, header, rows and cards, and RecordListView calls back into the paging handlers.
 * Filter text is stored as the user types but applied only when Enter is pressed or the filters
 * are cleared. Deleting a draft reloads the list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages;

/// <summary>
/// Unauthenticated users cannot reach this page, so OnInitializedAsync expects a signed-in
/// principal, though missing claims still fall back to empty strings.
/// </summary>
[Authorize]
[Route("/despatch-notes")]
public class DespatchNotes : ComponentBase
{
    /// <summary>
    /// The framework assigns injected services before OnInitializedAsync runs; the default!
    /// initialiser only silences nullable warnings.
    /// </summary>
    [Inject] private IDespatchData DespatchData { get; set; } = default!;
    [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;

    /// <summary>
    /// Holds the whole result of the last successful load. Filtering happens in the data call, so
    /// this list is already filtered and is only sliced here for paging. After a failed load it
    /// keeps its previous contents.
    /// </summary>
    private List<DespatchNoteMaster> filteredRecords = new();
    /// <summary>
    /// Recomputed on every render from currentPage and pageSize. For example, page 3 with size 20
    /// skips 40 records and takes records 41 to 60; a page past the end yields an empty list.
    /// </summary>
    private List<DespatchNoteMaster> PagedRecords =>
        filteredRecords.Skip((currentPage - 1) * pageSize).Take(pageSize).ToList();

    private string companyId = string.Empty;
    private string userId = string.Empty;
    /// <summary>
    /// Raw filter text bound to the toolbar inputs. It changes on every keystroke but reaches the
    /// data call only in LoadAsync.
    /// </summary>
    private string fNo = string.Empty;
    private string fCustomer = string.Empty;
    /// <summary>
    /// Starts true so the first render, before any data arrives, shows the loading state.
    /// </summary>
    private bool isLoading = true;
    private int currentPage = 1;
    private int pageSize = 20;

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff consistently; they
    /// must not be generated at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent",
            (RenderFragment)(b => b.AddContent(2, Localizer.Get("Despatch Notes"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container-fluid");

        builder.OpenComponent<RecordListView<DespatchNoteMaster>>(5);
        // Only the current page slice is passed here, while TotalItems passes the full count so
        // the list view can work out the number of pages.
        builder.AddComponentParameter(6, "Items", (IReadOnlyList<DespatchNoteMaster>)PagedRecords);
        builder.AddComponentParameter(7, "IsLoading", isLoading);
        // Matches the eight header cells produced by RenderTableHead: seven labelled ones plus the
        // empty actions column.
        builder.AddComponentParameter(8, "ColSpan", 8);
        builder.AddComponentParameter(9, "TotalItems", filteredRecords.Count);
        builder.AddComponentParameter(10, "PageSize", pageSize);
        builder.AddComponentParameter(11, "CurrentPage", currentPage);
        builder.AddComponentParameter(12, "OnPageChanged", EventCallback.Factory.Create<int>(this, HandlePageChanged));
        builder.AddComponentParameter(13, "OnPageSizeChanged", EventCallback.Factory.Create<int>(this, HandlePageSizeChanged));
        builder.AddComponentParameter(14, "Toolbar", (RenderFragment)RenderToolbar);
        builder.AddComponentParameter(15, "PrimaryAction", (RenderFragment)RenderPrimaryAction);
        builder.AddComponentParameter(16, "TableHead", (RenderFragment)RenderTableHead);
        builder.AddComponentParameter(17, "TableRow",
            (RenderFragment<DespatchNoteMaster>)(d => b => RenderTableRow(b, d)));
        builder.AddComponentParameter(18, "Card",
            (RenderFragment<DespatchNoteMaster>)(d => b => RenderCard(b, d)));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderToolbar(RenderTreeBuilder b)
    {
        b.OpenElement(0, "input");
        b.AddAttribute(1, "class", "form-control form-control-sm");
        b.AddAttribute(2, "style", "max-width:180px");
        b.AddAttribute(3, "placeholder", Localizer.Get("Despatch No"));
        // Keyup checks for Enter to run a search. The oninput binder only stores the text, so
        // typing alone never reloads.
        b.AddAttribute(4, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKey));
        b.AddAttribute(5, "value", BindConverter.FormatValue(fNo));
        b.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, v => fNo = v, fNo));
        // Tells the renderer that the browser changes the value attribute itself, so the bound
        // value is not overwritten while typing.
        b.SetUpdatesAttributeName("value");
        b.CloseElement();

        b.OpenElement(7, "input");
        b.AddAttribute(8, "class", "form-control form-control-sm");
        b.AddAttribute(9, "style", "max-width:220px");
        b.AddAttribute(10, "placeholder", Localizer.Get("Customer Name"));
        b.AddAttribute(11, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKey));
        b.AddAttribute(12, "value", BindConverter.FormatValue(fCustomer));
        b.AddAttribute(13, "oninput", EventCallback.Factory.CreateBinder(this, v => fCustomer = v, fCustomer));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();

        b.OpenElement(14, "button");
        b.AddAttribute(15, "class", "btn btn-outline-secondary btn-sm");
        b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFiltersAsync));
        b.AddContent(17, Localizer.Get("Clear Filters"));
        b.CloseElement();
    }

    /// <summary>
    /// Navigates to the creation route; no data is touched here.
    /// </summary>
    private void RenderPrimaryAction(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "class", "btn btn-success btn-sm");
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => NavigationManager.NavigateTo("despatch-notes/new")));
        b.AddContent(3, Localizer.Get("Add New"));
        b.CloseElement();
    }

    private void RenderTableHead(RenderTreeBuilder b)
    {
        b.OpenElement(0, "th");
        b.AddContent(1, Localizer.Get("Despatch No"));
        b.CloseElement();
        b.OpenElement(2, "th");
        b.AddContent(3, Localizer.Get("Despatch Date"));
        b.CloseElement();
        b.OpenElement(4, "th");
        b.AddContent(5, Localizer.Get("Customer Name"));
        b.CloseElement();
        b.OpenElement(6, "th");
        b.AddContent(7, Localizer.Get("Carrier"));
        b.CloseElement();
        b.OpenElement(8, "th");
        b.AddContent(9, Localizer.Get("Vehicle Plate"));
        b.CloseElement();
        b.OpenElement(10, "th");
        b.AddAttribute(11, "class", "text-end");
        b.AddContent(12, Localizer.Get("Grand Total"));
        b.CloseElement();
        b.OpenElement(13, "th");
        b.AddContent(14, Localizer.Get("Status"));
        b.CloseElement();
        // Unlabelled column for the per-row action buttons, given a fixed width.
        b.AddMarkupContent(15, "<th style=\"width:110px\"></th>");
    }

    private void RenderTableRow(RenderTreeBuilder b, DespatchNoteMaster d)
    {
        b.OpenElement(0, "tr");

        b.OpenElement(1, "td");
        b.AddContent(2, d.DespatchNo);
        b.CloseElement();

        b.OpenElement(3, "td");
        // Dates in the year 2000 or earlier, including an unset DateTime whose year is 1, show as
        // blank.
        b.AddContent(4, d.DespatchDate.Year > 2000 ? d.DespatchDate.ToString("yyyy-MM-dd") : "");
        b.CloseElement();

        b.OpenElement(5, "td");
        b.AddContent(6, d.CustomerName);
        b.CloseElement();

        b.OpenElement(7, "td");
        b.AddContent(8, d.CarrierName);
        b.CloseElement();

        b.OpenElement(9, "td");
        b.AddContent(10, d.VehiclePlate);
        b.CloseElement();

        b.OpenElement(11, "td");
        b.AddAttribute(12, "class", "text-end");
        // N2 formats with thousand separators and two decimals in the current culture, e.g. 1234.5
        // becomes 1,234.50 in an English culture, followed by the currency code.
        b.AddContent(13, d.GrandTotal.ToString("N2"));
        b.AddContent(14, " ");
        b.AddContent(15, d.Currency);
        b.CloseElement();

        b.OpenElement(16, "td");
        b.OpenElement(17, "span");
        // Badge colour and label both come from the raw status string. The card back repeats the
        // same pair, so both layouts stay consistent.
        b.AddAttribute(18, "class", "badge bg-" + StatusColor(d.Status));
        b.AddContent(19, Localizer.Get(StatusKey(d.Status)));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(20, "td");
        RenderActions(b, d,
            "btn btn-outline-primary btn-sm py-0 px-1 me-1",
            "btn btn-outline-danger btn-sm py-0 px-1");
        b.CloseElement();

        b.CloseElement();
    }

    private void RenderCard(RenderTreeBuilder b, DespatchNoteMaster d)
    {
        // Each nested fragment below restarts its sequence numbers at zero because it writes into
        // its own fragment, separate from the outer builder.
        b.OpenComponent<FlipCard>(0);
        b.AddComponentParameter(1, "Title", d.DespatchNo);
        b.AddComponentParameter(2, "Accent", "#7C5CFF");
        b.AddComponentParameter(3, "Badge",
            (RenderFragment)(c => c.AddContent(0, Localizer.Get(StatusKey(d.Status)))));
        b.AddComponentParameter(4, "Front", (RenderFragment)(c =>
        {
            c.OpenElement(0, "div");
            c.AddAttribute(1, "class", "flip-card-name");
            c.AddContent(2, d.CustomerName);
            c.CloseElement();
            RenderFlipField(c, Localizer.Get("Despatch Date"),
                d.DespatchDate.Year > 2000 ? d.DespatchDate.ToString("yyyy-MM-dd") : "");
            RenderFlipField(c, Localizer.Get("Grand Total"), d.GrandTotal.ToString("N2") + " " + d.Currency);
        }));
        b.AddComponentParameter(5, "Back", (RenderFragment)(c =>
        {
            RenderFlipField(c, Localizer.Get("Carrier"), d.CarrierName);
            RenderFlipField(c, Localizer.Get("Vehicle Plate"), d.VehiclePlate);

            c.OpenElement(0, "div");
            c.AddAttribute(1, "class", "flip-field");
            c.OpenElement(2, "span");
            c.AddAttribute(3, "class", "flip-field-label");
            c.AddContent(4, Localizer.Get("Status"));
            c.CloseElement();
            c.OpenElement(5, "span");
            c.AddAttribute(6, "class", "flip-field-value");
            c.OpenElement(7, "span");
            c.AddAttribute(8, "class", "badge bg-" + StatusColor(d.Status));
            c.AddContent(9, Localizer.Get(StatusKey(d.Status)));
            c.CloseElement();
            c.CloseElement();
            c.CloseElement();
        }));
        b.AddComponentParameter(6, "Actions", (RenderFragment)(c =>
            RenderActions(c, d, "btn btn-outline-primary btn-sm", "btn btn-outline-danger btn-sm")));
        b.CloseComponent();
    }

    /// <summary>
    /// Emits one label and value pair; a null value renders as empty content.
    /// </summary>
    private static void RenderFlipField(RenderTreeBuilder b, string label, string? value)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "flip-field");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "flip-field-label");
        b.AddContent(4, label);
        b.CloseElement();
        b.OpenElement(5, "span");
        b.AddAttribute(6, "class", "flip-field-value");
        b.AddContent(7, value);
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Shared by table rows and cards, which differ only in button classes. Draft records get an
    /// Update button and a Delete button; any other status gets only a View button. Both buttons
    /// lead to the same edit route, keyed by DespatchNo.
    /// </summary>
    private void RenderActions(RenderTreeBuilder b, DespatchNoteMaster d, string editClass, string deleteClass)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "class", editClass);
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => NavigationManager.NavigateTo("despatch-notes/edit/" + d.DespatchNo)));
        b.AddContent(3, Localizer.Get(d.Status == "draft" ? "Update" : "View"));
        b.CloseElement();

        // The comparison is case-sensitive, so a status of "Draft" is treated as non-draft and
        // gets no delete button.
        if (d.Status == "draft")
        {
            b.OpenComponent<WriteButton>(4);
            b.AddComponentParameter(5, "Class", deleteClass);
            b.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, () => DeleteAsync(d)));
            b.AddComponentParameter(7, "ChildContent",
                (RenderFragment)(c => c.AddContent(0, Localizer.Get("Delete"))));
            b.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // companyId scopes both loading and deletion; a missing claim leaves it empty rather than
        // throwing.
        var auth = await AuthStateProvider.GetAuthenticationStateAsync();
        companyId = auth.User.FindFirst("company_id")?.Value ?? string.Empty;
        // userId is used only when sending deletions.
        userId = auth.User.FindFirst("sub")?.Value
              ?? auth.User.FindFirst("sub")?.Value ?? string.Empty;

        BreadcrumbService.Set(
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Operations")),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Despatch Notes")));

        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // StateHasChanged forces a render before the await so the loading state shows during the
        // fetch.
        isLoading = true;
        StateHasChanged();
        try
        {
            // Blank or whitespace-only filters are sent as null, so they do not restrict the
            // query.
            filteredRecords = await DespatchData.GetDespatchNotesAsync(
                companyId,
                string.IsNullOrWhiteSpace(fNo) ? null : fNo,
                string.IsNullOrWhiteSpace(fCustomer) ? null : fCustomer,
                null);
            // Resets to page 1 after each successful load, because the new result set may be
            // shorter than the old page position.
            currentPage = 1;
        }
        catch
        {
            // Any exception is caught and shown as a generic message; filteredRecords then keeps
            // what it held before.
            NotificationService.ShowError(Localizer.Get("An error occurred while loading the page."));
        }
        finally
        {
            // Cleared in finally so a failed load never leaves the page stuck in the loading
            // state. The re-render after the event handler or initialisation shows the result.
            isLoading = false;
        }
    }

    private async Task OnSearchKey(KeyboardEventArgs e)
    {
        // Other keys are ignored.
        if (e.Key == "Enter") await LoadAsync();
    }

    private async Task ClearFiltersAsync()
    {
        // Both filters are cleared before reloading so the query runs unfiltered.
        fNo = string.Empty;
        fCustomer = string.Empty;
        await LoadAsync();
    }

    private void HandlePageChanged(int page) => currentPage = page;
    /// <summary>
    /// Resetting to page 1 keeps the current page in range. For example, moving from page 5 at size
    /// 20 to size 100 would otherwise skip 400 records and show nothing for a shorter list.
    /// </summary>
    private void HandlePageSizeChanged(int size) { pageSize = size; currentPage = 1; }

    private async Task DeleteAsync(DespatchNoteMaster d)
    {
        // Declining the prompt returns before any data call.
        bool confirmed = await NotificationService.AskConfirmationAsync(
            Localizer.Get("Do you confirm deletion?") + $" ({d.DespatchNo})");
        if (!confirmed) return;

        // The delete call returns a success flag and an error message instead of throwing; on
        // failure that message is shown unchanged.
        var (success, error) = await DespatchData.DeleteDespatchNoteAsync(d.DespatchNo, companyId, userId);
        if (success)
        {
            NotificationService.ShowSuccess(Localizer.Get("Deleted successfully."));
            // Reloading refreshes the list with the current filters and returns to page 1.
            await LoadAsync();
        }
        else NotificationService.ShowError(error);
    }

    /// <summary>
    /// Any status not listed here, including one with different casing, falls back to the grey
    /// secondary badge.
    /// </summary>
    private static string StatusColor(string s) => s switch
    {
        "draft"    => "secondary",
        "issued"   => "primary",
        "sent"     => "info",
        "accepted" => "success",
        "rejected" => "danger",
        _          => "secondary"
    };

    /// <summary>
    /// Unknown statuses are passed to the localizer unchanged, as their own key.
    /// </summary>
    private static string StatusKey(string s) => s switch
    {
        "draft"    => "Draft",
        "issued"   => "Issued",
        "sent"     => "Sent",
        "accepted" => "Accepted",
        "rejected" => "Rejected",
        _          => s
    };
}
