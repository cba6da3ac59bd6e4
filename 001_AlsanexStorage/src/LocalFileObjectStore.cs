/*
 * Keeps objects as files under a root folder, with each slash-separated key mapped to a nested
 * path. PutAsync writes to a .tmp file and then moves it into place. It skips the write when the
 * file already exists, so a repeated key keeps its first content. Reads, existence checks and
 * deletes go straight to the file system, and no presigned URLs are offered.
 */
namespace Alsanex.Storage;

/// <summary>
/// Nesneleri cihazın diskinde <c>{root}/{key}</c> altında saklar.
/// </summary>
public sealed class LocalFileObjectStore : IObjectStore
{
    private readonly string _root;

    public string Provider => "local";

    public LocalFileObjectStore(string root)
    {
        _root = root ?? throw new ArgumentNullException(nameof(root));
    }

    /// <summary>
    /// Slashes in the key become the platform's separator, so t/a/img/ab/abc.jpg turns into nested
    /// folders under the root.
    /// </summary>
    private string PathOf(string key) => Path.Combine(_root, key.Replace('/', Path.DirectorySeparatorChar));

    public async Task<StoredObject> PutAsync(string key, Stream content, string? contentType, CancellationToken ct = default)
    {
        var path = PathOf(key);
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var tmp = path + ".tmp";
            await using (var fs = File.Create(tmp))
                await content.CopyToAsync(fs, ct);
            // The final path only appears once the copy has finished; overwrite replaces a file
            // that another write moved there in the meantime.
            File.Move(tmp, path, overwrite: true);
        }

        var name = Path.GetFileNameWithoutExtension(key);
        // The file name counts as a SHA-256 only when it is 64 characters, the length of a hex
        // digest; otherwise the hash is left empty.
        return new StoredObject(key, name.Length == 64 ? name : string.Empty,
            new FileInfo(path).Length, contentType ?? "application/octet-stream");
    }

    public Task<Stream?> OpenReadAsync(string key, CancellationToken ct = default)
    {
        var path = PathOf(key);
        return Task.FromResult<Stream?>(File.Exists(path)
            ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)
            : null);
    }

    public Task<bool> ExistsAsync(string key, CancellationToken ct = default)
        => Task.FromResult(File.Exists(PathOf(key)));

    public Task DeleteAsync(string key, CancellationToken ct = default)
    {
        var path = PathOf(key);
        if (File.Exists(path)) File.Delete(path);
        return Task.CompletedTask;
    }

    public Task<string?> TryGetPresignedUrlAsync(string key, TimeSpan ttl, CancellationToken ct = default)
        => Task.FromResult<string?>(null);
}
