namespace EvtaVex.Shared.Services.Migration;

/// <summary>Taşımanın evresi (ilerleme çubuğunun başlığı).</summary>
public enum MigrationPhase
{
    Connect,
    Schema,
    Copy,
    Verify,
    Objects,
    Done
}

/// <summary>Giriş sonrası veri konumu kararı (bkz. <see cref="DataLocationResolver.Decide"/>).</summary>
public enum MigrationState
{
    Pending,
    Completed
}

/// <summary>Bir tablonun satırlarından bir parça; her satır <see cref="Columns"/> sırasıyla değer taşır.</summary>
public sealed record MigrationBatch(IReadOnlyList<string> Columns, IReadOnlyList<object?[]> Rows);

/// <summary>FileObjects satırının taşıma için gereken üst verisi (içerik değil).</summary>
public sealed record MigrationObject(string InternalId, string StorageKey, string Sha256, string Kind, string Mime, long SizeBytes);

/// <summary>Nesne sayısı ve toplam bayt; <c>default</c> "nesne yok" demektir.</summary>
public readonly record struct ObjectStats(long Count, long Bytes);

/// <summary>Nesne (fotoğraf/dosya) aktarımının özeti.</summary>
public sealed record ObjectSyncSummary(bool Supported, int Total, int Copied, int Skipped, int Failed);

/// <summary>Artımlı aktarımda hedefte zaten var olup güncellenen kayıtlar (tablo başına).</summary>
public sealed record MigrationOverwrite(string Table, int Updated, int Refreshed, IReadOnlyList<string> Samples)
{
    public int Total => Updated + Refreshed;
}

/// <summary>Taşımanın anlık durumu.</summary>
public sealed record MigrationProgress
{
    public MigrationPhase Phase { get; init; }
    public string? Table { get; init; }
    public int TableIndex { get; init; }
    public int TableCount { get; init; }
    public long Copied { get; init; }
    public long Total { get; init; }
    public long ObjectsDone { get; init; }
    public long ObjectsTotal { get; init; }
    public int ObjectsFailed { get; init; }
    public long BytesDone { get; init; }
    public long BytesTotal { get; init; }
}

/// <summary>Taşımanın sonucu; bilinen hatalar istisna yerine <see cref="Error"/> ile döner.</summary>
public sealed record MigrationResult(bool Ok, string? Error)
{
    public ObjectSyncSummary? Objects { get; init; }
    public IEnumerable<MigrationOverwrite>? Overwrites { get; init; }
    /// <summary>Tablo başına yazılan satır sayısı.</summary>
    public IDictionary<string, long>? RowCounts { get; init; }
}
