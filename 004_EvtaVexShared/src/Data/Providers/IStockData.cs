/*
 * Contract for stock cards scoped by company id: a list read that can be filtered by code and
 * name, save and delete, and a guide-reference update, each write answering an ok flag with error
 * text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Stock cards (products) and their guide reference.</summary>
    public interface IStockData
    {
        Task<List<StockCard>> GetProductsAsync(string companyId, string? stokKodu = null, string? stokAdi = null);
        Task<(bool ok, string err)> SaveProductAsync(StockCard p);
        Task<(bool ok, string err)> DeleteProductAsync(string stokKodu, string companyId);
        Task<(bool ok, string err)> UpdateStockCardGuideAsync(string productCode, string companyId, string guideRef);
    }
}
