/*
 * Reads migration data from a local SQLite database: table row counts, ordered row batches, and
 * file-object metadata from a FileObjects table, with file contents served from an optional object
 * store. Each query opens its own connection from the stored connection string and first checks
 * sqlite_master, so a missing table yields zero, an empty stats value or an empty sequence instead
 * of an error. An optional company id narrows counts and reads through MigrationCompanyScope and
 * MigrationObjectReader.
 */
using Microsoft.Data.Sqlite;
using Alsanex.Storage;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>
/// Yerel SQLite vt — hem tablo hem FileObjects.
/// </summary>
public sealed class SqliteFileMigrationSource : IMigrationSource
{
    private readonly string _connectionString;
    private readonly IObjectStore? _store;
    private readonly string? _companyId;

    public SqliteFileMigrationSource(string connectionString, IObjectStore? store = null, string? companyId = null)
    {
        _connectionString = connectionString;
        _store = store;
        _companyId = companyId;
    }

    public string Name => "Yerel";
    /// <summary>
    /// Object migration is offered only when a store was given; without one, OpenObjectAsync
    /// returns null.
    /// </summary>
    public bool SupportsObjects => _store != null;

    public async Task<ObjectStats> CountObjectsAsync(CancellationToken ct = default)
    {
        await using var conn = new SqliteConnection(_connectionString);
        await conn.OpenAsync(ct);
        return await TableExistsAsync(conn, "FileObjects", ct)
            ? await MigrationObjectReader.StatsAsync(conn, ct, _companyId)
            : default(ObjectStats);
    }

    public async IAsyncEnumerable<MigrationObject> ListObjectsAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
    {
        await using var conn = new SqliteConnection(_connectionString);
        await conn.OpenAsync(ct);
        if (!await TableExistsAsync(conn, "FileObjects", ct)) yield break;
        await foreach (var o in MigrationObjectReader.ReadAsync(conn, ct, _companyId)) yield return o;
    }

    /// <summary>
    /// File contents come from the store by storage key, not from the database.
    /// </summary>
    public Task<Stream?> OpenObjectAsync(MigrationObject obj, CancellationToken ct) =>
        _store != null ? _store.OpenReadAsync(obj.StorageKey, ct) : Task.FromResult<Stream?>(null);

    private async Task<bool> TableExistsAsync(SqliteConnection conn, string table, CancellationToken ct)
    {
        await using var cmd = conn.CreateCommand();
        // The table name is looked up as a parameter, and any count above zero means the table
        // exists.
        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=$n";
        cmd.Parameters.AddWithValue("$n", table);
        var c = await cmd.ExecuteScalarAsync(ct);
        return Convert.ToInt64(c) > 0;
    }

    public async Task<long> CountAsync(string table, CancellationToken ct)
    {
        await using var conn = new SqliteConnection(_connectionString);
        await conn.OpenAsync(ct);
        if (!await TableExistsAsync(conn, table, ct)) return 0;
        await using var cmd = conn.CreateCommand();
        // The scope helper receives cmd, so any parameters it adds belong to this command, and its
        // returned text is appended right after the table name.
        cmd.CommandText = $"SELECT COUNT(*) FROM {table}{await MigrationCompanyScope.WhereAsync(cmd, conn, table, _companyId, ct)}";
        var c = await cmd.ExecuteScalarAsync(ct);
        return Convert.ToInt64(c);
    }

    public async IAsyncEnumerable<MigrationBatch> ReadBatchesAsync(
        TableSpec spec, int batchSize,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
    {
        await using var conn = new SqliteConnection(_connectionString);
        await conn.OpenAsync(ct);
        if (!await TableExistsAsync(conn, spec.Name, ct)) yield break;

        await using var cmd = conn.CreateCommand();
        // Ordering by the primary key columns keeps the row order the same across batches; for
        // example, a Pk of CompanyId and Id gives ORDER BY CompanyId,Id.
        cmd.CommandText = $"SELECT * FROM {spec.Name}{await MigrationCompanyScope.WhereAsync(cmd, conn, spec.Name, _companyId, ct)} ORDER BY {string.Join(",", spec.Pk)}";
        await using var rdr = await cmd.ExecuteReaderAsync(ct);
        // Column names are read once from the reader and shared by every batch.
        var cols = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, rdr.FieldCount), rdr.GetName));
        var buf = new List<object?[]>(batchSize);
        while (await rdr.ReadAsync(ct))
        {
            var o = new object?[cols.Count];
            for (int i = 0; i < cols.Count; i++) o[i] = rdr.IsDBNull(i) ? null : rdr.GetValue(i);
            buf.Add(o);
            // A new list is started after each full batch, so a yielded batch never shares its
            // buffer with later rows; 250 rows with a batchSize of 100 give batches of 100, 100
            // and 50.
            if (buf.Count >= batchSize) { yield return new MigrationBatch(cols, buf); buf = new List<object?[]>(batchSize); }
        }
        // Sends the last partial batch, so a table with no rows yields no batch at all.
        if (buf.Count > 0) yield return new MigrationBatch(cols, buf);
    }

    /// <summary>
    /// No connection is held between calls, so there is nothing to release.
    /// </summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
