/*
 * Implements the dashboard data layer over HTTP, with one GET per method through a client from
 * IDataApiClient. Each route adds DataApiHttp.Co() as the company. Some routes add an escaped
 * filterType, a limit, or optional start and end dates built by Dt. Replies are parsed into one of
 * two generic wrappers. A missing reply becomes a new default object or an empty list, never null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Remote/REST variant of the dashboard-data layer (<see cref="IDashboardData"/>).
    /// Each call is a single HTTP request to the data API. Same pattern as ApiBranchData /
    /// ApiCustomerData.
    /// </summary>
    public sealed class ApiDashboardData : IDashboardData
    {
        private readonly IDataApiClient _client;
        public ApiDashboardData(IDataApiClient client) { _client = client; }

        /// <summary>
        /// Single-object replies are read from Result. List replies are read from Items, which
        /// starts empty.
        /// </summary>
        private sealed class Wrap<T> { public T? Result { get; set; } }
        private sealed class ListWrap<T> { public List<T> Items { get; set; } = new(); }

        /// <summary>
        /// A null date adds nothing at all, so the parameter is left out of the query. Otherwise
        /// the date is written in round-trip "O" format and escaped. That text has colons and may
        /// have a "+" offset, and an unescaped "+" would be read as a space in a query.
        /// </summary>
        private static string Dt(string name, DateTime? v) =>
            v == null ? "" : "&" + name + "=" + Uri.EscapeDataString(v.Value.ToString("O"));

        /// <summary>
        /// filterType is always sent, with "sevk" as the default. Dates are added only when given,
        /// so with both null the query holds only company and filterType.
        /// </summary>
        public async Task<DashboardSummary> GetDashboardSummaryAsync(DateTime? startDate, DateTime? endDate, string filterType = "sevk", string companyId = "")
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<Wrap<DashboardSummary>>(c,
                "api/data/dashboard-summary?companyId=" + DataApiHttp.Co() + "&filterType=" + DataApiHttp.Esc(filterType) + Dt("startDate", startDate) + Dt("endDate", endDate));
            // A missing reply gives a freshly constructed DashboardSummary, not null.
            return r?.Result ?? new();
        }

        public async Task<DashboardKpis> GetDashboardKpisAsync(DateTime? startDate, DateTime? endDate, string filterType = "sevk", string companyId = "")
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<Wrap<DashboardKpis>>(c,
                "api/data/dashboard-kpis?companyId=" + DataApiHttp.Co() + "&filterType=" + DataApiHttp.Esc(filterType) + Dt("startDate", startDate) + Dt("endDate", endDate));
            return r?.Result ?? new();
        }

        /// <summary>
        /// The trend route takes no filterType, only the company and the optional dates.
        /// </summary>
        public async Task<List<TrendPoint>> GetShipmentTrendAsync(DateTime? startDate, DateTime? endDate, string companyId = "")
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<ListWrap<TrendPoint>>(c,
                "api/data/dashboard-trend?companyId=" + DataApiHttp.Co() + Dt("startDate", startDate) + Dt("endDate", endDate));
            return r?.Items ?? new();
        }

        /// <summary>
        /// limit, 7 by default, is passed through without a range check.
        /// </summary>
        public async Task<List<CategoryValue>> GetTopCustomersAsync(DateTime? startDate, DateTime? endDate, string companyId = "", int limit = 7)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<ListWrap<CategoryValue>>(c,
                $"api/data/dashboard-top-customers?companyId={DataApiHttp.Co()}&limit={limit}" + Dt("startDate", startDate) + Dt("endDate", endDate));
            return r?.Items ?? new();
        }

        /// <summary>
        /// The fulfillment route takes neither dates nor filterType.
        /// </summary>
        public async Task<FulfillmentBreakdown> GetFulfillmentBreakdownAsync(string companyId = "")
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<Wrap<FulfillmentBreakdown>>(c,
                "api/data/dashboard-fulfillment?companyId=" + DataApiHttp.Co());
            return r?.Result ?? new();
        }

        /// <summary>
        /// limit defaults to 8 and is sent unchanged.
        /// </summary>
        public async Task<List<RecentShipmentRow>> GetRecentShipmentsAsync(string companyId = "", int limit = 8)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<ListWrap<RecentShipmentRow>>(c,
                $"api/data/dashboard-recent?companyId={DataApiHttp.Co()}&limit={limit}");
            return r?.Items ?? new();
        }
    }
}
