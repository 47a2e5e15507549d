using System.Collections.Generic;

namespace Alvetro.Utils.TestRobotTasks
{
    public abstract partial class Task
    {
        /// <summary>What a running script shares between its steps.</summary>
        public class Context
        {
            /// <summary>The script's variables ({NAME} in a step's text): SCRIPTFOLDER is the script's folder.</summary>
            public readonly Dictionary<string, string> variables = new Dictionary<string, string>();

            /// <summary>A step's text with every {NAME} of a known variable replaced by its value.</summary>
            public string expand(string text)
            {
                foreach (var v in variables)
                    text = text.Replace("{" + v.Key + "}", v.Value);
                return text;
            }
        }

        /// <summary>The script line the step was made from.</summary>
        public string line;

        /// <summary>
        /// Runs the step (on the UI thread): true when it is done, false to be run again a moment later (a
        /// step that waits for something). A failing step throws; the message is the script's error.
        /// </summary>
        public abstract bool Execute(Context context);
    }
}
