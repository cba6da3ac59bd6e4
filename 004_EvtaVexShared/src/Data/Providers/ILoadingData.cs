/*
 * Contract for loading orders and their lines, resolved to RoutedLoadingData. The paged list and
 * its count take the same filters apart from paging. Lines are fetched by passing the master
 * record itself, not its number.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Loading orders (yükleme emirleri) and their lines.</summary>
    public interface ILoadingData
    {
        Task<List<YuklemeEmriMaster>> GetYuklemeListesiAsync(
            int pageNumber, int pageSize, string? loadingNo, string? shipmentNo, string? customerName,
            string branch, string? orderNo = null, string? productName = null);
        /// <summary>
        /// Takes the list call's filters minus pageNumber and pageSize, so both can be called with
        /// one filter set.
        /// </summary>
        Task<int> CountYuklemeListesiAsync(
            string? loadingNo, string? shipmentNo, string? customerName, string branch,
            string? orderNo = null, string? productName = null);
        Task<List<YuklemeEmriDetay>> GetYuklemeEmriDetaylariAsync(YuklemeEmriMaster master);
        Task<int> DeleteYuklemeEmriAsync(YuklemeEmriMaster yuklemeEmri);
        /// <summary>Loading lines of a shipment order; -1 when it could not be read.</summary>
        Task<int> CheckIfYuklemeExists(string shipmentNo);
        /// <summary>
        /// This overload narrows the check to one shipmentLine of the shipment.
        /// </summary>
        Task<int> CheckIfYuklemeExists(string shipmentNo, int shipmentLine);
        Task<List<YuklemeEmriDetay>> GetAllLoadingOrderLinesAsync(string companyId);
        Task<LoadingListInfo> GetLoadingListInfoAsync(string orderNo, int orderLine);
        /// <summary>
        /// imagePath is nullable, so a call may pass null in place of a path.
        /// </summary>
        Task<(bool success, string error)> UpdateLoadingLineImageAsync(string loadingNo, int loadingLine, string companyId, string? imagePath);
    }
}
