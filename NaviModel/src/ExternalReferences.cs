/*
 * Keeps one list of external references (labelled links to files, folders or web addresses) for
 * each selectable model item, and lets the user edit, open and save it. ExternalReferences holds a
 * static table that pairs each owner, held only through a weak reference, with its ReferenceList,
 * so asking again for the same owner returns the same list. ReferenceList stores the entries
 * grouped into named containers and turns them to and from an editable text form. That text form
 * is used both by the Manage editor and by serialization. ExternalReferencesView polls the current
 * selection and the list's rev counter, and rebuilds its buttons only when either one changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.EDockForm;
using static SelroNor.InfoWindow;
using Alvetro.Utils;
using Newtonsoft.Json.Bson;
using static Alvetro.Utils.EUtil;
using static NaviModel.GlobalSingleton;

namespace NaviModel
{
    public class ExternalReferences
    {
        /// <summary>
        /// Adds one row per table entry, with the owner's label and its reference count; the label
        /// is null when the owner has been collected.
        /// </summary>
        public static void getInfo(InfoWindowItems iw)
        {
            iw.addCategory("External references");
            foreach (Entry v in entries)
                iw.addInt(v.ownername, v.numEntries);
        }

        /// <summary>
        /// Shared by every owner for the life of the process; getInstance adds to it and cleanup
        /// removes from it.
        /// </summary>
        static List<Entry> entries = new List<Entry>();

        [DebuggerDisplay("Entry {ownername}")]
        class Entry
        {
            /// <summary>
            /// A weak reference, so that the table does not keep a deleted item alive.
            /// </summary>
            private readonly WeakReference _owner = new WeakReference(null);
            public ReferenceList v = new ReferenceList();
            public Entry(ENMSelectable owner)
            {
                _owner.Target = owner;
            }

            public ENMSelectable owner { get { return _owner.Target as ENMSelectable; } }
            public string ownername => owner?.GetLabel();
            public int numEntries => v.Count;

            /// <summary>
            /// Inactive means the owner is gone. Cleanup drops such entries; an empty list handed
            /// out earlier keeps its entry and its edits.
            /// </summary>
            internal bool active()
            {
                if (owner == null) return false;
                return true;
            }
        }

        /// <summary>
        /// Searches linearly with == on the owner and returns the existing list, so edits made
        /// through an earlier call stay visible. A new entry is made only when no match is found.
        /// </summary>
        internal static ReferenceList getInstance(ENMSelectable owner)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].owner == owner)
                    return entries[i].v;
            }
            // Dead entries are pruned only when a new entry is added.
            cleanup();
            var v = new Entry(owner);
            entries.Add(v);
            return v.v;
        }

        /// <summary>
        /// After RemoveAt, the next entry moves into slot i, so i-- makes the loop check that slot
        /// again instead of skipping it.
        /// </summary>
        private static void cleanup()
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (!entries[i].active())
                {
                    entries.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Opens the Manage editor on the selected item's reference list; does nothing when there
        /// is no selection or the item has no list.
        /// </summary>
        public static void s_onAddExternalReference()
        {
            var item = GlobalSingleton.DataModel.GetSelectedItem();
            var er = item?.getExternalReferences();
            var m = er;
            if (m != null)
            {
                m.onManage();
            }
        }
    }

    public abstract class ButtonItem
    {
        public abstract string getContainer();
        public abstract string getName();
        public abstract void execute();
    }

    public class ReferenceList : Alvetro.Common.ESerializer.ESerializable
    {
        /// <summary>
        /// container is the group heading under which the entry is listed; hyperlink is the text
        /// that is run when the entry is clicked.
        /// </summary>
        public class keyVal
        {
            public string container;
            public string name;
            public string hyperlink;
        };

        class ReferenceButtonItem : ButtonItem
        {
            keyVal ef;
            public ReferenceButtonItem(keyVal ef)
            {
                this.ef = ef;
            }
            public override string getContainer()
            {
                return ef.container;
            }

            public override string getName()
            {
                return ef.name;
            }

            public override void execute()
            {
                EUtil.startProcess(getHyperlink(ef.hyperlink));
            }

            /// <summary>
            /// Uses the text as given if a file exists at that path, and otherwise tries it as a
            /// path relative to the project. If that fails or throws, the original text is returned
            /// unchanged. For example, "toppings\\dtm.png" becomes a path under the project folder,
            /// while a web address or folder passes through as it is.
            /// </summary>
            string getHyperlink(string hyperlink)
            {
                if (System.IO.File.Exists(hyperlink))
                    return hyperlink;
                try
                {
                    string f= GlobalSingleton.DataModel.getAbsolutePath(hyperlink);
                    if (System.IO.File.Exists(f))
                        return f;
                }
                catch (Exception) { }


                return hyperlink;
            }
        }

        List<keyVal> keyvallist = new List<keyVal>();
        /// <summary>
        /// Bumped by every edit path; ExternalReferencesView compares it to decide whether to
        /// rebuild its buttons.
        /// </summary>
        public int rev = 0;
        public ReferenceList()
        {
        }

        /// <summary>
        /// Returns new wrappers in list order, which is the grouped order that fromStringList
        /// produced.
        /// </summary>
        public List<ButtonItem> getItems()
        {
            var l = new List<ButtonItem>();
            foreach (keyVal ev in keyvallist)
                l.Add(new ReferenceButtonItem(ev));
            return l;
        }

        /// <summary>
        /// Builds one action per reference, then a separator and a final "Manage..." entry.
        /// </summary>
        internal NaviModel.ActionItems.ActionCollection GetExternalReferenceActionItems()
        {
            var a = new NaviModel.ActionItems.ActionCollection("External references");
            var items = getItems();
            foreach (var i in items)
                a.Add(i.getName(), DataModel.programFeatures.General, i.execute);
            a.AddSeparator();
            a.Add("Manage...", DataModel.programFeatures.General, onManage);
            return a;
        }

        /// <summary>
        /// Writes the list as text to a fixed file in the temp folder: an explanation made only of
        /// '#' lines when the list is empty, or otherwise the grouped entries. The list is replaced
        /// only when StartTextEditor returns true, so closing without saving keeps the old entries.
        /// rev is bumped in either case.
        /// </summary>
        public void onManage()
        {
            string file = Path.Combine(getTempFolder(),"ManageReferences.txt");
            List<string> v = null;
            if (keyvallist.Count == 0)
            {
                v = new List<string>();
                v.Add("#Entries must have a name for the context menu, and a hyperlink to execute on click, in the form <text to see on contextmenu>=<hyperlink>");
                v.Add("#Lines with # as the first character are ignored");
                v.Add("#Relative paths can be used. The path must be relative to the project folder, for example toppings\\dtm.png");
                v.Add("#To apply changes, save on exiting text editor");
                v.Add("#To cancel changes, just exit text editor without saving");
                v.Add("#Examples:");
                v.Add("#Folder=c:\\temp");
                v.Add("#Pdf file=c:\\temp\\somepdf.pdf");
                v.Add("#Website=https://www.vendor.example/");
            }
            else
            {
                v = toStringList(keyvallist);
            }

            File.WriteAllLines(file, v);
            if (GlobalSingleton.DataModel.StartTextEditor(file, true))
            {
                var lines = File.ReadAllLines(file);
                keyvallist = fromStringList(lines);
            }
            rev++;
        }

        /// <summary>
        /// Adds to the end with no container set.
        /// </summary>
        public void addReference(string name, string value)
        {
            var kv = new keyVal();
            kv.name = name;
            kv.hyperlink = value;
            keyvallist.Add(kv);
            rev++;
        }

        /// <summary>
        /// Skips blank lines and lines that start with '#'. A line that starts with "***" sets the
        /// container for every entry that follows it. Each other line is split at its first '=', so
        /// the value may itself contain '='. Surrounding quotes are trimmed, and entries with an
        /// empty name or value are dropped. A line with no '=' gives IndexOf -1, so Substring
        /// throws and the line is skipped. Entries that come before any heading get a container
        /// from calculateContainerName and are sorted by it. Entries under headings follow in file
        /// order.
        /// </summary>
        static List<keyVal> fromStringList(string[] a)
        {
            string currentcontainer = null;
            List<keyVal> l = new List<keyVal>();
            List<keyVal> ll = new List<keyVal>();
            foreach (string q in a)
            {
                string q1 = q.Trim();
                if (!q1.StartsWith("#") && (q1 != ""))
                {
                    if (q1.StartsWith("***"))
                        currentcontainer = q1.Trim(new char[] { '*' }).Trim();
                    else
                    {
                        try
                        {
                            int k = q1.IndexOf('=');

                            string name = q1.Substring(0, k).Trim();
                            string value = q1.Substring(k + 1).Trim().Trim(new char[] { '"' });
                            if (name.Length > 0 && value.Length > 0)
                            {
                                var kv= new keyVal();
                                kv.name = name;
                                kv.hyperlink = value;
                                if (currentcontainer == null)
                                {
                                    // For example, "Pdf file=c:\\temp\\somepdf.pdf" with no
                                    // heading above it gets the container "Documents".
                                    kv.container = calculateContainerName(value);
                                    l.Add(kv);
                                }
                                else
                                {
                                    kv.container = currentcontainer;
                                    ll.Add(kv);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            // OrderBy keeps entries with the same container in their file order.
            l = l.OrderBy(k => k.container).ToList();
            l.AddRange(ll);
            return l;
        }

        /// <summary>
        /// Works on the lowercased value, and the first test that matches decides. A web address is
        /// therefore filed as "Websites" even when it ends in ".pdf". The folder test comes last
        /// and is the only one that looks at the disk.
        /// </summary>
        static string calculateContainerName(string val)
        {
            var s = val.ToLower();

            if (isWebsite(s))
                return "Websites";
            if (isDocument(s))
                return "Documents";
            if (isImage(s))
                return "Images";
            if (isVideo(s))
                return "Videos";
            if (isDrawing(s))
                return "Drawings";
            if (isNaviModel(s))
                return "NaviModel";
            if (is3DModel(s))
                return "3D Model";
            if (isFolder(s))
                return "Folders";
            return "Other";
        }

        /// <summary>
        /// Any exception from the file system counts as not a folder.
        /// </summary>
        private static bool isFolder(string s)
        {
            try
            {
                if (Directory.Exists(s))
                    return true;
            }
            catch(Exception) { }
            return false;
        }

        private static bool isWebsite(string s)
        {
            if (s.Contains("http://"))
                return true;
            if (s.Contains("https://"))
                return true;
            return false;
        }
        private static bool is3DModel(string s)
        {
            // Each format list is comma separated and matched by stringEndsWithOneOf.
            string formats = "3d,3df,3dm,3ds,amf,asab,asat,asm,blend,dae,fbx,flt,ma,max,mb,obj,ogex,par,ply,pod,prt,psm,sab,sat,skp,step,stl,stp,u3d,wire,wrl,wrz,x3d,x3db,x3dbz,x3dv,x3dvz,x3dz,xaml,xgl,xvl,xvrml,z3,zbr,zpr";
            return stringEndsWithOneOf(s, formats.ToLower());
        }

        private static bool isDocument(string s)
        {
            string formats = "csv,doc,docx,htm,html,pdf,ppt,pptx,ps,rtf,txt,xls,xlsx,xml";
            return stringEndsWithOneOf(s, formats.ToLower());
        }

        private static bool isImage(string s)
        {
            string formats = "ai,avci,avcs,avif,avifs,bmp,bpg,cdr,cgm,cur,drw,ecw,fit,fits,flif,fts,gbr,gif,hdp,hdr,heic,heics,heif,heifs,icb,ico,iff,img,jpe,jpeg,jpg,jxr,lbm,liff,mht,nrrd,pam,pbm,pcx,pgf,pgm,png,ppm,psd,ras,sgi,sid,snag,sun,svg,swf,tga,tif,tiff,vda,vicar,vst,wdp,webp,xisf";
            return stringEndsWithOneOf(s, formats.ToLower());
        }

        private static bool isVideo(string s)
        {
            // Its upper-case entries such as "M2TS" still match, because ToLower lowers the whole
            // list before the test.
            string formats = "3g2,3gp,amv,asf,avi,drc,f4a,f4b,f4p,f4v,flv,gifv,M2TS,m2v,m4p,m4v,mkv,mng,mov,mp2,mp4,mpe,mpeg,mpg,mpv,MTS,mxf,nsv,ogg,ogv,qt,rm,rmvb,roq,svi,TS,viv,vob,webm,wmv,yuv";
            return stringEndsWithOneOf(s, formats.ToLower());
        }

        private static bool isDrawing(string s)
        {
            string formats = "dgn,dwf,dwg,dxf,edrw";
            return stringEndsWithOneOf(s, formats.ToLower());
        }

        private static bool isNaviModel(string s)
        {
            string formats = "nmp,mob,hmp,uca";
            return stringEndsWithOneOf(s, formats.ToLower());
        }

        /// <summary>
        /// Needs a dot before the format. For example, "plan.docx" matches "docx" but not "doc",
        /// since it does not end with ".doc".
        /// </summary>
        private static bool stringEndsWithOneOf(string s, string formats)
        {
            foreach (var f in formats.Split(new char[] { ',' }))
                if (s.EndsWith("." + f))
                    return true;
            return false;
        }

        /// <summary>
        /// Writes a "*** name ***" heading each time the container changes, with a blank line
        /// before every heading except the first. Because computed containers are written out as
        /// headings too, later reads keep them as given.
        /// </summary>
        static List<string> toStringList(List<keyVal> er)
        {
            string oldname = null;
            List<string> sl = new List<string>();
            foreach (keyVal e in er)
            {
                if (e.container != oldname)
                {
                    oldname = e.container;
                    if (sl.Count > 0)
                        sl.Add("");
                    sl.Add("*** " + oldname + " ***");

                }
                sl.Add(e.name + "=" + e.hyperlink);
            }
            return sl;
        }

        /// <summary>
        /// When saving, an empty list writes nothing at all, and blank separator lines are dropped.
        /// Headings still mark the groups, so loading rebuilds the same groups through
        /// fromStringList.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            List<string> ls = null;
            if (ser.IsSaving())
            {
                if (keyvallist.Count == 0)
                    return;
                ls = toStringList(keyvallist).Where(k => k != "").ToList();
            }
            ser.SerializeStringList(ref ls, "ExternalReferences");
            if (ser.IsLoading())
            {
                keyvallist = fromStringList(ls.ToArray());
            }
        }

        /// <summary>A reference list is kept inside its owner's node, never as a list of its own.</summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName() => "ReferenceList";
        public bool empty()
        {
            return Count == 0;
        }

        public int Count => keyvallist.Count;
    }

    /// <summary>
    /// Shows the selected item's references as buttons, grouped under container headings.
    /// </summary>
    public class ExternalReferencesView : ButtonsForm
    {
        ReferenceList reflist;
        List<ButtonItem> items;

        public ExternalReferencesView() : base(null, "External References", null)
        {
        }

        public override void Notify(NotifyCode nCode, IDocument doc)
        {
            base.Notify(nCode, doc);
            if (nCode == NotifyCode.Timer)
                onTimer();
        }

        /// <summary>
        /// The dirty check joins the selected item's GUID and the list's rev, so the buttons are
        /// rebuilt only when the selection changes or its list is edited.
        /// </summary>
        void onTimer()
        {
            var sel = GlobalSingleton.DataModel.GetSelectedItem();
            if (!Alvetro.Common.Utils.DirtyCheck.begin(this, "q").add(sel?.GUID).add(getListRev()).isDirty())
                return;

            updateButtons();
        }

        private int getListRev()
        {
            // -1 stands for "no list", which sets it apart from a list whose rev is still 0.
            if (reflist == null) return -1;
            return reflist.rev;
        }

        /// <summary>
        /// Names that start with "---" mark the start of each container group, and the item names
        /// follow in list order.
        /// </summary>
        void updateButtons()
        {
            ENMSelectable s = GlobalSingleton.DataModel.GetSelectedItem();
            reflist = s?.getExternalReferences();
            if (reflist==null)
            {
                setButtonNames(new List<string>());
                return;
            }
            items = reflist.getItems();
            List<string> names = new List<string>();
            string currentcontainer = null;
            foreach (ButtonItem e in items)
            {
                if (e.getContainer() != currentcontainer)
                {
                    currentcontainer = e.getContainer();
                    names.Add("---" + currentcontainer);
                }
                    
                names.Add(e.getName());
            }
            setButtonNames(names);
        }

        /// <summary>
        /// Runs the item at the given index, then rebuilds the buttons from the current selection.
        /// </summary>
        protected override void onClick(int index, object clickedobject)
        {
            items[index].execute();
            updateButtons();
        }
    }

}
