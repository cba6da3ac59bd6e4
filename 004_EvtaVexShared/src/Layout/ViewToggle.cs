/*
 * Draws a two-button group that switches between table and card view. IsCard sets which button
 * looks pressed through its classes and aria-pressed. Each click calls Set, which reports the new
 * value through IsCardChanged only when it differs from the current one. The parent owns the value
 * and must pass it back for the buttons to update.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Layout;

/// <summary>
/// Table / card switch shared by every list page —
/// <see cref="IsCardChanged"/> two-way-binds the page's flag.
/// </summary>
public class ViewToggle : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "btn-group btn-group-sm");
        __builder.AddAttribute(2, "role", "group");
        __builder.AddAttribute(3, "aria-label", Localizer.Get("View"));
        __builder.OpenElement(4, "button");
        __builder.AddAttribute(5, "type", "button");
        // The active button uses the filled btn-secondary style and the other uses the outline
        // style. The card button below mirrors this logic.
        __builder.AddAttribute(6, "class", "btn btn-view-toggle " + (IsCard ? "btn-outline-secondary" : "btn-secondary"));
        // aria-pressed is the inverse of IsCard here, so screen readers report which layout is
        // active.
        __builder.AddAttribute(7, "aria-pressed", !IsCard);
        __builder.AddAttribute(8, "title", Localizer.Get("Table"));
        __builder.AddAttribute(9, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
        {
         return Set(false);
        }));
        // The icon is hidden from assistive technology, and the visually-hidden span gives the
        // button its accessible name.
        __builder.AddMarkupContent(10, "<span class=\"bi bi-table\" aria-hidden=\"true\"></span>\r\n        ");
        __builder.OpenElement(11, "span");
        __builder.AddAttribute(12, "class", "visually-hidden");
        __builder.AddContent(13, Localizer.Get("Table"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\r\n    ");
        __builder.OpenElement(15, "button");
        __builder.AddAttribute(16, "type", "button");
        __builder.AddAttribute(17, "class", "btn btn-view-toggle " + (IsCard ? "btn-secondary" : "btn-outline-secondary"));
        __builder.AddAttribute(18, "aria-pressed", IsCard);
        __builder.AddAttribute(19, "title", Localizer.Get("Card"));
        __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
        {
         return Set(true);
        }));
        __builder.AddMarkupContent(21, "<span class=\"bi bi-grid-3x2-gap\" aria-hidden=\"true\"></span>\r\n        ");
        __builder.OpenElement(22, "span");
        __builder.AddAttribute(23, "class", "visually-hidden");
        __builder.AddContent(24, Localizer.Get("Card"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Parameter]
    public bool IsCard { get; set; }

    [Parameter]
    public EventCallback<bool> IsCardChanged { get; set; }

    /// <summary>
    /// Clicking the button that is already active returns a completed task without raising the
    /// callback, so the parent gets no redundant update or re-render. IsCard is not changed here,
    /// and the styling updates only when the parent sends the new value back.
    /// </summary>
    private Task Set(bool isCard)
    {
        return IsCard == isCard ? Task.CompletedTask : IsCardChanged.InvokeAsync(isCard);
    }
}
