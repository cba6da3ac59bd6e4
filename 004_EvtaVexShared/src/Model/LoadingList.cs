/*
 * Plain data for a loading-list document: one master per shipment order with customer contact
 * fields and its rows, each row holding product, quantity, USD price, weights, volume and case
 * count. LoadingListInfo carries the per-order-line details that fill a row.
 */
namespace EvtaVex.Shared.Model
{
    /// <summary>Loading-list document header with its rows.</summary>
    public class LoadingListMaster
    {
        public string ShipmentOrderCode { get; set; } = string.Empty;
        public string CustomerCode { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public string PONo { get; set; } = string.Empty;
        public string CustomerAddress { get; set; } = string.Empty;
        public string CustomerAddress2 { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string TradeLicenceNo { get; set; } = string.Empty;
        /// <summary>
        /// Starts empty, so a new master can be filled without a null check.
        /// </summary>
        public List<LoadingList> LoadingLists { get; set; } = new();
    }

    /// <summary>One loading-list row: a loaded line with its product and price.</summary>
    public class LoadingList
    {
        public string CustomerOrderNo { get; set; } = string.Empty;
        public string PONo { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public string ItemCode { get; set; } = string.Empty;
        public string HSCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string Size { get; set; } = string.Empty;
        public string Finish { get; set; } = string.Empty;
        public string Fabric { get; set; } = string.Empty;
        public string DescriptionFabric { get; set; } = string.Empty;
        public string UnitType { get; set; } = string.Empty;
        public string CustomerCode { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public string StockCode { get; set; } = string.Empty;
        public string StockName { get; set; } = string.Empty;
        public double Quantity { get; set; }
        /// <summary>
        /// A double, not decimal, and multiplied by Quantity below.
        /// </summary>
        public double UnitPriceUSD { get; set; }
        /// <summary>UnitPriceUSD × Quantity.</summary>
        public double TotalPriceUSD => UnitPriceUSD * Quantity;
        public double NetWeight { get; set; }
        public double GrossWeight { get; set; }
        public double Volume { get; set; }
        public int Case { get; set; }
    }

    /// <summary>Product details, PO number and unit price of an order line for the loading list.</summary>
    public class LoadingListInfo
    {
        public string ItemCode { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string HSCode { get; set; } = string.Empty;
        public string PONo { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public string Size { get; set; } = string.Empty;
        /// <summary>
        /// A double like UnitPriceUSD above, ready to be copied into a row.
        /// </summary>
        public double UnitPrice { get; set; }
    }
}
