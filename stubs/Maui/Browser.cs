// Stand-in for Microsoft.Maui.ApplicationModel.Browser (MAUI Essentials), with only
// Browser.Default.OpenAsync(Uri), which LicenseClient's loopback sign-in
// (003_EvtaVex/src/EvtaVex/Services/LicenseClient.cs) calls.
// There is no browser here: the page is requested as a browser would request it, following the
// server's redirects, so a loopback listener sees whatever the server redirects to. Like a
// browser being opened, the call returns at once and does not wait for the page.
namespace Microsoft.Maui.ApplicationModel;

public sealed class Browser
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(3) };

    private Browser() { }

    public static Browser Default { get; } = new();

    /// <summary>Starts the request for <paramref name="uri"/>; true once it is under way.</summary>
    public Task<bool> OpenAsync(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);
        _ = VisitAsync(uri);
        return Task.FromResult(true);
    }

    private static async Task VisitAsync(Uri uri)
    {
        // A page that fails to load is what a user would see and close; nobody reads it here.
        try { using var _ = await Http.GetAsync(uri); }
        catch (HttpRequestException) { }
        catch (TaskCanceledException) { }
    }
}
