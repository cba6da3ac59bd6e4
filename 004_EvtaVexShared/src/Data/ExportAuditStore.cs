/*
 * Records each Excel export attempt as a row in ExportAuditLog and reads the newest rows back for
 * a panel. WriteAsync inserts the row and, at most hourly per process, deletes rows older than
 * RetentionDays on the same connection, throttled through the static _lastPrune under PruneGate.
 * Both methods swallow every exception.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace EvtaVex.Shared.Data;

/// <summary>
/// Excel export denetim noktası — per-export; tenant + kullanıcı + kapsam + outcome + satır sayısı.
/// </summary>
public static class ExportAuditStore
{
    public const int RetentionDays = 90;

    /// <summary>
    /// Excel export istemini denetim kaydına yazar — hata olsa kullanıcı export'unu engellemez.
    /// </summary>
    public static async Task WriteAsync(
        string? tenantId, string? companyId, string? userId, string? userEmail,
        string scope, string outcome, int rowCount)
    {
        try
        {
            using var conn = DataLite.CreateAuthConnection();
            await conn.OpenAsync();

            using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
                    INSERT INTO ExportAuditLog (TenantId, CompanyId, UserId, UserEmail, Scope, Outcome, RowCount, CreatedAt)
                    VALUES (@t, @c, @u, @e, @s, @o, @n, @at)";
            // Null ids and email are stored as empty strings, which lets GetRecentAsync read
            // UserEmail with GetString.
            cmd.Parameters.AddWithValue("@t", tenantId ?? string.Empty);
            cmd.Parameters.AddWithValue("@c", companyId ?? string.Empty);
            cmd.Parameters.AddWithValue("@u", userId ?? string.Empty);
            cmd.Parameters.AddWithValue("@e", userEmail ?? string.Empty);
            cmd.Parameters.AddWithValue("@s", scope);
            cmd.Parameters.AddWithValue("@o", outcome);
            cmd.Parameters.AddWithValue("@n", rowCount);
            // The round-trip "o" format of a UTC time has fixed width, so the text comparison in
            // the prune's WHERE clause orders rows chronologically.
            cmd.Parameters.AddWithValue("@at", DateTime.UtcNow.ToString("o"));
            await cmd.ExecuteNonQueryAsync();

            // Otomatik prune — 1 saatlik throttle; aksi halde ExportAuditLog sonsuza büyürdü.
            if (ShouldPrune())
            {
                using var pruneCmd = conn.CreateCommand();
                pruneCmd.CommandText = "DELETE FROM ExportAuditLog WHERE CreatedAt < @cutoff";
                pruneCmd.Parameters.AddWithValue("@cutoff", DateTime.UtcNow.AddDays(-RetentionDays).ToString("o"));
                await pruneCmd.ExecuteNonQueryAsync();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// MinValue makes the first write after the process starts always prune.
    /// </summary>
    static DateTime _lastPrune = DateTime.MinValue;
    static readonly object PruneGate = new();
    static bool ShouldPrune()
    {
        lock (PruneGate)
        {
            if (DateTime.UtcNow - _lastPrune < TimeSpan.FromHours(1)) return false;
            // The timestamp is set before the delete runs, so if that delete fails the next
            // attempt waits a full hour.
            _lastPrune = DateTime.UtcNow;
            return true;
        }
    }

    /// <summary>Panel okuyucusu — en son kayıtlar.</summary>
    public static async Task<List<ExportAuditEntry>> GetRecentAsync(string? tenantId, string? companyId, int limit = 50)
    {
        var rows = new List<ExportAuditEntry>();
        var hasTenant = !string.IsNullOrEmpty(tenantId);
        var hasCompany = !string.IsNullOrEmpty(companyId);
        // With neither scope given, no query runs and an empty list is returned.
        if (!hasTenant && !hasCompany) return rows;

        try
        {
            using var conn = DataLite.CreateAuthConnection();
            await conn.OpenAsync();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = $@"
                SELECT LogId, UserEmail, Scope, Outcome, RowCount, CreatedAt
                  FROM ExportAuditLog
                 WHERE {(hasTenant ? "TenantId=@t" : "CompanyId=@c")}
                 ORDER BY LogId DESC
                 LIMIT @lim";
            // Tenant wins when both are supplied; company is used only when the tenant is empty.
            if (hasTenant) cmd.Parameters.AddWithValue("@t", tenantId!);
            else cmd.Parameters.AddWithValue("@c", companyId!);
            // With the default limit of 50, the 50 rows with the highest LogId come back, newest
            // first.
            cmd.Parameters.AddWithValue("@lim", limit);

            using var r = await cmd.ExecuteReaderAsync();
            while (await r.ReadAsync())
                rows.Add(new ExportAuditEntry(
                    r.GetInt64(0), r.GetString(1), r.GetString(2), r.GetString(3), r.GetInt32(4),
                    DateTime.TryParse(r.GetString(5), null, System.Globalization.DateTimeStyles.RoundtripKind, out var d) ? d : DateTime.MinValue));
        }
        catch (Exception) { }

        // After an exception, the rows read before it are still returned.
        return rows;
    }
}
