/*
 * Stores and reads FileObjects metadata rows and the reference strings that stock cards, order
 * lines, tenant users and company settings keep to those files, along with the company's
 * AppSettings. Each method opens its own connection from CreateConnection and builds commands
 * through NewCmd. Filters get TenantAnd() appended and inserts get TenantInsert() columns, while
 * IsMySQL picks dialect-specific SQL. Read failures go to GuardRead and give an empty, null or
 * default result; write failures go to FailWrite.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// Records a stored file. A file with the same content hash keeps its existing row, which
        /// is returned instead.
        /// </summary>
        public static async Task<FileObject> UpsertFileObjectAsync(FileObject f)
        {
            // A caller may leave Id empty; the new GUID is set on the passed object itself, so the
            // caller sees it even when the insert is skipped.
            if (string.IsNullOrEmpty(f.Id)) f.Id = Guid.NewGuid().ToString();
            using DbConnection conn = CreateConnection();
            await conn.OpenAsync();
            // INSERT IGNORE (MySQL) and INSERT OR IGNORE (SQLite) skip a row that clashes with a
            // unique key instead of failing; {{NOW}} in the interpolated string puts a literal
            // {NOW} token into the SQL text.
            using (DbCommand ins = NewCmd(
                $"INSERT {(IsMySQL ? "IGNORE" : "OR IGNORE")} INTO FileObjects ({TenantInsert().Columns}{FileCols}, created_at) " +
                $"VALUES ({TenantInsert().Values}@id,@sha,@key,@kind,@mime,@size,@w,@h,@prov,@bucket,@cid,@uid,{{NOW}})", conn))
            {
                // FileCols must list its columns in the same order as these VALUES parameters.
                AddParam(ins, "@id", f.Id); AddParam(ins, "@sha", f.Sha256); AddParam(ins, "@key", f.StorageKey);
                AddParam(ins, "@kind", f.Kind); AddParam(ins, "@mime", f.Mime); AddParam(ins, "@size", f.SizeBytes);
                AddParam(ins, "@w", f.Width); AddParam(ins, "@h", f.Height); AddParam(ins, "@prov", f.Provider);
                AddParam(ins, "@bucket", f.Bucket); AddParam(ins, "@cid", f.CompanyId); AddParam(ins, "@uid", f.CreatedByUserId);
                await ins.ExecuteNonQueryAsync();
            }
            // Reading back by hash returns the row that is actually stored, whichever insert put
            // it there; the passed object comes back only when no row with that hash is found.
            // There is no try/catch here, so connection and SQL errors reach the caller.
            return await ReadFileObjectAsync(conn, "sha256", f.Sha256) ?? f;
        }

        public static async Task<FileObject?> GetFileObjectAsync(string id)
        {
            // Any error goes to GuardRead; if that returns, the caller gets null, the same as for
            // an unknown id.
            try
            {
                using DbConnection conn = CreateConnection();
                await conn.OpenAsync();
                return await ReadFileObjectAsync(conn, "id", id);
            }
            catch (Exception ex) { GuardRead(ex); return null; }
        }

        private static async Task<FileObject?> ReadFileObjectAsync(DbConnection conn, string keyColumn, string key)
        {
            using DbCommand cmd = NewCmd($"SELECT {FileCols} FROM FileObjects WHERE {keyColumn}=@k" + TenantAnd(), conn);
            AddParam(cmd, "@k", key);
            using DbDataReader r = await cmd.ExecuteReaderAsync();
            // Only the first matching row is read; no row gives null.
            if (!await r.ReadAsync()) return null;
            // Read by position, in FileCols order.
            return new FileObject
            {
                Id = Convert.ToString(r[0]) ?? string.Empty,
                Sha256 = Convert.ToString(r[1]) ?? string.Empty,
                StorageKey = Convert.ToString(r[2]) ?? string.Empty,
                Kind = Convert.ToString(r[3]) ?? string.Empty,
                Mime = Convert.ToString(r[4]) ?? string.Empty,
                SizeBytes = Convert.ToInt64(r[5]),
                Width = Convert.ToInt32(r[6]),
                Height = Convert.ToInt32(r[7]),
                Provider = Convert.ToString(r[8]) ?? string.Empty,
                Bucket = Convert.ToString(r[9]) ?? string.Empty,
                CompanyId = Convert.ToString(r[10]) ?? string.Empty,
                CreatedByUserId = Convert.ToString(r[11]) ?? string.Empty,
            };
        }

        /// <summary>
        /// The four setters share UpdateReferenceAsync; stock cards are matched by product code and
        /// pass no line, while order lines are matched by number and line.
        /// </summary>
        public static Task<(bool ok, string err)> UpdateStockCardImageAsync(string productCode, string companyId, string reference) =>
            UpdateReferenceAsync("UPDATE StockCards SET image_path=@ref, updated_at={NOW} WHERE product_code=@no AND company_id=@cid",
                productCode, null, companyId, reference, "Product not found.");

        public static Task<(bool ok, string err)> UpdateStockCardGuideAsync(string productCode, string companyId, string reference) =>
            UpdateReferenceAsync("UPDATE StockCards SET guide_path=@ref, updated_at={NOW} WHERE product_code=@no AND company_id=@cid",
                productCode, null, companyId, reference, "Product not found.");

        public static Task<(bool ok, string err)> UpdateShipmentLineImageAsync(string shipmentNo, int shipmentLine, string companyId, string reference) =>
            UpdateReferenceAsync("UPDATE ShipmentOrderLines SET image_path=@ref, updated_at={NOW} WHERE shipment_no=@no AND shipment_line=@line AND company_id=@cid",
                shipmentNo, shipmentLine, companyId, reference, "Shipment line not found.");

        public static Task<(bool ok, string err)> UpdateLoadingLineImageAsync(string loadingNo, int loadingLine, string companyId, string reference) =>
            UpdateReferenceAsync("UPDATE LoadingOrderLines SET image_path=@ref, updated_at={NOW} WHERE loading_no=@no AND loading_line=@line AND company_id=@cid",
                loadingNo, loadingLine, companyId, reference, "Loading line not found.");

        /// <summary>Writes a file reference on one row; (false, message) when no row matched or the write failed.</summary>
        private static async Task<(bool ok, string err)> UpdateReferenceAsync(string sql, string no, int? line, string companyId, string reference, string notFound)
        {
            try
            {
                using DbConnection conn = CreateConnection();
                await conn.OpenAsync();
                using DbCommand cmd = NewCmd(sql + TenantAnd(), conn);
                // A null reference is stored as an empty string.
                AddParam(cmd, "@ref", reference ?? string.Empty);
                AddParam(cmd, "@no", no);
                // @line is bound only when a line is given, which fits the SQL, since the
                // StockCards statements have no @line.
                if (line != null) AddParam(cmd, "@line", line.Value);
                AddParam(cmd, "@cid", companyId);
                // Zero affected rows means no row matched the number, line, company and tenant
                // filter, and this is reported with the caller's not-found message.
                return await cmd.ExecuteNonQueryAsync() > 0 ? (true, string.Empty) : (false, notFound);
            }
            catch (Exception ex)
            {
                // FailWrite decides whether the error is raised; when it returns, the caller gets
                // false with the exception's message.
                FailWrite(ex);
                return (false, ex.Message);
            }
        }

        /// <summary>The users of a company from the TenantUsers mirror (MySQL only; empty otherwise).</summary>
        public static async Task<List<TenantUser>> GetTenantUsersAsync(string companyId)
        {
            var list = new List<TenantUser>();
            // No query runs in SQLite mode.
            if (!IsMySQL) return list;
            try
            {
                using DbConnection conn = CreateConnection();
                await conn.OpenAsync();
                using DbCommand cmd = NewCmd("SELECT user_id, display_name, email, photo_ref FROM TenantUsers WHERE company_id=@cid" + TenantAnd() + " ORDER BY display_name", conn);
                AddParam(cmd, "@cid", companyId);
                using DbDataReader r = await cmd.ExecuteReaderAsync();
                while (await r.ReadAsync())
                    list.Add(new TenantUser
                    {
                        UserId = r.GetString(0),
                        DisplayName = r.GetString(1),
                        Email = r.GetString(2),
                        PhotoRef = r.GetString(3),
                    });
            }
            catch (Exception ex) { GuardRead(ex); }
            // After a read error handled by GuardRead, the users read before it are still
            // returned.
            return list;
        }

        /// <summary>The user's photo reference in the TenantUsers mirror; empty when none.</summary>
        public static Task<string> GetTenantUserPhotoAsync(string userId) =>
            ReadTextAsync("SELECT photo_ref FROM TenantUsers WHERE user_id=@k" + TenantAnd(), userId);

        /// <summary>
        /// An UPDATE that matches no user changes nothing and reports nothing, since WriteTextAsync
        /// does not check affected rows.
        /// </summary>
        public static Task UpdateTenantUserPhotoAsync(string userId, string reference) =>
            WriteTextAsync("UPDATE TenantUsers SET photo_ref=@v, updated_at={NOW} WHERE user_id=@k" + TenantAnd(), userId, reference);

        /// <summary>The company logo reference kept in AppSettings; empty when none.</summary>
        public static Task<string> GetCompanyLogoRefAsync(string companyId) =>
            ReadTextAsync("SELECT company_logo_ref FROM AppSettings WHERE company_id=@k" + TenantAnd(), companyId);

        /// <summary>Sets the company logo reference, creating the company's AppSettings row when it has none.</summary>
        public static Task UpdateCompanyLogoRefAsync(string companyId, string reference) =>
            WriteTextAsync($"INSERT INTO AppSettings ({TenantInsert().Columns}company_id, company_logo_ref) VALUES ({TenantInsert().Values}@k, @v) " +
                (IsMySQL ? "ON DUPLICATE KEY UPDATE company_logo_ref=@v" : "ON CONFLICT(company_id) DO UPDATE SET company_logo_ref=@v"),
                companyId, reference);

        private static async Task<string> ReadTextAsync(string sql, string key)
        {
            try
            {
                using DbConnection conn = CreateConnection();
                await conn.OpenAsync();
                using DbCommand cmd = NewCmd(sql, conn);
                AddParam(cmd, "@k", key);
                // No row gives a null scalar and a NULL column gives DBNull; Convert.ToString
                // turns both into an empty string.
                return Convert.ToString(await cmd.ExecuteScalarAsync()) ?? string.Empty;
            }
            catch (Exception ex) { GuardRead(ex); return string.Empty; }
        }

        private static async Task WriteTextAsync(string sql, string key, string value)
        {
            try
            {
                using DbConnection conn = CreateConnection();
                await conn.OpenAsync();
                using DbCommand cmd = NewCmd(sql, conn);
                AddParam(cmd, "@k", key);
                AddParam(cmd, "@v", value ?? string.Empty);
                await cmd.ExecuteNonQueryAsync();
            }
            catch (Exception ex) { FailWrite(ex); }
        }

        /// <summary>The company's unit, currency, VAT and language settings; defaults when it has no row.</summary>
        public static async Task<AppSettings> GetAppSettingsAsync(string companyId)
        {
            // Starts from AppSettings' own defaults, so a company without a row, or a failed read,
            // still gets these values.
            var s = new AppSettings { CompanyId = companyId };
            try
            {
                using DbConnection conn = CreateConnection();
                await conn.OpenAsync();
                using DbCommand cmd = NewCmd("SELECT * FROM AppSettings WHERE company_id=@cid" + TenantAnd(), conn);
                AddParam(cmd, "@cid", companyId);
                using DbDataReader r = await cmd.ExecuteReaderAsync();
                if (!await r.ReadAsync()) return s;
                // The "as string ??" form keeps the default when a text column is NULL; the lock
                // flags count only 1 as true.
                s.DefaultDimensionUnit = r["default_dim_unit"] as string ?? s.DefaultDimensionUnit;
                s.LockDimensionUnit = Convert.ToInt32(r["lock_dim_unit"]) == 1;
                s.DefaultCurrency = r["default_currency"] as string ?? s.DefaultCurrency;
                s.LockCurrency = Convert.ToInt32(r["lock_currency"]) == 1;
                s.DefaultWeightUnit = r["default_weight_unit"] as string ?? s.DefaultWeightUnit;
                // A NULL lock_weight_unit reads as unlocked instead of reaching Convert.ToInt32.
                s.LockWeightUnit = r["lock_weight_unit"] is not DBNull && Convert.ToInt32(r["lock_weight_unit"]) == 1;
                s.DefaultVatRate = Convert.ToDouble(r["default_vat_rate"]);
                s.DefaultPriceIncludesVat = Convert.ToInt32(r["default_price_includes_vat"]) == 1;
                // A NULL language becomes an empty string, not the default.
                s.Language = r["language"] as string ?? string.Empty;
            }
            catch (Exception ex) { GuardRead(ex); }
            // If a read fails partway, the fields set before the failure stay and the rest keep
            // their defaults.
            return s;
        }
    }
}
