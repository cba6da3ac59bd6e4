namespace EvtaVex.Shared.Services.Migration;

/// <summary>Yazma tarafı: lokal Sqlite veya uzak MariaDB.</summary>
public interface IMigrationTarget : IAsyncDisposable
{
    string Name { get; }
    /// <summary>
    /// Must be called before EnsureWritableAsync or any write, which all rely on the opened
    /// connection.
    /// </summary>
    Task OpenAsync(string connectionString);

    /// <summary>Hedefin yazılabilir olduğunu garanti eder; taşıma bu metottan başarılı çıkmadan başlamamalıdır.</summary>
    Task EnsureWritableAsync();

    /// <summary>Hedef şemayı oluşturur.</summary>
    Task CreateSchemaAsync();

    /// <summary>Tablonun içeriğini temizler.</summary>
    Task ClearTableAsync(TableSpec spec);
    /// <summary>
    /// Each row in rows must list its values in the same order as columns.
    /// </summary>
    Task InsertBatchAsync(TableSpec spec, IReadOnlyList<string> columns, IReadOnlyList<object[]> rows);
    /// <summary>Hedef tablodaki toplam satır sayısı — sağlama için. <paramref name="table"/> tablo adı.</summary>
    Task<long> CountAsync(string table);

    /// <summary>Hedefte <paramref name="spec"/> tablosunda zaten var olan anahtarlar.</summary>
    Task<IReadOnlyCollection<string>> ExistingKeysAsync(TableSpec spec, CancellationToken ct);

    /// <summary>"Değiştir": <paramref name="spec"/> tablosundan
    /// <paramref name="scope"/> kapsamında <paramref name="values"/> ile eşleşen satırları siler.</summary>
    Task<long> DeleteRowsAsync(TableSpec spec, MigrationDeleteScope scope, IReadOnlyList<object[]> values, CancellationToken ct);

    // --- Nesne yazma opsiyonel (BlobObjectFields) — varsayılan: yok. ---
    bool SupportsObjects => false;
    /// <summary>Nesne hedefte halihazırda var mı.</summary>
    Task<bool> HasObjectAsync(MigrationObject obj, CancellationToken ct) => Task.FromResult(false);
    /// <summary>
    /// Fails loudly by default; callers should check SupportsObjects before writing instead of
    /// catching this.
    /// </summary>
    Task WriteObjectAsync(MigrationObject obj, Stream data, CancellationToken ct) => throw new NotSupportedException(Name + " hedefi nesne yazmayı desteklemiyor.");
}
