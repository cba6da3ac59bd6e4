/*
 * Renders a Bootstrap row of responsive card columns in one of three states. While IsLoading, it
 * emits SkeletonCount placeholder cards. Otherwise it emits one column per entry of Items, drawn
 * through the ChildContent template. If Items is empty, it shows a localized "No records found."
 * notice. SkeletonHeight is set as a CSS custom property on the row, and each placeholder reads
 * its height from it.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Layout;

public class CardGrid<TItem> : ComponentBase
{
    [Parameter, EditorRequired] public RenderFragment<TItem> ChildContent { get; set; } = default!;
    [Parameter] public bool IsLoading { get; set; } = false;
    /// <summary>
    /// A value of zero or less runs the loop no times, leaving an empty row while loading.
    /// </summary>
    [Parameter] public int SkeletonCount { get; set; } = 8;
    /// <summary>
    /// Must be non-null whenever IsLoading is false, because Count is read directly.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<TItem> Items { get; set; } = Array.Empty<TItem>();
    [Parameter] public string SkeletonHeight { get; set; } = "240px";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) { __builder.OpenElement(0, "div");
__builder.AddAttribute(1, "class", "row");
// The string is concatenated as given. For example, "300px" yields --flip-skeleton-h:300px;.
__builder.AddAttribute(2, "style", "--flip-skeleton-h:" + SkeletonHeight + ";");

 // Loading takes precedence over Items, so any existing items are hidden until IsLoading turns
 // false.
 if (IsLoading)
{
    for (int i = 0; i < SkeletonCount; i++)
    {
        __builder.AddMarkupContent(3, "<div class=\"col-xl-3 col-lg-4 col-md-6 mb-3\"><div class=\"flip-card-face placeholder-glow\" style=\"height:var(--flip-skeleton-h);\"><div class=\"flip-card-header\"><span class=\"placeholder col-6\"></span></div>\r\n                    <div class=\"flip-card-body\"><span class=\"placeholder col-9 d-block mb-2\"></span>\r\n                        <span class=\"placeholder col-7 d-block mb-1\"></span>\r\n                        <span class=\"placeholder col-8 d-block mb-1\"></span>\r\n                        <span class=\"placeholder col-5 d-block\"></span></div></div></div>");
    }
}
else if (Items.Count > 0)
{
 foreach (var item in Items)
{
     __builder.OpenElement(4, "div");
    __builder.AddAttribute(5, "class", "col-xl-3 col-lg-4 col-md-6 mb-3");
    // ChildContent is called once per item with no null check, so callers must supply it.
    __builder.AddContent(6, ChildContent(item));
    __builder.CloseElement();
}
}
else
{
 __builder.OpenElement(7, "div");
__builder.AddAttribute(8, "class", "col-12");
__builder.OpenElement(9, "div");
__builder.AddAttribute(10, "class", "alert alert-light border text-center text-muted my-2");
__builder.AddContent(11, EvtaVex.Shared.Resources.Localization.Localizer.Get("No records found."));
__builder.CloseElement();
__builder.CloseElement();
}
     __builder.CloseElement(); }
}
