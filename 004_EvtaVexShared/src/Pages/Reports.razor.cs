/*
 * Holds the field state of the Blazor page routed at /reports, which the Authorize attribute
 * limits to authenticated users. No logic sits here, only flags and lists: which of three reports
 * is selected, which column filters, hidden columns and dropdowns are shown, loading and export
 * progress, photo viewing, delete confirmation, and the master and detail records for orders,
 * dispatch and loading.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using ApexCharts;
using Microsoft.JSInterop;
using EvtaVex.Shared.Model;
using System.ComponentModel.DataAnnotations;
using System.Threading.Channels;
using System.Text.Json;
using System.Net.Http.Json;
using System.IO.Compression;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EvtaVex.Shared.Pages
{
    [Route("/reports")]
    [Authorize]
    public partial class Reports : ComponentBase
    {
        // UI State Flags for Tables and Modals
        private bool siparisViewIsCard = true; // Varsayılan olarak cards görünümü
        private bool showSevkHideColumns = false;
        private bool isExportingSevkReport = false;
        private bool showYuklemeHideColumns = false;
        private bool isExportingYuklemeReport = false;
        private bool showRHideColumns = false;
        private bool isDropdownOpen = false;

        /// <summary>
        /// These five lists have no initializer, so each stays null until assigned, unlike the
        /// lowercase lists further down, which start empty.
        /// </summary>
        private List<Model.CustomerOrder> CustomerOrders;
        private List<Model.SevkEmriMaster> SevkEmriMasters;
        private List<Model.SevkEmriDetay> SevkEmriDetays;
        private List<Model.YuklemeEmriMaster> YuklemeEmriMasters;
        private List<Model.YuklemeEmriDetay> YuklemeEmriDetays;
        /// <summary>
        /// The three report flags start with the order report selected and the other two cleared.
        /// </summary>
        private bool SiparisReportSelected = true;
        private bool SevkemriReportSelected = false;
        private bool YuklemeemriReportSelected = false;
        /// <summary>
        /// Every show filter flag starts false, so all column filters start hidden.
        /// </summary>
        private bool showSiparisNumarasiFilter = false;
        private bool showSiparisSiraFilter = false;
        private bool showCariIsimFilter = false;
        private bool showStokKoduFilter = false;
        private bool showStokAdiFilter = false;
        private bool showTemsilciFilter = false;
        private bool showMagazaFilter = false;
        private bool showUretildiMiFilter = false;
        private bool isUretildiMiDropdownOpen = false;
        /// <summary>
        /// All loading and exporting flags start false.
        /// </summary>
        private bool isLoadingYukleme = false;
        private bool isLoadingSevkEmri = false;
        private bool isExportingSalesReport = false;
        private bool showSevkTableSevkEmriNoFilter = false;
        private bool showSevkTableCariIsimFilter = false;
        private bool showSevkTableSubeAdiFilter = false;
        private bool showYuklTableYuklemeEmriNoFilter = false;
        private bool showYuklTableSevkEmriNoFilter = false;
        private bool showYuklTableCariIsimFilter = false;
        private bool showYuklTableSubeAdiFilter = false;
        private bool showYuklTableSiparisNolarFilter = false;
        private List<SevkEmriMaster> sevkEmriListesi = new();
        private List<SevkEmriDetay> sevkEmriDetaylari = new();
        private List<YuklemeEmriMaster> yuklemeEmriListesi = new();
        private List<YuklemeEmriDetay> yuklemeEmriDetaylari = new();
        /// <summary>
        /// A null value means no export menu is marked open.
        /// </summary>
        private string? openExportMenuNo = null;

        private bool showPhotoViewer = false;
        private bool isLoadingPhoto = false;
        /// <summary>
        /// Each delete confirmation flag pairs with a nullable record field below it, starting
        /// false and null respectively.
        /// </summary>
        private bool deleteConfirmationSevk = false;
        private bool deleteConfirmationYukleme = false;

        private SevkEmriMaster? sevkEmriToDelete;
        private YuklemeEmriMaster? yuklemeEmriToDelete;
    }
}
