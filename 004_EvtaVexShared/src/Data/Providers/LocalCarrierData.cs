/*
 * Forwards carrier listing, save and delete for a company to DataLite one to one; optional code
 * and name filters go through as given, and writes return DataLite's flag and message without
 * LocalWrite.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Local variant of <see cref="ICarrierData"/> over DataLite.</summary>
    public sealed class LocalCarrierData : ICarrierData
    {
        public Task<List<Carrier>> GetCarriersAsync(string companyId, string? code = null, string? name = null) =>
            DataLite.GetCarriersAsync(companyId, code, name);

        public Task<(bool Success, string Message)> SaveCarrierAsync(Carrier c) => DataLite.SaveCarrierAsync(c);

        public Task<(bool Success, string Message)> DeleteCarrierAsync(string carrierCode, string companyId) =>
            DataLite.DeleteCarrierAsync(carrierCode, companyId);
    }
}
