using System;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB2
{
    /// <summary>Steps of the B11-B16 job tests beside the main window's own: the survey files' origin, a log command not waited for.</summary>
    static class Steps
    {
        public const double E0 = 1000, N0 = 2000;

        /// <summary>A line typed in the log window, not waiting (the command may open dialogs).</summary>
        public static void Type(string line) => W.Form.BeginInvoke(new Action(() => DM.OnLogWindowUserCommand(line)));
    }
}
