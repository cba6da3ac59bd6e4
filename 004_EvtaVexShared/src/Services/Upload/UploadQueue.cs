using System.Text.Json;
using System.Text.Json.Serialization;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Services.Upload;

/// <summary>Buluta gönderilemeyen, sonra gönderilecek bir yükleme.</summary>
public sealed class PendingUpload
{
    public string Sha256 { get; set; } = string.Empty;
    /// <summary>Baytlar kuyrukta ayrı dosyada durur; kaydın JSON'una yazılmaz.</summary>
    [JsonIgnore]
    public byte[] Bytes { get; set; } = Array.Empty<byte>();
    public string Mime { get; set; } = string.Empty;
    public string Extension { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public string CompanyId { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public FileTarget? Target { get; set; }
}

/// <summary>Çevrimdışı yükleme kuyruğu (ApiFileService doldurur, UploadQueueWorker boşaltır).</summary>
public interface IUploadQueue
{
    /// <summary>Yüklemeyi kuyruğa alır; dosyanın yerel yolunu döner (referansın Id'si olur).</summary>
    Task<string> EnqueueAsync(PendingUpload upload, CancellationToken ct = default);

    /// <summary>Id kuyruktaki bir dosyanın yoluysa onu açar; değilse null.</summary>
    Task<Stream?> TryOpenLocalAsync(string fileId, CancellationToken ct = default);
}

/// <summary>
/// Diskteki kuyruk: baytlar <c>{klasör}/{sha}{ext}</c>, her bekleyen gönderim bir <c>.json</c>.
/// Gönderilen kaydın JSON'u silinir, baytlar kalır: hedefsiz yüklemelerin (logo, kullanıcı
/// fotoğrafı) kayıtlara yazılmış yerel referansı çözülmeye devam eder.
/// </summary>
public sealed class UploadQueue : IUploadQueue
{
    private readonly string _folder;

    public UploadQueue(string folder) => _folder = Path.GetFullPath(folder);

    public async Task<string> EnqueueAsync(PendingUpload upload, CancellationToken ct = default)
    {
        Directory.CreateDirectory(_folder);
        var path = Path.Combine(_folder, upload.Sha256 + upload.Extension);
        if (!File.Exists(path)) await File.WriteAllBytesAsync(path, upload.Bytes, ct);
        // Aynı baytlar farklı hedeflerle (ör. birden çok sevk satırı) ayrı kayıtlar olarak bekler.
        await File.WriteAllTextAsync(Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".json"),
            JsonSerializer.Serialize(upload), ct);
        return path;
    }

    public Task<Stream?> TryOpenLocalAsync(string fileId, CancellationToken ct = default)
    {
        // Sunucu Id'leri yol değildir; yalnız bu klasördeki dosyalar açılır.
        if (!Path.IsPathFullyQualified(fileId)) return Task.FromResult<Stream?>(null);
        var path = Path.GetFullPath(fileId);
        if (Path.GetDirectoryName(path) != _folder || !File.Exists(path)) return Task.FromResult<Stream?>(null);
        return Task.FromResult<Stream?>(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));
    }

    /// <summary>Bekleyen gönderimler, en eskisi önce; anahtar kaydın dosyasıdır.</summary>
    public IEnumerable<(string Entry, PendingUpload Upload)> Pending()
    {
        if (!Directory.Exists(_folder)) yield break;
        foreach (var entry in Directory.GetFiles(_folder, "*.json").OrderBy(File.GetCreationTimeUtc))
        {
            var upload = JsonSerializer.Deserialize<PendingUpload>(File.ReadAllText(entry))!;
            upload.Bytes = File.ReadAllBytes(Path.Combine(_folder, upload.Sha256 + upload.Extension));
            yield return (entry, upload);
        }
    }

    /// <summary>Gönderilen (ya da kalıcı olarak reddedilen) kaydı kuyruktan çıkarır.</summary>
    public void Remove(string entry) => File.Delete(entry);
}
