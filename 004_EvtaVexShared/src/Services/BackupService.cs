/*
 * Makes and restores copies of the local SQLite business database: backups go to a backups folder
 * beside the database file, and archives go to its archives subfolder. Create, archive, restore
 * and delete all pass through RunAsync, which refuses when data is in MySQL, runs the work on a
 * pool thread and turns any exception into LastError and false. Copies use SQLite's online backup,
 * so the source may stay open. Settings live as JSON in the backups folder, and writes to that
 * file are serialized by one static lock. Listing and pruning read the folders directly.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services.Migration;

namespace EvtaVex.Shared.Services;

/// <summary>Otomatik yedek ayarları; yedek klasöründe JSON olarak durur.</summary>
public sealed class BackupSettings
{
    public bool IsEnabled { get; set; }
    /// <summary>Saat cinsinden yedek aralığı (1–720).</summary>
    public int PeriodHours { get; set; } = 24;
    /// <summary>Son başarılı yedeğin zamanı (UTC).</summary>
    public DateTime? LastBackupAt { get; set; }
}

/// <summary>
/// GetBackupsAsync sets Backup for files in the backups folder and Archive for files in the
/// archives subfolder.
/// </summary>
public enum BackupKind
{
    Backup,
    Archive
}

public sealed class ArchiveInfo
{
    public string FileName { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    /// <summary>Yerel saat.</summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Whole kilobytes by integer division: 1,500 bytes gives 1.
    /// </summary>
    public long SizeKb { get; set; }
}

public sealed class BackupEntry
{
    /// <summary>Yerel saat.</summary>
    public DateTime CreatedAt { get; set; }
    public BackupKind Kind { get; set; }
    public string FilePath { get; set; } = string.Empty;
    /// <summary>
    /// Built as "Data Source=" plus the file's full path.
    /// </summary>
    public string ConnectionStringMasked { get; set; } = string.Empty;
    public long SizeKb { get; set; }
    /// <summary>"Bu veritabanıyla devam et" sunulur mu.</summary>
    public bool CanSwitch { get; set; }
}

/// <summary>Yedek, arşiv ve geri yükleme — yerel SQLite veritabanı dosyası üzerinde.</summary>
public interface IBackupService
{
    string? LastError { get; }
    Task<BackupSettings> GetSettingsAsync();
    Task SaveSettingsAsync(BackupSettings settings);
    Task<bool> CreateBackupAsync(string prefix);
    Task UpdateLastBackupAtAsync();
    Task<List<ArchiveInfo>> GetArchivesAsync();
    Task<(List<BackupEntry> Items, int TotalItems)> GetBackupsAsync(int page, int size);
    Task<bool> RestoreAndSwitchAsync(string path);
    Task<bool> SaveCurrentAsArchiveAsync();
    /// <summary>Yedek ya da arşiv dosyasını siler (yalnız yedek klasörü içinden).</summary>
    Task<bool> DeleteArchiveAsync(string path);
}

/// <summary>Zamanlanmış yedeklemeyi başlatır (geçit açılınca bir kez).</summary>
public interface IBackupScheduler
{
    Task StartAsync();
}

/// <summary>
/// Yedekler veri klasörünün <c>backups</c> alt klasörüne, arşivler <c>backups/archives</c>'a yazılır.
/// Yerel modda iş ve kimlik tabloları aynı dosyadadır (sevkiyat.sqlite); yedek onun tutarlı bir
/// kopyasıdır (SQLite çevrimiçi yedek API'si). Dosya adının öneki listelemede önemsizdir.
/// </summary>
public sealed class BackupService : IBackupService
{
    public const string BackupFolderName = "backups";
    public const string ArchiveFolderName = "archives";
    private const string SettingsFileName = "backup-settings.json";
    /// <summary>Budamada saklanan en yeni yedek sayısı; arşivler budanmaz.</summary>
    private const int KeepBackups = 30;
    /// <summary>
    /// Static, so all instances share it and two saves never write the settings file at once.
    /// </summary>
    private static readonly SemaphoreSlim SettingsLock = new(1, 1);

    /// <summary>Yedek yalnız veri bu cihazdaki SQLite'tayken anlamlıdır.</summary>
    public static bool IsBackupEligible => !DataLite.IsMySQL;

    public string? LastError { get; private set; }

    /// <summary>
    /// The first local SQLite path is the business database; every folder below is derived from its
    /// directory.
    /// </summary>
    private static string BusinessDbPath => DatabaseConfig.LocalSqliteFilePaths[0];
    private static string BackupFolder => Path.Combine(Path.GetDirectoryName(BusinessDbPath)!, BackupFolderName);
    private static string ArchiveFolder => Path.Combine(BackupFolder, ArchiveFolderName);
    private static string SettingsPath => Path.Combine(BackupFolder, SettingsFileName);

    public async Task<BackupSettings> GetSettingsAsync()
    {
        // A missing file gives defaults: disabled, 24 hours, no last backup.
        if (!File.Exists(SettingsPath)) return new BackupSettings();
        // A JSON null or malformed JSON also gives defaults; I/O errors are not caught here.
        try { return JsonSerializer.Deserialize<BackupSettings>(await File.ReadAllTextAsync(SettingsPath)) ?? new BackupSettings(); }
        catch (JsonException) { return new BackupSettings(); }
    }

    public async Task SaveSettingsAsync(BackupSettings settings)
    {
        // Clamped on the caller's object before saving: 0 becomes 1, and 1000 becomes 720.
        settings.PeriodHours = Math.Clamp(settings.PeriodHours, 1, 720);
        await SettingsLock.WaitAsync();
        try
        {
            Directory.CreateDirectory(BackupFolder);
            await File.WriteAllTextAsync(SettingsPath, JsonSerializer.Serialize(settings));
        }
        finally { SettingsLock.Release(); }
    }

    /// <summary>
    /// Read, change, write keeps the other settings and stamps only LastBackupAt in UTC.
    /// </summary>
    public async Task UpdateLastBackupAtAsync()
    {
        var s = await GetSettingsAsync();
        s.LastBackupAt = DateTime.UtcNow;
        await SaveSettingsAsync(s);
    }

    /// <summary>
    /// The prefix only names the file; the millisecond timestamp keeps names apart.
    /// </summary>
    public Task<bool> CreateBackupAsync(string prefix) => RunAsync(() =>
    {
        Directory.CreateDirectory(BackupFolder);
        CopyDatabase(BusinessDbPath, Path.Combine(BackupFolder, FileNameFor(prefix)));
    });

    /// <summary>Tüm veriyi arşive yazar, sonra iş tablolarını boşaltır; kullanıcılar ve şirket kalır.</summary>
    public Task<bool> SaveCurrentAsArchiveAsync() => RunAsync(() =>
    {
        // The archive copy comes first, so if copying throws, ResetBusinessData never runs and the
        // data stays.
        Directory.CreateDirectory(ArchiveFolder);
        CopyDatabase(BusinessDbPath, Path.Combine(ArchiveFolder, FileNameFor("archive")));
        ResetBusinessData();
    });

    public Task<bool> RestoreAndSwitchAsync(string path) => RunAsync(() =>
    {
        // The path is checked before anything is touched, so only a file inside the backups folder
        // can overwrite the live database.
        var file = InBackupFolder(path);
        // Pooled handles would keep serving the old pages of the file.
        SqliteConnection.ClearAllPools();
        CopyDatabase(file, BusinessDbPath);
        // An older backup is brought up to the current schema.
        var r = DataLite.CreateDataIfNotExists();
        // Any result other than SUCCESS becomes an exception, so RunAsync returns false with that
        // text as LastError; the database file has already been replaced by then.
        if (r != "SUCCESS") throw new InvalidOperationException(r);
    });

    /// <summary>
    /// Archives sit under the backups folder, so this deletes either kind.
    /// </summary>
    public Task<bool> DeleteArchiveAsync(string path) => RunAsync(() => File.Delete(InBackupFolder(path)));

    /// <summary>
    /// Not run through RunAsync, so this lists files in MySQL mode too; an absent folder gives an
    /// empty list.
    /// </summary>
    public Task<List<ArchiveInfo>> GetArchivesAsync() => Task.FromResult(
        Files(ArchiveFolder).Select(f => new ArchiveInfo
        {
            FileName = f.Name,
            FilePath = f.FullName,
            CreatedAt = f.LastWriteTime,
            SizeKb = f.Length / 1024
        }).ToList());

    public Task<(List<BackupEntry> Items, int TotalItems)> GetBackupsAsync(int page, int size)
    {
        // Both folders are merged and sorted newest first by UTC write time before paging.
        var all = Files(BackupFolder).Select(f => (f, BackupKind.Backup))
            .Concat(Files(ArchiveFolder).Select(f => (f, BackupKind.Archive)))
            .OrderByDescending(e => e.f.LastWriteTimeUtc)
            .Select(e => new BackupEntry
            {
                CreatedAt = e.f.LastWriteTime,
                Kind = e.Item2,
                FilePath = e.f.FullName,
                ConnectionStringMasked = "Data Source=" + e.f.FullName,
                SizeKb = e.f.Length / 1024,
                CanSwitch = IsBackupEligible
            }).ToList();
        // Page and size below 1 count as 1: page 3 with size 10 skips 20 and takes 10, and
        // TotalItems is the count before paging.
        size = Math.Max(1, size);
        var items = all.Skip((Math.Max(1, page) - 1) * size).Take(size).ToList();
        return Task.FromResult((items, all.Count));
    }

    /// <summary>Eski otomatik yedekleri siler; en yeni <see cref="KeepBackups"/> tanesi kalır.</summary>
    public Task PruneAsync()
    {
        // Files come newest first, so skipping 30 deletes only the older ones; the archives
        // subfolder is not searched, and a file that throws IOException is left in place.
        foreach (var f in Files(BackupFolder).Skip(KeepBackups))
        {
            try { f.Delete(); } catch (IOException) { }
        }
        return Task.CompletedTask;
    }

    private async Task<bool> RunAsync(Action work)
    {
        // Cleared first, so an earlier failure's message does not outlive a later success.
        LastError = null;
        if (!IsBackupEligible)
        {
            LastError = Localizer.Get("Backups are only available for the local database.");
            return false;
        }
        try
        {
            await Task.Run(work);
            return true;
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
            return false;
        }
    }

    /// <summary>Newest first; only the .sqlite files directly in the folder.</summary>
    private static IEnumerable<FileInfo> Files(string folder) => Directory.Exists(folder)
        ? new DirectoryInfo(folder).GetFiles("*.sqlite").OrderByDescending(f => f.LastWriteTimeUtc)
        : Enumerable.Empty<FileInfo>();

    private static string FileNameFor(string prefix)
    {
        // A blank prefix becomes "backup", and characters not allowed in file names become
        // underscores: "daily/run" gives "daily_run_<local timestamp>.sqlite".
        var safe = new string((string.IsNullOrWhiteSpace(prefix) ? "backup" : prefix.Trim())
            .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        return $"{safe}_{DateTime.Now:yyyyMMdd_HHmmss_fff}.sqlite";
    }

    /// <summary>Only files under the backup folder may be restored or deleted.</summary>
    private static string InBackupFolder(string path)
    {
        // GetFullPath resolves ".." segments before the prefix test.
        var full = Path.GetFullPath(path);
        // The trailing separator stops a sibling folder such as "backups2" from passing. The
        // comparison is ordinal, so a path that differs only in letter case fails, and so does a
        // missing file.
        var root = Path.GetFullPath(BackupFolder) + Path.DirectorySeparatorChar;
        if (!full.StartsWith(root, StringComparison.Ordinal) || !File.Exists(full))
            throw new FileNotFoundException(Localizer.Get("Backup file not found."), Path.GetFileName(path));
        return full;
    }

    /// <summary>Consistent copy through SQLite's online backup, also while the app holds the source open.</summary>
    private static void CopyDatabase(string from, string to)
    {
        // The source opens read-only. Pooling is off, so both handles close on dispose and leave
        // no open file behind.
        using var src = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = from, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
        using var dst = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = to, Pooling = false }.ToString());
        src.Open();
        dst.Open();
        src.BackupDatabase(dst);
    }

    private static void ResetBusinessData()
    {
        // Only the catalog's tables and the two tmp tables are emptied; other tables keep their
        // rows.
        var tables = MigrationCatalog.Tables.Select(t => t.Name).Concat(new[] { "tmp_loading", "tmp_barcodes" }).ToList();
        using var conn = new SqliteConnection(DatabaseConfig.LocalSqliteConnectionString);
        conn.Open();
        using var tx = conn.BeginTransaction();
        // Table names are read first, so a listed table absent from this file is skipped instead
        // of failing the DELETE.
        var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var list = conn.CreateCommand())
        {
            list.Transaction = tx;
            list.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
            using var r = list.ExecuteReader();
            while (r.Read()) existing.Add(r.GetString(0));
        }
        foreach (var t in tables.Where(existing.Contains))
        {
            using var cmd = conn.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = $"DELETE FROM \"{t}\"";
            cmd.ExecuteNonQuery();
            // Document ids start again from 1 in the emptied tables.
            if (!existing.Contains("sqlite_sequence")) continue;
            using var seq = conn.CreateCommand();
            seq.Transaction = tx;
            seq.CommandText = "DELETE FROM sqlite_sequence WHERE name=@n";
            seq.Parameters.AddWithValue("@n", t);
            seq.ExecuteNonQuery();
        }
        // All deletes share one transaction: if any of them throws, the commit is never reached
        // and the tables stay as they were.
        tx.Commit();
    }
}
