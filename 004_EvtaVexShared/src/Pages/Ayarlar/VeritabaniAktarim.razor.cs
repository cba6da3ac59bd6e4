/*
 * Drives the data transfer settings page: exporting business data as a zip, copying this device's
 * data into a user-supplied MySQL or MSSQL database, and moving data between the device's SQLite
 * file and the cloud API. OnInitializedAsync reads the entitlement to decide which of these are
 * offered. For cloud accounts on the desktop host it also probes where rows and blobs currently
 * live. Each transfer builds a source and a target and hands them to MigrationEngine with a
 * Progress reporter that re-renders the page. Successful transfers then record the new state in
 * Storage and DatabaseConfig and confirm it with the licence service.
 */
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using EvtaVex.Shared.Data;
using Alsanex.Storage;
using Alsanex.Storage.MySql;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Services.Migration;

namespace EvtaVex.Shared.Pages.Ayarlar;

[Authorize]
[Route("/settings/database-transfer")]
public partial class VeritabaniAktarim : ComponentBase
{
    /// <summary>
    /// Device-side data API bridge. Present only in the desktop host — the web-hosted
    /// app has no local database to read, so the custom database transfer is hidden there.
    /// </summary>
    private IDataApiClient? DataApi => Services.GetService<IDataApiClient>();

    /// <summary>Store for photos and files.</summary>
    private IObjectStore? ObjectStore => Services.GetService<IObjectStore>() as IObjectStore;

    private bool isDeviceHost => DataApi is not null;
    /// <summary>
    /// True while a connection test or a custom database transfer runs, so the page can block
    /// starting a second one.
    /// </summary>
    private bool busy => testing || transferring;
    private string selectedType = string.Empty;
    private string connectionString = string.Empty;
    /// <summary>
    /// The two provider names CreateTarget and GetPlaceholder recognise; any other value makes
    /// CreateTarget throw.
    /// </summary>
    private static readonly string[] dbTypes = ["MySQL", "MSSQL"];

    private bool testing;
    private bool transferring;
    private bool confirmTransfer;
    private bool? testOk;
    private string? testMsg;
    private MigrationProgress? progress;
    private string? resultMsg;
    private bool resultOk;
    private bool hasCustomDb;
    /// <summary>
    /// Sent with the cutover consent record in TransferAsync before the target database is touched.
    /// </summary>
    internal const string CutoverConsentTextVersion = "cutover-uyari v1.0";
    private bool customDbPending;
    private bool canExport;
    private ExportFormat exportFormat;
    private bool exporting;
    private bool canCloudTransfer;
    private bool isCloudAccount;
    private bool cloudHasData;
    private bool localHasData;

    // Cloud ↔ Local object counters, fetched with the data location probe.
    private long PendingObjectCount => cloudDirection == "up" ? localObjectCount : cloudObjectCount;
    private long PendingObjectBytes => cloudDirection == "up" ? localObjectBytes : cloudObjectBytes;

    private static string HumanSize(long bytes)
    {
        // Zero and negative sizes both print as "0 MB" instead of a negative figure.
        if (bytes <= 0) return "0 MB";
        var mb = bytes / 1048576.0;
        // Sizes under 1024 MB print in MB with a floor of 0.1, so a 5-byte total reads "0.1 MB"
        // and 524288 bytes reads "0.5 MB". Larger sizes switch to GB, so 2147483648 bytes (2048
        // MB) reads "2 GB".
        return mb < 1024 ? $"{Math.Max(mb, 0.1):0.#} MB" : $"{mb / 1024:0.#} GB";
    }

    /// <summary>
    /// Maps the migration engine's table names to localized labels; any table not listed shows its
    /// raw name.
    /// </summary>
    private static string TableLabel(string table) => table switch
    {
        "Customers"          => EvtaVex.Shared.Resources.Localization.Localizer.Get("Customers"),
        "CompanyBranches"    => EvtaVex.Shared.Resources.Localization.Localizer.Get("Branches"),
        "StockCards"         => EvtaVex.Shared.Resources.Localization.Localizer.Get("Products"),
        "OrderLines"         => EvtaVex.Shared.Resources.Localization.Localizer.Get("Order lines"),
        "ShipmentOrders"     => EvtaVex.Shared.Resources.Localization.Localizer.Get("Shipment orders"),
        "ShipmentOrderLines" => EvtaVex.Shared.Resources.Localization.Localizer.Get("Shipment order lines"),
        "LoadingOrders"      => EvtaVex.Shared.Resources.Localization.Localizer.Get("Loading orders"),
        "LoadingOrderLines"  => EvtaVex.Shared.Resources.Localization.Localizer.Get("Loading order lines"),
        "Barcodes"           => EvtaVex.Shared.Resources.Localization.Localizer.Get("Barcodes"),
        "Invoices"           => EvtaVex.Shared.Resources.Localization.Localizer.Get("Invoices"),
        "InvoiceLines"       => EvtaVex.Shared.Resources.Localization.Localizer.Get("Invoice lines"),
        "FileObjects"        => EvtaVex.Shared.Resources.Localization.Localizer.Get("Attachments"),
        _                    => table
    };

    // ── data location probing ───────────────────────────────────────────────

    private bool probing = true;
    private string cloudDirection = string.Empty;   // "" | "up" (local → cloud) | "down" (cloud → local)
    /// <summary>
    /// Filled after a cloud transfer with only the overwrite entries whose Total is above zero, and
    /// cleared whenever the direction changes.
    /// </summary>
    private List<MigrationOverwrite> cloudOverwrites = new();

    private async Task ProbeDataLocationAsync(string dbMode)
    {
        probing = true;
        try
        {
            // The completion marker holds the db mode that was migrated, so it only counts as
            // complete for the same mode, compared case-insensitively.
            migrationCompleted = string.Equals(
                await Storage.GetAsync("alsanex.migration.completed"),
                dbMode, StringComparison.OrdinalIgnoreCase);

            var localPath = DatabaseConfig.LocalSqliteConnectionString;
            var companyId = await CurrentCompanyIdAsync();
            // The local source is opened without an object store and scoped to the user's company;
            // both sources are disposed when the try block ends.
            await using var local = new SqliteFileMigrationSource(localPath, null, companyId);
            localHasData = await DataLocationResolver.HasDataAsync(local);
            // The DataApi null-forgiving access holds because this method is only reached when
            // canCloudTransfer, which requires DataApi, is true.
            await using var cloud = new ApiMigrationSource(DataApi!);
            cloudHasData = await DataLocationResolver.HasDataAsync(cloud);

            // Blob counts are shown before the user commits to a cloud transfer — the
            // button alone tells them nothing about how much physical data is involved.
            var localObjects = await local.CountObjectsAsync();
            localObjectCount = localObjects.Count;
            localObjectBytes = localObjects.Bytes;

            var cloudObjects = await cloud.CountObjectsAsync();
            cloudObjectCount = cloudObjects.Count;
            cloudObjectBytes = cloudObjects.Bytes;
        }
        catch (Exception ex)
        {
            // Can't tell where the data is — treat both sides as empty and report it.
            localHasData = false;
            cloudHasData = false;
            // All four blob counters are reset together so the pending-size display never mixes a
            // stale count with a fresh failure.
            localObjectCount = localObjectBytes = cloudObjectCount = cloudObjectBytes = 0;
            Notify.ShowError(EvtaVex.Shared.Resources.Localization.Localizer.Get("Could not determine where your data is.")
                + " (" + ex.Message + ")");
        }
        finally { probing = false; }
    }

    private async Task<string> CurrentCompanyIdAsync()
    {
        var auth = await AuthStateProvider.GetAuthenticationStateAsync();
        // The user id comes from the "sub" claim; without it no lookup is made and the company id
        // is empty.
        var userId = auth.User.FindFirst("sub")?.Value ?? string.Empty;
        if (string.IsNullOrEmpty(userId)) return string.Empty;
        return (await AuthService.GetUserByIdAsync(userId))?.CompanyId ?? string.Empty;
    }

    private async Task<bool> IsOwnerOrAdminAsync()
    {
        var user = (await AuthStateProvider.GetAuthenticationStateAsync()).User;
        // Accepts the role from the short "role" claim first, then from the long-form role claim
        // type.
        var role = user.FindFirst("role")?.Value
                   ?? user.FindFirst("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")?.Value;
        if (role is "CompanyAdmin" or "SystemAdmin") return true;

        // When the claims carry no admin role, the stored user record's role name decides instead.
        var userId = user.FindFirst("sub")?.Value ?? string.Empty;
        if (string.IsNullOrEmpty(userId)) return false;
        var app = await AuthService.GetUserByIdAsync(userId);
        return app is not null && app.RoleName is "CompanyAdmin" or "SystemAdmin";
    }

    // ── export ─────────────────────────────────────────────────────────────

    private async Task ExportAsync()
    {
        if (!canExport) return;

        exporting = true;
        try
        {
            var zip = await ExportSvc.ExportBusinessDataZipAsync(exportFormat);
            // A null zip means the export failed, and ExportSvc.LastError, when present, is
            // appended in parentheses to the error.
            if (zip is null)
            {
                var detail = string.IsNullOrEmpty(ExportSvc.LastError) ? "" : $" ({ExportSvc.LastError})";
                Notify.ShowError(EvtaVex.Shared.Resources.Localization.Localizer.Get("Export failed.") + detail);
                return;
            }

            // The browser-side download helper receives the file name, raw bytes and zip MIME
            // type. The export is logged only after this call returns.
            await JS.InvokeVoidAsync("downloadFileFromBytes", zip.FileName, zip.Bytes, "application/zip");
            await ExportPolicy.LogAsync(ExportScope.Database, 0);
            Notify.ShowSuccess(EvtaVex.Shared.Resources.Localization.Localizer.Get("Export successful."));
        }
        finally { exporting = false; }
    }

    // ── custom DB transfer ─────────────────────────────────────────────────

    private void SelectType(string dbType)
    {
        // Switching provider discards the connection string and every test, confirmation, result
        // and progress value, so a result from one provider is never shown under another.
        selectedType = dbType;
        connectionString = string.Empty;
        testOk = null;
        testMsg = null;
        confirmTransfer = false;
        resultMsg = null;
        progress = null;
    }

    private string GetPlaceholder() => selectedType switch
    {
        "MySQL" => "Server=localhost;Database=sevkiyat;Uid=root;Pwd=password;",
        "MSSQL" => "Server=localhost;Database=Sevkiyat;User Id=sa;Password=password;TrustServerCertificate=True;",
        _ => ""
    };

    private IMigrationTarget CreateTarget() => selectedType switch
    {
        "MySQL" => new MySqlMigrationTarget(new MySqlObjectStore(() => connectionString)),
        "MSSQL" => new MsSqlMigrationTarget(ObjectStore!),
        _ => throw new InvalidOperationException("UNSUPPORTED_PROVIDER")
    };

    private async Task TestAsync()
    {
        if (!isDeviceHost) return;
        if (string.IsNullOrWhiteSpace(connectionString)) return;
        // Clearing confirmTransfer means any earlier confirmation must be given again after a new
        // test.
        testing = true; testOk = null; testMsg = null; confirmTransfer = false; resultMsg = null;

        // The target is created outside the try, so the finally can always dispose it, on success
        // and on failure alike.
        var target = CreateTarget();
        try
        {
            await target.OpenAsync(connectionString);
            // A test only passes when the server both accepts the connection and allows writes;
            // any exception message is shown as the test result.
            await target.EnsureWritableAsync();
            testOk = true;
        }
        catch (Exception ex) { testOk = false; testMsg = ex.Message; }
        finally { await target.DisposeAsync(); testing = false; }
    }

    private async Task TransferAsync()
    {
        if (!hasCustomDb || !isDeviceHost) return;
        // Confirmation is one-shot: it is cleared as soon as a transfer is attempted, whatever the
        // outcome.
        confirmTransfer = false;

        // Data still in the cloud while the local copy is empty: transferring now would
        // copy an empty database over the real one. Pull the cloud data down first.
        if (customDbPending && cloudHasData && !localHasData)
        {
            resultOk = false;
            resultMsg = EvtaVex.Shared.Resources.Localization.Localizer.Get("Your data is still in the cloud. Download it to this device first (Local ↔ Cloud → Download to device), then run the transfer.");
            Notify.ShowError(resultMsg);
            return;
        }

        transferring = true; resultMsg = null; progress = null;

        var engine = new MigrationEngine();
        var target = CreateTarget();
        // Each report is stored and a re-render is queued through InvokeAsync; the returned task
        // is discarded, so reporting never waits for rendering.
        var reporter = new Progress<MigrationProgress>(p =>
        {
            progress = p;
            _ = InvokeAsync(StateHasChanged);
        });

        MigrationResult res;
        try
        {
            // Never wipe the target from an empty source.
            var source = new DataLiteMigrationSource(ObjectStore);
            // An empty source stops here, before consent is recorded or the target is opened, and
            // busy is cleared on this early return.
            if (!await DataLocationResolver.HasDataAsync(source))
            {
                transferring = false;
                resultOk = false;
                resultMsg = EvtaVex.Shared.Resources.Localization.Localizer.Get("The source database is empty — transfer cancelled so the target is not wiped.");
                Notify.ShowError(resultMsg);
                return;
            }

            // The target wipe may not run without a server record of the explicit
            // confirmation. If it cannot be recorded, the transfer never starts.
            var consent = await LicenseLink.RecordCutoverConsentAsync(
                CutoverConsentTextVersion, selectedType!.ToLowerInvariant());
            // Without a recorded consent the engine never runs, so the target database stays
            // untouched.
            if (!consent.Success)
            {
                transferring = false;
                resultOk = false;
                resultMsg = EvtaVex.Shared.Resources.Localization.Localizer.Get("Your confirmation could not be recorded, so the transfer was not started. Check your internet connection and try again — nothing has been changed.") + " (" + consent.Error + ")";
                Notify.ShowError(resultMsg);
                return;
            }

            res = await engine.RunAsync(source, target, connectionString!, reporter);
        }
        catch (Exception ex) { res = new MigrationResult(false, ex.Message); }
        transferring = false;

        if (!res.Ok)
        {
            resultOk = false;
            resultMsg = res.Error;
            Notify.ShowError(res.Error ?? EvtaVex.Shared.Resources.Localization.Localizer.Get("Transfer failed."));
            return;
        }

        // Example: 10 copied, 2 skipped and 1 failed blob give ", 12 files — 1 files could not be
        // transferred" appended to the success text.
        var objectNote = ObjectSummary(res.Objects);

        if (selectedType == "MySQL")
        {
            // Order matters: the provider and connection string are persisted and registered with
            // DatabaseConfig before ApplyDbMode switches to "custom". Any result other than
            // "SUCCESS" is shown as the reason the switch failed.
            await Storage.SetAsync("alsanex.customdb.provider", "mysql");
            await Storage.SetAsync("alsanex.customdb.cs", connectionString!);
            DatabaseConfig.SetCustomConnection("mysql", connectionString!);
            var r = DatabaseConfig.ApplyDbMode("custom");
            resultOk = r == "SUCCESS";
            resultMsg = r == "SUCCESS"
                ? EvtaVex.Shared.Resources.Localization.Localizer.Get("Transfer complete. The app is now connected to your own database.") + objectNote
                : EvtaVex.Shared.Resources.Localization.Localizer.Get("Transfer complete but could not switch:") + " " + r;

            // Switch the licence to self-hosted mode; retriable from this page.
            if (resultOk)
            {
                // The licence switch runs only after the local switch succeeded. On failure the
                // entitlement cache is still invalidated and the error replaces the success
                // message.
                var completed = await LicenseLink.CompleteCustomDbMigrationAsync();
                if (!completed.Success)
                {
                    resultMsg = EvtaVex.Shared.Resources.Localization.Localizer.Get("Your data was copied successfully, but switching your licence to self-hosted mode failed. Your data is safe in both places — please retry from this page.") + " (" + completed.Error + ")";
                    Notify.ShowError(resultMsg);
                    // Entitlement switch failed. resultMsg now holds the retry reason; skip any success toast.
                    EntitlementSvc.Invalidate();
                    return;
                }
                EntitlementSvc.Invalidate();
                Notify.ShowSuccess(resultMsg);
            }
        }
        else
        {
            // For MSSQL the data is copied but nothing is persisted and the db mode is not
            // switched; only a success message is given.
            resultOk = true;
            resultMsg = EvtaVex.Shared.Resources.Localization.Localizer.Get("Your data has been copied to MSSQL. Running the app on MSSQL will be enabled soon; self-hosted runtime currently supports MySQL.") + objectNote;
            Notify.ShowSuccess(EvtaVex.Shared.Resources.Localization.Localizer.Get("Data copied to MSSQL."));
        }
    }

    /// <summary>
    /// Object-blob outcome phrased for the user. An unsupported store is surfaced as a
    /// warning so photos are not silently left behind.
    /// </summary>
    private static string ObjectSummary(ObjectSyncSummary? objects)
    {
        // No summary means nothing is added. An unsupported store adds a warning, and zero objects
        // also add nothing.
        if (objects is null) return string.Empty;
        if (!objects.Supported) return ", " + EvtaVex.Shared.Resources.Localization.Localizer.Get("photos and files could not be transferred");
        if (objects.Total == 0) return string.Empty;

        // Skipped objects count as moved alongside copied ones; failures are reported separately
        // only when there are any.
        var moved = objects.Copied + objects.Skipped;
        var note = $", {moved} {EvtaVex.Shared.Resources.Localization.Localizer.Get("files")}";
        if (objects.Failed > 0) note += $" — {objects.Failed} {EvtaVex.Shared.Resources.Localization.Localizer.Get("files could not be transferred")}";
        return note;
    }

    /// <summary>
    /// Unknown phases show no label.
    /// </summary>
    private static string PhaseLabel(MigrationPhase phase) => phase switch
    {
        MigrationPhase.Connect => EvtaVex.Shared.Resources.Localization.Localizer.Get("Connecting"),
        MigrationPhase.Schema  => EvtaVex.Shared.Resources.Localization.Localizer.Get("Creating schema"),
        MigrationPhase.Copy    => EvtaVex.Shared.Resources.Localization.Localizer.Get("Copying"),
        MigrationPhase.Verify  => EvtaVex.Shared.Resources.Localization.Localizer.Get("Verifying"),
        MigrationPhase.Objects => EvtaVex.Shared.Resources.Localization.Localizer.Get("Transferring photos and files"),
        MigrationPhase.Done    => EvtaVex.Shared.Resources.Localization.Localizer.Get("Done"),
        _                      => string.Empty
    };

    private int ProgressPercent()
    {
        // Without progress or with no tables the bar stays at 0, which also avoids dividing by
        // zero.
        if (progress is null || progress.TableCount == 0) return 0;
        // Tables done + fraction of the current table, so the bar keeps moving even
        // during a large copy instead of jumping once per table.
        var tableFraction = progress.Total > 0
            ? progress.Copied / (double)progress.Total
            : 1.0;
        // Example: table index 2 of 4 with 500 of 1000 rows copied gives (2 + 0.5) / 4 × 100 =
        // 62.5, shown as 62. A table with no row total counts as fully done.
        var pct = (progress.TableIndex + tableFraction) / progress.TableCount * 100.0;
        return (int)Math.Clamp(pct, 0, 100);
    }

    // ── cloud ↔ local transfer ─────────────────────────────────────────────

    private bool migrationCompleted;          // true once data is fully on the cloud
    private bool cloudBusy;
    private bool cloudConfirm;
    private bool cloudResultOk;
    private MigrationProgress? cloudProgress;
    private string? cloudResultMsg;
    /// <summary>
    /// These four counters are filled by ProbeDataLocationAsync and read through PendingObjectCount
    /// and PendingObjectBytes.
    /// </summary>
    private long localObjectCount;            // counted while probing, before any user action
    private long localObjectBytes;
    private long cloudObjectCount;
    private long cloudObjectBytes;

    /// <summary>Photo/file transfer percentage — byte based when a total is known,
    /// otherwise by object count.</summary>
    private int ObjectProgressPercent()
    {
        if (cloudProgress is null) return 0;
        if (cloudProgress.BytesTotal > 0)
            return (int)Math.Clamp(cloudProgress.BytesDone * 100 / cloudProgress.BytesTotal, 0, 100);
        if (cloudProgress.ObjectsTotal <= 0) return 0;
        return (int)Math.Clamp(cloudProgress.ObjectsDone * 100 / cloudProgress.ObjectsTotal, 0, 100);
    }

    private void SelectCloudDirection(string dir)
    {
        // Changing direction clears the confirmation, the result, the progress and the overwrite
        // list from any earlier run.
        cloudDirection = dir;
        cloudConfirm = false;
        cloudResultMsg = null;
        cloudProgress = null;
        cloudOverwrites = new();
    }

    private int CloudProgressPercent()
    {
        if (cloudProgress is null) return 0;
        // Row progress of the current step takes precedence. Only when no row total is known does
        // it fall back to tables done, e.g. 3 of 12 tables gives 25.
        if (cloudProgress.Total > 0)
            return (int)Math.Min(100, cloudProgress.Copied * 100 / cloudProgress.Total);
        if (cloudProgress.TableCount <= 0) return 0;
        return (int)Math.Min(100, cloudProgress.TableIndex * 100 / cloudProgress.TableCount);
    }

    /// <summary>Copies data between this device and the cloud in the selected direction.</summary>
    private async Task RunCloudTransferAsync()
    {
        var api = DataApi;
        // Needs the device API bridge and a chosen direction; otherwise nothing is reset and
        // nothing runs.
        if (api is null || string.IsNullOrEmpty(cloudDirection)) return;
        cloudConfirm = false;
        cloudBusy = true; cloudResultMsg = null; cloudProgress = null;

        var localCs = DatabaseConfig.LocalSqliteConnectionString;
        var engine = new MigrationEngine();
        var reporter = new Progress<MigrationProgress>(p =>
        {
            cloudProgress = p;
            _ = InvokeAsync(StateHasChanged);
        });

        var store = ObjectStore;
        var companyId = await CurrentCompanyIdAsync();
        IMigrationSource source;
        IMigrationTarget target;
        string conn;
        if (cloudDirection == "up")
        {
            // Upload: the device's SQLite file, together with its object store and company scope,
            // is read and written to the cloud API, which needs no connection string.
            source = new SqliteFileMigrationSource(localCs, store, companyId);
            target = new ApiMigrationTarget(api);
            conn = string.Empty;
        }
        else
        {
            // Download: the cloud API is read and written into the local SQLite target, which is
            // given the local connection string.
            source = new ApiMigrationSource(api);
            target = new SqliteMigrationTarget(store, companyId);
            conn = localCs;
        }

        MigrationResult res;
        try { res = await engine.RunAsync(source, target, conn, reporter, default, true); }
        catch (Exception ex) { res = new MigrationResult(false, ex.Message); }

        // After a successful upload, the current db mode is stored as the completion marker in
        // both Storage and DatabaseConfig, and matches the check in ProbeDataLocationAsync.
        if (res.Ok && cloudDirection == "up")
        {
            var ent = await EntitlementSvc.GetAsync();
            await Storage.SetAsync("alsanex.migration.completed", ent.DbMode);
            DatabaseConfig.SetMigrationCompleted(ent.DbMode);
            migrationCompleted = true;

            // When the entitlement still marks a cloud migration as pending, the licence service
            // must confirm it before the notice is marked complete. A failure here only shows an
            // error; the transfer itself still reports success below.
            if (ent.CloudMigrationPending)
            {
                var completed = await LicenseLink.CompleteCloudMigrationAsync();
                if (completed.Success)
                {
                    EntitlementSvc.Invalidate();
                    MigrationNotice.MarkCompleted();
                }
                else
                {
                    Notify.ShowError(EvtaVex.Shared.Resources.Localization.Localizer.Get("Your data was copied to the cloud, but the web app could not be unlocked. Your data is safe in both places — please retry from this page.")
                        + " (" + completed.Error + ")");
                }
            }
            else
            {
                MigrationNotice.MarkCompleted();
            }
        }

        cloudBusy = false;
        cloudResultOk = res.Ok;
        // A null overwrite list becomes an empty one, and entries with no rows are dropped.
        cloudOverwrites = res.Overwrites?.Where(o => o.Total > 0).ToList() ?? new();

        if (res.Ok)
        {
            // After an upload the cloud is known to have data, and after a download the device is.
            // Otherwise each flag keeps its earlier value.
            cloudHasData = cloudDirection == "up" || cloudHasData;
            localHasData = cloudDirection != "up" || localHasData;
            // Row totals are summed across all tables; a null map counts as 0 rows.
            var rows = res.RowCounts?.Values.Sum() ?? 0;
            cloudResultMsg = $"{EvtaVex.Shared.Resources.Localization.Localizer.Get("Transfer completed.")} ({rows} {EvtaVex.Shared.Resources.Localization.Localizer.Get("rows")}{ObjectSummary(res.Objects)})";
            if (cloudDirection == "up")
                cloudResultMsg += " " + EvtaVex.Shared.Resources.Localization.Localizer.Get("Restart the app to start working on your cloud data.");
            Notify.ShowSuccess(cloudResultMsg);
        }
        else
        {
            cloudResultMsg = res.Error;
            Notify.ShowError(res.Error ?? EvtaVex.Shared.Resources.Localization.Localizer.Get("Transfer failed."));
        }
    }

    // ── init / helpers ─────────────────────────────────────────────────────

    protected override void OnInitialized()
    {
        // Breadcrumb trail: Dashboard, then Settings (linking to the units page), then this page.
        BreadcrumbService.Set(
            new(EvtaVex.Shared.Resources.Localization.Localizer.Get("Dashboard"), "/"),
            new(EvtaVex.Shared.Resources.Localization.Localizer.Get("Settings"), "/settings/units"),
            new(EvtaVex.Shared.Resources.Localization.Localizer.Get("Data Transfer"), "/settings/database-transfer"));
    }

    protected override async Task OnInitializedAsync()
    {
        // The entitlement decides whether a custom database transfer is allowed or still pending
        // before any user action.
        var ent = await EntitlementSvc.GetAsync();
        hasCustomDb = ent.HasCustomDbEntitlement;
        customDbPending = ent.CustomDbPending;
        // Owners and admins may export while the data is not yet on a self-hosted database.
        canExport = !ent.CustomDbMigrated && await IsOwnerOrAdminAsync();
        // Only the two cloud db modes, compared case-insensitively, count as a cloud account.
        isCloudAccount = string.Equals(ent.DbMode, "central-mysql", StringComparison.OrdinalIgnoreCase)
                         || string.Equals(ent.DbMode, "private-mysql", StringComparison.OrdinalIgnoreCase);
        // Cloud transfer also needs the device API bridge, so the web host never probes or offers
        // it.
        canCloudTransfer = isCloudAccount && DataApi is not null;

        if (canCloudTransfer)
            await ProbeDataLocationAsync(ent.DbMode);
    }

    private void RequestNewDb()
    {
        // The message is percent-encoded so its spaces and punctuation stay one query value in the
        // help ticket link.
        var msg = Uri.EscapeDataString(EvtaVex.Shared.Resources.Localization.Localizer.Get("I want to transfer to a different database."));
        Nav.NavigateTo($"/help/ticket?topic=Database&message={msg}");
    }
}
