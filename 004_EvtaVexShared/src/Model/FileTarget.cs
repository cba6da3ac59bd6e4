namespace EvtaVex.Shared.Model
{
    /// <summary>
    /// The record an uploaded file's reference is written to: a stock card's image or guide, or a
    /// shipment or loading line's image. Key1 is the code or order number, Key2 the line.
    /// </summary>
    public sealed record FileTarget(string Entity, string Key1, int Key2 = 0)
    {
        public static FileTarget ForStockImage(string productCode) => new("stock-image", productCode);

        public static FileTarget ForStockGuide(string productCode) => new("stock-guide", productCode);

        public static FileTarget ForShipmentLine(string shipmentNo, int line) => new("shipment-line-image", shipmentNo, line);

        public static FileTarget ForLoadingLine(string loadingNo, int line) => new("loading-line-image", loadingNo, line);
    }
}
