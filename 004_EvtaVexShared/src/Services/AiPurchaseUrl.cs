/*
 * Builds the web links for buying AI token packages and for renewing the plan. Each link is rooted
 * at the configured Licensing:BaseUrl with any trailing slash removed, or at a fallback host when
 * the setting is blank.
 */
using System.Globalization;
using Microsoft.Extensions.Configuration;

namespace EvtaVex.Shared.Services;

public static class AiPurchaseUrl
{
    public const string Path = "/account/ai-tokens";

    private const string DefaultBase = "https://www.vendor.example";

    private static string BaseUrl(IConfiguration config)
    {
        var b = config["Licensing:BaseUrl"];
        return !string.IsNullOrWhiteSpace(b) ? b.TrimEnd('/') : DefaultBase;
    }

    /// <summary>
    /// product is always escaped into the query, and package is added only when non-blank; for
    /// example, package "P 1" gives ?product=logistic&amp;package=P%201.
    /// </summary>
    public static string Build(IConfiguration config, string? packageCode, string product = "logistic")
    {
        var url = BaseUrl(config) + Path + "?product=" + Uri.EscapeDataString(product);
        if (!string.IsNullOrWhiteSpace(packageCode))
            url += "&package=" + Uri.EscapeDataString(packageCode);
        return url;
    }

    public static string BuildRenew(IConfiguration config) => BaseUrl(config) + RenewPath();

    public static string RenewPath()
    {
        // Only tr/en/es are supported; any other UI language falls back to en.
        var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        if (lang != "tr" && lang != "en" && lang != "es") lang = "en";
        return $"/{lang}/Home/Logistic#pricing";
    }
}
