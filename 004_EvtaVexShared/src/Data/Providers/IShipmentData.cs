using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Shipment orders (sevk emirleri / çeki listesi) and the loading save that draws on them.</summary>
    public interface IShipmentData
    {
        Task<List<SevkEmriMaster>> GetNotShippedOrdersAsync(int pageNumber, int pageSize, string shipmentNo, string customerName, string branch);
        Task<int> CountNotShippedOrdersAsync(string shipmentNo, string customerName, string branch);
        Task<List<SevkEmriDetay>> GetShipmentDetails(string shipmentNo);
        Task<List<SevkEmriDetay>> GetShipmentDetailsAsync(SevkEmriMaster master);
        Task<List<SevkEmriDetay>> GetSevkEmriDetaylariAsync(SevkEmriMaster master);
        Task<List<SevkEmriDetay>> GetAllShipmentOrderLinesAsync(string companyId);
        Task<List<SevkEmriMaster>> GetSevkListesiAsync(int pageNumber, int pageSize, string shipmentNo, string customerName, string branch);
        Task<int> CountSevkListesiAsync(string shipmentNo, string customerName, string branch);
        /// <summary>Creates a shipment order; OVER_SHIPMENT when a line exceeds its order.</summary>
        Task<SaveResult> SaveCekiListAsync(List<SevkEmriDetay> lines);
        Task<int> DeleteSevkEmriAsync(SevkEmriMaster sevkEmri, string userId = "", string companyId = "");
        /// <summary>Saves a loading order; OVER_LOADING when a line exceeds its shipment.</summary>
        Task<SaveResult> SaveShipmentAsync(List<SevkEmriDetay> lines, string userId, string notes = "");
        Task<SaveResult> DeleteCekiListAsync(string shipmentNo, string userId = "", string companyId = "");
        /// <summary>Shipped quantity of an order line; -1 when it could not be read.</summary>
        Task<double> GetSevkMiktarAsync(string orderNo, int orderLine);
    }
}
