namespace EvtaVex.Shared.Services.Migration;

/// <summary>Okuma tarafı: mevcut lokal SQLite veya bir .sqlite yedek dosyası.</summary>
public interface IMigrationSource : IAsyncDisposable
{
    /// <summary>
    /// Used in target messages such as the NotSupportedException text, so keep it human-readable.
    /// </summary>
    string Name { get; }

    /// <summary>Tablodaki satır sayısı.</summary>
    Task<long> CountAsync(string table, CancellationToken ct);

    /// <summary>Satırlar batchSize'lık parçalar halinde verilir.</summary>
    IAsyncEnumerable<MigrationBatch> ReadBatchesAsync(TableSpec spec, int batchSize, CancellationToken ct);

    // --- Nesne okuma opsiyonel (BlobObjectFields) — varsayılan: yok. ---
    bool SupportsObjects => false;
    /// <summary>
    /// Sources without object support report default stats; callers should check SupportsObjects
    /// before trusting these counts.
    /// </summary>
    Task<ObjectStats> CountObjectsAsync(CancellationToken ct) => Task.FromResult(default(ObjectStats)!);
    IAsyncEnumerable<MigrationObject> ListObjectsAsync(CancellationToken ct) => EmptyObjects();

    /// <summary>Nesnenin bayt akışı — ÇAĞIRAN dispose eder. Varsayılan null döner (gövde yok).</summary>
    Task<Stream?> OpenObjectAsync(MigrationObject obj, CancellationToken ct) => Task.FromResult<Stream?>(null);

    /// <summary>
    /// Shared empty sequence for the default ListObjectsAsync, so sources without object support
    /// need not implement it.
    /// </summary>
    private static async IAsyncEnumerable<MigrationObject> EmptyObjects()
    {
        // Keeps the iterator a real async method with an await; it finishes at once without
        // yielding anything.
        await Task.CompletedTask;
        yield break;
    }
}
