/*
 * Renders the signed-in user's account page by building the Blazor render tree by hand.
 * OnInitializedAsync reads the authenticated principal and takes the user id from the "sub" claim.
 * LoadAsync then fills the fields the page shares: the user record, role, entitlement,
 * account-deletion status and data-wipe status. If the auth service has no record, it builds a
 * user from claims and marks the profile as _ssoManaged. BuildRenderTree reads those fields to
 * choose which cards and buttons appear, and each click handler calls a service, sets a busy flag
 * around the await and reassigns the same fields so the next render shows the result. Entitlement
 * is refreshed with Invalidate followed by GetAsync after link, unlink and deletion cancellation.
 */
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Layout;
using EvtaVex.Shared.Services;
using EvtaVex.Shared.Model;
using EvtaVex.Shared.Data.Providers;
using static EvtaVex.Shared.Resources.Localization.Localizer;

namespace EvtaVex.Shared.Pages.HesapYonetimi
{
    /// <summary>
    /// Authorize keeps unauthenticated requests off this route, yet LoadAsync still checks
    /// IsAuthenticated before it builds a user from claims.
    /// </summary>
    [Authorize]
    [Route("/account/profile")]
    public class Hesap : ComponentBase
    {
        /// <summary>
        /// Used for the full reloads after a device owner change or an immediate wipe, both of
        /// which pass forceLoad so the whole app restarts.
        /// </summary>
        [Inject] private NavigationManager Nav { get; set; } = default!;
        /// <summary>
        /// Drives the whole data-wipe card: CanRequest gates the card, SupportsLocalStore feeds
        /// HasLocalStore, and RequestAsync, CancelAsync, GetStatusAsync and RunLocalIfDueAsync
        /// carry out the flow.
        /// </summary>
        [Inject] private IDataWipeService WipeSvc { get; set; } = default!;
        /// <summary>
        /// This page only reads deletion status and cancels a pending deletion; a new deletion is
        /// requested through the external link in DeleteAccountUrl.
        /// </summary>
        [Inject] private IAccountDeletionService DeletionSvc { get; set; } = default!;
        /// <summary>
        /// Store.NoPurchaseLinks swaps every external subscription or purchase link for plain
        /// explanatory text, in the plan card and in the info form.
        /// </summary>
        [Inject] private StoreOptions Store { get; set; } = default!;
        [Inject] private NotificationService Notify { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;
        /// <summary>
        /// CanLink gates the link, unlink and database-transfer buttons; LinkAsync and UnlinkAsync
        /// change which account this device belongs to.
        /// </summary>
        [Inject] private ILicenseLinkService LinkService { get; set; } = default!;
        [Inject] private IPagePermissions PagePermissions { get; set; } = default!;
        /// <summary>
        /// GetAsync can return a cached entitlement, which is why every handler that changes the
        /// link or the deletion state calls Invalidate just before it.
        /// </summary>
        [Inject] private IEntitlement EntitlementSvc { get; set; } = default!;

        // Abonelik + hesap silme akışının butonları web sitesindeki sayfalara gidiyor.
        private const string SubscriptionsUrl = "https://www.alsanex.example/Home/AccountOrders";
        /// <summary>
        /// Shown in the plan card only while the device is not linked and purchase links are
        /// allowed.
        /// </summary>
        private const string BuyUrl = "https://www.alsanex.example/Home/Logistic";
        /// <summary>
        /// The Delete My Account button opens this address in a new tab; nothing in this class
        /// requests account deletion itself.
        /// </summary>
        private const string DeleteAccountUrl = "https://www.alsanex.example/Home/AccountDelete";

        /// <summary>
        /// Starts as Entitlement.None so IsCloudPlan, LocalStoreText and the plan card have a value
        /// to read before GetAsync completes.
        /// </summary>
        private Entitlement ent = Entitlement.None;
        /// <summary>
        /// Filled from the "sub" claim in OnInitializedAsync and passed to every AuthService call;
        /// it stays empty when the claim is missing, and then LoadAsync does not build a user from
        /// claims.
        /// </summary>
        private string userId = string.Empty;


        /// <summary>
        /// While this is null BuildRenderTree shows only the form skeleton, so every other card
        /// appears only after LoadAsync has set it.
        /// </summary>
        private AppUser? user;
        /// <summary>
        /// Kept from OnInitializedAsync so LoadAsync can read the email, name, role and company
        /// claims without asking the provider again.
        /// </summary>
        private ClaimsPrincipal? _principal;
        /// <summary>
        /// Set only when the user was built from claims; it hides the password card, disables the
        /// name and phone inputs and replaces the Save button with a notice.
        /// </summary>
        private bool _ssoManaged;

        /// <summary>
        /// Read once in OnInitializedAsync; later changes to the authentication state are not
        /// picked up by this page.
        /// </summary>
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IAuthService AuthService { get; set; } = default!;

        /// <summary>
        /// Stays None unless DeletionSvc.CanTrack is true, so the deletion card then always shows
        /// the not-pending branch.
        /// </summary>
        private AccountDeletionStatus _deletion = AccountDeletionStatus.None;

        /// <summary>
        /// Loaded only for license admins when wipes can be requested, which is the same condition
        /// that shows the data-wipe card, so it is never read when that card is hidden.
        /// </summary>
        private DataWipeStatus _wipe = DataWipeStatus.None;
        /// <summary>
        /// Typed confirmation for a wipe; RequestWipeAsync only checks that it is not blank and
        /// leaves matching it against the account to the service.
        /// </summary>
        private string wipeConfirmEmail = string.Empty;

        /// <summary>
        /// Exact string comparison: only these two DbMode values count as a cloud plan, so "custom"
        /// or any other value switches the deletion card to the text saying business data is left
        /// untouched.
        /// </summary>
        private bool IsCloudPlan => ent.DbMode == "central-mysql" || ent.DbMode == "private-mysql";
        /// <summary>
        /// Both conditions must hold: with DataProviderMode.UseApi set, or a service without local
        /// store support, the scope radios are hidden and RequestWipeAsync always sends
        /// DataWipeScope.Cloud.
        /// </summary>
        private bool HasLocalStore => WipeSvc.SupportsLocalStore && !DataProviderMode.UseApi;

        /// <summary>
        /// Names the local side in the Everywhere option: with DbMode "custom" and a non-blank
        /// custom connection string it reads as your own database, otherwise as this device.
        /// </summary>
        private string LocalStoreText =>
            ent.DbMode == "custom" && !string.IsNullOrWhiteSpace(DatabaseConfig.CustomConnectionString)
                ? Get("your own database")
                : Get("this device");

        /// <summary>
        /// Holds editable copies of the user's name and phone, filled in LoadAsync, so typing does
        /// not touch user until SaveInfoAsync succeeds on the server.
        /// </summary>
        private EditInfoModel editModel = new();
        /// <summary>
        /// Bound field by field to the password inputs; ChangePasswordAsync replaces the whole
        /// object after a successful change to clear all three boxes.
        /// </summary>
        private ChangePasswordModel pwModel = new();
        /// <summary>
        /// Each flag is raised just before its service call and lowered after it, and the matching
        /// button is disabled and relabelled while it is true.
        /// </summary>
        private bool isSaving, isChangingPw, isDeleting;

        /// <summary>
        /// Shared by RequestWipeAsync and CancelWipeAsync, so the Continue, Cancel and cancel-wipe
        /// buttons are all disabled during either call.
        /// </summary>
        private bool isWiping;
        /// <summary>
        /// Switches the non-pending wipe card between the introduction with the Delete My Data
        /// button and the scope, timing and confirmation form.
        /// </summary>
        private bool showWipeConfirm;
        /// <summary>
        /// False by default, so when a local store exists the request covers cloud and device
        /// unless the user picks Cloud only.
        /// </summary>
        private bool wipeCloudOnly;
        /// <summary>
        /// False by default, so a wipe waits the grace period unless the user explicitly picks
        /// Delete now.
        /// </summary>
        private bool wipeImmediate;
        /// <summary>
        /// Shown inside the wipe confirmation form; cleared at the start of every RequestWipeAsync
        /// call.
        /// </summary>
        private string? wipeError;

        /// <summary>
        /// Shared by LinkAsync and UnlinkAsync and disables the link, unlink and confirm buttons
        /// together.
        /// </summary>
        private bool isLicenseBusy;
        /// <summary>
        /// Two-step unlink: the first button only sets this, and the warning panel with the real
        /// unlink button renders while it is true.
        /// </summary>
        private bool showUnlinkConfirm;
        /// <summary>
        /// Holds the mismatch message or the service failure message and is rendered above the
        /// Change Password button.
        /// </summary>
        private string? pwError;
        /// <summary>
        /// Set from a failed LinkAsync result and shown at the top of the plan card, whether or not
        /// the device is linked.
        /// </summary>
        private string? licenseError;

        /// <summary>
        /// Exact match on two role names; a null user or any other role gives false, which hides
        /// unlinking and the whole data-wipe card and skips the wipe status load.
        /// </summary>
        private bool IsLicenseAdmin =>
            user?.RoleName is "CompanyAdmin" or "SystemAdmin";

        /// <summary>
        /// Runs once when the component first initialises; the first render happens while the
        /// awaits below are pending, and user is still null then, so the skeleton shows.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Sets the breadcrumb trail to Dashboard then Account, both labels localised through
            // Get.
            BreadcrumbService.Set(new[] { new BreadcrumbService.BreadcrumbItem(Get("Dashboard"), "/"), new BreadcrumbService.BreadcrumbItem(Get("Account"), "/account/profile") });
            // The principal is never null here, though it may be anonymous; the Authorize
            // attribute normally keeps anonymous users off this route.
            _principal = (await AuthStateProvider.GetAuthenticationStateAsync()).User;
            // With no "sub" claim userId is empty, so the lookup in LoadAsync finds nothing and
            // the claims fallback is skipped.
            userId = _principal.FindFirst("sub")?.Value
                     ?? string.Empty;

            // All further state comes from LoadAsync, which can also be run again later without
            // repeating the breadcrumb and principal steps.
            await LoadAsync();
        }

        /// <summary>
        /// Loads in a fixed order: the user record, role overrides, edit model copies, entitlement,
        /// deletion status, then wipe status. IsLicenseAdmin depends on user.RoleName, so the wipe
        /// block must come after the role has been set.
        /// </summary>
        private async Task LoadAsync()
        {
            // Null when the auth service has no record for this id, which is the trigger for the
            // claims fallback below.
            user = await AuthService.GetUserByIdAsync(userId);

            // The role from page permissions wins over both the stored role and the role claim
            // whenever it is non-empty.
            var role = await PagePermissions.GetRoleAsync();

            // All three must hold: no stored record, an authenticated identity and a non-empty
            // user id; otherwise user stays null and only the skeleton renders.
            if (user is null
                && (_principal?.Identity?.IsAuthenticated ?? false)
                && !string.IsNullOrEmpty(userId))
            {
                // The whole "name" claim goes into FirstName and LastName is left empty, because
                // the claim is not split into parts.
                var fullName = _principal.FindFirst("name")?.Value ?? string.Empty;

                // Marks the profile as managed outside this app, which turns the page read-only
                // for name, phone and password.
                _ssoManaged = true;
                user = new AppUser
                {
                    UserId = userId,
                    Email = _principal.FindFirst("email")?.Value
                            ?? _principal.Identity?.Name ?? string.Empty,
                    FirstName = fullName,
                    LastName = string.Empty,
                    RoleName = role ?? _principal.FindFirst("role")?.Value ?? string.Empty,
                    CompanyId = _principal.FindFirst("company_id")?.Value,
                };
            }
            else if (user is not null && !string.IsNullOrEmpty(role))
            {
                // A stored record keeps its own role only when page permissions return null or
                // empty.
                user.RoleName = role;
            }

            // Copies the values instead of binding to user directly, so an unsaved or failed edit
            // never changes the displayed user.
            if (user != null)
            {
                editModel.FirstName = user.FirstName;
                editModel.LastName = user.LastName;
                editModel.PhoneNumber = user.PhoneNumber;
            }

            // Reads the entitlement once the user is known; plan, link state, DbMode and limits
            // all come from this value.
            ent = await EntitlementSvc.GetAsync();

            // When tracking is not supported the deletion status stays None from the field
            // initialiser.
            if (DeletionSvc.CanTrack)
                _deletion = await DeletionSvc.GetStatusAsync();

            // Bekleyen silme, süresi dolmuşsa bu cihazdaki tarafa da bu sefer uygulanıyor.
            if (WipeSvc.CanRequest && IsLicenseAdmin)
            {
                // Runs the due local wipe first, so the status read next already reflects anything
                // this call removed.
                await WipeSvc.RunLocalIfDueAsync();
                _wipe = await WipeSvc.GetStatusAsync();
            }

            // Clears any half-typed confirmation, so a reload never leaves an old e-mail in the
            // wipe form.
            wipeConfirmEmail = string.Empty;
        }

        /// <summary>
        /// Wired to the EditForm's OnValidSubmit, so it runs only after the form's validator has
        /// passed. It sends the three edited values with userId and reports success or failure
        /// through a notification only; user itself is not updated here.
        /// </summary>
        private async Task SaveInfoAsync()
        {
            isSaving = true;
            var success = await AuthService.UpdateUserInfoAsync(
                userId, editModel.FirstName, editModel.LastName, editModel.PhoneNumber);
            // Lowered before the notification, so the Save button is enabled again when the toast
            // appears.
            isSaving = false;

            if (success)
                Notify.ShowSuccess(Get("Saved successfully."));
            else
                Notify.ShowError(Get("An error occurred."));
        }

        /// <summary>
        /// Triggered by a plain button, not a form submit. Checks that the two new-password entries
        /// match, then lets the auth service verify the current password and the password rules in
        /// one call.
        /// </summary>
        private async Task ChangePasswordAsync()
        {
            // Clears the previous error first, so a successful retry does not keep showing an old
            // message.
            pwError = null;

            // Ordinal, case-sensitive comparison with no trimming: "Abc1" and "abc1" count as a
            // mismatch, and the service is not called.
            if (pwModel.NewPassword != pwModel.ConfirmNewPassword)
            {
                pwError = Get("Passwords do not match.");
                return;
            }

            isChangingPw = true;
            // A single false covers both a wrong current password and a rejected new password, so
            // the message below names both causes.
            var success = await AuthService.ChangePasswordAsync(
                userId, pwModel.CurrentPassword, pwModel.NewPassword);
            isChangingPw = false;

            if (success)
            {
                // A fresh model clears all three inputs, because their value attributes are
                // re-read from pwModel on the next render.
                pwModel = new ChangePasswordModel();
                Notify.ShowSuccess(Get("Password changed successfully."));
            }
            else
            {
                // The inputs are kept on failure so the user can correct them.
                pwError = Get("The current password is incorrect or the password requirements are not met.");
            }
        }

        /// <summary>
        /// Asks the link service to link this device, then refreshes the entitlement. If ownership
        /// of the device changed it reports the archive outcome and reloads the whole app;
        /// otherwise it shows a plain success toast.
        /// </summary>
        private async Task LinkAsync()
        {
            isLicenseBusy = true;
            licenseError = null;

            // The result carries Success, Error, OwnerChanged, ArchiveError and ArchivedPath,
            // which the branches below read.
            var result = await LinkService.LinkAsync();

            isLicenseBusy = false;
            // On failure the error text is shown at the top of the plan card and the entitlement
            // is left as it was.
            if (!result.Success)
            {
                licenseError = result.Error;
                return;
            }

            // Invalidate must come before GetAsync, otherwise the cached unlinked entitlement
            // could be returned again.
            EntitlementSvc.Invalidate();
            ent = await EntitlementSvc.GetAsync();

            // When neither ArchiveError nor ArchivedPath is set, no toast is shown, but the reload
            // below still happens.
            if (result.OwnerChanged)
            {
                // Eski hesabın şirket verisi bir başkasının hesabına tanınmasın diye silmiyoruz —
                // arşive alıyoruz; geri dönülürse geri açılabiliyor.
                if (!string.IsNullOrEmpty(result.ArchiveError))
                    Notify.ShowError(Get("Your account is linked, but the previous account's local data could not be archived.") + " (" + result.ArchiveError + ")");
                else if (!string.IsNullOrEmpty(result.ArchivedPath))
                    Notify.ShowSuccess(Get("Linked. The previous account's data on this device was moved to the archive folder:") + " " + result.ArchivedPath);

                // Waits 1200 ms so the archive toast is visible before the page reloads.
                await Task.Delay(1200);
                // forceLoad reloads the current address from scratch, so services and cached data
                // restart under the new owner instead of keeping the previous account's state.
                Nav.NavigateTo(Nav.Uri, forceLoad: true);
                return;
            }

            Notify.ShowSuccess(Get("Saved successfully."));
        }

        /// <summary>
        /// Unlinks the device, refreshes the entitlement and closes the confirmation panel.
        /// UnlinkAsync's result is not read, so no error is set or shown here.
        /// </summary>
        private async Task UnlinkAsync()
        {
            isLicenseBusy = true;
            licenseError = null;

            await LinkService.UnlinkAsync();
            EntitlementSvc.Invalidate();
            // After a refresh that reports the device as unlinked, the plan card switches to the
            // Link Account branch on the next render.
            ent = await EntitlementSvc.GetAsync();

            isLicenseBusy = false;
            // Closed only after the refresh, so the confirmation panel stays up with its spinner
            // until the new entitlement is in.
            showUnlinkConfirm = false;
        }

        /// <summary>
        /// Cancels a pending account deletion through the deletion service, resets the local status
        /// and re-reads the entitlement so the plan card matches the restored account.
        /// </summary>
        private async Task CancelDeletionAsync()
        {
            isDeleting = true;
            var result = await DeletionSvc.CancelAsync();
            isDeleting = false;

            // The service error text is appended in parentheses to the localised message.
            if (!result.Success)
            {
                Notify.ShowError(Get("The account could not be deleted.") + " (" + result.Error + ")");
                return;
            }

            // Resets locally instead of asking the service again, which switches the deletion card
            // back to its not-pending branch.
            _deletion = AccountDeletionStatus.None;
            Notify.ShowSuccess(Get("Deletion cancelled. Your account is active again."));
            // Invalidate before GetAsync, for the same caching reason as in LinkAsync.
            EntitlementSvc.Invalidate();
            ent = await EntitlementSvc.GetAsync();
        }

        // Silmeyi kimin başlattığı sunucuda belirleniyor; buradan istenen kapsam gidiyor —
        // herkesin kendi verisi, ama şirket verisi yalnızca şirket sahibinin.
        private async Task RequestWipeAsync()
        {
            // Validates the confirmation, picks the scope from the radios and HasLocalStore, and
            // sends the request. Failure codes become localised messages; on success the form
            // closes and the new status is stored, and an immediate wipe also reloads the app at
            // the root.
            wipeError = null;

            // Only blank input is caught here; a wrong address comes back from the service as
            // "email-mismatch".
            if (string.IsNullOrWhiteSpace(wipeConfirmEmail))
            {
                wipeError = Get("To confirm, type the account e-mail address");
                return;
            }

            isWiping = true;
            // Cloud when the user chose Cloud only or there is no local store; otherwise
            // CloudAndDevice. Example: HasLocalStore false and wipeCloudOnly false gives Cloud,
            // because the radios were never shown.
            var scope = wipeCloudOnly || !HasLocalStore
                ? DataWipeScope.Cloud : DataWipeScope.CloudAndDevice;
            // The typed e-mail is trimmed so stray spaces around it are not sent to the service.
            var result = await WipeSvc.RequestAsync(scope, wipeImmediate, wipeConfirmEmail.Trim());
            isWiping = false;

            if (!result.Success)
            {
                // The three known codes get their own messages; any other code, null included,
                // falls to the generic message with the raw code in parentheses.
                wipeError = result.Error switch
                {
                    "email-mismatch" => Get("The e-mail address you typed does not match the account."),
                    "not-owner" => Get("Only the company owner can delete company data."),
                    "NO_LICENSE" => Get("This device is not linked to a Alsanex account."),
                    _ => Get("The data could not be deleted.") + " (" + result.Error + ")",
                };
                // The form stays open with its inputs kept, so the user can correct the e-mail and
                // retry.
                return;
            }

            showWipeConfirm = false;
            // A null status from the service counts as nothing pending.
            _wipe = result.Status ?? DataWipeStatus.None;
            // Clears the confirmation, so the next request needs the e-mail typed again.
            wipeConfirmEmail = string.Empty;

            // An immediate wipe removes data the current page may still show, so after 1200 ms the
            // app reloads from the root.
            if (wipeImmediate)
            {
                Notify.ShowSuccess(Get("Your data has been deleted."));
                await Task.Delay(1200);
                Nav.NavigateTo("/", forceLoad: true);
            }
            else
            {
                // A scheduled wipe leaves the page in place; the card now shows the pending branch
                // from the new _wipe.
                Notify.ShowSuccess(Get("Your data deletion has been scheduled."));
            }
        }

        /// <summary>
        /// Cancels a pending wipe and resets the local status on success; on failure the error code
        /// is appended to a localised message and the pending card stays.
        /// </summary>
        private async Task CancelWipeAsync()
        {
            isWiping = true;
            var result = await WipeSvc.CancelAsync();
            isWiping = false;

            if (!result.Success)
            {
                Notify.ShowError(Get("The data could not be deleted.") + " (" + result.Error + ")");
                return;
            }

            // Resets locally instead of re-reading status, which switches the card back to its
            // introduction branch.
            _wipe = DataWipeStatus.None;
            Notify.ShowSuccess(Get("Data deletion cancelled."));
        }

        /// <summary>
        /// Turns a wipe target code into readable text for the pending card; the codes join cloud
        /// and local parts with "+". Any unknown code, including null or empty, gets the same text
        /// as "cloud-central".
        /// </summary>
        private string WipeTargetText(string code) => code switch
        {
            "cloud-central" => Get("the Alsanex cloud"),
            "cloud-private" => Get("your private cloud database"),
            "device" => Get("this device"),
            "own-db" => Get("your own database"),
            "cloud-central+device" => Get("the Alsanex cloud and this device"),
            "cloud-private+device" => Get("your private cloud database and this device"),
            "cloud-central+own-db" => Get("the Alsanex cloud and your own database"),
            "cloud-private+own-db" => Get("your private cloud database and your own database"),
            _ => Get("the Alsanex cloud"),
        };

        /// <summary>
        /// Builds the page by hand. Every sequence number is a fixed literal, and each conditional
        /// section uses its own range (100s, 200s, 400s, 500s, 700) so the diff matches elements
        /// correctly when branches appear or disappear. Any new element needs an unused literal
        /// placed in source order, not a computed number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer container is always rendered; everything else depends on whether user has
            // loaded.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid px-0");

            // user stays null while loading, and also stays null when neither the lookup nor the
            // claims fallback produced a user; in both cases only the skeleton renders.
            if (user is null)
            {
                builder.OpenComponent<PageSkeleton>(2);
                builder.AddAttribute(3, "Kind", PageSkeletonKind.Form);
                builder.CloseComponent();
            }
            else
            {
                // Bootstrap row holding all cards; the column classes below put two columns side
                // by side from the lg breakpoint up and stack them on narrower screens.
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "row g-4");

                // Hesap bilgileri
                builder.OpenElement(6, "div");
                // Left half: the account info card, whose form is built by RenderInfoForm.
                builder.AddAttribute(7, "class", "col-12 col-lg-6");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "card shadow-sm");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "card-header fw-semibold");
                builder.AddMarkupContent(12, "<i class=\"bi bi-person-circle me-2\"></i>");
                builder.AddContent(13, Get("Account Info"));
                builder.CloseElement();
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "card-body");
                // The EditForm wraps editModel and provides the EditContext the input components
                // need.
                builder.OpenComponent<EditForm>(16);
                builder.AddAttribute(17, "Model", editModel);
                // Runs only after validation passes; a submit that fails validation never calls
                // SaveInfoAsync.
                builder.AddAttribute(18, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveInfoAsync));
                // The EditContext argument is ignored; the fragment hands its own builder to
                // RenderInfoForm, whose sequence numbers start again at 0 because a separate
                // fragment has its own numbering.
                builder.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(context => form => RenderInfoForm(form)));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Right half: the optional password card followed by the plan card in the same
                // column.
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "col-12 col-lg-6");

                // Şifre değiştirme
                if (!_ssoManaged)
                {
                    // Skipped entirely for _ssoManaged users, since their password is handled
                    // outside this app.
                    builder.OpenElement(100, "div");
                    builder.AddAttribute(101, "class", "card shadow-sm");
                    builder.OpenElement(102, "div");
                    builder.AddAttribute(103, "class", "card-header fw-semibold");
                    builder.AddMarkupContent(104, "<i class=\"bi bi-lock me-2\"></i>");
                    builder.AddContent(105, Get("Change Password"));
                    builder.CloseElement();
                    builder.OpenElement(106, "div");
                    builder.AddAttribute(107, "class", "card-body");

                    builder.OpenElement(108, "div");
                    builder.AddAttribute(109, "class", "mb-3");
                    builder.OpenElement(110, "label");
                    builder.AddAttribute(111, "class", "form-label");
                    builder.AddContent(112, Get("Current Password"));
                    builder.CloseElement();
                    builder.OpenElement(113, "input");
                    builder.AddAttribute(114, "type", "password");
                    builder.AddAttribute(115, "class", "form-control");
                    // value is formatted from pwModel and the change binder writes back on the
                    // change event, so the model updates when the field loses focus, not on each
                    // keystroke.
                    builder.AddAttribute(116, "value", BindConverter.FormatValue(pwModel.CurrentPassword));
                    builder.AddAttribute(117, "onchange", EventCallback.Factory.CreateBinder(this, value => pwModel.CurrentPassword = value ?? string.Empty, pwModel.CurrentPassword));
                    // Tells the diff that onchange updates the value attribute, keeping the DOM
                    // and the model in step the way @bind does.
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(118, "div");
                    builder.AddAttribute(119, "class", "mb-3");
                    builder.OpenElement(120, "label");
                    builder.AddAttribute(121, "class", "form-label");
                    builder.AddContent(122, Get("New Password"));
                    builder.CloseElement();
                    builder.OpenElement(123, "input");
                    builder.AddAttribute(124, "type", "password");
                    builder.AddAttribute(125, "class", "form-control");
                    builder.AddAttribute(126, "value", BindConverter.FormatValue(pwModel.NewPassword));
                    builder.AddAttribute(127, "onchange", EventCallback.Factory.CreateBinder(this, value => pwModel.NewPassword = value ?? string.Empty, pwModel.NewPassword));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(128, "div");
                    builder.AddAttribute(129, "class", "mb-3");
                    builder.OpenElement(130, "label");
                    builder.AddAttribute(131, "class", "form-label");
                    builder.AddContent(132, Get("Confirm New Password"));
                    builder.CloseElement();
                    builder.OpenElement(133, "input");
                    builder.AddAttribute(134, "type", "password");
                    builder.AddAttribute(135, "class", "form-control");
                    builder.AddAttribute(136, "value", BindConverter.FormatValue(pwModel.ConfirmNewPassword));
                    builder.AddAttribute(137, "onchange", EventCallback.Factory.CreateBinder(this, value => pwModel.ConfirmNewPassword = value ?? string.Empty, pwModel.ConfirmNewPassword));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();

                    // The error box appears only while pwError has text; it is cleared at the
                    // start of each change attempt.
                    if (!string.IsNullOrEmpty(pwError))
                    {
                        builder.OpenElement(138, "div");
                        builder.AddAttribute(139, "class", "alert alert-danger py-2");
                        builder.AddContent(140, pwError);
                        builder.CloseElement();
                    }

                    builder.OpenElement(141, "button");
                    builder.AddAttribute(142, "class", "btn btn-warning w-100");
                    // A plain click handler rather than a form submit, so no validator runs and
                    // ChangePasswordAsync does its own check.
                    builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangePasswordAsync));
                    builder.AddAttribute(144, "disabled", isChangingPw);
                    // The label switches to the saving text while the call runs, and the button is
                    // disabled for the same period.
                    builder.AddContent(145, isChangingPw ? Get("Saving...") : Get("Change Password"));
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Mevcut plan
                builder.OpenElement(200, "div");
                // mt-4 separates this card from the password card above it; for _ssoManaged users
                // it is the first card in the column.
                builder.AddAttribute(201, "class", "card shadow-sm mt-4");
                builder.OpenElement(202, "div");
                builder.AddAttribute(203, "class", "card-header fw-semibold");
                builder.AddMarkupContent(204, "<i class=\"bi bi-star me-2\"></i>");
                builder.AddContent(205, Get("Current Plan"));
                builder.CloseElement();
                builder.OpenElement(206, "div");
                builder.AddAttribute(207, "class", "card-body");

                // Link errors show here in both the linked and unlinked branches, since the alert
                // sits before the IsLinked check.
                if (!string.IsNullOrEmpty(licenseError))
                {
                    builder.OpenElement(208, "div");
                    builder.AddAttribute(209, "class", "alert alert-danger py-2 small");
                    builder.AddContent(210, licenseError);
                    builder.CloseElement();
                }

                // Linked devices get the plan details and unlink controls; unlinked ones get the
                // link and buy buttons.
                if (ent.IsLinked)
                {
                    builder.OpenElement(211, "div");
                    builder.AddAttribute(212, "class", "d-flex justify-content-between align-items-center mb-2");
                    builder.OpenElement(213, "span");
                    builder.AddAttribute(214, "class", "fw-bold fs-5");
                    builder.AddContent(215, ent.Plan);
                    builder.CloseElement();
                    builder.OpenElement(216, "span");
                    // Green for an active plan, red otherwise, with the label chosen the same way.
                    builder.AddAttribute(217, "class", "badge " + (ent.IsActive ? "bg-success" : "bg-danger") + " fs-6");
                    builder.AddContent(218, ent.IsActive ? Get("Active") : Get("Expired"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(219, "ul");
                    builder.AddAttribute(220, "class", "list-unstyled small mb-3");
                    builder.OpenElement(221, "li");
                    builder.AddMarkupContent(222, "<i class=\"bi bi-check-circle-fill text-success me-1\"></i>");
                    // The localised template receives the user limit as {0}; with UserLimit 5 the
                    // English text reads "Max 5 users".
                    builder.AddContent(223, string.Format(Get("Max {0} users"), ent.UserLimit));
                    builder.CloseElement();
                    builder.OpenElement(224, "li");
                    builder.OpenElement(225, "i");
                    // A check or a cross icon is chosen from the flag, while the feature label is
                    // rendered either way.
                    builder.AddAttribute(226, "class", "bi " + (ent.IsMultiUser ? "bi-check-circle-fill text-success" : "bi-x-circle-fill text-muted") + " me-1");
                    builder.CloseElement();
                    builder.AddContent(227, Get("Multi-user"));
                    builder.CloseElement();
                    builder.OpenElement(228, "li");
                    builder.OpenElement(229, "i");
                    builder.AddAttribute(230, "class", "bi " + (ent.IsCloud ? "bi-check-circle-fill text-success" : "bi-x-circle-fill text-muted") + " me-1");
                    builder.CloseElement();
                    // The label names the private database when IsPrivateCloud is set; the icon
                    // still follows IsCloud.
                    builder.AddContent(231, Get(ent.IsPrivateCloud ? "Private cloud database" : "Cloud database"));
                    builder.CloseElement();
                    // The expiry line is omitted when there is no expiry date.
                    if (ent.ExpiresAt.HasValue)
                    {
                        builder.OpenElement(232, "li");
                        builder.AddMarkupContent(233, "<i class=\"bi bi-calendar me-1\"></i>");
                        builder.AddContent(234, Get("Expires"));
                        builder.AddContent(235, ": ");
                        builder.AddContent(236, ent.ExpiresAt.Value.ToString("dd.MM.yyyy"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // With purchase links disabled the page shows a note pointing to the external
                    // account instead of a link.
                    if (!Store.NoPurchaseLinks)
                    {
                        builder.OpenElement(237, "a");
                        builder.AddAttribute(238, "href", SubscriptionsUrl);
                        builder.AddAttribute(239, "target", "_blank");
                        builder.AddAttribute(240, "rel", "noopener");
                        builder.AddAttribute(241, "class", "btn btn-outline-primary btn-sm w-100 mb-2");
                        builder.AddMarkupContent(242, "<i class=\"bi bi-box-arrow-up-right me-1\"></i>");
                        builder.AddContent(243, Get("Manage Subscription"));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(244, "p");
                        builder.AddAttribute(245, "class", "text-muted small mb-2");
                        builder.AddMarkupContent(246, "<i class=\"bi bi-info-circle me-1\"></i>");
                        builder.AddContent(247, Get("You can manage your subscription from your Alsanex account."));
                        builder.CloseElement();
                    }

                    // The transfer shortcut appears only for DbMode "custom" on devices that can
                    // link.
                    if (ent.DbMode == "custom" && LinkService.CanLink)
                    {
                        builder.OpenElement(248, "a");
                        builder.AddAttribute(249, "class", "btn btn-outline-secondary btn-sm w-100 mb-2");
                        builder.AddAttribute(250, "href", "/settings/database-transfer");
                        builder.AddMarkupContent(251, "<i class=\"bi bi-database-gear me-1\"></i>");
                        builder.AddContent(252, Get("Connect / transfer to your own database"));
                        builder.CloseElement();
                    }

                    // Without CanLink neither the unlink button nor the admin notice renders.
                    if (LinkService.CanLink)
                    {
                        // Non-admins see a notice instead of the unlink controls.
                        if (IsLicenseAdmin)
                        {
                            // First step shows only the unlink button, which opens the
                            // confirmation instead of unlinking.
                            if (!showUnlinkConfirm)
                            {
                                builder.OpenElement(253, "button");
                                builder.AddAttribute(254, "class", "btn btn-outline-danger btn-sm w-100");
                                // Setting the flag inside an EventCallback re-renders the
                                // component, which replaces this button with the warning panel.
                                builder.AddAttribute(255, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showUnlinkConfirm = true));
                                builder.AddAttribute(256, "disabled", isLicenseBusy);
                                builder.AddContent(257, Get("Unlink this device"));
                                builder.CloseElement();
                            }
                            else
                            {
                                // Warning panel: a backup link, then the real unlink button and a
                                // cancel button, all disabled while a link call is in progress.
                                builder.OpenElement(258, "div");
                                builder.AddAttribute(259, "class", "alert alert-warning small mb-0");
                                builder.OpenElement(260, "p");
                                builder.AddAttribute(261, "class", "mb-2");
                                builder.AddMarkupContent(262, "<i class=\"bi bi-exclamation-triangle me-1\"></i>");
                                builder.AddContent(263, Get("Back up your data before unlinking. Once unlinked this device loses access to the plan and must be linked again to be used."));
                                builder.CloseElement();
                                builder.OpenElement(264, "a");
                                builder.AddAttribute(265, "class", "btn btn-outline-secondary btn-sm w-100 mb-2");
                                builder.AddAttribute(266, "href", "/settings/database-transfer");
                                builder.AddMarkupContent(267, "<i class=\"bi bi-box-arrow-up me-1\"></i>");
                                builder.AddContent(268, Get("Back up / export data"));
                                builder.CloseElement();
                                builder.OpenElement(269, "div");
                                builder.AddAttribute(270, "class", "d-flex gap-2");
                                builder.OpenElement(271, "button");
                                builder.AddAttribute(272, "class", "btn btn-danger btn-sm flex-fill");
                                // UnlinkAsync also closes this panel once it finishes.
                                builder.AddAttribute(273, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UnlinkAsync));
                                builder.AddAttribute(274, "disabled", isLicenseBusy);
                                // Adds a spinner in front of the label while the call is running.
                                if (isLicenseBusy)
                                    builder.AddMarkupContent(275, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
                                builder.AddContent(276, Get("Yes, unlink"));
                                builder.CloseElement();
                                builder.OpenElement(277, "button");
                                builder.AddAttribute(278, "class", "btn btn-secondary btn-sm flex-fill");
                                // Closes the panel without calling the service.
                                builder.AddAttribute(279, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showUnlinkConfirm = false));
                                builder.AddAttribute(280, "disabled", isLicenseBusy);
                                builder.AddContent(281, Get("Cancel"));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                        }
                        else
                        {
                            // Shown to linked devices whose user is not an admin, so they know why
                            // no unlink button appears.
                            builder.OpenElement(282, "p");
                            builder.AddAttribute(283, "class", "text-muted small mb-0 mt-2");
                            builder.AddMarkupContent(284, "<i class=\"bi bi-info-circle me-1\"></i>");
                            builder.AddContent(285, Get("Only administrators can unlink this device."));
                            builder.CloseElement();
                        }
                    }
                }
                else
                {
                    // Not linked: a notice, then a link button and a purchase link depending on
                    // CanLink and NoPurchaseLinks.
                    builder.OpenElement(286, "p");
                    builder.AddAttribute(287, "class", "text-muted small mb-3");
                    builder.AddContent(288, Get("This device is not linked to a Alsanex account."));
                    builder.CloseElement();

                    if (LinkService.CanLink)
                    {
                        builder.OpenElement(289, "button");
                        builder.AddAttribute(290, "class", "btn btn-primary btn-sm w-100 mb-2");
                        // LinkAsync either re-renders into the linked branch or reloads the whole
                        // app when ownership changed.
                        builder.AddAttribute(291, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LinkAsync));
                        builder.AddAttribute(292, "disabled", isLicenseBusy);
                        if (isLicenseBusy)
                            builder.AddMarkupContent(293, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
                        builder.AddContent(294, Get("Link Account"));
                        builder.CloseElement();
                    }

                    // The same NoPurchaseLinks switch as in the linked branch, but here nothing
                    // replaces the link when it is off.
                    if (!Store.NoPurchaseLinks)
                    {
                        builder.OpenElement(295, "a");
                        builder.AddAttribute(296, "class", "btn btn-outline-primary btn-sm w-100");
                        builder.AddAttribute(297, "href", BuyUrl);
                        builder.AddAttribute(298, "target", "_blank");
                        builder.AddAttribute(299, "rel", "noopener");
                        builder.AddMarkupContent(300, "<i class=\"bi bi-box-arrow-up-right me-1\"></i>");
                        builder.AddContent(301, Get("Buy / manage on alsanex.com"));
                        builder.CloseElement();
                    }
                }

                // Closes the plan card body, the card and the right-hand column, in that order.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Hesap silme
                builder.OpenElement(400, "div");
                // The account deletion card spans the full row width below both columns.
                builder.AddAttribute(401, "class", "col-12");
                builder.OpenElement(402, "div");
                builder.AddAttribute(403, "class", "card border-danger shadow-sm");
                builder.OpenElement(404, "div");
                builder.AddAttribute(405, "class", "card-header text-danger fw-semibold");
                builder.AddMarkupContent(406, "<i class=\"bi bi-trash me-2\"></i>");
                builder.AddContent(407, Get("Delete Account"));
                builder.CloseElement();
                builder.OpenElement(408, "div");
                builder.AddAttribute(409, "class", "card-body");

                // Pending deletion shows the countdown and a cancel button; otherwise the page
                // explains what gets deleted and links out.
                if (_deletion.HasPending)
                {
                    // Converted to local time before formatting; with no ScheduledAt the value is
                    // null and the {1} placeholder renders empty.
                    var deletionDate = _deletion.ScheduledAt?.ToLocalTime().ToString("dd.MM.yyyy");

                    builder.OpenElement(410, "div");
                    builder.AddAttribute(411, "class", "alert alert-warning");
                    builder.OpenElement(412, "p");
                    builder.AddAttribute(413, "class", "fw-semibold mb-2");
                    builder.AddMarkupContent(414, "<i class=\"bi bi-hourglass-split me-1\"></i>");
                    builder.AddContent(415, Get("Your account is scheduled for deletion."));
                    builder.CloseElement();
                    builder.OpenElement(416, "p");
                    builder.AddAttribute(417, "class", "mb-2 small");
                    // DaysLeft falls back to 0 when missing. Example: DaysLeft 12 and a scheduled
                    // date of 03.04.2025 give "12 days left. Everything will be deleted on
                    // 03.04.2025."
                    builder.AddContent(418, string.Format(Get("{0} days left. Everything will be deleted on {1}."), _deletion.DaysLeft.GetValueOrDefault(), deletionDate));
                    builder.CloseElement();
                    builder.OpenElement(419, "p");
                    builder.AddAttribute(420, "class", "mb-3 small");
                    builder.AddContent(421, Get("Until then your account is read-only: you can view and export your data, but not change it."));
                    builder.CloseElement();
                    builder.OpenElement(422, "button");
                    builder.AddAttribute(423, "class", "btn btn-warning");
                    // CancelDeletionAsync resets _deletion on success, switching this card to the
                    // other branch.
                    builder.AddAttribute(424, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeletionAsync));
                    builder.AddAttribute(425, "disabled", isDeleting);
                    if (isDeleting)
                        builder.AddMarkupContent(426, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
                    builder.AddContent(427, Get("Cancel deletion, restore my account"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // The not-pending branch starts with a backup warning and an export link
                    // before explaining what deletion removes.
                    builder.OpenElement(428, "div");
                    builder.AddAttribute(429, "class", "alert alert-warning");
                    builder.OpenElement(430, "p");
                    builder.AddAttribute(431, "class", "fw-semibold mb-2");
                    builder.AddMarkupContent(432, "<i class=\"bi bi-exclamation-triangle me-1\"></i>");
                    builder.AddContent(433, Get("Back up your data before deleting."));
                    builder.CloseElement();
                    builder.OpenElement(434, "p");
                    builder.AddAttribute(435, "class", "mb-2 small");
                    builder.AddContent(436, Get("Deletion cannot be undone. Once it runs, your data cannot be recovered — not by you and not by us."));
                    builder.CloseElement();
                    builder.OpenElement(437, "a");
                    builder.AddAttribute(438, "class", "btn btn-outline-secondary btn-sm");
                    builder.AddAttribute(439, "href", "/settings/database-transfer");
                    builder.AddMarkupContent(440, "<i class=\"bi bi-box-arrow-up me-1\"></i>");
                    builder.AddContent(441, Get("Back up / export data"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(442, "p");
                    builder.AddAttribute(443, "class", "text-muted small mb-1");
                    builder.AddContent(444, Get("What gets deleted"));
                    builder.CloseElement();
                    builder.OpenElement(445, "ul");
                    builder.AddAttribute(446, "class", "text-muted small");
                    builder.OpenElement(447, "li");
                    builder.AddContent(448, Get("Your account: e-mail address, name, phone and sign-in details."));
                    builder.CloseElement();
                    // Cloud plans list business data among the deleted items; any other DbMode
                    // says business data stays where it is.
                    if (IsCloudPlan)
                    {
                        builder.OpenElement(449, "li");
                        builder.AddContent(450, Get("Your business data: customers, shipments, despatch notes, stock cards and uploaded files."));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(451, "li");
                        builder.AddContent(452, Get("Your business data stays where it is — it is on your own device or database and is not touched."));
                        builder.CloseElement();
                    }
                    builder.OpenElement(453, "li");
                    builder.AddContent(454, Get("All device activations and licences."));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(455, "p");
                    builder.AddAttribute(456, "class", "text-muted small mb-3");
                    // Cloud plans describe a freeze with a grace period taken from
                    // _deletion.GraceDays; other plans describe immediate deactivation.
                    builder.AddContent(457, IsCloudPlan
                        ? string.Format(Get("Your account is frozen first and deleted {0} days later; you can cancel any time within those days."), _deletion.GraceDays)
                        : Get("Your devices are deactivated and your membership is deleted right away."));
                    builder.CloseElement();

                    builder.OpenElement(458, "a");
                    builder.AddAttribute(459, "class", "btn btn-outline-danger");
                    // Opens the external deletion page in a new tab, with rel noopener so that
                    // page cannot reach back into this window.
                    builder.AddAttribute(460, "href", DeleteAccountUrl);
                    builder.AddAttribute(461, "target", "_blank");
                    builder.AddAttribute(462, "rel", "noopener");
                    builder.AddMarkupContent(463, "<i class=\"bi bi-box-arrow-up-right me-1\"></i>");
                    builder.AddContent(464, Get("Delete My Account"));
                    builder.CloseElement();
                    builder.OpenElement(465, "p");
                    builder.AddAttribute(466, "class", "text-muted small mt-2 mb-0");
                    builder.AddContent(467, Get("Deletion is completed on your Alsanex account page."));
                    builder.CloseElement();
                }

                // Closes the deletion card body, the card and its full-width column.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Veri silme
                if (WipeSvc.CanRequest && IsLicenseAdmin)
                {
                    // Rendered under the same condition LoadAsync uses before loading _wipe, so
                    // the card always reads a status that was fetched for it.
                    builder.OpenElement(500, "div");
                    builder.AddAttribute(501, "class", "col-12");
                    builder.OpenElement(502, "div");
                    builder.AddAttribute(503, "class", "card border-warning shadow-sm");
                    builder.OpenElement(504, "div");
                    builder.AddAttribute(505, "class", "card-header text-warning-emphasis fw-semibold");
                    builder.AddMarkupContent(506, "<i class=\"bi bi-eraser me-2\"></i>");
                    builder.AddContent(507, Get("Delete Data"));
                    builder.CloseElement();
                    builder.OpenElement(508, "div");
                    builder.AddAttribute(509, "class", "card-body");

                    // Three states: pending with a cancel button, the introduction, or the
                    // confirmation form chosen by showWipeConfirm.
                    if (_wipe.HasPending)
                    {
                        // Uses "-" when no date is set, unlike the deletion card, which leaves the
                        // placeholder empty.
                        var wipeDate = _wipe.ScheduledAt?.ToLocalTime().ToString("dd.MM.yyyy") ?? "-";

                        builder.OpenElement(510, "div");
                        builder.AddAttribute(511, "class", "alert alert-warning");
                        builder.OpenElement(512, "p");
                        builder.AddAttribute(513, "class", "fw-semibold mb-2");
                        builder.AddMarkupContent(514, "<i class=\"bi bi-hourglass-split me-1\"></i>");
                        builder.AddContent(515, Get("Your data is scheduled for deletion."));
                        builder.CloseElement();
                        builder.OpenElement(516, "p");
                        builder.AddAttribute(517, "class", "mb-2 small");
                        // The target text comes from WipeTargetText, so an unknown label still
                        // reads as the cloud.
                        builder.AddContent(518, string.Format(Get("Your data will be deleted on {0} from: {1}."), wipeDate, WipeTargetText(_wipe.TargetLabel)));
                        builder.CloseElement();
                        builder.OpenElement(519, "p");
                        builder.AddAttribute(520, "class", "mb-3 small");
                        builder.AddContent(521, Get("Until then everything works normally — you can keep using the app and cancel any time."));
                        builder.CloseElement();
                        builder.OpenElement(522, "button");
                        builder.AddAttribute(523, "class", "btn btn-warning");
                        // CancelWipeAsync switches back to the introduction on success and leaves
                        // this branch in place on failure.
                        builder.AddAttribute(524, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelWipeAsync));
                        builder.AddAttribute(525, "disabled", isWiping);
                        if (isWiping)
                            builder.AddMarkupContent(526, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
                        builder.AddContent(527, Get("Cancel data deletion"));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else if (!showWipeConfirm)
                    {
                        // Lists what a wipe removes; the next paragraph lists what it keeps.
                        builder.OpenElement(528, "p");
                        builder.AddAttribute(529, "class", "text-muted small mb-1");
                        builder.AddContent(530, Get("Deletes your business data and keeps your account: customers, shipments, loading and despatch notes, invoices, orders, stock cards, barcodes, carriers and uploaded files."));
                        builder.CloseElement();
                        builder.OpenElement(531, "p");
                        builder.AddAttribute(532, "class", "text-muted small mb-3");
                        builder.AddContent(533, Get("Your users, roles, settings and purchased AI credits are kept."));
                        builder.CloseElement();
                        builder.OpenElement(534, "div");
                        builder.AddAttribute(535, "class", "alert alert-warning py-2");
                        builder.OpenElement(536, "span");
                        builder.AddAttribute(537, "class", "small");
                        builder.AddContent(538, Get("Back up first: deleted data cannot be recovered."));
                        builder.CloseElement();
                        builder.OpenElement(539, "a");
                        builder.AddAttribute(540, "class", "btn btn-outline-secondary btn-sm ms-2");
                        builder.AddAttribute(541, "href", "/settings/database-transfer");
                        builder.AddMarkupContent(542, "<i class=\"bi bi-box-arrow-up me-1\"></i>");
                        builder.AddContent(543, Get("Back up / export data"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(544, "button");
                        builder.AddAttribute(545, "class", "btn btn-outline-warning");
                        // Only opens the form; nothing is requested until Continue is pressed.
                        builder.AddAttribute(546, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showWipeConfirm = true));
                        builder.AddContent(547, Get("Delete My Data"));
                        builder.CloseElement();
                    }
                    else
                    {
                        // Confirmation form: scope radios when a local store exists, timing
                        // radios, the e-mail box, any error, then Continue and Cancel.
                        builder.OpenElement(548, "div");
                        builder.AddAttribute(549, "class", "alert alert-warning");
                        builder.OpenElement(550, "p");
                        builder.AddAttribute(551, "class", "fw-semibold mb-3");
                        builder.AddContent(552, Get("Where should the data be deleted from?"));
                        builder.CloseElement();

                        // Without a local store these radios are skipped and RequestWipeAsync uses
                        // Cloud regardless of wipeCloudOnly.
                        if (HasLocalStore)
                        {
                            builder.OpenElement(553, "div");
                            builder.AddAttribute(554, "class", "form-check mb-2");
                            builder.OpenElement(555, "input");
                            builder.AddAttribute(556, "class", "form-check-input");
                            builder.AddAttribute(557, "type", "radio");
                            builder.AddAttribute(558, "id", "wipeEverywhere");
                            // Both scope radios are driven by the one wipeCloudOnly flag, so
                            // exactly one of them renders as checked.
                            builder.AddAttribute(559, "checked", !wipeCloudOnly);
                            // A radio fires change only when it becomes selected, so writing a
                            // constant here is enough to track the choice.
                            builder.AddAttribute(560, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => wipeCloudOnly = false));
                            builder.CloseElement();
                            builder.OpenElement(561, "label");
                            builder.AddAttribute(562, "class", "form-check-label");
                            builder.AddAttribute(563, "for", "wipeEverywhere");
                            builder.OpenElement(564, "strong");
                            builder.AddContent(565, Get("Everywhere"));
                            builder.CloseElement();
                            builder.OpenElement(566, "span");
                            builder.AddAttribute(567, "class", "d-block small");
                            // LocalStoreText fills {0}, naming either this device or your own
                            // database.
                            builder.AddContent(568, string.Format(Get("Deletes from the database you are connected to ({0}) and also clears anything left in the cloud."), LocalStoreText));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(569, "div");
                            builder.AddAttribute(570, "class", "form-check mb-3");
                            builder.OpenElement(571, "input");
                            builder.AddAttribute(572, "class", "form-check-input");
                            builder.AddAttribute(573, "type", "radio");
                            builder.AddAttribute(574, "id", "wipeCloud");
                            builder.AddAttribute(575, "checked", wipeCloudOnly);
                            // Selecting Cloud only sets the flag that RequestWipeAsync reads when
                            // choosing the scope.
                            builder.AddAttribute(576, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => wipeCloudOnly = true));
                            builder.CloseElement();
                            builder.OpenElement(577, "label");
                            builder.AddAttribute(578, "class", "form-check-label");
                            builder.AddAttribute(579, "for", "wipeCloud");
                            builder.OpenElement(580, "strong");
                            builder.AddContent(581, Get("Cloud only"));
                            builder.CloseElement();
                            builder.OpenElement(582, "span");
                            builder.AddAttribute(583, "class", "d-block small");
                            builder.AddContent(584, Get("Deletes only the data held in the Alsanex cloud. Data on this device is kept."));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        builder.OpenElement(585, "p");
                        builder.AddAttribute(586, "class", "fw-semibold mb-2");
                        builder.AddContent(587, Get("When?"));
                        builder.CloseElement();

                        builder.OpenElement(588, "div");
                        builder.AddAttribute(589, "class", "form-check mb-2");
                        builder.OpenElement(590, "input");
                        builder.AddAttribute(591, "class", "form-check-input");
                        builder.AddAttribute(592, "type", "radio");
                        builder.AddAttribute(593, "id", "wipeGrace");
                        // The grace option is checked by default because wipeImmediate starts
                        // false.
                        builder.AddAttribute(594, "checked", !wipeImmediate);
                        builder.AddAttribute(595, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => wipeImmediate = false));
                        builder.CloseElement();
                        builder.OpenElement(596, "label");
                        builder.AddAttribute(597, "class", "form-check-label");
                        builder.AddAttribute(598, "for", "wipeGrace");
                        builder.OpenElement(599, "strong");
                        // The grace length shown comes from the loaded wipe status, not from a
                        // value in this class.
                        builder.AddContent(600, string.Format(Get("Delete in {0} days (recommended)"), _wipe.GraceDays));
                        builder.CloseElement();
                        builder.OpenElement(601, "span");
                        builder.AddAttribute(602, "class", "d-block small");
                        builder.AddContent(603, string.Format(Get("Everything keeps working during those {0} days and you can cancel at any time."), _wipe.GraceDays));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(604, "div");
                        builder.AddAttribute(605, "class", "form-check mb-3");
                        builder.OpenElement(606, "input");
                        builder.AddAttribute(607, "class", "form-check-input");
                        builder.AddAttribute(608, "type", "radio");
                        builder.AddAttribute(609, "id", "wipeNow");
                        builder.AddAttribute(610, "checked", wipeImmediate);
                        // Selecting this makes RequestWipeAsync ask for an immediate wipe and
                        // reload the app afterwards.
                        builder.AddAttribute(611, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => wipeImmediate = true));
                        builder.CloseElement();
                        builder.OpenElement(612, "label");
                        builder.AddAttribute(613, "class", "form-check-label");
                        builder.AddAttribute(614, "for", "wipeNow");
                        builder.OpenElement(615, "strong");
                        builder.AddContent(616, Get("Delete now"));
                        builder.CloseElement();
                        builder.OpenElement(617, "span");
                        builder.AddAttribute(618, "class", "d-block small");
                        builder.AddContent(619, Get("There is no waiting period and no way back."));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(620, "div");
                        builder.AddAttribute(621, "class", "mb-3");
                        builder.OpenElement(622, "label");
                        builder.AddAttribute(623, "class", "form-label small");
                        builder.AddContent(624, Get("To confirm, type the account e-mail address"));
                        builder.CloseElement();
                        builder.OpenElement(625, "input");
                        builder.AddAttribute(626, "class", "form-control");
                        builder.AddAttribute(627, "autocomplete", "off");
                        // Same manual binding pattern as the password inputs; autocomplete is off
                        // so the browser does not fill in the address.
                        builder.AddAttribute(628, "value", BindConverter.FormatValue(wipeConfirmEmail));
                        builder.AddAttribute(629, "onchange", EventCallback.Factory.CreateBinder(this, value => wipeConfirmEmail = value ?? string.Empty, wipeConfirmEmail));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();

                        // Any validation or service error from RequestWipeAsync appears just above
                        // the action buttons.
                        if (!string.IsNullOrEmpty(wipeError))
                        {
                            builder.OpenElement(630, "div");
                            builder.AddAttribute(631, "class", "alert alert-danger py-2 small");
                            builder.AddContent(632, wipeError);
                            builder.CloseElement();
                        }

                        builder.OpenElement(633, "div");
                        builder.AddAttribute(634, "class", "d-flex gap-2");
                        builder.OpenElement(635, "button");
                        builder.AddAttribute(636, "class", "btn btn-danger");
                        // Disabled while a request is in progress, so a second click cannot send a
                        // duplicate request.
                        builder.AddAttribute(637, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestWipeAsync));
                        builder.AddAttribute(638, "disabled", isWiping);
                        if (isWiping)
                            builder.AddMarkupContent(639, "<span class=\"spinner-border spinner-border-sm me-2\"></span>");
                        builder.AddContent(640, Get("Continue"));
                        builder.CloseElement();
                        builder.OpenElement(641, "button");
                        builder.AddAttribute(642, "class", "btn btn-secondary");
                        // Hides the form but keeps the typed e-mail and radio choices until a
                        // successful request or a reload clears them.
                        builder.AddAttribute(643, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showWipeConfirm = false));
                        builder.AddAttribute(644, "disabled", isWiping);
                        builder.AddContent(645, Get("Cancel"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Legal links close the page as a last full-width row.
                builder.OpenElement(700, "div");
                builder.AddAttribute(701, "class", "col-12");
                builder.OpenComponent<LegalLinks>(702);
                builder.AddAttribute(703, "CssClass", "text-center py-2");
                builder.CloseComponent();
                builder.CloseElement();

                // Closes the row; the outer container is closed after the if/else so it wraps both
                // the skeleton and the cards.
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Builds the EditForm contents with its own sequence numbers: three editable InputText
        /// fields, two read-only inputs for email and role, then either a notice or the Save button
        /// depending on _ssoManaged.
        /// </summary>
        private void RenderInfoForm(RenderTreeBuilder form)
        {
            // EditInfoModel has no validation attributes, so with this validator every submit is
            // valid and reaches SaveInfoAsync.
            form.OpenComponent<DataAnnotationsValidator>(0);
            form.CloseComponent();

            form.OpenElement(1, "div");
            form.AddAttribute(2, "class", "mb-3");
            form.OpenElement(3, "label");
            form.AddAttribute(4, "class", "form-label");
            form.AddContent(5, Get("First Name"));
            form.CloseElement();
            form.OpenComponent<InputText>(6);
            form.AddAttribute(7, "class", "form-control");
            // Disabled for _ssoManaged profiles, whose data is managed outside this app.
            form.AddAttribute(8, "disabled", _ssoManaged);
            form.AddAttribute(9, "Value", editModel.FirstName);
            // Writes the typed value back into editModel, which SaveInfoAsync later sends.
            form.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editModel.FirstName = value));
            // InputText needs ValueExpression to identify the bound field in the EditContext and
            // throws without it.
            form.AddAttribute(11, "ValueExpression", (Expression<Func<string>>)(() => editModel.FirstName));
            form.CloseComponent();
            form.CloseElement();

            form.OpenElement(12, "div");
            form.AddAttribute(13, "class", "mb-3");
            form.OpenElement(14, "label");
            form.AddAttribute(15, "class", "form-label");
            form.AddContent(16, Get("Last Name"));
            form.CloseElement();
            form.OpenComponent<InputText>(17);
            form.AddAttribute(18, "class", "form-control");
            form.AddAttribute(19, "disabled", _ssoManaged);
            form.AddAttribute(20, "Value", editModel.LastName);
            form.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editModel.LastName = value));
            form.AddAttribute(22, "ValueExpression", (Expression<Func<string>>)(() => editModel.LastName));
            form.CloseComponent();
            form.CloseElement();

            form.OpenElement(23, "div");
            form.AddAttribute(24, "class", "mb-3");
            form.OpenElement(25, "label");
            form.AddAttribute(26, "class", "form-label");
            form.AddContent(27, Get("Email"));
            form.CloseElement();
            form.OpenElement(28, "input");
            form.AddAttribute(29, "class", "form-control");
            // Email is read-only and comes straight from user, not from editModel.
            form.AddAttribute(30, "value", user?.Email);
            form.AddAttribute(31, "disabled", true);
            form.CloseElement();
            form.CloseElement();

            form.OpenElement(32, "div");
            form.AddAttribute(33, "class", "mb-3");
            form.OpenElement(34, "label");
            form.AddAttribute(35, "class", "form-label");
            form.AddContent(36, Get("Phone"));
            form.CloseElement();
            form.OpenComponent<InputText>(37);
            form.AddAttribute(38, "class", "form-control");
            form.AddAttribute(39, "disabled", _ssoManaged);
            form.AddAttribute(40, "Value", editModel.PhoneNumber);
            // Phone uses a nullable string because the model allows no phone number at all.
            form.AddAttribute(41, "ValueChanged", EventCallback.Factory.Create<string?>(this, value => editModel.PhoneNumber = value));
            form.AddAttribute(42, "ValueExpression", (Expression<Func<string?>>)(() => editModel.PhoneNumber));
            form.CloseComponent();
            form.CloseElement();

            form.OpenElement(43, "div");
            form.AddAttribute(44, "class", "mb-3");
            form.OpenElement(45, "label");
            form.AddAttribute(46, "class", "form-label");
            form.AddContent(47, Get("Role"));
            form.CloseElement();
            form.OpenElement(48, "input");
            form.AddAttribute(49, "class", "form-control");
            // Shows the role after LoadAsync has applied the permissions override.
            form.AddAttribute(50, "value", user?.RoleName);
            form.AddAttribute(51, "disabled", true);
            form.CloseElement();
            form.CloseElement();

            // Managed profiles get an explanation and an optional subscription link in place of
            // Save.
            if (_ssoManaged)
            {
                form.OpenElement(52, "div");
                form.AddAttribute(53, "class", "text-muted small mb-3");
                form.AddMarkupContent(54, "<i class=\"bi bi-info-circle me-1\"></i>");
                form.AddContent(55, Get("Your profile information is managed on your alsanex.com account."));
                form.CloseElement();

                // NoPurchaseLinks hides this link too, matching the plan card.
                if (!Store.NoPurchaseLinks)
                {
                    form.OpenElement(56, "a");
                    form.AddAttribute(57, "href", SubscriptionsUrl);
                    form.AddAttribute(58, "target", "_blank");
                    form.AddAttribute(59, "rel", "noopener");
                    form.AddAttribute(60, "class", "btn btn-outline-primary w-100");
                    form.AddMarkupContent(61, "<i class=\"bi bi-box-arrow-up-right me-1\"></i>");
                    form.AddContent(62, Get("Manage Subscription"));
                    form.CloseElement();
                }
            }
            else
            {
                // A submit button, so clicking it goes through the EditForm and its validator
                // before SaveInfoAsync runs.
                form.OpenElement(63, "button");
                form.AddAttribute(64, "type", "submit");
                form.AddAttribute(65, "class", "btn btn-primary w-100");
                form.AddAttribute(66, "disabled", isSaving);
                form.AddContent(67, isSaving ? Get("Saving...") : Get("Save"));
                form.CloseElement();
            }
        }

        /// <summary>
        /// Editable copy of the user's name and phone, filled from user in LoadAsync and sent by
        /// SaveInfoAsync.
        /// </summary>
        private class EditInfoModel
        {
            public string FirstName { get; set; } = string.Empty;
            public string LastName { get; set; } = string.Empty;
            public string? PhoneNumber { get; set; }
        }

        /// <summary>
        /// Holds the three password inputs; the password values live only in this object and are
        /// discarded when it is replaced.
        /// </summary>
        private class ChangePasswordModel
        {
            public string CurrentPassword { get; set; } = string.Empty;
            public string NewPassword { get; set; } = string.Empty;
            public string ConfirmNewPassword { get; set; } = string.Empty;
        }
    }
}
