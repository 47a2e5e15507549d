using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NaviModel;
using Tests.NaviModelProgram;

namespace Tests.JobsH
{
    /// <summary>The steps the jobs H and P share: waiting for the program, a tree node's context item, the dialog it opens.</summary>
    static class Steps
    {
        public static MainWindow W => MainWindow.Instance;

        /// <summary>Polls the condition on the window's thread until it holds or the time is up.</summary>
        public static bool Until(Func<bool> condition, int ms = 20000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(100))
                if (W.Do(condition))
                    return true;
            return false;
        }

        /// <summary>Clicks the node's context item as the tree does (the index counts the items without separators);
        /// queued, so a dialog it opens can be answered.</summary>
        public static void Context(ENMSelectable node, string label) => W.Form.BeginInvoke(new Action(() =>
        {
            var items = new ContextMenuStrip().Items;
            node.GetContextMenuItems(items);
            var texts = items.Cast<ToolStripItem>().Where(i => !(i is ToolStripSeparator)).Select(i => i.Text).ToList();
            node.OnContextMenuCommand(texts.IndexOf(label));
        }));

        /// <summary>The control and all controls inside it.</summary>
        public static System.Collections.Generic.IEnumerable<Control> All(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>The open dialog of type T, once it shows.</summary>
        public static T Dialog<T>() where T : Form
        {
            T form = null;
            Until(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null);
            return form;
        }
    }
}
