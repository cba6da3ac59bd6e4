/*
 * Stores and reads despatch notes and their lines, keeping each loading-order line's
 * despatched_qty in step with the notes that draw on it. Saving and deleting each run in one
 * transaction. That transaction first checks the note is still a draft, then subtracts the old
 * line quantities from LoadingOrderLines before lines are rewritten or soft-deleted; saving then
 * adds the new quantities back. Reads join carrier, customer, stock and order data, and return
 * empty results or null when a query fails. The two loading-order reads at the end feed a picker
 * with the remaining loaded-but-undespatched quantity, which becomes the Quantity of new lines
 * passed back to SaveDespatchNoteAsync.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using Alsanex.Storage.MySql;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data;

/// <summary>
/// Mal Sevk Irsaliyesi (Despatch Note) CRUD — multi-tenant, draft-only editing.
/// </summary>
public partial class DataLite
{
    /// <summary>Insert or update a despatch note (draft only).</summary>
    public static async Task<(bool Ok, string Error, string NewNo)> SaveDespatchNoteAsync(DespatchNoteMaster m, string userId)
    {
        // RecomputeDespatchTotals runs on m before any database work, so the header totals and
        // line amounts bound below are whatever it leaves on m.
        RecomputeDespatchTotals(m);

        // Every query against tenant tables in this method gets TenantAnd appended, and inserts
        // get TenantInsert's columns and values, alongside the explicit company_id.
        using var conn = CreateConnection();
        await conn.OpenAsync();
        // All steps share tx, so the status check, the quantity reversal, the line rewrite and the
        // header write commit or roll back together.
        using var tx = conn.BeginTransaction();
        try
        {
            // An empty or null DespatchNo marks a new note, and a number is generated for it
            // below, so callers leave it empty to create a note.
            bool isNew = string.IsNullOrEmpty(m.DespatchNo);

            if (!isNew)
            {
                // Soft-deleted notes are excluded, so editing a deleted number reports not found;
                // the status must be exactly "draft" for the edit to go on.
                using (var st = NewCmd("SELECT status FROM DespatchNotes WHERE despatch_no=@no AND company_id=@cid AND is_deleted=0" + TenantAnd(""), conn, tx))
                {
                    st.Parameters.AddWithValue("@no", m.DespatchNo); st.Parameters.AddWithValue("@cid", m.CompanyId);
                    var status = (await st.ExecuteScalarAsync())?.ToString();
                    if (status == null) { await tx.RollbackAsync(); return (false, "Despatch note not found.", string.Empty); }
                    if (status != "draft") { await tx.RollbackAsync(); return (false, "Only draft despatch notes can be edited.", string.Empty); }
                }
                // Must run before the DELETE below, because it reads the current lines to subtract
                // their quantities. Example: an old line of 5 takes a loading line from despatched
                // 5 to 0 here, and a new line of 7 then takes it to 7 in the loop below.
                await ReverseDespatchedQtyAsync(conn, tx, m.DespatchNo, m.CompanyId);
                // Old lines are removed outright, not soft-deleted, and every line is reinserted
                // from m.Lines below.
                using (var st = NewCmd("DELETE FROM DespatchNoteLines WHERE despatch_no=@no AND company_id=@cid" + TenantAnd(""), conn, tx))
                { st.Parameters.AddWithValue("@no", m.DespatchNo); st.Parameters.AddWithValue("@cid", m.CompanyId); await st.ExecuteNonQueryAsync(); }
            }
            else
            {
                // A despatch date in year 2000 or earlier, such as an unset default DateTime,
                // falls back to the current year for numbering.
                int year = m.DespatchDate.Year > 2000 ? m.DespatchDate.Year : DateTime.Now.Year;
                // The number is written onto m inside the transaction and is not cleared if a
                // later step rolls back, so reusing the same object afterwards takes the edit
                // path.
                m.DespatchNo = await NextDespatchNoAsync(conn, tx, m.CompanyId, year);
            }

            // Dates are stored as yyyy-MM-dd text, and the same year rule as above substitutes
            // today's date.
            string despatchDate = m.DespatchDate.Year > 2000 ? m.DespatchDate.ToString("yyyy-MM-dd") : DateTime.Now.ToString("yyyy-MM-dd");
            // A missing actual despatch date stays null here and is bound as DBNull in
            // BindDespatchHeader.
            string? actualDate = m.ActualDespatchDate.HasValue ? m.ActualDespatchDate.Value.ToString("yyyy-MM-dd") : null;

            if (isNew)
            {
                // row_version starts at 1 and created_at comes from SqlNow; created_by is the
                // userId passed in.
                using var st = NewCmd(
                    $"INSERT INTO DespatchNotes\r\n" +
                    $"                        ({TenantInsert().Columns}despatch_no,despatch_date,actual_despatch_date,actual_despatch_time,customer_code,customer_name,customer_name_norm,\r\n" +
                    "                         branch_code,branch_name,delivery_address,carrier_code,total_net_weight,total_gross_weight,total_cbm,total_pkg_qty,\r\n" +
                    "                         currency,exchange_rate,price_includes_vat,discount_rate,subtotal,discount_total,vat_total,grand_total,notes,status,ettn,\r\n" +
                    "                         company_id,created_by_user_id,created_at,row_version)\r\n" +
                    $"                        VALUES\r\n" +
                    $"                        ({TenantInsert().Values}@no,@dd,@ad,@at,@cc,@cn,@cnn,@bc,@bn,@addr,@carr,@tnw,@tgw,@tcbm,@tpkg,\r\n" +
                    $"                         @cur,@xr,@piv,@dr,@sub,@disc,@vat,@grand,@notes,@status,@ettn,\r\n" +
                    $"                         @cid,@uid,{SqlNow},1)", conn, tx);
                BindDespatchHeader(st, m, despatchDate, actualDate, userId);
                await st.ExecuteNonQueryAsync();
            }
            else
            {
                // created_* columns are left as they were, updated_* are set, and row_version goes
                // up by one on each edit.
                using var st = NewCmd(
                    $"UPDATE DespatchNotes SET\r\n" +
                    $"                         despatch_date=@dd,actual_despatch_date=@ad,actual_despatch_time=@at,customer_code=@cc,customer_name=@cn,customer_name_norm=@cnn,\r\n" +
                    $"                         branch_code=@bc,branch_name=@bn,delivery_address=@addr,carrier_code=@carr,total_net_weight=@tnw,total_gross_weight=@tgw,total_cbm=@tcbm,total_pkg_qty=@tpkg,\r\n" +
                    $"                         currency=@cur,exchange_rate=@xr,price_includes_vat=@piv,discount_rate=@dr,subtotal=@sub,discount_total=@disc,vat_total=@vat,grand_total=@grand,notes=@notes,status=@status,ettn=@ettn,\r\n" +
                    $"                         updated_by_user_id=@uid,updated_at={SqlNow},row_version=row_version+1\r\n" +
                    $"                        WHERE despatch_no=@no AND company_id=@cid" + TenantAnd(""), conn, tx);
                BindDespatchHeader(st, m, despatchDate, actualDate, userId);
                await st.ExecuteNonQueryAsync();
            }

            // line_no is renumbered 1, 2, 3 in list order on every save, whatever numbers the
            // lines carried before.
            int lineNo = 1;
            foreach (var l in m.Lines)
            {
                using (var st = NewCmd(
                    $"INSERT INTO DespatchNoteLines\r\n" +
                    $"                        ({TenantInsert().Columns}despatch_no,line_no,loading_no,loading_line,shipment_no,shipment_line,order_no,order_line,\r\n" +
                    "                         customer_code,customer_name,product_code,product_name,product_name_norm,quantity,invoiced_qty,unit,unit_price,discount_rate,line_discount,\r\n" +
                    "                         vat_rate,line_vat,line_subtotal,line_total,pkg_qty,net_weight,gross_weight,cbm,description,\r\n" +
                    "                         company_id,created_by_user_id,created_at,row_version)\r\n" +
                    $"                        VALUES\r\n" +
                    $"                        ({TenantInsert().Values}@no,@ln,@lno,@lline,@sno,@sline,@ono,@oline,\r\n" +
                    $"                         @lcc,@lcn,@pc,@pn,@pnn,@qty,@iqty,@unit,@up,@dr,@ld,\r\n" +
                    $"                         @vr,@lv,@lsub,@lt,@pkg,@nw,@gw,@cbm,@desc,\r\n" +
                    $"                         @cid,@uid,{SqlNow},1)", conn, tx))
                {
                    // Null text fields are stored as empty strings, and the line's despatch_no
                    // always comes from the header, not from the line.
                    st.Parameters.AddWithValue("@no", m.DespatchNo); st.Parameters.AddWithValue("@ln", lineNo);
                    st.Parameters.AddWithValue("@lno", l.LoadingNo ?? string.Empty); st.Parameters.AddWithValue("@lline", l.LoadingLine);
                    st.Parameters.AddWithValue("@sno", l.ShipmentNo ?? string.Empty); st.Parameters.AddWithValue("@sline", l.ShipmentLine);
                    st.Parameters.AddWithValue("@ono", l.OrderNo ?? string.Empty); st.Parameters.AddWithValue("@oline", l.OrderLine);
                    st.Parameters.AddWithValue("@lcc", l.CustomerCode ?? string.Empty); st.Parameters.AddWithValue("@lcn", l.CustomerName ?? string.Empty);
                    st.Parameters.AddWithValue("@pc", l.ProductCode ?? string.Empty); st.Parameters.AddWithValue("@pn", l.ProductName ?? string.Empty);
                    // product_name_norm holds the Normalize form of the product name next to the
                    // raw name.
                    st.Parameters.AddWithValue("@pnn", Normalize(l.ProductName));
                    st.Parameters.AddWithValue("@qty", l.Quantity); st.Parameters.AddWithValue("@iqty", l.InvoicedQty);
                    st.Parameters.AddWithValue("@unit", l.Unit ?? string.Empty); st.Parameters.AddWithValue("@up", l.UnitPrice);
                    st.Parameters.AddWithValue("@dr", l.DiscountRate); st.Parameters.AddWithValue("@ld", l.LineDiscount);
                    st.Parameters.AddWithValue("@vr", l.VatRate); st.Parameters.AddWithValue("@lv", l.LineVat);
                    st.Parameters.AddWithValue("@lsub", l.LineSubtotal); st.Parameters.AddWithValue("@lt", l.LineTotal);
                    st.Parameters.AddWithValue("@pkg", l.PkgQty); st.Parameters.AddWithValue("@nw", l.NetWeight);
                    st.Parameters.AddWithValue("@gw", l.GrossWeight); st.Parameters.AddWithValue("@cbm", l.Cbm);
                    st.Parameters.AddWithValue("@desc", l.Description ?? string.Empty);
                    st.Parameters.AddWithValue("@cid", m.CompanyId); st.Parameters.AddWithValue("@uid", userId);
                    await st.ExecuteNonQueryAsync();
                }

                // Only lines drawn from a loading order add their quantity to LoadingOrderLines;
                // lines without a loading number touch no other table.
                if (!string.IsNullOrEmpty(l.LoadingNo))
                {
                    using var st = NewCmd("UPDATE LoadingOrderLines SET despatched_qty=despatched_qty+@qty WHERE loading_no=@lno AND loading_line=@lline AND company_id=@cid" + TenantAnd(""), conn, tx);
                    st.Parameters.AddWithValue("@qty", l.Quantity); st.Parameters.AddWithValue("@lno", l.LoadingNo); st.Parameters.AddWithValue("@lline", l.LoadingLine);
                    st.Parameters.AddWithValue("@cid", m.CompanyId);
                    await st.ExecuteNonQueryAsync();
                }
                lineNo++;
            }

            await tx.CommitAsync();
            // NewNo carries the generated number for a new note and the existing number for an
            // edit.
            return (true, string.Empty, m.DespatchNo);
        }
        catch (Exception ex)
        {
            // A failing rollback is ignored so the caller still gets the original exception
            // message; failures come back as a result and are not thrown.
            try { await tx.RollbackAsync(); } catch { }
            return (false, ex.Message, string.Empty);
        }
    }

    /// <summary>
    /// Shared by the INSERT and UPDATE in SaveDespatchNoteAsync, which use the same placeholder
    /// names, so a column added to either statement needs its parameter bound here.
    /// </summary>
    private static void BindDespatchHeader(System.Data.Common.DbCommand cmd, DespatchNoteMaster m, string despatchDate, string? actualDate, string userId)
    {
        cmd.Parameters.AddWithValue("@no", m.DespatchNo);
        cmd.Parameters.AddWithValue("@dd", despatchDate);
        cmd.Parameters.AddWithValue("@ad", (object?)actualDate ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@at", m.ActualDespatchTime ?? string.Empty);
        cmd.Parameters.AddWithValue("@cc", m.CustomerCode ?? string.Empty); cmd.Parameters.AddWithValue("@cn", m.CustomerName ?? string.Empty);
        cmd.Parameters.AddWithValue("@cnn", Normalize(m.CustomerName));
        cmd.Parameters.AddWithValue("@bc", m.BranchCode ?? string.Empty); cmd.Parameters.AddWithValue("@bn", m.BranchName ?? string.Empty);
        cmd.Parameters.AddWithValue("@addr", m.DeliveryAddress ?? string.Empty);
        cmd.Parameters.AddWithValue("@carr", m.CarrierCode ?? string.Empty);
        cmd.Parameters.AddWithValue("@tnw", m.TotalNetWeight); cmd.Parameters.AddWithValue("@tgw", m.TotalGrossWeight);
        cmd.Parameters.AddWithValue("@tcbm", m.TotalCbm); cmd.Parameters.AddWithValue("@tpkg", m.TotalPkgQty);
        // An empty currency is stored as TRY, and an exchange rate of zero or below is stored as
        // 1.
        cmd.Parameters.AddWithValue("@cur", string.IsNullOrEmpty(m.Currency) ? "TRY" : m.Currency);
        cmd.Parameters.AddWithValue("@xr", m.ExchangeRate <= 0 ? 1 : m.ExchangeRate);
        // Only an explicit false stores 0; any other value stores 1.
        cmd.Parameters.AddWithValue("@piv", m.PriceIncludesVat == false ? 0 : 1);
        cmd.Parameters.AddWithValue("@dr", m.DiscountRate);
        cmd.Parameters.AddWithValue("@sub", m.Subtotal); cmd.Parameters.AddWithValue("@disc", m.DiscountTotal);
        cmd.Parameters.AddWithValue("@vat", m.VatTotal); cmd.Parameters.AddWithValue("@grand", m.GrandTotal);
        cmd.Parameters.AddWithValue("@notes", m.Notes ?? string.Empty);
        // An empty status is stored as draft, which keeps the note open to the draft-only checks
        // in save and delete.
        cmd.Parameters.AddWithValue("@status", string.IsNullOrEmpty(m.Status) ? "draft" : m.Status);
        cmd.Parameters.AddWithValue("@ettn", m.Ettn ?? string.Empty);
        cmd.Parameters.AddWithValue("@cid", m.CompanyId); cmd.Parameters.AddWithValue("@uid", userId);
    }

    /// <summary>
    /// Subtracts each stored line's quantity from its loading-order line, undoing what
    /// SaveDespatchNoteAsync added. It uses the caller's connection and transaction, so the change
    /// commits or rolls back with the surrounding edit or delete.
    /// </summary>
    private static async Task ReverseDespatchedQtyAsync(System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, string despatchNo, string companyId)
    {
        // Rows are buffered here first so the reader is closed before the UPDATE commands run on
        // the same connection.
        var old = new List<(string LoadingNo, int LoadingLine, double Qty)>();
        using (var sel = NewCmd("SELECT loading_no,loading_line,quantity FROM DespatchNoteLines WHERE despatch_no=@no AND company_id=@cid AND is_deleted=0" + TenantAnd(""), conn, tx))
        {
            sel.Parameters.AddWithValue("@no", despatchNo); sel.Parameters.AddWithValue("@cid", companyId);
            using var r = await sel.ExecuteReaderAsync();
            while (await r.ReadAsync()) old.Add((r["loading_no"] as string ?? string.Empty, r.IsDBNull(r.GetOrdinal("loading_line")) ? 0 : Convert.ToInt32(r["loading_line"]), r.IsDBNull(r.GetOrdinal("quantity")) ? 0 : Convert.ToDouble(r["quantity"])));
        }
        foreach (var (lno, lline, qty) in old)
        {
            // Lines without a loading number never added to a loading line, so nothing is
            // subtracted for them; a null loading_line or quantity reads as 0.
            if (string.IsNullOrEmpty(lno)) continue;
            using var st = NewCmd("UPDATE LoadingOrderLines SET despatched_qty=despatched_qty-@qty WHERE loading_no=@lno AND loading_line=@lline AND company_id=@cid" + TenantAnd(""), conn, tx);
            st.Parameters.AddWithValue("@qty", qty); st.Parameters.AddWithValue("@lno", lno); st.Parameters.AddWithValue("@lline", lline);
            st.Parameters.AddWithValue("@cid", companyId);
            await st.ExecuteNonQueryAsync();
        }
    }

    /// <summary>Soft-delete a despatch note (draft only).</summary>
    public static async Task<(bool Ok, string Error)> DeleteDespatchNoteAsync(string despatchNo, string companyId, string userId)
    {
        // Follows the same transaction pattern as saving: check status, reverse quantities, then
        // change rows, with a best-effort rollback on any error.
        using var conn = CreateConnection();
        await conn.OpenAsync();
        using var tx = conn.BeginTransaction();
        try
        {
            // Same draft-only rule as editing: a missing or soft-deleted note returns not found,
            // and any status other than draft is refused.
            using (var st = NewCmd("SELECT status FROM DespatchNotes WHERE despatch_no=@no AND company_id=@cid AND is_deleted=0" + TenantAnd(""), conn, tx))
            {
                st.Parameters.AddWithValue("@no", despatchNo); st.Parameters.AddWithValue("@cid", companyId);
                var status = (await st.ExecuteScalarAsync())?.ToString();
                if (status == null) { await tx.RollbackAsync(); return (false, "Despatch note not found."); }
                if (status != "draft") { await tx.RollbackAsync(); return (false, "Only draft despatch notes can be deleted."); }
            }
            // Quantities are reversed while the lines still have is_deleted=0, because the
            // reversal reads only undeleted lines; after the update below it would find none.
            await ReverseDespatchedQtyAsync(conn, tx, despatchNo, companyId);
            // Lines and header are soft-deleted with the deleting user recorded, so the rows stay
            // in both tables.
            using (var st = NewCmd("UPDATE DespatchNoteLines SET is_deleted=1,deleted_by_user_id=@uid,deleted_at={NOW} WHERE despatch_no=@no AND company_id=@cid" + TenantAnd(""), conn, tx))
            { st.Parameters.AddWithValue("@uid", userId); st.Parameters.AddWithValue("@no", despatchNo); st.Parameters.AddWithValue("@cid", companyId); await st.ExecuteNonQueryAsync(); }
            using (var st = NewCmd("UPDATE DespatchNotes SET is_deleted=1,deleted_by_user_id=@uid,deleted_at={NOW} WHERE despatch_no=@no AND company_id=@cid" + TenantAnd(""), conn, tx))
            { st.Parameters.AddWithValue("@uid", userId); st.Parameters.AddWithValue("@no", despatchNo); st.Parameters.AddWithValue("@cid", companyId); await st.ExecuteNonQueryAsync(); }
            await tx.CommitAsync();
            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            try { await tx.RollbackAsync(); } catch { }
            // Errors come back as the exception message after the rollback attempt.
            return (false, ex.Message);
        }
    }

    /// <summary>List despatch notes for a company.</summary>
    public static async Task<List<DespatchNoteMaster>> GetDespatchNotesAsync(string companyId, string? no = null, string? customerName = null, string? status = null)
    {
        // Any failure goes to GuardRead and an empty list is returned, so an empty result does not
        // by itself mean the company has no notes.
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            // ParamList collects parameters as each filter is added, so the SQL text and its
            // bindings grow together and are applied once to the command.
            var extra = new ParamList { ("@cid", companyId) };
            // The LEFT JOIN keeps notes whose carrier is missing or deleted, and COALESCE turns
            // their carrier name, plate and driver into empty strings.
            var sql =
                "SELECT dn.*, COALESCE(ca.carrier_name,'') AS carrier_name,\r\n" +
                "                                    COALESCE(ca.vehicle_plate,'') AS vehicle_plate, COALESCE(ca.driver_name,'') AS driver_name\r\n" +
                "                             FROM DespatchNotes dn\r\n" +
                "                             LEFT JOIN Carriers ca ON ca.carrier_code=dn.carrier_code AND ca.company_id=dn.company_id AND ca.is_deleted=0" + TenantAnd("ca.") + "\r\n" +
                "                             WHERE dn.company_id=@cid AND dn.is_deleted=0" + TenantAnd("dn.");
            // The number filter is a substring match: no = "12" binds "%12%".
            if (!string.IsNullOrEmpty(no)) { sql += " AND dn.despatch_no LIKE @no"; extra.Add(("@no", "%" + no + "%")); }
            // The customer filter runs the input through the same Normalize used when
            // customer_name_norm is saved, so both sides are compared in one form.
            if (!string.IsNullOrEmpty(customerName)) { sql += " AND dn.customer_name_norm LIKE @cn"; extra.Add(("@cn", "%" + Normalize(customerName) + "%")); }
            // Status is matched exactly, not by substring.
            if (!string.IsNullOrEmpty(status)) { sql += " AND dn.status=@st"; extra.Add(("@st", status)); }
            // Newest rows first, by database id.
            sql += " ORDER BY dn.id DESC";
            using var cmd = NewCmd(sql, conn);
            extra.Apply(cmd);
            var list = new List<DespatchNoteMaster>();
            using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync()) list.Add(MapDespatchHeader(r));
            return list;
        }
        catch (Exception ex) { GuardRead(ex, "GetDespatchNotesAsync"); return new List<DespatchNoteMaster>(); }
    }

    /// <summary>Load one despatch note with its lines.</summary>
    public static async Task<DespatchNoteMaster?> GetDespatchNoteAsync(string companyId, string despatchNo)
    {
        // Returns null both when the note is absent or soft-deleted and when a read fails, after
        // GuardRead has handled the error.
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            DespatchNoteMaster? m = null;
            using (var h = NewCmd("SELECT dn.*, COALESCE(ca.carrier_name,'') AS carrier_name,\r\n                                              COALESCE(ca.vehicle_plate,'') AS vehicle_plate, COALESCE(ca.driver_name,'') AS driver_name\r\n                                       FROM DespatchNotes dn\r\n                                       LEFT JOIN Carriers ca ON ca.carrier_code=dn.carrier_code AND ca.company_id=dn.company_id AND ca.is_deleted=0" + TenantAnd("ca.") + "\r\n                                       WHERE dn.despatch_no=@no AND dn.company_id=@cid AND dn.is_deleted=0" + TenantAnd("dn."), conn))
            {
                h.Parameters.AddWithValue("@no", despatchNo); h.Parameters.AddWithValue("@cid", companyId);
                using var r = await h.ExecuteReaderAsync();
                if (await r.ReadAsync()) m = MapDespatchHeader(r);
            }
            // Lines are queried only once a header has been found.
            if (m == null) return null;
            // Lines come back in line_no order, the order SaveDespatchNoteAsync numbered them in.
            using (var l = NewCmd("SELECT * FROM DespatchNoteLines WHERE despatch_no=@no AND company_id=@cid AND is_deleted=0" + TenantAnd("") + " ORDER BY line_no", conn))
            {
                l.Parameters.AddWithValue("@no", despatchNo); l.Parameters.AddWithValue("@cid", companyId);
                using var r = await l.ExecuteReaderAsync();
                while (await r.ReadAsync()) m.Lines.Add(MapDespatchLine(r));
            }
            return m;
        }
        catch (Exception ex) { GuardRead(ex, "GetDespatchNoteAsync"); return null; }
    }

    /// <summary>Loading orders with despatchable remaining qty, for the despatch-from-loading picker.</summary>
    public static async Task<List<YuklemeEmriMaster>> GetLoadingOrdersForDespatchAsync(string companyId)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            // An order qualifies when at least one undeleted line has loaded_qty above
            // despatched_qty, with a null despatched_qty read as 0. Its customer_name is the
            // distinct customer names of its lines joined by GROUP_CONCAT, or an empty string.
            var s =
                "SELECT lo.*,\r\n" +
                "                                    COALESCE((SELECT GROUP_CONCAT(DISTINCT c2.customer_name) FROM LoadingOrderLines lol2\r\n" +
                "                                              LEFT JOIN Customers c2 ON c2.customer_code=lol2.customer_code AND c2.company_id=lol2.company_id" + TenantAnd("c2.") + "\r\n" +
                "                                              WHERE lol2.loading_no=lo.loading_no AND lol2.company_id=lo.company_id AND lol2.is_deleted=0" + TenantAnd("lol2.") + "),'') AS customer_name\r\n" +
                "                             FROM LoadingOrders lo\r\n" +
                "                             WHERE lo.company_id=@cid AND lo.is_deleted=0" + TenantAnd("lo.") + "\r\n" +
                "                               AND EXISTS (SELECT 1 FROM LoadingOrderLines lol WHERE lol.loading_no=lo.loading_no\r\n" +
                "                                           AND lol.company_id=lo.company_id AND lol.is_deleted=0" + TenantAnd("lol.") + "\r\n" +
                "                                           AND lol.loaded_qty > COALESCE(lol.despatched_qty,0))\r\n" +
                "                             ORDER BY lo.id DESC";
            using var cmd = NewCmd(s, conn);
            cmd.Parameters.AddWithValue("@cid", companyId);
            var list = new List<YuklemeEmriMaster>();
            using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync())
            {
                // Only the id, the loading and shipment numbers, the customer fields and the
                // company are filled; CompanyColumn names the column the company id is read from.
                list.Add(new YuklemeEmriMaster
                {
                    YuklemeEmriId = r.IsDBNull(r.GetOrdinal("id")) ? 0 : Convert.ToInt32(r["id"]),
                    YuklemeEmriNo = r["loading_no"] as string ?? string.Empty,
                    SevkEmriNo = r["shipment_no"] as string ?? string.Empty,
                    CariKodu = r["customer_code"] as string ?? string.Empty,
                    CariIsim = r["customer_name"] as string ?? string.Empty,
                    CompanyId = r[CompanyColumn] as string ?? string.Empty,
                });
            }
            // Any failure goes to GuardRead and yields an empty list, the same as no open orders.
            return list;
        }
        catch (Exception ex) { GuardRead(ex, "GetLoadingOrdersForDespatchAsync"); return new List<YuklemeEmriMaster>(); }
    }

    /// <summary>Despatchable lines for the selected loading orders (remaining qty = loaded - despatched).</summary>
    public static async Task<List<DespatchNoteLine>> GetDespatchableLinesAsync(string companyId, string loadingNo)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            // The LEFT JOINs fill order, product, unit and price when the shipment line, stock
            // card or order line is found; otherwise those fields read as empty or 0. Only lines
            // with quantity still to despatch are selected, in loading_line order.
            var s =
                "SELECT lol.loading_no, lol.loading_line, lol.shipment_no, lol.shipment_line,\r\n" +
                "                                    lol.loaded_qty, lol.despatched_qty, lol.total_pkg_qty,\r\n" +
                "                                    lol.net_weight, lol.gross_weight, lol.cbm,\r\n" +
                "                                    lol.customer_code,\r\n" +
                "                                    COALESCE(cust.customer_name,'') AS customer_name,\r\n" +
                "                                    sol.order_no, sol.order_line, sol.product_code,\r\n" +
                "                                    COALESCE(sc.product_name,'') AS product_name,\r\n" +
                "                                    COALESCE(ol.unit1,'') AS unit, COALESCE(ol.unit_price,0) AS unit_price\r\n" +
                "                             FROM LoadingOrderLines lol\r\n" +
                "                             LEFT JOIN ShipmentOrderLines sol ON lol.shipment_no=sol.shipment_no AND lol.shipment_line=sol.shipment_line AND sol.company_id=lol.company_id" + TenantAnd("sol.") + "\r\n" +
                "                             LEFT JOIN Customers cust ON cust.customer_code=lol.customer_code AND cust.company_id=lol.company_id AND cust.is_deleted=0" + TenantAnd("cust.") + "\r\n" +
                "                             LEFT JOIN StockCards sc ON sol.product_code=sc.product_code AND sc.company_id=lol.company_id AND sc.is_deleted=0" + TenantAnd("sc.") + "\r\n" +
                "                             LEFT JOIN OrderLines ol ON sol.order_no=ol.order_no AND sol.order_line=ol.order_line AND ol.company_id=lol.company_id AND ol.is_deleted=0" + TenantAnd("ol.") + "\r\n" +
                "                             WHERE lol.loading_no=@no AND lol.company_id=@cid AND lol.is_deleted=0" + TenantAnd("lol.") + "\r\n" +
                "                               AND lol.loaded_qty > COALESCE(lol.despatched_qty,0)\r\n" +
                "                             ORDER BY lol.loading_line";
            using var cmd = NewCmd(s, conn);
            cmd.Parameters.AddWithValue("@no", loadingNo); cmd.Parameters.AddWithValue("@cid", companyId);
            var list = new List<DespatchNoteLine>();
            using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync())
            {
                // Remaining quantity is loaded minus despatched, floored at 0: loaded 10 and
                // despatched 4 give a Quantity of 6.
                double loaded = DblOr(r, "loaded_qty");
                double done = DblOr(r, "despatched_qty");
                // VAT, discount and total fields are not set here; the line comes back with
                // default values in them.
                list.Add(new DespatchNoteLine
                {
                    LoadingNo = r["loading_no"] as string ?? string.Empty,
                    LoadingLine = IntOr(r, "loading_line"),
                    ShipmentNo = r["shipment_no"] as string ?? string.Empty,
                    ShipmentLine = IntOr(r, "shipment_line"),
                    OrderNo = r["order_no"] as string ?? string.Empty,
                    OrderLine = IntOr(r, "order_line"),
                    CustomerCode = r["customer_code"] as string ?? string.Empty,
                    CustomerName = r["customer_name"] as string ?? string.Empty,
                    ProductCode = r["product_code"] as string ?? string.Empty,
                    ProductName = r["product_name"] as string ?? string.Empty,
                    Quantity = Math.Max(0, loaded - done),
                    Unit = r["unit"] as string ?? string.Empty,
                    UnitPrice = DblOr(r, "unit_price"),
                    PkgQty = IntOr(r, "total_pkg_qty"),
                    NetWeight = DblOr(r, "net_weight"),
                    GrossWeight = DblOr(r, "gross_weight"),
                    Cbm = DblOr(r, "cbm"),
                });
            }
            // Any failure goes to GuardRead and yields an empty list, the same as a fully
            // despatched loading order.
            return list;
        }
        catch (Exception ex) { GuardRead(ex, "GetDespatchableLinesAsync"); return new List<DespatchNoteLine>(); }
    }
}
