/*
 * Plain data for shipment orders: a header with totals and its lines, each line linking an order
 * line to the shipment with quantities, package counts, weights and volume. Package slots hold one
 * flag per slot for the scan screen.
 */
namespace EvtaVex.Shared.Model
{
    /// <summary>
    /// Shipment order header (ShipmentOrders, the çeki listesi); customer and branch may hold
    /// several comma-joined codes or names.
    /// </summary>
    public class SevkEmriMaster : TenantAuditableEntity
    {
        /// <summary>
        /// A numeric id beside the SevkEmriNo text number.
        /// </summary>
        public int SevkEmriID { get; set; }
        public string SevkEmriNo { get; set; } = string.Empty;
        public DateTime Tarih { get; set; }
        /// <summary>
        /// Nullable, unlike Tarih, so a header can exist without a shipment date.
        /// </summary>
        public DateTime? SevkTarihi { get; set; }
        public string CariKodu { get; set; } = string.Empty;
        public string CariIsim { get; set; } = string.Empty;
        public string SubeAdi { get; set; } = string.Empty;
        public string Aciklama { get; set; } = string.Empty;
        public double ToplamSevkMiktar { get; set; }
        public double ToplamYuklenenMiktar { get; set; }
        public double ToplamNetAgirlik { get; set; }
        public double ToplamGrossAgirlik { get; set; }
        public double ToplamCBM { get; set; }
        /// <summary>
        /// Starts empty, so lines can be added without a null check.
        /// </summary>
        public List<SevkEmriDetay> SevkEmriDetaylari { get; set; } = new();
    }

    /// <summary>
    /// Shipment order line (ShipmentOrderLines). SevkEmriMiktar2, OkutulanMiktar and PaketListesi
    /// are scan-screen state and are not stored.
    /// </summary>
    public class SevkEmriDetay : TenantAuditableEntity
    {
        public string SevkEmriNo { get; set; } = string.Empty;
        /// <summary>
        /// Together with SevkEmriNo identifies the line; SiparisNumarasi and SiparisSira point back
        /// to the order line.
        /// </summary>
        public int SevkEmriSira { get; set; }
        public string SiparisNumarasi { get; set; } = string.Empty;
        public int SiparisSira { get; set; }
        public string CariKodu { get; set; } = string.Empty;
        public string CariIsim { get; set; } = string.Empty;
        public string SubeKodu { get; set; } = string.Empty;
        public string Sube { get; set; } = string.Empty;
        public string StokKodu { get; set; } = string.Empty;
        public string StokAdi { get; set; } = string.Empty;
        public string Birim { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public string PONo { get; set; } = string.Empty;
        public string HSCode { get; set; } = string.Empty;
        public double SevkEmriMiktar { get; set; }
        public double SevkEmriMiktar2 { get; set; }
        public double YuklenenMiktar { get; set; }
        public int SevkEmriPaketMiktar { get; set; }
        public int UrunPaketAdedi { get; set; }
        public int UrunPaketMiktar { get; set; }
        public int ToplamPaketAdedi { get; set; }
        public int OkutulanMiktar { get; set; }
        public double NetWeight { get; set; }
        public double GrossWeight { get; set; }
        public double CBM { get; set; }
        /// <summary>
        /// Starts empty for each line.
        /// </summary>
        public List<SevkEmriDetayPaketler> PaketListesi { get; set; } = new();
    }

    /// <summary>One package slot of a shipment line on the scan screen.</summary>
    public class SevkEmriDetayPaketler
    {
        public int UrunMiktarSirasi { get; set; }
        public int PaketSirasi { get; set; }
        /// <summary>
        /// Whether this slot has been scanned.
        /// </summary>
        public bool OkutulduMu { get; set; }

        /// <summary>
        /// Lets the type be created with no arguments, as object initializers and parameterless
        /// serializers require.
        /// </summary>
        public SevkEmriDetayPaketler() { }

        /// <summary>
        /// Sets all three fields at once, e.g. one slot per package when building a line's list.
        /// </summary>
        public SevkEmriDetayPaketler(int urunMiktarSirasi, int paketSirasi, bool okutulduMu)
        {
            UrunMiktarSirasi = urunMiktarSirasi;
            PaketSirasi = paketSirasi;
            OkutulduMu = okutulduMu;
        }
    }
}
