/*
 * Writes migrated data into a MySQL or MariaDB database over one connection opened by OpenAsync,
 * which every SQL method needs first because each one dereferences _conn. Through that connection
 * it checks create and drop rights, runs schema and marker statements, clears tables, inserts row
 * batches, counts rows, reads existing merge keys and deletes rows by key. Table and column names
 * are put into the SQL inside backticks, while row values are passed as parameters. Blob objects
 * go to LocalStoreObjects with the optional store, and SupportsObjects is false when no store was
 * given.
 */
using System.Data;
using MySqlConnector;
using Alsanex.Storage;
using EvtaVex.Shared.Data;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>
/// Destination backend: a MySQL / MariaDB server.
/// </summary>
public sealed class MySqlMigrationTarget : IMigrationTarget, IAsyncDisposable
{
    MySqlConnection? _conn;

    /// <summary>Object store for blobs (null = objects skipped).</summary>
    private readonly IObjectStore? _store;
    public MySqlMigrationTarget(IObjectStore? store = null) => _store = store;

    public string Name => "MySQL";

    public bool SupportsObjects => _store != null;

    /// <inheritdoc />
    public Task<bool> HasObjectAsync(MigrationObject obj, CancellationToken ct) => LocalStoreObjects.HasAsync(_store, obj, ct);

    /// <inheritdoc />
    public Task WriteObjectAsync(MigrationObject obj, Stream data, CancellationToken ct) =>
        LocalStoreObjects.WriteAsync(_store, obj, data, ct);

    public async Task OpenAsync(string connectionString)
    {
        _conn = new MySqlConnection(connectionString);
        await _conn.OpenAsync();
    }

    public async Task EnsureWritableAsync()
    {
        // Probe the create privilege.
        var probe = "_alsanex_migtest";
        // Creating and then dropping a throwaway table shows whether the account may create
        // tables; a missing privilege surfaces as the exception thrown by Exec.
        await Exec($"CREATE TABLE IF NOT EXISTS `{probe}` (x INT)");
        await Exec($"DROP TABLE IF EXISTS `{probe}`");
    }

    public async Task CreateSchemaAsync()
    {
        // Schema statements run before the marker statements, in the order DataLite yields them.
        foreach (var s in DataLite.SchemaStatements()) await Exec(s);
        foreach (var s in DataLite.SchemaMarkerStatements()) await Exec(s);
    }

    public Task ClearTableAsync(TableSpec spec) => Exec($"DELETE FROM `{spec.Name}`");

    public async Task InsertBatchAsync(TableSpec spec, IReadOnlyList<string> columns, IReadOnlyList<object?[]> rows)
    {
        // An empty batch returns before any SQL is built, so it never produces an INSERT with no
        // VALUES.
        if (rows.Count == 0) return;
        var colList = string.Join(",", columns.Select(c => $"`{c}`"));

        var sb = new System.Text.StringBuilder();
        sb.Append("INSERT INTO `").Append(spec.Name).Append("` (").Append(colList).Append(") VALUES ");
        var cmd = _conn!.CreateCommand();
        for (int r = 0; r < rows.Count; r++)
        {
            if (r > 0) sb.Append(',');
            sb.Append('(');
            for (int c = 0; c < columns.Count; c++)
            {
                if (c > 0) sb.Append(',');
                // Each cell gets its own name from its row and column, so 2 rows of 3 columns
                // yield @r0c0 to @r1c2 in one multi-row INSERT.
                var p = $"@r{r}c{c}";
                sb.Append(p);
                cmd.Parameters.AddWithValue(p, rows[r][c] ?? (object)DBNull.Value);
            }
            sb.Append(')');
        }
        cmd.CommandText = sb.ToString();
        await cmd.ExecuteNonQueryAsync();
    }

    public async Task<long> CountAsync(string table)
    {
        using var cmd = _conn!.CreateCommand();
        cmd.CommandText = $"SELECT COUNT(*) FROM `{table}`";
        return Convert.ToInt64(await cmd.ExecuteScalarAsync());
    }

    public async Task<IReadOnlyCollection<string>> ExistingKeysAsync(TableSpec spec, CancellationToken ct)
    {
        var keys = string.Join(",", spec.MergeKey.Select(k => $"`{k}`"));
        using var cmd = _conn!.CreateCommand();
        cmd.CommandText = $"SELECT {keys} FROM `{spec.Name}`";
        var set = new HashSet<string>(StringComparer.Ordinal);
        using var reader = await cmd.ExecuteReaderAsync(ct);
        var buf = new object?[spec.MergeKey.Length];
        while (await reader.ReadAsync(ct))
        {
            // A DBNull cell becomes null before the key is built; the buffer is refilled for every
            // row.
            for (int i = 0; i < buf.Length; i++) buf[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            set.Add(MigrationKey.Of(buf));
        }
        return set;
    }

    public async Task<long> DeleteRowsAsync(TableSpec spec, MigrationDeleteScope scope, IReadOnlyList<object?[]> values, CancellationToken ct)
    {
        // With no key tuples the method returns 0 and never touches the connection.
        if (values.Count == 0) return 0;

        var cols = MigrationDelete.Columns(spec, scope);
        using var cmd = _conn!.CreateCommand();
        // Both sides are trimmed and null is turned into an empty string, so NULL, '' and
        // whitespace-only values all match one another.
        var predicate = MigrationDelete.KeyGroups(cols, values.Count, "@d", (c, p) => $"COALESCE(TRIM(`{c}`),'')=COALESCE(TRIM({p}),'')");
        cmd.CommandText = $"DELETE FROM `{spec.Name}` WHERE ({predicate})";
        for (int i = 0; i < values.Count; i++)
            for (int c = 0; c < cols.Length; c++)
                cmd.Parameters.AddWithValue(MigrationDelete.Param("@d", i, c), c < values[i].Length ? values[i][c] ?? DBNull.Value : DBNull.Value);

        return await cmd.ExecuteNonQueryAsync(ct);
    }

    private async Task Exec(string sql)
    {
        using var cmd = _conn!.CreateCommand();
        cmd.CommandText = sql;
        await cmd.ExecuteNonQueryAsync();
    }

    public async ValueTask DisposeAsync()
    {
        if (_conn != null) await _conn.DisposeAsync();
        // Setting the field to null makes a second dispose do nothing.
        _conn = null;
    }
}
