/*
 * Renders an admin-only database backup page with three tabs: auto-backup settings plus a manual
 * backup button, an archive list with an archive-and-reset action, and a paged backup list whose
 * entries can be restored or deleted. OnInitializedAsync sets breadcrumbs, redirects when backups
 * are not eligible, derives isAdmin from the role claim and loads settings; BuildRenderTree then
 * picks skeleton, warning or tabs from that state. Archive and backup lists load only when their
 * tab is clicked and reload after deletes or paging. Actions go through IBackupService and report
 * via NotificationService, appending LastError when a call returns false.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

using System.Globalization;
using System.Security.Claims;

namespace EvtaVex.Shared.Pages.Ayarlar
{
    /// <summary>
    /// Authorize only demands a signed-in user; the narrower owner/admin check is done in code
    /// through isAdmin, which the render and every handler consult.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("/settings/backup")]
    public class Yedekleme : ComponentBase
    {
        /// <summary>
        /// Starts as a default object so the form can render before GetSettingsAsync replaces it;
        /// BackupNowAsync also replaces it after a successful backup.
        /// </summary>
        private BackupSettings settings = new();
        /// <summary>
        /// Empty until the Archive tab is opened, since LoadArchivesAsync runs only from that tab
        /// button, after a successful archive and after an archive delete.
        /// </summary>
        private List<ArchiveInfo> archives = new();
        /// <summary>
        /// Selects which tab body BuildRenderTree draws; it must equal one of the three Tab
        /// constants, otherwise only the tab strip renders.
        /// </summary>
        private string activeTab = TabBackup;
        /// <summary>
        /// Each busy flag disables its button while the matching service call is awaited;
        /// confirmArchive toggles the Archive tab between the first button and the warning panel
        /// with confirm and cancel buttons.
        /// </summary>
        private bool isSaving,
            isBackingUp,
            isArchiving,
            confirmArchive;

        /// <summary>
        /// These values are compared with activeTab and passed to RenderTabButton to mark the
        /// active tab, so each must be distinct.
        /// </summary>
        private const string TabBackup = "backup";
        private const string TabArchive = "archive";
        private const string TabBackups = "backups";
        /// <summary>
        /// Holds only the current page of backups; totalBackups carries the full count so
        /// Pagination can compute how many pages exist.
        /// </summary>
        private List<BackupEntry> backups = new();
        private int totalBackups;
        /// <summary>
        /// The page number starts at 1 and is sent with backupPageSize to GetBackupsAsync; changing
        /// the page size resets it to 1.
        /// </summary>
        private int backupPage = 1;
        private int backupPageSize = 10;
        /// <summary>
        /// True until OnInitializedAsync has read the role, so the skeleton shows first; it stays
        /// true if the page redirects because backups are not eligible.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Shared by every Continue button in the table, so one restore in progress disables all of
        /// them.
        /// </summary>
        private bool isSwitching;
        /// <summary>
        /// Set once from the role claim in OnInitializedAsync; false hides the tabs and makes each
        /// handler return without doing anything.
        /// </summary>
        private bool isAdmin;

        [Inject]
        private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;

        [Inject]
        private NavigationManager Nav { get; set; } = null!;

        [Inject]
        private NotificationService Notify { get; set; } = null!;

        [Inject]
        private BreadcrumbService BreadcrumbService { get; set; } = null!;

        /// <summary>
        /// All settings, backup, archive, restore and delete operations go through this service;
        /// after a call returns false its LastError text is shown to the user in parentheses.
        /// </summary>
        [Inject]
        private IBackupService BackupSvc { get; set; } = null!;

        /// <summary>
        /// Three states in order: skeleton while loading, warning for non-admins, otherwise the tab
        /// strip and the body of the active tab. Sequence numbers are fixed per source position,
        /// and each tab body uses its own block (32-123, 124-196, 197-273) so the renderer's diff
        /// never matches elements of one tab against another.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid px-0");
            if (isLoading)
            {
                // Form-style placeholder shown until the role has been read.
                builder.OpenComponent<PageSkeleton>(2);
                builder.AddComponentParameter(3, "Kind", PageSkeletonKind.Form);
                builder.CloseComponent();
            }
            else if (!isAdmin)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "alert alert-warning");
                builder.AddContent(6, Localizer.Get("Only the company owner or an administrator can access this page."));
                builder.CloseElement();
            }
            else
            {
                // Each RenderTabButton call uses seq to seq+6, so starting at 9, 17 and 25 yields
                // 9-15, 17-23 and 25-31, leaving 16 and 24 for the spaces between items and 32
                // free as the first number of the tab bodies.
                builder.OpenElement(7, "ul");
                builder.AddAttribute(8, "class", "nav nav-tabs mb-4");
                // The Backup tab passes no loader, so switching back to it shows the settings
                // already in memory without refetching them.
                RenderTabButton(builder, 9, TabBackup, "bi-shield-check", "Backup", null);
                builder.AddMarkupContent(16, " ");
                RenderTabButton(builder, 17, TabArchive, "bi-archive", "Archive", LoadArchivesAsync);
                builder.AddMarkupContent(24, " ");
                RenderTabButton(builder, 25, TabBackups, "bi-list-ul", "Backups", LoadBackupsAsync);
                builder.CloseElement();

                if (activeTab == TabBackup)
                {
                    RenderBackupTab(builder);
                }
                else if (activeTab == TabArchive)
                {
                    RenderArchiveTab(builder);
                }
                else if (activeTab == TabBackups)
                {
                    RenderBackupsTab(builder);
                }
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one tab item; the click handler first sets activeTab and then awaits the optional
        /// loader, so the new tab appears with whatever list is already held, and the list updates
        /// once the loader finishes and the component re-renders after the event.
        /// </summary>
        private void RenderTabButton(RenderTreeBuilder builder, int seq, string tab, string icon, string label, Func<Task>? onSelect)
        {
            builder.OpenElement(seq, "li");
            builder.AddAttribute(seq + 1, "class", "nav-item");
            builder.OpenElement(seq + 2, "button");
            // Adds active to the class only for the tab equal to activeTab, giving "nav-link
            // active" for it and "nav-link " for the others.
            builder.AddAttribute(seq + 3, "class", "nav-link " + (activeTab == tab ? "active" : ""));
            // The lambda captures this call's tab and onSelect, so each of the three buttons keeps
            // its own target and loader.
            builder.AddAttribute(seq + 4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                activeTab = tab;
                if (onSelect != null)
                {
                    await onSelect();
                }
            }));
            // icon is inserted into raw markup as a class name; the callers pass fixed Bootstrap
            // icon names.
            builder.AddMarkupContent(seq + 5, $"<i class=\"bi {icon} me-2\"></i>");
            builder.AddContent(seq + 6, Localizer.Get(label));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Left card edits the stored auto-backup settings and saves them on demand; right card
        /// starts a manual backup. Nothing here writes to the service until one of the two buttons
        /// is clicked.
        /// </summary>
        private void RenderBackupTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "row g-4");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-12 col-lg-6");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "card shadow-sm");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "card-header fw-semibold");
            builder.AddContent(40, Localizer.Get("Auto Backup Settings"));
            builder.CloseElement();
            builder.AddMarkupContent(41, " ");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "card-body");

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "mb-3");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "form-check form-switch");
            builder.OpenElement(48, "input");
            builder.AddAttribute(49, "class", "form-check-input");
            builder.AddAttribute(50, "type", "checkbox");
            builder.AddAttribute(51, "id", "enableBackup");
            // Two-way binding: checked is formatted from IsEnabled, the change binder writes the
            // new boolean back, and SetUpdatesAttributeName tells the renderer that checked is the
            // attribute the binder keeps in sync.
            builder.AddAttribute(52, "checked", BindConverter.FormatValue(settings.IsEnabled, (CultureInfo?)null));
            builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, value => settings.IsEnabled = value, settings.IsEnabled, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(54, " ");
            builder.OpenElement(55, "label");
            builder.AddAttribute(56, "class", "form-check-label fw-semibold");
            builder.AddAttribute(57, "for", "enableBackup");
            builder.AddContent(58, Localizer.Get("Auto Backup"));
            builder.AddContent(59, " ");
            // The On/Off text is re-read from settings.IsEnabled on each render, so it follows the
            // switch right after the binder updates it.
            builder.AddContent(60, settings.IsEnabled ? Localizer.Get("On") : Localizer.Get("Off"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(61, " ");

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "mb-3");
            builder.OpenElement(64, "label");
            builder.AddAttribute(65, "class", "form-label fw-semibold");
            builder.AddContent(66, Localizer.Get("Backup Period"));
            builder.CloseElement();
            builder.AddMarkupContent(67, " ");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "d-flex align-items-center gap-2");
            builder.OpenElement(70, "input");
            builder.AddAttribute(71, "type", "number");
            builder.AddAttribute(72, "class", "form-control");
            builder.AddAttribute(73, "style", "width:100px;");
            // min and max only guide the browser's number control; the binder assigns whatever
            // value parses, and the text below is computed from that value.
            builder.AddAttribute(74, "min", "1");
            builder.AddAttribute(75, "max", "720");
            // Invariant culture keeps the number formatted and parsed the same way regardless of
            // the user's locale.
            builder.AddAttribute(76, "value", BindConverter.FormatValue(settings.PeriodHours, CultureInfo.InvariantCulture));
            builder.AddAttribute(77, "onchange", EventCallback.Factory.CreateBinder(this, value => settings.PeriodHours = value, settings.PeriodHours, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(78, " ");
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "text-muted");
            builder.AddContent(81, Localizer.Get("hours (default: 24)"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, " ");
            builder.OpenElement(83, "small");
            builder.AddAttribute(84, "class", "text-muted");
            // From 24 hours up the period is split into days and remaining hours: 30 gives 30/24 =
            // 1 day and 30%24 = 6 hours, 24 gives 1 day and 0 hours; below 24, for example 12, the
            // hour-only text is used.
            builder.AddContent(85, settings.PeriodHours >= 24
                ? string.Format(Localizer.Get("Backup every {0} day(s) {1} hour(s)."), settings.PeriodHours / 24, settings.PeriodHours % 24)
                : string.Format(Localizer.Get("Backup every {0} hour(s)."), settings.PeriodHours));
            builder.CloseElement();
            builder.CloseElement();

            // The last-backup line is omitted while LastBackupAt has no value; when shown, the
            // time is converted with ToLocalTime before formatting, unlike the list dates on the
            // other tabs.
            if (settings.LastBackupAt.HasValue)
            {
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "mb-3");
                builder.OpenElement(88, "small");
                builder.AddAttribute(89, "class", "text-muted");
                builder.AddMarkupContent(90, "<i class=\"bi bi-clock me-1\"></i> ");
                builder.AddContent(91, Localizer.Get("Last backup:"));
                builder.AddContent(92, " ");
                builder.AddContent(93, settings.LastBackupAt.Value.ToLocalTime().ToString("dd.MM.yyyy HH:mm"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(94, "button");
            builder.AddAttribute(95, "class", "btn btn-primary");
            // Saving is the only way the edited switch and period reach the service; the button is
            // disabled while isSaving is true.
            builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettingsAsync));
            builder.AddAttribute(97, "disabled", isSaving);
            builder.AddContent(98, isSaving ? Localizer.Get("Saving...") : Localizer.Get("Save Settings"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(99, " ");

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "col-12 col-lg-6");
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "card shadow-sm");
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "card-header fw-semibold");
            builder.AddContent(106, Localizer.Get("Manual Backup"));
            builder.CloseElement();
            builder.AddMarkupContent(107, " ");
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "card-body");
            builder.OpenElement(110, "p");
            builder.AddAttribute(111, "class", "text-muted small");
            builder.AddContent(112, Localizer.Get("Backup Now description"));
            builder.CloseElement();
            builder.AddMarkupContent(113, " ");
            builder.OpenElement(114, "button");
            builder.AddAttribute(115, "class", "btn btn-outline-primary");
            // While isBackingUp is true the button is disabled and shows a spinner with the
            // in-progress label instead of the download icon.
            builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackupNowAsync));
            builder.AddAttribute(117, "disabled", isBackingUp);
            if (isBackingUp)
            {
                builder.AddMarkupContent(118, "<span class=\"spinner-border spinner-border-sm me-2\"></span> ");
                builder.OpenElement(119, "span");
                builder.AddContent(120, Localizer.Get("Backing up..."));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(121, "<i class=\"bi bi-download me-2\"></i> ");
                builder.OpenElement(122, "span");
                builder.AddContent(123, Localizer.Get("Backup Now"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Left card lists the archives held in memory; right card is a two-step archive-and-reset
        /// where the first button only sets confirmArchive and the real work starts from the
        /// confirm button, which asks for a typed confirmation as well.
        /// </summary>
        private void RenderArchiveTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "row g-4");

            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "col-12 col-lg-8");
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "card shadow-sm");
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "card-header fw-semibold d-flex justify-content-between align-items-center");
            builder.OpenElement(132, "span");
            builder.AddMarkupContent(133, "<i class=\"bi bi-archive me-2\"></i>");
            builder.AddContent(134, Localizer.Get("Archive"));
            builder.CloseElement();
            builder.CloseElement();
            // An empty list shows a placeholder, which is also what appears before the archives
            // have finished loading.
            if (archives.Count == 0)
            {
                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "card-body text-center text-muted py-4");
                builder.AddMarkupContent(137, "<i class=\"bi bi-archive fs-1 d-block mb-2\"></i> ");
                builder.AddContent(138, Localizer.Get("No archives yet."));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(139, "div");
                builder.AddAttribute(140, "class", "list-group list-group-flush");
                // Each row reuses the same sequence numbers, which the renderer allows inside a
                // loop; a fresh archive variable per iteration lets each delete button capture its
                // own FilePath.
                foreach (var archive in archives)
                {
                    builder.OpenElement(141, "div");
                    builder.AddAttribute(142, "class", "list-group-item d-flex justify-content-between align-items-center");
                    builder.OpenElement(143, "div");
                    builder.OpenElement(144, "div");
                    builder.AddAttribute(145, "class", "fw-semibold small");
                    builder.AddContent(146, archive.FileName);
                    builder.CloseElement();
                    builder.AddMarkupContent(147, " ");
                    builder.OpenElement(148, "small");
                    builder.AddAttribute(149, "class", "text-muted");
                    builder.AddContent(150, archive.CreatedAt.ToString("dd.MM.yyyy HH:mm"));
                    builder.AddMarkupContent(151, " · ");
                    // SizeKb is shown as the service gives it, followed by a literal KB suffix.
                    builder.AddContent(152, archive.SizeKb);
                    builder.AddContent(153, " KB");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(154, " ");
                    builder.OpenElement(155, "div");
                    builder.AddAttribute(156, "class", "d-flex gap-1");
                    builder.OpenElement(157, "button");
                    builder.AddAttribute(158, "class", "btn btn-sm btn-outline-danger");
                    builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteArchive(archive.FilePath)));
                    builder.AddMarkupContent(160, "<i class=\"bi bi-trash\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(161, " ");

            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "col-12 col-lg-4");
            builder.OpenElement(164, "div");
            builder.AddAttribute(165, "class", "card shadow-sm border-warning");
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "card-header fw-semibold text-warning");
            builder.AddMarkupContent(168, "<i class=\"bi bi-box-arrow-in-down me-2\"></i>");
            builder.AddContent(169, Localizer.Get("Archive and Reset"));
            builder.CloseElement();
            builder.AddMarkupContent(170, " ");
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "card-body");
            builder.OpenElement(173, "p");
            builder.AddAttribute(174, "class", "text-muted small");
            builder.AddContent(175, Localizer.Get("Archive and Reset description"));
            builder.CloseElement();
            if (!confirmArchive)
            {
                builder.OpenElement(176, "button");
                builder.AddAttribute(177, "class", "btn btn-warning w-100");
                // Only flips confirmArchive so the warning and the confirm and cancel buttons
                // replace this button on the next render.
                builder.AddAttribute(178, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { confirmArchive = true; }));
                builder.AddMarkupContent(179, "<i class=\"bi bi-archive me-2\"></i>");
                builder.AddContent(180, Localizer.Get("Archive and Reset"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(181, "div");
                builder.AddAttribute(182, "class", "alert alert-danger p-2 mb-2");
                builder.OpenElement(183, "small");
                builder.AddAttribute(184, "class", "fw-semibold");
                builder.AddContent(185, Localizer.Get("Archive warning"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(186, " ");
                builder.OpenElement(187, "button");
                builder.AddAttribute(188, "class", "btn btn-danger w-100 mb-2");
                // Runs ArchiveNowAsync, which still asks for typed confirmation; isArchiving
                // disables the button and swaps its label during the call.
                builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ArchiveNowAsync));
                builder.AddAttribute(190, "disabled", isArchiving);
                builder.AddContent(191, isArchiving ? Localizer.Get("Archiving...") : Localizer.Get("Confirm and Archive"));
                builder.CloseElement();
                builder.AddMarkupContent(192, " ");
                builder.OpenElement(193, "button");
                builder.AddAttribute(194, "class", "btn btn-secondary w-100");
                // Cancel just hides the warning again; nothing has been sent to the service at
                // this stage.
                builder.AddAttribute(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { confirmArchive = false; }));
                builder.AddContent(196, Localizer.Get("Cancel"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders the current page of backups as a table with pagination; the table and the pager
        /// appear only when the current page has at least one entry.
        /// </summary>
        private void RenderBackupsTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(197, "div");
            builder.AddAttribute(198, "class", "card shadow-sm");
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "card-header fw-semibold");
            builder.AddMarkupContent(201, "<i class=\"bi bi-list-ul me-2\"></i>");
            builder.AddContent(202, Localizer.Get("Backups"));
            builder.CloseElement();
            if (backups.Count == 0)
            {
                builder.OpenElement(203, "div");
                builder.AddAttribute(204, "class", "card-body text-center text-muted py-4");
                builder.AddMarkupContent(205, "<i class=\"bi bi-inbox fs-1 d-block mb-2\"></i> ");
                builder.AddContent(206, Localizer.Get("No backups yet."));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(207, "div");
                builder.AddAttribute(208, "class", "table-responsive");
                builder.OpenElement(209, "table");
                builder.AddAttribute(210, "class", "table table-sm table-hover align-middle mb-0");
                builder.OpenElement(211, "thead");
                builder.OpenElement(212, "tr");
                builder.OpenElement(213, "th");
                builder.AddContent(214, Localizer.Get("Date"));
                builder.CloseElement();
                builder.AddMarkupContent(215, " ");
                builder.OpenElement(216, "th");
                builder.AddContent(217, Localizer.Get("Type"));
                builder.CloseElement();
                builder.AddMarkupContent(218, " ");
                builder.OpenElement(219, "th");
                builder.AddContent(220, Localizer.Get("File Path"));
                builder.CloseElement();
                builder.AddMarkupContent(221, " ");
                builder.OpenElement(222, "th");
                builder.AddContent(223, Localizer.Get("Connection String"));
                builder.CloseElement();
                builder.AddMarkupContent(224, " ");
                // One markup block adds the last two header cells, KB and an empty one above the
                // action buttons, giving six headers to match the six cells of each row.
                builder.AddMarkupContent(225, "<th class=\"text-end\">KB</th>\r\n<th></th>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(226, " ");
                builder.OpenElement(227, "tbody");
                foreach (var entry in backups)
                {
                    builder.OpenElement(228, "tr");
                    builder.OpenElement(229, "td");
                    builder.AddAttribute(230, "class", "small text-nowrap");
                    builder.AddContent(231, entry.CreatedAt.ToString("dd.MM.yyyy HH:mm"));
                    builder.CloseElement();
                    builder.AddMarkupContent(232, " ");
                    builder.OpenElement(233, "td");
                    builder.OpenElement(234, "span");
                    // Badge class and label both come from entry.Kind, so an Archive entry gets
                    // the warning badge and any other kind the success badge labeled Backup.
                    builder.AddAttribute(235, "class", "badge " + KindBadge(entry.Kind));
                    builder.AddContent(236, KindLabel(entry.Kind));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(237, " ");
                    builder.OpenElement(238, "td");
                    builder.AddAttribute(239, "class", "small");
                    builder.OpenElement(240, "code");
                    builder.AddContent(241, entry.FilePath);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(242, " ");
                    builder.OpenElement(243, "td");
                    builder.AddAttribute(244, "class", "small");
                    builder.OpenElement(245, "code");
                    builder.AddContent(246, entry.ConnectionStringMasked);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(247, " ");
                    builder.OpenElement(248, "td");
                    builder.AddAttribute(249, "class", "text-end small");
                    builder.AddContent(250, entry.SizeKb);
                    builder.CloseElement();
                    builder.AddMarkupContent(251, " ");
                    builder.OpenElement(252, "td");
                    builder.AddAttribute(253, "class", "text-end text-nowrap");
                    // The Continue button appears only for entries whose CanSwitch is true; the
                    // delete button is rendered for every row.
                    if (entry.CanSwitch)
                    {
                        builder.OpenElement(254, "button");
                        builder.AddAttribute(255, "class", "btn btn-sm btn-outline-primary text-nowrap me-1");
                        // entry is fresh per iteration, so each button restores or deletes the
                        // file of its own row.
                        builder.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchAsync(entry.FilePath)));
                        builder.AddAttribute(257, "disabled", isSwitching);
                        builder.AddMarkupContent(258, "<i class=\"bi bi-arrow-repeat me-1\"></i>");
                        builder.AddContent(259, Localizer.Get("Continue with this database"));
                        builder.CloseElement();
                    }
                    builder.OpenElement(260, "button");
                    builder.AddAttribute(261, "class", "btn btn-sm btn-outline-danger");
                    builder.AddAttribute(262, "title", Localizer.Get("Delete"));
                    builder.AddAttribute(263, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteBackupAsync(entry.FilePath)));
                    builder.AddMarkupContent(264, "<i class=\"bi bi-trash\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(265, " ");
                builder.OpenElement(266, "div");
                builder.AddAttribute(267, "class", "card-body pt-2");
                // Pagination reports page and page-size changes back through the two callbacks,
                // which refetch the page from the service.
                builder.OpenComponent<Pagination>(268);
                builder.AddComponentParameter(269, "TotalItems", totalBackups);
                builder.AddComponentParameter(270, "PageSize", backupPageSize);
                builder.AddComponentParameter(271, "CurrentPage", backupPage);
                builder.AddComponentParameter(272, "OnPageChanged", EventCallback.Factory.Create<int>(this, OnBackupPageChanged));
                builder.AddComponentParameter(273, "OnPageSizeChanged", EventCallback.Factory.Create<int>(this, OnBackupPageSizeChanged));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Order matters: breadcrumbs are set first so they exist even when the page redirects, the
        /// eligibility check runs before any role or settings lookup, and isLoading is cleared once
        /// the role is known so the skeleton gives way to the warning or the tabs.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            BreadcrumbService.Set(
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Dashboard"), "/"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Settings"), "/settings/units"),
                new BreadcrumbService.BreadcrumbItem(Localizer.Get("Backup"), "/settings/backup")
            );
            // Ineligible installs are sent to the root page; isLoading stays true here, so this
            // page never gets past the skeleton.
            if (!BackupService.IsBackupEligible)
            {
                Nav.NavigateTo("/");
                return;
            }
            // Backup yetkisi sadece sirket adminine aittir (SystemAdmin, CompanyAdmin).
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            // Takes the first standard role claim, falls back to a claim literally named role, and
            // otherwise uses an empty string, which fails the admin test below.
            var role = authState.User.FindFirst(ClaimTypes.Role)?.Value
                ?? authState.User.FindFirst("role")?.Value
                ?? string.Empty;
            // Only these two exact, case-sensitive role values grant access.
            isAdmin = role is "CompanyAdmin" or "SystemAdmin";
            isLoading = false;
            if (!isAdmin)
            {
                return;
            }
            // Settings are fetched only for admins; non-admins never reach the service.
            settings = await BackupSvc.GetSettingsAsync();
        }

        /// <summary>
        /// Sends the whole settings object as edited in the form; isSaving disables the button
        /// during the await and the success notice follows the save.
        /// </summary>
        private async Task SaveSettingsAsync()
        {
            if (!isAdmin)
            {
                return;
            }

            isSaving = true;
            await BackupSvc.SaveSettingsAsync(settings);
            isSaving = false;
            Notify.ShowSuccess(Localizer.Get("Backup settings saved."));
        }

        /// <summary>
        /// Runs a manual backup, passing the localized text for backup_db_prefix to the service,
        /// and keeps isBackingUp true for the whole call.
        /// </summary>
        private async Task BackupNowAsync()
        {
            if (!isAdmin)
            {
                return;
            }

            isBackingUp = true;
            var ok = await BackupSvc.CreateBackupAsync(Localizer.Get("backup_db_prefix"));
            if (ok)
            {
                // On success the last-backup time is recorded first and settings re-read, so the
                // Last backup line shows the new time; the re-read replaces settings, so unsaved
                // edits to the switch or period give way to the stored values.
                await BackupSvc.UpdateLastBackupAtAsync();
                settings = await BackupSvc.GetSettingsAsync();
                Notify.ShowSuccess(Localizer.Get("Backup successful."));
            }
            else
            {
                // If LastError is empty the bare failure text is shown; otherwise it is appended
                // in parentheses, so a LastError of X yields the failure text followed by " (X)".
                var detail = string.IsNullOrEmpty(BackupSvc.LastError) ? "" : $" ({BackupSvc.LastError})";
                Notify.ShowError(Localizer.Get("Backup failed.") + detail);
            }
            isBackingUp = false;
        }

        /// <summary>
        /// Replaces the archive list wholesale with whatever the service returns.
        /// </summary>
        private async Task LoadArchivesAsync()
        {
            if (!isAdmin)
            {
                return;
            }

            archives = await BackupSvc.GetArchivesAsync();
        }

        private async Task LoadBackupsAsync()
        {
            if (!isAdmin)
            {
                return;
            }

            // Fetches only the requested page; the result carries that page's items and the
            // overall total used by Pagination.
            var result = await BackupSvc.GetBackupsAsync(backupPage, backupPageSize);
            backups = result.Items;
            totalBackups = result.TotalItems;
        }

        /// <summary>
        /// Stores the new page before fetching so LoadBackupsAsync requests it.
        /// </summary>
        private async Task OnBackupPageChanged(int page)
        {
            if (!isAdmin)
            {
                return;
            }

            backupPage = page;
            await LoadBackupsAsync();
        }

        private async Task OnBackupPageSizeChanged(int size)
        {
            if (!isAdmin)
            {
                return;
            }

            backupPageSize = size;
            // Back to page 1 because the old page may not exist under the new size: 50 backups
            // viewed at page 5 with size 10 would be out of range once the size is 50, which
            // leaves a single page.
            backupPage = 1;
            await LoadBackupsAsync();
        }

        /// <summary>
        /// Restores the selected backup and switches to it after a typed confirmation using the
        /// confirm_word_restore text; declining leaves everything unchanged.
        /// </summary>
        private async Task SwitchAsync(string filePath)
        {
            if (!isAdmin)
            {
                return;
            }

            if (!await Notify.AskTypedConfirmationAsync(Localizer.Get("Continue with database confirm"), Localizer.Get("confirm_word_restore")))
            {
                return;
            }

            isSwitching = true;
            var ok = await BackupSvc.RestoreAndSwitchAsync(filePath);
            isSwitching = false;

            if (ok)
            {
                Notify.ShowSuccess(Localizer.Get("Switched. Restarting..."));
                // forceLoad reloads the app from the root instead of navigating on the client, so
                // the page and its component state are loaded fresh.
                Nav.NavigateTo("/", forceLoad: true);
            }
            else
            {
                var detail = string.IsNullOrEmpty(BackupSvc.LastError) ? "" : $" ({BackupSvc.LastError})";
                Notify.ShowError(Localizer.Get("Switch failed.") + detail);
            }
        }

        /// <summary>
        /// Second step of archive-and-reset: after the warning panel it still demands a typed
        /// confirmation; declining and finishing both clear confirmArchive so the panel closes.
        /// </summary>
        private async Task ArchiveNowAsync()
        {
            if (!isAdmin)
            {
                return;
            }

            if (!await Notify.AskTypedConfirmationAsync(Localizer.Get("Archive warning"), Localizer.Get("confirm_word_archive")))
            {
                confirmArchive = false;
                return;
            }
            isArchiving = true;
            var ok = await BackupSvc.SaveCurrentAsArchiveAsync();
            isArchiving = false;
            confirmArchive = false;

            if (ok)
            {
                // The archive list is reloaded only on success so the new archive appears in it.
                await LoadArchivesAsync();
                Notify.ShowSuccess(Localizer.Get("Archive successful."));
            }
            else
            {
                var detail = string.IsNullOrEmpty(BackupSvc.LastError) ? "" : $" ({BackupSvc.LastError})";
                Notify.ShowError(Localizer.Get("Archive failed.") + detail);
            }
        }

        /// <summary>
        /// Deletes a row of the backups table through DeleteArchiveAsync, then refetches the
        /// current backups page whether or not the delete succeeded, so the table shows what the
        /// service now reports.
        /// </summary>
        private async Task DeleteBackupAsync(string path)
        {
            if (!isAdmin)
            {
                return;
            }

            // The confirmation names only the file part of the path, so a/b/c.bak appears as
            // c.bak.
            if (!await Notify.AskConfirmationAsync(string.Format(Localizer.Get("Delete archive confirm"), Path.GetFileName(path))))
            {
                return;
            }

            var ok = await BackupSvc.DeleteArchiveAsync(path);
            await LoadBackupsAsync();
            if (ok)
            {
                Notify.ShowSuccess(Localizer.Get("Archive deleted."));
            }
            else
            {
                var detail = string.IsNullOrEmpty(BackupSvc.LastError) ? "" : $" ({BackupSvc.LastError})";
                Notify.ShowError(Localizer.Get("Archive delete failed.") + detail);
            }
        }

        /// <summary>
        /// Same flow as DeleteBackupAsync but for the Archive tab: after the delete attempt it
        /// reloads the archive list instead of the backups page.
        /// </summary>
        private async Task DeleteArchive(string path)
        {
            if (!isAdmin)
            {
                return;
            }

            if (!await Notify.AskConfirmationAsync(string.Format(Localizer.Get("Delete archive confirm"), Path.GetFileName(path))))
            {
                return;
            }

            var ok = await BackupSvc.DeleteArchiveAsync(path);
            await LoadArchivesAsync();
            if (ok)
            {
                Notify.ShowSuccess(Localizer.Get("Archive deleted."));
            }
            else
            {
                var detail = string.IsNullOrEmpty(BackupSvc.LastError) ? "" : $" ({BackupSvc.LastError})";
                Notify.ShowError(Localizer.Get("Archive delete failed.") + detail);
            }
        }

        /// <summary>
        /// Any kind other than Archive is labeled Backup; KindBadge below uses the same split for
        /// the badge colors.
        /// </summary>
        private static string KindLabel(BackupKind k) => k == BackupKind.Archive ? Localizer.Get("Archive") : Localizer.Get("Backup");

        private static string KindBadge(BackupKind k) => k == BackupKind.Archive ? "bg-warning text-dark" : "bg-success";
    }
}
