using EvtaVex.Shared.Data.Providers;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Helper;

/// <summary>
/// Maps a <see cref="SaveResult"/>'s machine code to a localized message.
/// </summary>
public static class SaveResultMessage
{
    /// <summary>
    /// Only the five listed codes get fixed messages; any other code, including null, falls to
    /// fallbackKey. Each message text itself serves as the lookup key passed to Localizer.Get.
    /// RATE_LIMITED and OFFLINE are not in the IsRetryable exclusion list, so their messages invite
    /// another attempt while the over-quantity and read-only ones do not.
    /// </summary>
    public static string Describe(SaveResult result, string fallbackKey) => result.Code switch
    {
        "OVER_SHIPMENT"    => Localizer.Get("Shipment quantity exceeds the order quantity, or the order line no longer exists. Nothing was saved."),
        "OVER_LOADING"     => Localizer.Get("Loading quantity exceeds the shipment quantity. Nothing was saved."),
        "LICENSE_READONLY" => Localizer.Get("Your subscription has expired — data is read-only. Renew to save changes."),
        "RATE_LIMITED"     => Localizer.Get("Too many requests. Please wait a minute and try again."),
        "OFFLINE"          => Localizer.Get("No internet connection — nothing was saved. Save as draft and try again when back online."),
        _                  => Localizer.Get(fallbackKey),
    };

    /// <summary>False for definitive stop signals (over-shipment / over-loading / read-only) — re-saving won't change the verdict.</summary>
    public static bool IsRetryable(SaveResult result) => result.Code is not ("OVER_SHIPMENT" or "OVER_LOADING" or "LICENSE_READONLY");

    /// <summary>True when the result means the server was unreachable (no internet).</summary>
    public static bool IsOffline(SaveResult result) => result.Code == "OFFLINE";
}
