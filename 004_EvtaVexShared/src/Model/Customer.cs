/*
 * Plain data for a customer: its code and name, city and district, contact details, two address
 * lines, country and trade licence number; tenant and audit fields come from
 * TenantAuditableEntity.
 */
namespace EvtaVex.Shared.Model
{
    /// <summary>A customer master row (Customers).</summary>
    public class Customer : TenantAuditableEntity
    {
        public string CariKodu { get; set; } = string.Empty;
        public string CariIsim { get; set; } = string.Empty;
        public string Sehir { get; set; } = string.Empty;
        public string Ilce { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string Address2 { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string TradeLicenceNo { get; set; } = string.Empty;
    }
}
