namespace EvtaVex.Shared.Model
{
    /// <summary>A user's display row in the MySQL TenantUsers mirror (name, e-mail, photo).</summary>
    public class TenantUser
    {
        public string UserId { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string PhotoRef { get; set; } = string.Empty;
    }
}
