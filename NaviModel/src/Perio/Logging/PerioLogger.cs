using System.Collections.Concurrent;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Perio.Logging {
    internal static class PerioLogger {
        public static void Log(string name, string message) {
            // Example: Log("Bus", "started") writes "[Bus] started:".
            Log("[" + name + "] " + message + ":");
        }

        public static void Log(string logMessage) {
            // A state not listed here, such as one meaning logging is off, drops the message.
            // LoggingToFileAndConsole and LoggingAll only reach the display call.
            switch (PerioManager.DebugLoggingState) {
                case PerioManager.LoggingState.LoggingToFile:
                    Alvetro.Utils.ECrashLog.sLogMessage(logMessage);
                    break;
                case PerioManager.LoggingState.LoggingToFileAndConsole:
                case PerioManager.LoggingState.LoggingAll:
                    GlobalSingleton.LogError(logMessage);
                    break;
            }
        }
    }
}
