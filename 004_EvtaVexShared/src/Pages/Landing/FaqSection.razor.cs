/*
 * Renders a localized FAQ section as a Bootstrap accordion, followed by a schema.org FAQPage
 * JSON-LD script that holds the same questions. The heading and the question list are both chosen
 * by switching on Localizer.Lang. The accordion loop and BuildJsonLd each read Items, so the
 * visible questions and the structured data come from the same list for the current language. Each
 * question is rendered as a header button and a collapsible panel, linked by an id built from the
 * item's index. Only the first item starts expanded.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Pages.Landing;

public class FaqSection : ComponentBase
{
    /// <summary>
    /// Sequence numbers are fixed constants tied to source position, so every pass of the loop
    /// reuses 10 to 29 for its item. When adding elements, keep each number unique to its position
    /// and increasing through the method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "landing-faq container py-5");
        builder.AddAttribute(2, "id", "sss");
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "fw-bold mb-4");
        builder.AddContent(5, Heading);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n\r\n    ");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "accordion");
        builder.AddAttribute(9, "id", "landingFaqAccordion");
        // For an empty list only the heading and the empty accordion wrapper are rendered, and the
        // JSON-LD gets an empty mainEntity array.
        for (int index = 0; index < Items.Count; index++)
        {
            var item = Items[index];
            // For example, index 2 gives "landing-faq-2". The button's data-bs-target
            // ("#landing-faq-2"), its aria-controls and the panel's id must all carry this same
            // value, or the button will not toggle its own panel.
            var collapseId = $"landing-faq-{index}";
            // Three settings depend on isFirst and must agree: the button lacks "collapsed",
            // aria-expanded is "true", and the panel gets "show". If they are mixed, the arrow
            // state and the open panel disagree.
            var isFirst = index == 0;

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "accordion-item");
            builder.OpenElement(12, "h3");
            builder.AddAttribute(13, "class", "accordion-header");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "accordion-button " + (isFirst ? "" : "collapsed"));
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "data-bs-toggle", "collapse");
            builder.AddAttribute(18, "data-bs-target", "#" + collapseId);
            builder.AddAttribute(19, "aria-expanded", isFirst ? "true" : "false");
            builder.AddAttribute(20, "aria-controls", collapseId);
            builder.AddContent(21, item.Question);
            // These two calls close the button and then the h3, in reverse order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n                ");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "id", collapseId);
            builder.AddAttribute(25, "class", "accordion-collapse collapse " + (isFirst ? "show" : ""));
            // This points at the wrapper id set above, so Bootstrap closes the other panels when
            // one opens. Renaming either id without the other breaks that behaviour.
            builder.AddAttribute(26, "data-bs-parent", "#landingFaqAccordion");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "accordion-body");
            builder.AddContent(29, item.Answer);
            // This closes, in order, the accordion body, the collapse panel and the accordion item
            // opened at the top of the loop.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // These close the accordion wrapper and then the section. The script is emitted after the
        // section, not inside it.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n\r\n");
        builder.OpenElement(31, "script");
        // This type makes the browser treat the block as data rather than running it, while search
        // engines can still read it.
        builder.AddAttribute(32, "type", "application/ld+json");
        // The cast to MarkupString writes the JSON as raw text. A plain string would be
        // HTML-encoded, so quotes would come out as &quot; and the script body would no longer
        // parse as JSON.
        builder.AddContent(33, (MarkupString)BuildJsonLd());
        builder.CloseElement();
    }

    /// <summary>
    /// Any language value other than "tr" or "es" falls through to English, including an
    /// unrecognized one.
    /// </summary>
    private string Heading => Localizer.Lang switch
    {
        "tr" => "Sık sorulan sorular",
        "es" => "Preguntas frecuentes",
        _ => "Frequently asked questions"
    };

    /// <summary>
    /// This returns the static list itself, not a copy, so a change made through it would affect
    /// every render in that language. It uses the same fallback to English as Heading.
    /// </summary>
    private List<FaqItem> Items => Localizer.Lang switch
    {
        "tr" => TurkishItems,
        "es" => SpanishItems,
        _ => EnglishItems
    };

    /// <summary>
    /// Question is shown as the button text and Answer as the panel body; both are also written
    /// into the JSON-LD.
    /// </summary>
    private sealed record FaqItem(string Question, string Answer);

    /// <summary>
    /// Each language list is independent and is rendered in its declared order. The index of an
    /// item within its list decides its collapse id and whether it starts open.
    /// </summary>
    private static readonly List<FaqItem> TurkishItems = new()
    {
        new("Hangi platformlarda çalışıyor?",
            "Windows, Android, iOS, macOS ve web tarayıcısı. Cihaza kurulan sürümler verisini o cihazda tutar; cross-platform sürüm ise tüm cihazları tek merkezi veritabanına bağlar."),
        new("İnternet bağlantısı olmadan çalışır mı?",
            "Cihaza kurulan sürümler yerel veritabanıyla çalışır, internet gerekmez. Cross-platform sürüm merkezi veritabanına bağlandığı için bağlantı ister."),
        new("Barkodlu koli etiketi ve yükleme listesi basabilir miyim?",
            "Evet. Etiket şablonunu bir kez ayarlıyorsunuz; sonra siparişleri filtreleyip paket adedini girerek barkodlu PDF etiketleri tek tıkla basıyorsunuz. Çıktı PDF olduğu için normal ofis yazıcısı da termal etiket yazıcısı da kullanılabilir."),
        new("Şoför teslim imzasını telefondan alabilir mi?",
            "Evet. Teslimat ekranında imza alınır ve doğrudan sevkiyat kaydına bağlanır; böylece teslim kanıtı belgenin kendisiyle birlikte durur."),
        new("Verilerim nerede tutuluyor? Kendi veritabanımda olabilir mi?",
            "Cihaz-yerel sürümlerde veri yalnız o cihazda kalır. Cross-platform sürümde merkezi veritabanında tutulur; müşteriye özel izole veritabanı veya kendi veritabanınıza bağlanma ek hizmet olarak sunulur."),
        new("Mevcut sistemimdeki verileri aktarabilir miyim?",
            "Evet, mevcut verinin aktarımı kendi veritabanınıza bağlanma hizmetinin parçasıdır. Hangi alanların neye karşılık geldiğini birlikte çıkarıyoruz."),
        new("Kaç kişi kullanabilir?",
            "Kullanıcı sayısı seçtiğiniz plana bağlıdır ve sonradan artırılabilir. Her kullanıcının hangi ekranları görebileceği ayrı ayrı ayarlanır."),
        new("Denemek için ne yapmam gerekiyor?",
            "Ücretsiz deneme ile başlayabilirsiniz; kurulumdan sonra kendi verinizle test edebilirsiniz. Deneme koşulları ve plan ayrıntıları satın alma ekranında yazılıdır."),
    };

    private static readonly List<FaqItem> EnglishItems = new()
    {
        new("Which platforms does it run on?",
            "Windows, Android, iOS, macOS and the web browser. Device-installed editions keep their data on that device; the cross-platform edition connects every device to a single central database."),
        new("Does it work without an internet connection?",
            "Device-installed editions run against a local database and need no internet. The cross-platform edition talks to the central database, so it requires a connection."),
        new("Can I print barcoded carton labels and packing lists?",
            "Yes. You set the label template up once, then filter orders, enter the package count and print barcoded PDF labels in one click. Because the output is PDF, both an ordinary office printer and a thermal label printer work."),
        new("Can the driver capture the delivery signature on a phone?",
            "Yes. The signature is captured on the delivery screen and attached directly to the shipment record, so the proof of delivery stays with the document itself."),
        new("Where is my data stored? Can it live in my own database?",
            "With device-installed editions the data never leaves that device. The cross-platform edition stores it in a central database; a dedicated isolated database, or connecting to your own database, is available as an add-on."),
        new("Can I migrate data from my current system?",
            "Yes — migrating existing data is part of the connect-your-own-database service. We work out together which of your fields map to what."),
        new("How many people can use it?",
            "The number of users depends on the plan you choose and can be increased later. Which screens each user may open is configured per user."),
        new("What do I need to do to try it?",
            "You can start with a free trial and test it with your own data once installed. Trial terms and plan details are stated on the checkout screen."),
    };

    private static readonly List<FaqItem> SpanishItems = new()
    {
        new("¿En qué plataformas funciona?",
            "Windows, Android, iOS, macOS y navegador web. Las ediciones instaladas en el dispositivo guardan sus datos en ese dispositivo; la edición multiplataforma conecta todos los dispositivos a una única base de datos central."),
        new("¿Funciona sin conexión a internet?",
            "Las ediciones instaladas en el dispositivo trabajan con una base de datos local y no necesitan internet. La edición multiplataforma se conecta a la base de datos central, por lo que requiere conexión."),
        new("¿Puedo imprimir etiquetas de caja con código de barras y listas de embalaje?",
            "Sí. Configura la plantilla de etiqueta una vez; después filtra los pedidos, indica el número de paquetes e imprime etiquetas PDF con código de barras con un solo clic. Al ser PDF, sirve tanto una impresora de oficina como una impresora térmica de etiquetas."),
        new("¿Puede el conductor recoger la firma de entrega en el móvil?",
            "Sí. La firma se recoge en la pantalla de entrega y se adjunta directamente al registro del envío, de modo que la prueba de entrega queda con el propio documento."),
        new("¿Dónde se guardan mis datos? ¿Pueden estar en mi propia base de datos?",
            "En las ediciones instaladas en el dispositivo los datos no salen de ese dispositivo. La edición multiplataforma los guarda en una base de datos central; una base de datos aislada propia, o conectar con su propia base de datos, se ofrece como servicio adicional."),
        new("¿Puedo migrar los datos de mi sistema actual?",
            "Sí; la migración de los datos existentes forma parte del servicio de conexión con su propia base de datos. Definimos juntos a qué corresponde cada campo."),
        new("¿Cuántas personas pueden usarlo?",
            "El número de usuarios depende del plan elegido y puede ampliarse después. Qué pantallas puede abrir cada usuario se configura individualmente."),
        new("¿Qué tengo que hacer para probarlo?",
            "Puede empezar con una prueba gratuita y probarlo con sus propios datos una vez instalado. Las condiciones de la prueba y los detalles de los planes se indican en la pantalla de compra."),
    };

    private string BuildJsonLd()
    {
        // Each item becomes an object like
        // {"@type":"Question","name":question,"acceptedAnswer":{"@type":"Answer","text":answer}}.
        // Because Items is read again here, the list matches the one the accordion loop used for
        // the same language.
        var mainEntity = Items.Select(i => new Dictionary<string, object>
        {
            ["@type"] = "Question",
            ["name"] = i.Question,
            ["acceptedAnswer"] = new Dictionary<string, object>
            {
                ["@type"] = "Answer",
                ["text"] = i.Answer
            }
        }).ToList();

        var data = new Dictionary<string, object>
        {
            ["@context"] = "https://schema.org",
            ["@type"] = "FAQPage",
            ["mainEntity"] = mainEntity
        };

        return JsonSerializer.Serialize(data, new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = false
        });
    }
}
