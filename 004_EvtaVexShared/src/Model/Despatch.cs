/*
 * Defines the data shape of a despatch note: a header keyed by its string DespatchNo, carrying
 * customer, carrier, currency, discount, VAT and total fields, plus a list of line records. Each
 * line repeats the DespatchNo and carries its own loading, shipment and order references,
 * quantities, pricing and per-unit weights and CBM. The classes hold data only. The header and its
 * lines are tied together only by that shared string value, so code that fills Lines must keep the
 * two matching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace EvtaVex.Shared.Model
{
    public class DespatchNoteMaster
    {
        [Key]
        public string DespatchNo { get; set; } = null!;

        public DateTime DespatchDate { get; set; }
        public DateTime? ActualDespatchDate { get; set; }
        /// <summary>
        /// The actual despatch time is kept as free text apart from ActualDespatchDate, so nothing
        /// here checks its format or combines the two.
        /// </summary>
        public string? ActualDespatchTime { get; set; }

        public string CustomerCode { get; set; } = null!;
        public string CustomerName { get; set; } = null!;
        public string? BranchCode { get; set; }
        public string? BranchName { get; set; }
        public string? DeliveryAddress { get; set; }

        public string? CarrierCode { get; set; }
        public string? CarrierName { get; set; }
        public string? VehiclePlate { get; set; }
        public string? DriverName { get; set; }

        public string? Currency { get; set; }
        /// <summary>
        /// Defaults to 1 rather than 0, so a header whose rate is never set keeps its amounts
        /// unchanged when they are multiplied by this rate.
        /// </summary>
        public double ExchangeRate { get; set; } = 1;

        /// <summary>General discount rate applied to every line.</summary>
        public double DiscountRate { get; set; }

        /// <summary>When true, line prices already include VAT.</summary>
        public bool PriceIncludesVat { get; set; }

        public string? Notes { get; set; }

        /// <summary>Header totals, recomputed from the lines on save; weights and CBM are not rounded.</summary>
        public double TotalNetWeight { get; set; }
        public double TotalGrossWeight { get; set; }
        public double TotalCbm { get; set; }
        /// <summary>
        /// Unlike the other totals, the package count is an integer, matching the int PkgQty on
        /// each line.
        /// </summary>
        public int TotalPkgQty { get; set; }
        public double Subtotal { get; set; }
        public double DiscountTotal { get; set; }
        public double VatTotal { get; set; }
        public double GrandTotal { get; set; }

        /// <summary>e-Despatch (e-Irsaliye / Despatch Advice) UUID.</summary>
        public string? Ettn { get; set; }

        public string CompanyId { get; set; } = null!;

        /// <summary>
        /// Status is a plain string starting at "draft", so any value is accepted and none are
        /// checked here.
        /// </summary>
        public string Status { get; set; } = "draft";

        /// <summary>
        /// Starts as an empty list, so a new header can be iterated or appended to without a null
        /// check.
        /// </summary>
        public List<DespatchNoteLine> Lines { get; set; } = new();
    }

    public class DespatchNoteLine
    {
        [Key]
        public int Id { get; set; }
        public string DespatchNo { get; set; } = null!;
        public string? LoadingNo { get; set; }
        public int LoadingLine { get; set; }
        public string CustomerCode { get; set; } = null!;
        public string CustomerName { get; set; } = null!;
        public string ProductCode { get; set; } = null!;
        public string ProductName { get; set; } = null!;
        public string? ShipmentNo { get; set; }
        public int ShipmentLine { get; set; }
        public string? OrderCode { get; set; }
        public string? OrderNo { get; set; }
        public int OrderLine { get; set; }

        /// <summary>Unit code of the order line (unit1), e.g. "Adet".</summary>
        public string? Unit { get; set; }
        public double Quantity { get; set; }
        /// <summary>
        /// The invoiced quantity is stored apart from Quantity, so a line can hold a partial
        /// invoice against what was despatched.
        /// </summary>
        public double InvoicedQty { get; set; }
        public double UnitPrice { get; set; }
        public double DiscountRate { get; set; }
        public double LineDiscount { get; set; }
        public double VatRate { get; set; }
        public double LineVat { get; set; }
        public double LineSubtotal { get; set; }
        public double LineTotal { get; set; }
        public int PkgQty { get; set; }
        /// <summary>Per-unit weights and CBM of the loading line.</summary>
        public double NetWeight { get; set; }
        public double GrossWeight { get; set; }
        public double Cbm { get; set; }
        public string? Description { get; set; }
        public string? WarehouseCode { get; set; }

        public string? BirimTanim1 { get; set; }
        public double CarpanPayda1 { get; set; }
        public string? BirimTanim2 { get; set; }
        public double CarpanPayda2 { get; set; }
    }
}
