/*
 * Turns the notification service's state into UI: short success and info toasts, a warning or
 * error dialog, and a yes/no confirmation dialog that may require a typed word. The component
 * subscribes to the service's OnChange in OnInitialized. Each change does one of three things: it
 * copies a success or info message into a local toast and clears it on the service, it starts an
 * 8-second dismiss timer for a warning, or it just re-renders. Each toast and the warning timer
 * owns its own CancellationTokenSource, so a newer message cancels the older timer.
 * BuildRenderTree reads the toast fields and the service's properties directly, and Dispose
 * unsubscribes and cancels all three timers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services;

namespace EvtaVex.Shared.Layout
{
    /// <summary>
    /// Implements IDisposable so the service subscription and any pending timers end together with
    /// the component.
    /// </summary>
    public class Notification : ComponentBase, IDisposable
    {
        /// <summary>Атрибут изоляции CSS компонента.</summary>
        private const string CssScope = "b-mxevqv90kx";

        /// <summary>
        /// Shared source of every message; it is read on each render and written through
        /// RespondToConfirmation, Clear, ClearSuccess and ClearInfo.
        /// </summary>
        [Inject] private NotificationService NotificationService { get; set; }

        /// <summary>Текст, набранный в поле подтверждения.</summary>
        private string _typedWord = string.Empty;

        /// <summary>
        /// True when no word is required (null or empty) or when the trimmed typed text equals the
        /// word, ignoring case. Example: word "DELETE" with typed "  delete " gives true; typed
        /// "delet" gives false.
        /// </summary>
        private bool TypedWordMatches =>
            string.IsNullOrEmpty(NotificationService.ConfirmationWord) ||
            string.Equals(_typedWord.Trim(), NotificationService.ConfirmationWord, StringComparison.OrdinalIgnoreCase);

        private void ConfirmYes()
        {
            // Enforces the word check in code as well as through the disabled attribute on the Yes
            // button.
            if (!TypedWordMatches) return;
            // Cleared before responding so the next confirmation dialog starts with an empty
            // input.
            _typedWord = string.Empty;
            NotificationService.RespondToConfirmation(true);
        }

        private void ConfirmNo()
        {
            // Declining needs no word check, but the typed text is still reset for the next
            // dialog.
            _typedWord = string.Empty;
            NotificationService.RespondToConfirmation(false);
        }

        /// <summary>Показан ли сейчас тост об успешном действии.</summary>
        private bool _showSuccessToast;

        /// <summary>Текст текущего тоста об успехе.</summary>
        private string? _successToastMessage;

        /// <summary>CTS для текущего тоста — отменяется при показе нового.</summary>
        private CancellationTokenSource? _toastCts;

        /// <summary>Показан ли сейчас информационный тост.</summary>
        private bool _showInfoToast;

        /// <summary>Текст текущего информационного тоста.</summary>
        private string? _infoToastMessage;

        /// <summary>CTS для текущего информационного тоста.</summary>
        private CancellationTokenSource? _infoToastCts;

        /// <summary>
        /// Sequence numbers restart inside each OpenRegion, which lets the helpers reuse small
        /// numbers. The top-level numbers here (0, 16, 27, 67, 107) stay fixed and distinct so the
        /// diff matches each block between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The flag is set and cleared only by ShowSuccessToastAsync, so this branch renders
            // only while its 3-second timer is pending.
            if (_showSuccessToast)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "success-toast");
                builder.AddAttribute(2, CssScope);
                builder.AddMarkupContent(3, "<div class=\"success-toast-icon\" b-mxevqv90kx>&#10003;</div>\r\n        ");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "success-toast-body");
                builder.AddAttribute(6, CssScope);
                // The message is the toast's own copy; the service's success message was already
                // cleared when the toast started.
                AddTextElement(builder, 7, "div", "success-toast-title", Localizer.Get("Success"));
                AddTextElement(builder, 8, "div", "success-toast-message", _successToastMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (_showInfoToast)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "info-toast");
                builder.AddAttribute(18, CssScope);
                builder.AddMarkupContent(19, "<div class=\"info-toast-icon\" b-mxevqv90kx>&#8505;</div>\r\n        ");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "info-toast-body");
                builder.AddAttribute(22, CssScope);
                AddTextElement(builder, 23, "div", "info-toast-message", _infoToastMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The warning takes precedence: if warning and error are both set, only the warning
            // dialog shows, and the error appears once the warning is cleared.
            if (!string.IsNullOrEmpty(NotificationService.WarningMessage))
            {
                // Warning and error share one layout that differs only in CSS classes and title,
                // so both go through RenderMessageModal.
                RenderMessageModal(builder, 27, "modal-content border-warning", "modal-header bg-warning text-dark",
                    "btn-close", Localizer.Get("Warning"), NotificationService.WarningMessage);
            }
            else if (!string.IsNullOrEmpty(NotificationService.ErrorMessage))
            {
                RenderMessageModal(builder, 67, "modal-content border-danger", "modal-header bg-danger text-white",
                    "btn-close btn-close-white", Localizer.Get("Error"), NotificationService.ErrorMessage);
            }

            // Checked separately from the message dialogs, so a confirmation can render alongside
            // a warning or error dialog.
            if (NotificationService.ShowConfirmation)
            {
                builder.OpenRegion(107);
                OpenModal(builder, "modal-content border-warning", "modal-header bg-warning text-dark",
                    "btn-close", Localizer.Get("Continue?"));

                // Numbers from 20 upward are free here because this sits inside region 107, after
                // OpenModal has used 0 to 18.
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "modal-body");
                builder.AddAttribute(22, CssScope);
                AddTextElement(builder, 23, "p", null, NotificationService.ConfirmationMessage);
                // The prompt and input appear only when a word is required; otherwise
                // TypedWordMatches is always true and Yes stays enabled.
                if (!string.IsNullOrEmpty(NotificationService.ConfirmationWord))
                {
                    AddTextElement(builder, 24, "label", "form-label small fw-semibold",
                        string.Format(Localizer.Get("Type {0} to confirm"), NotificationService.ConfirmationWord));
                    builder.OpenElement(25, "input");
                    builder.AddAttribute(26, "class", "form-control");
                    builder.AddAttribute(27, "autocomplete", "off");
                    builder.AddAttribute(28, "value", BindConverter.FormatValue(_typedWord));
                    // The binder writes each keystroke into _typedWord, and the re-render that
                    // follows recomputes whether Yes is disabled.
                    builder.AddAttribute(29, "oninput", EventCallback.Factory.CreateBinder(this, value => _typedWord = value, _typedWord));
                    // Marks value as the attribute updated by the oninput handler, so the renderer
                    // keeps the browser input and _typedWord in step.
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(30, CssScope);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "modal-footer");
                builder.AddAttribute(33, CssScope);
                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "class", "btn btn-primary");
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmYes));
                // Recomputed on every render from _typedWord, so Yes becomes enabled as soon as
                // the text matches.
                builder.AddAttribute(37, "disabled", !TypedWordMatches);
                builder.AddAttribute(38, CssScope);
                builder.AddContent(39, Localizer.Get("Yes"));
                builder.CloseElement();
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", "btn btn-secondary");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmNo));
                builder.AddAttribute(43, CssScope);
                builder.AddContent(44, Localizer.Get("No"));
                builder.CloseElement();
                builder.CloseElement();

                // Closes the three elements that OpenModal left open.
                CloseModal(builder);
                builder.CloseRegion();
            }
        }

        /// <summary>Диалог с одним сообщением (предупреждение или ошибка) и кнопкой закрытия.</summary>
        private void RenderMessageModal(RenderTreeBuilder builder, int sequence, string contentClass, string headerClass,
            string closeButtonClass, string title, string? message)
        {
            // Its own region keeps the inner sequence numbers independent of the two call sites,
            // 27 and 67.
            builder.OpenRegion(sequence);
            OpenModal(builder, contentClass, headerClass, closeButtonClass, title);

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "modal-body");
            builder.AddAttribute(22, CssScope);
            AddTextElement(builder, 23, "p", null, message);
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "modal-footer");
            builder.AddAttribute(26, CssScope);
            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "class", "btn btn-secondary");
            // The callback is created with this component as receiver, so the component re-renders
            // after Clear runs, and the dialog goes away once the message is empty.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NotificationService.Clear));
            builder.AddAttribute(31, CssScope);
            builder.AddContent(32, Localizer.Get("Close"));
            builder.CloseElement();
            builder.CloseElement();

            CloseModal(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// Открывает каркас модального окна с шапкой (заголовок + крестик).
        /// Блок modal-content остаётся открытым — закрывается через <see cref="CloseModal"/>.
        /// </summary>
        private void OpenModal(RenderTreeBuilder builder, string contentClass, string headerClass, string closeButtonClass, string title)
        {
            // The show and d-block classes make the Bootstrap modal visible as soon as it is
            // rendered.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal show d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, CssScope);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog");
            builder.AddAttribute(6, CssScope);
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", contentClass);
            builder.AddAttribute(9, CssScope);
            // Only the header is closed in this method; content, dialog and wrapper stay open for
            // the caller's body and footer.
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", headerClass);
            builder.AddAttribute(12, CssScope);
            AddTextElement(builder, 13, "h5", "modal-title", title);
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", closeButtonClass);
            // In the confirmation dialog this cross calls Clear, not ConfirmNo, so _typedWord is
            // not reset by it.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NotificationService.Clear));
            builder.AddAttribute(18, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>Закрывает modal-content, modal-dialog и сам modal.</summary>
        private static void CloseModal(RenderTreeBuilder builder)
        {
            // These three closes must match the three elements OpenModal leaves open, or the
            // render tree becomes unbalanced.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>Элемент с текстом и (необязательным) классом.</summary>
        private static void AddTextElement(RenderTreeBuilder builder, int sequence, string element, string? cssClass, string? text)
        {
            // The region keeps the inner numbers 0 to 3 fixed, so an absent class attribute does
            // not shift the numbering of the other frames.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, element);
            // A null class omits the attribute entirely; null text renders no content.
            if (cssClass != null)
                builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, CssScope);
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override void OnInitialized()
        {
            // This subscription is how the component learns of new messages; Dispose removes it.
            NotificationService.OnChange += OnNotificationChange;
        }

        private void OnNotificationChange()
        {
            // Success, info and warning are checked in that order, and only the first one present
            // is handled per change.
            if (!string.IsNullOrEmpty(NotificationService.SuccessMessage))
            {
                // Каждое новое success-сообщение заменяет текущее и запускает свежий таймер —
                // предыдущий тост скрывается немедленно, повторные успехи не накладываются друг на друга.
                _ = ShowSuccessToastAsync(NotificationService.SuccessMessage);
                // The message string was already passed to the toast, so clearing it on the
                // service leaves the visible toast intact.
                NotificationService.ClearSuccess();
                return;
            }
            if (!string.IsNullOrEmpty(NotificationService.InfoMessage))
            {
                _ = ShowInfoToastAsync(NotificationService.InfoMessage);
                NotificationService.ClearInfo();
                return;
            }
            if (!string.IsNullOrEmpty(NotificationService.WarningMessage))
            {
                // The warning stays in the service because the dialog reads it from there; the
                // timer dismisses it later, and StateHasChanged shows it now.
                _ = AutoDismissWarningAsync();
                StateHasChanged();
                return;
            }
            // Error, confirmation and cleared states need only a re-render.
            StateHasChanged();
        }

        private CancellationTokenSource? _warnCts;

        /// <summary>
        /// Предупреждение держим 8 с (или пока пользователь сам не закроет диалог).
        /// Повторное предупреждение перезапускает таймер.
        /// </summary>
        private async Task AutoDismissWarningAsync()
        {
            // Cancelling the previous timer restarts the countdown. Example: a warning at 0 s and
            // another at 5 s is dismissed at 13 s, not at 8 s.
            _warnCts?.Cancel();
            _warnCts = new CancellationTokenSource();
            try
            {
                await Task.Delay(8000, _warnCts.Token);
                // Skips clearing when the user already closed the warning during the delay.
                if (!string.IsNullOrEmpty(NotificationService.WarningMessage))
                {
                    NotificationService.Clear();
                    // The continuation after the delay may not run on the renderer's context, so
                    // the render goes through InvokeAsync.
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (TaskCanceledException) { }
        }

        private async Task ShowSuccessToastAsync(string message)
        {
            // Cancelling makes the earlier toast's Task.Delay throw, so it never hides the newer
            // toast. Example: a success at 0 s and another at 2 s shows the second message until 5
            // s.
            _toastCts?.Cancel();
            _toastCts = new CancellationTokenSource();
            // The token is captured locally so this call keeps waiting on its own source after a
            // later call replaces _toastCts.
            var token = _toastCts.Token;

            _successToastMessage = message;
            _showSuccessToast = true;
            // Renders the toast right away, before the 3-second wait begins.
            await InvokeAsync(StateHasChanged);

            try
            {
                await Task.Delay(3000, token);
                // Reached only if no newer toast cancelled this token during the delay.
                _showSuccessToast = false;
                _successToastMessage = null;
                await InvokeAsync(StateHasChanged);
            }
            catch (TaskCanceledException) { }
        }

        private async Task ShowInfoToastAsync(string message)
        {
            // Uses the same replace-and-restart scheme as the success toast, with a separate
            // source so info and success toasts time out independently.
            _infoToastCts?.Cancel();
            _infoToastCts = new CancellationTokenSource();
            var token = _infoToastCts.Token;

            _infoToastMessage = message;
            _showInfoToast = true;
            await InvokeAsync(StateHasChanged);

            try
            {
                await Task.Delay(3000, token);
                _showInfoToast = false;
                _infoToastMessage = null;
                await InvokeAsync(StateHasChanged);
            }
            catch (TaskCanceledException) { }
        }

        public void Dispose()
        {
            // Unsubscribing stops the service from calling into this component after it leaves the
            // page.
            NotificationService.OnChange -= OnNotificationChange;
            // Cancelling makes each pending delay throw, so no timer later calls Clear or
            // StateHasChanged for a disposed component.
            _toastCts?.Cancel();
            _warnCts?.Cancel();
            _infoToastCts?.Cancel();
        }
    }
}
