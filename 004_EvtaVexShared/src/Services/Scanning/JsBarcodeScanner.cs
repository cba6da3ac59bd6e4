using System.Threading.Tasks;

namespace EvtaVex.Shared.Services.Scanning
{
    /// <summary>In-page scanner source.</summary>
    public sealed class JsBarcodeScanner : IBarcodeScanner
    {
        /// <summary>
        /// InPage marks the source that runs inside the page.
        /// </summary>
        public ScannerKind Kind => ScannerKind.InPage;
    }

    /// <summary>Browser runtime has no permission API for the camera → pass through.</summary>
    public sealed class BrowserCameraPermission : ICameraPermission
    {
        /// <summary>
        /// Always reports granted; the browser's own prompt decides camera access.
        /// </summary>
        public Task<bool> EnsureGrantedAsync() => Task.FromResult(true);
        /// <summary>
        /// False: there is no app settings screen, and OpenSettingsAsync does nothing.
        /// </summary>
        public bool IsAppManaged => false;
        public Task OpenSettingsAsync() => Task.CompletedTask;
    }
}
