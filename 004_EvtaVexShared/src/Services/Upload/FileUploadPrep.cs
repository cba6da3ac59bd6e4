using System.Security.Cryptography;
using Alsanex.Storage;

namespace EvtaVex.Shared.Services.Upload;

/// <summary>
/// Bir yüklemeyi saklanmadan önce hazırlar: görseller türüne uygun profille küçültülüp yeniden
/// kodlanır, kılavuzlar (PDF/Word) tür ve boyut denetiminden sonra olduğu gibi geçer. Sonuçtaki
/// SHA-256 saklanan baytlarındır.
/// </summary>
public static class FileUploadPrep
{
    /// <summary>Sayfaların okuma sınırıyla aynı: 20 MB.</summary>
    public const int MaxBytes = 20 * 1024 * 1024;

    private static readonly Dictionary<string, string> GuideTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".pdf"] = "application/pdf",
        [".doc"] = "application/msword",
        [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
    };

    public static async Task<PreparedUpload> PrepareAsync(
        Stream content, string fileName, string contentType, string kind,
        IImagePipeline images, CancellationToken ct = default)
    {
        using var ms = new MemoryStream();
        await content.CopyToAsync(ms, ct);
        if (ms.Length > MaxBytes) return PreparedUpload.Fail("Dosya çok büyük.");
        var source = ms.ToArray();

        if (kind == "guide")
        {
            // Kılavuz yeniden kodlanmaz; türü dosya uzantısından belirlenir.
            var ext = Path.GetExtension(fileName);
            if (!GuideTypes.TryGetValue(ext, out var mime)) return PreparedUpload.Fail("Desteklenmeyen dosya türü.");
            return PreparedUpload.From(source, mime, ext.ToLowerInvariant(), 0, 0);
        }

        // Görsel türleri: çözülemeyen dosya (görsel değil) reddedilir.
        var profile = kind switch
        {
            "logo" => ImageProfile.Logo,
            "user-photo" => ImageProfile.Thumbnail,
            _ => ImageProfile.Photo,
        };
        var image = await images.ProcessAsync(source, profile, ct);
        if (image is null) return PreparedUpload.Fail("Desteklenmeyen dosya türü.");
        return PreparedUpload.From(image.Bytes, image.ContentType, image.Extension, image.Width, image.Height);
    }
}

/// <summary>Hazırlanmış yükleme: saklanacak baytlar ve kimlik bilgileri, ya da red nedeni.</summary>
public sealed class PreparedUpload
{
    public bool Success { get; init; }
    public string Error { get; init; } = string.Empty;
    public byte[] Bytes { get; init; } = Array.Empty<byte>();
    public string Sha256 { get; init; } = string.Empty;
    public string ContentType { get; init; } = string.Empty;
    public string Extension { get; init; } = string.Empty;
    public int Width { get; init; }
    public int Height { get; init; }

    internal static PreparedUpload Fail(string error) => new() { Error = error };

    internal static PreparedUpload From(byte[] bytes, string contentType, string extension, int width, int height) => new()
    {
        Success = true,
        Bytes = bytes,
        Sha256 = Convert.ToHexStringLower(SHA256.HashData(bytes)),
        ContentType = contentType,
        Extension = extension,
        Width = width,
        Height = height,
    };
}
