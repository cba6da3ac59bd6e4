// Stand-in for Microsoft.Maui.Devices.DeviceInfo, DeviceIdiom and DevicePlatform (MAUI Essentials),
// with only the members FormFactor (003_EvtaVex/src/EvtaVex/Services/FormFactor.cs) calls.
// The program runs on a desktop machine and shows its pages in a browser tab, so the idiom is
// Desktop and the platform and version are those of the operating system it runs on.
namespace Microsoft.Maui.Devices;

public static class DeviceInfo
{
    /// <summary>The kind of device: always <see cref="DeviceIdiom.Desktop"/> here.</summary>
    public static DeviceIdiom Idiom => DeviceIdiom.Desktop;

    /// <summary>The operating system the program runs on.</summary>
    public static DevicePlatform Platform { get; } = new(
        OperatingSystem.IsWindows() ? "WinUI" :
        OperatingSystem.IsMacOS() ? "macOS" :
        OperatingSystem.IsLinux() ? "Linux" : "Unknown");

    /// <summary>The operating system's version, e.g. "6.1.0.0".</summary>
    public static string VersionString => Environment.OSVersion.Version.ToString();
}

/// <summary>A device idiom; its text is its name.</summary>
public readonly struct DeviceIdiom
{
    private readonly string _name;
    private DeviceIdiom(string name) => _name = name;

    public static DeviceIdiom Desktop { get; } = new("Desktop");

    public override string ToString() => _name ?? string.Empty;
}

/// <summary>A device platform; its text is its name.</summary>
public readonly struct DevicePlatform
{
    private readonly string _name;
    internal DevicePlatform(string name) => _name = name;

    public override string ToString() => _name ?? string.Empty;
}
