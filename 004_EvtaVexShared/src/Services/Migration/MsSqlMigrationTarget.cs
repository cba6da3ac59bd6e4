/*
 * Copies migration data into SQL Server over one SqlConnection that OpenAsync creates. Every other
 * database method reaches that connection through the null-forgiving `_conn`, so OpenAsync must
 * run first, and DisposeAsync releases it. CreateSchemaAsync turns DataLite's MySQL DDL into T-SQL
 * through TranslateSchema, which walks each statement line by line and passes column lines through
 * TransformColumn and ReplaceCi. Each batch of rows goes in as one parameterized multi-row INSERT,
 * while ExistingKeysAsync and DeleteRowsAsync read and remove rows by merge key or delete scope.
 * Object data is handed to LocalStoreObjects together with the optional store.
 */
using System.Text;
using Microsoft.Data.SqlClient;
using Alsanex.Storage;
using EvtaVex.Shared.Data;

namespace EvtaVex.Shared.Services.Migration
{
    /// <summary>
    /// Migrates into Microsoft SQL Server.
    ///
    /// Destination schema is derived from <see cref="DataLite"/>'s MySQL DDL through string transforms
    /// rather than a second hand-maintained schema, so a column added to DataLite reaches MSSQL
    /// automatically instead of the two drifting apart.
    /// </summary>
    public sealed class MsSqlMigrationTarget : IMigrationTarget, IAsyncDisposable
    {
        /// <summary>
        /// Null until OpenAsync runs, and null again after DisposeAsync.
        /// </summary>
        private SqlConnection? _conn;
        private readonly IObjectStore? _store;
        public MsSqlMigrationTarget(IObjectStore? store = null) => _store = store;

        public string Name => "MSSQL";
        /// <summary>
        /// True only when a store was passed to the constructor.
        /// </summary>
        public bool SupportsObjects => !(_store is null);

        /// <summary>
        /// Both object methods pass the possibly null store through unchanged.
        /// </summary>
        public Task<bool> HasObjectAsync(MigrationObject obj, CancellationToken ct) => LocalStoreObjects.HasAsync(_store, obj, ct);
        public Task WriteObjectAsync(MigrationObject obj, Stream data, CancellationToken ct) => LocalStoreObjects.WriteAsync(_store, obj, data, ct);

        public async Task OpenAsync(string connectionString)
        {
            _conn = new SqlConnection(connectionString);
            await _conn.OpenAsync();
        }

        public async Task EnsureWritableAsync()
        {
            // Cheaper and more honest than asserting a capability list: try the operation we need.
            await Exec("IF OBJECT_ID(N'dbo._alsanex_migtest','U') IS NULL CREATE TABLE [_alsanex_migtest] (x INT)");
            // Both probes are guarded by OBJECT_ID, so a probe table left over from an interrupted
            // run does not make the CREATE fail, and the DROP removes it again.
            await Exec("IF OBJECT_ID(N'dbo._alsanex_migtest','U') IS NOT NULL DROP TABLE [_alsanex_migtest]");
        }

        public async Task CreateSchemaAsync()
        {
            // Each translated statement checks OBJECT_ID first, so tables that already exist are
            // skipped, not altered, and rerunning does not fail.
            foreach (var stmt in TranslateSchema(DataLite.SchemaSql))
                await Exec(stmt);
        }

        /// <summary>
        /// DELETE removes the rows but leaves the table's identity counter where it was.
        /// </summary>
        public Task ClearTableAsync(TableSpec spec) => Exec($"DELETE FROM [{spec.Name}]");

        public async Task InsertBatchAsync(TableSpec spec, IReadOnlyList<string> columns, IReadOnlyList<object?[]> rows)
        {
            // Returning early for an empty batch avoids sending an INSERT whose VALUES list is
            // empty, which is invalid SQL.
            if (rows.Count == 0)
                return;

            var cols = string.Join(",", columns.Select(c => "[" + c + "]"));
            var sb = new StringBuilder();
            // IDENTITY_INSERT lets the source id values be written into the identity column; it is
            // switched on and off inside the same command text, so it applies to this insert only.
            if (spec.HasIdentityId)
                sb.Append($"SET IDENTITY_INSERT [{spec.Name}] ON; ");
            sb.Append($"INSERT INTO [{spec.Name}] ({cols}) VALUES ");

            var cmd = _conn!.CreateCommand();
            for (int r = 0; r < rows.Count; r++)
            {
                if (r > 0)
                    sb.Append(',');
                sb.Append('(');
                for (int i = 0; i < columns.Count; i++)
                {
                    if (i > 0)
                        sb.Append(',');
                    // Parameter names encode row and column, so row 2, column 3 becomes `@r2c3`
                    // and every name in the batch is unique; a batch uses rows × columns
                    // parameters, which must stay within SQL Server's per-command parameter limit.
                    var p = "@r" + r + "c" + i;
                    sb.Append(p);
                    // A null cell becomes DBNull.Value so that it is sent as SQL NULL.
                    cmd.Parameters.AddWithValue(p, rows[r][i] ?? DBNull.Value);
                }
                sb.Append(')');
            }
            if (spec.HasIdentityId)
                sb.Append($"; SET IDENTITY_INSERT [{spec.Name}] OFF;");

            // For two rows of columns a and b this yields `INSERT INTO [t] ([a],[b]) VALUES
            // (@r0c0,@r0c1),(@r1c0,@r1c1)`.
            cmd.CommandText = sb.ToString();
            await cmd.ExecuteNonQueryAsync();
        }

        public async Task<long> CountAsync(string table)
        {
            using var cmd = _conn!.CreateCommand();
            // COUNT_BIG returns bigint, so large tables do not overflow an INT count.
            cmd.CommandText = $"SELECT COUNT_BIG(*) FROM [{table}]";
            return Convert.ToInt64(await cmd.ExecuteScalarAsync());
        }

        public async Task<IReadOnlyCollection<string>> ExistingKeysAsync(TableSpec spec, CancellationToken ct)
        {
            // Destination identity = the table's merge key (see TableSpec.MergeKey).
            var cols = string.Join(",", spec.MergeKey.Select(c => "[" + c + "]"));
            using var cmd = _conn!.CreateCommand();
            cmd.CommandText = $"SELECT {cols} FROM [{spec.Name}]";
            // The ordinal set turns duplicate key strings into one entry; the strings come from
            // MigrationKey.Of over the values in MergeKey column order.
            var keys = new HashSet<string>(StringComparer.Ordinal);
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            // One buffer is refilled for each row, with DBNull turned into null before the key is
            // built.
            var buf = new object?[spec.MergeKey.Length];
            while (await reader.ReadAsync(ct))
            {
                for (int i = 0; i < buf.Length; i++)
                    buf[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                keys.Add(MigrationKey.Of(buf));
            }
            return keys;
        }

        public async Task<long> DeleteRowsAsync(TableSpec spec, MigrationDeleteScope scope,
            IReadOnlyList<object?[]> values, CancellationToken ct)
        {
            // With no values, nothing is sent and 0 is returned, so the WHERE clause is never
            // empty.
            if (values.Count == 0) return 0;
            var columns = MigrationDelete.Columns(spec, scope);
            using var cmd = _conn!.CreateCommand();
            // Keys are compared as trimmed strings, with NULL treated as an empty string.
            var where = MigrationDelete.KeyGroups(columns, values.Count, "@d",
                (c, p) => $"COALESCE(LTRIM(RTRIM(CAST([{c}] AS NVARCHAR(400)))),'')"
                        + $"=COALESCE(LTRIM(RTRIM(CAST({p} AS NVARCHAR(400)))),'')");
            // KeyGroups and Param both use the `@d` prefix, so the names in the WHERE text match
            // the parameters added below; the result is the number of rows deleted.
            cmd.CommandText = $"DELETE FROM [{spec.Name}] WHERE ({where})";
            for (int g = 0; g < values.Count; g++)
                for (int c = 0; c < columns.Length; c++)
                    cmd.Parameters.AddWithValue(MigrationDelete.Param("@d", g, c), c < values[g].Length ? values[g][c] ?? DBNull.Value : DBNull.Value);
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
            if (_conn is not null)
                await _conn.DisposeAsync();
            // Resetting to null makes a second DisposeAsync a no-op.
            _conn = null;
        }

        // =====================================================================
        //  MySQL DDL → SQL Server DDL
        // =====================================================================

        /// <summary>
        /// Translates the production schema into T-SQL, idempotently.
        ///
        /// <para>Each MySQL table is reconstructed as <c>IF OBJECT_ID(...,'U') IS NULL CREATE TABLE [name] (cols...)</c>.
        /// Columns, the PRIMARY KEY and table-level UNIQUE constraints are preserved; the MySQL index
        /// definitions are dropped — they are not required for a one-shot migration.</para>
        /// </summary>
        internal static IEnumerable<string> TranslateSchema(string mySqlSchema)
        {
            // Statements that are not CREATE TABLE never set `table` and are dropped by the check
            // after the line loop.
            foreach (var raw in DataLite.SplitStatements(mySqlSchema))
            {
                var stmt = raw.Trim();
                if (stmt.Length == 0)
                    continue;

                var lines = stmt.Replace("\r", "").Split('\n');

                string? table = null;
                var entries = new List<string>();

                foreach (var rawLine in lines)
                {
                    var line = rawLine.Trim();
                    if (line.Length == 0)
                        continue;

                    if (table is null && line.StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase))
                    {
                        // For `CREATE TABLE IF NOT EXISTS users (` the text after EXISTS gives
                        // `users`; without EXISTS, the text after CREATE TABLE, with `(` turned
                        // into a space and trimmed, also gives `users`.
                        var exists = line.IndexOf("EXISTS", StringComparison.OrdinalIgnoreCase);
                        var rest = (exists >= 0 ? line[(exists + "EXISTS".Length)..] : line["CREATE TABLE".Length..])
                            .Replace("(", " ").Trim();
                        table = rest.Split(' ', '\t')[0];
                        continue;
                    }

                    // End of the column list; the MySQL table options after it are not carried over.
                    if (line.StartsWith(") ENGINE", StringComparison.OrdinalIgnoreCase) ||
                        line == ")" || line.StartsWith(")"))
                        break;

                    // Index definitions are not reproduced (see method doc).
                    if (line.StartsWith("INDEX ", StringComparison.OrdinalIgnoreCase) ||
                        line.StartsWith("KEY ", StringComparison.OrdinalIgnoreCase))
                        continue;

                    var entry = line.TrimEnd();
                    // The trailing comma of each MySQL column line is removed; the entries get
                    // commas again when they are joined.
                    entry = entry.TrimEnd(',').Trim();
                    if (entry.Length == 0)
                        continue;

                    // `UNIQUE KEY uk_dn_despatch (tenant_id, despatch_no)` is a table-level UNIQUE constraint.
                    if (entry.StartsWith("UNIQUE KEY ", StringComparison.OrdinalIgnoreCase))
                    {
                        // `UNIQUE KEY uk (a, b)` becomes `UNIQUE (a, b)`, dropping the MySQL key
                        // name; a line with no parenthesis is discarded.
                        var idx = entry.IndexOf('(');
                        if (idx >= 0)
                            entries.Add("    UNIQUE " + entry[idx..].Trim());
                        continue;
                    }

                    entries.Add("    " + TransformColumn(entry));
                }

                // Statements that yield no table name or no columns produce no output.
                if (table is null || entries.Count == 0)
                    continue;

                var sb = new StringBuilder();
                // The result looks like `IF OBJECT_ID(N'dbo.users','U') IS NULL CREATE TABLE
                // [users] (` followed by one indented entry per line and a closing parenthesis.
                sb.Append($"IF OBJECT_ID(N'dbo.{table}','U') IS NULL CREATE TABLE [{table}] (\n");
                sb.Append(string.Join(",\n", entries));
                sb.Append("\n)");
                yield return sb.ToString();
            }
        }

        private static string TransformColumn(string entry)
        {
            var e = entry;

            // `INT AUTO_INCREMENT PRIMARY KEY` → `INT IDENTITY(1,1) PRIMARY KEY`
            e = ReplaceCi(e, "INT AUTO_INCREMENT PRIMARY KEY", "INT IDENTITY(1,1) PRIMARY KEY");
            e = ReplaceCi(e, "AUTO_INCREMENT", "");
            e = ReplaceCi(e, "TINYINT(1)", "BIT");
            e = ReplaceCi(e, "DOUBLE", "FLOAT");
            // VARCHAR is replaced before LONGTEXT and TEXT: if it ran later, the case-insensitive
            // search would find VARCHAR inside the NVARCHAR(MAX) they produce and turn it into
            // NNVARCHAR.
            e = ReplaceCi(e, "VARCHAR", "NVARCHAR");
            e = ReplaceCi(e, "LONGTEXT", "NVARCHAR(MAX)");
            // `TEXT` as a bare word only, not `TEXT(n)`; the lookbehind and `\b` keep longer words untouched.
            e = System.Text.RegularExpressions.Regex.Replace(
                e, @"(?<=\s)TEXT\b(?!\()", "NVARCHAR(MAX)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // `type` → [type]; LONGBLOB → VARBINARY(MAX)
            e = System.Text.RegularExpressions.Regex.Replace(e, "`([^`]*)`", "[$1]");
            // LONGBLOB becomes VARBINARY(MAX).
            e = ReplaceCi(e, "LONGBLOB", "VARBINARY(MAX)");

            // Removing AUTO_INCREMENT leaves a double space, as in `INT  NOT NULL`, which is
            // collapsed here.
            return e.Replace("  ", " ").Trim();
        }

        private static string ReplaceCi(string input, string search, string replacement)
        {
            var idx = input.IndexOf(search, StringComparison.OrdinalIgnoreCase);
            while (idx >= 0)
            {
                input = input[..idx] + replacement + input[(idx + search.Length)..];
                // The search resumes after the inserted text, so a replacement that contains the
                // search word, such as VARCHAR to NVARCHAR, is not matched again and the loop
                // ends.
                idx = input.IndexOf(search, idx + replacement.Length, StringComparison.OrdinalIgnoreCase);
            }
            return input;
        }

    }
}
