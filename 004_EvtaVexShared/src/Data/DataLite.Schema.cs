using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>The MySQL business schema, for the migration targets that translate it.</summary>
        public static string SchemaSql => MySqlSchema;

        /// <summary>The MySQL business schema, one statement each, without comments.</summary>
        public static IEnumerable<string> SchemaStatements() => SplitStatements(MySqlSchema);

        /// <summary>
        /// Creates the one-row marker table and records ExpectedSchemaVersion in it. A higher
        /// version already recorded (a newer app's database) is kept.
        /// </summary>
        public static IEnumerable<string> SchemaMarkerStatements() => new[]
        {
            $@"CREATE TABLE IF NOT EXISTS {SchemaMarkerTable} (
    id                    INT           NOT NULL,
    version               INT           NOT NULL,
    updated_at            VARCHAR(32)   NOT NULL DEFAULT '',
    PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci",
            $"INSERT INTO {SchemaMarkerTable} (id, version, updated_at) VALUES (1, {ExpectedSchemaVersion}, NOW()) " +
            "ON DUPLICATE KEY UPDATE version=GREATEST(version, VALUES(version)), updated_at=VALUES(updated_at)"
        };

        /// <summary>
        /// Splits a script at the semicolons that end its statements. A semicolon or quote inside
        /// a quoted text or a "--" comment does not count. Comments are left out, and pieces that
        /// held nothing else are dropped (MySQL refuses an empty query).
        /// </summary>
        public static IEnumerable<string> SplitStatements(string sql)
        {
            var current = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    current.Append(c);
                    if (c == '\\' && i + 1 < sql.Length) current.Append(sql[++i]);
                    else if (c == quote) quote = '\0';
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    current.Append('\n');
                    continue;
                }
                if (c == ';')
                {
                    string statement = current.ToString().Trim();
                    if (statement.Length > 0) yield return statement;
                    current.Clear();
                    continue;
                }
                if (c == '\'' || c == '"' || c == '`') quote = c;
                current.Append(c);
            }
            string last = current.ToString().Trim();
            if (last.Length > 0) yield return last;
        }

        /// <summary>
        /// The schema version recorded in the MySQL database, or null when the marker table is
        /// missing or empty. An unreachable server throws.
        /// </summary>
        public static int? ReadSchemaVersion()
        {
            using DbConnection conn = CreateConnection();
            conn.Open();
            if (!ReadNames(conn, SqlTables, null).Contains(SchemaMarkerTable)) return null;
            using DbCommand cmd = NewCmd($"SELECT MAX(version) FROM {SchemaMarkerTable}", conn);
            object? version = cmd.ExecuteScalar();
            return version == null || version is DBNull ? null : Convert.ToInt32(version);
        }

        /// <summary>
        /// Brings a shared MySQL database of an older schema version up to ExpectedSchemaVersion:
        /// every step adds what the newer schema has (tables, columns) and raises the marker.
        /// Returns null on success, else the error. Runs in a write scope, so a read-only licence
        /// does not stop it.
        /// </summary>
        public static string? UpgradeSharedSchema(int fromVersion)
        {
            using var writeScope = BeginWriteScope();
            try
            {
                EnsureMySqlSchema();
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Creates or completes the MySQL schema and records its version; "SUCCESS" or the error.
        /// </summary>
        private static string CreateMySqlDataIfNotExists()
        {
            try
            {
                EnsureMySqlSchema();
                return "SUCCESS";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private const string SqlTables = "SELECT table_name FROM information_schema.tables WHERE table_schema=DATABASE()";

        /// <summary>Lines of a CREATE TABLE that define keys rather than columns.</summary>
        private static readonly string[] KeyLineWords = { "PRIMARY", "UNIQUE", "INDEX", "KEY", "CONSTRAINT", "FOREIGN" };

        /// <summary>
        /// Runs the schema and marker statements. A table that already exists is not created again
        /// but given the columns it lacks, so a database whose user may not CREATE passes as long
        /// as its tables are there.
        /// </summary>
        private static void EnsureMySqlSchema()
        {
            using DbConnection conn = CreateConnection();
            conn.Open();
            HashSet<string> tables = ReadNames(conn, SqlTables, null);
            foreach (string statement in SchemaStatements().Concat(SchemaMarkerStatements()))
            {
                string? table = CreatedTable(statement);
                if (table == null || !tables.Contains(table))
                {
                    using DbCommand create = NewCmd(statement, conn);
                    create.ExecuteNonQuery();
                    continue;
                }

                HashSet<string> columns = ReadNames(conn,
                    "SELECT column_name FROM information_schema.columns WHERE table_schema=DATABASE() AND table_name=@t", table);
                foreach (string line in statement.Split('\n').Skip(1))
                {
                    string definition = line.Trim().TrimEnd(',');
                    string column = definition.Split(' ')[0].Trim('`');
                    if (column.Length == 0 || column.StartsWith(")") || columns.Contains(column)
                        || KeyLineWords.Contains(column, StringComparer.OrdinalIgnoreCase)) continue;
                    using DbCommand alter = NewCmd($"ALTER TABLE `{table}` ADD COLUMN {definition}", conn);
                    alter.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The table a "CREATE TABLE IF NOT EXISTS" statement makes, else null.</summary>
        private static string? CreatedTable(string statement)
        {
            const string head = "CREATE TABLE IF NOT EXISTS ";
            if (!statement.StartsWith(head, StringComparison.OrdinalIgnoreCase)) return null;
            return statement.Substring(head.Length).Split(new[] { ' ', '(', '\r', '\n' }, 2)[0].Trim('`');
        }

        private static HashSet<string> ReadNames(DbConnection conn, string sql, string? table)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using DbCommand cmd = NewCmd(sql, conn);
            if (table != null) AddParam(cmd, "@t", table);
            using DbDataReader r = cmd.ExecuteReader();
            while (r.Read()) names.Add(r.GetString(0));
            return names;
        }
    }
}
