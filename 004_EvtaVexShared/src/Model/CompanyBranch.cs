namespace EvtaVex.Shared.Model
{
    /// <summary>A branch of a customer company (CompanyBranches).</summary>
    public class CompanyBranch : TenantAuditableEntity
    {
        public string SubeKodu { get; set; } = string.Empty;
        public string SubeAdi { get; set; } = string.Empty;
    }
}
