using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// <see cref="IStockData"/> over DataLite. There is no cloud variant: it is registered as
    /// is, in both modes.
    /// </summary>
    public sealed class LocalStockData : IStockData
    {
        public Task<List<StockCard>> GetProductsAsync(string companyId, string? stokKodu = null, string? stokAdi = null) =>
            DataLite.GetProductsAsync(companyId, stokKodu, stokAdi);

        public Task<(bool ok, string err)> SaveProductAsync(StockCard p) => DataLite.SaveProductAsync(p);

        public Task<(bool ok, string err)> DeleteProductAsync(string stokKodu, string companyId) =>
            DataLite.DeleteProductAsync(stokKodu, companyId);

        public async Task<(bool ok, string err)> UpdateStockCardGuideAsync(string productCode, string companyId, string guideRef) =>
            await DataLite.UpdateStockCardGuideAsync(productCode, companyId, guideRef);
    }
}
