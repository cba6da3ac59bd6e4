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
