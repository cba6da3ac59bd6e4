using Microsoft.Extensions.Configuration;
using Alsanex.Storage;

namespace EvtaVex.Shared.Data
{
    /// <summary>
    /// SQLite↔MySQL geçişini tek bir DB seçiciyle yöneten karar verici.
    /// appsettings.json'daki Database:Provider alanı "Sqlite" ya da "MySql" olarak ayarlanır.
    /// Her iki provider de aynı DataLite.* API'sini kullanır — çağıran kodda değişiklik gerekmez.
    /// Boş "Database:ConnectionString" ile SQLite, verilen klasördeki sevkiyat.sqlite dosyasını kullanır.
    /// İki DB arasında otomatik veri aktarımı yoktur.
    /// </summary>
    public static class DatabaseConfig
    {
        public const string SqliteProvider = "Sqlite";
        public const string MySqlProvider = "MySql";

        /// <summary>
        /// Custom provider türleri — DbMode "custom" seçildiğinde kullanılır.
        /// </summary>
        public const string CustomProviderMySql = "mysql";
        public const string CustomProviderMsSql = "mssql";

        /// <summary>Custom DB provider + connection string için kalıcı lokal storage anahtarları.</summary>
        public const string CustomProviderStorageKey = "alsanex.customdb.provider";
        public const string CustomConnStringStorageKey = "alsanex.customdb.cs";
        /// <summary>İlk açılış (transfer) wizard'ı tamamlandığında kalıcı lokalde set edilen anahtar.</summary>
        public const string MigrationCompletedStorageKey = "alsanex.migration.completed";

        /// <summary>Uygulama başlangıcında yüklenen custom provider (mysql / mssql). Boşsa custom seçilmedi.</summary>
        public static string CustomProvider { get; private set; }
        /// <summary>Uygulama başlangıcında yüklenen connection string. Boşsa SQLite'a düşülür.</summary>
        public static string CustomConnectionString { get; private set; }
        /// <summary>İlk açılış transfer wizard'ında seçilen DbMode (private-mysql/central-mysql).</summary>
        public static string MigrationCompletedDbMode { get; private set; }

        /// <summary>İlk açılış wizard'ı kullanıcı seçimini yaptığında çağrılır; seçilen DbMode'u saklar.</summary>
        public static void SetMigrationCompleted(string dbMode)
        {
            // Held only in memory for this process. For cloud modes, ApplyDbMode proceeds only
            // when this holds a cloud mode.
            MigrationCompletedDbMode = dbMode;
        }

        /// <summary>Cloud DB modları = central-mysql veya private-mysql.</summary>
        public static bool IsCloudDbMode(string dbMode)
        {
            return string.Equals(dbMode, "central-mysql", System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(dbMode, "private-mysql", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Custom provider + connection string'i set eder.
        /// Bir sonraki ApplyDbMode("custom") çağrısı bu değerleri okur.
        /// </summary>
        public static void SetCustomConnection(string provider, string connectionString)
        {
            // Stored without validation. ApplyDbMode treats a blank connection string as missing
            // and accepts only "mysql", in any case, as a provider.
            CustomProvider = provider;
            CustomConnectionString = connectionString;
        }

        static string LocalSqlite
        {
            get { return "Data Source=" + System.IO.Path.Combine(_defaultDbFolder, "sevkiyat.sqlite") + ";"; }
        }

        static string AuthSqlite
        {
            get { return "Data Source=" + System.IO.Path.Combine(_defaultDbFolder, "sevkiyat_auth.sqlite") + ";"; }
        }

        public static string LocalSqliteConnectionString
        {
            get { return LocalSqlite; }
        }

        /// <summary>
        /// A new array is built on each read. Both paths depend on the folder set by Initialize.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<string> LocalSqliteFilePaths
        {
            get
            {
                return new[]
                {
                    System.IO.Path.Combine(_defaultDbFolder, "sevkiyat.sqlite"),
                    System.IO.Path.Combine(_defaultDbFolder, "sevkiyat_auth.sqlite"),
                };
            }
        }

        public static string Initialize(IConfiguration config, string defaultDbFolder)
        {
            // ApplyDbMode depends on both fields. Before Initialize runs, the folder is empty and
            // the local SQLite paths resolve relative to the working directory.
            _config = config;
            _defaultDbFolder = defaultDbFolder;
            System.IO.Directory.CreateDirectory(defaultDbFolder);

            string provider = (config["Database:Provider"] ?? SqliteProvider).Trim();
            string connectionString = config["Database:ConnectionString"] ?? string.Empty;
            string authConnectionString = config["Database:AuthConnectionString"] ?? string.Empty;

            // Provider is trimmed and compared case-insensitively, so " mysql " selects MySQL. Any
            // other value, including a typo, selects SQLite.
            if (string.Equals(provider, MySqlProvider, System.StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(connectionString))
                {
                    throw new System.InvalidOperationException(
                        "Database:Provider=MySql için Database:ConnectionString zorunludur.");
                }

                DataLite.IsMySQL = true;
                DataLite.ConnectionString = connectionString;
                // Without a separate auth connection, auth data lives in sevkiyat_auth.sqlite in
                // the default folder while business data goes to MySQL.
                DataLite.AuthConnectionString = string.IsNullOrWhiteSpace(authConnectionString)
                    ? "Data Source=" + System.IO.Path.Combine(defaultDbFolder, "sevkiyat_auth.sqlite") + ";"
                    : authConnectionString;

                string businessResult = DataLite.CreateDataIfNotExists();
                string authResult = DataLite.CreateAuthDataIfNotExists();
                // Both creations run even if the first fails. On failure both results are
                // combined, as "Business: SUCCESS | Auth: " followed by the auth result.
                return businessResult == "SUCCESS" && authResult == "SUCCESS"
                    ? "SUCCESS"
                    : "Business: " + businessResult + " | Auth: " + authResult;
            }

            // SQLite — provider kümesi dışı her şey SQLite'a düşer (Database:Provider alanı yok
            // olsa da, "Sqlite" olsa da aynı yola girer).
            DataLite.IsMySQL = false;
            DataLite.ConnectionString = string.IsNullOrWhiteSpace(connectionString)
                ? "Data Source=" + System.IO.Path.Combine(defaultDbFolder, "sevkiyat.sqlite") + ";"
                : connectionString;
            // On this path the auth connection string is taken as configured, possibly empty, and
            // only the business database is created.
            DataLite.AuthConnectionString = authConnectionString;

            return DataLite.CreateDataIfNotExists();
        }

        public static string ApplyDbMode(string dbMode)
        {
            if (_config == null)
            {
                throw new System.InvalidOperationException(
                    "DatabaseConfig.Initialize, ApplyDbMode'dan önce çağrılmalı.");
            }

            System.IO.Directory.CreateDirectory(_defaultDbFolder);

            // -------------------------------------------------------------------
            // Custom provider — MySQL: MySQL'e bağlan + şema kontrol et.
            // MSSQL: henüz çalışma zamanında desteklenmiyor.
            // -------------------------------------------------------------------
            if (dbMode == "custom")
            {
                string cs = CustomConnectionString;
                if (string.IsNullOrWhiteSpace(cs))
                {
                    // Local SQLite is applied before returning, so the app keeps a working
                    // database. IsCustomDbBlocking treats this code as non-blocking.
                    ApplyLocalSqlite();
                    return "MISSING_CONNECTION_STRING";
                }

                if (string.Equals(CustomProvider, CustomProviderMySql, System.StringComparison.OrdinalIgnoreCase))
                {
                    DataLite.IsMySQL = true;
                    DataLite.ConnectionString = cs;
                    // With a custom MySQL business database, auth stays in the local
                    // sevkiyat_auth.sqlite file.
                    DataLite.AuthConnectionString = AuthSqlite;

                    int? custDbSchema;
                    try
                    {
                        // Any exception from reading the version is turned into
                        // CUSTOM_DB_UNREACHABLE with its message.
                        custDbSchema = DataLite.ReadSchemaVersion();
                    }
                    catch (System.Exception ex)
                    {
                        return "CUSTOM_DB_UNREACHABLE: " + ex.Message;
                    }

                    if (custDbSchema == null)
                    {
                        // No schema is created on a custom database here. A null version is
                        // returned as SCHEMA_NOT_INITIALIZED.
                        return "SCHEMA_NOT_INITIALIZED";
                    }

                    int? custGateDb  = custDbSchema;
                    int custGateApp  = 2;
                    // The app expects schema version 2. An older database is upgraded in place
                    // from its current version, and a newer one is refused. After a successful
                    // upgrade the flow continues to the auth check.
                    if (custGateDb < custGateApp)
                    {
                        var upgradeErr = DataLite.UpgradeSharedSchema(custDbSchema.Value);
                        if (upgradeErr != null)
                        {
                            return $"SCHEMA_UPGRADE_FAILED: db={custDbSchema} " +
                                   $"app={2} — {upgradeErr}";
                        }
                    }
                    else if (custDbSchema != 2)
                    {
                        return $"SCHEMA_VERSION_MISMATCH: db={custDbSchema} app={2}";
                    }

                    string custAuthResult = DataLite.CreateAuthDataIfNotExists();
                    return custAuthResult == "SUCCESS" ? "SUCCESS" : "Auth: " + custAuthResult;
                }

                // MSSQL henüz desteklenmiyor: SQLite'a düşer.
                ApplyLocalSqlite();
                // Returned for any provider other than "mysql", including null. Local SQLite is
                // already active at this point.
                return "MSSQL_RUNTIME_PENDING";
            }

            // -------------------------------------------------------------------
            // MySQL modları (central-mysql | private-mysql): yalnızca migration tamamlandıysa.
            // Aksi halde otomatik SQLite'a fallback.
            // -------------------------------------------------------------------
            if (dbMode == "private-mysql" || dbMode == "central-mysql")
            {
                // Any completed cloud mode unlocks both cloud modes, so completing "central-mysql"
                // also lets "private-mysql" through. Both read the same Database:ConnectionString.
                if (!IsCloudDbMode(MigrationCompletedDbMode))
                {
                    ApplyLocalSqlite();
                    return "MIGRATION_PENDING";
                }

                // Cloud modes take the connection from configuration, not from the one set by
                // SetCustomConnection.
                string cloudCs = _config["Database:ConnectionString"];
                if (string.IsNullOrWhiteSpace(cloudCs))
                {
                    return "MISSING_CONNECTION_STRING";
                }

                DataLite.IsMySQL = true;
                DataLite.ConnectionString = cloudCs;
                DataLite.AuthConnectionString = AuthSqlite; // auth her zaman SQLite

                string bizCloudResult = DataLite.CreateDataIfNotExists();
                string authCloudResult = DataLite.CreateAuthDataIfNotExists();

                return bizCloudResult == "SUCCESS" && authCloudResult == "SUCCESS"
                    ? "SUCCESS"
                    : "Business: " + bizCloudResult + " | Auth: " + authCloudResult;
            }

            // -------------------------------------------------------------------
            // Local / bilinmeyen mod → SQLite
            // -------------------------------------------------------------------
            return ApplyLocalSqlite();
        }

        /// <summary>Custom DB açılış kontrolünde engelleyici anlamına gelen sonuçlar.</summary>
        public static bool IsCustomDbBlocking(string applyResult)
        {
            if (applyResult == null) return false;
            // SUCCESS, eksik connection string ve MSSQL placeholder engellemez.
            if (applyResult == "SUCCESS" || applyResult.StartsWith("MISSING_CONNECTION_STRING", System.StringComparison.Ordinal) || applyResult.StartsWith("MSSQL_RUNTIME_PENDING", System.StringComparison.Ordinal)) return false;
            return true;
        }

        /// <summary>
        /// Şema uyumsuzluğu ya da şema yükseltme hatası dışında adımlı aktarıma geçişe izin verir.
        /// </summary>
        public static bool AllowsTransferEscape(string applyResult)
        {
            if (applyResult == null) return false;
            // Every non-null result except the two schema-version failures allows the escape,
            // including an unreachable database and an uninitialised schema.
            return !applyResult.StartsWith("SCHEMA_VERSION_MISMATCH", System.StringComparison.Ordinal)
                && !applyResult.StartsWith("SCHEMA_UPGRADE_FAILED", System.StringComparison.Ordinal);
        }

        static string ApplyLocalSqlite()
        {
            DataLite.IsMySQL = false;
            DataLite.ConnectionString = LocalSqlite;
            // Local mode clears the auth connection string, unlike the cloud and custom modes,
            // which point auth at sevkiyat_auth.sqlite.
            DataLite.AuthConnectionString = string.Empty;
            return DataLite.CreateDataIfNotExists();
        }

        static IConfiguration _config;
        static string _defaultDbFolder = string.Empty;
    }
}
