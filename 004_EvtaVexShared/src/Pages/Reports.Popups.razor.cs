/*
 * Backs the reports page: it holds the injected data and export services, the view-mode,
 * column-visibility and filter state the page binds to, and the handlers behind its popups.
 * Exporting a shipment order as a packing list fetches the order's detail lines, looks up customer
 * and stock names for each line, builds a loading-list model, turns it into Excel bytes and
 * downloads them. A per-order key in a shared set keeps a second click from starting the same
 * export while one is running. Delete handlers keep the chosen order in a field between showing
 * the confirmation and the user's answer. The produced-state filter handlers share a pattern: set
 * the value, close the popup, go back to page one, then apply the filter.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Claims;
using System.Threading.Tasks;
using ZXing.Common;

namespace EvtaVex.Shared.Pages
{
    public partial class Reports : ComponentBase
    {
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IFileService FileService { get; set; }
        [Inject] private IOrderData OrderData { get; set; }
        [Inject] private ISettingsData SettingsData { get; set; }
        [Inject] private IBarcodeData BarcodeData { get; set; }
        [Inject] private ILoadingData LoadingData { get; set; }
        [Inject] private IShipmentData ShipmentData { get; set; }
        [Inject] private BreadcrumbService BreadcrumbService { get; set; }
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; }
        [Inject] private IExportPolicy ExportPolicy { get; set; }
        [Inject] private IExcelService ExcelService { get; set; }
        [Inject] private NotificationService NotificationService { get; set; }

        private string companyId = string.Empty;
        private string userId = string.Empty;

        /// <summary>
        /// Both lists start in card view; setting a flag to false switches that list to the other
        /// layout.
        /// </summary>
        private bool sevkViewIsCard = true;
        private bool yuklemeViewIsCard = true;

        /// <summary>
        /// Column visibility flags for the shipment, loading and order grids all default to true,
        /// so every column is visible until the user hides one.
        /// </summary>
        private bool SevkShowSevkEmriNo = true;
        private bool SevkShowTarih = true;
        private bool SevkShowSevkTarihi = true;
        private bool SevkShowCariKodu = true;
        private bool SevkShowCariIsim = true;
        private bool SevkShowSubeAdi = true;
        private bool SevkShowToplamSevkMiktar = true;
        private bool SevkShowToplamYuklenenMiktar = true;
        private bool SevkShowToplamNetAgirlik = true;
        private bool SevkShowToplamGrossAgirlik = true;
        private bool SevkShowToplamCBM = true;
        private bool SevkShowAciklama = true;

        private bool YuklShowYuklemeEmriNo = true;
        private bool YuklShowSevkEmriNo = true;
        private bool YuklShowTarih = true;
        private bool YuklShowYuklemeTarihi = true;
        private bool YuklShowCariKodu = true;
        private bool YuklShowCariIsim = true;
        private bool YuklShowSubeAdi = true;
        private bool YuklShowPONo = true;
        private bool YuklShowSiparisNolar = true;
        private bool YuklShowToplamNetAgirlik = true;
        private bool YuklShowToplamGrossAgirlik = true;
        private bool YuklShowToplamCBM = true;

        private bool RShowSiparisNumarasi = true;
        private bool RShowSiparisSira = true;
        private bool RShowCariIsim = true;
        private bool RShowSube = true;
        private bool RShowKullanici = true;
        private bool RShowStokKodu = true;
        private bool RShowStokAdi = true;
        private bool RShowIsProduced = true;
        private bool RShowMiktar = true;
        private bool RShowPaketAdedi = true;
        private bool RShowSevkMiktar = true;
        private bool RShowYuklenenMiktar = true;
        private bool RShowCariKodu = true;
        private bool RShowSubeKodu = true;
        private bool RShowMiktar2 = true;
        private bool RShowBirim = true;
        private bool RShowBirim2 = true;
        private bool RShowUrunPaketAdedi = true;
        private bool RShowPONo = true;
        private bool RShowUnitPrice = true;
        private bool RShowPriceCurrency = true;
        private bool RShowDescription = true;

        /// <summary>
        /// Starts as the localized "Report Type" label, which serves as placeholder text until a
        /// report type is chosen.
        /// </summary>
        private string selectedReportType = Localizer.Get("Report Type");

        /// <summary>
        /// One pagination model is shared by the filters; each produced-state handler resets its
        /// current page to 1.
        /// </summary>
        private PaginationModel pagination = new PaginationModel();

        private string siparisNumarasiFilterValue = "";
        private string siparisSiraFilterValue = "";
        private string cariIsimFilterValue = "";
        private string stokKoduFilterValue = "";
        private string stokAdiFilterValue = "";
        private string temsilciFilterValue = "";
        private string magazaFilterValue = "";
        private string uretildiMiValue = "";

        /// <summary>
        /// Holds the keys of exports in progress, one per order and export kind, such as an order
        /// number followed by "_ceki".
        /// </summary>
        private HashSet<string> exportingSet = new();

        private string filterSiparisnoSevkListesi = "";
        private string filterSevkEmrinoSevkListesi = "";
        private string filterCariAdiSevkListesi = "";
        private string filterSubeSevkListesi = "";

        private List<SevkEmriMaster> sevkEmriExcelList = new();

        private string filterYuklemeEmrinoYuklemeListesi = "";
        private string filterSevkEmrinoYuklemeListesi = "";
        private string filterCariAdiYuklemeListesi = "";
        private string filterSubeYuklemeListesi = "";
        private string filterSiparisNoYuklemeListesi = "";
        private string filterUrunAdiYuklemeListesi = "";

        private List<YuklemeEmriMaster> yuklemeExcelList = new();

        private async Task ExportCekiListesiToExcel(SevkEmriMaster master)
        {
            // For order number S100 the key is "S100_ceki"; the finally block rebuilds the same
            // string to remove it.
            string exportKey = master.SevkEmriNo + "_ceki";
            // HashSet.Add returns false if the key is already there, so a repeated click during a
            // running export returns without doing anything.
            if (!exportingSet.Add(exportKey))
                return;
            // Re-renders before the first await so the page can show the export as busy.
            StateHasChanged();

            try
            {
                // 1. SevkEmri detaylarını al
                List<SevkEmriDetay> details =
                    await ShipmentData.GetSevkEmriDetaylariAsync(master);
                // Details replace the contents of the master's own list and are then iterated from
                // there. Only the fetched lines are exported.
                master.SevkEmriDetaylari.Clear();
                master.SevkEmriDetaylari.AddRange(details);

                // 2. LoadingListMaster oluştur
                LoadingListMaster loadingListMaster = new LoadingListMaster
                {
                    ShipmentOrderCode = master.SevkEmriNo,
                    CustomerCode = master.CariKodu,
                    CustomerName = master.CariIsim
                };

                // 3. Her detay için LoadingList üret
                foreach (SevkEmriDetay detay in master.SevkEmriDetaylari)
                {
                    // Each detail line costs two awaited lookups, run one after the other, for the
                    // customer name and the stock name. For order number 5001 and sequence 2, the
                    // order number field becomes "5001-2". Case takes the total package count and
                    // Quantity takes the loaded quantity.
                    LoadingList loading = new LoadingList
                    {
                        CustomerOrderNo = $"{detay.SiparisNumarasi}-{detay.SiparisSira}",
                        CustomerCode = detay.CariKodu,
                        CustomerName = await OrderData.GetCariIsimAsync(detay.SiparisNumarasi, detay.SiparisSira),
                        StockCode = detay.StokKodu,
                        StockName = await OrderData.GetStokAdiAsync(detay.SiparisNumarasi, detay.SiparisSira),
                        Case = detay.ToplamPaketAdedi,
                        Quantity = detay.YuklenenMiktar
                    };

                    loadingListMaster.LoadingLists.Add(loading);
                }

                // 4. Excel’e dönüştür
                byte[] excelBytes = await ExcelService.ExportCekiListToExcelAsync(loadingListMaster);
                // Once the Excel bytes exist, the master gets an empty detail list, so the fetched
                // lines are not kept on it after the export.
                master.SevkEmriDetaylari = new();
                // The success notice appears only when DownloadExcelAsync returns true. The file
                // name is the localized "Shipment List" label, a hyphen and the order number.
                if (await DownloadExcelAsync(excelBytes,
                        Localizer.Get("Shipment List") + "-" + master.SevkEmriNo,
                        "An error occurred while exporting shipment to Excel.",
                        ExportScope.Document, 1))
                    NotificationService.ShowSuccess(Localizer.Get("Shipment exported to Excel."));
            }
            catch (Exception)
            {
                // Any exception from fetching, the name lookups, building the workbook or
                // downloading ends here as a single error notification and is not rethrown.
                NotificationService.ShowError(Localizer.Get("An error occurred while exporting loading to Excel."));
            }
            finally
            {
                // Runs on success and on failure, so the key is always freed and the same order
                // can be exported again. The re-render then clears the busy state.
                exportingSet.Remove(master.SevkEmriNo + "_ceki");
                StateHasChanged();
            }
        }

        /// <summary>
        /// Raising the flag shows the confirmation, and the stored order is what the Yes handler
        /// deletes.
        /// </summary>
        private void ShowDeleteSevkEmriPopup(SevkEmriMaster master)
        {
            deleteConfirmationSevk = true;
            sevkEmriToDelete = master;
        }
        private async Task DeleteSevkEmriConfirmationYes()
        {
            // The popup is hidden before the awaited deletion, so it is already gone while the
            // delete runs.
            deleteConfirmationSevk = false;
            await DeleteSevkEmriAsync(sevkEmriToDelete);
            sevkEmriToDelete = null; // Reset the reference after deletion
        }
        private void DeleteConfirmationSevkEmriNo()
        {
            deleteConfirmationSevk = false;
            sevkEmriToDelete = null; // Reset the reference if user cancels
        }
        /// <summary>
        /// Works like the shipment-order flow, with its own flag and target field, so the two
        /// confirmations do not share state.
        /// </summary>
        private void ShowDeleteYuklemeEmriPopup(YuklemeEmriMaster master)
        {
            deleteConfirmationYukleme = true;
            yuklemeEmriToDelete = master;
        }
        private async Task DeleteYuklemeEmriConfirmationYes()
        {
            deleteConfirmationYukleme = false;
            await DeleteYuklemeEmriAsync(yuklemeEmriToDelete);
            yuklemeEmriToDelete = null; // Reset the reference after deletion
        }
        private void DeleteConfirmationYuklemeEmriNo()
        {
            deleteConfirmationYukleme = false;
            yuklemeEmriToDelete = null; // Reset the reference if user cancels
        }


        /// <summary>
        /// Filtering can reduce the number of pages, so each choice goes back to page 1 before the
        /// filter is applied.
        /// </summary>
        private void UretildiSelected()
        {
            uretildiMiValue = "Uretildi";
            showUretildiMiFilter = false;
            pagination.CurrentPage = 1;
            ApplyUretildiMiFilter(uretildiMiValue);
        }

        private void TamamlanmadiSelected()
        {
            uretildiMiValue = "Tamamlanmadi";
            showUretildiMiFilter = false;
            pagination.CurrentPage = 1;
            ApplyUretildiMiFilter(uretildiMiValue);
        }

        private void IptalSelected()
        {
            // Cancelling clears the stored value and still passes it to ApplyUretildiMiFilter, the
            // same way the two other choices do.
            uretildiMiValue = string.Empty;
            showUretildiMiFilter = false;
            pagination.CurrentPage = 1;
            ApplyUretildiMiFilter(uretildiMiValue);
        }

        private string photoViewerSrc = string.Empty;
        private string photoViewerTitle = string.Empty;

        /// <summary>
        /// Closes the filter popup and also resets the dropdown flag, so neither is still open when
        /// the filter is shown again.
        /// </summary>
        private void CloseModal()
        {
            showUretildiMiFilter = false;
            isUretildiMiDropdownOpen = false;
        }
    }
}
