/*
 * Implements the despatch-note data layer over HTTP, with one request per method through a client
 * from IDataApiClient. Save posts the note and returns the despatch number assigned in the reply.
 * Delete sends the note's keys and the user id in the query. Both map a reply keyed on Ok rather
 * than WriteResult's Success. The four read methods cover note lists, a single note, loading
 * orders, and despatchable lines for one loading number.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Remote/REST variant of the despatch-note data layer (<see cref="IDespatchData"/>).
    /// Each call is a single HTTP request to the data API — same pattern as
    /// ApiBranchData.
    /// </summary>
    public sealed class ApiDespatchData : IDespatchData
    {
        private readonly IDataApiClient _client;
        public ApiDespatchData(IDataApiClient client) { _client = client; }

        /// <summary>
        /// Inside this class the name SaveResult refers to this nested type. Besides Ok and Error,
        /// it carries the DespatchNo from the save reply.
        /// </summary>
        private sealed class SaveResult
        {
            public bool Ok { get; set; }
            public string Error { get; set; } = "";
            public string DespatchNo { get; set; } = "";
        }

        /// <summary>
        /// The note goes in the JSON body and the user id goes escaped in the query. With no parsed
        /// reply the result is (false, "", ""), so an empty DespatchNo also marks a save that
        /// returned nothing.
        /// </summary>
        public async Task<(bool Success, string Message, string DespatchNo)> SaveDespatchNoteAsync(DespatchNoteMaster m, string userId)
        {
            var c = await _client.GetAsync();
            using var resp = await c.PostAsJsonAsync("api/data/despatch-note?userId=" + DataApiHttp.Esc(userId), m, DataApiHttp.Json);
            var r = await DataApiHttp.ReadDataAsync<SaveResult>(resp);
            return (r?.Ok ?? false, r?.Error ?? "", r?.DespatchNo ?? "");
        }

        private sealed class OkErrResult
        {
            public bool Ok { get; set; }
            public string Error { get; set; } = "";
        }

        /// <summary>
        /// Uses OkErrResult because this route answers with an Ok flag, not
        /// DataApiHttp.WriteResult.
        /// </summary>
        public async Task<(bool Success, string Message)> DeleteDespatchNoteAsync(string despatchNo, string companyId, string userId)
        {
            var c = await _client.GetAsync();
            var url = $"api/data/despatch-note?despatchNo={DataApiHttp.Esc(despatchNo)}&companyId={DataApiHttp.Co()}&userId={DataApiHttp.Esc(userId)}";
            using var resp = await c.DeleteAsync(url);
            var r = await DataApiHttp.ReadDataAsync<OkErrResult>(resp);
            // A missing reply gives Success false and an empty Message.
            return (r?.Ok ?? false, r?.Error ?? "");
        }

        private sealed class MasterList { public List<DespatchNoteMaster> Items { get; set; } = new(); }

        /// <summary>
        /// Number, customer name and status are each optional filters appended through
        /// DataApiHttp.Opt.
        /// </summary>
        public async Task<List<DespatchNoteMaster>> GetDespatchNotesAsync(string companyId, string? no = null, string? customerName = null, string? status = null)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<MasterList>(c,
                "api/data/despatch-notes?companyId=" + DataApiHttp.Co() +
                DataApiHttp.Opt("no", no) + DataApiHttp.Opt("customerName", customerName) + DataApiHttp.Opt("status", status));
            return r?.Items ?? new();
        }

        private sealed class NoteResult { public DespatchNoteMaster? Note { get; set; } }

        /// <summary>
        /// Returns null both when no reply is parsed and when the reply carries no Note. Callers
        /// must handle null as not found.
        /// </summary>
        public async Task<DespatchNoteMaster?> GetDespatchNoteAsync(string companyId, string despatchNo)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<NoteResult>(c,
                "api/data/despatch-note-get?companyId=" + DataApiHttp.Co() + "&despatchNo=" + DataApiHttp.Esc(despatchNo));
            return r?.Note;
        }

        private sealed class LoadingList { public List<YuklemeEmriMaster> Items { get; set; } = new(); }

        /// <summary>
        /// Reads the YuklemeEmriMaster loading orders for the company. A missing reply gives an
        /// empty list.
        /// </summary>
        public async Task<List<YuklemeEmriMaster>> GetLoadingOrdersForDespatchAsync(string companyId)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<LoadingList>(c,
                "api/data/despatch-loading-orders?companyId=" + DataApiHttp.Co());
            return r?.Items ?? new();
        }

        private sealed class LineList { public List<DespatchNoteLine> Items { get; set; } = new(); }

        /// <summary>
        /// Lists despatchable lines for one loading number, which is escaped into the query. A
        /// missing reply gives an empty list.
        /// </summary>
        public async Task<List<DespatchNoteLine>> GetDespatchableLinesAsync(string companyId, string loadingNo)
        {
            var c = await _client.GetAsync();
            var r = await DataApiHttp.GetDataAsync<LineList>(c,
                "api/data/despatchable-lines?companyId=" + DataApiHttp.Co() + "&loadingNo=" + DataApiHttp.Esc(loadingNo));
            return r?.Items ?? new();
        }
    }
}
