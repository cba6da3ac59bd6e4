using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Alsanex.Storage;
using Microsoft.Extensions.Configuration;
using EvtaVex.Shared.Data;

namespace EvtaVex.Shared.Services;

/// <summary>Silinecek yer: yalnız Alsanex bulutu ya da bulut ve bu cihazın veritabanı.</summary>
public enum DataWipeScope { Cloud, CloudAndDevice }

/// <summary>Sunucudaki veri silme talebinin durumu. Bekleyen talep yoksa <see cref="None"/>.</summary>
public sealed class DataWipeStatus
{
    /// <summary>Sunucu başka bir süre bildirmedikçe bekleme süresi (gün).</summary>
    public const int DefaultGraceDays = 30;

    public static readonly DataWipeStatus None = new();

    public bool HasPending { get; init; }
    public DateTime? ScheduledAt { get; init; }
    /// <summary>Silinecek yerlerin kodu, "+" ile birleşik: "cloud-central", "cloud-private+device", "cloud-central+own-db" ...</summary>
    public string TargetLabel { get; init; } = string.Empty;
    public int GraceDays { get; init; } = DefaultGraceDays;
}

/// <summary>İş verisini silme (hesap kalır): talep, durum ve iptal sunucuda; cihaz tarafını <see cref="LocalDataWipe"/> yapar.</summary>
public interface IDataWipeService
{
    bool SupportsLocalStore { get; }
    bool CanRequest { get; }
    Task RunLocalIfDueAsync();
    Task<DataWipeStatus> GetStatusAsync();
    Task<(bool Success, string? Error, DataWipeStatus? Status)> RequestAsync(DataWipeScope scope, bool immediate, string email);
    Task<(bool Success, string? Error)> CancelAsync();
}

/// <summary>
/// Veri silme talepleri <c>Licensing:BaseUrl</c> sunucusuna gider (lisans gerekir). Talep cihazı da
/// kapsıyorsa ve vakti geldiyse bu cihazın veritabanı <see cref="LocalDataWipe"/> ile bir kez temizlenir.
/// </summary>
public sealed class DataWipeService : IDataWipeService
{
    /// <summary>Bu cihazda uygulanmış son silmenin zamanı; aynı silme ikinci kez çalışmasın diye.</summary>
    private const string AppliedKey = "alsanex.datawipe.applied";

    private readonly IConfiguration _config;
    private readonly IStorageService _storage;
    private readonly ILicenseLinkService _link;
    private readonly IObjectStore? _store;

    public DataWipeService(IConfiguration config, IStorageService storage, ILicenseLinkService link, IObjectStore? store = null)
    {
        _config = config;
        _storage = storage;
        _link = link;
        _store = store;
    }

    /// <summary>Cihaz uygulamasının verisi yereldedir (SQLite ya da müşterinin kendi veritabanı).</summary>
    public bool SupportsLocalStore => true;

    /// <summary>Talep lisanslı cihazdan gider; bağlanamayan (web) kabukta kart gösterilmez.</summary>
    public bool CanRequest => _link.CanLink;

    public async Task<DataWipeStatus> GetStatusAsync()
    {
        var (ok, _, body) = await AlsanexAccountApi.PostAsync(_config, _storage, "/api/data-wipe/status");
        return ok ? ReadStatus(body) : DataWipeStatus.None;
    }

    public async Task<(bool Success, string? Error, DataWipeStatus? Status)> RequestAsync(DataWipeScope scope, bool immediate, string email)
    {
        var (ok, error, body) = await AlsanexAccountApi.PostAsync(_config, _storage, "/api/data-wipe/request",
            new Dictionary<string, object?>
            {
                ["scope"] = scope == DataWipeScope.CloudAndDevice ? "cloud+device" : "cloud",
                ["immediate"] = immediate,
                ["email"] = email,
            });
        if (!ok) return (false, error, null);

        // An immediate wipe that covers this device clears it now; a scheduled one waits for RunLocalIfDueAsync.
        if (immediate && scope == DataWipeScope.CloudAndDevice)
        {
            await LocalDataWipe.RunAsync(_store);
            await _storage.SetAsync(AppliedKey, DateTime.UtcNow.ToString("o"));
        }
        return (true, null, ReadStatus(body));
    }

    public async Task<(bool Success, string? Error)> CancelAsync()
    {
        var (ok, error, _) = await AlsanexAccountApi.PostAsync(_config, _storage, "/api/data-wipe/cancel");
        return (ok, error);
    }

    /// <summary>
    /// A pending wipe whose date has passed and whose target includes this device (or the customer's own
    /// database) is applied here once; the applied date is remembered so it does not run again.
    /// </summary>
    public async Task RunLocalIfDueAsync()
    {
        var status = await GetStatusAsync();
        if (!status.HasPending || status.ScheduledAt is not { } due || due > DateTime.UtcNow) return;
        if (!status.TargetLabel.EndsWith("device", StringComparison.Ordinal)
            && !status.TargetLabel.EndsWith("own-db", StringComparison.Ordinal)) return;

        var applied = await _storage.GetAsync(AppliedKey);
        if (DateTime.TryParse(applied, null, System.Globalization.DateTimeStyles.RoundtripKind, out var last) && last >= due) return;

        await LocalDataWipe.RunAsync(_store);
        await _storage.SetAsync(AppliedKey, DateTime.UtcNow.ToString("o"));
    }

    private static DataWipeStatus ReadStatus(JsonElement body) => new()
    {
        HasPending = AlsanexAccountApi.GetBool(body, "pending"),
        ScheduledAt = AlsanexAccountApi.GetDate(body, "scheduledAt"),
        TargetLabel = AlsanexAccountApi.GetString(body, "target") ?? string.Empty,
        GraceDays = AlsanexAccountApi.GetInt(body, "graceDays") ?? DataWipeStatus.DefaultGraceDays,
    };
}
