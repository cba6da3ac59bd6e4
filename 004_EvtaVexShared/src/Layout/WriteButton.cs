using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Layout;

/// <summary>
/// Any control that mutates data. Disables itself and shows a tooltip when
/// the account is read-only, so every page grays out save/delete/import
/// consistently without each one injecting the read-only state.
/// </summary>
public class WriteButton : ComponentBase
{
    /// <summary>
    /// The read-only state is read on every render. A parameter-free re-render after the
    /// subscription state changes is enough to update the disabled and title attributes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", Type);
        __builder.AddAttribute(2, "class", Class);
        // Read-only wins over the caller: Disabled=false cannot re-enable the button while the
        // account is read-only.
        __builder.AddAttribute(3, "disabled", Disabled || ReadOnlyState.IsReadOnly);
        __builder.AddAttribute(4, "title", Tooltip);
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
        // Extra attributes are added after the fixed ones, so a caller-supplied attribute with the
        // same name, such as "disabled", can override the read-only disabling.
        __builder.AddMultipleAttributes(6, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string,object>>>(@Extra));
        __builder.AddContent(7, ChildContent);
        __builder.CloseElement();
    }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string Class { get; set; } = "btn btn-primary";

    [Parameter]
    public string Type { get; set; } = "button";

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>
    /// Collects any unmatched attribute (id, aria-*, data-*) and forwards it to the button element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? Extra { get; set; }

    [Inject]
    private IReadOnlyState ReadOnlyState { get; set; } = null!;

    /// <summary>Localized read-only message — overrides the caller's title while read-only.</summary>
    private string? Tooltip => ReadOnlyState.IsReadOnly
        ? Localizer.Get("Your subscription has expired — data is read-only. Renew to save changes.")
        : Title;
}
