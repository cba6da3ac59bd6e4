/*
 * Reads, counts and deletes loading orders and their lines, records and looks up scanned package
 * barcodes, and gathers product and customer details for packing and loading lists. Every query is
 * built as SQL text with TenantAnd fragments appended for each table alias, run on a fresh
 * connection from CreateConnection, and mapped through MapLoadingOrder, MapLoadingOrderLine or
 * MapBarcode. The list and count methods apply the same filters so a page and its total stay
 * consistent. Deleting a loading order first reads its lines through the detail reader, then rolls
 * back loaded quantities and removes the rows in one transaction. Read failures go to GuardRead
 * and return null, -1 or an empty object; barcode writes report through FailWrite.
 */
#nullable disable
using System.Data.Common;
using EvtaVex.Shared.Model;
namespace EvtaVex.Shared.Data;
public partial class DataLite
{
/// <summary>
/// Returns one page of loading orders that are not deleted and have a loading date, newest first.
/// Each string filter is applied only when it is non-empty, and all of them are contains-matches
/// joined with AND. orderNo and productName are optional and default to null, which skips those
/// filters.
/// </summary>
public static async Task<List<YuklemeEmriMaster>> GetYuklemeListesiAsync(int pageNumber, int pageSize, string loadingNo, string shipmentNo, string customerName, string branch, string orderNo = null, string productName = null)
{
    // Any exception, including one raised while building or mapping rows, is passed to GuardRead
    // and the method returns null rather than a partial list.
    try
    {
        // Besides the order row, three correlated subqueries gather the distinct order numbers,
        // branch names and customer names across the order's lines into single comma-joined
        // columns. The branch and customer lists fall back to an empty string when there are no
        // matches, but order_nos is not wrapped in COALESCE and can come back NULL.
        string query = @"SELECT lo.*,
                    (SELECT GROUP_CONCAT(DISTINCT sol2.order_no) FROM LoadingOrderLines lol2 LEFT JOIN ShipmentOrderLines sol2 ON lol2.shipment_no=sol2.shipment_no AND lol2.shipment_line=sol2.shipment_line" + TenantAnd("sol2.") + @" WHERE lol2.loading_no=lo.loading_no" + TenantAnd("lol2.") + @") AS order_nos,
                    COALESCE((SELECT GROUP_CONCAT(DISTINCT cb.branch_name) FROM LoadingOrderLines lol3 LEFT JOIN CompanyBranches cb ON cb.branch_code=lol3.branch_code AND cb.company_id=lol3.company_id" + TenantAnd("cb.") + @" WHERE lol3.loading_no=lo.loading_no" + TenantAnd("lol3.") + @"), '') AS branch_name_resolved,
                    COALESCE((SELECT GROUP_CONCAT(DISTINCT c.customer_name) FROM LoadingOrderLines lol4 LEFT JOIN Customers c ON c.customer_code=lol4.customer_code AND c.company_id=lol4.company_id" + TenantAnd("c.") + @" WHERE lol4.loading_no=lo.loading_no" + TenantAnd("lol4.") + @"), '') AS customer_name
                    FROM LoadingOrders lo WHERE lo.is_deleted=0 AND lo.loading_date IS NOT NULL" + TenantAnd("lo.");
        // Parameters are collected alongside the SQL text and attached to the command in one step
        // after the query string is complete.
        var prms=new ParamList();
        if(!string.IsNullOrEmpty(loadingNo))
        {
            // Each filter wraps the user text in percent signs, so loadingNo "25" becomes "%25%"
            // and matches loading numbers containing 25 anywhere.
            query+=" AND lo.loading_no LIKE @lno"; prms.Add(("@lno","%"+loadingNo+"%"));
        }
        if(!string.IsNullOrEmpty(shipmentNo))
        {
            query+=" AND lo.shipment_no LIKE @sno"; prms.Add(("@sno","%"+shipmentNo+"%"));
        }
        if(!string.IsNullOrEmpty(customerName))
        {
            // The customer filter matches against the normalized name column, and the input is
            // passed through Normalize first so both sides are compared in the same form. EXISTS
            // keeps the order if any one of its lines has a matching customer.
            query+=" AND EXISTS (SELECT 1 FROM LoadingOrderLines lol_c LEFT JOIN Customers c ON c.customer_code=lol_c.customer_code AND c.company_id=lol_c.company_id WHERE lol_c.loading_no=lo.loading_no" + TenantAnd("lol_c.") + TenantAnd("c.") + " AND c.customer_name_norm LIKE @cust)";
            prms.Add(("@cust","%"+Normalize(customerName)+"%"));
        }
        if(!string.IsNullOrEmpty(branch))
        {
            // The branch name is compared with UPPER on both the column and the parameter, so the
            // match ignores letter case without any normalized column.
            query+=" AND EXISTS (SELECT 1 FROM LoadingOrderLines lol_b LEFT JOIN CompanyBranches cb ON cb.branch_code=lol_b.branch_code AND cb.company_id=lol_b.company_id WHERE lol_b.loading_no=lo.loading_no" + TenantAnd("lol_b.") + TenantAnd("cb.") + " AND UPPER(cb.branch_name) LIKE UPPER(@branch))";
            prms.Add(("@branch","%"+branch+"%"));
        }
        if(!string.IsNullOrEmpty(orderNo))
        {
            // This subquery uses an inner join, so only lines that have a matching shipment line
            // can satisfy the order-number filter.
            query+=" AND EXISTS (SELECT 1 FROM LoadingOrderLines lol3 JOIN ShipmentOrderLines sol3 ON sol3.shipment_no=lol3.shipment_no AND sol3.shipment_line=lol3.shipment_line" + TenantAnd("sol3.") + " WHERE lol3.loading_no=lo.loading_no" + TenantAnd("lol3.") + " AND sol3.order_no LIKE @ono)";
            prms.Add(("@ono","%"+orderNo+"%"));
        }
        if(!string.IsNullOrEmpty(productName))
        {
            // The product filter goes from loading line to shipment line to stock card and matches
            // the normalized product name, again with the input passed through Normalize.
            query+=@" AND EXISTS (SELECT 1 FROM LoadingOrderLines lol4
                        LEFT JOIN ShipmentOrderLines sol ON lol4.shipment_no=sol.shipment_no AND lol4.shipment_line=sol.shipment_line" + TenantAnd("sol.") + @"
                        LEFT JOIN StockCards sc ON sol.product_code=sc.product_code
                        WHERE lol4.loading_no=lo.loading_no" + TenantAnd("lol4.") + TenantAnd("sc.") + " AND sc.product_name_norm LIKE @pname)";
            prms.Add(("@pname","%"+Normalize(productName)+"%"));
        }
        // Sorting happens before LIMIT so the pages are slices of the date-descending list.
        query+=" ORDER BY lo.loading_date DESC";
        // Paging is applied only when both values are positive; otherwise all matching rows are
        // returned. For pageNumber 3 and pageSize 20 the offset is (3-1)*20 = 40, so rows 41 to 60
        // are read.
        if(pageNumber>0 && pageSize>0) query+=$" LIMIT {pageSize} OFFSET {(pageNumber-1)*pageSize}";
        using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(query,connection); prms.Apply(command);
        using var reader=await command.ExecuteReaderAsync();
        var list=new List<YuklemeEmriMaster>();
        while(await reader.ReadAsync()) list.Add(MapLoadingOrder(reader));
        return list;
    } catch(Exception ex){ GuardRead(ex,"GetYuklemeListesiAsync"); return null; }
}
/// <summary>
/// Counts the loading orders the list method would return for the same filters, ignoring paging, so
/// callers can work out the number of pages. Returns -1 after a failure.
/// </summary>
public static async Task<int> CountYuklemeListesiAsync(string loadingNo, string shipmentNo, string customerName, string branch, string orderNo = null, string productName = null)
{
    try
    {
        // The count needs no projection subqueries, only the same base conditions and EXISTS
        // filters as the list query; a filter added to one method must be added to the other for
        // totals to match.
        string query="SELECT COUNT(*) FROM LoadingOrders lo WHERE lo.is_deleted=0 AND lo.loading_date IS NOT NULL" + TenantAnd("lo.");
        var prms=new ParamList();
        if(!string.IsNullOrEmpty(loadingNo)){ query+=" AND lo.loading_no LIKE @lno"; prms.Add(("@lno","%"+loadingNo+"%")); }
        if(!string.IsNullOrEmpty(shipmentNo)){ query+=" AND lo.shipment_no LIKE @sno"; prms.Add(("@sno","%"+shipmentNo+"%")); }
        if(!string.IsNullOrEmpty(customerName)){ query+=" AND EXISTS (SELECT 1 FROM LoadingOrderLines lol_c LEFT JOIN Customers c ON c.customer_code=lol_c.customer_code AND c.company_id=lol_c.company_id WHERE lol_c.loading_no=lo.loading_no" + TenantAnd("lol_c.") + TenantAnd("c.") + " AND c.customer_name_norm LIKE @cust)"; prms.Add(("@cust","%"+Normalize(customerName)+"%")); }
        if(!string.IsNullOrEmpty(branch)){ query+=" AND EXISTS (SELECT 1 FROM LoadingOrderLines lol_b LEFT JOIN CompanyBranches cb ON cb.branch_code=lol_b.branch_code AND cb.company_id=lol_b.company_id WHERE lol_b.loading_no=lo.loading_no" + TenantAnd("lol_b.") + TenantAnd("cb.") + " AND UPPER(cb.branch_name) LIKE UPPER(@branch))"; prms.Add(("@branch","%"+branch+"%")); }
        if(!string.IsNullOrEmpty(orderNo)){ query+=" AND EXISTS (SELECT 1 FROM LoadingOrderLines lol3 JOIN ShipmentOrderLines sol3 ON sol3.shipment_no=lol3.shipment_no AND sol3.shipment_line=lol3.shipment_line" + TenantAnd("sol3.") + " WHERE lol3.loading_no=lo.loading_no" + TenantAnd("lol3.") + " AND sol3.order_no LIKE @ono)"; prms.Add(("@ono","%"+orderNo+"%")); }
        if(!string.IsNullOrEmpty(productName))
        {
            query+=@" AND EXISTS (SELECT 1 FROM LoadingOrderLines lol4
                        LEFT JOIN ShipmentOrderLines sol ON lol4.shipment_no=sol.shipment_no AND lol4.shipment_line=sol.shipment_line" + TenantAnd("sol.") + @"
                        LEFT JOIN StockCards sc ON sol.product_code=sc.product_code
                        WHERE lol4.loading_no=lo.loading_no" + TenantAnd("lol4.") + TenantAnd("sc.") + " AND sc.product_name_norm LIKE @pname)";
            prms.Add(("@pname","%"+Normalize(productName)+"%"));
        }
        using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(query,connection); prms.Apply(command);
        // COUNT(*) comes back as a provider-specific number type, so it is converted to int here.
        return Convert.ToInt32(await command.ExecuteScalarAsync());
    } catch(Exception ex){ GuardRead(ex,"CountYuklemeListesiAsync"); return -1; }
}
/// <summary>
/// Reads every non-deleted line of the given loading order, joined to its shipment line, customer,
/// stock card and branch. Returns null on failure, which the delete method treats as a signal to
/// stop.
/// </summary>
public static async Task<List<YuklemeEmriDetay>> GetYuklemeEmriDetaylariAsync(YuklemeEmriMaster master)
{
    try
    {
        // All joins are LEFT joins, so a line is still returned when its shipment line, customer,
        // product or branch is missing; the name columns then fall back to empty strings. The
        // branch name falls back to the raw branch code before the empty string, and only
        // customers that are not deleted are joined.
        string sql=@"SELECT lol.*,
                                      sol.order_no, sol.order_line, sol.product_code, sol.shipment_qty,
                                      COALESCE(c.customer_name, '') AS customer_name,
                                      COALESCE(s.product_name, '') AS product_name,
                                      COALESCE(cb.branch_name, lol.branch_code, '') AS branch_name_resolved
                               FROM LoadingOrderLines lol
                               LEFT JOIN ShipmentOrderLines sol ON lol.shipment_no=sol.shipment_no AND lol.shipment_line=sol.shipment_line" + TenantAnd("sol.") + @"
                               LEFT JOIN Customers c ON sol.customer_code=c.customer_code AND c.company_id=lol.company_id AND c.is_deleted=0" + TenantAnd("c.") + @"
                               LEFT JOIN StockCards s ON sol.product_code=s.product_code AND s.company_id=lol.company_id" + TenantAnd("s.") + @"
                               LEFT JOIN CompanyBranches cb ON cb.branch_code=lol.branch_code AND cb.company_id=lol.company_id" + TenantAnd("cb.") + @"
                               WHERE lol.loading_no=@no AND lol.is_deleted=0" + TenantAnd("lol.");
        using var connection=CreateConnection(); await connection.OpenAsync();
        // Only the loading number of the passed master is used; its other fields play no part in
        // the lookup.
        using var command=NewCmd(sql,connection); command.Parameters.AddWithValue("@no",master.YuklemeEmriNo);
        using var reader=await command.ExecuteReaderAsync();
        var list=new List<YuklemeEmriDetay>();
        while(await reader.ReadAsync()) list.Add(MapLoadingOrderLine(reader));
        return list;
    } catch(Exception ex){ GuardRead(ex,"GetYuklemeEmriDetaylariAsync"); return null; }
}
/// <summary>
/// Removes a loading order and its lines and reverses the quantities they had added to shipment
/// lines, order lines and shipment headers. Returns the rows reported by the final delete, or -1
/// when the line read or any later step fails.
/// </summary>
public static async Task<int> DeleteYuklemeEmriAsync(YuklemeEmriMaster yuklemeEmri)
{
    try
    {
        // The line rows are read before anything is deleted because the quantities to roll back
        // come from them. If the read fails it returns null and nothing is changed; an empty list
        // skips the rollback and only the delete below runs.
        var detaylar=await GetYuklemeEmriDetaylariAsync(yuklemeEmri);
        // A null list means the detail read failed, so the method stops before opening a
        // connection or touching any data.
        if(detaylar==null) return -1;
        int updateAmount=0;
        using var connection=CreateConnection(); await connection.OpenAsync();
        // All updates and the delete share this transaction, so the quantity rollbacks and the row
        // removal are committed together or not at all.
        using var transaction=connection.BeginTransaction();
        if(detaylar!=null && detaylar.Count>0)
        {
            foreach(var item in detaylar)
            {
                // Each line gets its own command on the shared connection and transaction.
                // Both statements subtract the same loaded quantity, one from the shipment line
                // and one from the matching order line. updateAmount adds up the rows changed
                // across both statements.
                using var command=NewCmd(@"UPDATE ShipmentOrderLines SET loaded_qty=loaded_qty-@qty WHERE shipment_no=@sno AND shipment_line=@sline" + TenantAnd("") + @";
                          UPDATE OrderLines SET loaded_qty=loaded_qty-@qty WHERE order_no=@ono AND order_line=@oline" + TenantAnd(""),connection,transaction);
                command.Parameters.AddWithValue("@qty",item.YuklenenMiktar); command.Parameters.AddWithValue("@sno",item.SevkEmriNo);
                command.Parameters.AddWithValue("@sline",item.SevkEmriSira); command.Parameters.AddWithValue("@ono",item.SiparisNumarasi);
                command.Parameters.AddWithValue("@oline",item.SiparisSira);
                updateAmount+=await command.ExecuteNonQueryAsync();
            }
            // When the line updates changed no rows, the method returns 0 here without running the
            // header update or the delete and without committing the transaction.
            if(updateAmount<=0) return updateAmount;
            // Header totals are reduced once per distinct shipment with the summed quantity of its
            // lines. For example, lines of shipment S1 loaded 5 and 3 and a line of S2 loaded 4
            // give one update subtracting 8 from S1 and one subtracting 4 from S2.
            var uniqueItems=detaylar.Select(y=>y.SevkEmriNo).Distinct();
            foreach(var sno in uniqueItems)
            {
                var totalLoaded=detaylar.Where(s=>s.SevkEmriNo==sno).Sum(y=>y.YuklenenMiktar);
                using var command=NewCmd(@"UPDATE ShipmentOrders SET total_loaded_qty=total_loaded_qty-@qty WHERE shipment_no=@sno" + TenantAnd(""),connection,transaction);
                command.Parameters.AddWithValue("@qty",totalLoaded); command.Parameters.AddWithValue("@sno",sno);
                updateAmount+=await command.ExecuteNonQueryAsync();
            }
        }
        // The order header and its lines are deleted by loading number in one command; this runs
        // whether or not there were lines to roll back.
        using var cmdDel=NewCmd(@"DELETE FROM LoadingOrders WHERE loading_no=@no" + TenantAnd("") + @"; DELETE FROM LoadingOrderLines WHERE loading_no=@no" + TenantAnd("") + ";",connection,transaction);
        cmdDel.Parameters.AddWithValue("@no",yuklemeEmri.YuklemeEmriNo);
        int deleted=await cmdDel.ExecuteNonQueryAsync();
        // Commit happens only after every statement has run; an exception before this point skips
        // the commit and goes to the catch.
        transaction.Commit();
        return deleted;
    } catch(Exception ex){ GuardRead(ex,"DeleteYuklemeEmriAsync"); return -1; }
}
/// <summary>
/// Returns how many loading lines refer to the given shipment, so any value above zero means the
/// shipment is already on a loading order. Returns -1 when the query fails.
/// </summary>
public static async Task<int> CheckIfYuklemeExists(string shipmentNo)
{
    try{ using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(@"SELECT COUNT(*) FROM LoadingOrderLines WHERE shipment_no=@no" + TenantAnd("") + @"",connection); command.Parameters.AddWithValue("@no",shipmentNo);
        return Convert.ToInt32(await command.ExecuteScalarAsync()); }
    catch(Exception ex){ GuardRead(ex,"CheckIfYuklemeExists"); return -1; }
}
/// <summary>
/// Same check narrowed to one shipment line: the count is of loading lines with both the shipment
/// number and the line number.
/// </summary>
public static async Task<int> CheckIfYuklemeExists(string shipmentNo, int shipmentLine)
{
    try{ using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(@"SELECT COUNT(*) FROM LoadingOrderLines WHERE shipment_no=@no AND shipment_line=@line" + TenantAnd("") + @"",connection);
        command.Parameters.AddWithValue("@no",shipmentNo); command.Parameters.AddWithValue("@line",shipmentLine);
        return Convert.ToInt32(await command.ExecuteScalarAsync()); }
    catch(Exception ex){ GuardRead(ex,"CheckIfYuklemeExists"); return -1; }
}
/// <summary>
/// Records a scanned package barcode as scanned and not yet loaded. Returns true once the statement
/// runs, otherwise whatever FailWrite returns for the exception.
/// </summary>
public static async Task<bool> SaveBarcodeAsync(Barcode barcode)
{
    try
    {
        // The conflict syntax depends on the database: MySQL uses ON DUPLICATE KEY, the other
        // branch uses ON CONFLICT on barcode_no. In both cases rescanning an existing barcode only
        // sets is_scanned back to 1 and leaves its other columns, including is_loaded, as they
        // were.
        string conflictClause = IsMySQL
            ? " ON DUPLICATE KEY UPDATE is_scanned=1"
            : " ON CONFLICT(barcode_no) DO UPDATE SET is_scanned=1";
        // TenantInsert supplies a column prefix and a matching value prefix. Both must come from
        // the same call pattern so the columns and values stay aligned.
        // The company comes from the shipment line, since loading marks barcodes loaded by company.
        string query = @"INSERT INTO Barcodes (" + TenantInsert().Columns + @"barcode_no,shipment_no,shipment_line,order_no,order_line,product_code,order_qty,pkg_per_unit,unit_qty_seq,pkg_seq,is_loaded,is_scanned,company_id)
                    VALUES (" + TenantInsert().Values + @"@bno,@sno,@sline,@ono,@oline,@pc,@oqty,@pkg,@uqs,@ps,0,1,
                    COALESCE((SELECT company_id FROM ShipmentOrderLines WHERE shipment_no=@sno AND shipment_line=@sline" + TenantAnd() + @"),''))" + conflictClause;
        using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(query,connection);
        command.Parameters.AddWithValue("@bno",barcode.BarcodeNumber); command.Parameters.AddWithValue("@sno",barcode.SevkEmriNo);
        command.Parameters.AddWithValue("@sline",barcode.SevkEmriSira); command.Parameters.AddWithValue("@ono",barcode.SiparisNumarasi);
        command.Parameters.AddWithValue("@oline",barcode.SiparisSira); command.Parameters.AddWithValue("@pc",barcode.StokKodu);
        command.Parameters.AddWithValue("@oqty",barcode.Miktar); command.Parameters.AddWithValue("@pkg",barcode.UrunPaketAdedi);
        command.Parameters.AddWithValue("@uqs",barcode.UrunMiktarSirasi); command.Parameters.AddWithValue("@ps",barcode.PaketSirasi);
        // The affected-row count is not checked, so both a fresh insert and a rescan of an
        // existing barcode return true.
        await command.ExecuteNonQueryAsync(); return true;
    }
    catch(Exception ex){ return FailWrite(ex, "SaveBarcodeAsync"); }
}
// Returns all scanned-but-not-yet-loaded barcodes for a given order+line
public static async Task<List<Barcode>> GetExistingBarcodesForOrderLineAsync(string orderNo, int orderLine)
{
    // The list is created outside the try so that it can still be returned after a failure.
    var list=new List<Barcode>();
    try
    {
        string query=@"SELECT barcode_no,shipment_no,shipment_line,order_no,order_line,product_code,
                                        order_qty,pkg_per_unit,unit_qty_seq,pkg_seq,is_loaded,is_scanned
                                 FROM Barcodes WHERE order_no=@ono AND order_line=@oline AND is_loaded=0 AND is_scanned=1" + TenantAnd("");
        using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(query,connection);
        command.Parameters.AddWithValue("@ono",orderNo); command.Parameters.AddWithValue("@oline",orderLine);
        using var reader=await command.ExecuteReaderAsync();
        while(await reader.ReadAsync()) list.Add(MapBarcode(reader));
    }
    catch {}
    // Because exceptions are swallowed, the caller gets an empty list when nothing matched or the
    // query failed, and only the rows read so far if reading stopped part way.
    return list;
}
// Looks up a single barcode row by (order, unit_qty_seq, pkg_seq)
public static async Task<Barcode> GetBarcodeForPackageAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq)
{
    // A package is identified by order, order line, unit quantity sequence and package sequence;
    // only rows still scanned and not loaded qualify.
    try
    {
        string query=@"SELECT barcode_no,shipment_no,shipment_line,order_no,order_line,product_code,
                                        order_qty,pkg_per_unit,unit_qty_seq,pkg_seq,is_loaded,is_scanned
                                 FROM Barcodes
                                 WHERE order_no=@ono AND order_line=@oline AND unit_qty_seq=@uqs AND pkg_seq=@ps AND is_loaded=0 AND is_scanned=1" + TenantAnd("") + @"
                                 LIMIT 1";
        using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(query,connection);
        command.Parameters.AddWithValue("@ono",orderNo); command.Parameters.AddWithValue("@oline",orderLine);
        command.Parameters.AddWithValue("@uqs",unitQtySeq); command.Parameters.AddWithValue("@ps",pkgSeq);
        using var reader=await command.ExecuteReaderAsync();
        // With LIMIT 1 only the first matching row is mapped; when no row matches, or on any
        // exception, the method falls through to return null.
        if(await reader.ReadAsync()) return MapBarcode(reader);
    }
    catch {}
    return null;
}
// "Undo scan": resets is_scanned=0 so the package no longer counts as scanned
public static async Task<bool> RemoveBarcodeAsync(string orderNo, int orderLine, int unitQtySeq, int pkgSeq)
{
    try
    {
        using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(@"UPDATE Barcodes SET is_scanned=0 WHERE order_no=@ono AND order_line=@oline AND unit_qty_seq=@uqs AND pkg_seq=@ps AND is_loaded=0" + TenantAnd(""),connection);
        command.Parameters.AddWithValue("@ono",orderNo); command.Parameters.AddWithValue("@oline",orderLine);
        // Only reset non-loaded barcodes: a package already baked into a loaded emri must survive.
        command.Parameters.AddWithValue("@uqs",unitQtySeq); command.Parameters.AddWithValue("@ps",pkgSeq);
        // Returns true only when at least one row was updated, so a package with no matching
        // unloaded barcode gives false.
        return (await command.ExecuteNonQueryAsync()) > 0;
    }
    catch(Exception ex){ return FailWrite(ex, "RemoveBarcodeAsync"); }
}
// Minimal packaging-list info
public static async Task<PackingListInfo> GetPackagingListInfoAsync(string orderNo, int orderLine)
{
    try
    {
        // The result object is created before the query, so a missing order line returns an object
        // with default values instead of null.
        var info=new PackingListInfo();
        string query=@"SELECT COALESCE(s.model,'') AS model, COALESCE(s.hs_code,'') AS hs_code,
                                        COALESCE(s.type,'') AS type, COALESCE(s.image_path,'') AS image_path,
                                        s.dim_width, s.dim_length, s.dim_height, s.dim_unit,
                                        COALESCE(c.address,'') AS address, COALESCE(c.address2,'') AS address2
                                 FROM OrderLines ol
                                 LEFT JOIN StockCards s ON ol.product_code=s.product_code AND s.company_id=ol.company_id" + TenantAnd("s.") + @"
                                 LEFT JOIN Customers c ON ol.customer_code=c.customer_code AND c.company_id=ol.company_id" + TenantAnd("c.") + @"
                                 WHERE ol.order_no=@ono AND ol.order_line=@oline" + TenantAnd("ol.") + @" LIMIT 1";
        using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(query,connection);
        command.Parameters.AddWithValue("@ono",orderNo); command.Parameters.AddWithValue("@oline",orderLine);
        using var reader=await command.ExecuteReaderAsync();
        if(await reader.ReadAsync())
        {
            info.Model=reader["model"] as string??string.Empty; info.HSCode=reader["hs_code"] as string??string.Empty;
            // The dimension columns are selected without COALESCE and are turned into one size
            // value by DimSize from the same reader row.
            info.Type=reader["type"] as string??string.Empty; info.Size=DimSize(reader);
            // The two address parts are joined with no separator, so "Main St 5" and "Floor 2"
            // become "Main St 5Floor 2"; either part that is missing counts as empty.
            info.Address=(reader["address"] as string??string.Empty)+(reader["address2"] as string??string.Empty);
            info.ImagePath=reader["image_path"] as string??string.Empty;
        }
        return info;
    }
    catch(Exception ex){ GuardRead(ex,"GetPackagingListInfoAsync"); return new PackingListInfo(); }
}
// Packing-list info (alias)
public static async Task<PackingListInfo> GetPackingListInfoAsync(string orderNo, int orderLine)
{
    try
    {
        var info=new PackingListInfo();
        string query=@"SELECT COALESCE(s.model,'') AS model, COALESCE(s.hs_code,'') AS hs_code,
                                        COALESCE(s.type,'') AS type, COALESCE(s.image_path,'') AS image_path,
                                        s.dim_width, s.dim_length, s.dim_height, s.dim_unit,
                                        COALESCE(c.address,'') AS address, COALESCE(c.address2,'') AS address2
                                 FROM OrderLines ol
                                 LEFT JOIN StockCards s ON ol.product_code=s.product_code AND s.company_id=ol.company_id" + TenantAnd("s.") + @"
                                 LEFT JOIN Customers c ON ol.customer_code=c.customer_code AND c.company_id=ol.company_id" + TenantAnd("c.") + @"
                                 WHERE ol.order_no=@ono AND ol.order_line=@oline" + TenantAnd("ol.") + @" LIMIT 1";
        using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(query,connection);
        command.Parameters.AddWithValue("@ono",orderNo); command.Parameters.AddWithValue("@oline",orderLine);
        using var reader=await command.ExecuteReaderAsync();
        if(await reader.ReadAsync())
        {
            info.Model=reader["model"] as string??string.Empty; info.HSCode=reader["hs_code"] as string??string.Empty;
            info.Type=reader["type"] as string??string.Empty; info.Size=DimSize(reader);
            info.Address=(reader["address"] as string??string.Empty)+(reader["address2"] as string??string.Empty);
            info.ImagePath=reader["image_path"] as string??string.Empty;
        }
        return info;
    }
    catch(Exception ex){ GuardRead(ex,"GetPackingListInfoAsync"); return new PackingListInfo(); }
}
// Loading-list info (adds PO and UnitPrice)
public static async Task<LoadingListInfo> GetLoadingListInfoAsync(string orderNo, int orderLine)
{
    try
    {
        // Unlike the packing-list readers, this query does not join Customers and takes the PO
        // number and unit price from the order line itself.
        var info=new LoadingListInfo();
        string query=@"SELECT COALESCE(s.model,'') AS model, COALESCE(s.type,'') AS type,
                                        COALESCE(s.hs_code,'') AS hs_code, COALESCE(s.image_path,'') AS image_path,
                                        s.dim_width, s.dim_length, s.dim_height, s.dim_unit,
                                        COALESCE(ol.po_no,'') AS po_no,
                                        COALESCE(ol.unit_price,0) AS unit_price
                                 FROM OrderLines ol
                                 LEFT JOIN StockCards s ON ol.product_code=s.product_code AND s.company_id=ol.company_id" + TenantAnd("s.") + @"
                                 WHERE ol.order_no=@ono AND ol.order_line=@oline" + TenantAnd("ol.") + @" LIMIT 1";
        using var connection=CreateConnection(); await connection.OpenAsync();
        using var command=NewCmd(query,connection);
        command.Parameters.AddWithValue("@ono",orderNo); command.Parameters.AddWithValue("@oline",orderLine);
        using var reader=await command.ExecuteReaderAsync();
        if(await reader.ReadAsync())
        {
            // The stock card's model column is stored as the item code, and each text field is
            // empty when the value is missing.
            info.ItemCode=reader["model"] as string??string.Empty; info.Type=reader["type"] as string??string.Empty;
            info.HSCode=reader["hs_code"] as string??string.Empty; info.PONo=reader["po_no"] as string??string.Empty;
            info.ImagePath=reader["image_path"] as string??string.Empty; info.Size=DimSize(reader);
            // unit_price is already wrapped in COALESCE to 0, and the DBNull check also gives 0;
            // any other value is converted to double whatever numeric type the provider returns.
            info.UnitPrice=reader["unit_price"] is DBNull?0:Convert.ToDouble(reader["unit_price"]);
        }
        return info;
    }
    catch(Exception ex){ GuardRead(ex,"GetLoadingListInfoAsync"); return new LoadingListInfo(); }
}
}
