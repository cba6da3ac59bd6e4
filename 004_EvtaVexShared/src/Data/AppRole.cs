/*
 * Plain role record: numeric id, name, optional description and a system flag.
 */
namespace EvtaVex.Shared.Data;

public class AppRole
{
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public string? RoleDescription { get; set; }
    public bool IsSystem { get; set; }
}
