/*
 * Lets callers obtain an IHttpClient without constructing one themselves.
 */
namespace ObvoRix.Interfaces
{
    public interface ICustomHttpClientFactory
    {
        IHttpClient CreateClient();
    }
}
