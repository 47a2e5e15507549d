/*
 * Keeps an access token, its claims and its refresh token as get-only values; DeepCopy rebuilds
 * the container through the constructor, so the copy's claim lists are separate from the
 * original's.
 */
using System;

namespace ObvoRix.Models.Domain
{
    /// <summary>
    /// An access token with its refresh token; the expiry is the access token's own exp claim.
    /// </summary>
    public class TokenContainerDomain
    {
        public string Token { get; }
        public JwtTokenClaims Claims { get; }
        public string RefreshToken { get; }
        public string? UserId { get; }
        public string? UserName { get; }
        public DateTime? TokenExpiration { get; }

        public TokenContainerDomain(string token, JwtTokenClaims claims, string refreshToken, string? userId, string? userName)
        {
            Token = token;
            Claims = claims;
            RefreshToken = refreshToken;
            UserId = userId;
            UserName = userName;
            // Copied once here, so null claims give a null expiry, and later edits to
            // Claims.Expiration do not change it.
            TokenExpiration = claims?.Expiration;
        }

        public TokenContainerDomain DeepCopy()
        {
            return new TokenContainerDomain(Token, Claims?.DeepCopy(), RefreshToken, UserId, UserName);
        }
    }
}
