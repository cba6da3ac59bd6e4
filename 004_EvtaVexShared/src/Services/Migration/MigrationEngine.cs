/*
 * Copies every catalog table from a source to a target, verifies the row counts, then copies
 * stored file objects. RunAsync counts the source rows of each table, prepares the target, and
 * then walks MigrationCatalog.Tables in order, calling CopyTableAsync once per table. Each
 * document table records which of its documents were replaced, so that its line table, which comes
 * later in the catalog, can delete and rewrite those documents' lines. Objects move only after
 * every table count checks out. Any exception becomes a failed MigrationResult, and both ends are
 * disposed on every path.
 */
using EvtaVex.Shared.Resources.Localization;

namespace EvtaVex.Shared.Services.Migration;

/// <summary>
/// Kaynaktan hedefe iş verisini ve nesneleri taşır.
/// <para>Tam kopya: hedef tablolar temizlenir, kaynak olduğu gibi yazılır ve sayılarla sağlanır.
/// Artımlı birleştirme: hiçbir şey temizlenmez; birleştirme anahtarı hedefte olan satırlar silinip
/// yeniden yazılır ("güncellendi"), güncellenen belgelerin satırları baştan yazılır ("yenilendi"),
/// yalnız hedefte olan satırlar kalır.</para>
/// Bilinen hatalar istisna olarak değil, <see cref="MigrationResult.Error"/> ile döner. Kaynak ve hedef
/// iş bitince burada dispose edilir.
/// </summary>
public sealed class MigrationEngine
{
    /// <summary>
    /// Number of rows asked for per source read; each batch is split again by MaxParams before it
    /// is inserted.
    /// </summary>
    private const int BatchSize = 500;
    /// <summary>Bir komuttaki parametre üst sınırı (SQL Server 2100'e izin verir).</summary>
    private const int MaxParams = 2000;
    /// <summary>
    /// Limit on how many replaced merge keys are kept as examples in a table's MigrationOverwrite.
    /// </summary>
    private const int MaxSamples = 5;

    public async Task<MigrationResult> RunAsync(IMigrationSource source, IMigrationTarget target, string targetCs,
        IProgress<MigrationProgress>? progress, CancellationToken ct = default, bool incremental = false)
    {
        var tables = MigrationCatalog.Tables;
        try
        {
            progress?.Report(new MigrationProgress { Phase = MigrationPhase.Connect, TableCount = tables.Count });
            var totals = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            // Totals are taken before anything is written; they feed the progress Total and serve
            // as the expected counts in the verify phase.
            foreach (var spec in tables) totals[spec.Name] = await source.CountAsync(spec.Name, ct);
            // A full copy clears the target first, so an empty source is refused before the target is opened.
            if (!incremental && totals.Values.Sum() == 0)
                return new MigrationResult(false, Localizer.Get("The source database is empty — transfer cancelled so the target is not wiped."));

            // The target is opened, checked for write access and given its schema before any table
            // is touched, in both full and incremental mode.
            await target.OpenAsync(targetCs);
            await target.EnsureWritableAsync();
            progress?.Report(new MigrationProgress { Phase = MigrationPhase.Schema, TableCount = tables.Count });
            await target.CreateSchemaAsync();

            var rowCounts = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            var overwrites = new List<MigrationOverwrite>();
            // Every table that some line table names as its ParentTable; from the catalog these
            // are ShipmentOrders, LoadingOrders, Invoices and DespatchNotes.
            var parentTables = new HashSet<string>(tables.Where(t => t.ParentTable != null).Select(t => t.ParentTable!), StringComparer.OrdinalIgnoreCase);
            // Belge tablosu → güncellenen belgelerin anahtarları (anahtar dizgesi → değerler).
            var updatedDocs = new Dictionary<string, Dictionary<string, object?[]>>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < tables.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                var spec = tables[i];
                // A per-iteration copy, so the progress lambda captures this table's index.
                var index = i;
                progress?.Report(new MigrationProgress { Phase = MigrationPhase.Copy, Table = spec.Name, TableIndex = i, TableCount = tables.Count, Total = totals[spec.Name] });
                // A document table gets a fresh key map stored in updatedDocs, which
                // CopyTableAsync fills. A line table receives its parent's map as parentDocs. This
                // depends on each document table preceding its lines in the catalog; if it did
                // not, parentDocs would be null and no lines would be rewritten.
                var docs = parentTables.Contains(spec.Name) ? updatedDocs[spec.Name] = new Dictionary<string, object?[]>(StringComparer.Ordinal) : null;
                var parentDocs = spec.ParentTable != null && updatedDocs.TryGetValue(spec.ParentTable, out var pd) ? pd : null;
                var (written, overwrite) = await CopyTableAsync(source, target, spec, incremental, docs, parentDocs,
                    copied => progress?.Report(new MigrationProgress { Phase = MigrationPhase.Copy, Table = spec.Name, TableIndex = index, TableCount = tables.Count, Total = totals[spec.Name], Copied = copied }), ct);
                rowCounts[spec.Name] = written;
                if (overwrite is not null) overwrites.Add(overwrite);
            }

            progress?.Report(new MigrationProgress { Phase = MigrationPhase.Verify, TableIndex = tables.Count, TableCount = tables.Count });
            foreach (var spec in tables)
            {
                // Counters are deliberately not copied by a merge.
                if (incremental && spec.Merge == MergeBehavior.ResetCounter) continue;
                var expected = totals[spec.Name];
                var actual = await target.CountAsync(spec.Name);
                // A merge keeps rows that exist only on the target, so only a shortfall fails it.
                // For example, source 10 and target 12 passes a merge but fails a full copy.
                if (incremental ? actual < expected : actual != expected)
                    return new MigrationResult(false, $"{Localizer.Get("Verification failed")}: {spec.Name} ({expected} → {actual})") { RowCounts = rowCounts, Overwrites = overwrites };
            }

            // Reached only when every table passed verification.
            var objects = await CopyObjectsAsync(source, target, progress, tables.Count, ct);
            progress?.Report(new MigrationProgress { Phase = MigrationPhase.Done, TableIndex = tables.Count, TableCount = tables.Count });
            return new MigrationResult(true, null) { RowCounts = rowCounts, Overwrites = overwrites, Objects = objects };
        }
        catch (Exception ex)
        {
            // Cancellation also ends here, as a failed result that carries the exception message.
            return new MigrationResult(false, ex.Message);
        }
        finally
        {
            // Runs on every path, including the early empty-source return that happens before the
            // target is opened.
            await target.DisposeAsync();
            await source.DisposeAsync();
        }
    }

    /// <summary>
    /// Writes one table's source rows to the target. Returns the number of rows sent and, for a
    /// merge, a summary of what was overwritten.
    /// </summary>
    private static async Task<(long Written, MigrationOverwrite? Overwrite)> CopyTableAsync(
        IMigrationSource source, IMigrationTarget target, TableSpec spec, bool incremental,
        Dictionary<string, object?[]>? docs, Dictionary<string, object?[]>? parentDocs,
        Action<long> report, CancellationToken ct)
    {
        if (!incremental || spec.Merge == MergeBehavior.ResetCounter)
        {
            await target.ClearTableAsync(spec);
            // A merge drops the target's counters; the next number is seeded from the merged documents.
            if (incremental) return (0, null);
        }

        IReadOnlyCollection<string> existing = Array.Empty<string>();
        int updated = 0, refreshed = 0;
        var samples = new List<string>();
        if (incremental)
        {
            // Lines of a document that is being replaced are rewritten as a whole.
            if (parentDocs is { Count: > 0 })
                await DeleteAsync(target, spec, MigrationDeleteScope.Parent, parentDocs.Values.ToList(), ct);
            // Keys are fetched after the parent-scoped delete. Lines just removed for a replaced
            // document are therefore no longer "existing", and they count as refreshed rather than
            // updated.
            existing = await target.ExistingKeysAsync(spec, ct);
        }

        long written = 0;
        var companyRowDone = false;
        await foreach (var batch in source.ReadBatchesAsync(spec, BatchSize, ct))
        {
            // For identity tables the id column is dropped so the target assigns its own; the
            // merge key, such as shipment_no, stays.
            var (columns, rows) = incremental && spec.HasIdentityId ? WithoutId(batch) : (batch.Columns, batch.Rows);
            if (incremental && rows.Count > 0)
            {
                if (spec.Merge == MergeBehavior.CompanyRow)
                {
                    // A CompanyRow table is replaced as a whole, once, on the first non-empty
                    // batch, and updated counts the target rows removed. An empty source leaves
                    // the target row in place.
                    if (!companyRowDone)
                    {
                        updated = existing.Count;
                        if (updated > 0) await target.ClearTableAsync(spec);
                        companyRowDone = true;
                    }
                }
                else
                {
                    // Looked up per batch. A missing key column throws, which RunAsync turns into
                    // a failed result.
                    var keyIdx = Indexes(columns, spec.MergeKey, spec.Name);
                    var parentIdx = parentDocs is { Count: > 0 } ? Indexes(columns, spec.ParentKey, spec.Name) : null;
                    var replace = new List<object?[]>();
                    foreach (var row in rows)
                    {
                        var keyValues = keyIdx.Select(k => row[k]).ToArray();
                        var key = MigrationKey.Of(keyValues);
                        // Keys come from MigrationKey.Of, so a long 5 and an int 5 match. A
                        // matched row is deleted and then rewritten, and for a document table it
                        // is recorded for its line table.
                        if (existing.Contains(key))
                        {
                            replace.Add(keyValues);
                            updated++;
                            if (samples.Count < MaxSamples) samples.Add(string.Join("/", keyValues));
                            if (docs != null) docs[key] = keyValues;
                        }
                        else if (parentIdx != null && parentDocs!.ContainsKey(MigrationKey.Of(parentIdx.Select(k => row[k]).ToArray())))
                        {
                            // The row is not on the target but belongs to a replaced document
                            // whose old lines were already deleted.
                            refreshed++;
                        }
                    }
                    // Old rows are deleted before this batch is inserted, so a rewritten row does
                    // not collide with its old copy.
                    await DeleteAsync(target, spec, MigrationDeleteScope.MergeKey, replace, ct);
                }
            }

            // Rows are sent in pieces small enough for every engine's parameter limit.
            var chunk = Math.Max(1, MaxParams / Math.Max(1, columns.Count));
            // For example, 25 columns give 2000/25 = 80 rows per insert, so a 500-row batch takes
            // 7 inserts.
            for (int start = 0; start < rows.Count; start += chunk)
            {
                ct.ThrowIfCancellationRequested();
                await target.InsertBatchAsync(spec, columns, rows.Skip(start).Take(chunk).ToList());
            }
            // Counts every row sent, rewritten ones included, so for a merge this is the number of
            // source rows, not the number of new rows.
            written += rows.Count;
            report(written);
        }

        // A merge reports only when something was replaced or refreshed; a full copy never
        // reports.
        var overwrite = incremental && updated + refreshed > 0 ? new MigrationOverwrite(spec.Name, updated, refreshed, samples) : null;
        return (written, overwrite);
    }

    private static async Task DeleteAsync(IMigrationTarget target, TableSpec spec, MigrationDeleteScope scope, List<object?[]> values, CancellationToken ct)
    {
        // Same parameter budget, counted per key group; for example, a two-column key allows 1000
        // groups per delete call.
        var chunk = Math.Max(1, MaxParams / Math.Max(1, MigrationDelete.Columns(spec, scope).Length));
        for (int start = 0; start < values.Count; start += chunk)
            await target.DeleteRowsAsync(spec, scope, values.Skip(start).Take(chunk).ToList(), ct);
    }

    private static async Task<ObjectSyncSummary> CopyObjectsAsync(IMigrationSource source, IMigrationTarget target,
        IProgress<MigrationProgress>? progress, int tableCount, CancellationToken ct)
    {
        var stats = await source.CountObjectsAsync(ct);
        // No objects means a supported, empty result.
        if (stats.Count == 0) return new ObjectSyncSummary(true, 0, 0, 0, 0);
        // Photos exist but one side cannot carry them: reported, not silently dropped.
        if (!source.SupportsObjects || !target.SupportsObjects) return new ObjectSyncSummary(false, (int)stats.Count, 0, 0, 0);

        int done = 0, copied = 0, skipped = 0, failed = 0;
        long bytes = 0;
        void Report() => progress?.Report(new MigrationProgress
        {
            Phase = MigrationPhase.Objects, TableIndex = tableCount, TableCount = tableCount,
            ObjectsDone = done, ObjectsTotal = stats.Count, ObjectsFailed = failed, BytesDone = bytes, BytesTotal = stats.Bytes
        });
        Report();
        // Each object is handled on its own. One that throws, or whose content the source cannot
        // open, counts as failed and the loop continues; only cancellation stops it.
        await foreach (var obj in source.ListObjectsAsync(ct))
        {
            try
            {
                // Keys are content-addressed, so an object already on the target is the same object.
                if (await target.HasObjectAsync(obj, ct)) skipped++;
                else
                {
                    await using var data = await source.OpenObjectAsync(obj, ct);
                    if (data is null) failed++;
                    else { await target.WriteObjectAsync(obj, data, ct); copied++; }
                }
            }
            catch (OperationCanceledException) { throw; }
            catch { failed++; }
            done++;
            // Bytes advance for skipped and failed objects too, so byte progress follows objects
            // handled, not bytes written.
            bytes += obj.SizeBytes;
            Report();
        }
        // Total is the number actually listed, which can differ from stats.Count.
        return new ObjectSyncSummary(true, done, copied, skipped, failed);
    }

    /// <summary>Artımlı aktarımda AUTO_INCREMENT id'si atılır: iki taraftaki id'ler farklı belgelere ait olabilir.</summary>
    private static (IReadOnlyList<string>, IReadOnlyList<object?[]>) WithoutId(MigrationBatch batch)
    {
        var idx = IndexOf(batch.Columns, "id");
        // Case-insensitive lookup; without an id column the batch passes through unchanged.
        if (idx < 0) return (batch.Columns, batch.Rows);
        var columns = batch.Columns.Where((_, i) => i != idx).ToList();
        // Each row is rebuilt without the id slot so its values stay aligned with the reduced
        // column list.
        var rows = batch.Rows.Select(r => r.Where((_, i) => i != idx).ToArray()).ToList();
        return (columns, rows);
    }

    /// <summary>
    /// Maps key names to column positions in key order, so the extracted values line up with
    /// MigrationDelete.Columns for deletes.
    /// </summary>
    private static int[] Indexes(IReadOnlyList<string> columns, string[] names, string table)
        => names.Select(n => IndexOf(columns, n) is var i and >= 0 ? i : throw new InvalidOperationException($"{table}: column {n} is missing.")).ToArray();

    /// <summary>
    /// Case-insensitive; returns the first match, or -1 if the name is absent.
    /// </summary>
    private static int IndexOf(IReadOnlyList<string> columns, string name)
    {
        for (int i = 0; i < columns.Count; i++)
            if (string.Equals(columns[i], name, StringComparison.OrdinalIgnoreCase)) return i;
        return -1;
    }
}
