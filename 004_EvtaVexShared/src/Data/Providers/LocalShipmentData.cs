/*
 * Handles shipment orders and loading saves against DataLite. The three list-changing writes,
 * creating a packing list, saving a loading and deleting a packing list, run through LocalWrite,
 * so an over-shipment or over-loading raised by DataLite arrives as a SaveResult carrying the
 * exception's code. Deleting a shipment order instead answers an int straight from DataLite.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// <see cref="IShipmentData"/> over DataLite. There is no cloud variant: it is registered
    /// as is, in both modes.
    /// </summary>
    public sealed class LocalShipmentData : IShipmentData
    {
        /// <summary>
        /// List and count take the same shipment number, customer name and branch filters; pass
        /// identical values to both so the pager total matches.
        /// </summary>
        public Task<List<SevkEmriMaster>> GetNotShippedOrdersAsync(int pageNumber, int pageSize, string shipmentNo, string customerName, string branch) =>
            DataLite.GetNotShippedOrdersAsync(pageNumber, pageSize, shipmentNo, customerName, branch);

        public Task<int> CountNotShippedOrdersAsync(string shipmentNo, string customerName, string branch) =>
            DataLite.CountNotShippedOrdersAsync(shipmentNo, customerName, branch);

        /// <summary>
        /// Three detail reads exist, one keyed by shipment number and two by master record; each
        /// forwards to its own DataLite method.
        /// </summary>
        public Task<List<SevkEmriDetay>> GetShipmentDetails(string shipmentNo) => DataLite.GetShipmentDetails(shipmentNo);

        public Task<List<SevkEmriDetay>> GetShipmentDetailsAsync(SevkEmriMaster master) => DataLite.GetShipmentDetailsAsync(master);

        public Task<List<SevkEmriDetay>> GetSevkEmriDetaylariAsync(SevkEmriMaster master) => DataLite.GetSevkEmriDetaylariAsync(master);

        public Task<List<SevkEmriDetay>> GetAllShipmentOrderLinesAsync(string companyId) => DataLite.GetAllShipmentOrderLinesAsync(companyId);

        public Task<List<SevkEmriMaster>> GetSevkListesiAsync(int pageNumber, int pageSize, string shipmentNo, string customerName, string branch) =>
            DataLite.GetSevkListesiAsync(pageNumber, pageSize, shipmentNo, customerName, branch);

        public Task<int> CountSevkListesiAsync(string shipmentNo, string customerName, string branch) =>
            DataLite.CountSevkListesiAsync(shipmentNo, customerName, branch);

        public Task<SaveResult> SaveCekiListAsync(List<SevkEmriDetay> lines) =>
            LocalWrite.RunAsync(() => DataLite.SaveCekiListAsync(lines));

        public Task<int> DeleteSevkEmriAsync(SevkEmriMaster sevkEmri, string userId = "", string companyId = "") =>
            DataLite.DeleteSevkEmriAsync(sevkEmri, userId, companyId);

        /// <summary>
        /// notes defaults to empty; userId is required and handed on with the lines.
        /// </summary>
        public Task<SaveResult> SaveShipmentAsync(List<SevkEmriDetay> lines, string userId, string notes = "") =>
            LocalWrite.RunAsync(() => DataLite.SaveShipmentAsync(lines, userId, notes));

        public Task<SaveResult> DeleteCekiListAsync(string shipmentNo, string userId = "", string companyId = "") =>
            LocalWrite.RunAsync(() => DataLite.DeleteCekiListAsync(shipmentNo, userId, companyId));

        /// <summary>
        /// No translation happens here, so any sentinel DataLite returns reaches the caller as is.
        /// </summary>
        public Task<double> GetSevkMiktarAsync(string orderNo, int orderLine) => DataLite.GetSevkMiktarAsync(orderNo, orderLine);
    }
}
