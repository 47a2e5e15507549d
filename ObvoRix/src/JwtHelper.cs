/*
 * Parses a JWT string into a JwtTokenClaims object without validating it. It reads subject,
 * issuer, lifetime, audience, list-valued claims, profile fields, numeric ids and header fields. A
 * parse or conversion failure does not throw; the method returns null and puts the reason in the
 * out parameter.
 */
using ObvoRix.Interfaces;
using ObvoRix.Models.Domain;
using ObvoRix.Models.Exceptions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ObvoRix
{
    public class JwtHelper : IJwtHelper
    {
        public JwtTokenClaims? ExtractClaims(string token, out string? errorMessage)
        {
            // On success the error message is an empty string, not null.
            errorMessage = string.Empty;
            try
            {
                var handler = new JwtSecurityTokenHandler();
                // A string that is not three dot-separated Base64Url parts, or a JWE, is rejected
                // here before parsing.
                if(!handler.CanReadToken(token))
                {
                    errorMessage = "Token is not in a proper JWT format";
                    return null;
                }

                // ReadJwtToken only decodes the token. The signature, lifetime and issuer are not
                // checked, so the returned claims are unverified.
                var jwtToken = handler.ReadJwtToken(token);

                // Extract core claims with null checks
                var claims = new JwtTokenClaims()
                {
                    // Extract core claims with proper fallback
                    UserId = jwtToken.Payload.TryGetValue("sub", out var sub) ? sub.ToString() :
                            jwtToken.Payload.TryGetValue("user_id", out var userId) ? userId.ToString() : null,
                    Issuer = !string.IsNullOrEmpty(jwtToken.Issuer) ? jwtToken.Issuer : null,
                    JwtId = !string.IsNullOrEmpty(jwtToken.Id) ? jwtToken.Id : null,

                    // Convert timestamps to human readable dates
                    Expiration = GetNullDateTimeIfMissing(jwtToken.ValidTo),
                    IssuedAt = GetNullDateTimeIfMissing(jwtToken.IssuedAt),
                    NotBefore = GetNullDateTimeIfMissing(jwtToken.ValidFrom),

                    // Handle audience which can be string or array
                    Audience = ExtractAudience(jwtToken.Audiences),

                    // Extract roles and permissions
                    Roles = ExtractListFromClaim(jwtToken.Payload.TryGetValue("roles", out var roles) ? roles : null),
                    Scopes = ExtractListFromClaim(jwtToken.Payload.TryGetValue("scope", out var scope) ? scope : null),

                    // Add domain-specific claims
                    Email = jwtToken.Payload.TryGetValue("email", out var email) ? email.ToString() : null,
                    Name = jwtToken.Payload.TryGetValue("name", out var name) ? name.ToString() : null,
                    Provider = jwtToken.Payload.TryGetValue("provider", out var provider) ? provider.ToString() : null,

                    SessionId = jwtToken.Payload.TryGetValue("session_id", out var sessionId) ?
                        Convert.ToInt32(sessionId) : null,
                    KeyVersion = jwtToken.Payload.TryGetValue("key_version", out var kv) ?
                        Convert.ToInt32(kv) : null,

                    // Technical details from header
                    Algorithm = jwtToken.Header.TryGetValue("alg", out var alg) ? alg.ToString() : null,
                    Type = jwtToken.Header.TryGetValue("typ", out var typ) ? typ.ToString() : null,
                    ContentType = jwtToken.Header.TryGetValue("cty", out var cty) ? cty.ToString() : null,
                    KeyId = jwtToken.Header.TryGetValue("kid", out var kid) ? kid.ToString() : null
                };

                // Timestamps come back as the handler's UTC DateTimes.
                return claims;
            }
            catch(Exception ex)
            {
                // Exceptions raised while building the claims are caught here. For example, a
                // "session_id" value of "abc" makes Convert.ToInt32 throw, so the whole result
                // becomes null with that exception's message.
                errorMessage = ex.Message;
                return null;
            }
        }

        private DateTime? GetNullDateTimeIfMissing(DateTime validTo)
        {
            // The token handler reports a missing exp, iat or nbf claim as DateTime.MinValue, so
            // that value is mapped to null.
            if(validTo != DateTime.MinValue)
            {
                return validTo;
            }
            else
            {
                return null;
            }
        }

        private List<string>? ExtractAudience(IEnumerable<string> audience)
        {
            try
            {
                // The audience enumeration is copied into a new list. When the token has no aud
                // claim this gives an empty list.
                return audience != null ? new List<string>(audience) : null;
            }
            catch(Exception)
            {
                return null; // Gracefully handle any unexpected formats
            }
        }

        private List<string>? ExtractListFromClaim(object? claim)
        {
            try
            {
                // An array claim held as a JArray, such as "roles": ["admin","user"], becomes a
                // two-element list.
                if(claim is JArray jArray)
                {
                    return jArray.ToObject<List<string>>();
                }

                // A missing claim gives an empty list, and any other value becomes a one-element
                // list of its string form. A space-separated "scope": "read write" therefore stays
                // one entry, ["read write"]. A failed conversion gives null instead.
                return claim == null ? new List<string>() : new List<string> { claim.ToString()! };
            }
            catch(Exception)
            {
                return null;
            }
        }
    }
}
