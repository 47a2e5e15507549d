using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NaviModel;
using NaviModel.ActionItems;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using SelroNor;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsE
{
    // Shared steps of the D29/D30/E32/E33/G36 job tests (beyond MainWindow's): runline files loaded as the drop's
    // "Load Runline" option loads them once its feature check passes, a node's context action as GetActions builds it
    // (its item hidden by the General feature check), and an AutoForm's check-list rows picked.
    static class Steps
    {
        public static MainWindow W
        {
            get { var w = MainWindow.Instance; Assert.Null(w.Failure); return w; }
        }

        public static string File(string dir, string name, string text)
        {
            string fn = Path.Combine(dir, name);
            System.IO.File.WriteAllText(fn, text);
            return fn;
        }

        /// <summary>What a drop of the files runs behind RunlineManager's LoadRunline check: its RunlineOption.</summary>
        public static List<NMRunlineContainer> LoadRunlines(params string[] files) => W.Do(() =>
        {
            var before = MainWindow.DM.getSelectables<NMRunlineContainer>();
            var option = typeof(RunlineManager).GetNestedType("RunlineOption", BindingFlags.NonPublic);
            ((DropGeneration2_jek.DropOption)Activator.CreateInstance(option, new List<string>(files))).executeOption();
            return MainWindow.DM.getSelectables<NMRunlineContainer>().Except(before).ToList();
        });

        /// <summary>The node's context action by its path of collection names, as the tree's menu gets it.</summary>
        public static ActionItem Action(ENMSelectable node, params string[] path) => W.Do(() =>
        {
            var ac = new ActionCollection("");
            node.GetActions(ac);
            foreach (var name in path.Take(path.Length - 1))
                ac = ac.Items.OfType<ActionCollection>().First(c => c.Name == name);
            return ac.Items.OfType<ActionItem>().First(a => a.Name == path.Last());
        });

        /// <summary>Runs the item's click as its menu item does, not waiting (it opens dialogs).</summary>
        public static void Click(ActionItem a) => W.Form.BeginInvoke(a.OnClick);


        /// <summary>The AutoForm with this caption, once it shows: of its check-list rows only the one named ticked, then OK.</summary>
        public static void Pick(string caption, string item)
        {
            var f = W.Settings(caption);
            W.Do(() =>
            {
                foreach (var (label, editor) in SelroNorUi.AutoFormTests.Rows(f))
                    if (editor is CheckBox c && label != null && label.Contains(" : "))
                        c.Checked = label == item;
                MainWindow.Click(f, "OK");
            });
        }

        public static (double x, double y, double kp)[] Points(NMRunline r) =>
            W.Do(() => r.getPoints().Select(p => (p.x, p.y, p.KP)).ToArray());
    }
}
