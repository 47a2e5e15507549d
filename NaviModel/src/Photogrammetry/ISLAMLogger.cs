/*
 * Logging contract with separate calls for ordinary messages and crash messages.
 */
namespace NaviModel.Photogrammetry
{
    public interface ISLAMLogger
    {
        void LogMessage(string message);
        void LogCrashMessage(string message);
    }
}
