/*
 * Handles authentication against the v1 API and sends authenticated GET and POST requests for
 * other services. LoginAsync posts credentials in headers and reads tokens from the "user-context"
 * response header, while RefreshTokenAsync posts the refresh token and reads new tokens from the
 * body. Both check the returned JWT's claims before storing the tokens in one shared TokenManager,
 * which AddAuthenticationHeaders reads to build the bearer header. SendAuthenticatedRequestAsync
 * refreshes before a call when the stored token looks invalid, and again after a 401, repeating
 * the call once. A one-slot semaphore lets only one refresh run at a time.
 */
using ObvoRix.Interfaces;
using ObvoRix.Models.Domain;
using ObvoRix.Models.DTO.V1;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ObvoRix.Services.V1
{
    /// <summary>
    /// Authentication service for v1 security endpoints.
    /// </summary>
    public class SecurityServiceV1 : ISecurityServiceStrategy
    {
        private readonly IHttpClientService _httpClientService;
        private readonly IApiVersionService _apiVersionService;
        /// <summary>
        /// Created once per service from the factory; login and refresh write tokens into this
        /// instance, and the authenticated send path reads them back.
        /// </summary>
        private readonly TokenManager _tokenManager;
        private readonly IJwtHelper _jwtHelper;

        /// <summary>
        /// Relative paths; the version service's GetFullUrl turns them into absolute URIs before
        /// each request.
        /// </summary>
        private readonly string _loginEndpoint;
        private readonly string _refreshTokenEndpoint;

        /// <summary>
        /// Initial and maximum count of 1 makes this an async mutex, so concurrent
        /// RefreshTokenAsync calls queue and run one after another.
        /// </summary>
        private readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Rejects null dependencies, and also a null token manager from the factory, so later
        /// members use every field without null checks.
        /// </summary>
        public SecurityServiceV1(IHttpClientService httpClientService, IApiVersionService apiVersionService, ITokenManagerFactory tokenManagerFactory, IJwtHelper jwtHelper)
        {
            _httpClientService = httpClientService ?? throw new ArgumentNullException(nameof(httpClientService));
            _apiVersionService = apiVersionService ?? throw new ArgumentNullException(nameof(apiVersionService));

            if (tokenManagerFactory == null)
            {
                throw new ArgumentNullException(nameof(tokenManagerFactory));
            }

            _tokenManager = tokenManagerFactory.CreateTokenManager() ?? throw new ArgumentNullException($"{nameof(tokenManagerFactory)} returned an empty token manager");
            _jwtHelper = jwtHelper ?? throw new ArgumentNullException(nameof(jwtHelper));

            _loginEndpoint = "/users/login";
            _refreshTokenEndpoint = "/users/refresh-token";
        }

        public static bool IsValidAbsoluteHttpsUri(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            // Checks the URI's absolute string form against Uri's stricter well-formed rules.
            if (Uri.IsWellFormedUriString(uri.AbsoluteUri, UriKind.Absolute) == false)
            {
                return false;
            }

            if (!uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs in a user with the provided username and password.
        /// </summary>
        /// <param name="email">The username of the user.</param>
        /// <param name="password">The password of the user.</param>
        /// <returns>A <see cref="LoginResultDomain"/> indicating success or failure of the login.</returns>
        public async Task<LoginResultDomain> LoginAsync(string email, string password)
        {
            try
            {
                // Checked here with a failure result instead of through GetFullUri, so a non-HTTPS
                // endpoint gives an unsuccessful LoginResultDomain rather than an exception.
                Uri requestUri = _apiVersionService.GetFullUrl(_loginEndpoint);
                if (!IsValidAbsoluteHttpsUri(requestUri))
                {
                    return new LoginResultDomain
                    {
                        IsSuccess = false,
                        StatusMessage = "Login failed: The login endpoint must be a well formed HTTPS request."
                    };
                }

                // The body is empty; the credentials travel only in the X-Email and X-Password
                // headers.
                StringContent content = new StringContent(string.Empty);
                Dictionary<string, string> headers = new Dictionary<string, string>()
                {
                    {"X-Email", email},
                    {"X-Password", password}
                };

                HttpResponseMessage response = await _httpClientService.PostAsync(requestUri, content, headers);
                // Non-2xx replies become a failure naming the status enum, e.g. "Login failed with
                // HTTP status code: Unauthorized".
                if (!response.IsSuccessStatusCode)
                {
                    return LoginResultDomain.SimpleFailureResult("Login failed with HTTP status code: " + response.StatusCode);
                }

                // Extract user-context from response header. Deserialize it. Verify it and then set the token manager's tokens.
                if (response.Headers.Contains("user-context"))
                {
                    // Only the first header value is used; a null value falls through to the final
                    // "No user-info" failure.
                    string userContext = response.Headers.GetValues("user-context").FirstOrDefault();
                    if (userContext != null)
                    {
                        // Malformed JSON throws here, and a JSON null yields a null object that
                        // throws on the next access; both reach the general catch below.
                        UserLoginResponseDtoV1 responseUserContext = JsonConvert.DeserializeObject<UserLoginResponseDtoV1>(userContext);

                        string errorMessage = string.Empty;
                        // ExtractClaims returns null and fills errorMessage when the token cannot
                        // be read, and that message is carried into the failure result.
                        JwtTokenClaims claims = _jwtHelper.ExtractClaims(responseUserContext.AuthToken, out errorMessage);
                        if (claims == null)
                        {
                            return LoginResultDomain.SimpleFailureResult("Failed to extract claims from auth token: " + errorMessage);
                        }

                        // A token whose expiry check fails right after receipt is rejected before
                        // anything is stored.
                        if (!claims.IsExpirationValid())
                        {
                            return LoginResultDomain.SimpleFailureResult("The received authentication token was expired on arrival.");
                        }

                        // Login supplies the user id and name along with both tokens;
                        // RefreshTokenAsync passes null for those two.
                        TokenContainerDomain tokenContainer = new TokenContainerDomain(
                            responseUserContext.AuthToken,
                            claims,
                            responseUserContext.RefreshToken,
                            responseUserContext.UserId,
                            responseUserContext.UserName
                            );
                        // Shared tokens are replaced only after every check has passed, so a
                        // failed login leaves the earlier tokens in place.
                        _tokenManager.UpdateTokens(tokenContainer);

                        return new LoginResultDomain()
                        {
                            IsSuccess = true,
                            UserId = responseUserContext.UserId,
                            UserName = responseUserContext.UserName
                        };
                    }
                }

                // Reached when a successful response has no user-context header or its first value
                // is null.
                return LoginResultDomain.SimpleFailureResult("No user-info found in the response when attempting to log in.");
            }
            catch (HttpRequestException ex)
            {
                // Transport errors from PostAsync become failure results rather than propagating.
                return LoginResultDomain.SimpleFailureResult("HTTP request error: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception, such as a JSON parse error, also becomes a failure result,
                // so callers of LoginAsync inspect IsSuccess instead of catching.
                return new LoginResultDomain()
                {
                    IsSuccess = false,
                    StatusMessage = "An error occurred: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Refreshes the security token using the current refresh token.
        /// </summary>
        /// <returns>A <see cref="LoginResultDomain"/> indicating success or failure of the token refresh operation.</returns>
        public async Task<LoginResultDomain> RefreshTokenAsync(bool ignoreValidity = false)
        {
            // Taken before waiting on the lock, so the method can tell whether another caller
            // stored new tokens while this one was queued.
            DateTime waitingSince = DateTime.UtcNow;
            // Only one refresh runs at a time; the matching Release sits in the finally block.
            await _refreshLock.WaitAsync();
            try
            {
                // Without ignoreValidity, a still-valid token ends the call as a success with no
                // request; passing true skips this check.
                if (!ignoreValidity && _tokenManager.IsAccessTokenValid())
                {
                    return LoginResultDomain.SimpleSuccessResult("Token is still valid");
                }

                // Runs even when ignoreValidity is true: if another caller updated the tokens
                // after waitingSince, that result is reused instead of refreshing again.
                if (_tokenManager.TokenUpdatedWhileWeWereWaiting(waitingSince))
                {
                    return LoginResultDomain.SimpleSuccessResult("The token got updated by something else");
                }
            
                // Unlike LoginAsync, a non-HTTPS endpoint makes GetFullUri throw
                // InvalidOperationException, which the general catch turns into a failure result.
                Uri requestUri = GetFullUri(_refreshTokenEndpoint);
                StringContent content = new StringContent(string.Empty);
                // The current refresh token is the only credential sent, and the body is empty.
                Dictionary<string, string> headers = new Dictionary<string, string>()
                {
                    {"X-Refresh-Token", _tokenManager.RefreshToken}
                };

                HttpResponseMessage response = await _httpClientService.PostAsync(requestUri, content, headers);
                if (!response.IsSuccessStatusCode)
                {
                    return LoginResultDomain.SimpleFailureResult("Renew security token failed with HTTP status code: " + response.StatusCode);
                }

                string responseContent = await response.Content.ReadAsStringAsync();
                // The new tokens come from the JSON body here, not from a header as at login.
                RefreshTokenResponseDtoV1 refreshTokenResponse = JsonConvert.DeserializeObject<RefreshTokenResponseDtoV1>(responseContent);
                // A reply without "items" is a failure result; an empty or unparsable body throws
                // instead and reaches the general catch.
                if (refreshTokenResponse.Items == null)
                {
                    return LoginResultDomain.SimpleFailureResult("Error: No user-info found in the response when attempting to renew security token.");
                }

                RefreshTokenItemDtoV1 responseItem = refreshTokenResponse.Items;

                string errorMessage = string.Empty;
                // The claims and expiry checks match LoginAsync, so an unreadable or already
                // expired token is never stored.
                JwtTokenClaims claims = _jwtHelper.ExtractClaims(responseItem.AuthToken, out errorMessage);
                if (claims == null)
                {
                    return LoginResultDomain.SimpleFailureResult("Failed to extract claims from auth token: " + errorMessage);
                }

                if (!claims.IsExpirationValid())
                {
                    return LoginResultDomain.SimpleFailureResult("The received authentication token was expired on arrival.");
                }

                // The refresh reply carries no user id or name, so both are passed as null.
                TokenContainerDomain tokenContainer = new TokenContainerDomain(responseItem.AuthToken, claims, responseItem.RefreshToken, null, null);
                _tokenManager.UpdateTokens(tokenContainer);

                return LoginResultDomain.SimpleSuccessResult("Security token successfully updated.");
            }
            catch (HttpRequestException ex)
            {
                return LoginResultDomain.SimpleFailureResult("HTTP request error: " + ex.Message);
            }
            catch (Exception ex)
            {
                return LoginResultDomain.SimpleFailureResult("An error occurred: " + ex.Message);
            }
            finally
            {
                // Frees the lock on every return and exception path after WaitAsync has completed.
                _refreshLock.Release();
            }
        }

        /// <summary>
        /// Gets the full <see cref="Uri"/> for the specified endpoint.
        /// </summary>
        /// <param name="endpoint">The endpoint to get the full <see cref="Uri"/> for.</param>
        /// <returns>The full <see cref="Uri"/> for the specified endpoint.</returns>
        protected Uri GetFullUri(string endpoint)
        {
            // Throws instead of returning a failure, so the authenticated send methods stop before
            // any request when the resolved URL is not HTTPS.
            Uri requestUri = _apiVersionService.GetFullUrl(endpoint);
            if (!IsValidAbsoluteHttpsUri(requestUri))
            {
                throw new InvalidOperationException("All requests must be performed over HTTPS and with a valid https-format.");
            }

            return requestUri;
        }

        /// <summary>
        /// Sends a GET request to the specified endpoint with the provided headers.
        /// </summary>
        /// <param name="requestEndpoint">The endpoint to send the request to.</param>
        /// <param name="headers">The headers to include in the request.</param>
        /// <returns>The <see cref="HttpResponseMessage"/> returned by the request.</returns>
        public virtual async Task<HttpResponseMessage> SendAuthenticatedGetRequestAsync(string requestEndpoint, Dictionary<string, string> headers = null)
        {
            // The URI is resolved and checked once, outside the lambda, so a repeated call after a
            // 401 reuses it.
            Uri requestUri = GetFullUri(requestEndpoint);

            // AddAuthenticationHeaders runs inside the lambda, so a repeated call reads the token
            // again and sends the refreshed one.
            return await SendAuthenticatedRequestAsync(() => _httpClientService.GetAsync(requestUri, AddAuthenticationHeaders(headers)));
        }

        /// <summary>
        /// Sends a POST request to the specified endpoint with the provided content and headers.
        /// </summary>
        /// <param name="requestEndpoint">The endpoint to send the request to.</param>
        /// <param name="content">The content to include in the request.</param>
        /// <param name="headers">The headers to include in the request.</param>
        /// <returns>The <see cref="HttpResponseMessage"/> returned by the request.</returns>
        public virtual async Task<HttpResponseMessage> SendAuthenticatedPostRequestAsync(string requestEndpoint, HttpContent content, Dictionary<string, string> headers = null)
        {
            // As with GET, the URI is checked once and the bearer header is rebuilt on each
            // attempt inside the lambda.
            Uri requestUri = GetFullUri(requestEndpoint);

            return await SendAuthenticatedRequestAsync(() => _httpClientService.PostAsync(requestUri, content, AddAuthenticationHeaders(headers)));
        }

        /// <summary>
        /// Adds an authorization header to the given dictionary of headers.
        /// </summary>
        /// <param name="headers">The dictionary of headers to add to.</param>
        /// <returns>The updated dictionary of headers with the added authorization header.</returns>
        private Dictionary<string, string> AddAuthenticationHeaders(Dictionary<string, string> headers)
        {
            // A null argument gets a new dictionary; a non-null one is changed in place, so the
            // caller's dictionary ends up holding the Authorization entry.
            if (headers == null)
            {
                headers = new Dictionary<string, string>();
            }

            // A caller-supplied Authorization value is dropped so that only the stored access
            // token is sent.
            if (headers.ContainsKey("Authorization"))
            {
                headers.Remove("Authorization");
            }

            // Reads the token at call time; e.g. an AccessToken of "abc" gives "Bearer abc".
            headers["Authorization"] = "Bearer " + _tokenManager.AccessToken;
            
            return headers;
        }

        /// <summary>
        /// Wraps one HTTP call with up to two refreshes and one repeat: a refresh before the first
        /// attempt when the stored token is invalid, and another after a 401.
        /// </summary>
        private async Task<HttpResponseMessage> SendAuthenticatedRequestAsync(Func<Task<HttpResponseMessage>> apiCall)
        {
            // A failed refresh throws UnauthorizedAccessException, so callers of the send methods
            // see an exception rather than a failure result.
            if (!_tokenManager.IsAccessTokenValid())
            {
                LoginResultDomain tokenRefreshResult = await RefreshTokenAsync();

                if (tokenRefreshResult == null || !tokenRefreshResult.IsSuccess)
                {
                    // A null result is reported as "Unknown" in the message.
                    string message = tokenRefreshResult == null ? "Unknown" : tokenRefreshResult.StatusMessage;
                    throw new UnauthorizedAccessException("Unable to refresh security token. Please log in again. Error: " + message);
                }
            }

            HttpResponseMessage response = await apiCall();

            // Handles tokens the server rejects even though they looked valid locally; the refresh
            // is called without ignoreValidity, so its own validity and waiting checks apply.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                LoginResultDomain tokenRefreshResult = await RefreshTokenAsync();

                if (tokenRefreshResult == null || !tokenRefreshResult.IsSuccess)
                {
                    string statusMessage = tokenRefreshResult == null ? "Unknown" : tokenRefreshResult.StatusMessage;
                    throw new UnauthorizedAccessException("Unable to refresh security token. Please log in again. Error: " + statusMessage);
                }

                // The call runs once more only; if it also returns 401, that response is returned
                // to the caller unchanged.
                response = await apiCall();
            }

            return response;
        }
    }
}
