/*
 * Drives package tracking for shipment loading on this page: it adds a shipment order's lines with
 * numbered package slots, records scanned or manually marked packages, deletes shipments and opens
 * detail modals. The methods share page fields: sevkEmriDetaylari holds the lines on screen,
 * okutulanBarkodlar the barcodes counted as scanned, and barcodeNumber the scanner input.
 * AddOrderToShipmentAsync must fill each line's PaketListesi first, because scanning, manual
 * marking and unmarking all find a package by its UrunMiktarSirasi and PaketSirasi. Those three
 * methods save to BarcodeData first and only then change OkutulduMu and OkutulanMiktar, so a
 * failed save leaves the screen as it was. Failures appear through NotificationService and are not
 * rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using EvtaVex.Shared.Model;
using System.Collections.Generic;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Pages
{
    public partial class Okutma
    {
        /// <summary>
        /// Fetches the order's lines and builds package slots for each, skipping quantities already
        /// loaded on the server and slots already listed on screen for the same order line. If
        /// every line has nothing left, it opens a force-load confirmation instead of adding the
        /// lines. Otherwise it drops the empty lines, marks packages that already have saved
        /// barcodes, and appends the lines unless this shipment order is already on screen.
        /// </summary>
        private async Task AddOrderToShipmentAsync(string sevkEmriNo)
        {
            try
            {
                // A null result means the fetch failed, and nothing is added.
                List<SevkEmriDetay> sevkEmriDetaylarinaEklenecek = await ShipmentData.GetShipmentDetails(sevkEmriNo);
                if (sevkEmriDetaylarinaEklenecek == null)
                {
                    NotificationService.ShowError(Localizer.Get("An error occurred while adding customer order."));
                    return;
                }

                // Keeps the server's loaded quantity per order and line, so the force-load summary
                // can show it after the loop.
                var yuklenenMap = new Dictionary<(string, int), int>();
                foreach (var item in sevkEmriDetaylarinaEklenecek)
                {
                    // Each fetched line starts with an empty slot list, whatever the fetch
                    // returned in it.
                    item.PaketListesi = new List<SevkEmriDetayPaketler>();
                    int yuklenenMiktar = await BarcodeData.GetYuklenenPaketMiktarAsync(item.SiparisNumarasi, item.SiparisSira);
                    // A negative quantity means the lookup failed. The whole add stops here,
                    // including for lines already processed in earlier passes.
                    if (yuklenenMiktar < 0)
                    {
                        NotificationService.ShowError($"{item.SiparisNumarasi}-{item.SiparisSira} {item.StokKodu} {item.StokAdi} \n {Localizer.Get("An error occurred while fetching the loading quantity.")}");
                        return;
                    }
                    yuklenenMap[(item.SiparisNumarasi, item.SiparisSira)] = yuklenenMiktar;
                    // With nothing loaded on the server, yuklenenMiktar is reused to hold the
                    // quantity already listed on screen for the same order and line, so new slot
                    // numbers continue after those lines.
                    if (yuklenenMiktar == 0)
                    {
                        if (sevkEmriDetaylari.Where(s => s.SiparisNumarasi == item.SiparisNumarasi && s.SiparisSira == item.SiparisSira).Any())
                        {
                            yuklenenMiktar += sevkEmriDetaylari.Where(s => s.SiparisNumarasi == item.SiparisNumarasi && s.SiparisSira == item.SiparisSira).Sum(s => s.SevkEmriPaketMiktar);
                        }

                        // For example, 3 listed, SevkEmriPaketMiktar 4 and UrunPaketAdedi 2 give i
                        // = 4..7 with j = 1..2 each, for 8 slots. With nothing listed, i runs from
                        // 1.
                        for (int i = yuklenenMiktar + 1; i <= item.SevkEmriPaketMiktar + yuklenenMiktar; i++)
                        {
                            for (int j = 1; j <= item.UrunPaketAdedi; j++)
                            {
                                var paket = new SevkEmriDetayPaketler(i, j, false);
                                item.PaketListesi.Add(paket);
                            }
                        }
                    }
                    else
                    {
                        // listedPackages holds the package quantity of lines for the same order and line
                        // already on screen.
                        int listedPackages = 0;
                        if (sevkEmriDetaylari.Where(s => s.SiparisNumarasi == item.SiparisNumarasi && s.SiparisSira == item.SiparisSira).Any())
                        {
                            listedPackages += sevkEmriDetaylari.Where(s => s.SiparisNumarasi == item.SiparisNumarasi && s.SiparisSira == item.SiparisSira).Sum(s => s.SevkEmriPaketMiktar);
                        }
                        // Numbering skips the quantities already loaded. For example, listedPackages 0,
                        // loaded 2 and SevkEmriPaketMiktar 5 give i = 3..5. When the loaded amount
                        // reaches SevkEmriPaketMiktar, the range is empty and the line gets no
                        // packages.
                        for (int i = yuklenenMiktar + listedPackages + 1; i <= item.SevkEmriPaketMiktar + listedPackages; i++)
                        {
                            for (int j = 1; j <= item.UrunPaketAdedi; j++)
                            {
                                var paket = new SevkEmriDetayPaketler(i, j, false);
                                item.PaketListesi.Add(paket);
                            }
                        }
                    }
                }

                // Lines with no slots have nothing left to load and are split off here.
                var bosSevkEmriDetayPaketler = sevkEmriDetaylarinaEklenecek.Where(s => s.PaketListesi.Any() == false).ToList();
                sevkEmriDetaylarinaEklenecek = sevkEmriDetaylarinaEklenecek.Where(s => s.PaketListesi.Any()).ToList();
                // The force-load path runs only when every fetched line is empty. If at least one
                // line still has slots, the empty lines are dropped without notice.
                if (!sevkEmriDetaylarinaEklenecek.Any() && bosSevkEmriDetayPaketler.Any())
                {
                    // Force-loading ignores the loaded quantity and numbers slots from 1. For
                    // example, SevkEmriPaketMiktar 2 and UrunPaketAdedi 3 give 6 slots.
                    foreach (var item in bosSevkEmriDetayPaketler)
                    {
                        item.PaketListesi = new List<SevkEmriDetayPaketler>();
                        for (int i = 1; i <= item.SevkEmriPaketMiktar; i++)
                        {
                            for (int j = 1; j <= item.UrunPaketAdedi; j++)
                            {
                                item.PaketListesi.Add(new SevkEmriDetayPaketler(i, j, false));
                            }
                        }
                    }

                    // These lines are not added to sevkEmriDetaylari here. They are held with
                    // their shipment order number until the confirmation is answered.
                    forceLoadItems = bosSevkEmriDetayPaketler;

                    // Each summary entry pairs the line with its server loaded quantity. It falls
                    // back to 0 when the map has no entry for that line.
                    forceLoadSummary = bosSevkEmriDetayPaketler
                        .Select(item => (
                            item.StokAdi,
                            item.SiparisNumarasi,
                            item.SiparisSira,
                            YuklenenMiktar: yuklenenMap.TryGetValue((item.SiparisNumarasi, item.SiparisSira), out var y) ? y : 0,
                            item.SevkEmriPaketMiktar))
                        .ToList();
                    forceLoadSevkEmriNo = sevkEmriNo;
                    showForceLoadConfirmation = true;
                    // Re-renders so the confirmation appears, then returns without adding
                    // anything.
                    StateHasChanged();
                    return;
                }
                // Marks slots that already have a saved barcode as scanned, so OkutulanMiktar
                // counts earlier scans. A saved barcode whose indexes match no generated slot, or
                // match one already flagged, is ignored. Barcodes are added to okutulanBarkodlar
                // only when no entry has the same BarcodeNumber.
                foreach (var item in sevkEmriDetaylarinaEklenecek)
                {
                    var mevcutBarkodlar = await BarcodeData.GetExistingBarcodesForOrderLineAsync(item.SiparisNumarasi, item.SiparisSira);
                    foreach (var bc in mevcutBarkodlar)
                    {
                        var paket = item.PaketListesi.FirstOrDefault(p =>
                            p.UrunMiktarSirasi == bc.UrunMiktarSirasi && p.PaketSirasi == bc.PaketSirasi);
                        if (paket != null && !paket.OkutulduMu)
                        {
                            paket.OkutulduMu = true;
                            item.OkutulanMiktar += 1;
                            if (!okutulanBarkodlar.Any(b => b.BarcodeNumber == bc.BarcodeNumber))
                                okutulanBarkodlar.Add(bc);
                        }
                    }
                }
                // The duplicate check takes the SevkEmriNo of the first line to add. All remaining
                // lines are then added together, or none are.
                if (!sevkEmriDetaylari.Where(w => w.SevkEmriNo == sevkEmriDetaylarinaEklenecek.Select(b => b.SevkEmriNo).FirstOrDefault()).Any())
                    sevkEmriDetaylari.AddRange(sevkEmriDetaylarinaEklenecek);
                else
                    NotificationService.ShowError(Localizer.Get("The same shipment order cannot be added more than once."));

            }
            catch (Exception ex)
            {
                // Every exception ends in this single generic message.
                NotificationService.ShowError(Localizer.Get("An error occurred while adding shipment order."));
            }
        }

        /// <summary>
        /// Deletes a shipment only when the server reports no loading for it. It then shows the
        /// first page of the refreshed list. Each failure path clears sevkEmriToDelete.
        /// </summary>
        private async Task DeleteShipmentAsync(string sevkEmriNo)
        {
            try
            {
                int loadingResult = await LoadingData.CheckIfYuklemeExists(sevkEmriNo);
                // A positive count means loading exists, and -1 means the lookup failed. Any other
                // result, such as 0, goes on to the delete.
                if (loadingResult > 0)
                {
                    NotificationService.ShowError(Localizer.Get("Loading exists."));
                    sevkEmriToDelete = string.Empty;
                    return;
                }
                else if (loadingResult == -1)
                {
                    NotificationService.ShowError(Localizer.Get("An error occurred while fetching data from server."));
                    sevkEmriToDelete = string.Empty;
                    return;
                }

                var deleteResult = await ShipmentData.DeleteCekiListAsync(sevkEmriNo, userId, companyId);
                if (!deleteResult.Ok)
                {
                    NotificationService.ShowError(SaveResultMessage.Describe(deleteResult, "An error occurred while deleting."));
                    sevkEmriToDelete = string.Empty;
                    return;
                }

                NotificationService.ShowSuccess(Localizer.Get("Shipment Deleted."));
                // The page is reset before the refresh, so the reloaded list starts from its first
                // page.
                pagination.CurrentPage = 1;
                await ApplyFilterChangedAsync();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while deleting."));
                sevkEmriToDelete = string.Empty;
            }
        }

        /// <summary>
        /// Validates and parses the scanned text, saves it against the first matching line that has
        /// room, and flags the package. It returns true only when both succeed. barcodeNumber is
        /// cleared on every path, ready for the next scan.
        /// </summary>
        private async Task<bool> HandleBarcodeNumberAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(barcodeNumber))
                {
                    NotificationService.ShowError(Localizer.Get("Could not read barcode."));
                    barcodeNumber = string.Empty;
                    return false;
                }
                // The first duplicate check compares the full barcode text with barcodes already
                // counted.
                if (okutulanBarkodlar.Where(b => b.BarcodeNumber == barcodeNumber).Any())
                {
                    NotificationService.ShowError(Localizer.Get("More than one identical barcode."));
                    barcodeNumber = string.Empty;
                    return false;
                }
                // A barcode has space-separated fields: 0 order number, 1 order line, 2 stock
                // code, 4 quantity, 5 product package count, 6 package index and 7 quantity index.
                // Field 3 is not parsed. Fewer than 8 fields is rejected. The quantity (field 4) may be
                // fractional, printed with either decimal separator.
                var barcodeArray = barcodeNumber.Split(" ");
                if (barcodeArray == null)
                {
                    NotificationService.ShowError(Localizer.Get("Could not read barcode."));
                    barcodeNumber = string.Empty;
                    return false;
                }
                else if (barcodeArray.Count() < 8)
                {
                    NotificationService.ShowError(Localizer.Get("Wrong barcode format."));
                    barcodeNumber = string.Empty;
                    return false;
                }
                if (!int.TryParse(barcodeArray[1], out int siparisKalemi) || !double.TryParse(barcodeArray[4].Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double miktar) || !int.TryParse(barcodeArray[5], out int urunPaketAdedi) || !int.TryParse(barcodeArray[6], out int paketAdet) || !int.TryParse(barcodeArray[7], out int urunMiktarSirasi))
                {
                    NotificationService.ShowError(Localizer.Get("Wrong barcode format."));
                    barcodeNumber = string.Empty;
                    return false;
                }

                Barcode barkod = new Barcode();
                barkod.BarcodeNumber = barcodeNumber;
                barkod.SiparisSira = siparisKalemi;

                // The order number is matched without regard to case. The saved barcode then takes
                // its order number from the screen line, not from the scanned text.
                var sevkEmriDetay = sevkEmriDetaylari.FirstOrDefault(s => string.Equals(s.SiparisNumarasi, barcodeArray[0], StringComparison.OrdinalIgnoreCase) && s.SiparisSira == barkod.SiparisSira);
                if (sevkEmriDetay == null)
                {
                    NotificationService.ShowError(Localizer.Get("Could not find sales order belonging to barcode."));
                    barcodeNumber = string.Empty;
                    return false;
                }
                barkod.SiparisNumarasi = sevkEmriDetay.SiparisNumarasi;
                barkod.StokKodu = barcodeArray[2];
                barkod.Miktar = miktar;
                barkod.UrunPaketAdedi = urunPaketAdedi;
                barkod.PaketSirasi = paketAdet;
                barkod.UrunMiktarSirasi = urunMiktarSirasi;
                // The second duplicate check finds the same slot already flagged on the first
                // matching line, even under a different barcode text.
                if (sevkEmriDetay.PaketListesi.Where(o => o.UrunMiktarSirasi == barkod.UrunMiktarSirasi && o.PaketSirasi == barkod.PaketSirasi && o.OkutulduMu).Any())
                {
                    NotificationService.ShowError(Localizer.Get("More than one identical barcode."));
                    barcodeNumber = string.Empty;
                    return false;
                }
                bool returnCond = false;
                foreach (var item in sevkEmriDetaylari)
                {
                    // The same order line can appear on screen more than once, so the first line
                    // that still has room and contains the slot is used. Room means OkutulanMiktar
                    // is below SevkEmriMiktar × ToplamPaketAdedi. For example, 3 × 2 allows 6
                    // scans.
                    if (item.SiparisNumarasi == barkod.SiparisNumarasi && item.SiparisSira == barkod.SiparisSira && item.OkutulanMiktar < (item.SevkEmriMiktar * item.ToplamPaketAdedi))
                    {
                        if (item.PaketListesi.Where(o => o.UrunMiktarSirasi == barkod.UrunMiktarSirasi && o.PaketSirasi == barkod.PaketSirasi).Any())
                        {
                            barkod.SevkEmriNo = item.SevkEmriNo;
                            barkod.SevkEmriSira = item.SevkEmriSira;
                            // The barcode is saved before the package is flagged, so a failed save
                            // leaves the in-memory state unchanged.
                            var saveResult = await BarcodeData.SaveBarcodeAsync(barkod);
                            if (!saveResult.Ok)
                            {
                                NotificationService.ShowError(SaveResultMessage.Describe(saveResult, "An error occurred while scanning barcode."));
                                barcodeNumber = string.Empty;
                                return false;
                            }

                            returnCond = true;
                            item.PaketListesi.FirstOrDefault(o => o.UrunMiktarSirasi == barkod.UrunMiktarSirasi && o.PaketSirasi == barkod.PaketSirasi).OkutulduMu = true;
                            item.OkutulanMiktar += 1;
                            // Stops after the first match, so one scan flags exactly one package.
                            break;
                        }
                    }
                }
                if (returnCond)
                {
                    okutulanBarkodlar.Add(barkod);
                }
                else
                {
                    NotificationService.ShowError(Localizer.Get("Sales order not shipped belonging to this barcode number couldn't be found."));
                    barcodeNumber = string.Empty;
                }
                barcodeNumber = string.Empty;
                return returnCond;
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while scanning barcode."));
                barcodeNumber = string.Empty;
                return false;
            }
        }

        private void DetailButtonClicked(SevkEmriDetay item)
        {
            selectedSevkEmriDetay = item;
        }
        private void CloseModal()
        {
            selectedSevkEmriDetay = null;
            StateHasChanged();
        }

        /// <summary>
        /// Marks one package as scanned without a scanner. If the server already has a barcode for
        /// that slot, that barcode is used; otherwise a barcode is built, saved and then recorded.
        /// </summary>
        private async Task ManualAddPackageAsync(SevkEmriDetay sevkEmriDetay, SevkEmriDetayPaketler paket)
        {
            try
            {
                // A package already flagged is rejected with the same message as a duplicate scan.
                if (paket.OkutulduMu)
                {
                    NotificationService.ShowError(Localizer.Get("More than one identical barcode."));
                    return;
                }

                var existingInDb = await BarcodeData.GetBarcodeForPackageAsync(
                    sevkEmriDetay.SiparisNumarasi, sevkEmriDetay.SiparisSira, paket.UrunMiktarSirasi, paket.PaketSirasi);
                // A saved barcode is only reflected on screen, with no second save. It is added to
                // okutulanBarkodlar only if that text is not already there.
                if (existingInDb != null)
                {
                    paket.OkutulduMu = true;
                    sevkEmriDetay.OkutulanMiktar += 1;
                    if (!okutulanBarkodlar.Any(b => b.BarcodeNumber == existingInDb.BarcodeNumber))
                        okutulanBarkodlar.Add(existingInDb);
                    return;
                }

                // Builds text in the same eight-field layout that HandleBarcodeNumberAsync parses:
                // MNL sits in field 3, PaketSirasi in field 6 and UrunMiktarSirasi in field 7. The
                // quantity is cast to int, so 2.7 is written as 2, while Miktar below keeps the
                // full value.
                string barkodNumarasi = $"{sevkEmriDetay.SiparisNumarasi} {sevkEmriDetay.SiparisSira} {sevkEmriDetay.StokKodu} MNL {(int)sevkEmriDetay.SevkEmriMiktar} {sevkEmriDetay.UrunPaketAdedi} {paket.PaketSirasi} {paket.UrunMiktarSirasi}";
                var barcode = new Barcode
                {
                    BarcodeNumber = barkodNumarasi,
                    SevkEmriNo = sevkEmriDetay.SevkEmriNo,
                    SevkEmriSira = sevkEmriDetay.SevkEmriSira,
                    SiparisNumarasi = sevkEmriDetay.SiparisNumarasi,
                    SiparisSira = sevkEmriDetay.SiparisSira,
                    StokKodu = sevkEmriDetay.StokKodu,
                    Miktar = sevkEmriDetay.SevkEmriMiktar,
                    UrunPaketAdedi = sevkEmriDetay.UrunPaketAdedi,
                    UrunMiktarSirasi = paket.UrunMiktarSirasi,
                    PaketSirasi = paket.PaketSirasi
                };
                var saveResult = await BarcodeData.SaveBarcodeAsync(barcode);
                if (!saveResult.Ok)
                {
                    NotificationService.ShowError(SaveResultMessage.Describe(saveResult, "An error occurred while scanning barcode."));
                    return;
                }

                paket.OkutulduMu = true;
                sevkEmriDetay.OkutulanMiktar += 1;
                // Unlike the path for an existing barcode, this adds to okutulanBarkodlar without
                // checking for duplicates.
                okutulanBarkodlar.Add(barcode);
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while scanning barcode."));
            }
        }

        /// <summary>
        /// Returns false for a null line or for a null or empty package list, so an empty line
        /// never counts as fully scanned.
        /// </summary>
        private static bool AllPackagesScanned(SevkEmriDetay detay)
            => detay?.PaketListesi is { Count: > 0 } && detay.PaketListesi.All(p => p.OkutulduMu);

        /// <summary>
        /// Unscans every package when all are scanned; otherwise scans only the unscanned ones.
        /// bulkPackageBusy makes a second call return at once while a run is in progress.
        /// </summary>
        private async Task ToggleAllPackagesAsync(SevkEmriDetay detay)
        {
            if (detay?.PaketListesi == null || detay.PaketListesi.Count == 0 || bulkPackageBusy)
                return;

            bulkPackageBusy = true;
            try
            {
                bool removeAll = AllPackagesScanned(detay);
                // The list is copied first because each call changes OkutulduMu, the value the
                // filter tests.
                var paketler = detay.PaketListesi.Where(p => p.OkutulduMu == removeAll).ToList();
                // Packages are handled one at a time. Each call reports its own error and the loop
                // goes on, so a run can end partly done.
                foreach (var paket in paketler)
                {
                    if (removeAll)
                        await ManualRemovePackageAsync(detay, paket);
                    else
                        await ManualAddPackageAsync(detay, paket);
                }

                // The outcome is checked again, so the success message appears only when every
                // package reached the target state.
                bool allDone = removeAll
                    ? detay.PaketListesi.All(p => !p.OkutulduMu)
                    : detay.PaketListesi.All(p => p.OkutulduMu);
                if (allDone)
                {
                    NotificationService.ShowSuccess(removeAll
                        ? Localizer.Get("All packages were unscanned.")
                        : Localizer.Get("All packages were scanned."));
                }
            }
            finally
            {
                // Reset in finally, so an exception cannot leave bulk toggling blocked.
                bulkPackageBusy = false;
            }
        }

        /// <summary>
        /// Removes the server barcode for the package's slot, then clears the flag, lowers
        /// OkutulanMiktar and drops the matching entry from okutulanBarkodlar. A package that is
        /// not flagged is left as it is.
        /// </summary>
        private async Task ManualRemovePackageAsync(SevkEmriDetay sevkEmriDetay, SevkEmriDetayPaketler paket)
        {
            try
            {
                if (!paket.OkutulduMu)
                    return;

                var removeResult = await BarcodeData.RemoveBarcodeAsync(
                    sevkEmriDetay.SiparisNumarasi, sevkEmriDetay.SiparisSira, paket.UrunMiktarSirasi, paket.PaketSirasi);
                if (!removeResult.Ok)
                {
                    NotificationService.ShowError(SaveResultMessage.Describe(removeResult, "An error occurred while removing shipment details."));
                    return;
                }

                paket.OkutulduMu = false;
                sevkEmriDetay.OkutulanMiktar -= 1;
                // The entry is found by order, line and slot indexes, not by text. This works both
                // for scanned barcodes and for MNL barcodes built here.
                var barkodToRemove = okutulanBarkodlar.FirstOrDefault(b =>
                    b.SiparisNumarasi == sevkEmriDetay.SiparisNumarasi &&
                    b.SiparisSira == sevkEmriDetay.SiparisSira &&
                    b.UrunMiktarSirasi == paket.UrunMiktarSirasi &&
                    b.PaketSirasi == paket.PaketSirasi);
                if (barkodToRemove != null)
                    okutulanBarkodlar.Remove(barkodToRemove);
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while removing shipment details."));
            }
        }

        /// <summary>
        /// Loads the details before setting selectedSevkEmri. A null result becomes an empty list,
        /// so the modal gets a collection in either case.
        /// </summary>
        private async Task MasterModalButtonClicked(SevkEmriMaster item)
        {
            var detaylar = await ShipmentData.GetShipmentDetailsAsync(item);
            selectedSevkEmriDetayCollection = detaylar ?? new List<SevkEmriDetay>();
            selectedSevkEmri = item;
        }
        /// <summary>
        /// Clears both the master selection and its details, then re-renders.
        /// </summary>
        private void CloseMasterModal()
        {
            selectedSevkEmri = null;
            selectedSevkEmriDetayCollection = null;
            StateHasChanged();
        }
    }
}
