/*
 * Renders the layout for pages that use it. The routed page's Body goes inside a full-height flex
 * column shell, followed by a sibling error element whose message and reload link text come from
 * Localizer.Get.
 */
using Microsoft.AspNetCore.Components;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Layout;

/// <summary>
/// Uses no parameters of its own beyond the Body supplied by LayoutComponentBase.
/// </summary>
public class AuthLayout : LayoutComponentBase
{
    /// <summary>
    /// Each sequence number is a fixed literal tied to its source position, which Blazor uses to
    /// diff renders. Keep them unique and increasing when editing.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) { __builder.OpenElement(0, "div");
__builder.AddAttribute(1, "class", "auth-shell d-flex flex-column min-vh-100 bg-light");
__builder.OpenElement(2, "main");
__builder.AddAttribute(3, "class", "flex-grow-1");
__builder.AddContent(4, Body);
__builder.CloseElement();
__builder.CloseElement();
__builder.AddMarkupContent(5, "\r\n\r\n");
__builder.OpenElement(6, "div");
// Blazor looks for an element with this id to show when an unhandled error occurs.
__builder.AddAttribute(7, "id", "blazor-error-ui");
__builder.AddAttribute(8, "data-nosnippet");
__builder.AddContent(9, EvtaVex.Shared.Resources.Localization.Localizer.Get("An unhandled error has occurred."));
__builder.AddMarkupContent(10, "\r\n    ");
__builder.OpenElement(11, "a");
__builder.AddAttribute(12, "href", ".");
__builder.AddAttribute(13, "class", "reload");
__builder.AddContent(14, EvtaVex.Shared.Resources.Localization.Localizer.Get("Reload"));
__builder.CloseElement();
__builder.AddMarkupContent(15, "\r\n    ");
__builder.AddMarkupContent(16, "<span class=\"dismiss\">🗙</span>");
__builder.CloseElement(); }
}
