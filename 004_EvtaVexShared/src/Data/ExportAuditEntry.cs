namespace EvtaVex.Shared.Data;

/// <summary>One row of the Excel export audit log (ExportAuditLog); CreatedAt is UTC.</summary>
public record ExportAuditEntry(long LogId, string UserEmail, string Scope, string Outcome, int RowCount, DateTime CreatedAt);
