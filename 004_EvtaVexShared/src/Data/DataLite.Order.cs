/*
 * Reads and writes customer order lines and customer masters. Each method opens its own connection
 * and builds parameterized SQL, appending tenant conditions through TenantAnd. Failures go to
 * GuardRead, FailWrite or OnUnexpectedError; methods then return a fallback value rather than
 * throwing. Any write that updates an order line first checks for shipment entries and leaves such
 * lines unchanged. The bulk save runs in one transaction: it first aligns customer codes per
 * order, then inserts or updates each line. Package fields are recomputed by
 * ComputeAndSetPkgFields before each insert or update, and the paged listings run a count query
 * and then a LIMIT/OFFSET query with the same filter parameters.
 */
using EvtaVex.Shared.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaVex.Shared.Data;

public partial class DataLite
{
    /// <summary>
    /// Returns the customer name for one order line. The LEFT JOIN plus COALESCE gives '' when the
    /// line has no matching customer. A missing order line yields no row and also returns empty,
    /// and so does an error, so callers cannot tell these three cases apart from the result.
    /// </summary>
    public static async Task<string> GetCariIsimAsync(string orderNo, int orderLine)
    {
        try { using var connection=CreateConnection();await connection.OpenAsync();using var command=NewCmd("SELECT COALESCE(c.customer_name,'') AS customer_name\r\n                      FROM OrderLines ol\r\n                      LEFT JOIN Customers c ON ol.customer_code=c.customer_code AND c.company_id=ol.company_id"+TenantAnd("c.")+"\r\n                      WHERE ol.order_no=@ono AND ol.order_line=@oline"+TenantAnd("ol.")+" LIMIT 1",connection);command.Parameters.AddWithValue("@ono",orderNo);command.Parameters.AddWithValue("@oline",orderLine);using var reader=await command.ExecuteReaderAsync();return await reader.ReadAsync()?reader["customer_name"] as string??string.Empty:string.Empty; }
        catch (Exception ex) { GuardRead(ex,nameof(GetCariIsimAsync));return string.Empty; }
    }
    /// <summary>
    /// Same pattern as GetCariIsimAsync, joining StockCards on product code instead of Customers.
    /// It returns '' for a missing product, a missing line or an error.
    /// </summary>
    public static async Task<string> GetStokAdiAsync(string orderNo, int orderLine)
    {
        try { using var connection=CreateConnection();await connection.OpenAsync();using var command=NewCmd("SELECT COALESCE(s.product_name,'') AS product_name\r\n                      FROM OrderLines ol\r\n                      LEFT JOIN StockCards s ON ol.product_code=s.product_code AND s.company_id=ol.company_id"+TenantAnd("s.")+"\r\n                      WHERE ol.order_no=@ono AND ol.order_line=@oline"+TenantAnd("ol.")+" LIMIT 1",connection);command.Parameters.AddWithValue("@ono",orderNo);command.Parameters.AddWithValue("@oline",orderLine);using var reader=await command.ExecuteReaderAsync();return await reader.ReadAsync()?reader["product_name"] as string??string.Empty:string.Empty; }
        catch (Exception ex) { GuardRead(ex,nameof(GetStokAdiAsync));return string.Empty; }
    }
    /// <summary>
    /// Adds up the loaded package quantity over loading lines reached through the shipment lines of
    /// this order line. SUM over no rows gives NULL, which arrives as DBNull and is returned as 0.
    /// Failure returns -1, so "nothing loaded" and "query failed" stay distinguishable.
    /// </summary>
    public static async Task<int> GetYuklenenPaketMiktarAsync(string orderNo, int orderLine)
    {
        try { using var connection=CreateConnection();await connection.OpenAsync();using var command=NewCmd("SELECT SUM(lol.loading_pkg_qty)\r\n                      FROM LoadingOrderLines lol\r\n                      JOIN ShipmentOrderLines sol ON lol.shipment_no=sol.shipment_no AND lol.shipment_line=sol.shipment_line"+TenantAnd("lol.")+"\r\n                      WHERE sol.order_no=@ono AND sol.order_line=@oline"+TenantAnd("sol."),connection);command.Parameters.AddWithValue("@ono",orderNo);command.Parameters.AddWithValue("@oline",orderLine);var result=await command.ExecuteScalarAsync();return result is DBNull?0:Convert.ToInt32(result); }
        catch (Exception ex) { GuardRead(ex,nameof(GetYuklenenPaketMiktarAsync));return -1; }
    }
    public static async Task<int> GetMaxSiparisSiraAsync(string orderNo)
    {
        try { using var connection=CreateConnection();await connection.OpenAsync();using var command=NewCmd("SELECT COALESCE(MAX(order_line),0) FROM OrderLines WHERE order_no=@ono"+TenantAnd(""),connection);command.Parameters.AddWithValue("@ono",orderNo);var result=await command.ExecuteScalarAsync();return result is DBNull?0:Convert.ToInt32(result); }
        catch (Exception ex) { GuardRead(ex,nameof(GetMaxSiparisSiraAsync));return 0; }
    }
    /// <summary>
    /// True when at least one row matches, including soft-deleted rows since is_deleted is not
    /// filtered. On failure the result is whatever FailWrite returns.
    /// </summary>
    public static async Task<bool> SiparisExistsAsync(string orderNo, int orderLine)
    {
        try { using var connection=CreateConnection();await connection.OpenAsync();using var command=NewCmd("SELECT COUNT(*) FROM OrderLines WHERE order_no=@ono AND order_line=@oline"+TenantAnd(""),connection);command.Parameters.AddWithValue("@ono",orderNo);command.Parameters.AddWithValue("@oline",orderLine);return Convert.ToInt32(await command.ExecuteScalarAsync())>0; }
        catch (Exception ex) { return FailWrite(ex,nameof(SiparisExistsAsync)); }
    }
    /// <summary>
    /// Saves a batch of order lines in one transaction and returns per-outcome counts. A per-row
    /// error only counts as failed. An error outside the row loop (connection, customer sync or
    /// commit) rolls everything back and reports every order as failed, e.g. 10 orders give
    /// (0,0,0,10).
    /// </summary>
    public static async Task<(int Inserted, int Updated, int Skipped, int Failed)> SaveCustomerOrdersBulkAsync(List<CustomerOrder> orders)
    {
        int inserted=0,updated=0,skipped=0,failed=0;
        try
        {
            using var connection=CreateConnection();
            await connection.OpenAsync();
            using var transaction=connection.BeginTransaction();
            try
            {
                // Keyed case-insensitively by order number; when lines of one order carry
                // different customer codes, only the first line's code is kept and applied to
                // every stored line of that order that has no shipment entries.
                var custMap=orders.Where(o=>!string.IsNullOrWhiteSpace(o.SiparisNumarasi)&&!string.IsNullOrWhiteSpace(o.CariKodu)).GroupBy(o=>o.SiparisNumarasi,StringComparer.OrdinalIgnoreCase).ToDictionary(g=>g.Key,g=>g.First(),StringComparer.OrdinalIgnoreCase);
                // Runs before the per-line loop; lines that have shipment rows keep their stored
                // customer code, matching the lines the loop skips.
                foreach(var entry in custMap)
                {
                    // The NOT EXISTS subquery is correlated to each outer OrderLines row, so
                    // shipment-locked lines are excluded one by one rather than per order. The
                    // trailing TenantAnd("") scopes the outer UPDATE. An exception here is not
                    // caught per row and aborts the whole batch through the outer catch.
                    using var syncCmd=NewCmd(@"UPDATE OrderLines SET customer_code=@cc
                              WHERE order_no=@ono AND (customer_code<>@cc OR customer_code IS NULL)
                              AND NOT EXISTS (SELECT 1 FROM ShipmentOrderLines s WHERE s.order_no=OrderLines.order_no AND s.order_line=OrderLines.order_line"+TenantAnd("s.")+")"+TenantAnd(""),connection,transaction);
                    // CariKodu is already non-blank because of the filter that built custMap, so
                    // the empty-string fallback is never used here.
                    syncCmd.Parameters.AddWithValue("@ono",entry.Key);syncCmd.Parameters.AddWithValue("@cc",entry.Value.CariKodu??string.Empty);
                    await syncCmd.ExecuteNonQueryAsync();
                }
                foreach(var order in orders)
                {
                    // The package fields are written onto the caller's CustomerOrder before any
                    // SQL runs. Lines that are later skipped or fail therefore still carry the
                    // recomputed values.
                    ComputeAndSetPkgFields(order);
                    // Each row gets its own try, so one bad row increments failed and the loop
                    // continues on the same transaction. The rows that succeeded are still
                    // committed.
                    try
                    {
                        // Existence ignores is_deleted, so a soft-deleted line with this key takes
                        // the update path rather than being inserted again.
                        using var existsCmd=NewCmd("SELECT COUNT(*) FROM OrderLines WHERE order_no=@ono AND order_line=@oline"+TenantAnd(""),connection,transaction);
                        existsCmd.Parameters.AddWithValue("@ono",order.SiparisNumarasi);existsCmd.Parameters.AddWithValue("@oline",order.SiparisSira);
                        bool exists=Convert.ToInt32(await existsCmd.ExecuteScalarAsync())>0;
                        if(!exists)
                        {
                            // shipped_qty and loaded_qty always start at 0 for new lines.
                            // TenantInsert().Columns and .Values are prepended to their lists, so
                            // the tenant columns and values must line up in the same order.
                            string insertSql=@"INSERT INTO OrderLines
                                    ("+TenantInsert().Columns+@"order_no,order_line,customer_code,product_code,
                                     quantity,quantity2,unit1,unit2,pkg_per_unit,pkg_qty,
                                     branch_code,shipped_qty,loaded_qty,
                                     is_produced,po_no,unit_price,price_currency,description,
                                     company_id,created_by_user_id)
                                    VALUES
                                    ("+TenantInsert().Values+@"@ono,@oline,@cc,@pc,
                                     @qty,@qty2,@u1,@u2,@pkg,@pkgQty,
                                     @brc,0,0,
                                     @prod,@pono,@uprice,@pcur,@desc,
                                     @cid,@cbuid)";
                            using var insertCmd=NewCmd(insertSql,connection,transaction);
                            AddOrderParameters(insertCmd,order);
                            await insertCmd.ExecuteNonQueryAsync();inserted++;
                            // Skips the lock check and update, so a freshly inserted line is
                            // counted only once.
                            continue;
                        }
                        // Any shipment row for the line, deleted or not, marks it locked. The line
                        // is counted as skipped and left untouched, consistent with the
                        // customer-code sync above, which also ignores is_deleted.
                        using var lockCheckCmd=NewCmd("SELECT COUNT(*) FROM ShipmentOrderLines WHERE order_no=@ono AND order_line=@oline"+TenantAnd(""),connection,transaction);
                        lockCheckCmd.Parameters.AddWithValue("@ono",order.SiparisNumarasi);lockCheckCmd.Parameters.AddWithValue("@oline",order.SiparisSira);
                        if(Convert.ToInt32(await lockCheckCmd.ExecuteScalarAsync())>0){skipped++;continue;}
                        // company_id, created_by_user_id, shipped_qty and loaded_qty are not
                        // updated, so @cid and @cbuid from AddOrderParameters go unreferenced in
                        // this statement.
                        string updateSql=@"UPDATE OrderLines SET
                                        customer_code=@cc,product_code=@pc,
                                        quantity=@qty,quantity2=@qty2,unit1=@u1,unit2=@u2,
                                        pkg_per_unit=@pkg,pkg_qty=@pkgQty,branch_code=@brc,
                                        is_produced=@prod,po_no=@pono,unit_price=@uprice,price_currency=@pcur,
                                        description=@desc
                                        WHERE order_no=@ono AND order_line=@oline"+TenantAnd("");
                        using var updCmd=NewCmd(updateSql,connection,transaction);
                        AddOrderParameters(updCmd,order);
                        await updCmd.ExecuteNonQueryAsync();updated++;
                    }
                    catch(Exception rex){failed++;OnUnexpectedError?.Invoke("SaveCustomerOrdersBulk.row",rex);}
                }
                // Commit happens only after every row has been attempted. Inserted and updated
                // rows become visible together.
                transaction.Commit();
            }
            catch(Exception ex2){transaction.Rollback();OnUnexpectedError?.Invoke("SaveCustomerOrdersBulk",ex2);return(0,0,0,orders.Count);}
        }
        catch(Exception ex3){OnUnexpectedError?.Invoke("SaveCustomerOrdersBulk.conn",ex3);return(0,0,0,orders.Count);}
        return(inserted,updated,skipped,failed);
    }
    /// <summary>
    /// For units listed in _weightVolumeUnits, the package quantity comes from Miktar2, otherwise
    /// from Miktar, rounded up in both cases. Birim is trimmed and null is treated as "". Example:
    /// a weight unit with Miktar2 12.3 gives UrunPaketMiktar 13. UrunPaketAdedi 4 then makes
    /// ToplamPaketAdedi 52, while UrunPaketAdedi 0 leaves it at 13.
    /// </summary>
    static void ComputeAndSetPkgFields(CustomerOrder order)
    {
        bool isWV=_weightVolumeUnits.Contains(order.Birim?.Trim()??"");
        order.UrunPaketMiktar=isWV?(int)Math.Ceiling(order.Miktar2):(int)Math.Ceiling(order.Miktar);
        order.ToplamPaketAdedi=order.UrunPaketAdedi>0?order.UrunPaketAdedi*order.UrunPaketMiktar:order.UrunPaketMiktar;
    }
    static void AddOrderParameters(DbCommand cmd,CustomerOrder order)
    {
        cmd.Parameters.AddWithValue("@ono",order.SiparisNumarasi??string.Empty);cmd.Parameters.AddWithValue("@oline",order.SiparisSira);
        cmd.Parameters.AddWithValue("@cc",order.CariKodu??string.Empty);cmd.Parameters.AddWithValue("@pc",order.StokKodu??string.Empty);
        cmd.Parameters.AddWithValue("@qty",order.Miktar);cmd.Parameters.AddWithValue("@qty2",order.Miktar2);
        cmd.Parameters.AddWithValue("@u1",order.Birim??string.Empty);cmd.Parameters.AddWithValue("@u2",order.Birim2??string.Empty);
        cmd.Parameters.AddWithValue("@pkg",order.UrunPaketAdedi);cmd.Parameters.AddWithValue("@pkgQty",order.UrunPaketMiktar);
        cmd.Parameters.AddWithValue("@brc",order.SubeKodu??string.Empty);cmd.Parameters.AddWithValue("@prod",order.IsProduced);
        cmd.Parameters.AddWithValue("@pono",order.PONo??string.Empty);cmd.Parameters.AddWithValue("@uprice",order.UnitPrice);
        cmd.Parameters.AddWithValue("@pcur",string.IsNullOrEmpty(order.PriceCurrency)?"USD":order.PriceCurrency);
        cmd.Parameters.AddWithValue("@desc",order.Description??string.Empty);
        cmd.Parameters.AddWithValue("@cid",order.CompanyId??string.Empty);cmd.Parameters.AddWithValue("@cbuid",order.CreatedByUserId??string.Empty);
    }
    /// <summary>
    /// Updates a single line outside a transaction. It refuses when any shipment row exists,
    /// deleted ones included. It returns "Order not found." when the UPDATE affects no rows, and
    /// ex.Message when an exception occurs.
    /// </summary>
    public static async Task<(bool Success, string ErrorMessage)> UpdateCustomerOrderAsync(CustomerOrder order)
    {
        try
        {
            using var connection=CreateConnection();await connection.OpenAsync();
            using var checkCmd=NewCmd("SELECT COUNT(*) FROM ShipmentOrderLines WHERE order_no=@ono AND order_line=@oline"+TenantAnd(""),connection);
            checkCmd.Parameters.AddWithValue("@ono",order.SiparisNumarasi);checkCmd.Parameters.AddWithValue("@oline",order.SiparisSira);
            if(Convert.ToInt32(await checkCmd.ExecuteScalarAsync())>0) return(false,"Cannot update: order has shipment entries.");
            // Runs only after the lock check passes, so a refused update leaves the caller's order
            // object unchanged.
            ComputeAndSetPkgFields(order);
            string sql=@"UPDATE OrderLines SET
                    customer_code=@cc,product_code=@pc,
                    quantity=@qty,quantity2=@qty2,unit1=@u1,unit2=@u2,
                    pkg_per_unit=@pkg,pkg_qty=@pkgQty,branch_code=@brc,
                    is_produced=@prod,po_no=@pono,unit_price=@uprice,price_currency=@pcur,
                    description=@desc
                    WHERE order_no=@ono AND order_line=@oline"+TenantAnd("");
            using var cmd=NewCmd(sql,connection);
            AddOrderParameters(cmd,order);
            return await cmd.ExecuteNonQueryAsync()>0?(true,string.Empty):(false,"Order not found.");
        }
        catch(Exception ex){GuardRead(ex,nameof(UpdateCustomerOrderAsync));return(false,ex.Message);}
    }
    /// <summary>
    /// Sets is_produced only on non-deleted lines. It returns false when no row matched, and
    /// FailWrite decides the result on error.
    /// </summary>
    public static async Task<bool> SetOrderProducedAsync(string orderNo, int orderLine)
    {
        try { using var connection=CreateConnection();await connection.OpenAsync();using var cmd=NewCmd("UPDATE OrderLines SET is_produced=1 WHERE order_no=@ono AND order_line=@oline AND is_deleted=0"+TenantAnd(""),connection);cmd.Parameters.AddWithValue("@ono",orderNo);cmd.Parameters.AddWithValue("@oline",orderLine);return await cmd.ExecuteNonQueryAsync()>0; }
        catch(Exception ex){return FailWrite(ex,nameof(SetOrderProducedAsync));}
    }
    /// <summary>
    /// Unlike the update paths, only shipment entries with is_deleted=0 block deletion here. The
    /// line is removed with a physical DELETE rather than a soft delete, and zero affected rows
    /// yields "Order not found.".
    /// </summary>
    public static async Task<(bool Success, string ErrorMessage)> DeleteCustomerOrderAsync(string orderNo, int orderLine)
    {
        try
        {
            using var connection=CreateConnection();await connection.OpenAsync();
            using var checkCmd=NewCmd("SELECT COUNT(*) FROM ShipmentOrderLines WHERE order_no=@ono AND order_line=@oline AND is_deleted=0"+TenantAnd(""),connection);
            checkCmd.Parameters.AddWithValue("@ono",orderNo);checkCmd.Parameters.AddWithValue("@oline",orderLine);
            if(Convert.ToInt32(await checkCmd.ExecuteScalarAsync())>0) return(false,"Cannot delete: order has active shipment entries.");
            using var delCmd=NewCmd("DELETE FROM OrderLines WHERE order_no=@ono AND order_line=@oline"+TenantAnd(""),connection);
            delCmd.Parameters.AddWithValue("@ono",orderNo);delCmd.Parameters.AddWithValue("@oline",orderLine);
            return await delCmd.ExecuteNonQueryAsync()>0?(true,string.Empty):(false,"Order not found.");
        }
        catch(Exception ex){GuardRead(ex,nameof(DeleteCustomerOrderAsync));return(false,ex.Message);}
    }
    /// <summary>
    /// Lists one summary row per order number for a company's non-deleted lines, with the total
    /// number of matching orders. Both filters are substring LIKE matches. The customer filter is
    /// passed through Normalize and compared against the normalized name and against the raw
    /// customer code with the same pattern. Paging is 1-based, e.g. page 3 with pageSize 20 gives
    /// OFFSET 40.
    /// </summary>
    public static async Task<(List<OrderHeader> Items,int Total)> GetOrderHeadersAsync(string companyId,int page=1,int pageSize=20,string? filterOrderNo=null,string? filterCustomer=null)
    {
        try
        {
            using var conn=CreateConnection();await conn.OpenAsync();
            var prms=new ParamList{("@cid",companyId)};
            string olWhere="ol.company_id=@cid AND ol.is_deleted=0"+TenantAnd("ol.");
            if(!string.IsNullOrEmpty(filterOrderNo)){olWhere+=" AND ol.order_no LIKE @ono";prms.Add(("@ono","%"+filterOrderNo+"%"));}
            if(!string.IsNullOrEmpty(filterCustomer)){olWhere+=" AND (c.customer_name_norm LIKE @cn OR ol.customer_code LIKE @cn)";prms.Add(("@cn","%"+Normalize(filterCustomer)+"%"));}
            string joinClause=@"FROM OrderLines ol
                    LEFT JOIN Customers c  ON c.customer_code=ol.customer_code AND c.company_id=ol.company_id AND c.is_deleted=0"+TenantAnd("c.")+@"
                    LEFT JOIN CompanyBranches cb ON cb.branch_code=ol.branch_code AND cb.company_id=ol.company_id AND cb.is_deleted=0"+TenantAnd("cb.");
            // The count query needs the same joins as the data query because the customer filter
            // references c.customer_name_norm. COUNT(DISTINCT order_no) makes the total equal the
            // number of groups the page query can return.
            using var cntCmd=NewCmd("SELECT COUNT(DISTINCT ol.order_no) "+joinClause+" WHERE "+olWhere,conn);
            prms.Apply(cntCmd);int total=Convert.ToInt32(await cntCmd.ExecuteScalarAsync());
            // Customer and branch values are each taken with MIN per order. If lines of one order
            // disagree, the row can mix values from different lines. Orders are sorted by their
            // latest created_at, newest first. last_created is read with "as string", so a
            // non-string value maps to empty.
            string sql=$@"
                    SELECT ol.order_no,
                           MIN(ol.customer_code)              AS customer_code,
                           COALESCE(MIN(c.customer_name),'')  AS customer_name,
                           MIN(ol.branch_code)                AS branch_code,
                           COALESCE(MIN(cb.branch_name),'')   AS branch,
                           COUNT(*)                           AS line_count,
                           SUM(ol.quantity)                   AS total_qty,
                           MAX(ol.created_at)                 AS last_created
                    {joinClause}
                    WHERE {olWhere}
                    GROUP BY ol.order_no
                    ORDER BY MAX(ol.created_at) DESC
                    LIMIT @ps OFFSET @off";
            // Paging parameters are added only after the count has run, so the count command is
            // bound without @ps and @off.
            prms.Add(("@ps",pageSize));prms.Add(("@off",(page-1)*pageSize));
            using var cmd=NewCmd(sql,conn);prms.Apply(cmd);
            var items=new List<OrderHeader>();
            using var r=await cmd.ExecuteReaderAsync();
            while(await r.ReadAsync())
                items.Add(new OrderHeader{
                    OrderNo=r["order_no"] as string??string.Empty,
                    CustomerCode=r["customer_code"] as string??string.Empty,
                    CustomerName=r["customer_name"] as string??string.Empty,
                    BranchCode=r["branch_code"] as string??string.Empty,
                    Branch=r["branch"] as string??string.Empty,
                    LineCount=r["line_count"] is DBNull?0:Convert.ToInt32(r["line_count"]),
                    TotalQty=r["total_qty"] is DBNull?0.0:Convert.ToDouble(r["total_qty"]),
                    LastCreated=r["last_created"] as string??string.Empty});
            return(items,total);
        }
        catch(Exception ex){GuardRead(ex,nameof(GetOrderHeadersAsync));return(new(),0);}
    }
    /// <summary>
    /// Returns the non-deleted lines of one order within the given company, in line order, mapped
    /// by MapOrderLine. An empty list comes back both for no lines and on error.
    /// </summary>
    public static async Task<List<CustomerOrder>> GetOrderLinesForOrderAsync(string orderNo, string companyId)
    {
        try { using var conn=CreateConnection();await conn.OpenAsync();using var cmd=NewCmd("SELECT * FROM OrderLines WHERE order_no=@ono AND company_id=@cid AND is_deleted=0"+TenantAnd("")+" ORDER BY order_line",conn);cmd.Parameters.AddWithValue("@ono",orderNo);cmd.Parameters.AddWithValue("@cid",companyId);var result=new List<CustomerOrder>();using var r=await cmd.ExecuteReaderAsync();while(await r.ReadAsync())result.Add(MapOrderLine(r));return result; }
        catch(Exception ex){GuardRead(ex,nameof(GetOrderLinesForOrderAsync));return new();}
    }
    /// <summary>
    /// Applies the same filters as GetOrderHeadersAsync but returns every matching line unpaged,
    /// ordered by order number and then line. The Customers join exists only so the name filter can
    /// use customer_name_norm.
    /// </summary>
    public static async Task<List<CustomerOrder>> GetOrderLinesForExportAsync(string companyId, string? filterOrderNo=null, string? filterCustomer=null)
    {
        try
        {
            using var conn=CreateConnection();await conn.OpenAsync();
            var prms=new ParamList{("@cid",companyId)};
            string where="ol.company_id=@cid AND ol.is_deleted=0"+TenantAnd("ol.");
            if(!string.IsNullOrEmpty(filterOrderNo)){where+=" AND ol.order_no LIKE @ono";prms.Add(("@ono","%"+filterOrderNo+"%"));}
            if(!string.IsNullOrEmpty(filterCustomer)){where+=" AND (c.customer_name_norm LIKE @cn OR ol.customer_code LIKE @cn)";prms.Add(("@cn","%"+Normalize(filterCustomer)+"%"));}
            string sql=@"
                    SELECT ol.* FROM OrderLines ol
                    LEFT JOIN Customers c ON c.customer_code=ol.customer_code AND c.company_id=ol.company_id AND c.is_deleted=0"+TenantAnd("c.")+@"
                    WHERE "+where+@"
                    ORDER BY ol.order_no, ol.order_line";
            using var cmd=NewCmd(sql,conn);prms.Apply(cmd);
            var result=new List<CustomerOrder>();
            using var r=await cmd.ExecuteReaderAsync();while(await r.ReadAsync())result.Add(MapOrderLine(r));
            return result;
        }
        catch(Exception ex){GuardRead(ex,nameof(GetOrderLinesForExportAsync));return new();}
    }
    /// <summary>
    /// Paged customer list ordered by code. The code filter matches the raw text as a substring,
    /// while the name filter is passed through Normalize and matched against customer_name_norm.
    /// The count and the page query share the same WHERE clause and parameters, and on error the
    /// method returns an empty list with total 0.
    /// </summary>
    public static async Task<(List<Customer> Items,int Total)> GetCustomerMastersPagedAsync(string companyId,int page=1,int pageSize=25,string? cariKodu=null,string? cariIsim=null)
    {
        try
        {
            using var conn=CreateConnection();await conn.OpenAsync();
            var prms=new ParamList{("@cid",companyId)};
            string where="company_id=@cid AND is_deleted=0"+TenantAnd("");
            if(!string.IsNullOrEmpty(cariKodu)){where+=" AND customer_code LIKE @cc";prms.Add(("@cc","%"+cariKodu+"%"));}
            if(!string.IsNullOrEmpty(cariIsim)){where+=" AND customer_name_norm LIKE @cn";prms.Add(("@cn","%"+Normalize(cariIsim)+"%"));}
            using var cntCmd=NewCmd("SELECT COUNT(*) FROM Customers WHERE "+where,conn);
            prms.Apply(cntCmd);int total=Convert.ToInt32(await cntCmd.ExecuteScalarAsync());
            prms.Add(("@ps",pageSize));prms.Add(("@off",(page-1)*pageSize));
            using var cmd=NewCmd("SELECT * FROM Customers WHERE "+where+" ORDER BY customer_code LIMIT @ps OFFSET @off",conn);
            prms.Apply(cmd);var items=new List<Customer>();using var r=await cmd.ExecuteReaderAsync();while(await r.ReadAsync())items.Add(MapCustomer(r));
            return(items,total);
        }
        catch(Exception ex){GuardRead(ex,nameof(GetCustomerMastersPagedAsync));return(new(),0);}
    }
}
