using System.Resources;

namespace EvtaVex.Shared.Resources.Localization;

/// <summary>
/// The AppResource resources of this folder: AppResource.resx (invariant, English), with
/// AppResource.tr.resx and AppResource.es.resx.
/// </summary>
public static class AppResource
{
    public static ResourceManager ResourceManager { get; } =
        new("EvtaVex.Shared.Resources.Localization.AppResource", typeof(AppResource).Assembly);
}
