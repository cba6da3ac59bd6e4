using Microsoft.JSInterop;

namespace EvtaVex.Shared.Services.Scanning
{
    /// <summary>How the scan page takes barcodes: a keyboard wedge scanner typing into the input, or the camera.</summary>
    public enum ScanInputMode
    {
        Wedge,
        Camera,
    }

    /// <summary>Where one read came from.</summary>
    public enum ScanSource
    {
        Keyboard,
        Camera,
    }

    /// <summary>What the device offers, as the page's script reports it.</summary>
    public sealed class ScanCapabilities
    {
        public bool HasTorch { get; set; }
        /// <summary>Touch screen: the wedge input then keeps the on-screen keyboard closed.</summary>
        public bool CoarsePointer { get; set; }
    }

    /// <summary>
    /// The scan page's input mode over the host's scanner source and camera permission. Wedge is the
    /// default; the camera is offered only when the host has an in-page scanner, and is switched on
    /// only after <see cref="TryEnableCameraAsync"/> succeeds (from a click).
    /// </summary>
    public sealed class ScanModeService
    {
        private readonly IBarcodeScanner scanner;
        private readonly ICameraPermission permission;
        private readonly IJSRuntime js;
        private bool initialized;

        public ScanModeService(IBarcodeScanner scanner, ICameraPermission permission, IJSRuntime js)
        {
            this.scanner = scanner;
            this.permission = permission;
            this.js = js;
        }

        public event Action? Changed;

        public ScanInputMode Mode { get; private set; } = ScanInputMode.Wedge;

        public bool ShowCameraOption => scanner.Kind != ScannerKind.None;

        /// <summary>True once the camera permission was granted in this session.</summary>
        public bool CameraAvailable { get; private set; }

        public bool CanOpenPermissionSettings => permission.IsAppManaged;

        public ScanCapabilities Capabilities { get; private set; } = new();

        /// <summary>Reads the device's capabilities once; without script (prerender) the defaults stay.</summary>
        public async Task EnsureInitializedAsync()
        {
            if (initialized) return;
            initialized = true;
            try
            {
                Capabilities = await js.InvokeAsync<ScanCapabilities?>("alsanexScan.capabilities") ?? new();
            }
            catch (JSException) { }
            catch (InvalidOperationException) { }
        }

        public async Task<bool> TryEnableCameraAsync()
        {
            if (!ShowCameraOption) return false;
            CameraAvailable = await permission.EnsureGrantedAsync();
            return CameraAvailable;
        }

        /// <summary>The camera is taken only when it is available; otherwise the mode stays as it was.</summary>
        public Task SetModeAsync(ScanInputMode mode)
        {
            if (mode == ScanInputMode.Camera && !(ShowCameraOption && CameraAvailable)) return Task.CompletedTask;
            if (Mode != mode)
            {
                Mode = mode;
                Changed?.Invoke();
            }
            return Task.CompletedTask;
        }

        public Task OpenPermissionSettingsAsync() => permission.OpenSettingsAsync();

        /// <summary>A short beep and vibration after a camera read: one tone for a good read, another for a refused one.</summary>
        public async Task FeedbackAsync(bool ok)
        {
            try { await js.InvokeVoidAsync("alsanexScan.feedback", ok); }
            catch (JSException) { }
            catch (InvalidOperationException) { }
        }
    }
}
