/*
 * Contract for a factory that creates a TokenManager.
 */
namespace ObvoRix.Interfaces
{
    public interface ITokenManagerFactory
    {
        TokenManager CreateTokenManager();
    }
}
