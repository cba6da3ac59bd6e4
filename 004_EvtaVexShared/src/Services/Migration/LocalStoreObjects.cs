/*
 * Wraps an optional IObjectStore so migration adapters can check for and write objects by storage
 * key; with no store, existence checks report false while writes throw.
 */
using Alsanex.Storage;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>Lokal nesne deposu için paylaşılan yardımcı — kaynak/hedef adaptörlerinin ortak kullanımı.</summary>
internal static class LocalStoreObjects
{
    public static Task<bool> HasAsync(IObjectStore? store, MigrationObject obj, CancellationToken ct)
        => store is null ? Task.FromResult(false) : store.ExistsAsync(obj.StorageKey, ct);

    public static async Task WriteAsync(IObjectStore? store, MigrationObject obj, Stream data, CancellationToken ct)
    {
        if (store is null) throw new InvalidOperationException("Nesne deposu verilmedi (IObjectStore).");
        // A null or empty Mime is sent as application/octet-stream.
        await store.PutAsync(obj.StorageKey, data, string.IsNullOrEmpty(obj.Mime) ? "application/octet-stream" : obj.Mime, ct);
    }
}
