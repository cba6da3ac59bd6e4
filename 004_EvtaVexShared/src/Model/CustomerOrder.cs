namespace EvtaVex.Shared.Model
{
    /// <summary>
    /// One order line (OrderLines), with the customer, product, branch and user names the list
    /// queries join in. The fields after Description are screen and label state and are not
    /// stored.
    /// </summary>
    public class CustomerOrder : TenantAuditableEntity
    {
        public string SiparisNumarasi { get; set; } = string.Empty;
        public int SiparisSira { get; set; }
        public string CariKodu { get; set; } = string.Empty;
        public string CariIsim { get; set; } = string.Empty;
        public string Sehir { get; set; } = string.Empty;
        public string Ilce { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string Address2 { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string StokKodu { get; set; } = string.Empty;
        public string StokAdi { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public string GuidePath { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string HSCode { get; set; } = string.Empty;
        public string Size { get; set; } = string.Empty;
        public double DonusumOrani { get; set; }
        public double Miktar { get; set; }
        public double Miktar2 { get; set; }
        public string Birim { get; set; } = string.Empty;
        public string Birim2 { get; set; } = string.Empty;
        /// <summary>Packages per unit (pkg_per_unit).</summary>
        public int UrunPaketAdedi { get; set; }
        /// <summary>Number of units packed (pkg_qty): the quantity, or Miktar2 for weight/volume units, rounded up.</summary>
        public int UrunPaketMiktar { get; set; }
        /// <summary>UrunPaketAdedi × UrunPaketMiktar, or UrunPaketMiktar when no packages per unit are set.</summary>
        public int ToplamPaketAdedi { get; set; }
        public string SubeKodu { get; set; } = string.Empty;
        public string Sube { get; set; } = string.Empty;
        public string Kullanici { get; set; } = string.Empty;
        public double SevkMiktar { get; set; }
        public double YuklenenMiktar { get; set; }
        /// <summary>1 when the line is produced, else 0.</summary>
        public int IsProduced { get; set; }
        public string PONo { get; set; } = string.Empty;
        public decimal UnitPrice { get; set; }
        public string PriceCurrency { get; set; } = "USD";
        public string Description { get; set; } = string.Empty;

        public int KonfigurasyonKodu { get; set; }
        public int UrunMiktarSirasi { get; set; }
        public int PaketSirasi { get; set; }
        public bool PackageAmountChanged { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>One order of the order list: its lines summed, the lines loaded on demand.</summary>
    public class OrderHeader
    {
        public string OrderNo { get; set; } = string.Empty;
        public string CustomerCode { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public string BranchCode { get; set; } = string.Empty;
        public string Branch { get; set; } = string.Empty;
        public int LineCount { get; set; }
        public double TotalQty { get; set; }
        public string LastCreated { get; set; } = string.Empty;
        public bool IsExpanded { get; set; }
        /// <summary>Null until the lines are loaded.</summary>
        public List<CustomerOrder>? Lines { get; set; }
    }
}
