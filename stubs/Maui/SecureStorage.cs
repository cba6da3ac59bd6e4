// Stand-in for Microsoft.Maui.Storage.SecureStorage (MAUI Essentials), with only the members the
// app's storage service (003_EvtaVex/src/EvtaVex/Services/SecureStorageService.cs) calls.
// A device keeps these values in its key store; here they are kept in one JSON file in
// FileSystem.AppDataDirectory, readable only by the owner where the file system allows it.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public sealed class SecureStorage
{
    private static readonly SemaphoreSlim Gate = new(1, 1);

    private SecureStorage() { }

    public static SecureStorage Default { get; } = new();

    private static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "securestorage.json");

    public async Task<string?> GetAsync(string key)
    {
        await Gate.WaitAsync();
        try { return Load().TryGetValue(key, out var v) ? v : null; }
        finally { Gate.Release(); }
    }

    public async Task SetAsync(string key, string value)
    {
        await Gate.WaitAsync();
        try
        {
            var all = Load();
            all[key] = value;
            Save(all);
        }
        finally { Gate.Release(); }
    }

    public bool Remove(string key)
    {
        Gate.Wait();
        try
        {
            var all = Load();
            var removed = all.Remove(key);
            if (removed) Save(all);
            return removed;
        }
        finally { Gate.Release(); }
    }

    private static Dictionary<string, string> Load()
        => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new()
            : new();

    private static void Save(Dictionary<string, string> all)
    {
        File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(FilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
    }
}
