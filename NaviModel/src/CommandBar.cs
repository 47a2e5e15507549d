using SelroNor;
using static SelroNor.InfoWindow;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using NaviModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
namespace NaviModel
{
    /// <summary>
    /// Class that keeps a queue of the last 9 right clicks / buttons clicks.
    /// Shortcut 1..9 activates the command shown with that number.
    /// 
    /// Only supports the digit keys of the top row of the keyboard.
    /// </summary>
    public class CommandBar : InfoWindow.Host
    {
        /// <summary>
        /// Called by the digit-key path; s_onCommandBar replaces it with a NaviModelExecutor before
        /// the window is shown.
        /// </summary>
        Executor executor;

        public CommandBar(Executor e) : base() { this.executor = e; }
        public void setExecutor(Executor e) { this.executor = e; }

        public string GetLabel() { return "Command bar"; }
        public static void s_onCommandBar(ENMSelectable.logWindowParams parameters)
        {
            // Make the executor
            GlobalSingleton.DataModel.commandbar.setExecutor(new NaviModelExecutor());

            WeifenLuo.WinFormsUI.Docking.DockContent iw = new SelroNor.InfoWindow(GlobalSingleton.DataModel.commandbar);
            // The window is disposed on close rather than hidden; each open builds a new
            // InfoWindow around the same shared CommandBar.
            iw.HideOnClose = false;
            iw.Show(GlobalSingleton.MF.DockPanel);
        }

        public void registerCommandClick(string command)
        {
            register(command);
        }
        public void registerRightClick(string menutext)
        {
            register(menutext);
        }
        cmd getCommand(string name)
        {
            // Commands are matched by exact text, so the same action registered twice keeps a
            // single slot.
            return commands.Where(x => x.command == name).FirstOrDefault();
        }
        cmd getCommand(int shortcut)
        {
            return commands.Where(x => x.shortcut == shortcut).FirstOrDefault();
        }
        /// <summary>
        /// Slots are capped at 9, so shortcuts stay 1..9 and each slot keeps its shortcut for life.
        /// Once full, the least recently used slot is renamed in place and keeps its digit.
        /// Example: with C1..C9 registered, C10 takes over slot 1 (shortcut 1).
        /// </summary>
        void register(string command)
        {
            cmd c = getCommand(command);

            if (c == null)
            {
                if (commands.Count < 9)
                {
                    c = new cmd();
                    c.command = command;
                    c.shortcut = commands.Count + 1;

                    commands.Add(c);
                }
                else
                {
                    // Repurpose the last line
                    c = getCommandLastInLine();
                    c.command = command;
                }
            }
            // A new slot starts at queueNumber Int32.MaxValue, so every existing entry is shifted
            // back by one and the new entry becomes 0.
            markUsedNow(c);
        }
        cmd getCommandLastInLine()
        {
            // Queue numbers stay dense, 0..Count-1 (see checkQueue), so the slot numbered Count-1
            // is the least recently used. Returns null on an empty list.
            return commands.Find(x => x.queueNumber == commands.Count - 1);
        }
        public string getOldestCommand()
        {
            return getCommandLastInLine()?.command;
        }
        /// <summary>
        /// Moves c to the front. Only entries ahead of c move back by one, so the numbering stays
        /// dense. Example: queue A0 B1 C2, use C, giving C0 A1 B2.
        /// </summary>
        void markUsedNow(cmd c)
        {
            int oldqueueNumber = c.queueNumber;

            foreach (var k in commands)
            {
                if (k.queueNumber < oldqueueNumber)
                {
                    k.queueNumber += 1;
                }
            }
            c.queueNumber = 0;
        }
        /// <summary>
        /// Holds when the sorted queue numbers are exactly 0,1,2,... An empty list passes.
        /// </summary>
        public bool checkQueue()
        {
            var v = commands.Select(x => x.queueNumber).OrderBy(x => x).ToList();
            for (int i = 0; i < v.Count; i++)
            {
                if (v[i] != i) return false;
            }
            return true;
        }
        [DebuggerDisplay("cmd key={shortcut} queue_number={queueNumber} command={command} ")]
        class cmd
        {
            public string command;
            public int shortcut;
            /// <summary>
            /// Int32.MaxValue means "not queued yet", so markUsedNow shifts every other entry back
            /// by one.
            /// </summary>
            public int queueNumber = Int32.MaxValue;
        }

        public interface Executor
        {
            void execute(string command);
        }

        List<CommandBar.cmd> commands = new List<CommandBar.cmd>();


        /// <summary>
        /// Populate the display of last used commands / right clicks.
        /// </summary>
        /// <param name="iw">The InfoWindow to populate.</param>
        public void getInfo(InfoWindowItems iw)
        {
            iw.addCategory("Recently used commands");

            for (int i = 0; i < commands.Count; i++)
            {
                // Cludge: Show only the ceontext menu path / command if it is has recognizable brackets.
                string cs = commands[i].command;
                // Entries of the form "menu path [COMMAND]" show only the text inside the final
                // brackets. An entry ending in "]" with no "[" is shown whole without its last
                // character, because LastIndexOf returns -1 and x becomes 0.
                if (cs.EndsWith("]"))
                {
                    var x = cs.LastIndexOf('[') + 1;
                    cs = cs.Substring(x, cs.Length - x - 1);
                }
                // "|" separates submenu levels in right-click entries.
                cs = cs.Replace("|", " -> ");


                string key = cs;
                string val = commands[i].shortcut.ToString();

                iw.addString(key, val);
            }
        }

        /// <summary>
        /// Try to execute a command in the command bar.
        /// 
        /// Key arguments are digit keys of the top row.
        /// </summary>
        public bool execute(KeyEventArgs e)
        {
            // Only the top-row keys D1..D9 map to 1..9. Numpad and other keys fall outside that
            // range and are rejected.
            int pos = ((int)e.KeyCode) - ((int)System.Windows.Forms.Keys.D0);

            if (!(1 <= pos && pos <= 9))
            {
                return false;
            }

            cmd c = getCommand(pos);
            if (c == null)
                return false;

            // The queue is reordered before the command runs, so the order changes even if the
            // executor throws.
            markUsedNow(c);
            executor.execute(c.command);
            // False is returned even after a command runs.
            return false;
        }



        /// <summary>
        /// Implementation of the Executor interface that fires off context menu actions.
        /// </summary>
        public class NaviModelExecutor : Executor
        {
            public void execute(string command)
            {
                GlobalSingleton.LogMessage(command);

                // The bracketed command form is tried first. Otherwise the text is treated as a
                // context-menu path of the selected item.
                if (fireCommand(command))
                {
                    return;
                }
                fireRightClick(command);
                return;
            }

            /// <summary>
            /// Fire a command, if command is of the form "context menu path [COMMAND]"
            /// </summary>
            /// <returns>True if it managed to activate the command</returns>
            bool fireCommand(string command)
            {
                var a = command.LastIndexOf('[') + 1;
                var b = command.Length - 1;

                // Requires a "[" and at least one character between it and the last character. The
                // last character is assumed to be "]" and is not checked.
                if (a > 0 && b > a)
                {
                    var w = Workspace.Functions.getFunctionFromText(command.Substring(a, b - a));
                    if (w != null)
                    {
                        // The function is called with a null argument.
                        w.Functionality(null);
                        return true;
                    }
                }
                return false;
            }
            bool fireRightClick(string command)
            {
                ENMSelectable k = GlobalSingleton.DataModel.GetSelectedItem();
                if (k == null)
                {
                    return false;
                }
                // A fresh context menu is built from the selected item, so it matches what a real
                // right-click would show now. The item is stored in Tag for the click handler.
                ContextMenuStrip c = new ContextMenuStrip();

                c.Tag = k;
                k.GetContextMenuItems(c.Items);

                {
                    ToolStripItem s = getToolStripItem(command, c.Items);
                    if (s != null)
                    {
                        GlobalSingleton.DataModel.cms_ItemClicked(c, new ToolStripItemClickedEventArgs(s));
                        return true;
                    }
                }
                {
                    // Only one level of submenu is supported: exactly "Parent|Child". Deeper paths
                    // are not fired.
                    string[] v = command.Split(new char[] { '|' });
                    if (v.Length == 2)
                    {
                        ToolStripMenuItem k1 = getToolStripItem(v[0], c.Items);

                        // This doesn't work in cases where parent menu item is "built on demand"
                        // ProjectTreeManager.projectTreeMenu has an event handler for Opening, and populates the menu..
                        // So, we cannot access the eventdata, but rather have to reimplement it.
                        // For now, assume a common case.

                        ToolStripMenuItem k2 = getToolStripItem(v[1], k1?.DropDownItems);
                        if (k2 != null)
                        {
                            ENMSelectable.onSubmenuClick(k2, new ToolStripItemClickedEventArgs(k2));
                            return true;
                        }

                    }
                }
                return false;
            }

            /// <summary>
            /// Matches on exact Text among ToolStripMenuItems only; separators and other item kinds
            /// are skipped. Returns null for a null collection.
            /// </summary>
            ToolStripMenuItem getToolStripItem(string text, ToolStripItemCollection v)
            {
                if (v == null) return null;
                foreach (var r in v)
                {

                    ToolStripMenuItem p = r as ToolStripMenuItem;
                    if (p != null && p.Text == text)
                    {
                        return p;
                    }
                }
                return null;
            }
        }
        public class NoExecutor : Executor
        {
            public void execute(string command) { }
        }
    }
    /// <summary>
    /// Class for testing the functions of CommandBar
    /// </summary>
    public class CommandBarQuickTest
    {
        /// <summary>
        /// When an item is called, that item should be at position 0.
        /// When a new item is called, the oldest one should be removed.
        /// </summary>
        public static bool doCommandBarTest()
        {
            CommandBar z = new CommandBar(new CommandBar.NoExecutor());
            z.registerCommandClick("C1");
            if (!z.checkQueue()) return false;

            z.registerCommandClick("C2");
            if (!z.checkQueue()) return false;

            z.registerCommandClick("C3");
            z.registerCommandClick("C4");
            z.registerCommandClick("C5");
            z.registerCommandClick("C6");
            z.registerCommandClick("C7");
            z.registerCommandClick("C8");
            z.registerCommandClick("C9");
            // C10 takes over the slot of C1, the oldest, which keeps shortcut 1.
            z.registerCommandClick("C10");

            // Check that the oldest element is dropped out
            z.execute(getkeyfor(1));

            if (!z.checkQueue()) return false;

            if (z.getOldestCommand() != "C2") return false;

            return true;


            KeyEventArgs getkeyfor(int number)
            {
                return new KeyEventArgs((Keys)((int)Keys.D0 + number));
            }
        }
    }
}
