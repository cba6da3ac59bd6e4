using System.ComponentModel.DataAnnotations;

namespace EvtaVex.Shared.Data.Auth;

/// <summary>Sign-in form of the login page.</summary>
public class LoginRequest
{
    [Required, EmailAddress]
    public string Email { get; set; } = string.Empty;

    [Required]
    public string Password { get; set; } = string.Empty;

    /// <summary>Keeps the refresh token for 30 days instead of one.</summary>
    public bool RememberMe { get; set; }
}

/// <summary>Outcome of a sign-in, a token refresh or the first administrator's setup.</summary>
public class LoginResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    /// <summary>The user signed in with a password an administrator reset and must change it.</summary>
    public bool MustChangePassword { get; set; }
}

public class RefreshTokenRequest
{
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
}

/// <summary>
/// The device's first administrator. Email, names and SeatRole come from the linked Alsanex
/// account; CompanyName may stay empty (AdminRecovery sends none).
/// </summary>
public class BootstrapAdminRequest
{
    public string Email { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string SeatRole { get; set; } = string.Empty;
    /// <summary>The licence's tenant; when set it becomes the company id.</summary>
    public string? TenantId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string ConfirmPassword { get; set; } = string.Empty;
}

/// <summary>A user an administrator adds to the company.</summary>
public class AddCompanyUserRequest
{
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    /// <summary>The role select shows CompanyUser first, so that is the default.</summary>
    public string RoleName { get; set; } = "CompanyUser";
    public string CompanyId { get; set; } = string.Empty;
}

/// <summary>One "Module:Permission" grant of a user (UserPermissions row).</summary>
public class UserPermission
{
    public string UserId { get; set; } = string.Empty;
    public string Module { get; set; } = string.Empty;
    public string Permission { get; set; } = string.Empty;
}
