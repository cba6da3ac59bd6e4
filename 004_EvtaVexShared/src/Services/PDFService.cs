/*
 * Renders two kinds of PDF and returns each as a base64 "data:application/pdf" string. Order
 * labels get one 10 × 15 cm page per piece of each pack, and despatch notes get a single A4 page.
 * Both paths share the embedded font resolver, the centimetre-to-XRect helper R and the truncation
 * helper Trunc. The order label's data rows are driven by six configurable row keys, which
 * GetRowLabel, GetRowLabelEn and GetRowValue map to a localized caption, an English caption and an
 * order field. Both public methods catch any exception and return an empty string instead of a
 * PDF, so callers must treat an empty result as failure.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Fonts;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Services
{
    public class PDFService : IPDFService
    {
        private const string FontFamily = "Open Sans";

        // ── Ölçüler — form2.designer.cs birebir ──────────────────────────────
        // Kenarlık: 9 cm × 14 cm, (0.5, 0.5) konumunda (10 × 15 cm portre sayfa).
        private const double BRD_X = 0.5, BRD_Y = 0.5, BRD_W = 9.0, BRD_H = 14.0;
        /// <summary>
        /// Content column bounds: CX and CRX are the left and right edges inside the border, and CW
        /// is their difference (9.28 − 0.72 = 8.56 cm), used as the full barcode width.
        /// </summary>
        private const double CX    = 0.72, CRX = 9.28, CW = 8.56;

        // Aktif etiket satırları (Model, Ürün Adı, Ürün Kodu, Cari Adı, Şube,
        // Sipariş No) — designer.cs Y'leri.
        private const double BRANCH_Y = 0.72;                          // designer.cs: 0.72
        /// <summary>
        /// The logo and the pack-number box share this top edge and the LOGO_H height, so they sit
        /// side by side in one band.
        /// </summary>
        private const double LOGO_Y = 1.3;                             // designer.cs: 1.30
        private const double LOGO_W = 2.00, LOGO_H = 1.20;             // designer.cs: 2.00×1.20

        private const double PKG_X = 2.82, PKG_W = 6.46;               // designer.cs: 2.82, 6.46
        /// <summary>
        /// Row n (0-based) starts at 2.62 + n × 1.08 cm, so the six rows start at 2.62, 3.70, 4.78,
        /// 5.86, 6.94 and 8.02, and the last one ends exactly at SEP_Y (9.10).
        /// </summary>
        private const double ROW_START = 2.62, ROW_H = 1.08;           // designer.cs: 2.62 + 1.08
        private const double LBL_W = 2.10;                              // designer.cs: 2.10
        private const double VAL_X = 2.82, VAL_W = 6.46;               // designer.cs: 2.82, 6.46
                                                                       // Tüm etiketler aynı satır pitch'i (1.08) ve kutu yüksekliği
                                                                       // (ROW_H) ile çizilir.
        private const double SEP_Y = 9.10;                             // designer.cs: 9.10 (separator)
        /// <summary>
        /// Evaluates to 9.28 cm, a small gap below the separator line, for the order number, guide
        /// caption and their English subcaptions.
        /// </summary>
        private const double ORDER_Y = SEP_Y + 0.18;                   // designer.cs: 9.28

        private const double GUIDE_W = 2.30;                           // designer.cs: 2.30
        private const double GUIDE_X = 6.98;                           // designer.cs: 6.98
        private const double PHOTO_C_W = 2.00, PHOTO_C_H = 2.30;        // designer.cs: pbPhoto 2.00×2.30
        /// <summary>
        /// Pixel limits passed to ImageHelper.ConvertToPng when the product photo comes in as
        /// bytes, so it is scaled down before being placed in the 2.00 × 2.30 cm box.
        /// </summary>
        private const int    PHOTO_PX_W = 315, PHOTO_PX_H = 363;       // designer.cs: 2.00/2.30 cm
        private const double BAR_Y = 12.50;                            // designer.cs: 12.50h
        private const double BAR_H = 1.75;                             // designer.cs: 1.75 × 1.75 cm
        /// <summary>
        /// With the QR shown, the barcode width is CW − gap − QR = 8.56 − 0.25 − 1.75 = 6.56 cm,
        /// and the QR starts at CRX − 1.75 = 7.53 cm.
        /// </summary>
        private const double BAR_QR_W = 1.75, BAR_QR_GAP = 0.25;       // designer.cs: 1.75 barkod + 0.25 gap + 1.75 QR

        // Etiket adları (Model, Ürün Adı, Ürün Kodu, Cari Adı, Şube, Sipariş
        // No, Tip, Başlık 2) maks. 16 karakter; değerler maks. 42 karakter.
        private const int LABEL_MAX = 16;
        /// <summary>
        /// Also used by GetRowValue for "SecondTitle", which returns the customer name only from
        /// character index 42 onward.
        /// </summary>
        private const int VAL_MAX = 42;

        /// <summary>
        /// Static constructor runs once before the first use of the type and installs the embedded
        /// font resolver globally for PdfSharp, so "Open Sans" resolves for every XFont created
        /// below.
        /// </summary>
        static PDFService()
        {
            GlobalFontSettings.FontResolver = new EmbeddedFontResolver();
        }

        // Designer.cs koordinatları cm — XUnit'e çevir.
        private static XRect R(double x, double y, double w, double h) =>
            new XRect(XUnit.FromCentimeter(x), XUnit.FromCentimeter(y), XUnit.FromCentimeter(w), XUnit.FromCentimeter(h));

        /// <summary>
        /// Returns empty for null or empty input; longer strings are cut to max − 1 characters plus
        /// an ellipsis, so the result is never longer than max. Example: a 20-character label with
        /// max 16 becomes 15 characters + "…".
        /// </summary>
        private static string Trunc(string s, int max) =>
            string.IsNullOrEmpty(s) ? string.Empty : (s.Length > max ? s.Substring(0, max - 1) + "…" : s);

        /// <summary>
        /// Builds pages in nested loops over packs (sira) and pieces per pack (adet), giving packs
        /// × UrunPaketAdedi pages in total. The barcode images are looked up per page by a
        /// composite text key, so the caller must build barcodeImageBytes with exactly the same key
        /// format.
        /// </summary>
        public Task<string> PrintOrderToPdf(CustomerOrder customerOrder, Dictionary<string, byte[]> barcodeImageBytes, LabelSettings labelSettings = null, byte[] companyLogoBytes = null, byte[] productPhotoBytes = null, Dictionary<string, byte[]> barcodeQrImageBytes = null)
        {
            // LabelSettings null ise default değerler kullan (geriye uyumluluk).
            if (labelSettings == null) labelSettings = new LabelSettings();

            try
            {
                // The document title uses the same "SiparisNumarasi-SiparisSira" text that is
                // printed in the order row.
                PdfDocument pdf = new PdfDocument();
                pdf.Info.Title = $"{customerOrder.SiparisNumarasi}-{customerOrder.SiparisSira}";

                // Normalised to non-null here because GetRowValue reads its Length for
                // "SecondTitle".
                string cariIsim = customerOrder.CariIsim ?? string.Empty;
                // A fractional Miktar switches the pack count to Miktar2. Example: Miktar 4.0
                // gives 4 packs, while Miktar 3.5 uses (int)Miktar2; both values are truncated
                // toward zero by the int cast.
                int packs = customerOrder.Miktar % 1 != 0 ? (int)customerOrder.Miktar2 : (int)customerOrder.Miktar;

                // Fonts are created once per call and reused on every page.
                XFont fRow = new XFont(FontFamily, 8, XFontStyleEx.Bold);
                XFont fLbl = new XFont(FontFamily, 5.5, XFontStyleEx.Bold);
                XFont fLblS = new XFont(FontFamily, 4.5, XFontStyleEx.Regular);
                XFont fPack = new XFont(FontFamily, 7, XFontStyleEx.Bold);
                XFont fOrder = new XFont(FontFamily, 6, XFontStyleEx.Bold);
                XFont fOrderMini = new XFont(FontFamily, 5, XFontStyleEx.Regular);

                // Logo loading is best effort: any failure inside the try leaves logoImg null and
                // the page is drawn without a logo.
                XImage logoImg = null;
                if (labelSettings.ShowCompanyLogo)
                {
                    try
                    {
                        byte[] logoSrc = companyLogoBytes;
                        // When no logo bytes are supplied, falls back to a logo.png file in the
                        // application's base directory, if one exists.
                        if (logoSrc == null || logoSrc.Length == 0)
                        {
                            // Fallback: executable root'taki logo.png
                            var defLogoPath = Path.Combine(AppContext.BaseDirectory, "logo.png");
                            if (File.Exists(defLogoPath))
                                logoSrc = File.ReadAllBytes(defLogoPath);
                        }

                        // Normalised to PNG before loading; an empty result also leaves the logo
                        // out.
                        byte[] logoPng = ImageHelper.ConvertToPng(logoSrc);
                        if (logoPng != null && logoPng.Length > 0)
                            logoImg = XImage.FromStream(new MemoryStream(logoPng));
                    }
                    catch (Exception)
                    {
                    }
                }

                // Designer.cs: pbPhoto 2.00 × 2.30 cm.
                byte[] productPhotoPng = null;
                // Supplied photo bytes take priority and are scaled to at most 315 × 363 px; only
                // without them is the order's ImagePath read, and that path is converted without
                // the pixel limits.
                if (labelSettings.ShowProductPhoto)
                {
                    try
                    {
                        if (productPhotoBytes != null && productPhotoBytes.Length > 0)
                        {
                            productPhotoPng = ImageHelper.ConvertToPng(
                                productPhotoBytes, maxWidth: PHOTO_PX_W, maxHeight: PHOTO_PX_H);
                        }
                        else if (!string.IsNullOrEmpty(customerOrder.ImagePath))
                        {
                            productPhotoPng = TryReadImageAsPng(customerOrder.ImagePath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // hasPhoto is later cleared if the PNG bytes cannot be loaded as an image, so the
                // layout below reserves photo space only for a usable image.
                bool hasPhoto = productPhotoPng != null && productPhotoPng.Length > 0;
                XImage photoImg = null;
                if (hasPhoto)
                {
                    try { photoImg = XImage.FromStream(new MemoryStream(productPhotoPng)); }
                    catch { hasPhoto = false; }
                }

                // Designer.cs: QR guide 2.30 × 2.30 cm (pbGuide).
                XImage guideImg = null;
                // The guide is a QR code generated from GuidePath; a generation or load failure
                // turns hasGuide off, which also widens the order-number field.
                bool hasGuide = labelSettings.ShowProductGuide && !string.IsNullOrEmpty(customerOrder.GuidePath);
                if (hasGuide)
                {
                    try
                    {
                        guideImg = XImage.FromStream(new MemoryStream(BarcodeService.GenerateQRCodeImage(customerOrder.GuidePath, 2.30)));
                    }
                    catch { hasGuide = false; }
                }

                // Both loops start at 1 so sira and adet print as human-readable numbers and match
                // the values embedded in the barcode key.
                for (int sira = 1; sira <= packs; sira++)
                {
                    for (int adet = 1; adet <= customerOrder.UrunPaketAdedi; adet++)
                    {
                        // Every page gets its own 10 × 15 cm portrait size and its own XGraphics,
                        // disposed at the end of each inner iteration.
                        PdfPage page = pdf.AddPage();
                        // Designer.cs: lblormaldesing 10×15 cm, portre.
                        page.Width = XUnit.FromCentimeter(10);
                        page.Height = XUnit.FromCentimeter(15);

                        using XGraphics gfx = XGraphics.FromPdfPage(page);

                        // Designer.cs: lblormaldesing main border pnlWhite 9.00×14.00 @ (0.50, 0.50).
                        gfx.DrawRectangle(XPens.Black, XBrushes.White, R(BRD_X, BRD_Y, BRD_W, BRD_H));

                        // Branch row.
                        if (labelSettings.ShowBranch)
                        {
                            // When the localized caption differs from the English word, the
                            // English caption is also drawn smaller and gray beneath it; the same
                            // pattern is used for the order number, the guide and the row labels.
                            var branchLbl = Localizer.Get("Branch");
                            gfx.DrawString(branchLbl + ":", fOrder, XBrushes.Black, R(CX + 0.05, BRANCH_Y, LBL_W, 0.40), XStringFormats.TopLeft);
                            if (branchLbl != "Branch")
                                gfx.DrawString("Branch:", fOrderMini, XBrushes.DarkGray, R(CX + 0.05, BRANCH_Y + 0.33, LBL_W, 0.28), XStringFormats.TopLeft);
                            // The branch value prefers Sube and falls back to SubeKodu, cut to 32
                            // characters.
                            gfx.DrawString(Trunc(customerOrder.Sube ?? customerOrder.SubeKodu ?? "", 32), fOrder, XBrushes.Black, R(CX + 2.20, BRANCH_Y, VAL_W - 0.10, 0.45), XStringFormats.TopLeft);
                        }

                        // Logo — designer.cs: pbLogo@(0.72, 1.30)/2.00×1.20.
                        if (logoImg != null)
                        {
                            try
                            {
                                gfx.DrawImage(logoImg, XUnit.FromCentimeter(CX), XUnit.FromCentimeter(LOGO_Y), XUnit.FromCentimeter(LOGO_W), XUnit.FromCentimeter(LOGO_H));
                            }
                            catch { }
                        }

                        // Package serial — title bar + pack number.
                        gfx.DrawRectangle(XPens.Black, XBrushes.White, R(PKG_X, LOGO_Y, PKG_W, LOGO_H));
                        // A 0.42 cm gray title strip is drawn over the top of the white pack box;
                        // the pack text is centred in the remaining 1.20 − 0.44 = 0.76 cm below
                        // it.
                        gfx.DrawRectangle(XPens.Black, XBrushes.LightGray, R(PKG_X, LOGO_Y, PKG_W, 0.42));
                        gfx.DrawString(Localizer.Get("Pack No") + ":", fPack, XBrushes.Black, R(PKG_X, LOGO_Y, PKG_W, 0.42), XStringFormats.Center);
                        // Example: second pack, third piece of four prints "2  –  3 / 4".
                        gfx.DrawString($"{sira}  –  {adet} / {customerOrder.UrunPaketAdedi}", fPack, XBrushes.Black, R(PKG_X, LOGO_Y + 0.44, PKG_W, LOGO_H - 0.44), XStringFormats.Center);

                        // Data rows — designer.cs: rowHeight=1.08, rows@2.62, 3.70, 4.78, 5.86, 6.94, 8.02.
                        var rowKeys = new[]
                        {
                            labelSettings.Row1, labelSettings.Row2, labelSettings.Row3,
                            labelSettings.Row4, labelSettings.Row5, labelSettings.Row6
                        };
                        // Each row has a label box (2.10 cm) and a value box (6.46 cm). An unknown
                        // key prints the key itself as the label with an empty value.
                        for (int row = 0; row < rowKeys.Length; row++)
                        {
                            double rowY = ROW_START + row * ROW_H;
                            string key = rowKeys[row];

                            string label = Trunc(GetRowLabel(key), LABEL_MAX);
                            string labelEn = Trunc(GetRowLabelEn(key), LABEL_MAX);
                            string value = Trunc(GetRowValue(key, customerOrder, cariIsim), VAL_MAX);

                            gfx.DrawRectangle(XPens.Black, XBrushes.White, R(CX, rowY, LBL_W, ROW_H));
                            gfx.DrawString(label, fLbl, XBrushes.Black, R(CX+0.08, rowY + 0.08, LBL_W - 0.12, ROW_H * 0.48), XStringFormats.TopLeft);
                            // Comparison happens after truncation, so the English line appears
                            // only when the two truncated captions differ.
                            if (label != labelEn)
                                gfx.DrawString(labelEn, fLblS, XBrushes.DarkGray, R(CX + 0.08, rowY + 0.55, LBL_W - 0.12, ROW_H * 0.40), XStringFormats.TopLeft);
                            gfx.DrawRectangle(XPens.Black, XBrushes.White, R(VAL_X, rowY, VAL_W, ROW_H));
                            gfx.DrawString(value, fRow, XBrushes.Black, R(VAL_X + 0.10, rowY + 0.16, VAL_W - 0.14, ROW_H - 0.22), XStringFormats.TopLeft);
                        }

                        // Separator — designer.cs: lineSeperator@(0.72, 9.10)→(9.28, 9.10)
                        gfx.DrawLine(XPens.Black, XUnit.FromCentimeter(CX), XUnit.FromCentimeter(SEP_Y), XUnit.FromCentimeter(CRX), XUnit.FromCentimeter(SEP_Y));

                        // Order row — value width grows when guide and photo are off.
                        double photoX = CRX - PHOTO_C_W; // pbPhoto@(7.28, 9.93)
                        // With both images shown, the guide moves left to 4.88 cm so it ends at
                        // 7.18, just before the photo at 7.28. With the guide alone it sits at
                        // 6.98 and ends at CRX (9.28).
                        double guideX = hasGuide && hasPhoto ? 4.88 : GUIDE_X; // pbGuide@(6.98, 9.93)
                        // The order-number area ends where the first image begins. Widths: guide
                        // and photo 4.88 − 0.82 = 4.06 cm, guide only 6.16, photo only 6.46,
                        // neither 8.46. The value itself starts 2.30 cm in.
                        double orderWidth = (hasGuide ? guideX : hasPhoto ? photoX : CRX) - CX - 0.10;

                        string orderLbl = Localizer.Get("Order No");
                        gfx.DrawString(orderLbl + ":", fOrder, XBrushes.Black, R(CX+0.05, ORDER_Y, 2.20, 0.40), XStringFormats.TopLeft);
                        if(orderLbl != "Order No") gfx.DrawString("Order No:", fOrderMini, XBrushes.DarkGray, R(CX + 0.05, ORDER_Y + 0.33, 2.20, 0.28), XStringFormats.TopLeft);

                        // The value box width is orderWidth − 2.30, so with both images it is only
                        // 1.76 cm wide.
                        gfx.DrawString($"{customerOrder.SiparisNumarasi}-{customerOrder.SiparisSira}", fOrder, XBrushes.Black, R(CX + 2.30, ORDER_Y, orderWidth - 2.30, 0.45), XStringFormats.TopLeft);

                        // Guide (mini QR) — shown only when there's room.
                        if (hasGuide && guideImg != null)
                        {
                            try
                            {
                                string guideLbl = Localizer.Get("Guide");
                                gfx.DrawString(guideLbl + ":", fOrder, XBrushes.Black, R(guideX, ORDER_Y, GUIDE_W, 0.38), XStringFormats.TopLeft);
                                if(guideLbl != "Guide") gfx.DrawString("Guide:", fOrderMini, XBrushes.DarkGray, R(guideX, ORDER_Y + 0.32, GUIDE_W, 0.28), XStringFormats.TopLeft);
                                // The guide QR is drawn square at GUIDE_W (2.30 cm) at the same
                                // top (9.93 cm) as the product photo.
                                gfx.DrawImage(guideImg, XUnit.FromCentimeter(guideX), XUnit.FromCentimeter(9.93), XUnit.FromCentimeter(GUIDE_W), XUnit.FromCentimeter(GUIDE_W));
                            }
                            catch { }
                        }

                        // Product photo — shown only when there's room.
                        if (hasPhoto && photoImg != null)
                        {
                            // The photo sits flush with the right content edge: photoX = 9.28 −
                            // 2.00 = 7.28 cm.
                            try { gfx.DrawImage(photoImg, XUnit.FromCentimeter(photoX), XUnit.FromCentimeter(9.93), XUnit.FromCentimeter(PHOTO_C_W), XUnit.FromCentimeter(PHOTO_C_H)); }
                            catch { }
                        }

                        // Barcode + QR — designer.cs lblC_Barcode@(0.72, 12.50)/8.56×1.75
                        // and pbQrCode@(7.53, 12.50)/1.75×1.75.
                        string key2 = $"{customerOrder.SiparisNumarasi} {customerOrder.SiparisSira} {customerOrder.StokKodu} {customerOrder.KonfigurasyonKodu} {customerOrder.Miktar} {customerOrder.UrunPaketAdedi} {adet} {sira}";
                        // The key joins the order fields, quantity, pieces per pack and the
                        // current adet and sira with single spaces, so each page has its own
                        // barcode. A null dictionary throws here and the whole call returns an
                        // empty string.
                        barcodeImageBytes.TryGetValue(key2, out byte[] barcodePng);
                        // Without a barcode image the page is kept, but the barcode and QR are
                        // skipped for it.
                        if (barcodePng == null || barcodePng.Length == 0)
                            continue;
                        byte[] barcodeQrPng = null;
                        if (labelSettings.ShowBarcodeQr)
                            barcodeQrImageBytes?.TryGetValue(key2, out barcodeQrPng);

                        bool hasQr = barcodeQrPng != null && barcodeQrPng.Length > 0;
                        // Make the barcode wider when QR is off — fills the full row.
                        double barWidth = hasQr ? (CW - BAR_QR_GAP - BAR_QR_W) : CW;
                        // Unlike the other images, this load is not wrapped locally, so an
                        // unreadable barcode image fails the whole PDF via the outer catch.
                        XImage barImg = XImage.FromStream(new MemoryStream(barcodePng));
                        gfx.DrawImage(barImg, XUnit.FromCentimeter(CX), XUnit.FromCentimeter(BAR_Y), XUnit.FromCentimeter(barWidth), XUnit.FromCentimeter(BAR_H));
                        if (hasQr)
                        {
                            try
                            {
                                XImage qrImg = XImage.FromStream(new MemoryStream(barcodeQrPng));
                                gfx.DrawImage(qrImg, XUnit.FromCentimeter(CRX - BAR_QR_W), XUnit.FromCentimeter(BAR_Y), XUnit.FromCentimeter(BAR_QR_W), XUnit.FromCentimeter(BAR_QR_W));
                            }
                            catch { }
                        }
                    }
                }

                using MemoryStream stream = new MemoryStream();
                pdf.Save(stream, false);
                // The PDF is returned as a data URI string, built from the whole saved stream.
                return Task.FromResult("data:application/pdf;base64," + Convert.ToBase64String(stream.ToArray()));
            }
            catch
            {
                // Any exception above, including a null customerOrder, is reported only as an
                // empty string.
                return Task.FromResult(string.Empty);
            }
        }

        // ── İrsaliye PDF (e-İrsaliye UBL-TR görsel şablonu) ──────────────────
        // Çıktı: data:application/pdf;base64,...
        // PrintOrderToPdf ile aynı font/EmbeddedFontResolver yolu: taşınabilir,
        // Türkçe karakter (I/ı/İ/Ş/ş/Ğ/ğ/Ü/Ö/Ç) glyph'leri gömülü.
        public Task<string> PrintDespatchToPdf(DespatchNoteMaster d, EInvoicingSettings settings = null, string companyName = "", byte[] companyLogoBytes = null)
        {
            // Lays out a single A4 page top to bottom: header with QR, seller and buyer boxes, a
            // carrier strip, the line table and totals. Lines that do not fit are counted instead
            // of drawn on another page.
            try
            {
                PdfDocument pdf = new PdfDocument();
                pdf.Info.Title = d.DespatchNo;

                PdfPage page = pdf.AddPage();
                page.Width = XUnit.FromCentimeter(21.0);   // A4 portre
                page.Height = XUnit.FromCentimeter(29.7);

                using XGraphics gfx = XGraphics.FromPdfPage(page);

                // Horizontal bounds in cm: the content spans 1.5 to 19.5, and the table and totals
                // also end at 19.5.
                const double x0 = 1.5, innerWidth = 18.0, x1 = x0 + innerWidth;
                XFont fTitle = new XFont(FontFamily, 15, XFontStyleEx.Bold);
                XFont fSub = new XFont(FontFamily, 8, XFontStyleEx.Bold);
                XFont fLbl = new XFont(FontFamily, 7.5, XFontStyleEx.Bold);
                XFont fTxt = new XFont(FontFamily, 7.5, XFontStyleEx.Regular);
                XFont fMini = new XFont(FontFamily, 6.5, XFontStyleEx.Regular);
                XFont fCell = new XFont(FontFamily, 7, XFontStyleEx.Bold);
                // Currency defaults to "TRY" when unset and is appended to every total.
                string cur = string.IsNullOrEmpty(d.Currency) ? "TRY" : d.Currency;

                // ── Üst şerit: başlık + belge meta + karekod ──
                gfx.DrawString("İRSALİYE", fTitle, XBrushes.Black, R(x0, 1.2, 10.0, 1.0), XStringFormats.TopLeft);
                gfx.DrawString("e-İrsaliye (UBL-TR)", fMini, XBrushes.Gray, R(x0, 2.1, 10.0, 0.5), XStringFormats.TopLeft);
                // The value column of the header key/values is 19.5 − 2.3 − 0.3 − 13.3 = 3.6 cm
                // wide, leaving room for the 2.3 cm QR at 17.2 cm.
                double infoX = 11.0, lblW = 2.3, valX = infoX + lblW, valW = x1 - 2.3 - 0.3 - valX;
                // Local helper that captures gfx and the fonts to draw a bold label and its value
                // (null printed as empty) on one header line.
                void Kv(double y, string lbl, string val)
                {
                    gfx.DrawString(lbl, fLbl, XBrushes.Black, R(infoX, y, lblW, 0.4), XStringFormats.TopLeft);
                    gfx.DrawString(val ?? "", fTxt, XBrushes.Black, R(valX, y, valW, 0.4), XStringFormats.TopLeft);
                }
                Kv(1.2, "Belge No:", d.DespatchNo);
                // Dates with a year of 2000 or earlier are printed blank, treating them as unset.
                Kv(1.7, "Tarih:", d.DespatchDate.Year <= 2000 ? "" : d.DespatchDate.ToString("yyyy-MM-dd"));
                // A null ActualDespatchDate contributes nothing, leaving only the space and the
                // time text.
                Kv(2.2, "Fiili Sevk:", d.ActualDespatchDate?.ToString("yyyy-MM-dd") + " " + d.ActualDespatchTime);
                try
                {
                    // The QR encodes the Ettn when present and otherwise the despatch number;
                    // failures are swallowed and the header has no QR.
                    byte[] qr = BarcodeService.GenerateQRCodeImage(string.IsNullOrEmpty(d.Ettn) ? d.DespatchNo : d.Ettn, 2.3);
                    if (qr.Length > 0)
                    {
                        using XImage qrImg = XImage.FromStream(new MemoryStream(qr));
                        gfx.DrawImage(qrImg, XUnit.FromCentimeter(x1 - 2.3), XUnit.FromCentimeter(1.1), XUnit.FromCentimeter(2.3), XUnit.FromCentimeter(2.3));
                    }
                }
                catch { }

                // ── Satıcı / Alıcı kutuları ──
                double boxTop = 3.6, boxH = 3.2, boxW = 8.8;
                gfx.DrawRectangle(XPens.Black, R(x0, boxTop, boxW, boxH));
                // The second box starts 0.4 cm after the first: 1.5 + 8.8 + 0.4 = 10.7 cm, ending
                // at 19.5.
                gfx.DrawRectangle(XPens.Black, R(x0 + boxW + 0.4, boxTop, boxW, boxH));
                double ti = x0 + 0.2, sy = boxTop + 0.15;
                // The seller title prefers settings.CompanyTitle and falls back to the companyName
                // argument, so it is drawn even when settings is null.
                string supTitle = !string.IsNullOrWhiteSpace(settings?.CompanyTitle) ? settings.CompanyTitle : companyName;
                gfx.DrawString("SATICI", fSub, XBrushes.Black, R(ti, sy, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                gfx.DrawString(supTitle, fLbl, XBrushes.Black, R(ti, sy + 0.5, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                // Tax, registry and address lines appear only when settings are given; the address
                // parts are joined by spaces, skipping blank ones, and cut to 55 characters.
                if (settings != null)
                {
                    gfx.DrawString("VKN/TCKN: " + settings.TaxpayerNumber, fTxt, XBrushes.Black, R(ti, sy + 1.0, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                    gfx.DrawString("V.D.: " + settings.TaxOffice, fTxt, XBrushes.Black, R(ti, sy + 1.4, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                    if (!string.IsNullOrEmpty(settings.MersisNo))
                        gfx.DrawString("MERSİS: " + settings.MersisNo, fMini, XBrushes.Black, R(ti, sy + 1.8, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                    var supAddr = new List<string>();
                    if (!string.IsNullOrWhiteSpace(settings.Address)) supAddr.Add(settings.Address);
                    if (!string.IsNullOrWhiteSpace(settings.District)) supAddr.Add(settings.District);
                    if (!string.IsNullOrWhiteSpace(settings.City)) supAddr.Add(settings.City);
                    string supLine = string.Join(" ", supAddr);
                    if (!string.IsNullOrEmpty(supLine))
                        gfx.DrawString(Trunc(supLine, 55), fMini, XBrushes.Black, R(ti, sy + 2.2, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                    if (!string.IsNullOrEmpty(settings.PostalCode))
                        gfx.DrawString("Posta Kodu: " + settings.PostalCode, fMini, XBrushes.Black, R(ti, sy + 2.6, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                }
                // Buyer text starts 0.2 cm inside the second box (10.7 + 0.2 = 10.9 cm), matching
                // the seller's padding.
                double bx = x0 + boxW + 0.6;
                gfx.DrawString("ALICI", fSub, XBrushes.Black, R(bx, sy, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                gfx.DrawString(d.CustomerName, fLbl, XBrushes.Black, R(bx, sy + 0.5, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                if (!string.IsNullOrEmpty(d.CustomerCode))
                    gfx.DrawString("Cari Kodu: " + d.CustomerCode, fTxt, XBrushes.Black, R(bx, sy + 1.0, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                if (!string.IsNullOrEmpty(d.BranchName))
                    gfx.DrawString("Şube: " + d.BranchName, fTxt, XBrushes.Black, R(bx, sy + 1.4, boxW - 0.4, 0.4), XStringFormats.TopLeft);
                if (!string.IsNullOrEmpty(d.DeliveryAddress))
                    gfx.DrawString(Trunc("Teslimat: " + d.DeliveryAddress, 60), fMini, XBrushes.Black, R(bx, sy + 1.8, boxW - 0.4, 0.8), XStringFormats.TopLeft);

                // ── Taşıyıcı şeridi ──
                double stripY = boxTop + boxH + 0.2;
                gfx.DrawRectangle(XPens.Black, XBrushes.WhiteSmoke, R(x0, stripY, 18.0, 0.7));
                string carrier = "Taşıyıcı: " + d.CarrierName;
                if (!string.IsNullOrEmpty(d.VehiclePlate)) carrier += "   Plaka: " + d.VehiclePlate;
                if (!string.IsNullOrEmpty(d.DriverName)) carrier += "   Şoför: " + d.DriverName;
                gfx.DrawString(carrier, fTxt, XBrushes.Black, R(x0 + 0.2, stripY + 0.15, 17.6, 0.5), XStringFormats.TopLeft);

                // ── Kalem tablosu ──
                double tbl = stripY + 1.0;
                // Left edges of the nine columns in cm; each column's width runs to the next edge,
                // and the last one runs to tbRight (19.5 − 16.9 = 2.6 cm).
                double[] cols = { 1.5, 2.3, 4.7, 9.7, 11.3, 12.5, 14.5, 15.7, 16.9 };
                double tbRight = 19.5;
                string[] heads = { "#", "Ürün Kodu", "Ürün Adı", "Miktar", "Birim", "B.Fiyat", "İsk%", "KDV%", "Tutar" };
                gfx.DrawRectangle(XPens.Black, XBrushes.LightGray, R(x0, tbl, tbRight - x0, 0.55));
                for (int c = 0; c < heads.Length; c++)
                {
                    double w = (c < cols.Length - 1 ? cols[c + 1] : tbRight) - cols[c];
                    // Numeric columns (index 3 onward) are right-aligned, except the unit column
                    // (index 4), which stays left-aligned like the text columns.
                    var fmt = (c >= 3 && c != 4) ? XStringFormats.TopRight : XStringFormats.TopLeft;
                    gfx.DrawString(heads[c], fCell, XBrushes.Black, R(cols[c] + 0.1, tbl + 0.13, w - 0.2, 0.4), fmt);
                }
                double rowY = tbl + 0.55, rowH = 0.5;
                // 33 rows of 0.5 cm keep the table within 8.0 + 0.55 + 16.5 = 25.05 cm, so the
                // totals end near 27.3 cm on the 29.7 cm page.
                int shown = 0, maxRows = 33;
                foreach (var ln in d.Lines)
                {
                    if (shown >= maxRows) break;
                    // Cells follow the heads order; the row number counts only drawn rows, and
                    // product code and name are cut to 18 and 40 characters.
                    string[] cell = {
                        (shown + 1).ToString(),
                        Trunc(ln.ProductCode, 18),
                        Trunc(ln.ProductName, 40),
                        ln.Quantity.ToString("N2"),
                        ln.Unit ?? "",
                        ln.UnitPrice.ToString("N2"),
                        ln.DiscountRate.ToString("N0"),
                        ln.VatRate.ToString("N0"),
                        ln.LineTotal.ToString("N2"),
                    };
                    for (int c = 0; c < cell.Length; c++)
                    {
                        double w = (c < cols.Length - 1 ? cols[c + 1] : tbRight) - cols[c];
                        var fmt = (c >= 3 && c != 4) ? XStringFormats.TopRight : XStringFormats.TopLeft;
                        gfx.DrawString(cell[c], fTxt, XBrushes.Black, R(cols[c] + 0.1, rowY + 0.1, w - 0.2, 0.4), fmt);
                    }
                    gfx.DrawLine(XPens.LightGray,
                        XUnit.FromCentimeter(x0), XUnit.FromCentimeter(rowY + rowH),
                        XUnit.FromCentimeter(tbRight), XUnit.FromCentimeter(rowY + rowH));
                    rowY += rowH;
                    shown++;
                }
                // The outer frame is drawn after the loop so its height covers the header plus
                // every drawn row.
                gfx.DrawRectangle(XPens.Black, R(x0, tbl, tbRight - x0, rowY - tbl));
                // Overflowing lines are only reported. Example: 40 lines print "… +7 satır".
                if (d.Lines.Count > maxRows)
                    gfx.DrawString($"… +{d.Lines.Count - maxRows} satır (tek sayfaya sığmadı)", fMini, XBrushes.Red, R(x0, rowY + 0.1, tbRight - x0, 0.4), XStringFormats.TopLeft);

                // ── Toplamlar ──
                double tot = rowY + 0.4;
                // Totals occupy 13.0 to 19.5 cm (6.5 cm); each amount is right-aligned in a box
                // from 16.0 cm.
                double totX = 13.0, totW = 19.5 - totX;
                // Local helper for one total line; the bold variant uses the subheading font and
                // is used for the grand total.
                void Tv(double y, string lbl, double val, bool bold = false)
                {
                    var f = bold ? fSub : fTxt;
                    gfx.DrawString(lbl, f, XBrushes.Black, R(totX, y, 3.4, 0.4), XStringFormats.TopLeft);
                    gfx.DrawString(val.ToString("N2") + " " + cur, f, XBrushes.Black, R(totX + 3.0, y, totW - 3.0, 0.4), XStringFormats.TopRight);
                }
                Tv(tot, "Ara Toplam:", d.Subtotal);
                Tv(tot + 0.45, "İskonto:", d.DiscountTotal);
                Tv(tot + 0.9, "KDV:", d.VatTotal);
                // A rule under the VAT line separates the subtotals from the grand total drawn
                // just below it.
                gfx.DrawLine(XPens.Black, XUnit.FromCentimeter(totX), XUnit.FromCentimeter(tot + 1.35), XUnit.FromCentimeter(19.5), XUnit.FromCentimeter(tot + 1.35));
                Tv(tot + 1.45, "GENEL TOPLAM:", d.GrandTotal, true);

                // Notes are placed left of the totals at the same height (1.5 to 12.5 cm, ending
                // before totX), cut to 120 characters.
                if (!string.IsNullOrEmpty(d.Notes))
                    gfx.DrawString("Not: " + Trunc(d.Notes, 120), fMini, XBrushes.Black, R(x0, tot + 0.4, 11.0, 1.5), XStringFormats.TopLeft);

                using MemoryStream stream = new MemoryStream();
                pdf.Save(stream, false);
                return Task.FromResult("data:application/pdf;base64," + Convert.ToBase64String(stream.ToArray()));
            }
            catch
            {
                return Task.FromResult(string.Empty);
            }
        }

        /// <summary>
        /// Object storage references return null without touching the disk. Otherwise the path is
        /// tried as given, then by file name under a "photos" folder in local application data. The
        /// bytes found are converted to PNG without size limits.
        /// </summary>
        private static byte[] TryReadImageAsPng(string path)
        {
            // Object ref (S3/Azure) diskte yok.
            if (Alsanex.Storage.StorageRef.IsObjectRef(path)) return null;
            byte[] raw = null;
            if (File.Exists(path)) raw = File.ReadAllBytes(path);
            if (raw == null)
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var fallback = Path.Combine(appData, "photos", Path.GetFileName(path));
                if (File.Exists(fallback)) raw = File.ReadAllBytes(fallback);
            }
            return ImageHelper.ConvertToPng(raw);
        }

        /// <summary>
        /// Maps a row key to its localized caption. "SecondTitle" deliberately reuses the
        /// customer-name caption, "PONo" is not localized, and unknown keys are shown as written.
        /// </summary>
        private static string GetRowLabel(string key)
        {
            switch (key)
            {
                case "Model":        return Localizer.Get("Model");
                case "ProductName":  return Localizer.Get("Product Name");
                case "ProductCode":  return Localizer.Get("Product Code");
                case "Type":         return Localizer.Get("Type");
                case "HSCode":       return Localizer.Get("HS Code");
                case "CustomerName": return Localizer.Get("Customer Name");
                case "SecondTitle":  return Localizer.Get("Customer Name");
                case "City":         return Localizer.Get("City");
                case "District":     return Localizer.Get("District");
                case "Address":      return Localizer.Get("Address");
                case "Country":      return Localizer.Get("Country");
                case "Branch":       return Localizer.Get("Branch");
                case "OrderNo":      return Localizer.Get("Order No");
                case "PONo":         return "PO No";
                default:             return key;
            }
        }
        /// <summary>
        /// English counterpart of GetRowLabel with the same keys. When the two results match, no
        /// English subcaption is drawn.
        /// </summary>
        private static string GetRowLabelEn(string key)
        {
            switch (key)
            {
                case "Model":        return "Model";
                case "ProductName":  return "Product Name";
                case "ProductCode":  return "Product Code";
                case "Type":         return "Type";
                case "HSCode":       return "HS Code";
                case "CustomerName": return "Customer Name";
                case "SecondTitle":  return "Customer Name";
                case "City":         return "City";
                case "District":     return "District";
                case "Address":      return "Address";
                case "Country":      return "Country";
                case "Branch":       return "Branch";
                case "OrderNo":      return "Order No";
                case "PONo":         return "PO No";
                default:             return key;
            }
        }

        /// <summary>
        /// Maps a row key to order data, with null fields shown as empty. Unknown keys give an
        /// empty value.
        /// </summary>
        private static string GetRowValue(string key, CustomerOrder o, string cariIsim)
        {
            switch (key)
            {
                case "Model":        return o.Model ?? string.Empty;
                case "ProductName":  return o.StokAdi ?? string.Empty;
                case "ProductCode":  return o.StokKodu ?? string.Empty;
                case "Type":         return o.Type ?? string.Empty;
                case "HSCode":       return o.HSCode ?? string.Empty;
                case "CustomerName": return cariIsim;
                // Returns the customer name from index 42 onward, so a second row can carry the
                // overflow. Example: a 50-character name yields its last 8 characters, while names
                // of 42 characters or fewer yield nothing.
                case "SecondTitle":  return cariIsim.Length > VAL_MAX ? cariIsim.Substring(VAL_MAX) : string.Empty;
                case "City":         return o.Sehir ?? string.Empty;
                case "District":     return o.Ilce ?? string.Empty;
                case "Address":      return o.Address ?? string.Empty;
                case "Country":      return o.Country ?? string.Empty;
                // Like the branch header row, this prefers Sube and falls back to SubeKodu.
                case "Branch":       return o.Sube ?? o.SubeKodu ?? string.Empty;
                case "OrderNo":      return $"{o.SiparisNumarasi}-{o.SiparisSira}";
                case "PONo":         return o.PONo ?? string.Empty;
                default:             return string.Empty;
            }
        }
    }
}
