/*
 * Feeds the dashboard's aggregate figures from DataLite with pure pass-through calls, with no
 * caching or reshaping. The date-ranged queries take nullable start and end bounds and hand them
 * on as they are, so what an open bound means is decided by DataLite.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Local variant of <see cref="IDashboardData"/> over DataLite.</summary>
    public sealed class LocalDashboardData : IDashboardData
    {
        /// <summary>
        /// filterType, default "sevk", and the empty companyId default go to DataLite unchanged.
        /// </summary>
        public Task<DashboardSummary> GetDashboardSummaryAsync(DateTime? startDate, DateTime? endDate, string filterType = "sevk", string companyId = "") =>
            DataLite.GetDashboardSummaryAsync(startDate, endDate, filterType, companyId);

        public Task<DashboardKpis> GetDashboardKpisAsync(DateTime? startDate, DateTime? endDate, string filterType = "sevk", string companyId = "") =>
            DataLite.GetDashboardKpisAsync(startDate, endDate, filterType, companyId);

        public Task<List<TrendPoint>> GetShipmentTrendAsync(DateTime? startDate, DateTime? endDate, string companyId = "") =>
            DataLite.GetShipmentTrendAsync(startDate, endDate, companyId);

        /// <summary>
        /// limit caps how many customers are asked for, 7 when the caller gives none.
        /// </summary>
        public Task<List<CategoryValue>> GetTopCustomersAsync(DateTime? startDate, DateTime? endDate, string companyId = "", int limit = 7) =>
            DataLite.GetTopCustomersAsync(startDate, endDate, companyId, limit);

        public Task<FulfillmentBreakdown> GetFulfillmentBreakdownAsync(string companyId = "") =>
            DataLite.GetFulfillmentBreakdownAsync(companyId);

        public Task<List<RecentShipmentRow>> GetRecentShipmentsAsync(string companyId = "", int limit = 8) =>
            DataLite.GetRecentShipmentsAsync(companyId, limit);
    }
}
