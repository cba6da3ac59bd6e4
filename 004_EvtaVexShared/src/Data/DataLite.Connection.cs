/*
 * Supplies the shared data-access plumbing for DataLite. It builds SQLite or MySQL connections
 * from layered connection-string sources and creates commands that expand {NOW}/{TODAY}
 * placeholders, bind the current tenant, and refuse write statements in read-only or tenant-less
 * contexts. The tenant and connection values held in _tenant and _connOverride take precedence
 * over the resolver delegates. TenantWhere, TenantAnd and TenantInsert add tenant filters to SQL
 * text, and NewCmd binds the matching @__tenant parameter. Failures go through GuardRead or
 * FailWrite, which rethrow some exception types and report the rest through OnUnexpectedError.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Microsoft.Data.Sqlite;
using MySqlConnector;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// Returns "SUCCESS" or the exception message instead of throwing. The schema script runs
        /// before the migrations so that they work on existing tables.
        /// </summary>
        public static string CreateAuthDataIfNotExists()
        {
            try
            {
                using (SqliteConnection conn = CreateAuthConnection())
                {
                    conn.Open();

                    using (SqliteCommand schemaCmd = conn.CreateCommand())
                    {
                        schemaCmd.CommandText = AuthSqliteSchema;
                        schemaCmd.ExecuteNonQuery();
                    }

                    // Migrasyonlar tek tek çalışır; zaten uygulanmış olanın hatası yutulur.
                    foreach (string migration in AuthMigrations)
                    {
                        // Only SqliteException is swallowed here; any other exception reaches the
                        // outer catch, skips the remaining migrations and returns its message.
                        try
                        {
                            using (SqliteCommand migrationCmd = conn.CreateCommand())
                            {
                                migrationCmd.CommandText = migration;
                                migrationCmd.ExecuteNonQuery();
                            }
                        }
                        catch (SqliteException)
                        {
                        }
                    }

                    return "SUCCESS";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static Func<bool> ReadOnlyResolver { get; set; }

        /// <summary>
        /// True if the static ReadOnly flag is set or the resolver returns true; with no resolver
        /// set, only the flag counts.
        /// </summary>
        public static bool IsReadOnlyNow => ReadOnly || (ReadOnlyResolver?.Invoke() ?? false);

        public static IDisposable BeginWriteScope() => new WriteScope();

        /// <summary>
        /// A null list passes. Each quantity must be finite and above zero: 0.5 passes, while 0,
        /// -1, NaN or infinity throws with the given code.
        /// </summary>
        private static void RequirePositiveQuantities<T>(List<T> lines, Func<T, double> qty, string code)
        {
            if (lines == null) return;

            foreach (T line in lines)
            {
                double value = qty(line);
                if (value <= 0d || double.IsNaN(value) || double.IsInfinity(value))
                    throw new IntegrityViolationException(code, $"Geçersiz miktar ({value}). Miktar pozitif olmalı; işlem kaydedilmedi.");
            }
        }

        /// <summary>
        /// A missing tenant is rethrown with its original stack trace; any other exception is only
        /// reported, so the caller goes on with its own fallback result.
        /// </summary>
        private static void GuardRead(Exception ex, [CallerMemberName] string op = "")
        {
            if (ex is TenantContextMissingException)
                ExceptionDispatchInfo.Capture(ex).Throw();

            OnUnexpectedError?.Invoke(op, ex);
        }

        /// <summary>
        /// An exception that is already a DataOperationException is rethrown first, so it is never
        /// wrapped twice. Read-only, missing-tenant and integrity rejections return false without
        /// being reported. Other errors are reported, then wrapped and thrown when TenantRequired
        /// is set, and otherwise turn into false.
        /// </summary>
        private static bool FailWrite(Exception ex, [CallerMemberName] string op = "")
        {
            if (ex is DataOperationException)
                ExceptionDispatchInfo.Capture(ex).Throw();

            if (ex is ReadOnlyLicenseException || ex is TenantContextMissingException || ex is IntegrityViolationException)
                return false;

            OnUnexpectedError?.Invoke(op, ex);

            if (TenantRequired)
                throw new DataOperationException(op, ex);

            return false;
        }

        public static Func<string> TenantResolver { get; set; }

        /// <summary>
        /// The scoped value wins over the resolver; the result is null when neither supplies a
        /// tenant.
        /// </summary>
        public static string CurrentTenant => _tenant.Value ?? TenantResolver?.Invoke();

        public static IDisposable BeginTenantScope(string tenantId) => new TenantScope(tenantId);

        public static Func<string, string> TenantConnectionResolver { get; set; }

        public static Func<string> ConnectionResolver { get; set; }

        /// <summary>
        /// Precedence is the scoped override, then the resolver, then the static ConnectionString.
        /// </summary>
        public static string EffectiveConnectionString =>
            _connOverride.Value ?? ConnectionResolver?.Invoke() ?? ConnectionString;

        private static void RequireTenant()
        {
            if (TenantRequired && CurrentTenant == null)
                throw new TenantContextMissingException();
        }

        internal static string TenantWhere(string alias = "")
        {
            RequireTenant();
            // "1=1" keeps a WHERE clause valid when there is no tenant; alias "u." gives
            // "u.tenant_id=@__tenant".
            return CurrentTenant != null ? alias + "tenant_id=@__tenant" : "1=1";
        }

        internal static string TenantAnd(string alias = "")
        {
            RequireTenant();
            return CurrentTenant != null ? " AND " + alias + "tenant_id=@__tenant" : string.Empty;
        }

        /// <summary>
        /// Both parts end in ", " so callers can put them in front of their own column and value
        /// lists.
        /// </summary>
        internal static (string Columns, string Values) TenantInsert()
        {
            RequireTenant();
            return CurrentTenant != null
                ? ("tenant_id, ", "@__tenant, ")
                : (string.Empty, string.Empty);
        }

        private static bool IsWriteSql(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return false;

            // Returns true as soon as any statement in the batch begins with a write keyword.
            foreach (string statement in sql.Split(';', StringSplitOptions.None))
            {
                // Baştaki "--" yorum satırlarını atla.
                string text = statement.TrimStart();
                // Leading comment lines are dropped; a comment with no newline empties the whole
                // statement.
                while (text.StartsWith("--"))
                {
                    int newLine = text.IndexOf('\n');
                    if (newLine < 0)
                    {
                        text = string.Empty;
                        break;
                    }
                    text = text.Substring(newLine + 1).TrimStart();
                }

                if (text.Length == 0) continue;

                foreach (string keyword in WriteKeywords)
                {
                    if (text.Length < keyword.Length) continue;
                    if (!text.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)) continue;

                    // A keyword matches only as a whole word: for a keyword K, "Kx ..." is skipped
                    // when x is a letter or digit, while "K " or a bare "K" matches.
                    bool wholeWord = text.Length == keyword.Length || !char.IsLetterOrDigit(text[keyword.Length]);
                    if (wholeWord) return true;
                }
            }

            return false;
        }

        public static DbConnection CreateConnection()
        {
            // The connection string is resolved again on each call, so a scope or resolver change
            // applies to the next connection.
            if (IsMySQL)
                return new MySqlConnection(EffectiveConnectionString);

            return new SqliteConnection(EffectiveConnectionString);
        }

        public static SqliteConnection CreateAuthConnection()
        {
            // Falls back to the main ConnectionString when AuthConnectionString is null or empty;
            // the auth store is opened with SQLite in either case.
            string connectionString = string.IsNullOrEmpty(AuthConnectionString) ? ConnectionString : AuthConnectionString;
            return new SqliteConnection(connectionString);
        }

        private static DbCommand NewCmd(string sql, DbConnection conn, DbTransaction tx = null)
        {
            // Placeholders are expanded before the write checks, so those checks see the final
            // SQL.
            if (sql.Contains('{'))
                sql = sql.Replace("{NOW}", SqlNow).Replace("{TODAY}", SqlToday);

            // While this flag is set, both the read-only check and the tenant check are skipped.
            bool inWriteScope = _writeScope.Value;

            // The read-only check comes first, so a write with no tenant in read-only mode raises
            // ReadOnlyLicenseException.
            if (!inWriteScope && IsWriteSql(sql) && IsReadOnlyNow)
                throw new ReadOnlyLicenseException();

            if (TenantRequired && CurrentTenant == null && !inWriteScope && IsWriteSql(sql))
                throw new TenantContextMissingException();

            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            if (tx != null)
                cmd.Transaction = tx;

            // The tenant parameter is bound only when the SQL text refers to @__tenant.
            if (CurrentTenant != null && sql.Contains("@__tenant"))
                AddParam(cmd, "@__tenant", CurrentTenant);

            return cmd;
        }

        private static void AddParam(DbCommand cmd, string name, object value)
        {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            // Null values are stored as DBNull so that providers accept them.
            parameter.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(parameter);
        }

        internal static string SqlNow => IsMySQL ? "NOW()" : "datetime('now')";

        internal static string SqlToday => IsMySQL ? "CURDATE()" : "date('now')";

        internal static string SqlIntType => IsMySQL ? "SIGNED" : "INTEGER";

        private static string UserNameExpr => IsMySQL
            ? "COALESCE(u.display_name,'')"
            : "COALESCE(u.FirstName || ' ' || u.LastName, u.UserName, '')";

        /// <summary>
        /// The MySQL join is filtered by tenant through TenantAnd, so reading this property can
        /// throw TenantContextMissingException; the SQLite join has no tenant filter.
        /// </summary>
        private static string UserJoin => IsMySQL
            ? " LEFT JOIN TenantUsers u ON u.user_id=ol.created_by_user_id" + TenantAnd("u.")
            : " LEFT JOIN AppUsers u ON u.UserId=ol.created_by_user_id";

        private static string UserNameFilter => IsMySQL
            ? " AND u.display_name_norm LIKE @userName"
            : " AND (u.UserName LIKE @userName OR u.FirstName LIKE @userName OR u.LastName LIKE @userName)";

        /// <summary>
        /// Turkish letters are folded to ASCII before upper-casing. For example, " şişe " trims to
        /// "şişe", becomes "SiSe" after the ş replacement, and ends as "SISE". Null or empty input
        /// gives an empty string.
        /// </summary>
        public static string Normalize(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;

            return s.Trim()
                .Replace('İ', 'I').Replace('ı', 'I')
                .Replace('Ş', 'S').Replace('ş', 'S')
                .Replace('Ğ', 'G').Replace('ğ', 'G')
                .Replace('Ü', 'U').Replace('ü', 'U')
                .Replace('Ö', 'O').Replace('ö', 'O')
                .Replace('Ç', 'C').Replace('ç', 'C')
                .ToUpperInvariant();
        }
    }
}
