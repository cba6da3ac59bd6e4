/*
 * Turns a list of selected order lines into a stored shipment order and reads shipment and loading
 * data back from SQLite. SaveCekiListAsync writes one ShipmentOrders header and numbered
 * ShipmentOrderLines rows in a single transaction. It takes weight and volume totals from
 * StockCards and raises OrderLines.shipped_qty only while that stays within the ordered quantity
 * plus QtyEpsilon. The other methods are read queries that each open their own connection, append
 * TenantAnd fragments per table alias, and map rows through MapShipmentOrder, MapShipmentOrderLine
 * or MapLoadingOrderLine. GetNotShippedOrdersAsync and CountNotShippedOrdersAsync apply the same
 * WHERE conditions, so a page and its total count agree. Read failures go to GuardRead, after
 * which the method returns null, zero or an empty list depending on the method.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data.Common;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Helper;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// Returns true only after commit. Document number, header, detail rows and shipped_qty
        /// increments all share one connection and transaction, so a single rejected line undoes
        /// the whole shipment. An IntegrityViolationException reaches the caller after rollback;
        /// any other exception is rolled back and its FailWrite result is returned.
        /// </summary>
        public static async Task<bool> SaveCekiListAsync(List<SevkEmriDetay> lines)
        {
            // Runs before any connection is opened, so a rejection here leaves the database
            // untouched.
            RequirePositiveQuantities(lines, l => l.SevkEmriMiktar, "OVER_SHIPMENT");
            using var connection = CreateConnection();
            await connection.OpenAsync();
            // Every command below is created with this transaction, including the StockCards read
            // and the per-line reserve updates.
            using var tx = connection.BeginTransaction();
            try
            {
                // Header codes are the distinct non-empty codes joined by commas. Lines with C1,
                // C2, C1 and an empty code give "C1,C2"; with no codes the header stores an empty
                // string.
                var customerCode = string.Join(",", lines.Select(c => c.CariKodu).Where(c => !string.IsNullOrEmpty(c)).Distinct());
                var branchCode = string.Join(",", lines.Select(c => c.SubeKodu).Where(c => !string.IsNullOrEmpty(c)).Distinct());
                // The header takes its company from the first line only. An empty list gives an
                // empty string, which also removes the company condition from the StockCards
                // lookup below.
                var companyId = lines.FirstOrDefault()?.CompanyId ?? string.Empty;
                // The header total uses SevkEmriMiktar, not SevkEmriMiktar2, matching the per-line
                // @qty and the shipped_qty increments.
                var totalQty = lines.Sum(s => s.SevkEmriMiktar);

                // Sevk emri numarası tenant-global
                var shipmentNo = await NextGlobalDocNoAsync(connection, tx, "shipment", "SI",
                    "ShipmentOrders", "shipment_no");

                // Stok kartlarından ağırlık/cbm bilgisi – başlık toplamı için (tek DataReader)
                var productCodes = lines.Select(l => l.StokKodu).Distinct().ToList();
                // Holds per-unit net weight, gross weight and volume for each product code. Codes
                // with no StockCards row stay absent and count as zero everywhere below.
                var weightMap = new Dictionary<string, (double NetWeight, double GrossWeight, double Cbm)>();
                if (productCodes.Count > 0)
                {
                    // One numbered placeholder per distinct code, so three codes give IN
                    // (@p0,@p1,@p2) and each value is bound in the loop further down.
                    var inParams = new List<string>();
                    for (int i = 0; i < productCodes.Count; i++)
                        inParams.Add("@p" + i);
                    // The @cid clause and its parameter binding are both gated on the same
                    // companyId check and must stay in step.
                    var compAnd = string.IsNullOrEmpty(companyId) ? "" : " AND company_id=@cid";
                    using var scCmd = NewCmd(
                        $"SELECT product_code, net_weight, gross_weight, cbm FROM StockCards " +
                        $"WHERE product_code IN ({string.Join(",", inParams)}){compAnd}{TenantAnd()}",
                        connection, tx);
                    for (int i = 0; i < productCodes.Count; i++)
                        scCmd.Parameters.AddWithValue("@p" + i, productCodes[i]);
                    if (!string.IsNullOrEmpty(companyId))
                        scCmd.Parameters.AddWithValue("@cid", companyId);

                    // The reader is disposed when this if block ends, before the inserts below use
                    // the same connection.
                    using var scReader = await scCmd.ExecuteReaderAsync();
                    while (await scReader.ReadAsync())
                    {
                        // With no company filter, a code can match several rows; the indexer
                        // assignment keeps whichever row is read last.
                        var code = scReader.GetString(0);
                        // NULL columns become 0, so a product with no recorded weight adds nothing
                        // to the totals.
                        weightMap[code] = (
                            scReader.IsDBNull(1) ? 0d : scReader.GetDouble(1),
                            scReader.IsDBNull(2) ? 0d : scReader.GetDouble(2),
                            scReader.IsDBNull(3) ? 0d : scReader.GetDouble(3)
                        );
                    }
                }

                // Each line adds its per-unit values times SevkEmriMiktar. Net weight 2.5 with
                // quantity 4 adds 10 to totalNw.
                double totalNw = 0, totalGw = 0, totalCbm = 0;
                foreach (var line in lines)
                {
                    // Lines whose product has no stock card are skipped here but still get their
                    // own detail row later.
                    if (weightMap.TryGetValue(line.StokKodu, out var wt))
                    {
                        totalNw += wt.NetWeight * line.SevkEmriMiktar;
                        totalGw += wt.GrossWeight * line.SevkEmriMiktar;
                        totalCbm += wt.Cbm * line.SevkEmriMiktar;
                    }
                }

                // ShipmentOrders başlık
                var masterSql = "INSERT INTO ShipmentOrders (" + TenantInsert().Columns + "shipment_no,created_date,customer_code,branch_code,created_by_user_id,\r\n                     total_shipment_qty,total_loaded_qty,total_net_weight,total_gross_weight,total_cbm,company_id)\r\n                    VALUES (" + TenantInsert().Values + "@no,{NOW},@custCode,@branchCode,'Sevkiyat',\r\n                            @totalQty,0,@totalNW,@totalGW,@totalCbm,@companyId)";
                // total_loaded_qty starts at 0, so a header with a positive totalQty meets the
                // not-fully-loaded condition in GetNotShippedOrdersAsync.
                using var masterCmd = NewCmd(masterSql, connection, tx);
                masterCmd.Parameters.AddWithValue("@no", shipmentNo);
                masterCmd.Parameters.AddWithValue("@custCode", customerCode);
                masterCmd.Parameters.AddWithValue("@branchCode", branchCode);
                masterCmd.Parameters.AddWithValue("@totalQty", totalQty);
                masterCmd.Parameters.AddWithValue("@totalNW", totalNw);
                masterCmd.Parameters.AddWithValue("@totalGW", totalGw);
                masterCmd.Parameters.AddWithValue("@totalCbm", totalCbm);
                masterCmd.Parameters.AddWithValue("@companyId", companyId);
                await masterCmd.ExecuteNonQueryAsync();

                // ShipmentOrderLines satırları + OrderLines.shipped_qty artırma
                var detailSql = "INSERT INTO ShipmentOrderLines (" + TenantInsert().Columns + "shipment_no,shipment_line,order_no,order_line,customer_code,branch_code,product_code,\r\n                     shipment_qty,shipment_pkg_qty,total_pkg_qty,pkg_per_unit,net_weight,gross_weight,cbm,created_by_user_id,company_id)\r\n                    VALUES (" + TenantInsert().Values + "@no,@line,@orderNo,@orderLine,@custCode,@branchCode,@productCode,\r\n                            @qty,@shipmentPkgQty,@totalPkg,@pkgPerUnit,@nw,@gw,@cbm,'Sevkiyat',@companyId)";
                // A single detail command is reused for every line; only its parameters change per
                // iteration.
                using var detailCmd = NewCmd(detailSql, connection, tx);
                // shipment_line numbers run 1..n in list order, which is the order
                // GetShipmentDetails returns lines in.
                int counter = 1;
                foreach (var order in lines)
                {
                    // A miss leaves wt as the default tuple, so zero weight and volume are written
                    // for that line.
                    weightMap.TryGetValue(order.StokKodu, out var wt);

                    // Chooses between two package formulas based on Enumeration.IsFloatBirim for
                    // the line's Birim.
                    var isExternal = Enumeration.IsFloatBirim(order.Birim);
                    // For a Birim where IsFloatBirim is true, the package count is
                    // ceil(SevkEmriMiktar2); otherwise it is ceil(SevkEmriMiktar). For example,
                    // 2.3 becomes 3.
                    var calculatedShipmentPackageQty = isExternal ? (int)Math.Ceiling(order.SevkEmriMiktar2) : (int)Math.Ceiling(order.SevkEmriMiktar);
                    // In the non-float case the total is packages times UrunPaketAdedi, so 3
                    // packages of 4 give 12. In the float case it is ceil(SevkEmriMiktar), so 5.5
                    // gives 6.
                    var calculatedTotalPackageQty = isExternal ? (int)Math.Ceiling(order.SevkEmriMiktar) : calculatedShipmentPackageQty * order.UrunPaketAdedi;

                    // Clearing is required because the command is reused. Without it, the next
                    // AddWithValue calls would add duplicate names.
                    detailCmd.Parameters.Clear();
                    // After each clear, @__tenant is bound again, and only when CurrentTenant is
                    // set.
                    if (CurrentTenant != null) detailCmd.Parameters.AddWithValue("@__tenant", CurrentTenant);
                    detailCmd.Parameters.AddWithValue("@no", shipmentNo);
                    detailCmd.Parameters.AddWithValue("@line", counter);
                    detailCmd.Parameters.AddWithValue("@orderNo", order.SiparisNumarasi);
                    detailCmd.Parameters.AddWithValue("@orderLine", order.SiparisSira);
                    detailCmd.Parameters.AddWithValue("@custCode", order.CariKodu);
                    detailCmd.Parameters.AddWithValue("@branchCode", order.SubeKodu);
                    detailCmd.Parameters.AddWithValue("@productCode", order.StokKodu);
                    detailCmd.Parameters.AddWithValue("@qty", order.SevkEmriMiktar);
                    detailCmd.Parameters.AddWithValue("@shipmentPkgQty", calculatedShipmentPackageQty);
                    detailCmd.Parameters.AddWithValue("@totalPkg", calculatedTotalPackageQty);
                    detailCmd.Parameters.AddWithValue("@pkgPerUnit", order.UrunPaketAdedi);
                    detailCmd.Parameters.AddWithValue("@nw", wt.NetWeight);
                    detailCmd.Parameters.AddWithValue("@gw", wt.GrossWeight);
                    detailCmd.Parameters.AddWithValue("@cbm", wt.Cbm);
                    // Each detail row carries its own line's company, whereas the header used only
                    // the first line's.
                    detailCmd.Parameters.AddWithValue("@companyId", order.CompanyId);
                    await detailCmd.ExecuteNonQueryAsync();

                    // Satır yazımıyla AYNI transaction'da atomik artış + (over-)sevk
                    // koruması.
                    var reserveCompAnd = string.IsNullOrEmpty(order.CompanyId) ? "" : " AND company_id=@cid";
                    // This conditional update is both the increment and the guard. With quantity
                    // 10, shipped 8 and a new 2.5, the sum 10.5 exceeds 10 plus a small epsilon,
                    // so no row changes. A missing order line also changes nothing.
                    var reserveSql = "UPDATE OrderLines SET shipped_qty=shipped_qty+@qty " +

                        "WHERE order_no=@orderNo AND order_line=@orderLine " +
                        "AND shipped_qty+@qty <= quantity+@eps" + reserveCompAnd + TenantAnd();
                    // A fresh command is created per line and disposed at the end of each
                    // iteration.
                    using var reserveCmd = NewCmd(reserveSql, connection, tx);
                    reserveCmd.Parameters.AddWithValue("@qty", order.SevkEmriMiktar);
                    reserveCmd.Parameters.AddWithValue("@eps", QtyEpsilon);
                    reserveCmd.Parameters.AddWithValue("@orderNo", order.SiparisNumarasi);
                    reserveCmd.Parameters.AddWithValue("@orderLine", order.SiparisSira);
                    if (!string.IsNullOrEmpty(order.CompanyId)) reserveCmd.Parameters.AddWithValue("@cid", order.CompanyId);
                    // The affected-row count is the only signal of whether the reservation
                    // happened.
                    var reserved = await reserveCmd.ExecuteNonQueryAsync();
                    // Throwing here lands in the IntegrityViolationException catch, which rolls
                    // back this line's insert along with the header and any earlier lines.
                    if (reserved == 0)
                        throw new IntegrityViolationException("OVER_SHIPMENT",
                            $"Sipariş {order.SiparisNumarasi}/{order.SiparisSira}: sevk miktarı sipariş miktarını aşıyor " +
                            "ya da sipariş satırı yok. Sevk emri oluşturulmadı.");

                    counter++;
                }

                // Commit runs only after every line has been inserted and reserved.
                await tx.CommitAsync();
                return true;
            }
            catch (IntegrityViolationException) { try { await tx.RollbackAsync(); } catch { } throw; }
            catch (Exception ex)
            {
                // A failure during rollback is swallowed, so the original exception is the one
                // passed to FailWrite.
                try { await tx.RollbackAsync(); } catch { }
                return FailWrite(ex);
            }
        }

        /// <summary>
        /// Lists non-deleted headers whose loaded total is still below their shipment total, newest
        /// first. Each header gets comma-joined customer and branch names drawn from its lines.
        /// Every non-empty filter argument adds one condition, and a failure returns null.
        /// </summary>
        public static async Task<List<SevkEmriMaster>> GetNotShippedOrdersAsync(int pageNumber, int pageSize, string shipmentNo, string customerName, string branch)
        {
            try
            {
                // GROUP_CONCAT(DISTINCT ...) gathers the names of a header's lines, and COALESCE
                // turns "no rows" into an empty string. Branch names here are reached through the
                // OrderLines branch_code, not the shipment line's own.
                var query = "SELECT so.*,\r\n                                        COALESCE((SELECT GROUP_CONCAT(DISTINCT c2.customer_name) FROM ShipmentOrderLines sol2\r\n                                                  LEFT JOIN Customers c2 ON c2.customer_code=sol2.customer_code AND c2.company_id=sol2.company_id" + TenantAnd("c2.") + "\r\n                                                  WHERE sol2.shipment_no=so.shipment_no AND sol2.is_deleted=0" + TenantAnd("sol2.") + "),'') AS customer_name,\r\n                                        COALESCE((SELECT GROUP_CONCAT(DISTINCT cb2.branch_name) FROM ShipmentOrderLines sol3\r\n                                                  LEFT JOIN OrderLines ol3 ON sol3.order_no=ol3.order_no AND sol3.order_line=ol3.order_line" + TenantAnd("ol3.") + "\r\n                                                  LEFT JOIN CompanyBranches cb2 ON cb2.branch_code=ol3.branch_code AND cb2.company_id=ol3.company_id" + TenantAnd("cb2.") + "\r\n                                                  WHERE sol3.shipment_no=so.shipment_no AND sol3.is_deleted=0" + TenantAnd("sol3.") + "),'') AS branch_name\r\n                                 FROM ShipmentOrders so\r\n                                 WHERE so.is_deleted=0 AND so.total_loaded_qty < so.total_shipment_qty" + TenantAnd("so.");
                var prms = new ParamList();

                // Each filter appends its SQL and its parameter together, so the clause and its
                // binding cannot drift apart. Shipment numbers match as a substring.
                if (!string.IsNullOrEmpty(shipmentNo)) { query += " AND so.shipment_no LIKE @no"; prms.Add(("@no", $"%{shipmentNo}%")); }
                // The customer filter compares Normalize(customerName) against customer_name_norm.
                // A header matches when any one of its non-deleted lines matches.
                if (!string.IsNullOrEmpty(customerName)) { query += " AND EXISTS (SELECT 1 FROM ShipmentOrderLines sol_c LEFT JOIN Customers c ON c.customer_code=sol_c.customer_code AND c.company_id=sol_c.company_id WHERE sol_c.shipment_no=so.shipment_no AND sol_c.is_deleted=0" + TenantAnd("sol_c.") + TenantAnd("c.") + " AND c.customer_name_norm LIKE @cust)"; prms.Add(("@cust", $"%{Normalize(customerName)}%")); }
                // Both sides pass through UPPER, so the branch match is case-insensitive as far as
                // SQLite's UPPER goes.
                if (!string.IsNullOrEmpty(branch)) { query += " AND EXISTS (SELECT 1 FROM ShipmentOrderLines sol_b LEFT JOIN CompanyBranches cb ON cb.branch_code=sol_b.branch_code AND cb.company_id=sol_b.company_id WHERE sol_b.shipment_no=so.shipment_no AND sol_b.is_deleted=0" + TenantAnd("sol_b.") + TenantAnd("cb.") + " AND UPPER(cb.branch_name) LIKE UPPER(@branch))"; prms.Add(("@branch", $"%{branch}%")); }

                query += " ORDER BY so.created_date DESC";
                // Page 3 of size 20 gives LIMIT 20 OFFSET 40. A page number or size of zero or
                // less returns every row.
                if (pageNumber > 0 && pageSize > 0) query += $" LIMIT {pageSize} OFFSET {(pageNumber - 1) * pageSize}";

                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(query, connection);
                // Binds the values collected alongside the appended conditions.
                prms.Apply(command);
                using var reader = await command.ExecuteReaderAsync();
                var list = new List<SevkEmriMaster>();
                while (await reader.ReadAsync()) list.Add(MapShipmentOrder(reader));
                return list;
            }
            catch (Exception ex) { GuardRead(ex); return null; }
        }

        /// <summary>GetNotShippedOrdersAsync sayfalamasının filtreli toplam satır sayısı (sayfa butonu).</summary>
        public static async Task<int> CountNotShippedOrdersAsync(string shipmentNo, string customerName, string branch)
        {
            try
            {
                // Uses the same WHERE conditions as GetNotShippedOrdersAsync, without the name
                // subqueries or paging, so the count matches the full filtered list.
                var query = "SELECT COUNT(*) FROM ShipmentOrders so WHERE so.is_deleted=0 AND so.total_loaded_qty < so.total_shipment_qty" + TenantAnd("so.");
                var prms = new ParamList();
                if (!string.IsNullOrEmpty(shipmentNo)) { query += " AND so.shipment_no LIKE @no"; prms.Add(("@no", $"%{shipmentNo}%")); }
                if (!string.IsNullOrEmpty(customerName)) { query += " AND EXISTS (SELECT 1 FROM ShipmentOrderLines sol_c LEFT JOIN Customers c ON c.customer_code=sol_c.customer_code AND c.company_id=sol_c.company_id WHERE sol_c.shipment_no=so.shipment_no AND sol_c.is_deleted=0" + TenantAnd("sol_c.") + TenantAnd("c.") + " AND c.customer_name_norm LIKE @cust)"; prms.Add(("@cust", $"%{Normalize(customerName)}%")); }
                if (!string.IsNullOrEmpty(branch)) { query += " AND EXISTS (SELECT 1 FROM ShipmentOrderLines sol_b LEFT JOIN CompanyBranches cb ON cb.branch_code=sol_b.branch_code AND cb.company_id=sol_b.company_id WHERE sol_b.shipment_no=so.shipment_no AND sol_b.is_deleted=0" + TenantAnd("sol_b.") + TenantAnd("cb.") + " AND UPPER(cb.branch_name) LIKE UPPER(@branch))"; prms.Add(("@branch", $"%{branch}%")); }
                using var connection = CreateConnection(); await connection.OpenAsync();
                using var command = NewCmd(query, connection); prms.Apply(command);
                // The `?? 0` covers a null scalar. A failure returns 0 after GuardRead.
                return Convert.ToInt32(await command.ExecuteScalarAsync() ?? 0);
            }
            catch (Exception ex) { GuardRead(ex); return 0; }
        }

        /// <summary>
        /// Returns the lines of one shipment in shipment_line order, with customer, product and
        /// branch names or empty strings. Deleted customers or stock cards yield empty names, but
        /// the line itself is still returned because of the LEFT JOINs.
        /// </summary>
        public static async Task<List<SevkEmriDetay>> GetShipmentDetails(string shipmentNo)
        {
            try
            {
                // Branch names come through OrderLines, so a shipment line with no matching order
                // line gets an empty branch name.
                var query = "SELECT sol.*,\r\n                                        COALESCE(c.customer_name,'') AS customer_name,\r\n                                        COALESCE(sc.product_name,'') AS product_name,\r\n                                        COALESCE(b.branch_name,'')   AS branch_name\r\n                                 FROM ShipmentOrderLines sol\r\n                                 LEFT JOIN OrderLines ol ON sol.order_no=ol.order_no AND sol.order_line=ol.order_line" + TenantAnd("ol.") + "\r\n                                 LEFT JOIN Customers c ON sol.customer_code=c.customer_code AND c.company_id=sol.company_id AND c.is_deleted=0" + TenantAnd("c.") + "\r\n                                 LEFT JOIN StockCards sc ON sol.product_code=sc.product_code AND sc.company_id=sol.company_id AND sc.is_deleted=0" + TenantAnd("sc.") + "\r\n                                 LEFT JOIN CompanyBranches b ON b.branch_code=ol.branch_code AND b.company_id=ol.company_id" + TenantAnd("b.") + "\r\n                                 WHERE sol.shipment_no=@no AND sol.is_deleted=0" + TenantAnd("sol.") + " ORDER BY sol.shipment_line";
                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(query, connection);
                command.Parameters.AddWithValue("@no", shipmentNo);
                using var reader = await command.ExecuteReaderAsync();
                var list = new List<SevkEmriDetay>();
                while (await reader.ReadAsync()) list.Add(MapShipmentOrderLine(reader));
                return list;
            }
            catch (Exception ex) { GuardRead(ex); return null; }
        }

        /// <summary>
        /// Runs the same query as GetShipmentDetails, keyed by the master's SevkEmriNo instead of a
        /// plain number.
        /// </summary>
        public static async Task<List<SevkEmriDetay>> GetShipmentDetailsAsync(SevkEmriMaster master)
        {
            try
            {
                var sql = "SELECT sol.*,\r\n                                      COALESCE(c.customer_name,'') AS customer_name,\r\n                                      COALESCE(sc.product_name,'') AS product_name,\r\n                                      COALESCE(b.branch_name,'') AS branch_name\r\n                               FROM ShipmentOrderLines sol\r\n                               LEFT JOIN OrderLines ol ON sol.order_no=ol.order_no AND sol.order_line=ol.order_line" + TenantAnd("ol.") + "\r\n                               LEFT JOIN Customers c ON sol.customer_code=c.customer_code AND c.company_id=sol.company_id AND c.is_deleted=0" + TenantAnd("c.") + "\r\n                               LEFT JOIN StockCards sc ON sol.product_code=sc.product_code AND sc.company_id=sol.company_id AND sc.is_deleted=0" + TenantAnd("sc.") + "\r\n                               LEFT JOIN CompanyBranches b ON b.branch_code=ol.branch_code AND b.company_id=ol.company_id" + TenantAnd("b.") + "\r\n                               WHERE sol.shipment_no=@no AND sol.is_deleted=0" + TenantAnd("sol.") + " ORDER BY sol.shipment_line";
                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(sql, connection);
                command.Parameters.AddWithValue("@no", master.SevkEmriNo);
                using var reader = await command.ExecuteReaderAsync();
                var list = new List<SevkEmriDetay>();
                while (await reader.ReadAsync()) list.Add(MapShipmentOrderLine(reader));
                return list;
            }
            catch (Exception ex) { GuardRead(ex); return null; }
        }

        /// <summary>
        /// Forwards unchanged to GetShipmentDetailsAsync.
        /// </summary>
        public static async Task<List<SevkEmriDetay>> GetSevkEmriDetaylariAsync(SevkEmriMaster master)
            => await GetShipmentDetailsAsync(master);

        /// <summary>
        /// Returns every non-deleted shipment line of one company, ordered by shipment then line.
        /// Names are not COALESCEd here, so unmatched customers or products give NULL names. A
        /// failure returns an empty list rather than null.
        /// </summary>
        public static async Task<List<SevkEmriDetay>> GetAllShipmentOrderLinesAsync(string companyId)
        {
            try
            {
                var sql = "SELECT sol.*, c.customer_name, sc.product_name\r\n                               FROM ShipmentOrderLines sol\r\n                               LEFT JOIN Customers c  ON sol.customer_code=c.customer_code AND c.company_id=sol.company_id AND c.is_deleted=0" + TenantAnd("c.") + "\r\n                               LEFT JOIN StockCards sc ON sol.product_code=sc.product_code AND sc.company_id=sol.company_id AND sc.is_deleted=0" + TenantAnd("sc.") + "\r\n                               WHERE sol.company_id=@cid AND sol.is_deleted=0" + TenantAnd("sol.") + "\r\n                               ORDER BY sol.shipment_no, sol.shipment_line";
                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(sql, connection);
                command.Parameters.AddWithValue("@cid", companyId);
                using var reader = await command.ExecuteReaderAsync();
                var list = new List<SevkEmriDetay>();
                while (await reader.ReadAsync()) list.Add(MapShipmentOrderLine(reader));
                return list;
            }
            catch (Exception ex) { GuardRead(ex); return new List<SevkEmriDetay>(); }
        }

        /// <summary>
        /// Loading lines are joined back to shipment lines by shipment_no and shipment_line to pick
        /// up order_no, order_line and product_code. The product name is then looked up through
        /// that product code, so a loading line without a shipment line gets neither. A failure
        /// returns an empty list.
        /// </summary>
        public static async Task<List<YuklemeEmriDetay>> GetAllLoadingOrderLinesAsync(string companyId)
        {
            try
            {
                var sql = "SELECT lol.*,\r\n                                      sol.order_no, sol.order_line, sol.product_code,\r\n                                      c.customer_name, sc.product_name\r\n                               FROM LoadingOrderLines lol\r\n                               LEFT JOIN ShipmentOrderLines sol ON lol.shipment_no=sol.shipment_no AND lol.shipment_line=sol.shipment_line AND sol.company_id=lol.company_id" + TenantAnd("sol.") + "\r\n                               LEFT JOIN Customers c  ON lol.customer_code=c.customer_code AND c.company_id=lol.company_id AND c.is_deleted=0" + TenantAnd("c.") + "\r\n                               LEFT JOIN StockCards sc ON sol.product_code=sc.product_code AND sc.company_id=lol.company_id AND sc.is_deleted=0" + TenantAnd("sc.") + "\r\n                               WHERE lol.company_id=@cid AND lol.is_deleted=0" + TenantAnd("lol.") + "\r\n                               ORDER BY lol.loading_no, lol.loading_line";
                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(sql, connection);
                command.Parameters.AddWithValue("@cid", companyId);
                using var reader = await command.ExecuteReaderAsync();
                var list = new List<YuklemeEmriDetay>();
                while (await reader.ReadAsync()) list.Add(MapLoadingOrderLine(reader));
                return list;
            }
            catch (Exception ex) { GuardRead(ex); return new List<YuklemeEmriDetay>(); }
        }

        /// <summary>
        /// Lists all non-deleted headers regardless of loading progress, newest first, with the
        /// same filters and paging as GetNotShippedOrdersAsync.
        /// </summary>
        public static async Task<List<SevkEmriMaster>> GetSevkListesiAsync(int pageNumber, int pageSize, string shipmentNo, string customerName, string branch)
        {
            try
            {
                // Unlike GetNotShippedOrdersAsync, branch names here come from each shipment
                // line's own branch_code rather than through OrderLines.
                var query = "SELECT so.*,\r\n                                    COALESCE((SELECT GROUP_CONCAT(DISTINCT c2.customer_name) FROM ShipmentOrderLines sol2\r\n                                              LEFT JOIN Customers c2 ON c2.customer_code=sol2.customer_code AND c2.company_id=sol2.company_id" + TenantAnd("c2.") + "\r\n                                              WHERE sol2.shipment_no=so.shipment_no AND sol2.is_deleted=0" + TenantAnd("sol2.") + "),'') AS customer_name,\r\n                                    COALESCE((SELECT GROUP_CONCAT(DISTINCT cb2.branch_name) FROM ShipmentOrderLines sol3\r\n                                              LEFT JOIN CompanyBranches cb2 ON cb2.branch_code=sol3.branch_code AND cb2.company_id=sol3.company_id" + TenantAnd("cb2.") + "\r\n                                              WHERE sol3.shipment_no=so.shipment_no AND sol3.is_deleted=0" + TenantAnd("sol3.") + "),'') AS branch_name\r\n                                 FROM ShipmentOrders so WHERE so.is_deleted=0" + TenantAnd("so.");
                var prms = new ParamList();
                if (!string.IsNullOrEmpty(shipmentNo)) { query += " AND so.shipment_no LIKE @no"; prms.Add(("@no", $"%{shipmentNo}%")); }
                if (!string.IsNullOrEmpty(customerName)) { query += " AND EXISTS (SELECT 1 FROM ShipmentOrderLines sol_c LEFT JOIN Customers c ON c.customer_code=sol_c.customer_code AND c.company_id=sol_c.company_id WHERE sol_c.shipment_no=so.shipment_no AND sol_c.is_deleted=0" + TenantAnd("sol_c.") + TenantAnd("c.") + " AND c.customer_name_norm LIKE @cust)"; prms.Add(("@cust", $"%{Normalize(customerName)}%")); }
                if (!string.IsNullOrEmpty(branch)) { query += " AND EXISTS (SELECT 1 FROM ShipmentOrderLines sol_b LEFT JOIN CompanyBranches cb ON cb.branch_code=sol_b.branch_code AND cb.company_id=sol_b.company_id WHERE sol_b.shipment_no=so.shipment_no AND sol_b.is_deleted=0" + TenantAnd("sol_b.") + TenantAnd("cb.") + " AND UPPER(cb.branch_name) LIKE UPPER(@branch))"; prms.Add(("@branch", $"%{branch}%")); }
                query += " ORDER BY so.created_date DESC";
                // Paging follows the same rule as above: LIMIT pageSize with OFFSET
                // (pageNumber-1)*pageSize, or all rows when either value is not positive.
                if (pageNumber > 0 && pageSize > 0) query += $" LIMIT {pageSize} OFFSET {(pageNumber - 1) * pageSize}";
                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(query, connection);
                prms.Apply(command);
                using var reader = await command.ExecuteReaderAsync();
                var list = new List<SevkEmriMaster>();
                while (await reader.ReadAsync()) list.Add(MapShipmentOrder(reader));
                return list;
            }
            catch (Exception ex) { GuardRead(ex); return null; }
        }
    }
}
