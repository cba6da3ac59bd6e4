/*
 * Stores settings, per-user column choices, company branches and draft loading carts through
 * parameterised SQL on the DataLite connection helpers, with each method opening and closing its
 * own connection. Writes are single INSERT statements that UpsertTail turns into MySQL ON
 * DUPLICATE KEY UPDATE or SQLite ON CONFLICT DO UPDATE, with the tenant parts from TenantInsert
 * spliced in front and TenantAnd appended to filters. Caught exceptions are passed to GuardRead or
 * FailWrite; reads then fall back to null, defaults or empty lists, and most writes return a
 * success flag with the exception message. Draft carts live in the business database or, when
 * device is true, in the local SQLite file whose tables EnsureLocalTmpSchemaAsync creates. The
 * same SQL serves both stores, minus the tenant parts, and a cart's lines and packages are
 * replaced together in one transaction keyed by tmp_no.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;
using Microsoft.Data.Sqlite;

namespace EvtaVex.Shared.Data;

/// <summary>
/// The DataLite members the local I*Data providers need and no other piece has: settings,
/// column choices, branches and the draft carts, for SQLite and MySQL alike.
/// </summary>
public partial class DataLite
{
    /// <summary>The upsert tail of an INSERT in the active dialect; the SET part uses the INSERT's parameters.</summary>
    private static string UpsertTail(string keyColumns, string set) =>
        IsMySQL ? " ON DUPLICATE KEY UPDATE " + set : " ON CONFLICT(" + keyColumns + ") DO UPDATE SET " + set;

    /// <summary>
    /// Any value that is not a string, DBNull included, reads as the empty string, so callers never
    /// get null text from this helper.
    /// </summary>
    private static string Str(DbDataReader r, string column) => r[column] as string ?? string.Empty;

    /// <summary>
    /// NULL reads as false; otherwise Convert.ToBoolean turns a stored 0 or 1 into false or true,
    /// matching the 1/0 that the save methods write for flags.
    /// </summary>
    private static bool Flag(DbDataReader r, string column) => r[column] is not DBNull && Convert.ToBoolean(r[column]);

    #region Settings

    /// <summary>
    /// Returns the seller details from the first matching row. It returns null when no row exists
    /// and also when the read fails after GuardRead has been given the exception.
    /// </summary>
    public static async Task<EInvoicingSettings?> GetEInvoicingSettingsAsync(string companyId)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            using var cmd = NewCmd("SELECT * FROM EInvoicingSettings WHERE company_id=@cid" + TenantAnd(), conn);
            cmd.Parameters.AddWithValue("@cid", companyId);
            using var r = await cmd.ExecuteReaderAsync();
            // No row yet means the seller details were never entered.
            if (!await r.ReadAsync()) return null;
            // Every text field goes through Str, so NULL columns come back as empty strings rather
            // than null.
            return new EInvoicingSettings
            {
                CompanyId = Str(r, "company_id"),
                CompanyTitle = Str(r, "company_title"),
                TaxpayerNumber = Str(r, "taxpayer_number"),
                TaxOffice = Str(r, "tax_office"),
                MersisNo = Str(r, "mersis_no"),
                RegistrationNo = Str(r, "registration_no"),
                Address = Str(r, "address"),
                City = Str(r, "city"),
                District = Str(r, "district"),
                PostalCode = Str(r, "postal_code"),
                CountryCode = Str(r, "country_code"),
                DespatchPrefix = Str(r, "despatch_prefix"),
                InvoicePrefix = Str(r, "invoice_prefix"),
                ArchivedInvoicePrefix = Str(r, "archived_invoice_prefix"),
            };
        }
        catch (Exception ex) { GuardRead(ex); return null; }
    }

    /// <summary>
    /// Upserts on company_id: the first save inserts, and later saves overwrite every listed column
    /// with the new values. On failure the result pairs false with the exception message.
    /// </summary>
    public static async Task<(bool success, string error)> SaveEInvoicingSettingsAsync(EInvoicingSettings s)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            var (tc, tv) = TenantInsert();
            // tc and tv are spliced directly before company_id and @cid, so when tenant columns
            // are present they must carry their own trailing comma.
            using var cmd = NewCmd("INSERT INTO EInvoicingSettings (" + tc +
                "company_id,company_title,taxpayer_number,tax_office,mersis_no,registration_no,address,city,district,postal_code,country_code,despatch_prefix,invoice_prefix,archived_invoice_prefix) VALUES (" + tv +
                "@cid,@title,@tax,@office,@mersis,@reg,@addr,@city,@dist,@post,@country,@dp,@ip,@aip)" +
                UpsertTail("company_id", "company_title=@title,taxpayer_number=@tax,tax_office=@office,mersis_no=@mersis,registration_no=@reg,address=@addr,city=@city,district=@dist,postal_code=@post,country_code=@country,despatch_prefix=@dp,invoice_prefix=@ip,archived_invoice_prefix=@aip"), conn);
            cmd.Parameters.AddWithValue("@cid", s.CompanyId);
            cmd.Parameters.AddWithValue("@title", s.CompanyTitle ?? string.Empty);
            cmd.Parameters.AddWithValue("@tax", s.TaxpayerNumber ?? string.Empty);
            cmd.Parameters.AddWithValue("@office", s.TaxOffice ?? string.Empty);
            cmd.Parameters.AddWithValue("@mersis", s.MersisNo ?? string.Empty);
            cmd.Parameters.AddWithValue("@reg", s.RegistrationNo ?? string.Empty);
            cmd.Parameters.AddWithValue("@addr", s.Address ?? string.Empty);
            cmd.Parameters.AddWithValue("@city", s.City ?? string.Empty);
            cmd.Parameters.AddWithValue("@dist", s.District ?? string.Empty);
            cmd.Parameters.AddWithValue("@post", s.PostalCode ?? string.Empty);
            // An empty or null country code is stored as TR. Other nulls become empty strings, so
            // no NULL reaches these columns.
            cmd.Parameters.AddWithValue("@country", string.IsNullOrEmpty(s.CountryCode) ? "TR" : s.CountryCode);
            cmd.Parameters.AddWithValue("@dp", s.DespatchPrefix ?? string.Empty);
            cmd.Parameters.AddWithValue("@ip", s.InvoicePrefix ?? string.Empty);
            cmd.Parameters.AddWithValue("@aip", s.ArchivedInvoicePrefix ?? string.Empty);
            await cmd.ExecuteNonQueryAsync();
            return (true, string.Empty);
        }
        catch (Exception ex) { GuardRead(ex); return (false, ex.Message); }
    }

    /// <summary>
    /// Saves the unit, currency, VAT and language choices. The logo reference is left as it is:
    /// UpdateCompanyLogoRefAsync owns it.
    /// </summary>
    public static async Task<(bool success, string error)> SaveAppSettingsAsync(AppSettings s)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            var (tc, tv) = TenantInsert();
            // company_id is the conflict key. The logo reference is absent from both the column
            // list and the SET part, so an update keeps the stored value and this statement never
            // writes it.
            using var cmd = NewCmd("INSERT INTO AppSettings (" + tc +
                "company_id,default_dim_unit,lock_dim_unit,default_currency,lock_currency,default_weight_unit,lock_weight_unit,default_vat_rate,default_price_includes_vat,`language`) VALUES (" + tv +
                "@cid,@dim,@ldim,@cur,@lcur,@wu,@lwu,@vat,@incl,@lang)" +
                UpsertTail("company_id", "default_dim_unit=@dim,lock_dim_unit=@ldim,default_currency=@cur,lock_currency=@lcur,default_weight_unit=@wu,lock_weight_unit=@lwu,default_vat_rate=@vat,default_price_includes_vat=@incl,`language`=@lang"), conn);
            cmd.Parameters.AddWithValue("@cid", s.CompanyId);
            // Null units and currency fall back to cm, USD and kg. The lock flags and the
            // VAT-inclusion flag are written as 1 or 0.
            cmd.Parameters.AddWithValue("@dim", s.DefaultDimensionUnit ?? "cm");
            cmd.Parameters.AddWithValue("@ldim", s.LockDimensionUnit ? 1 : 0);
            cmd.Parameters.AddWithValue("@cur", s.DefaultCurrency ?? "USD");
            cmd.Parameters.AddWithValue("@lcur", s.LockCurrency ? 1 : 0);
            cmd.Parameters.AddWithValue("@wu", s.DefaultWeightUnit ?? "kg");
            cmd.Parameters.AddWithValue("@lwu", s.LockWeightUnit ? 1 : 0);
            cmd.Parameters.AddWithValue("@vat", s.DefaultVatRate);
            cmd.Parameters.AddWithValue("@incl", s.DefaultPriceIncludesVat ? 1 : 0);
            // The language column is quoted with backticks in both the column list and the SET
            // part, a quoting that both MySQL and SQLite accept.
            cmd.Parameters.AddWithValue("@lang", s.Language ?? string.Empty);
            await cmd.ExecuteNonQueryAsync();
            return (true, string.Empty);
        }
        catch (Exception ex) { GuardRead(ex); return (false, ex.Message); }
    }

    /// <summary>The company's label layout; the column defaults when nothing was saved yet.</summary>
    public static async Task<LabelSettings> GetLabelSettingsAsync(string companyId)
    {
        // The object is built before the query so that a missing row or a failed read still
        // returns it. In that case it carries only the company id and LabelSettings' own initial
        // values.
        var s = new LabelSettings { CompanyId = companyId };
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            using var cmd = NewCmd("SELECT * FROM LabelSettings WHERE company_id=@cid" + TenantAnd(), conn);
            cmd.Parameters.AddWithValue("@cid", companyId);
            using var r = await cmd.ExecuteReaderAsync();
            // Only the first row is read. SaveLabelSettingsAsync upserts on company_id, so at most
            // one row is expected per company.
            if (await r.ReadAsync())
            {
                s.ShowBranch = Flag(r, "show_branch");
                s.ShowCompanyLogo = Flag(r, "show_company_logo");
                s.ShowProductPhoto = Flag(r, "show_product_photo");
                s.ShowProductGuide = Flag(r, "show_product_guide");
                s.ShowBarcodeQr = Flag(r, "show_barcode_qr");
                // The six row fields hold whatever text was saved, and are empty when the column
                // is NULL.
                s.Row1 = Str(r, "row1"); s.Row2 = Str(r, "row2"); s.Row3 = Str(r, "row3");
                s.Row4 = Str(r, "row4"); s.Row5 = Str(r, "row5"); s.Row6 = Str(r, "row6");
            }
        }
        catch (Exception ex) { GuardRead(ex); }
        return s;
    }

    /// <summary>
    /// Has the same upsert shape as the other settings: flags become 1/0, null row texts become
    /// empty, and a later save overwrites every column.
    /// </summary>
    public static async Task<(bool success, string error)> SaveLabelSettingsAsync(LabelSettings s)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            var (tc, tv) = TenantInsert();
            using var cmd = NewCmd("INSERT INTO LabelSettings (" + tc +
                "company_id,show_branch,show_company_logo,show_product_photo,show_product_guide,show_barcode_qr,row1,row2,row3,row4,row5,row6) VALUES (" + tv +
                "@cid,@sb,@sl,@sp,@sg,@sq,@r1,@r2,@r3,@r4,@r5,@r6)" +
                UpsertTail("company_id", "show_branch=@sb,show_company_logo=@sl,show_product_photo=@sp,show_product_guide=@sg,show_barcode_qr=@sq,row1=@r1,row2=@r2,row3=@r3,row4=@r4,row5=@r5,row6=@r6"), conn);
            cmd.Parameters.AddWithValue("@cid", s.CompanyId);
            cmd.Parameters.AddWithValue("@sb", s.ShowBranch ? 1 : 0);
            cmd.Parameters.AddWithValue("@sl", s.ShowCompanyLogo ? 1 : 0);
            cmd.Parameters.AddWithValue("@sp", s.ShowProductPhoto ? 1 : 0);
            cmd.Parameters.AddWithValue("@sg", s.ShowProductGuide ? 1 : 0);
            cmd.Parameters.AddWithValue("@sq", s.ShowBarcodeQr ? 1 : 0);
            cmd.Parameters.AddWithValue("@r1", s.Row1 ?? string.Empty);
            cmd.Parameters.AddWithValue("@r2", s.Row2 ?? string.Empty);
            cmd.Parameters.AddWithValue("@r3", s.Row3 ?? string.Empty);
            cmd.Parameters.AddWithValue("@r4", s.Row4 ?? string.Empty);
            cmd.Parameters.AddWithValue("@r5", s.Row5 ?? string.Empty);
            cmd.Parameters.AddWithValue("@r6", s.Row6 ?? string.Empty);
            await cmd.ExecuteNonQueryAsync();
            return (true, string.Empty);
        }
        catch (Exception ex) { GuardRead(ex); return (false, ex.Message); }
    }

    /// <summary>A user's visible-column choices on one page (column key → shown); empty when none.</summary>
    public static async Task<Dictionary<string, bool>> GetColumnPreferencesAsync(string companyId, string userId, string pageName)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            using var cmd = NewCmd("SELECT preferences FROM UserColumnPreferences WHERE company_id=@cid AND user_id=@uid AND page_name=@page" + TenantAnd(), conn);
            cmd.Parameters.AddWithValue("@cid", companyId);
            cmd.Parameters.AddWithValue("@uid", userId);
            cmd.Parameters.AddWithValue("@page", pageName);
            // ExecuteScalarAsync yields the first column of the first row. A missing row, NULL or
            // empty text skips parsing, and a JSON null deserialises to null and is replaced by an
            // empty map. Example: {"price":false,"qty":true} gives two entries with price hidden.
            // Malformed JSON throws and is caught, so the caller gets an empty dictionary then
            // too.
            if (await cmd.ExecuteScalarAsync() is string json && json.Length > 0)
                return JsonSerializer.Deserialize<Dictionary<string, bool>>(json) ?? new();
        }
        catch (Exception ex) { GuardRead(ex); }
        return new Dictionary<string, bool>();
    }

    /// <summary>
    /// Upserts on the triple company_id, user_id and page_name, keeping one JSON document per user
    /// and page; a null map is stored as {}. Returns true when the statement reports at least one
    /// affected row; on failure it returns FailWrite's value.
    /// </summary>
    public static async Task<bool> SaveColumnPreferencesAsync(string companyId, string userId, string pageName, Dictionary<string, bool> prefs)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            var (tc, tv) = TenantInsert();
            using var cmd = NewCmd("INSERT INTO UserColumnPreferences (" + tc + "company_id,user_id,page_name,preferences) VALUES (" + tv + "@cid,@uid,@page,@json)" +
                UpsertTail("company_id,user_id,page_name", "preferences=@json"), conn);
            cmd.Parameters.AddWithValue("@cid", companyId);
            cmd.Parameters.AddWithValue("@uid", userId);
            cmd.Parameters.AddWithValue("@page", pageName);
            cmd.Parameters.AddWithValue("@json", JsonSerializer.Serialize(prefs ?? new Dictionary<string, bool>()));
            return await cmd.ExecuteNonQueryAsync() > 0;
        }
        catch (Exception ex) { return FailWrite(ex); }
    }

    #endregion

    #region Branches

    /// <summary>
    /// Lists one company's live branches (is_deleted=0) ordered by code, and filters by substring
    /// when subeKodu is non-empty. After an error the list is returned as filled so far.
    /// </summary>
    public static async Task<List<CompanyBranch>> GetCompanyBranchesAsync(string companyId, string? subeKodu = null)
    {
        var list = new List<CompanyBranch>();
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            // Like the customer list: the company's live rows, the code matched as a substring.
            string query = "SELECT branch_code, branch_name, company_id FROM CompanyBranches WHERE company_id=@cid AND is_deleted=0" + TenantAnd();
            if (!string.IsNullOrEmpty(subeKodu)) query += " AND branch_code LIKE @bc";
            using var cmd = NewCmd(query + " ORDER BY branch_code", conn);
            cmd.Parameters.AddWithValue("@cid", companyId);
            // The code is wrapped in % wildcards, so "01" matches "01", "A01" and "010". LIKE also
            // treats any _ or % inside the code as wildcards.
            if (!string.IsNullOrEmpty(subeKodu)) cmd.Parameters.AddWithValue("@bc", "%" + subeKodu + "%");
            using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync())
                list.Add(new CompanyBranch { SubeKodu = Str(r, "branch_code"), SubeAdi = Str(r, "branch_name"), CompanyId = Str(r, "company_id") });
        }
        catch (Exception ex) { GuardRead(ex); }
        return list;
    }

    /// <summary>Adds the branch or renames it; saving a deleted code brings it back.</summary>
    public static async Task<(bool Success, string Message)> SaveCompanyBranchAsync(CompanyBranch b)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            var (tc, tv) = TenantInsert();
            // The conflict key is branch_code plus company_id. A new code is inserted with its
            // creator. An existing code, even a soft-deleted one, gets the new name, is_deleted
            // cleared, the same user id written as updater and row_version raised by one, while
            // created_by_user_id and created_at stay as first written.
            using var cmd = NewCmd("INSERT INTO CompanyBranches (" + tc + "branch_code,branch_name,company_id,created_by_user_id,created_at) VALUES (" + tv +
                "@bc,@bn,@cid,@uid,{NOW})" +
                UpsertTail("branch_code,company_id", "branch_name=@bn,is_deleted=0,updated_by_user_id=@uid,updated_at={NOW},row_version=row_version+1"), conn);
            cmd.Parameters.AddWithValue("@bc", b.SubeKodu);
            cmd.Parameters.AddWithValue("@bn", b.SubeAdi ?? string.Empty);
            cmd.Parameters.AddWithValue("@cid", b.CompanyId ?? string.Empty);
            cmd.Parameters.AddWithValue("@uid", b.CreatedByUserId ?? string.Empty);
            await cmd.ExecuteNonQueryAsync();
            return (true, string.Empty);
        }
        catch (Exception ex) { GuardRead(ex); return (false, ex.Message); }
    }

    /// <summary>Soft delete, refused while live order lines name the branch.</summary>
    public static async Task<(bool Success, string Message)> DeleteCompanyBranchAsync(string subeKodu, string companyId)
    {
        try
        {
            using var conn = CreateConnection();
            await conn.OpenAsync();
            // Counts this company's live order lines that name the code; any count above zero
            // refuses the delete before anything is written. Convert.ToInt64 accepts whatever
            // integer type the provider returns for COUNT(*).
            using (var chk = NewCmd("SELECT COUNT(*) FROM OrderLines WHERE branch_code=@bc AND company_id=@cid AND is_deleted=0" + TenantAnd(), conn))
            {
                chk.Parameters.AddWithValue("@bc", subeKodu);
                chk.Parameters.AddWithValue("@cid", companyId);
                if (Convert.ToInt64(await chk.ExecuteScalarAsync()) > 0)
                    return (false, "Cannot delete: branch has active orders.");
            }
            // The soft delete leaves the row in place with is_deleted=1 and deleted_at set, so
            // GetCompanyBranchesAsync stops listing it and SaveCompanyBranchAsync can revive it.
            // The WHERE has no is_deleted filter, so deleting an already deleted branch still
            // matches and succeeds; only an unknown code yields "Branch not found."
            using var cmd = NewCmd("UPDATE CompanyBranches SET is_deleted=1,deleted_at={NOW} WHERE branch_code=@bc AND company_id=@cid" + TenantAnd(), conn);
            cmd.Parameters.AddWithValue("@bc", subeKodu);
            cmd.Parameters.AddWithValue("@cid", companyId);
            return await cmd.ExecuteNonQueryAsync() > 0 ? (true, string.Empty) : (false, "Branch not found.");
        }
        catch (Exception ex) { GuardRead(ex); return (false, ex.Message); }
    }

    #endregion

    #region Draft carts

    // The same SQL serves the system store (the business database, tenant-scoped in MySQL) and
    // the device store (the local sevkiyat.sqlite, LocalTmpSchema, no tenant column): device=true.

    private static DbConnection TmpConnection(bool device) =>
        device ? new SqliteConnection(DatabaseConfig.LocalSqliteConnectionString) : CreateConnection();

    /// <summary>
    /// Device-store queries get no tenant condition, which matches TmpConnection opening the local
    /// SQLite file instead of CreateConnection's database. SaveTmpLoadingAsync drops the tenant
    /// insert columns for the device store in the same way.
    /// </summary>
    private static string TmpTenantAnd(bool device) => device ? string.Empty : TenantAnd();

    /// <summary>Creates the device store's tables when missing.</summary>
    public static async Task EnsureLocalTmpSchemaAsync()
    {
        // There is no try here, so a failing open or schema statement throws to the caller. The
        // whole LocalTmpSchema text runs as a single command.
        await using var conn = new SqliteConnection(DatabaseConfig.LocalSqliteConnectionString);
        await conn.OpenAsync();
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = LocalTmpSchema;
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Replaces the cart's rows (delete + write) in one transaction. A database that cannot be
    /// opened throws, so the caller can tell "offline" from a refused write.
    /// </summary>
    public static async Task<bool> SaveTmpLoadingAsync(List<TmpLoadingLine> lines, List<TmpBarcode> packages, bool device = false)
    {
        // A null or empty line list returns false before any connection opens, so a cart cannot be
        // saved with packages alone.
        if (lines == null || lines.Count == 0) return false;
        // The first line's TmpNo keys the whole save: every line and package is written under it,
        // whatever TmpNo the other items carry.
        string tmpNo = lines[0].TmpNo;
        await using var conn = TmpConnection(device);
        // Opening happens outside the try, so a connection failure propagates as an exception
        // instead of a false result.
        await conn.OpenAsync();
        // The deletes and all inserts share this transaction, and each command is given tx. If any
        // insert fails, the rollback brings the previous rows back.
        await using var tx = await conn.BeginTransactionAsync();
        try
        {
            // Deleting first makes the save a full replacement, so lines or packages dropped since
            // the last save do not linger. Example: a cart saved with 3 lines and then with 2 ends
            // with exactly 2.
            foreach (var table in new[] { "tmp_loading", "tmp_barcodes" })
            {
                using var del = NewCmd("DELETE FROM " + table + " WHERE tmp_no=@no" + TmpTenantAnd(device), conn, tx);
                del.Parameters.AddWithValue("@no", tmpNo);
                await del.ExecuteNonQueryAsync();
            }

            // The device store has no tenant columns, so both splice parts are empty there.
            var (tc, tv) = device ? (string.Empty, string.Empty) : TenantInsert();
            foreach (var l in lines)
            {
                using var cmd = NewCmd("INSERT INTO tmp_loading (" + tc +
                    "tmp_no,line_no,tmp_code,company_id,notes,shipment_no,shipment_line,order_no,order_line,customer_name,product_code,product_name,shipment_qty,shipment_pkg_qty,pkg_per_unit,total_pkg_qty,scanned_qty,created_by_user_id,created_at,updated_by_user_id,updated_at) VALUES (" + tv +
                    "@no,@line,@code,@cid,@notes,@sno,@sline,@ono,@oline,@cust,@pc,@pn,@qty,@spq,@ppu,@tpq,@scan,@cu,@ca,@uu,@ua)", conn, tx);
                cmd.Parameters.AddWithValue("@no", tmpNo);
                cmd.Parameters.AddWithValue("@line", l.LineNo);
                cmd.Parameters.AddWithValue("@code", l.TmpCode ?? string.Empty);
                cmd.Parameters.AddWithValue("@cid", l.CompanyId ?? string.Empty);
                cmd.Parameters.AddWithValue("@notes", l.Notes ?? string.Empty);
                cmd.Parameters.AddWithValue("@sno", l.SevkEmriNo ?? string.Empty);
                cmd.Parameters.AddWithValue("@sline", l.SevkEmriSira);
                cmd.Parameters.AddWithValue("@ono", l.SiparisNumarasi ?? string.Empty);
                cmd.Parameters.AddWithValue("@oline", l.SiparisSira);
                cmd.Parameters.AddWithValue("@cust", l.CariIsim ?? string.Empty);
                cmd.Parameters.AddWithValue("@pc", l.StokKodu ?? string.Empty);
                cmd.Parameters.AddWithValue("@pn", l.StokAdi ?? string.Empty);
                cmd.Parameters.AddWithValue("@qty", l.SevkEmriMiktar);
                cmd.Parameters.AddWithValue("@spq", l.SevkEmriPaketMiktar);
                cmd.Parameters.AddWithValue("@ppu", l.UrunPaketAdedi);
                cmd.Parameters.AddWithValue("@tpq", l.ToplamPaketAdedi);
                cmd.Parameters.AddWithValue("@scan", l.OkutulanMiktar);
                cmd.Parameters.AddWithValue("@cu", l.CreatedByUserId ?? string.Empty);
                // The creation and update stamps are stored as the texts the caller supplies, with
                // null becoming empty.
                cmd.Parameters.AddWithValue("@ca", l.CreatedAt ?? string.Empty);
                cmd.Parameters.AddWithValue("@uu", l.UpdatedByUserId ?? string.Empty);
                cmd.Parameters.AddWithValue("@ua", l.UpdatedAt ?? string.Empty);
                await cmd.ExecuteNonQueryAsync();
            }

            // A null package list writes no barcode rows, so after the delete above the cart has
            // none.
            foreach (var p in packages ?? new List<TmpBarcode>())
            {
                using var cmd = NewCmd("INSERT INTO tmp_barcodes (" + tc +
                    "tmp_no,order_no,order_line,unit_qty_seq,pkg_seq,barcode_number,is_scanned) VALUES (" + tv +
                    "@no,@ono,@oline,@uqs,@ps,@bc,@scanned)", conn, tx);
                cmd.Parameters.AddWithValue("@no", tmpNo);
                cmd.Parameters.AddWithValue("@ono", p.SiparisNumarasi ?? string.Empty);
                cmd.Parameters.AddWithValue("@oline", p.SiparisSira);
                cmd.Parameters.AddWithValue("@uqs", p.UrunMiktarSirasi);
                cmd.Parameters.AddWithValue("@ps", p.PaketSirasi);
                cmd.Parameters.AddWithValue("@bc", p.BarcodeNumber ?? string.Empty);
                // is_scanned is stored as 1 or 0 and read back through Flag.
                cmd.Parameters.AddWithValue("@scanned", p.OkutulduMu ? 1 : 0);
                await cmd.ExecuteNonQueryAsync();
            }

            await tx.CommitAsync();
            return true;
        }
        catch (Exception ex)
        {
            // A failing rollback is swallowed so that the original exception reaches FailWrite,
            // whose value is returned.
            try { await tx.RollbackAsync(); } catch { }
            return FailWrite(ex);
        }
    }

    /// <summary>One summary per cart of the company; the scanned and total package counts are the lines' sums.</summary>
    public static async Task<List<TmpLoadingSummary>> ListTmpLoadingAsync(string companyId, bool device = false)
    {
        var list = new List<TmpLoadingSummary>();
        try
        {
            await using var conn = TmpConnection(device);
            await conn.OpenAsync();
            // Groups the company's line rows by tmp_no into one summary each. Each summary holds
            // MAX(tmp_code), the smallest created_at and largest updated_at as stored values, and
            // the sums of scanned_qty and total_pkg_qty. Example: two lines with 3 of 4 and 5 of 6
            // packages scanned give ScannedCount 8 and TotalPackageCount 10. Barcode rows are not
            // consulted.
            using var cmd = NewCmd("SELECT tmp_no, MAX(tmp_code) AS tmp_code, MIN(created_at) AS created_at, MAX(updated_at) AS updated_at," +
                " SUM(scanned_qty) AS scanned, SUM(total_pkg_qty) AS total FROM tmp_loading WHERE company_id=@cid" + TmpTenantAnd(device) +
                " GROUP BY tmp_no", conn);
            cmd.Parameters.AddWithValue("@cid", companyId);
            using var r = await cmd.ExecuteReaderAsync();
            // Origin records which store each summary came from, and is taken from the device flag
            // rather than from the row.
            while (await r.ReadAsync())
                list.Add(new TmpLoadingSummary
                {
                    TmpNo = Str(r, "tmp_no"),
                    TmpCode = Str(r, "tmp_code"),
                    CreatedAt = Str(r, "created_at"),
                    UpdatedAt = Str(r, "updated_at"),
                    Origin = device ? TmpOrigin.Local : TmpOrigin.System,
                    ScannedCount = Convert.ToInt32(r["scanned"]),
                    TotalPackageCount = Convert.ToInt32(r["total"]),
                });
        }
        catch (Exception ex) { GuardRead(ex); }
        return list;
    }

    /// <summary>The cart's lines and packages; both empty when it does not exist.</summary>
    public static async Task<(List<TmpLoadingLine> Lines, List<TmpBarcode> Packages)> GetTmpLoadingAsync(string tmpNo, bool device = false)
    {
        var lines = new List<TmpLoadingLine>();
        var packages = new List<TmpBarcode>();
        try
        {
            await using var conn = TmpConnection(device);
            await conn.OpenAsync();
            // Lines come back in line_no order, with NULL texts read as empty through Str.
            using (var cmd = NewCmd("SELECT * FROM tmp_loading WHERE tmp_no=@no" + TmpTenantAnd(device) + " ORDER BY line_no", conn))
            {
                cmd.Parameters.AddWithValue("@no", tmpNo);
                // Each reader is disposed at the end of its using block, so the barcode query
                // below starts with no reader still open on the shared connection.
                using var r = await cmd.ExecuteReaderAsync();
                while (await r.ReadAsync())
                    lines.Add(new TmpLoadingLine
                    {
                        TmpNo = Str(r, "tmp_no"),
                        LineNo = Convert.ToInt32(r["line_no"]),
                        TmpCode = Str(r, "tmp_code"),
                        CompanyId = Str(r, "company_id"),
                        Notes = Str(r, "notes"),
                        SevkEmriNo = Str(r, "shipment_no"),
                        SevkEmriSira = Convert.ToInt32(r["shipment_line"]),
                        SiparisNumarasi = Str(r, "order_no"),
                        SiparisSira = Convert.ToInt32(r["order_line"]),
                        CariIsim = Str(r, "customer_name"),
                        StokKodu = Str(r, "product_code"),
                        StokAdi = Str(r, "product_name"),
                        SevkEmriMiktar = Convert.ToDouble(r["shipment_qty"]),
                        SevkEmriPaketMiktar = Convert.ToInt32(r["shipment_pkg_qty"]),
                        UrunPaketAdedi = Convert.ToInt32(r["pkg_per_unit"]),
                        ToplamPaketAdedi = Convert.ToInt32(r["total_pkg_qty"]),
                        OkutulanMiktar = Convert.ToInt32(r["scanned_qty"]),
                        CreatedByUserId = Str(r, "created_by_user_id"),
                        CreatedAt = Str(r, "created_at"),
                        UpdatedByUserId = Str(r, "updated_by_user_id"),
                        UpdatedAt = Str(r, "updated_at"),
                    });
            }
            // Packages are ordered by order, order line, unit sequence and package sequence, so
            // the packages of one unit sit together.
            using (var cmd = NewCmd("SELECT * FROM tmp_barcodes WHERE tmp_no=@no" + TmpTenantAnd(device) +
                " ORDER BY order_no, order_line, unit_qty_seq, pkg_seq", conn))
            {
                cmd.Parameters.AddWithValue("@no", tmpNo);
                using var r = await cmd.ExecuteReaderAsync();
                while (await r.ReadAsync())
                    packages.Add(new TmpBarcode
                    {
                        TmpNo = Str(r, "tmp_no"),
                        SiparisNumarasi = Str(r, "order_no"),
                        SiparisSira = Convert.ToInt32(r["order_line"]),
                        UrunMiktarSirasi = Convert.ToInt32(r["unit_qty_seq"]),
                        PaketSirasi = Convert.ToInt32(r["pkg_seq"]),
                        BarcodeNumber = Str(r, "barcode_number"),
                        OkutulduMu = Flag(r, "is_scanned"),
                    });
            }
        }
        catch (Exception ex) { GuardRead(ex); }
        // After a failed read this may hold part of the lines, or lines without packages, because
        // everything read before the exception is kept.
        return (lines, packages);
    }

    /// <summary>Removes the cart; like the save, a database that cannot be opened throws.</summary>
    public static async Task<bool> DeleteTmpLoadingAsync(string tmpNo, bool device = false)
    {
        await using var conn = TmpConnection(device);
        // As in the save, opening is outside the try, so connection failures throw instead of
        // returning false.
        await conn.OpenAsync();
        try
        {
            int deleted = 0;
            // The two DELETEs run separately without a transaction, and their counts are added, so
            // true means at least one row went from either table. Example: 2 lines and 6 barcodes
            // give 8 and true; an unknown number gives 0 and false.
            foreach (var table in new[] { "tmp_loading", "tmp_barcodes" })
            {
                using var cmd = NewCmd("DELETE FROM " + table + " WHERE tmp_no=@no" + TmpTenantAnd(device), conn);
                cmd.Parameters.AddWithValue("@no", tmpNo);
                deleted += await cmd.ExecuteNonQueryAsync();
            }
            return deleted > 0;
        }
        catch (Exception ex) { return FailWrite(ex); }
    }

    #endregion
}
