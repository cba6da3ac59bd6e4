using Microsoft.Data.Sqlite;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>Çoklu şirket filtresi: şirket kimliği verilmişse ve kaynak tabloda <c>company_id</c> kolonu varsa,
/// taşıma okuma/sayma sorguları <c>WHERE company_id=$mig_cid</c> ile o şirketle sınırlanır.</summary>
internal static class MigrationCompanyScope
{
    public const string ParamName = "$mig_cid";
    public const string Column = "company_id";

    /// <summary>Kaynak şemasında <c>company_id</c> kolonunun var olup olmadığını kontrol eder.</summary>
    public static async Task<bool> HasCompanyColumnAsync(SqliteConnection conn, string table, CancellationToken ct = default)
    {
        await using var cmd = conn.CreateCommand();
        // Double quotes inside the name are doubled so it stays one quoted identifier, e.g. a"b
        // becomes "a""b". A null table becomes an empty name.
        cmd.CommandText = "PRAGMA table_info(\"" + (table ?? string.Empty).Replace("\"", "\"\"") + "\")";
        await using var r = await cmd.ExecuteReaderAsync(ct);
        while (await r.ReadAsync(ct))
        {
            // Column 1 of table_info is the column name; the match ignores case, so Company_ID
            // also counts.
            if (string.Equals(r.GetString(1), Column, StringComparison.OrdinalIgnoreCase)) return true;
        }

        return false;
    }

    /// <summary>Şirket kimliği verilmiş ve kaynak <paramref name="table"/> tablosunda kolon varsa <paramref name="cmd"/>'e
    /// $mig_cid parametresini ekler ve WHERE maddesini döndürür (yoksa "").</summary>
    public static async Task<string> WhereAsync(SqliteCommand cmd, SqliteConnection conn, string table, string companyId, CancellationToken ct = default)
    {
        // A blank company id means no filter, so every row in the table is read.
        if (string.IsNullOrWhiteSpace(companyId)) return string.Empty;
        // Tables without the column are read unfiltered even when a company id is given.
        if (!await HasCompanyColumnAsync(conn, table, ct)) return string.Empty;

        // The parameter is added only when the WHERE clause is returned, so the command never
        // carries an unused $mig_cid.
        cmd.Parameters.AddWithValue(ParamName, companyId);
        return " WHERE company_id=$mig_cid";
    }
}
