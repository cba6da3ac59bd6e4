namespace EvtaVex.Shared.Helper;

/// <summary>Makes a text usable as a worksheet name.</summary>
public static class ExcelSheetName
{
    private static readonly char[] Invalid = { '[', ']', ':', '*', '?', '/', '\\' };

    /// <summary>
    /// Drops the characters Excel refuses in a sheet name, trims the quotes Excel refuses at either
    /// end and cuts the result to 31 characters; an empty result becomes "Sheet1".
    /// </summary>
    public static string Safe(string? name)
    {
        var s = new string((name ?? string.Empty).Where(c => Array.IndexOf(Invalid, c) < 0).ToArray()).Trim().Trim('\'');
        if (s.Length > 31) s = s[..31];
        return s.Length == 0 ? "Sheet1" : s;
    }
}
