/*
 * Holds one product card row, filed under a company and creator through TenantAuditableEntity. It
 * has no logic, only default values.
 */
namespace EvtaVex.Shared.Model
{
    /// <summary>A product card (StockCards); weights and CBM are per unit.</summary>
    public class StockCard : TenantAuditableEntity
    {
        /// <summary>
        /// Text fields start empty rather than null, so a card that was never filled in reads as ""
        /// everywhere.
        /// </summary>
        public string StokKodu { get; set; } = string.Empty;
        public string StokAdi { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public string GuidePath { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        /// <summary>
        /// UnitPrice is a plain number in PriceCurrency, which is "USD" until it is set.
        /// </summary>
        public decimal UnitPrice { get; set; }
        public string PriceCurrency { get; set; } = "USD";
        /// <summary>
        /// Width, Length and Height are in DimensionUnit ("cm" by default); nothing here converts
        /// them.
        /// </summary>
        public decimal Width { get; set; }
        public decimal Length { get; set; }
        public decimal Height { get; set; }
        public string DimensionUnit { get; set; } = "cm";
        public string HSCode { get; set; } = string.Empty;
        public int UrunPaketAdedi { get; set; }
        public string Birim { get; set; } = string.Empty;
        public string Birim2 { get; set; } = string.Empty;
        public double DonusumOrani { get; set; }
        /// <summary>
        /// NetWeight and GrossWeight are in WeightUnit ("kg" by default).
        /// </summary>
        public decimal NetWeight { get; set; }
        public decimal GrossWeight { get; set; }
        public decimal CBM { get; set; }
        public string WeightUnit { get; set; } = "kg";
        /// <summary>Weight of one unit (unit_weight).</summary>
        public decimal BirimAgirlik { get; set; }
    }
}
