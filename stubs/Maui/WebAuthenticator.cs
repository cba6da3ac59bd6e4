// Stand-in for Microsoft.Maui.Authentication.WebAuthenticator, WebAuthenticatorOptions and
// WebAuthenticatorResult (MAUI Essentials), with only the members LicenseClient
// (003_EvtaVex/src/EvtaVex/Services/LicenseClient.cs) calls.
// A device opens Url in a browser, the user signs in, and the server redirects to CallbackUrl,
// whose query and fragment become the result's properties. There is no browser and no user here:
// the authorize request is sent to the server as a browser would send it, and redirects are
// followed up to the callback. When the server answers without a redirect to the callback, or
// cannot be reached, nobody is there to go on, so it ends as a sign-in the user closed
// (TaskCanceledException, as on a device).
using System.Net;

namespace Microsoft.Maui.Authentication;

public sealed class WebAuthenticator
{
    /// <summary>Redirects followed before giving up, as a browser stops a redirect loop.</summary>
    private const int MaxRedirects = 10;

    private WebAuthenticator() { }

    public static WebAuthenticator Default { get; } = new();

    public async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions)
    {
        var url = webAuthenticatorOptions.Url ?? throw new ArgumentNullException(nameof(webAuthenticatorOptions), "Url is required.");
        var callback = webAuthenticatorOptions.CallbackUrl ?? throw new ArgumentNullException(nameof(webAuthenticatorOptions), "CallbackUrl is required.");

        // Redirects are read one by one: the callback's custom scheme cannot be requested.
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };
        try
        {
            for (var hop = 0; hop <= MaxRedirects; hop++)
            {
                using var resp = await http.GetAsync(url);
                var location = resp.Headers.Location;
                if ((int)resp.StatusCode is < 300 or > 399 || location == null)
                    throw new TaskCanceledException($"Sign-in ended without a callback (HTTP {(int)resp.StatusCode} from {url.GetLeftPart(UriPartial.Path)}).");
                var next = location.IsAbsoluteUri ? location : new Uri(url, location);
                if (IsCallback(next, callback))
                    return new WebAuthenticatorResult(ParseProperties(next));
                if (next.Scheme != Uri.UriSchemeHttp && next.Scheme != Uri.UriSchemeHttps)
                    throw new TaskCanceledException($"Sign-in redirected to {next.Scheme}: instead of the callback.");
                url = next;
            }
            throw new TaskCanceledException("Sign-in redirected too many times.");
        }
        catch (HttpRequestException ex)
        {
            // A browser shows the error page and the user closes it.
            throw new TaskCanceledException("Sign-in page could not be reached: " + ex.Message, ex);
        }
    }

    private static bool IsCallback(Uri target, Uri callback) =>
        string.Equals(target.Scheme, callback.Scheme, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(target.Authority, callback.Authority, StringComparison.OrdinalIgnoreCase) &&
        target.AbsolutePath.TrimEnd('/') == callback.AbsolutePath.TrimEnd('/');

    /// <summary>The query's pairs, then the fragment's (a fragment value wins on a repeated name).</summary>
    private static Dictionary<string, string> ParseProperties(Uri uri)
    {
        var props = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var part in new[] { uri.Query, uri.Fragment })
        {
            foreach (var pair in part.TrimStart('?', '#').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var name = WebUtility.UrlDecode(eq < 0 ? pair : pair[..eq]);
                var value = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair[(eq + 1)..]);
                props[name] = value;
            }
        }
        return props;
    }
}

public sealed class WebAuthenticatorOptions
{
    /// <summary>The sign-in page to open.</summary>
    public Uri? Url { get; set; }

    /// <summary>The address the server redirects to when the sign-in is done.</summary>
    public Uri? CallbackUrl { get; set; }
}

public sealed class WebAuthenticatorResult
{
    internal WebAuthenticatorResult(Dictionary<string, string> properties) => Properties = properties;

    /// <summary>The callback's query and fragment values by name.</summary>
    public Dictionary<string, string> Properties { get; }
}
