namespace EvtaVex.Shared.Model
{
    /// <summary>Counts for the dashboard cards over a date range.</summary>
    public class DashboardSummary
    {
        public double TotalSiparis { get; set; }
        public double TotalUretilen { get; set; }
        public double TotalSevk { get; set; }
        public double TotalYuklenen { get; set; }
    }

    /// <summary>Dashboard figures with those of the previous period of the same length.</summary>
    public class DashboardKpis : DashboardSummary
    {
        public double PrevTotalSevk { get; set; }
        public double PrevTotalYuklenen { get; set; }
        public double AcikSiparis { get; set; }
        public double SevkAgirlik { get; set; }
        public double SevkCbm { get; set; }
        public double PrevSevkAgirlik { get; set; }

        /// <summary>Produced lines as a percentage of all order lines.</summary>
        public double UretilenOrani => TotalSiparis > 0 ? TotalUretilen / TotalSiparis * 100 : 0;

        /// <summary>Change from previous to current in percent; null when there is no previous figure.</summary>
        public static double? Delta(double current, double previous) =>
            previous == 0 ? null : (current - previous) / previous * 100;
    }

    /// <summary>Shipped and loaded quantity of one day (yyyy-MM-dd).</summary>
    public class TrendPoint
    {
        public string Day { get; set; } = string.Empty;
        public double Shipped { get; set; }
        public double Loaded { get; set; }
    }

    /// <summary>A labelled value of a chart series.</summary>
    public class CategoryValue
    {
        public string Label { get; set; } = string.Empty;
        public double Value { get; set; }
    }

    /// <summary>Order quantity split by how far it has gone.</summary>
    public class FulfillmentBreakdown
    {
        public double NotProduced { get; set; }
        public double ProducedPending { get; set; }
        public double Shipped { get; set; }
        public double Loaded { get; set; }
    }

    /// <summary>One row of the recent shipments table.</summary>
    public class RecentShipmentRow
    {
        public string ShipmentNo { get; set; } = string.Empty;
        public string Date { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public double Qty { get; set; }
        public double Loaded { get; set; }
    }
}
