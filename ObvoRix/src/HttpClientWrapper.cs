/*
 * Wraps an HttpClient whose handler accepts a server certificate only when TLS validation reported
 * no policy errors. Requests pass straight through to that client.
 */
using ObvoRix.Interfaces;
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace ObvoRix
{
    public class HttpClientWrapper : IHttpClient
    {
        private readonly HttpClient _httpClient;

        public HttpClientWrapper(HttpClientHandler handler, Func<HttpClientHandler, HttpClient> createHttpClientCallback)
        {
            // The callback is set before the handler goes to the client factory, because a
            // handler's settings cannot be changed once a client has started sending with it.
            handler.ServerCertificateCustomValidationCallback = ValidateServerCertificate;
            _httpClient = createHttpClientCallback(handler);
        }

        private bool ValidateServerCertificate(HttpRequestMessage request, X509Certificate2? certificate, X509Chain? chain, SslPolicyErrors errors)
        {
            var publicKey = certificate?.GetRSAPublicKey();
            var bytes = publicKey?.ExportParameters(false);

            // The certificate is accepted only when there is no name mismatch, chain error or
            // missing certificate.
            return errors == SslPolicyErrors.None;
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            return _httpClient.SendAsync(request);
        }
    }
}
