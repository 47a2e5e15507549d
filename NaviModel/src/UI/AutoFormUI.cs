/*
 * Implements the GUI.UI dialogs with AutoForm. Each request builds a small host object holding the
 * values to edit. AutoForm lays out fields from the host's ExposeGui and edits them through ref
 * bindings, and the method reads the host's fields back after the dialog closes; cancelling yields
 * null. The hosts cover a KP range, an editable folder list whose entries remove themselves
 * through an owner reference, and a single string whose layout depends on the prompt text.
 */
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.Logging;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Linq;
using static NaviModel.UI.GUI;

namespace NaviModel.UI
{
    public partial class GUI
    {
        public class AutoFormUI : UI
        {
            public override KpRange GetKpRangeFromUser(double initialkp0, double initialkp1)
            {
                AFKpRange rang = new AFKpRange(initialkp0, initialkp1);

                // The button string gives indices 0 OK, 1 Use mouse and 2 Cancel; Cancel returns
                // null, and Use mouse still returns the edited range.
                int q = new AutoForm(rang, "Range", 300).ShowDialog("OK|Use mouse...|Cancel");

                if (q == 2)
                    return null;
                
                var action = KpRange.Action.OK;
                if (q == 0)
                    action = KpRange.Action.OK;
                if (q == 1)
                    action = KpRange.Action.UseMouse;
                    
                return new KpRange(rang.kp0, rang.kp1,action);
            }

            public override string saveFileDialog(ENMSelectable owner, string extension, string caption)
            {
                ExportFileName fil = new ExportFileName();
                bool q = new AutoForm(fil, caption, 300).ShowDialog();

                if (!q)
                    return null;

                string fn = fil.getFn(owner, extension);
                return fn;
           }

            public override List<double> GetDoublesFromUser(string message, string caption, string names, string recentkey)
            {
                // Only whether recentkey is non-null is passed on, not the key itself.
                return AutoForm.GetDoublesFromUser(message, caption, names, recentkey!=null);
            }

            public override List<string> getFoldersFromUser(List<string> initiallist, string caption)
            {

                FoldersFromUser folderf = new FoldersFromUser();
                folderf.setFolders(initiallist);
                int q = new AutoForm(folderf, "Folders", 300).ShowDialog("OK|Cancel");
                // Any result other than OK, index 0, returns null.
                if (q != 0)
                    return null;

                return folderf.getFolders();
            }


            public override string GetUserString(string sMessage, string caption, string sDefaultValue, string recentKey)
            {
                // The prefill comes from the recent value under recentKey, falling back to
                // sDefaultValue; the edited text is stored back only when accepted.
                var usedvalue = Recent.getString(recentKey, sDefaultValue);
                var uis = new StringHost(sMessage, usedvalue);
                // The owner window is EMessageBox.MF when it is a Form; the as cast gives null
                // otherwise.
                var form = new AutoForm(uis, caption, 300).ShowDialog(Alvetro.Utils.EMessageBox.MF as System.Windows.Forms.Form);
                if (!form)
                    return null;

                Recent.setString(recentKey, uis.s);
                return uis.s;
            }


            private class AFKpRange : SelroNor.AutoForm.Host
            {
                public double kp0;
                public double kp1;

                public AFKpRange(double kp0, double kp1)
                {
                    this.kp0 = kp0;
                    this.kp1 = kp1;
                }

                public void ExposeGui(Handler v)
                {
                    // These are bound by ref, so edits land in kp0 and kp1, which the caller reads
                    // after the dialog closes.
                    v.DoubleWithKPUnit("Start", ref kp0);
                    v.DoubleWithKPUnit("End", ref kp1);
                }
            }

            class FoldersFromUser : SelroNor.AutoForm.Host
            {
                public void ExposeGui(Handler v)
                {
                    // The folder count is fed to DirtyCheck for this host; when it reports dirty,
                    // the handler is flagged and this pass builds no rows.
                    if (Alvetro.Common.Utils.DirtyCheck.begin(this, "EE").add(folders.Count).isDirty())
                    {
                        v.dirty = true;
                        return;
                    }

                    for (int i = 0; i < folders.Count; i++)
                    {
                        var ee = folders[i];

                        // Row keys follow the list index, so after a removal the later entries
                        // take over the keys of the ones before them.
                        var rr = v.KRow("F" + i.ToString());
                        rr.label(ee.dir);
                        // The trashcan button calls the entry's onremove, which removes the entry
                        // from the owner's list; bs supplies the image.
                        rr.button("", ee.onremove, bs, 8, true, true);
                    }
                    v.Button("Add...", onAdd);
                }

                List<Entry> folders = new List<Entry>();

                public class Entry
                {
                    /// <summary>
                    /// Back-reference that lets a button callback remove its own entry.
                    /// </summary>
                    FoldersFromUser owner;
                    public string dir;

                    public Entry(FoldersFromUser owner, string dir)
                    {
                        this.owner = owner;
                        this.dir = dir;
                    }

                    internal void onremove(string txt)
                    {
                        owner.remove(this);
                    }
                }

                internal void setFolders(List<string> initiallist)
                {
                    // Replaces the whole list; a null initiallist throws from Select.
                    folders = initiallist.Select(k => new Entry(this, k)).ToList();
                }

                public List<string> getFolders()
                {
                    return folders.Select(k => k.dir).ToList();
                }

                void onAdd()
                {
                    string s = Alvetro.Utils.EUtil.GetUserFolder("Select folder to monitor", "Folder",null, @"c:\temp");
                    if (s == null)
                        return;

                    folders.Add(new Entry(this, s));
                }

                void bs(string arg1, ButtonSettings arg2)
                {
                    arg2.image = "trashcan";
                }



                /// <summary>
                /// Compares by reference and removes only the first match; an entry not in the list
                /// leaves it unchanged.
                /// </summary>
                public void remove(Entry s)
                {
                    for (int i = 0; i < folders.Count; i++)
                    {
                        if (s == folders[i])
                        {
                            folders.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            class StringHost : SelroNor.AutoForm.Host
            {
                string message;
                public string s;
                /// <summary>
                /// 0 is one labelled field, 1 is a message label row above a text row, and 2 is a
                /// text row only.
                /// </summary>
                int style;

                public StringHost(string message, string startvalue)
                {
                    this.message = message;
                    this.s = startvalue;
                    style = getBestStyleforMessage(message);
                }

                public void ExposeGui(Handler v)
                {
                    if (style == 0)
                        v.String(message, ref s);
                    else if (style == 1)
                    {
                        v.KRow("R1").label(ee);
                        v.KRow("R2").text(ref s);
                    }
                    else if (style == 2)
                    {
                        v.KRow("R1").text(ref s);
                    }

                }

                /// <summary>
                /// Examples: null or "" gives 2, "What do you want?" gives 1, "What" gives 0, and a
                /// message of 10 or more characters without a question mark gives 1.
                /// </summary>
                private int getBestStyleforMessage(string message)
                {
                    if (string.IsNullOrEmpty(message))
                        return 2;
                    if (message.EndsWith("?"))
                        return 1;
                    if (message.Length < 10)
                        return 0;
                    return 1;
                }

                /// <summary>
                /// Label callback that shows the full message with alignx 0 and normal status.
                /// </summary>
                void ee(LabelSettings s, int arg2)
                {
                    s.text = message;
                    s.alignx = 0;
                    s.status = LabelSettings.eStatus.Normal;
                }
            }
        }
    }
}
