namespace EvtaVex.Shared.Services.Scanning
{
    /// <summary>Where barcode reads come from on this host.</summary>
    public enum ScannerKind
    {
        /// <summary>No camera source: only a keyboard wedge scanner types into the page.</summary>
        None,
        /// <summary>The camera runs inside the page (alsanexScan in the host page's script).</summary>
        InPage,
    }

    /// <summary>The host's camera scanner source.</summary>
    public interface IBarcodeScanner
    {
        ScannerKind Kind { get; }
    }

    /// <summary>Camera permission as the host grants it.</summary>
    public interface ICameraPermission
    {
        /// <summary>Asks for the camera when the host manages the permission; true when it may be used.</summary>
        Task<bool> EnsureGrantedAsync();

        /// <summary>True when the app (not the browser) holds the permission and has a settings screen for it.</summary>
        bool IsAppManaged { get; }

        Task OpenSettingsAsync();
    }
}
