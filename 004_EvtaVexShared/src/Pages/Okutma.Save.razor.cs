/*
 * Saves a scanned shipment loading and handles the yes/no dialogs around it. SaveOrderAsync checks
 * that every package of every detail in sevkEmriDetaylari has been scanned. If so, it sends the
 * details, userId and notlar to ShipmentData. On success it deletes any temporary draft and clears
 * the working state. Afterwards it resets paging and reloads the list. The dialog handlers turn
 * boolean flags on and off, and the delete and force-load flows keep their pending values in
 * fields between the show step and the yes/no step.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Services.Scanning;
using EvtaVex.Shared.Services.Tmp;

namespace EvtaVex.Shared.Pages
{
    public partial class Okutma : ComponentBase, IDisposable
    {
        [Inject]
        private IReadOnlyState ReadOnlyState { get; set; } = default!;

        [Inject]
        private ISettingsData SettingsData { get; set; } = default!;

        [Inject]
        private IBarcodeData BarcodeData { get; set; } = default!;

        [Inject]
        private ILoadingData LoadingData { get; set; } = default!;

        [Inject]
        private IShipmentData ShipmentData { get; set; } = default!;

        [Inject]
        private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

        [Inject]
        private BreadcrumbService BreadcrumbService { get; set; } = default!;

        [Inject]
        private NotificationService NotificationService { get; set; } = default!;

        [Inject]
        private TmpLoadingStore TmpStore { get; set; } = default!;

        [Inject]
        private ScanModeService ScanMode { get; set; } = default!;

        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Reset to page 1 after a save attempt so the reloaded list starts from the beginning.
        /// </summary>
        private PaginationModel pagination = new PaginationModel();

        private string companyId = string.Empty;
        private string userId = string.Empty;

        // Ayarlardan gelen sütun görünürlük değerleri
        private bool OShowSevkEmriNo = true;
        private bool OShowSevkEmriSira = true;
        private bool OShowSiparisNumarasi = true;
        private bool OShowSiparisSira = true;
        private bool OShowCariIsim = true;
        private bool OShowStokKodu = true;
        private bool OShowStokAdi = true;
        private bool OShowSevkEmriMiktar = true;
        private bool OShowToplamPaketAdedi = true;
        private bool OShowOkutulanMiktar = true;

        // Sevk emri verileri
        private List<SevkEmriMaster> sevkEmirleri = new List<SevkEmriMaster>();
        private List<SevkEmriDetay> sevkEmriDetaylari = new List<SevkEmriDetay>();
        private List<Barcode> okutulanBarkodlar = new List<Barcode>();
        private string notlar = string.Empty;

        private List<TmpLoadingSummary> draftList = new List<TmpLoadingSummary>();

        public string sevkEmriToDelete = string.Empty;

        /// <summary>
        /// Timing values of 1.5 seconds, 5 seconds and 60 seconds.
        /// </summary>
        private static readonly TimeSpan RepeatWindow = TimeSpan.FromMilliseconds(1500);
        private static readonly TimeSpan DuplicateBackoff = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan RecentCodeTtl = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Keyed by code string with a DateTime per entry.
        /// </summary>
        private readonly Dictionary<string, DateTime> recentCodes = new();
        /// <summary>
        /// Initial and maximum count of 1, so only one caller can hold the gate at a time.
        /// </summary>
        private readonly SemaphoreSlim scanGate = new(1, 1);

        /// <summary>
        /// Validates first and saves only when no error text was collected. The server result picks
        /// the success, offline or generic failure path, and the outer catch turns any exception
        /// into one generic error message.
        /// </summary>
        private async Task SaveOrderAsync()
        {
            try
            {
                // With no details there is nothing to check or save, so it returns before calling
                // the shipment service.
                if (sevkEmriDetaylari.Count == 0)
                {
                    NotificationService.ShowError(Localizer.Get("Shipment order details could not be found."));
                    return;
                }

                string errorMessages = string.Empty;

                // Errors are collected for every detail, one line each, ending in a newline. The
                // user sees every missing or unscanned package in one message instead of only the
                // first.
                foreach (var item in sevkEmriDetaylari)
                {
                    // A null package list and an empty one give the same message.
                    if (item.PaketListesi == null)
                    {
                        errorMessages += $"{item.SiparisNumarasi}-{item.SiparisSira} {Localizer.Get("package info could not be found.")}\n";
                    }
                    else if (item.PaketListesi.Count == 0)
                    {
                        errorMessages += $"{item.SiparisNumarasi}-{item.SiparisSira} {Localizer.Get("package info could not be found.")}\n";
                    }
                    else
                    {
                        foreach (var paket in item.PaketListesi)
                        {
                            // One line per unscanned package, naming its product and package
                            // sequence. For example, a detail with three packages of which two are
                            // unscanned adds two lines.
                            if (!paket.OkutulduMu)
                            {
                                errorMessages += $"{item.SiparisNumarasi}-{item.SiparisSira} {Localizer.Get("Product Sequence")}:{paket.UrunMiktarSirasi} {Localizer.Get("Package Sequence")}:{paket.PaketSirasi} {Localizer.Get("could not be scanned.")}\n";
                            }
                        }
                    }
                }

                // Any collected error blocks the whole save, so no part of the details is sent.
                if (!string.IsNullOrWhiteSpace(errorMessages))
                {
                    NotificationService.ShowError(errorMessages);
                    return;
                }

                {
                    var saveResult = await ShipmentData.SaveShipmentAsync(sevkEmriDetaylari, userId, notlar);
                    if (saveResult.Ok)
                    {
                        systemUnreachable = false;
                        NotificationService.ShowSuccess(Localizer.Get("Shipment orders recorded successfully."));
                        // The draft is deleted only when both its number and origin are known. A
                        // failure to delete is swallowed so that a save that succeeded on the
                        // server is still reported and cleared.
                        if (!string.IsNullOrEmpty(tmpNo) && tmpOrigin.HasValue)
                        {
                            try { await TmpStore.DeleteAsync(tmpNo!, tmpOrigin.Value); } catch (Exception) { }
                        }
                        // Clearing the draft identity makes a later save treat the data as new
                        // rather than try to delete the same draft again.
                        tmpNo = null;
                        tmpCode = null;
                        tmpCreatedAt = null;
                        tmpOrigin = null;
                        sevkEmriDetaylari.Clear();
                        okutulanBarkodlar.Clear();
                        notlar = string.Empty;
                    }
                    else if (SaveResultMessage.IsOffline(saveResult))
                    {
                        systemUnreachable = true;
                        NotificationService.ShowError(Localizer.Get("No internet connection — nothing was saved. Save as draft and try again when back online."));
                    }
                    else
                    {
                        systemUnreachable = false;
                        NotificationService.ShowError(SaveResultMessage.Describe(saveResult, "An error occurred while recording shipment orders."));
                    }
                }

                // Reached after all three save outcomes, but not after a validation return or an
                // exception.
                pagination.CurrentPage = 1;
                await ApplyFilterChangedAsync();
            }
            catch (Exception)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while recording shipment orders."));
            }
        }

        /// <summary>
        /// Removal depends on the list's equality check. If the item is not found, an error is
        /// shown instead.
        /// </summary>
        private void RemoveButtonClicked(SevkEmriDetay item)
        {
            try
            {
                if (sevkEmriDetaylari.Contains(item))
                {
                    sevkEmriDetaylari.Remove(item);
                }
                else
                {
                    NotificationService.ShowError(Localizer.Get("Shipment order details couldn't be found."));
                }
            }
            catch (Exception)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while removing shipment details."));
            }
        }

        /// <summary>
        /// The order number is kept until the user answers, because DeleteConfirmationYes reads it
        /// from this field.
        /// </summary>
        private void ShowDeleteConfirmation(string sevkEmrino)
        {
            deleteConfirmation = true;
            sevkEmriToDelete = sevkEmrino;
        }

        private async Task DeleteConfirmationYes()
        {
            // The dialog is hidden before the awaited delete. The stored number is cleared only
            // after the delete has finished.
            deleteConfirmation = false;
            await DeleteShipmentAsync(sevkEmriToDelete);
            sevkEmriToDelete = string.Empty;
        }

        private void DeleteConfirmationNo()
        {
            deleteConfirmation = false;
            sevkEmriToDelete = string.Empty;
        }

        private void ShowInsertConfirmation()
        {
            insertConfirmation = true;
        }

        /// <summary>
        /// Closes the dialog first, then runs the full validation and save.
        /// </summary>
        private async Task InsertConfirmationYes()
        {
            insertConfirmation = false;
            await SaveOrderAsync();
        }

        private void InsertConfirmationNo()
        {
            insertConfirmation = false;
        }

        private string forceLoadSevkEmriNo = string.Empty;
        /// <summary>
        /// Each entry holds a customer name, an order number and three counts.
        /// </summary>
        private List<(string cariIsimi, string sevkEmriNo, int taslak, int dolu, int eksik)> forceLoadSummary = new();

        /// <summary>
        /// Adds the pending items only when no detail already in the list has the first item's
        /// SevkEmriNo. For example, if order A is already loaded and the pending items are from A,
        /// nothing is added. Every path ends in ForceLoadReset.
        /// </summary>
        private void ForceLoadYes()
        {
            showForceLoadConfirmation = false;
            showForceLoadDetail = false;
            // A null or empty pending list just clears the force-load state.
            if (forceLoadItems == null || !forceLoadItems.Any())
            {
                ForceLoadReset();
                return;
            }
            // Only the first item's order number is checked, so all pending items are treated as
            // one order.
            if (!sevkEmriDetaylari.Where(s => s.SevkEmriNo == forceLoadItems[0].SevkEmriNo).Any())
            {
                sevkEmriDetaylari.AddRange(forceLoadItems);
            }
            ForceLoadReset();
        }

        private void ForceLoadNo()
        {
            showForceLoadConfirmation = false;
            showForceLoadDetail = false;
            ForceLoadReset();
        }

        private void ForceLoadShowDetail()
        {
            showForceLoadDetail = true;
        }

        private void ForceLoadCloseDetail()
        {
            showForceLoadDetail = false;
        }

        /// <summary>
        /// Clears the pending items, the summary and the order number so the next force-load prompt
        /// starts empty.
        /// </summary>
        private void ForceLoadReset()
        {
            forceLoadItems = null;
            forceLoadSummary = new();
            forceLoadSevkEmriNo = string.Empty;
        }
    }
}
