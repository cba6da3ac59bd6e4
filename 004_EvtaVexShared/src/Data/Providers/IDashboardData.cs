/*
 * Contract for the dashboard queries, resolved to RoutedDashboardData. Every call has companyId
 * defaulting to an empty string. Most of them also take a nullable start and end date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>The figures of the home dashboard.</summary>
    public interface IDashboardData
    {
        /// <summary>
        /// filterType defaults to "sevk" here and on the KPI query below.
        /// </summary>
        Task<DashboardSummary> GetDashboardSummaryAsync(DateTime? startDate, DateTime? endDate, string filterType = "sevk", string companyId = "");
        Task<DashboardKpis> GetDashboardKpisAsync(DateTime? startDate, DateTime? endDate, string filterType = "sevk", string companyId = "");
        Task<List<TrendPoint>> GetShipmentTrendAsync(DateTime? startDate, DateTime? endDate, string companyId = "");
        /// <summary>
        /// limit defaults to 7 here and to 8 for recent shipments.
        /// </summary>
        Task<List<CategoryValue>> GetTopCustomersAsync(DateTime? startDate, DateTime? endDate, string companyId = "", int limit = 7);
        Task<FulfillmentBreakdown> GetFulfillmentBreakdownAsync(string companyId = "");
        Task<List<RecentShipmentRow>> GetRecentShipmentsAsync(string companyId = "", int limit = 8);
    }
}
