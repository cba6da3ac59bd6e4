using System;
using System.Runtime.InteropServices;
using SkiaSharp;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace EvtaVex.Shared.Services
{
    /// <summary>
    /// PNG images of a package label's Code 128 barcode and of QR codes (label code, guide link,
    /// despatch ETTN). Sizes are in centimetres and drawn at 300 dpi; a Code 128 longer than that
    /// width allows comes out wider, as ZXing needs one pixel per module at least.
    /// </summary>
    public class BarcodeService
    {
        private const double Dpi = 300;

        private static int Px(double cm) => Math.Max(1, (int)Math.Round(cm / 2.54 * Dpi));

        public static byte[] GenerateBarcodeImage(string text, double widthCm, double heightCm)
            => Render(BarcodeFormat.CODE_128, text, new EncodingOptions
            {
                Width = Px(widthCm),
                Height = Px(heightCm),
                Margin = 10,
                PureBarcode = true,
            });

        public static byte[] GenerateQRCodeImage(string text, double sizeCm)
            => Render(BarcodeFormat.QR_CODE, text, new QrCodeEncodingOptions
            {
                Width = Px(sizeCm),
                Height = Px(sizeCm),
                Margin = 1,
                CharacterSet = "UTF-8",
                ErrorCorrection = ErrorCorrectionLevel.M,
            });

        private static byte[] Render(BarcodeFormat format, string text, EncodingOptions options)
        {
            var pixels = new BarcodeWriterPixelData { Format = format, Options = options }.Write(text);
            // PixelData is BGRA, one byte per channel, row after row.
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            using var image = SKImage.FromBitmap(bitmap);
            using var png = image.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }
    }
}
