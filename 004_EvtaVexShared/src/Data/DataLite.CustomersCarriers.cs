/*
 * Reads, saves and soft-deletes customer and carrier master rows, maps database rows to stock
 * card, customer and carrier models, issues despatch note numbers and recomputes despatch note
 * totals. Each public master method opens its own connection, builds SQL with the company id plus
 * the fragments from TenantAnd or TenantInsert, and turns any exception into an empty list or a
 * (false, message) result after passing it to GuardRead. Saves are upserts keyed on code and
 * company, so saving the code of a soft-deleted row brings it back. NextDespatchNoAsync has no
 * connection of its own and runs on the caller's connection and transaction.
 */
namespace EvtaVex.Shared.Data;

using System.Linq;
using MySqlConnector;
using Alsanex.Storage;
using Alsanex.Storage.MySql;
using EvtaVex.Shared.Model;

public partial class DataLite
{
    /// <summary>
    /// Builds a StockCard from the current reader row. A NULL text column comes back as DBNull,
    /// which is not a string, so the "as string ?? string.Empty" pattern turns NULL into an empty
    /// string. Numeric NULLs become 0, and the text fields with defaults fall back to "USD", "cm"
    /// or "kg". The guide_path, weight_unit and unit_weight columns are read only when HasColumn
    /// reports them, so a query that leaves them out still maps, with an empty path, "kg" and 0.
    /// pkg_per_unit is read with GetInt32, so that column must hold an int.
    /// </summary>
    private static EvtaVex.Shared.Model.StockCard MapStockCard(System.Data.Common.DbDataReader r)
    {
        var item = new EvtaVex.Shared.Model.StockCard
        {
            StokKodu     = r["product_code"]  as string ?? string.Empty,
            StokAdi      = r["product_name"]  as string ?? string.Empty,
            Model        = r["model"]         as string ?? string.Empty,
            ImagePath    = r["image_path"]    as string ?? string.Empty,
            GuidePath    = HasColumn(r, "guide_path")
                           ? r["guide_path"] is System.DBNull ? string.Empty : r["guide_path"] as string ?? string.Empty
                           : string.Empty,
            Type         = r["type"]          as string ?? string.Empty,
            UnitPrice    = r["unit_price"]    is System.DBNull ? 0m : System.Convert.ToDecimal(r["unit_price"]),
            PriceCurrency= r["price_currency"] is System.DBNull ? "USD" : r["price_currency"] as string ?? "USD",
            Width        = r["dim_width"]     is System.DBNull ? 0m : System.Convert.ToDecimal(r["dim_width"]),
            Length       = r["dim_length"]    is System.DBNull ? 0m : System.Convert.ToDecimal(r["dim_length"]),
            Height       = r["dim_height"]    is System.DBNull ? 0m : System.Convert.ToDecimal(r["dim_height"]),
            DimensionUnit= r["dim_unit"]      is System.DBNull ? "cm" : r["dim_unit"] as string ?? "cm",
            HSCode       = r["hs_code"]       as string ?? string.Empty,
            UrunPaketAdedi = r["pkg_per_unit"] is System.DBNull ? 0 : r.GetInt32(r.GetOrdinal("pkg_per_unit")),
            Birim        = r["unit1"]  as string ?? string.Empty,
            Birim2       = r["unit2"]  as string ?? string.Empty,
            DonusumOrani = r["conversion_rate"] is System.DBNull ? 0 : System.Convert.ToDouble(r["conversion_rate"]),
            NetWeight    = r["net_weight"]   is System.DBNull ? 0m : System.Convert.ToDecimal(r["net_weight"]),
            GrossWeight  = r["gross_weight"] is System.DBNull ? 0m : System.Convert.ToDecimal(r["gross_weight"]),
            CBM          = r["cbm"]          is System.DBNull ? 0m : System.Convert.ToDecimal(r["cbm"]),
            WeightUnit   = HasColumn(r, "weight_unit")
                           ? r["weight_unit"] is System.DBNull ? "kg" : r["weight_unit"] as string ?? "kg"
                           : "kg",
            BirimAgirlik = HasColumn(r, "unit_weight") && r["unit_weight"] is not System.DBNull
                           ? System.Convert.ToDecimal(r["unit_weight"]) : 0m,
            CompanyId    = r[CompanyColumn]   as string ?? string.Empty,
        };
        return item;
    }

    // ================================================================
    //  CUSTOMER MASTERS
    // ================================================================

    public static async System.Threading.Tasks.Task<System.Collections.Generic.List<EvtaVex.Shared.Model.Customer>> GetCustomerMastersAsync(
        string companyId, string cariKodu = null, string cariIsim = null)
    {
        // Lists the company's non-deleted customers, with optional substring filters, ordered by
        // code.
        try
        {
            using (System.Data.Common.DbConnection conn = CreateConnection())
            {
                await conn.OpenAsync();

                // The company id is always bound, and each optional filter below adds both its SQL
                // condition and its parameter, so the query text and the parameter list stay in
                // step.
                var parameters = new ParamList
                {
                    ("@cid", companyId),
                };

                string query = "SELECT * FROM Customers WHERE company_id=@cid AND is_deleted=0" + TenantAnd();

                // The code filter is a raw substring match. For example, "12" matches both "C120"
                // and "A012".
                if (!string.IsNullOrEmpty(cariKodu))
                {
                    query += " AND customer_code LIKE @cc";
                    parameters.Add(("@cc", $"%{cariKodu}%"));
                }
                // The name is run through Normalize and compared with the stored
                // customer_name_norm column. SaveCustomerMasterAsync fills that column with
                // Normalize of the name, so both sides of the LIKE pass through the same function.
                if (!string.IsNullOrEmpty(cariIsim))
                {
                    query += " AND customer_name_norm LIKE @cn";
                    parameters.Add(("@cn", $"%{Normalize(cariIsim)}%"));
                }

                // The sort is by code, whichever filters apply.
                query += " ORDER BY customer_code";

                using (System.Data.Common.DbCommand cmd = NewCmd(query, conn))
                {
                    // The parameters collected above are copied onto the command before it runs.
                    parameters.Apply(cmd);
                    var result = new System.Collections.Generic.List<EvtaVex.Shared.Model.Customer>();
                    using (System.Data.Common.DbDataReader r = await cmd.ExecuteReaderAsync())
                    {
                        while (await r.ReadAsync())
                            result.Add(MapCustomer(r));
                        return result;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // If GuardRead returns, the caller gets an empty list, which looks the same as a
            // search with no matches.
            GuardRead(ex, nameof(GetCustomerMastersAsync));
            return new System.Collections.Generic.List<EvtaVex.Shared.Model.Customer>();
        }
    }

    public static async System.Threading.Tasks.Task<(bool Success, string Message)> SaveCustomerMasterAsync(EvtaVex.Shared.Model.Customer c)
    {
        try
        {
            using (System.Data.Common.DbConnection conn = CreateConnection())
            {
                await conn.OpenAsync();

                // Two dialect forms of the same upsert. MySQL uses ON DUPLICATE KEY, which depends
                // on a unique key over code and company. The other form names the conflict target
                // (customer_code, company_id) explicitly. Either way an existing row gets the new
                // field values, is_deleted is reset to 0, deleted_at is cleared, and row_version
                // goes up by one. created_by_user_id and created_at are not in the update list, so
                // they keep their first values.
                string upsertClause = IsMySQL
                    ? $@" ON DUPLICATE KEY UPDATE
                        customer_name=@cn,customer_name_norm=@cnn,
                        city=@ci,district=@di,phone=@ph,email=@em,address=@ad,address2=@ad2,
                        country=@co,trade_licence_no=@tln,is_deleted=0,deleted_at=NULL,updated_at={SqlNow},row_version=row_version+1"
                    : $@" ON CONFLICT(customer_code,company_id) DO UPDATE SET
                        customer_name=@cn,customer_name_norm=@cnn,
                        city=@ci,district=@di,phone=@ph,email=@em,address=@ad,address2=@ad2,
                        country=@co,trade_licence_no=@tln,is_deleted=0,deleted_at=NULL,updated_at={SqlNow},row_version=row_version+1";

                // TenantInsert is called twice. Its Columns text goes before the fixed column list
                // and its Values text goes before the fixed value list, so the two must line up
                // one for one. A new row starts at row_version 1.
                using (System.Data.Common.DbCommand cmd = NewCmd(@"
                    INSERT INTO Customers
                        (" + TenantInsert().Columns + @"customer_code,customer_name,customer_name_norm,city,district,phone,email,address,address2,country,trade_licence_no,company_id,created_by_user_id,created_at,row_version)
                    VALUES
                        (" + TenantInsert().Values + "@cc,@cn,@cnn,@ci,@di,@ph,@em,@ad,@ad2,@co,@tln,@cid,@cbuid," + SqlNow + ",1)" + upsertClause, conn))
                {
                    // Each placeholder in the INSERT and in the upsert clause is bound here. The
                    // upsert clause reuses @cn, @cnn and the other names, so it needs no extra
                    // parameters.
                    cmd.Parameters.AddWithValue("@cc",  c.CariKodu);
                    cmd.Parameters.AddWithValue("@cn",  c.CariIsim);
                    cmd.Parameters.AddWithValue("@cnn", Normalize(c.CariIsim));
                    // Only city and district are replaced with an empty string when null. The
                    // other fields are passed exactly as they are on the model.
                    cmd.Parameters.AddWithValue("@ci",  c.Sehir   ?? string.Empty);
                    cmd.Parameters.AddWithValue("@di",  c.Ilce    ?? string.Empty);
                    cmd.Parameters.AddWithValue("@ph",  c.Phone);
                    cmd.Parameters.AddWithValue("@em",  c.Email);
                    cmd.Parameters.AddWithValue("@ad",  c.Address);
                    cmd.Parameters.AddWithValue("@ad2", c.Address2);
                    cmd.Parameters.AddWithValue("@co",  c.Country);
                    cmd.Parameters.AddWithValue("@tln", c.TradeLicenceNo);
                    cmd.Parameters.AddWithValue("@cid", c.CompanyId);
                    cmd.Parameters.AddWithValue("@cbuid", c.CreatedByUserId);
                    await cmd.ExecuteNonQueryAsync();
                    return (true, string.Empty);
                }
            }
        }
        catch (System.Exception ex)
        {
            GuardRead(ex, nameof(SaveCustomerMasterAsync));
            // The exception message goes back to the caller as the failure text.
            return (false, ex.Message);
        }
    }

    public static async System.Threading.Tasks.Task<(bool Success, string Message)> DeleteCustomerMasterAsync(string cariKodu, string companyId)
    {
        try
        {
            using (System.Data.Common.DbConnection conn = CreateConnection())
            {
                // The reference check and the soft delete below run on the same connection, one
                // after the other.
                await conn.OpenAsync();
                // Block delete if referenced in OrderLines (active, not deleted)
                using (System.Data.Common.DbCommand chk = NewCmd(
                    "SELECT COUNT(*) FROM OrderLines WHERE customer_code=@cc AND company_id=@cid AND is_deleted=0" + TenantAnd(), conn))
                {
                    // Any non-deleted order line with this customer code in the company counts as
                    // a reference.
                    chk.Parameters.AddWithValue("@cc", cariKodu); chk.Parameters.AddWithValue("@cid", companyId);
                    long cnt = System.Convert.ToInt64(await chk.ExecuteScalarAsync());
                    // The method returns before the UPDATE, so a referenced customer is left
                    // unchanged.
                    if (cnt > 0)
                        return (false, "Cannot delete: customer has active orders.");
                }
                // The delete is soft. The row stays with is_deleted=1, so GetCustomerMastersAsync
                // no longer lists it, and a later save with the same code revives it through the
                // upsert.
                using (System.Data.Common.DbCommand cmd = NewCmd(
                    "UPDATE Customers SET is_deleted=1,deleted_at={NOW} WHERE customer_code=@cc AND company_id=@cid" + TenantAnd(), conn))
                {
                    cmd.Parameters.AddWithValue("@cc", cariKodu); cmd.Parameters.AddWithValue("@cid", companyId);
                    await cmd.ExecuteNonQueryAsync();
                }
                // Success is reported whether or not a row matched, because the UPDATE's
                // affected-row count is not checked.
                return (true, string.Empty);
            }
        }
        catch (System.Exception ex)
        {
            GuardRead(ex, nameof(DeleteCustomerMasterAsync));
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Maps a Customer row. NULL text columns become empty strings, and the company id is read from
    /// the column named by CompanyColumn.
    /// </summary>
    private static EvtaVex.Shared.Model.Customer MapCustomer(System.Data.Common.DbDataReader r) => new EvtaVex.Shared.Model.Customer
    {
        CariKodu       = r["customer_code"]   as string ?? string.Empty,
        CariIsim       = r["customer_name"]   as string ?? string.Empty,
        Sehir          = r["city"]            as string ?? string.Empty,
        Ilce           = r["district"]        as string ?? string.Empty,
        Phone          = r["phone"]           as string ?? string.Empty,
        Email          = r["email"]           as string ?? string.Empty,
        Address        = r["address"]         as string ?? string.Empty,
        Address2       = r["address2"]        as string ?? string.Empty,
        Country        = r["country"]         as string ?? string.Empty,
        TradeLicenceNo = r["trade_licence_no"]as string ?? string.Empty,
        CompanyId      = r[CompanyColumn]     as string ?? string.Empty,
    };

    // ================================================================
    //  CARRIER MASTERS
    // ================================================================

    public static async System.Threading.Tasks.Task<System.Collections.Generic.List<EvtaVex.Shared.Model.Carrier>> GetCarriersAsync(
        string companyId, string code = null, string name = null)
    {
        // Works the same way as GetCustomerMastersAsync, but on Carriers. The code is a raw
        // substring match, the name is matched against carrier_name_norm, and the result is
        // ordered by carrier_code.
        try
        {
            using (System.Data.Common.DbConnection conn = CreateConnection())
            {
                await conn.OpenAsync();

                var parameters = new ParamList
                {
                    ("@cid", companyId),
                };

                string query = "SELECT * FROM Carriers WHERE company_id=@cid AND is_deleted=0" + TenantAnd();

                if (!string.IsNullOrEmpty(code))
                {
                    query += " AND carrier_code LIKE @cc";
                    parameters.Add(("@cc", $"%{code}%"));
                }
                if (!string.IsNullOrEmpty(name))
                {
                    query += " AND carrier_name_norm LIKE @cn";
                    parameters.Add(("@cn", $"%{Normalize(name)}%"));
                }

                query += " ORDER BY carrier_code";

                using (System.Data.Common.DbCommand cmd = NewCmd(query, conn))
                {
                    parameters.Apply(cmd);
                    var result = new System.Collections.Generic.List<EvtaVex.Shared.Model.Carrier>();
                    using (System.Data.Common.DbDataReader r = await cmd.ExecuteReaderAsync())
                    {
                        while (await r.ReadAsync())
                            result.Add(MapCarrier(r));
                        return result;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // As with customers, a failed read gives an empty list once GuardRead returns.
            GuardRead(ex, nameof(GetCarriersAsync));
            return new System.Collections.Generic.List<EvtaVex.Shared.Model.Carrier>();
        }
    }

    public static async System.Threading.Tasks.Task<(bool Success, string Message)> SaveCarrierAsync(EvtaVex.Shared.Model.Carrier c)
    {
        try
        {
            using (System.Data.Common.DbConnection conn = CreateConnection())
            {
                await conn.OpenAsync();

                // Uses the same upsert scheme as customers, keyed on (carrier_code, company_id).
                // Saving revives a soft-deleted carrier and bumps row_version, and the creator and
                // creation time are left as they are.
                string upsertClause = IsMySQL
                    ? $@" ON DUPLICATE KEY UPDATE
                        carrier_name=@cn,carrier_name_norm=@cnn,tax_number=@tn,
                        vehicle_plate=@vp,vehicle_plate_norm=@vpn,driver_name=@dn,driver_name_norm=@dnn,
                        driver_national_id=@dni,phone=@ph,notes=@nt,is_deleted=0,deleted_at=NULL,updated_at={SqlNow},row_version=row_version+1"
                    : $@" ON CONFLICT(carrier_code,company_id) DO UPDATE SET
                        carrier_name=@cn,carrier_name_norm=@cnn,tax_number=@tn,
                        vehicle_plate=@vp,vehicle_plate_norm=@vpn,driver_name=@dn,driver_name_norm=@dnn,
                        driver_national_id=@dni,phone=@ph,notes=@nt,is_deleted=0,deleted_at=NULL,updated_at={SqlNow},row_version=row_version+1";

                using (System.Data.Common.DbCommand cmd = NewCmd(@"
                    INSERT INTO Carriers
                        (" + TenantInsert().Columns + @"carrier_code,carrier_name,carrier_name_norm,tax_number,vehicle_plate,vehicle_plate_norm,driver_name,driver_name_norm,driver_national_id,phone,notes,company_id,created_by_user_id,created_at,row_version)
                    VALUES
                        (" + TenantInsert().Values + "@cc,@cn,@cnn,@tn,@vp,@vpn,@dn,@dnn,@dni,@ph,@nt,@cid,@cbuid," + SqlNow + ",1)" + upsertClause, conn))
                {
                    cmd.Parameters.AddWithValue("@cc",  c.CarrierCode);
                    cmd.Parameters.AddWithValue("@cn",  c.CarrierName);
                    // Three normalized copies are stored: name, plate and driver. They serve as
                    // search columns, and GetCarriersAsync filters on carrier_name_norm.
                    cmd.Parameters.AddWithValue("@cnn", Normalize(c.CarrierName));
                    cmd.Parameters.AddWithValue("@tn",  c.TaxNumber        ?? string.Empty);
                    cmd.Parameters.AddWithValue("@vp",  c.VehiclePlate     ?? string.Empty);
                    cmd.Parameters.AddWithValue("@vpn", Normalize(c.VehiclePlate));
                    cmd.Parameters.AddWithValue("@dn",  c.DriverName       ?? string.Empty);
                    cmd.Parameters.AddWithValue("@dnn", Normalize(c.DriverName));
                    cmd.Parameters.AddWithValue("@dni", c.DriverNationalId ?? string.Empty);
                    cmd.Parameters.AddWithValue("@ph",  c.Phone            ?? string.Empty);
                    cmd.Parameters.AddWithValue("@nt",  c.Notes            ?? string.Empty);
                    // The company id is bound without a null fallback, and it is part of the
                    // conflict key.
                    cmd.Parameters.AddWithValue("@cid", c.CompanyId);
                    cmd.Parameters.AddWithValue("@cbuid", c.CreatedByUserId);
                    await cmd.ExecuteNonQueryAsync();
                    return (true, string.Empty);
                }
            }
        }
        catch (System.Exception ex)
        {
            GuardRead(ex, nameof(SaveCarrierAsync));
            return (false, ex.Message);
        }
    }

    public static async System.Threading.Tasks.Task<(bool Success, string Message)> DeleteCarrierAsync(string carrierCode, string companyId)
    {
        try
        {
            using (System.Data.Common.DbConnection conn = CreateConnection())
            {
                await conn.OpenAsync();
                // Block delete if used on a despatch note header (active, not deleted)
                using (System.Data.Common.DbCommand chk = NewCmd(
                    "SELECT COUNT(*) FROM DespatchNotes WHERE carrier_code=@cc AND company_id=@cid AND is_deleted=0" + TenantAnd(), conn))
                {
                    // A carrier counts as in use when any non-deleted despatch note in the company
                    // has this carrier code.
                    chk.Parameters.AddWithValue("@cc", carrierCode); chk.Parameters.AddWithValue("@cid", companyId);
                    long cnt = System.Convert.ToInt64(await chk.ExecuteScalarAsync());
                    if (cnt > 0)
                        return (false, "Cannot delete: carrier is used on despatch notes.");
                }
                // Soft delete, the same as for customers. The row stays in the table and can be
                // revived by SaveCarrierAsync.
                using (System.Data.Common.DbCommand cmd = NewCmd(
                    "UPDATE Carriers SET is_deleted=1,deleted_at={NOW} WHERE carrier_code=@cc AND company_id=@cid" + TenantAnd(), conn))
                {
                    cmd.Parameters.AddWithValue("@cc", carrierCode); cmd.Parameters.AddWithValue("@cid", companyId);
                    await cmd.ExecuteNonQueryAsync();
                }
                return (true, string.Empty);
            }
        }
        catch (System.Exception ex)
        {
            GuardRead(ex, nameof(DeleteCarrierAsync));
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Maps a Carrier row. The normalized columns are not read back, and NULL text becomes an empty
    /// string.
    /// </summary>
    private static EvtaVex.Shared.Model.Carrier MapCarrier(System.Data.Common.DbDataReader r) => new EvtaVex.Shared.Model.Carrier
    {
        CarrierCode       = r["carrier_code"]        as string ?? string.Empty,
        CarrierName       = r["carrier_name"]        as string ?? string.Empty,
        TaxNumber         = r["tax_number"]          as string ?? string.Empty,
        VehiclePlate      = r["vehicle_plate"]       as string ?? string.Empty,
        DriverName        = r["driver_name"]         as string ?? string.Empty,
        DriverNationalId  = r["driver_national_id"]  as string ?? string.Empty,
        Phone             = r["phone"]               as string ?? string.Empty,
        Notes             = r["notes"]               as string ?? string.Empty,
        CompanyId         = r[CompanyColumn]         as string ?? string.Empty,
    };

    // ================================================================
    //  DESPATCH NUMBERING + TOTALS
    // ================================================================

    /// <summary>
    /// Returns the next despatch number from the numbering sequence, formatted as:
    /// {prefix(3)}{year(4)}{seq(9)}.
    /// The prefix is the company's configured despatch prefix (else "SEV"),
    /// cut or padded with 'X' to three chars.
    /// </summary>
    private static async System.Threading.Tasks.Task<string> NextDespatchNoAsync(
        System.Data.Common.DbConnection conn, System.Data.Common.DbTransaction tx, string companyId, int year)
    {
        // This default is used when the settings query returns no row, NULL or only whitespace.
        string prefix = "SEV";
        using (System.Data.Common.DbCommand pre = NewCmd(
            "SELECT despatch_prefix FROM EInvoicingSettings WHERE company_id=@cid" + TenantAnd(), conn, tx))
        {
            pre.Parameters.AddWithValue("@cid", companyId);
            // Every command here passes the caller's transaction, so the connection must already
            // be open and the number is taken within that transaction.
            string configured = (await pre.ExecuteScalarAsync())?.ToString();
            if (!string.IsNullOrWhiteSpace(configured))
                prefix = configured.Trim().ToUpperInvariant();
        }
        // The prefix is made exactly three characters long. For example, "ab" becomes "AB" and
        // then "ABX", and "abcd" becomes "ABC".
        if (prefix.Length > 3) prefix = prefix.Substring(0, 3);
        prefix = prefix.PadRight(3, 'X');

        // Check that a sequence row exists for (company_id, document_type, year)
        using (System.Data.Common.DbCommand chk = NewCmd(
            "SELECT 1 FROM DocumentNumberSequence WHERE company_id=@cid AND document_type='eirsaliye' AND year=@yr" + TenantAnd(), conn, tx))
        {
            chk.Parameters.AddWithValue("@cid", companyId); chk.Parameters.AddWithValue("@yr", year);
            // SELECT 1 returns null when no row matches, so a null scalar means no sequence row
            // exists yet for this company, type and year.
            bool exists = await chk.ExecuteScalarAsync() != null;

            if (exists)
            {
                // Atomic increment of the last sequence
                using (System.Data.Common.DbCommand upd = NewCmd(
                    "UPDATE DocumentNumberSequence SET last_sequence=last_sequence+1 WHERE company_id=@cid AND document_type='eirsaliye' AND year=@yr" + TenantAnd(), conn, tx))
                {
                    // The counter is incremented first and read back afterwards, so the value
                    // returned is the one just claimed.
                    upd.Parameters.AddWithValue("@cid", companyId); upd.Parameters.AddWithValue("@yr", year);
                    await upd.ExecuteNonQueryAsync();
                }

                // Read the newly incremented value
                using (System.Data.Common.DbCommand sel = NewCmd(
                    "SELECT last_sequence FROM DocumentNumberSequence WHERE company_id=@cid AND document_type='eirsaliye' AND year=@yr" + TenantAnd(), conn, tx))
                {
                    sel.Parameters.AddWithValue("@cid", companyId); sel.Parameters.AddWithValue("@yr", year);
                    // The year is padded to four digits and the sequence to nine. With prefix
                    // "ABX", year 987 and seq 42, the result is "ABX0987000000042", which is 16
                    // characters.
                    int seq = System.Convert.ToInt32(await sel.ExecuteScalarAsync());
                    return $"{prefix}{year:D4}{seq.ToString().PadLeft(9, '0')}";
                }
            }
            else
            {
                // No sequence row yet — seed from the highest existing despatch number for this year,
                // then upsert the sequence row with seed + 1.
                int seed = 0;
                // When there is no counter row, the starting point comes from the highest despatch
                // number already saved for this year, so numbers in use are not issued again.
                using (System.Data.Common.DbCommand maxCmd = NewCmd(
                    "SELECT MAX(despatch_no) FROM DespatchNotes WHERE despatch_no LIKE @pat AND " + TenantWhere(), conn, tx))
                {
                    // Three underscores match any three-character prefix, followed by the
                    // four-digit year and anything after it.
                    maxCmd.Parameters.AddWithValue("@pat", $"___{year:D4}%");
                    string maxNo = (await maxCmd.ExecuteScalarAsync())?.ToString();
                    // The first seven characters are the prefix and the year, so a value of seven
                    // characters or fewer holds no sequence digits and the seed stays 0.
                    if (!string.IsNullOrEmpty(maxNo) && maxNo.Length > 7)
                    {
                        // For example, "ABX0987000000042" gives the tail "000000042", which trims
                        // to "42", so the seed is 42. An all-zero tail trims to empty, and a tail
                        // that fails to parse sets the seed to 0.
                        string tail = maxNo.Substring(7).TrimStart('0');
                        if (tail.Length > 0) int.TryParse(tail, out seed);
                    }
                }

                // Upsert sequence row with next value
                string seqUpsert = IsMySQL
                    ? "ON DUPLICATE KEY UPDATE last_sequence = last_sequence + 1"
                    : $"ON CONFLICT ({TenantInsert().Columns}company_id, document_type, year) DO UPDATE SET last_sequence = last_sequence + 1";

                // Inserts the counter row with seed + 1. If a row with the same key appears first,
                // the conflict branch adds 1 to its stored value instead of using the seed.
                using (System.Data.Common.DbCommand ins = NewCmd(
                    $"INSERT INTO DocumentNumberSequence ({TenantInsert().Columns}company_id, document_type, year, last_sequence) VALUES ({TenantInsert().Values}@cid, 'eirsaliye', @yr, @seq) {seqUpsert}",
                    conn, tx))
                {
                    ins.Parameters.AddWithValue("@cid", companyId); ins.Parameters.AddWithValue("@yr", year);
                    // With seed 42, the row is created with last_sequence 43, and 43 is the number
                    // issued.
                    ins.Parameters.AddWithValue("@seq", seed + 1);
                    await ins.ExecuteNonQueryAsync();
                }

                // The value is read back rather than taken from seed + 1, because the conflict
                // branch may have stored a different value.
                using (System.Data.Common.DbCommand sel = NewCmd(
                    "SELECT last_sequence FROM DocumentNumberSequence WHERE company_id=@cid AND document_type='eirsaliye' AND year=@yr" + TenantAnd(), conn, tx))
                {
                    sel.Parameters.AddWithValue("@cid", companyId); sel.Parameters.AddWithValue("@yr", year);
                    int seq = System.Convert.ToInt32(await sel.ExecuteScalarAsync());
                    return $"{prefix}{year:D4}{seq.ToString().PadLeft(9, '0')}";
                }
            }
        }
    }

    /// <summary>Recomputes all line and header totals from the lines list.</summary>
    private static void RecomputeDespatchTotals(EvtaVex.Shared.Model.DespatchNoteMaster m)
    {
        // Line totals are rewritten on each line, and the header totals are rebuilt from scratch
        // on every call, so calling it again on the same lines gives the same result.
        double subtotal = 0, discountTotal = 0, vatTotal = 0, grandTotal = 0;
        double totalNetW = 0, totalGrossW = 0, totalCbm = 0;
        int totalPkgQty = 0;

        foreach (EvtaVex.Shared.Model.DespatchNoteLine l in m.Lines)
        {
            // For example, a quantity of 10 at a unit price of 5 gives a raw amount of 50.
            double raw = l.Quantity * l.UnitPrice;

            // A positive rate replaces LineDiscount. At 10 percent, 50 gives 5.00. With a rate of
            // 0 or less, any LineDiscount already on the line is kept and used as a fixed amount.
            if (l.DiscountRate > 0)
                l.LineDiscount = System.Math.Round(raw * l.DiscountRate / 100, 2);

            double afterDiscount = raw - l.LineDiscount;
            double lineSubtotal, lineVat;
            // The inclusive branch runs only when the rate is positive. A 0 rate falls to the else
            // branch and gives 0 VAT either way.
            if (m.PriceIncludesVat && l.VatRate > 0)
            {
                double gross = afterDiscount;
                // The VAT is taken back out of the discounted price. For 45 at 20 percent, the
                // subtotal is 45 / 1.2 = 37.50 and the VAT is 7.50, so the line total is still 45.
                lineSubtotal = System.Math.Round(gross / (1 + l.VatRate / 100), 2);
                lineVat      = System.Math.Round(gross - lineSubtotal, 2);
            }
            else
            {
                // VAT is added on top. For 45 at 20 percent, the subtotal is 45.00, the VAT is
                // 9.00 and the line total is 54.00.
                lineSubtotal = System.Math.Round(afterDiscount, 2);
                lineVat      = System.Math.Round(afterDiscount * l.VatRate / 100, 2);
            }

            l.LineVat      = lineVat;
            l.LineSubtotal = lineSubtotal;
            // The line total is the sum of the two rounded parts, so it always equals subtotal
            // plus VAT as stored.
            l.LineTotal    = System.Math.Round(lineSubtotal + lineVat, 2);

            subtotal      += lineSubtotal;
            discountTotal += l.LineDiscount;
            vatTotal      += lineVat;
            grandTotal    += l.LineTotal;
            // Weights and volume on the line are per unit and are multiplied by quantity. PkgQty
            // is added as it stands.
            totalNetW     += l.NetWeight   * l.Quantity;
            totalGrossW   += l.GrossWeight * l.Quantity;
            totalCbm      += l.Cbm         * l.Quantity;
            totalPkgQty   += l.PkgQty;
        }

        // The header sums are built from values already rounded per line and then rounded again to
        // two places, so the header matches the sum of the shown line figures.
        m.Subtotal         = System.Math.Round(subtotal,      2);
        m.DiscountTotal    = System.Math.Round(discountTotal, 2);
        m.VatTotal         = System.Math.Round(vatTotal,      2);
        m.GrandTotal       = System.Math.Round(grandTotal,    2);
        // The weight, volume and package totals are stored without rounding.
        m.TotalNetWeight   = totalNetW;
        m.TotalGrossWeight = totalGrossW;
        m.TotalCbm         = totalCbm;
        m.TotalPkgQty      = totalPkgQty;
    }

}
