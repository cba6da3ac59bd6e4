// Part of the stand-in for Blazor-ApexCharts (see ApexChart.cs): draws the series as inline SVG
// markup. Coordinates use a 600-unit-wide view box scaled to the container's width; labels and
// the legend carry the series' own texts, HTML-encoded.
using System.Globalization;
using System.Net;
using System.Text;

namespace ApexCharts;

internal sealed record ChartSeries(string Name, SeriesType Type, IReadOnlyList<ChartPoint> Points);

internal sealed record ChartLook(IReadOnlyList<string>? Colors, bool Smooth, bool? DataLabels, bool? LegendShow,
    bool LegendTop, bool Horizontal, double BorderRadius);

internal static class SvgChart
{
    private const double W = 600;
    private const string Muted = "#6c757d";
    private const string Grid = "#e9ecef";
    private static readonly string[] DefaultColors = ["#0d6efd", "#198754", "#ffc107", "#dc3545", "#6f42c1", "#20c997", "#fd7e14"];

    public static string Render(double height, IReadOnlyList<ChartSeries> series, ChartLook look)
    {
        var colors = look.Colors ?? DefaultColors;
        string Color(int i) => colors[i % colors.Count];
        var kind = series[0].Type;
        if (series.All(s => s.Points.Count == 0)) return string.Empty;

        var svg = new StringBuilder();
        svg.Append(Inv($"<svg class=\"apexcharts-svg\" xmlns=\"http://www.w3.org/2000/svg\" width=\"100%\" height=\"{height}\" viewBox=\"0 0 {W} {height}\" preserveAspectRatio=\"xMidYMid meet\" role=\"img\" font-size=\"11\" font-family=\"inherit\">"));
        if (kind == SeriesType.Donut) Donut(svg, height, series[0], look, Color);
        else if (kind == SeriesType.Bar && look.Horizontal) HorizontalBars(svg, height, series, look, Color);
        else if (kind == SeriesType.Bar) VerticalBars(svg, height, series, look, Color);
        else Area(svg, height, series, look, Color);
        svg.Append("</svg>");

        // The legend names the slices of a donut and the series of the other kinds.
        var entries = kind == SeriesType.Donut
            ? series[0].Points.Select((p, i) => (Text: $"{p.Label}: {Num(p.Y ?? 0)}", Color: Color(i))).ToList()
            : series.Select((s, i) => (Text: s.Name, Color: Color(i))).ToList();
        var showLegend = look.LegendShow ?? (kind == SeriesType.Donut || series.Count > 1);
        if (!showLegend) return svg.ToString();
        var legend = new StringBuilder("<div class=\"apexcharts-legend d-flex flex-wrap justify-content-center gap-3 small my-1\">");
        foreach (var (text, color) in entries)
            legend.Append($"<span class=\"apexcharts-legend-series\"><span style=\"display:inline-block;width:10px;height:10px;border-radius:50%;margin-right:4px;background:{Enc(color)}\"></span>{Enc(text)}</span>");
        legend.Append("</div>");
        return look.LegendTop ? legend.Append(svg).ToString() : svg.Append(legend).ToString();
    }

    /// <summary>Lines (curved when Smooth) over shaded areas, with a value axis and point labels.</summary>
    private static void Area(StringBuilder svg, double h, IReadOnlyList<ChartSeries> series, ChartLook look, Func<int, string> color)
    {
        double left = 52, right = W - 14, top = 12, bottom = h - 28;
        var labels = series.OrderByDescending(s => s.Points.Count).First().Points.Select(p => p.Label).ToList();
        var n = labels.Count;
        var axis = Axis(series);
        var max = axis.Step * axis.Steps;
        double X(int i) => n == 1 ? (left + right) / 2 : left + i * (right - left) / (n - 1);
        double Y(decimal v) => bottom - (double)v / max * (bottom - top);

        ValueGrid(svg, axis, t => Inv($"<line x1=\"{left}\" x2=\"{right}\" y1=\"{Y(t):0.##}\" y2=\"{Y(t):0.##}\" stroke=\"{Grid}\"/>") +
            Text(left - 6, Y(t) + 4, "end", Num(t)));
        var every = (int)Math.Ceiling(n / 8.0);
        for (var i = 0; i < n; i += every)
            svg.Append(Text(X(i), bottom + 16, "middle", labels[i]));

        for (var s = 0; s < series.Count; s++)
        {
            var pts = series[s].Points.Select((p, i) => (p, i)).Where(t => t.p.Y != null)
                .Select(t => (X: X(t.i), Y: Y(t.p.Y!.Value), t.p)).ToList();
            if (pts.Count == 0) continue;
            var line = new StringBuilder(Inv($"M{pts[0].X:0.##},{pts[0].Y:0.##}"));
            for (var i = 1; i < pts.Count; i++)
            {
                if (!look.Smooth) { line.Append(Inv($" L{pts[i].X:0.##},{pts[i].Y:0.##}")); continue; }
                // Catmull-Rom through the neighbours, kept inside the plot so no curve dips below zero.
                var (p0, p1, p2, p3) = (pts[Math.Max(i - 2, 0)], pts[i - 1], pts[i], pts[Math.Min(i + 1, pts.Count - 1)]);
                double c1x = p1.X + (p2.X - p0.X) / 6, c1y = Math.Clamp(p1.Y + (p2.Y - p0.Y) / 6, top, bottom);
                double c2x = p2.X - (p3.X - p1.X) / 6, c2y = Math.Clamp(p2.Y - (p3.Y - p1.Y) / 6, top, bottom);
                line.Append(Inv($" C{c1x:0.##},{c1y:0.##} {c2x:0.##},{c2y:0.##} {p2.X:0.##},{p2.Y:0.##}"));
            }
            var c = Enc(color(s));
            svg.Append(Inv($"<path d=\"{line} L{pts[^1].X:0.##},{bottom} L{pts[0].X:0.##},{bottom} Z\" fill=\"{c}\" fill-opacity=\"0.2\" stroke=\"none\"/>"));
            svg.Append(Inv($"<path d=\"{line}\" fill=\"none\" stroke=\"{c}\" stroke-width=\"2\"/>"));
            foreach (var (x, y, p) in pts)
            {
                svg.Append(Inv($"<circle cx=\"{x:0.##}\" cy=\"{y:0.##}\" r=\"3\" fill=\"{c}\"><title>{Enc($"{series[s].Name} · {p.Label}: {Num(p.Y!.Value)}")}</title></circle>"));
                if (look.DataLabels == true) svg.Append(Text(x, y - 7, "middle", Num(p.Y!.Value), "#212529"));
            }
        }
    }

    /// <summary>Bars left to right, one band per label, the labels on the left.</summary>
    private static void HorizontalBars(StringBuilder svg, double h, IReadOnlyList<ChartSeries> series, ChartLook look, Func<int, string> color)
    {
        double left = 170, right = W - 48, top = 8, bottom = h - 24;
        var labels = series.OrderByDescending(s => s.Points.Count).First().Points.Select(p => p.Label).ToList();
        var axis = Axis(series);
        var max = axis.Step * axis.Steps;
        double X(decimal v) => left + (double)v / max * (right - left);
        ValueGrid(svg, axis, t => Inv($"<line x1=\"{X(t):0.##}\" x2=\"{X(t):0.##}\" y1=\"{top}\" y2=\"{bottom}\" stroke=\"{Grid}\"/>") +
            Text(X(t), bottom + 16, "middle", Num(t)));

        var band = (bottom - top) / Math.Max(labels.Count, 1);
        var thick = band * 0.7 / series.Count;
        for (var i = 0; i < labels.Count; i++)
        {
            svg.Append(Text(left - 8, top + band * (i + 0.5) + 4, "end", Short(labels[i], 26), title: labels[i]));
            for (var s = 0; s < series.Count; s++)
            {
                if (i >= series[s].Points.Count || series[s].Points[i].Y is not { } v) continue;
                var y = top + band * i + band * 0.15 + s * thick;
                var len = Math.Max(X(v) - left, 0);
                svg.Append(Inv($"<rect x=\"{left}\" y=\"{y:0.##}\" width=\"{len:0.##}\" height=\"{thick:0.##}\" rx=\"{Math.Min(look.BorderRadius, thick / 2):0.##}\" fill=\"{Enc(color(s))}\"><title>{Enc($"{series[s].Name} · {labels[i]}: {Num(v)}")}</title></rect>"));
                if (look.DataLabels == true) svg.Append(Text(left + len + 4, y + thick / 2 + 4, "start", Num(v), "#212529"));
            }
        }
    }

    /// <summary>Bars bottom to top, one band per label, the labels underneath.</summary>
    private static void VerticalBars(StringBuilder svg, double h, IReadOnlyList<ChartSeries> series, ChartLook look, Func<int, string> color)
    {
        double left = 52, right = W - 12, top = 18, bottom = h - 28;
        var labels = series.OrderByDescending(s => s.Points.Count).First().Points.Select(p => p.Label).ToList();
        var axis = Axis(series);
        var max = axis.Step * axis.Steps;
        double Y(decimal v) => bottom - (double)v / max * (bottom - top);
        ValueGrid(svg, axis, t => Inv($"<line x1=\"{left}\" x2=\"{right}\" y1=\"{Y(t):0.##}\" y2=\"{Y(t):0.##}\" stroke=\"{Grid}\"/>") +
            Text(left - 6, Y(t) + 4, "end", Num(t)));

        var band = (right - left) / Math.Max(labels.Count, 1);
        var thick = band * 0.7 / series.Count;
        for (var i = 0; i < labels.Count; i++)
        {
            svg.Append(Text(left + band * (i + 0.5), bottom + 16, "middle", Short(labels[i], (int)Math.Max(band / 7, 3)), title: labels[i]));
            for (var s = 0; s < series.Count; s++)
            {
                if (i >= series[s].Points.Count || series[s].Points[i].Y is not { } v) continue;
                var x = left + band * i + band * 0.15 + s * thick;
                var y = Math.Min(Y(v), bottom);
                svg.Append(Inv($"<rect x=\"{x:0.##}\" y=\"{y:0.##}\" width=\"{thick:0.##}\" height=\"{bottom - y:0.##}\" rx=\"{Math.Min(look.BorderRadius, thick / 2):0.##}\" fill=\"{Enc(color(s))}\"><title>{Enc($"{series[s].Name} · {labels[i]}: {Num(v)}")}</title></rect>"));
                if (look.DataLabels == true) svg.Append(Text(x + thick / 2, y - 4, "middle", Num(v), "#212529"));
            }
        }
    }

    /// <summary>A ring of slices in item order, each with its percentage unless data labels are off.</summary>
    private static void Donut(StringBuilder svg, double h, ChartSeries series, ChartLook look, Func<int, string> color)
    {
        double cx = W / 2, cy = h / 2, outer = h / 2 - 8, inner = outer * 0.65;
        double mid = (outer + inner) / 2, circ = 2 * Math.PI * mid, done = 0;
        var total = series.Points.Sum(p => Math.Max(p.Y ?? 0, 0));
        if (total <= 0) return;
        for (var i = 0; i < series.Points.Count; i++)
        {
            var p = series.Points[i];
            var v = Math.Max(p.Y ?? 0, 0);
            if (v == 0) continue;
            var share = (double)(v / total);
            var len = share * circ;
            // A stroked circle drawn as one dash per slice, turned so the first slice starts at the top.
            svg.Append(Inv($"<circle cx=\"{cx:0.##}\" cy=\"{cy:0.##}\" r=\"{mid:0.##}\" fill=\"none\" stroke=\"{Enc(color(i))}\" stroke-width=\"{outer - inner:0.##}\" stroke-dasharray=\"{len:0.###} {circ - len:0.###}\" stroke-dashoffset=\"{-done:0.###}\" transform=\"rotate(-90 {cx:0.##} {cy:0.##})\"><title>{Enc($"{p.Label}: {Num(v)} ({share:P0})")}</title></circle>"));
            if (look.DataLabels != false && share >= 0.05)
            {
                var angle = (done + len / 2) / circ * 2 * Math.PI - Math.PI / 2;
                svg.Append(Text(cx + mid * Math.Cos(angle), cy + mid * Math.Sin(angle) + 4, "middle", share.ToString("P0", CultureInfo.CurrentCulture), "#fff"));
            }
            done += len;
        }
    }

    /// <summary>The value axis from zero: a step of 1, 2, 2.5 or 5 times a power of ten, and as many
    /// steps as reach the largest value (at least one).</summary>
    private static (double Step, int Steps) Axis(IEnumerable<ChartSeries> series)
    {
        var largest = (double)series.SelectMany(s => s.Points).Select(p => p.Y ?? 0).DefaultIfEmpty(0).Max();
        if (largest <= 0) return (1, 1);
        var rough = largest / 4;
        var pow = Math.Pow(10, Math.Floor(Math.Log10(rough)));
        var f = rough / pow;
        var step = (f <= 1 ? 1 : f <= 2 ? 2 : f <= 2.5 ? 2.5 : f <= 5 ? 5 : 10) * pow;
        return (step, Math.Max(1, (int)Math.Ceiling(largest / step - 1e-9)));
    }

    private static void ValueGrid(StringBuilder svg, (double Step, int Steps) axis, Func<decimal, string> tick)
    {
        for (var i = 0; i <= axis.Steps; i++) svg.Append(tick((decimal)(axis.Step * i)));
    }

    private static string Text(double x, double y, string anchor, string text, string fill = Muted, string? title = null) =>
        Inv($"<text x=\"{x:0.##}\" y=\"{y:0.##}\" text-anchor=\"{anchor}\" fill=\"{fill}\">") +
        (title != null && title != text ? $"<title>{Enc(title)}</title>" : string.Empty) + Enc(text) + "</text>";

    private static string Short(string s, int max) => s.Length <= max ? s : s[..(max - 1)] + "…";

    private static string Num(decimal v) => v.ToString("#,##0.##", CultureInfo.CurrentCulture);

    private static string Enc(string s) => WebUtility.HtmlEncode(s);

    private static string Inv(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);
}
