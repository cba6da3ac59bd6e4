// Stand-in for Blazor-ApexCharts' ApexChart<TItem> component, with only the parameters
// 004_EvtaVexShared/src/Pages/Home.razor.cs passes (Height, Options, ChildContent). Its series
// (ApexPointSeries in ChildContent) hand it their points, and it draws them as inline SVG: an area
// chart, a bar chart (horizontal or vertical) or a donut, chosen by the first series' SeriesType,
// with axis labels, data labels and a legend as the options ask.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ApexCharts;

public class ApexChart<TItem> : ComponentBase where TItem : class
{
    private const double DefaultHeight = 300;
    private readonly List<ApexPointSeries<TItem>> _series = [];

    /// <summary>Height in pixels: a number, or text such as "320" or "320px".</summary>
    [Parameter] public object? Height { get; set; }
    [Parameter] public ApexChartOptions<TItem>? Options { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal bool Has(ApexPointSeries<TItem> series) => _series.Contains(series);

    internal void SeriesChanged(ApexPointSeries<TItem> series)
    {
        if (!_series.Contains(series)) _series.Add(series);
        StateHasChanged();
    }

    internal void RemoveSeries(ApexPointSeries<TItem> series)
    {
        if (_series.Remove(series)) StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "apexcharts-canvas");
        builder.OpenComponent<CascadingValue<ApexChart<TItem>>>(2);
        builder.AddComponentParameter(3, "Value", this);
        builder.AddComponentParameter(4, "IsFixed", true);
        builder.AddComponentParameter(5, "ChildContent", ChildContent);
        builder.CloseComponent();
        if (_series.Count > 0)
        {
            var o = Options;
            var look = new ChartLook(
                Colors: o?.Colors is { Count: > 0 } c ? c : null,
                Smooth: o?.Stroke?.Curve == Curve.Smooth,
                DataLabels: o?.DataLabels?.Enabled,
                LegendShow: o?.Legend?.Show,
                LegendTop: o?.Legend?.Position == LegendPosition.Top,
                Horizontal: o?.PlotOptions?.Bar?.Horizontal == true,
                BorderRadius: o?.PlotOptions?.Bar?.BorderRadius ?? 0);
            var series = _series.Select(s => new ChartSeries(s.Name ?? string.Empty, s.SeriesType, s.Points)).ToList();
            builder.AddMarkupContent(6, SvgChart.Render(ParseHeight(Height), series, look));
        }
        builder.CloseElement();
    }

    private static double ParseHeight(object? height)
    {
        var h = height switch
        {
            int i => i,
            long l => l,
            double d => d,
            decimal m => (double)m,
            string s when double.TryParse(s.Trim().Replace("px", string.Empty), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var v) => v,
            _ => DefaultHeight
        };
        return h > 0 ? h : DefaultHeight;
    }
}
