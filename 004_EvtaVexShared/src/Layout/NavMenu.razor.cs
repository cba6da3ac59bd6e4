/*
 * Renders the left navigation drawer by building its render tree by hand. The drawer holds a top
 * bar with the company logo and a collapse button, a Dashboard link, a Reports link, five
 * collapsible groups and, when one is pending, a small right-click menu. Each link and group is
 * drawn only when NavRoutes says it is visible for the role context `ctx`, which initialization
 * loads after it subscribes to the language, nav-state and photo-cache events and resolves the
 * logo. After the first render the component registers with a page-level JS helper, which calls
 * OnNavLinkContextMenu on right-click. The chosen route then opens through IWindowLauncher, and
 * DisposeAsync removes the event handlers and the JS registration.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using EvtaVex.Shared.Interfaces;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;
using Microsoft.AspNetCore.Components.Routing;

namespace EvtaVex.Shared.Layout
{
    // Sol navigasyon çekmecesi (NavMenu): şirket logosu, katlanabilir menü grupları ve
    // sağ tık bağlam menüsü ile öğeyi yeni pencerede açma.
    public class NavMenu : ComponentBase, IAsyncDisposable
    {
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IWindowLauncher WindowLauncher { get; set; } = default!;

        /// <summary>
        /// NavContextProvider supplies the role context stored in `ctx`, and NavState owns the
        /// collapsed flag that both the root class and the top-bar button read.
        /// </summary>
        [Inject] private NavContextProvider NavContextProvider { get; set; } = default!;
        [Inject] private LanguageService LangService { get; set; } = default!;
        [Inject] private NavStateService NavState { get; set; } = default!;
        [Inject] private IFileService Files { get; set; } = default!;
        [Inject] private PhotoCacheService PhotoCache { get; set; } = default!;
        [Inject] private AppAuthStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IAuthService AuthService { get; set; } = default!;

        /// <summary>
        /// These group flags are read only while rendering, so a group's links are emitted only
        /// while its flag is true. Operations starts expanded and the other groups start closed,
        /// and each group has its own Toggle method.
        /// </summary>
        private bool showMasterData;   // VARSAYILAN: kapalı
        private bool showSettings;     // VARSAYILAN: kapalı
        private bool showIslemler = true;
        private bool showHesapYonetimi = false;
        private bool showYardim = false;
        /// <summary>
        /// This fallback is replaced only when LoadLogoAsync or OnPhotoChanged resolves a non-empty
        /// src from the company's logo reference.
        /// </summary>
        private string logoSrc = "/_content/EvtaVex.Shared/logo.svg"; // sadece yedek — ilk açılışta şirket logosu çözümlenir
        // Rol tabanlı görünürlük bağlamı: Can(href)/GroupHasAny ile her menü öğesi/grubu
        // görünürlüğünü bu bağlamdan alır (NavRoutes.IsVisible).
        private NavContext ctx = NavContext.Empty;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer's diff can match frames between
        /// renders. Each helper opens a region, so its inner numbering restarts at 0 and cannot
        /// collide with the numbers used here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The collapsed class follows NavState.IsCollapsed, and OnNavStateChanged re-renders
            // when that value changes.
            builder.AddAttribute(1, "class", NavState.IsCollapsed ? "nav-root nav-collapsed" : "nav-root");
            RenderTopBar(builder, 2);
            builder.AddMarkupContent(3, " ");

            // This checkbox holds the mobile open/closed state in the browser. It is not bound to
            // any .NET field; only the inline script on nav-scrollable reads and clears it.
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            builder.AddAttribute(6, "title", Localizer.Get("Navigation menu"));
            builder.AddAttribute(7, "class", "navbar-toggler");
            builder.CloseElement();
            builder.AddMarkupContent(8, " ");

            // Grup butonu dışında bir yere tıklanınca mobil menü kapanır.
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "nav-scrollable");
            // This is a plain string attribute, so it runs in the browser without a round trip. A
            // click inside a group button returns early so that expanding a group keeps the menu
            // open; any other click unchecks the toggler when it is checked.
            builder.AddAttribute(11, "onclick", "(function(e){if(e.target.closest('.nav-group-btn'))return;var t=document.querySelector('.navbar-toggler');if(t&&t.checked)t.checked=false;})(event)");
            builder.OpenElement(12, "nav");
            builder.AddAttribute(13, "class", "flex-column");

            // The empty href is the app root. NavLinkMatch.All keeps Dashboard active only on that
            // exact URL, because a prefix match on an empty href would match every page.
            RenderLink(builder, 14, "", "Dashboard", "bi-speedometer-nav-menu", "nav-item px-3", NavLinkMatch.All);

            // The group button appears only when at least one route in the group is visible.
            // Inside an expanded group, each link is still filtered on its own by Can, so a group
            // can show fewer links than it lists.
            if (GroupHasAny(NavGroup.Operations))
            {
                RenderGroupButton(builder, 15, "Operations", "bi-islemler-nav-menu", showIslemler, ToggleIslemler);
                if (showIslemler)
                {
                    RenderLink(builder, 16, "print-label", "Print Label", "bi-house-door-fill-nav-menu");
                    RenderLink(builder, 17, "dispatch-list", "Shipment Order", "bi-plus-square-fill-nav-menu");
                    RenderLink(builder, 18, "scan", "Loading Order", "bi-list-nested-nav-menu");
                    RenderLink(builder, 19, "despatch-notes", "Despatch Notes", "bi-truck-nav-menu");
                    RenderLink(builder, 20, "photo-upload", "Photo Upload", "bi-camera-fill-nav-menu");
                    RenderLink(builder, 21, "guide-upload", "Guide Upload", "bi-howto-nav-menu");
                }
            }

            // Reports belongs to no group block, so only Can(href) decides whether it is shown.
            RenderLink(builder, 22, "reports", "Reports", "bi-report", "nav-item px-3");

            if (GroupHasAny(NavGroup.MasterData))
            {
                RenderGroupButton(builder, 23, "Master Data", "bi-layers-nav-menu", showMasterData, ToggleMasterData);
                if (showMasterData)
                {
                    RenderLink(builder, 24, "orders", "Order", "bi-cart-nav-menu");
                    RenderLink(builder, 25, "products", "Product", "bi-box-seam-nav-menu");
                    RenderLink(builder, 26, "customers", "Customer", "bi-person-nav-menu");
                    RenderLink(builder, 27, "branches", "Branch", "bi-building-nav-menu");
                    RenderLink(builder, 28, "carriers", "Carrier", "bi-truck-nav-menu");
                    RenderLink(builder, 29, "units", "Units", "bi-rulers-nav-menu");
                }
            }

            if (GroupHasAny(NavGroup.Settings))
            {
                RenderGroupButton(builder, 30, "Settings", "bi-gear-fill-nav-menu", showSettings, ToggleSettings);
                if (showSettings)
                {
                    RenderLink(builder, 31, "settings/units", "Unit Settings", "bi-rulers-nav-menu");
                    RenderLink(builder, 32, "settings/language", "Language Settings", "bi-translate-nav-menu");
                    RenderLink(builder, 33, "settings/database-transfer", "Data Transfer", "bi-veritabani-nav-menu");
                    RenderLink(builder, 34, "settings/backup", "Backup", "bi-yedekleme-nav-menu");
                    RenderLink(builder, 35, "settings/label", "Label Settings", "bi-tag-nav-menu");
                    RenderLink(builder, 36, "settings/seller", "Seller Info", "bi-hesap-nav-menu");
                }
            }

            if (GroupHasAny(NavGroup.Account))
            {
                RenderGroupButton(builder, 37, "Account Management", "bi-hesapy-nav-menu", showHesapYonetimi, ToggleHesapYonetimi);
                if (showHesapYonetimi)
                {
                    RenderLink(builder, 38, "account/profile", "Account", "bi-hesap-nav-menu");
                    RenderLink(builder, 39, "account/users", "User Management", "bi-kullanici-nav-menu");
                }
            }

            if (GroupHasAny(NavGroup.Help))
            {
                RenderGroupButton(builder, 40, "Help", "bi-yardim-nav-menu", showYardim, ToggleYardim);
                if (showYardim)
                {
                    RenderLink(builder, 41, "help/ticket", "Create Ticket", "bi-ticket-nav-menu");
                    RenderLink(builder, 42, "help/assistant", "Assistant", "bi-asistan-nav-menu");
                    RenderLink(builder, 43, "help/how-to", "How To", "bi-howto-nav-menu");
                }
            }

            builder.CloseElement(); // nav
            builder.CloseElement(); // nav-scrollable
            builder.CloseElement(); // nav-root

            // The context menu is emitted after nav-root is closed, as a sibling element. It
            // appears only while OnNavLinkContextMenu has stored a visible route that has not yet
            // been cleared.
            if (_ctxRoute is not null)
                RenderContextMenu(builder, 44);
        }

        // Üst çubuk: logo, uygulama adı ve daralt/genişlet düğmesi.
        private void RenderTopBar(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "top-row navbar navbar-dark nav-top-bar");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "nav-brand-area");
            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "class", "nav-brand-link");
            builder.AddAttribute(6, "href");
            builder.AddAttribute(7, "style", "text-decoration:none;");
            builder.OpenElement(8, "img");
            builder.AddAttribute(9, "src", logoSrc);
            builder.AddAttribute(10, "alt", "Logo");
            builder.AddAttribute(11, "style", "height:36px; width:auto; object-fit:contain; border-radius:5px; flex-shrink:0;");
            builder.CloseElement();
            builder.AddMarkupContent(12, " ");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "nav-brand-text");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "nav-brand-line1");
            builder.AddContent(17, Localizer.Get("Logistic Application"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement(); // a
            builder.AddMarkupContent(18, " ");

            // The flag is read once so that the tooltip and the icon always describe the same
            // state within one render.
            var collapsed = NavState.IsCollapsed;
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "nav-toggle-btn d-none-mobile");
            // NavState.Toggle flips the shared state. Because the callback targets this component
            // it re-renders, and OnNavStateChanged also re-renders it when NavState raises
            // OnChange.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavState.Toggle));
            builder.AddAttribute(22, "title", collapsed ? Localizer.Get("Expand") : Localizer.Get("Collapse"));
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "bi " + (collapsed ? "bi-layout-sidebar" : "bi-layout-sidebar-reverse"));
            builder.AddAttribute(25, "aria-hidden", "true");
            builder.CloseElement();
            builder.CloseElement(); // button
            builder.CloseElement(); // nav-brand-area

            builder.CloseElement(); // top-row
            builder.CloseRegion();
        }

        // Grup başlık düğmesi: tıklanınca grubu açar/kapatır.
        private void RenderGroupButton(RenderTreeBuilder builder, int sequence, string labelKey, string icon, bool expanded, Action toggle)
        {
            // The label is localized once and used for both the tooltip and the text. In collapsed
            // mode the tooltip is what identifies the icon.
            var label = Localizer.Get(labelKey);
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "nav-item px-3 mt-1");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "nav-link nav-group-btn");
            // Creating the callback with `this` as receiver makes the component re-render after
            // the toggle runs, which is how the changed show flag takes effect.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
            builder.AddAttribute(5, "title", label);
            builder.AddMarkupContent(6, IconMarkup(icon));
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "nav-text");
            builder.AddContent(9, label);
            builder.CloseElement();
            builder.AddMarkupContent(10, " ");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "nav-arrow nav-text");
            builder.AddContent(13, expanded ? "▲" : "▼");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        // Menü bağlantısı: yalnızca erişim varsa çizilir.
        private void RenderLink(RenderTreeBuilder builder, int sequence, string href, string labelKey, string icon,
            string itemClass = "nav-item px-4", NavLinkMatch? match = null)
        {
            // The check runs before the region opens, so a link without access leaves no frames at
            // all. The caller's sequence number then simply goes unused.
            if (!Can(href)) return;

            var label = Localizer.Get(labelKey);
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", itemClass);
            builder.OpenComponent<NavLink>(2);
            builder.AddComponentParameter(3, "class", "nav-link");
            builder.AddComponentParameter(4, "href", href);
            // Match is passed only when given, so every link except Dashboard keeps NavLink's
            // default matching.
            if (match.HasValue)
                builder.AddComponentParameter(5, "Match", match.Value);
            builder.AddComponentParameter(6, "title", label);
            // The child content captures `icon` and `label` from this call, so every NavLink
            // renders its own icon and localized text.
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(0, IconMarkup(icon));
                content.OpenElement(1, "span");
                content.AddAttribute(2, "class", "nav-text");
                content.AddContent(3, label);
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        // Sağ tık bağlam menüsü: arka plan tıklaması/sağ tık menüyü kapatır.
        private void RenderContextMenu(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "nav-ctx-backdrop");
            // The backdrop closes the menu on either a left or a right click. Prevent-default on
            // contextmenu stops the browser from showing its own menu over it.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseContextMenu));
            builder.AddAttribute(3, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, CloseContextMenu));
            builder.AddEventPreventDefaultAttribute(4, "oncontextmenu", true);
            builder.CloseElement();
            builder.AddMarkupContent(5, " ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "nav-ctx-menu");
            // The coordinates come straight from the JS callback. For example, x=120 and y=300
            // give "left:120px; top:300px;".
            builder.AddAttribute(8, "style", "left:" + _ctxX.ToString() + "px; top:" + _ctxY.ToString() + "px;");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "nav-ctx-item");
            // Clicking the single item opens the stored route in a new window and clears the menu.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenInNewWindowAsync));
            builder.AddMarkupContent(13, IconMarkup("bi-window-plus"));
            builder.OpenElement(14, "span");
            builder.AddContent(15, Localizer.Get("Open in new window"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The icon class is concatenated into raw markup without escaping, and every caller passes
        /// a literal class name. For example, "bi-report" yields a span with class "bi bi-report"
        /// followed by a space.
        /// </summary>
        private static string IconMarkup(string icon) =>
            "<span class=\"bi " + icon + "\" aria-hidden=\"true\"></span> ";

        // Can(href): o href için kataloga göre erişim var mı (ör. "products", "account/profile").
        private bool Can(string href)
        {
            // The lookup is an exact, case-sensitive string match against the catalog. An href
            // missing from NavRoutes.All returns false, so its link is never drawn.
            var r = NavRoutes.All.FirstOrDefault(r => r.Href == href);
            return r != null && NavRoutes.IsVisible(r, ctx);
        }
        // GroupHasAny(group): grubun en az bir öğesi erişilebilir mi (grup butonu/bloğu görünürlüğü).
        private bool GroupHasAny(NavGroup group) =>
            NavRoutes.All.Any(r => r.Group == group && NavRoutes.IsVisible(r, ctx));

        /// <summary>
        /// Each Toggle method only flips its flag. The re-render comes from the EventCallback that
        /// RenderGroupButton creates.
        /// </summary>
        private void ToggleIslemler() => showIslemler = !showIslemler;

        private void ToggleMasterData()
        {
            showMasterData = !showMasterData;
        }

        private void ToggleSettings()
        {
            showSettings = !showSettings;
        }

        private void ToggleHesapYonetimi()
        {
            showHesapYonetimi = !showHesapYonetimi;
        }

        private void ToggleYardim()
        {
            showYardim = !showYardim;
        }

        /// <summary>
        /// The handlers are attached before the awaits, and the role context is loaded last. Any
        /// render made while these awaits are pending uses NavContext.Empty for visibility.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            LangService.OnLanguageChanged += OnLangChanged;
            NavState.OnChange += OnNavStateChanged;
            PhotoCache.OnChange += OnPhotoChanged;
            await LoadLogoAsync();
            await LoadUserRoleAsync();
        }

        private async Task LoadUserRoleAsync()
        {
            // The returned context replaces `ctx`, and every later Can and GroupHasAny call reads
            // it.
            ctx = await NavContextProvider.GetAsync();
        }

        private async Task LoadLogoAsync()
        {
            try
            {
                // A missing company_id claim returns early, and logoSrc keeps the fallback set by
                // its initializer.
                var auth = await AuthStateProvider.GetAuthenticationStateAsync();
                var companyId = auth.User.FindFirst("company_id")?.Value ?? string.Empty;
                if (string.IsNullOrEmpty(companyId)) return;

                // DataLite.IsMySQL picks the source: in MySQL mode the logo reference is read
                // directly, otherwise it is the fetched company's LogoUrl. A null company or a
                // null LogoUrl becomes an empty string.
                var logoRef = EvtaVex.Shared.Data.DataLite.IsMySQL
                    ? await EvtaVex.Shared.Data.DataLite.GetCompanyLogoRefAsync(companyId)
                    : (await AuthService.GetCompanyAsync(companyId))?.LogoUrl ?? string.Empty;

                if (!string.IsNullOrEmpty(logoRef))
                {
                    // The stored reference is resolved to a displayable src. On success the
                    // reference is also placed in PhotoCache.CompanyLogoUrl, which OnPhotoChanged
                    // resolves again later.
                    var resolved = await Files.ResolveSrcAsync(logoRef);
                    if (!string.IsNullOrEmpty(resolved))
                    {
                        logoSrc = resolved;
                        PhotoCache.CompanyLogoUrl = logoRef;
                        return;
                    }
                }
            }
            catch { /* yapılandırılmamışsa statik yedek kalır */ }
            // Reached when the reference is empty, resolves to empty, or any step throws, and it
            // restores the fallback logo.
            logoSrc = "/_content/EvtaVex.Shared/logo.svg";
        }

        // Sağ tık bağlamı: JS tarafı sağ tıkı yakalar ve bu bileşene bildirir.
        private DotNetObjectReference<NavMenu>? _ctxRef;
        /// <summary>
        /// This flag stops a second subscription. DisposeAsync also reads it to decide whether to
        /// call unsubscribe.
        /// </summary>
        private bool _ctxSubscribed;
        private NavRoute? _ctxRoute;       // sağ-tıklanan öğe — küçük bağlam menüsü için
        /// <summary>
        /// These hold the pixel position of the right-click and are read only by RenderContextMenu.
        /// </summary>
        private int _ctxX, _ctxY;

        /// <summary>
        /// Registration is attempted only on the first render. When the launcher cannot open
        /// windows, the right-click menu is never wired. After a failed attempt there is no retry,
        /// since firstRender is true only once.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender || _ctxSubscribed) return;
            if (!WindowLauncher.CanOpenNewWindow) return; // yeni pencere açılamıyorsa bağlam menüsü bağlanmaz

            try
            {
                // The reference must exist before the call, because the JS helper uses it to call
                // OnNavLinkContextMenu back.
                _ctxRef = DotNetObjectReference.Create(this);
                // The global alsanexNavContext must already be loaded on the page.
                await JS.InvokeVoidAsync("alsanexNavContext.subscribe", _ctxRef);
                _ctxSubscribed = true;
            }
            catch (Exception ex) when (ex is Microsoft.JSInterop.JSException or InvalidOperationException)
            {
                _ctxRef?.Dispose();
                _ctxRef = null;
            }
        }

        // JS tarafından çağrılır (Blazor JSInvokable) — tıklanan öğenin linki + fare konumu.
        // Doğrudan yeni pencere açılmaz: önce küçük bağlam menüsü çizilir ve kullanıcı
        // tıklayınca pencere açılır.
        [JSInvokable]
        public Task OnNavLinkContextMenu(string href, int x, int y)
        {
            // This repeats Can's exact-href lookup, so a right-click on an unknown or hidden route
            // leaves the menu closed.
            var route = NavRoutes.All.FirstOrDefault(r => r.Href == href);
            // Erişimi olmayan öğe için bağlam menüsü açılmaz (rol tabanlı yetki).
            if (route is null || !NavRoutes.IsVisible(route, ctx)) return Task.CompletedTask;

            _ctxRoute = route;
            _ctxX = x;
            _ctxY = y;
            // JS calls this method from outside the renderer's context, so StateHasChanged is
            // marshalled through InvokeAsync.
            return InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clearing the route is enough to hide the menu, because BuildRenderTree emits it only
        /// while _ctxRoute is set.
        /// </summary>
        private void CloseContextMenu() => _ctxRoute = null;

        // Bağlam menüsünden: seçilen öğeyi yeni pencerede açar.
        private async Task OpenInNewWindowAsync()
        {
            // The route is copied and cleared before the await, so the menu closes even if opening
            // the window fails or takes time.
            var route = _ctxRoute;
            _ctxRoute = null;
            if (route is not null)
                await WindowLauncher.OpenAsync(route.Href, Localizer.Get(route.LabelKey));
        }

        /// <summary>
        /// Service events may fire outside the renderer's context, so each handler re-renders
        /// through InvokeAsync and discards the returned task.
        /// </summary>
        private void OnLangChanged() => InvokeAsync(StateHasChanged);
        
        private void OnNavStateChanged() => InvokeAsync(StateHasChanged);

        // Logo PhotoCache üzerinden güncellenir.
        private async void OnPhotoChanged()
        {
            try
            {
                // With no stored reference, the logo is left as is but the component still
                // re-renders. If resolution returns empty, the previous src is kept.
                if (!string.IsNullOrEmpty(PhotoCache.CompanyLogoUrl))
                {
                    // LogoUrl bir ref; gösterilebilir bir src'a çözümlenir.
                    var src = await Files.ResolveSrcAsync(PhotoCache.CompanyLogoUrl);
                    if (!string.IsNullOrEmpty(src)) logoSrc = src;
                }
                await InvokeAsync(StateHasChanged);
            }
            // async void: the caller cannot observe an exception from ResolveSrcAsync.
            catch { /* non-critical */ }
        }

        /// <summary>
        /// The three handlers are removed first, and the JS unsubscribe is called only if
        /// subscribing succeeded, with its failures ignored. The .NET reference is disposed after
        /// that call.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            LangService.OnLanguageChanged -= OnLangChanged;
            NavState.OnChange -= OnNavStateChanged;
            PhotoCache.OnChange -= OnPhotoChanged;
            try { if (_ctxSubscribed) await JS.InvokeVoidAsync("alsanexNavContext.unsubscribe"); }
            catch { /* JS bağlantısı yoksa yok sayılır */ }
            _ctxRef?.Dispose();
        }
    }
}
