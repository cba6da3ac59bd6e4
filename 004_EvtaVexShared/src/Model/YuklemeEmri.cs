/*
 * Data classes for a YuklemeEmri: a master header and its detail rows, both deriving from
 * TenantAuditableEntity. The master keeps its details in a list held on the instance. Header
 * totals such as weights and CBM are stored separately, and nothing in these classes sums them
 * from the detail rows. Neither class has methods.
 */
using System;
using System.Collections.Generic;

namespace EvtaVex.Shared.Model
{
    public class YuklemeEmriDetay : TenantAuditableEntity
    {
        public int YuklemeEmriSira { get; set; }
        public string YuklemeEmriNo { get; set; } = string.Empty;
        public int SevkEmriSira { get; set; }
        public string SevkEmriNo { get; set; } = string.Empty;
        public int SiparisSira { get; set; }
        public string SiparisNumarasi { get; set; } = string.Empty;
        public string CariKodu { get; set; } = string.Empty;
        public string CariIsim { get; set; } = string.Empty;
        public string SubeAdi { get; set; } = string.Empty;
        public string StokKodu { get; set; } = string.Empty;
        public string StokAdi { get; set; } = string.Empty;
        /// <summary>
        /// Quantities here are doubles, while package counts below are ints.
        /// </summary>
        public double SevkEmriMiktar { get; set; }
        public double YuklenenMiktar { get; set; }
        public double DespatchedQty { get; set; }
        public int YuklemeEmriPaketMiktar { get; set; }
        public int UrunPaketAdedi { get; set; }
        public int ToplamPaketAdedi { get; set; }
        public string Aciklama { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public double NetWeight { get; set; }
        public double GrossWeight { get; set; }
        public double CBM { get; set; }
    }

    public class YuklemeEmriMaster : TenantAuditableEntity
    {
        public int YuklemeEmriId { get; set; }
        public string YuklemeEmriNo { get; set; } = string.Empty;
        /// <summary>
        /// Tarih is a non-nullable DateTime, so an unset value is DateTime.MinValue, whereas
        /// YuklemeTarihi can be null to show no date was set.
        /// </summary>
        public DateTime Tarih { get; set; }
        public DateTime? YuklemeTarihi { get; set; }
        public string SevkEmriNo { get; set; } = string.Empty;
        public string CariKodu { get; set; } = string.Empty;
        public string CariIsim { get; set; } = string.Empty;
        public string Sube { get; set; } = string.Empty;
        public string SubeAdi { get; set; } = string.Empty;
        public string PONo { get; set; } = string.Empty;
        public string SiparisNolar { get; set; } = string.Empty;

        /// <summary>
        /// These totals are plain stored values that can disagree with the sum of the details'
        /// NetWeight, GrossWeight and CBM.
        /// </summary>
        public double ToplamNetAgirlik { get; set; }
        public double ToplamGrossAgirlik { get; set; }
        public double ToplamCBM { get; set; }

        /// <summary>
        /// This is a public field, not a property. It starts as an empty list, so callers can add
        /// details without a null check unless it is reassigned to null.
        /// </summary>
        public List<YuklemeEmriDetay> YuklemeEmriDetaylari = new List<YuklemeEmriDetay>();
    }
}
