// Stands for Auth0.OidcClient (Auth0Client, Auth0ClientOptions), the sign-in client that opens the
// provider's login page: a sign-in stand-in. No provider can be reached here, so every login is
// refused (an error LoginResult) unless the caller's own process has set SignedInResult.
using System.Collections.Generic;
using System.Threading.Tasks;
using IdentityModel.OidcClient;

namespace Auth0.OidcClient
{
    public class Auth0ClientOptions
    {
        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string Scope { get; set; } = "openid profile email";
        public string RedirectUri { get; set; }
        public string PostLogoutRedirectUri { get; set; }
    }

    public class Auth0Client
    {
        public Auth0Client(Auth0ClientOptions options)
        {
            Options = options;
        }

        public Auth0ClientOptions Options { get; }

        /// <summary>The sign-in a test sets up for its own process; null (the default) means no one is signed in.</summary>
        public static LoginResult SignedInResult { get; set; }

        public Task<LoginResult> LoginAsync(IDictionary<string, string> extraParameters)
        {
            return Task.FromResult(SignedInResult ?? new LoginResult("Sign-in is not available: no sign-in provider at " + Options.Domain));
        }
    }
}
