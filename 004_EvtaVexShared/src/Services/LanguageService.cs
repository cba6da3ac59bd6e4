using System.Globalization;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Per-circuit language state. Holds its own culture and raises an event when
/// the user picks a different language.
///
/// When the host has registered a CultureResolver (see Localizer.SetCultureResolver),
/// SetLanguage pushes the new culture into CultureInfo.CurrentCulture /
/// CurrentUICulture; otherwise it sets the culture on the Localizer directly.
/// </summary>
public class LanguageService
{
    public string CurrentLanguage { get; private set; } = "en-US";

    public CultureInfo Culture { get; private set; } = new("en-US");

    public event Action? OnLanguageChanged;

    public void SetLanguage(string code, bool notify = true)
    {
        var mapped = MapToSupported(code);
        CurrentLanguage = mapped;
        Culture = new CultureInfo(mapped);

        if (Resources.Localization.Localizer.HasCultureResolver)
        {
            CultureInfo.CurrentCulture = Culture;
            CultureInfo.CurrentUICulture = Culture;
        }
        else
        {
            // Server / WASM: single-process, plain runtime resource lookup.
            Resources.Localization.Localizer.SetCulture(mapped);
        }

        // Pass notify false to apply the language without re-rendering subscribers, e.g. during
        // startup before any screen is listening.
        if (notify)
        {
            OnLanguageChanged?.Invoke();
        }
    }

    public string DetectFromSystem()
    {
        // The result is only mapped, not applied; call SetLanguage to make it current.
        return MapToSupported(CultureInfo.CurrentUICulture.Name);
    }

    public static string MapToSupported(string code)
    {
        // Null or empty input becomes "en-US", so the CultureInfo constructor in SetLanguage only
        // ever sees one of three known names.
        if (string.IsNullOrEmpty(code)) return "en-US";

        var lower = code.ToLowerInvariant();
        // Prefix match on the lowercased code, so "tr", "TR-tr" and "tr-CY" all become "tr-TR";
        // anything not starting with "tr" or "es" becomes "en-US".
        if (lower.StartsWith("tr")) return "tr-TR";
        if (lower.StartsWith("es")) return "es-ES";
        return "en-US";
    }
}
