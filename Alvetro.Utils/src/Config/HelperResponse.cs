/*
 * Result codes for starting a helper. Started is 0, which is also the default value.
 */
namespace Alvetro.Utils.Config
{
    public enum HelperResponse
    {
        Started,
        NotInstalled,
        AlreadyRunning,
        Error
    }
}
