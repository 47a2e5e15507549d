using System;
using System.Collections.Generic;

namespace ObvoRix.Models.Domain
{
    /// <summary>
    /// Claims read from a JWT; times are UTC, and a claim the token lacks stays null.
    /// </summary>
    public class JwtTokenClaims
    {
        public string? UserId { get; set; }
        public string? Issuer { get; set; }
        public string? JwtId { get; set; }
        public DateTime? Expiration { get; set; }
        public DateTime? IssuedAt { get; set; }
        public DateTime? NotBefore { get; set; }
        public List<string>? Audience { get; set; }
        public List<string>? Roles { get; set; }
        public List<string>? Scopes { get; set; }
        public string? Email { get; set; }
        public string? Name { get; set; }
        public string? Provider { get; set; }
        public int? SessionId { get; set; }
        public int? KeyVersion { get; set; }
        public string? Algorithm { get; set; }
        public string? Type { get; set; }
        public string? ContentType { get; set; }
        public string? KeyId { get; set; }

        /// <summary>
        /// True while the token has an expiry that lies in the future; a token without one is not
        /// valid.
        /// </summary>
        public bool IsExpirationValid()
        {
            return Expiration.HasValue && Expiration.Value > DateTime.UtcNow;
        }

        public JwtTokenClaims DeepCopy()
        {
            var copy = (JwtTokenClaims)MemberwiseClone();
            copy.Audience = Audience == null ? null : new List<string>(Audience);
            copy.Roles = Roles == null ? null : new List<string>(Roles);
            copy.Scopes = Scopes == null ? null : new List<string>(Scopes);
            return copy;
        }
    }
}
