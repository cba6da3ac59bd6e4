/*
 * Detects whether the local SQLite databases still hold a previous account's data and, if so,
 * moves those files into a stamped archive folder. HasPreviousAccountTrace combines a row check on
 * fixed tables in the business database with an AppUsers/Companies check across every local SQLite
 * path. Archive calls it first. Any existing file that cannot be opened or queried counts as a
 * trace.
 */
using Microsoft.Data.Sqlite;

namespace EvtaVex.Shared.Data;

/// <summary>
/// Önceki hesabın yerel verisini tespit eder ve yeni hesaptan önce yerel veritabanı dosyalarını
/// tarihli bir archive klasörüne taşır — eski veri yeni kurulumla birleştirilmez.
/// </summary>
public static class LocalAccountArchive
{
    public const string ArchiveFolderName = "archive";

    /// <summary>
    /// Only rows in these tables count as business data; other tables are ignored.
    /// </summary>
    static readonly string[] BusinessTables =
    {
        "ShipmentOrders", "LoadingOrders", "DespatchNotes", "Invoices", "OrderLines",
        "Customers", "StockCards", "Barcodes", "Carriers", "FileObjects"
    };

    /// <summary>Archive edilecek bir şey var mı?</summary>
    public static bool HasPreviousAccountTrace() => HasBusinessData() || HasLocalIdentity();

    /// <summary>Yerel veritabanlarında kullanıcı/şirket kaydı var mı? (AppUsers/Companies.)</summary>
    public static bool HasLocalIdentity()
    {
        foreach (var path in DatabaseConfig.LocalSqliteFilePaths)
        {
            // Missing or empty paths are skipped rather than treated as a trace.
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) continue;
            try
            {
                using var conn = new SqliteConnection($"Data Source={path};Mode=ReadOnly;");
                conn.Open();
                if (AnyRow(conn, "AppUsers") || AnyRow(conn, "Companies")) return true;
            }
            // Dosya var ama açılamıyorsa da "iz var" say.
            catch { return true; }
        }
        return false;
    }

    /// <summary>İş tablolarının birinde satır var mı? (Yalnız sqlite_master'da bulunan tablolar denetlenir.)
    /// <paramref name="sqliteFilePath"/> verilmezse yerel iş veritabanı kullanılır.</summary>
    public static bool HasBusinessData(string? sqliteFilePath = null)
    {
        var dbPath = sqliteFilePath ?? BusinessDbPath;
        if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath)) return false;
        try
        {
            using var conn = new SqliteConnection($"Data Source={dbPath};Mode=ReadOnly;");
            conn.Open();
            // Existing tables are listed first so a table absent from this file is skipped instead
            // of throwing, which the catch below would count as a trace.
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                using var r = cmd.ExecuteReader();
                while (r.Read()) existing.Add(r.GetString(0));
            }
            foreach (var table in BusinessTables.Where(existing.Contains))
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = $"SELECT EXISTS(SELECT 1 FROM \"{table}\" LIMIT 1)";
                if (Convert.ToInt64(cmd.ExecuteScalar() ?? 0L) > 0L) return true;
            }
            return false;
        }
        catch { return true; } // iz var
    }

    /// <summary>
    /// Dosyaları (ana DB + -wal/-shm) archive-dalına taşır. Dönüş: archive klasör yolu.
    /// </summary>
    public static string? Archive(string previousOwnerEmail, DateTime stampUtc)
    {
        var dbPath = BusinessDbPath;
        if (string.IsNullOrEmpty(dbPath)) return null;
        var dir = Path.GetDirectoryName(dbPath);
        if (string.IsNullOrEmpty(dir)) return null;
        // Returns null with no folder created when no trace is found.
        if (!HasPreviousAccountTrace()) return null;

        // The folder name is the UTC stamp as yyyyMMdd-HHmmss plus the email slug, under an
        // archive folder beside the business database.
        var archiveDir = Path.Combine(dir, ArchiveFolderName, $"{stampUtc:yyyyMMdd-HHmmss}-{Slug(previousOwnerEmail)}");
        Directory.CreateDirectory(archiveDir);

        // Pooled connections can keep the files open, which would make the moves below fail.
        SqliteConnection.ClearAllPools(); // havuzdaki tutamaçları bırak
        foreach (var path in DatabaseConfig.LocalSqliteFilePaths)
        {
            // The write-ahead log and shared-memory companions move with each main file so the
            // archived database stays consistent.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
            {
                var src = path + suffix;
                // Moving leaves no database file at the original path; overwrite replaces a
                // same-named file already in the folder.
                if (File.Exists(src)) File.Move(src, Path.Combine(archiveDir, Path.GetFileName(src)), overwrite: true);
            }
        }
        return archiveDir;
    }

    static bool AnyRow(SqliteConnection conn, string table)
    {
        using var e = conn.CreateCommand();
        e.CommandText = "SELECT EXISTS(SELECT 1 FROM sqlite_master WHERE type='table' AND name=@t)";
        e.Parameters.AddWithValue("@t", table);
        // A missing table returns false before the row query, which would otherwise throw.
        if (Convert.ToInt64(e.ExecuteScalar() ?? 0L) == 0L) return false;
        using var c = conn.CreateCommand();
        c.CommandText = $"SELECT EXISTS(SELECT 1 FROM \"{table}\" LIMIT 1)";
        return Convert.ToInt64(c.ExecuteScalar() ?? 0L) > 0L;
    }

    /// <summary>
    /// The Data Source of the configured connection string, or empty when it has none.
    /// </summary>
    static string BusinessDbPath => new SqliteConnectionStringBuilder(DatabaseConfig.LocalSqliteConnectionString).DataSource ?? string.Empty;

    static string Slug(string email)
    {
        // Blank emails fall back to a fixed folder suffix.
        if (string.IsNullOrWhiteSpace(email)) return "onceki-hesap";
        return new string(email.Trim().ToLowerInvariant().Select(ch => char.IsLetterOrDigit(ch) ? ch : '-').ToArray()).Trim('-');
    }
}
