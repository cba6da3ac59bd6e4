/*
 * This page makes a user change a password that an administrator reset before they continue. It
 * binds the current, new and confirm fields, and SaveAsync checks that the new password is
 * non-blank and matches the confirmation. It then gets the signed-in user's id from the auth state
 * provider, redirecting to /login when there is none, and asks the auth service to change the
 * password. A true result replaces the page with the root. A false result is reported as a wrong
 * current password, and exceptions show a generic message. _busy and _error link the handler to
 * the rendered button and alert.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Pages.Auth;

[Layout(typeof(AuthLayout))]
[Route("/account/change-password-required")]
public class ChangePasswordRequired : ComponentBase
{
    [Inject] private NavigationManager NavManager { get; set; } = default!;
    [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;

    /// <summary>
    /// These hold the raw typed values; nothing is trimmed before they are sent.
    /// </summary>
    private string _current = string.Empty;
    private string _new = string.Empty;
    private string _confirm = string.Empty;
    private string? _error;
    private bool _busy;

    /// <summary>
    /// Sequence numbers are fixed per position in this hand-written tree, so changes must keep them
    /// unique.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container d-flex justify-content-center align-items-center");
        builder.AddAttribute(2, "style", "min-height: 90vh;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card shadow-sm w-100 col-12 col-sm-10 col-md-7 col-lg-5");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "card-body p-4");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "text-center mb-4");
        builder.OpenElement(9, "h4");
        builder.AddAttribute(10, "class", "fw-bold");
        builder.AddContent(11, Localizer.Get("Set a new password"));
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n                ");
        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "text-muted small mb-0");
        builder.AddContent(15, Localizer.Get("Your password was reset by an administrator. Choose a password only you know before continuing."));
        builder.CloseElement();
        builder.CloseElement();

        // The alert shows only the latest message, because SaveAsync clears _error at its start.
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "alert alert-danger small");
            builder.AddContent(18, _error);
            builder.CloseElement();
        }

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "mb-3");
        builder.OpenElement(21, "label");
        builder.AddAttribute(22, "class", "form-label");
        builder.AddContent(23, Localizer.Get("Current Password"));
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n                ");
        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "type", "password");
        builder.AddAttribute(27, "class", "form-control");
        builder.AddAttribute(28, "autocomplete", "current-password");
        builder.AddAttribute(29, "value", BindConverter.FormatValue(_current));
        // Binding fires on change, so the field updates when the input commits its value, not on
        // each keystroke.
        builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, value => _current = value, _current));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n                ");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "form-text");
        builder.AddContent(34, Localizer.Get("The temporary password given to you by your administrator."));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n            ");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "mb-3");
        builder.OpenElement(38, "label");
        builder.AddAttribute(39, "class", "form-label");
        builder.AddContent(40, Localizer.Get("New Password"));
        builder.CloseElement();
        builder.AddMarkupContent(41, "\n                ");
        builder.OpenElement(42, "input");
        builder.AddAttribute(43, "type", "password");
        builder.AddAttribute(44, "class", "form-control");
        builder.AddAttribute(45, "autocomplete", "new-password");
        builder.AddAttribute(46, "value", BindConverter.FormatValue(_new));
        builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, value => _new = value, _new));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(48, "\n            ");

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "mb-3");
        builder.OpenElement(51, "label");
        builder.AddAttribute(52, "class", "form-label");
        builder.AddContent(53, Localizer.Get("Confirm New Password"));
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n                ");
        builder.OpenElement(55, "input");
        builder.AddAttribute(56, "type", "password");
        builder.AddAttribute(57, "class", "form-control");
        builder.AddAttribute(58, "autocomplete", "new-password");
        builder.AddAttribute(59, "value", BindConverter.FormatValue(_confirm));
        builder.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, value => _confirm = value, _confirm));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(61, "\n\n            ");

        builder.OpenElement(62, "button");
        builder.AddAttribute(63, "class", "btn btn-primary w-100");
        builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        // The button is disabled while the change request runs, so a second click cannot send it
        // again.
        builder.AddAttribute(65, "disabled", _busy);
        if (_busy)
            builder.AddMarkupContent(66, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
        builder.AddContent(67, Localizer.Get("Set Password"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The steps run in order: validate, resolve the user, then call the service. Only the service
    /// call sets busy.
    /// </summary>
    private async Task SaveAsync()
    {
        _error = null;

        // Blank and mismatched passwords share one message. For example, new "   " with confirm "
        // " is rejected as blank even though the two match.
        if (string.IsNullOrWhiteSpace(_new) || _new != _confirm)
        {
            _error = Localizer.Get("Passwords do not match.");
            return;
        }

        // With no current user id the page cannot name whose password to change, so it replaces
        // the history entry with /login.
        var userId = await AuthStateProvider.GetCurrentUserIdAsync();
                if (string.IsNullOrEmpty(userId))
                {
                    NavManager.NavigateTo("/login", false, replace: true);
                    return;
                }

        _busy = true;
        try
        {
                        // Any false result is shown as an incorrect current password; the service
                        // gives no other reason here.
                        var ok = await AuthService.ChangePasswordAsync(userId, _current, _new);
            if (!ok)
            {
                _error = Localizer.Get("Current password is incorrect.");
                return;
            }
            // Success replaces the history entry, so going back does not return to this form.
            NavManager.NavigateTo("/", false, replace: true);
        }
        catch (Exception ex)
        {
            // Exceptions show a generic message, and the details go to standard error.
            _error = Localizer.Get("An error occurred. Please try again.");
            Console.Error.WriteLine($"[ChangePasswordRequired] Hata: {ex}");
        }
        finally
        {
            _busy = false;
        }
    }
}
