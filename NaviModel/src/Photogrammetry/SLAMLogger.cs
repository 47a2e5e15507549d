using NaviModel.Photogrammetry.Logging;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// The SLAM logger of the program: ordinary lines go to the program's log, crash reports to
    /// the crash log (VSLAMExceptionLogger).
    /// </summary>
    public class SLAMLogger : ISLAMLogger
    {
        public void LogMessage(string message)
        {
            GlobalSingleton.LogMessage(message);
        }

        public void LogCrashMessage(string message)
        {
            VSLAMExceptionLogger.Log(message);
        }
    }
}
