using System;
using System.Threading.Tasks;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Turns a DataLite write that answers bool into a <see cref="SaveResult"/> whose Code
    /// SaveResultMessage can explain. DataLite rethrows the IntegrityViolationException of an
    /// over-shipment or over-loading, and FailWrite answers false for a read-only licence.
    /// </summary>
    internal static class LocalWrite
    {
        public static async Task<SaveResult> RunAsync(Func<Task<bool>> write)
        {
            try
            {
                if (await write()) return SaveResult.Success();
            }
            catch (IntegrityViolationException ex) { return SaveResult.Fail(ex.Code, ex.Message); }
            catch (DataLite.ReadOnlyLicenseException ex) { return SaveResult.Fail("LICENSE_READONLY", ex.Message); }

            return DataLite.IsReadOnlyNow
                ? SaveResult.Fail("LICENSE_READONLY")
                : SaveResult.Failed("The write was not saved.");
        }
    }
}
