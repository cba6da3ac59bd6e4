using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Alsanex.Storage;

/// <summary>
/// One named rendition to produce on upload — a max edge plus quality. Sized for
/// the actual display case rather than a single huge cap (0.12.2), so a tile
/// grabs the small rendition instead of the multi-megabyte original.
/// </summary>
public sealed record ImageProfile(int MaxEdge, int Quality)
{
    public static readonly ImageProfile Photo = new(MaxEdge: 1600, Quality: 80);
    /// <summary>
    /// Thumbnail at 256 serves tiles, so lists avoid fetching the 1600-edge photo.
    /// </summary>
    public static readonly ImageProfile Thumbnail = new(MaxEdge: 256, Quality: 75);
    public static readonly ImageProfile Logo = new(MaxEdge: 512, Quality: 90);
}

/// <summary>
/// Width and Height describe the re-encoded Bytes, not the upload.
/// </summary>
public sealed record ProcessedImage(byte[] Bytes, string ContentType, string Extension, int Width, int Height);

/// <summary>
/// SkiaSharp ile <see cref="IImagePipeline"/>: görseli profilin <c>MaxEdge</c> sınırına küçültür
/// (büyütmez) ve profilin kalitesiyle yeniden kodlar. Saydamlığı olan görseller PNG, diğerleri JPEG olur.
/// </summary>
public sealed class ImageProcessor : IImagePipeline
{
    public Task<ProcessedImage?> ProcessAsync(byte[] source, ImageProfile profile, CancellationToken ct = default)
        => Task.Run(() => Process(source, profile), ct);

    private static ProcessedImage? Process(byte[] source, ImageProfile profile)
    {
        using var data0 = SKData.CreateCopy(source);
        using var codec = SKCodec.Create(data0);
        if (codec is null) return null;
        using var decoded = SKBitmap.Decode(codec);
        if (decoded is null) return null;

        var scale = Math.Min(1.0, (double)profile.MaxEdge / Math.Max(decoded.Width, decoded.Height));
        var width = Math.Max(1, (int)Math.Round(decoded.Width * scale));
        var height = Math.Max(1, (int)Math.Round(decoded.Height * scale));

        using var resized = scale < 1.0
            ? decoded.Resize(new SKImageInfo(width, height, decoded.ColorType, decoded.AlphaType),
                new SKSamplingOptions(SKCubicResampler.Mitchell))
            : null;
        var bitmap = resized ?? decoded;

        var png = bitmap.AlphaType != SKAlphaType.Opaque && !bitmap.Pixels.All(p => p.Alpha == 255);
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, profile.Quality);
        return png
            ? new ProcessedImage(data.ToArray(), "image/png", ".png", bitmap.Width, bitmap.Height)
            : new ProcessedImage(data.ToArray(), "image/jpeg", ".jpg", bitmap.Width, bitmap.Height);
    }
}
