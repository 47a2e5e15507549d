using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.ActionItems;
using SelroNor;
using Tests.NaviModelProgram;

namespace Tests.JobsD4
{
    // Steps of the D4 tests (D27 saves and edits of a line) beside the window's own.
    static class Steps
    {
        public const double E0 = 500000, N0 = 6200000;

        /// <summary>A digitized line through (E0 + e, N0 + n, z) made as "Create line..." makes one (DM.addDigitizedLine).</summary>
        public static EDigitizedLine Line(string name, params (double e, double n, double z)[] p)
        {
            var w = MainWindow.Instance;
            w.Do(() => MainWindow.DM.addDigitizedLine(p.Select(q => new EVector3D(E0 + q.e, N0 + q.n, q.z)).ToList(), name));
            return w.Until(() => MainWindow.DM.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == name));
        }

        /// <summary>The line's vertices in metres relative to (E0, N0).</summary>
        public static (double e, double n, double z)[] Points(EDigitizedLine l) =>
            MainWindow.Instance.Do(() => l.m_vPointList_cm.Select(p => (p.x / 100 - E0, p.y / 100 - N0, p.z / 100)).ToArray());

        /// <summary>Clicks the line's context action (its item hidden when its feature is missing) as the tree's menu item runs it, not waiting.</summary>
        public static void Click(EDigitizedLine l, string collection, string item) => MainWindow.Instance.Form.BeginInvoke(new Action(() =>
        {
            var ac = new ActionCollection("");
            l.GetActions(ac);
            ac.Items.OfType<ActionCollection>().First(c => c.Name == collection).Items.OfType<ActionItem>().First(a => a.Name == item).OnClick();
        }));

        /// <summary>The AutoForm with this caption, once it shows: rows set by their label, then OK.</summary>
        public static void Fill(string caption, params (string label, string text)[] rows)
        {
            var w = MainWindow.Instance;
            var f = w.Until(() => Application.OpenForms.OfType<AutoForm>().FirstOrDefault(x => x.Visible && x.Text == caption));
            w.Do(() =>
            {
                foreach (var (label, text) in rows)
                {
                    var editor = Tests.SelroNorUi.AutoFormTests.Rows(f).Where(r => r.label != null && r.label.StartsWith(label)).OrderBy(r => r.label == label ? 0 : 1).First().editor;
                    if (editor is CheckBox c) c.Checked = text == "true";
                    else editor.Text = text;
                }
                MainWindow.All(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
        }

        /// <summary>Calls the (non-public) method of the object (a Type for a static one) on the window's thread.</summary>
        public static object Call(object o, string method, params object[] args)
        {
            var t = o as Type ?? o.GetType();
            var m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First(x => x.Name == method && x.GetParameters().Length == args.Length);
            return MainWindow.Instance.Do(() => m.Invoke(o is Type ? null : o, args));
        }
    }
}
