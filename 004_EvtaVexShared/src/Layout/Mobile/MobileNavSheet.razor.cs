using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Layout.Mobile;

/// <summary>
/// The mobile navigation sheet.
///
/// It renders two modes off a single nullable parameter:
/// <list type="bullet">
/// <item><description><c>Group == null</c> — the Nav sheet: the caller's
///        visible groups, in <see cref="NavRoutes"/> order, each with its
///        group header.</description></item>
/// <item><description><c>Group != null</c> — that one group's routes only,
///        no group headers.</description></item>
/// </list>
///
/// Every tap funnels through <see cref="OnClose"/>, which the owner uses to
/// set its flag false.
/// </summary>
public class MobileNavSheet : ComponentBase
{
    /// <summary>
    /// Controls whether the sheet is displayed. The owner's flag.
    /// </summary>
    [Parameter] public bool Show { get; set; }

    /// <summary>
    /// Event callback raised when the sheet should be closed —
    /// <see cref="BottomSheet"/>'s own close request or a row tap.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// When null, renders the caller's Nav sheet — the visible groups, in
    /// <see cref="NavRoutes"/> order. When set, renders that one group's
    /// routes only, with no group headers.
    /// </summary>
    [Parameter] public NavGroup? Group { get; set; }

    [Inject] private NavContextProvider NavContextProvider { get; set; } = default!;

    // Read once when the sheet is initialized.
    private NavContext _ctx = NavContext.Empty;

    /// <summary>
    /// The sheet's title — "Menu" for the Nav sheet, the group's own label
    /// for a group-only sheet. Strings come from <see cref="Localizer"/> at
    /// render time; never hardcoded.
    /// </summary>
    private string SheetTitle => Group is { } g
        ? Localizer.Get(NavRoutes.GroupLabelKey(g))
        : Localizer.Get("Menu");

    /// <summary>
    /// With Group set, only that group passes, so Auth or Reports can still show when asked for by
    /// name; the exclusion applies to the Nav sheet alone. A group with no visible routes is absent
    /// here, so an empty context yields an empty list.
    /// </summary>
    private IEnumerable<IGrouping<NavGroup, NavRoute>> Groups =>
        NavRoutes.VisibleByGroup(_ctx)
            // The Nav sheet leaves out the Auth and Reports groups.
            .Where(g => Group is { } wanted
                ? g.Key == wanted
                : g.Key != NavGroup.Auth && g.Key != NavGroup.Reports);

    protected override async Task OnInitializedAsync()
    {
        // Runs once; a parameter change to Group re-filters this same context rather than fetching
        // a new one. Until it completes the sheet renders from NavContext.Empty.
        _ctx = await NavContextProvider.GetAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BottomSheet>(0);
        builder.AddComponentParameter(1, "Show", Show);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(3, "Title", SheetTitle);
        // A single-group sheet sizes to its rows, while the full Nav sheet is capped so a long
        // list scrolls instead of covering the screen.
        builder.AddComponentParameter(4, "Height",
            Group.HasValue ? BottomSheet.SheetHeight.Auto : BottomSheet.SheetHeight.Max85);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "nav");
            content.AddAttribute(7, "class", "mnavsheet");
            foreach (var group in Groups)
            {
                // Headers appear only in the Nav sheet, where several groups are stacked; a
                // group-only sheet already names its group in the title.
                if (!Group.HasValue)
                {
                    content.OpenElement(8, "div");
                    content.AddAttribute(9, "class", "mnavsheet-group");
                    content.OpenElement(10, "span");
                    content.AddAttribute(11, "class", NavRoutes.GroupIcon(group.Key));
                    content.AddAttribute(12, "aria-hidden", "true");
                    content.CloseElement();
                    content.AddMarkupContent(13, "\n");
                    content.AddContent(14, Localizer.Get(NavRoutes.GroupLabelKey(group.Key)));
                    content.CloseElement();
                }
                foreach (var route in group)
                {
                    content.OpenComponent<NavLink>(15);
                    content.AddComponentParameter(16, "class", "mnavsheet-item");
                    content.AddComponentParameter(17, "href", route.Href);
                    // Prefix matching keeps a row highlighted on that route's sub-pages too.
                    content.AddComponentParameter(18, "Match", NavLinkMatch.Prefix);
                    // Each row tap closes the sheet through the same callback as BottomSheet's own
                    // close, so the owner resets its flag in one place.
                    content.AddComponentParameter(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
                    content.AddAttribute(20, "ChildContent", (RenderFragment)(link =>
                    {
                        link.OpenElement(21, "span");
                        link.AddAttribute(22, "class", route.Icon);
                        link.AddAttribute(23, "aria-hidden", "true");
                        link.CloseElement();
                        link.AddMarkupContent(24, "\n");
                        link.OpenElement(25, "span");
                        link.AddContent(26, Localizer.Get(route.LabelKey));
                        link.CloseElement();
                    }));
                    content.CloseComponent();
                }
            }
            // Logout is added only to the Account group sheet, after its routes, and never to the
            // Nav sheet, since Group is null there.
            if (Group == NavGroup.Account)
            {
                content.OpenElement(27, "a");
                content.AddAttribute(28, "class", "mnavsheet-item mnavsheet-logout");
                content.AddAttribute(29, "href", "/logout");
                // Icon markup is a fixed literal with no user data in it.
                content.AddMarkupContent(30, "<span class=\"bi bi-box-arrow-right\" aria-hidden=\"true\"></span>\n");
                content.OpenElement(31, "span");
                content.AddContent(32, Localizer.Get("Logout"));
                content.CloseElement();
                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
