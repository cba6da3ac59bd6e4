/*
 * Razor page code that creates the first local admin account. OnInitializedAsync first routes away
 * when setup does not apply: to the web-auth bootstrap in centralized mode, to login once any user
 * exists, or to account linking when no owner is found. Otherwise it fills the shared _model from
 * the owner and entitlement. HandleSetup then submits that model, logs the result in and goes to
 * the root route.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using EvtaVex.Shared.Data.Auth;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Services;
using Microsoft.Extensions.Configuration;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Resources;


namespace EvtaVex.Shared.Pages.Auth
{
    [AllowAnonymous]
    [Layout(typeof(AuthLayout))]
    [Route("/setup-admin")]
    public partial class SetupAdmin
    {
        [Inject] private IConfiguration Configuration { get; set; } = default!;
        [Inject] private IFormFactor FormFactor { get; set; } = default!;
        [Inject] private NavigationManager NavManager { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IEntitlement EntitlementSvc { get; set; } = default!;
        [Inject] private IAuthService AuthService { get; set; } = default!;

        /// <summary>
        /// OnInitializedAsync fills this model and HandleSetup sends it unchanged; the reference is
        /// readonly but its properties are set.
        /// </summary>
        private readonly BootstrapAdminRequest _model = new();
        private bool _isSaving;
        /// <summary>
        /// Starts true and is cleared only on the paths that stay on this page; the redirect
        /// branches return without clearing it.
        /// </summary>
        private bool _loading = true;
        private string? _error;

        protected override async Task OnInitializedAsync()
        {
            // Merkezi modda lokal admin kurulumu yapılmaz; giriş Web Auth üzerinden yapılır.
            if (WebAuthMode.IsCentralized(FormFactor, Configuration))
            {
                // forceLoad makes the browser do a full load instead of client-side routing; the
                // returnUrl value is "/" URL-encoded.
                NavManager.NavigateTo("/web-auth/bootstrap?returnUrl=%2F", forceLoad: true);
                return;
            }

            // Zaten kurulu — herhangi bir kullanıcı varsa bu sayfaya kimse giremez.
            if (await AuthService.HasAnyUserAsync())
            {
                // replace swaps the history entry, so Back does not return to this page.
                NavManager.NavigateTo("/login", forceLoad: false, replace: true);
                return;
            }

            // Sahiplik bilgisi (email/ad/seat) bağlı Alsanex hesabından gelir.
            var owner = await EntitlementSvc.GetOwnerAsync();
            if (owner is null)
            {
                NavManager.NavigateTo("/link-account", forceLoad: false, replace: true);
                return;
            }

            _model.Email    = owner.Email;
            // Missing owner names become empty strings, while Email is copied as given.
            _model.FirstName = owner.FirstName ?? string.Empty;
            _model.LastName  = owner.LastName  ?? string.Empty;
            _model.SeatRole  = owner.SeatRole  ?? string.Empty;

            // Hesap kapsamı (TenantId, DbMode) entitlement üzerinden alınır.
            var entitlement = await EntitlementSvc.GetAsync();
            // TenantId may be blank here; the check below decides whether that is allowed.
            _model.TenantId = entitlement.TenantId;

            // Fail-closed: kapsam alınamadıysa ve DbMode=custom ise TenantId'siz kurulum
            // cihazı paylaşılan veritabanından koparır; bu durumda kurulum durdurulur.
            if (string.IsNullOrWhiteSpace(_model.TenantId)
                && string.Equals(entitlement.DbMode, "custom", StringComparison.OrdinalIgnoreCase))
            {
                // Example: a blank TenantId with DbMode "Custom" stops here because the comparison
                // ignores case; with any other DbMode, setup continues without a TenantId.
                _error = Localizer.Get("Your account scope could not be retrieved from Alsanex. Please make sure this device is online and try again — setting up now would disconnect this device from your shared database.");
                _loading = false;
                return;
            }

            _loading = false;
        }

        private async Task HandleSetup()
        {
            // The finally block resets this on every path, including a failed result.
            _isSaving = true;
            _error    = null;

            try
            {
                var result = await AuthService.BootstrapAdminAsync(_model);

                if (!result.Success)
                {
                    _error = result.Error;
                    return;
                }

                // Login is awaited before navigation, so it completes before the root route opens.
                await AuthStateProvider.LoginAsync(result);
                NavManager.NavigateTo("/", forceLoad: false, replace: true);
            }
            catch (Exception ex)
            {
                // The user sees a generic localized message, and the full exception goes to
                // standard error.
                _error = Localizer.Get("An error occurred during setup. Please try again.");
                Console.Error.WriteLine($"[SetupAdmin] Hata: {ex}");
            }
            finally
            {
                _isSaving = false;
            }
        }
    }
}
