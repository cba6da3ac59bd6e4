/*
 * Contract for despatch notes, resolved to RoutedDespatchData. Besides the note's own save, delete
 * and reads, two queries list loading orders and their lines by loadingNo for use on a despatch.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>Despatch notes (e-irsaliye) built from loading orders.</summary>
    public interface IDespatchData
    {
        /// <summary>
        /// The returned tuple also carries DespatchNo. Delete takes userId as well.
        /// </summary>
        Task<(bool Success, string Message, string DespatchNo)> SaveDespatchNoteAsync(DespatchNoteMaster m, string userId);
        Task<(bool Success, string Message)> DeleteDespatchNoteAsync(string despatchNo, string companyId, string userId);
        Task<List<DespatchNoteMaster>> GetDespatchNotesAsync(string companyId, string? no = null, string? customerName = null, string? status = null);
        /// <summary>
        /// The result is nullable, so callers must handle a missing note.
        /// </summary>
        Task<DespatchNoteMaster?> GetDespatchNoteAsync(string companyId, string despatchNo);
        Task<List<YuklemeEmriMaster>> GetLoadingOrdersForDespatchAsync(string companyId);
        Task<List<DespatchNoteLine>> GetDespatchableLinesAsync(string companyId, string loadingNo);
    }
}
