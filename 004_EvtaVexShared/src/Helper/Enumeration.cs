namespace EvtaVex.Shared.Helper;

/// <summary>
/// The unit codes stored in unit1/unit2 of orders and products, with their display names. Weight
/// and liquid units (Kg, Ton, Lt) take fractional quantities; their package count comes from the
/// second unit.
/// </summary>
public static class Enumeration
{
    private static readonly (string Kod, string Ad)[] Birimler =
    {
        ("Adet", "Piece"),
        ("Paket", "Package"),
        ("Koli", "Box"),
        ("Metre", "Metre"),
        ("M2", "Square metre"),
        ("M3", "Cubic metre"),
        ("Kg", "Kilogram"),
        ("Ton", "Ton"),
        ("Lt", "Litre"),
    };

    private static readonly HashSet<string> FloatBirimler = new(StringComparer.OrdinalIgnoreCase) { "Kg", "Ton", "Lt" };

    public static IEnumerable<string> BirimKodlar => Birimler.Select(b => b.Kod);

    public static IEnumerable<(string Kod, string Ad)> GetBirimListesi() => Birimler;

    /// <summary>True for a weight or liquid unit, whose quantity may be fractional.</summary>
    public static bool IsFloatBirim(string? kod) => kod != null && FloatBirimler.Contains(kod.Trim());

    /// <summary>The display name of a unit code; an unknown (older) code is shown as stored.</summary>
    public static string GetBirimAd(string? kod)
    {
        if (string.IsNullOrWhiteSpace(kod)) return string.Empty;
        foreach (var b in Birimler)
            if (string.Equals(b.Kod, kod.Trim(), StringComparison.OrdinalIgnoreCase)) return b.Ad;
        return kod;
    }

    /// <summary>The unit code for a code or display name typed in an import file; null when none matches.</summary>
    public static string? ResolveBirimKod(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var t = text.Trim();
        foreach (var b in Birimler)
            if (string.Equals(b.Kod, t, StringComparison.OrdinalIgnoreCase) || string.Equals(b.Ad, t, StringComparison.OrdinalIgnoreCase))
                return b.Kod;
        return null;
    }
}
