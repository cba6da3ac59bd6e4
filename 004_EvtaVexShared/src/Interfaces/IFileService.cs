using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Interfaces;

/// <summary>
/// Fotoğraf ve kılavuz dosyaları: yükleme, kayıtlı referansı gösterilebilir kaynağa çevirme ve okuma.
/// Türler (kind): product-photo, package-photo, loading-photo, logo, user-photo, guide.
/// </summary>
public interface IFileService
{
    /// <summary>Etkin depolama arka ucu ("api" bulut, diğerleri yerel).</summary>
    string Backend { get; }

    /// <summary>
    /// Dosyayı hazırlar ve saklar; hedef verilmişse referansı o kayda yazar.
    /// </summary>
    Task<FileUploadResult> UploadAsync(
        Stream content, string fileName, string contentType, string kind,
        string companyId, string userId, FileTarget? target = null, CancellationToken ct = default);

    /// <summary>Kayıtlı referansı bir img/a kaynağına çevirir; çözülemezse boş metin.</summary>
    Task<string> ResolveSrcAsync(string? storedRef, CancellationToken ct = default);

    /// <summary>Kayıtlı referansın baytları; bulunamazsa null.</summary>
    Task<Stream?> OpenReadAsync(string? storedRef, CancellationToken ct = default);
}

/// <summary>
/// Yükleme sonucu. <see cref="Ref"/> kayıtlara yazılacak referanstır; <see cref="Queued"/> ise
/// dosyanın çevrimdışı kuyruğa alındığını, sonra gönderileceğini söyler.
/// </summary>
public sealed record FileUploadResult(bool Success, string Ref, string Error, bool Queued)
{
    public static FileUploadResult Ok(string reference) => new(true, reference, string.Empty, false);

    public static FileUploadResult Fail(string error) => new(false, string.Empty, error, false);

    public static FileUploadResult QueuedOffline(string reference) => new(true, reference, string.Empty, true);
}
