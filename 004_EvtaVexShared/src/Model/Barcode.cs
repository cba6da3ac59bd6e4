namespace EvtaVex.Shared.Model
{
    /// <summary>
    /// One scanned package label (Barcodes): the package slot UrunMiktarSirasi × PaketSirasi of a
    /// shipment line. IsLoaded and IsScanned are 0 or 1.
    /// </summary>
    public class Barcode
    {
        public string BarcodeNumber { get; set; } = string.Empty;
        public string SevkEmriNo { get; set; } = string.Empty;
        public int SevkEmriSira { get; set; }
        public string SiparisNumarasi { get; set; } = string.Empty;
        public int SiparisSira { get; set; }
        public string StokKodu { get; set; } = string.Empty;
        public double Miktar { get; set; }
        public int UrunPaketAdedi { get; set; }
        public int UrunMiktarSirasi { get; set; }
        public int PaketSirasi { get; set; }
        public int IsLoaded { get; set; }
        public int IsScanned { get; set; }
    }
}
