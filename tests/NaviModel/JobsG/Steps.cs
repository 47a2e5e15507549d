using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Tests.NaviModelProgram;

namespace Tests.JobsG
{
    /// <summary>Steps the G job tests share besides the window's own and JobsD's (an input file): a settings form's section unfolded, a new digitized pipe.</summary>
    static class Steps
    {
        /// <summary>Unfolds the form's section as a click on its title does.</summary>
        public static void Open(Control form, string section) =>
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(MainWindow.All(form).OfType<Label>().First(l => l.Text == section), new object[] { System.EventArgs.Empty });

        /// <summary>"New Digitized Pipe" (workspace key newdigitizedpipe), the project's pipe diameter it asks answered (inches).</summary>
        public static void NewDigitizedPipe(string inches)
        {
            var w = MainWindow.Checked;
            w.Menu("newdigitizedpipe");
            var box = w.Dialog<Alvetro.Utils.EditBoxDialog>();
            w.Do(() => { box.UserInputText = inches; ((Button)box.AcceptButton).PerformClick(); });
        }

        /// <summary>A field of an object whose class the program keeps internal.</summary>
        public static object Field(object o, string name) => o.GetType().GetField(name).GetValue(o);

        /// <summary>The first number in a text the program formatted ("119.061 m").</summary>
        public static double Number(string text) =>
            double.Parse(Regex.Match(text, @"-?\d+(\.\d+)?").Value, CultureInfo.InvariantCulture);
    }
}
