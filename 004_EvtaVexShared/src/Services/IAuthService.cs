/*
 * Declares the local auth contract: sign-in, users, passwords, page permissions and company
 * records. Operations done on another user's behalf also take an actorUserId. Calls that can be
 * refused for a stated reason return a (Success, Error) tuple; others return a bool or nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Data.Auth;

namespace EvtaVex.Shared.Services;

/// <summary>Yerel oturum açma, kullanıcılar, şifreler ve izinler (auth SQLite veritabanı).</summary>
public interface IAuthService
{
    Task<LoginResult> LoginAsync(LoginRequest request);
    Task<LoginResult> RefreshTokenAsync(RefreshTokenRequest request);
    Task LogoutAsync(string userId);

    Task<AppUser?> GetUserByIdAsync(string userId);
    Task<List<AppUser>> GetCompanyUsersAsync(string companyId);
    Task<bool> HasAnyUserAsync();
    Task<bool> IsAdminEmailAsync(string email);
    /// <summary>
    /// Like LoginAsync, it returns a LoginResult, so the first admin can be signed in by the same
    /// result.
    /// </summary>
    Task<LoginResult> BootstrapAdminAsync(BootstrapAdminRequest request);
    Task ResetLocalUsersAsync();
    Task<(bool Success, string? Error)> AddCompanyUserAsync(AddCompanyUserRequest request, string actorUserId);
    Task SetUserActiveAsync(string userId, bool active, string actorUserId);
    Task<bool> UpdateUserInfoAsync(string userId, string firstName, string lastName, string? phoneNumber);
    Task UpdateUserPhotoAsync(string userId, string photoRef);

    /// <summary>
    /// Takes only an email and a new password, with no current password, unlike
    /// ChangePasswordAsync.
    /// </summary>
    Task<(bool Success, string? Error)> RecoverAdminPasswordAsync(string email, string newPassword);
    Task<bool> ChangePasswordAsync(string userId, string currentPassword, string newPassword);
    Task<(bool Success, string? Error)> AdminResetPasswordAsync(string userId, string newPassword, string actorUserId);

    Task<List<UserPermission>> GetUserPermissionsAsync(string userId);
    Task SetUserPermissionsAsync(string userId, List<UserPermission> permissions);

    Task<Company?> GetCompanyAsync(string companyId);
    Task UpdateCompanyLogoAsync(string companyId, string logoRef);
}
