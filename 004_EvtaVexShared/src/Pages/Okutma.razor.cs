/*
 * Holds the field state of a Blazor component served at /scan that only authorized users can open.
 * It is partial and implements IDisposable. Its fields are boolean view and busy flags, filter and
 * barcode strings, the selected master and detail records, and temporary draft values.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using EvtaVex.Shared;
using EvtaVex.Shared.Model;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace EvtaVex.Shared.Pages;

[Authorize]
[Microsoft.AspNetCore.Components.Route("/scan")]
public partial class Okutma : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
{
private bool sevkEmriListesiKapali = false;
private bool showOHideColumns = false;

/// <summary>
/// All three flags start false and share one declaration.
/// </summary>
private bool showSevkEmriNoFilter = false, showCariAdiFilter = false, showSubeFilter = false;
private string sevkEmriNo, cariIsim, sube;

    private string barcodeNumber;
    private bool showDetail = false;
    private SevkEmriDetay selectedSevkEmriDetay;

    private bool showMaster = false;
    private SevkEmriMaster? selectedSevkEmri;
    /// <summary>
    /// With no access modifier this field is private, and it stays null until assigned.
    /// </summary>
    List<SevkEmriDetay> selectedSevkEmriDetayCollection;

    private string filterSevkEmrino = null;
    private string filterCariAdi = null;
    private string filterSube = null;

    // --- Taslak state ---
    private string tmpNo;
    private string tmpCode;
    private string tmpCreatedAt;
    private TmpOrigin? tmpOrigin = null;
    private bool savingDraft = false;
    private bool showDraftList = false;
    private bool draftListLoading = false;
    /// <summary>
    /// With no initializer this flag starts false, like the explicitly initialized flags.
    /// </summary>
    private bool systemUnreachable;
    private ElementReference barcodeInput;
    private bool barcodeInputFocused = false;

    private string lastScanStatus = null;
    private bool lastScanOk = false;

    private bool skipNextChange = false;

    private bool cameraPermissionBlocked = false;

    private bool bulkPackageBusy = false;

    /// <summary>
    /// These two flags are public, unlike the other fields, so code outside the class can read or
    /// set them.
    /// </summary>
    public bool deleteConfirmation = false;
    public bool insertConfirmation = false;

    // --- Zorla Yükleme (Force Load) dialog state ---
    private bool showForceLoadConfirmation = false;
    private bool showForceLoadDetail = false;
    /// <summary>
    /// This list stays null until it is assigned, so readers must check for null first.
    /// </summary>
    private List<SevkEmriDetay> forceLoadItems = null;
}
