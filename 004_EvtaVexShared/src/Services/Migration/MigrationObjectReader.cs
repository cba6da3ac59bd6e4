#nullable enable
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>
/// Object-source reader: streams FileObjects metadata ONLY
/// (id, storage_key, sha256, kind, mime, size_bytes), one non-deleted row at a time,
/// so the file content itself is never selected and memory stays flat.
/// Parameterised, read-only.
/// </summary>
internal static class MigrationObjectReader
{
    private const string Cols = "id, storage_key, sha256, kind, mime, size_bytes";

    public static async Task<ObjectStats> StatsAsync(DbConnection conn, CancellationToken ct,
        string? companyId = null)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*), COALESCE(SUM(size_bytes),0) FROM FileObjects WHERE is_deleted=0"
            + CompanyAnd(cmd, companyId);
        await using var r = await cmd.ExecuteReaderAsync(ct);
        // An aggregate query should always yield one row; if none comes, the default ObjectStats
        // is returned.
        if (!await r.ReadAsync(ct)) return default;
        return new ObjectStats(ToLong(r.GetValue(0)), ToLong(r.GetValue(1)));
    }

    public static async IAsyncEnumerable<MigrationObject> ReadAsync(DbConnection conn,
        [EnumeratorCancellation] CancellationToken ct, string? companyId = null)
    {
        await using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT {Cols} FROM FileObjects WHERE is_deleted=0"
            + CompanyAnd(cmd, companyId) + " ORDER BY id";
        await using var r = await cmd.ExecuteReaderAsync(ct);
        while (await r.ReadAsync(ct))
            yield return Map(r);
    }

    /// <summary>
    /// Restricts FileObjects to the given company (company_id equal to it) when one is given.
    /// Parameterised, read-only.
    /// </summary>
    private static string CompanyAnd(System.Data.Common.DbCommand cmd, string? companyId)
    {
        // A null, empty or whitespace-only company id adds no filter, so every company's rows are
        // read.
        if (string.IsNullOrWhiteSpace(companyId)) return string.Empty;
        var p = cmd.CreateParameter();
        p.ParameterName = "$mig_cid"; p.Value = companyId;
        cmd.Parameters.Add(p);
        return " AND company_id=$mig_cid";
    }

    /// <summary>
    /// Column ordinals 0 to 5 follow the order in Cols; reordering Cols without updating Map would
    /// swap fields.
    /// </summary>
    public static MigrationObject Map(DbDataReader r) => new(
        InternalId: Str(r, 0),
        StorageKey: Str(r, 1),
        Sha256: Str(r, 2),
        Kind: Str(r, 3),
        Mime: Str(r, 4),
        SizeBytes: ToLong(r.GetValue(5)));

    /// <summary>
    /// A NULL column comes back as an empty string, so mapped objects never carry null text fields.
    /// </summary>
    private static string Str(DbDataReader r, int i) => r.IsDBNull(i) ? string.Empty : r.GetValue(i)?.ToString() ?? string.Empty;

    /// <summary>
    /// NULL or DBNull becomes 0, so a missing size or an empty SUM counts as zero bytes.
    /// </summary>
    private static long ToLong(object? value) =>
        value is null || value is DBNull ? 0L : Convert.ToInt64(value);
}
