/*
 * Forwards column filter edits and actions to a parent component. Value and date-operator changes
 * go out through FilterValueChanged and DateOpChanged. Apply, clear and close are raised as
 * parameterless callbacks. No state is stored here, so the parent must pass updated values back
 * in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Layout;

public partial class ColFilterModal : ComponentBase
{
    [Parameter] public string? FilterCol { get; set; }
    [Parameter] public string Label { get; set; } = string.Empty;
    [Parameter] public string FieldType { get; set; } = "string";
    [Parameter] public string FilterValue { get; set; } = string.Empty;
    [Parameter] public string DateOp { get; set; } = "=";
    [Parameter] public EventCallback<string> FilterValueChanged { get; set; }
    [Parameter] public EventCallback<string> DateOpChanged { get; set; }
    [Parameter] public EventCallback FilterApplied { get; set; }
    [Parameter] public EventCallback FilterCleared { get; set; }
    [Parameter] public EventCallback Closed { get; set; }

    private Task HandleClose() => Closed.InvokeAsync();
    private Task HandleApply() => FilterApplied.InvokeAsync();
    private Task HandleClear() => FilterCleared.InvokeAsync();

    /// <summary>
    /// A null change value falls back to "=", matching the DateOp default.
    /// </summary>
    private Task OnDateOpChange(ChangeEventArgs e) =>
        DateOpChanged.InvokeAsync(e.Value?.ToString() ?? "=");

    /// <summary>
    /// A null change value becomes an empty string rather than null.
    /// </summary>
    private Task OnFilterValueChange(ChangeEventArgs e) =>
        FilterValueChanged.InvokeAsync(e.Value?.ToString() ?? string.Empty);

    /// <summary>
    /// Enter applies and Escape closes; any other key is ignored. The comparison is exact, so the
    /// DOM key names must match in case.
    /// </summary>
    private async Task HandleKey(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await FilterApplied.InvokeAsync();
        else if (e.Key == "Escape") await Closed.InvokeAsync();
    }
}
