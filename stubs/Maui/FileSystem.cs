// Stand-in for Microsoft.Maui.Storage.FileSystem (MAUI Essentials), with only AppDataDirectory,
// which MauiPhotoService (003_EvtaVex/src/EvtaVex/Services/MauiPhotoService.cs) and the start read.
// On a device the folder is the app's own; here it is a setting: the start sets it from its
// configuration, and until then it is "EvtaVex" under the user's local application data.
namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    private static string? _appDataDirectory;

    /// <summary>
    /// The app's data folder. Set by the start from configuration; it is created when read, as a
    /// device's app data folder always exists.
    /// </summary>
    public static string AppDataDirectory
    {
        get
        {
            var dir = _appDataDirectory ??= Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "EvtaVex");
            Directory.CreateDirectory(dir);
            return dir;
        }
        set => _appDataDirectory = string.IsNullOrWhiteSpace(value) ? null : Path.GetFullPath(value);
    }
}
