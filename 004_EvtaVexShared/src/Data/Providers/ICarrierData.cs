/*
 * Contract for carrier records, resolved to RoutedCarrierData, with LocalCarrierData and
 * ApiCarrierData registered beside it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Carriers (taşıyıcılar) named on despatch notes.</summary>
    public interface ICarrierData
    {
        /// <summary>
        /// Both code and name are optional filters.
        /// </summary>
        Task<List<Carrier>> GetCarriersAsync(string companyId, string? code = null, string? name = null);
        Task<(bool Success, string Message)> SaveCarrierAsync(Carrier c);
        Task<(bool Success, string Message)> DeleteCarrierAsync(string carrierCode, string companyId);
    }
}
