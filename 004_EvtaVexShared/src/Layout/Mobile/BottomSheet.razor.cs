/*
 * Renders a bottom sheet only while Show is true: a scrim, then a dialog container with a handle,
 * a header with title and close button, the body content and an optional footer. The scrim, the
 * close button and the Escape key all route to CloseAsync, which only raises OnClose; the parent
 * must set Show to false to hide the sheet. After each render, OnAfterRenderAsync compares Show
 * with _locked and calls the scroll-lock script only when they differ, and DisposeAsync releases a
 * lock still held.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Layout.Mobile
{
    /// <summary>
    /// Bottom sheet that slides up from the bottom with a drag-handle.
    /// Scrim tap + Escape + the header X all close it.
    /// </summary>
    public class BottomSheet : ComponentBase, System.IAsyncDisposable
    {
        /// <summary>
        /// Full adds the sheet-full class, Max85 the sheet-max85 class. Auto adds no height class.
        /// </summary>
        public enum SheetHeight { Auto, Full, Max85 }

        [Inject] private IJSRuntime JS { get; set; } = null!;

        /// <summary>Caller-owned open flag. The sheet never closes itself other than
        /// via OnClose.</summary>
        [Parameter] public bool Show { get; set; }
        [Parameter] public string? Title { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        /// <summary>Optional footer row (e.g. a split/approve button) pinned below the
        /// scrolling content.</summary>
        [Parameter] public RenderFragment? Footer { get; set; }
        [Parameter] public SheetHeight Height { get; set; } = SheetHeight.Auto;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While hidden, nothing is rendered, so ChildContent components are removed and
            // rebuilt on each reopen.
            if (!Show) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sheet-scrim");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddAttribute(3, "aria-hidden", "true");
            builder.CloseElement();

            builder.OpenElement(4, "div");
            // Full gives "sheet sheet-full", Max85 gives "sheet sheet-max85", and Auto leaves
            // "sheet " with a trailing space.
            builder.AddAttribute(5, "class", "sheet " + (Height == SheetHeight.Full ? "sheet-full" : Height == SheetHeight.Max85 ? "sheet-max85" : ""));
            builder.AddAttribute(6, "role", "dialog");
            builder.AddAttribute(7, "aria-modal", "true");
            builder.AddAttribute(8, "aria-label", Title);
            builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            // A tabindex of -1 lets the dialog take focus and receive keydown without entering the
            // tab order; Escape only works while focus is inside it.
            builder.AddAttribute(10, "tabindex", "-1");
            builder.AddMarkupContent(11, "<div class=\"sheet-handle\" aria-hidden=\"true\"></div>");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "sheet-head");
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "sheet-title");
            builder.AddContent(16, Title);
            builder.CloseElement();
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "sheet-close");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddAttribute(21, "aria-label", Localizer.Get("Close"));
            builder.AddMarkupContent(22, "<span class=\"bi bi-x-lg\" aria-hidden=\"true\"></span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "sheet-body");
            builder.AddContent(25, ChildContent);
            builder.CloseElement();

            // The footer wrapper is emitted only when a Footer is supplied, so no empty sheet-foot
            // div appears.
            if (Footer != null)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "sheet-foot");
                builder.AddContent(28, Footer);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private Task CloseAsync() => OnClose.InvokeAsync();

        private Task OnKeyDown(KeyboardEventArgs e)
        {
            // The key comparison is exact, so only the "Escape" value triggers a close.
            if (e.Key == "Escape") return CloseAsync();
            return Task.CompletedTask;
        }

        // Locks page scrolling through the mobile shell script while the sheet
        // is shown, and releases it when the sheet closes or is disposed.
        private bool _locked;

        /// <summary>
        /// Runs even when the hidden sheet rendered nothing. For example, opening sets _locked true
        /// and calls lockScroll(true), later renders while open return early, and closing calls
        /// lockScroll(false). _locked is updated before the call, so a swallowed JS failure still
        /// records the new state.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (Show == _locked) return;
            _locked = Show;
            try { await JS.InvokeVoidAsync("alsanexMobileShell.lockScroll", Show); }
            catch (JSException) { } catch (System.InvalidOperationException) { }
        }

        public async System.Threading.Tasks.ValueTask DisposeAsync()
        {
            // A sheet that never locked skips the script call; any failure here, such as a
            // disconnected circuit, is swallowed so disposal completes.
            if (!_locked) return;
            try { await JS.InvokeVoidAsync("alsanexMobileShell.lockScroll", false); }
            catch { }
        }
    }
}
