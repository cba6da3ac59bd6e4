/*
 * Reads rows and file objects from whichever database DataLite currently points at. Each call
 * opens its own connection and disposes it when the call or enumeration ends. Every read checks
 * first that the table exists, so a missing table counts as 0 rows and yields nothing. On MySQL,
 * TenantWhere limits queries to DataLite.CurrentTenant; on SQLite, ReadBatchesAsync adds a
 * tenant_id column from the licence resolver. ExportService reuses TableExistsAsync and
 * TenantWhere, so exports read the same rows.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;
using Alsanex.Storage;
using EvtaVex.Shared.Data;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>
/// Uygulamanın şu anki veritabanını okur: DataLite'ın bağlantısı (yerel SQLite ya da MySQL). MySQL'de
/// etkin kiracı varsa yalnız onun satırları okunur. SQLite satırlarına kiracı kolonu yoktur: lisans bir
/// kiracı veriyorsa satırlara tenant_id olarak eklenir, yoksa MySQL'e geçen uygulama onları göremez.
/// Nesneler verilen depodan açılır.
/// </summary>
public sealed class DataLiteMigrationSource : IMigrationSource
{
    /// <summary>
    /// The store is optional. Without it SupportsObjects is false and OpenObjectAsync returns null.
    /// </summary>
    private readonly IObjectStore? _store;

    public DataLiteMigrationSource(IObjectStore? store = null) => _store = store;

    public string Name => DataLite.IsMySQL ? "MySQL" : "SQLite";
    public bool SupportsObjects => _store != null;

    public async Task<long> CountAsync(string table, CancellationToken ct)
    {
        await using var conn = await OpenAsync(ct);
        if (!await TableExistsAsync(conn, table, ct)) return 0;
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT COUNT(*) FROM {table}{TenantWhere(cmd)}";
        // The scalar's type depends on the provider, so it is converted to long.
        return Convert.ToInt64(await cmd.ExecuteScalarAsync(ct));
    }

    public async IAsyncEnumerable<MigrationBatch> ReadBatchesAsync(TableSpec spec, int batchSize, [EnumeratorCancellation] CancellationToken ct)
    {
        await using var conn = await OpenAsync(ct);
        if (!await TableExistsAsync(conn, spec.Name, ct)) yield break;
        await using var cmd = conn.CreateCommand();
        // Ordering by primary key gives a stable row order. For example, Pk ["CompanyId","Id"]
        // becomes ORDER BY CompanyId,Id.
        cmd.CommandText = $"SELECT * FROM {spec.Name}{TenantWhere(cmd)} ORDER BY {string.Join(",", spec.Pk)}";
        await using var rdr = await cmd.ExecuteReaderAsync(ct);
        var cols = Enumerable.Range(0, rdr.FieldCount).Select(rdr.GetName).ToList();
        // The licence tenant is used only on SQLite. MySQL rows are already filtered by and carry
        // their own tenant_id.
        var tenant = DataLite.IsMySQL ? null : DataLite.LicenceTenantResolver?.Invoke();
        // The extra column goes last. With 5 reader fields, cols has 6 names, each row has length
        // 6, and row[^1] (index 5) gets the tenant.
        if (!string.IsNullOrEmpty(tenant)) cols.Add("tenant_id");
        var buf = new List<object?[]>(batchSize);
        while (await rdr.ReadAsync(ct))
        {
            var row = new object?[cols.Count];
            for (int i = 0; i < rdr.FieldCount; i++) row[i] = rdr.IsDBNull(i) ? null : rdr.GetValue(i);
            if (!string.IsNullOrEmpty(tenant)) row[^1] = tenant;
            buf.Add(row);
            // A new list per batch: the consumer keeps the one it was given.
            if (buf.Count >= batchSize) { yield return new MigrationBatch(cols, buf); buf = new List<object?[]>(batchSize); }
        }
        // The last partial batch is sent here. An empty table yields no batch at all.
        if (buf.Count > 0) yield return new MigrationBatch(cols, buf);
    }

    public async Task<ObjectStats> CountObjectsAsync(CancellationToken ct = default)
    {
        await using var conn = await OpenAsync(ct);
        // Without a FileObjects table, the default ObjectStats is returned.
        return await TableExistsAsync(conn, "FileObjects", ct) ? await MigrationObjectReader.StatsAsync(conn, ct) : default;
    }

    public async IAsyncEnumerable<MigrationObject> ListObjectsAsync([EnumeratorCancellation] CancellationToken ct)
    {
        await using var conn = await OpenAsync(ct);
        if (!await TableExistsAsync(conn, "FileObjects", ct)) yield break;
        await foreach (var o in MigrationObjectReader.ReadAsync(conn, ct)) yield return o;
    }

    public Task<Stream?> OpenObjectAsync(MigrationObject obj, CancellationToken ct) =>
        _store != null ? _store.OpenReadAsync(obj.StorageKey, ct) : Task.FromResult<Stream?>(null);

    private static async Task<DbConnection> OpenAsync(CancellationToken ct)
    {
        var conn = DataLite.CreateConnection();
        await conn.OpenAsync(ct);
        return conn;
    }

    /// <summary>
    /// MySQL checks information_schema within the current database, and SQLite checks
    /// sqlite_master. The name is passed as a parameter, and a count above 0 means the table
    /// exists.
    /// </summary>
    internal static async Task<bool> TableExistsAsync(DbConnection conn, string table, CancellationToken ct = default)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = DataLite.IsMySQL
            ? "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema=DATABASE() AND table_name=@n"
            : "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@n";
        var p = cmd.CreateParameter();
        p.ParameterName = "@n"; p.Value = table;
        cmd.Parameters.Add(p);
        return Convert.ToInt64(await cmd.ExecuteScalarAsync(ct)) > 0;
    }

    /// <summary>MySQL tabloları tenant_id taşır; SQLite'ta kiracı yoktur.</summary>
    internal static string TenantWhere(DbCommand cmd)
    {
        // On SQLite, or on MySQL with no current tenant, the clause is empty and every row is
        // read. The @mig_t parameter is added to this cmd, so the returned clause must go into
        // this same command's text.
        var tenant = DataLite.IsMySQL ? DataLite.CurrentTenant : null;
        if (tenant is null) return string.Empty;
        var p = cmd.CreateParameter();
        p.ParameterName = "@mig_t"; p.Value = tenant;
        cmd.Parameters.Add(p);
        return " WHERE tenant_id=@mig_t";
    }

    /// <summary>
    /// Connections are owned by each call, so nothing is held to dispose here.
    /// </summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
