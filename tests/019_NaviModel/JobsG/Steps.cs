using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Tests.NaviModelProgram;

namespace Tests.JobsG
{
    /// <summary>Steps the G job tests share besides the window's own: an input file, a settings form's rows and buttons.</summary>
    static class Steps
    {
        public static MainWindow W => MainWindow.Instance;

        public static string File(string name, string text)
        {
            string fn = Path.Combine(MainWindow.Dir(), name);
            System.IO.File.WriteAllText(fn, text);
            return fn;
        }

        /// <summary>The open settings form with this title, once it shows.</summary>
        public static SelroNor.AutoForm Form(string title) =>
            W.Until(() => Application.OpenForms.OfType<SelroNor.AutoForm>().LastOrDefault(f => f.Visible && f.Text == title));

        /// <summary>The editor of the form's row whose label starts with caption.</summary>
        public static Control Row(Control form, string caption) =>
            Tests.SelroNorUi.AutoFormTests.Rows(form).FirstOrDefault(r => r.label != null && r.label.StartsWith(caption)).editor
            ?? throw new System.Exception(string.Join(" | ", Tests.SelroNorUi.AutoFormTests.Rows(form).Select(r => r.label + "=" + r.editor?.GetType().Name)));

        /// <summary>Unfolds the form's section as a click on its title does.</summary>
        public static void Open(Control form, string section) =>
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(MainWindow.All(form).OfType<Label>().First(l => l.Text == section), new object[] { System.EventArgs.Empty });

        public static void Click(Control form, string text) =>
            MainWindow.All(form).OfType<Button>().First(b => b.Text == text).PerformClick();

        /// <summary>A field of an object whose class the program keeps internal.</summary>
        public static object Field(object o, string name) => o.GetType().GetField(name).GetValue(o);

        /// <summary>The first number in a text the program formatted ("119.061 m").</summary>
        public static double Number(string text) =>
            double.Parse(Regex.Match(text, @"-?\d+(\.\d+)?").Value, CultureInfo.InvariantCulture);
    }
}
