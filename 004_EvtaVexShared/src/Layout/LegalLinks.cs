/*
 * Renders a muted div holding two links that open in a new tab, one to the privacy page and one to
 * the terms page. Both links are built on a configured base address and carry the current
 * Localizer language as the lang query value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Layout;

/// <summary>Lisans sunucusundaki gizlilik politikası ve kullanım koşulları bağlantıları.</summary>
public sealed class LegalLinks : ComponentBase
{
    [Inject] private IConfiguration Config { get; set; } = default!;

    [Parameter] public string CssClass { get; set; } = string.Empty;

    /// <summary>
    /// The trailing slash is trimmed so that appending "/privacy" or "/terms" never produces a
    /// double slash. When Licensing:BaseUrl is missing, a built-in fallback address is used
    /// instead.
    /// </summary>
    private string BaseUrl => (Config["Licensing:BaseUrl"] ?? "https://www.alsanex.com").TrimEnd('/');

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // CssClass is appended after the fixed classes, so the default empty value leaves only a
        // harmless trailing space.
        builder.AddAttribute(1, "class", "small text-muted " + CssClass);
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", BaseUrl + "/privacy?lang=" + Localizer.Lang);
        builder.AddAttribute(4, "target", "_blank");
        builder.AddAttribute(5, "rel", "noopener");
        builder.AddContent(6, Localizer.Get("Privacy Policy"));
        builder.CloseElement();
        builder.AddMarkupContent(7, " &middot; ");
        builder.OpenElement(8, "a");
        builder.AddAttribute(9, "href", BaseUrl + "/terms?lang=" + Localizer.Lang);
        builder.AddAttribute(10, "target", "_blank");
        builder.AddAttribute(11, "rel", "noopener");
        builder.AddContent(12, Localizer.Get("Terms of Use"));
        builder.CloseElement();
        builder.CloseElement();
    }
}
