/*
 * Renders the local sign-in page and drives sign-in through an EditForm bound to a LoginRequest.
 * In centralized web-auth mode, OnInitialized sends the browser straight to the web bootstrap
 * route, so the form is never used; otherwise it reads an expired-session flag from the query
 * string. After the first render, the page leaves for home if the user is already authenticated.
 * If not, it checks whether the linked account owner lacks a local administrator and re-renders to
 * show that notice. A valid submit runs HandleLogin, which calls the auth service, passes the
 * result to the auth state provider and navigates on success.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Pages.Auth
{
    [AllowAnonymous]
    [Route("/login")]

    [Layout(typeof(AuthLayout))]
    public class Login : ComponentBase
    {
        [Inject] private IConfiguration Configuration { get; set; } = default!;
        [Inject] private ILicenseLinkService LinkService { get; set; } = default!;
        [Inject] private IFormFactor FormFactor { get; set; } = default!;

        /// <summary>
        /// One instance for the page's lifetime: the EditForm model and all input bindings read and
        /// write this object, so typed values survive re-renders and failed attempts.
        /// </summary>
        private readonly LoginRequest _model = new();
        private string? _error;
        private bool _isLoading;
        private bool _sessionExpired;
        private bool _firstRender = true;
        // Bu cihaz bir hesaba bağlıysa ve o hesabın bu cihazda yöneticisi yoksa gösterilir.
        private bool _ownerHasNoLocalAdmin;
        /// <summary>
        /// Filled only together with _ownerHasNoLocalAdmin in CheckLinkedOwnerAsync, and shown
        /// inside that notice.
        /// </summary>
        private string _linkedOwnerEmail = string.Empty;
    
        [Inject] private NavigationManager NavManager { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IAuthService AuthService { get; set; } = default!;
        [Inject] private IEntitlement EntitlementSvc { get; set; } = default!;

        /// <summary>
        /// This is the same gate CheckLinkedOwnerAsync uses, so the no-local-admin notice, which
        /// points to the "Set up device again" link, only appears when that link is rendered.
        /// </summary>
        private bool _canReset => LinkService.CanLink;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-center align-items-center");
            builder.AddAttribute(2, "style", "min-height: 80vh;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card shadow-sm");
            builder.AddAttribute(5, "style", "width: 100%; max-width: 420px;");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card-body p-4");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "text-center mb-4");
            builder.OpenElement(10, "h4");
            builder.AddAttribute(11, "class", "fw-bold");
            builder.AddContent(12, Localizer.Get("EvtaVex"));
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n");
            builder.OpenElement(14, "p");
            builder.AddAttribute(15, "class", "text-muted small");
            builder.AddContent(16, Localizer.Get("Sign in to your account"));
            builder.CloseElement();
            builder.CloseElement();

            if (_sessionExpired)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "alert alert-warning small");
                builder.AddMarkupContent(19, "<i class=\"bi bi-exclamation-triangle me-1\"></i>\n");
                builder.AddContent(20, Localizer.Get("Your session has expired. Please sign in again."));
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "alert alert-danger alert-dismissible small");
                builder.AddContent(23, _error);
                builder.AddMarkupContent(24, "\n");
                builder.OpenElement(25, "button");
                builder.AddAttribute(26, "type", "button");
                builder.AddAttribute(27, "class", "btn-close");
                // The receiver is this component, so clearing the error triggers a re-render that
                // removes the alert.
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _error = null));
                builder.CloseElement();
                builder.CloseElement();
            }

            if (_ownerHasNoLocalAdmin)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "alert alert-info small");
                builder.AddMarkupContent(31, "<i class=\"bi bi-info-circle me-1\"></i>\n");
                builder.AddContent(32, string.Format(Localizer.Get("This device is linked to {0}, but no local administrator exists for that account on this device. Use the 'Set up device again' link below to verify the account and set a password."), _linkedOwnerEmail));
                builder.CloseElement();
            }

            // The form body is a RenderFragment<EditContext> passed as EditForm's ChildContent and
            // built with its own builder, so its sequence numbers only need to be unique inside
            // this lambda.
            RenderFragment<EditContext> formContent = context => form =>
            {
                // Applies the model's data-annotation rules; EditForm raises OnValidSubmit only
                // when they pass, so HandleLogin only runs on a model that validated.
                form.OpenComponent<DataAnnotationsValidator>(37);
                form.CloseComponent();
                form.AddMarkupContent(38, "\n");

                form.OpenElement(39, "div");
                form.AddAttribute(40, "class", "mb-3");
                form.OpenElement(41, "label");
                form.AddAttribute(42, "class", "form-label fw-semibold");
                form.AddContent(43, Localizer.Get("Email"));
                form.CloseElement();
                form.AddMarkupContent(44, "\n");
                form.OpenComponent<InputText>(45);
                form.AddComponentParameter(46, "class", "form-control");
                form.AddComponentParameter(47, "type", "email");
                form.AddComponentParameter(48, "placeholder", Localizer.Get("example@company.com"));
                form.AddComponentParameter(49, "autocomplete", "username");
                form.AddComponentParameter(50, "Value", _model.Email);
                form.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Email = value));
                // InputText requires ValueExpression to identify the field for validation messages
                // and state, and throws without it.
                form.AddComponentParameter(52, "ValueExpression", (Expression<Func<string>>)(() => _model.Email));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(53, "\n");

                form.OpenElement(54, "div");
                form.AddAttribute(55, "class", "mb-3");
                form.OpenElement(56, "label");
                form.AddAttribute(57, "class", "form-label fw-semibold");
                form.AddContent(58, Localizer.Get("Password"));
                form.CloseElement();
                form.AddMarkupContent(59, "\n");
                form.OpenComponent<InputText>(60);
                form.AddComponentParameter(61, "class", "form-control");
                form.AddComponentParameter(62, "type", "password");
                form.AddComponentParameter(63, "placeholder", "••••••••");
                form.AddComponentParameter(64, "autocomplete", "current-password");
                form.AddComponentParameter(65, "Value", _model.Password);
                form.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Password = value));
                form.AddComponentParameter(67, "ValueExpression", (Expression<Func<string>>)(() => _model.Password));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(68, "\n");

                form.OpenElement(69, "div");
                form.AddAttribute(70, "class", "mb-3 form-check");
                form.OpenComponent<InputCheckbox>(71);
                form.AddComponentParameter(72, "class", "form-check-input");
                form.AddComponentParameter(73, "id", "rememberMe");
                form.AddComponentParameter(74, "Value", _model.RememberMe);
                form.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _model.RememberMe = value));
                form.AddComponentParameter(76, "ValueExpression", (Expression<Func<bool>>)(() => _model.RememberMe));
                form.CloseComponent();
                form.AddMarkupContent(77, "\n");
                form.OpenElement(78, "label");
                form.AddAttribute(79, "class", "form-check-label small");
                form.AddAttribute(80, "for", "rememberMe");
                form.AddContent(81, Localizer.Get("Remember me"));
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(82, "\n");

                form.OpenElement(83, "button");
                form.AddAttribute(84, "type", "submit");
                form.AddAttribute(85, "class", "btn btn-primary w-100");
                // Disabled while HandleLogin is pending, so the form cannot be submitted twice.
                form.AddAttribute(86, "disabled", _isLoading);
                if (_isLoading)
                    form.AddMarkupContent(87, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
                form.AddContent(88, Localizer.Get("Sign In"));
                form.CloseElement();
            };

            builder.OpenComponent<EditForm>(33);
            builder.AddComponentParameter(34, "Model", _model);
            builder.AddComponentParameter(35, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleLogin));
            builder.AddComponentParameter(36, "ChildContent", formContent);
            builder.CloseComponent();
            builder.AddMarkupContent(89, "\n");

            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "text-end mt-2 small");
            builder.OpenElement(92, "a");
            builder.AddAttribute(93, "href", "/forgot-password");
            builder.AddAttribute(94, "class", "text-decoration-none");
            builder.AddContent(95, Localizer.Get("Forgot my password"));
            builder.CloseElement();
            builder.CloseElement();

            if (_canReset)
            {
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "text-center mt-3 small");
                builder.OpenElement(98, "a");
                builder.AddAttribute(99, "href", "/admin-recovery");
                builder.AddAttribute(100, "class", "text-decoration-none text-muted");
                builder.AddMarkupContent(101, "<i class=\"bi bi-arrow-repeat me-1\"></i>");
                builder.AddContent(102, Localizer.Get("Set up device again"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<LegalLinks>(103);
            builder.AddComponentParameter(104, "CssClass", "text-center mt-4");
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Merkezi build'de giriş web uygulamasının akışıyla yapılır — bu sayfa
            // doğrudan bootstrap adresine yönlendirir.
            if (Services.WebAuthMode.IsCentralized(FormFactor, Configuration))
            {
                // forceLoad: true makes a full browser request that leaves the in-app router; the
                // returnUrl value is the encoded root path "/".
                NavManager.NavigateTo("/web-auth/bootstrap?returnUrl=%2F", forceLoad: true);
                return;
            }

            var queryString = NavManager.ToAbsoluteUri(NavManager.Uri).Query;
            // A plain substring test on the raw query: "?expired=1" sets the flag, while an empty
            // query or one without that text leaves it false.
            _sessionExpired = !string.IsNullOrEmpty(queryString) && queryString.Contains("expired=1");
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs once; later renders skip the auth check and the owner lookup.
            if (firstRender)
            {
                _firstRender = false;

                // Zaten oturum açıksa ana sayfaya yönlen.
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                if (authState.User.Identity?.IsAuthenticated == true)
                {
                    NavManager.NavigateTo("/", forceLoad: false, replace: true);
                    return;
                }

                // Bağlı hesabın bu cihazda yöneticisi var mı kontrol et.
                await CheckLinkedOwnerAsync();

                // Field changes made in OnAfterRenderAsync do not trigger a render by themselves;
                // this call shows the notice set by CheckLinkedOwnerAsync.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Sets the notice only when linking is possible, an owner with a non-blank email exists,
        /// and the auth service says that email is not a local administrator. Every other outcome,
        /// including an exception, leaves both fields unchanged.
        /// </summary>
        private async Task CheckLinkedOwnerAsync()
        {
            if (!LinkService.CanLink) return;

            try
            {
                var owner = await EntitlementSvc.GetOwnerAsync();
                if (owner is null || string.IsNullOrWhiteSpace(owner.Email)) return;

                // Bu hesap bu cihazda zaten yönetici olarak var mı?
                if (await AuthService.IsAdminEmailAsync(owner.Email)) return;

                _linkedOwnerEmail = owner.Email;
                _ownerHasNoLocalAdmin = true;
            }
            catch (Exception ex)
            {
                // Bu yardımcı denetim — sayfanın kendi akışını (giriş denemesi) bozmamalı.
                Console.Error.WriteLine("[Login] Bağlı hesap kontrolü başarısız: " + ex.Message);
            }
        }

        private async Task HandleLogin()
        {
            _isLoading = true;
            _error = null;

            try
            {
                var result = await AuthService.LoginAsync(_model);

                // A result with Success false shows the service's own Error text; thrown
                // exceptions are caught below with a generic message instead.
                if (!result.Success)
                {
                    _error = result.Error;
                    return;
                }

                // The auth state is updated before navigating; a result that requires a password
                // change routes to the change page instead of home.
                await AuthStateProvider.LoginAsync(result);
                NavManager.NavigateTo(
                    result.MustChangePassword ? "/account/change-password-required" : "/",
                    forceLoad: false,
                    replace: true);
            }
            catch (Exception ex)
            {
                // The user sees a generic localized message, while the full exception goes to
                // standard error.
                _error = Localizer.Get("An error occurred while signing in. Please try again.");
                Console.Error.WriteLine($"[Login] Hata: {ex}");
            }
            finally
            {
                // Clears the spinner on every path, including the early return on failure and the
                // navigation branch.
                _isLoading = false;
            }
        }
    }
}
