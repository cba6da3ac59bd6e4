/*
 * This static help page for a forgotten password holds no state and has no handlers. It renders
 * two cards. The first tells operators to ask their administrator for a reset through two named
 * menu screens. The second sends administrators to the /admin-recovery page and offers a support
 * mail link for when recovery online is not possible. A back link returns to /login.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Pages.Auth;

/// <summary>
/// The page must open without a session, because its readers cannot sign in.
/// </summary>
[AllowAnonymous]
[Layout(typeof(AuthLayout))]
[Route("/forgot-password")]
public class ForgotPassword : ComponentBase
{
    /// <summary>
    /// Sequence numbers are tied to their positions; the builder resets them when content moves
    /// between lines, and changes must keep them unique.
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
        builder.AddContent(12, Localizer.Get("Forgot your password?"));
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n                ");
        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "class", "text-muted small mb-0");
        builder.AddContent(16, Localizer.Get("Follow the step below according to your account type."));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n\n            \n            ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "border rounded p-3 mb-3");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex align-items-start");
        builder.AddMarkupContent(22, "<i class=\"bi bi-person-badge fs-4 me-3 text-primary\"></i>\n                    ");
        builder.OpenElement(23, "div");
        builder.OpenElement(24, "p");
        builder.AddAttribute(25, "class", "fw-semibold mb-1");
        builder.AddContent(26, Localizer.Get("If you are a user (operator)"));
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n                        ");
        builder.OpenElement(28, "p");
        builder.AddAttribute(29, "class", "text-muted small mb-0");
        // The two menu names are localized on their own and placed into the {0} and {1} slots of
        // the localized sentence. MarkupString lets the strong tags render as HTML instead of
        // text.
        builder.AddContent(30, (MarkupString)string.Format(
            Localizer.Get("Your company administrator can reset your password. Ask your administrator to give you a new password from the <strong>{0} → {1}</strong> screen. After signing in, you can change your password from your profile."),
            Localizer.Get("Account Management"),
            Localizer.Get("User Management")));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n\n            \n            ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "border rounded p-3 mb-3");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "d-flex align-items-start");
        builder.AddMarkupContent(36, "<i class=\"bi bi-shield-lock fs-4 me-3 text-danger\"></i>\n                    ");
        builder.OpenElement(37, "div");
        builder.OpenElement(38, "p");
        builder.AddAttribute(39, "class", "fw-semibold mb-1");
        builder.AddContent(40, Localizer.Get("If you are an administrator (account owner)"));
        builder.CloseElement();
        builder.AddMarkupContent(41, "\n                        ");
        builder.OpenElement(42, "p");
        builder.AddAttribute(43, "class", "text-muted small mb-2");
        builder.AddContent(44, Localizer.Get("Your administrator password is specific to this device and is linked to your alsanex.com account. You can set a new password by verifying your identity with your Alsanex account."));
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n                        ");
        builder.OpenElement(46, "a");
        // This link opens the verify-then-set-password flow of the recovery page, which itself
        // falls back to /login when linking is unavailable.
        builder.AddAttribute(47, "href", "/admin-recovery");
        builder.AddAttribute(48, "class", "btn btn-danger btn-sm mb-2");
        builder.AddMarkupContent(49, "<i class=\"bi bi-shield-lock me-1\"></i>");
        builder.AddContent(50, Localizer.Get("Recover with my Alsanex account"));
        builder.CloseElement();
        builder.AddMarkupContent(51, "\n                        ");
        builder.OpenElement(52, "p");
        builder.AddAttribute(53, "class", "text-muted mb-0");
        builder.AddAttribute(54, "style", "font-size:.8rem;");
        builder.AddContent(55, Localizer.Get("If you have no internet access or need help:"));
        builder.AddMarkupContent(56, "\n                            ");
        // The support link is fixed markup with a preset mail subject, and it is not passed
        // through the localizer.
        builder.AddMarkupContent(57, "<a href=\"mailto:support@alsanex.com?subject=Yönetici%20şifre%20kurtarma%20talebi\">support@alsanex.com</a>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(58, "\n\n            ");

        // This is the page's only other way out, and it goes straight to sign-in.
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "text-center small mt-3");
        builder.OpenElement(61, "a");
        builder.AddAttribute(62, "href", "/login");
        builder.AddAttribute(63, "class", "text-decoration-none");
        builder.AddContent(64, Localizer.Get("Back to sign-in"));
        builder.CloseElement();
        builder.CloseElement();

        // These close the card body, the card and the centering wrapper opened at the top.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
