/*
 * Sends GET and POST requests through one IHttpClient obtained from the factory at construction.
 * It copies optional headers onto each request and requires a success status. A non-2xx status,
 * transport error or any other exception is rethrown as an ApplicationException wrapping the
 * cause.
 */
using ObvoRix.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvoRix.Services
{
    public class HttpClientService : IHttpClientService
    {
        private readonly IHttpClient _httpClient;

        public HttpClientService(ICustomHttpClientFactory httpClientFactory)
        {
            if(httpClientFactory == null)
            {
                throw new ArgumentNullException(nameof(httpClientFactory));
            }

            // One client is created per service instance and reused for every request it sends.
            _httpClient = httpClientFactory.CreateClient();
        }

        /// <summary>
        /// Sends a GET request to the specified URL with optional headers.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsync(Uri url, Dictionary<string, string>? headers = null)
        {
            if(url == null)
            {
                throw new ArgumentException("URL cannot be null or empty.", nameof(url));
            }

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                // Headers go onto the request's own headers. A content header such as Content-Type
                // throws an InvalidOperationException there, which surfaces through the generic
                // catch below.
                AddHeaders(request, headers);

                var response = await _httpClient.SendAsync(request);
                // A non-2xx status throws an HttpRequestException here, so callers receive only
                // successful responses.
                response.EnsureSuccessStatusCode();
                return response;
            }
            catch(HttpRequestException ex)
            {
                // Transport failures and non-success statuses are wrapped with a message that
                // names the URL.
                throw new ApplicationException($"Error occurred while making GET request to {url}.", ex);
            }
            catch(Exception ex)
            {
                // Everything else, including timeouts reported as TaskCanceledException and header
                // errors, gets a generic message. The original exception is kept as
                // InnerException.
                throw new ApplicationException("An unexpected error occurred.", ex);
            }
        }

        /// <summary>
        /// Sends a POST request to the specified URL with the provided content and optional headers.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(Uri url, HttpContent content, Dictionary<string, string>? headers = null)
        {
            if(url == null)
            {
                throw new ArgumentException("URL cannot be null or empty.", nameof(url));
            }

            if(content == null)
            {
                throw new ArgumentNullException(nameof(content), "Content cannot be null.");
            }

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = content
                };

                AddHeaders(request, headers);

                var response = await _httpClient.SendAsync(request);
                // This throws on non-2xx just like GET, so a rejected POST never returns its
                // response to the caller.
                response.EnsureSuccessStatusCode();
                return response;
            }
            catch(HttpRequestException ex)
            {
                throw new ApplicationException($"Error occurred while making POST request to {url}.", ex);
            }
            catch(Exception ex)
            {
                throw new ApplicationException("An unexpected error occurred.", ex);
            }
        }

        private void AddHeaders(HttpRequestMessage request, Dictionary<string, string>? headers)
        {
            if(headers != null)
            {
                foreach(var kvp in headers)
                {
                    // If a header name is already present on the request, Add appends the value
                    // instead of replacing it.
                    request.Headers.Add(kvp.Key, kvp.Value);
                }
            }
        }
    }
}
