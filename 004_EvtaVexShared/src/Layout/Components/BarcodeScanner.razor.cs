/*
 * Renders a barcode camera panel with a hand-built render tree that switches between an idle
 * prompt and a live video stage, depending on whether the camera has started. StartAsync hands the
 * video element and a .NET object reference to the JS module's start function. When start fails,
 * it turns the returned error code into a localization key, which is shown in a warning alert.
 * While the camera runs, the JS side calls OnCodeScannedAsync, which forwards non-blank text to
 * the OnScanned callback. The torch and stop buttons call the module's torch and stop functions,
 * and DisposeAsync stops the module and releases the object reference.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaVex.Shared.Resources.Localization;
using EvtaVex.Shared.Services.Scanning;

namespace EvtaVex.Shared.Layout.Components;

/// <summary>
/// Camera panel that drives the alsanexScan JS module, reports each scanned code through
/// OnScanned and shows a localized error when starting fails.
/// </summary>
public class BarcodeScanner : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ScanModeService ScanMode { get; set; } = default!;

    /// <summary>
    /// Prefix for every interop identifier, so calls resolve to names like "alsanexScan.start",
    /// "alsanexScan.stop" and "alsanexScan.torch".
    /// </summary>
    private const string Js = "alsanexScan";

    // Scoped-style attribute matching the component's stylesheet.
    private const string Scope = "b-k88ueq687q";

    // The JS-side result of alsanexScan.start.
    private sealed record StartResult(bool Ok, string? Error);

    /// <summary>
    /// Filled by the element reference capture during rendering; the stage is always rendered, so
    /// this is set before the start button can be clicked.
    /// </summary>
    private ElementReference videoEl;
    private DotNetObjectReference<BarcodeScanner>? selfRef;
    /// <summary>
    /// Chooses between the idle block and the live stage styling, and gates the torch flag.
    /// </summary>
    private bool started;
    private bool torchOn;
    /// <summary>
    /// Effective torch flag: true only while started, allowed by the TorchSupported parameter and
    /// not yet refused by the JS torch call.
    /// </summary>
    private bool torchSupported;
    /// <summary>
    /// Holds a localization key rather than display text; null means no alert is rendered.
    /// </summary>
    private string? errorKey;

    /// <summary>Fires once per recognized QR with its raw text.</summary>
    [Parameter] public EventCallback<string> OnScanned { get; set; }

    /// <summary>Whether the host allows the torch button once the camera runs.</summary>
    [Parameter] public bool TorchSupported { get; set; }

    // Compared in the markup to offer a shortcut to the permission settings.
    private const string PermissionDeniedKey = "Camera permission denied";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "scan-camera");
        builder.AddAttribute(2, Scope);

        // The idle prompt with the start button appears only before a successful start or after a
        // stop.
        if (!started)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "scan-camera-idle");
            builder.AddAttribute(5, Scope);
            builder.AddMarkupContent(6, $"<i class=\"bi bi-camera scan-camera-idle-icon\" {Scope}></i>\n");
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "scan-camera-hint");
            builder.AddAttribute(9, Scope);
            builder.AddContent(10, Localizer.Get("Point the camera at the label QR code"));
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n");
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "btn btn-primary");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAsync));
            builder.AddAttribute(16, Scope);
            builder.AddMarkupContent(17, $"<i class=\"bi bi-play-fill\" {Scope}></i> ");
            builder.AddContent(18, Localizer.Get("Start scanning"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(19, "div");
        // The stage stays in the DOM and is only hidden by class, so the video element and its
        // captured reference survive Start/Stop cycles.
        builder.AddAttribute(20, "class", "scan-camera-stage " + (started ? "is-live" : "is-hidden"));
        builder.AddAttribute(21, Scope);

        builder.OpenElement(22, "video");
        builder.AddAttribute(23, "class", "scan-camera-video");
        builder.AddAttribute(24, "playsinline");
        builder.AddAttribute(25, "muted");
        builder.AddAttribute(26, "autoplay");
        builder.AddAttribute(27, Scope);
        builder.AddElementReferenceCapture(28, value => videoEl = value);
        builder.CloseElement();

        builder.AddMarkupContent(29, $"\n<div class=\"scan-camera-roi\" {Scope}></div>\n");

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "scan-camera-actions");
        builder.AddAttribute(32, Scope);

        // The torch button is rendered only when the effective flag is set, never while idle.
        if (torchSupported)
        {
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "btn btn-sm btn-dark");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTorchAsync));
            builder.AddAttribute(37, "aria-pressed", torchOn);
            builder.AddAttribute(38, Scope);
            builder.OpenElement(39, "i");
            builder.AddAttribute(40, "class", "bi " + (torchOn ? "bi-lightning-charge-fill" : "bi-lightning-charge"));
            builder.AddAttribute(41, Scope);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\n");
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "visually-hidden");
            builder.AddAttribute(45, Scope);
            builder.AddContent(46, Localizer.Get("Torch"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(47, "button");
        builder.AddAttribute(48, "type", "button");
        builder.AddAttribute(49, "class", "btn btn-sm btn-dark");
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAsync));
        builder.AddAttribute(51, Scope);
        builder.AddMarkupContent(52, $"<i class=\"bi bi-stop-fill\" {Scope}></i>\n");
        builder.OpenElement(53, "span");
        builder.AddAttribute(54, "class", "visually-hidden");
        builder.AddAttribute(55, Scope);
        builder.AddContent(56, Localizer.Get("Stop scanning"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement(); // actions
        builder.CloseElement(); // stage

        // Any non-null key produces a warning alert below the stage.
        if (errorKey != null)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "alert alert-warning mb-0 mt-2 py-2 small");
            builder.AddAttribute(59, "role", "alert");
            builder.AddAttribute(60, Scope);

            // The settings shortcut needs both an exact match on the denied key and the service
            // reporting that it can open settings; otherwise the key is localized and shown as
            // plain text.
            if (errorKey == PermissionDeniedKey && ScanMode.CanOpenPermissionSettings)
            {
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "fw-semibold");
                builder.AddAttribute(63, Scope);
                builder.AddContent(64, Localizer.Get("Camera permission is required."));
                builder.CloseElement();
                builder.AddMarkupContent(65, "\n");
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "mt-1");
                builder.AddAttribute(68, Scope);
                builder.AddContent(69, Localizer.Get("To scan with the camera, turn on the Camera permission: Settings > Apps > EvtaVex > Permissions > Camera."));
                builder.CloseElement();
                builder.AddMarkupContent(70, "\n");
                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "type", "button");
                builder.AddAttribute(73, "class", "btn btn-sm btn-outline-secondary mt-2");
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSettingsAsync));
                builder.AddAttribute(75, Scope);
                builder.AddMarkupContent(76, $"<i class=\"bi bi-gear me-1\" {Scope}></i>");
                builder.AddContent(77, Localizer.Get("Open settings"));
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(78, Localizer.Get(errorKey));
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task OpenSettingsAsync() => await ScanMode.OpenPermissionSettingsAsync();

    /// <summary>
    /// Recomputes the effective flag on each parameter pass; with TorchSupported true but the
    /// camera idle, this yields false.
    /// </summary>
    protected override void OnParametersSet()
        => torchSupported = TorchSupported && started;

    private async Task StartAsync()
    {
        // Clears the previous error so the alert disappears when the user retries.
        errorKey = null;
        // Created on first use and reused across Start/Stop cycles — the JS callback needs a
        // stable reference for the lifetime of this component.
        selfRef ??= DotNetObjectReference.Create(this);

        try
        {
            // The JS result is deserialized into StartResult; selfRef lets the module call
            // OnCodeScannedAsync back on this instance.
            var result = await JS.InvokeAsync<StartResult>($"{Js}.start", videoEl, selfRef);
            // The property pattern also rejects a null result, which then falls through to the
            // switch below with a null Error.
            if (result is { Ok: true })
            {
                started = true;
                torchSupported = TorchSupported;
                return;
            }
            // Maps the JS error code to a message key. For example, "denied" becomes
            // PermissionDeniedKey and enables the settings shortcut, while null or an unknown code
            // becomes "Could not start the camera".
            errorKey = result?.Error switch
            {
                "denied"   => PermissionDeniedKey,
                "nocamera" => "No rear camera on this device",
                "insecure" => "Camera is not available in this app version",
                _          => "Could not start the camera",
            };
        }
        catch (JSException) { errorKey = "Could not start the camera"; }
        catch (InvalidOperationException) { /* prerender */ }
    }

    private async Task StopAsync()
    {
        // Flags are reset before the JS call, so the panel returns to idle even if stop throws.
        started = false;
        torchOn = false;
        try { await JS.InvokeVoidAsync($"{Js}.stop"); } catch (JSException) { } catch (InvalidOperationException) { }
    }

    private async Task ToggleTorchAsync()
    {
        try
        {
            // Passes the desired state; torchOn flips only when JS reports success, and a false
            // result hides the torch button.
            if (await JS.InvokeAsync<bool>($"{Js}.torch", !torchOn))
                torchOn = !torchOn;
            else
                torchSupported = false;
        }
        catch (JSException) { torchSupported = false; }
        catch (InvalidOperationException) { /* prerender */ }
    }

    [JSInvokable]
    public async Task OnCodeScannedAsync(string text)
    {
        // Blank or whitespace text is dropped, so OnScanned only receives non-empty codes.
        if (string.IsNullOrWhiteSpace(text)) return;
        await OnScanned.InvokeAsync(text);
    }

    public async ValueTask DisposeAsync()
    {
        // Every exception is swallowed so disposal always reaches the reference release below.
        try { await JS.InvokeVoidAsync($"{Js}.stop"); } catch { }
        // selfRef is null when start was never attempted, hence the null-conditional call.
        selfRef?.Dispose();
    }
}
