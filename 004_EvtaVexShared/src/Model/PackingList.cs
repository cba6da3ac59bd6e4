/*
 * Plain data for a packing-list document: one master per shipment order with customer contact
 * fields and its rows, each row holding product, quantity, weights, volume, case and package
 * counts, without prices. PackingListInfo carries the per-order-line product and address details.
 */
namespace EvtaVex.Shared.Model
{
    /// <summary>Packing-list document header with its rows.</summary>
    public class PackingListMaster
    {
        public string ShipmentOrderCode { get; set; } = string.Empty;
        public string CustomerCode { get; set; } = string.Empty;
        public string CustomerName { get; set; } = string.Empty;
        public string POno { get; set; } = string.Empty;
        public string CustomerAddress { get; set; } = string.Empty;
        public string CustomerAddress2 { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string TradeLicenceNo { get; set; } = string.Empty;
        /// <summary>
        /// Starts empty, so rows can be added without a null check.
        /// </summary>
        public List<PackingList> PackingLists { get; set; } = new();
    }

    /// <summary>One packing-list row: a loaded line with its product details.</summary>
    public class PackingList
    {
        public string CustomerOrderCode { get; set; } = string.Empty;
        public string ItemCode { get; set; } = string.Empty;
        public string HSCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// A second description beside Description.
        /// </summary>
        public string DescriptionTR { get; set; } = string.Empty;
        public string UnitType { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string Size { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public double Quantity { get; set; }
        public double NetWeight { get; set; }
        public double GrossWeight { get; set; }
        public double Volume { get; set; }
        public int Case { get; set; }
        /// <summary>
        /// Total package count of the row.
        /// </summary>
        public int ToplamPaketAdedi { get; set; }
    }

    /// <summary>Product and customer details of an order line for the packing list.</summary>
    public class PackingListInfo
    {
        /// <summary>
        /// Has no price field, unlike LoadingListInfo.
        /// </summary>
        public string Model { get; set; } = string.Empty;
        public string HSCode { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string Size { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string ImagePath { get; set; } = string.Empty;
    }
}
