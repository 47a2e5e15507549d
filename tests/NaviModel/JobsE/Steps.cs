using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NaviModel;
using NaviModel.Background;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using SelroNor;
using Tests.NaviModelProgram;

namespace Tests.JobsE
{
    // Shared steps of the D29/D30/E32/E33/G36 job tests (beyond MainWindow's): runline files loaded as the drop's
    // "Load Runline" option loads them once its feature check passes, an AutoForm's check-list rows picked, and a new
    // background map of a server.
    static class Steps
    {
        public static string File(string dir, string name, string text)
        {
            string fn = Path.Combine(dir, name);
            System.IO.File.WriteAllText(fn, text);
            return fn;
        }

        /// <summary>What a drop of the files runs behind RunlineManager's LoadRunline check: its RunlineOption.</summary>
        public static List<NMRunlineContainer> LoadRunlines(params string[] files) => MainWindow.Checked.Do(() =>
        {
            var before = MainWindow.DM.getSelectables<NMRunlineContainer>();
            var option = typeof(RunlineManager).GetNestedType("RunlineOption", BindingFlags.NonPublic);
            ((DropGeneration2_jek.DropOption)Activator.CreateInstance(option, new List<string>(files))).executeOption();
            return MainWindow.DM.getSelectables<NMRunlineContainer>().Except(before).ToList();
        });

        /// <summary>The AutoForm with this caption, once it shows: of its check-list rows only the one named ticked, then OK.</summary>
        public static void Pick(string caption, string item)
        {
            var w = MainWindow.Checked;
            var f = w.Settings(caption);
            w.Do(() =>
            {
                foreach (var (label, editor) in SelroNorUi.AutoFormTests.Rows(f))
                    if (editor is CheckBox c && label != null && label.Contains(" : "))
                        c.Checked = label == item;
                MainWindow.Click(f, "OK");
            });
        }

        public static (double x, double y, double kp)[] Points(NMRunline r) =>
            MainWindow.Checked.Do(() => r.getPoints().Select(p => (p.x, p.y, p.KP)).ToArray());

        /// <summary>A new background map of the server chosen from the list that MapsManager's new map shows.</summary>
        public static NMBackgroundMap NewMap(string name)
        {
            var w = MainWindow.W;
            w.Form.BeginInvoke(new System.Action(() => MainWindow.DM.GetMaps(true).onNewBackgroundMap()));
            var form = w.Until(() => MainWindow.DM.GetMaps(true).BackgroundSelectorForm);
            w.Do(() =>
            {
                var list = MainWindow.All(form).OfType<ListBox>().Single();
                list.SelectedIndex = list.Items.IndexOf(name);
                MainWindow.Click(form, "OK");
            });
            return w.Until(() => MainWindow.DM.getSelectables<NMBackgroundMap>().FirstOrDefault(m => m.getSelectedServer() == name));
        }
    }
}
