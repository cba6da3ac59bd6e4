/*
 * Plain data holders for draft loadings: line rows, barcode rows and summary rows for a draft
 * list. Each type carries a TmpNo string, and the line and barcode types also share SiparisSira
 * and SiparisNumarasi. The classes have no methods and nothing here links or checks one against
 * another, so callers must keep those keys matching. Every string property starts as an empty
 * string, so a new instance has no null strings until one is assigned.
 */
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Model
{
    public class TmpLoadingLine
    {
        public string TmpNo { get; set; } = string.Empty;
        public int LineNo { get; set; }
        public string TmpCode { get; set; } = string.Empty;
        public string CompanyId { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public int SevkEmriSira { get; set; }
        public string SevkEmriNo { get; set; } = string.Empty;
        public int SiparisSira { get; set; }
        public string SiparisNumarasi { get; set; } = string.Empty;
        public string CariIsim { get; set; } = string.Empty;
        public string StokKodu { get; set; } = string.Empty;
        public string StokAdi { get; set; } = string.Empty;
        /// <summary>
        /// SevkEmriMiktar is a double while the package counts and OkutulanMiktar below are ints,
        /// so comparing them mixes the two types.
        /// </summary>
        public double SevkEmriMiktar { get; set; }
        public int SevkEmriPaketMiktar { get; set; }
        public int UrunPaketAdedi { get; set; }
        public int ToplamPaketAdedi { get; set; }
        public int OkutulanMiktar { get; set; }

        // Audit fields
        public string CreatedByUserId { get; set; } = string.Empty;
        /// <summary>
        /// The audit times are strings, not DateTime values, so their format is whatever the writer
        /// chose.
        /// </summary>
        public string CreatedAt { get; set; } = string.Empty;

        public string UpdatedByUserId { get; set; } = string.Empty;
        public string UpdatedAt { get; set; } = string.Empty;
    }

    public class TmpBarcode
    {
        public string TmpNo { get; set; } = string.Empty;
        public int SiparisSira { get; set; }
        public string SiparisNumarasi { get; set; } = string.Empty;
        public string BarcodeNumber { get; set; } = string.Empty;
        public int UrunMiktarSirasi { get; set; }
        public int PaketSirasi { get; set; }
        /// <summary>
        /// Defaults to false, so a new barcode row counts as not scanned until this is set.
        /// </summary>
        public bool OkutulduMu { get; set; }
    }

    /// <summary>Where a draft cart is kept: the system (business) database or this device only.</summary>
    public enum TmpOrigin { System, Local }

    /// <summary>One draft cart in the scan page's draft list.</summary>
    public class TmpLoadingSummary
    {
        public string TmpNo { get; set; } = string.Empty;
        public string TmpCode { get; set; } = string.Empty;
        /// <summary>As the page wrote it ("yyyy-MM-dd HH:mm"), so it sorts as text.</summary>
        public string CreatedAt { get; set; } = string.Empty;
        public string UpdatedAt { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to System, the first enum member, when not assigned.
        /// </summary>
        public TmpOrigin Origin { get; set; }
        /// <summary>
        /// These counts are stored values; this class does not compute them from line or barcode
        /// rows.
        /// </summary>
        public int ScannedCount { get; set; }
        public int TotalPackageCount { get; set; }
    }
}
