using System.Globalization;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Components.Server.Circuits;

namespace EvtaVex;

/// <summary>
/// The Localizer's culture on this host. A device has one culture for the app; here each browser tab
/// is a circuit whose events run in flows of their own, where a culture set by LanguageService inside
/// a handler does not last. So the circuit's LanguageService is handed to each of its events, and the
/// resolver reads its culture; it starts from the browser's language (request localization).
/// </summary>
public sealed class CircuitCulture(LanguageService language) : CircuitHandler
{
    private static readonly AsyncLocal<LanguageService?> Current = new();

    public static CultureInfo Resolve() => Current.Value?.Culture ?? CultureInfo.CurrentUICulture;

    public override Task OnCircuitOpenedAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        language.SetLanguage(CultureInfo.CurrentUICulture.Name, notify: false);
        Current.Value = language;
        return Task.CompletedTask;
    }

    public override Func<CircuitInboundActivityContext, Task> CreateInboundActivityHandler(Func<CircuitInboundActivityContext, Task> next)
        => context =>
        {
            Current.Value = language;
            return next(context);
        };
}
