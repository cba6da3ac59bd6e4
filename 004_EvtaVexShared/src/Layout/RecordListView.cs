/*
 * Renders a paged record list as either a table or a card grid, picking the layout from the
 * injected ViewModeService rather than from a parameter. Rendering runs top to bottom: an optional
 * toolbar, then the list body, then pagination. The body shows a spinner until the preference is
 * ready, then a card grid, a table skeleton while loading, or the table itself. The component
 * subscribes to ViewMode.Changed on init and unsubscribes in Dispose, so a switch made by any
 * toggle re-renders this list. After each render it calls the browser function syncTableScroll
 * when the wide-scroll table is on screen.
 */
namespace EvtaVex.Shared.Layout;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

public class RecordListView<TItem> : ComponentBase, IDisposable
{
    /// <summary>Strings carregadas — o Blazor faz HTML-encode, sem inserção direta.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // When ShowToolbar is false the view toggle is gone too, so users cannot switch layout
        // from this list.
        if (ShowToolbar)
        {
            // Toolbar: search/filters on the left, top-right buttons together.
            __builder.OpenElement(0, "div");
            // justify-content-between pushes the tools group to the left and PrimaryAction to the
            // right edge.
            __builder.AddAttribute(1, "class", "record-toolbar d-flex justify-content-between align-items-center mb-2 gap-2 flex-wrap");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "record-toolbar-tools d-flex gap-2 align-items-center flex-wrap");
            __builder.AddContent(4, Toolbar);
            if (!Collapsed)
            {
                // Column selection only applies to the table view.
                if (!ViewMode.IsCard)
                {
                    __builder.AddContent(5, ColumnToggle);
                }
                // The toggle holds no state of its own: it shows ViewMode.IsCard and sends clicks
                // straight to the service. The callback's receiver is this component, so Blazor
                // re-renders the list once SetIsCardAsync completes.
                __builder.OpenComponent<EvtaVex.Shared.Layout.ViewToggle>(6);
                __builder.AddComponentParameter(7, "IsCard", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(ViewMode.IsCard));
                __builder.AddComponentParameter(8, "IsCardChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<System.Boolean>>(EventCallback.Factory.Create<System.Boolean>(this, ViewMode.SetIsCardAsync)));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            if (!Collapsed)
            {
                __builder.AddContent(9, PrimaryAction);
            }
            __builder.CloseElement();
        } if (!Collapsed)
        {
            // The readiness check comes before the card/table choice, so neither layout renders
            // from a default value that may later flip.
            if (!ViewMode.IsReady)
            {
                // Wait for the saved preference — never flash the wrong layout.
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "d-flex justify-content-center my-4");
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "spinner-border text-primary");
                __builder.AddAttribute(14, "role", "status");
                __builder.OpenElement(15, "span");
                __builder.AddAttribute(16, "class", "visually-hidden");
                __builder.AddContent(17, Localizer.Get("Loading..."));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (ViewMode.IsCard)
            {
                // A null CardFilters renders no wrapper, so no empty margin is left above the
                // grid.
                if (CardFilters != null)
                {
                    __builder.OpenElement(18, "div");
                    __builder.AddAttribute(19, "class", "flip-card-filters mb-2");
                    __builder.AddContent(20, CardFilters);
                    __builder.CloseElement();
                }
                // In card view CardGrid gets IsLoading and the skeleton settings, and shows its
                // own placeholders. The table path instead picks PageSkeleton itself.
                __builder.OpenComponent<EvtaVex.Shared.Layout.CardGrid<TItem>>(21);
                __builder.AddComponentParameter(22, "Items", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<TItem>>(Items));
                __builder.AddComponentParameter(23, "IsLoading", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(IsLoading));
                __builder.AddComponentParameter(24, "SkeletonCount", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(SkeletonCount));
                __builder.AddComponentParameter(25, "SkeletonHeight", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(SkeletonHeight));
                // Each item is wrapped in the caller's Card fragment, so CardGrid decides
                // placement while the caller decides content.
                __builder.AddAttribute(26, "ChildContent", (RenderFragment<TItem>)((item) => (__builder2) => {
                    __builder2.AddContent(27, Card(item));
                }));
                __builder.CloseComponent();
            }
            else if (IsLoading)
            {
                // Rows comes from SkeletonCount. With the default PageSize of 20 this gives 8
                // placeholder rows, and Columns follows ColSpan so the skeleton matches the real
                // table width.
                __builder.OpenComponent<EvtaVex.Shared.Layout.PageSkeleton>(28);
                __builder.AddComponentParameter(29, "Kind", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaVex.Shared.Layout.PageSkeletonKind>(PageSkeletonKind.Table));
                __builder.AddComponentParameter(30, "Rows", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(SkeletonCount));
                __builder.AddComponentParameter(31, "Columns", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(ColSpan));
                __builder.CloseComponent();
            }
            else
            {
                if (WideScroll)
                {
                    // These fixed element ids are in the markup before OnAfterRenderAsync calls
                    // syncTableScroll, which runs only under the same conditions that produce this
                    // branch.
                    __builder.AddMarkupContent(32, "<div id=\"table-scroll-top\" class=\"table-scroll\"><div id=\"table-scroll-top-inner\"></div></div>\r\n    ");
                    __builder.OpenElement(33, "div");
                    __builder.AddAttribute(34, "class", "table-responsive table-scroll-main");
                    __builder.AddAttribute(35, "id", "table-scroll-main");
                    __builder.AddContent(36, TableMarkup);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(37, "div");
                    __builder.AddAttribute(38, "class", "table-responsive");
                    __builder.AddContent(39, TableMarkup);
                    __builder.CloseElement();
                }
            }
        }
        // Pagination also renders while loading or while the view preference is pending, so page
        // controls stay in place between loads.
        if (ShowPagination && !Collapsed)
        {
            __builder.OpenComponent<EvtaVex.Shared.Layout.Pagination>(40);
            __builder.AddComponentParameter(41, "TotalItems", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(TotalItems));
            __builder.AddComponentParameter(42, "PageSize", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(PageSize));
            __builder.AddComponentParameter(43, "CurrentPage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(CurrentPage));
            // Page changes go straight to the parent's callbacks. The parent must load the new
            // page and pass back CurrentPage and Items.
            __builder.AddComponentParameter(44, "OnPageChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<System.Int32>>(EventCallback.Factory.Create<System.Int32>(this, OnPageChanged)));
            __builder.AddComponentParameter(45, "OnPageSizeChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<System.Int32>>(EventCallback.Factory.Create<System.Int32>(this, OnPageSizeChanged)));
            __builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds the table: a single header row filled by TableHead, one TableRow per item, and an
    /// empty-state row when there are no items.
    /// </summary>
    private RenderFragment TableMarkup => __builder =>
    {
        __builder.OpenElement(46, "table");
        __builder.AddAttribute(47, "class", "table table-sm table-bordered record-table");
        __builder.AddAttribute(48, "style", "font-size:0.82rem;");
        __builder.OpenElement(49, "thead");
        __builder.OpenElement(50, "tr");
        __builder.AddContent(51, TableHead);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(52, "\r\n            ");
        __builder.OpenElement(53, "tbody");
        // Items is never filtered or sliced here, so the caller passes only the current page.
        foreach (var item in Items)
        {
            __builder.AddContent(54, TableRow(item));
        }
        // This branch is reached only when IsLoading is false, because loading takes the skeleton
        // path. So "No records found." never shows during a load.
        if (Items.Count == 0)
        {
            __builder.OpenElement(55, "tr");
            __builder.OpenElement(56, "td");
            // colspan uses ColSpan. If it is smaller than the real column count, the message cell
            // covers only part of the row.
            __builder.AddAttribute(57, "colspan", ColSpan);
            __builder.AddAttribute(58, "class", "text-center text-muted");
            __builder.AddContent(59, Localizer.Get("No records found."));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// The content is placed inside a single tr, so it should produce header cells only.
    /// </summary>
    [Parameter, EditorRequired]
    public RenderFragment TableHead { get; set; } = null!;

    /// <summary>
    /// This fragment goes straight into tbody, so it must emit its own tr.
    /// </summary>
    [Parameter, EditorRequired]
    public RenderFragment<TItem> TableRow { get; set; } = null!;

    /// <summary>Card for one record, used when card view is selected.</summary>
    [Parameter, EditorRequired]
    public RenderFragment<TItem> Card { get; set; } = null!;

    /// <summary>True while data is loading. Shows skeleton rows in table view
    /// and skeleton cards in card view instead of "No records found."</summary>
    [Parameter]
    public bool IsLoading { get; set; }

    /// <summary>Long tables set this to show the top sync scrollbar.</summary>
    [Parameter]
    public bool WideScroll { get; set; }

    /// <summary>
    /// The empty-array default means a render before the caller sets Items shows the empty-state
    /// row rather than failing in the loop.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<TItem> Items { get; set; } = Array.Empty<TItem>();

    /// <summary>Columns shown in table view — keeps the empty-state cell and skeleton aligned.</summary>
    [Parameter]
    public int ColSpan { get; set; } = 1;

    /// <summary>
    /// With the default true, the toolbar and its view toggle appear unless the caller opts out.
    /// </summary>
    [Parameter]
    public bool ShowToolbar { get; set; } = true;

    [Parameter]
    public RenderFragment? Toolbar { get; set; }

    /// <summary>Column checkbox dropdown — rendered between the toolbar tools and
    /// the view toggle, table view only (cards show attributes directly).</summary>
    [Parameter]
    public RenderFragment? ColumnToggle { get; set; }

    /// <summary>Card-view filters (date range, etc). Shown only in card view.</summary>
    [Parameter]
    public RenderFragment? CardFilters { get; set; }

    /// <summary>
    /// Rendered only while not collapsed, to the right of the tools group.
    /// </summary>
    [Parameter]
    public RenderFragment? PrimaryAction { get; set; }

    /// <summary>Card height while loading in card view.</summary>
    [Parameter]
    public string SkeletonHeight { get; set; } = "240px";

    /// <summary>When true only the toolbar tools are shown; the view toggle, primary
    /// action, list body and pagination are hidden.</summary>
    [Parameter]
    public bool Collapsed { get; set; }

    /// <summary>
    /// Pagination also needs TotalItems, PageSize and CurrentPage, all of which are passed straight
    /// through.
    /// </summary>
    [Parameter]
    public bool ShowPagination { get; set; } = true;

    /// <summary>Total record count passed to the pagination control.</summary>
    [Parameter]
    public int TotalItems { get; set; }

    /// <summary>
    /// PageSize also sets SkeletonCount through Math.Clamp(PageSize, 1, 8): 20 gives 8, 5 gives 5
    /// and 0 gives 1.
    /// </summary>
    [Parameter]
    public int PageSize { get; set; } = 20;

    [Parameter]
    public int CurrentPage { get; set; } = 1;

    [Parameter]
    public EventCallback<int> OnPageChanged { get; set; }

    [Parameter]
    public EventCallback<int> OnPageSizeChanged { get; set; }

    /// <summary>Skeleton card count — the page size, capped at 8.</summary>
    private int SkeletonCount => Math.Clamp(PageSize, 1, 8);

    /// <summary>
    /// Used only for the syncTableScroll call after render.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    /// <summary>Shared table/card view preference.</summary>
    [Inject]
    private ViewModeService ViewMode { get; set; } = null!;

    /// <summary>
    /// The handler is attached before awaiting initialization, so a Changed event raised while the
    /// preference loads still reaches this component.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ViewMode.Changed += OnViewModeChanged;
        await ViewMode.EnsureInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // If the preference is still not ready after the first render, initialization is tried
        // again. StateHasChanged then swaps the spinner for the chosen layout.
        if (firstRender && !ViewMode.IsReady)
        {
            await ViewMode.EnsureInitializedAsync();
            StateHasChanged();
        }

        // These conditions match the branch that renders the table-scroll elements. The call runs
        // after every qualifying render, so the scrollbar is re-synced after data or page changes.
        if (WideScroll && !Collapsed && ViewMode.IsReady && !ViewMode.IsCard && !IsLoading)
        {
            try
            {
                await JS.InvokeVoidAsync("syncTableScroll");
            }
            catch (JSDisconnectedException)
            {
                // circuit gone during enhanced navigation
            }
        }
    }

    /// <summary>
    /// The callback may run outside the Blazor sync context, so re-rendering goes through InvokeAsync.
    /// </summary>
    private void OnViewModeChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing stops the service's event from reaching this component once it is disposed.
    /// Without it, Changed would still call StateHasChanged on a removed list.
    /// </summary>
    public void Dispose() => ViewMode.Changed -= OnViewModeChanged;
}
