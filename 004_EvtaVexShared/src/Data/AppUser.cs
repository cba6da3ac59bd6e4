namespace EvtaVex.Shared.Data;

/// <summary>
/// Local user record, read from the AppUsers table of the auth database.
/// </summary>
public class AppUser
{
    public string UserId { get; set; } = string.Empty;
    public string? CompanyId { get; set; }
    public string Email { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    /// <summary>First and last name joined with a space; blank when both are empty.</summary>
    public string FullName => $"{FirstName} {LastName}".Trim();
    public string? PhoneNumber { get; set; }
    /// <summary>CompanyAdmin, SystemAdmin, CompanyUser or Viewer.</summary>
    public string RoleName { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    /// <summary>Photo reference (obj:{id}) or path, resolved by the file service.</summary>
    public string? PhotoUrl { get; set; }
    /// <summary>Set by an administrator's reset; the user must choose a new password first.</summary>
    public bool MustChangePassword { get; set; }
}
