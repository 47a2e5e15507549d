using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Alvetro.Utils.TestRobotTasks
{
    // What the robot's script language finds on screen: every control and menu item of a form under a
    // backslash path built from names/texts, plus the extra click spots the program reports for
    // controls that draw their own choices (getClickableThingsForControl).
    public abstract partial class Task
    {
        public class ControlPos
        {
            /// <summary>The control, menu item or form (null for a click spot inside a control).</summary>
            public object component;
            public string path = "";
            public string type = "";
            /// <summary>Screen position of a click spot.</summary>
            public Point position;
        }

        /// <summary>Set by the program: the click spots inside a control (parent path given), or null.</summary>
        public static Func<Control, string, List<ControlPos>> getClickableThingsForControl;

        /// <summary>Adds root's controls and menu items (recursively) to lst with paths under path.</summary>
        public static void CollectControls(Control root, List<ControlPos> lst, string path)
        {
            foreach (Control c in root.Controls)
            {
                string p = path + "\\" + partName(c.Name, c.Text);
                lst.Add(new ControlPos { component = c, path = p, type = c.GetType().ToString() });
                var extra = getClickableThingsForControl?.Invoke(c, p);
                if (extra != null) lst.AddRange(extra);
                if (c is ToolStrip ts) CollectItems(ts.Items, lst, p);
                CollectControls(c, lst, p);
            }
        }

        private static void CollectItems(ToolStripItemCollection items, List<ControlPos> lst, string path)
        {
            foreach (ToolStripItem i in items)
            {
                string p = path + "\\" + partName(i.Name, i.Text);
                lst.Add(new ControlPos { component = i, path = p, type = i.GetType().ToString() });
                if (i is ToolStripDropDownItem dd) CollectItems(dd.DropDownItems, lst, p);
            }
        }

        private static string partName(string name, string text) => (string.IsNullOrEmpty(text) ? name : text).Replace(" ", "");

        /// <summary>The files a run writes differently each time (logs, temporary and Explorer files) left out.</summary>
        public static string[] removeIrrelevantFiles(string[] files)
        {
            string[] ext = { ".log", ".tmp", ".bak" }, names = { "thumbs.db", "desktop.ini" };
            return files.Where(f => !ext.Contains(Path.GetExtension(f).ToLowerInvariant()) && !names.Contains(Path.GetFileName(f).ToLowerInvariant())).ToArray();
        }
    }

    /// <summary>Compares a robot run's output file with the reference one.</summary>
    public static class CompareFile
    {
        /// <summary>Null when the files hold the same bytes, else what differs.</summary>
        public static string compareFiles(string f1, string f2)
        {
            if (Path.GetExtension(f1).Equals(".pdf", StringComparison.OrdinalIgnoreCase)) return compareAlvetroPDF(f1, f2);
            byte[] a = File.ReadAllBytes(f1), b = File.ReadAllBytes(f2);
            if (a.Length != b.Length) return f1 + ": size " + a.Length + " <> " + b.Length;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i]) return f1 + ": differs at byte " + i;
            return null;
        }

        /// <summary>PDFs of the program's writer compared line by line, leaving out the creation/modification stamps.</summary>
        public static string compareAlvetroPDF(string f1, string f2)
        {
            Func<string, string[]> lines = f => File.ReadAllLines(f, Encoding.GetEncoding(28591))
                .Where(l => !l.Contains("/CreationDate") && !l.Contains("/ModDate")).ToArray();
            string[] a = lines(f1), b = lines(f2);
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
                if (a[i] != b[i]) return f1 + ": line " + (i + 1) + " differs";
            return a.Length == b.Length ? null : f1 + ": " + a.Length + " <> " + b.Length + " lines";
        }
    }
}
