namespace EvtaVex.Shared.Services.Scanning
{
    /// <summary>Used when no scanner source is active. Scans nothing.</summary>
    public sealed class NullBarcodeScanner : IBarcodeScanner
    {
        /// <summary>
        /// Reports None so callers can tell no source is active.
        /// </summary>
        public ScannerKind Kind => ScannerKind.None;
    }
}
