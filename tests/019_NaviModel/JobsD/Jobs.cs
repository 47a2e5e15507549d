using System;
using System.IO;
using System.Linq;
using Tests.NaviModelProgram;

namespace Tests.JobsD
{
    // Steps of the D/E/G job tests beside the main window's own: an input file, and a settings form answered when it shows.
    static class Jobs
    {
        public static string File(string name, string text)
        {
            string fn = Path.Combine(MainWindow.Dir(), name);
            System.IO.File.WriteAllText(fn, text);
            return fn;
        }

        /// <summary>Answers the next settings form (AutoForm) the window shows: act gets it on the window's thread.</summary>
        public static void OnNextForm(Action<SelroNor.AutoForm> act) => MainWindow.Instance.Do(() =>
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                var f = System.Windows.Forms.Application.OpenForms.OfType<SelroNor.AutoForm>().FirstOrDefault(x => x.Visible);
                if (f == null)
                    return;
                System.Windows.Forms.Application.Idle -= idle;
                act(f);
            };
            System.Windows.Forms.Application.Idle += idle;
        });

        public static void Click(System.Windows.Forms.Form f, string text) =>
            f.Controls.OfType<System.Windows.Forms.FlowLayoutPanel>().Single().Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == text).PerformClick();
    }
}
