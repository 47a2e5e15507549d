using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NaviModel;
using SelroNor;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsI
{
    /// <summary>
    /// Steps of the I/K/L/M job tests beside the main window's own and JobsK's (the project's nodes by type name, as most
    /// ROV classes are internal, and their members by name): a member as a number, and polling for a value until it is as wanted.
    /// </summary>
    static class Job
    {
        public static double D(object o, string name) => Convert.ToDouble(Get(o, name));

        public static T Until<T>(Func<T> f, Func<T, bool> ok, int seconds = 30)
        {
            T r = default(T);
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (ok(r = W.Do(f)))
                    return r;
            return r;
        }

        /// <summary>The object list (ListSelectWindow), once it shows, answered with the row holding these texts once it is listed.</summary>
        public static void Pick(params string[] texts)
        {
            var list = W.Dialog<Alvetro.Utils.ListSelectWindow>();
            var row = W.Until(() => list.getListSelectControl().listView1.Items.Cast<ListViewItem>()
                .FirstOrDefault(i => texts.All(t => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(x => x.Text == t))));
            W.Do(() =>
            {
                row.Selected = true;
                list.DialogResult = DialogResult.OK;
            });
            W.Wait(() => !list.Visible);
        }

        /// <summary>The node's reference row set as the grid sets it: its button pressed, the object (its row holding these texts) picked from the list.</summary>
        public static void Choose(ENMSelectable node, string row, params string[] texts)
        {
            W.Form.BeginInvoke(new Action(() =>
            {
                var r = ((ICustomTypeDescriptor)new dynamicGridContent(node)).GetProperties().Cast<PropertyDescriptor>().First(p => p.DisplayName == row);
                ((UITypeEditor)r.GetEditor(typeof(UITypeEditor))).EditValue(null, null, null);
            }));
            Pick(texts);
        }
    }
}
