/*
 * Checks that switching to es-ES gives Spanish text for keys from several parts of the app and
 * that the Spanish resource covers every invariant key. The finally block restores en-US because
 * the language is process-wide state read by the static Localizer.
 */
using System.Collections;
using System.Globalization;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Tests;

[Collection("DataLite")]
public class SpanishTests
{
    [Fact]
    public void SetLanguage_EsES_GivesTheSpanishTextOfKeysFromEveryPart()
    {
        var language = new LanguageService();
        try
        {
            language.SetLanguage("es-ES");
            Assert.Equal("es", Localizer.Lang);
            Assert.Equal("Orden de envío", Localizer.Get("Shipment Order"));
            Assert.Equal("Lista de empaque", Localizer.Get("Packing List"));
            Assert.Equal("Administrador", Localizer.Get("CompanyAdmin"));
            Assert.Equal("Guardar pedidos", Localizer.Get("Save Orders"));
            // The format placeholders must survive translation unchanged.
            Assert.Equal("¿Cuántos {0} equivalen a 1 {1}?", Localizer.Get("Conversion Rate hint"));
            Assert.StartsWith("<p>Una orden de carga registra", Localizer.Get("Guide.scan.body"));

            // Every key of the invariant resource has its own Spanish entry.
            var es = AppResource.ResourceManager.GetResourceSet(new CultureInfo("es-ES"), true, true)!;
            // tryParents is false so the set holds only the invariant entries; GetString on a
            // single ResourceSet does not fall back to another culture, so a key the Spanish set
            // lacks returns null.
            var invariant = AppResource.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false)!;
            foreach (DictionaryEntry entry in invariant)
                Assert.NotNull(es.GetString((string)entry.Key));
        }
        finally
        {
            language.SetLanguage("en-US");
        }
    }
}
