using System;
using System.Windows.Forms;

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
    }
}
