namespace EvtaVex.Shared.Model
{
    /// <summary>
    /// Base of the business rows that belong to a company: the company the row is filed under and
    /// the user who created it (the company_id and created_by_user_id columns of the audit block).
    /// </summary>
    public abstract class TenantAuditableEntity
    {
        public string CompanyId { get; set; } = string.Empty;
        public string CreatedByUserId { get; set; } = string.Empty;
    }
}
