/*
 * Contract for signing in with email and password, refreshing the token (optionally regardless of
 * its validity), and sending GET or POST requests with authentication to a relative endpoint.
 * FileSystemServiceV1 and FileTransferServiceV1 send all their calls through it.
 */
using ObvoRix.Models.Domain;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvoRix.Interfaces
{
    public interface ISecurityServiceStrategy
    {
        Task<LoginResultDomain> LoginAsync(string email, string password);
        Task<LoginResultDomain> RefreshTokenAsync(bool ignoreValidity = false);
        Task<HttpResponseMessage> SendAuthenticatedGetRequestAsync(string requestEndpoint, Dictionary<string, string> headers = null);
        Task<HttpResponseMessage> SendAuthenticatedPostRequestAsync(string requestEndpoint, HttpContent content, Dictionary<string, string> headers = null);
    }
}
