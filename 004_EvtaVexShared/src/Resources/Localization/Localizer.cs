using System.Globalization;

namespace EvtaVex.Shared.Resources.Localization;

/// <summary>
/// Looks texts up in AppResource. Most keys are the English text itself and have no entry; the
/// other keys have their English text in the invariant AppResource.resx. The current culture's
/// text wins, then the invariant one, and a key no resource holds is returned as it is.
///
/// With a host culture resolver (SetCultureResolver) the culture is the resolver's; otherwise it
/// is the one last given to SetCulture, for the whole process.
/// </summary>
public static class Localizer
{
    private static Func<CultureInfo>? cultureResolver;

    private static CultureInfo culture = new("en-US");

    public static bool HasCultureResolver => cultureResolver != null;

    private static CultureInfo Culture => cultureResolver?.Invoke() ?? culture;

    /// <summary>
    /// The two-letter language code of the current culture, such as "en", "tr" or "es".
    /// </summary>
    public static string Lang => Culture.TwoLetterISOLanguageName;

    public static void SetCultureResolver(Func<CultureInfo> resolver) => cultureResolver = resolver;

    public static void SetCulture(string code) => culture = new CultureInfo(code);

    public static string Get(string key) =>
        string.IsNullOrEmpty(key) ? key : AppResource.ResourceManager.GetString(key, Culture) ?? key;
}
