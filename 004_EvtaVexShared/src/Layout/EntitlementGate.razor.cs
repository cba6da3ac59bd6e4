/*
 * Wraps the app's page content in a Blazor component that, on start and after every navigation,
 * decides whether to render that content, a loading spinner, or a full-page blocking card, and
 * which warning banners to stack above it. When LinkService.CanLink is true, a startup heartbeat
 * runs first, then EnforceAsync. EnforceAsync applies the database mode once, then redirects to
 * account linking, admin setup or login as needed. When CanLink is false, ApplyReadOnlyAsync only
 * reads the entitlement and sets read-only flags, with no redirects. The async handlers write
 * private fields that BuildRenderTree reads, and they also set static switches on DatabaseConfig,
 * DataLite and DataProviderMode that other code shares.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Services.Migration;

namespace EvtaVex.Shared.Layout;

/// <summary>
/// Lisans kapısı: cihaz bir hesaba bağlı değilse hesap bağlama, Yönetici yoksa
/// kurulum, oturum yoksa giriş ekranına yönlendirir; güncelleme, Okuma Modu,
/// bekleyen bulut geçişi ve özel veritabanı uyarılarını gösterir.
/// </summary>
public class EntitlementGate : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only to resolve IDataApiClient optionally through GetService, which yields null rather
    /// than throwing when no such service is registered.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthenticationStateProvider Auth { get; set; } = default!;
    [Inject] private StoreOptions Store { get; set; } = default!;
    [Inject] private IBackupScheduler BackupScheduler { get; set; } = default!;
    [Inject] private IStorageService Storage { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;
    [Inject] private IMigrationNotice MigrationNotice { get; set; } = default!;
    [Inject] private IReadOnlyState ReadOnlyState { get; set; } = default!;
    [Inject] private IEntitlement EntitlementSvc { get; set; } = default!;
    [Inject] private IWindowsUpdateService Update { get; set; } = default!;
    [Inject] private ILicenseHeartbeatService Heartbeat { get; set; } = default!;
    [Inject] private ILicenseLinkService LinkService { get; set; } = default!;

    /// <summary>
    /// Routes are stored without a leading slash and compared case-insensitively against the
    /// normalized path from CurrentPath or EnforceAsync.
    /// </summary>
    private const string LinkRoute = "link-account";
    private const string SetupRoute = "setup-admin";
    /// <summary>
    /// Pages an unauthenticated user may stay on once the device is linked and bootstrapped;
    /// matching is exact, so "login/extra" does not count.
    /// </summary>
    private static readonly string[] PublicRoutes =
        { "login", "forgot-password", "logout", "admin-recovery" };

    /// <summary>
    /// Rendered only when neither the blocking database card nor the self-hosted card applies.
    /// </summary>
    [Parameter] public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>
    /// Full-viewport spinner shown while the linking path is still deciding or while a redirect it
    /// issued is in flight.
    /// </summary>
    private const string SpinnerMarkup =
        "<div class=\"d-flex justify-content-center align-items-center\" style=\"min-height:100vh\"><div class=\"spinner-border text-primary\"></div></div>";

    /// <summary>
    /// The update banner's z-index (1081) is one above the read-only banners (1080), so the update
    /// banner stays on top when several sticky banners overlap.
    /// </summary>
    private const string BannerStyles = """
        <style>
            .ro-license-banner {
                position: sticky; top: 0; z-index: 1080;
                display: flex; align-items: center; justify-content: center; gap: 1rem;
                padding: .5rem 1rem; background: #fff3cd; color: #664d03;
                border-bottom: 1px solid #ffe69c; font-size: .9rem;
            }
            .ro-license-banner__cta {
                font-weight: 600; color: #fff; background: #0d6efd;
                padding: .25rem .9rem; border-radius: .375rem; text-decoration: none; white-space: nowrap;
            }
            .ro-license-banner__cta:hover { background: #0b5ed7; color: #fff; }
            .ro-license-banner__cta--disabled { background: #adb5bd; cursor: not-allowed; opacity: .8; }
            .ro-license-banner__cta--disabled:hover { background: #adb5bd; }
            .ro-license-banner__link {
                font-weight: 600; color: #664d03; background: transparent;
                border: 1px solid #664d03; padding: .25rem .9rem; border-radius: .375rem;
                text-decoration: none; white-space: nowrap;
            }
            .ro-license-banner__link:hover { background: #664d03; color: #fff3cd; }
            .ro-license-banner__hint { color: #664d03; opacity: .85; white-space: nowrap; }
            .ro-license-banner__close {
                background: transparent; border: none; color: #664d03; cursor: pointer;
                font-size: 1.35rem; line-height: 1; padding: 0 .35rem; margin-left: .25rem;
            }
            .ro-license-banner__close:hover { color: #000; }

            .update-banner {
                position: sticky; top: 0; z-index: 1081;
                display: flex; align-items: center; justify-content: center; gap: 1rem;
                padding: .5rem 1rem; background: #cff4fc; color: #055160;
                border-bottom: 1px solid #9eeaf9; font-size: .9rem;
            }
            .update-banner--required { background: #f8d7da; color: #58151c; border-bottom-color: #f1aeb5; }
            .update-banner__cta {
                font-weight: 600; color: #fff; background: #0d6efd; border: none; cursor: pointer;
                padding: .25rem .9rem; border-radius: .375rem; white-space: nowrap;
            }
            .update-banner__cta:hover { background: #0b5ed7; }
            .update-banner__cta--busy { background: #6c757d; cursor: default; }
            .update-banner__dismiss {
                font-weight: 500; color: #055160; background: transparent; border: none; cursor: pointer;
                padding: .25rem .5rem; text-decoration: underline; white-space: nowrap;
            }
        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The non-linking path never sets _ready, so it must not be held here; hence the CanLink
        // condition. The styles are emitted even in this early return so the banner classes exist
        // on the first full render.
        if (LinkService.CanLink && !_ready)
        {
            __builder.AddMarkupContent(114, SpinnerMarkup);
            __builder.AddMarkupContent(115, BannerStyles);
            return;
        }

        // Güncelleme şeridi
        if (_update is { Availability: UpdateAvailability.Available or UpdateAvailability.Required })
        {
            var required = _update.Availability == UpdateAvailability.Required;
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "update-banner " + (required ? "update-banner--required" : ""));
            __builder.OpenElement(2, "span");
            __builder.AddAttribute(3, "class", "update-banner__text");
            if (required)
                __builder.AddContent(4, string.Format(
                    Localizer.Get("This version is no longer supported. Update to continue (version {0})."),
                    _update.LatestVersion));
            else
                __builder.AddContent(5, string.Format(
                    Localizer.Get("New version available: {0} (installed: {1})."),
                    _update.LatestVersion, _update.InstalledVersion));
            __builder.CloseElement();

            // _updating is reset only when DownloadAndInstallAsync returns false, so after a
            // successful install the busy label remains.
            if (_updating)
            {
                __builder.OpenElement(6, "span");
                __builder.AddAttribute(7, "class", "update-banner__cta update-banner__cta--busy");
                __builder.AddContent(8, Localizer.Get("Downloading…"));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(9, "button");
                __builder.AddAttribute(10, "type", "button");
                __builder.AddAttribute(11, "class", "update-banner__cta");
                __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InstallUpdateAsync));
                __builder.AddContent(13, Localizer.Get("Download and install"));
                __builder.CloseElement();

                // A required update offers no "Later" button, so the banner can only be cleared by
                // installing.
                if (!required)
                {
                    __builder.OpenElement(14, "button");
                    __builder.AddAttribute(15, "type", "button");
                    __builder.AddAttribute(16, "class", "update-banner__dismiss");
                    __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissUpdate));
                    __builder.AddContent(18, Localizer.Get("Later"));
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }

        // Okuma Modu şeridi
        if (_readOnly && !_readOnlyDismissed)
        {
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "ro-license-banner");
            __builder.OpenElement(21, "span");
            __builder.AddAttribute(22, "class", "ro-license-banner__text");
            __builder.AddContent(23, _readOnlyIsTrial
                ? Localizer.Get("Your trial period has ended. Your data is read-only — you can view and export it.")
                : Localizer.Get("Your subscription has ended. Your data is read-only — you can view and export it."));
            __builder.CloseElement();
            __builder.AddMarkupContent(24, "\r\n            ");
            __builder.OpenElement(25, "a");
            __builder.AddAttribute(26, "class", "ro-license-banner__link");
            // Export points at the transfer page so read-only users can still take their data out.
            __builder.AddAttribute(27, "href", "/" + TransferRoute);
            __builder.AddMarkupContent(28, "<i class=\"bi bi-box-arrow-up me-1\"></i>");
            __builder.AddContent(29, Localizer.Get("Export Data"));
            __builder.CloseElement();

            // With purchase links disabled, a plain hint replaces the external Buy/Renew link.
            if (!Store.NoPurchaseLinks)
            {
                __builder.OpenElement(30, "a");
                __builder.AddAttribute(31, "class", "ro-license-banner__cta");
                __builder.AddAttribute(32, "href", "https://www.alsanex.example/renew?product=logistic");
                __builder.AddAttribute(33, "target", "_blank");
                __builder.AddAttribute(34, "rel", "noopener");
                __builder.AddContent(35, _readOnlyIsTrial ? Localizer.Get("Buy") : Localizer.Get("Renew"));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(36, "span");
                __builder.AddAttribute(37, "class", "ro-license-banner__hint");
                __builder.AddContent(38, Localizer.Get("You can manage your subscription from your Alsanex account."));
                __builder.CloseElement();
            }

            __builder.OpenElement(39, "button");
            __builder.AddAttribute(40, "type", "button");
            __builder.AddAttribute(41, "class", "ro-license-banner__close");
            __builder.AddAttribute(42, "aria-label", Localizer.Get("Close"));
            // EventCallback re-renders after the handler, so setting the flag is enough to hide
            // the banner.
            __builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _readOnlyDismissed = true));
            __builder.AddMarkupContent(44, "×");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Bekleyen bulut geçişi şeridi
        if (_migrationPending)
        {
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "ro-license-banner");
            __builder.OpenElement(47, "span");
            __builder.AddAttribute(48, "class", "ro-license-banner__text");
            // The wording depends on the path. When linking is possible the app keeps working on
            // device data. When it is not, ApplyReadOnlyAsync has made the app read-only.
            __builder.AddContent(49, LinkService.CanLink
                ? Localizer.Get("Your account has been switched to cloud mode but your data is still on this device. The app is currently working with the data on the device — transfer your data to move to the cloud.")
                : Localizer.Get("Your data has not been moved to the cloud yet, so the web app is read-only. Open the desktop app and run Settings → Database Transfer → Move to cloud."));
            __builder.CloseElement();

            if (LinkService.CanLink)
            {
                // _isAuthed is written only by EnforceAsync, which runs only when CanLink is true,
                // the same condition that guards this branch.
                if (_isAuthed)
                {
                    __builder.OpenElement(50, "a");
                    __builder.AddAttribute(51, "class", "ro-license-banner__cta");
                    __builder.AddAttribute(52, "href", "/" + TransferRoute);
                    __builder.AddContent(53, Localizer.Get("Transfer Data"));
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(54, "span");
                    __builder.AddAttribute(55, "class", "ro-license-banner__cta ro-license-banner__cta--disabled");
                    __builder.AddAttribute(56, "aria-disabled", "true");
                    __builder.AddContent(57, Localizer.Get("Transfer Data"));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(58, "\r\n                    ");
                    __builder.OpenElement(59, "span");
                    __builder.AddAttribute(60, "class", "ro-license-banner__hint");
                    __builder.AddContent(61, Localizer.Get("Sign in first to transfer your data."));
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }

        // Özel veritabanı bağlı değil: yerel veriyle çalışılıyor
        if (_customDbNotice != null)
        {
            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", "ro-license-banner");
            __builder.OpenElement(64, "span");
            __builder.AddAttribute(65, "class", "ro-license-banner__text");
            __builder.AddContent(66, Localizer.Get("Your shared database is not connected on this device — you are working on this device's local data. Set up the connection in Settings → Data Transfer."));
            __builder.CloseElement();
            __builder.AddMarkupContent(67, "\r\n            ");
            __builder.OpenElement(68, "a");
            __builder.AddAttribute(69, "class", "ro-license-banner__link");
            __builder.AddAttribute(70, "href", "/" + TransferRoute);
            __builder.AddMarkupContent(71, "<i class=\"bi bi-database-gear me-1\"></i>");
            __builder.AddContent(72, Localizer.Get("Data Transfer"));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // The blocking card is skipped on the transfer page so the user can reach the settings
        // that fix the connection; there, control falls through to the self-hosted check and then
        // to the page content.
        if (_customDbError != null && !IsRoute(CurrentPath(), TransferRoute))
        {
            __builder.OpenElement(73, "div");
            __builder.AddAttribute(74, "class", "d-flex justify-content-center align-items-center p-4");
            __builder.AddAttribute(75, "style", "min-height:100vh");
            __builder.OpenElement(76, "div");
            __builder.AddAttribute(77, "class", "card shadow-sm");
            __builder.AddAttribute(78, "style", "max-width:560px;");
            __builder.OpenElement(79, "div");
            __builder.AddAttribute(80, "class", "card-body p-4");
            __builder.OpenElement(81, "h5");
            __builder.AddAttribute(82, "class", "fw-bold mb-3");
            __builder.AddMarkupContent(83, "<i class=\"bi bi-database-exclamation me-2 text-warning\"></i>");
            __builder.AddContent(84, Localizer.Get("Your database could not be opened"));
            __builder.CloseElement();
            __builder.AddMarkupContent(85, "\r\n                    ");
            __builder.OpenElement(86, "p");
            __builder.AddAttribute(87, "class", "mb-3");
            // The localized explanation comes from the error code's prefix, and the raw code is
            // shown underneath for diagnosis.
            __builder.AddContent(88, CustomDbErrorMessage(_customDbError));
            __builder.CloseElement();

            // DatabaseConfig decides per error whether offering the transfer page makes sense;
            // without it only the explanation is shown.
            if (DatabaseConfig.AllowsTransferEscape(_customDbError))
            {
                __builder.OpenElement(89, "a");
                __builder.AddAttribute(90, "class", "btn btn-primary btn-sm mb-3");
                __builder.AddAttribute(91, "href", "/" + TransferRoute);
                __builder.AddMarkupContent(92, "<i class=\"bi bi-database-gear me-1\"></i>");
                __builder.AddContent(93, Localizer.Get("Open Settings → Data Transfer"));
                __builder.CloseElement();
            }

            __builder.OpenElement(94, "p");
            __builder.AddAttribute(95, "class", "text-muted small mb-0 font-monospace");
            __builder.AddContent(96, _customDbError);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (_selfHostedBlocked)
        {
            __builder.OpenElement(97, "div");
            __builder.AddAttribute(98, "class", "d-flex justify-content-center align-items-center p-4");
            __builder.AddAttribute(99, "style", "min-height:100vh");
            __builder.OpenElement(100, "div");
            __builder.AddAttribute(101, "class", "card shadow-sm");
            __builder.AddAttribute(102, "style", "max-width:560px;");
            __builder.OpenElement(103, "div");
            __builder.AddAttribute(104, "class", "card-body p-4");
            __builder.OpenElement(105, "h5");
            __builder.AddAttribute(106, "class", "fw-bold mb-3");
            __builder.AddMarkupContent(107, "<i class=\"bi bi-cloud-slash me-2 text-warning\"></i>");
            __builder.AddContent(108, Localizer.Get("This account now runs on your own server"));
            __builder.CloseElement();
            __builder.AddMarkupContent(109, "\r\n                    ");
            __builder.OpenElement(110, "p");
            __builder.AddAttribute(111, "class", "mb-0");
            __builder.AddContent(112, Localizer.Get("Your data has moved to your own database, which this website cannot reach. Please continue from the Alsanex app on your device. Anything shown here would be an outdated copy from before the move."));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // Reached when no blocking card applies; banners above still render in front of the
            // content.
            __builder.AddContent(113, ChildContent);
        }

        // Styles are emitted after every full render so all banner classes are defined whichever
        // branches ran.
        __builder.AddMarkupContent(115, BannerStyles);
    }

    /// <summary>
    /// Matches by ordinal prefix, so codes carrying trailing detail still map; e.g.
    /// "SCHEMA_VERSION_MISMATCH: 7&gt;5" gives the version message, and any unrecognized code falls
    /// through to the generic unreachable-server message.
    /// </summary>
    private static string CustomDbErrorMessage(string error)
    {
        if (error.StartsWith("SCHEMA_NOT_INITIALIZED", StringComparison.Ordinal))
            return Localizer.Get("This database has not been set up for Alsanex yet. Run Settings → Data Transfer on the device that owns the data to install the schema, then open the app on this device.");
        if (error.StartsWith("SCHEMA_VERSION_MISMATCH", StringComparison.Ordinal))
            return Localizer.Get("This app version is older than your shared database. Update this device to the same version as the others — an older version must not write to the shared database.");
        if (error.StartsWith("SCHEMA_UPGRADE_FAILED", StringComparison.Ordinal))
            return Localizer.Get("Your shared database needs a one-time upgrade, but this device could not apply it. The database user needs permission to create tables (CREATE). Ask your database administrator to grant it, then reopen the app.");
        return Localizer.Get("Your database could not be reached. Check that the server is running and that this device is on the same network, then try again.");
    }

    /// <summary>
    /// True once the linking path allows the current route to render; false shows the spinner.
    /// </summary>
    private bool _ready;
    /// <summary>
    /// Cached once true; while false, EnforceAsync asks AuthService again on every navigation.
    /// </summary>
    private bool _bootstrapped;
    /// <summary>
    /// Guards the one-time database-mode block in EnforceAsync; it is set before that work runs, so
    /// a failure part-way is not retried.
    /// </summary>
    private bool _dbApplied;
    private bool _readOnly;
    private bool _readOnlyIsTrial;
    private bool _readOnlyDismissed;
    /// <summary>
    /// Holds the last update check result only when an update is offered.
    /// </summary>
    private UpdateInfo? _update;
    private bool _updating;
    private bool _isAuthed;
    /// <summary>
    /// Written by both enforcement paths and cleared by any MigrationNotice change.
    /// </summary>
    private bool _migrationPending;
    /// <summary>
    /// Non-null means the custom database substage was blocking; it holds the substage code itself.
    /// </summary>
    private string? _customDbError;
    private bool _selfHostedBlocked;

    /// <summary>Ayarlar ▸ Veri Transferi rotası.</summary>
    private const string TransferRoute = "settings/database-transfer";

    private string? _customDbNotice;

    /// <summary>
    /// Both subscriptions are removed in Dispose.
    /// </summary>
    protected override void OnInitialized()
    {
        Nav.LocationChanged += OnLocationChanged;
        MigrationNotice.Changed += OnMigrationNoticeChanged;
    }

    /// <summary>
    /// Any change notification clears the pending banner regardless of its content. InvokeAsync is
    /// needed because the event may be raised off the renderer's context.
    /// </summary>
    private async void OnMigrationNoticeChanged()
    {
        _migrationPending = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The check runs only after the first render, so it never delays the initial page, and only on
    /// devices that can link.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && LinkService.CanLink)
            await CheckForUpdateAsync();
    }

    /// <summary>
    /// A failed check or a result that offers no update leaves _update unchanged.
    /// </summary>
    private async Task CheckForUpdateAsync()
    {
        // Best-effort — güncelleme kontrolündeki bir hata oturumu etkilememeli.
        try
        {
            var info = await Update.CheckAsync();
            if (info.Availability is UpdateAvailability.Available or UpdateAvailability.Required)
            {
                _update = info;
                await InvokeAsync(StateHasChanged);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The busy state is rendered before the download starts, so the button cannot be pressed again
    /// while it runs.
    /// </summary>
    private async Task InstallUpdateAsync()
    {
        if (_update is null) return;
        _updating = true;
        await InvokeAsync(StateHasChanged);

        var installed = await Update.DownloadAndInstallAsync(_update);
        if (!installed)
        {
            _updating = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// CheckForUpdateAsync runs only on first render, so a dismissed update stays hidden until the
    /// component is created again.
    /// </summary>
    private void DismissUpdate() => _update = null;

    /// <summary>
    /// The heartbeat runs before EnforceAsync so that EnforceAsync reads the entitlement only after
    /// any license clearing or cache invalidation the heartbeat triggered.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (LinkService.CanLink)
        {
            await RunStartupHeartbeatAsync();
            await EnforceAsync();
        }
        else
            await ApplyReadOnlyAsync();
    }

    /// <summary>
    /// Bulut DB modunda verinin bulutta mı yoksa hâlâ bu cihazda mı olduğunu
    /// çözer. Geçiş bekliyorsa null döner; aksi halde depoda kayıtlı değeri ya da
    /// veri konumundan çıkarılan modu döner ve sonucu depoya yazar. Bulut
    /// istemcisi yoksa ya da kontrol başarısız olursa mod olduğu gibi döner.
    /// </summary>
    private async Task<string?> ResolveMigrationCompletedAsync(string dbMode)
    {
        var ent = await EntitlementSvc.GetAsync();
        // A pending flag from the entitlement wins over any stored marker, so pending returns null
        // before storage is read.
        if (ent.CloudMigrationPending) return null;

        var stored = await Storage.GetAsync("alsanex.migration.completed");
        // A previously stored marker short-circuits the data probes on later starts.
        if (!string.IsNullOrEmpty(stored)) return stored;

        // Without a registered API client the mode is returned unverified and nothing is stored.
        if (Services.GetService(typeof(IDataApiClient)) is not IDataApiClient api)
            return dbMode;

        try
        {
            await using var cloud = new ApiMigrationSource(api);
            // The local SQLite file is probed only when the cloud has no data, so one remote check
            // is enough when data is already in the cloud.
            var cloudHas = await DataLocationResolver.HasDataAsync(cloud);
            var localHas = false;
            if (!cloudHas)
            {
                await using var local = new SqliteFileMigrationSource(DatabaseConfig.LocalSqliteConnectionString);
                localHas = await DataLocationResolver.HasDataAsync(local);
            }
            var state = DataLocationResolver.Decide(cloudHas, localHas);
            // A Pending decision is not stored, so the probes run again the next time the mode is
            // applied.
            if (state == MigrationState.Pending) return null;

            await Storage.SetAsync("alsanex.migration.completed", dbMode);
            return dbMode;
        }
        catch
        {
            // Any probe failure returns the mode without storing it, leaving the question open for
            // a later start.
            return dbMode;
        }
    }

    /// <summary>
    /// Açılışta lisans heartbeat'ini bir kez çalıştırır: hesap devre dışı
    /// bırakıldıysa lisans temizlenir, başarılıysa entitlement önbelleği
    /// geçersiz kılınır. Heartbeat'e ulaşılamazsa (offline), önbellekteki
    /// entitlement geçerli sayılmaya devam eder.
    /// </summary>
    private async Task RunStartupHeartbeatAsync()
    {
        // All failures, including being offline, are swallowed so the cached entitlement keeps
        // deciding access.
        try
        {
            var outcome = await Heartbeat.CheckAsync();
            if (outcome == HeartbeatOutcome.Deactivated)
            {
                await EntitlementSvc.ClearLicenseAsync();
                return;
            }
            if (outcome == HeartbeatOutcome.Ok)
                EntitlementSvc.Invalidate();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Also fires for the redirects this component issues itself, so after Gate or the login
    /// redirect lands, enforcement runs again on the new path and flips _ready.
    /// </summary>
    private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        if (LinkService.CanLink)
        {
            await EnforceAsync();
        }
        else
            await ApplyReadOnlyAsync();

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Cihaz hesap bağlayamıyorsa entitlement durumunu okur: Okuma Modu,
    /// bekleyen bulut geçişi ya da kendi sunucusuna taşınmış bir hesap
    /// salt okunur güvenlik ağına aktarılır.
    /// </summary>
    private async Task ApplyReadOnlyAsync()
    {
        // On failure the previous flags stay as they were.
        try
        {
            var ent = await EntitlementSvc.GetAsync();
            // Unlike EnforceAsync, this path derives the pending state from the entitlement flag
            // rather than from a database-mode substage.
            _migrationPending = ent.CloudMigrationRequired && !MigrationNotice.Completed;
            // Bağlı hesap bulut DB modunda değilse veri bu sitenin ulaşamadığı bir sunucudadır.
            _selfHostedBlocked = ent.IsLinked && !ent.IsCloudDbMode;

            _readOnly = ent.IsReadOnly;
            _readOnlyIsTrial = ent.IsTrial;
            // The shared read-only state combines all three causes here, while DataLite.ReadOnly
            // is left untouched on this path.
            ReadOnlyState.IsReadOnly = ent.IsReadOnly || _migrationPending || _selfHostedBlocked;
        }
        catch
        {
        }
    }

    private async Task EnforceAsync()
    {
        if (!LinkService.CanLink) return;

        try
        {
            var ent = await EntitlementSvc.GetAsync();

            // Okuma Modu: yazma uçları reddedilir.
            _readOnly = ent.IsReadOnly;
            _readOnlyIsTrial = ent.IsTrial;
            // Re-evaluated on every navigation, so a renewed subscription lifts read-only mode on
            // the next page change.
            DataLite.ReadOnly = ent.IsReadOnly;
            ReadOnlyState.IsReadOnly = ent.IsReadOnly;

            // Veri yolu kararı bir kez uygulanır.
            if (!_dbApplied && ent.IsLinked)
            {
                _dbApplied = true;

                // The stored connection is loaded only when no custom connection is configured
                // yet, so an existing one is not overwritten.
                if (ent.DbMode == "custom" && DatabaseConfig.CustomConnectionString == null)
                {
                    var provider = await Storage.GetAsync("alsanex.customdb.provider");
                    var connectionString = await Storage.GetAsync("alsanex.customdb.cs");
                    DatabaseConfig.SetCustomConnection(provider, connectionString);
                }

                // For the two MySQL modes the migration marker is resolved first; null means data
                // is still pending on the device.
                if (ent.DbMode is "central-mysql" or "private-mysql")
                    DatabaseConfig.SetMigrationCompleted(await ResolveMigrationCompletedAsync(ent.DbMode));

                // ApplyDbMode reports a substage code instead of throwing; anything other than
                // "SUCCESS" is logged to standard error and then classified below.
                var substage = DatabaseConfig.ApplyDbMode(ent.DbMode);
                if (substage != "SUCCESS")
                    Console.Error.WriteLine($"[EntitlementGate] DB modu uygulanamadı (dbMode={ent.DbMode}): {substage}");

                // Özel sunucu açılamıyorsa engelleyici hata kartı, engellemiyorsa uyarı şeridi gösterilir.
                if (ent.DbMode == "custom")
                {
                    // At most one of error and notice is set: a blocking substage goes to the
                    // error card, a non-blocking failure to the notice banner, and SUCCESS clears
                    // both.
                    _customDbError = DatabaseConfig.IsCustomDbBlocking(substage) ? substage : null;
                    _customDbNotice = _customDbError is null && substage != "SUCCESS" ? substage : null;
                }

                _migrationPending = substage == "MIGRATION_PENDING" && !MigrationNotice.Completed;
                // The API data provider is used only for the two MySQL modes and only when no
                // migration is pending; otherwise local data stays in use.
                DataProviderMode.UseApi = !_migrationPending && (ent.DbMode is "central-mysql" or "private-mysql");

                // Backups are not started while a blocking custom database error is shown.
                if (LinkService.CanLink && _customDbError == null)
                    await BackupScheduler.StartAsync();
            }

            // After the one-time block, this method can only clear the pending flag, never set it
            // again.
            if (_migrationPending && (MigrationNotice.Completed || !ent.CloudMigrationRequired))
                _migrationPending = false;

            // İlk açılışta veritabanı hazır mı: Yönetici hesabı kaydedilmiş mi.
            if (!_bootstrapped && ent.IsLinked)
                _bootstrapped = await AuthService.HasAnyUserAsync();

            // E.g. "Login/?next=a#top" splits to "Login/", trims to "Login", and then matches
            // "login" case-insensitively.
            var path = Nav.ToBaseRelativePath(Nav.Uri)
                .Split('?', '#')[0].Trim('/');

            // 1) Cihaz henüz bir müşteri hesabına bağlanmamış → hesap bağlama.
            if (!ent.IsLinked)
            {
                // Every other route, including the public ones, is redirected to linking until the
                // device is linked.
                Gate(path, LinkRoute);
                return;
            }

            // 2) Bağlı ama Yönetici yok → Kurulum.
            if (!_bootstrapped)
            {
                Gate(path, SetupRoute);
                return;
            }

            // 3) Hazır: oturum kontrolü.
            var authState = await Auth.GetAuthenticationStateAsync();
            var authed = authState.User.Identity?.IsAuthenticated == true;
            _isAuthed = authed;
            if (authed)
            {
                // Signed-in users are sent away from linking, setup and login. _ready is still
                // set, and the location change then re-runs enforcement for "/".
                if (IsRoute(path, LinkRoute) || IsRoute(path, SetupRoute) || IsRoute(path, "login"))
                    Nav.NavigateTo("/", replace: true);
                _ready = true;
            }
            else if (IsPublic(path))
            {
                // Public pages render without a session.
                _ready = true;
            }
            else
            {
                _ready = false;
                // Replacing the history entry keeps the blocked page out of back navigation; the
                // spinner shows until the login route, which is public, is reached.
                Nav.NavigateTo("/login", replace: true);
            }
        }
        catch
        {
            // Any failure in the steps above falls back to a session check alone, with no linking
            // or setup gating, so a broken entitlement lookup does not lock out a signed-in user.
            var path = CurrentPath();
            bool authed;
            try
            {
                var authState = await Auth.GetAuthenticationStateAsync();
                authed = authState.User.Identity?.IsAuthenticated == true;
            }
            catch
            {
                // A failing authentication lookup is treated as signed out.
                authed = false;
            }
            _isAuthed = authed;

            if (authed || IsPublic(path))
            {
                _ready = true;
            }
            else
            {
                _ready = false;
                Nav.NavigateTo("/login", replace: true);
            }
        }
    }

    /// <summary>
    /// Allows rendering only on the required route; any other path is replaced by that route and
    /// shows the spinner until the resulting location change re-runs enforcement.
    /// </summary>
    private void Gate(string path, string route)
    {
        if (IsRoute(path, route))
        {
            _ready = true;
        }
        else
        {
            _ready = false;
            Nav.NavigateTo("/" + route, replace: true);
        }
    }

    private static bool IsPublic(string path) =>
        Array.Exists(PublicRoutes, r => string.Equals(path, r, StringComparison.OrdinalIgnoreCase));

    private static bool IsRoute(string path, string route) =>
        string.Equals(path, route, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Uses the same normalization as EnforceAsync, so route comparisons behave the same in both
    /// places.
    /// </summary>
    private string CurrentPath() =>
        Nav.ToBaseRelativePath(Nav.Uri).Split('?', '#')[0].Trim('/');

    /// <summary>
    /// Unsubscribing stops the navigation manager and migration notice from calling handlers on a
    /// disposed component.
    /// </summary>
    public void Dispose()
    {
        Nav.LocationChanged -= OnLocationChanged;
        MigrationNotice.Changed -= OnMigrationNoticeChanged;
    }
}
