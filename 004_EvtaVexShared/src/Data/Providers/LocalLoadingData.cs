/*
 * Routes loading-order list, count, detail, delete and existence checks to DataLite unchanged. The
 * list and count take the same filter set, so a pager can pair them. CheckIfYuklemeExists has one
 * overload for a whole shipment and one for a single shipment line. None of the members goes
 * through LocalWrite, so results keep DataLite's int or tuple shapes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Local variant of <see cref="ILoadingData"/> over DataLite.</summary>
    public sealed class LocalLoadingData : ILoadingData
    {
        /// <summary>
        /// orderNo and productName are optional, while branch must be supplied; pass the same
        /// values to CountYuklemeListesiAsync so the total matches the pages.
        /// </summary>
        public Task<List<YuklemeEmriMaster>> GetYuklemeListesiAsync(
            int pageNumber, int pageSize, string? loadingNo, string? shipmentNo, string? customerName,
            string branch, string? orderNo = null, string? productName = null) =>
            DataLite.GetYuklemeListesiAsync(pageNumber, pageSize, loadingNo, shipmentNo, customerName, branch, orderNo, productName);

        public Task<int> CountYuklemeListesiAsync(
            string? loadingNo, string? shipmentNo, string? customerName, string branch,
            string? orderNo = null, string? productName = null) =>
            DataLite.CountYuklemeListesiAsync(loadingNo, shipmentNo, customerName, branch, orderNo, productName);

        public Task<List<YuklemeEmriDetay>> GetYuklemeEmriDetaylariAsync(YuklemeEmriMaster master) =>
            DataLite.GetYuklemeEmriDetaylariAsync(master);

        public Task<int> DeleteYuklemeEmriAsync(YuklemeEmriMaster yuklemeEmri) => DataLite.DeleteYuklemeEmriAsync(yuklemeEmri);

        public Task<int> CheckIfYuklemeExists(string shipmentNo) => DataLite.CheckIfYuklemeExists(shipmentNo);

        public Task<int> CheckIfYuklemeExists(string shipmentNo, int shipmentLine) =>
            DataLite.CheckIfYuklemeExists(shipmentNo, shipmentLine);

        public Task<List<YuklemeEmriDetay>> GetAllLoadingOrderLinesAsync(string companyId) =>
            DataLite.GetAllLoadingOrderLinesAsync(companyId);

        public Task<LoadingListInfo> GetLoadingListInfoAsync(string orderNo, int orderLine) =>
            DataLite.GetLoadingListInfoAsync(orderNo, orderLine);

        /// <summary>
        /// imagePath is nullable and handed on as given.
        /// </summary>
        public async Task<(bool success, string error)> UpdateLoadingLineImageAsync(string loadingNo, int loadingLine, string companyId, string? imagePath) =>
            await DataLite.UpdateLoadingLineImageAsync(loadingNo, loadingLine, companyId, imagePath);
    }
}
