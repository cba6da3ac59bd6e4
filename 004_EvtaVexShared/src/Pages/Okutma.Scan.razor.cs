/*
 * Lets a user pick unshipped shipment orders from a filtered, paged list, scan package barcodes
 * against them from a keyboard wedge or a camera, and save or reload the work as a draft.
 * OnInitializedAsync reads the user's claims and column preferences, then loads page 1. Every
 * filter change goes through HandleFilterChangedAsync, which resets to page 1 and refetches both
 * the page and the total count. Keyboard and camera reads both go through HandleScannedCodeAsync,
 * which drops repeats and overlapping reads before calling HandleBarcodeNumberAsync. The draft
 * methods share tmpNo, tmpCode, tmpCreatedAt and tmpOrigin to track which stored draft the screen
 * currently holds.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Services.Scanning;
using EvtaVex.Shared.Services.Tmp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaVex.Shared.Pages
{
    public partial class Okutma : ComponentBase, IDisposable
    {
        /// <summary>
        /// Counts the true column toggles and adds 2; for example, four toggles on gives 6.
        /// </summary>
        private int ScanColumnCount
            => new bool[] { OShowSevkEmriNo, OShowSevkEmriSira, OShowSiparisNumarasi, OShowSiparisSira,
                            OShowCariIsim, OShowStokKodu, OShowStokAdi, OShowSevkEmriMiktar,
                            OShowToplamPaketAdedi, OShowOkutulanMiktar }
                .Count(v => v) + 2;

        /// <summary>
        /// Each filter setter stores its value, closes its popup and then refreshes through
        /// HandleFilterChangedAsync, so the list always restarts at page 1 after a filter changes.
        /// </summary>
        private async Task ApplySevkEmriNoFilterAsync(string value)
        {
            filterSevkEmrino = value;
            showSevkEmriNoFilter = false;
            await HandleFilterChangedAsync();
        }

        private async Task ApplyCariAdiFilterAsync(string value)
        {
            filterCariAdi = value;
            showCariAdiFilter = false;
            await HandleFilterChangedAsync();
        }

        private async Task ApplySubeFilterAsync(string value)
        {
            filterSube = value;
            showSubeFilter = false;
            await HandleFilterChangedAsync();
        }

        /// <summary>
        /// Refetches only the requested page with the current filters; TotalItems is left as it is
        /// because the filters have not changed.
        /// </summary>
        private async Task GoToShipmentPageAsync(int page)
        {
            pagination.CurrentPage = page;
            sevkEmirleri = await ShipmentData.GetNotShippedOrdersAsync(pagination.CurrentPage, pagination.PageSize, filterSevkEmrino, filterCariAdi, filterSube);
        }

        private async Task SaveDraftAsync()
        {
            // An empty selection would save a draft with no lines, so nothing is stored and no
            // draft id is assigned.
            if (!sevkEmriDetaylari.Any())
            {
                NotificationService.ShowError(Localizer.Get("Add a shipment order first."));
                return;
            }

            // savingDraft stays true for the whole save, and the finally block clears it even
            // after the early return on failure or after an exception.
            savingDraft = true;
            try
            {
                // One timestamp feeds the new id, the creation text and BuildDraft, so they all
                // agree.
                DateTime now = DateTime.Now;
                // An id is created only on the first save. Later saves from the same screen reuse
                // tmpNo, tmpCode and tmpCreatedAt.
                if (string.IsNullOrEmpty(tmpNo))
                {
                    ( var created, var code) = TmpLoadingStore.NewDraftId(now);
                    tmpNo = created;
                    tmpCode = code;
                    // Creation time is kept to the minute, while BuildDraft stamps UpdatedAt to
                    // the second.
                    tmpCreatedAt = now.ToString("yyyy-MM-dd HH:mm");
                }

                (var lines, var packages) = BuildDraft(now);

                TmpSaveOutcome outcome = await TmpStore.SaveAsync(lines, packages);
                if (!outcome.Ok)
                {
                    NotificationService.ShowError(SaveResultMessage.Describe(outcome.Error, "An error occurred while saving the draft."));
                    // If the draft has never been stored (tmpOrigin still null), the id assigned
                    // for this attempt is discarded so the next save creates a fresh one. A draft
                    // already stored keeps its id.
                    if (tmpOrigin is null)
                    {
                        tmpNo = null;
                        tmpCode = null;
                        tmpCreatedAt = null;
                    }
                    return;
                }

                // Records where the store actually put the draft, which LoadDraftAsync and
                // PromoteDraftAsync depend on later. FellBackToLocal picks which success message
                // is shown.
                tmpOrigin = outcome.Origin;
                NotificationService.ShowSuccess(outcome.FellBackToLocal
                    ? Localizer.Get("Could not reach the system — the data was saved on this device.")
                    : Localizer.Get("Draft saved."));
            }
            catch (Exception)
            {
                // Unexpected exceptions only notify the user; the draft id fields keep whatever
                // values they had at that point.
                NotificationService.ShowError(Localizer.Get("An error occurred while saving the draft."));
            }
            finally
            {
                savingDraft = false;
            }
        }

        // Monta o TmpLoadingLine[] (uma linha por pedido em sevkEmriDetaylari) e
        // o TmpBarcode[] (uma linha por pacote, com os dados do pai + a posicao)
        // a partir do estado atual da tela.
        private (List<TmpLoadingLine>, List<TmpBarcode>) BuildDraft(DateTime now)
        {
            // Second-precision text used for UpdatedAt and, when tmpCreatedAt is null, as the
            // CreatedAt fallback.
            string nowText = now.ToString("yyyy-MM-dd HH:mm:ss");

            var lines = new List<TmpLoadingLine>();
            var packages = new List<TmpBarcode>();
            // Line numbers are 1-based and follow the order of sevkEmriDetaylari: the first order
            // gets 1, the second 2.
            int lineNo = 0;

            foreach (SevkEmriDetay d in sevkEmriDetaylari)
            {
                // Draft-level values (TmpNo, TmpCode, CompanyId, Notes, user ids and times) are
                // repeated on every line. LoadDraftAsync reads Notes back from the first line
                // only.
                lines.Add(new TmpLoadingLine
                {
                    TmpNo = tmpNo,
                    LineNo = ++lineNo,
                    TmpCode = tmpCode ?? string.Empty,
                    CompanyId = companyId,
                    Notes = notlar,

                    SevkEmriNo = d.SevkEmriNo,
                    SevkEmriSira = d.SevkEmriSira,
                    SiparisNumarasi = d.SiparisNumarasi,
                    SiparisSira = d.SiparisSira,
                    CariIsim = d.CariIsim ?? string.Empty,
                    StokKodu = d.StokKodu ?? string.Empty,
                    StokAdi = d.StokAdi ?? string.Empty,
                    SevkEmriMiktar = d.SevkEmriMiktar,
                    SevkEmriPaketMiktar = d.SevkEmriPaketMiktar,
                    UrunPaketAdedi = d.UrunPaketAdedi,
                    ToplamPaketAdedi = d.ToplamPaketAdedi,
                    OkutulanMiktar = d.OkutulanMiktar,

                    CreatedByUserId = userId,
                    CreatedAt = tmpCreatedAt ?? nowText,
                    UpdatedByUserId = userId,
                    UpdatedAt = nowText,
                });

                // Each package row carries its parent's SiparisNumarasi and SiparisSira, which
                // LoadDraftAsync uses to regroup packages under their order.
                foreach (SevkEmriDetayPaketler p in d.PaketListesi)
                {
                    // The barcode text is looked up only for scanned packages, by matching all
                    // four keys in okutulanBarkodlar, and the first match wins. A scanned package
                    // without a match, and every unscanned package, stores an empty string.
                    packages.Add(new TmpBarcode
                    {
                        TmpNo = tmpNo,
                        SiparisNumarasi = d.SiparisNumarasi,
                        SiparisSira = d.SiparisSira,
                        UrunMiktarSirasi = p.UrunMiktarSirasi,
                        PaketSirasi = p.PaketSirasi,
                        OkutulduMu = p.OkutulduMu,
                        BarcodeNumber = p.OkutulduMu
                            ? okutulanBarkodlar.FirstOrDefault(b =>
                                b.SiparisNumarasi == d.SiparisNumarasi &&
                                b.SiparisSira == d.SiparisSira &&
                                b.UrunMiktarSirasi == p.UrunMiktarSirasi &&
                                b.PaketSirasi == p.PaketSirasi)?.BarcodeNumber ?? string.Empty
                            : string.Empty,
                    });
                }
            }

            return (lines, packages);
        }

        private async Task OpenDraftListAsync()
        {
            // The list opens at once in its loading state. On failure it shows an empty list
            // instead of keeping earlier results.
            showDraftList = true;
            draftListLoading = true;
            try
            {
                draftList = await TmpStore.ListAsync(companyId);
            }
            catch (Exception)
            {
                draftList = new List<TmpLoadingSummary>();
                NotificationService.ShowError(Localizer.Get("Drafts could not be loaded."));
            }
            finally
            {
                draftListLoading = false;
            }
        }

        /// <summary>
        /// Reads the draft from the store named by summary.Origin. An empty line list counts as a
        /// failed load, and the screen's current data is left untouched.
        /// </summary>
        private async Task LoadDraftAsync(TmpLoadingSummary summary)
        {
            try
            {
                (var lines, var packages) = await TmpStore.GetAsync(summary.TmpNo, summary.Origin);
                if (lines.Count == 0)
                {
                    NotificationService.ShowError(Localizer.Get("Drafts could not be loaded."));
                    return;
                }

                // Reconstroi sevkEmriDetaylari (resumo por pedido) e PaketListesi
                // (por pedido) a partir das duas listas.
                sevkEmriDetaylari = lines.Select(l => new SevkEmriDetay
                {
                    SevkEmriNo = l.SevkEmriNo,
                    SevkEmriSira = l.SevkEmriSira,
                    SiparisNumarasi = l.SiparisNumarasi,
                    SiparisSira = l.SiparisSira,
                    CariIsim = l.CariIsim,
                    StokKodu = l.StokKodu,
                    StokAdi = l.StokAdi,
                    SevkEmriMiktar = l.SevkEmriMiktar,
                    SevkEmriPaketMiktar = l.SevkEmriPaketMiktar,
                    UrunPaketAdedi = l.UrunPaketAdedi,
                    ToplamPaketAdedi = l.ToplamPaketAdedi,
                    OkutulanMiktar = l.OkutulanMiktar,
                    PaketListesi = packages
                        .Where(p => p.SiparisNumarasi == l.SiparisNumarasi && p.SiparisSira == l.SiparisSira)
                        .Select(p => new SevkEmriDetayPaketler
                        {
                            UrunMiktarSirasi = p.UrunMiktarSirasi,
                            PaketSirasi = p.PaketSirasi,
                            OkutulduMu = p.OkutulduMu,
                        })
                        .ToList(),
                }).ToList();

                // Only scanned packages with a non-empty barcode become Barcode entries again.
                // This mirrors BuildDraft, which writes an empty string for the rest.
                okutulanBarkodlar = packages
                    .Where(p => p.OkutulduMu && !string.IsNullOrEmpty(p.BarcodeNumber))
                    .Select(p => new Barcode
                    {
                        BarcodeNumber = p.BarcodeNumber,
                        SiparisNumarasi = p.SiparisNumarasi,
                        SiparisSira = p.SiparisSira,
                        UrunMiktarSirasi = p.UrunMiktarSirasi,
                        PaketSirasi = p.PaketSirasi,
                    })
                    .ToList();

                // Safe to index because the empty-lines case returned earlier.
                notlar = lines[0].Notes;
                tmpNo = summary.TmpNo;
                tmpCode = summary.TmpCode;
                tmpCreatedAt = summary.CreatedAt;
                tmpOrigin = summary.Origin;
                showDraftList = false;
                // Clearing the repeat timestamps means reads made before the load do not suppress
                // camera scans of the loaded draft.
                recentCodes.Clear();
                NotificationService.ShowSuccess(Localizer.Get("Draft loaded."));
            }
            catch (Exception)
            {
                NotificationService.ShowError(Localizer.Get("Drafts could not be loaded."));
            }
        }

        /// <summary>
        /// If the promoted draft is the one on screen, tmpOrigin is switched to System so later
        /// saves and loads target it there. The list is then reloaded to show the new origin.
        /// </summary>
        private async Task PromoteDraftAsync(TmpLoadingSummary summary)
        {
            TmpSaveOutcome outcome = await TmpStore.PromoteToSystemAsync(summary.TmpNo);
            if (outcome.Ok)
            {
                if (tmpNo == summary.TmpNo)
                {
                    tmpOrigin = TmpOrigin.System;
                }
                NotificationService.ShowSuccess(Localizer.Get("Draft moved to the system."));
                await OpenDraftListAsync();
            }
            else
            {
                NotificationService.ShowError(SaveResultMessage.Describe(outcome.Error, "An error occurred while saving the draft."));
            }
        }

        /// <summary>
        /// Deleting the draft that is on screen clears all four id fields, so the next save creates
        /// a new draft from the data still shown.
        /// </summary>
        private async Task DeleteDraftAsync(TmpLoadingSummary summary)
        {
            bool ok = await TmpStore.DeleteAsync(summary.TmpNo, summary.Origin);
            if (ok)
            {
                if (tmpNo == summary.TmpNo)
                {
                    tmpNo = null;
                    tmpCode = null;
                    tmpCreatedAt = null;
                    tmpOrigin = null;
                }

                await OpenDraftListAsync();
            }
            else
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while deleting."));
            }
        }

        /// <summary>
        /// A null or blank read becomes an empty code. Keyboard submits still run
        /// HandleBarcodeNumberAsync on the current barcodeNumber, while empty camera reads are
        /// ignored.
        /// </summary>
        private async Task HandleScannedCodeAsync(string raw, ScanSource source)
        {
            string code = raw?.Trim();
            if (string.IsNullOrEmpty(code))
            {
                if (source == ScanSource.Keyboard)
                {
                    await HandleBarcodeNumberAsync();
                }
                return;
            }

            // UTC keeps the repeat-window comparisons unaffected by local clock shifts such as
            // daylight-saving changes.
            DateTime now = DateTime.UtcNow;

            // The camera keeps reading the same label while it is still held in
            // front of it. Reject those exact repeats inside the window so a
            // still-held label is not re-sent several times.
            if (source == ScanSource.Camera &&
                recentCodes.TryGetValue(code, out DateTime lastSeen) &&
                now - lastSeen < RepeatWindow)
            {
                // Refreshing the timestamp makes the window slide, so a label held in view for a
                // long time stays suppressed.
                recentCodes[code] = now;
                barcodeNumber = string.Empty;
                return;
            }

            // Keyboard wrappers can deliver Enter and the composed value separately.
            // Camera reads also re-fire while a scan is still being handled —
            // drop those instead of running them concurrently.
            if (!await scanGate.WaitAsync(0))
            {
                barcodeNumber = string.Empty;
                return;
            }

            try
            {
                // Recorded before handling, so camera repeats that arrive after the gate is
                // released are measured from this read.
                recentCodes[code] = now;
                PruneRecentCodes(now);

                barcodeNumber = code;
                bool handled = await HandleBarcodeNumberAsync();
                if (handled)
                {
                    lastScanOk = true;
                    // With at least eight space-separated parts, the status shows parts 2, 6 and
                    // 7; for example "a b C d e f 3 10" gives "C · 3/10". Shorter codes are shown
                    // whole.
                    string[] parts = code.Split(' ');
                    lastScanStatus = parts.Length >= 8
                        ? $"{parts[2]} · {parts[6]}/{parts[7]}"
                        : code;
                }
                else
                {
                    lastScanOk = false;
                    lastScanStatus = NotificationService.ErrorMessage
                        ?? Localizer.Get("Could not read barcode.");

                    // Hold back camera repeats of a rejected value for the duplicate backoff.
                    recentCodes[code] = now + DuplicateBackoff - RepeatWindow;
                }

                if (source == ScanSource.Camera)
                {
                    // Only camera reads get scanner feedback; keyboard wedge reads get none.
                    await ScanMode.FeedbackAsync(handled);
                }
            }
            finally
            {
                // Released in finally, so an exception in handling cannot leave the gate taken and
                // block every later scan.
                scanGate.Release();
                // Camera mode is a pure scanner: nothing to type into, so focusing the
                // hidden barcode input would only pop the mobile keyboard open the moment
                // a scan (or an error notification) re-renders the page.
                if (ScanMode.Mode == ScanInputMode.Wedge)
                {
                    await FocusBarcodeInputAsync();
                }
            }
        }

        // Routes a camera read through the same pipeline as a typed barcode.
        public Task OnCameraScanAsync(string code) =>
            HandleScannedCodeAsync(code, ScanSource.Camera);

        /// <summary>
        /// Pruning starts only once the map reaches 200 entries, and removes entries older than
        /// RepeatWindow. The keys are copied with ToList first because a Dictionary cannot be
        /// changed while it is being enumerated.
        /// </summary>
        private void PruneRecentCodes(DateTime now)
        {
            if (recentCodes.Count < 200)
            {
                return;
            }

            foreach (string key in recentCodes
                .Where(kv => now - kv.Value > RepeatWindow)
                .Select(kv => kv.Key)
                .ToList())
            {
                recentCodes.Remove(key);
            }
        }

        /// <summary>
        /// Enter, NumpadEnter and Tab submit the field and set skipNextChange, so the change event
        /// that follows the same commit does not submit it a second time. Any other key clears the
        /// flag, so a later change event is processed normally.
        /// </summary>
        private async Task HandleBarcodeKeyDownAsync(KeyboardEventArgs e)
        {
            switch (e.Key)
            {
                case "Enter":
                case "NumpadEnter":
                case "Tab":
                    break;
                default:
                    skipNextChange = false;
                    return;
            }

            skipNextChange = true;
            await HandleScannedCodeAsync(barcodeNumber, ScanSource.Keyboard);
        }

        /// <summary>
        /// Consumes the flag set by a commit key; otherwise a plain change event, such as a wedge
        /// that sends no Enter, submits the value.
        /// </summary>
        private async Task HandleBarcodeChangeAsync()
        {
            if (skipNextChange)
            {
                skipNextChange = false;
                return;
            }

            await HandleScannedCodeAsync(barcodeNumber, ScanSource.Keyboard);
        }

        /// <summary>
        /// Focus is best effort: failures from JS interop or an unrendered element are swallowed so
        /// scanning continues.
        /// </summary>
        private async Task FocusBarcodeInputAsync()
        {
            try
            {
                await barcodeInput.FocusAsync();
            }
            catch (JSException)
            {
                // Ignore - JS interop may not be ready or the element not yet referenced.
            }
            catch (InvalidOperationException)
            {
                // Blazor did not render the hidden input yet.
            }
        }

        private async Task SetScanModeAsync(ScanInputMode mode)
        {
            // Switching into camera is the one place a permission prompt may fire:
            // it is always triggered by this click, which is the user gesture the
            // browser requires. Only a switch to camera asks; switching back to
            // keyboard never prompts.
            if (mode == ScanInputMode.Camera && !ScanMode.CameraAvailable)
            {
                bool ok = await ScanMode.TryEnableCameraAsync();
                // The flag is set from the permission result and is cleared again below once a
                // switch succeeds.
                cameraPermissionBlocked = !ok;

                // Declined / unavailable: stay on keyboard and hand focus back to
                // the barcode input, since the page's auto-focus already left it.
                if (!ok)
                {
                    await FocusBarcodeInputAsync();
                    return;
                }
            }

            cameraPermissionBlocked = false;
            await ScanMode.SetModeAsync(mode);
            // Checks the mode the service reports after the call, not the requested one, before
            // moving focus back to the input.
            if (ScanMode.Mode != ScanInputMode.Camera)
            {
                await FocusBarcodeInputAsync();
            }
        }

        private async Task OpenCameraSettingsAsync()
        {
            await ScanMode.OpenPermissionSettingsAsync();
        }

        // The scan mode may change asynchronously (permission resolving on its
        // own) rather than from a click — without this the page would stay
        // stale until something else happened to re-render it.
        private void OnScanModeChanged() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// Removes the handler attached in OnAfterRenderAsync and disposes the scan gate.
        /// </summary>
        public void Dispose()
        {
            ScanMode.Changed -= OnScanModeChanged;
            scanGate.Dispose();
        }

        /// <summary>
        /// Company and user ids come from claims and default to empty strings. The page size is
        /// fixed at 8 before the first load, and any failure here shows one generic page-load
        /// error.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
                userId = authState.User.FindFirst("sub")?.Value
                    ?? authState.User.FindFirst("sub")?.Value
                    ?? string.Empty;

                BreadcrumbService.Set(
                    new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                    new BreadcrumbService.BreadcrumbItem(Localizer.Get("Create Loading Order"), null));

                pagination.PageSize = 8;
                pagination.CurrentPage = 1;

                // Only keys present in the stored preferences override the fields; missing keys
                // keep their defaults.
                var prefs = await SettingsData.GetColumnPreferencesAsync(companyId, userId, "scan");
                if (prefs.TryGetValue("SevkEmriNo", out bool v)) OShowSevkEmriNo = v;
                if (prefs.TryGetValue("SevkEmriSira", out v)) OShowSevkEmriSira = v;
                if (prefs.TryGetValue("SiparisNumarasi", out v)) OShowSiparisNumarasi = v;
                if (prefs.TryGetValue("SiparisSira", out v)) OShowSiparisSira = v;
                if (prefs.TryGetValue("CariIsim", out v)) OShowCariIsim = v;
                if (prefs.TryGetValue("StokKodu", out v)) OShowStokKodu = v;
                if (prefs.TryGetValue("StokAdi", out v)) OShowStokAdi = v;
                if (prefs.TryGetValue("SevkEmriMiktar", out v)) OShowSevkEmriMiktar = v;
                if (prefs.TryGetValue("ToplamPaketAdedi", out v)) OShowToplamPaketAdedi = v;
                if (prefs.TryGetValue("OkutulanMiktar", out v)) OShowOkutulanMiktar = v;

                await HandleFilterChangedAsync();
            }
            catch (Exception)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while loading the page."));
            }
        }

        /// <summary>
        /// Runs only on the first render, after the DOM exists. The handler is subscribed before
        /// initialisation so mode changes raised during it still re-render the page. Focus is taken
        /// only when orders are already selected.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JS.InvokeVoidAsync("syncTableScroll");

                // Focus the barcode input on first render when keyboard mode is the
                // active one. Camera mode deliberately never pulls focus — focusing
                // the input there would pop the mobile keyboard open over the camera
                // viewfinder.
                ScanMode.Changed += OnScanModeChanged;
                await ScanMode.EnsureInitializedAsync();
                if (ScanMode.Mode != ScanInputMode.Camera && sevkEmriDetaylari.Any())
                {
                    await FocusBarcodeInputAsync();
                }
            }
        }

        /// <summary>
        /// Writes all ten toggles under the "scan" key, closes the column popup and confirms to the
        /// user.
        /// </summary>
        private async Task SaveOColumnPreferencesAsync()
        {
            var prefs = new Dictionary<string, bool>
            {
                ["SevkEmriNo"] = OShowSevkEmriNo,
                ["SevkEmriSira"] = OShowSevkEmriSira,
                ["SiparisNumarasi"] = OShowSiparisNumarasi,
                ["SiparisSira"] = OShowSiparisSira,
                ["CariIsim"] = OShowCariIsim,
                ["StokKodu"] = OShowStokKodu,
                ["StokAdi"] = OShowStokAdi,
                ["SevkEmriMiktar"] = OShowSevkEmriMiktar,
                ["ToplamPaketAdedi"] = OShowToplamPaketAdedi,
                ["OkutulanMiktar"] = OShowOkutulanMiktar
            };
            await SettingsData.SaveColumnPreferencesAsync(companyId, userId, "scan", prefs);
            showOHideColumns = false;
            NotificationService.ShowSuccess(Localizer.Get("Selection saved."));
        }

        /// <summary>
        /// Resets to page 1 first, so a narrower filter cannot leave the view on a page beyond the
        /// new count.
        /// </summary>
        private async Task HandleFilterChangedAsync()
        {
            try
            {
                pagination.CurrentPage = 1;
                await ApplyFilterChangedAsync();
            }
            catch (Exception)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while filtering."));
            }
        }

        /// <summary>
        /// Clears all three filters together and reloads from page 1.
        /// </summary>
        private async Task ClearFilterClickedAsync()
        {
            pagination.CurrentPage = 1;
            filterCariAdi = string.Empty;
            filterSube = string.Empty;
            filterSevkEmrino = string.Empty;
            await ApplyFilterChangedAsync();
        }

        /// <summary>
        /// Fetches the page and then the count using the same filters; a null page becomes an empty
        /// list. If the count call fails, the new page stays but TotalItems keeps its previous
        /// value.
        /// </summary>
        private async Task ApplyFilterChangedAsync()
        {
            try
            {
                var items = await ShipmentData.GetNotShippedOrdersAsync(
                    pagination.CurrentPage, pagination.PageSize,
                    filterSevkEmrino, filterCariAdi, filterSube);
                sevkEmirleri = items ?? new List<SevkEmriMaster>();
                pagination.TotalItems = await ShipmentData.CountNotShippedOrdersAsync(
                    filterSevkEmrino, filterCariAdi, filterSube);
            }
            catch (Exception)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while filtering."));
            }
        }
    }
}
