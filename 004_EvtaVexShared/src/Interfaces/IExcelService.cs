using System.Data;
using EvtaVex.Shared.Model;

namespace EvtaVex.Shared.Interfaces;

/// <summary>
/// Builds the .xlsx documents and reports. Each export returns the workbook's bytes, or null on a
/// failure, whose message is then in <see cref="LastError"/>.
/// </summary>
public interface IExcelService
{
    string LastError { get; }

    Task<byte[]> ExportCekiListToExcelAsync(LoadingListMaster master);
    Task<byte[]> ExportYuklemeListesiToExcelAsync(LoadingListMaster master);
    Task<byte[]> ExportLoadingListToExcelAsync(LoadingListMaster master);
    Task<byte[]> ExportPackageLabelToExcelAsync(PackingListMaster master);
    Task<byte[]> ExportPackingListToExcelAsync(PackingListMaster master);
    Task<byte[]> ExportSimpleListToBytesAsync(DataTable data, string title);
    Task<byte[]> ExportSalesReportToExcelAsync(List<CustomerOrder> orders);
    Task<byte[]> ExportSevkEmriReportToExcelAsync(List<SevkEmriMaster> items);
    Task<byte[]> ExportYuklemeEmriReportToExcelAsync(List<YuklemeEmriMaster> items);
    Task<byte[]> ExportDespatchToExcelAsync(DespatchNoteMaster d);
}
