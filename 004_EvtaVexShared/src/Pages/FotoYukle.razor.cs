/*
 * Page at /photo-upload where a signed-in user picks a photo type, picks the target records in a
 * modal list, picks an image and uploads it through IFileService. OnInitializedAsync reads the
 * company and user ids from the claims, reads the admin flag, detects phone or tablet, and builds
 * the type list. Changing the type resets the dependent state. OpenCodeModal loads rows for that
 * type into a working set that is searched, paged and ticked in pendingCodes, and Save commits
 * that set to selectedCodes. UploadAsync then validates the input, buffers the file once and
 * either uploads it a single time and writes the returned ref itself (LOGO, KULLANICI) or uploads
 * it once per selected code with a FileTarget.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Pages;

/// <summary>
/// Access needs an authenticated user. The markup is emitted by hand in BuildRenderTree, and the
/// fixed sequence numbers given to the builder let Blazor's diff match frames between renders.
/// </summary>
[Authorize]
[Route("/photo-upload")]
public class FotoYukle : ComponentBase
{
    /// <summary>
    /// Injected services are assigned by the framework before any lifecycle method runs, so
    /// default! only silences nullable warnings.
    /// </summary>
    [Inject] ILoadingData LoadingData { get; set; } = default!;
    [Inject] IShipmentData ShipmentData { get; set; } = default!;
    [Inject] IStockData StockData { get; set; } = default!;
    [Inject] PhotoCacheService PhotoCache { get; set; } = default!;
    [Inject] IAuthService AuthService { get; set; } = default!;
    [Inject] BreadcrumbService BreadcrumbService { get; set; } = default!;
    [Inject] NavContextProvider NavContextProvider { get; set; } = default!;
    [Inject] AppAuthStateProvider AuthStateProvider { get; set; } = default!;
    [Inject] NotificationService NotificationService { get; set; } = default!;
    /// <summary>
    /// GetFormFactor's result is lowercased and compared with "phone" and "tablet" once, in
    /// OnInitializedAsync.
    /// </summary>
    [Inject] IFormFactor FormFactor { get; set; } = default!;
    /// <summary>
    /// Its Backend value chooses the storage badge. It also turns a stored photo ref into an image
    /// src for the preview and performs every upload.
    /// </summary>
    [Inject] IFileService Files { get; set; } = default!;

    /// <summary>
    /// Code is both the option value and the key the switches test. CodeLabel heads the record
    /// picker and the modal title. SingleSelect makes the modal use radio buttons and replace the
    /// selection instead of adding to it.
    /// </summary>
    private record PhotoTypeItem(string Code, string Label, string CodeLabel, bool SingleSelect = false);
    /// <summary>
    /// Code is the key kept in pendingCodes and selectedCodes; for PAKET and YUKLEME it has the
    /// form "number|line", such as "S-12|4". Cells holds one value per modalColumns entry. A
    /// non-empty PhotoRef marks a record that already has a photo.
    /// </summary>
    private record CodeRow(string Code, string[] Cells, string PhotoRef = "");
    /// <summary>
    /// Stays empty until OnInitializedAsync fills it, so the select shows only its placeholder
    /// option before then.
    /// </summary>
    private List<PhotoTypeItem> PhotoTypes = new();

    /// <summary>
    /// Empty means only the type select is rendered. "LOGO" hides the record picker and needs no
    /// codes to upload.
    /// </summary>
    private string selectedType = string.Empty;
    /// <summary>
    /// Matters only on phone or tablet, where the tabs switch it between "camera" and "file". Other
    /// platforms always get the plain file input.
    /// </summary>
    private string inputMode = "file";
    /// <summary>
    /// Copied from the chosen type's CodeLabel by OnTypeChanged, and empty when no type matches.
    /// </summary>
    private string codeLabel = string.Empty;
    private string companyId = string.Empty;
    private string currentUserId = string.Empty;
    private List<AppUser> companyUsers = new();
    /// <summary>
    /// The committed selection shown as badges. It is replaced from pendingCodes on Save, shrunk by
    /// each badge's close button, and cleared by OnTypeChanged and Reset.
    /// </summary>
    private List<string> selectedCodes = new();
    /// <summary>
    /// Maps a code to its badge text; the loaders fill it. A PAKET key "S-12|4" displays as
    /// "S-12/4". Codes missing from the map, such as product codes, display as themselves.
    /// </summary>
    private Dictionary<string, string> codeDisplayMap = new();
    /// <summary>
    /// Holds either a base64 data URL built from the chosen file or the resolved src of a record's
    /// stored photo. When it is empty, no preview block is rendered.
    /// </summary>
    private string previewDataUrl = string.Empty;
    private string selectedFileName = string.Empty;
    /// <summary>
    /// Ref returned by the latest successful upload. It is cleared on type change, on a new file
    /// and on Reset.
    /// </summary>
    private string lastSavedPath = string.Empty;

    /// <summary>
    /// Renders the page title, the storage badge, then a card with the type select. Once a type is
    /// chosen, the card adds the record picker, the file input, the preview and the Upload and
    /// Clear buttons. The code modal is appended after the card only while showCodeModal is true.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Localizer.Get("Photo Upload"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "container-fluid");
        builder.AddAttribute(6, "style", "max-width:720px;");

        // Storage backend badge
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "mb-3");
        // Only the exact value "api" shows the cloud badge; any other backend value shows the
        // local one.
        if (Files.Backend == "api")
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "badge bg-primary");
            builder.AddMarkupContent(11, "<i class=\"bi bi-cloud-arrow-up me-1\"></i>");
            builder.AddContent(12, Localizer.Get("Cloud Storage"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "badge bg-secondary");
            builder.AddMarkupContent(15, "<i class=\"bi bi-hdd me-1\"></i>");
            builder.AddContent(16, Localizer.Get("Local Storage"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n\n");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "card shadow-sm");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "card-body");

        // Photo type
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "mb-3");
        builder.OpenElement(24, "label");
        builder.AddAttribute(25, "class", "form-label fw-semibold");
        builder.AddContent(26, Localizer.Get("Photo Type"));
        builder.AddContent(27, " ");
        builder.AddMarkupContent(28, "<span class=\"text-danger\">*</span>");
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n");
        builder.OpenElement(30, "select");
        builder.AddAttribute(31, "class", "form-select");
        // The value attribute plus the binder below, with SetUpdatesAttributeName, give two-way
        // binding equal to @bind on the select.
        builder.AddAttribute(32, "value", selectedType);
        // selectedType must be set before OnTypeChanged runs, because that method looks up the new
        // type's label from it.
        builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
        {
            selectedType = value;
            OnTypeChanged();
        }, selectedType));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(34, "option");
        builder.AddAttribute(35, "value", "");
        builder.AddContent(36, "-- ");
        builder.AddContent(37, Localizer.Get("Select"));
        builder.AddContent(38, " --");
        builder.CloseElement();
        // Options follow PhotoTypes order, so LOGO appears only when OnInitializedAsync added it
        // for an admin.
        foreach (var type in PhotoTypes)
        {
            builder.OpenElement(39, "option");
            builder.AddAttribute(40, "value", type.Code);
            builder.AddContent(41, type.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Everything after the type select waits until a type is chosen.
        if (!string.IsNullOrEmpty(selectedType))
        {
            // Record selection
            if (selectedType != "LOGO")
            {
                // Shown for every type except LOGO, which targets the company itself rather than
                // chosen records.
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "mb-3");
                builder.OpenElement(44, "label");
                builder.AddAttribute(45, "class", "form-label fw-semibold");
                builder.AddContent(46, codeLabel);
                builder.AddContent(47, " ");
                builder.AddMarkupContent(48, "<span class=\"text-danger\">*</span>");
                builder.CloseElement();
                builder.AddMarkupContent(49, "\n");
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "d-flex align-items-center gap-2 flex-wrap");
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "class", "btn btn-outline-primary btn-sm");
                // OpenCodeModal is async and re-renders itself part way through, so the modal
                // shows its loading skeleton while the rows are being fetched.
                builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCodeModal));
                builder.AddMarkupContent(55, "<i class=\"bi bi-search me-1\"></i>");
                builder.AddContent(56, Localizer.Get("Select"));
                // The count badge on the button and the badge list below both appear only once at
                // least one code is committed.
                if (selectedCodes.Count > 0)
                {
                    builder.OpenElement(57, "span");
                    builder.AddAttribute(58, "class", "badge bg-primary ms-1");
                    builder.AddContent(59, selectedCodes.Count);
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (selectedCodes.Count > 0)
                {
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "d-flex flex-wrap gap-1");
                    // Each badge's close lambda captures that iteration's own code, because
                    // foreach gives a fresh variable per iteration.
                    foreach (var code in selectedCodes)
                    {
                        builder.OpenElement(62, "span");
                        builder.AddAttribute(63, "class", "badge bg-secondary d-flex align-items-center gap-1");
                        builder.AddContent(64, GetCodeDisplayText(code));
                        builder.AddMarkupContent(65, "\n");
                        builder.OpenElement(66, "button");
                        builder.AddAttribute(67, "type", "button");
                        builder.AddAttribute(68, "class", "btn-close btn-close-white ms-1");
                        builder.AddAttribute(69, "style", "font-size:0.55rem;");
                        // Removing a code edits selectedCodes directly and leaves the preview as
                        // it is.
                        builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { selectedCodes.Remove(code); }));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                // Non-admins see this hint for user photos; LoadUserCodesAsync and UploadAsync
                // enforce the same rule.
                if (selectedType == "KULLANICI" && !isRoleAdmin)
                {
                    builder.OpenElement(71, "div");
                    builder.AddAttribute(72, "class", "form-text text-muted");
                    builder.AddMarkupContent(73, "<i class=\"bi bi-info-circle me-1\"></i>");
                    builder.AddContent(74, Localizer.Get("You can only upload your own photo."));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Photo input
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "mb-3");
            builder.OpenElement(77, "label");
            builder.AddAttribute(78, "class", "form-label fw-semibold");
            builder.AddContent(79, Localizer.Get("Select Photo"));
            builder.CloseElement();
            // The Camera and File tabs appear only on phone or tablet.
            if (isMobilePlatform)
            {
                builder.OpenElement(80, "ul");
                builder.AddAttribute(81, "class", "nav nav-pills mb-2");
                builder.OpenElement(82, "li");
                builder.AddAttribute(83, "class", "nav-item");
                builder.OpenElement(84, "button");
                builder.AddAttribute(85, "class", "nav-link " + (inputMode == "camera" ? "active" : ""));
                builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { inputMode = "camera"; }));
                builder.AddMarkupContent(87, "\n📷 ");
                builder.AddContent(88, Localizer.Get("Camera"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(89, "\n");
                builder.OpenElement(90, "li");
                builder.AddAttribute(91, "class", "nav-item");
                builder.OpenElement(92, "button");
                builder.AddAttribute(93, "class", "nav-link " + (inputMode == "file" ? "active" : ""));
                builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { inputMode = "file"; }));
                builder.AddMarkupContent(95, "\n📁 ");
                builder.AddContent(96, Localizer.Get("File"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // The two InputFile variants use different sequence numbers and ids, so switching tabs
            // builds a new input instead of reusing the old one.
            if (isMobilePlatform && inputMode == "camera")
            {
                builder.OpenComponent<InputFile>(97);
                builder.AddComponentParameter(98, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                builder.AddComponentParameter(99, "accept", "image/*");
                // InputFile passes unmatched attributes such as accept and capture to its input
                // element. capture="environment" asks mobile browsers to open the rear camera.
                builder.AddComponentParameter(100, "capture", "environment");
                builder.AddComponentParameter(101, "class", "form-control");
                builder.AddComponentParameter(102, "id", "cameraInput");
                builder.CloseComponent();
                builder.AddMarkupContent(103, "\n");
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "form-text text-muted");
                builder.AddContent(106, Localizer.Get("Camera hint"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<InputFile>(107);
                builder.AddComponentParameter(108, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                builder.AddComponentParameter(109, "accept", "image/*");
                builder.AddComponentParameter(110, "class", "form-control");
                builder.AddComponentParameter(111, "id", "fileInput");
                builder.CloseComponent();
                builder.AddMarkupContent(112, "\n");
                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "form-text text-muted");
                builder.AddContent(115, Localizer.Get("File hint"));
                builder.CloseElement();
            }
            builder.CloseElement();

            // Preview
            if (!string.IsNullOrEmpty(previewDataUrl))
            {
                // The preview appears for a chosen file and also for a stored photo found by
                // ShowExistingPhotoAsync.
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "mb-3 text-center");
                builder.OpenElement(118, "img");
                builder.AddAttribute(119, "src", previewDataUrl);
                builder.AddAttribute(120, "alt", Localizer.Get("Photo preview"));
                builder.AddAttribute(121, "style", "max-width:100%; max-height:320px; border-radius:8px; border:1px solid #dee2e6;");
                builder.CloseElement();
                // Tells a stored photo apart from a newly chosen file. The stored one gets a
                // replacement warning, the new one shows its file name.
                if (showingExistingPhoto)
                {
                    builder.OpenElement(122, "div");
                    builder.AddAttribute(123, "class", "form-text mt-1 text-warning-emphasis");
                    builder.AddMarkupContent(124, "<i class=\"bi bi-exclamation-triangle me-1\"></i>");
                    builder.AddContent(125, Localizer.Get("Current photo — uploading a new one will replace it."));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(126, "div");
                    builder.AddAttribute(127, "class", "form-text mt-1");
                    builder.AddContent(128, selectedFileName);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Actions
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "d-flex gap-2");
            builder.OpenComponent<WriteButton>(131);
            builder.AddComponentParameter(132, "Class", "btn btn-primary");
            builder.AddComponentParameter(133, "OnClick", EventCallback.Factory.Create(this, UploadAsync));
            // Upload is disabled while an upload runs, when no file is chosen, and for any type
            // other than LOGO with no committed codes. For example, PAKET with a file but zero
            // codes stays disabled.
            builder.AddComponentParameter(134, "Disabled", isUploading || selectedFile == null || (selectedType != "LOGO" && selectedCodes.Count == 0));
            builder.AddAttribute(135, "ChildContent", (RenderFragment)(content =>
            {
                // The spinner replaces nothing; it is added in front of the label while
                // isUploading is true.
                if (isUploading)
                    content.AddMarkupContent(136, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                content.AddContent(137, Localizer.Get("Upload"));
                // The record count is appended only when more than one record is selected, for
                // example "Upload (3 Records)".
                if (selectedCodes.Count > 1)
                {
                    content.OpenElement(138, "span");
                    content.AddAttribute(139, "class", "ms-1");
                    content.AddContent(140, "(");
                    content.AddContent(141, selectedCodes.Count);
                    content.AddContent(142, " ");
                    content.AddContent(143, Localizer.Get("Records"));
                    content.AddContent(144, ")");
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(145, "\n");
            builder.OpenElement(146, "button");
            builder.AddAttribute(147, "class", "btn btn-outline-secondary");
            // Clear keeps the chosen type but drops the codes, the file, the preview and the last
            // saved ref.
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
            builder.AddContent(149, Localizer.Get("Clear"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The modal is rendered last so its full-screen backdrop sits over the card.
        if (showCodeModal)
            BuildCodeModal(builder);
    }

    /// <summary>
    /// Builds a Bootstrap-styled dialog listing allCodeRows after search and paging. It has a
    /// search box, a select-all box, clickable rows, a photo badge column, a status line, page
    /// links, and Cancel and Save buttons. Everything in it reads and writes the modal state
    /// fields, never selectedCodes directly.
    /// </summary>
    private void BuildCodeModal(RenderTreeBuilder builder)
    {
        builder.OpenElement(150, "div");
        // Bootstrap's modal classes are applied without its script, so showCodeModal alone decides
        // whether the dialog is visible.
        builder.AddAttribute(151, "class", "modal show d-block");
        builder.AddAttribute(152, "tabindex", "-1");
        builder.AddAttribute(153, "style", "background:rgba(0,0,0,0.5); z-index:1060;");
        builder.OpenElement(154, "div");
        builder.AddAttribute(155, "class", "modal-dialog modal-xl");
        builder.OpenElement(156, "div");
        builder.AddAttribute(157, "class", "modal-content");

        // Header
        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "modal-header py-2");
        builder.OpenElement(160, "h6");
        builder.AddAttribute(161, "class", "modal-title mb-0");
        builder.AddContent(162, codeLabel);
        builder.AddContent(163, " ");
        builder.AddContent(164, Localizer.Get("Select"));
        builder.CloseElement();
        builder.AddMarkupContent(165, "\n");
        builder.OpenElement(166, "button");
        builder.AddAttribute(167, "type", "button");
        builder.AddAttribute(168, "class", "btn-close");
        // Closing leaves selectedCodes untouched. OpenCodeModal rebuilds pendingCodes from
        // selectedCodes, so unsaved ticks are lost.
        builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showCodeModal = false; }));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(170, "\n");

        // Body
        builder.OpenElement(171, "div");
        builder.AddAttribute(172, "class", "modal-body py-2");
        builder.OpenElement(173, "div");
        builder.AddAttribute(174, "class", "row g-2 mb-2");
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "col");
        builder.OpenElement(177, "input");
        builder.AddAttribute(178, "class", "form-control form-control-sm");
        builder.AddAttribute(179, "placeholder", Localizer.Get("Search") + "...");
        builder.AddAttribute(180, "value", codeSearchTerm);
        // The list is filtered again on every keystroke, and FilterCodes jumps back to page 1.
        builder.AddAttribute(181, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            codeSearchTerm = e.Value?.ToString() ?? string.Empty;
            FilterCodes();
        }));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(182, "\n\n");

        builder.OpenElement(183, "div");
        builder.AddAttribute(184, "class", "table-responsive");
        builder.AddAttribute(185, "style", "max-height:380px; overflow-y:auto;");
        builder.OpenElement(186, "table");
        builder.AddAttribute(187, "class", "table table-sm table-bordered table-hover");
        builder.AddAttribute(188, "style", "font-size:0.82rem;");
        builder.OpenElement(189, "thead");
        builder.AddAttribute(190, "class", "table-dark sticky-top");
        builder.OpenElement(191, "tr");
        builder.OpenElement(192, "th");
        builder.AddAttribute(193, "style", "width:36px;");
        builder.AddAttribute(194, "class", "text-center");
        // Select-all is hidden while loading and for single-select types (URUN, KULLANICI).
        if (!isLoadingCodes && !IsSingleSelectType())
        {
            builder.OpenElement(195, "input");
            builder.AddAttribute(196, "type", "checkbox");
            builder.AddAttribute(197, "checked", allChecked);
            // Ticking it sets allChecked first, and ToggleAll then adds or removes every filtered
            // row, not only the rows on the visible page.
            builder.AddAttribute(198, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) =>
            {
                allChecked = value;
                ToggleAll();
            }, allChecked));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
        }
        builder.CloseElement();
        // Skeleton header cells stand in for modalColumns until the load finishes.
        if (isLoadingCodes)
        {
            builder.AddMarkupContent(199, "<th><span class=\"placeholder col-8\"></span></th>\n");
            builder.AddMarkupContent(200, "<th><span class=\"placeholder col-10\"></span></th>\n");
            builder.AddMarkupContent(201, "<th><span class=\"placeholder col-6\"></span></th>");
        }
        else
        {
            // modalColumns is set by whichever loader ran. An extra Photo column always follows
            // it.
            foreach (var header in modalColumns)
            {
                builder.OpenElement(202, "th");
                builder.AddContent(203, header);
                builder.CloseElement();
            }
            builder.OpenElement(204, "th");
            builder.AddAttribute(205, "class", "text-center");
            builder.AddAttribute(206, "style", "width:80px;");
            builder.AddContent(207, Localizer.Get("Photo"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(208, "\n");

        builder.OpenElement(209, "tbody");
        if (isLoadingCodes)
        {
            // One skeleton row per PageSize entry fills the body while loading.
            for (var i = 0; i < PageSize; i++)
            {
                builder.AddMarkupContent(210,
                    "<tr><td class=\"text-center\"><span class=\"placeholder col-6\"></span></td>\n" +
                    "<td><span class=\"placeholder col-9\"></span></td>\n" +
                    "<td><span class=\"placeholder col-7\"></span></td>\n" +
                    "<td><span class=\"placeholder col-5\"></span></td></tr>");
            }
        }
        else
        {
            // Only the current page's slice of filteredCodeRows is rendered.
            foreach (var row in PagedRows)
            {
                var isSelected = pendingCodes.Contains(row.Code);
                builder.OpenElement(211, "tr");
                builder.AddAttribute(212, "class", isSelected ? "table-primary" : "");
                builder.AddAttribute(213, "style", "cursor:pointer;");
                // A click anywhere on the row toggles its code.
                builder.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCode(row.Code)));
                builder.OpenElement(215, "td");
                builder.AddAttribute(216, "class", "text-center");
                // Stopping propagation in the input cell keeps a click on the checkbox or radio
                // from toggling twice, once via its onchange and again via the row's onclick.
                builder.AddEventStopPropagationAttribute(217, "onclick", true);
                // Radio or checkbox is only visual. ToggleCode itself applies the single- or
                // multi-select rule.
                if (IsSingleSelectType())
                {
                    builder.OpenElement(218, "input");
                    builder.AddAttribute(219, "type", "radio");
                    builder.AddAttribute(220, "checked", isSelected);
                    builder.AddAttribute(221, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleCode(row.Code)));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(222, "input");
                    builder.AddAttribute(223, "type", "checkbox");
                    builder.AddAttribute(224, "checked", isSelected);
                    builder.AddAttribute(225, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleCode(row.Code)));
                    builder.CloseElement();
                }
                builder.CloseElement();
                foreach (var cell in row.Cells)
                {
                    builder.OpenElement(226, "td");
                    builder.AddContent(227, cell);
                    builder.CloseElement();
                }
                builder.OpenElement(228, "td");
                builder.AddAttribute(229, "class", "text-center");
                // A success badge marks rows whose PhotoRef is non-empty, so uploading there
                // replaces an existing photo.
                if (!string.IsNullOrEmpty(row.PhotoRef))
                {
                    builder.OpenElement(230, "span");
                    builder.AddAttribute(231, "class", "badge bg-success");
                    builder.AddAttribute(232, "title", Localizer.Get("This record already has a photo"));
                    builder.AddMarkupContent(233, "<i class=\"bi bi-image me-1\"></i>");
                    builder.AddContent(234, Localizer.Get("Photo"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            // Checks the whole filtered list, not the page, so the message appears only when the
            // search matches nothing.
            if (!filteredCodeRows.Any())
            {
                builder.OpenElement(235, "tr");
                builder.OpenElement(236, "td");
                // The colspan covers the data columns plus the checkbox and photo columns; with 2
                // data columns that is 4.
                builder.AddAttribute(237, "colspan", modalColumns.Length + 2);
                builder.AddAttribute(238, "class", "text-center text-muted");
                builder.AddContent(239, Localizer.Get("No records found."));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(240, "\n");

        // Status + pagination
        builder.OpenElement(241, "div");
        builder.AddAttribute(242, "class", "d-flex align-items-center justify-content-between mt-1");
        builder.OpenElement(243, "div");
        builder.AddAttribute(244, "class", "small text-muted");
        if (isLoadingCodes)
        {
            builder.AddMarkupContent(245, "<span class=\"spinner-border spinner-border-sm text-primary me-1\"></span>\n");
            builder.OpenElement(246, "span");
            builder.AddAttribute(247, "class", "text-muted");
            builder.AddContent(248, Localizer.Get("Loading"));
            builder.AddContent(249, "...");
            builder.CloseElement();
        }
        else
        {
            // Shows how many codes are ticked across all rows, then how many rows match the
            // search.
            builder.AddContent(250, pendingCodes.Count);
            builder.AddContent(251, Localizer.Get("Records"));
            builder.AddContent(252, Localizer.Get("Selected"));
            builder.AddContent(253, "\u00A0|\u00A0");
            builder.AddContent(254, filteredCodeRows.Count);
            builder.AddContent(255, Localizer.Get("Records"));
        }
        builder.CloseElement();
        builder.AddMarkupContent(256, "\n");
        builder.OpenElement(257, "nav");
        builder.OpenElement(258, "ul");
        builder.AddAttribute(259, "class", "pagination pagination-sm mb-0");
        builder.OpenElement(260, "li");
        // The previous link is styled disabled on page 1 and while loading.
        builder.AddAttribute(261, "class", "page-item " + (isLoadingCodes || currentPage == 1 ? "disabled" : ""));
        builder.OpenElement(262, "button");
        builder.AddAttribute(263, "class", "page-link");
        builder.AddAttribute(264, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            currentPage--;
            StateHasChanged();
        }));
        builder.AddContent(265, "«");
        builder.CloseElement();
        builder.CloseElement();
        if (isLoadingCodes)
        {
            builder.AddMarkupContent(266, "<li class=\"page-item disabled\"><span class=\"page-link\">...</span></li>");
        }
        else
        {
            // Shows up to five page numbers centred on the current page and clamped to
            // 1..TotalPages. Page 1 of 3 shows 1–3; page 7 of 10 shows 5–9.
            for (var p = Math.Max(1, currentPage - 2); p <= Math.Min(TotalPages, currentPage + 2); p++)
            {
                // A for loop shares one variable across iterations, so the page number is copied
                // before the closure captures it.
                var pg = p;
                builder.OpenElement(267, "li");
                builder.AddAttribute(268, "class", "page-item " + (currentPage == pg ? "active" : ""));
                builder.OpenElement(269, "button");
                builder.AddAttribute(270, "class", "page-link");
                builder.AddAttribute(271, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    currentPage = pg;
                    StateHasChanged();
                }));
                builder.AddContent(272, pg);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.OpenElement(273, "li");
        // The next link is styled disabled on the last page and while loading.
        builder.AddAttribute(274, "class", "page-item " + (isLoadingCodes || currentPage == TotalPages ? "disabled" : ""));
        builder.OpenElement(275, "button");
        builder.AddAttribute(276, "class", "page-link");
        builder.AddAttribute(277, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            currentPage++;
            StateHasChanged();
        }));
        builder.AddContent(278, "»");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(279, "\n");

        // Footer
        builder.OpenElement(280, "div");
        builder.AddAttribute(281, "class", "modal-footer py-2");
        builder.OpenElement(282, "button");
        builder.AddAttribute(283, "type", "button");
        builder.AddAttribute(284, "class", "btn btn-secondary btn-sm");
        // Cancel behaves like the header close button and discards pendingCodes changes.
        builder.AddAttribute(285, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showCodeModal = false; }));
        builder.AddContent(286, Localizer.Get("Cancel"));
        builder.CloseElement();
        builder.AddMarkupContent(287, "\n");
        builder.OpenElement(288, "button");
        builder.AddAttribute(289, "type", "button");
        builder.AddAttribute(290, "class", "btn btn-primary btn-sm");
        // Save is the only path that moves pendingCodes into selectedCodes.
        builder.AddAttribute(291, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmCodeSelection));
        builder.AddContent(292, Localizer.Get("Save"));
        builder.AddContent(293, " (");
        builder.AddContent(294, pendingCodes.Count);
        builder.AddMarkupContent(295, ")\n");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Resolves identity, role and platform once, then builds the type list and the breadcrumb.
    /// Missing claims leave companyId or currentUserId as an empty string, which later loaders and
    /// checks then use.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var authState = await AuthStateProvider.GetAuthenticationStateAsync();
        companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
        // Uses the "sub" claim first and falls back to the standard NameIdentifier claim.
        currentUserId = authState.User.FindFirst("sub")?.Value ?? authState.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value ?? string.Empty;
        // isRoleAdmin decides whether LOGO is offered, whether the user list is limited to the
        // user's own row, and which upload checks apply.
        isRoleAdmin = (await NavContextProvider.GetAsync()).IsRoleAdmin;

        // The form factor is lowercased so that, for example, "Phone" also counts as mobile.
        var ff = FormFactor.GetFormFactor().ToLowerInvariant();
        isMobilePlatform = ff == "phone" || ff == "tablet";

        // The fourth argument is SingleSelect: true for URUN and KULLANICI, false for PAKET and
        // YUKLEME.
        PhotoTypes = new()
        {
            new("URUN", Localizer.Get("Photo Type - Product"), Localizer.Get("Product Code"), true),
            new("PAKET", Localizer.Get("Photo Type - Shipment Order"), Localizer.Get("Shipment Order No"), false),
            new("YUKLEME", Localizer.Get("Photo Type - Loading Order"), Localizer.Get("Loading Order No"), false),
            new("KULLANICI", Localizer.Get("Photo Type - User Photo"), Localizer.Get("Select User"), true)
        };

        // Inserting at index 3 places LOGO between YUKLEME and KULLANICI.
        if (isRoleAdmin)
            PhotoTypes.Insert(3, new("LOGO", Localizer.Get("Photo Type - Company Logo"), Localizer.Get("Company Logo"), true));

        // The last breadcrumb gets a null link because it is the current page.
        BreadcrumbService.Set(
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
            new BreadcrumbService.BreadcrumbItem(Localizer.Get("Photo Upload"), null));
    }

    /// <summary>
    /// Looks up the new type's label, then drops the codes, their display texts, the file, the
    /// preview and the last saved ref. This stops a selection made for one type from being uploaded
    /// under another. allCodeRows is kept, and the next modal open reloads it.
    /// </summary>
    private void OnTypeChanged()
    {
        var item = PhotoTypes.FirstOrDefault(x => x.Code == selectedType);
        codeLabel = item?.CodeLabel ?? string.Empty;
        selectedCodes.Clear();
        codeDisplayMap.Clear();
        ClearPreview();
        lastSavedPath = string.Empty;
    }

    /// <summary>
    /// Returns false when no type is selected or the code is unknown.
    /// </summary>
    private bool IsSingleSelectType() => PhotoTypes.FirstOrDefault(x => x.Code == selectedType)?.SingleSelect ?? false;

    /// <summary>
    /// Falls back to the raw code when the map has no entry.
    /// </summary>
    private string GetCodeDisplayText(string code)
        => codeDisplayMap.TryGetValue(code, out var d) ? d : code;

    // ── Code selection modal ──────────────────────────────────────────────

    private const int PageSize = 50;
    /// <summary>
    /// Visibility of the code modal. It is set by OpenCodeModal and cleared by Cancel, the close
    /// button and Save.
    /// </summary>
    private bool showCodeModal = false;
    private bool isLoadingCodes = false;
    private string codeSearchTerm = string.Empty;
    /// <summary>
    /// Working selection inside the modal. As a HashSet it cannot hold duplicates.
    /// </summary>
    private HashSet<string> pendingCodes = new();
    /// <summary>
    /// Header checkbox state, recalculated after each toggle or search in multi-select mode.
    /// </summary>
    private bool allChecked = false;
    /// <summary>
    /// The full row list from the last load. filteredCodeRows is a copied subset of it after
    /// searching.
    /// </summary>
    private List<CodeRow> allCodeRows = new();
    private List<CodeRow> filteredCodeRows = new();
    /// <summary>
    /// Header texts set by the active loader, in the same order as each row's Cells.
    /// </summary>
    private string[] modalColumns = Array.Empty<string>();
    /// <summary>
    /// One-based page index, reset to 1 on open and on every search.
    /// </summary>
    private int currentPage = 1;
    /// <summary>
    /// Never below 1. For example, 120 rows gives ceil(120/50) = 3 pages, and 0 rows gives 1.
    /// </summary>
    private int TotalPages => filteredCodeRows.Count == 0 ? 1 : (int)Math.Ceiling(filteredCodeRows.Count / (double)PageSize);
    /// <summary>
    /// Page 3 of 120 rows skips 100 rows and takes the remaining 20.
    /// </summary>
    private IEnumerable<CodeRow> PagedRows => filteredCodeRows.Skip((currentPage - 1) * PageSize).Take(PageSize);

    /// <summary>
    /// Copies the committed codes into pendingCodes, resets search, select-all and page, and opens
    /// the modal in loading state. StateHasChanged shows the skeleton before the await, and the
    /// event callback's own re-render shows the rows once loading ends.
    /// </summary>
    private async Task OpenCodeModal()
    {
        pendingCodes = new HashSet<string>(selectedCodes);
        codeSearchTerm = string.Empty;
        allChecked = false;
        currentPage = 1;
        showCodeModal = true;
        isLoadingCodes = true;
        StateHasChanged();

        // Picks the loader by type; any other type yields an empty list.
        allCodeRows = selectedType switch
        {
            "URUN"       => await LoadProductCodesAsync(),
            "PAKET"      => await LoadPaketCodesAsync(),
            "YUKLEME"    => await LoadYuklemeCodesAsync(),
            "KULLANICI"  => await LoadUserCodesAsync(),
            _            => new List<CodeRow>()
        };

        // Filtering always works on a copy, so allCodeRows keeps the full load.
        filteredCodeRows = allCodeRows.ToList();
        isLoadingCodes = false;
    }

    /// <summary>
    /// Each product's StokKodu is both the code and the first cell, and ImagePath becomes the
    /// PhotoRef. No display map entries are added, so badges show the raw StokKodu.
    /// </summary>
    private async Task<List<CodeRow>> LoadProductCodesAsync()
    {
        modalColumns = new[] { Localizer.Get("Product Code"), Localizer.Get("Product Name") };
        var products = await StockData.GetProductsAsync(companyId, null, null);
        return products.Select(p => new CodeRow(
            p.StokKodu,
            new[] { p.StokKodu, p.StokAdi },
            p.ImagePath ?? string.Empty)).ToList();
    }

    /// <summary>
    /// Loads every shipment order line for the company. Each line is keyed by order number and
    /// line, and its six cells match the six headers.
    /// </summary>
    private async Task<List<CodeRow>> LoadPaketCodesAsync()
    {
        modalColumns = new[] {
            Localizer.Get("Shipment Order No"),
            Localizer.Get("Shipment Order Line"),
            Localizer.Get("Customer Name"),
            Localizer.Get("Order No"),
            Localizer.Get("Order Line Number"),
            Localizer.Get("Product Name")
        };
        var lines = await ShipmentData.GetAllShipmentOrderLinesAsync(companyId);
        var rows = new List<CodeRow>();
        foreach (var l in lines)
        {
            var key = $"{l.SevkEmriNo}|{l.SevkEmriSira}";
            var display = $"{l.SevkEmriNo}/{l.SevkEmriSira}";
            codeDisplayMap[key] = display;
            rows.Add(new CodeRow(key, new[] {
                l.SevkEmriNo, l.SevkEmriSira.ToString(), l.CariIsim,
                l.SiparisNumarasi, l.SiparisSira.ToString(), l.StokAdi
            }, l.ImagePath ?? string.Empty));
        }
        return rows;
    }

    /// <summary>
    /// Reads users from Data.DataLite when its IsMySQL flag is set and from AuthService otherwise.
    /// The two sources give two or three columns. Non-admins are then limited to rows whose UserId
    /// equals their own id by ordinal comparison.
    /// </summary>
    private async Task<List<CodeRow>> LoadUserCodesAsync()
    {
        List<CodeRow> rows;
        // On this path a blank DisplayName falls back to the email, so the first cell is never
        // blank when an email exists.
        if (Data.DataLite.IsMySQL)
        {
            modalColumns = new[] { Localizer.Get("Full Name"), Localizer.Get("Email") };
            var users = await Data.DataLite.GetTenantUsersAsync(companyId);
            rows = users.Select(u => new CodeRow(
                u.UserId,
                new[] { string.IsNullOrWhiteSpace(u.DisplayName) ? u.Email : u.DisplayName, u.Email },
                u.PhotoRef)).ToList();
        }
        else
        {
            modalColumns = new[] { Localizer.Get("Full Name"), Localizer.Get("Email"), Localizer.Get("Role") };
            companyUsers = await AuthService.GetCompanyUsersAsync(companyId);
            rows = companyUsers.Select(u => new CodeRow(
                u.UserId,
                new[] { u.FullName, u.Email, u.RoleName },
                u.PhotoUrl ?? string.Empty)).ToList();
        }

        // Non-admin users can only manage their own photo
        if (!isRoleAdmin)
            rows = rows.Where(r => string.Equals(r.Code, currentUserId, StringComparison.Ordinal)).ToList();

        // The first cell, a name or the fallback email, becomes the badge text for each user id.
        foreach (var r in rows)
            codeDisplayMap[r.Code] = r.Cells[0];
        return rows;
    }

    /// <summary>
    /// Same pattern as LoadPaketCodesAsync, keyed by YuklemeEmriNo and YuklemeEmriSira, with eight
    /// cells that also carry the linked shipment order.
    /// </summary>
    private async Task<List<CodeRow>> LoadYuklemeCodesAsync()
    {
        modalColumns = new[] {
            Localizer.Get("Loading Order No"),
            Localizer.Get("Loading Order Line"),
            Localizer.Get("Customer Name"),
            Localizer.Get("Shipment Order No"),
            Localizer.Get("Shipment Order Line"),
            Localizer.Get("Order No"),
            Localizer.Get("Order Line Number"),
            Localizer.Get("Product Name")
        };
        var lines = await LoadingData.GetAllLoadingOrderLinesAsync(companyId);
        var rows = new List<CodeRow>();
        foreach (var l in lines)
        {
            var key = $"{l.YuklemeEmriNo}|{l.YuklemeEmriSira}";
            var display = $"{l.YuklemeEmriNo}/{l.YuklemeEmriSira}";
            codeDisplayMap[key] = display;
            rows.Add(new CodeRow(key, new[] {
                l.YuklemeEmriNo, l.YuklemeEmriSira.ToString(), l.CariIsim,
                l.SevkEmriNo, l.SevkEmriSira.ToString(), l.SiparisNumarasi,
                l.SiparisSira.ToString(), l.StokAdi
            }, l.ImagePath ?? string.Empty));
        }
        return rows;
    }

    /// <summary>
    /// Keeps the rows where any cell contains the trimmed, lowercased term. "abc " matches a cell
    /// "XABCY". A blank term restores the full list.
    /// </summary>
    private void FilterCodes()
    {
        if (string.IsNullOrWhiteSpace(codeSearchTerm))
        {
            filteredCodeRows = allCodeRows.ToList();
        }
        else
        {
            var term = codeSearchTerm.Trim().ToLowerInvariant();
            // Every cell of each row is tested, so a match in any column keeps the row.
            filteredCodeRows = allCodeRows.Where(r => r.Cells.Any(c => c.ToLowerInvariant().Contains(term))).ToList();
        }
        currentPage = 1;
        // allChecked is true only if the filtered list is non-empty and every filtered code is
        // ticked; codes ticked outside the filter do not affect it.
        if (!IsSingleSelectType())
            allChecked = filteredCodeRows.Any() && filteredCodeRows.All(r => pendingCodes.Contains(r.Code));
    }

    /// <summary>
    /// Single-select replaces the selection with the clicked code, so clicking the same row again
    /// keeps it selected. Multi-select flips the code's membership and updates the header box.
    /// </summary>
    private void ToggleCode(string code)
    {
        if (IsSingleSelectType())
        {
            pendingCodes.Clear();
            pendingCodes.Add(code);
        }
        else
        {
            if (pendingCodes.Contains(code)) pendingCodes.Remove(code);
            else pendingCodes.Add(code);
            // This is the same rule FilterCodes uses, so the header box reflects only the rows the
            // search currently shows.
            allChecked = filteredCodeRows.Any() && filteredCodeRows.All(r => pendingCodes.Contains(r.Code));
        }
    }

    /// <summary>
    /// Affects only the filtered rows; ticks on rows hidden by the search stay as they are.
    /// </summary>
    private void ToggleAll()
    {
        if (allChecked)
            foreach (var r in filteredCodeRows) pendingCodes.Add(r.Code);
        else
            foreach (var r in filteredCodeRows) pendingCodes.Remove(r.Code);
    }

    /// <summary>
    /// Commits the modal selection and closes the modal, then tries to preview an existing photo.
    /// </summary>
    private async Task ConfirmCodeSelection()
    {
        // The list order follows HashSet enumeration, which need not match the table order.
        selectedCodes = pendingCodes.ToList();
        showCodeModal = false;
        await ShowExistingPhotoAsync();
    }

    // If a single code already has a photo, display it as a preview
    private async Task ShowExistingPhotoAsync()
    {
        // With a file already chosen, or with other than exactly one code, only
        // showingExistingPhoto is reset and the preview is left unchanged.
        showingExistingPhoto = false;
        if (selectedFile != null || selectedCodes.Count != 1) return;
        // The committed code is looked up in the last loaded rows to find its PhotoRef.
        var row = allCodeRows.FirstOrDefault(r => r.Code == selectedCodes[0]);
        if (row == null || string.IsNullOrEmpty(row.PhotoRef))
        {
            previewDataUrl = string.Empty;
            selectedFileName = string.Empty;
            return;
        }
        // An empty src from ResolveSrcAsync clears the preview, as a missing row or PhotoRef does.
        var src = await Files.ResolveSrcAsync(row.PhotoRef);
        if (string.IsNullOrEmpty(src))
        {
            previewDataUrl = string.Empty;
            selectedFileName = string.Empty;
            return;
        }
        previewDataUrl = src;
        selectedFileName = string.Empty;
        showingExistingPhoto = true;
    }

    /// <summary>
    /// Null until a file is chosen; ClearPreview resets it. UploadOnceAsync reads its ContentType.
    /// </summary>
    private IBrowserFile? selectedFile = null;
    /// <summary>
    /// Set once in OnInitializedAsync, from the phone or tablet check.
    /// </summary>
    private bool isMobilePlatform;
    private bool showingExistingPhoto = false;
    /// <summary>
    /// Copied from NavContextProvider in OnInitializedAsync.
    /// </summary>
    private bool isRoleAdmin;
    /// <summary>
    /// Disables Upload and shows the spinner; the finally block in UploadAsync resets it.
    /// </summary>
    private bool isUploading = false;

    /// <summary>
    /// Stores the chosen file before reading it, so Upload becomes available even if the preview
    /// cannot be built.
    /// </summary>
    private async Task OnFileSelected(InputFileChangeEventArgs e)
    {
        selectedFile = e.File;
        selectedFileName = e.File.Name;
        lastSavedPath = string.Empty;
        showingExistingPhoto = false;

        try
        {
            // The preview reads at most 5 × 1024 × 1024 bytes. A larger file makes OpenReadStream
            // throw, the catch leaves no preview, and selectedFile stays set; UploadAsync reads
            // with its own 20 MiB limit.
            using var stream = selectedFile.OpenReadStream(maxAllowedSize: 5 * 1024 * 1024);
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            // A content type that does not start with "image/", such as an empty one, is labelled
            // image/jpeg in the data URL.
            var mime = selectedFile.ContentType.StartsWith("image/") ? selectedFile.ContentType : "image/jpeg";
            previewDataUrl = $"data:{mime};base64,{Convert.ToBase64String(ms.ToArray())}";
        }
        catch { previewDataUrl = string.Empty; }
    }

    // ── Upload (via the active IFileService: local or cloud) ─────────────

    private async Task UploadAsync()
    {
        // Checks run in order: a file, a type with codes (except LOGO), admin rights for LOGO,
        // then the own-photo rule. Each failure shows an error and returns before isUploading is
        // set.
        if (selectedFile == null)
        {
            NotificationService.ShowError(Localizer.Get("Please select a photo."));
            return;
        }

        // A code count of zero passes only for LOGO.
        if (string.IsNullOrWhiteSpace(selectedType) || (selectedType != "LOGO" && selectedCodes.Count == 0))
        {
            NotificationService.ShowError(Localizer.Get("Please fill in required fields."));
            return;
        }

        // Repeats the admin gate here, since LOGO appears in the type list only for admins.
        if (selectedType == "LOGO" && !isRoleAdmin)
        {
            NotificationService.ShowError(Localizer.Get("Only administrators can change the company logo."));
            return;
        }

        // A non-admin must have a non-empty id, and every selected code, once trimmed, must equal
        // that id exactly.
        if (selectedType == "KULLANICI" && !isRoleAdmin &&
            (string.IsNullOrEmpty(currentUserId) ||
             selectedCodes.Any(c => !string.Equals(c.Trim(), currentUserId, StringComparison.Ordinal))))
        {
            NotificationService.ShowError(Localizer.Get("You can only upload your own photo."));
            return;
        }

        // Returns inside the try still reach finally, so the flag is always cleared.
        isUploading = true;
        try
        {
            // Buffer the file once so multi-record upload can reuse the bytes.
            byte[] bytes;
            // Reads the whole file once, up to 20 MiB, so every per-code upload reuses the same
            // bytes instead of reopening the browser stream.
            using (var stream = selectedFile.OpenReadStream(maxAllowedSize: 20 * 1024 * 1024))
            using (var ms = new MemoryStream())
            {
                await stream.CopyToAsync(ms);
                bytes = ms.ToArray();
            }

            // KindFor falls back to "product-photo" for unknown types.
            var kind = KindFor(selectedType);
            var fileName = selectedFile.Name;

            // These two types upload once with no FileTarget. This method then writes the returned
            // ref to the company or to each user itself.
            if (selectedType is "LOGO" or "KULLANICI")
            {
                var result = await UploadOnceAsync(bytes, fileName, kind, null);
                if (!result.Success)
                {
                    NotificationService.ShowError(Localizer.Get("Upload error") + ": " + result.Error);
                    return;
                }
                // A single failed upload shows its error and returns before any record is touched.
                lastSavedPath = result.Ref;

                if (selectedType == "LOGO")
                {
                    // The logo ref is stored through Data.DataLite or AuthService, matching the
                    // branch used when users are listed.
                    if (Data.DataLite.IsMySQL)
                        await Data.DataLite.UpdateCompanyLogoRefAsync(companyId, result.Ref);
                    else
                        await AuthService.UpdateCompanyLogoAsync(companyId, result.Ref);
                    // The new ref is also stored in PhotoCache.CompanyLogoUrl.
                    PhotoCache.CompanyLogoUrl = result.Ref;
                }
                else
                {
                    // The same uploaded ref is written to every selected user. For a non-admin
                    // that is only the user's own id, because of the earlier check.
                    foreach (var code in selectedCodes)
                    {
                        if (Data.DataLite.IsMySQL)
                            await Data.DataLite.UpdateTenantUserPhotoAsync(code.Trim(), result.Ref);
                        else
                            await AuthService.UpdateUserPhotoAsync(code.Trim(), result.Ref);
                    }
                    // PhotoCache.CurrentUserPhotoUrl is updated only when exactly one code is
                    // selected and it equals currentUserId without trimming.
                    if (selectedCodes.Count == 1 && selectedCodes[0] == currentUserId)
                        PhotoCache.CurrentUserPhotoUrl = result.Ref;
                }

                // LOGO has no codes, so Math.Max reports at least one record.
                NotifyResult(result, Math.Max(1, selectedCodes.Count), 0);
                return;
            }

            // URUN / PAKET / YUKLEME — one file assigned to each selected code.
            var ok = 0;
            // Counters for the per-code loop. With three codes where one key is malformed, the
            // result is ok = 2 and failed = 1.
            var failed = 0;
            var queued = false;
            var lastError = string.Empty;
            foreach (var rawCode in selectedCodes)
            {
                // A key TargetFor cannot parse counts as a failure without any upload attempt.
                var target = TargetFor(selectedType, rawCode.Trim());
                if (target == null) { failed++; lastError = "Geçersiz anahtar: " + rawCode; continue; }

                var r = await UploadOnceAsync(bytes, fileName, kind, target);
                // Queued is ORed over all uploads. lastSavedPath ends as the ref of the last
                // success.
                if (r.Success) { ok++; queued |= r.Queued; lastSavedPath = r.Ref; }
                else { failed++; lastError = r.Error; }
            }

            // Only a total failure ends with the last error; partial success goes on to
            // NotifyResult with the failure count.
            if (failed > 0 && ok == 0)
            {
                NotificationService.ShowError(Localizer.Get("Upload error") + ": " + lastError);
                return;
            }

            // Builds a summary result from the successful uploads so NotifyResult can report
            // queued state and counts.
            NotifyResult(new FileUploadResult(true, lastSavedPath, "", queued), ok, failed);
        }
        catch (Exception ex)
        {
            // Exceptions such as a file over the 20 MiB read limit are reported with their message
            // instead of escaping the handler.
            NotificationService.ShowError(Localizer.Get("Upload error") + ": " + ex.Message);
        }
        finally
        {
            isUploading = false;
        }
    }

    /// <summary>
    /// Wraps the shared bytes in a new read-only stream per call, so each upload starts at position
    /// 0 and none sees a stream another call has consumed.
    /// </summary>
    private async Task<FileUploadResult> UploadOnceAsync(byte[] bytes, string fileName, string kind, FileTarget? target)
    {
        using var ms = new MemoryStream(bytes, writable: false);
        // The null-forgiving operator relies on UploadAsync having already checked selectedFile.
        return await Files.UploadAsync(ms, fileName, selectedFile!.ContentType, kind, companyId, currentUserId, target);
    }

    /// <summary>
    /// A queued result wins over counts and reports only the offline message. Otherwise zero
    /// failures gives a success with the updated count, and any failure gives an error with the
    /// failed count.
    /// </summary>
    private void NotifyResult(FileUploadResult result, int updated, int failed)
    {
        if (result.Queued)
        {
            NotificationService.ShowSuccess(Localizer.Get("Offline: photo queued and will upload when back online."));
            return;
        }

        if (failed == 0)
            NotificationService.ShowSuccess($"{Localizer.Get("Photo uploaded successfully.")} ({updated} {Localizer.Get("Records")})");
        else
            NotificationService.ShowError($"{Localizer.Get("Photo uploaded but DB update failed")}: {failed} {Localizer.Get("Records")} {Localizer.Get("Failed")}");
    }

    /// <summary>
    /// Upload kind for the photo type.
    /// </summary>
    private static string KindFor(string photoType) => photoType switch
    {
        "URUN" => "product-photo",
        "PAKET" => "package-photo",
        "YUKLEME" => "loading-photo",
        "LOGO" => "logo",
        "KULLANICI" => "user-photo",
        _ => "product-photo"
    };

    /// <summary>
    /// Maps a selected code to the record its photo belongs to; a null result marks the code
    /// invalid.
    /// </summary>
    private static FileTarget? TargetFor(string photoType, string code)
    {
        // Product codes are used whole, since they carry no line part.
        if (photoType == "URUN")
            return FileTarget.ForStockImage(code);

        // Shipment and loading keys must split into exactly two parts with an integer second part.
        // "S-12|4" becomes ("S-12", 4), while "S|12|4" and "S-12|x" give null.
        var parts = code.Split('|');
        if (parts.Length != 2 || !int.TryParse(parts[1], out var line)) return null;

        return photoType switch
        {
            "PAKET" => FileTarget.ForShipmentLine(parts[0], line),
            "YUKLEME" => FileTarget.ForLoadingLine(parts[0], line),
            _ => null
        };
    }

    /// <summary>
    /// Keeps selectedType and codeLabel, so the user can start again within the same type.
    /// </summary>
    private void Reset()
    {
        selectedCodes.Clear();
        codeDisplayMap.Clear();
        ClearPreview();
        lastSavedPath = string.Empty;
    }

    /// <summary>
    /// Also drops the chosen file, which disables Upload until a new file is picked.
    /// </summary>
    private void ClearPreview()
    {
        selectedFile = null;
        previewDataUrl = string.Empty;
        selectedFileName = string.Empty;
        showingExistingPhoto = false;
    }
}
