/*
 * Reads and updates one company's order lines. The two list queries return either all lines or
 * only the lines whose shipped quantity is below the ordered quantity, and each has a count query
 * with the same filters, so a caller can page rows and show a total. Each query starts from a
 * SELECT joined to customers, stock cards and branches, then adds one AND clause and one parameter
 * for each non-empty filter, and every table gets the TenantAnd clause. The write methods change
 * package amounts and shipped quantities, and statements that must change together share one
 * transaction on one connection. A helper hands out shared document numbers inside a caller's
 * transaction, and soft-deleting a shipment reverses the shipped quantities it had added.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using MySqlConnector;
using System.Data.Common;
using EvtaVex.Shared.Model;
using System.Threading.Tasks;
using Alsanex.Storage.MySql;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// Builds the full order-line query, including customer address and product detail columns,
        /// adds a condition for each non-empty filter, sorts by order number then line, and maps
        /// each row with MapOrderLine. Text filters are substring matches, so "12" finds order
        /// numbers such as A120 and B312. Customer, product and user names go through Normalize and
        /// are compared with the *_norm columns, while codes and branch are compared as typed.
        /// </summary>
        public static async Task<List<CustomerOrder>> GetCustomersAsync(string companyId, int pageNumber, int	pageSize, string orderNo,
            string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced)
        {
            try
            {
                var result = new List<CustomerOrder>();

                // Every join is a LEFT JOIN limited to the same company, and the customer and
                // stock card joins are also limited to rows that are not soft-deleted. An order
                // line whose customer, product or branch is missing still appears, with empty
                // strings, or 0 for the conversion rate, in those columns. UserJoin is always
                // appended here, unlike the count query.
                string query = $@"
                    SELECT ol.order_no, ol.order_line, ol.customer_code, ol.product_code,
                           ol.quantity, ol.quantity2, ol.unit1, ol.unit2, ol.pkg_per_unit,
                           ol.branch_code, ol.shipped_qty, ol.loaded_qty,
                           ol.is_produced, ol.po_no, ol.unit_price, ol.description, ol.pkg_qty,
                           ol.company_id, ol.created_by_user_id, ol.price_currency,
                           COALESCE(c.customer_name,'') AS cari_isim,
                           COALESCE(c.city,'')          AS customer_city,
                           COALESCE(c.district,'')      AS customer_district,
                           COALESCE(c.address,'')       AS customer_address,
                           COALESCE(c.country,'')       AS customer_country,
                           COALESCE(sc.product_name,'') AS stok_adi,
                           COALESCE(sc.model,'')        AS product_model,
                           COALESCE(sc.image_path,'')   AS product_image_path,
                           COALESCE(sc.guide_path,'')   AS product_guide_path,
                           COALESCE(sc.type,'')         AS product_type,
                           COALESCE(sc.hs_code,'')      AS product_hs_code,
                           COALESCE(sc.conversion_rate,0) AS sc_conversion_rate,
                           COALESCE(b.branch_name,'')   AS sube_adi,
                           {UserNameExpr} AS kullanici_adi
                    FROM OrderLines ol
                    LEFT JOIN Customers c      ON c.customer_code=ol.customer_code AND c.company_id=ol.company_id AND c.is_deleted=0{TenantAnd("c.")}
                    LEFT JOIN StockCards sc    ON sc.product_code=ol.product_code  AND sc.company_id=ol.company_id AND sc.is_deleted=0{TenantAnd("sc.")}
                    LEFT JOIN CompanyBranches b ON b.branch_code=ol.branch_code    AND b.company_id=ol.company_id{TenantAnd("b.")}{UserJoin}
                    WHERE ol.is_deleted=0 AND ol.company_id=@cid{TenantAnd("ol.")}";

                // The company id is always bound. Each optional filter below adds its SQL fragment
                // and its parameter together, so the two stay in step.
                var prms = new ParamList { { "@cid", companyId } };

                if (!string.IsNullOrEmpty(orderNo)) {
                    query += " AND ol.order_no LIKE @orderNo";
                    prms.Add("@orderNo", "%" + orderNo + "%");
                }
                // The order line is an exact match, not a LIKE, and it is bound as the string it
                // was given.
                if (!string.IsNullOrEmpty(orderLine)) {
                    query += " AND ol.order_line = @orderLine";
                    prms.Add("@orderLine", orderLine);
                }
                if (!string.IsNullOrEmpty(customerName)) {
                    query += " AND c.customer_name_norm LIKE @customerName";
                    prms.Add("@customerName", "%" + Normalize(customerName) + "%");
                }
                if (!string.IsNullOrEmpty(productCode)) {
                    query += " AND ol.product_code LIKE @productCode";
                    prms.Add("@productCode", "%" + productCode + "%");
                }
                if (!string.IsNullOrEmpty(productName)) {
                    query += " AND sc.product_name_norm LIKE @productName";
                    prms.Add("@productName", "%" + Normalize(productName) + "%");
                }
                // UserNameFilter is a prebuilt clause that reads @userName, and the user name is
                // normalized in the same way as the other name filters.
                if (!string.IsNullOrEmpty(userName)) {
                    query += UserNameFilter;
                    prms.Add("@userName", "%" + Normalize(userName) + "%");
                }
                if (!string.IsNullOrEmpty(branch)) {
                    query += " AND (b.branch_name LIKE @branch OR ol.branch_code LIKE @branch)";
                    prms.Add("@branch", "%" + branch + "%");
                }
                // "Uretildi" selects produced lines (is_produced = 1). Any other non-empty value,
                // compared case-sensitively, selects unproduced lines, and null or empty adds no
                // production filter.
                if (!string.IsNullOrEmpty(isProduced)) {
                    query += isProduced == "Uretildi" ? " AND ol.is_produced = 1" : " AND ol.is_produced = 0";
                }
                query += " ORDER BY ol.order_no, ol.order_line";

                // Paging is 1-based and applies only when both numbers are positive. Page 3 with
                // size 20 gives LIMIT 20 OFFSET 40, while page 0 or size 0 returns every matching
                // row.
                if (pageNumber > 0 && pageSize > 0) {
                    query += $" LIMIT {pageSize} OFFSET {(pageNumber - 1) * pageSize}";
                }

                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(query, connection);
                DbExtensions.Apply(prms, command);

                // Rows are mapped as they are read, and no matching rows gives an empty list, not
                // null.
                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync()) {
                    result.Add(MapOrderLine(reader));
                }
                return result;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception whose message is the original message prefixed
                // with "Error executing query: ", not the provider's own exception type.
                throw new Exception("Error executing query: " + ex.Message);
            }
        }

        /// <summary>
        /// Works like GetCustomersAsync but lists only lines still owed, because of shipped_qty
        /// &lt; quantity. A line ordered at 100 with 60 shipped is listed, and one with 100 shipped
        /// is not. It selects fewer customer and product columns and takes no order-line, user or
        /// branch filter.
        /// </summary>
        public static async Task<List<CustomerOrder>> GetNotShippedCustomersAsync(string companyId, int pageNumber, int pageSize, string orderNo, string customerName, string productCode, string productName, string? isProduced)
        {
            try
            {
                var result = new List<CustomerOrder>();

                string query = $@"
                    SELECT ol.order_no, ol.order_line, ol.customer_code, ol.product_code,
                           ol.quantity, ol.quantity2, ol.unit1, ol.unit2, ol.pkg_per_unit,
                           ol.branch_code, ol.shipped_qty, ol.loaded_qty,
                           ol.is_produced, ol.po_no, ol.unit_price, ol.description,ol.pkg_qty,
                           ol.company_id, ol.created_by_user_id,ol.price_currency,
                           COALESCE(c.customer_name,'') AS cari_isim,
                           COALESCE(sc.product_name,'') AS stok_adi,
                           COALESCE(b.branch_name,'')   AS sube_adi,
                           {UserNameExpr} AS kullanici_adi
                    FROM OrderLines ol
                    LEFT JOIN Customers c      ON c.customer_code=ol.customer_code AND c.company_id=ol.company_id AND c.is_deleted=0{TenantAnd("c.")}
                    LEFT JOIN StockCards sc    ON sc.product_code=ol.product_code  AND sc.company_id=ol.company_id AND sc.is_deleted=0{TenantAnd("sc.")}
                    LEFT JOIN CompanyBranches b ON b.branch_code=ol.branch_code    AND b.company_id=ol.company_id{TenantAnd("b.")}{UserJoin}
                    WHERE ol.is_deleted=0 AND ol.shipped_qty < ol.quantity AND ol.company_id=@cid{TenantAnd("ol.")}";

                var prms = new ParamList { { "@cid", companyId } };

                if (!string.IsNullOrEmpty(orderNo))
                {
                    query += " AND ol.order_no LIKE @orderNo";
                    prms.Add("@orderNo", "%" + orderNo + "%");
                }
                if (!string.IsNullOrEmpty(customerName))
                {
                    query += " AND c.customer_name_norm LIKE @customerName";
                    prms.Add("@customerName", "%" + Normalize(customerName) + "%");
                }
                if (!string.IsNullOrEmpty(productCode))
                {
                    query += " AND ol.product_code LIKE @productCode";
                    prms.Add("@productCode", "%" + productCode + "%");
                }
                if (!string.IsNullOrEmpty(productName))
                {
                    query += " AND sc.product_name_norm LIKE @productName";
                    prms.Add("@productName", "%" + Normalize(productName) + "%");
                }
                if (!string.IsNullOrEmpty(isProduced))
                {
                    query += isProduced == "Uretildi" ? " AND ol.is_produced = 1" : " AND ol.is_produced = 0";
                }
                query += " ORDER BY ol.order_no, ol.order_line";

                if (pageNumber > 0 && pageSize > 0)
                {
                    query += $" LIMIT {pageSize} OFFSET {(pageNumber - 1) * pageSize}";
                }

                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(query, connection);
                DbExtensions.Apply(prms, command);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    result.Add(MapOrderLine(reader));
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing query: " + ex.Message);
            }
        }

        /// <summary>
        /// Counts the rows that GetCustomersAsync would return without paging, using the same joins
        /// and filters, so the total matches its pages. UserJoin is added only when userName is
        /// non-empty, which is the case where UserNameFilter is appended.
        /// </summary>
        public static async Task<int> GetTotalCustomersCountAsync(string companyId, string orderNo, string orderLine, string customerName, string productCode, string productName, string userName, string branch, string isProduced)
        {
            try
            {
                string query = $@"
                    SELECT COUNT(*) FROM OrderLines ol
                    LEFT JOIN Customers c      ON c.customer_code=ol.customer_code AND c.company_id=ol.company_id AND c.is_deleted=0{TenantAnd("c.")}
                    LEFT JOIN StockCards sc    ON sc.product_code=ol.product_code  AND sc.company_id=ol.company_id AND sc.is_deleted=0{TenantAnd("sc.")}
                    LEFT JOIN CompanyBranches b ON b.branch_code=ol.branch_code    AND b.company_id=ol.company_id{TenantAnd("b.")}{(string.IsNullOrEmpty(userName) ? string.Empty : UserJoin)}
                    WHERE ol.is_deleted=0 AND ol.company_id=@cid{TenantAnd("ol.")}";

                var prms = new ParamList { { "@cid", companyId } };

                if (!string.IsNullOrEmpty(orderNo)) {
                    query += " AND ol.order_no LIKE @orderNo";
                    prms.Add("@orderNo", "%" + orderNo + "%");
                }
                if (!string.IsNullOrEmpty(orderLine)) {
                    query += " AND ol.order_line = @orderLine";
                    prms.Add("@orderLine", orderLine);
                }
                if (!string.IsNullOrEmpty(customerName)) {
                    query += " AND c.customer_name_norm LIKE @customerName";
                    prms.Add("@customerName", "%" + Normalize(customerName) + "%");
                }
                if (!string.IsNullOrEmpty(productCode)) {
                    query += " AND ol.product_code LIKE @productCode";
                    prms.Add("@productCode", "%" + productCode + "%");
                }
                if (!string.IsNullOrEmpty(productName)) {
                    query += " AND sc.product_name_norm LIKE @productName";
                    prms.Add("@productName", "%" + Normalize(productName) + "%");
                }
                if (!string.IsNullOrEmpty(userName)) {
                    query += UserNameFilter;
                    prms.Add("@userName", "%" + Normalize(userName) + "%");
                }
                if (!string.IsNullOrEmpty(branch)) {
                    query += " AND (b.branch_name LIKE @branch OR ol.branch_code LIKE @branch)";
                    prms.Add("@branch", "%" + branch + "%");
                }
                if (!string.IsNullOrEmpty(isProduced)) {
                    query += isProduced == "Uretildi" ? " AND ol.is_produced=1" : " AND ol.is_produced=0";
                }

                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(query, connection);
                DbExtensions.Apply(prms, command);
                // COUNT(*) always yields one row, so the scalar is a number that is converted to
                // int.
                return Convert.ToInt32(await command.ExecuteScalarAsync());
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing query: " + ex.Message);
            }
        }

        /// <summary>
        /// Total for GetNotShippedCustomersAsync, with the same shipped_qty &lt; quantity condition
        /// and filters. It has no branch join because it uses no branch column or filter.
        /// </summary>
        public static async Task<int> GetTotalCustomersNotShippedCountAsync(string companyId, string orderNo, string customerName, string productCode, string productName, string? isProduced)
        {
            try
            {
                string query = $@"
                    SELECT COUNT(*) FROM OrderLines ol
                    LEFT JOIN Customers c   ON c.customer_code=ol.customer_code AND c.company_id=ol.company_id AND c.is_deleted=0{TenantAnd("c.")}
                    LEFT JOIN StockCards sc ON sc.product_code=ol.product_code  AND sc.company_id=ol.company_id AND sc.is_deleted=0{TenantAnd("sc.")}
                    WHERE ol.is_deleted=0 AND ol.shipped_qty < ol.quantity AND ol.company_id=@cid{TenantAnd("ol.")}";

                var prms = new ParamList { { "@cid", companyId } };

                if (!string.IsNullOrEmpty(orderNo))
                {
                    query += " AND ol.order_no LIKE @orderNo";
                    prms.Add("@orderNo", "%" + orderNo + "%");
                }
                if (!string.IsNullOrEmpty(customerName))
                {
                    query += " AND c.customer_name_norm LIKE @customerName";
                    prms.Add("@customerName", "%" + Normalize(customerName) + "%");
                }
                if (!string.IsNullOrEmpty(productCode))
                {
                    query += " AND ol.product_code LIKE @productCode";
                    prms.Add("@productCode", "%" + productCode + "%");
                }
                if (!string.IsNullOrEmpty(productName))
                {
                    query += " AND sc.product_name_norm LIKE @productName";
                    prms.Add("@productName", "%" + Normalize(productName) + "%");
                }
                if (!string.IsNullOrEmpty(isProduced))
                {
                    query += isProduced == "Uretildi" ? " AND ol.is_produced=1" : " AND ol.is_produced=0";
                }

                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(query, connection);
                DbExtensions.Apply(prms, command);
                return Convert.ToInt32(await command.ExecuteScalarAsync());
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing query: " + ex.Message);
            }
        }

        /// <summary>
        /// Kullanıcının görünen adını, e-postasını ve şirketini TenantUsers tablosuna
        /// ekler ya da günceller. Yalnızca MariaDB'de çalışır.
        /// </summary>
        public static async Task<bool> UpsertTenantUserAsync(string userId, string displayName, string email, string companyId)
        {
            // Returns false without opening a connection when the database is not MySQL, the user
            // id is null or empty, or there is no current tenant.
            if (!IsMySQL || string.IsNullOrEmpty(userId) || CurrentTenant is null) return false;
            try
            {
                using var connection = CreateConnection();
                await connection.OpenAsync();
                // When a row with the same unique key exists, every descriptive column and
                // updated_at are overwritten, so repeated calls for one user keep a single row.
                using var command = NewCmd(@"
                    INSERT INTO TenantUsers (tenant_id, user_id, display_name, display_name_norm, email, company_id, updated_at)
                    VALUES (@__tenant, @uid, @dn, @dnn, @em, @cid, {NOW})
                    ON DUPLICATE KEY UPDATE
                        display_name      = VALUES(display_name),
                        display_name_norm = VALUES(display_name_norm),
                        email             = VALUES(email),
                        company_id        = VALUES(company_id),
                        updated_at        = VALUES(updated_at)", connection);
                DbExtensions.AddWithValue(command.Parameters, "@uid", userId);
                // A null display name or email is stored as an empty string. The normalized name
                // is computed from the raw argument and stored in display_name_norm.
                DbExtensions.AddWithValue(command.Parameters, "@dn",  displayName ?? string.Empty);
                DbExtensions.AddWithValue(command.Parameters, "@dnn", Normalize(displayName));
                DbExtensions.AddWithValue(command.Parameters, "@em",  email ?? string.Empty);
                DbExtensions.AddWithValue(command.Parameters, "@cid", companyId ?? string.Empty);
                return await command.ExecuteNonQueryAsync() > 0;
            }
            catch (Exception ex) { return FailWrite(ex, "UpsertTenantUserAsync"); }
        }

        /// <summary>
        /// Sets pkg_per_unit on one order line and on its unloaded shipment lines, using the
        /// caller's connection and optional transaction. It returns the rows changed in both tables
        /// added together, so one order line plus two unloaded shipment lines gives 3. It never
        /// commits or rolls back, so the transaction belongs to the caller.
        /// </summary>
        private static async Task<int> UpdatePackageAmountCoreAsync(DbConnection connection, DbTransaction? tx, string orderNo, int orderLine, int pkgPerUnit)
        {
            int affected = 0;
            string queryOl = "UPDATE OrderLines SET pkg_per_unit=@pkgPerUnit" +
                             " WHERE order_no=@orderNo AND order_line=@orderLine" +
                             TenantAnd("");
            using (var commandOl = NewCmd(queryOl, connection, tx))
            {
                AddParam(commandOl, "@pkgPerUnit", pkgPerUnit);
                AddParam(commandOl, "@orderNo",    orderNo);
                AddParam(commandOl, "@orderLine",  orderLine);
                affected += await commandOl.ExecuteNonQueryAsync();
            }
            // Henüz yüklenmemiş (loaded_qty = 0) çeki satırları da senkronize edilir;
            // total_pkg_qty = pkg_per_unit * OrderLines.pkg_qty.
            string queryCe = "UPDATE ShipmentOrderLines SET pkg_per_unit=@pkgPerUnit," +
                             " total_pkg_qty=CAST(@pkgPerUnit*(SELECT COALESCE(pkg_qty,0)" +
                             $" FROM OrderLines WHERE order_no=@orderNo AND order_line=@orderLine{TenantAnd("")})" +
                             $" AS {SqlIntType})" +
                             " WHERE loaded_qty=0 AND order_no=@orderNo AND order_line=@orderLine" +
                             TenantAnd("");
            using (var commandCe = NewCmd(queryCe, connection, tx))
            {
                AddParam(commandCe, "@pkgPerUnit", pkgPerUnit);
                AddParam(commandCe, "@orderNo",    orderNo);
                AddParam(commandCe, "@orderLine",  orderLine);
                affected += await commandCe.ExecuteNonQueryAsync();
            }
            return affected;
        }

        /// <summary>
        /// Runs UpdatePackageAmountCoreAsync for each order in one transaction, using
        /// SiparisNumarasi, SiparisSira and UrunPaketAdedi. A null or empty list returns 0 without
        /// opening a connection. Any failure rolls back the whole batch and returns -1 after
        /// FailWrite, so -1 marks failure while 0 means nothing matched.
        /// </summary>
        public static async Task<int> UpdateAllPackageAmountsAsync(List<CustomerOrder> orders)
        {
            try
            {
                if (orders == null || orders.Count == 0) return 0;

                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var tx = await connection.BeginTransactionAsync();
                // A failing rollback is swallowed, so the exception that is rethrown, and reported
                // by the outer catch, is the one that caused the failure.
                try
                {
                    int affected = 0;
                    foreach (var o in orders)
                        affected += await UpdatePackageAmountCoreAsync(connection, tx, o.SiparisNumarasi, o.SiparisSira, o.UrunPaketAdedi);
                    await tx.CommitAsync();
                    return affected;
                }
                catch { try { await tx.RollbackAsync(); } catch { } throw; }
            }
            catch (Exception ex) { FailWrite(ex, "UpdateAllPackageAmountsAsync"); return -1; }
        }

        /// <summary>
        /// Both statements for one line run in one transaction, and true means at least one order
        /// or shipment line changed. A failure rolls back and returns the result of FailWrite.
        /// </summary>
        public static async Task<bool> UpdatePackageAmountAsync(string orderNo, int orderLine, int pkgPerUnit)
        {
            try
            {
                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var tx = await connection.BeginTransactionAsync();
                try
                {
                    int affected = await UpdatePackageAmountCoreAsync(connection, tx, orderNo, orderLine, pkgPerUnit);
                    await tx.CommitAsync();
                    return affected > 0;
                }
                catch { try { await tx.RollbackAsync(); } catch { } throw; }
            }
            catch (Exception ex) { return FailWrite(ex, "UpdatePackageAmountAsync"); }
        }

        /// <summary>
        /// With shipped_qty 50 and shipmentQty 20 the line is left at 30. The method returns true
        /// when at least one order line matched, and returns the result of FailWrite on failure.
        /// </summary>
        public static async Task<bool> UpdatePackageDeliveryAmountAsync(string orderNo, int? orderLine, double shipmentQty)
        {
            try
            {
                // Subtracts the given quantity from shipped_qty, on its own connection, to take back
                // the quantity of a shipment line. DeleteCekiListAsync does the same inside its
                // transaction. There is no floor, so the result can go below zero.
                string query = "UPDATE OrderLines SET shipped_qty = shipped_qty - @qty" +
                               " WHERE order_no=@orderNo AND order_line=@orderLine" +
                               TenantAnd("");
                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd(query, connection);
                DbExtensions.AddWithValue(command.Parameters, "@orderNo", orderNo);
                DbExtensions.AddWithValue(command.Parameters, "@orderLine", orderLine);
                DbExtensions.AddWithValue(command.Parameters, "@qty", shipmentQty);
                return await command.ExecuteNonQueryAsync() > 0;
            }
            catch (Exception ex) { return FailWrite(ex, "UpdatePackageDeliveryAmountAsync"); }
        }

        /// <summary>
        /// Returns the ordered quantity of one order line. The result is 0 when the line does not
        /// exist, because the scalar is then null, and IFNULL covers a NULL quantity. A failed
        /// query returns -1 after GuardRead, which lets callers tell an error from a real zero.
        /// </summary>
        public static async Task<double> GetSiparisMiktarAsync(string orderNo, int orderLine)
        {
            try
            {
                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd("SELECT IFNULL(quantity,0) FROM OrderLines" +
                                  " WHERE order_no=@orderNo AND order_line=@orderLine" +
                                  TenantAnd(""), connection);
                DbExtensions.AddWithValue(command.Parameters, "@orderNo", orderNo);
                DbExtensions.AddWithValue(command.Parameters, "@orderLine", orderLine);
                object? value = await command.ExecuteScalarAsync();
                return value != null ? Convert.ToDouble(value) : 0.0;
            }
            catch (Exception ex) { GuardRead(ex, "GetSiparisMiktarAsync"); return -1; }
        }

        /// <summary>
        /// Sums shipment_qty over the non-deleted shipment lines of one order line, so lines of 30
        /// and 45 give 75. The aggregate returns a row even when nothing matches, so the result is
        /// then 0, and -1 follows GuardRead on failure. The value comes from the shipment lines,
        /// not from OrderLines.shipped_qty.
        /// </summary>
        public static async Task<double> GetSevkMiktarAsync(string orderNo, int orderLine)
        {
            try
            {
                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var command = NewCmd("SELECT IFNULL(SUM(shipment_qty),0) FROM ShipmentOrderLines" +
                                  " WHERE order_no=@orderNo AND order_line=@orderLine AND is_deleted=0" +
                                  TenantAnd(""), connection);
                DbExtensions.AddWithValue(command.Parameters, "@orderNo", orderNo);
                DbExtensions.AddWithValue(command.Parameters, "@orderLine", orderLine);
                object? value = await command.ExecuteScalarAsync();
                return value != null ? Convert.ToDouble(value) : 0.0;
            }
            catch (Exception ex) { GuardRead(ex, "GetSevkMiktarAsync"); return -1; }
        }

        /// <summary>Şirketten bağımsız (company_id='', year=0) ortak belge numarası üretir.
        /// Sayaç henüz yoksa, verilen tablonun sütunundaki en büyük numaradan başlatılır.</summary>
        private static async Task<string> NextGlobalDocNoAsync(DbConnection conn, DbTransaction tx, string docType, string prefix, string table, string column)
        {
            // The shared counter row is the one with empty company_id and year 0. Whether it
            // exists decides between incrementing it and seeding it.
            bool exists;
            using (var chk = NewCmd("SELECT 1 FROM DocumentNumberSequence WHERE company_id='' AND document_type=@dt AND year=0" + TenantAnd(""), conn, tx))
            {
                DbExtensions.AddWithValue(chk.Parameters, "@dt", docType);
                exists = await chk.ExecuteScalarAsync() is not null;
            }

            if (exists)
            {
                // The counter is incremented and then read back in the same transaction, so the
                // number returned is the one stored. With prefix "P", 42 becomes "P000000042".
                // PadLeft only pads, so values longer than nine digits are not cut.
                using (var u = NewCmd("UPDATE DocumentNumberSequence SET last_sequence=last_sequence+1 WHERE company_id='' AND document_type=@dt AND year=0" + TenantAnd(""), conn, tx)) { DbExtensions.AddWithValue(u.Parameters, "@dt", docType); await u.ExecuteNonQueryAsync(); }
                using var sel = NewCmd("SELECT last_sequence FROM DocumentNumberSequence WHERE company_id='' AND document_type=@dt AND year=0" + TenantAnd(""), conn, tx);
                DbExtensions.AddWithValue(sel.Parameters, "@dt", docType);
                int next = Convert.ToInt32(await sel.ExecuteScalarAsync());
                return prefix + next.ToString().PadLeft(9, '0');
            }

            // Seeding strips the prefix and leading zeros from the largest value in the column and
            // parses the rest. With prefix "P" and a maximum of "P000000120", the seed is 120 and
            // the first number issued is P000000121. An empty table, a value no longer than the
            // prefix, all zeros or unparsable digits leave the seed at 0, which gives 1.
            // TenantWhere is used because this clause starts the WHERE.
            int seed = 0;
            using (var max = NewCmd($"SELECT MAX({column}) FROM {table} WHERE {TenantWhere("")}", conn, tx))
            {
                string? last = (await max.ExecuteScalarAsync())?.ToString();
                if (!string.IsNullOrEmpty(last) && last.Length > prefix.Length)
                {
                    string digits = last.Substring(prefix.Length).TrimStart('0');
                    if (digits.Length > 0) int.TryParse(digits, out seed);
                }
            }

            // If a row with the same key already exists at insert time, the upsert increments it
            // instead of failing. MySQL uses ON DUPLICATE KEY, and the other branch uses ON
            // CONFLICT on the tenant columns plus company_id, document_type and year.
            string upsert = IsMySQL
                ? "ON DUPLICATE KEY UPDATE last_sequence = last_sequence + 1"
                : "ON CONFLICT (" + TenantInsert().Columns + "company_id, document_type, year) DO UPDATE SET last_sequence = last_sequence + 1";
            using (var bs = NewCmd("INSERT INTO DocumentNumberSequence (" + TenantInsert().Columns + "company_id, document_type, year, last_sequence) VALUES (" + TenantInsert().Values + "'', @dt, 0, @seq) " + upsert, conn, tx))
            {
                DbExtensions.AddWithValue(bs.Parameters, "@dt", docType);
                DbExtensions.AddWithValue(bs.Parameters, "@seq", seed + 1);
                await bs.ExecuteNonQueryAsync();
            }

            // The value is read back instead of assumed to be seed + 1, because the conflict path
            // can leave a different number.
            using var sel0 = NewCmd("SELECT last_sequence FROM DocumentNumberSequence WHERE company_id='' AND document_type=@dt AND year=0" + TenantAnd(""), conn, tx);
            DbExtensions.AddWithValue(sel0.Parameters, "@dt", docType);
            int first = Convert.ToInt32(await sel0.ExecuteScalarAsync());
            return prefix + first.ToString().PadLeft(9, '0');
        }
        
        /// <summary>
        /// Soft-deletes a shipment's header, lines and barcodes, then subtracts each shipment
        /// line's SevkEmriMiktar from its order line's shipped_qty. The lines are read with
        /// GetShipmentDetails before the transaction opens. It returns true after the commit, and
        /// any failure rolls back and returns the result of FailWrite.
        /// </summary>
        public static async Task<bool> DeleteCekiListAsync(string shipmentNo, string userId = "", string companyId = "")
        {
            try
            {
                // Shipped quantities are reversed one line at a time inside the soft-delete
                // transaction, so they are rolled back together with the deletes if any step fails.
                var lines = await GetShipmentDetails(shipmentNo);

                using var connection = CreateConnection();
                await connection.OpenAsync();
                using var tx = connection.BeginTransaction();
                try
                {
                    // When companyId is empty, both the company condition and its parameter are
                    // left out, so the statements match on shipment number and the tenant clause
                    // only.
                    string cidClause = string.IsNullOrEmpty(companyId) ? "" : " AND company_id=@cid";
                    foreach (var sql in new[] {
                    "UPDATE ShipmentOrders SET is_deleted=1, deleted_by_user_id=@uid, deleted_at={NOW} WHERE shipment_no=@no" + cidClause + TenantAnd(""),
                    "UPDATE ShipmentOrderLines SET is_deleted=1, deleted_by_user_id=@uid, deleted_at={NOW} WHERE shipment_no=@no" + cidClause + TenantAnd(""),
                    "UPDATE Barcodes SET is_deleted=1, deleted_by_user_id=@uid, deleted_at={NOW} WHERE shipment_no=@no" + cidClause + TenantAnd("")})
                    {
                        // Each statement gets a new command bound to the same transaction, and the
                        // soft-deletes run in the order header, lines, barcodes.
                        using var command = NewCmd(sql, connection, tx);
                        DbExtensions.AddWithValue(command.Parameters, "@no", shipmentNo);
                        DbExtensions.AddWithValue(command.Parameters, "@uid", userId);
                        if (!string.IsNullOrEmpty(companyId)) DbExtensions.AddWithValue(command.Parameters, "@cid", companyId);
                        await command.ExecuteNonQueryAsync();
                    }
                    foreach (var d in lines)
                    {
                        using var rev = NewCmd("UPDATE OrderLines SET shipped_qty = shipped_qty - @qty" +
                                               " WHERE order_no=@orderNo AND order_line=@orderLine" +
                                               TenantAnd(""), connection, tx);
                        DbExtensions.AddWithValue(rev.Parameters, "@orderNo", d.SiparisNumarasi);
                        DbExtensions.AddWithValue(rev.Parameters, "@orderLine", d.SiparisSira);
                        DbExtensions.AddWithValue(rev.Parameters, "@qty", d.SevkEmriMiktar);
                        // With shipped_qty 80 and a line of 30, the order line is left at 50. A
                        // reversal that matches no order line throws, which also undoes the
                        // soft-deletes and the earlier reversals.
                        if (await rev.ExecuteNonQueryAsync() == 0)
                            throw new InvalidOperationException("Order line not found for shipped quantity reversal.");
                    }
                    await tx.CommitAsync();
                    return true;
                }
                catch (Exception ex) { try { await tx.RollbackAsync(); } catch { } return FailWrite(ex, "DeleteCekiListAsync"); }
            }
            catch (Exception ex) { return FailWrite(ex, "DeleteCekiListAsync"); }
        }
    }
}
