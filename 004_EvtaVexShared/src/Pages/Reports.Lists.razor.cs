/*
 * Drives the list side of the reports page: it loads paged shipment-order (sevk) and loading-order
 * (yukleme) lists through the shipment and loading data services, applies per-column text filters,
 * opens detail and photo modals, deletes records and exports Excel files. Both list loaders read
 * and write the one shared pagination object, so every filter change resets CurrentPage to 1
 * before reloading. Column visibility flags are read from the settings service in
 * OnInitializedAsync under three keys and written back under the same keys by the three save
 * methods. Exports go through DownloadExcelAsync, which checks the export policy, hands the bytes
 * to a browser script and logs the export.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using static EvtaVex.Shared.Services.BreadcrumbService;

namespace EvtaVex.Shared.Pages
{

    public partial class Reports : ComponentBase
    {
        /// <summary>
        /// Returns the view flag of whichever report is selected, checked in the order sales,
        /// shipment, loading. For example, with only the shipment report selected it returns
        /// sevkViewIsCard. When no report is selected the last branch's &amp;&amp; short-circuits,
        /// so the result is false and the table view applies.
        /// </summary>
        private bool CurrentViewIsCard =>
            SiparisReportSelected ? siparisViewIsCard :
            SevkemriReportSelected ? sevkViewIsCard :
            YuklemeemriReportSelected && yuklemeViewIsCard;

        /// <summary>
        /// Each report keeps its own view flag, so this switches only the selected report to table
        /// view. The else-if chain writes at most one flag and does nothing when no report is
        /// selected.
        /// </summary>
        private void SetTableView()
        {
            if (SiparisReportSelected) siparisViewIsCard = false;
            else if (SevkemriReportSelected) sevkViewIsCard = false;
            else if (YuklemeemriReportSelected) yuklemeViewIsCard = false;
        }

        /// <summary>
        /// Mirror of SetTableView: it uses the same selection order and sets the selected report's
        /// flag to true.
        /// </summary>
        private void SetCardView()
        {
            if (SiparisReportSelected) siparisViewIsCard = true;
            else if (SevkemriReportSelected) sevkViewIsCard = true;
            else if (YuklemeemriReportSelected) yuklemeViewIsCard = true;
        }

        private async Task HandleSevkListesiAsync()
        {
            // Raised before the first await so the page can render a loading state while both
            // queries run. The finally block clears it whether the queries succeed or throw.
            isLoadingSevkEmri = true;
            try
            {
                // Fetches one page using the shared pagination values and the three shipment
                // filters.
                sevkEmriListesi = await ShipmentData.GetSevkListesiAsync(
                    pagination.CurrentPage,
                    pagination.PageSize,
                    filterSevkEmrinoSevkListesi,
                    filterCariAdiSevkListesi,
                    filterSubeSevkListesi
                );

                // The count uses the same three filters as the page query, so TotalItems matches
                // the filtered set and the pager's page count agrees with the rows shown.
                pagination.TotalItems = await ShipmentData.CountSevkListesiAsync(filterSevkEmrinoSevkListesi, filterCariAdiSevkListesi, filterSubeSevkListesi);
            }
            catch (Exception ex)
            {
                // The error is shown and swallowed. The list and TotalItems keep whatever they
                // held at the failure; for example, a page fetched before a failing count stays
                // assigned while TotalItems keeps its old value.
                NotificationService.ShowError(Localizer.Get("An error occurred while listing loading orders."));


            }
            finally
            {
                isLoadingSevkEmri = false;
            }
        }
        private async Task ClearFilterClickedSevkListesiAsync()
        {
            try
            {
                // Filters go back to empty strings, and the page to 1, so the reload starts from
                // the first page of the unfiltered result.
                filterSevkEmrinoSevkListesi = "";
                filterCariAdiSevkListesi = "";
                filterSubeSevkListesi = "";
                pagination.CurrentPage = 1;
                await HandleSevkListesiAsync();
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while listing loading orders."));

            }
        }
        /// <summary>
        /// Each Apply…Filter handler follows the same order: store the value, hide that column's
        /// filter popup, go back to page 1, then reload. Page 1 matters because the old page number
        /// may not exist in the narrower result; reloading before resetting the page would query
        /// with the old number.
        /// </summary>
        private async Task ApplySevkTableSevkEmriNoFilter(string value)
        {
            filterSevkEmrinoSevkListesi = value;
            showSevkTableSevkEmriNoFilter = false;
            pagination.CurrentPage = 1;
            await HandleSevkListesiAsync();
        }
        private async Task ApplySevkTableCariIsimFilter(string value)
        {
            filterCariAdiSevkListesi = value;
            showSevkTableCariIsimFilter = false;
            pagination.CurrentPage = 1;
            await HandleSevkListesiAsync();
        }
        private async Task ApplySevkTableSubeAdiFilter(string value)
        {
            filterSubeSevkListesi = value;
            showSevkTableSubeAdiFilter = false;
            pagination.CurrentPage = 1;
            await HandleSevkListesiAsync();
        }
        private async Task MasterSevkDetailButtonClicked(SevkEmriMaster sevkEmri)
        {
            try
            {
                // The details are stored on the component; CloseSevkDetailModal sets the same
                // field back to null.
                sevkEmriDetaylari = await ShipmentData.GetSevkEmriDetaylariAsync(sevkEmri);
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while listing details."));

            }
        }
        private void CloseSevkDetailModal() => sevkEmriDetaylari = null;
        private void AddSevkToExcelList(SevkEmriMaster item) => sevkEmriExcelList.Add(item);
        private async Task DeleteSevkEmriAsync(SevkEmriMaster item)
        {
            try
            {
                // This delete also passes the user and company ids read in OnInitializedAsync,
                // which the loading-order delete does not.
                var result = await ShipmentData.DeleteSevkEmriAsync(item, userId, companyId);
                // A result of zero or less counts as nothing deleted. The error is shown and the
                // list is not reloaded.
                if (result <= 0)
                {
                    NotificationService.ShowError(Localizer.Get("An error occurred while deleting shipment order."));
                    return;
                }
                NotificationService.ShowSuccess(Localizer.Get("Shipment Deleted."));
                // The reload is awaited, so the refreshed list renders when the event completes.
                await this.HandleSevkListesiAsync();

            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while deleting shipment order."));
            }
        }

        private async Task HandleYuklemeListesiAsync()
        {
            isLoadingYukleme = true;
            try
            {
                // Loading-order page query with six filters. The count below takes the same six in
                // the same order, so the total matches the filtered rows.
                yuklemeEmriListesi = await LoadingData.GetYuklemeListesiAsync(
                    pagination.CurrentPage,
                    pagination.PageSize,
                    filterYuklemeEmrinoYuklemeListesi,
                    filterSevkEmrinoYuklemeListesi,
                    filterCariAdiYuklemeListesi,
                    filterSubeYuklemeListesi,
                    filterSiparisNoYuklemeListesi,
                    filterUrunAdiYuklemeListesi
                );

                pagination.TotalItems = await LoadingData.CountYuklemeListesiAsync(filterYuklemeEmrinoYuklemeListesi, filterSevkEmrinoYuklemeListesi, filterCariAdiYuklemeListesi, filterSubeYuklemeListesi, filterSiparisNoYuklemeListesi, filterUrunAdiYuklemeListesi);
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while listing loading orders."));

            }
            finally
            {
                isLoadingYukleme = false;
            }
        }

        private async Task ClearFilterClickedYuklemeListesiAsync()
        {
            try
            {
                // Clears all six loading-list filters, then goes back to page 1 and reloads, as
                // the shipment clear does.
                filterYuklemeEmrinoYuklemeListesi = "";
                filterSevkEmrinoYuklemeListesi = "";
                filterCariAdiYuklemeListesi = "";
                filterSubeYuklemeListesi = "";
                filterSiparisNoYuklemeListesi = "";
                filterUrunAdiYuklemeListesi = "";
                pagination.CurrentPage = 1;
                await HandleYuklemeListesiAsync();
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while listing loading orders."));

            }
        }

        /// <summary>
        /// Same store, hide popup, page 1, reload order as the shipment filter handlers, here for
        /// the loading list.
        /// </summary>
        private async Task ApplyYuklTableYuklemeEmriNoFilter(string value)
        {
            filterYuklemeEmrinoYuklemeListesi = value;
            showYuklTableYuklemeEmriNoFilter = false;
            pagination.CurrentPage = 1;
            await HandleYuklemeListesiAsync();
        }
        private async Task ApplyYuklTableSevkEmriNoFilter(string value)
        {
            filterSevkEmrinoYuklemeListesi = value;
            showYuklTableSevkEmriNoFilter = false;
            pagination.CurrentPage = 1;
            await HandleYuklemeListesiAsync();
        }
        private async Task ApplyYuklTableCariIsimFilter(string value)
        {
            filterCariAdiYuklemeListesi = value;
            showYuklTableCariIsimFilter = false;
            pagination.CurrentPage = 1;
            await HandleYuklemeListesiAsync();
        }
        private async Task ApplyYuklTableSubeAdiFilter(string value)
        {
            filterSubeYuklemeListesi = value;
            showYuklTableSubeAdiFilter = false;
            pagination.CurrentPage = 1;
            await HandleYuklemeListesiAsync();
        }
        private async Task ApplyYuklTableSiparisNolarFilter(string value)
        {
            filterSiparisNoYuklemeListesi = value;
            showYuklTableSiparisNolarFilter = false;
            pagination.CurrentPage = 1;
            await HandleYuklemeListesiAsync();
        }

        private async Task MasterDetailButtonClicked(YuklemeEmriMaster yuklemeEmri)
        {
            try
            {
                yuklemeEmriDetaylari = await LoadingData.GetYuklemeEmriDetaylariAsync(yuklemeEmri);

                // A null result is reported with the same message as an exception, so the user
                // sees one error for both cases.
                if (yuklemeEmriDetaylari == null)
                {
                    NotificationService.ShowError(Localizer.Get("An error occurred while listing details."));
                }
            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while listing details."));

            }
        }
        private void CloseDetailModal() => yuklemeEmriDetaylari = null;

        // Toggle (only one at a time)
        private void ToggleExportMenu(string yuklemeEmriNo)
            => openExportMenuNo = openExportMenuNo == yuklemeEmriNo ? null : yuklemeEmriNo;

        // Simple per-action busy flag (keyed by emri no + action)
       
        private bool Exporting(string no, string suffix) => exportingSet.Contains(no + suffix);

        /// <summary>
        /// Builds a table cell for an optional photo. An empty or whitespace reference renders a
        /// muted dash; otherwise it renders a small button that opens the photo viewer. The
        /// sequence numbers are fixed literals per branch so Blazor's diffing can match frames
        /// between renders, and the lambda captures imageRef and title so each cell's button opens
        /// its own image.
        /// </summary>
        private RenderFragment PhotoCell(string imageRef, string title)
        {
            return (builder) =>
            {
                builder.OpenElement(0, "td");
                builder.AddAttribute(1, "class", "text-center");
                if (string.IsNullOrWhiteSpace(imageRef))
                {
                    builder.AddMarkupContent(2, "<span class=\"text-muted\">-</span>");
                }
                else
                {
                    builder.OpenElement(3, "button");
                    builder.AddAttribute(4, "class", "btn btn-outline-success btn-sm py-0");
                    builder.AddAttribute(5, "title", Localizer.Get("Photo"));
                    // Creating the callback with this as receiver makes the component re-render
                    // after the handler's task completes.
                    builder.AddAttribute(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenPhotoViewerAsync(imageRef, title)));
                    builder.AddMarkupContent(7, "<span class=\"bi bi-image\"></span>");
                    builder.CloseElement();
                }
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Puts the viewer in a loading state first, then resolves the image source. The explicit
        /// StateHasChanged before the await renders the open modal with its spinner while the
        /// lookup runs.
        /// </summary>
        private async Task OpenPhotoViewerAsync(string imageRef, string title)
        {
            photoViewerTitle = title;
            photoViewerSrc = string.Empty;
            showPhotoViewer = true;
            isLoadingPhoto = true;
            StateHasChanged();
            try
            {
                photoViewerSrc = await FileService.ResolveSrcAsync(imageRef);
            }
            catch (Exception)
            {
                // On any failure the source stays empty. The viewer stays open with no image, and
                // the error does not reach the caller.
                photoViewerSrc = string.Empty;
            }
            finally
            {
                // There is no StateHasChanged here. When this is called from the button's
                // EventCallback, Blazor re-renders after the returned task completes, which shows
                // the cleared loading flag.
                isLoadingPhoto = false;
            }
        }

        /// <summary>
        /// Resets the title and source along with the flag, so no stale values stay on the
        /// component after closing.
        /// </summary>
        private void ClosePhotoViewer()
        {
            showPhotoViewer = false;
            photoViewerSrc = string.Empty;
            photoViewerTitle = string.Empty;
        }

        /// <summary>
        /// Renders one export dropdown per loading order. The open state is a single field,
        /// openExportMenuNo, compared with this row's number, so at most one row's menu is
        /// displayed. Visibility comes from an inline display style, not a script-managed dropdown.
        /// Sequence numbers 200–239 are kept apart from those used in PhotoCell.
        /// </summary>
        private RenderFragment ExportMenu(YuklemeEmriMaster ye) => builder =>
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "dropdown");

            builder.OpenElement(202, "button");
            builder.AddAttribute(203, "class", "btn btn-outline-success btn-sm w-100 dropdown-toggle");
            builder.AddAttribute(204, "type", "button");
            builder.AddAttribute(205, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                this, () => ToggleExportMenu(ye.YuklemeEmriNo)));
            // bool.ToString gives "True" or "False"; ToLower turns it into the "true"/"false" that
            // aria-expanded expects.
            builder.AddAttribute(206, "aria-expanded", (openExportMenuNo == ye.YuklemeEmriNo).ToString().ToLower());
            builder.AddMarkupContent(207, "<span class=\"bi bi-file-earmark-excel me-1\"></span>");
            builder.AddContent(208, Localizer.Get("Export"));
            builder.CloseElement(); // button

            builder.OpenElement(209, "ul");
            builder.AddAttribute(210, "class", "dropdown-menu dropdown-menu-end shadow-sm");
            builder.AddAttribute(211, "style", "font-size:.85rem; display:"
                + (openExportMenuNo == ye.YuklemeEmriNo ? "block" : "none") + ";");

            // 1 ─ Yükleme Listesi
            builder.OpenElement(212, "li");
            builder.OpenElement(213, "button");
            builder.AddAttribute(214, "class", "dropdown-item");
            builder.AddAttribute(215, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                this, () => ExportYuklemeListesiToExcel(ye)));
            // The busy key is the order number plus a suffix; for an order number N, this item
            // checks N + "_yukleme". While that key is in exportingSet the item is disabled and
            // shows a spinner. Each of the four items uses its own suffix, so one running export
            // does not block the others on the same row.
            builder.AddAttribute(216, "disabled", Exporting(ye.YuklemeEmriNo, "_yukleme"));
            if (Exporting(ye.YuklemeEmriNo, "_yukleme"))
                builder.AddMarkupContent(217, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            builder.AddContent(218, Localizer.Get("Loading List"));
            builder.CloseElement(); // button
            builder.CloseElement(); // li

            // 2 ─ Koli Etiket
            builder.OpenElement(219, "li");
            builder.OpenElement(220, "button");
            builder.AddAttribute(221, "class", "dropdown-item");
            builder.AddAttribute(222, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                this, () => ExportPackageLabelToExcel(ye)));
            builder.AddAttribute(223, "disabled", Exporting(ye.YuklemeEmriNo, "_label"));
            if (Exporting(ye.YuklemeEmriNo, "_label"))
                builder.AddMarkupContent(224, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            builder.AddContent(225, Localizer.Get("Label Info"));
            builder.CloseElement();
            builder.CloseElement();

            // 3 ─ Yükleme Detay
            builder.OpenElement(226, "li");
            builder.OpenElement(227, "button");
            builder.AddAttribute(228, "class", "dropdown-item");
            builder.AddAttribute(229, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                this, () => ExportLoadingListToExcel(ye)));
            builder.AddAttribute(230, "disabled", Exporting(ye.YuklemeEmriNo, "_loading"));
            if (Exporting(ye.YuklemeEmriNo, "_loading"))
                builder.AddMarkupContent(231, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            builder.AddContent(232, Localizer.Get("Loading Detail"));
            builder.CloseElement();
            builder.CloseElement();

            // 4 ─ Paketleme
            builder.OpenElement(233, "li");
            builder.OpenElement(234, "button");
            builder.AddAttribute(235, "class", "dropdown-item");
            builder.AddAttribute(236, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                this, () => ExportPackingListToExcel(ye)));
            builder.AddAttribute(237, "disabled", Exporting(ye.YuklemeEmriNo, "_packing"));
            if (Exporting(ye.YuklemeEmriNo, "_packing"))
                builder.AddMarkupContent(238, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            builder.AddContent(239, Localizer.Get("Packing List"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement(); // ul
            builder.CloseElement(); // div
        };

        /// <summary>Authorises, downloads and logs the export. </summary>
        private async Task<bool> DownloadExcelAsync(byte[] bytes, string baseName, string errorKey, ExportScope scope, int rowCount)
        {
            // Authorization is checked before the content, so an unauthorized user gets the
            // permission message even for an empty export. Both rejections return false and skip
            // the download and the log.
            if (!await ExportPolicy.AuthorizeAsync(scope))
            {
                NotificationService.ShowError(Localizer.Get(
                    "You are not authorized to export this data. Ask an administrator for the export permission."));
                return false;
            }
            // errorKey goes through the localizer, so callers pass the untranslated key, not a
            // translated message.
            if (bytes == null || bytes.Length == 0)
            {
                NotificationService.ShowError(Localizer.Get(errorKey));
                return false;
            }

            // A local timestamp in yyyyMMdd-HHmmss form keeps repeated exports of the same report
            // from sharing a name, and the names sort by time.
            var fileName = $"{baseName}-{DateTime.Now:yyyyMMdd-HHmmss}.xlsx";
            // The browser script named downloadFileFromBytes must be present on the page. Logging
            // comes after it, so if the interop call throws, the export is not logged and the
            // exception reaches the caller.
            await JS.InvokeVoidAsync("downloadFileFromBytes", fileName, bytes);
            await ExportPolicy.LogAsync(scope, rowCount);
            return true;
        }

        private void AddYuklemeToExcelList(YuklemeEmriMaster item) => yuklemeExcelList.Add(item);

        private async Task DeleteYuklemeEmriAsync(YuklemeEmriMaster item)
        {
            try
            {
                var result = await LoadingData.DeleteYuklemeEmriAsync(item);
                // Same zero-or-less rule as the shipment delete: an error is shown and there is no
                // reload.
                if (result <= 0)
                {
                    NotificationService.ShowError(Localizer.Get("An error occurred while deleting loading order."));
                    return;
                }
                NotificationService.ShowSuccess(Localizer.Get("Loading order deleted."));
                // The reload is awaited, so the refreshed list renders when the event completes.
                await this.HandleYuklemeListesiAsync();

            }
            catch (Exception ex)
            {
                NotificationService.ShowError(Localizer.Get("An error occurred while deleting loading order."));
            }
        }


        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            // A missing claim becomes an empty string, not null. Both ids are later passed to the
            // settings and shipment delete calls.
            companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
            // Prefers the "sub" claim, falls back to the standard NameIdentifier claim, then to an
            // empty string.
            userId = authState.User.FindFirst("sub")?.Value ?? authState.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value ?? string.Empty;
            BreadcrumbService.Set(new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"), new BreadcrumbService.BreadcrumbItem(Localizer.Get("Reports")));
           
            // Both list loaders read PageSize from the shared pagination object, so this sets 200
            // rows per page for both lists.
            pagination.PageSize = 200;

            // Column visibility is per-user and persisted.
            var rPrefs = await SettingsData.GetColumnPreferencesAsync(companyId, userId, "reports-sales");
            // Only keys present in the stored dictionary override a field; a column with no stored
            // entry keeps its field's default. The key strings must stay identical to those
            // written in SaveRColumnPreferencesAsync.
            if (rPrefs.TryGetValue("SiparisNumarasi", out var v1)) RShowSiparisNumarasi = v1;
            if (rPrefs.TryGetValue("SiparisSira", out var v2)) RShowSiparisSira = v2;
            if (rPrefs.TryGetValue("CariIsim", out var v3)) RShowCariIsim = v3;
            if (rPrefs.TryGetValue("Sube", out var v4)) RShowSube = v4;
            if (rPrefs.TryGetValue("Kullanici", out var v5)) RShowKullanici = v5;
            if (rPrefs.TryGetValue("StokKodu", out var v6)) RShowStokKodu = v6;
            if (rPrefs.TryGetValue("StokAdi", out var v7)) RShowStokAdi = v7;
            if (rPrefs.TryGetValue("IsProduced", out var v8)) RShowIsProduced = v8;
            if (rPrefs.TryGetValue("Miktar", out var v9)) RShowMiktar = v9;
            if (rPrefs.TryGetValue("PaketAdedi", out var v10)) RShowPaketAdedi = v10;
            if (rPrefs.TryGetValue("SevkMiktar", out var v11)) RShowSevkMiktar = v11;
            if (rPrefs.TryGetValue("YuklenenMiktar", out var v12)) RShowYuklenenMiktar = v12;
            if (rPrefs.TryGetValue("CariKodu", out var v13)) RShowCariKodu = v13;
            if (rPrefs.TryGetValue("SubeKodu", out var v14)) RShowSubeKodu = v14;
            if (rPrefs.TryGetValue("Miktar2", out var v15)) RShowMiktar2 = v15;
            if (rPrefs.TryGetValue("Birim", out var v16)) RShowBirim = v16;
            if (rPrefs.TryGetValue("Birim2", out var v17)) RShowBirim2 = v17;
            if (rPrefs.TryGetValue("UrunPaketAdedi", out var v18)) RShowUrunPaketAdedi = v18;
            if (rPrefs.TryGetValue("PONo", out var v19)) RShowPONo = v19;
            if (rPrefs.TryGetValue("UnitPrice", out var v20)) RShowUnitPrice = v20;
            if (rPrefs.TryGetValue("PriceCurrency", out var v21)) RShowPriceCurrency = v21;
            if (rPrefs.TryGetValue("Description", out var v22)) RShowDescription = v22;

            // Same pattern under "reports-sevk"; the keys must match those in
            // SaveSevkColumnPreferencesAsync.
            var sPrefs = await SettingsData.GetColumnPreferencesAsync(companyId, userId, "reports-sevk");
            if (sPrefs.TryGetValue("SevkEmriNo", out var s1)) SevkShowSevkEmriNo = s1;
            if (sPrefs.TryGetValue("Tarih", out var s2)) SevkShowTarih = s2;
            if (sPrefs.TryGetValue("SevkTarihi", out var s3)) SevkShowSevkTarihi = s3;
            if (sPrefs.TryGetValue("CariKodu", out var s4)) SevkShowCariKodu = s4;
            if (sPrefs.TryGetValue("CariIsim", out var s5)) SevkShowCariIsim = s5;
            if (sPrefs.TryGetValue("SubeAdi", out var s6)) SevkShowSubeAdi = s6;
            if (sPrefs.TryGetValue("ToplamSevkMiktar", out var s7)) SevkShowToplamSevkMiktar = s7;
            if (sPrefs.TryGetValue("ToplamYuklenenMiktar", out var s8)) SevkShowToplamYuklenenMiktar = s8;
            if (sPrefs.TryGetValue("ToplamNetAgirlik", out var s9)) SevkShowToplamNetAgirlik = s9;
            if (sPrefs.TryGetValue("ToplamGrossAgirlik", out var s10)) SevkShowToplamGrossAgirlik = s10;
            if (sPrefs.TryGetValue("ToplamCBM", out var s11)) SevkShowToplamCBM = s11;
            if (sPrefs.TryGetValue("Aciklama", out var s12)) SevkShowAciklama = s12;

            // Same pattern under "reports-yukleme"; the keys must match those in
            // SaveYuklemeColumnPreferencesAsync.
            var yPrefs = await SettingsData.GetColumnPreferencesAsync(companyId, userId, "reports-yukleme");
            if (yPrefs.TryGetValue("YuklemeEmriNo", out var y1)) YuklShowYuklemeEmriNo = y1;
            if (yPrefs.TryGetValue("SevkEmriNo", out var y2)) YuklShowSevkEmriNo = y2;
            if (yPrefs.TryGetValue("Tarih", out var y3)) YuklShowTarih = y3;
            if (yPrefs.TryGetValue("YuklemeTarihi", out var y4)) YuklShowYuklemeTarihi = y4;
            if (yPrefs.TryGetValue("CariKodu", out var y5)) YuklShowCariKodu = y5;
            if (yPrefs.TryGetValue("CariIsim", out var y6)) YuklShowCariIsim = y6;
            if (yPrefs.TryGetValue("SubeAdi", out var y7)) YuklShowSubeAdi = y7;
            if (yPrefs.TryGetValue("PONo", out var y8)) YuklShowPONo = y8;
            if (yPrefs.TryGetValue("SiparisNolar", out var y9)) YuklShowSiparisNolar = y9;
            if (yPrefs.TryGetValue("ToplamNetAgirlik", out var y10)) YuklShowToplamNetAgirlik = y10;
            if (yPrefs.TryGetValue("ToplamGrossAgirlik", out var y11)) YuklShowToplamGrossAgirlik = y11;
            if (yPrefs.TryGetValue("ToplamCBM", out var y12)) YuklShowToplamCBM = y12;
        }

        private async Task SaveRColumnPreferencesAsync()
        {
            // Writes every sales-report flag, not just the changed ones, under the "reports-sales"
            // key that OnInitializedAsync reads.
            var data = new Dictionary<string, bool>
            {
                ["SiparisNumarasi"] = RShowSiparisNumarasi,
                ["SiparisSira"] = RShowSiparisSira,
                ["CariIsim"] = RShowCariIsim,
                ["Sube"] = RShowSube,
                ["Kullanici"] = RShowKullanici,
                ["StokKodu"] = RShowStokKodu,
                ["StokAdi"] = RShowStokAdi,
                ["IsProduced"] = RShowIsProduced,
                ["Miktar"] = RShowMiktar,
                ["PaketAdedi"] = RShowPaketAdedi,
                ["SevkMiktar"] = RShowSevkMiktar,
                ["YuklenenMiktar"] = RShowYuklenenMiktar,
                ["CariKodu"] = RShowCariKodu,
                ["SubeKodu"] = RShowSubeKodu,
                ["Miktar2"] = RShowMiktar2,
                ["Birim"] = RShowBirim,
                ["Birim2"] = RShowBirim2,
                ["UrunPaketAdedi"] = RShowUrunPaketAdedi,
                ["PONo"] = RShowPONo,
                ["UnitPrice"] = RShowUnitPrice,
                ["PriceCurrency"] = RShowPriceCurrency,
                ["Description"] = RShowDescription,
            };
            // The picker is closed and success shown only after the save returns. An exception
            // from the save propagates with the picker still open.
            await SettingsData.SaveColumnPreferencesAsync(companyId, userId, "reports-sales", data);
            showRHideColumns = false;
            NotificationService.ShowSuccess(Localizer.Get("Selection saved."));
        }

        private async Task SaveSevkColumnPreferencesAsync()
        {
            // Writes all twelve shipment-list flags under "reports-sevk", with the same keys
            // OnInitializedAsync reads.
            var data = new Dictionary<string, bool>
            {
                ["SevkEmriNo"] = SevkShowSevkEmriNo,
                ["Tarih"] = SevkShowTarih,
                ["SevkTarihi"] = SevkShowSevkTarihi,
                ["CariKodu"] = SevkShowCariKodu,
                ["CariIsim"] = SevkShowCariIsim,
                ["SubeAdi"] = SevkShowSubeAdi,
                ["ToplamSevkMiktar"] = SevkShowToplamSevkMiktar,
                ["ToplamYuklenenMiktar"] = SevkShowToplamYuklenenMiktar,
                ["ToplamNetAgirlik"] = SevkShowToplamNetAgirlik,
                ["ToplamGrossAgirlik"] = SevkShowToplamGrossAgirlik,
                ["ToplamCBM"] = SevkShowToplamCBM,
                ["Aciklama"] = SevkShowAciklama,
            };
            await SettingsData.SaveColumnPreferencesAsync(companyId, userId, "reports-sevk", data);
            showSevkHideColumns = false;
            NotificationService.ShowSuccess(Localizer.Get("Selection saved."));
        }

        private async Task SaveYuklemeColumnPreferencesAsync()
        {
            // Writes all twelve loading-list flags under "reports-yukleme", with the same keys
            // OnInitializedAsync reads.
            var data = new Dictionary<string, bool>
            {
                ["YuklemeEmriNo"] = YuklShowYuklemeEmriNo,
                ["SevkEmriNo"] = YuklShowSevkEmriNo,
                ["Tarih"] = YuklShowTarih,
                ["YuklemeTarihi"] = YuklShowYuklemeTarihi,
                ["CariKodu"] = YuklShowCariKodu,
                ["CariIsim"] = YuklShowCariIsim,
                ["SubeAdi"] = YuklShowSubeAdi,
                ["PONo"] = YuklShowPONo,
                ["SiparisNolar"] = YuklShowSiparisNolar,
                ["ToplamNetAgirlik"] = YuklShowToplamNetAgirlik,
                ["ToplamGrossAgirlik"] = YuklShowToplamGrossAgirlik,
                ["ToplamCBM"] = YuklShowToplamCBM,
            };
            await SettingsData.SaveColumnPreferencesAsync(companyId, userId, "reports-yukleme", data);
            showYuklemeHideColumns = false;
            NotificationService.ShowSuccess(Localizer.Get("Selection saved."));
        }

        /// <summary>
        /// Exports the shipment list with the current filters. The flag guards against re-entry
        /// from repeated clicks. The StateHasChanged calls render the busy state before the long
        /// awaits and clear it afterwards.
        /// </summary>
        private async Task ExportSevkReportAsync()
        {
            if (isExportingSevkReport)
                return;

            isExportingSevkReport = true;
            StateHasChanged();

            try
            {
                // Passes zero for page number and page size instead of the pagination values,
                // together with the three current filters. The whole returned list is written to
                // the workbook.
                List<SevkEmriMaster> allItems = await ShipmentData.GetSevkListesiAsync(
                    0
                    , 0
                    , filterSevkEmrinoSevkListesi
                    , filterCariAdiSevkListesi
                    , filterSubeSevkListesi);

                byte[] bytes = await ExcelService.ExportSevkEmriReportToExcelAsync(allItems);

                // The localized report name becomes the file-name prefix, so the name follows the
                // user's language, and the row count passed here is what the export log records.
                // Success is shown only when DownloadExcelAsync returns true, because on false it
                // has already shown its own error.
                if (await DownloadExcelAsync(bytes, Localizer.Get("Shipment Report"),
                        "An error occurred while listing loading orders.", ExportScope.Reports, allItems.Count))
                    NotificationService.ShowSuccess(Localizer.Get("Excel exported."));
            }
            catch (Exception ex)
            {

                NotificationService.ShowError(Localizer.Get("An error occurred while listing loading orders."));

            }
            finally
            {
                // Runs on success, failure and a denied export alike, so the export can be started
                // again.
                isExportingSevkReport = false;
                StateHasChanged();
            }


        }

    }
}
