/*
 * Provides the "Source files" tree node that groups a survey's blocks, and an abstract base for
 * survey regions. The group node turns a delete request into a user selection and removes the
 * chosen nodes from the tree at once. It then queues a command that invalidates maps, removes the
 * blocks' points and rai files, reports each deletion, rebuilds maps and resets the tree. Its
 * other menu items forward to the parent DBSurvey, and its timer tick drives a SyncStatusFinder.
 * Regions keep an outline stored at 100 times the scale of the polylines they hand out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using SelroNor;
using CaltaTec;
using Alvetro.MGeodesy;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class DBSurveyFiles : ENMSelectable
    {
        /// <summary>
        /// Polled on every timer tick through OnTimer.
        /// </summary>
        SyncStatusFinder fs = new SyncStatusFinder();
        public DBSurveyFiles()
            : base("Source files")
        { }
        public override bool CanRemoveChild(ESelectable sel)
        {
            return true;
        }
        
        protected override bool canRemoveChildren()
        {
            return false;
        }

        /// <summary>
        /// sel is preselected in the dialog, and the menu passes null so nothing is preselected.
        /// The chosen nodes leave the tree at once, but database changes happen later in
        /// wDeleteFiles, which unpacks the IDs and the survey from this object array.
        /// </summary>
        public void onDeleteFiles(ESelectable sel)
        {
            DBSurvey sur = getParent<DBSurvey>();
            if (sur == null)
                return;
            List<DBSurveyFile> files = getSelectablesFromUser<DBSurveyFile>("Delete Files", 
                null,
                delegate(DBSurveyFile k) { return k == sel;},
                null,
                "Name|Points",
                getRow
                );
            // Null means the dialog was cancelled.
            if (files == null)
                return;
            List<int> msel = new List<int>();
            for (int i = 0; i < files.Count; i++)
            {
                msel.Add(files[i].fileID);
                RemoveChild(files[i]);
            }
            if (msel.Count == 0)
                return;
            GlobalSingleton.CmdManager.Add("Remove Files", wDeleteFiles, new object[] { msel, sur });
        }
        /// <summary>
        /// Row text matches the "Name|Points" column header.
        /// </summary>
        string getRow(DBSurveyFile k)
        {
            return k.GetLabel() + "|" + k.nBeams;
        }

        /// <summary>
        /// Maps are invalidated for the selected IDs while their points still exist, then points
        /// and rai files are removed. Names are read afterwards for the report, and a null name
        /// skips the report line. Maps are rebuilt and the tree is reset last so views reload.
        /// </summary>
        void wDeleteFiles(object obj, progressCallback progress)
        {
            object[] o = (object[])obj;
            List<int> selfiles = (List<int>)o[0];
            DBTree tree = o[1] == null ? null : ((DBSurvey)o[1]).tree;
            if (tree == null)
                return;
            NaviModelBaseDB db = tree.db;
            if (db == null)
                return;

            commitMapData model_cmd = new commitMapData(db);

            int[] msel = selfiles.ToArray();
            db.InvalidateMaps(progress, model_cmd, msel);
            db.pointDB.removeBeamFiles(progress, msel);
            db.removeRaiFiles(selfiles.ToArray());

            foreach (int f in selfiles)
            {
                string ff =db.getFileName(f);
                if(ff != null)
                    db.report(ff+" Deleted");
            }

            db.createMapsFromPoints(progress, model_cmd);

            tree.Reset(GlobalSingleton.glp,true);
        }
        

        /// <summary>
        /// A sort failure is ignored, and the node is refreshed either way.
        /// </summary>
        private void onSortFiles()
        {
            try
            {
                m_Children.Sort();
            }
            catch (Exception) { }
            Refresh(this); // to update data wharehouse
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
            pf.hasName = false;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            ActionEater ma = new ContextWrap(this, items);
            ma.add("Sort files", onSortFiles); 
            ma.add("Delete files...", delegate() {onDeleteFiles(null);} );
            ma.addSeparator();
            ma.add("Update from NaviEdit...", onUpdateFromNaviEdit);
            ma.add("Mark synced...", onMarkSynced);
            ma.add("Save to NaviEdit...", onSaveToNaviEdit);
            ma.add("Import from NaviEdit...", onImportFromNaviEdit);
			ma.add("Create outlines...", onCreateOutlines);
        }
		private void onCreateOutlines()
		{
			DBSurvey surv = getParent<DBSurvey>();
			if (surv == null)
				return;

            surv.onCreateOutlineOfFiles();
        }
        private void onMarkSynced()
        {
            DBSurvey sur = this.getParent<DBSurvey>();
            if (sur == null)
                return;
            sur.onMarkSynced(null);
        }
        private void onSaveToNaviEdit()
        {
            DBSurvey sur = getParent<DBSurvey>();
            if (sur == null)
                return;
            sur.onSaveToExternal();
        }
        public void onUpdateFromNaviEdit()
        {
            DBSurvey sur = getParent<DBSurvey>();
            if (sur == null)
                return;
            sur.onUpdateFromNaviEdit(null);
        }
        private void onImportFromNaviEdit()
        {
            DBSurvey sur = getParent<DBSurvey>();
            if (sur == null)
                return;
            sur.onImportFromNaviEdit();
        }
        /// <summary>
        /// The sequence text is the number of child nodes.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            SyncState.addParentBulps(this, tni.status_bulps);
            tni.sequenceMessage = m_Children.Count.ToString();
        }
        /// <summary>
        /// The base result is returned unchanged; the sync finder runs on each tick.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool b=base.OnTimer(ticks);
            fs.onTimer(this);
            return b;
        }
    }

    /// <summary>
    /// Base for survey regions. It holds an outline list, an optional z range and an outline flag,
    /// and it supplies bounding box, property grid and polyline output.
    /// </summary>
    public abstract class DBSurveyRegion : ENMSelectable
    {
        public List<EVector3D> area;
        public bool drawoutline;
        /// <summary>
        /// int.MaxValue and int.MinValue mean no z range yet, and GetBoundingBox adds each bound
        /// only after it changes.
        /// </summary>
        public int zmin = int.MaxValue;
        public int zmax = int.MinValue;
        public abstract string getRegionTypeName();

        public DBSurveyRegion()
        {
            this.m_bVisible = true;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Region");

            dgc.addBool("Show Outline", "drawoutline", "Always draw region");
            // The absolute value makes the orientation irrelevant. The factor 0.0001 is the square
            // of the 0.01 polyline scale, so a signed area of -2,000,000 shows as 200.
            dgc.addDoubleWithAreaUnit("Area", Math.Abs(Geometry.calcArea(area) * 0.0001), "Area of filtered area");

            int nLoops, nPoints;
            Geometry.getBoundaryStats(area, out nLoops, out nPoints);
            dgc.addIntReadOnly("Loops", nLoops, "", 1, "Number of loops in this boundary"); 
            dgc.addIntReadOnly("Points", nPoints, "", 1, "Number of points used to define boundary");          
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
        }

        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox r = new EBoundingBox();
            foreach (EVector3D v in area)
            {
                r.Add(v.x, v.y, v.z);
            }
            if (zmin != int.MaxValue)
                r.AddZ(zmin);
            if (zmax != int.MinValue)
                r.AddZ(zmax);
            return r;
        }
        /// <summary>
        /// Draws the outline when the flag is set or the region is selected; subclasses may
        /// override this.
        /// </summary>
        protected virtual bool drawPolygon()
        {
            if (this.drawoutline)
                return true;
            return IsSelected(this);
        }

        /// <summary>
        /// The capabilities query marks the region as a boundary. The polyline query returns the
        /// outline, closed and scaled by 0.01, labelled with the region's name.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isBoundary = true;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                // l refers to the same list as area, so the closing point is appended to the
                // stored outline and later calls find it already closed.
                List<EVector3D> l = area;
                if (l.Count > 2 && !l.First().equalTo(l.Last()))
                    l.Add(l.First());

                pcp.addLine(this, Geometry.scale(l, 0.01), this.GetLabel());
                return true;
            }
            return false;
        }
    }
}
