using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Alsanex.Storage;
using Alsanex.Storage.MySql;

namespace EvtaVex.Shared.Data;

/// <summary>
/// Çalışma moduna göre nesne deposu.
///
/// LocalStorage (yerel/deneme): yerel dosya deposu kullanılır.
/// MySqlObjectStore (canlı): provider MySQL ve özel bağlantı dizesi tanımlıysa DB içi depo kullanılır.
///
/// Eski-anahtar fallback: PutAsync yalnız Current'a yazar. OpenRead/Exists'te Current'ta
/// bulunamazsa diğer depoya düşer; DeleteAsync her iki depodan da siler.
/// </summary>
public sealed class ModeRoutedObjectStore : IObjectStore
{
    private readonly IObjectStore _local;
    private readonly MySqlObjectStore _mysql;

    public ModeRoutedObjectStore(IObjectStore localStore)
    {
        _local = localStore ?? throw new ArgumentNullException(nameof(localStore));
        _mysql = new MySqlObjectStore(() => DataLite.ConnectionString); // bağlantı dizesi her çağrıda okunur
    }

    /// <summary>
    /// Both conditions are read on every access, so a mode or connection change takes effect at the
    /// next call without rebuilding the store.
    /// </summary>
    private bool UseMySql =>
        DataLite.IsMySQL && !string.IsNullOrWhiteSpace(DatabaseConfig.CustomConnectionString);

    private IObjectStore Current => UseMySql ? _mysql : _local;
    public string Provider => Current.Provider;

    public Task<StoredObject> PutAsync(string key, Stream content, string contentType, CancellationToken ct = default)
        => Current.PutAsync(key, content, contentType, ct); // Canlıda yeni çağrılar MySQL'e; SQLite'da yerel FS

    /// <summary>Eski anahtar penceresi: canlı depoda yoksa diğer depoya bak.</summary>
    private IObjectStore? Fallback => UseMySql ? _local : null;

    public async Task<Stream?> OpenReadAsync(string key, CancellationToken ct = default)
    {
        var pri = await Current.OpenReadAsync(key, ct);
        if (pri != null) return pri;
        // Keys written before the switch to the database store are still served from local disk.
        // The live store is always tried first.
        if (Fallback != null) return await Fallback.OpenReadAsync(key, ct);
        return null;
    }

    public async Task<bool> ExistsAsync(string key, CancellationToken ct = default)
    {
        if (await Current.ExistsAsync(key, ct)) return true;
        if (Fallback != null) return await Fallback.ExistsAsync(key, ct);
        return false;
    }

    public async Task DeleteAsync(string key, CancellationToken ct = default)
    {
        // Delete goes to both stores so that a key is removed no matter where it was written. If
        // Current throws, the fallback delete is not attempted.
        await Current.DeleteAsync(key, ct);
        if (Fallback != null) await Fallback.DeleteAsync(key, ct); // eski yerlerdekiler de silinir
    }

    /// <summary>
    /// There is no fallback here, so a key that exists only in the other store gets whatever
    /// Current returns for a missing key.
    /// </summary>
    public Task<string?> TryGetPresignedUrlAsync(string key, TimeSpan ttl, CancellationToken ct = default)
        => Current.TryGetPresignedUrlAsync(key, ttl, ct);
}
