/*
 * Checks the Turkish resource two ways: Localizer lookups after switching to tr-TR, and a rendered
 * page plus the served host page in that language. Every test sets the language back to en-US in a
 * finally block because the culture is process-wide, and the host-page test also clears the static
 * hooks its start installs so later tests do not inherit them.
 */
using Bunit;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Pages.Auth;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Tests;

/// <summary>The Turkish resource: keys of different pages, and a page rendered in tr-TR.</summary>
[Collection("DataLite")]
public class TurkishTests
{
    [Fact]
    public void TrTR_GivesTheTurkishTextOfKeysFromDifferentPages()
    {
        var language = new LanguageService();
        try
        {
            language.SetLanguage("tr-TR");
            Assert.Equal("Sevk Emri", Localizer.Get("Shipment Order"));
            Assert.Equal("Yükleme Emri", Localizer.Get("Loading Order"));
            Assert.Equal("Çeki Listesi", Localizer.Get("Packing List"));
            Assert.Equal("İrsaliye", Localizer.Get("Despatch Note"));
            Assert.Equal("Yönetici", Localizer.Get("CompanyAdmin"));
            Assert.Equal("Paketleri okutarak yükleme emrine ekleyin.", Localizer.Get("Guide.scan.desc"));
            // With "Adet" as {0} and "Kg" as {1}, the result "1 Kg kaç Adet eder?" shows the
            // Turkish text puts {1} before {0}.
            Assert.Equal("1 Kg kaç Adet eder?", string.Format(Localizer.Get("Conversion Rate hint"), "Adet", "Kg"));
        }
        finally
        {
            language.SetLanguage("en-US");
        }
    }

    [Fact]
    public void APageRenderedInTrTR_ShowsTurkishText()
    {
        // The page needs the app's services, so this test builds its own context on a fresh data
        // folder.
        using var ctx = TestHost.NewContext(TestHost.Start());
        var language = ctx.Services.GetRequiredService<LanguageService>();
        try
        {
            language.SetLanguage("tr-TR");
            var page = ctx.Render<LinkAccount>();

            Assert.Contains("Hesabı Bağla", page.Markup);
            Assert.Contains("Bu cihaz bir Alsanex hesabına bağlı değil.", page.Markup);
            // No English title may remain once the page renders in Turkish.
            Assert.DoesNotContain("Link Account", page.Markup);
        }
        finally
        {
            language.SetLanguage("en-US");
        }
    }

    /// <summary>
    /// The app's start serves the host page in the browser's language, which the tab's circuit
    /// starts from; the page's script answers the layout's language detection with it.
    /// </summary>
    [Fact]
    public async Task TheHostPageOfATrTRBrowser_IsInTrTR()
    {
        try
        {
            // The factory starts the app itself, pointed at a temporary data directory so it does
            // not touch another folder.
            await using var app = new WebApplicationFactory<EvtaVex.CircuitCulture>()
                .WithWebHostBuilder(b => b.UseSetting("App:DataDirectory", Directory.CreateTempSubdirectory("evtavex-host-").FullName));
            var client = app.CreateClient();
            // The Accept-Language header carries the browser's language that the host page should
            // reflect.
            client.DefaultRequestHeaders.AcceptLanguage.ParseAdd("tr-TR");
            Assert.Contains("<html lang=\"tr-TR\">", await client.GetStringAsync("/"));
        }
        finally
        {
            // The start's process-wide hooks go with its host.
            Localizer.SetCultureResolver(null!);
            // These assignments use null! to clear the hooks despite their non-nullable types.
            DataLite.LicenceTenantResolver = null!;
            DataApiHttp.CompanyResolver = null;
        }
    }
}
