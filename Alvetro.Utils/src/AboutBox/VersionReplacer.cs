namespace Alvetro.Utils.AboutBox {
    using Alvetro.Common.MGeometry;
    using System;

    public class VersionReplacer {
        public static string ReplaceBuildNumber(string buildNumber, string fileversion) {
            // make sure the version info is correct
            // Should return either a 3 digit version name or a 4 digit version name. If it returns something else, raise an error:
            string[] fv = fileversion.Split('.');
            if(fv.Length == 4) {
                int indexOfLast = fileversion.LastIndexOf('.');
                return fileversion.Substring(0, indexOfLast + 1) + buildNumber;
            } else if(fv.Length == 3) {
                return fileversion + "." + buildNumber;
            }
            // Any other part count, including one or five parts, is logged to both logs before the
            // throw.
            string msg = "Application executable contains an invalid file version: " + fileversion + ". The file version must have 3 or 4 digits.";
            ECrashLog.sLogMessage(msg);
            RobotDiagnostics.log("Q9683", msg);
            throw new InvalidOperationException(msg);
        }
    }
}
