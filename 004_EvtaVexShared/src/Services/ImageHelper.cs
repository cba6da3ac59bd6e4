using System;
using System.IO;
using System.Threading.Tasks;

using SkiaSharp;

namespace EvtaVex.Shared.Services
{
    /// <summary>
    /// Normalizes any incoming image (PNG, JPG, GIF, BMP, ...) to PNG bytes so individual
    /// AddFromXxx calls do not have to repeat the same decode/encode logic. PdfSharp 6.0 only
    /// accepts PNG via XGraphics.DrawImage.
    /// </summary>
    /// <remarks>
    /// Decode-side SkiaException / ArgumentException / OutOfMemoryException are swallowed
    /// because user-supplied bytes can be arbitrarily malformed; the caller only needs
    /// "valid PNG bytes" or "null" to decide whether to fall back to a placeholder.
    /// </remarks>
    public static class ImageHelper
    {
        /// <summary>
        /// Converts any image to PNG bytes. Optionally downscales so the longer side fits
        /// within <paramref name="maxWidth"/> × <paramref name="maxHeight"/>. PdfSharp embeds
        /// the source resolution verbatim, so a 6000-px photo would balloon the PDF stream and
        /// stall both generation and viewing. Pass 0 for either axis to skip the downscale
        /// step (preserves legacy behavior for back-compat tests / callers).
        /// Returns null if decode fails so the caller can fall back to a placeholder.
        /// </summary>
        public static byte[] ConvertToPng(byte[] raw, int maxWidth = 0, int maxHeight = 0)
        {
            if (raw == null || raw.Length == 0)
                return null;
            try
            {
                // Decode returns null for bytes it does not recognize as an image, and that is
                // reported as null as well.
                using var bitmap = SKBitmap.Decode(raw);
                if (bitmap == null) return null;

                // Downscale before encoding so the PDF stream holds only what its cells can
                // actually render. SKImageInfo carries forward the source color type / alpha /
                // color space so transparent logos keep their transparency in the output.
                using var resized = Downscale(bitmap, maxWidth, maxHeight);
                // Both bitmaps are disposed by their own using, so picking either one here leaves
                // nothing to clean up.
                using var image = SKImage.FromBitmap(resized ?? bitmap);
                // PNG is lossless, so the quality argument has no effect on the output.
                using var data = image.Encode(SKEncodedImageFormat.Png, 100);
                return data.ToArray();
            }
            catch (Exception) // Codec rejects (SkiaException), allocation failures, etc.
            {
                return null;
            }
        }

        /// <summary>
        /// Uniform-scale downscale to fit max bounds using cubic Mitchell, the same default
        /// Photoshop / browsers use for shrink-to-fit. Returns null when no resize is needed
        /// so the caller can keep using the original decoded bitmap without a redundant copy.
        /// </summary>
        private static SKBitmap Downscale(SKBitmap source, int maxWidth, int maxHeight)
        {
            // A zero or negative bound on either axis turns resizing off entirely, so callers
            // passing the defaults get the image at its source size.
            if (maxWidth <= 0 || maxHeight <= 0) return null;
            // Images already within bounds are never enlarged; returning null lets the caller
            // reuse the decoded bitmap.
            if (source.Width <= maxWidth && source.Height <= maxHeight) return null;

            // The smaller ratio wins so both sides fit. For example, 6000×4000 into 1200×1200
            // gives min(0.2, 0.3) = 0.2, so the result is 1200×800.
            double ratio = Math.Min(
                (double)maxWidth / source.Width,
                (double)maxHeight / source.Height);

            // The clamp keeps a very thin image valid. For example, 10000×1 into 100×100 scales
            // the height to 0.01, which rounds to 0 and is raised to 1.
            int newW = Math.Max(1, (int)Math.Round(source.Width * ratio));
            int newH = Math.Max(1, (int)Math.Round(source.Height * ratio));

            var info = new SKImageInfo(newW, newH, source.ColorType, source.AlphaType, source.ColorSpace);
            return source.Resize(info, new SKSamplingOptions(SKCubicResampler.Mitchell));
        }

        /// <summary>
        /// Same as <see cref="ConvertToPng(byte[], int, int)"/> but reads from a stream. Buffers the
        /// stream into memory first because SKBitmap.Decode takes a synchronous input.
        /// </summary>
        public static async Task<byte[]> ConvertToPngAsync(Stream stream)
        {
            if (stream == null) return null;
            try
            {
                using var ms = new MemoryStream();
                await stream.CopyToAsync(ms);
                // No bounds are passed here, so stream input is converted at its source size.
                return ConvertToPng(ms.ToArray());
            }
            catch (Exception) // Same exception family as ConvertToPng, plus IO errors from CopyToAsync.
            {
                return null;
            }
        }
    }
}
