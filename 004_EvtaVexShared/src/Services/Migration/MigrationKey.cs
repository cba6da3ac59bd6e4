using System.Globalization;
using System.Text;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>Hangi kolonlarla silineceği: kaydın kendi birleştirme anahtarı ya da belge (üst) anahtarı.</summary>
public enum MigrationDeleteScope
{
    MergeKey,
    Parent
}

/// <summary>Anahtar değerlerini karşılaştırılabilir tek dizgeye çevirir (sıralı/ordinal karşılaştırma için).</summary>
public static class MigrationKey
{
    private const char Separator = '\u001F';

    /// <summary>NULL boş dizge olur, metin kırpılır, sayılar kültürden bağımsız yazılır: SQLite'ın long 5'i
    /// ile MySQL'in int 5'i aynı anahtarı verir.</summary>
    public static string Of(object?[] values)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < values.Length; i++)
        {
            if (i > 0) sb.Append(Separator);
            var v = values[i];
            sb.Append((v is null or DBNull ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture) ?? string.Empty).Trim());
        }
        return sb.ToString();
    }
}

/// <summary>Hedeflerin DeleteRowsAsync'i için parametreli anahtar yüklemi.</summary>
public static class MigrationDelete
{
    public static string[] Columns(TableSpec spec, MigrationDeleteScope scope)
        => scope == MigrationDeleteScope.Parent ? spec.ParentKey : spec.MergeKey;

    /// <summary><paramref name="n"/> anahtar grubu için <c>(k1 AND k2) OR (…)</c>; <paramref name="pred"/> (kolon, parametre) → karşılaştırma.</summary>
    public static string KeyGroups(string[] cols, int n, string prefix, Func<string, string, string> pred)
    {
        var groups = new string[n];
        for (int g = 0; g < n; g++)
            groups[g] = "(" + string.Join(" AND ", cols.Select((c, i) => pred(c, Param(prefix, g, i)))) + ")";
        return string.Join(" OR ", groups);
    }

    public static string Param(string prefix, int group, int col) => $"{prefix}{group}_{col}";
}
