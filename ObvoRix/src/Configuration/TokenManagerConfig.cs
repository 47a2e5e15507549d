/*
 * Holds the token lifetime in minutes, fixed at construction with no range check.
 */
namespace ObvoRix.Configuration
{
    public class TokenManagerConfig
    {
        public int TokenExpirationMinutes { get; }

        public TokenManagerConfig(int tokenExpirationMinutes)
        {
            TokenExpirationMinutes = tokenExpirationMinutes;
        }
    }
}
