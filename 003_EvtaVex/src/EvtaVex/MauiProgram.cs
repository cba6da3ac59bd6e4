using EvtaVex.Services;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Services.Licensing;
using EvtaVex.Shared.Services.Scanning;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Maui.Devices;

namespace EvtaVex;

/// <summary>
/// What MauiProgram.CreateMauiApp registers: every service the shell and the pages inject. The
/// start calls <see cref="RegisterServices"/>, and so do the tests, so both run through the same wiring.
/// </summary>
public static class MauiProgram
{
    public static IServiceCollection RegisterServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton(configuration);
        services.AddAuthorizationCore();
        services.AddLogging();

        // Host services (003), registered as MAUI would.
        services.AddSingleton<IStorageService, SecureStorageService>();
        services.AddSingleton<IFormFactor, FormFactor>();
        services.AddSingleton<IPhotoService, MauiPhotoService>();
        services.AddSingleton<ILicenseLinkService, LicenseClient>();

        // Licence.
        services.AddSingleton<LicenseVerifier>();
        services.AddSingleton<DataTokenVerifier>();
        services.AddSingleton<ISeatSecretClient, SeatSecretClient>();
        services.AddSingleton<ILicenseHeartbeatService, LicenseHeartbeatService>();
        // One device, one licence: every page scope reads the same entitlement (as MAUI's one WebView).
        services.AddSingleton<IEntitlement, EntitlementService>();
        services.AddSingleton<IMigrationNotice, MigrationNotice>();
        services.AddSingleton<IWindowsUpdateService, NoWindowsUpdateService>();

        // Local sign-in.
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<AppAuthStateProvider>();
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<AppAuthStateProvider>());

        // Shell.
        var idiom = DeviceInfo.Idiom.ToString();
        services.AddSingleton(new ShellOptions { Mobile = idiom is "Phone" or "Tablet" });
        services.AddSingleton(new StoreOptions());
        services.AddSingleton<IWindowLauncher, NoWindowLauncher>();
        services.AddScoped<IReadOnlyState, ReadOnlyState>();
        services.AddScoped<IPagePermissions, LocalPagePermissions>();
        services.AddScoped<NavContextProvider>();
        services.AddScoped<PhotoCacheService>();
        services.AddScoped<NotificationService>();
        services.AddScoped<BreadcrumbService>();
        services.AddScoped<PageActionService>();
        services.AddScoped<NavStateService>();
        services.AddScoped<LanguageService>();

        // Business data: each I*Data routed per call to the local or the cloud implementation.
        services.AddDataProviders();

        // Files and photos: the local store (data folder, or file_blobs on a custom
        // MySQL) or the cloud, chosen per call; the offline queue and its sender.
        services.AddSingleton<Alsanex.Storage.IImagePipeline, Alsanex.Storage.ImageProcessor>();
        services.AddSingleton<Alsanex.Storage.IObjectStore>(_ => new EvtaVex.Shared.Data.ModeRoutedObjectStore(
            new Alsanex.Storage.LocalFileObjectStore(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "files"))));
        services.AddSingleton<LocalFileService>();
        services.AddSingleton(_ => new EvtaVex.Shared.Services.Upload.UploadQueue(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "upload-queue")));
        services.AddSingleton<EvtaVex.Shared.Services.Upload.IUploadQueue>(
            sp => sp.GetRequiredService<EvtaVex.Shared.Services.Upload.UploadQueue>());
        services.AddScoped<ApiFileService>();
        services.AddScoped<IFileService, ModeRoutedFileService>();
        services.AddHostedService<EvtaVex.Shared.Services.Upload.UploadQueueWorker>();

        // Account (data wipe, account deletion), support tickets, AI assistant.
        services.AddScoped<IDataWipeService, DataWipeService>();
        services.AddScoped<IAccountDeletionService, AccountDeletionService>();
        services.AddScoped<SupportTicketService>();
        services.AddScoped<IAiAssistant, AiAssistantService>();

        // Operations pages — labels and PDFs, the scan page's input mode (camera in the page).
        services.AddSingleton<BarcodeService>();
        services.AddSingleton<IPDFService, PDFService>();
        services.AddSingleton<IBarcodeScanner, JsBarcodeScanner>();
        services.AddSingleton<ICameraPermission, BrowserCameraPermission>();
        services.AddScoped<ScanModeService>();

        // Master data and settings pages, list components.
        services.AddScoped<ViewModeService>();

        // Backup and database transfer.
        services.AddScoped<BackupService>();
        services.AddScoped<IBackupService>(sp => sp.GetRequiredService<BackupService>());
        services.AddScoped<IExportService, ExportService>();
        services.AddSingleton<IBackupScheduler, BackupScheduler>();
        // Documents, reports and the dashboard (Excel documents, the export permission and audit).
        services.AddScoped<IExcelService, ExcelService>();
        services.AddScoped<IExportPolicy, ExportPolicy>();

        return services;
    }
}
