/*
 * Renders a page-size select, a total count and a row of page buttons, and only raises
 * OnPageChanged or OnPageSizeChanged; the parent must store the new value and pass it back as
 * CurrentPage or PageSize. The page count and the five-button window are recomputed on every
 * render from TotalItems, PageSize and CurrentPage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Layout;

/// <summary>
/// Pager under a list: the page size, the row count and the page buttons (previous, up to five
/// numbers around the current page, next). It only reports the choice; the caller pages its rows.
/// </summary>
public class Pagination : ComponentBase
{
    /// <summary>
    /// Fixed choices; the current PageSize is merged in at render time.
    /// </summary>
    private static readonly int[] Sizes = { 10, 20, 50, 100 };

    [Parameter]
    public int TotalItems { get; set; }

    [Parameter]
    public int PageSize { get; set; } = 20;

    /// <summary>From 1.</summary>
    [Parameter]
    public int CurrentPage { get; set; } = 1;

    [Parameter]
    public EventCallback<int> OnPageChanged { get; set; }

    [Parameter]
    public EventCallback<int> OnPageSizeChanged { get; set; }

    /// <summary>
    /// At least one page, and a PageSize below 1 is treated as 1; e.g. 45 items at 20 per page give
    /// ceil(2.25) = 3 pages, and 0 items give 1.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(TotalItems / (double)Math.Max(1, PageSize)));

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var pages = TotalPages;
        // Keeps an out-of-range CurrentPage from moving the window or the disabled states.
        var current = Math.Clamp(CurrentPage, 1, pages);
        // Centres the window on the current page but shifts it left near the end; with 10 pages,
        // page 5 gives 3..7, page 10 gives 6..10, page 1 gives 1..5.
        var first = Math.Max(1, Math.Min(current - 2, pages - 4));
        // With fewer than five pages the window is simply 1..pages, e.g. 3 pages give 1..3.
        var last = Math.Min(pages, first + 4);

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "d-flex justify-content-between align-items-center flex-wrap gap-2 mt-2");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "d-flex align-items-center gap-2");
        __builder.OpenElement(4, "select");
        __builder.AddAttribute(5, "class", "form-select form-select-sm w-auto");
        __builder.AddAttribute(6, "aria-label", Localizer.Get("Page size"));
        __builder.AddAttribute(7, "value", PageSize.ToString());
        __builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeSize));
        // A PageSize outside the fixed list, such as 25, is added as its own option so the select
        // can show it; Union drops the duplicate when it is already listed.
        foreach (var size in Sizes.Union(new[] { PageSize }).OrderBy(s => s))
        {
            __builder.OpenElement(9, "option");
            __builder.AddAttribute(10, "value", size.ToString());
            __builder.AddContent(11, size);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.OpenElement(12, "span");
        __builder.AddAttribute(13, "class", "text-muted small");
        __builder.AddContent(14, Localizer.Get("Total") + ": " + TotalItems);
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(15, "nav");
        __builder.AddAttribute(16, "aria-label", Localizer.Get("Pages"));
        __builder.OpenElement(17, "ul");
        __builder.AddAttribute(18, "class", "pagination pagination-sm mb-0");
        PageItem(__builder, 19, "‹", current - 1, current <= 1, false, Localizer.Get("Previous"));
        for (var page = first; page <= last; page++)
        {
            // Every number button shares sequence 20; PageItem opens a region, so each call gets
            // its own sequence space.
            PageItem(__builder, 20, page.ToString(), page, false, page == current, null);
        }
        PageItem(__builder, 21, "›", current + 1, current >= pages, false, Localizer.Get("Next"));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();
    }

    /// <summary>
    /// Each button's click calls GoTo with the page passed in; since page is a parameter, every
    /// closure keeps its own value rather than the loop variable.
    /// </summary>
    private void PageItem(RenderTreeBuilder __builder, int seq, string text, int page, bool disabled, bool active, string? label)
    {
        __builder.OpenRegion(seq);
        __builder.OpenElement(0, "li");
        __builder.AddAttribute(1, "class", "page-item" + (disabled ? " disabled" : "") + (active ? " active" : ""));
        __builder.OpenElement(2, "button");
        __builder.AddAttribute(3, "type", "button");
        __builder.AddAttribute(4, "class", "page-link");
        __builder.AddAttribute(5, "disabled", disabled);
        __builder.AddAttribute(6, "aria-label", label);
        // Blazor omits an attribute whose value is null, so aria-current appears only on the
        // active page.
        __builder.AddAttribute(7, "aria-current", active ? "page" : null);
        __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTo(page)));
        __builder.AddContent(9, text);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseRegion();
    }

    /// <summary>
    /// Ignores pages outside 1..TotalPages and the page already set, so clicks on disabled arrows
    /// or the active number raise nothing.
    /// </summary>
    private Task GoTo(int page) =>
        page < 1 || page > TotalPages || page == CurrentPage ? Task.CompletedTask : OnPageChanged.InvokeAsync(page);

    /// <summary>
    /// Raises the event only for a parsed positive size different from the current one.
    /// </summary>
    private Task ChangeSize(ChangeEventArgs e) =>
        int.TryParse(e.Value?.ToString(), out var size) && size > 0 && size != PageSize
            ? OnPageSizeChanged.InvokeAsync(size)
            : Task.CompletedTask;
}
