using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Layout;

/// <summary>
/// Gizlilik politikası ve kullanım koşulları bağlantıları (alsanex.com), under the sign-in and
/// account forms. The page language follows the UI culture as on LinkAccount's pricing link.
/// </summary>
public class LegalLinks : ComponentBase
{
    [Parameter] public string CssClass { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        if (lang is not ("tr" or "en" or "es")) lang = "en";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "small text-muted " + CssClass);
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", $"https://alsanex.com/{lang}/Home/Privacy");
        builder.AddAttribute(4, "target", "_blank");
        builder.AddAttribute(5, "rel", "noopener");
        builder.AddAttribute(6, "class", "text-muted");
        builder.AddContent(7, Localizer.Get("Privacy Policy"));
        builder.CloseElement();
        builder.AddMarkupContent(8, " · ");
        builder.OpenElement(9, "a");
        builder.AddAttribute(10, "href", $"https://alsanex.com/{lang}/Home/Terms");
        builder.AddAttribute(11, "target", "_blank");
        builder.AddAttribute(12, "rel", "noopener");
        builder.AddAttribute(13, "class", "text-muted");
        builder.AddContent(14, Localizer.Get("Terms of Use"));
        builder.CloseElement();
        builder.CloseElement();
    }
}
