using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Data;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Layout.Mobile;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Layout
{
    public class MainLayout : LayoutComponentBase, IDisposable
    {
        // Scoped-CSS attribute shared with the layout's stylesheet.
        private const string CssScope = "b-zt6isu5e9o";

        [Inject] private PageActionService PageActions { get; set; } = default!;
        [Inject] private ShellOptions Shell { get; set; } = default!;
        [Inject] private IFormFactor FormFactor { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private NotificationService Notify { get; set; } = default!;
        [Inject] private LanguageService LangService { get; set; } = default!;
        [Inject] private NavStateService NavState { get; set; } = default!;
        [Inject] private IFileService Files { get; set; } = default!;
        [Inject] private PhotoCacheService PhotoCache { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IAuthService AuthService { get; set; } = default!;
        [Inject] private BreadcrumbService BreadcrumbService { get; set; } = default!;

        private string userPhotoSrc = string.Empty;
        private string _appliedLang = string.Empty;
        // Defer setting <html lang> to after the first render — on WASM the
        // document body isn't ready for JS interop during the initial
        // render cycle, and the call just gets swallowed in the catch.
        private bool _langInitialized;
        // Gates MainLayout's own markup until OnInitializedAsync has set
        // LangService.CurrentLanguage to whatever this device/browser wants.
        // Without this gate the first paint happens before the async lang
        // load resolves, and breadcrumbs/page titles end up rendered in the
        // language at the time of that initial render rather than reacting
        // afterwards (Localizer.Get doesn't subscribe to LanguageService.
        // OnLanguageChanged, so a later language change can never reach a
        // string that was already snapshotted by an earlier render).
        private bool _langReady;
        // Mobile bottom-sheet state — which nav group the user has tapped on.
        // Only populated when Shell.Mobile is true; null on desktop to keep
        // the regular sidebar in charge.
        private bool _sheetOpen;
        private NavGroup? _sheetGroup;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Until OnInitializedAsync finishes, only a spinner is rendered, so no localized text
            // is captured before the saved language is known.
            if (!_langReady)
            {
                builder.AddMarkupContent(0, "<div class=\"d-flex justify-content-center align-items-center\" style=\"height:100vh;\" b-zt6isu5e9o><div class=\"spinner-border text-primary\" role=\"status\" b-zt6isu5e9o></div></div>");
            }
            else
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "page " + (Shell.Mobile ? "page-mobile-shell" : ""));
                builder.AddAttribute(3, CssScope);

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "sidebar " + (NavState.IsCollapsed ? "sidebar-collapsed" : ""));
                builder.AddAttribute(6, CssScope);
                builder.OpenComponent<NavMenu>(7);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(9, "main");
                builder.AddAttribute(10, CssScope);

                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "top-row px-4 d-flex align-items-center justify-content-between");
                builder.AddAttribute(13, CssScope);

                builder.OpenElement(14, "nav");
                builder.AddAttribute(15, "aria-label", "breadcrumb");
                builder.AddAttribute(16, "class", "mb-0");
                builder.AddAttribute(17, CssScope);
                builder.OpenElement(18, "ol");
                builder.AddAttribute(19, "class", "breadcrumb mb-0");
                builder.AddAttribute(20, CssScope);
                // Every item except the last is a link when it has a Url and plain text otherwise;
                // the last item is always rendered as the active crumb with no link. An empty list
                // renders an empty <ol>.
                for (int i = 0; i < BreadcrumbService.Items.Count; i++)
                {
                    var item = BreadcrumbService.Items[i];
                    if (i < BreadcrumbService.Items.Count - 1)
                    {
                        if (!string.IsNullOrEmpty(item.Url))
                        {
                            builder.OpenElement(21, "li");
                            builder.AddAttribute(22, "class", "breadcrumb-item");
                            builder.AddAttribute(23, CssScope);
                            builder.OpenElement(24, "a");
                            builder.AddAttribute(25, "href", item.Url);
                            builder.AddAttribute(26, CssScope);
                            builder.AddContent(27, item.Label);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(28, "li");
                            builder.AddAttribute(29, "class", "breadcrumb-item");
                            builder.AddAttribute(30, CssScope);
                            builder.AddContent(31, item.Label);
                            builder.CloseElement();
                        }
                    }
                    else
                    {
                        builder.OpenElement(32, "li");
                        builder.AddAttribute(33, "class", "breadcrumb-item active");
                        builder.AddAttribute(34, CssScope);
                        builder.AddContent(35, item.Label);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<AuthorizeView>(37);
                builder.AddAttribute(38, "Authorized", (RenderFragment<AuthenticationState>)(context => userBar =>
                {
                    userBar.OpenElement(39, "div");
                    userBar.AddAttribute(40, "class", "d-flex align-items-center gap-2");
                    userBar.AddAttribute(41, CssScope);
                    // The <img> is left out entirely while no photo has resolved, so the name and
                    // logout link stand alone.
                    if (!string.IsNullOrEmpty(userPhotoSrc))
                    {
                        userBar.OpenElement(42, "img");
                        userBar.AddAttribute(43, "src", userPhotoSrc);
                        userBar.AddAttribute(44, "alt", context.User.Identity?.Name);
                        userBar.AddAttribute(45, "style", "width:32px; height:32px; border-radius:50%; object-fit:cover; border:2px solid #dee2e6;");
                        userBar.AddAttribute(46, CssScope);
                        userBar.CloseElement();
                    }
                    userBar.OpenElement(47, "span");
                    userBar.AddAttribute(48, "class", "text-muted small");
                    userBar.AddAttribute(49, CssScope);
                    userBar.AddContent(50, context.User.Identity?.Name);
                    userBar.CloseElement();
                    userBar.OpenElement(52, "a");
                    userBar.AddAttribute(53, "class", "btn btn-outline-secondary btn-sm");
                    userBar.AddAttribute(54, "href", "/logout");
                    userBar.AddAttribute(55, CssScope);
                    userBar.AddContent(56, Localizer.Get("Logout"));
                    userBar.CloseElement();
                    userBar.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(58, "article");
                builder.AddAttribute(59, "class", "content px-4");
                builder.AddAttribute(60, CssScope);
                builder.OpenComponent<PageGuard>(61);
                // Every page body is wrapped in PageGuard, so its checks apply to all pages under
                // this layout.
                builder.AddAttribute(62, "ChildContent", (RenderFragment)(content => content.AddContent(63, Body)));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                // Mobile chrome is only built when Shell.Mobile is true; on desktop the sheet
                // state stays at its defaults and is never shown.
                if (Shell.Mobile)
                {
                    builder.OpenComponent<MobileTopBar>(64);
                    // The top bar passes a non-nullable group and the bottom nav a nullable one;
                    // both end up in OpenSheet, so a null group can open the sheet.
                    builder.AddComponentParameter(65, "OnGroupClick", EventCallback.Factory.Create<NavGroup>(this, g => OpenSheet(g)));
                    builder.CloseComponent();

                    builder.OpenComponent<MobileBottomNav>(67);
                    builder.AddComponentParameter(68, "OnGroupClick", EventCallback.Factory.Create<NavGroup?>(this, OpenSheet));
                    builder.AddComponentParameter(69, "OpenGroup", _sheetGroup);
                    builder.AddComponentParameter(70, "IsSheetOpen", _sheetOpen);
                    builder.CloseComponent();

                    builder.OpenComponent<MobileNavSheet>(72);
                    builder.AddComponentParameter(73, "Show", _sheetOpen);
                    builder.AddComponentParameter(74, "Group", _sheetGroup);
                    builder.AddComponentParameter(75, "OnClose", EventCallback.Factory.Create(this, CloseSheet));
                    builder.CloseComponent();
                }
            }

            // The error banner sits outside the _langReady branch, so it exists from the very
            // first render, even while the spinner is showing.
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "id", "blazor-error-ui");
            builder.AddAttribute(78, "data-nosnippet");
            builder.AddAttribute(79, CssScope);
            builder.AddContent(80, Localizer.Get("An unhandled error has occurred."));
            builder.AddMarkupContent(81, " ");
            builder.OpenElement(82, "a");
            builder.AddAttribute(83, "href", ".");
            builder.AddAttribute(84, "class", "reload");
            builder.AddAttribute(85, CssScope);
            builder.AddContent(86, Localizer.Get("Reload"));
            builder.CloseElement();
            builder.AddMarkupContent(87, " ");
            builder.AddMarkupContent(88, "<span class=\"dismiss\" b-zt6isu5e9o>🗙</span>");
            builder.CloseElement();

            builder.OpenComponent<Notification>(90);
            builder.CloseComponent();
        }

        /// <summary>
        /// Tapping the group that is already open toggles the sheet closed; any other tap,
        /// including one with a null group, replaces what is open.
        /// </summary>
        private void OpenSheet(NavGroup? group)
        {
            // When the user taps the bottom-nav group button that's already
            // open, collapse it; otherwise replace whatever's open.
            if (_sheetOpen && _sheetGroup == group) { CloseSheet(); return; }
            _sheetGroup = group;
            _sheetOpen  = true;
        }
        /// <summary>
        /// Clearing the group as well keeps the bottom nav from showing a stale highlighted group
        /// after the sheet closes.
        /// </summary>
        private void CloseSheet()
        {
            _sheetOpen  = false;
            _sheetGroup = null;
        }

        protected override async Task OnInitializedAsync()
        {
            // The finally always lifts the spinner gate, even when InitializeAsync throws or
            // returns early, so the layout never stays stuck on the loading markup.
            try { await InitializeAsync(); }
            finally { _langReady = true; }
        }

        private async Task InitializeAsync()
        {
            // Handlers are attached before the first await, so a change raised while auth or
            // settings are loading still triggers a re-render; Dispose detaches each of these and
            // must be kept in step with this list.
            LangService.OnLanguageChanged += StateHasChanged;
            BreadcrumbService.OnChange    += StateHasChanged;
            PhotoCache.OnChange           += OnPhotoChanged;
            NavState.OnChange             += StateHasChanged;
            AuthStateProvider.SessionExpired += OnSessionExpired;

            // Dismiss any open sheet/top-bar when navigation completes so a
            // user who tapped a link in the sheet doesn't come back to a
            // still-open drawer. Mobile-only — desktop doesn't show the sheet.
            if (Shell.Mobile) Nav.LocationChanged += OnLocationChanged;

            // Auth state is read before anything else; every later step depends on its claims.
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            if (authState.User.Identity?.IsAuthenticated != true)
            {
                // Web renders without auth — browser uses its own redirect logic
                if (FormFactor.GetFormFactor() != "Web") Nav.NavigateTo("/login", false, replace: true);
                return;
            }

            // Redirect adjunct users who still have a temp password to the forced-change page.
            try
            {
                // An empty or missing "sub" claim skips the temp-password check, and the Uri test
                // prevents a redirect loop while the user is already on the change page.
                var uid = authState.User.FindFirst("sub")?.Value;
                if (!string.IsNullOrEmpty(uid) &&
                    !Nav.Uri.Contains("/account/change-password-required", StringComparison.OrdinalIgnoreCase))
                {
                    // Web: tenant.Users (adjunct). Mobile: public.tenant_users (partner).
                    var u = await AuthService.GetUserByIdAsync(uid);
                    // A null user or a lookup that throws is treated as no forced change, so a
                    // failure here never blocks the page.
                    if (u != null && u.MustChangePassword)
                    {
                        Nav.NavigateTo("/account/change-password-required", false, replace: true);
                        return;
                    }
                }
            }
            catch (Exception) { /* non-critical */ }

            // Apply user's saved language preference. Read directly from the DB
            // (using the tenant from the JWT) to avoid the AsyncLocal context
            // loss that happens after await in Blazor Server circuits.
            try
            {
                // Without a company_id claim no saved language is read, and the language stays
                // unset until browser detection in OnAfterRenderAsync.
                var companyId = authState.User.FindFirst("company_id")?.Value ?? string.Empty;
                if (!string.IsNullOrEmpty(companyId))
                {
                    var s = await DataLite.GetAppSettingsAsync(companyId);
                    var savedLang = s.Language ?? string.Empty;
                    if (!string.IsNullOrEmpty(savedLang))
                    {
                        LangService.SetLanguage(savedLang, false);
                        // Setting this flag makes OnAfterRenderAsync skip browser detection, so a
                        // saved preference always wins over the browser language.
                        _langInitialized = true; // skip browser detection on first render
                    }
                }
            }
            catch (Exception) { /* non-critical */ }

            // The photo loads before _langReady is set, so the first real paint can already show
            // it.
            await LoadUserPhotoAsync();
        }

        private void OnSessionExpired()
        {
            Notify.ShowWarning(Localizer.Get("Your session has expired. Please log in again."));
            Nav.NavigateTo("/login?expired=1", false);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Re-sync <html lang> with CurrentLanguage on every render — not
            // just the first — so a stale value left in the page gets corrected.
            if (_appliedLang != LangService.CurrentLanguage)
            {
                _appliedLang = LangService.CurrentLanguage;
                // JS failures are swallowed; _appliedLang is already updated, so a failed call is
                // not retried until the language changes again.
                try { await JS.InvokeVoidAsync("setHtmlLang", _appliedLang); } catch { }
            }

            // Browser detection runs once, on the first render after initialization completes,
            // and only when no saved preference was applied.
            if (!_langReady || _langInitialized) return;
            _langInitialized = true;

            try
            {
                var browserLang = await JS.InvokeAsync<string>("getBrowserLanguage");
                LangService.SetLanguage(browserLang, false);
            }
            catch
            {
                // If the JS call fails, the language falls back to the system detection from
                // LangService.
                LangService.SetLanguage(LangService.DetectFromSystem(), false);
            }
            // A re-render is needed here because SetLanguage is called with false; the new
            // language then reaches the markup, and <html lang> is synced on the following
            // OnAfterRenderAsync.
            StateHasChanged();
        }

        private async Task LoadUserPhotoAsync()
        {
            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                var userId = authState.User.FindFirst("sub")?.Value ?? string.Empty;
                if (string.IsNullOrEmpty(userId)) return;
                string? photoRef;
                // On MySQL the photo reference comes from the tenant user row; otherwise it comes
                // from the user returned by AuthService, and a missing user gives an empty
                // reference.
                if (DataLite.IsMySQL)
                {
                    // MySQL deployment (web + mobile both): photo lives on
                    // the partner row (tenant_users.PhotoUrl).
                    photoRef = await DataLite.GetTenantUserPhotoAsync(userId);
                }
                else
                {
                    photoRef = (await AuthService.GetUserByIdAsync(userId))?.PhotoUrl ?? string.Empty;
                }
                // With an empty reference userPhotoSrc keeps its previous value and the cache is
                // not touched.
                if (!string.IsNullOrEmpty(photoRef))
                {
                    var displayed = await Files.ResolveSrcAsync(photoRef);
                    userPhotoSrc = displayed;
                    // The cache stores the raw reference, not the resolved src, so OnPhotoChanged
                    // can resolve it again.
                    PhotoCache.CurrentUserPhotoUrl = photoRef;
                }
            }
            catch { /* non-critical */ }
        }

        /// <summary>
        /// async void because it is an event handler; an exception from ResolveSrcAsync is
        /// caught here because the caller cannot observe it.
        /// </summary>
        private async void OnPhotoChanged()
        {
            try
            {
                if (!string.IsNullOrEmpty(PhotoCache.CurrentUserPhotoUrl))
                {
                    var resolved = await Files.ResolveSrcAsync(PhotoCache.CurrentUserPhotoUrl);
                    // An empty resolve result keeps the old photo rather than blanking the image.
                    if (!string.IsNullOrEmpty(resolved)) userPhotoSrc = resolved;
                }
                // InvokeAsync marshals the re-render onto the renderer's context, since the event can
                // fire from elsewhere.
                await InvokeAsync(StateHasChanged);
            }
            catch { /* non-critical */ }
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            CloseSheet();
            // Clear per-page action buttons — the new page will register
            // its own set via PageActionsBar in its markup.
            PageActions.Clear();
            // The location event can arrive off the renderer's context, so the re-render is
            // dispatched through InvokeAsync.
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Unsubscribing is harmless on desktop, where this handler was never attached.
            Nav.LocationChanged          -= OnLocationChanged;
            LangService.OnLanguageChanged -= StateHasChanged;
            BreadcrumbService.OnChange    -= StateHasChanged;
            PhotoCache.OnChange           -= OnPhotoChanged;
            NavState.OnChange             -= StateHasChanged;
            AuthStateProvider.SessionExpired -= OnSessionExpired;
        }
    }
}
