using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    /// <summary>
    /// The GUI test robot's window: the library reads whether a recorded script is playing
    /// (dialogs then answer without waiting for a user) and when play started.
    /// </summary>
    public partial class TestRobotForm : Form
    {
        public static bool playing;
        public static bool playingQueue;
        public static DateTime sourceTimeAtPlayClick;
        /// <summary>Set while the program closes, so a script step no longer waits for windows.</summary>
        public static bool exiting;

        // What the program hands the robot at start: its end-of-script check (null: nothing pending), the LAS and
        // raster comparers and info writers, the settings backup/restore around a script, and whether a view
        // still animates.
        public static Func<string> externalEndOfScriptError;
        public static Func<string, string, string> externalcomparelas;
        public static Func<string, string> externalgetlasstats;
        public static Func<string, string, string> externalcompareraster;
        public static Func<string, string, string> externalmakeinfo;
        public static Action externalBackupSettings;
        public static Action externalRestoreSettings;
        public static Func<bool> externalIsAnimating;
        /// <summary>Shows a graph of the given series (caption, time origin, named x/y series) for a script.</summary>
        public static Action<string, DateTime, Dictionary<string, List<EVector2D>>> ShowGraph;

        /// <summary>A connection test server that a script starts and ends (e.g. the vehicle bridge's test).</summary>
        public interface IConnectionTest
        {
            void StartTest();
            void EndTest();
            /// <summary>The test's address paths ("name_port") mapped to the message type served there.</summary>
            Dictionary<string, string> GetUriType();
        }

        public static IConnectionTest iConnectionTestServer;

        /// <summary>
        /// Whether a project being opened is the robot's: one a playing script opens (its scripts carry the
        /// projects they test). The program keeps such projects out of its recent list and names them alike.
        /// </summary>
        public static bool IsRobotProject(string projectFile)
        {
            return playing;
        }
    }
}
