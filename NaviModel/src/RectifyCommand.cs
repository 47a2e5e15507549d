/*
 * Warps a survey's points so that a chosen source digitized line maps onto a chosen destination
 * line, writing the result to a new database that is then opened. While the form is open, DrawGL
 * previews the warp. One background job loads the points within r_cm of the source line's two
 * endpoints, and a second passes them through both curved axes. The callbacks store the results on
 * the UI thread via BeginInvoke. Running flags and dirty checks allow one job of each kind at a
 * time, rerun only on change, and wExecute does the full conversion over every file.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.GeneralObject;
using CaltaTec;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.Utils;
using Alvetro.Common.DTM.DTM;

namespace NaviModel
{
    public class RectifyCommand : SimpleCommand, Host, DataModel.TimerTarget, DataModel.DrawListener
    {
        DBSurvey sur;
        List<EDigitizedLine> allLines;
        List<string> lineNames;
        /// <summary>
        /// Indices into allLines, set by the two combo boxes; they default to the first and second
        /// line.
        /// </summary>
        int isource, idestin;
        bool sourceJobRunning, destinJobRunning;
        /// <summary>
        /// Tick count stamped when source clouds arrive, so the destination dirty check sees a
        /// change after every reload.
        /// </summary>
        int sourceRev;
        DepthColorTexture rainbowTexture;
        Cloud sourceCloudBeg, sourceCloudEnd, destinCloudBeg, destinCloudEnd;
        /// <summary>
        /// Preview radius: twenty database cells.
        /// </summary>
        double r_cm;

        public RectifyCommand(DBSurvey sur)
        {
            this.sur = sur;
            isource = 0;
            idestin = 1;
            allLines = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();
            lineNames = new List<string>(allLines.Count);
            r_cm = sur.tree.db.cellSize * 20;
            // lineNames is filled in allLines order, so a combo index selects the matching line.
            foreach (var l in allLines)
            {
                lineNames.Add(l.GetLabel());
            }
        }

        public void showForm()
        {
            GlobalSingleton.DataModel.addDrawObject(this);
            GlobalSingleton.DataModel.addTimerTarget(this);
            // The camera starts at the first point of the first line, if that line has two or more
            // points.
            var ps = getLine(0);
            if (ps != null)
            {
                GlobalSingleton.glp.Camera.FlyTo(ps[0], 50);
            }
            GlobalSingleton.DataModel.applyTransparency(true);
            new AutoForm(this, "Rectify", 300).Show(GlobalSingleton.MF, onOKClicked, onCancelClicked);
        }

        private void onOKClicked(Host h)
        {
            // An out-of-range index or a line with fewer than two points blocks the job; the form
            // is torn down either way.
            var ps0 = getLineSource();
            var ps1 = getLineDestin();
            if (ps0 != null && ps1 != null)
            {
                startThread(null);
            }
            else
            {
                EMessageBox.ShowError("Can't use selected lines. Only lines with 2 or more points are allowed!", "Rectify");
            }
            onClose();
        }

        private void onCancelClicked(Host h)
        {
            onClose();
        }

        private void onClose()
        {
            // Undoes the three registrations made in showForm.
            GlobalSingleton.DataModel.applyTransparency(false);
            GlobalSingleton.DataModel.removeDrawObject(this);
            GlobalSingleton.DataModel.removeTimerTarget(this);
        }

        public void ExposeGui(Handler v)
        {
            // The ref arguments write selections straight into isource and idestin, which DrawGL's
            // dirty checks then pick up.
            v.Combo("Source (From)", ref isource, lineNames);
            v.Combo("Destination (To)", ref idestin, lineNames);
        }

        public void onTick()
        {
        }

        public void DrawGL(GLParameters glp)
        {
            var ps0 = getLineSource();
            var ps1 = getLineDestin();
            if (ps0 == null)
            {
                return;
            }
            if (ps1 == null)
            {
                return;
            }
            // The source job reruns only when the source line's points change and no job is in
            // flight; sourceJobEnd clears the flag.
            if (!sourceJobRunning && DirtyCheck.begin(this, "source").add(ps0).isDirty())
            {
                sourceJobRunning = true;
                updateSourceClouds();
            }
            // The destination job needs both source clouds and reruns when the destination line
            // changes or sourceRev is restamped, as after new source clouds load.
            if (sourceCloudBeg != null && sourceCloudEnd != null)
            {
                if (!destinJobRunning)
                {
                    var dc1 = DirtyCheck.begin(this, "sourceClouds");
                    dc1.add(ps1);
                    dc1.add(sourceRev);
                    if (dc1.isDirty())
                    {
                        destinJobRunning = true;
                        updateDestinClouds();
                    }
                }
            }
            if (rainbowTexture == null)
            {
                rainbowTexture = new DepthColorTexture();
            }
            // Only the rectified clouds are drawn, plus surface circles of radius r_cm at the
            // source line's endpoints, where the clouds were sampled.
            drawCloud(destinCloudBeg, rainbowTexture);
            drawCloud(destinCloudEnd, rainbowTexture);
            drawSurfaceCircle(ps0.First(), glp);
            drawSurfaceCircle(ps0.Last(), glp);
        }

        void drawSurfaceCircle(EVector3D p, GLParameters glp)
        {
            sur.drawFastSurfaceCircle(p.x, p.y, r_cm, 30, glp);
        }

        /// <summary>
        /// Points are packed x,y,z floats relative to center, keeping float offsets small; height
        /// sets the colour span.
        /// </summary>
        class Cloud
        {
            public EVector3D center;
            public float[] pts;
            public double height;
        }

        static void drawCloud(Cloud cloud, DepthColorTexture texture)
        {
            if (cloud == null)
            {
                return;
            }
            var center = GlobalSingleton.glp.Camera.TargetENZ_cm;
            texture.startDrawing();
            // The colour ramp is tied to the centre depth and the cloud height; loaded source
            // clouds have height 0.
            texture.setupTexGen(cloud.center.z, cloud.center.z, cloud.height);
            eGl.PointSize(2);
            eGl.PushMatrix();
            // Translating by centre minus camera target puts the relative points into the
            // camera-target frame.
            eGl.glTranslate(cloud.center - center);
            eGl.DrawVertexArray(cloud.pts, null, false);
            eGl.PopMatrix();
            texture.endDrawing();
        }

        public void updateDestinClouds()
        {
            var ps0 = getLineSource();
            var ps1 = getLineDestin();
            if (ps0 == null)
            {
                return;
            }
            if (ps1 == null)
            {
                return;
            }
            // Everything the static worker needs is boxed into an object array, because it reaches
            // no instance state; destinEnd receives the result.
            GlobalSingleton.glp.m_DrawCmds.Add("destinclouds", new simpleCommand(wUpdateDestinClouds),
                new object[]{
                sourceCloudBeg,
                sourceCloudEnd,
                ps0,
                ps1,
                new GlobalSingleton.simpleDel(destinEnd)});
        }

        /// <summary>
        /// Runs off the UI thread. Both axes are rebuilt and normalized from the line points, then
        /// both source clouds are rectified and sent back through BeginInvoke so fields change on
        /// the UI thread.
        /// </summary>
        static void wUpdateDestinClouds(object obj, progressCallback cb)
        {
            object[] os = obj as object[];
            var sb = os[0] as Cloud;
            var se = os[1] as Cloud;
            var ps0 = os[2] as List<EVector3D>;
            var ps1 = os[3] as List<EVector3D>;
            var del = os[4] as GlobalSingleton.simpleDel;
            CurvedAxis sourceCas = new CurvedAxis(ps0, null);
            CurvedAxis destCas = new CurvedAxis(ps1, null);
            sourceCas.normalizeAxis();
            destCas.normalizeAxis();
            var cadb = wRectifyCloud(se, sourceCas, destCas);
            var cade = wRectifyCloud(sb, sourceCas, destCas);
            GlobalSingleton.MF.BeginInvoke(del, new object[] { new object[] { cadb, cade } });
        }

        void destinEnd(object o)
        {
            var os = o as object[];
            destinCloudBeg = os[0] as Cloud;
            destinCloudEnd = os[1] as Cloud;
            GlobalSingleton.updateAllViews();
            // The flag is cleared only after the clouds are stored, so the next DrawGL works from
            // the new results.
            destinJobRunning = false;
        }

        /// <summary>
        /// Each point is made absolute, expressed in source-axis terms by xyz2stz, then placed
        /// along the destination axis by stz2xyz. A null result keeps the point where it was.
        /// </summary>
        static Cloud wRectifyCloud(Cloud cloud, CurvedAxis cas, CurvedAxis cad)
        {
            try
            {
                List<EVector3D> ps = new List<EVector3D>(cloud.pts.Length / 3);
                Histogram h = new Histogram();
                EBoundingBox bbox = new EBoundingBox();
                for (int i = 0; i < cloud.pts.Length;)
                {
                    double x = cloud.pts[i++] + cloud.center.x;
                    double y = cloud.pts[i++] + cloud.center.y;
                    double z = cloud.pts[i++] + cloud.center.z;
                    EVector3D p0 = cas.xyz2stz(new EVector3D(x, y, z));
                    EVector3D p1 = cad.stz2xyz(p0);
                    if (p1 == null)
                    {
                        p1 = new EVector3D(x, y, z);
                    }
                    ps.Add(p1);
                    h.add((int)Math.Round(p1.z));
                    bbox.Add(p1);
                }
                // Points are re-centred on their bounding box, since they have moved away from the
                // old centre.
                EVector3D center = bbox.Center;
                float[] pts = new float[ps.Count * 3];
                int ii = 0;
                foreach (var p in ps)
                {
                    pts[ii++] = (float)(p.x - center.x);
                    pts[ii++] = (float)(p.y - center.y);
                    pts[ii++] = (float)(p.z - center.z);
                }
                // Height is getMedian(0.95) minus getMedian(0.05) over the depths rounded into the
                // histogram.
                int iz0 = h.getMedian(0.05);
                int iz1 = h.getMedian(0.95);
                return new Cloud()
                {
                    pts = pts,
                    center = center,
                    height = iz1 - iz0,
                };
            }
            catch (Exception)
            {
            }
            // Any exception, including one from a null input cloud, yields null, which drawCloud
            // skips.
            return null;
        }
        public void updateSourceClouds()
        {
            var ps = getLineSource();
            if (ps == null)
            {
                return;
            }
            // The endpoints, database, callback and radius are boxed for the static worker; the
            // worker unboxes r_cm as double, so it must stay a double here.
            GlobalSingleton.glp.m_DrawCmds.Add("getpts", new simpleCommand(wUpdateSourceClouds),
                new object[]{
                ps.First(),
                ps.Last(),
                sur.tree.db,
                new GlobalSingleton.simpleDel(sourceJobEnd),
                r_cm});
        }

        static void wUpdateSourceClouds(object obj, progressCallback cb)
        {
            object[] os = obj as object[];
            var beg = os[0] as EVector3D;
            var end = os[1] as EVector3D;
            var db = os[2] as NaviModelBaseDB;
            GlobalSingleton.simpleDel del = os[3] as GlobalSingleton.simpleDel;
            double r_cm = (double)os[4];
            var cb1 = loadCloud(beg, db, r_cm);
            var cb2 = loadCloud(end, db, r_cm);
            GlobalSingleton.MF.BeginInvoke(del, new object[] { new object[] { cb1, cb2 } });
        }

        void sourceJobEnd(object o)
        {
            object[] os = o as object[];
            sourceCloudBeg = os[0] as Cloud;
            sourceCloudEnd = os[1] as Cloud;
            sourceRev = Environment.TickCount;
            sourceJobRunning = false;
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// The box query is square, so points outside the radius by horizontal distance are
        /// dropped. With r_cm 1000, an offset of (800,800) has squared distance 1,280,000 &gt;
        /// 1,000,000 and is skipped.
        /// </summary>
        static Cloud loadCloud(EVector3D center_cm, NaviModelBaseDB db, double r_cm)
        {
            List<float> pts = new List<float>(1000);
            double r_cm2 = r_cm * r_cm;
            EBoundingBox bbox = new EBoundingBox();
            bbox.Add(center_cm);
            bbox.Inflate(r_cm);
            var recs0 = db.pointDB.iteratePointsInBox(bbox, null, true);
            foreach (var recs in recs0)
            {
                // Null levels and null records are skipped.
                if (recs == null)
                {
                    continue;
                }
                foreach (var r in recs)
                {
                    if (r == null)
                    {
                        continue;
                    }
                    EVector3D p = new EVector3D(r.E_cm_asInteger, r.N_cm_asInteger, r.Depth_cm_asInteger);
                    var l2 = p.squaredHorizontalDistance(center_cm);
                    if (l2 > r_cm2)
                    {
                        continue;
                    }
                    pts.Add((float)(p.x - center_cm.x));
                    pts.Add((float)(p.y - center_cm.y));
                    pts.Add((float)(p.z - center_cm.z));
                }
            }
            return new Cloud()
            {
                pts = pts.ToArray(),
                center = center_cm,
                height = 0
            };
        }

        List<EVector3D> getLineSource()
        {
            return getLine(isource);
        }

        List<EVector3D> getLineDestin()
        {
            return getLine(idestin);
        }

        /// <summary>
        /// Returns the line's own point list, so callers see later edits; returns null for an
        /// out-of-range index or fewer than two points.
        /// </summary>
        List<EVector3D> getLine(int i)
        {
            if (allLines != null)
            {
                if (0 <= i && i < allLines.Count)
                {
                    EDigitizedLine l = allLines[i];
                    if (l.m_vPointList_cm.Count >= 2)
                    {
                        return l.m_vPointList_cm;
                    }
                }
            }
            return null;
        }

        public override void wExecute(progressCallback cb)
        {
            // Indexes allLines directly and rebuilds both axes rather than reusing preview state.
            EDigitizedLine startLine = allLines[isource];
            EDigitizedLine destLine = allLines[idestin];

            CurvedAxis cas = new CurvedAxis(startLine.m_vPointList_cm, null);
            CurvedAxis cad = new CurvedAxis(destLine.m_vPointList_cm, null);
            cas.normalizeAxis();
            cad.normalizeAxis();

            string path = null;
            var sourceDb = sur.tree.db;
            if (sourceDb == null)
            {
                return;
            }
            NaviModelDB newdb = null;
            {
                try
                {
                    // The new database gets a unique name derived from the source filename, with
                    // the same cell size; creation errors go to the UI thread as a message.
                    path = EUtil.getUniqueFilename(sourceDb.FileName);
                    newdb = new NaviModelDB(
                        new BlobPackerFactory(), path, sourceDb.cellSize);
                }
                catch (System.Exception e)
                {
                    string err = "Unable to create DTM: " + e.Message;
                    GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.simpleDel(onErrorEnd), err);
                    return;
                }
            }
            commitMapData cmd = new commitMapData(newdb);
            newdb.report("Rectify, FromFile=" + sourceDb.FileName, null);
            List<int> fileIDs = new List<int>();
            // File IDs 0 through the maximum inclusive are scanned and only those with beams kept,
            // so gaps in numbering cost no progress ticks.
            int maxFileID = sourceDb.getMaxFileID();
            for (int fileID = 0; fileID <= maxFileID; fileID++)
            {
                if (sourceDb.hasBeamsForFileID(fileID))
                {
                    fileIDs.Add(fileID);
                }
            }
            var blockCounts = fileIDs.Count;
            // There are two top-level progress steps: the per-file loop and map creation.
            ProgressScope pBlocks = new ProgressScope("Rectify", 2, null, cb);
            ProgressScope pBlocksBlock = pBlocks.start("Blocks", blockCounts);
            for (int blockIndex = 0; blockIndex < blockCounts; blockIndex++)
            {
                var fileID = fileIDs[blockIndex];
                // Each source file is registered by name in the new database, and its points go to
                // an indexer bound to that new ID.
                var myFileID = newdb.getFileID(sourceDb.getFileName(fileID), true);
                dbRawPointIndexer_ZOrderContinuity idx = new dbRawPointIndexer_ZOrderContinuity(newdb, myFileID);
                var fs = new int[] { fileID };
                ProgressScope pBlock = pBlocksBlock.start("Block" + fileID);
                var iterator = sourceDb.pointDB.iteratePoints(fs, new progressCallback(pBlock.onProgressCallback));
                foreach ( var lvl in iterator )
                {
                    foreach (var r in lvl)
                    {
                        EVector3D p0 = new EVector3D(r.E_cm, r.N_cm, r.depth_cm);
                        EVector3D p1 = cas.xyz2stz(p0);
                        EVector3D p2 = cad.stz2xyz(p1);
                        if (p2 != null)
                        {
                            // Transformed coordinates are divided by 100 for ModifyPosition;
                            // points with no destination position keep their original position.
                            r.ModifyPosition(p2.x / 100, p2.y / 100, p2.z / 100);
                        }
                    }
                    // Each level is indexed and its map area invalidated through cmd, which
                    // createMapsFromPoints later receives.
                    idx.addPoints(lvl);
                    newdb.InvalidateMaps(cmd, lvl);
                }
                idx.done();
                pBlocksBlock.tick();
            }
            pBlocks.tick();
            pBlocksBlock = pBlocks.start("Create Maps");
            newdb.createMapsFromPoints(
                new progressCallback(pBlocksBlock.onProgressCallback), cmd);
            pBlocks.tick();
            // jobEnd opens the new path as if it were a dropped file.
            GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.simpleDel(jobEnd), path);
        }

        void onErrorEnd(object o)
        {
            EMessageBox.ShowError(o as string, "Rectify");
        }

        void jobEnd(object obj)
        {
            string path = (string)obj;
            GlobalSingleton.DataModel.OnDragDrop(path, false);
        }
    }
}
