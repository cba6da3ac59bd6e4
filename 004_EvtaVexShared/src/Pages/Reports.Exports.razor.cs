/*
 * Handles report selection, paging, sales-report filters and Excel exports for the Reports page.
 * SelectReportType sets one of three selected flags, picks a page size and loads the first page of
 * rows plus a total into pagination.TotalItems. Each sales filter method stores one value, resets
 * to page 1 and reloads rows and count using all eight stored filter values. Each export fetches
 * rows, builds a workbook through ExcelService and hands the bytes to DownloadExcelAsync, whose
 * bool result decides whether a success toast appears. A busy flag or an exportingSet key blocks
 * repeated clicks, and StateHasChanged calls let the busy state render around the awaits.
 */
using Microsoft.AspNetCore.Components;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages
{
    public partial class Reports : ComponentBase
    {
        /// <summary>
        ///  Yükleme Raporunu EXCEL Olarak Indir
        /// </summary>
        /// <returns></returns>
        private async Task ExportYuklemeReportAsync()
        {
            // Re-entry guard: a second click during an export returns at once. The flag is the
            // only guard, and the finally block resets it.
            if (this.isExportingYuklemeReport)
            {
                return;
            }

            this.isExportingYuklemeReport = true;
            // Renders right after the flag is set, so the busy state can show before the awaits
            // below.
            this.StateHasChanged();
            try
            {
                // Uses the six stored loading-list filter fields but passes 0 for both page
                // arguments instead of the pagination values. The argument order matches the call
                // in SelectReportType, which passes empty strings in the same positions.
                var allItems = await this.LoadingData.GetYuklemeListesiAsync(0, 0, this.filterYuklemeEmrinoYuklemeListesi, this.filterSevkEmrinoYuklemeListesi, this.filterCariAdiYuklemeListesi, this.filterSubeYuklemeListesi, this.filterSiparisNoYuklemeListesi, this.filterUrunAdiYuklemeListesi);
                var data = await this.ExcelService.ExportYuklemeEmriReportToExcelAsync(allItems);

                // Passes the bytes, a localized title for the file, an untranslated error key, the
                // Reports scope and the fetched row count. The returned bool gates the success
                // message.
                var downloaded = await DownloadExcelAsync(data, Localizer.Get("Loading Report"), "An error occurred while listing loading orders.", ExportScope.Reports, allItems.Count);

                // A false result skips the success toast and shows nothing from this method.
                if (downloaded)
                {
                    this.NotificationService.ShowSuccess(Localizer.Get("Excel exported."));
                }
            }
            catch (Exception)
            {
                // Any exception from the fetch, the workbook build or the download lands here. The
                // exception is discarded and the user sees one localized generic message.
                this.NotificationService.ShowError(Localizer.Get("An error occurred while listing loading orders."));
            }
            finally
            {
                // The reset sits in finally so a failed export still frees the button. Without it,
                // one error would block every later loading-report export.
                this.isExportingYuklemeReport = false;
                this.StateHasChanged();
            }
        }

        /// <summary>
        ///  Drop down Toggle method
        /// </summary>
        private void ToggleDropdown()
        {
            // Flips the report-type dropdown. SelectReportType closes it by setting it to false
            // after a successful load.
            this.isDropdownOpen = !this.isDropdownOpen;
        }

        /// <summary>
        /// Drop down Toggle method
        /// </summary>
        private void ToggleUretildiMiDropdown()
        {
            // Independent of isDropdownOpen, so toggling one dropdown leaves the other as it is.
            this.isUretildiMiDropdownOpen = !this.isUretildiMiDropdownOpen;
        }

        /// <summary>
        /// Rapor tipini seçer ve ilgili raporu gösterir
        /// </summary>
        /// <param name="reportType">Seçilen rapor tipi</param>
        private async Task SelectReportType(string reportType)
        {
            try
            {
                // Both sides of every comparison below pass through Localizer.Get. Passing a key
                // such as "Shipment Report" therefore matches its branch in any language.
                this.selectedReportType = Localizer.Get(reportType);

                if (this.selectedReportType == Localizer.Get("Sales Report"))
                {
                    // The page size is set before the fetch so this call reads 50 rows; the other
                    // two reports use 10. CurrentPage is not reset, so the page number from the
                    // previously shown report carries over.
                    this.pagination.PageSize = 50;
                    this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
                    // The count uses the same filters without paging. For example, 230 matching
                    // rows at 50 per page span five pages: 50, 50, 50, 50 and 30.
                    this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
                    // Each branch sets all three flags together, so at most one report counts as
                    // selected. RefreshClickedAsync and OpenFilterModal act only while
                    // SiparisReportSelected is true.
                    this.SiparisReportSelected = true;
                    this.SevkemriReportSelected = false;
                    this.YuklemeemriReportSelected = false;
                }
                else if (this.selectedReportType == Localizer.Get("Shipment Report"))
                {
                    this.SiparisReportSelected = false;
                    this.SevkemriReportSelected = true;
                    this.YuklemeemriReportSelected = false;
                    // The flags are switched and the loading indicator set first. StateHasChanged
                    // then renders them before the awaited fetch.
                    this.isLoadingSevkEmri = true;
                    this.StateHasChanged();

                    this.pagination.PageSize = 10;
                    // Passes empty strings for all three filter arguments rather than any stored
                    // value. The count below uses the same empty arguments, so the total matches
                    // the rows.
                    this.sevkEmriListesi = await this.ShipmentData.GetSevkListesiAsync(this.pagination.CurrentPage, this.pagination.PageSize, string.Empty, string.Empty, string.Empty);
                    this.pagination.TotalItems = await this.ShipmentData.CountSevkListesiAsync(string.Empty, string.Empty, string.Empty);

                    this.isLoadingSevkEmri = false;
                }
                else if (this.selectedReportType == Localizer.Get("Loading Report"))
                {
                    this.SiparisReportSelected = false;
                    this.SevkemriReportSelected = false;
                    this.YuklemeemriReportSelected = true;
                    this.isLoadingYukleme = true;
                    this.StateHasChanged();

                    this.pagination.PageSize = 10;
                    // Loads the first view with empty strings for all six filters.
                    // ExportYuklemeReportAsync instead uses the stored filter...YuklemeListesi
                    // fields.
                    this.yuklemeEmriListesi = await this.LoadingData.GetYuklemeListesiAsync(this.pagination.CurrentPage, this.pagination.PageSize, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    this.pagination.TotalItems = await this.LoadingData.CountYuklemeListesiAsync(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

                    this.isLoadingYukleme = false;
                }
                else
                {
                    // An unmatched report type clears all three flags, loads nothing and leaves
                    // pagination as it was.
                    this.SiparisReportSelected = false;
                    this.SevkemriReportSelected = false;
                    this.YuklemeemriReportSelected = false;
                }

                // Runs after every branch, including the unmatched one. It is skipped when a load
                // throws, because the catch does not touch the dropdown.
                this.isDropdownOpen = false;
            }
            catch (Exception)
            {
                // By this point the selected flags may already be switched to the new report even
                // though its rows did not load.
                this.NotificationService.ShowError(Localizer.Get("An error occurred while refreshing the page."));
            }
        }

        /// <summary>
        ///  Mevcut sayfa verilerini yeniden yükler
        /// </summary>
        private async Task RefreshClickedAsync()
        {
            // Only the sales report is refreshed; with the shipment or loading report selected
            // this method does nothing. The current page and page size stay as they are.
            if (SiparisReportSelected)
            {
                this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
                this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            }
        }

        /// <summary>
        /// Open Filtre Modal
        /// </summary>
        /// <param name="filterPropertyName"></param>
        private void OpenFilterModal(string filterPropertyName)
        {
            // Outside the sales report the popup flags are left untouched.
            if (this.SiparisReportSelected)
            {
                // All seven popups are hidden first, so at most one is open after the switch.
                this.showSiparisNumarasiFilter = false;
                this.showCariIsimFilter = false;
                this.showStokKoduFilter = false;
                this.showStokAdiFilter = false;
                this.showTemsilciFilter = false;
                this.showMagazaFilter = false;
                this.showUretildiMiFilter = false;

                // Keys are column names, and some map to differently named popups: "Kullanici"
                // opens the temsilci filter, "Sube" the magaza filter and "IsProduced" the
                // produced filter. There is no case for the order line filter, so any other name
                // falls through to default.
                switch (filterPropertyName)
                {
                    case "SiparisNumarasi":
                        this.showSiparisNumarasiFilter = true;
                        break;

                    case "CariIsim":
                        this.showCariIsimFilter = true;
                        break;

                    case "StokKodu":
                        this.showStokKoduFilter = true;
                        break;

                    case "StokAdi":
                        this.showStokAdiFilter = true;
                        break;

                    case "Kullanici":
                        this.showTemsilciFilter = true;
                        break;

                    case "Sube":
                        this.showMagazaFilter = true;
                        break;
                    case "IsProduced":
                        this.showUretildiMiFilter = true;
                        break;
                    // Repeats the clearing already done above, so an unknown column name leaves
                    // every popup closed.
                    default:
                        this.showSiparisNumarasiFilter = false;
                        this.showCariIsimFilter = false;
                        this.showStokKoduFilter = false;
                        this.showStokAdiFilter = false;
                        this.showTemsilciFilter = false;
                        this.showMagazaFilter = false;
                        this.showUretildiMiFilter = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Siparis No Filtreleme
        /// </summary>
        /// <param name="value"></param>
        private async Task ApplySiparisNumarasiFilter(string? value)
        {
            // The value is stored as given, null included, and the reload sends all eight stored
            // values. Filters therefore combine: setting this one keeps any earlier stok kodu or
            // cari value.
            this.siparisNumarasiFilterValue = value;
            // The page is reset because a narrower result can have fewer pages. For example, on
            // page 4 at 50 per page, a filter matching 60 rows leaves only 2 pages.
            this.pagination.CurrentPage = 1;
            this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            // The total is recounted with the same eight filters so the pager matches the new row
            // set.
            this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
        }

        /// <summary>
        /// Siparis Sira Filtreleme
        /// </summary>
        /// <param name="value"></param>
        private async Task ApplySiparisSiraFilter(string? value)
        {
            // Same reload path as ApplySiparisNumarasiFilter. OpenFilterModal has no popup flag
            // for this filter.
            this.siparisSiraFilterValue = value;
            this.pagination.CurrentPage = 1;
            this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
        }

        /// <summary>
        /// Cari İsim Filtreleme
        /// </summary>
        /// <param name="value"></param>
        private async Task ApplyCariIsimFilter(string? value)
        {
            // Same reload path as ApplySiparisNumarasiFilter; only the cari name value changes.
            this.cariIsimFilterValue = value;
            this.pagination.CurrentPage = 1;
            this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
        }

        /// <summary>
        /// Stok Kodu Filtreleme
        /// </summary>
        /// <param name="value"></param>
        private async Task ApplyStokKoduFilter(string? value)
        {
            // Same reload path; only the stok kodu value changes before page 1 is reloaded.
            this.stokKoduFilterValue = value;
            this.pagination.CurrentPage = 1;
            this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
        }

        /// <summary>
        /// Stok Adi Filtreleme
        /// </summary>
        /// <param name="value"></param>
        private async Task ApplyStokAdiFilter(string? value)
        {
            // Same reload path; only the stok adi value changes.
            this.stokAdiFilterValue = value;
            this.pagination.CurrentPage = 1;
            this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
        }

        /// <summary>
        /// Üretildi Mi Filtreleme
        /// </summary>
        /// <param name="value"></param>
        private async Task ApplyUretildiMiFilter(string? value)
        {
            // The produced value is held as a string and passed as the last argument to both the
            // row and count calls.
            this.uretildiMiValue = value;
            this.pagination.CurrentPage = 1;
            this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
        }

        /// <summary>
        /// Temsilci Filtreleme
        /// </summary>
        /// <param name="value"></param>
        private async Task ApplyTemsilciFilter(string? value)
        {
            // Same reload path; this is the filter that the "Kullanici" column opens in
            // OpenFilterModal.
            this.temsilciFilterValue = value;
            this.pagination.CurrentPage = 1;
            this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
        }

        /// <summary>
        /// Magaza Filtreleme
        /// </summary>
        /// <param name="value"></param>
        private async Task ApplyMagazaFilter(string? value)
        {
            // Same reload path; this is the filter that the "Sube" column opens in
            // OpenFilterModal.
            this.magazaFilterValue = value;
            this.pagination.CurrentPage = 1;
            this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
        }

        /// <summary>
        /// Filtreleri Temizler
        /// </summary>
        /// <returns></returns>
        private async Task ClearFilterClickedAsync()
        {
            // The filter fields are cleared and their popups closed.
            this.siparisNumarasiFilterValue = string.Empty;
            this.siparisSiraFilterValue = string.Empty;
            // Clearing stores empty strings, not null, so this differs from calling an
            // Apply...Filter method with null.
            this.uretildiMiValue = string.Empty;
            this.cariIsimFilterValue = string.Empty;
            this.stokKoduFilterValue = string.Empty;
            this.stokAdiFilterValue = string.Empty;
            this.magazaFilterValue = string.Empty;
            this.temsilciFilterValue = string.Empty;
            this.showSiparisNumarasiFilter = false;
            this.showCariIsimFilter = false;
            this.showStokKoduFilter = false;
            this.showStokAdiFilter = false;
            this.showTemsilciFilter = false;
            this.showMagazaFilter = false;
            this.showUretildiMiFilter = false;
            // Returns to page 1 before the reload. The reload calls OrderData whichever report
            // flag is set.
            this.pagination.CurrentPage = 1;
            this.CustomerOrders = await this.OrderData.GetCustomersAsync(this.companyId, this.pagination.CurrentPage, this.pagination.PageSize, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
            this.pagination.TotalItems = await this.OrderData.GetTotalCustomersCountAsync(this.companyId, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
        }

        /// <summary>
        /// Sales counterpart of ExportYuklemeReportAsync. It has its own isExportingSalesReport
        /// flag, so the two exports guard independently and can run at once. The orders are fetched
        /// with 0 for both page arguments and all eight stored sales filters. Their Count is passed
        /// as the exported row count, and the same catch/finally pattern resets the flag and
        /// re-renders.
        /// </summary>
        private async Task ExportSalesReportAsync()
        {
            if (this.isExportingSalesReport)
            {
                return;
            }

            this.isExportingSalesReport = true;
            this.StateHasChanged();
            try
            {
                // The filter arguments follow the same order as the grid calls above, so the
                // export uses whatever the user has filtered on screen.
                var allOrders = await this.OrderData.GetCustomersAsync(this.companyId, 0, 0, this.siparisNumarasiFilterValue, this.siparisSiraFilterValue, this.cariIsimFilterValue, this.stokKoduFilterValue, this.stokAdiFilterValue, this.temsilciFilterValue, this.magazaFilterValue, this.uretildiMiValue);
                var data = await this.ExcelService.ExportSalesReportToExcelAsync(allOrders);

                var downloaded = await DownloadExcelAsync(data, Localizer.Get("Sales Report"), "An error occurred while listing loading orders.", ExportScope.Reports, allOrders.Count);

                if (downloaded)
                {
                    this.NotificationService.ShowSuccess(Localizer.Get("Excel exported."));
                }
            }
            catch (Exception)
            {
                this.NotificationService.ShowError(Localizer.Get("An error occurred while listing loading orders."));
            }
            finally
            {
                this.isExportingSalesReport = false;
                this.StateHasChanged();
            }
        }

        /// <summary>
        /// Paket etiketi excel raporu istediğimiz alanları doldurarak export eder..
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        private async Task ExportPackageLabelToExcel(YuklemeEmriMaster master)
        {
            // The key joins the loading order number and an export-kind suffix. The four per-order
            // exports for one order can run together, while a repeat of the same kind for the same
            // order is rejected.
            var exportingKey = master.YuklemeEmriNo + "_label";

            // A false result from Add means this key is already in use, so the export is skipped
            // without any message.
            if (!this.exportingSet.Add(exportingKey))
            {
                return;
            }

            // Re-renders so the busy state for this key can show before the details are fetched.
            this.StateHasChanged();
            try
            {
                var detaylar = await this.LoadingData.GetYuklemeEmriDetaylariAsync(master);
                // The fetched details are copied into a new list on the passed master object, and
                // the loop below reads that list.
                master.YuklemeEmriDetaylari = new List<YuklemeEmriDetay>(detaylar);
                // The header carries only the customer code and name; the packing-list export also
                // sets the PO number.
                var packingListMaster = new PackingListMaster
                {
                    CustomerCode = master.CariKodu,
                    CustomerName = master.CariIsim
                };

                // One awaited lookup runs per detail line, one after another, so N lines mean N
                // sequential calls before the workbook is built.
                foreach (var item in master.YuklemeEmriDetaylari)
                {
                    var packing = new PackingList();
                    // Details are looked up by order number and order line. Each string field
                    // falls back to an empty string when the lookup leaves it null.
                    var extraFieldsTemp = await this.BarcodeData.GetPackagingListInfoAsync(item.SiparisNumarasi, item.SiparisSira);

                    packing.ItemCode = extraFieldsTemp.Model ?? string.Empty;
                    packing.HSCode = extraFieldsTemp.HSCode ?? string.Empty;
                    // Both descriptions share a fixed prefix: the English one uses Model and the
                    // TR one uses Type. For example, Model "A" and Type "B" give "Special Product
                    // A" and "Special Product B".
                    packing.Description = $"Special Product {extraFieldsTemp.Model ?? string.Empty}";
                    packing.DescriptionTR = $"Special Product {extraFieldsTemp.Type ?? string.Empty}";
                    // Quantity comes from the loaded amount. The package total fills both Case and
                    // ToplamPaketAdedi.
                    packing.Quantity = item.YuklenenMiktar;
                    packing.Case = item.ToplamPaketAdedi;
                    packing.Address = extraFieldsTemp.Address ?? string.Empty;
                    packing.Size = extraFieldsTemp.Size ?? string.Empty;
                    packing.ImagePath = extraFieldsTemp.ImagePath ?? string.Empty;
                    // Order code has the form number-line; for example, 1234 and 2 give "1234-2".
                    packing.CustomerOrderCode = $"{item.SiparisNumarasi}-{item.SiparisSira}";
                    packing.Model = extraFieldsTemp.Model ?? string.Empty;
                    packing.Type = extraFieldsTemp.Type ?? string.Empty;
                    packing.ToplamPaketAdedi = item.ToplamPaketAdedi;
                    packingListMaster.PackingLists.Add(packing);
                }

                var data = await this.ExcelService.ExportPackageLabelToExcelAsync(packingListMaster);
                // Once the workbook is built, the details are replaced with an empty list, so the
                // caller's master does not keep them.
                master.YuklemeEmriDetaylari = new List<YuklemeEmriDetay>();

                // The file name is the localized title plus "-" and the order number. The scope is
                // Document and the count is 1, since one order produces one document.
                var downloaded = await DownloadExcelAsync(data, Localizer.Get("Package Label") + "-" + master.YuklemeEmriNo, "An error occurred while exporting loading to Excel.", ExportScope.Document, 1);

                if (downloaded)
                {
                    this.NotificationService.ShowSuccess(Localizer.Get("Loading exported to Excel."));
                }
            }
            catch (Exception)
            {
                this.NotificationService.ShowError(Localizer.Get("An error occurred while exporting loading to Excel."));
            }
            finally
            {
                // The key is rebuilt from master.YuklemeEmriNo. It matches exportingKey only while
                // that number is unchanged during the export.
                this.exportingSet.Remove(master.YuklemeEmriNo + "_label");
                this.StateHasChanged();
            }
        }

        /// <summary>
        /// Paketleme listesi excel raporu istediğimiz alanları doldurarak export eder..
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        private async Task ExportPackingListToExcel(YuklemeEmriMaster master)
        {
            // Same guard pattern as the label export, using the "_packing" suffix.
            var exportingKey = master.YuklemeEmriNo + "_packing";

            if (!this.exportingSet.Add(exportingKey))
            {
                return;
            }

            this.StateHasChanged();
            try
            {
                var detaylar = await this.LoadingData.GetYuklemeEmriDetaylariAsync(master);
                master.YuklemeEmriDetaylari = new List<YuklemeEmriDetay>(detaylar);
                // Unlike the label export, the header here also carries the PO number.
                var packingListMaster = new PackingListMaster
                {
                    CustomerCode = master.CariKodu,
                    CustomerName = master.CariIsim,
                    POno = master.PONo
                };

                foreach (var item in master.YuklemeEmriDetaylari)
                {
                    var packing = new PackingList();
                    // Uses GetPackingListInfoAsync rather than the packaging lookup. Only code, HS
                    // code, descriptions, quantity and case are filled; address, size, image and
                    // order code stay unset.
                    var extraFieldsTemp = await this.BarcodeData.GetPackingListInfoAsync(item.SiparisNumarasi, item.SiparisSira);
                    packing.ItemCode = extraFieldsTemp.Model ?? string.Empty;
                    packing.HSCode = extraFieldsTemp.HSCode ?? string.Empty;
                    packing.Description = $"Special Product {extraFieldsTemp.Model ?? string.Empty}";
                    packing.DescriptionTR = $"Special Product {extraFieldsTemp.Type ?? string.Empty}";
                    packing.Quantity = item.YuklenenMiktar;
                    packing.Case = item.ToplamPaketAdedi;
                    packingListMaster.PackingLists.Add(packing);
                }

                var data = await this.ExcelService.ExportPackingListToExcelAsync(packingListMaster);
                // Clears the borrowed details again after the workbook is built, as in the label
                // export.
                master.YuklemeEmriDetaylari = new List<YuklemeEmriDetay>();

                var downloaded = await DownloadExcelAsync(data, Localizer.Get("Packing List") + "-" + master.YuklemeEmriNo, "An error occurred while exporting loading to Excel.", ExportScope.Document, 1);

                if (downloaded)
                {
                    this.NotificationService.ShowSuccess(Localizer.Get("Loading exported to Excel."));
                }
            }
            catch (Exception)
            {
                this.NotificationService.ShowError(Localizer.Get("An error occurred while exporting loading to Excel."));
            }
            finally
            {
                this.exportingSet.Remove(master.YuklemeEmriNo + "_packing");
                this.StateHasChanged();
            }
        }

        /// <summary>
        /// Yükleme etiketi excel raporu istediğimiz alanları doldurarak export eder..
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        private async Task ExportLoadingListToExcel(YuklemeEmriMaster master)
        {
            // Same guard pattern, using the "_loading" suffix.
            var exportingKey = master.YuklemeEmriNo + "_loading";

            if (!this.exportingSet.Add(exportingKey))
            {
                return;
            }

            this.StateHasChanged();
            try
            {
                var detaylar = await this.LoadingData.GetYuklemeEmriDetaylariAsync(master);
                master.YuklemeEmriDetaylari = new List<YuklemeEmriDetay>(detaylar);
                // The loading order number is reused as ShipmentOrderCode, alongside the customer
                // fields and PO number.
                var loadingListMaster = new LoadingListMaster
                {
                    ShipmentOrderCode = master.YuklemeEmriNo,
                    CustomerCode = master.CariKodu,
                    CustomerName = master.CariIsim,
                    PONo = master.PONo
                };

                foreach (var item in master.YuklemeEmriDetaylari)
                {
                    var loading = new LoadingList();
                    // Per-line details come from LoadingData here, not BarcodeData as in the two
                    // label/packing exports.
                    var extraFields = await this.LoadingData.GetLoadingListInfoAsync(item.SiparisNumarasi, item.SiparisSira);
                    loading.CustomerOrderNo = $"{item.SiparisNumarasi}-{item.SiparisSira}";
                    loading.PONo = extraFields.PONo ?? string.Empty;
                    loading.ImagePath = extraFields.ImagePath ?? string.Empty;
                    loading.ItemCode = extraFields.ItemCode ?? string.Empty;
                    loading.HSCode = extraFields.HSCode ?? string.Empty;
                    loading.Type = extraFields.Type ?? string.Empty;
                    loading.Size = extraFields.Size ?? string.Empty;
                    // Finish, Fabric and DescriptionFabric are always empty, the unit is fixed to
                    // "PCS", and the price comes from the per-line lookup.
                    loading.Finish = string.Empty;
                    loading.Fabric = string.Empty;
                    loading.DescriptionFabric = string.Empty;
                    loading.Quantity = item.YuklenenMiktar;
                    loading.UnitType = "PCS";
                    loading.UnitPriceUSD = extraFields.UnitPrice;
                    loading.Case = item.ToplamPaketAdedi;
                    loadingListMaster.LoadingLists.Add(loading);
                }

                var data = await this.ExcelService.ExportLoadingListToExcelAsync(loadingListMaster);
                master.YuklemeEmriDetaylari = new List<YuklemeEmriDetay>();

                // Scope Document with count 1, as in the other per-order exports.
                var downloaded = await DownloadExcelAsync(data, Localizer.Get("Loading List") + "-" + master.YuklemeEmriNo, "An error occurred while exporting loading to Excel.", ExportScope.Document, 1);

                if (downloaded)
                {
                    this.NotificationService.ShowSuccess(Localizer.Get("Loading exported to Excel."));
                }
            }
            catch (Exception)
            {
                this.NotificationService.ShowError(Localizer.Get("An error occurred while exporting loading to Excel."));
            }
            finally
            {
                this.exportingSet.Remove(master.YuklemeEmriNo + "_loading");
                this.StateHasChanged();
            }
        }

        /// <summary>
        /// Yükleme listesi excel raporu istediğimiz alanları doldurarak export eder..
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        private async Task ExportYuklemeListesiToExcel(YuklemeEmriMaster master)
        {
            // Same guard pattern, using the "_yukleme" suffix.
            var exportingKey = master.YuklemeEmriNo + "_yukleme";

            if (!this.exportingSet.Add(exportingKey))
            {
                return;
            }

            this.StateHasChanged();
            try
            {
                var detaylar = await this.LoadingData.GetYuklemeEmriDetaylariAsync(master);
                master.YuklemeEmriDetaylari = new List<YuklemeEmriDetay>(detaylar);
                var loadingListMaster = new LoadingListMaster
                {
                    ShipmentOrderCode = master.YuklemeEmriNo,
                    CustomerCode = master.CariKodu,
                    CustomerName = master.CariIsim,
                };

                // Each detail line needs two awaited lookups, one for the customer name and one
                // for the stock name, so N lines mean 2N sequential calls.
                foreach (var item in master.YuklemeEmriDetaylari)
                {
                    var loading = new LoadingList();
                    loading.CustomerOrderNo = $"{item.SiparisNumarasi}-{item.SiparisSira}";
                    loading.CustomerCode = item.CariKodu;
                    // The customer code comes from the detail line, but the name is looked up by
                    // order number and line.
                    loading.CustomerName = await this.OrderData.GetCariIsimAsync(item.SiparisNumarasi, item.SiparisSira);
                    loading.StockCode = item.StokKodu;
                    loading.StockName = await this.OrderData.GetStokAdiAsync(item.SiparisNumarasi, item.SiparisSira);
                    loading.Case = item.ToplamPaketAdedi;
                    loading.Quantity = item.YuklenenMiktar;
                    loadingListMaster.LoadingLists.Add(loading);
                }

                // Uses a different Excel method than ExportLoadingListToExcel, although it builds
                // the same LoadingListMaster type.
                var data = await this.ExcelService.ExportYuklemeListesiToExcelAsync(loadingListMaster);
                master.YuklemeEmriDetaylari = new List<YuklemeEmriDetay>();

                // The file name uses the same "Loading List" title as ExportLoadingListToExcel.
                // The two exports for one order therefore produce the same base name.
                var downloaded = await DownloadExcelAsync(data, Localizer.Get("Loading List") + "-" + master.YuklemeEmriNo, "An error occurred while exporting loading to Excel.", ExportScope.Document, 1);

                if (downloaded)
                {
                    this.NotificationService.ShowSuccess(Localizer.Get("Loading exported to Excel."));
                }
            }
            catch (Exception)
            {
                this.NotificationService.ShowError(Localizer.Get("An error occurred while exporting loading to Excel."));
            }
            finally
            {
                // Releases this order's "_yukleme" key so the export can be run again.
                this.exportingSet.Remove(master.YuklemeEmriNo + "_yukleme");
                this.StateHasChanged();
            }
        }
    }
}
