using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Layout.Mobile
{
    /// <summary>
    /// Bottom nav. Items come from NavRoutes.BottomNav. With-Href items navigate;
    /// an item without Href is a button that reports its group through
    /// OnGroupClick so the parent can toggle the grouped full-nav sheet.
    /// </summary>
    public class MobileBottomNav : ComponentBase
    {
        /// <summary>
        /// Raised with the clicked item's Group. The parent decides whether to open, switch or
        /// close the sheet.
        /// </summary>
        [Parameter] public EventCallback<NavGroup?> OnGroupClick { get; set; }
        /// <summary>The group whose sheet is currently open, owned by the parent.</summary>
        [Parameter] public NavGroup? OpenGroup { get; set; }
        /// <summary>True while the sheet is open; together with OpenGroup it drives
        /// the active highlight of the matching group button.</summary>
        [Parameter] public bool IsSheetOpen { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "mbottomnav");
            builder.AddAttribute(2, "aria-label", Localizer.Get("Menu"));

            // Sequence numbers repeat for each item, as usual in a loop. With no key, items are
            // matched by position between renders.
            foreach (var item in NavRoutes.BottomNav)
            {
                // Only a null Href makes a button. An empty Href is still a link.
                if (item.Href != null)
                {
                    builder.OpenComponent<NavLink>(3);
                    builder.AddComponentParameter(4, "class", "mbottomnav-item");
                    builder.AddComponentParameter(5, "href", item.Href);
                    // An empty Href is the root. Prefix matching would mark it active on every
                    // page, so it has to match exactly.
                    builder.AddComponentParameter(6, "Match", item.Href == "" ? NavLinkMatch.All : NavLinkMatch.Prefix);
                    // The item content is built inside the NavLink's own fragment and uses
                    // sequences 8 to 13.
                    builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content => RenderItemContent(content, 8, item)));
                    builder.CloseComponent();
                }
                else
                {
                    // The button starts at 15 and its content takes 19 to 24, so it stays clear of
                    // the link branch's 3 to 13.
                    builder.OpenElement(15, "button");
                    builder.AddAttribute(16, "type", "button");
                    builder.AddAttribute(17, "class", "mbottomnav-item " + (OpenGroup == item.Group && IsSheetOpen ? "active" : ""));
                    // A foreach variable is fresh on each iteration, so each button's lambda
                    // reports its own item's group.
                    builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGroupClick.InvokeAsync(item.Group)));
                    RenderItemContent(builder, 19, item);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Uses six sequence numbers, from sequence to sequence + 5. Callers must leave that range
        /// free.
        /// </summary>
        private static void RenderItemContent(RenderTreeBuilder builder, int sequence, NavRoutes.BottomNavItem item)
        {
            builder.OpenElement(sequence, "span");
            builder.AddAttribute(sequence + 1, "class", item.Icon);
            builder.AddAttribute(sequence + 2, "aria-hidden", "true");
            builder.CloseElement();

            builder.OpenElement(sequence + 3, "span");
            builder.AddAttribute(sequence + 4, "class", "mbottomnav-label");
            builder.AddContent(sequence + 5, Localizer.Get(item.LabelKey));
            builder.CloseElement();
        }
    }
}
