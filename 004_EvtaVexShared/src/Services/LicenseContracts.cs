using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Services;

/// <summary>Cihazın lisans hakları; sonuç önbellekte tutulur.</summary>
public interface IEntitlement
{
    Task<Entitlement> GetAsync();
    Task<LinkedOwner> GetOwnerAsync();
    void Invalidate();
    Task ClearLicenseAsync();
}

/// <summary>Cihaz ↔ Alsanex hesabı bağlama (yalnız yerel uygulamada).</summary>
public interface ILicenseLinkService
{
    bool CanLink { get; }
    Task<LinkResult> LinkAsync();
    Task UnlinkAsync();
    Task<LinkResult> CompleteCustomDbMigrationAsync();
    Task<LinkResult> CompleteCloudMigrationAsync();
    Task<LinkResult> RecordCutoverConsentAsync(string textVersion, string provider);
}

/// <summary>Bağlama sonucu; başka bir hesaba bağlanıldığında önceki hesabın yerel verisinin arşivi.</summary>
public sealed record LinkResult(bool Success, string? Error = null)
{
    public bool OwnerChanged { get; init; }
    public string? PreviousOwnerEmail { get; init; }
    public string? ArchivedPath { get; init; }
    public string? ArchiveError { get; init; }
}

public interface ISeatSecretClient
{
    Task<string?> TryFetchAsync(string email);
}

public enum HeartbeatOutcome { Ok, Deactivated, Offline }

public interface ILicenseHeartbeatService
{
    Task<HeartbeatOutcome> CheckAsync();
}

/// <summary>Buluta taşıma tamamlandı bildirimi.</summary>
public interface IMigrationNotice
{
    bool Completed { get; }
    event Action Changed;
    void MarkCompleted();
}

public sealed class MigrationNotice : IMigrationNotice
{
    public bool Completed { get; private set; }
    public event Action? Changed;

    public void MarkCompleted()
    {
        Completed = true;
        Changed?.Invoke();
    }
}

public enum UpdateAvailability { None, Available, Required }

public sealed record UpdateInfo(UpdateAvailability Availability, string LatestVersion, string InstalledVersion);

/// <summary>Windows mağaza/güncelleme denetimi.</summary>
public interface IWindowsUpdateService
{
    Task<UpdateInfo> CheckAsync();
    Task<bool> DownloadAndInstallAsync(UpdateInfo info);
}

/// <summary>Windows dışında güncelleme kaynağı yoktur: her zaman "güncelleme yok".</summary>
public sealed class NoWindowsUpdateService : IWindowsUpdateService
{
    public Task<UpdateInfo> CheckAsync() => Task.FromResult(new UpdateInfo(UpdateAvailability.None, string.Empty, string.Empty));
    public Task<bool> DownloadAndInstallAsync(UpdateInfo info) => Task.FromResult(false);
}

/// <summary>Lisans salt-okunur durumu; yazma düğmeleri bunu okur.</summary>
public interface IReadOnlyState
{
    bool IsReadOnly { get; set; }
}

public sealed class ReadOnlyState : IReadOnlyState
{
    public bool IsReadOnly { get; set; }
}

/// <summary>Sayfa bazlı erişim izinleri (reddedilen sayfalar).</summary>
public interface IPagePermissions
{
    Task<IReadOnlySet<string>> GetDeniedAsync();
    Task<bool> IsAllowedAsync(string href);
    Task<string?> GetRoleAsync();
    void Invalidate();
}

public interface IFormFactor
{
    string GetFormFactor();
    string GetPlatform();
}

/// <summary>Satın alma bağlantılarının gösterilip gösterilmeyeceği.</summary>
public sealed class StoreOptions
{
    public bool NoPurchaseLinks { get; set; }
}

/// <summary>Kabuk biçimi: mobil kabuk (alt menü, üst çubuk) ya da masaüstü.</summary>
public sealed class ShellOptions
{
    public bool Mobile { get; set; }
}

/// <summary>Oturumdaki kullanıcı fotoğrafı ve firma logosunun çözülmüş adresleri.</summary>
public sealed class PhotoCacheService
{
    private string? _currentUserPhotoUrl;
    private string? _companyLogoUrl;

    public event Action? OnChange;

    public string? CurrentUserPhotoUrl
    {
        get => _currentUserPhotoUrl;
        set { _currentUserPhotoUrl = value; OnChange?.Invoke(); }
    }

    public string? CompanyLogoUrl
    {
        get => _companyLogoUrl;
        set { _companyLogoUrl = value; OnChange?.Invoke(); }
    }
}
