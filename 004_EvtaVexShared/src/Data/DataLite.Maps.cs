using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using EvtaVex.Shared.Helper;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data
{
    public partial class DataLite
    {
        /// <summary>
        /// Units measured by weight or volume, whose package count comes from the second quantity
        /// (the same units as Enumeration.IsFloatBirim).
        /// </summary>
        private static readonly ISet<string> _weightVolumeUnits =
            new HashSet<string>(Enumeration.BirimKodlar.Where(Enumeration.IsFloatBirim), StringComparer.OrdinalIgnoreCase);

        /// <summary>The column as a double; 0 when it is missing or NULL.</summary>
        private static double DblOr(DbDataReader r, string col) =>
            HasColumn(r, col) && r[col] is not DBNull ? Convert.ToDouble(r[col], CultureInfo.InvariantCulture) : 0d;

        /// <summary>The column as an int; 0 when it is missing or NULL.</summary>
        private static int IntOr(DbDataReader r, string col) =>
            HasColumn(r, col) && r[col] is not DBNull ? Convert.ToInt32(r[col], CultureInfo.InvariantCulture) : 0;

        private static string TextOr(DbDataReader r, string col) =>
            HasColumn(r, col) && r[col] is not DBNull ? Convert.ToString(r[col], CultureInfo.InvariantCulture) ?? string.Empty : string.Empty;

        /// <summary>A stored yyyy-MM-dd date text as a date; null when empty or not a date.</summary>
        private static DateTime? DateOr(DbDataReader r, string col) =>
            DateTime.TryParse(TextOr(r, col), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

        /// <summary>Maps a DespatchNotes row with the carrier name, plate and driver joined in.</summary>
        private static DespatchNoteMaster MapDespatchHeader(DbDataReader r) => new()
        {
            DespatchNo = TextOr(r, "despatch_no"),
            DespatchDate = DateOr(r, "despatch_date") ?? DateTime.MinValue,
            ActualDespatchDate = DateOr(r, "actual_despatch_date"),
            ActualDespatchTime = TextOr(r, "actual_despatch_time"),
            CustomerCode = TextOr(r, "customer_code"),
            CustomerName = TextOr(r, "customer_name"),
            BranchCode = TextOr(r, "branch_code"),
            BranchName = TextOr(r, "branch_name"),
            DeliveryAddress = TextOr(r, "delivery_address"),
            CarrierCode = TextOr(r, "carrier_code"),
            CarrierName = TextOr(r, "carrier_name"),
            VehiclePlate = TextOr(r, "vehicle_plate"),
            DriverName = TextOr(r, "driver_name"),
            TotalNetWeight = DblOr(r, "total_net_weight"),
            TotalGrossWeight = DblOr(r, "total_gross_weight"),
            TotalCbm = DblOr(r, "total_cbm"),
            TotalPkgQty = IntOr(r, "total_pkg_qty"),
            Currency = TextOr(r, "currency"),
            ExchangeRate = DblOr(r, "exchange_rate"),
            PriceIncludesVat = IntOr(r, "price_includes_vat") == 1,
            DiscountRate = DblOr(r, "discount_rate"),
            Subtotal = DblOr(r, "subtotal"),
            DiscountTotal = DblOr(r, "discount_total"),
            VatTotal = DblOr(r, "vat_total"),
            GrandTotal = DblOr(r, "grand_total"),
            Notes = TextOr(r, "notes"),
            Status = TextOr(r, "status"),
            Ettn = TextOr(r, "ettn"),
            CompanyId = TextOr(r, CompanyColumn),
        };

        /// <summary>Maps a DespatchNoteLines row; Id is its line_no.</summary>
        private static DespatchNoteLine MapDespatchLine(DbDataReader r) => new()
        {
            Id = IntOr(r, "line_no"),
            DespatchNo = TextOr(r, "despatch_no"),
            LoadingNo = TextOr(r, "loading_no"),
            LoadingLine = IntOr(r, "loading_line"),
            ShipmentNo = TextOr(r, "shipment_no"),
            ShipmentLine = IntOr(r, "shipment_line"),
            OrderNo = TextOr(r, "order_no"),
            OrderLine = IntOr(r, "order_line"),
            CustomerCode = TextOr(r, "customer_code"),
            CustomerName = TextOr(r, "customer_name"),
            ProductCode = TextOr(r, "product_code"),
            ProductName = TextOr(r, "product_name"),
            Quantity = DblOr(r, "quantity"),
            InvoicedQty = DblOr(r, "invoiced_qty"),
            Unit = TextOr(r, "unit"),
            UnitPrice = DblOr(r, "unit_price"),
            DiscountRate = DblOr(r, "discount_rate"),
            LineDiscount = DblOr(r, "line_discount"),
            VatRate = DblOr(r, "vat_rate"),
            LineVat = DblOr(r, "line_vat"),
            LineSubtotal = DblOr(r, "line_subtotal"),
            LineTotal = DblOr(r, "line_total"),
            PkgQty = IntOr(r, "pkg_qty"),
            NetWeight = DblOr(r, "net_weight"),
            GrossWeight = DblOr(r, "gross_weight"),
            Cbm = DblOr(r, "cbm"),
            Description = TextOr(r, "description"),
        };

        /// <summary>
        /// A product's size as width x length x height and unit, e.g. "120x80x75 cm", from the
        /// dim_width, dim_length, dim_height and dim_unit columns; empty when no dimension is set.
        /// </summary>
        private static string DimSize(DbDataReader r)
        {
            double w = DblOr(r, "dim_width"), l = DblOr(r, "dim_length"), h = DblOr(r, "dim_height");
            if (w == 0 && l == 0 && h == 0) return string.Empty;
            return string.Join("x", new[] { w, l, h }.Select(v => v.ToString("0.##", CultureInfo.InvariantCulture)))
                + " " + TextOr(r, "dim_unit");
        }
    }
}
