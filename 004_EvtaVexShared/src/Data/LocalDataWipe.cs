using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Alsanex.Storage;

namespace EvtaVex.Shared.Data;

/// <summary>
/// Yerel veritabanı temizleme.
///
/// Aktif şirket/tenant'ın iş verisini siler: faturalar, stok hareketleri,
/// cariler, ürünler, e-Fatura kayıtları; depodaki dosya nesnelerini de siler.
/// Kritik kalır: kullanıcılar, roller, şirket kartları, izinler, denetim tabloları,
/// TenantUsers ve <see cref="KeepTables"/> içindeki diğer tablolar.
///
/// GERİ ALINAMAZ. tenant_id sütunu olan tablolarda yalnız aktif tenant'ın satırları,
/// olmayanlarda tüm satırlar silinir; etkin provider (MySQL canlı / SQLite demo) üzerinde çalışır.
/// </summary>
public static class LocalDataWipe
{
    public static readonly HashSet<string> KeepTables = new(StringComparer.OrdinalIgnoreCase)
    {
        "AppUsers",
        "Companies",
        "Roles",
        "RefreshTokens",
        "UserPermissions",
        "UserPageDenials",
        "TenantUsers",
        "ExportAuditLog",
        "AuthAuditLog",
        "AppSettings",
        "CompanyBranches",
        "EInvoicingSettings",
        "LabelSettings",
        "UserColumnPreferences",
        "AiTokenPackages",
        "AiTokenTransactions",
        "UserAiWallets",
    };

    /// <summary>
    /// Aktif tenant kapsamındaki (kritik olmayan) tüm tabloları temizler;
    /// <see cref="KeepTables"/> içindeki tablolara dokunulmaz.
    ///
    /// Sıra:
    ///  1) Tablo listesi (çağrı anında veritabanından okunur).
    ///  2) Depodaki dosya anahtarlarını (FileObjects.storage_key) önden oku — DB silinince okunamaz olur.
    ///  3) DB tablolarını DELETE FROM ile tek tek temizle; hata olursa çağırana iletilir.
    ///  4) Depo nesnelerini (best-effort) sil; aktif tenant'ta TenantUsers.photo_ref'i boşalt.
    ///  5) SQLite ise VACUUM.
    /// </summary>
    public static async Task<Dictionary<string, int>> RunAsync(IObjectStore? store = null)
    {
        var deleted = new Dictionary<string, int>();
        await using var conn = DataLite.CreateConnection();
        await conn.OpenAsync();

        var tables = await ListTablesAsync(conn);
        var tenantId = DataLite.CurrentTenant;
        // File keys must be read before the table loop, because once FileObjects rows are deleted
        // there is no way left to find which stored objects belonged to the tenant. With no store,
        // nothing is collected.
        var objectKeys = store == null ? new List<string>() : await CollectObjectKeysAsync(conn, tables, tenantId);

        // Checks are turned off because tables are deleted in name order, not dependency order, so
        // a parent could go before its children. If the switch fails silently, a DELETE can throw
        // an FK error that reaches the caller.
        await SetForeignKeyChecksAsync(conn, false);
        try
        {
            foreach (var t in tables)
            {
                // Names that contain anything besides letters, digits or underscore are skipped,
                // because the table name is spliced into SQL text and cannot be passed as a
                // parameter.
                if (!IsSafeIdentifier(t)) continue;
                if (KeepTables.Contains(t)) continue; // critical — keep
                // An empty or null tenant, or a table without tenant_id, gives an unfiltered
                // DELETE that removes every row in that table, including other tenants' rows.
                var hasTenant = tenantId != null && tenantId.Length > 0 && await HasTenantColumnAsync(conn, t);
                await using var cmd = conn.CreateCommand();
                cmd.CommandText = hasTenant
                    ? $"DELETE FROM {Quote(t)} WHERE tenant_id=@t"
                    : $"DELETE FROM {Quote(t)}";
                if (hasTenant)
                {
                    var p = cmd.CreateParameter();
                    p.ParameterName = "@t";
                    p.Value = tenantId!;
                    cmd.Parameters.Add(p);
                }
                var n = await cmd.ExecuteNonQueryAsync();
                // Only tables where rows were actually removed appear in the result, so an empty
                // dictionary means nothing was deleted.
                if (n > 0) deleted[t] = n;
            }
        }
        finally
        {
            // This runs in finally so that the connection never stays with foreign key checks off,
            // even when a DELETE throws partway through the list.
            await SetForeignKeyChecksAsync(conn, true);
        }

        // DB temizlendi — depodaki ek nesneleri de sil (best-effort, sessiz)
        if (store != null && objectKeys.Count > 0)
        {
            int fileCount = 0;
            foreach (var key in objectKeys)
            {
                // Each key is deleted on its own, and a failure only lowers the count. Files whose
                // delete failed stay in the store without their database row.
                try { await store.DeleteAsync(key); fileCount++; }
                catch { /* sessiz devam */ }
            }
            if (fileCount > 0) deleted["(dosyalar)"] = fileCount;
        }

        // DB temizliğinden sonra yetim PhotoRef'i de boşalt
        await ClearPhotoRefAsync(conn, tables, tenantId, deleted);

        // VACUUM applies only to SQLite, where it shrinks the file after a mass delete. A failure
        // here is ignored because the rows are already gone.
        if (!DataLite.IsMySQL)
        {
            try
            {
                await using var vacuum = conn.CreateCommand();
                vacuum.CommandText = "VACUUM";
                await vacuum.ExecuteNonQueryAsync();
            }
            catch
            {
                // VACUUM bazen engellenir — verileri zaten sildik.
            }
        }

        return deleted;
    }

    /// <summary>FileObjects tablosundan silinmesi gereken storage key'leri toplar (best-effort).</summary>
    private static async Task<List<string>> CollectObjectKeysAsync(DbConnection conn, List<string> tables, string? tenantId)
    {
        var keys = new List<string>();
        // Without a FileObjects table there is nothing to collect. Any query error also yields an
        // empty list, which means no files are deleted, but the wipe itself still goes on.
        if (!tables.Any(t => string.Equals(t, "FileObjects", StringComparison.OrdinalIgnoreCase)))
            return keys;
        try
        {
            var hasTenant = tenantId != null && tenantId.Length > 0 && await HasTenantColumnAsync(conn, "FileObjects");
            await using var cmd = conn.CreateCommand();
            cmd.CommandText =
                "SELECT storage_key FROM FileObjects WHERE storage_key IS NOT NULL AND storage_key<>''"
                + (hasTenant ? " AND tenant_id=@t" : string.Empty);
            if (hasTenant)
            {
                var p = cmd.CreateParameter(); p.ParameterName = "@t"; p.Value = tenantId!;
                cmd.Parameters.Add(p);
            }
            await using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync())
                if (!r.IsDBNull(0)) keys.Add(r.GetString(0));
        }
        catch
        {
            // Modülün şeması farklıysa atla.
        }
        return keys;
    }

    private static async Task ClearPhotoRefAsync(DbConnection conn, List<string> tables, string? tenantId, Dictionary<string, int> deleted)
    {
        if (!tables.Any(t => string.Equals(t, "TenantUsers", StringComparison.OrdinalIgnoreCase)))
            return;
        try
        {
            var hasTenant = tenantId != null && tenantId.Length > 0 && await HasTenantColumnAsync(conn, "TenantUsers");
            await using var cmd = conn.CreateCommand();
            // Only non-empty references are updated, so the count stored in the result reflects
            // the photos that were actually cleared.
            cmd.CommandText = "UPDATE TenantUsers SET photo_ref='' WHERE photo_ref<>''"
                              + (hasTenant ? " AND tenant_id=@t" : string.Empty);
            if (hasTenant)
            {
                var p = cmd.CreateParameter(); p.ParameterName = "@t"; p.Value = tenantId!;
                cmd.Parameters.Add(p);
            }
            var n = await cmd.ExecuteNonQueryAsync();
            if (n > 0) deleted["TenantUsers.photo_ref"] = n;
        }
        catch
        {
            // Tablo şema farklıysa atla.
        }
    }

    /// <summary>
    /// Tables are returned in name order, and this is the order in which they are deleted. Views
    /// and SQLite's internal sqlite_ tables are excluded.
    /// </summary>
    private static async Task<List<string>> ListTablesAsync(DbConnection conn)
    {
        var result = new List<string>();
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = DataLite.IsMySQL
            ? @"SELECT TABLE_NAME FROM information_schema.TABLES
                    WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE='BASE TABLE' ORDER BY TABLE_NAME"
            : @"SELECT name FROM sqlite_master
                    WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY name";
        await using var r = await cmd.ExecuteReaderAsync();
        while (await r.ReadAsync()) result.Add(r.GetString(0));
        return result;
    }

    private static async Task<bool> HasTenantColumnAsync(DbConnection conn, string table)
    {
        await using var cmd = conn.CreateCommand();
        if (DataLite.IsMySQL)
        {
            cmd.CommandText = @"SELECT COUNT(*) FROM information_schema.COLUMNS
                      WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME=@t AND COLUMN_NAME='tenant_id'";
            var p = cmd.CreateParameter(); p.ParameterName = "@t"; p.Value = table;
            cmd.Parameters.Add(p);
            var v = await cmd.ExecuteScalarAsync();
            return Convert.ToInt32(v) > 0;
        }

        cmd.CommandText = "PRAGMA table_info(" + Quote(table) + ")";
        await using var r = await cmd.ExecuteReaderAsync();
        while (await r.ReadAsync())
        {
            if (string.Equals(r.GetString(1), "tenant_id", StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    /// <summary>Toplu silme için oturum düzeyinde dış anahtar denetimini açar/kapatır.</summary>
    private static async Task SetForeignKeyChecksAsync(DbConnection conn, bool on)
    {
        try
        {
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = DataLite.IsMySQL
                ? $"SET FOREIGN_KEY_CHECKS={(on ? 1 : 0)}"
                : "PRAGMA foreign_keys=" + (on ? "ON" : "OFF");
            await cmd.ExecuteNonQueryAsync();
        }
        catch
        {
            // Sessiz geç — desteklenmezse silme sırasında FK hatası çıkabilir.
        }
    }

    /// <summary>
    /// Quoting uses backticks for MySQL and double quotes for SQLite. It does not escape embedded
    /// quote characters, so callers pass only names that IsSafeIdentifier has accepted.
    /// </summary>
    private static string Quote(string identifier)
        => DataLite.IsMySQL ? "`" + identifier + "`" : "\"" + identifier + "\"";

    private static bool IsSafeIdentifier(string s)
        => !string.IsNullOrEmpty(s) && s.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
}
