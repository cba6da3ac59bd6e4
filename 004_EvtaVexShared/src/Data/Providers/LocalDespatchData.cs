/*
 * Serves despatch notes from DataLite: saving or deleting a note on behalf of a user, reading
 * notes with optional filters, and finding loading orders and their lines for despatch. Writes
 * return DataLite's tuples directly, not a SaveResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Local variant of <see cref="IDespatchData"/> over DataLite.</summary>
    public sealed class LocalDespatchData : IDespatchData
    {
        /// <summary>
        /// The third tuple item gives the caller the despatch number DataLite reports for the saved
        /// note.
        /// </summary>
        public async Task<(bool Success, string Message, string DespatchNo)> SaveDespatchNoteAsync(DespatchNoteMaster m, string userId) =>
            await DataLite.SaveDespatchNoteAsync(m, userId);

        public async Task<(bool Success, string Message)> DeleteDespatchNoteAsync(string despatchNo, string companyId, string userId) =>
            await DataLite.DeleteDespatchNoteAsync(despatchNo, companyId, userId);

        public Task<List<DespatchNoteMaster>> GetDespatchNotesAsync(string companyId, string? no = null, string? customerName = null, string? status = null) =>
            DataLite.GetDespatchNotesAsync(companyId, no, customerName, status);

        public Task<DespatchNoteMaster?> GetDespatchNoteAsync(string companyId, string despatchNo) =>
            DataLite.GetDespatchNoteAsync(companyId, despatchNo);

        public Task<List<YuklemeEmriMaster>> GetLoadingOrdersForDespatchAsync(string companyId) =>
            DataLite.GetLoadingOrdersForDespatchAsync(companyId);

        /// <summary>
        /// Lines are asked for one loading number at a time within a company.
        /// </summary>
        public Task<List<DespatchNoteLine>> GetDespatchableLinesAsync(string companyId, string loadingNo) =>
            DataLite.GetDespatchableLinesAsync(companyId, loadingNo);
    }
}
