/*
 * Abstraction for sending one HTTP request and getting back its response.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvoRix.Interfaces
{
    public interface IHttpClient
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }
}
