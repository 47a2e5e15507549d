/*
 * Extracts claims from a token, with a nullable result and an out error message.
 */
using ObvoRix.Models.Domain;

namespace ObvoRix.Interfaces
{
    public interface IJwtHelper
    {
        JwtTokenClaims? ExtractClaims(string token, out string? errorMessage);
    }
}
