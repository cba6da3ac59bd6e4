/*
 * Turns database rows into order, shipment-order, loading-order and barcode model objects, and
 * reads, saves and soft-deletes stock cards. Each mapper reads one row of an open reader by column
 * name. Columns guarded by HasColumn are optional and fall back to an empty string or zero, so one
 * mapper can serve queries that return different column sets. The stock card methods each open
 * their own connection and add whatever TenantAnd or TenantInsert returns to their SQL. On an
 * exception they call GuardRead and return an empty list or (false, message) instead of throwing.
 * DeleteProductAsync only flags a card as deleted, and SaveProductAsync's upsert brings that same
 * row back.
 */
using EvtaVex.Shared.Model;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// Builds one order line from the current row. Columns read without HasColumn (order_no,
        /// quantity, unit1, pkg_qty, po_no, unit_price and the CompanyColumn column, among others)
        /// must be in every query that feeds this mapper. PackageAmountChanged always starts false,
        /// and a null price_currency becomes "USD". ToplamPaketAdedi takes pkg_qty as the total
        /// when pkg_per_unit is null or not positive, and otherwise multiplies the two. For
        /// example, pkg_per_unit 3 and pkg_qty 4 give 12, pkg_per_unit 0 and pkg_qty 5 give 5, and
        /// a null pkg_qty gives 0.
        /// </summary>
        private static CustomerOrder MapOrderLine(DbDataReader r) => new()
        {
            SiparisNumarasi = r["order_no"] as string ?? string.Empty,
            SiparisSira = r["order_line"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("order_line")),
            CariKodu = r["customer_code"] as string ?? string.Empty,
            CariIsim = HasColumn(r, "cari_isim") ? (r["cari_isim"] as string ?? string.Empty) : string.Empty,
            Sehir = HasColumn(r, "customer_city") ? (r["customer_city"] as string ?? string.Empty) : string.Empty,
            Ilce = HasColumn(r, "customer_district") ? (r["customer_district"] as string ?? string.Empty) : string.Empty,
            Address = HasColumn(r, "customer_address") ? (r["customer_address"] as string ?? string.Empty) : string.Empty,
            Country = HasColumn(r, "customer_country") ? (r["customer_country"] as string ?? string.Empty) : string.Empty,
            StokKodu = r["product_code"] as string ?? string.Empty,
            StokAdi = HasColumn(r, "stok_adi") ? (r["stok_adi"] as string ?? string.Empty) : string.Empty,
            Model = HasColumn(r, "product_model") ? (r["product_model"] as string ?? string.Empty) : string.Empty,
            ImagePath = HasColumn(r, "product_image_path") ? (r["product_image_path"] as string ?? string.Empty) : string.Empty,
            GuidePath = HasColumn(r, "product_guide_path") ? (r["product_guide_path"] as string ?? string.Empty) : string.Empty,
            Type = HasColumn(r, "product_type") ? (r["product_type"] as string ?? string.Empty) : string.Empty,
            HSCode = HasColumn(r, "product_hs_code") ? (r["product_hs_code"] as string ?? string.Empty) : string.Empty,
            DonusumOrani = HasColumn(r, "sc_conversion_rate") ? (r["sc_conversion_rate"] is DBNull ? 0.0 : Convert.ToDouble(r["sc_conversion_rate"])) : 0.0,
            Miktar = r["quantity"] is DBNull ? 0.0 : r.GetDouble(r.GetOrdinal("quantity")),
            Miktar2 = r["quantity2"] is DBNull ? 0.0 : r.GetDouble(r.GetOrdinal("quantity2")),
            Birim = r["unit1"] as string ?? string.Empty,
            Birim2 = r["unit2"] as string ?? string.Empty,
            UrunPaketAdedi = r["pkg_per_unit"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("pkg_per_unit")),
            UrunPaketMiktar = r["pkg_qty"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("pkg_qty")),
            SubeKodu = r["branch_code"] as string ?? string.Empty,
            Sube = HasColumn(r, "sube_adi") ? (r["sube_adi"] as string ?? string.Empty) : string.Empty,
            Kullanici = HasColumn(r, "kullanici_adi") ? (r["kullanici_adi"] as string ?? string.Empty) : string.Empty,
            SevkMiktar = r["shipped_qty"] is DBNull ? 0.0 : r.GetDouble(r.GetOrdinal("shipped_qty")),
            YuklenenMiktar = r["loaded_qty"] is DBNull ? 0.0 : r.GetDouble(r.GetOrdinal("loaded_qty")),
            IsProduced = r["is_produced"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("is_produced")),
            PackageAmountChanged = false,
            PONo = r["po_no"] as string ?? string.Empty,
            UnitPrice = r["unit_price"] is DBNull ? 0m : Convert.ToDecimal(r["unit_price"]),
            PriceCurrency = r["price_currency"] as string ?? "USD",
            Description = r["description"] as string ?? string.Empty,
            CompanyId = r[CompanyColumn] as string ?? string.Empty,
            ToplamPaketAdedi = r["pkg_per_unit"] is DBNull || Convert.ToInt32(r["pkg_per_unit"]) <= 0 ? (r["pkg_qty"] is DBNull ? 0 : Convert.ToInt32(r["pkg_qty"])) : (!r.IsDBNull(r.GetOrdinal("pkg_per_unit")) && Convert.ToInt32(r["pkg_per_unit"]) > 0 ? Convert.ToInt32(r["pkg_per_unit"]) * (r["pkg_qty"] is DBNull ? 0 : Convert.ToInt32(r["pkg_qty"])) : 0)
        };

        /// <summary>
        /// Builds a shipment order header from the current row. Single quotes are stripped from
        /// customer_code. A null created_date becomes DateTime.MinValue, while a null shipment_date
        /// stays null, so callers can tell "not shipped yet" apart. The weight and CBM totals are
        /// optional and default to 0 when their column is missing or null. The quantity totals are
        /// read without a check, so the query must return them.
        /// </summary>
        private static SevkEmriMaster MapShipmentOrder(DbDataReader r) => new()
        {
            SevkEmriID = r["id"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("id")),
            SevkEmriNo = r["shipment_no"] as string ?? string.Empty,
            Tarih = r["created_date"] is DBNull ? DateTime.MinValue : r.GetDateTime(r.GetOrdinal("created_date")),
            CariKodu = (r["customer_code"] as string ?? string.Empty).Replace("'", ""),
            CariIsim = HasColumn(r, "customer_name") ? (r["customer_name"] as string ?? string.Empty) : string.Empty,
            SubeAdi = HasColumn(r, "branch_name") ? (r["branch_name"] as string ?? string.Empty) : string.Empty,
            SevkTarihi = r["shipment_date"] is DBNull ? (DateTime?)null : r.GetDateTime(r.GetOrdinal("shipment_date")),
            Aciklama = r["notes"] as string ?? string.Empty,
            ToplamSevkMiktar = r["total_shipment_qty"] is DBNull ? 0.0 : r.GetDouble(r.GetOrdinal("total_shipment_qty")),
            ToplamYuklenenMiktar = r["total_loaded_qty"] is DBNull ? 0.0 : r.GetDouble(r.GetOrdinal("total_loaded_qty")),
            ToplamNetAgirlik = HasColumn(r, "total_net_weight") ? (r["total_net_weight"] is DBNull ? 0.0 : Convert.ToDouble(r["total_net_weight"])) : 0,
            ToplamGrossAgirlik = HasColumn(r, "total_gross_weight") ? (r["total_gross_weight"] is DBNull ? 0.0 : Convert.ToDouble(r["total_gross_weight"])) : 0,
            ToplamCBM = HasColumn(r, "total_cbm") ? (r["total_cbm"] is DBNull ? 0.0 : Convert.ToDouble(r["total_cbm"])) : 0,
            CompanyId = r[CompanyColumn] as string ?? string.Empty
        };

        /// <summary>
        /// Builds a shipment order line. Order number and line, quantities, package counts and the
        /// CompanyColumn column are required. Names, total_pkg_qty, weights, CBM, image, PO number
        /// and HS code are optional and default to empty or 0. Nothing is computed here:
        /// ToplamPaketAdedi comes as it stands from total_pkg_qty, unlike the product worked out in
        /// MapOrderLine.
        /// </summary>
        private static SevkEmriDetay MapShipmentOrderLine(DbDataReader r) => new()
        {
            SevkEmriNo = r["shipment_no"] as string ?? string.Empty,
            SevkEmriSira = r["shipment_line"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("shipment_line")),
            SiparisNumarasi = r["order_no"] as string ?? string.Empty,
            SiparisSira = r["order_line"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("order_line")),
            CariKodu = r["customer_code"] as string ?? string.Empty,
            CariIsim = HasColumn(r, "customer_name") ? (r["customer_name"] as string ?? string.Empty) : string.Empty,
            SubeKodu = r["branch_code"] as string ?? string.Empty,
            Sube = HasColumn(r, "branch_name") ? (r["branch_name"] as string ?? string.Empty) : string.Empty,
            StokKodu = r["product_code"] as string ?? string.Empty,
            StokAdi = HasColumn(r, "product_name") ? (r["product_name"] as string ?? string.Empty) : string.Empty,
            SevkEmriMiktar = r["shipment_qty"] is DBNull ? 0.0 : r.GetDouble(r.GetOrdinal("shipment_qty")),
            YuklenenMiktar = r["loaded_qty"] is DBNull ? 0.0 : r.GetDouble(r.GetOrdinal("loaded_qty")),
            SevkEmriPaketMiktar = r["shipment_pkg_qty"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("shipment_pkg_qty")),
            UrunPaketAdedi = r["pkg_per_unit"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("pkg_per_unit")),
            ToplamPaketAdedi = HasColumn(r, "total_pkg_qty") ? (r["total_pkg_qty"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("total_pkg_qty"))) : 0,
            NetWeight = HasColumn(r, "net_weight") ? (r["net_weight"] is DBNull ? 0.0 : Convert.ToDouble(r["net_weight"])) : 0,
            GrossWeight = HasColumn(r, "gross_weight") ? (r["gross_weight"] is DBNull ? 0.0 : Convert.ToDouble(r["gross_weight"])) : 0,
            CBM = HasColumn(r, "cbm") ? (r["cbm"] is DBNull ? 0.0 : Convert.ToDouble(r["cbm"])) : 0,
            ImagePath = HasColumn(r, "image_path") ? (r["image_path"] as string ?? string.Empty) : string.Empty,
            PONo = HasColumn(r, "po_no") ? (r["po_no"] as string ?? string.Empty) : string.Empty,
            HSCode = HasColumn(r, "hs_code") ? (r["hs_code"] as string ?? string.Empty) : string.Empty,
            CompanyId = r[CompanyColumn] as string ?? string.Empty
        };

        /// <summary>
        /// Builds a loading order header. SubeAdi prefers branch_name_resolved, falls back to a
        /// plain branch column, and is empty when neither exists. The three totals are read without
        /// a column check, so queries feeding this mapper must select total_cbm, total_net_weight
        /// and total_gross_weight. As in MapShipmentOrder, single quotes are stripped from
        /// customer_code, and a missing created_date becomes DateTime.MinValue.
        /// </summary>
        private static YuklemeEmriMaster MapLoadingOrder(DbDataReader r) => new()
        {
            YuklemeEmriId = r["id"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("id")),
            YuklemeEmriNo = r["loading_no"] as string ?? string.Empty,
            SevkEmriNo = r["shipment_no"] as string ?? string.Empty,
            Tarih = r["created_date"] is DBNull ? DateTime.MinValue : r.GetDateTime(r.GetOrdinal("created_date")),
            CariKodu = (r["customer_code"] as string ?? string.Empty).Replace("'", ""),
            CariIsim = HasColumn(r, "customer_name") ? (r["customer_name"] as string ?? string.Empty) : string.Empty,
            SubeAdi = HasColumn(r, "branch_name_resolved") ? (r["branch_name_resolved"] as string ?? string.Empty) : (HasColumn(r, "branch") ? (r["branch"] as string ?? string.Empty) : string.Empty),
            SiparisNolar = HasColumn(r, "order_nos") ? (r["order_nos"] as string ?? string.Empty) : string.Empty,
            YuklemeTarihi = r["loading_date"] is DBNull ? (DateTime?)null : r.GetDateTime(r.GetOrdinal("loading_date")),
            ToplamCBM = r["total_cbm"] is DBNull ? 0.0 : Convert.ToDouble(r["total_cbm"]),
            ToplamNetAgirlik = r["total_net_weight"] is DBNull ? 0.0 : Convert.ToDouble(r["total_net_weight"]),
            ToplamGrossAgirlik = r["total_gross_weight"] is DBNull ? 0.0 : Convert.ToDouble(r["total_gross_weight"]),
            CompanyId = r[CompanyColumn] as string ?? string.Empty
        };

        /// <summary>
        /// Builds a loading order line. The order reference, product, shipment quantity and image
        /// columns are optional here, so a query that joins only the loading and shipment tables
        /// still maps. Loaded quantity, package counts, weights, CBM and notes are read without a
        /// check and must be present. Optional numeric columns go through Convert, which accepts
        /// whatever numeric type the provider returns.
        /// </summary>
        private static YuklemeEmriDetay MapLoadingOrderLine(DbDataReader r) => new()
        {
            YuklemeEmriNo = r["loading_no"] as string ?? string.Empty,
            YuklemeEmriSira = r["loading_line"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("loading_line")),
            SevkEmriNo = r["shipment_no"] as string ?? string.Empty,
            SevkEmriSira = r["shipment_line"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("shipment_line")),
            SiparisNumarasi = HasColumn(r, "order_no") ? (r["order_no"] as string ?? string.Empty) : string.Empty,
            SiparisSira = HasColumn(r, "order_line") ? (r["order_line"] is DBNull ? 0 : Convert.ToInt32(r["order_line"])) : 0,
            CariKodu = r["customer_code"] as string ?? string.Empty,
            CariIsim = HasColumn(r, "customer_name") ? (r["customer_name"] as string ?? string.Empty) : string.Empty,
            SubeAdi = HasColumn(r, "branch_name_resolved") ? (r["branch_name_resolved"] as string ?? string.Empty) : string.Empty,
            StokKodu = HasColumn(r, "product_code") ? (r["product_code"] as string ?? string.Empty) : string.Empty,
            StokAdi = HasColumn(r, "product_name") ? (r["product_name"] as string ?? string.Empty) : string.Empty,
            SevkEmriMiktar = HasColumn(r, "shipment_qty") ? (r["shipment_qty"] is DBNull ? 0.0 : Convert.ToDouble(r["shipment_qty"])) : 0,
            YuklenenMiktar = r["loaded_qty"] is DBNull ? 0.0 : r.GetDouble(r.GetOrdinal("loaded_qty")),
            YuklemeEmriPaketMiktar = r["loading_pkg_qty"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("loading_pkg_qty")),
            UrunPaketAdedi = r["pkg_per_unit"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("pkg_per_unit")),
            ToplamPaketAdedi = r["total_pkg_qty"] is DBNull ? 0 : r.GetInt32(r.GetOrdinal("total_pkg_qty")),
            NetWeight = r["net_weight"] is DBNull ? 0.0 : Convert.ToDouble(r["net_weight"]),
            GrossWeight = r["gross_weight"] is DBNull ? 0.0 : Convert.ToDouble(r["gross_weight"]),
            CBM = r["cbm"] is DBNull ? 0.0 : Convert.ToDouble(r["cbm"]),
            Aciklama = r["notes"] as string ?? string.Empty,
            ImagePath = HasColumn(r, "image_path") ? (r["image_path"] as string ?? string.Empty) : string.Empty,
            CompanyId = r[CompanyColumn] as string ?? string.Empty
        };

        /// <summary>
        /// Builds a barcode record. Every column is required and every numeric field goes through
        /// Convert, so integer or floating types from either provider are accepted. IsLoaded and
        /// IsScanned come out as integers, with 0 when null. Unlike the other mappers, this one
        /// sets no CompanyId.
        /// </summary>
        private static Barcode MapBarcode(DbDataReader r) => new()
        {
            BarcodeNumber = r["barcode_no"] as string ?? string.Empty,
            SevkEmriNo = r["shipment_no"] as string ?? string.Empty,
            SevkEmriSira = r["shipment_line"] is DBNull ? 0 : Convert.ToInt32(r["shipment_line"]),
            SiparisNumarasi = r["order_no"] as string ?? string.Empty,
            SiparisSira = r["order_line"] is DBNull ? 0 : Convert.ToInt32(r["order_line"]),
            StokKodu = r["product_code"] as string ?? string.Empty,
            Miktar = r["order_qty"] is DBNull ? 0.0 : Convert.ToDouble(r["order_qty"]),
            UrunPaketAdedi = r["pkg_per_unit"] is DBNull ? 0 : Convert.ToInt32(r["pkg_per_unit"]),
            UrunMiktarSirasi = r["unit_qty_seq"] is DBNull ? 0 : Convert.ToInt32(r["unit_qty_seq"]),
            PaketSirasi = r["pkg_seq"] is DBNull ? 0 : Convert.ToInt32(r["pkg_seq"]),
            IsLoaded = r["is_loaded"] is DBNull ? 0 : Convert.ToInt32(r["is_loaded"]),
            IsScanned = r["is_scanned"] is DBNull ? 0 : Convert.ToInt32(r["is_scanned"])
        };

        /// <summary>Returns true if the reader has a column with the given name.</summary>
        private static bool HasColumn(DbDataReader r, string colName)
        {
            // Does a linear, case-insensitive scan of the column names, repeated for every
            // optional field of every row. MapOrderLine makes 14 such checks, so a 40-column
            // result costs up to 560 name comparisons per row.
            for (int i = 0; i < r.FieldCount; i++)
                if (string.Equals(r.GetName(i), colName, StringComparison.OrdinalIgnoreCase))
                    return true;
            // A missing column yields false rather than an exception. This is what lets the
            // mappers fall back to defaults.
            return false;
        }

        /// <summary>
        /// Replaces six specific characters with Turkish letters, three upper and lower case pairs:
        /// Ý→İ, ý→ı, Þ→Ş, þ→ş, Ð→Ğ, ð→ğ. All other characters pass through unchanged.
        /// </summary>
        private static string FixTurkishCharacters(string input)
        {
            // Null or empty input is returned as it came in, so a null stays null rather than
            // turning into an empty string.
            if (string.IsNullOrEmpty(input)) return input;
            return input
                .Replace('Ý', 'İ').Replace('ý', 'ı')
                .Replace('Þ', 'Ş').Replace('þ', 'ş')
                .Replace('Ð', 'Ğ').Replace('ð', 'ğ');
        }

        #region StockCards CRUD

        /// <summary>
        /// Lists a company's stock cards that are not deleted, ordered by product_code. Each filter
        /// is applied only when its argument is non-empty; passing both narrows the result to cards
        /// that match both.
        /// </summary>
        public static async Task<List<StockCard>> GetProductsAsync(string companyId,
            string? stokKodu = null, string? stokAdi = null)
        {
            // Any failure goes to GuardRead and then yields an empty list, so an empty result can
            // mean either no match or an error.
            try
            {
                await using var conn = CreateConnection();
            await conn.OpenAsync();
            // The tenant fragment goes straight after is_deleted=0 and before the optional
            // filters. Each filter begins with its own AND.
            string sql = "SELECT * FROM StockCards WHERE company_id=@cid AND is_deleted=0" + TenantAnd();
            // The code is wrapped in % on both sides in its parameter, so this is a substring
            // match. For example, "12" finds both "A120" and "X12".
            if (!string.IsNullOrEmpty(stokKodu)) sql += " AND product_code LIKE @sc";
            // The name filter searches product_name_norm, the column SaveProductAsync fills with
            // Normalize(StokAdi). The search term goes through the same Normalize, so both sides
            // are compared in the same form.
            if (!string.IsNullOrEmpty(stokAdi))  sql += " AND product_name_norm LIKE @sn";
            // ORDER BY is appended after the optional filters so that it always ends the
            // statement.
            sql += " ORDER BY product_code";
            await using var cmd = NewCmd(sql, conn);
            AddParam(cmd, "@cid", companyId);
            // Each parameter is added under the same condition as its clause, so every placeholder
            // in the SQL has a matching value.
            if (!string.IsNullOrEmpty(stokKodu)) AddParam(cmd, "@sc", "%" + stokKodu + "%");
            if (!string.IsNullOrEmpty(stokAdi))  AddParam(cmd, "@sn", "%" + Normalize(stokAdi) + "%");
            var result = new List<StockCard>();
            // The reader is consumed fully before the method returns. The connection, command and
            // reader are disposed in reverse order when the method exits.
            await using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync()) result.Add(MapStockCard(r));
            return result;
            }
            catch (Exception ex) { GuardRead(ex, "GetProductsAsync"); return new List<StockCard>(); }
        }

        /// <summary>
        /// Inserts a stock card or, when its product code already exists for the company, updates
        /// it in place. Returns (true, "") on success or (false, exception message) on failure.
        /// </summary>
        public static async Task<(bool ok, string err)> SaveProductAsync(StockCard p)
        {
            // Failures are passed to GuardRead and reported through the returned message rather
            // than thrown.
            try
            {
                await using var conn = CreateConnection();
            await conn.OpenAsync();
            // TenantInsert() is called twice: once for the column list and once for the values
            // list. Both are spliced in front of the fixed lists and must line up position by
            // position. Each fixed placeholder matches the column in the same position, and SqlNow
            // supplies created_at on insert.
            var sql = @"INSERT INTO StockCards
                        (" + TenantInsert().Columns + @"product_code,product_name,product_name_norm,model,image_path,guide_path,type,
                         unit_price,price_currency,
                         dim_width,dim_length,dim_height,dim_unit,
                         hs_code,pkg_per_unit,unit1,unit2,conversion_rate,
                         net_weight,gross_weight,cbm,weight_unit,unit_weight,
                         company_id,created_by_user_id,created_at,row_version)
                    VALUES
                        (" + TenantInsert().Values + @"@pc,@pn,@pnn,@md,@ip,@gp,@t,
                         @up,@cur,
                         @dw,@dl,@dh,@du,
                         @hsc,@ppu,@u1,@u2,@cr,
                         @nw,@gw,@cbm,@wu,@ua,
                         @cid,@cbuid," + SqlNow + @",1)";
            // The two branches must keep the same column list. MySQL resolves the conflict through
            // whichever unique key is hit, while SQLite names (product_code, company_id)
            // explicitly, so the table needs a unique index on that pair for the SQLite branch to
            // work. On update, created_by_user_id and created_at keep their first values,
            // row_version is incremented and a soft-deleted card comes back; a fresh insert starts
            // row_version at 1.
            var upsert = IsMySQL
                ? " ON DUPLICATE KEY UPDATE" + @"
                        product_name=@pn,product_name_norm=@pnn,model=@md,image_path=@ip,guide_path=@gp,
                        type=@t,unit_price=@up,price_currency=@cur,
                        dim_width=@dw,dim_length=@dl,dim_height=@dh,dim_unit=@du,
                        hs_code=@hsc,pkg_per_unit=@ppu,unit1=@u1,unit2=@u2,conversion_rate=@cr,
                        net_weight=@nw,gross_weight=@gw,cbm=@cbm,weight_unit=@wu,unit_weight=@ua,
                        is_deleted=0,deleted_at=NULL,updated_at=" + SqlNow + @",row_version=row_version+1"
                : " ON CONFLICT(product_code,company_id) DO UPDATE SET" + @"
                        product_name=@pn,product_name_norm=@pnn,model=@md,image_path=@ip,guide_path=@gp,
                        type=@t,unit_price=@up,price_currency=@cur,
                        dim_width=@dw,dim_length=@dl,dim_height=@dh,dim_unit=@du,
                        hs_code=@hsc,pkg_per_unit=@ppu,unit1=@u1,unit2=@u2,conversion_rate=@cr,
                        net_weight=@nw,gross_weight=@gw,cbm=@cbm,weight_unit=@wu,unit_weight=@ua,
                        is_deleted=0,deleted_at=NULL,updated_at=" + SqlNow + @",row_version=row_version+1";
            // The provider-specific upsert clause is appended to the shared INSERT, so a single
            // statement covers both the create and the update path.
            await using var cmd = NewCmd(sql + upsert, conn);
            AddParam(cmd, "@pc",  p.StokKodu);
            AddParam(cmd, "@pn",  p.StokAdi);
            // The normalized name is stored next to the raw one so that GetProductsAsync can
            // search on it. Changing Normalize changes which saved rows a search finds.
            AddParam(cmd, "@pnn", Normalize(p.StokAdi));
            AddParam(cmd, "@md",  p.Model ?? string.Empty);
            AddParam(cmd, "@ip",  p.ImagePath);
            AddParam(cmd, "@gp",  p.GuidePath ?? string.Empty);
            AddParam(cmd, "@t",   p.Type);
            AddParam(cmd, "@up",  p.UnitPrice);
            // Empty or null currency, dimension unit and weight unit fall back to "USD", "cm" and
            // "kg". The same defaults apply on update, because the upsert reuses these parameters.
            AddParam(cmd, "@cur", string.IsNullOrEmpty(p.PriceCurrency) ? "USD" : p.PriceCurrency);
            AddParam(cmd, "@dw",  p.Width);
            AddParam(cmd, "@dl",  p.Length);
            AddParam(cmd, "@dh",  p.Height);
            AddParam(cmd, "@du",  string.IsNullOrEmpty(p.DimensionUnit) ? "cm" : p.DimensionUnit);
            AddParam(cmd, "@hsc", p.HSCode);
            AddParam(cmd, "@ppu", p.UrunPaketAdedi);
            AddParam(cmd, "@u1",  p.Birim);
            AddParam(cmd, "@u2",  p.Birim2);
            AddParam(cmd, "@cr",  p.DonusumOrani);
            AddParam(cmd, "@nw",  p.NetWeight);
            AddParam(cmd, "@gw",  p.GrossWeight);
            AddParam(cmd, "@cbm", p.CBM);
            AddParam(cmd, "@wu",  string.IsNullOrEmpty(p.WeightUnit) ? "kg" : p.WeightUnit);
            AddParam(cmd, "@ua",  p.BirimAgirlik);
            AddParam(cmd, "@cid", p.CompanyId);
            AddParam(cmd, "@cbuid", p.CreatedByUserId);
            // The affected-row count is not examined; reaching this line without an exception
            // counts as success.
            await cmd.ExecuteNonQueryAsync();
            return (true, string.Empty);
            }
            catch (Exception ex) { GuardRead(ex, "SaveProductAsync"); return (false, ex.Message); }
        }

        /// <summary>
        /// Soft-deletes one product for a company. It refuses, returning (false, reason), while any
        /// non-deleted order line still references the product code.
        /// </summary>
        public static async Task<(bool ok, string err)> DeleteProductAsync(string stokKodu, string companyId)
        {
            // As in the other methods, errors go to GuardRead and come back as (false, message).
            try
            {
                await using var conn = CreateConnection();
            await conn.OpenAsync();
            // Counts only order lines that are not deleted, and applies the same tenant condition
            // as the update below it. An order line that was itself soft-deleted does not block
            // the delete.
            await using var chk = NewCmd("SELECT COUNT(*) FROM OrderLines WHERE product_code=@pc AND company_id=@cid AND is_deleted=0" + TenantAnd(), conn);
            chk.Parameters.AddWithValue("@pc", stokKodu); chk.Parameters.AddWithValue("@cid", companyId);
            // Convert.ToInt32 accepts whichever integer type the provider returns for COUNT(*).
            // Any positive count stops the method before the update runs.
            if (Convert.ToInt32(await chk.ExecuteScalarAsync()) > 0)
                return (false, "Cannot delete: product has active orders.");
            // This is a soft delete: the row stays and is_deleted=1 hides it from
            // GetProductsAsync, which filters on is_deleted=0. Because the row remains, a later
            // SaveProductAsync with the same code and company hits the conflict path and restores it.
            var upd = NewCmd("UPDATE StockCards SET is_deleted=1,deleted_at={NOW} WHERE product_code=@pc AND company_id=@cid" + TenantAnd(), conn);
            // Both the check and the update match on product_code together with company_id. The
            // same code under another company is never touched.
            upd.Parameters.AddWithValue("@pc", stokKodu); upd.Parameters.AddWithValue("@cid", companyId);
            await upd.ExecuteNonQueryAsync();
            // Success is reported even if no row matched, for example when the code does not
            // exist; the update's row count is not checked.
            return (true, string.Empty);
            }
            catch (Exception ex) { GuardRead(ex, "DeleteProductAsync"); return (false, ex.Message); }
        }

        #endregion
    }
}
