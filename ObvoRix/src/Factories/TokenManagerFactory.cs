/*
 * Creates a new TokenManager per call, all sharing the one TokenManagerConfig given here; a null
 * config is stored unchecked.
 */
using ObvoRix.Configuration;
using ObvoRix.Interfaces;

namespace ObvoRix.Factories
{
    public class TokenManagerFactory : ITokenManagerFactory
    {
        private readonly TokenManagerConfig _config;

        public TokenManagerFactory(TokenManagerConfig config)
        {
            _config = config;
        }

        public TokenManager CreateTokenManager()
        {
            return new TokenManager(_config);
        }
    }
}
