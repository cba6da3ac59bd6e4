namespace EvtaVex.Shared.Data;

/// <summary>
/// Company record, read from the Companies table of the auth database.
/// </summary>
public class Company
{
    public string CompanyId { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    /// <summary>Logo reference (obj:{id}) or path, resolved by the file service.</summary>
    public string? LogoUrl { get; set; }
}
