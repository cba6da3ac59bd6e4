// Stand-in for Blazor-ApexCharts' ApexPointSeries<TItem> component, with only the parameters
// 004_EvtaVexShared/src/Pages/Home.razor.cs passes. It draws nothing itself: it turns its items
// into points (XValue as the label, YValue as the value) and hands them to the enclosing ApexChart.
using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace ApexCharts;

public class ApexPointSeries<TItem> : ComponentBase, IDisposable where TItem : class
{
    [CascadingParameter] private ApexChart<TItem>? Chart { get; set; }

    [Parameter] public IEnumerable<TItem>? Items { get; set; }
    [Parameter] public string? Name { get; set; }
    [Parameter] public SeriesType SeriesType { get; set; }
    [Parameter] public Func<TItem, object>? XValue { get; set; }
    [Parameter] public Func<TItem, decimal?>? YValue { get; set; }

    internal IReadOnlyList<ChartPoint> Points { get; private set; } = [];

    protected override void OnParametersSet()
    {
        if (Chart == null)
            throw new InvalidOperationException($"{nameof(ApexPointSeries<TItem>)} must be placed inside an {nameof(ApexChart<TItem>)}.");
        var points = (Items ?? []).Select(i => new ChartPoint(Label(XValue?.Invoke(i)), YValue?.Invoke(i))).ToList();
        // The chart is told only when the points differ, so its re-render (which sets these
        // parameters again) ends here.
        if (!Chart.Has(this) || !points.SequenceEqual(Points))
        {
            Points = points;
            Chart.SeriesChanged(this);
        }
    }

    /// <summary>A date without a time shows as a short date, anything else as its text.</summary>
    private static string Label(object? x) => x switch
    {
        null => string.Empty,
        DateTime d when d.TimeOfDay == TimeSpan.Zero => d.ToString("d", CultureInfo.CurrentCulture),
        DateOnly d => d.ToString("d", CultureInfo.CurrentCulture),
        _ => Convert.ToString(x, CultureInfo.CurrentCulture) ?? string.Empty
    };

    public void Dispose() => Chart?.RemoveSeries(this);
}

/// <summary>One point of a series: its label and its value (null: no value).</summary>
internal readonly record struct ChartPoint(string Label, decimal? Y);
