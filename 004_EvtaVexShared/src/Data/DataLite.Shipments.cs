/*
 * Counts, deletes and saves shipment orders and the loading orders built from them, and each
 * method opens its own connection. Counting builds a filtered COUNT query. Deletion gives a
 * shipment's unloaded quantities back to OrderLines, then soft-deletes either the whole shipment
 * or only those lines, and recomputes the header. Saving a loading writes a LoadingOrders header
 * and one LoadingOrderLines row per input line, then marks barcodes loaded and adds to loaded
 * quantities under guarded UPDATEs, all in one transaction. Read failures go to GuardRead and
 * return -1 or null; write failures roll back first.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Configuration;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Model;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// Counts non-deleted shipment headers that match the optional filters, and a null or empty
        /// filter adds no condition at all. If any step throws, the exception goes to GuardRead and
        /// the method returns -1, which sets a failure apart from a real count of zero.
        /// </summary>
        public static async Task<int> CountSevkListesiAsync(
            string shipmentNo,
            string customerName,
            string branch)
        {
            try
            {
            string query = "SELECT COUNT(*) FROM ShipmentOrders so WHERE so.is_deleted=0" + TenantAnd("so.");
            var prms = new ParamList();

            if (!string.IsNullOrEmpty(shipmentNo))
            {
                // Substring match on the shipment number: an input of "12" is bound as "%12%", so
                // it also matches a number such as "SE0123".
                query += " AND so.shipment_no LIKE @no";
                prms.Add(("@no", "%" + shipmentNo + "%"));
            }

            if (!string.IsNullOrEmpty(customerName))
            {
                // EXISTS keeps the count at one per header even when several lines match the
                // customer. Because the LIKE on c sits in the WHERE, lines with no joined customer
                // drop out, so the LEFT JOIN acts like an inner join here.
                query += " AND EXISTS (SELECT 1 FROM ShipmentOrderLines sol_c LEFT JOIN Customers c ON c.customer_code=sol_c.customer_code AND c.company_id=sol_c.company_id WHERE sol_c.shipment_no=so.shipment_no AND sol_c.is_deleted=0" + TenantAnd("sol_c.") + TenantAnd("c.") + " AND c.customer_name_norm LIKE @cust)";
                // The input goes through Normalize because it is compared with the
                // customer_name_norm column and not with the raw name.
                prms.Add(("@cust", "%" + Normalize(customerName) + "%"));
            }

            if (!string.IsNullOrEmpty(branch))
            {
                // Branch names are compared with UPPER on both sides, so "merkez" matches "MERKEZ"
                // without the input having to be normalized.
                query += " AND EXISTS (SELECT 1 FROM ShipmentOrderLines sol_b LEFT JOIN CompanyBranches cb ON cb.branch_code=sol_b.branch_code AND cb.company_id=sol_b.company_id WHERE sol_b.shipment_no=so.shipment_no AND sol_b.is_deleted=0" + TenantAnd("sol_b.") + TenantAnd("cb.") + " AND UPPER(cb.branch_name) LIKE UPPER(@branch))";
                prms.Add(("@branch", "%" + branch + "%"));
            }

            await using var connection = CreateConnection();
            await connection.OpenAsync();

            await using var command = NewCmd(query, connection);
            prms.Apply(command);

            // ExecuteScalarAsync returns the single COUNT value, and Convert.ToInt32 turns it into
            // the int result.
            return Convert.ToInt32(await command.ExecuteScalarAsync());
            }
            catch (Exception ex) { GuardRead(ex, "CountSevkListesiAsync"); return -1; }
        }
    
    /// <summary>
    /// Deletes a shipment order as far as its loadings allow. Lines with a loading record are kept,
    /// while the other lines give their quantity back to OrderLines and are soft-deleted. Example:
    /// three lines, one of them loaded, each UPDATE hitting one row: updateAmount becomes 2, then
    /// two line soft-deletes plus the header update return 3. With no loaded line, two OrderLines
    /// updates run, then the header and both lines are marked deleted, which returns 3. Any
    /// exception returns -1.
    /// </summary>
    public static async Task<int> DeleteSevkEmriAsync(SevkEmriMaster sevkEmri, string userId = "", string companyId = "")
    {
        await using var connection = CreateConnection();
        await connection.OpenAsync();

        // Every write below shares this transaction, so the quantity give-backs and the
        // soft-deletes commit or roll back together.
        await using var tx = connection.BeginTransaction();

        try
        {
            var detaylar = await GetSevkEmriDetaylariAsync(sevkEmri);

            int updateAmount = 0;
            bool anyLoadingExists = false;
            List<int> itemsToDelete = new();

            // Her UPDATE'e firma korumasi ("AND
            // company_id=@cid"). Silinen sevk satirinin miktari order_lines'a
            // geri iadedilir; bu UPDATE korumasiz kalirsa baska tenant'in
            // order_line satirini etkileyebiliyordu.
            // TenantAnd → tenant korumasi (global firma convention).
            string olCidGuard = (string.IsNullOrEmpty(companyId) ? "" : " AND company_id=@cid") + TenantAnd();
            // Both guards are built the same way. @cid is bound below only when companyId is
            // non-empty, which matches the condition used here, so the two checks must change
            // together or the SQL will reference an unbound parameter.
            string shCidGuard = (string.IsNullOrEmpty(companyId) ? "" : " AND company_id=@cid") + TenantAnd();

            // 1. Detayları sil (Sadece yükleme kaydı olmayanları)
            foreach (var item in detaylar)
            {
                // A non-zero result marks the line as loaded. Such a line is neither given back to
                // OrderLines nor deleted, and its flag decides which of the two delete paths runs
                // below.
                var exists = await CheckIfYuklemeExists(item.SevkEmriNo, item.SevkEmriSira);

                if (exists != 0)
                {
                    anyLoadingExists = true;
                    continue;
                }

                // Lines are tracked by SevkEmriSira alone, because every detail row belongs to the
                // same shipment number.
                itemsToDelete.Add(item.SevkEmriSira);

                // OrderLine miktarlarını geri ekle
                {
                    // Reverses the shipment line on its order line. For example, shipped_qty 10
                    // minus a shipment quantity of 4 leaves 6.
                    await using var command = NewCmd(
                        "UPDATE OrderLines SET shipped_qty=shipped_qty-@qty WHERE order_no=@orderNo AND order_line=@orderLine" + olCidGuard,
                        connection, tx);
                    command.Parameters.AddWithValue("@qty", item.SevkEmriMiktar);
                    command.Parameters.AddWithValue("@orderNo", item.SiparisNumarasi);
                    command.Parameters.AddWithValue("@orderLine", item.SiparisSira);
                    if (!string.IsNullOrEmpty(companyId)) command.Parameters.AddWithValue("@cid", companyId);

                    updateAmount += await command.ExecuteNonQueryAsync();
                }
            }

            // When no OrderLines row was changed, everything is rolled back and 0 (or the count)
            // is returned. This happens when every line is loaded, when no order line matched, or
            // when there are no detail rows, so a fully loaded shipment cannot be deleted.
            if (updateAmount <= 0)
            {
                await tx.RollbackAsync();
                return updateAmount;
            }

            // 🔹 Eğer hiçbir detayda yükleme yoksa -> Master + Detay soft-delete.
            // Yuk Yonetimi "Sevklerimi gorebiliyor" kurali: bir siparis birden fazla sevk emrine
            // bolunup ayni belgede birlestirilebiliyor; tum sevkte hic fiziksel yukleme
            // (Barcodes.is_loaded) yoksa belge silinebiliyor, atanabiliyor.
            if (!anyLoadingExists)
            {
                int total = 0;

                // Marks the header and all of its lines deleted, recording the user and the time.
                // total adds up the rows affected by both statements.
                string[] hardDeleteQueries =
                {
                    "UPDATE ShipmentOrders SET is_deleted=1, deleted_by_user_id=@uid, deleted_at={NOW} WHERE shipment_no=@no" + shCidGuard,
                    "UPDATE ShipmentOrderLines SET is_deleted=1, deleted_by_user_id=@uid, deleted_at={NOW} WHERE shipment_no=@no" + shCidGuard
                };

                foreach (var q in hardDeleteQueries)
                {
                    await using var c = NewCmd(q, connection, tx);
                    c.Parameters.AddWithValue("@no", sevkEmri.SevkEmriNo);
                    c.Parameters.AddWithValue("@uid", userId);
                    if (!string.IsNullOrEmpty(companyId)) c.Parameters.AddWithValue("@cid", companyId);
                    total += await c.ExecuteNonQueryAsync();
                }

                // Only this path commits without recalculating the header, because the header
                // itself is now deleted.
                await tx.CommitAsync();
                return total;
            }

            // 2. Sadece yükleme kaydı olmayan detayları soft-delete et
            // ve kalan sevk emrini güncelle.
            double removedQty = 0;
            // deleted adds up the soft-deleted lines plus the header update, and it becomes the
            // return value of the partial path.
            int deleted = 0;

            foreach (var item in detaylar)
            {
                if (itemsToDelete.Contains(item.SevkEmriSira))
                {
                    // removedQty collects the quantities of the deleted lines, which are later
                    // subtracted from the header total.
                    removedQty += item.SevkEmriMiktar;

                    await using var cmd = NewCmd(
                        "UPDATE ShipmentOrderLines SET is_deleted=1, deleted_by_user_id=@uid, deleted_at={NOW} WHERE shipment_no=@no AND shipment_line=@line" + shCidGuard,
                        connection, tx);
                    cmd.Parameters.AddWithValue("@no", item.SevkEmriNo);
                    cmd.Parameters.AddWithValue("@line", item.SevkEmriSira);
                    cmd.Parameters.AddWithValue("@uid", userId);
                    if (!string.IsNullOrEmpty(companyId)) cmd.Parameters.AddWithValue("@cid", companyId);

                    deleted += await cmd.ExecuteNonQueryAsync();
                }
            }

            // Master header'daki müşteri/şube listesini, INSERT'teki SaveShipment
            // konvansiyonuna uyarak kalan satırların DISTINCT degerlerinden türet (virgül-ayrık benzersiz).
            var keptAfter = detaylar.Where(i => !itemsToDelete.Contains(i.SevkEmriSira)).ToList();
            // The header codes are rebuilt from the lines that remain. For example, kept CariKodu
            // values "C1", "C2", "C1" and "" produce "C1,C2".
            string customerCode = string.Join(",", keptAfter.Select(i => i.CariKodu).Where(c => !string.IsNullOrEmpty(c)).Distinct());
            string branchCode = string.Join(",", keptAfter.Select(i => i.SubeKodu).Where(c => !string.IsNullOrEmpty(c)).Distinct());
            {
                // The header is updated in place: total_shipment_qty 100 with 30 removed becomes
                // 70, and the customer and branch lists shrink to those of the kept lines.
                await using var command = NewCmd(
                    "UPDATE ShipmentOrders SET customer_code=@cc,branch_code=@brc,total_shipment_qty=total_shipment_qty-@qty WHERE shipment_no=@no" + shCidGuard,
                    connection, tx);
                command.Parameters.AddWithValue("@cc", customerCode);
                command.Parameters.AddWithValue("@brc", branchCode);
                command.Parameters.AddWithValue("@qty", removedQty);
                command.Parameters.AddWithValue("@no", sevkEmri.SevkEmriNo);
                if (!string.IsNullOrEmpty(companyId)) command.Parameters.AddWithValue("@cid", companyId);

                deleted += await command.ExecuteNonQueryAsync();
            }

            await tx.CommitAsync();

            return deleted;
        }
        catch
        {
            // Rollback sits in its own try because it can throw on its own, for example on a
            // broken connection. That second failure is ignored, and -1 is returned.
            try { await tx.RollbackAsync(); } catch { }
            return -1;
        }
    }

    /// <summary>
    /// Creates one loading order from the given shipment lines. It writes the header and the detail
    /// rows, sets is_loaded on the matching barcodes, and adds the loaded quantities to
    /// ShipmentOrderLines, OrderLines and the ShipmentOrders totals. It returns true after the
    /// commit. An IntegrityViolationException is rethrown after rollback, and any other exception
    /// returns the result of FailWrite.
    /// </summary>
    public static async Task<bool> SaveShipmentAsync(
        List<SevkEmriDetay> lines,
        string userId,
        string notes = "")
    {
        // Negatif/sifir qty sevk kaydina sokulmaz —
        // yukleme akisi shipment_qty toplamini SUM ile uygular (+= gecmis); negatif satir
        // toplam hesabini dusururdu. Override yok (yanlis sevk icin olmaz olsun).
        RequirePositiveQuantities(lines, l => l.SevkEmriMiktar, "OVER_LOADING");

        await using var connection = CreateConnection();
        await connection.OpenAsync();

        // The loading number, the header, the detail rows and every guarded UPDATE share this
        // transaction, so if one over-loading check fails, none of the writes remain.
        await using var tx = connection.BeginTransaction();

        try
        {
            // Fiziksel yükleme emri numarası — LoadingOrders için ayrı counter'dan (YE) üretilir.
            var loadingNo = await NextGlobalDocNoAsync(
                connection, tx,
                "loading", "YE",
                "LoadingOrders", "loading_no");
            // Birden fazla cari olabileceği için DISTINCT kümeyi virgül-ayrık
            // birleştir. Where + Distinct + Join tüm null/empty-safe.
            var custCode = string.Join(",",
                lines.Select(c => c.CariKodu)
                    .Where(c => !string.IsNullOrEmpty(c))
                    .Distinct());
            var branch = string.Join(",",
                lines.Select(c => c.SubeKodu)
                    .Where(c => !string.IsNullOrEmpty(c))
                    .Distinct());
            // Unlike the customer and branch lists, shipment numbers are not filtered for empty
            // values before they are joined.
            string shipmentNos = string.Join(",", lines.Select(c => c.SevkEmriNo).Distinct());

            // Sipariş satırlarından Net/Gross/CBM çek
            var weightMap = new Dictionary<(string ShipNo, int Line), (double Net, double Gross, double Cbm)>();
            // Duplicate (number, line) pairs are bound only once. Two distinct pairs produce
            // "(@rsn0,@rsl0),(@rsn1,@rsl1)" inside the IN list.
            var distinctShipLines = lines.Select(l => (l.SevkEmriNo, l.SevkEmriSira)).Distinct().ToList();
            var solRefQuery = "SELECT shipment_no,shipment_line,net_weight,gross_weight,cbm FROM ShipmentOrderLines WHERE (shipment_no,shipment_line) IN (" +
                string.Join(",", distinctShipLines.Select((_, idx) => $"(@rsn{idx},@rsl{idx})")) + ")" + TenantAnd();
            {
                await using var solCmd = NewCmd(solRefQuery, connection, tx);
                for (int idx = 0; idx < distinctShipLines.Count; idx++)
                {
                    solCmd.Parameters.AddWithValue($"@rsn{idx}", distinctShipLines[idx].SevkEmriNo);
                    solCmd.Parameters.AddWithValue($"@rsl{idx}", distinctShipLines[idx].SevkEmriSira);
                }
                await using var solReader = await solCmd.ExecuteReaderAsync();
                while (await solReader.ReadAsync())
                {
                    var k = ( solReader.GetString(0), solReader.GetInt32(1) );
                    // A NULL weight or CBM is stored as 0. The key is the same (number, line)
                    // tuple that the loops below look up.
                    weightMap[k] = (
                        solReader.IsDBNull(2) ? 0 : solReader.GetDouble(2),
                        solReader.IsDBNull(3) ? 0 : solReader.GetDouble(3),
                        solReader.IsDBNull(4) ? 0 : solReader.GetDouble(4)
                    );
                }
            }

            double totalNW = 0, totalGW = 0, totalCbm = 0;
            foreach (var l in lines)
            {
                if (weightMap.TryGetValue((l.SevkEmriNo, l.SevkEmriSira), out var w))
                {
                    // Stored weights are per unit and are multiplied by the shipped quantity. For
                    // example, a net weight of 2.5 and a quantity of 4 add 10 to totalNW. Lines
                    // with no entry in the map add nothing.
                    totalNW += w.Net * l.SevkEmriMiktar;
                    totalGW += w.Gross * l.SevkEmriMiktar;
                    totalCbm += w.Cbm * l.SevkEmriMiktar;
                }
            }

            // Firma kolonu sevk SATIRINDAN alinir (kaynak sevk); tum satirlar
            // ayni firmaya ait — Sevk Listesi siparisleri firma bazinda toplu
            // acildigi icin firma karisimi beklenmiyor.
            string sevkCompanyId = lines.FirstOrDefault()?.CompanyId ?? string.Empty;
            // LoadingOrders tablosu: alanlar + semantik. Auth standardı: company_id
            // firma ile, created_by_user_id kullanıcı ile belirlenir.
            var masterQuery = "INSERT INTO LoadingOrders (" + TenantInsert().Columns + "loading_no,shipment_no,created_date,loading_date,customer_code,\r\n                     branch_code,total_net_weight,total_gross_weight,total_cbm,notes,created_by_user_id,company_id)\r\n                    VALUES (" + TenantInsert().Values + "@no,@shipNo,{NOW},{NOW},@cc,@brn,@totalNW,@totalGW,@totalCbm,@notes,@userId,@companyId)";
            // The company written on the header comes from the first line, and it is an empty
            // string when there are no lines.
            await using var masterCmd = NewCmd(masterQuery, connection, tx);
            masterCmd.Parameters.AddWithValue("@no", loadingNo);
            masterCmd.Parameters.AddWithValue("@shipNo", shipmentNos);
            masterCmd.Parameters.AddWithValue("@cc", custCode);
            masterCmd.Parameters.AddWithValue("@brn", branch);
            masterCmd.Parameters.AddWithValue("@totalNW", totalNW);
            masterCmd.Parameters.AddWithValue("@totalGW", totalGW);
            masterCmd.Parameters.AddWithValue("@totalCbm", totalCbm);
            masterCmd.Parameters.AddWithValue("@notes", notes ?? string.Empty);
            masterCmd.Parameters.AddWithValue("@userId", userId);
            masterCmd.Parameters.AddWithValue("@companyId", sevkCompanyId);

            await masterCmd.ExecuteNonQueryAsync();

            // 2. DETAYLAR: Artik SevkEmriMiktar bazli kaydediyoruz, UI tabanli secimlere bakmiyoruz.
            var detailQuery =
                   "INSERT INTO LoadingOrderLines (" + TenantInsert().Columns + "loading_no,loading_line,shipment_no,shipment_line,\r\n                     customer_code,branch_code,shipment_qty,loaded_qty,loading_pkg_qty,total_pkg_qty,\r\n                     net_weight,gross_weight,cbm,created_by_user_id,company_id)\r\n                    VALUES (" + TenantInsert().Values + "@lno,@lline,@sno,@sline,@cc,@brc,@sqty,@lqty,@lpkg,@tpkg,\r\n                            @nw,@gw,@cbm,@userId,@companyId)";

            await using var detailCmd = NewCmd(detailQuery, connection, tx);

            // loading_line numbers start at 1 and follow the order of the input list.
            int counter = 1;
            foreach (var order in lines)
            {
                // The result of TryGetValue is ignored. A line that is missing from the map gets
                // the default tuple, so its weights and CBM are written as 0.
                weightMap.TryGetValue((order.SevkEmriNo, order.SevkEmriSira), out var w);

                // One command is reused for every line, so its parameters are cleared each time,
                // and @__tenant is added again whenever CurrentTenant is set.
                detailCmd.Parameters.Clear();
                if (CurrentTenant != null) detailCmd.Parameters.AddWithValue("@__tenant", CurrentTenant);
                detailCmd.Parameters.AddWithValue("@lno", loadingNo);
                detailCmd.Parameters.AddWithValue("@lline", counter);
                detailCmd.Parameters.AddWithValue("@sno", order.SevkEmriNo);
                detailCmd.Parameters.AddWithValue("@sline", order.SevkEmriSira);
                detailCmd.Parameters.AddWithValue("@cc", order.CariKodu);
                detailCmd.Parameters.AddWithValue("@brc", order.SubeKodu);
                detailCmd.Parameters.AddWithValue("@sqty", order.SevkEmriMiktar);

                // Paketler UI tarafında Loading aşamasında parçalansa bile, 
                // Main Loading's Pkg toplam karşılaştırmalarını bozmamak için orijinal/total paket oranını basıyoruz.
                bool isFloat = Enumeration.IsFloatBirim(order.Birim);
                // An explicit package count wins. Otherwise a float unit with qty 7.5 and
                // UrunPaketAdedi 2 gives ceil(3.75) = 4, and a unit that is not float with qty 3
                // gives 3.
                int PaketSay = order.SevkEmriPaketMiktar > 0
                    ? order.SevkEmriPaketMiktar
                    : (isFloat && order.UrunPaketAdedi > 0
                        ? (int)Math.Ceiling(order.SevkEmriMiktar / order.UrunPaketAdedi)
                        : (int)Math.Ceiling(order.SevkEmriMiktar));

                // An explicit total wins. Otherwise a float unit with qty 7.5 gives 8, and a unit
                // that is not float with PaketSay 3 and UrunPaketAdedi 6 gives 18. Max(...,1)
                // keeps a zero package size from producing a total of 0.
                int ToplamPaket = order.ToplamPaketAdedi > 0
                    ? order.ToplamPaketAdedi
                    : (isFloat ? (int)Math.Ceiling(order.SevkEmriMiktar) : PaketSay * Math.Max(order.UrunPaketAdedi, 1));

                detailCmd.Parameters.AddWithValue("@lqty", order.SevkEmriMiktar);
                detailCmd.Parameters.AddWithValue("@lpkg", PaketSay);
                detailCmd.Parameters.AddWithValue("@tpkg", ToplamPaket);
                detailCmd.Parameters.AddWithValue("@nw", w.Net);
                detailCmd.Parameters.AddWithValue("@gw", w.Gross);
                detailCmd.Parameters.AddWithValue("@cbm", w.Cbm);
                detailCmd.Parameters.AddWithValue("@userId", userId);
                detailCmd.Parameters.AddWithValue("@companyId", order.CompanyId);

                await detailCmd.ExecuteNonQueryAsync();

                // 🔹 Firma sahibi filtre (Tanım A): is_loaded'a yazmadan once etkilenen
                // satirlarin company_id'si sevk satirinin company_id'sine es olmali.
                // WHERE'a AND company_id=@cid ekleyerek UPDATE asamasinda dogrulamak,
                // shipment_line ile barcode_line uyumsuz tum tenant'lari etkilemenin
                // onune gecer (Sevk Listesi tab'i zaten ayni filtreyi enforce ediyor).
                string cidGuard = (string.IsNullOrEmpty(order.CompanyId) ? "" : " AND company_id=@cid") + TenantAnd();

                // Barkodlarda is_loaded bayragini aktif et (Tum firmlar icin company_id ile filtrele)
                {
                    // Only barcodes that are still unloaded for this order line are flipped, so
                    // running the statement again changes nothing. The row count is not checked.
                    await using var barcodeCmd = NewCmd(
                        "UPDATE Barcodes SET is_loaded=1 WHERE order_no=@ono AND order_line=@oline AND is_loaded=0" + cidGuard,
                        connection, tx);
                    barcodeCmd.Parameters.AddWithValue("@ono", order.SiparisNumarasi);
                    barcodeCmd.Parameters.AddWithValue("@oline", order.SiparisSira);
                    if (!string.IsNullOrEmpty(order.CompanyId)) barcodeCmd.Parameters.AddWithValue("@cid", order.CompanyId);
                    await barcodeCmd.ExecuteNonQueryAsync();
                }

                // Toplanan toplam yükleme miktarını SHIPMENT ORDERS SATIRINA (dışarı giden tarafa) işle
                // (Koruma: shipment_qty + tolerans ‘ı asamaz; yoksa yukleme asiri olur)
                {
                    // This guarded add matches no row when it would over-load the line. For
                    // example, loaded 8 + 3 = 11 against shipment_qty 10 plus QtyEpsilon gives 0
                    // rows, and the throw below rolls back the whole loading. The epsilon absorbs
                    // floating-point rounding in the quantities.
                    await using var solCmd = NewCmd(
                        "UPDATE ShipmentOrderLines SET loaded_qty=loaded_qty+@qty WHERE shipment_no=@sno AND shipment_line=@sline AND loaded_qty+@qty <= shipment_qty+@eps" + TenantAnd(),
                        connection, tx);
                    solCmd.Parameters.AddWithValue("@qty", order.SevkEmriMiktar);
                    solCmd.Parameters.AddWithValue("@eps", QtyEpsilon);
                    solCmd.Parameters.AddWithValue("@sno", order.SevkEmriNo);
                    solCmd.Parameters.AddWithValue("@sline", order.SevkEmriSira);
                    int shipmentLinesUpdated = await solCmd.ExecuteNonQueryAsync();
                    // 0 satir etkilendi = yukleme miktari sevk
                    // miktarini asiyor (ya da sevk satiri yok/firma eslesmiyor) — sessizce yutmak
                    // yerine net hata + rollback; istemci tutarli ScanError mesaji gosterir.
                    if (shipmentLinesUpdated == 0)
                        throw new IntegrityViolationException("OVER_LOADING",
                            $"Sevk {order.SevkEmriNo}/{order.SevkEmriSira}: yükleme miktarı sevk miktarını aşıyor " +
                            $"ya da sevk satırı yok. Yükleme kaydedilmedi.");
                }

                // Toplanan toplam yükleme miktarını SIPARIS SATIRLARINA (Orders) da isle
                // (Koruma: sevk edilen miktari asamaz; yoksa yukleme asiri olur)
                {
                    // This is the same guard at order level, where the new loaded_qty must stay
                    // within shipped_qty plus QtyEpsilon. A missing order line, or one from
                    // another company, also returns 0 rows and throws.
                    await using var orderLineCmd = NewCmd(
                        "UPDATE OrderLines SET loaded_qty=loaded_qty+@qty WHERE order_no=@ono AND order_line=@oline AND loaded_qty+@qty <= shipped_qty+@eps" + cidGuard,
                        connection, tx);
                    orderLineCmd.Parameters.AddWithValue("@qty", order.SevkEmriMiktar);
                    orderLineCmd.Parameters.AddWithValue("@eps", QtyEpsilon);
                    orderLineCmd.Parameters.AddWithValue("@ono", order.SiparisNumarasi);
                    orderLineCmd.Parameters.AddWithValue("@oline", order.SiparisSira);
                    if (!string.IsNullOrEmpty(order.CompanyId)) orderLineCmd.Parameters.AddWithValue("@cid", order.CompanyId);
                    int orderLinesUpdated = await orderLineCmd.ExecuteNonQueryAsync();
                    if (orderLinesUpdated == 0)
                        throw new IntegrityViolationException("OVER_LOADING",
                            $"Sipariş {order.SiparisNumarasi}/{order.SiparisSira}: yüklenen miktar " +
                            $"sevk edileni aşıyor. Yükleme kaydedilmedi.");
                }

                // Shipment date guncelle (ilk kayit ise)
                {
                    // This runs once for each input line, so a header shared by several lines gets
                    // the same date written more than once.
                    await using var shipmentCmd = NewCmd(
                        "UPDATE ShipmentOrders SET shipment_date={TODAY} WHERE shipment_no=@sno" + TenantAnd(),
                        connection, tx);
                    shipmentCmd.Parameters.AddWithValue("@sno", order.SevkEmriNo);
                    await shipmentCmd.ExecuteNonQueryAsync();
                }

                counter++;
            }

            // Ana sevk emrinin total_loaded_qty degerini toplu guncelle
            var uniqueShipNos = lines.Select(d => d.SevkEmriNo).Distinct();
            foreach (var sno in uniqueShipNos)
            {
                // Each header gets the sum of its own lines. For example, lines of SE1 with 4 and
                // 6 add 10 to total_loaded_qty, so the header is updated once and not once per
                // line.
                double sNoTotal = lines.Where(d => d.SevkEmriNo == sno).Sum(d => d.SevkEmriMiktar);

                await using var shipmentCmd = NewCmd(
                    "UPDATE ShipmentOrders SET total_loaded_qty=total_loaded_qty+@qty WHERE shipment_no=@sno" + TenantAnd(),
                    connection, tx);
                shipmentCmd.Parameters.AddWithValue("@qty", sNoTotal);
                shipmentCmd.Parameters.AddWithValue("@sno", sno);
                await shipmentCmd.ExecuteNonQueryAsync();
            }

            await tx.CommitAsync();

            return true;
        }
        catch (IntegrityViolationException)
        {
            // Korumali UPDATE 0-satir sinyali — rollback + yukluye acik hata.
            try { await tx.RollbackAsync(); } catch { }
            // The exception is rethrown after rollback so that the caller receives the
            // OVER_LOADING code and message, not a boolean.
            throw;
        }
        catch (Exception ex)
        {
            try { await tx.RollbackAsync(); } catch { }
            // Whatever FailWrite returns for this exception becomes the bool result.
            return FailWrite(ex, "SaveShipmentAsync");
        }
    }

    /// <summary>
    /// Returns the first LoadingOrders row whose shipment_no is non-empty, with only the loading
    /// and shipment numbers filled in. Rows with a NULL or empty shipment_no are skipped, because
    /// "as string" turns DBNull into null, which then becomes an empty string. The method returns
    /// null when no row qualifies or after GuardRead handles an exception.
    /// </summary>
    private static async Task<YuklemeEmriMaster?> GetLoadingOrderAsync(string loadingNo)
    {
        try
        {
        await using var connection = CreateConnection();
        await connection.OpenAsync();

        await using var command = NewCmd($"SELECT * FROM LoadingOrders WHERE loading_no=@no" + TenantAnd(), connection);
        command.Parameters.AddWithValue("@no", loadingNo);

        await using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var metadata = new YuklemeEmriMaster
            {
                YuklemeEmriNo = reader["loading_no"] as string ?? string.Empty,
                SevkEmriNo = reader["shipment_no"] as string ?? string.Empty
            };

            if (!string.IsNullOrEmpty(metadata.SevkEmriNo))
                return metadata;
        }

        return null;
        }
        catch (Exception ex) { GuardRead(ex, "GetLoadingOrderAsync"); return null; }
    }
    }
}
