using Microsoft.Extensions.Configuration;

namespace EvtaVex.Shared.Services;

/// <summary>
/// Merkezi web oturumu: sign-in goes through the web app's /web-auth endpoints instead of the local
/// users. Only the web build ("Web" form factor) can turn it on, with the setting
/// WebAuth:Centralized; on the device it is always off.
/// </summary>
public static class WebAuthMode
{
    public static bool IsCentralized(IFormFactor formFactor, IConfiguration config) =>
        formFactor.GetFormFactor() == "Web"
        && bool.TryParse(config["WebAuth:Centralized"], out var on) && on;
}
