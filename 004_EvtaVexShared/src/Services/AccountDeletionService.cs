using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace EvtaVex.Shared.Services;

/// <summary>alsanex.com'da istenen hesap silmenin durumu. Bekleyen silme yoksa <see cref="None"/>.</summary>
public sealed class AccountDeletionStatus
{
    /// <summary>Sunucu başka bir süre bildirmedikçe dondurma ile silme arasındaki süre (gün).</summary>
    public const int DefaultGraceDays = 30;

    public static readonly AccountDeletionStatus None = new();

    public bool HasPending { get; init; }
    public DateTime? ScheduledAt { get; init; }
    public int? DaysLeft { get; init; }
    public int GraceDays { get; init; } = DefaultGraceDays;
}

/// <summary>Hesap silme alsanex.com'da istenir; uygulama yalnız bekleyen silmeyi izler ve iptal eder.</summary>
public interface IAccountDeletionService
{
    bool CanTrack { get; }
    Task<AccountDeletionStatus> GetStatusAsync();
    Task<(bool Success, string? Error)> CancelAsync();
}

/// <summary>Durum ve iptal istekleri <c>Licensing:BaseUrl</c> sunucusuna, cihazın lisansıyla gider.</summary>
public sealed class AccountDeletionService : IAccountDeletionService
{
    private readonly IConfiguration _config;
    private readonly IStorageService _storage;
    private readonly ILicenseLinkService _link;

    public AccountDeletionService(IConfiguration config, IStorageService storage, ILicenseLinkService link)
    {
        _config = config;
        _storage = storage;
        _link = link;
    }

    /// <summary>Yalnız lisansa bağlanabilen cihaz silmeyi izleyebilir.</summary>
    public bool CanTrack => _link.CanLink;

    /// <summary>An unreachable server or a refused licence reads as nothing pending.</summary>
    public async Task<AccountDeletionStatus> GetStatusAsync()
    {
        var (ok, _, body) = await AlsanexAccountApi.PostAsync(_config, _storage, "/api/account/deletion/status");
        if (!ok) return AccountDeletionStatus.None;
        return new AccountDeletionStatus
        {
            HasPending = AlsanexAccountApi.GetBool(body, "pending"),
            ScheduledAt = AlsanexAccountApi.GetDate(body, "scheduledAt"),
            DaysLeft = AlsanexAccountApi.GetInt(body, "daysLeft"),
            GraceDays = AlsanexAccountApi.GetInt(body, "graceDays") ?? AccountDeletionStatus.DefaultGraceDays,
        };
    }

    public async Task<(bool Success, string? Error)> CancelAsync()
    {
        var (ok, error, _) = await AlsanexAccountApi.PostAsync(_config, _storage, "/api/account/deletion/cancel");
        return (ok, error);
    }
}
