/*
 * Each call builds a new HttpClientHandler and gives HttpClientWrapper a function that wraps it in
 * an HttpClient.
 */
using ObvoRix.Interfaces;
using System.Net.Http;

namespace ObvoRix.Factories
{
    public class CustomHttpClientFactory : ICustomHttpClientFactory
    {
        public IHttpClient CreateClient()
        {
            return new HttpClientWrapper(new HttpClientHandler(), handler => new HttpClient(handler));
        }
    }
}
