/*
 * Reads dashboard figures and import-check lookups from the database. Each public method opens its
 * own connection and returns plain counts, sums or row lists. Every query is built by
 * concatenating a base SELECT, an optional company filter, whatever TenantAnd yields for the
 * relevant alias, and optional date bounds. Matching parameters are added only under the same
 * condition that added their SQL text. Date ranges are half-open: startDate is sent as a
 * "yyyy-MM-dd" string and the end bound is the day after endDate, compared with a strict "<".
 * GetDashboardKpisAsync builds on GetDashboardSummaryAsync and the private
 * GetShippedWeightCbmAsync, and the dashboard methods swallow errors and return whatever was
 * filled before a failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data;

public partial class DataLite
{
    #region Import Validasyon

    /// <summary>
    /// Reports whether a customer with this code and is_deleted=0 exists in the given company. On
    /// any exception, FailWrite's return value becomes the result instead of the count check.
    /// </summary>
    public static async Task<bool> CustomerExistsAsync(string cariKodu, string companyId)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            using var cmd = NewCmd("SELECT COUNT(*) FROM Customers WHERE customer_code=@cc AND company_id=@cid AND is_deleted=0" + TenantAnd(""), conn);
            cmd.Parameters.AddWithValue("@cc", cariKodu);
            cmd.Parameters.AddWithValue("@cid", companyId);
            // COUNT(*) comes back as a provider numeric type, which Convert.ToInt32 normalises.
            // Any count above zero, including several rows with the same code, yields true.
            return Convert.ToInt32(await cmd.ExecuteScalarAsync()) > 0;
        }
        catch (Exception ex) { return FailWrite(ex, nameof(CustomerExistsAsync)); }
    }

    /// <summary>
    /// Same check as CustomerExistsAsync, against StockCards.product_code, with the same FailWrite
    /// handling on error.
    /// </summary>
    public static async Task<bool> ProductExistsAsync(string stokKodu, string companyId)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            using var cmd = NewCmd("SELECT COUNT(*) FROM StockCards WHERE product_code=@pc AND company_id=@cid AND is_deleted=0" + TenantAnd(""), conn);
            cmd.Parameters.AddWithValue("@pc", stokKodu);
            cmd.Parameters.AddWithValue("@cid", companyId);
            return Convert.ToInt32(await cmd.ExecuteScalarAsync()) > 0;
        }
        catch (Exception ex) { return FailWrite(ex, nameof(ProductExistsAsync)); }
    }

    /// <summary>
    /// Same pattern again, against CompanyBranches.branch_code.
    /// </summary>
    public static async Task<bool> BranchExistsAsync(string subeKodu, string companyId)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            using var cmd = NewCmd("SELECT COUNT(*) FROM CompanyBranches WHERE branch_code=@bc AND company_id=@cid AND is_deleted=0" + TenantAnd(""), conn);
            cmd.Parameters.AddWithValue("@bc", subeKodu);
            cmd.Parameters.AddWithValue("@cid", companyId);
            return Convert.ToInt32(await cmd.ExecuteScalarAsync()) > 0;
        }
        catch (Exception ex) { return FailWrite(ex, nameof(BranchExistsAsync)); }
    }

    #endregion

    #region Dashboard

    /// <summary>
    /// Dinamik filtre tipine göre SQL sayımı — filterType ("sevk" | "yukleme") alır.
    /// </summary>
    public static async Task<DashboardSummary> GetDashboardSummaryAsync(DateTime? startDate, DateTime? endDate,
        string filterType = "sevk", string companyId = "")
    {
        // Created before the try so that, when a later query throws, counts already assigned are
        // still returned while the rest keep their defaults.
        var summary = new DashboardSummary();
        try
        {
            using var connection = CreateConnection();
            await connection.OpenAsync();

            // A null or empty companyId drops the company condition entirely, so the counts then
            // span every company. TenantAnd("") is appended either way.
            var cidFilter = (string.IsNullOrEmpty(companyId) ? "" : " AND company_id=@cid") + TenantAnd("");

            // Both order-line counts ignore startDate, endDate and filterType. Only the shipment
            // and loading counts below are limited to the range.
            using (var cmd = NewCmd("SELECT COUNT(*) FROM OrderLines WHERE is_deleted=0" + cidFilter, connection))
            {
                if (!string.IsNullOrEmpty(companyId)) cmd.Parameters.AddWithValue("@cid", companyId);
                summary.TotalSiparis =
                    Convert.ToDouble(await cmd.ExecuteScalarAsync());
            }

            using (var cmd = NewCmd("SELECT COUNT(*) FROM OrderLines WHERE is_deleted=0 AND is_produced=1" + cidFilter, connection))
            {
                if (!string.IsNullOrEmpty(companyId)) cmd.Parameters.AddWithValue("@cid", companyId);
                summary.TotalUretilen =
                    Convert.ToDouble(await cmd.ExecuteScalarAsync());
            }

            // Filtre tipine göre toplam sevk ve yüklenen (filterType="yukleme" ise yüklemeye göre filtrelenir)
            if (filterType == "yukleme")
            {
                // With "yukleme", the shipped figure counts joined LoadingOrderLines rows, one per
                // line rather than one per loading order, for orders that have a loading date.
                // TenantAnd is applied for both aliases, but the company filter only to lo.
                string wSevk = "SELECT COUNT(*) FROM LoadingOrders lo\r\n                                     JOIN LoadingOrderLines lol ON lo.loading_no=lol.loading_no\r\n                                     WHERE lo.loading_date IS NOT NULL AND lo.is_deleted=0 AND lol.is_deleted=0" + TenantAnd("lo.") + TenantAnd("lol.");
                if (!string.IsNullOrEmpty(companyId)) wSevk += " AND lo.company_id=@cid";
                if (startDate.HasValue) wSevk += " AND lo.loading_date >= @startDate";
                if (endDate.HasValue) wSevk += " AND lo.loading_date < @endDate";

                using (var cmd = NewCmd(wSevk, connection))
                {
                    if (!string.IsNullOrEmpty(companyId)) cmd.Parameters.AddWithValue("@cid", companyId);
                    // Example: an endDate on day 16 is sent as day 17 and compared with "<", so a
                    // loading stamped late on day 16 is inside the range. A startDate on day 10
                    // compared with ">=" takes in all of day 10 when the stored values compare as
                    // text.
                    if (startDate.HasValue) cmd.Parameters.AddWithValue("@startDate", startDate.Value.ToString("yyyy-MM-dd"));
                    if (endDate.HasValue) cmd.Parameters.AddWithValue("@endDate", endDate.Value.AddDays(1).ToString("yyyy-MM-dd"));
                    summary.TotalSevk = Convert.ToDouble(await cmd.ExecuteScalarAsync());
                }

                // Uses the same join, filters and bounds as the previous query plus loaded_qty >
                // 0, so this count is always a subset of the line count above.
                string wYuk = "SELECT COUNT(*) FROM LoadingOrders lo\r\n                                    JOIN LoadingOrderLines lol ON lo.loading_no=lol.loading_no\r\n                                    WHERE lo.loading_date IS NOT NULL AND lo.is_deleted=0 AND lol.is_deleted=0 AND lol.loaded_qty > 0" + TenantAnd("lo.") + TenantAnd("lol.");
                if (!string.IsNullOrEmpty(companyId)) wYuk += " AND lo.company_id=@cid";
                if (startDate.HasValue) wYuk += " AND lo.loading_date >= @startDate";
                if (endDate.HasValue) wYuk += " AND lo.loading_date < @endDate";

                using (var cmd = NewCmd(wYuk, connection))
                {
                    if (!string.IsNullOrEmpty(companyId)) cmd.Parameters.AddWithValue("@cid", companyId);
                    if (startDate.HasValue) cmd.Parameters.AddWithValue("@startDate", startDate.Value.ToString("yyyy-MM-dd"));
                    if (endDate.HasValue) cmd.Parameters.AddWithValue("@endDate", endDate.Value.AddDays(1).ToString("yyyy-MM-dd"));
                    summary.TotalYuklenen = Convert.ToDouble(await cmd.ExecuteScalarAsync());
                }
            }
            else
            {
                // Default olarak sevk filtreleriyle çalış
                var where = "SELECT COUNT(*) FROM ShipmentOrders WHERE is_deleted=0" + cidFilter;
                // Any filterType other than exactly "yukleme", null included, ends up here and
                // counts ShipmentOrders rows by created_date. Here the company filter is already
                // part of cidFilter, unlike in the loading branch.
                if (startDate.HasValue) where += " AND created_date >= @startDate";
                if (endDate.HasValue) where += " AND created_date < @endDate";

                using (var cmd = NewCmd(where, connection))
                {
                    if (!string.IsNullOrEmpty(companyId)) cmd.Parameters.AddWithValue("@cid", companyId);
                    if (startDate.HasValue) cmd.Parameters.AddWithValue("@startDate", startDate.Value.ToString("yyyy-MM-dd"));
                    if (endDate.HasValue) cmd.Parameters.AddWithValue("@endDate", endDate.Value.AddDays(1).ToString("yyyy-MM-dd"));
                    summary.TotalSevk = Convert.ToDouble(await cmd.ExecuteScalarAsync());
                }

                // Loaded shipments are those with total_loaded_qty > 0 under the same filters,
                // again a subset of the shipment count.
                string sWhere = "SELECT COUNT(*) FROM ShipmentOrders WHERE is_deleted=0 AND total_loaded_qty > 0" + cidFilter;
                if (startDate.HasValue) sWhere += " AND created_date >= @startDate";
                if (endDate.HasValue) sWhere += " AND created_date < @endDate";

                using (var cmd = NewCmd(sWhere, connection))
                {
                    if (!string.IsNullOrEmpty(companyId)) cmd.Parameters.AddWithValue("@cid", companyId);
                    if (startDate.HasValue) cmd.Parameters.AddWithValue("@startDate", startDate.Value.ToString("yyyy-MM-dd"));
                    if (endDate.HasValue) cmd.Parameters.AddWithValue("@endDate", endDate.Value.AddDays(1).ToString("yyyy-MM-dd"));
                    summary.TotalYuklenen = Convert.ToDouble(await cmd.ExecuteScalarAsync());
                }
            }
        }
        catch
        {
            // Hata durumunda sessizce eldeki özet döner
        }

        // Because the catch discards the exception, a caller cannot tell a failed query from a
        // real zero.
        return summary;
    }

    /// <summary>
    /// Dashboard üst KPI kutuları için zengin metrik seti: filtre aralığı sayıları + önceki dönemle
    /// karşılaştırma (delta) + açık sipariş, sevk/yükleme ağırlık ve m³ (CBM) toplamı.
    /// Önceki dönem = aynı gün sayısı kadar, hemen öncesindeki aralık.
    /// </summary>
    public static async Task<DashboardKpis> GetDashboardKpisAsync(DateTime? startDate, DateTime? endDate,
        string filterType = "sevk", string companyId = "")
    {
        // The current and previous summaries each run on their own connection inside
        // GetDashboardSummaryAsync. The extra metrics below open a further connection.
        var k = new DashboardKpis();

        var current = await GetDashboardSummaryAsync(startDate, endDate, filterType, companyId);
        k.TotalSiparis = current.TotalSiparis;
        k.TotalUretilen = current.TotalUretilen;
        k.TotalSevk = current.TotalSevk;
        k.TotalYuklenen = current.TotalYuklenen;
        DateTime? prevStart = null, prevEnd = null;

        if (startDate.HasValue && endDate.HasValue)
        {
            // The previous period has the same number of calendar days and ends the day before
            // startDate. Time parts are dropped through .Date. Example: start day 10 and end day
            // 16 give days = 7, prevEnd = day 9 and prevStart = day 3. With only one bound given,
            // no comparison is made and the Prev fields keep their defaults.
            var days = (endDate.Value.Date - startDate.Value.Date).Days + 1;
            prevEnd = startDate.Value.Date.AddDays(-1);
            prevStart = prevEnd.Value.AddDays(-(days - 1));
            // Only the shipped and loaded counts are copied from the previous summary. Its
            // order-line counts would equal the current ones, since those queries ignore dates.
            var prev = await GetDashboardSummaryAsync(prevStart, prevEnd, filterType, companyId);
            k.PrevTotalSevk = prev.TotalSevk;
            k.PrevTotalYuklenen = prev.TotalYuklenen;
        }

        try
        {
            using var connection = CreateConnection();
            await connection.OpenAsync();
            var cidFilter = (string.IsNullOrEmpty(companyId) ? "" : " AND company_id=@cid") + TenantAnd("");

            // Sevk edilen miktarı sipariş miktarından az olan (açık) sipariş satırı sayısı.
            const string acikSql = "SELECT COUNT(*) FROM OrderLines WHERE is_deleted=0 AND quantity > shipped_qty";
            // Open lines are counted over all dates, with only the company and TenantAnd filter
            // applied.
            using (var cmd = NewCmd(acikSql + cidFilter, connection))
            {
                if (!string.IsNullOrEmpty(companyId)) AddParam(cmd, "@cid", companyId);
                k.AcikSiparis = Convert.ToDouble(await cmd.ExecuteScalarAsync());
            }

            (k.SevkAgirlik, k.SevkCbm) = await GetShippedWeightCbmAsync(connection, startDate, endDate, filterType, companyId);
            // GetShippedWeightCbmAsync has no catch of its own. A failure there lands in this
            // method's catch and leaves the weight and CBM fields at whatever they held. For the
            // previous period only the gross weight is kept and the CBM is discarded.
            if (prevStart.HasValue && prevEnd.HasValue)
                (k.PrevSevkAgirlik, _) = await GetShippedWeightCbmAsync(connection, prevStart, prevEnd, filterType, companyId);
        }
        catch
        {
            // Hata durumunda sessizce eldeki metrikler döner
        }

        return k;
    }

    /// <summary>
    /// When filterType is "yukleme", sums total_gross_weight and total_cbm over LoadingOrders by
    /// loading_date; otherwise it sums over ShipmentOrders by created_date. It runs on the caller's
    /// open connection with the same half-open date bounds. COALESCE turns the NULL sums of an
    /// empty match into 0, and the IsDBNull checks cover the same case again on the C# side.
    /// </summary>
    private static async Task<(double gross, double cbm)> GetShippedWeightCbmAsync(DbConnection conn, DateTime? startDate, DateTime? endDate,
        string filterType, string companyId)
    {
        var table = filterType == "yukleme" ? "LoadingOrders" : "ShipmentOrders";
        var dateCol = filterType == "yukleme" ? "loading_date" : "created_date";
        var cidFilter = (string.IsNullOrEmpty(companyId) ? "" : " AND company_id=@cid") + TenantAnd("");

        var sql = $"SELECT COALESCE(SUM(total_gross_weight),0), COALESCE(SUM(total_cbm),0) FROM {table} WHERE is_deleted=0" + cidFilter;
        if (startDate.HasValue) sql += $" AND {dateCol} >= @startDate";
        if (endDate.HasValue) sql += $" AND {dateCol} < @endDate";

        using var cmd = NewCmd(sql, conn);
        if (!string.IsNullOrEmpty(companyId)) AddParam(cmd, "@cid", companyId);
        if (startDate.HasValue) AddParam(cmd, "@startDate", startDate.Value.ToString("yyyy-MM-dd"));
        if (endDate.HasValue) AddParam(cmd, "@endDate", endDate.Value.AddDays(1).ToString("yyyy-MM-dd"));

        // A single aggregate row is expected. If none is read, both values stay 0.
        using var r = await cmd.ExecuteReaderAsync();
        double gross = 0, cbm = 0;
        if (await r.ReadAsync())
        {
            gross = r.IsDBNull(0) ? 0 : Convert.ToDouble(r.GetValue(0));
            cbm = r.IsDBNull(1) ? 0 : Convert.ToDouble(r.GetValue(1));
        }
        return (gross, cbm);
    }

    /// <summary>Günlük sevk (ShipmentOrders.created_date) / yükleme (LoadingOrders.loading_date) sayısı — trend.</summary>
    public static async Task<List<TrendPoint>> GetShipmentTrendAsync(DateTime? startDate, DateTime? endDate, string companyId = "")
    {
        // These maps go from day key to count. Collect fills them and the padding loop below reads
        // them, so a failure part way still leaves whatever was collected.
        var shipped = new Dictionary<string, double>();
        var loaded = new Dictionary<string, double>();
        try
        {
            using var connection = CreateConnection();
            await connection.OpenAsync();
            var cidFilter = (string.IsNullOrEmpty(companyId) ? "" : " AND company_id=@cid") + TenantAnd("");

            // This local function captures the connection, cidFilter and date bounds. It groups
            // rows by the first ten characters of the date column, which is the yyyy-MM-dd day
            // when the column holds text in that form.
            async Task Collect(string table, string dateCol, Dictionary<string, double> map)
            {
                var sql = $"SELECT SUBSTR({dateCol},1,10) AS d, COUNT(*) AS c FROM {table} WHERE is_deleted=0" + cidFilter;
                if (startDate.HasValue) sql += $" AND {dateCol} >= @startDate";
                if (endDate.HasValue) sql += $" AND {dateCol} < @endDate";
                sql += " GROUP BY SUBSTR(" + dateCol + ",1,10)";
                using var cmd = NewCmd(sql, connection);
                if (!string.IsNullOrEmpty(companyId)) AddParam(cmd, "@cid", companyId);
                if (startDate.HasValue) AddParam(cmd, "@startDate", startDate.Value.ToString("yyyy-MM-dd"));
                if (endDate.HasValue) AddParam(cmd, "@endDate", endDate.Value.AddDays(1).ToString("yyyy-MM-dd"));
                using var r = await cmd.ExecuteReaderAsync();
                while (await r.ReadAsync())
                {
                    // Rows whose day value is not a string, NULL dates included, are skipped.
                    // GROUP BY yields one row per day, so each key is written once.
                    if (r.GetValue(0) is string day) map[day] = Convert.ToDouble(r.GetValue(1));
                }
            }

            // Shipments and loadings are counted one after the other on the same connection.
            // cidFilter has no alias here because each query reads a single table.
            await Collect("ShipmentOrders", "created_date", shipped);
            await Collect("LoadingOrders", "loading_date", loaded);
        }
        catch { }

        // Aralığı tam günlere doldur (aralık verilmemişse gözlenen günlerden üret).
        var list = new List<TrendPoint>();
        // With both bounds, every calendar day from start to end gets a point, with 0 for missing
        // days. If start is after end, the loop never runs and the list is empty.
        if (startDate.HasValue && endDate.HasValue)
        {
            for (var d = startDate.Value.Date; d <= endDate.Value.Date; d = d.AddDays(1))
            {
                var key = d.ToString("yyyy-MM-dd");
                list.Add(new TrendPoint
                {
                    Day = key,
                    Shipped = shipped.TryGetValue(key, out var s) ? s : 0,
                    Loaded = loaded.TryGetValue(key, out var l) ? l : 0
                });
            }
        }
        else
        {
            // Without a full range, the days are the keys seen in either map. Sorting the
            // yyyy-MM-dd keys as strings puts them in day order.
            foreach (var key in System.Linq.Enumerable.Union(shipped.Keys, loaded.Keys).OrderBy(x => x))
            {
                list.Add(new TrendPoint
                {
                    Day = key,
                    Shipped = shipped.TryGetValue(key, out var s) ? s : 0,
                    Loaded = loaded.TryGetValue(key, out var l) ? l : 0
                });
            }
        }

        return list;
    }

    /// <summary>Top N (varsayılan 7) müşteri — ShipmentOrders.customer_code JOIN Customers.customer_name, toplam sevk adede göre azalan.</summary>
    public static async Task<List<CategoryValue>> GetTopCustomersAsync(DateTime? startDate, DateTime? endDate, string companyId = "", int limit = 7)
    {
        var list = new List<CategoryValue>();
        try
        {
            using var connection = CreateConnection();
            await connection.OpenAsync();
            var so = (string.IsNullOrEmpty(companyId) ? "" : " AND so.company_id=@cid") + TenantAnd("so.");
            // The LEFT JOIN keeps shipments whose customer code has no Customers row, and
            // COALESCE(NULLIF(...)) shows the code whenever the name is missing or empty. Grouping
            // by code and name gives one entry per code, unless that code joins to several
            // different names.
            var sql = @"SELECT COALESCE(NULLIF(c.customer_name,''), so.customer_code) AS name,
                                       SUM(so.total_shipment_qty) AS qty
                                FROM ShipmentOrders so
                                LEFT JOIN Customers c
                                  ON c.customer_code = so.customer_code AND c.company_id = so.company_id" + TenantAnd("c.") + @"
                                WHERE so.is_deleted=0" + so;
            if (startDate.HasValue) sql += " AND so.created_date >= @startDate";
            if (endDate.HasValue) sql += " AND so.created_date < @endDate";
            // The limit is written into the SQL as an integer, not passed as a parameter, and zero
            // or negative values fall back to 7. Ranking is by summed total_shipment_qty, highest
            // first.
            sql += $@" GROUP BY so.customer_code, c.customer_name
                           ORDER BY qty DESC
                           LIMIT {(limit > 0 ? limit : 7)}";

            using var cmd = NewCmd(sql, connection);
            if (!string.IsNullOrEmpty(companyId)) AddParam(cmd, "@cid", companyId);
            if (startDate.HasValue) AddParam(cmd, "@startDate", startDate.Value.ToString("yyyy-MM-dd"));
            if (endDate.HasValue) AddParam(cmd, "@endDate", endDate.Value.AddDays(1).ToString("yyyy-MM-dd"));
            using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync())
            {
                // A NULL name becomes an empty label, and a NULL sum becomes 0.
                list.Add(new CategoryValue { Label = r.IsDBNull(0) ? string.Empty : r.GetValue(0)?.ToString() ?? string.Empty, Value = r.IsDBNull(1) ? 0 : Convert.ToDouble(r.GetValue(1)) });
            }
        }
        catch { }

        return list;
    }

    /// <summary>Karşılama oranı donut için — OrderLines dağılımı: henüz üretilmemiş / üretilmiş bekliyor / sevk edilmiş / yüklenmiş.</summary>
    public static async Task<FulfillmentBreakdown> GetFulfillmentBreakdownAsync(string companyId = "")
    {
        var b = new FulfillmentBreakdown();
        try
        {
            using var connection = CreateConnection();
            await connection.OpenAsync();
            var cidFilter = (string.IsNullOrEmpty(companyId) ? "" : " AND company_id=@cid") + TenantAnd("");
            // Each CASE is evaluated on its own, so a line is counted in every bucket whose
            // condition it meets. No date filter applies. With no matching rows, SUM yields NULL,
            // which the reader maps to 0.
            var sql = @"SELECT
                                  SUM(CASE WHEN is_produced=0 THEN 1 ELSE 0 END),
                                  SUM(CASE WHEN is_produced=1 AND shipped_qty<=0 THEN 1 ELSE 0 END),
                                  SUM(CASE WHEN shipped_qty>0 AND loaded_qty<=0 THEN 1 ELSE 0 END),
                                  SUM(CASE WHEN loaded_qty>0 THEN 1 ELSE 0 END)
                                FROM OrderLines WHERE is_deleted=0" + cidFilter;
            using var cmd = NewCmd(sql, connection);
            if (!string.IsNullOrEmpty(companyId)) AddParam(cmd, "@cid", companyId);
            using var r = await cmd.ExecuteReaderAsync();
            if (await r.ReadAsync())
            {
                b.NotProduced = r.IsDBNull(0) ? 0 : Convert.ToDouble(r.GetValue(0));
                b.ProducedPending = r.IsDBNull(1) ? 0 : Convert.ToDouble(r.GetValue(1));
                b.Shipped = r.IsDBNull(2) ? 0 : Convert.ToDouble(r.GetValue(2));
                b.Loaded = r.IsDBNull(3) ? 0 : Convert.ToDouble(r.GetValue(3));
            }
        }
        catch { }
        return b;
    }

    /// <summary>Son hareketler — en yeni N sevk siparişi (sevkiyat no, tarih, müşteri adı, miktar).</summary>
    public static async Task<List<RecentShipmentRow>> GetRecentShipmentsAsync(string companyId = "", int limit = 8)
    {
        var list = new List<RecentShipmentRow>();
        try
        {
            using var connection = CreateConnection();
            await connection.OpenAsync();
            var so = (string.IsNullOrEmpty(companyId) ? "" : " AND so.company_id=@cid") + TenantAnd("so.");
            // Rows come newest first by created_date, limited to the given count, or to 8 when the
            // count is zero or negative. The same customer-name fallback as in
            // GetTopCustomersAsync applies, and no date range is used.
            var sql = $@"SELECT so.shipment_no,
                                       SUBSTR(so.created_date,1,10) AS d,
                                       COALESCE(NULLIF(c.customer_name,''), so.customer_code) AS name,
                                       so.total_shipment_qty,
                                       so.total_loaded_qty
                                FROM ShipmentOrders so
                                LEFT JOIN Customers c
                                  ON c.customer_code = so.customer_code AND c.company_id = so.company_id{TenantAnd("c.")}
                                WHERE so.is_deleted=0{so}
                                ORDER BY so.created_date DESC
                                LIMIT {(limit > 0 ? limit : 8)}";
            using var cmd = NewCmd(sql, connection);
            if (!string.IsNullOrEmpty(companyId)) AddParam(cmd, "@cid", companyId);
            using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync())
            {
                // Date holds the first ten characters of created_date. NULL columns map to empty
                // strings or 0.
                list.Add(new RecentShipmentRow
                {
                    ShipmentNo = r.IsDBNull(0) ? string.Empty : r.GetValue(0)?.ToString() ?? string.Empty,
                    Date = r.IsDBNull(1) ? string.Empty : r.GetValue(1)?.ToString() ?? string.Empty,
                    CustomerName = r.IsDBNull(2) ? string.Empty : r.GetValue(2)?.ToString() ?? string.Empty,
                    Qty = r.IsDBNull(3) ? 0 : Convert.ToDouble(r.GetValue(3)),
                    Loaded = r.IsDBNull(4) ? 0 : Convert.ToDouble(r.GetValue(4))
                });
            }
        }
        catch { }
        // Errors leave this list empty or partly filled and are not reported to the caller.
        return list;
    }

    #endregion
}
