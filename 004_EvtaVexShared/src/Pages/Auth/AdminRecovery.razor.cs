/*
 * A three-step recovery page lets the device's administrator set a new password after signing in
 * through the external account link. On load it sends the user back to /login when linking is
 * unavailable, and otherwise records the owner email currently known to the entitlement service.
 * VerifyAsync runs the link, re-reads the owner, rejects an account that differs from the recorded
 * one, and checks for a local admin with that email to set _rebuild. SubmitAsync then either
 * resets local users, bootstraps a new admin and signs in, or recovers the existing admin's
 * password and moves to Done. The handlers and the render tree share _step, _busy and _error, and
 * Blazor re-renders at each handler's first await and again when it finishes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Pages.Auth;

/// <summary>
/// The page is reachable without a signed-in user, which recovery requires because the
/// administrator cannot sign in.
/// </summary>
[AllowAnonymous]
[Layout(typeof(AuthLayout))]
[Route("/admin-recovery")]
public class AdminRecovery : ComponentBase
{
    /// <summary>
    /// Intro moves to Verified only through a successful VerifyAsync, and Verified moves to Done
    /// only on the non-rebuild path; the rebuild path navigates away instead.
    /// </summary>
    private enum Step { Intro, Verified, Done }

    private Step _step = Step.Intro;
    /// <summary>
    /// Set before the first await in each handler, so the first re-render disables the buttons and
    /// shows a spinner while the call runs; cleared in finally.
    /// </summary>
    private bool _busy;
    private string? _error;

    /// <summary>
    /// Set only after verification succeeds, and used as the email for both password recovery and
    /// bootstrap.
    /// </summary>
    private string _verifiedEmail = string.Empty;
    private string _password = string.Empty;
    private string _confirm = string.Empty;
    /// <summary>
    /// Copied from the verified owner with null turned into empty, and read only when bootstrapping
    /// a new admin.
    /// </summary>
    private string _ownerFirstName = string.Empty;
    private string _ownerLastName = string.Empty;
    /// <summary>
    /// Captured in OnInitializedAsync before any linking; null or empty turns off the
    /// different-account check in VerifyAsync.
    /// </summary>
    private string? _oldOwnerEmail;
    /// <summary>
    /// True when no local admin matches the verified email; it picks the warning text, the button
    /// label and the submit path.
    /// </summary>
    private bool _rebuild;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
    [Inject] private ILicenseLinkService LinkService { get; set; } = default!;
    [Inject] private IEntitlement EntitlementSvc { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;

    /// <summary>
    /// The render tree is written by hand, so each sequence number is tied to its position; a new
    /// element needs numbers that do not clash with the existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-content-center align-items-center");
        builder.AddAttribute(2, "style", "min-height: 80vh;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card shadow-sm");
        builder.AddAttribute(5, "style", "width: 100%; max-width: 460px;");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card-body p-4");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "text-center mb-4");
        builder.OpenElement(10, "h5");
        builder.AddAttribute(11, "class", "fw-bold");
        builder.AddContent(12, Localizer.Get("Administrator Password Recovery"));
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n                ");
        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "class", "text-muted small mb-0");
        builder.AddContent(16, Localizer.Get("Verify your identity with your Alsanex account."));
        builder.CloseElement();
        builder.CloseElement();

        // The error alert sits above every step, so a message set by either handler appears
        // whatever step is showing.
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "alert alert-danger small");
            builder.AddContent(19, _error);
            builder.CloseElement();
        }

        if (_step == Step.Intro)
        {
            builder.OpenElement(20, "p");
            builder.AddAttribute(21, "class", "text-muted small");
            builder.AddContent(22, Localizer.Get("This device's administrator password belongs to the Alsanex account it is linked to. When you continue, you will be asked to sign in to alsanex.com in your browser. If the sign-in succeeds, you can set a new administrator password."));
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n                ");
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "btn btn-primary w-100");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VerifyAsync));
            // Disabling the button while busy keeps a second click from starting another link
            // attempt during the await.
            builder.AddAttribute(27, "disabled", _busy);
            if (_busy)
                builder.AddMarkupContent(28, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
            builder.AddMarkupContent(29, "<i class=\"bi bi-shield-check me-1\"></i>");
            builder.AddContent(30, Localizer.Get("Verify with alsanex.com"));
            builder.CloseElement();
        }
        else if (_step == Step.Verified)
        {
            if (_rebuild)
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "alert alert-warning small");
                builder.AddMarkupContent(33, "<i class=\"bi bi-arrow-repeat me-1\"></i>\r\n                        ");
                builder.AddContent(34, (MarkupString)string.Format(Localizer.Get("No administrator was found on this device for the account <strong>{0}</strong>. If you continue, the old local sign-in records on this device will be cleared and the device will be set up again with this account. <strong>Your business data will not be deleted.</strong>"), _verifiedEmail));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "alert alert-success small");
                builder.AddMarkupContent(37, "<i class=\"bi bi-check-circle me-1\"></i>\r\n                        ");
                builder.AddContent(38, (MarkupString)string.Format(Localizer.Get("<strong>{0}</strong> verified. Set your new administrator password."), _verifiedEmail));
                builder.CloseElement();
            }

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "mb-3");
            builder.OpenElement(41, "label");
            builder.AddAttribute(42, "class", "form-label fw-semibold");
            builder.AddContent(43, Localizer.Get("New Password"));
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n                    ");
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "type", "password");
            builder.AddAttribute(47, "class", "form-control");
            builder.AddAttribute(48, "placeholder", "••••••••");
            builder.AddAttribute(49, "autocomplete", "new-password");
            // Two-way binding on change: the value attribute comes from _password, onchange writes
            // it back, and SetUpdatesAttributeName keeps the rendered value in step with the
            // field.
            builder.AddAttribute(50, "value", BindConverter.FormatValue(_password));
            builder.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder(this, value => _password = value, _password));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(52, "\r\n                    ");
            builder.OpenElement(53, "small");
            builder.AddAttribute(54, "class", "text-muted");
            // The rules are shown only as a hint; SubmitAsync checks nothing but that the two
            // fields match and leaves the rest to the service.
            builder.AddContent(55, Localizer.Get("At least 8 characters, one uppercase letter, one digit and one special character."));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n                ");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "mb-3");
            builder.OpenElement(59, "label");
            builder.AddAttribute(60, "class", "form-label fw-semibold");
            builder.AddContent(61, Localizer.Get("Confirm Password"));
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n                    ");
            builder.OpenElement(63, "input");
            builder.AddAttribute(64, "type", "password");
            builder.AddAttribute(65, "class", "form-control");
            builder.AddAttribute(66, "placeholder", "••••••••");
            builder.AddAttribute(67, "autocomplete", "new-password");
            builder.AddAttribute(68, "value", BindConverter.FormatValue(_confirm));
            builder.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, value => _confirm = value, _confirm));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "class", "btn btn-primary w-100");
            builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
            builder.AddAttribute(73, "disabled", _busy);
            if (_busy)
                builder.AddMarkupContent(74, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
            // The same button calls SubmitAsync in both cases, and only its label follows
            // _rebuild.
            builder.AddContent(75, _rebuild ? Localizer.Get("Set up device again") : Localizer.Get("Set Password"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "alert alert-success small");
            builder.AddMarkupContent(78, "<i class=\"bi bi-check-circle me-1\"></i>\r\n                    ");
            builder.AddContent(79, Localizer.Get("Your administrator password has been updated. You can sign in with your new password."));
            builder.CloseElement();
            builder.AddMarkupContent(80, "\r\n                ");
            builder.OpenElement(81, "a");
            builder.AddAttribute(82, "href", "/login");
            builder.AddAttribute(83, "class", "btn btn-primary w-100");
            builder.AddContent(84, Localizer.Get("Back to sign-in"));
            builder.CloseElement();
        }

        // Intro and Verified get a plain footer link, while Done already shows its own sign-in
        // button.
        if (_step != Step.Done)
        {
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "text-center small mt-3");
            builder.OpenElement(87, "a");
            builder.AddAttribute(88, "href", "/login");
            builder.AddAttribute(89, "class", "text-decoration-none");
            builder.AddContent(90, Localizer.Get("Back to sign-in"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// When the link service cannot link, the page cannot recover anything, so it replaces the
    /// history entry with /login and does not read the owner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!LinkService.CanLink)
        {
            Nav.NavigateTo("/login", false, replace: true);
            return;
        }

        // The owner may be null, leaving _oldOwnerEmail null so that any verified account is
        // accepted later.
        var owner = await EntitlementSvc.GetOwnerAsync();
        _oldOwnerEmail = owner?.Email;
    }

    private async Task VerifyAsync()
    {
        _busy = true;
        _error = null;
        try
        {
            // Any failure result stops here with the service's message, or a generic one when
            // Error is null, and the step stays Intro.
            var result = await LinkService.LinkAsync();
            if (!result.Success)
            {
                _error = result.Error ?? Localizer.Get("Verification could not be completed.");
                return;
            }

            // The entitlement is invalidated before the owner is read again after linking, instead
            // of reusing the read made at load.
            EntitlementSvc.Invalidate();
            var owner = await EntitlementSvc.GetOwnerAsync();
            // A blank owner email is rejected, because the email keys both the admin lookup and
            // the later recovery call.
            if (owner == null || string.IsNullOrWhiteSpace(owner.Email))
            {
                _error = Localizer.Get("Account information could not be retrieved. Please try again.");
                return;
            }

            if (!string.IsNullOrEmpty(_oldOwnerEmail) &&
                !string.Equals(_oldOwnerEmail, owner.Email, StringComparison.OrdinalIgnoreCase))
            {
                _error = Localizer.Get("This device is linked to a different Alsanex account. Please sign in with the account this device is linked to.");
                return;
            }

            // No admin for this email sets _rebuild, so submit sets the device up again instead of
            // changing a password.
            var hasAdmin = await AuthService.IsAdminEmailAsync(owner.Email);
            _rebuild = !hasAdmin;
            _verifiedEmail = owner.Email;
            _ownerFirstName = owner.FirstName ?? string.Empty;
            _ownerLastName = owner.LastName ?? string.Empty;
            // The step changes only after every field it renders from has been set.
            _step = Step.Verified;
        }
        catch (Exception ex)
        {
            // The user sees a generic message, and the full exception goes to standard error.
            _error = Localizer.Get("An error occurred during verification. Please try again.");
            Console.Error.WriteLine($"[AdminRecovery] Verify hata: {ex}");
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Both paths use the email fixed at verification, never one typed on this page.
    /// </summary>
    private async Task SubmitAsync()
    {
        _error = null;
        // Two empty fields count as matching here and go on to the service.
        if (_password != _confirm)
        {
            _error = Localizer.Get("Passwords do not match.");
            return;
        }

        // Busy is set only after the local check, so a mismatch never shows a spinner.
        _busy = true;
        try
        {
            if (_rebuild)
            {
                var ent = await EntitlementSvc.GetAsync();
                // The rebuild is refused when the tenant is blank and DbMode is "custom" in any
                // casing. For example, "Custom" with an empty TenantId stops here with nothing
                // reset, while any other mode goes ahead with the blank TenantId.
                if (string.IsNullOrWhiteSpace(ent.TenantId) && string.Equals(ent.DbMode, "custom", StringComparison.OrdinalIgnoreCase))
                {
                    _error = Localizer.Get("Your account scope could not be retrieved from Alsanex. Please make sure this device is online and try again — setting up now would disconnect this device from your shared database.");
                    return;
                }

                // Local users are wiped only once the check above can no longer refuse the rebuild.
                await AuthService.ResetLocalUsersAsync();

                // The new admin is built from the verified owner, the typed password and the
                // tenant read just above.
                var result = await AuthService.BootstrapAdminAsync(new BootstrapAdminRequest
                {
                    Email = _verifiedEmail,
                    FirstName = _ownerFirstName,
                    LastName = _ownerLastName,
                    Password = _password,
                    ConfirmPassword = _confirm,
                    TenantId = ent.TenantId
                });

                if (!result.Success)
                {
                    _error = result.Error ?? Localizer.Get("The device could not be set up again.");
                    return;
                }

                // A successful rebuild signs in with the bootstrap result and goes to the root, so
                // Done is never shown on this path.
                await AuthStateProvider.LoginAsync(result);
                Nav.NavigateTo("/", false, replace: true);
                return;
            }

            // Recovery for an existing admin returns success and an optional error; on failure a
            // null error falls back to a generic message.
            var (success, error) = await AuthService.RecoverAdminPasswordAsync(_verifiedEmail, _password);
            if (success)
                _step = Step.Done;
            else
                _error = error ?? Localizer.Get("The password could not be updated.");
        }
        catch (Exception ex)
        {
            // The message does not say which path failed, and the full exception goes to standard
            // error.
            _error = Localizer.Get("An error occurred during the operation. Please try again.");
            Console.Error.WriteLine($"[AdminRecovery] Submit hata: {ex}");
        }
        finally
        {
            // Cleared on every exit, including the early returns inside try.
            _busy = false;
        }
    }
}
