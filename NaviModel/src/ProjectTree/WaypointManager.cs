/*
 * Manages the waypoint branch of the project tree: it recognises waypoint files by extension,
 * offers a drop option that loads them as children, creates new waypoint groups and waypoints, and
 * makes a WaypointFile added through its AddChild override the data model's current container. On
 * each timer tick it hashes the count and revision numbers of its selectables, and when a remote
 * service is in use and that hash has changed it sets a flag requesting details from the master. A
 * separate recursive hash covers the GUIDs of visible nodes.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.ProjectTree
{
    public class WaypointManager : ProjectTreeManager
    {
        public static string savefolder = "Waypoints";
        public static string fileExtension = ".wp3";
        public static string s_GetTypeName()
        {
            return "WaypointManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Holds the files that passed IsWaypointFile; running the option loads each one and adds
        /// every file that loads to the data model's waypoint manager.
        /// </summary>
        private class WaypointOption : DropGeneration2_jek.DropOption
        {
            private readonly List<string> files;

            public WaypointOption(List<string> files)
            {
                this.files = files;
            }

            public override void executeOption()
            {
                foreach (var file in files)
                {
                    var wf = LoadFile(file);
                    // A file that fails to load comes back null and is skipped without a message.
                    if (wf != null)
                    {
                        GlobalSingleton.DataModel.GetWaypointManager(true).AddChild(wf, true);
                    }
                }
            }

            public override string getDescription()
            {
                return "Load Waypoint";
            }
        }

        /// <summary>
        /// Adds at most one WaypointOption covering all waypoint files in vFiles; nothing is added
        /// for a null or empty array, when no file matches, or when the LoadWayPoint feature check
        /// fails.
        /// </summary>
        internal static void getDropOptions(string[] vFiles, List<DropGeneration2_jek.DropOption> options)
        {
            if (vFiles == null || vFiles.Length == 0)
            {
                return;
            }

            List<string> files = new List<string>();

            foreach (var file in vFiles)
            {
                if (IsWaypointFile(file))
                {
                    files.Add(file);
                }
            }

            if (files.Count == 0)
            {
                return;
            }

            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadWayPoint))
            {
                options.Add(new WaypointOption(files));
            }
        }

        /// <summary>
        /// Case-insensitive extension test: .wpt, .wp2, .wp3 and .cir all count, so "Route.WP2"
        /// matches.
        /// </summary>
        public static bool IsWaypointFile(string fn)
        {
            return fn.ToLower().EndsWith(".wpt") || fn.ToLower().EndsWith(".wp2") || fn.ToLower().EndsWith(".wp3") || fn.ToLower().EndsWith(".cir");
        }

        public WaypointManager()
            :base(savefolder)
        {

        }

     

        /// <summary>
        /// Deletion is refused as soon as any child WaypointFile refuses it; only when none does,
        /// the base rule decides.
        /// </summary>
        public override bool canBeDeleted()
        {
            if (m_Children.OfType<WaypointFile>().Any(x => x.canBeDeleted() == false))
            {
                return false;
            }

            return base.canBeDeleted();
        }

        private static ESelectable LoadFile(string file)
        {
            return WaypointFile.LoadFile(file);
        }


        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            var add = new ContextWrap(this, items);
            add.addSeparator();
            add.add("New waypoint group...", onNewWaypointGroup);
        }

        private void onNewWaypointGroup()
        {
            NewThings.onNewWaypointGroup();
        }

        public WaypointFile AddContainer(string name)
        {
            var nothing = new WaypointFile();
            nothing.EModel.Name = name;
            AddChild(nothing, true);
            return nothing;
        }

        /// <summary>
        /// After the base add, a WaypointFile becomes the current waypoint container, so the most
        /// recently added group through this overload is the active one.
        /// </summary>
        public override void AddChild(ESelectable sel)
        {
            base.AddChild(sel);
            var waypointFile = sel as WaypointFile;
            if (waypointFile != null)
            {
                GlobalSingleton.DataModel.SetCurrentWaypointContainer(waypointFile);
            }
        }

        public override int OnContextMenuCommand(int nIndex)
        {


            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }

        /// <summary>
        /// The count is hashed before the revisions, so adding or removing an item feeds into the
        /// hash as well as any revision change.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            var wfs = getSelectables<ENMSelectable>();

            Hash hash;
            hash = default(Hash);
            hash.add(wfs.Count);
            foreach (var enmSelectable in wfs)
            {
                hash.add(enmSelectable.RevisionNumber);
            }

            // The && short-circuits, so the dirty check under this manager and the "WaypointCheck"
            // label is only evaluated when a remote service is in use; the flag is set only when
            // the hash differs from the last one recorded.
            if (SyncRoot.UsesRemoteService() && DirtyCheck.begin(this, "WaypointCheck").add(hash.val).isDirty())
            {
                Temp.setBool("RequestDetailsFromMaster", true);
            }

            return base.OnTimer(ticks);
        }

        /// <summary>
        /// If existing group names contain name, their count is appended: with "Route" and
        /// "Route(1)" present, "Route" becomes "Route(2)". Matching is by substring, so a group
        /// named "MyRouteX" also counts.
        /// </summary>
        public WaypointFile CreateNewWaypointFile(string name)
        {
            List<WaypointFile> wpgs = getSelectables<WaypointFile>().Where(o => o.Name.Contains(name)).ToList();
            if (wpgs.Any())
            {
                name += string.Format("({0})", wpgs.Count);
            }
            var nothing = new WaypointFile();
            nothing.EModel.Name = name;
            AddChild(nothing);
            Refresh(this);
            return nothing;
        }

        /// <summary>
        /// Builds a new group holding one waypoint at the current camera target, both named name,
        /// adds the group and selects the waypoint. The target is returned in centimetres and
        /// scaled by 0.01 to metres.
        /// </summary>
        public Waypoint CreateNewWaypoint(string name)
        {
            var wpg = new WaypointFile();
            wpg.EModel.Name = name;
            var cameraTarget_cm = GlobalSingleton.getTargetENZ_cm(new EVector3D(0, 0, 0));
            var wp = new Waypoint(cameraTarget_cm * 0.01, null);
            wp.EModel.Name = name;

            wpg.AddChild(wp, true);

            AddChild(wpg);
            Select(wp);
            Refresh(this);

            return wp;
        }

        /// <summary>
        /// Hash of the GUIDs of this manager and its visible descendants, visited depth first.
        /// </summary>
        public int getHash()
        {
            Hash h;
            h = default(Hash);
            hash(this, ref h);
            return h.val;
        }




        /// <summary>
        /// An invisible node is skipped together with its whole subtree, even if children are
        /// visible. Each child is cast to ENMSelectable, so a child of another type throws
        /// InvalidCastException.
        /// </summary>
        private static void hash(ENMSelectable s, ref Hash h)
        {
            if (!s.m_bVisible)
	        {
                return;
	        }

            h.add(s.GUID.GetHashCode());

            foreach (var c in s.m_Children)
            {
                hash((ENMSelectable)c,ref h);
            }
        }
    }
}
