/*
 * Contract for GET and POST requests to an absolute Uri, with optional extra headers given as
 * name-value pairs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvoRix.Interfaces
{
    public interface IHttpClientService
    {
        Task<HttpResponseMessage> GetAsync(Uri url, Dictionary<string, string>? headers = null);
        Task<HttpResponseMessage> PostAsync(Uri url, HttpContent content, Dictionary<string, string>? headers = null);
    }
}
