/*
 * Lists every registered command in a selection table and runs the one the user picks, with a null
 * argument. For each program and flavor workspace, the table shows how often the command appears
 * in that workspace's Menus.xml and Toolbars.xml. These counts are found by a recursive search of
 * element names. A workspace whose files cannot be loaded shows empty cells and adds nothing to
 * the total. The table's rows follow the order of the command keys, so the row that is picked also
 * indexes the command that is run.
 */
using SelroNor;
using static SelroNor.EDockForm;
using Alvetro.Utils;
using NaviModel;
using NaviModel.Workspace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using static NaviModel.GlobalSingleton;
using System.Xml;
using static NaviModel.ENMSelectable;
using System.Xml.Serialization;

namespace NaviModel
{
    class FireCommand
    {
        public static void s_onFireCommand(logWindowParams parameters)
        {
            new FireCommand().onFireCommand();
        }

        void onFireCommand()
        {
            List<string> labels = new List<string>();
            labels.Add("Command");
            labels.Add("Text");
            labels.Add("Short Description");
            labels.Add("Total use");
            var allprograms= Compiler.getProgramsAndWorkspaces();
            // One ws per column, in the same order as the " (M/T)" labels added beside it.
            List<ws> ws = new List<ws>(allprograms.Count);
            foreach (var program in allprograms)
                foreach (var flavor in program.flavors)
                {
                    string s = program.name;
                    // The column is labelled with the program name alone when the flavor has the
                    // same name, and otherwise as program/flavor.
                    if (flavor != s)
                        s = s + "/" + flavor;
                    labels.Add(s + " (M/T)");
                    ws.Add(new ws(program.name, flavor));
                }
            List<string> commands = Functions.getFunctions().Keys.ToList();
            List<List<string>> items = new List<List<string>>();
            foreach(var cmd in commands)
            {
                var f = Functions.GetFunction(cmd);
                List<string> v = new List<string>();
                v.Add(cmd);
                v.Add(f.Text);
                v.Add(f.Description);
                // Placeholder for "Total use", which is filled in once every workspace has been
                // counted.
                v.Add("");
                int n = 0;
                foreach (var w in ws)
                {
                    int numinmenu = w.getNumOccurancesInMenus(cmd);
                    int numintoolbar = w.getNumOccurancesInToolbars(cmd);
                    // A negative count means the workspace files did not load. That cell is left
                    // empty and adds nothing to the total.
                    if (numinmenu < 0 || numintoolbar < 0)
                    {
                        v.Add("");
                        continue;
                    }
                    n += numinmenu;
                    n += numintoolbar;
                    var sm = getnumber(numinmenu);
                    var st = getnumber(numintoolbar);
                    // For example, 2 menu hits and 0 toolbar hits show as "2/-" and add 2 to the
                    // total.
                    v.Add(sm+"/"+st);
                }
                v[3] = n.ToString();
                items.Add(v);
            }

            int selected=EUtil.listSelect(labels, items,"Fire Command", 0, ColumnHeaderAutoResizeStyle.ColumnContent, null, null, null, "", null);
            if (selected == -1)
                return;
            // The rows were built in the order of the commands list, so the selected row index
            // also indexes that list.
            var handler = Functions.GetFunction(commands[selected]).Functionality;
            handler(null);
        }

        /// <summary>
        /// Shows zero as "-", a positive count as the number, and anything else as "?".
        /// </summary>
        private string getnumber(int cnt)
        {
            if (cnt == 0) return "-";
            if (cnt > 0) return cnt.ToString();
            return "?";
        }

        class ws
        {
            XmlDocument menus = new XmlDocument();
            XmlDocument toolbars = new XmlDocument();
            public ws(string program, string flavor)
            {
                try
                {
                    // Workspace files are looked up under the source tree found from the
                    // "RenriNix" folder. If either file fails to load, both are set to null and
                    // that workspace counts as unavailable.
                    string rootp = Geometry.getParentSourceCodeFolder("RenriNix");
                    string w = rootp + "\\ProgramData\\Workspace\\" + program + "\\" + flavor;


                    menus.Load(w + "\\Menus.xml");
                    toolbars.Load(w + "\\Toolbars.xml");
                }
                catch (Exception)
                {
                    menus = null;
                    toolbars = null;
                }
            }

            /// <summary>
            /// Returns -1 when the files did not load, or otherwise the number of nodes whose name
            /// equals the command, ignoring case.
            /// </summary>
            public int getNumOccurancesInMenus(string cmd)
            {
                if (menus == null) return -1;
                int y = 0;
                Count(menus, cmd.ToLower(), ref y);
                return y;
            }
            public int getNumOccurancesInToolbars(string cmd)
            {
                if (toolbars == null) return -1;
                int y = 0;
                Count(toolbars, cmd.ToLower(), ref y);
                return y;

            }

            /// <summary>
            /// Visits every node depth first, starting at the document itself. It counts each node
            /// whose lowercased name equals cmd, which must already be lowercase. For example,
            /// "Save" counts every &lt;save&gt; or &lt;Save&gt; element at any depth.
            /// </summary>
            private void Count(XmlNode node, string cmd, ref int n)
            {
                if (node.Name.ToLower() == cmd)
                    n++;
                foreach (var c in node.ChildNodes)
                {
                    var nn = c as XmlNode;
                    Count(nn, cmd, ref n);
                }
            }
        }
    }
}
