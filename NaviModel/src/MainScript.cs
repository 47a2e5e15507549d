/*
 * Provides a scripting bridge to the Windows Forms UI and records mouse clicks as script lines.
 * Script lookups start at MainScript.MAIN, which answers a few built-in commands and otherwise
 * resolves names to open forms, their controls or menu items, each wrapped in an IScriptable. A
 * click is posted to the UI thread and then MainScript.clickWait dismisses any EMessageBox and
 * waits before the script goes on. ScriptRecorder works the other way: it filters left- and
 * right-button messages, builds a dotted path to the clicked control, tree node or tool strip
 * item, and logs it as a Click or ContextMenu line.
 */
using Alvetro.Common.Utils.Calculator.Scripter;
using Alvetro.Utils;
using static Alvetro.Utils.TestRobotTasks.Task;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Wraps one tool strip item so a script can walk into its drop-down children and click it.
    /// </summary>
    public class ScriptedToolStripItem:IScriptable
    {
        ToolStripItem tsi;

        public ScriptedToolStripItem(ToolStripItem tsi)
        {
            this.tsi = tsi;
        }

        public void ScriptError(string msg)
        {
            GlobalSingleton.LogMessage(msg);
        }

        /// <summary>
        /// A child matches by its Name in lower case, or by its Text with '&amp;', spaces and dots
        /// removed and lowered, so "&amp;Save As..." matches "saveas". Returns null for items that
        /// are not menu items or when no child matches.
        /// </summary>
        public IScriptable ScriptLookupNamespace(string name)
        {
            if(tsi is ToolStripMenuItem)
            {
                foreach(ToolStripItem ts in ((ToolStripMenuItem)tsi).DropDownItems)
                {
                    if(ts.Name.ToLower()==name)
                        return new ScriptedToolStripItem(ts);
                    if (ts.Text.Replace("&","").Replace(" ","").Replace(".","").ToLower() == name)
                        return new ScriptedToolStripItem(ts);
                }
            }
            return null;
        }

        List<string> IScriptable.ScriptCallFunction(string name, string[] pars)
        {
            if(name=="click")
            {
                // BeginInvoke posts the click and does not wait for it, so a click that opens a
                // modal dialog does not block the script thread; clickWait then handles any
                // message box.
                GlobalSingleton.MF.BeginInvoke((GlobalSingleton.voidDel)delegate ()
                {
                    tsi.PerformClick();
                });
                MainScript.clickWait();
            }
            return new List<string>();
        }
    }

    public class ControlScript:IScriptable
    {
        ControlPos c;

        public ControlScript(ControlPos cp)
        {
            c = cp;
        }

        public void ScriptError(string msg)
        {
            GlobalSingleton.LogMessage(msg);
        }

        /// <summary>
        /// Forms are checked first: a form whose title, without spaces and lowered, starts with the
        /// name is returned at once, which also stops collecting controls from later forms.
        /// Otherwise controls under this wrapper's path (all controls when c is null) are searched:
        /// an exact last path segment wins immediately, else the last control whose last segment
        /// contains the name is used. For "mainform\okbutton" and name "ok", the separator is at 8
        /// and the match at 9, so it becomes the fallback.
        /// </summary>
        public virtual IScriptable ScriptLookupNamespace(string name)
        {
            IScriptable res = null;
            List<ControlPos> lst = new List<ControlPos>();
            // Open forms and their controls are read on the UI thread through MF_Invoke.
            GlobalSingleton.MF_Invoke(delegate ()
            {
                foreach(Form f in Application.OpenForms)
                {
                    CollectControls(f, lst, f.Text.Replace(" ", ""));
                    if (f.Text.Replace(" ", "").ToLower().StartsWith(name))
                    {
                        ControlPos cp = new ControlPos();
                        cp.component = f;
                        cp.path = f.Text.Replace(" ", "");
                        cp.type = "Form";
                        res = new ControlScript(cp);
                        return;
                    }
                }
            });
            if (res != null)
                return res;
            ControlPos tmp = null;
            foreach (ControlPos cp in lst)
            {
                if (c == null || cp.path.StartsWith(c.path))
                {
                    string pth = cp.path.Replace("&", "").ToLower();
                    if (pth.EndsWith("\\" + name.ToLower()))
                        return new ControlScript(cp);
                    int ls = pth.LastIndexOf('\\');
                    int ii = pth.LastIndexOf(name);
                    if (ii > 0 && ii > ls)
                        tmp = cp;
                }
            }
            if (tmp != null)
                return new ControlScript(tmp);
            return res;
        }

        /// <summary>
        /// Returns null when no component is wrapped; unknown function names give an empty list.
        /// </summary>
        public virtual List<string> ScriptCallFunction(string name, string[] pars)
        {
            if (c == null)
                return null;
            if (c.component == null)
                return null;
            if (c.component is ToolStripItem)
            {
                ToolStripItem tsi = (ToolStripItem)c.component;
                if(name=="click")
                {
                    GlobalSingleton.MF.BeginInvoke((GlobalSingleton.voidDel)delegate ()
                    {
                        tsi.PerformClick();
                    });
                    MainScript.clickWait();
                    return new List<string>();
                }
            }
            if (c.component is Button)
            {
                Button b = (Button)c.component;
                if (name == "click")
                {
                    GlobalSingleton.MF.BeginInvoke((GlobalSingleton.voidDel)delegate ()
                    {
                        b.PerformClick();
                    });
                    MainScript.clickWait();
                    return new List<string>();
                }
            }
            if (c.component is Control)
            {
                Control ct = (Control)c.component;
                // "text" needs at least one parameter; pars[0] is read without a length check.
                if (name == "text")
                    GlobalSingleton.MF_Invoke(delegate ()
                    {
                        ct.Text = pars[0];
                    });
            }
            return new List<string>();
        }
    }

    public class MainScript:ControlScript
    {
        /// <summary>
        /// Shared root for lookups and for nested script files; its null control lets lookups
        /// search every open form.
        /// </summary>
        public static MainScript MAIN = new MainScript();

        public MainScript():base(null)
        {

        }

        /// <summary>
        /// Pauses after a click, dismisses an EMessageBox if one is open, then waits for the frame
        /// counter.
        /// </summary>
        public static void clickWait()
        {
            Thread.Sleep(500);
            Button b = null;
            GlobalSingleton.MF_Invoke(delegate ()
            {
                foreach(Form f in Application.OpenForms)
                {
                    // Within one box "no" beats "cancel", and "cancel" beats "ok" and "yes":
                    // "cancel" always replaces the choice, "no" replaces it and ends that box's
                    // scan, and "ok"/"yes" are taken only while nothing is chosen. A later box's
                    // "cancel" or "no" can replace an earlier box's choice.
                    if(f is EMessageBox)
                        foreach (Control c in ((EMessageBox)f).Controls)
                            if (c is Button)
                            {
                                if (((Button)c).Text.ToLower().Equals("cancel"))
                                    b = (Button)c;
                                if (((Button)c).Text.ToLower().Equals("no"))
                                { b = (Button)c; break; }
                                if (b == null)
                                {
                                    if (((Button)c).Text.ToLower().Equals("ok"))
                                        b = (Button)c;
                                    if (((Button)c).Text.ToLower().Equals("yes"))
                                        b = (Button)c; 
                                }
                            }
                }
            });
            if(b!=null)
            {
                GlobalSingleton.MF.BeginInvoke((GlobalSingleton.voidDel)delegate ()
                {
                    b.PerformClick();
                });
                Thread.Sleep(500);
            }
            // Polls every 100 ms until the frame counter reaches 1, with no timeout.
            while (GlobalSingleton.glp.DynamicPar.m_nFrameCount < 1)
                Thread.Sleep(100);
            Thread.Sleep(500);
        }

        public override IScriptable ScriptLookupNamespace(string name)
        {
            // "datamodel" and "tree" both resolve to the same data model object.
            if (name == "datamodel")
                return GlobalSingleton.DataModel;
            if (name == "tree")
                return GlobalSingleton.DataModel;
            return base.ScriptLookupNamespace(name);
        }

        public override List<string> ScriptCallFunction(string name, string[] pars)
        {
            int par = 0;
            // A sleep whose single parameter is not an integer is not handled here and falls
            // through to the later checks.
            if (name == "sleep" && pars.Length == 1 && int.TryParse(pars[0], out par))
            {
                Thread.Sleep(par);
                return new List<string>();
            }
            // First waits up to 2 seconds for the command queue to become non-empty, so jobs
            // queued just after the previous step are not missed, then waits until it drains and
            // adds 500 ms. If nothing is queued, the call takes about 2.5 seconds.
            if (name == "waitjobs")
            {
                DateTime startDT = DateTime.Now;
                while ((DateTime.Now - startDT).TotalSeconds < 2)
                {
                    if (GlobalSingleton.CmdManager.queueSize() > 0)
                        break;
                    Thread.Sleep(100);
                }
                while (GlobalSingleton.CmdManager.queueSize() > 0)
                    Thread.Sleep(100);
                Thread.Sleep(500);
                return new List<string>();
            }
            if (name == "dir")
            {
                if (pars.Length == 2)
                    return new List<string>(Directory.GetFiles(pars[0], pars[1]));
                else if (pars.Length == 1)
                    return new List<string>(Directory.GetFiles(pars[0]));
                else
                    return new List<string>(Directory.GetFiles("."));
            }
            // A script file is looked up relative to the current directory and run against MAIN;
            // the result is a one-element list holding run's return value.
            if(File.Exists("scripts\\"+name+".nmscr"))
            {
                NMScripting nms = new NMScripting();
                return new List<string>(new string[] { nms.run("scripts\\" + name + ".nmscr") });
            }
            // Any other name is passed to the data model.
            return GlobalSingleton.DataModel.ScriptCallFunction(name, pars);
        }
    }

    public class NMScripting : ScriptHandler
    {
        public override void onError(string s)
        {
            GlobalSingleton.LogMessage(s);
        }

        /// <summary>
        /// Parses the whole file and executes it on MAIN. An IOException is swallowed, and the
        /// result is always an empty string.
        /// </summary>
        public string run(string fn)
        {
            try
            {
                parse(File.ReadAllText(fn)).Execute(MainScript.MAIN);
            }
            catch(IOException)
            {

            }
            return "";
        }
    }

    public class ScriptRecorder:IMessageFilter
    {
        /// <summary>
        /// Only instance, built through the private constructor, is registered as the message
        /// filter.
        /// </summary>
        public static ScriptRecorder instance = new ScriptRecorder();

        public static void RecordLine(string ln)
        {
            GlobalSingleton.LogMessage(ln);
        }

        public static void Start()
        {
            Application.AddMessageFilter(instance);
        }

        public static void Stop()
        {
        }

        private ScriptRecorder()
        {

        }

        /// <summary>
        /// Returns false on every path, so each message still reaches its control; only 0x201 and
        /// 0x204 are recorded.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == 0x0113)
                return false;
            if (m.Msg == 0x0200)
                return false;
            if (m.Msg != 0x201 && m.Msg != 0x204)
                return false;
            string path = "";
            Control c = Control.FromHandle(m.HWnd);
            // Walks from the control under the message up its parents, prefixing each name or
            // text, or "MainForm" for the main form. A property grid showing dynamicGridContent
            // stops recording of that click.
            while (c != null)
            {
                if (c is PropertyGrid)
                {
                    PropertyGrid pg = (PropertyGrid)c;
                    if (pg.SelectedObject != null && pg.SelectedObject is SelroNor.dynamicGridContent)
                        return false;
                }
                else if (c is MainForm)
                    path = "MainForm." + path;
                else if (c.Name.Length > 0)
                    path = c.Name + "." + path;
                else if (c.Text.Length > 0)
                    path = c.Text + "." + path;
                c = c.Parent;
            }
            // The high word goes into x and the low word into y. FindComponent takes y as its
            // first (x) parameter, so it receives the low word as x.
            int x = ((int)m.LParam >> 16) & 0xffff;
            int y = ((int)m.LParam)&0xffff;
            string npath;
            FindComponent(y, x, Control.FromHandle(m.HWnd), out npath);
            path += npath;
            path = path.TrimEnd('.');
            path=path.Replace(" ", "");
            // Everything before "DataModel" is cut so tree clicks start at the model, e.g.
            // "MainForm.panel1.DataModel.Pump" becomes "DataModel.Pump".
            int z = path.IndexOf("DataModel");
            if (z >= 0)
                path = path.Substring(z);
            if (m.Msg==0x0201)
                path += ".Click();";
            if (m.Msg == 0x204)
                path += ".ContextMenu();";
            GlobalSingleton.LogMessage(path);
            return false;
        }

        void dgc_onPropertyChanged(ref int index, SelroNor.dynamicEntry entry)
        {

        }

        /// <summary>
        /// Depth-first search for the node whose bounds contain the point. The hit node gives its
        /// own label, and each ancestor with an ENMSelectable tag prefixes its label on the way
        /// back, or "DataModel" when the tag is the DataModel. Returns null if no node in the
        /// subtree is hit.
        /// </summary>
        public static TreeNode findTreeNode(TreeNode n, int x, int y,out string path)
        {
            path = "";
            if (n.Bounds.Contains(x, y))
            {
                if (n.Tag is ENMSelectable)
                    path = ((ENMSelectable)n.Tag).GetLabel();
                return n;
            }
            foreach (TreeNode nx in n.Nodes)
            {
                TreeNode t = findTreeNode(nx, x, y, out path);
                if (t != null)
                {
                    if (n.Tag is ENMSelectable)
                    {
                        if (n.Tag is DataModel)
                            path = "DataModel." + path;
                        else
                            path = ((ENMSelectable)n.Tag).GetLabel() + "." + path;
                    }
                    return t;
                }
            }
            return null;
        }

        public static Component FindComponent(int x, int y, Control c,out string path)
        {
            if (c == null)
            {
                path = "";
                return null;
            }
            // Returns null whether or not a node is hit; the result is carried only in path, which
            // the next root's failed search resets to "".
            if (c is SelroNor.TreeViewStrategy)
            {
                SelroNor.TreeViewStrategy tvs = (SelroNor.TreeViewStrategy)c;
                path = "";
                foreach(TreeNode n in tvs.Nodes)
                {
                    TreeNode tn = findTreeNode(n, x, y, out path);
                    if (tn != null)
                        return null;
                }
                return null;
            }
            if(c is ToolStrip)
            {
                foreach(ToolStripItem ts in ((ToolStrip)c).Items)
                {
                    // Path is the hit item's text without '&', prefixed by each non-empty owner
                    // item text up the chain. If no item is hit, this falls through and returns
                    // the strip itself with an empty path.
                    if(ts.Bounds.Contains(x,y))
                    {
                        path = ts.Text.Replace("&", "");
                        ToolStripItem tts = ts.OwnerItem;
                        while(tts!=null)
                        {
                            string a = tts.Text.Replace("&", "");
                            if (a != "")
                                path = a + "." + path;
                            tts = tts.OwnerItem;
                        }
                        return ts;
                    }
                }
            }
            path = "";
            return c;
        }
    }
}
