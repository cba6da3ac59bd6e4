using System.Net.Http;
using System.Threading.Tasks;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>
    /// Gives an HttpClient on the cloud data API: its BaseAddress ends in '/', so the Api*Data
    /// classes use relative paths ("api/data/..."), and it carries the bearer data token.
    /// </summary>
    public interface IDataApiClient
    {
        Task<HttpClient> GetAsync();
    }
}
