// Stand-in for the option types of Blazor-ApexCharts (ApexChartOptions<TItem>, Chart, Toolbar,
// Stroke, DataLabels, Legend, PlotOptions, PlotOptionsBar and the enums SeriesType, Curve,
// LegendPosition), with only the members 004_EvtaVexShared/src/Pages/Home.razor.cs sets.
namespace ApexCharts;

/// <summary>How a series is drawn.</summary>
public enum SeriesType { Area, Bar, Donut }

/// <summary>How the line of an area series runs between points.</summary>
public enum Curve { Smooth }

/// <summary>Where the legend sits; below the chart when not set.</summary>
public enum LegendPosition { Top, Bottom }

public class ApexChartOptions<TItem> where TItem : class
{
    public Chart? Chart { get; set; }
    /// <summary>Series colours (area, bar) or slice colours (donut), in order; repeated when fewer.</summary>
    public List<string>? Colors { get; set; }
    public Stroke? Stroke { get; set; }
    public DataLabels? DataLabels { get; set; }
    public Legend? Legend { get; set; }
    public PlotOptions? PlotOptions { get; set; }
}

public class Chart
{
    public Toolbar? Toolbar { get; set; }
}

/// <summary>The chart's toolbar; this stand-in draws none, whatever Show says.</summary>
public class Toolbar
{
    public bool? Show { get; set; }
}

public class Stroke
{
    /// <summary>Smooth draws curves through the points; not set draws straight lines.</summary>
    public Curve? Curve { get; set; }
}

public class DataLabels
{
    /// <summary>Values at the points and bars when true; percentages on donut slices unless false.</summary>
    public bool? Enabled { get; set; }
}

public class Legend
{
    public LegendPosition? Position { get; set; }
    /// <summary>Not set: shown for a donut and for more than one series.</summary>
    public bool? Show { get; set; }
}

public class PlotOptions
{
    public PlotOptionsBar? Bar { get; set; }
}

public class PlotOptionsBar
{
    /// <summary>Bars run left to right when true, bottom to top otherwise.</summary>
    public bool? Horizontal { get; set; }
    /// <summary>Corner radius of the bars.</summary>
    public double? BorderRadius { get; set; }
}
