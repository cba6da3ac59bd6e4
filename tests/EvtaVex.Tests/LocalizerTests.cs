/*
 * Checks that Localizer.Get resolves a key against the current language, giving the English text
 * or the key itself when unknown, and that LanguageService.SetLanguage switches that process-wide
 * language.
 */
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Tests;

/// <summary>The Localizer's culture is process-wide, so its tests run apart from the others.</summary>
[CollectionDefinition(nameof(LocalizerTests), DisableParallelization = true)]
public class LocalizerCollection;

[Collection(nameof(LocalizerTests))]
public class LocalizerTests
{
    [Fact]
    public void Get_GivesTheEnglishTextOfAGuideKey_AndAnUnknownKeyAsItIs()
    {
        Assert.Equal("Scan packages into a loading order.", Localizer.Get("Guide.scan.desc"));
        Assert.Equal("No such key here", Localizer.Get("No such key here"));
    }

    [Fact]
    public void SetLanguage_TrTR_MakesGetReturnTheTurkishEntry()
    {
        var language = new LanguageService();
        // Restoring en-US in finally keeps the Turkish language from leaking into later tests even
        // when an assertion fails.
        try
        {
            language.SetLanguage("tr-TR");
            Assert.Equal("tr", Localizer.Lang);
            Assert.Equal("Cari Kodu", Localizer.Get("Col.Cust.CariKodu"));
        }
        finally
        {
            language.SetLanguage("en-US");
        }
    }
}
