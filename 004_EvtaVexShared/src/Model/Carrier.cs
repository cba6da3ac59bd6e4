/*
 * Plain data for a carrier, combining the firm's code, name and tax number with one vehicle plate,
 * one driver's name and identity number, a phone and notes; tenant and audit fields come from
 * TenantAuditableEntity.
 */
namespace EvtaVex.Shared.Model
{
    /// <summary>A carrier master row (Carriers): the firm, its vehicle and driver.</summary>
    public class Carrier : TenantAuditableEntity
    {
        public string CarrierCode { get; set; } = string.Empty;
        public string CarrierName { get; set; } = string.Empty;
        public string TaxNumber { get; set; } = string.Empty;
        public string VehiclePlate { get; set; } = string.Empty;
        public string DriverName { get; set; } = string.Empty;
        public string DriverNationalId { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
    }
}
