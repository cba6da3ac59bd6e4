/*
 * Renders a dismissible notification banner directly through RenderTreeBuilder: a list with one
 * item that holds a type-specific icon, the message text, a close button and a progress-bar div.
 * The alert hides itself either when the close button is clicked or five seconds after
 * initialization. Both paths go through CloseNotification, which clears isVisible, raises OnClose
 * and forces a rerender. Once isVisible is false the tree is empty, and nothing in the component
 * sets it back to true.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaVex.Shared.Layout.Components
{
    public class NotificationAlert : ComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute to every element built here, and written literally inside
        /// the inline close and progress-bar markup, so scoped styles keyed on it match; the SVG
        /// returned by NotificationIcon does not carry it.
        /// </summary>
        private const string CssScope = "b-pcklrmumh5";

        /// <summary>
        /// Appended as a CSS class and used to pick the icon, so "success" yields class
        /// "notification-item success" and the check-circle SVG.
        /// </summary>
        [Parameter] public string NotificationType { get; set; } = "info";
        [Parameter] public string NotificationMessage { get; set; } = "info";
        

        [Parameter] public EventCallback OnClose { get; set; }

        private bool isVisible = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // An early return leaves the render tree empty, so the whole list disappears rather
            // than being hidden by style.
            if (!isVisible) return;

            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "notification-container");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "li");
            builder.AddAttribute(4, "class", "notification-item " + NotificationType);
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "notification-content");
            builder.AddAttribute(8, CssScope);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "notification-icon");
            builder.AddAttribute(11, CssScope);
            // MarkupString inserts the icon as raw HTML, whereas the message below goes through
            // AddContent and is HTML-encoded as plain text.
            builder.AddContent(12, new MarkupString(NotificationIcon));
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "notification-text");
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, NotificationMessage);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "notification-icon notification-close");
            // Binding the callback to this makes Blazor rerender the component after the click is
            // handled.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseNotification));
            builder.AddAttribute(20, CssScope);
            builder.AddMarkupContent(21, "<svg aria-hidden=\"true\" fill=\"none\" viewBox=\"0 0 24 24\" b-pcklrmumh5><path stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M6 18 17.94 6M18 18 6.06 6\" b-pcklrmumh5></path></svg>");
            builder.CloseElement();

            // Static markup; the code never updates it with a value, so any progress effect comes
            // from styles alone.
            builder.AddMarkupContent(22, "<div class=\"notification-progress-bar\" b-pcklrmumh5></div>");

            // These two closes balance the li opened at sequence 3 and the ul opened at sequence
            // 0.
            builder.CloseElement();
            builder.CloseElement();
        }
        
        /// <summary>
        /// Blazor renders the alert once the awaited delay yields, so it is visible for the 5000
        /// ms. If the user has already closed it, this still runs and raises OnClose a second time.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await Task.Delay(5000);
            await CloseNotification();
        }

        /// <summary>
        /// isVisible is cleared before OnClose so any render the parent triggers already omits the
        /// alert; StateHasChanged is needed on the timer path, which is not a UI event and gets no
        /// automatic rerender.
        /// </summary>
        private async Task CloseNotification()
        {
            isVisible = false; 
            await OnClose.InvokeAsync();
            StateHasChanged(); 
        }

        
        /// <summary>
        /// Matching is exact and case-sensitive, so "Success" or an empty string falls to the
        /// default gear icon.
        /// </summary>
        public string NotificationIcon =>NotificationType switch
        {
            "success" => @"<svg aria-hidden=""true"" fill=""none"" viewBox=""0 0 24 24"">
        <path stroke=""currentColor"" stroke-linecap=""round"" stroke-linejoin=""round"" stroke-width=""2""
              d=""M8.5 11.5 11 14l4-4m6 2a9 9 0 1 1-18 0 9 9 0 0 1 18 0Z"" />
    </svg>",
            "info" => @"<svg aria-hidden=""true"" fill=""none"" viewBox=""0 0 24 24"">
        <path stroke=""currentColor"" stroke-linecap=""round"" stroke-linejoin=""round"" stroke-width=""2""
              d=""M10 11h2v5m-2 0h4m-2.592-8.5h.01M21 12a9 9 0 1 1-18 0 9 9 0 0 1 18 0Z"" />
    </svg>",
            "warning" => @"<svg aria-hidden=""true"" fill=""none"" viewBox=""0 0 24 24"">
        <path stroke=""currentColor"" stroke-linecap=""round"" stroke-linejoin=""round"" stroke-width=""2""
              d=""M12 13V8m0 8h.01M21 12a9 9 0 1 1-18 0 9 9 0 0 1 18 0Z"" />
    </svg>",
            "error" => @"<svg aria-hidden=""true"" fill=""none"" viewBox=""0 0 24 24"">
        <path stroke=""currentColor"" stroke-linecap=""round"" stroke-linejoin=""round"" stroke-width=""2""
              d=""m15 9-6 6m0-6 6 6m6-3a9 9 0 1 1-18 0 9 9 0 0 1 18 0Z"" />
    </svg>",
            _ => @"<svg aria-hidden=""true"" fill=""none"" viewBox=""0 0 24 24"">
        <path stroke=""currentColor"" stroke-linecap=""round"" stroke-linejoin=""round"" stroke-width=""2""
              d=""M21 13v-2a1 1 0 0 0-1-1h-.757l-.707-1.707.535-.536a1 1 0 0 0 0-1.414l-1.414-1.414a1 1 0 0 0-1.414 0l-.536.535L14 4.757V4a1 1 0 0 0-1-1h-2a1 1 0 0 0-1 1v.757l-1.707.707-.536-.535a1 1 0 0 0-1.414 0L4.929 6.343a1 1 0 0 0 0 1.414l.536.536L4.757 10H4a1 1 0 0 0-1 1v2a1 1 0 0 0 1 1h.757l.707 1.707-.535.536a1 1 0 0 0 0 1.414l1.414 1.414a1 1 0 0 0 1.414 0l.536-.535 1.707.707V20a1 1 0 0 0 1 1h2a1 1 0 0 0 1-1v-.757l1.707-.708.536.536a1 1 0 0 0 1.414 0l1.414-1.414a1 1 0 0 0 0-1.414l-.535-.536.707-1.707H20a1 1 0 0 0 1-1Z"" />
        <path stroke=""currentColor"" stroke-linecap=""round"" stroke-linejoin=""round"" stroke-width=""2""
              d=""M12 15a3 3 0 1 0 0-6 3 3 0 0 0 0 6Z"" />
    </svg>"
        };
    }
}
