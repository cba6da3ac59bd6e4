namespace Alsanex.Storage;

/// <summary>
/// Yüklenen görseli profiline göre küçültüp yeniden kodlar.
/// </summary>
public interface IImagePipeline
{
    /// <summary>Görsel çözülemezse null döner.</summary>
    Task<ProcessedImage?> ProcessAsync(byte[] source, ImageProfile profile, CancellationToken ct = default);
}
