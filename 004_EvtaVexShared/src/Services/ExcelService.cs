/*
 * Builds .xlsx report workbooks in memory from shipment, loading, packing, sales, dispatch and
 * order data and hands them back as byte arrays, or null with LastError set when a caught
 * exception ends an export. The five layout exports first resolve a logo path through
 * GetLogoPathAsync, which may download and cache a remote logo via the file service, and then
 * build the sheet inside Task.Run with a per-call ExcelSheetMethods helper working on fixed cell
 * addresses. Four of those five feed a DataTable from one of the private To...DataTable converters
 * into the sheet, and the number of source rows decides where totals, borders and footers land
 * below the table. The package label export writes its cells directly, and the list-style reports
 * put headers in row 1 and one record per row on ClosedXML cells without any logo. LastError is
 * the only instance state the exports write, and it holds the message of the most recent caught
 * failure.
 */
using System.Data;
using System.IO;
using System.Reflection;
using ClosedXML.Excel;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Services
{
    /// <summary>
    /// Turns operations data into client-downloadable .xlsx report workbooks.
    ///
    /// Every method opens a ClosedXML <see cref="XLWorkbook"/> in memory,
    /// builds the table, serialises it to bytes and returns them. The caller
    /// decides what to do with those bytes.
    ///
    /// CPU-bound OpenXML work is pushed onto a thread-pool thread via
    /// <c>Task.Run</c> so the calling thread doesn't block.
    /// </summary>
    public class ExcelService : IExcelService
    {
        /// <summary>
        /// Supplies CompanyLogoUrl, which GetLogoPathAsync reads on every export call rather than
        /// once at construction, so a changed URL is picked up by the next export without
        /// recreating this service.
        /// </summary>
        private readonly PhotoCacheService _photoCache;
        // IFileService abstracts where the logo bytes live; a remote logo is
        // read through it and cached to a temp file for ClosedXML.
        private readonly IFileService _files;

        /// <summary>
        /// Populated when an export fails (the method returns null instead of
        /// bytes). Read it on a null result to surface the actual error.
        /// </summary>
        public string LastError { get; private set; }

        // An exception must never escape an export: capture it, expose
        // LastError, and let callers handle the failure.
        private bool Fail(Exception ex, string op) { LastError = ex.Message; return false; }
        /// <summary>
        /// Turns Fail's false into the null byte array that the exports return on failure, so a
        /// catch block can hand the result straight back to its caller.
        /// </summary>
        private byte[] FailBytes(Exception ex, string op) { Fail(ex, op); return null; }

        /// <summary>
        /// Path of the logo embedded in every export.
        ///
        /// When a company logo URL is set, it is downloaded once to a temp
        /// file named after a hash of the URL and reused from there. Falls
        /// back to the shipped logo.png next to the app if no logo has been
        /// set, or to an empty string if that is missing too.
        /// </summary>
        private async Task<string> GetLogoPathAsync()
        {
            // An empty or null URL skips the download branch entirely and goes straight to the
            // bundled file lookup at the end of the method.
            string remote = _photoCache.CompanyLogoUrl;
            if (!string.IsNullOrEmpty(remote))
            {
                // The cache name depends only on the URL text: SHA-256 of its UTF-8 bytes,
                // hex-encoded by Convert.ToHexString into 64 uppercase characters and cut to the
                // first 16, which keeps 64 bits of the hash. The same URL therefore maps to the
                // same temp file across exports and process restarts, while URLs that differ by a
                // single character get different files.
                string cached = Path.Combine(Path.GetTempPath(),
                    "alsanex-logo-" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                        System.Text.Encoding.UTF8.GetBytes(remote))).Substring(0, 16) + ".img");
                // A hit returns at once, with no call to the file service; the cached copy is not
                // refreshed here, so new image bytes behind an unchanged URL keep being served
                // from the existing temp file until that file is removed.
                if (File.Exists(cached)) return cached;
                // Exceptions from opening or copying are not caught in this method; they propagate
                // to the calling export's try block, which turns them into a null result and
                // LastError. await using on a null stream disposes nothing, and on a real stream
                // it disposes even when CopyToAsync throws.
                await using (Stream s = await _files.OpenReadAsync(remote))
                {
                    // A null stream means the logo could not be opened; control falls through to
                    // the bundled logo below without creating any temp file.
                    if (s != null)
                    {
                        // The copy goes to a file of its own and is moved into place only once
                        // complete, so an interrupted download or a second export never leaves or
                        // reads a partial logo at the cached path.
                        string part = cached + "." + Guid.NewGuid().ToString("N");
                        // The inner await using flushes and closes the part file before File.Move
                        // runs, so the file moved into place holds the complete copy.
                        await using (var fs = File.Create(part))
                            await s.CopyToAsync(fs);
                        // Passing true for overwrite lets two exports that both missed the cache
                        // finish their downloads; the later move replaces the earlier identical
                        // file instead of throwing because the target already exists.
                        File.Move(part, cached, true);
                        return cached;
                    }
                }
            }
            // Last resort is logo.png beside the application binaries. The empty-string result is
            // the signal every caller checks with IsNullOrEmpty before InsertImage, so a missing
            // logo yields a workbook without a picture rather than a failed export.
            string local = Path.Combine(AppContext.BaseDirectory, "logo.png");
            return File.Exists(local) ? local : string.Empty;
        }

        /// <summary>
        /// Both dependencies are stored as given. _photoCache is read at the start of every
        /// logo-using export, inside its try block, while _files is only touched when a logo URL is
        /// set and no cached copy exists yet.
        /// </summary>
        public ExcelService(PhotoCacheService photoCache, IFileService files)
        {
            _photoCache = photoCache;
            _files = files;
        }

        #region Cheki Listesi (Loading Check Sheet)

        /// <summary>
        /// Produces a one-sheet package check list for a single shipment: a merged title band over
        /// A1:H4, a styled band at row 7 where the table starts, then one row per LoadingLists
        /// entry with package sequence ranges from ToCekiListesiDataTable. The result is the
        /// serialised workbook, or null with LastError set when anything throws, the logo lookup
        /// included.
        /// </summary>
        public async Task<byte[]> ExportCekiListToExcelAsync(LoadingListMaster master)
        {
            try
            {
                // The logo path is awaited before Task.Run, so the file-service I/O stays on the
                // async path and only the synchronous workbook building is handed to the pool
                // thread.
                var logoPath = await GetLogoPathAsync();
                return await Task.Run(() =>
                {
                    ExcelSheetMethods op = new();
                    // The same sheet name is passed to Worksheets.Add and to every op call below
                    // together with the workbook, so all of them must receive this one string.
                    string sheetName = ExcelSheetName.Safe(Localizer.Get("Shipment List") + master.ShipmentOrderCode);

                    using (var wb = new XLWorkbook())
                    {
                        wb.Worksheets.Add(sheetName);

                        // Skipped when GetLogoPathAsync returned an empty string, meaning no
                        // cached, remote or bundled logo file was found.
                        if (!string.IsNullOrEmpty(logoPath))
                            op.InsertImage(wb, sheetName, logoPath, "logo",
                                contentIndex: 8, headerFooterIndex: 1, pictureWidth: 50, pictureHeight: 50);

                        // The eight widths for columns A..H line up with the eight columns
                        // ToCekiListesiDataTable creates; a column added to that table also needs
                        // a width here and wider ranges in the merge, wrap, fill and shrink calls.
                        op.SetColumnWidth(wb, sheetName, 1, 6);
                        op.SetColumnWidth(wb, sheetName, 2, 23);
                        op.SetColumnWidth(wb, sheetName, 3, 33);
                        op.SetColumnWidth(wb, sheetName, 4, 23);
                        op.SetColumnWidth(wb, sheetName, 5, 33);
                        op.SetColumnWidth(wb, sheetName, 6, 7);
                        op.SetColumnWidth(wb, sheetName, 7, 7);
                        op.SetColumnWidth(wb, sheetName, 8, 7);

                        // Rows 1 to 4 across all eight columns become a single merged cell, so the
                        // title written to A1 spans the full table width.
                        op.MergeAndCenterCells(wb, sheetName, "A1:H4");
                        op.WriteTextToCell(wb, sheetName, "A1", $"{master.ShipmentOrderCode} {Localizer.Get("Shipment List")}", "Calibri", 11, "#000000", true);

                        // count is the number of source lines and therefore the number of table
                        // rows written below row 7; it bounds the shrink-to-fit loop.
                        int count = master.LoadingLists.Count;
                        // Row 7 is styled before the data is exported, and ExportDataToExcel is
                        // given startRow 7, so the height, wrap, fill and bold settings must
                        // target the same row the export starts at.
                        op.SetRowHeight(wb, sheetName, 7, 44);
                        op.TextWrap(wb, sheetName, "A7:H7", true);
                        op.SetCellBackgroundColor(wb, sheetName, "A7:H7", "#DDD9C4");
                        op.FontBold(wb, sheetName, "A7:H7", true);

                        var dt = ToCekiListesiDataTable(master.LoadingLists);
                        op.ExportDataToExcel(dt, wb, sheetName, startRow: 7, startColumn: 1);

                        op.TextWrap(wb, sheetName, "A7:H7", true);
                        // Rows from 8 on receive shrink-to-fit one at a time: with count 3 the
                        // loop visits rows 8, 9 and 10 and stops when rowCount reaches 11.
                        int rowCount = 8;
                        do
                        {
                            // The range string is built per row, e.g. "A8:H8", so every call
                            // covers one whole row across the eight table columns.
                            op.ShrinkToFit(wb, sheetName, "A" + rowCount.ToString() + ":H" + rowCount.ToString(), true);
                            rowCount++;
                        } while (rowCount < count + 8);

                        // ToBytes is called inside the using block, before the workbook is
                        // disposed; only the returned byte array leaves the lambda.
                        return ExcelSheetMethods.ToBytes(wb);
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception from the logo lookup, the Task.Run body or the serialisation ends
                // here, so the caller gets either complete bytes or null, never a partly built
                // workbook.
                return FailBytes(ex, MethodBase.GetCurrentMethod()?.Name ?? "export");
            }
        }

        /// <summary>
        /// Builds one typed column per public property of T, unwrapping Nullable&lt;X&gt; to X
        /// because DataTable columns cannot be declared with a Nullable type. The table is named
        /// after T, and column order follows whatever order GetProperties returns.
        /// </summary>
        private static System.Data.DataTable ToDataTable<T>(List<T> items)
        {
            var t = new System.Data.DataTable(typeof(T).Name);
            var props = typeof(T).GetProperties();
            foreach (var p in props) t.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            foreach (var i in items)
            {
                var row = new object[props.Length];
                // A null property value is stored as DBNull.Value, the marker DataTable uses for a
                // missing value, instead of a CLR null.
                for (int j = 0; j < props.Length; j++) row[j] = props[j].GetValue(i) ?? System.DBNull.Value;
                t.Rows.Add(row);
            }
            return t;
        }

        /// <summary>
        /// Builds the eleven text columns of the packing-list table. Their order fixes the sheet
        /// letters A..K that ExportPackingListToExcelAsync formats and totals by letter, for
        /// example Quantity lands in F and Volume in K.
        /// </summary>
        private static System.Data.DataTable ToPackingListDataTable(List<PackingList> items)
        {
            var t = new System.Data.DataTable(typeof(PackingList).Name);
            // Columns are created with the localized header text and rows later address them
            // through the same Localizer.Get calls, so a key must translate identically both
            // times; two keys that translate to the same text make Columns.Add throw
            // DuplicateNameException.
            t.Columns.Add(Localizer.Get("Item No"));
            t.Columns.Add(Localizer.Get("Item Code"));
            t.Columns.Add(Localizer.Get("HS. Code"));
            t.Columns.Add(Localizer.Get("Description"));
            t.Columns.Add(Localizer.Get("DESCRIPTION TR"));
            t.Columns.Add(Localizer.Get("Quantity"));
            t.Columns.Add(Localizer.Get("Case"));
            t.Columns.Add(Localizer.Get("Pack No"));
            t.Columns.Add(Localizer.Get("Net Weight"));
            t.Columns.Add(Localizer.Get("Gross Weight"));
            t.Columns.Add(Localizer.Get("Volume"));

            // cekiSirasi is the 1-based row number shown in the first column; eklenenToplam counts
            // the packages already numbered by earlier rows, so each row's package numbers
            // continue where the previous row stopped.
            int cekiSirasi = 1;
            int eklenenToplam = 0;
            string packageNumbers = string.Empty;

            foreach (var i in items)
            {
                var row = t.NewRow();
                row[Localizer.Get("Item No")]       = cekiSirasi.ToString();
                row[Localizer.Get("Item Code")]     = i.ItemCode;
                row[Localizer.Get("HS. Code")]      = i.HSCode;
                row[Localizer.Get("Description")]   = i.Description;
                row[Localizer.Get("DESCRIPTION TR")]   = i.DescriptionTR;
                // Quantity and unit are joined into one text cell, e.g. 12 and "PCS" give "12
                // PCS"; the sheet's Quantity total is summed from the source objects, not from
                // this text.
                row[Localizer.Get("Quantity")]  = string.Format("{0} {1}", i.Quantity.ToString(),i.UnitType);
                row[Localizer.Get("Case")]      = i.Case;

                // Every package number of the row is listed: a row with Case 3 after 2 earlier
                // packages appends "3-", "4-", "5-" and ends up as "3-4-5" once the trailing dash
                // is cut.
                packageNumbers = string.Empty;
                for (int j = eklenenToplam + 1; j <= eklenenToplam + i.Case; j++)
                    packageNumbers += string.Format("{0}-", j);
                // With Case 0 the loop adds nothing, the string stays empty and the trim is
                // skipped, so the Pack No cell is blank.
                if (packageNumbers.Length > 0)
                    packageNumbers = packageNumbers[..^1];

                row[Localizer.Get("Pack No")]   = packageNumbers;
                row[Localizer.Get("Net Weight")]    = i.NetWeight.ToString();
                row[Localizer.Get("Gross Weight")]  = i.GrossWeight.ToString();
                row[Localizer.Get("Volume")]        = i.Volume.ToString();

                t.Rows.Add(row);
                cekiSirasi++;
                // The running total grows only after the row is written, so the next row's
                // numbering starts at eklenenToplam + 1.
                eklenenToplam += i.Case;
            }

            return t;
        }

        /// <summary>
        /// Builds the 22-column table for the detailed loading list. Column order here fixes the
        /// sheet letters A..V; inserting or removing a column shifts every width and every total
        /// cell that ExportLoadingListToExcelAsync sets by letter.
        /// </summary>
        private static System.Data.DataTable ToLoadingListDataTable(List<LoadingList> items)
        {
            var t = new System.Data.DataTable(typeof(LoadingList).Name);
            t.Columns.Add(Localizer.Get("Item No"));
            t.Columns.Add(Localizer.Get("Customer Order Number"));
            t.Columns.Add(Localizer.Get("PO No"));
            t.Columns.Add(Localizer.Get("Image"));
            t.Columns.Add(Localizer.Get("Item Code"));
            t.Columns.Add(Localizer.Get("HS Code"));
            t.Columns.Add(Localizer.Get("Description"));
            t.Columns.Add(Localizer.Get("Item"));
            t.Columns.Add(Localizer.Get("TR"));
            t.Columns.Add(Localizer.Get("Size"));
            t.Columns.Add(Localizer.Get("FINISH"));
            t.Columns.Add(Localizer.Get("FABRIC"));
            t.Columns.Add(Localizer.Get("DESCRIPTION FABRIC"));
            t.Columns.Add(Localizer.Get("Quantity"));
            t.Columns.Add(Localizer.Get("Unit"));
            t.Columns.Add(Localizer.Get("Unit Price (USD)"));
            t.Columns.Add(Localizer.Get("Total (USD)"));
            t.Columns.Add(Localizer.Get("Case"));
            t.Columns.Add(Localizer.Get("Pack No"));
            t.Columns.Add(Localizer.Get("Net Weight"));
            t.Columns.Add(Localizer.Get("Gross Weight"));
            t.Columns.Add(Localizer.Get("Volume"));

            int cekiSirasi = 1;
            int eklenenToplam = 0;
            string packageNumbers = string.Empty;

            foreach (var i in items)
            {
                var row = t.NewRow();
                row[Localizer.Get("Item No")]       = cekiSirasi.ToString();
                row[Localizer.Get("Customer Order Number")] = i.CustomerOrderNo;
                row[Localizer.Get("PO No")]         = i.PONo;
                // ImagePath goes into the cell as plain text; no picture is inserted for it.
                row[Localizer.Get("Image")]         = i.ImagePath;
                row[Localizer.Get("Item Code")]     = i.ItemCode;
                row[Localizer.Get("HS Code")]       = i.HSCode;
                row[Localizer.Get("Description")]   = i.Description;
                row[Localizer.Get("Item")]          = i.Type;
                row[Localizer.Get("TR")]            = i.Type;
                row[Localizer.Get("Size")]          = i.Size;
                row[Localizer.Get("FINISH")]        = i.Finish;
                row[Localizer.Get("FABRIC")]        = i.Fabric;
                row[Localizer.Get("DESCRIPTION FABRIC")] = i.DescriptionFabric;
                row[Localizer.Get("Quantity")]      = i.Quantity.ToString();
                row[Localizer.Get("Unit")]          = i.UnitType;
                row[Localizer.Get("Unit Price (USD)")]   = i.UnitPriceUSD.ToString();
                // The line total is computed here as UnitPriceUSD times Quantity, e.g. 12.5 × 4
                // gives "50", and turned into text with the current culture's number format.
                row[Localizer.Get("Total (USD)")]        = (i.UnitPriceUSD * i.Quantity).ToString();
                row[Localizer.Get("Case")]          = i.Case.ToString();

                // Same exhaustive numbering as the packing list: a row with Case 2 after 5 earlier
                // packages gets "6-7".
                packageNumbers = string.Empty;
                for (int j = eklenenToplam + 1; j <= eklenenToplam + i.Case; j++)
                    packageNumbers += string.Format("{0}-", j);
                if (packageNumbers.Length > 0)
                    packageNumbers = packageNumbers[..^1];

                row[Localizer.Get("Pack No")]   = packageNumbers;
                row[Localizer.Get("Net Weight")]    = i.NetWeight.ToString();
                row[Localizer.Get("Gross Weight")]  = i.GrossWeight.ToString();
                row[Localizer.Get("Volume")]        = i.Volume.ToString();

                t.Rows.Add(row);
                cekiSirasi++;
                eklenenToplam += i.Case;
            }

            return t;
        }

        /// <summary>
        /// Builds the eight-column check list table. Unlike the packing and loading tables, the
        /// package sequence is shortened to a range instead of listing every number.
        /// </summary>
        private static System.Data.DataTable ToCekiListesiDataTable(List<LoadingList> items)
        {
            var t = new System.Data.DataTable(typeof(LoadingList).Name);
            t.Columns.Add(Localizer.Get("Row No"));
            t.Columns.Add(Localizer.Get("Customer Order Number"));
            t.Columns.Add(Localizer.Get("Customer Name"));
            t.Columns.Add(Localizer.Get("Product Code"));
            t.Columns.Add(Localizer.Get("Product Name"));
            t.Columns.Add(Localizer.Get("Quantity"));
            t.Columns.Add(Localizer.Get("Package Quantity"));
            t.Columns.Add(Localizer.Get("Package Sequence"));

            int cekiSirasi = 1;
            int eklenenToplam = 0;
            string packageNumbers = string.Empty;

            foreach (var i in items)
            {
                var row = t.NewRow();
                row[Localizer.Get("Row No")]                     = cekiSirasi.ToString();
                row[Localizer.Get("Customer Order Number")]      = i.CustomerOrderNo;
                row[Localizer.Get("Customer Name")]              = i.CustomerName;
                row[Localizer.Get("Product Code")]               = i.StockCode;
                row[Localizer.Get("Product Name")]               = i.StockName;
                row[Localizer.Get("Quantity")]                   = i.Quantity.ToString();
                row[Localizer.Get("Package Quantity")]           = i.Case.ToString();

                packageNumbers = string.Empty;
                // Cases 1, 2 and 4 in consecutive rows give "1", "2-3" and "4...7"; a Case of 0
                // falls to the last branch, writes "0" and leaves the running total unchanged.
                if (i.Case == 1)
                    packageNumbers = (eklenenToplam + 1).ToString();
                else if (i.Case == 2)
                    packageNumbers = $"{eklenenToplam + 1}-{eklenenToplam + 2}";
                else if (i.Case >= 3)
                    packageNumbers = $"{eklenenToplam + 1}...{eklenenToplam + i.Case}";
                else
                    packageNumbers = "0";

                row[Localizer.Get("Package Sequence")] = packageNumbers;

                t.Rows.Add(row);
                cekiSirasi++;
                eklenenToplam += i.Case;
            }

            return t;
        }

        #endregion

        #region Yükleme Listesi (Loading Sheet)

        /// <summary>
        /// Follows the same layout as the check list export: title band A1:H4, styled band and
        /// table start at row 7, eight columns A..H. It is titled as a loading list and filled from
        /// ToYuklemeListesiDataTable, whose columns and sequence rules match
        /// ToCekiListesiDataTable, so a layout change made in one of these two exports usually
        /// belongs in the other as well.
        /// </summary>
        public async Task<byte[]> ExportYuklemeListesiToExcelAsync(LoadingListMaster master)
        {
            try
            {
                var logoPath = await GetLogoPathAsync();
                return await Task.Run(() =>
                {
                    ExcelSheetMethods op = new();
                    // The localized title plus the shipment code forms the sheet name; the title
                    // band in A1 shows the code first and the localized text second.
                    string sheetName = ExcelSheetName.Safe(Localizer.Get("Loading List") + master.ShipmentOrderCode);

                    using (var wb = new XLWorkbook())
                    {
                        wb.Worksheets.Add(sheetName);

                        if (!string.IsNullOrEmpty(logoPath))
                            op.InsertImage(wb, sheetName, logoPath, "logo",
                                contentIndex: 8, headerFooterIndex: 1, pictureWidth: 50, pictureHeight: 50);

                        // Widths for A..H match the eight columns of ToYuklemeListesiDataTable, in
                        // the same order as the check list.
                        op.SetColumnWidth(wb, sheetName, 1, 6);
                        op.SetColumnWidth(wb, sheetName, 2, 23);
                        op.SetColumnWidth(wb, sheetName, 3, 33);
                        op.SetColumnWidth(wb, sheetName, 4, 23);
                        op.SetColumnWidth(wb, sheetName, 5, 33);
                        op.SetColumnWidth(wb, sheetName, 6, 7);
                        op.SetColumnWidth(wb, sheetName, 7, 7);
                        op.SetColumnWidth(wb, sheetName, 8, 7);

                        op.MergeAndCenterCells(wb, sheetName, "A1:H4");
                        op.WriteTextToCell(wb, sheetName, "A1", $"{master.ShipmentOrderCode} {Localizer.Get("Loading List")}", "Calibri", 11, "#000000", true);

                        // count bounds the shrink loop below to the rows the table writes after
                        // row 7.
                        int count = master.LoadingLists.Count;
                        op.SetRowHeight(wb, sheetName, 7, 44);
                        op.TextWrap(wb, sheetName, "A7:H7", true);
                        op.SetCellBackgroundColor(wb, sheetName, "A7:H7", "#DDD9C4");
                        op.FontBold(wb, sheetName, "A7:H7", true);

                        // The table is built inside the Task.Run body, so its Localizer lookups
                        // also run on the pool thread.
                        var dt = ToYuklemeListesiDataTable(master.LoadingLists);
                        op.ExportDataToExcel(dt, wb, sheetName, startRow: 7, startColumn: 1);

                        op.TextWrap(wb, sheetName, "A7:H7", true);
                        // With count 2 the loop shrinks rows 8 and 9 and stops when rowCount
                        // reaches 10.
                        int rowCount = 8;
                        do
                        {
                            op.ShrinkToFit(wb, sheetName, "A" + rowCount.ToString() + ":H" + rowCount.ToString(), true);
                            rowCount++;
                        } while (rowCount < count + 8);

                        return ExcelSheetMethods.ToBytes(wb);
                    }
                });
            }
            catch (Exception ex)
            {
                // The caught exception's message becomes LastError and the caller receives null
                // instead of bytes.
                return FailBytes(ex, MethodBase.GetCurrentMethod()?.Name ?? "export");
            }
        }

        #endregion

        #region Loading List

        /// <summary>
        /// Builds the detailed loading list: a merged company header in rows 1 to 7, customer and
        /// document label blocks in rows 9 to 18, the 22-column table from row 19, then totals,
        /// notes, bank labels and terms text placed at offsets from the number of lines, so they
        /// always follow the table whatever its length.
        /// </summary>
        public async Task<byte[]> ExportLoadingListToExcelAsync(LoadingListMaster master)
        {
            try
            {
                var logoPath = await GetLogoPathAsync();
                return await Task.Run(() =>
                {
                    ExcelSheetMethods op = new();
                    string sheetName = ExcelSheetName.Safe(Localizer.Get("Loading List") + master.ShipmentOrderCode);

                    using (var wb = new XLWorkbook())
                    {
                        wb.Worksheets.Add(sheetName);
                        // Widths are set for columns 1 to 23 (A..W), the same span as the merged
                        // header rows A1:W1 to A7:W7 and the header band A19:W19.
                        op.SetColumnWidth(wb, sheetName, 1, 8);
                        op.SetColumnWidth(wb, sheetName, 2, 18);
                        op.SetColumnWidth(wb, sheetName, 3, 8);
                        op.SetColumnWidth(wb, sheetName, 4, 32);
                        op.SetColumnWidth(wb, sheetName, 5, 19);
                        op.SetColumnWidth(wb, sheetName, 6, 16);
                        op.SetColumnWidth(wb, sheetName, 7, 13);
                        op.SetColumnWidth(wb, sheetName, 8, 18);
                        op.SetColumnWidth(wb, sheetName, 9, 14);
                        op.SetColumnWidth(wb, sheetName, 10, 16);
                        op.SetColumnWidth(wb, sheetName, 11, 0);
                        op.SetColumnWidth(wb, sheetName, 12, 0);
                        op.SetColumnWidth(wb, sheetName, 13, 0);
                        op.SetColumnWidth(wb, sheetName, 14, 8);
                        op.SetColumnWidth(wb, sheetName, 15, 8);
                        op.SetColumnWidth(wb, sheetName, 16, 0);
                        op.SetColumnWidth(wb, sheetName, 17, 0);
                        op.SetColumnWidth(wb, sheetName, 18, 8);
                        op.SetColumnWidth(wb, sheetName, 19, 11);
                        op.SetColumnWidth(wb, sheetName, 20, 12);
                        op.SetColumnWidth(wb, sheetName, 21, 12);
                        op.SetColumnWidth(wb, sheetName, 22, 0);
                        op.SetColumnWidth(wb, sheetName, 23, 0);

                        // One picture per sheet here, so the fixed name "logo" is enough.
                        if (!string.IsNullOrEmpty(logoPath))
                            op.InsertImage(wb, sheetName, logoPath, "logo", contentIndex: 17, headerFooterIndex: 1,pictureWidth:57  ,pictureHeight:57);

                        // Company block.
                        op.MergeAndCenterCells(wb, sheetName, "A1:W1");
                        // Each of rows 1 to 7 is merged across A..W on its own, so every company
                        // line is centred over the full table width.
                        op.MergeAndCenterCells(wb, sheetName, "A2:W2");
                        op.MergeAndCenterCells(wb, sheetName, "A3:W3");
                        op.MergeAndCenterCells(wb, sheetName, "A4:W4");
                        op.MergeAndCenterCells(wb, sheetName, "A5:W5");
                        op.MergeAndCenterCells(wb, sheetName, "A6:W6");
                        op.MergeAndCenterCells(wb, sheetName, "A7:W7");

                        // Label (col A) / value (col C) merges for the customer block; mirrored in cols J..U.
                        op.MergeAndRightAlignCells(wb, sheetName, "A9:B9");
                        // The label merges A:B sit next to the value merges C:F on the same rows 9
                        // to 14.
                        op.MergeAndRightAlignCells(wb, sheetName, "A10:B10");
                        op.MergeAndRightAlignCells(wb, sheetName, "A11:B11");
                        op.MergeAndRightAlignCells(wb, sheetName, "A12:B12");
                        op.MergeAndRightAlignCells(wb, sheetName, "A13:B13");
                        op.MergeAndRightAlignCells(wb, sheetName, "A14:B14");

                        op.MergeAndLeftAlignCells(wb, sheetName, "C9:F9");
                        op.MergeAndLeftAlignCells(wb, sheetName, "C10:F10");
                        op.MergeAndLeftAlignCells(wb, sheetName, "C11:F11");
                        op.MergeAndLeftAlignCells(wb, sheetName, "C12:F12");
                        op.MergeAndLeftAlignCells(wb, sheetName, "C13:F13");
                        op.MergeAndLeftAlignCells(wb, sheetName, "C14:F14");

                        op.MergeAndRightAlignCells(wb, sheetName, "J9:P9");
                        op.MergeAndRightAlignCells(wb, sheetName, "J10:P10");
                        op.MergeAndRightAlignCells(wb, sheetName, "J11:P11");
                        op.MergeAndRightAlignCells(wb, sheetName, "J12:P12");
                        op.MergeAndRightAlignCells(wb, sheetName, "J14:P14");
                        op.MergeAndRightAlignCells(wb, sheetName, "J15:P15");
                        op.MergeAndRightAlignCells(wb, sheetName, "J16:P16");
                        op.MergeAndRightAlignCells(wb, sheetName, "J17:P17");
                        op.MergeAndRightAlignCells(wb, sheetName, "J18:P18");

                        op.MergeAndLeftAlignCells(wb, sheetName, "R9:U9");
                        op.MergeAndLeftAlignCells(wb, sheetName, "R10:U10");
                        op.MergeAndLeftAlignCells(wb, sheetName, "R11:U11");
                        op.MergeAndLeftAlignCells(wb, sheetName, "R12:U12");
                        op.MergeAndLeftAlignCells(wb, sheetName, "R13:U13");
                        op.MergeAndLeftAlignCells(wb, sheetName, "R14:U14");
                        op.MergeAndLeftAlignCells(wb, sheetName, "R15:U15");
                        op.MergeAndLeftAlignCells(wb, sheetName, "R16:U16");
                        op.MergeAndLeftAlignCells(wb, sheetName, "R17:U17");
                        op.MergeAndLeftAlignCells(wb, sheetName, "R18:U18");

                        // Shrink-to-fit is set on the first cell of each merged value range; in a
                        // merged range Excel keeps content and alignment in that top-left cell.
                        op.ShrinkToFit(wb, sheetName, "C9", true);
                        op.ShrinkToFit(wb, sheetName, "C10", true);
                        op.ShrinkToFit(wb, sheetName, "C11", true);
                        op.ShrinkToFit(wb, sheetName, "C12", true);
                        op.ShrinkToFit(wb, sheetName, "C13", true);
                        op.ShrinkToFit(wb, sheetName, "C14", true);
                        op.ShrinkToFit(wb, sheetName, "J9", true);
                        op.ShrinkToFit(wb, sheetName, "J10", true);
                        op.ShrinkToFit(wb, sheetName, "J11", true);
                        op.ShrinkToFit(wb, sheetName, "J12", true);
                        op.ShrinkToFit(wb, sheetName, "J13", true);
                        op.ShrinkToFit(wb, sheetName, "J14", true);
                        op.ShrinkToFit(wb, sheetName, "J15", true);
                        op.ShrinkToFit(wb, sheetName, "J16", true);
                        op.ShrinkToFit(wb, sheetName, "J17", true);
                        op.ShrinkToFit(wb, sheetName, "J18", true);
                        op.ShrinkToFit(wb, sheetName, "R9", true);
                        op.ShrinkToFit(wb, sheetName, "R10", true);
                        op.ShrinkToFit(wb, sheetName, "R11", true);
                        op.ShrinkToFit(wb, sheetName, "R12", true);
                        op.ShrinkToFit(wb, sheetName, "R13", true);
                        op.ShrinkToFit(wb, sheetName, "R14", true);
                        op.ShrinkToFit(wb, sheetName, "R15", true);
                        op.ShrinkToFit(wb, sheetName, "R16", true);
                        op.ShrinkToFit(wb, sheetName, "R17", true);
                        op.ShrinkToFit(wb, sheetName, "R18", true);

                        // Company block contents.
                        op.WriteTextToCell(wb, sheetName, "A1", "ATELYE EVVARA", "Calibri", 11, "#000000", true);
                        // The company lines are literal strings, not localized and not read from
                        // the model; the packing list export writes the same lines, so a change of
                        // issuer text has to be made in both places.
                        op.WriteTextToCell(wb, sheetName, "A2", "DEKORASYON VE MOBILYA SANAYI VE TICARET LTD STI", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "A3", "EXAMPLE MAH. 100 SOK. NO:1 00000 EXAMPLE CITY TURKEY", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "A4", "VAT -0000000000", "Calibri", 11, "#000000", true);

                        // Row 6 carries the sheet title at 16 pt, larger than the 11 pt used
                        // everywhere else in the header.
                        op.WriteTextToCell(wb, sheetName, "A6", Localizer.Get("Loading List"), "Calibri", 16, "#000000", true);

                        // Customer block (left): company name / address / email / phone / trade licence no.
                        op.WriteTextToCell(wb, sheetName, "A9", Localizer.Get("Company Name") + ":", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "A10", Localizer.Get("Address") + ":", "Calibri", 11, "#000000", false);
                        // A11 gets an empty label so the second address line written to C11 has no
                        // caption of its own.
                        op.WriteTextToCell(wb, sheetName, "A11", "", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "A12", Localizer.Get("Email") + ":", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "A13", Localizer.Get("Phone") + ":", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "A14", Localizer.Get("Trade License No") + ":", "Calibri", 11, "#000000", false);

                        // Values next to each label.
                        op.WriteTextToCell(wb, sheetName, "C9", master.CustomerName.ToString(), "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "C10", master.CustomerAddress, "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "C11", master.CustomerAddress2, "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "C12", master.Email, "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "C13", master.Phone, "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "C14", master.TradeLicenceNo, "Calibri", 11, "#000000", false);

                        // Right labels (col G) — date / invoice no / PO / payment term / delivery / vessel / container.
                        op.WriteTextToCell(wb, sheetName, "G9", Localizer.Get("Date") + ":", "Calibri", 11, "#000000", false);
                        // Invoice No is the only bold label in the right-hand column.
                        op.WriteTextToCell(wb, sheetName, "G10", Localizer.Get("Invoice No") + ":", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "G11", Localizer.Get("PO No") + ":", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "G12", Localizer.Get("Payment Term") + ":", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "G13", Localizer.Get("Delivery Term") + ":", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "G14", Localizer.Get("Vessel & Voyage No") + " :", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "G15", Localizer.Get("Container No") + ":", "Calibri", 11, "#000000", false);

                        // Row 19 receives its border, fill and bold font before the table is
                        // exported there, in the same order as in the smaller lists.
                        op.AddBottomBorder(wb, sheetName, "A19:W19");

                        // count positions everything after the table: border on count + 19, totals
                        // on count + 20, notes on count + 24, bank labels from count + 27 to count
                        // + 35 and terms text from count + 40 to count + 52. With 5 lines the
                        // totals sit on row 25 and the notes label on row 29.
                        int count = master.LoadingLists.Count;
                        op.SetRowHeight(wb, sheetName, 19, 44);
                        op.SetCellBackgroundColor(wb, sheetName, "A19:W19", "#DDD9C4");
                        op.FontBold(wb, sheetName, "A19:W19", true);

                        var dt = ToLoadingListDataTable(master.LoadingLists);
                        op.ExportDataToExcel(dt, wb, sheetName, startRow: 19, startColumn: 1);

                        op.TextWrap(wb, sheetName, "A19:W19", true);
                        int rowCount = 20;
                        do
                        {
                            op.ShrinkToFit(wb, sheetName, "A" + rowCount + ":W" + rowCount, true);
                            rowCount++;
                        } while (rowCount < count + 19);

                        // Bottom border under row count + 19, the last data row when the table's
                        // rows start at 20; with 5 lines that is row 24.
                        op.AddBottomBorder(wb, sheetName, "A" + (count + 19) + ":W" + (count + 19));
                        // The table's first row A19:W19 is centred after the data has been written
                        // into it.
                        op.CenterCells(wb, sheetName, "A19:W19");

                        // The totals band is row count + 20, directly below the bordered last
                        // line, and its fill and right alignment cover H..W.
                        op.MergeAndRightAlignCells(wb, sheetName, "H" + (count + 20) + ":H" + (count + 20));
                        op.SetCellBackgroundColor(wb, sheetName, "H" + (count + 20) + ":W" + (count + 20), "#DDD9C4");
                        op.RightAlignCells(wb, sheetName, "H" + (count + 20) + ":W" + (count + 20));

                        // ToUpper uses the current culture, so under a Turkish culture a lowercase
                        // "i" in the localized word becomes a dotted capital "İ".
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 20), Localizer.Get("Total").ToUpper() + ":", "Calibri", 11, "#000000", true);
                        // Column N is the 14th column (Quantity), Q the 17th (Total USD), R the
                        // 18th (Case) and V the 22nd (Volume). Each total must stay aligned with
                        // the column of the row table it sums.
                        op.WriteTextToCell(wb, sheetName, "N" + (count + 20), master.LoadingLists.Sum(i => i.Quantity).ToString(), "Calibri", 11, "#000000", true);
                        // TotalPriceUSD is summed from the source lines and written with a literal
                        // "$" prefix, so this cell is passed as text rather than as a bare number.
                        op.WriteTextToCell(wb, sheetName, "Q" + (count + 20), "$" + master.LoadingLists.Sum(p => p.TotalPriceUSD).ToString(), "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "R" + (count + 20), master.LoadingLists.Sum(p => p.Case).ToString(), "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "V" + (count + 20), master.LoadingLists.Sum(p => p.Volume).ToString(), "Calibri", 11, "#000000", true);

                        // Footer notes (col H).
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 24), Localizer.Get("Notes") + ":", "Calibri", 11, "#000000", true);
                        // The border spans H..R on the notes row, the same columns the terms text
                        // below is written in.
                        op.AddBottomBorder(wb, sheetName, "H" + (count + 24) + ":R" + (count + 24));

                        // Bank Details and Signature share row count + 27; only the signature cell
                        // O receives its own bottom border.
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 27), Localizer.Get("Bank Details") + ":", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "O" + (count + 27), Localizer.Get("Signature") + ":", "Calibri", 11, "#000000", true);
                        op.AddBottomBorder(wb, sheetName, "O" + (count + 27));

                        // Bank labels go in column H, one per row from count + 28 to count + 35;
                        // the ?? "" keeps a null lookup result from reaching the cell writer.
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 28), Localizer.Get("Beneficiary") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 29), Localizer.Get("Bank") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 30), Localizer.Get("Branch") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 31), Localizer.Get("Branch Code") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 32), Localizer.Get("SWIFT") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 33), Localizer.Get("USD Account") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 34), Localizer.Get("Account Number") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 35), Localizer.Get("IBAN") ?? "", "Calibri", 11, "#000000", true);

                        // Only the beneficiary row receives a value, written one column to the
                        // right of its label.
                        op.WriteTextToCell(wb, sheetName, "I" + (count + 28), "ATELYE EVVARA DEKORASYON VE MOBİLYA SAN TIC LTD ŞTİ", "Calibri", 11, "#000000", false);

                        // Terms are split across fixed rows in column H, count + 40 onwards, with
                        // bold headings and regular body lines; a longer sentence needs its own
                        // row and shifts every row number after it.
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 40), "• TRANSPORT", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 41), "Standard delivery of the goods is Ex-Work Izmir, Turkey and goods are carried at customers’ own risk. All", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 42), "freight and insurance will be the responsibility of Purchaser.", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 43), "• CANCELLATIONS", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 44), "Purchaser's Sales Order shall not be subject to cancellation, changes or reductions in amount, or suspension", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 45), "of deliveries once the order and down payment is confirmed.", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 46), "• TOLERANCES", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 47), "Finishes supplied at different times can never match exactly and By Evvara takes no responsibility for any", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 48), "differences. By Evvara reserves the right to introduce anytime technical and/or aesthetical changes in their", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 49), "models without being bound to give prior notice.", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 50), "• CLIENT’S FABRIC", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 51), "Fabric belonging to the client has to be delivered in rolls and free port. The right and wrong side as well as", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, "H" + (count + 52), "the top/bottom has to be indicated on the fabric. By Evvara reserves the right to check the suitability of it to its", "Calibri", 11, "#000000", false);

                        return ExcelSheetMethods.ToBytes(wb);
                    }
                });
            }
            catch (Exception ex)
            {
                return FailBytes(ex, MethodBase.GetCurrentMethod()?.Name ?? "export");
            }
        }

        #endregion

        #region Package Label

        /// <summary>
        /// Builds one printable label per PackingLists entry, stacked vertically on a single sheet
        /// in 18-row blocks. Each label shows shipper, consignee, order references, item data and
        /// the package numbers it covers, with numbering that continues across labels through the
        /// running counter i1.
        /// </summary>
        public async Task<byte[]> ExportPackageLabelToExcelAsync(PackingListMaster master)
        {
            try
            {
                var logoPath = await GetLogoPathAsync();
                return await Task.Run(() =>
                {
                    ExcelSheetMethods op = new();
                    string sheetName = ExcelSheetName.Safe(Localizer.Get("Package Label") + master.ShipmentOrderCode);

                    // using var disposes the workbook at the end of the lambda, after ToBytes has
                    // produced the returned bytes.
                    using var wb = new XLWorkbook();
                    wb.Worksheets.Add(sheetName);

                    // Package numbers continue from label to label: ToplamPaketAdedi values of 1,
                    // 3 and 2 give "1", "2...4" and "5-6".
                    int i1 = 0;  // running case counter
                    for (int i = 0; i < master.PackingLists.Count; i++)
                    {
                        var p1 = master.PackingLists[i];

                        op.SetColumnWidth(wb, sheetName, i * 18 + 1, 42);
                        op.SetColumnWidth(wb, sheetName, i * 18 + 2, 26);
                        op.SetColumnWidth(wb, sheetName, i * 18 + 3, 26);
                        op.SetColumnWidth(wb, sheetName, i * 18 + 4, 28);

                        // Each label occupies 18 rows: A1..D8 (info block) + border + item band 9..17.
                        op.SetRowHeight(wb, sheetName, i * 18 + 1, 18);
                        // Inside each block, row 3 (6 pt) is a thin spacer between the shipper and
                        // consignee lines, row 10 (156 pt) is the tall row holding model and type,
                        // and row 17 (66 pt) holds the origin and package numbers.
                        op.SetRowHeight(wb, sheetName, i * 18 + 2, 18);
                        op.SetRowHeight(wb, sheetName, i * 18 + 3, 6);
                        op.SetRowHeight(wb, sheetName, i * 18 + 4, 18);
                        op.SetRowHeight(wb, sheetName, i * 18 + 5, 18);
                        op.SetRowHeight(wb, sheetName, i * 18 + 6, 18);
                        op.SetRowHeight(wb, sheetName, i * 18 + 7, 18);
                        op.SetRowHeight(wb, sheetName, i * 18 + 8, 13);
                        op.SetRowHeight(wb, sheetName, i * 18 + 9, 26);
                        op.SetRowHeight(wb, sheetName, i * 18 + 10, 156);
                        op.SetRowHeight(wb, sheetName, i * 18 + 11, 22);
                        op.SetRowHeight(wb, sheetName, i * 18 + 12, 22);
                        op.SetRowHeight(wb, sheetName, i * 18 + 13, 22);
                        op.SetRowHeight(wb, sheetName, i * 18 + 14, 22);
                        op.SetRowHeight(wb, sheetName, i * 18 + 15, 22);
                        op.SetRowHeight(wb, sheetName, i * 18 + 16, 33);
                        op.SetRowHeight(wb, sheetName, i * 18 + 17, 66);
                        op.SetRowHeight(wb, sheetName, i * 18 + 18, 26);

                        // Ranges are built from the block offset i * 18: for i = 2 the fill covers
                        // A37:D44 and the border A45:D53.
                        op.SetCellBackgroundColor(wb, sheetName, $"A{i * 18 + 1} : D{i * 18 + 8}", "#ffffff");
                        op.AddBorder(wb, sheetName, $"A{i * 18 + 9} : D{i * 18 + 17}");

                        // Each label gets its own picture name, logo0, logo1 and so on, anchored
                        // at its block's first row, so the same image file is inserted once per
                        // label.
                        if (!string.IsNullOrEmpty(logoPath))
                            op.InsertImage(wb, sheetName, logoPath, $"logo{i}", contentIndex: 4, headerFooterIndex: i * 18 + 1, pictureWidth: 57, pictureHeight: 57);

                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 2}", Localizer.Get("Shipper") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 4}", Localizer.Get("Consignee") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 5}", Localizer.Get("Address") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 6}", Localizer.Get("Client") ?? "", "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 7}", Localizer.Get("PO / Order No") ?? "", "Calibri", 11, "#000000", true);

                        // The shipper value is a fixed literal, not taken from the model.
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 2}", "BY TALDELIX", "Calibri", 11, "#000000", true);
                        // Consignee and Client both show master.CustomerName, while the address
                        // comes from the individual line p1, so labels of one master can carry
                        // different addresses.
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 4}", master.CustomerName, "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 5}", p1.Address, "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 6}", master.CustomerName, "Calibri", 11, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 7}", master.POno, "Calibri", 11, "#000000", true);
                        // Customer's own order code goes into column C on the same row.
                        op.WriteTextToCell(wb, sheetName, $"C{i * 18 + 7}", p1.CustomerOrderCode, "Calibri", 11, "#000000", true);

                        // Separator before the item block.
                        op.AddBottomBorderThick(wb, sheetName, $"A{i * 18 + 8}:D{i * 18 + 8}");

                        // Item block: header row, item name row, size/description rows.
                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 9}", Localizer.Get("Image") ?? "", "Calibri", 13, "#000000", false);
                        // The item header row uses 13 pt, as do the item values below, while the
                        // shipper block above uses 11 pt.
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 9}", Localizer.Get("Name") ?? "", "Calibri", 13, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, $"C{i * 18 + 9}", Localizer.Get("Item") ?? "", "Calibri", 13, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, $"D{i * 18 + 9}", "TR", "Calibri", 13, "#000000", false);

                        // Model goes under the Name header and Type under both the Item and the TR
                        // headers.
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 10}", p1.Model, "Calibri", 13, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, $"C{i * 18 + 10}", p1.Type, "Calibri", 13, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, $"D{i * 18 + 10}", p1.Type, "Calibri", 13, "#000000", false);

                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 11}", Localizer.Get("HS Code") ?? "", "Calibri", 13, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 12}", Localizer.Get("Size") ?? "", "Calibri", 13, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 15}", Localizer.Get("Description") ?? "", "Calibri", 13, "#000000", true);

                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 11}", p1.HSCode, "Calibri", 11, "#000000", true);
                        // A null Size prints "STD"; an empty string is written unchanged and shows
                        // an empty cell.
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 12}", p1.Size ?? "STD", "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 13}", string.Empty, "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 14}", string.Empty, "Calibri", 11, "#000000", false);
                        op.WriteTextToCell(wb, sheetName, $"B{i * 18 + 15}", p1.Description, "Calibri", 13, "#000000", false);

                        // Columns A and B are merged on rows 16 and 17 of the block, so the origin
                        // caption and value span two columns and leave C and D for the package
                        // range and count.
                        op.MergeAndCenterCells(wb, sheetName, $"A{i * 18 + 16}:B{i * 18 + 16}");
                        op.MergeAndCenterCells(wb, sheetName, $"A{i * 18 + 17}:B{i * 18 + 17}");

                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 16}", Localizer.Get("Country of Origin") ?? "", "Calibri", 13, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"C{i * 18 + 16}", Localizer.Get("Pack No") ?? "", "Calibri", 13, "#000000", true);
                        op.WriteTextToCell(wb, sheetName, $"D{i * 18 + 16}", Localizer.Get("Case") ?? "", "Calibri", 13, "#000000", true);

                        op.WriteTextToCell(wb, sheetName, $"A{i * 18 + 17}", "TURKEY", "Calibri", 13, "#000000", true);
                        // One package gives a single number, two give "a-b", three or more give
                        // "a...b", and zero falls to the last branch and prints "0". With i1 = 4
                        // and ToplamPaketAdedi 3 the cell reads "5...7".
                        if (p1.ToplamPaketAdedi == 1)
                            op.WriteTextToCell(wb, sheetName, $"C{i * 18 + 17}", (i1 + 1).ToString(), "Calibri", 13, "#000000", true);
                        else if (p1.ToplamPaketAdedi == 2)
                            op.WriteTextToCell(wb, sheetName, $"C{i * 18 + 17}", $"{i1 + 1}-{i1 + p1.ToplamPaketAdedi}", "Calibri", 13, "#000000", true);
                        else if (p1.ToplamPaketAdedi >= 3)
                            op.WriteTextToCell(wb, sheetName, $"C{i * 18 + 17}", $"{i1 + 1}...{i1 + p1.ToplamPaketAdedi}", "Calibri", 13, "#000000", true);
                        else
                            op.WriteTextToCell(wb, sheetName, $"C{i * 18 + 17}", "0", "Calibri", 13, "#000000", true);

                        // Advanced after the range is written; moving it above the if would shift
                        // every range by the label's own package count.
                        i1 += p1.ToplamPaketAdedi;

                        op.WriteTextToCell(wb, sheetName, $"D{i * 18 + 17}", p1.ToplamPaketAdedi.ToString(), "Calibri", 13, "#000000", true);

                        // Thick bottom borders under block rows 17 and 18 separate consecutive
                        // labels.
                        op.AddBottomBorderThick(wb, sheetName, $"A{i * 18 + 17}:D{i * 18 + 17}");
                        op.AddBottomBorderThick(wb, sheetName, $"A{i * 18 + 18}:D{i * 18 + 18}");
                    }

                    return ExcelSheetMethods.ToBytes(wb);
                });
            }
            catch (Exception ex)
            {
                return FailBytes(ex, MethodBase.GetCurrentMethod()?.Name ?? "export");
            }
        }

        #endregion

        #region Packing List

        /// <summary>
        /// Builds the packing list sheet: company lines in rows 1 to 3, title in row 5, customer
        /// labels A7..A12 with values in column C, document labels G6..G14, the 11-column table
        /// from row 17, a totals row right under it and a summary block whose rows are offsets from
        /// the line count.
        /// </summary>
        public async Task<byte[]> ExportPackingListToExcelAsync(PackingListMaster master)
        {
            try
            {
                var logoPath = await GetLogoPathAsync();
                return await Task.Run(() =>
                {
                    ExcelSheetMethods op = new();
                    string sheetName = ExcelSheetName.Safe(Localizer.Get("Packing List") + master.ShipmentOrderCode);

                    using var wb = new XLWorkbook();
                    wb.Worksheets.Add(sheetName);
                    // Widths for columns 1 to 11 match the eleven columns of
                    // ToPackingListDataTable, A..K.
                    op.SetColumnWidth(wb, sheetName, 1, 8);
                    op.SetColumnWidth(wb, sheetName, 2, 18);
                    op.SetColumnWidth(wb, sheetName, 3, 19);
                    op.SetColumnWidth(wb, sheetName, 4, 36);
                    op.SetColumnWidth(wb, sheetName, 5, 22);
                    op.SetColumnWidth(wb, sheetName, 6, 16);
                    op.SetColumnWidth(wb, sheetName, 7, 8);
                    op.SetColumnWidth(wb, sheetName, 8, 14);
                    op.SetColumnWidth(wb, sheetName, 9, 14);
                    op.SetColumnWidth(wb, sheetName, 10, 14);
                    op.SetColumnWidth(wb, sheetName, 11, 9);

                    if (!string.IsNullOrEmpty(logoPath))
                        op.InsertImage(wb, sheetName, logoPath, "logo", contentIndex: 11, headerFooterIndex: 1, pictureWidth: 57, pictureHeight: 57);

                    // Rows 1 to 5 are each merged across A..K, so company lines and title are
                    // centred over the table width.
                    op.MergeAndCenterCells(wb, sheetName, "A1:K1");
                    op.MergeAndCenterCells(wb, sheetName, "A2:K2");
                    op.MergeAndCenterCells(wb, sheetName, "A3:K3");
                    op.MergeAndCenterCells(wb, sheetName, "A4:K4");
                    op.MergeAndCenterCells(wb, sheetName, "A5:K5");

                    // Label merges A:B for the customer block on rows 7 to 14, paired with the
                    // value cells in column C on the same rows.
                    op.MergeAndRightAlignCells(wb, sheetName, "A7:B7");
                    op.MergeAndRightAlignCells(wb, sheetName, "A8:B8");
                    op.MergeAndRightAlignCells(wb, sheetName, "A9:B9");
                    op.MergeAndRightAlignCells(wb, sheetName, "A10:B10");
                    op.MergeAndRightAlignCells(wb, sheetName, "A11:B11");
                    op.MergeAndRightAlignCells(wb, sheetName, "A12:B12");
                    op.MergeAndRightAlignCells(wb, sheetName, "A14:B14");

                    op.MergeAndLeftAlignCells(wb, sheetName, "C10:F10");
                    op.MergeAndLeftAlignCells(wb, sheetName, "C11:F11");
                    op.MergeAndLeftAlignCells(wb, sheetName, "C12:F12");
                    op.MergeAndLeftAlignCells(wb, sheetName, "C14:F14");

                    // The right-hand labels are merged G:H with their values merged I:J on rows 6
                    // to 14.
                    op.MergeAndRightAlignCells(wb, sheetName, "G6:H6");
                    op.MergeAndRightAlignCells(wb, sheetName, "G7:H7");
                    op.MergeAndRightAlignCells(wb, sheetName, "G8:H8");
                    op.MergeAndRightAlignCells(wb, sheetName, "G9:H9");
                    op.MergeAndRightAlignCells(wb, sheetName, "G10:H10");
                    op.MergeAndRightAlignCells(wb, sheetName, "G11:H11");
                    op.MergeAndRightAlignCells(wb, sheetName, "G12:H12");
                    op.MergeAndRightAlignCells(wb, sheetName, "G13:H13");
                    op.MergeAndRightAlignCells(wb, sheetName, "G14:H14");

                    op.MergeAndLeftAlignCells(wb, sheetName, "I6:J6");
                    op.MergeAndLeftAlignCells(wb, sheetName, "I7:J7");
                    op.MergeAndLeftAlignCells(wb, sheetName, "I8:J8");
                    op.MergeAndLeftAlignCells(wb, sheetName, "I9:J9");
                    op.MergeAndLeftAlignCells(wb, sheetName, "I10:J10");
                    op.MergeAndLeftAlignCells(wb, sheetName, "I11:J11");
                    op.MergeAndLeftAlignCells(wb, sheetName, "I12:J12");
                    op.MergeAndLeftAlignCells(wb, sheetName, "I13:J13");
                    op.MergeAndLeftAlignCells(wb, sheetName, "I14:J14");

                    op.ShrinkToFit(wb, sheetName, "C8", true);
                    op.ShrinkToFit(wb, sheetName, "C9", true);
                    op.ShrinkToFit(wb, sheetName, "G6", true);
                    op.ShrinkToFit(wb, sheetName, "G7", true);
                    op.ShrinkToFit(wb, sheetName, "G7", true);
                    op.ShrinkToFit(wb, sheetName, "G8", true);
                    op.ShrinkToFit(wb, sheetName, "G9", true);
                    op.ShrinkToFit(wb, sheetName, "G10", true);
                    op.ShrinkToFit(wb, sheetName, "G11", true);
                    op.ShrinkToFit(wb, sheetName, "G12", true);
                    op.ShrinkToFit(wb, sheetName, "G13", true);
                    op.ShrinkToFit(wb, sheetName, "G14", true);
                    op.ShrinkToFit(wb, sheetName, "I6", true);
                    op.ShrinkToFit(wb, sheetName, "I7", true);
                    op.ShrinkToFit(wb, sheetName, "I8", true);
                    op.ShrinkToFit(wb, sheetName, "I9", true);
                    op.ShrinkToFit(wb, sheetName, "I10", true);
                    op.ShrinkToFit(wb, sheetName, "I11", true);
                    op.ShrinkToFit(wb, sheetName, "I12", true);
                    op.ShrinkToFit(wb, sheetName, "I13", true);
                    op.ShrinkToFit(wb, sheetName, "I14", true);

                    // Company block (static A1..A3).
                    op.WriteTextToCell(wb, sheetName, "A1", "ATELYE EVVARA", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "A2", "DEKORASYON VE MOBILYA SANAYI VE TICARET LTD STI", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "A3", "EXAMPLE MAH. 100 SOK. NO:1 00000 EXAMPLE CITY TURKEY", "Calibri", 11, "#000000", false);

                    // The title goes in A5, which is merged across A5:K5 above.
                    op.WriteTextToCell(wb, sheetName, "A5", Localizer.Get("Packing List"), "Calibri", 11, "#000000", true);

                    op.WriteTextToCell(wb, sheetName, "A7", Localizer.Get("Company Name") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "A8", Localizer.Get("Address") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "A9", "", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "A10", Localizer.Get("Email") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "A11", Localizer.Get("Phone") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "A12", Localizer.Get("Trade License No") + ":", "Calibri", 11, "#000000", false);

                    // As in the loading list, CustomerName goes through ToString, so a null name
                    // throws and ends the export with LastError.
                    op.WriteTextToCell(wb, sheetName, "C7", master.CustomerName.ToString(), "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "C8", master.CustomerAddress, "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "C9", master.CustomerAddress2, "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "C10", master.Email, "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "C11", master.Phone, "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "C12", master.TradeLicenceNo, "Calibri", 11, "#000000", false);

                    // Right labels (col G), including a "From" field.
                    op.WriteTextToCell(wb, sheetName, "G6", Localizer.Get("Date") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "G7", Localizer.Get("Invoice No") + ":", "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "G8", Localizer.Get("PO No") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "G9", Localizer.Get("Payment Term") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "G11", Localizer.Get("Delivery Term") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "G12", Localizer.Get("Vessel & Voyage No") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "G13", Localizer.Get("Container No") + ":", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "G14", Localizer.Get("From") + ":", "Calibri", 11, "#000000", false);

                    // Row 17 receives border, fill, bold and a 44 pt height before
                    // ExportDataToExcel writes the table there.
                    op.AddBottomBorder(wb, sheetName, "A17:K17");

                    // count places everything after the table: border on count + 17, totals on
                    // count + 18, summary labels from count + 21 to count + 27. With 4 lines the
                    // totals sit on row 22 and Total Package on row 25.
                    int count = master.PackingLists.Count;
                    op.SetRowHeight(wb, sheetName, 17, 44);
                    op.SetCellBackgroundColor(wb, sheetName, "A17:K17", "#DDD9C4");
                    op.FontBold(wb, sheetName, "A17:K17", true);

                    var dt = ToPackingListDataTable(master.PackingLists);
                    op.ExportDataToExcel(dt, wb, sheetName, startRow: 17, startColumn: 1);

                    op.TextWrap(wb, sheetName, "A16:J16", true);
                    int rowCount = 18;
                    do
                    {
                        op.ShrinkToFit(wb, sheetName, "A" + rowCount + ":K" + rowCount, true);
                        rowCount++;
                    } while (rowCount < count + 17);

                    // Bottom border under row count + 17, the last data row when the table's rows
                    // start at 18; with 4 lines that is row 21.
                    op.AddBottomBorder(wb, sheetName, "A" + (count + 17) + ":K" + (count + 17));
                    op.CenterCells(wb, sheetName, "A17:K17");

                    op.MergeAndRightAlignCells(wb, sheetName, "E" + (count + 18) + ":E" + (count + 18));
                    op.MergeAndRightAlignCells(wb, sheetName, "G" + (count + 18) + ":H" + (count + 18));
                    // Fill and right alignment cover E..K of the totals row, the span that holds
                    // the label and the sums.
                    op.SetCellBackgroundColor(wb, sheetName, "E" + (count + 18) + ":K" + (count + 18), "#DDD9C4");
                    op.RightAlignCells(wb, sheetName, "E" + (count + 18) + ":K" + (count + 18));

                    // Totals row (col E..K).
                    op.WriteTextToCell(wb, sheetName, "E" + (count + 18), "TOTAL:", "Calibri", 11, "#000000", true);
                    // Each sum sits under the column it totals: F Quantity, G Case, I Net Weight,
                    // J Gross Weight, K Volume; G:H is merged on this row, so the Case sum covers
                    // the Pack No column as well.
                    op.WriteTextToCell(wb, sheetName, "F" + (count + 18), master.PackingLists.Sum(i => i.Quantity).ToString(), "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "G" + (count + 18), master.PackingLists.Sum(p => p.Case).ToString(), "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "I" + (count + 18), master.PackingLists.Sum(p => p.NetWeight).ToString(), "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "J" + (count + 18), master.PackingLists.Sum(p => p.GrossWeight).ToString(), "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "K" + (count + 18), master.PackingLists.Sum(p => p.Volume).ToString(), "Calibri", 11, "#000000", true);

                    // Footer summary block (col A label / col C value).
                    op.MergeAndRightAlignCells(wb, sheetName, "A" + (count + 19) + ":B" + (count + 19));
                    // Merges run from count + 19 to count + 27, while labels start at count + 21,
                    // so the first two merged rows stay empty as a gap below the totals.
                    op.MergeAndRightAlignCells(wb, sheetName, "A" + (count + 20) + ":B" + (count + 20));
                    op.MergeAndRightAlignCells(wb, sheetName, "A" + (count + 21) + ":B" + (count + 21));
                    op.MergeAndRightAlignCells(wb, sheetName, "A" + (count + 22) + ":B" + (count + 22));
                    op.MergeAndRightAlignCells(wb, sheetName, "A" + (count + 23) + ":B" + (count + 23));
                    op.MergeAndRightAlignCells(wb, sheetName, "A" + (count + 24) + ":B" + (count + 24));
                    op.MergeAndRightAlignCells(wb, sheetName, "A" + (count + 25) + ":B" + (count + 25));
                    op.MergeAndRightAlignCells(wb, sheetName, "A" + (count + 26) + ":B" + (count + 26));
                    op.MergeAndRightAlignCells(wb, sheetName, "A" + (count + 27) + ":B" + (count + 27));

                    // Summary labels occupy count + 21 to count + 27, one per row, in the merged
                    // A:B cells.
                    op.WriteTextToCell(wb, sheetName, "A" + (count + 21), Localizer.Get("Total Package") + ":", "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "A" + (count + 22), Localizer.Get("Net Weight") + ":", "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "A" + (count + 23), Localizer.Get("Gross Weight") + ":", "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "A" + (count + 24), Localizer.Get("Country of Origin") + ":", "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "A" + (count + 25), Localizer.Get("Bank") + ":", "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "A" + (count + 26), Localizer.Get("IBAN") + ":", "Calibri", 11, "#000000", true);
                    op.WriteTextToCell(wb, sheetName, "A" + (count + 27), Localizer.Get("Goods") + ":", "Calibri", 11, "#000000", true);

                    // Total Package repeats the Case sum from the totals row, and Net Weight
                    // receives a " KG" suffix after its sum.
                    op.WriteTextToCell(wb, sheetName, "C" + (count + 21), master.PackingLists.Sum(t => t.Case).ToString(), "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "C" + (count + 22), master.PackingLists.Sum(t => t.NetWeight).ToString() + " KG", "Calibri", 11, "#000000", false);
                    op.WriteTextToCell(wb, sheetName, "C" + (count + 23), master.PackingLists.Sum(t => t.GrossWeight).ToString(), "Calibri", 11, "#000000", false);
                    // The origin line is a fixed sentence, not taken from the model.
                    op.WriteTextToCell(wb, sheetName, "C" + (count + 24), "ALL THE GOODS ARE OF TURKISH ORIGIN", "Calibri", 11, "#000000", false);

                    return ExcelSheetMethods.ToBytes(wb);
                });
            }
            catch (Exception ex)
            {
                return FailBytes(ex, "ExportPackingListAsync");
            }
        }

        #endregion

        /// <summary>
        /// Writes any DataTable as a plain sheet: column names become a bold, filled,
        /// bottom-bordered header in row 1 and each value is written as text from row 2 on. The
        /// sheet is named from title.
        /// </summary>
        public async Task<byte[]> ExportSimpleListToBytesAsync(System.Data.DataTable data, string title)
        {
            return await Task.Run(() =>
            {
                using var wb = new XLWorkbook();
                string sheetName = ExcelSheetName.Safe(title);
                var ws = wb.Worksheets.Add(sheetName);
                for (int c = 0; c < data.Columns.Count; c++)
                {
                    var hc = ws.Cell(1, c + 1);
                    hc.Value = data.Columns[c].ColumnName;
                    hc.Style.Font.Bold = true;
                    hc.Style.Fill.PatternType = XLFillPatternValues.Solid;
                    // RGB 221, 217, 196 is the same colour as the #DDD9C4 hex used by the layout
                    // exports (DD = 221, D9 = 217, C4 = 196).
                    hc.Style.Fill.BackgroundColor = XLColor.FromArgb(221, 217, 196);
                    hc.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                }
                // Table row r goes to sheet row r + 2 and column c to c + 1, because ClosedXML
                // cells are 1-based and row 1 holds the headers. Values pass through ToString, so
                // numbers and dates become text in the current culture's format, and
                // DBNull.ToString() yields an empty string.
                for (int r = 0; r < data.Rows.Count; r++)
                    for (int c = 0; c < data.Columns.Count; c++)
                        ws.Cell(r + 2, c + 1).Value = data.Rows[r][c]?.ToString() ?? string.Empty;
                // Column fitting runs after all rows are written, so it works on the final cell
                // contents.
                ExcelFit.FitColumns(ws, 8, 60);
                return ExcelSheetMethods.ToBytes(wb);
            });
        }

        /// <summary>Plain-rows sales-order report: one row per customer-order line.</summary>
        private static DataTable ToSalesReportDataTable(List<CustomerOrder> items)
        {
            // The table has no name and 23 columns added by header text only, which makes every
            // column a string column; values such as rowNo are stored as text.
            var t = new DataTable();
            t.Columns.Add(Localizer.Get("Row No"));
            t.Columns.Add(Localizer.Get("Customer Order Number"));
            t.Columns.Add(Localizer.Get("Order Line Number"));
            t.Columns.Add(Localizer.Get("Customer Code"));
            t.Columns.Add(Localizer.Get("Customer Name"));
            t.Columns.Add(Localizer.Get("Branch Code"));
            t.Columns.Add(Localizer.Get("Branch"));
            t.Columns.Add(Localizer.Get("User"));
            t.Columns.Add(Localizer.Get("Product Code"));
            t.Columns.Add(Localizer.Get("Product Name"));
            t.Columns.Add(Localizer.Get("Is Produced?"));
            t.Columns.Add(Localizer.Get("Customer Order Quantity"));
            t.Columns.Add(Localizer.Get("Quantity 2"));
            t.Columns.Add(Localizer.Get("Unit"));
            t.Columns.Add(Localizer.Get("Unit 2"));
            t.Columns.Add(Localizer.Get("Pkg/Unit"));
            t.Columns.Add(Localizer.Get("Package Quantity"));
            t.Columns.Add(Localizer.Get("Shipped Quantity"));
            t.Columns.Add(Localizer.Get("Loaded Quantity"));
            t.Columns.Add(Localizer.Get("PO No"));
            t.Columns.Add(Localizer.Get("Unit Price"));
            t.Columns.Add(Localizer.Get("Currency"));
            t.Columns.Add(Localizer.Get("Description"));

            // rowNo++ assigns before incrementing, so the first row reads 1.
            int rowNo = 1;
            foreach (var o in items)
            {
                var row = t.NewRow();
                row[Localizer.Get("Row No")] = rowNo++;
                // Text fields fall back to empty strings, so no null reaches the row and the sheet
                // shows blank cells instead.
                row[Localizer.Get("Customer Order Number")] = o.SiparisNumarasi ?? string.Empty;
                row[Localizer.Get("Order Line Number")] = o.SiparisSira;
                row[Localizer.Get("Customer Code")] = o.CariKodu ?? string.Empty;
                row[Localizer.Get("Customer Name")] = o.CariIsim ?? string.Empty;
                row[Localizer.Get("Branch Code")] = o.SubeKodu ?? string.Empty;
                row[Localizer.Get("Branch")] = o.Sube ?? string.Empty;
                row[Localizer.Get("User")] = o.Kullanici ?? string.Empty;
                row[Localizer.Get("Product Code")] = o.StokKodu ?? string.Empty;
                row[Localizer.Get("Product Name")] = o.StokAdi ?? string.Empty;
                // Only the value 1 counts as produced; 0, 2 or any other value shows the Not Ready
                // text.
                row[Localizer.Get("Is Produced?")] = o.IsProduced == 1 ? Localizer.Get("Produced") : Localizer.Get("Not Ready");
                // F2 forces two decimals, e.g. 3 becomes "3.00" and 2.456 becomes "2.46", with the
                // current culture's decimal separator.
                row[Localizer.Get("Customer Order Quantity")] = o.Miktar.ToString("F2");
                row[Localizer.Get("Quantity 2")] = o.Miktar2.ToString("F2");
                row[Localizer.Get("Unit")] = Enumeration.GetBirimAd(o.Birim);
                row[Localizer.Get("Unit 2")] = Enumeration.GetBirimAd(o.Birim2);
                row[Localizer.Get("Pkg/Unit")] = o.UrunPaketAdedi;
                row[Localizer.Get("Package Quantity")] = o.ToplamPaketAdedi;
                row[Localizer.Get("Shipped Quantity")] = o.SevkMiktar.ToString("F2");
                row[Localizer.Get("Loaded Quantity")] = o.YuklenenMiktar.ToString("F2");
                row[Localizer.Get("PO No")] = o.PONo ?? string.Empty;
                row[Localizer.Get("Unit Price")] = o.UnitPrice.ToString("F2");
                row[Localizer.Get("Currency")] = o.PriceCurrency ?? string.Empty;
                row[Localizer.Get("Description")] = o.Description ?? string.Empty;
                t.Rows.Add(row);
            }
            return t;
        }

        /// <summary>
        /// Writes one header row and one row per order line; every value is text because
        /// ToSalesReportDataTable produces string columns. No logo is used, so nothing is awaited
        /// before Task.Run.
        /// </summary>
        public async Task<byte[]> ExportSalesReportToExcelAsync(List<CustomerOrder> orders)
        {
            try
            {
                return await Task.Run(() =>
                {
                    var sm = new ExcelSheetMethods();
                    string sheetName = ExcelSheetName.Safe(Localizer.Get("Sales Report"));
                    using var wb = new XLWorkbook();
                    // The table is built inside the Task.Run body, so its per-row Localizer
                    // lookups also run on the pool thread.
                    var data = ToSalesReportDataTable(orders);
                    var ws = wb.Worksheets.TryGetWorksheet(sheetName, out var existing)
                        ? existing
                        : wb.Worksheets.Add(sheetName);
                    for (int c = 0; c < data.Columns.Count; c++)
                    {
                        var hc = ws.Cell(1, c + 1);
                        hc.Value = data.Columns[c].ColumnName;
                        hc.Style.Font.Bold = true;
                        hc.Style.Fill.PatternType = XLFillPatternValues.Solid;
                        hc.Style.Fill.BackgroundColor = XLColor.FromArgb(221, 217, 196);
                    }
                    // Values pass through ToString again, so each cell shows exactly the string
                    // prepared in the table, e.g. "3.00".
                    for (int r = 0; r < data.Rows.Count; r++)
                        for (int c = 0; c < data.Columns.Count; c++)
                            ws.Cell(r + 2, c + 1).Value = data.Rows[r][c]?.ToString() ?? string.Empty;
                    ExcelFit.FitColumns(ws, 8, 60);
                    return ExcelSheetMethods.ToBytes(wb);
                });
            }
            catch (Exception ex) { return FailBytes(ex, MethodBase.GetCurrentMethod()?.Name ?? "export"); }
        }

        /// <summary>
        /// Uses the same columns and package-sequence rules as ToCekiListesiDataTable; a change to
        /// the numbering in one of the two builders does not reach the other.
        /// </summary>
        private static DataTable ToYuklemeListesiDataTable(List<LoadingList> items)
        {
            var t = new DataTable(typeof(LoadingList).Name);
            t.Columns.Add(Localizer.Get("Row No"));
            t.Columns.Add(Localizer.Get("Customer Order Number"));
            t.Columns.Add(Localizer.Get("Customer Name"));
            t.Columns.Add(Localizer.Get("Product Code"));
            t.Columns.Add(Localizer.Get("Product Name"));
            t.Columns.Add(Localizer.Get("Quantity"));
            t.Columns.Add(Localizer.Get("Package Quantity"));
            t.Columns.Add(Localizer.Get("Package Sequence"));

            int cekiSirasi = 1;
            int eklenenToplam = 0;
            string packageNumbers = string.Empty;

            foreach (var i in items)
            {
                var row = t.NewRow();
                row[Localizer.Get("Row No")] = cekiSirasi.ToString();
                row[Localizer.Get("Customer Order Number")] = i.CustomerOrderNo;
                row[Localizer.Get("Customer Name")] = i.CustomerName;
                row[Localizer.Get("Product Code")] = i.StockCode;
                row[Localizer.Get("Product Name")] = i.StockName;
                row[Localizer.Get("Quantity")] = i.Quantity.ToString();
                row[Localizer.Get("Package Quantity")] = i.Case.ToString();

                packageNumbers = string.Empty;
                // With 10 packages already numbered, Case 2 gives "11-12" and Case 5 gives
                // "11...15".
                if (i.Case == 1)
                    packageNumbers = (eklenenToplam + 1).ToString();
                else if (i.Case == 2)
                    packageNumbers = $"{eklenenToplam + 1}-{eklenenToplam + 2}";
                else if (i.Case >= 3)
                    packageNumbers = $"{eklenenToplam + 1}...{eklenenToplam + i.Case}";
                else
                    packageNumbers = "0";

                row[Localizer.Get("Package Sequence")] = packageNumbers;

                t.Rows.Add(row);
                cekiSirasi++;
                eklenenToplam += i.Case;
            }

            return t;
        }

        /// <summary>
        /// Writes one row per shipment order master straight onto cells, without a DataTable; only
        /// the dates and the description are converted to strings first.
        /// </summary>
        public async Task<byte[]> ExportSevkEmriReportToExcelAsync(List<SevkEmriMaster> items)
        {
            try
            {
                return await Task.Run(() =>
                {
                    var sm = new ExcelSheetMethods();
                    string sheetName = ExcelSheetName.Safe(Localizer.Get("Shipment Report"));
                    using var wb = new XLWorkbook();
                    var ws = wb.Worksheets.TryGetWorksheet(sheetName, out var existing) ? existing : wb.Worksheets.Add(sheetName);
                    // The twelve headers map by position to the twelve cells written for each row
                    // below, so reordering one side needs the same change on the other.
                    string[] headers = { Localizer.Get("Shipment Order Number"), Localizer.Get("Customer Code"), Localizer.Get("Customer Name"),
                        Localizer.Get("Branch"), Localizer.Get("Date"), Localizer.Get("Shipment Date"),
                        Localizer.Get("Shipped Quantity"), Localizer.Get("Loaded Quantity"), Localizer.Get("Net (kg)"), Localizer.Get("Gross (kg)"), "m³ (CBM)", Localizer.Get("Description") };
                    for (int c = 0; c < headers.Length; c++)
                    {
                        var hc = ws.Cell(1, c + 1);
                        hc.Value = headers[c];
                        hc.Style.Font.Bold = true;
                        hc.Style.Fill.PatternType = XLFillPatternValues.Solid;
                        hc.Style.Fill.BackgroundColor = XLColor.FromArgb(169, 209, 142); // green
                    }
                    int r = 2;
                    foreach (var m in items)
                    {
                        ws.Cell(r, 1).Value = m.SevkEmriNo; ws.Cell(r, 2).Value = m.CariKodu; ws.Cell(r, 3).Value = m.CariIsim;
                        // Dates use the fixed pattern dd.MM.yyyy, with day and month zero-padded
                        // to two digits and a four-digit year, regardless of culture.
                        ws.Cell(r, 4).Value = m.SubeAdi; ws.Cell(r, 5).Value = m.Tarih.ToString("dd.MM.yyyy");
                        // A missing shipment date leaves the cell empty instead of printing a
                        // default date.
                        ws.Cell(r, 6).Value = m.SevkTarihi.HasValue ? m.SevkTarihi.Value.ToString("dd.MM.yyyy") : string.Empty;
                        ws.Cell(r, 7).Value = m.ToplamSevkMiktar; ws.Cell(r, 8).Value = m.ToplamYuklenenMiktar; ws.Cell(r, 9).Value = m.ToplamNetAgirlik;
                        ws.Cell(r, 10).Value = m.ToplamGrossAgirlik; ws.Cell(r, 11).Value = m.ToplamCBM; ws.Cell(r, 12).Value = m.Aciklama ?? string.Empty;
                        r++;
                    }
                    ExcelFit.FitColumns(ws, 8, 60);
                    return ExcelSheetMethods.ToBytes(wb);
                });
            }
            catch (Exception ex) { return FailBytes(ex, MethodBase.GetCurrentMethod()?.Name ?? "export"); }
        }

        /// <summary>
        /// Follows the shipment report's pattern for loading orders: twelve columns, a blue header
        /// fill and one row per master written straight onto cells.
        /// </summary>
        public async Task<byte[]> ExportYuklemeEmriReportToExcelAsync(List<YuklemeEmriMaster> items)
        {
            try
            {
                return await Task.Run(() =>
                {
                    var sm = new ExcelSheetMethods();
                    string sheetName = ExcelSheetName.Safe(Localizer.Get("Loading Report"));
                    using var wb = new XLWorkbook();
                    var ws = wb.Worksheets.TryGetWorksheet(sheetName, out var existing) ? existing : wb.Worksheets.Add(sheetName);
                    // Header positions match the cell columns 1 to 12 written in the loop below.
                    string[] headers = { Localizer.Get("Loading Order Number"), Localizer.Get("Shipment Order Number"), Localizer.Get("Customer Code"), Localizer.Get("Customer Name"),
                        Localizer.Get("Branch"), Localizer.Get("Date"), Localizer.Get("Loading Date"), Localizer.Get("PO No"), Localizer.Get("Customer Order Number"), Localizer.Get("Net (kg)"), Localizer.Get("Gross (kg)"), "m³ (CBM)" };
                    for (int c = 0; c < headers.Length; c++)
                    {
                        var hc = ws.Cell(1, c + 1);
                        hc.Value = headers[c];
                        hc.Style.Font.Bold = true;
                        hc.Style.Fill.PatternType = XLFillPatternValues.Solid;
                        hc.Style.Fill.BackgroundColor = XLColor.FromArgb(157, 195, 230); // blue
                    }
                    int r = 2;
                    foreach (var m in items)
                    {
                        ws.Cell(r, 1).Value = m.YuklemeEmriNo; ws.Cell(r, 2).Value = m.SevkEmriNo; ws.Cell(r, 3).Value = m.CariKodu; ws.Cell(r, 4).Value = m.CariIsim;
                        ws.Cell(r, 5).Value = m.SubeAdi; ws.Cell(r, 6).Value = m.Tarih.ToString("dd.MM.yyyy");
                        // A missing loading date leaves the cell empty.
                        ws.Cell(r, 7).Value = m.YuklemeTarihi.HasValue ? m.YuklemeTarihi.Value.ToString("dd.MM.yyyy") : string.Empty;
                        // Null PO and order-number texts become empty strings.
                        ws.Cell(r, 8).Value = m.PONo ?? string.Empty; ws.Cell(r, 9).Value = m.SiparisNolar ?? string.Empty;
                        ws.Cell(r, 10).Value = m.ToplamNetAgirlik; ws.Cell(r, 11).Value = m.ToplamGrossAgirlik; ws.Cell(r, 12).Value = m.ToplamCBM;
                        r++;
                    }
                    ExcelFit.FitColumns(ws, 8, 60);
                    return ExcelSheetMethods.ToBytes(wb);
                });
            }
            catch (Exception ex) { return FailBytes(ex, MethodBase.GetCurrentMethod()?.Name ?? "export"); }
        }

        /// <summary>Dispatch note workbook: a "Field | Value" block for the
        /// header, then a table for the lines and a totals block.</summary>
        public async Task<byte[]> ExportDespatchToExcelAsync(DespatchNoteMaster d)
        {
            try
            {
                // No logo is used, so the whole build, sheet naming included, runs inside
                // Task.Run.
                return await Task.Run(() =>
                {
                    string sheetName = ExcelSheetName.Safe(Localizer.Get("Despatch Note"));
                    using var wb = new XLWorkbook();
                    var ws = wb.Worksheets.TryGetWorksheet(sheetName, out var existing)
                        ? existing
                        : wb.Worksheets.Add(sheetName);

                    // Local helper for one label/value pair on the given row: bold label in column
                    // A, value in column B.
                    void Row(int row, string lbl, string val)
                    {
                        ws.Cell(row, 1).Value = lbl;
                        ws.Cell(row, 1).Style.Font.Bold = true;
                        ws.Cell(row, 2).Value = val;
                    }
                    Row(1, Localizer.Get("Despatch No"), d.DespatchNo);
                    // A date in the year 2000 or earlier, including the default DateTime in year
                    // 1, leaves the cell empty instead of printing "01.01.0001".
                    Row(2, Localizer.Get("Despatch Date"), d.DespatchDate.Year > 2000 ? d.DespatchDate.ToString("dd.MM.yyyy") : string.Empty);
                    // A missing date and time produce a single space, and a time without a date
                    // gives a leading space followed by the time.
                    Row(3, Localizer.Get("Actual Despatch Date"), (d.ActualDespatchDate?.ToString("dd.MM.yyyy") ?? string.Empty) + " " + (d.ActualDespatchTime ?? string.Empty));
                    Row(4, Localizer.Get("Customer Name"), d.CustomerName);
                    Row(5, Localizer.Get("Carrier"), d.CarrierName);
                    Row(6, Localizer.Get("Currency"), d.Currency);

                    // The header row is 8, leaving row 7 empty after the six field rows; line rows
                    // start at 9 and r ends one past the last line.
                    int hr = 8, r;
                    string[] headers = { Localizer.Get("Loading Order"), Localizer.Get("Customer Name"), Localizer.Get("Product"), Localizer.Get("Quantity"), Localizer.Get("Unit"), Localizer.Get("Unit Price"), Localizer.Get("Discount %"), Localizer.Get("VAT %"), Localizer.Get("Line Total") };
                    for (int c = 0; c < headers.Length; c++)
                    {
                        var hc = ws.Cell(hr, c + 1);
                        hc.Value = headers[c];
                        hc.Style.Font.Bold = true;
                        hc.Style.Fill.PatternType = XLFillPatternValues.Solid;
                        hc.Style.Fill.BackgroundColor = XLColor.FromArgb(169, 209, 142);
                    }
                    r = hr + 1;
                    foreach (var ln in d.Lines)
                    {
                        // The loading reference joins number and line, e.g. 120 and 3 give "120 /
                        // 3".
                        ws.Cell(r, 1).Value = $"{ln.LoadingNo} / {ln.LoadingLine}";
                        ws.Cell(r, 2).Value = ln.CustomerName;
                        // The code is prefixed only when present: "A1" and "Chair" give "A1
                        // Chair", while an empty code gives just "Chair".
                        ws.Cell(r, 3).Value = string.IsNullOrEmpty(ln.ProductCode) ? ln.ProductName : ln.ProductCode + " " + ln.ProductName;
                        ws.Cell(r, 4).Value = ln.Quantity;
                        ws.Cell(r, 5).Value = ln.Unit;
                        ws.Cell(r, 6).Value = ln.UnitPrice;
                        ws.Cell(r, 7).Value = ln.DiscountRate;
                        ws.Cell(r, 8).Value = ln.VatRate;
                        ws.Cell(r, 9).Value = ln.LineTotal;
                        r++;
                    }

                    // Totals start two rows below the last line, leaving one blank row: with 3
                    // lines on rows 9 to 11, r is 12 and the totals fill rows 13 to 15, labels in
                    // column H and amounts in column I.
                    int tr = r + 1;
                    ws.Cell(tr, 8).Value = Localizer.Get("Subtotal");
                    ws.Cell(tr, 8).Style.Font.Bold = true;
                    // The amounts come from the master's Subtotal, VatTotal and GrandTotal fields,
                    // not from summing the lines written above.
                    ws.Cell(tr, 9).Value = d.Subtotal;
                    ws.Cell(tr + 1, 8).Value = Localizer.Get("VAT %");
                    ws.Cell(tr + 1, 8).Style.Font.Bold = true;
                    ws.Cell(tr + 1, 9).Value = d.VatTotal;
                    ws.Cell(tr + 2, 8).Value = Localizer.Get("Grand Total");
                    ws.Cell(tr + 2, 8).Style.Font.Bold = true;
                    ws.Cell(tr + 2, 9).Value = d.GrandTotal;

                    ExcelFit.FitColumns(ws, 8, 60);
                    return ExcelSheetMethods.ToBytes(wb);
                });
            }
            catch (Exception ex) { return FailBytes(ex, MethodBase.GetCurrentMethod()?.Name ?? "export"); }
        }
    }
}
