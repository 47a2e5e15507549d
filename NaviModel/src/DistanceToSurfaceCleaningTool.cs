/*
 * Lets the user clean sounding points inside a drawn polygon by comparing each point's depth with
 * a chosen survey surface. The tool entry point checks the program feature, then shows a settings
 * dialog; only when it is confirmed does it queue a background command with the area, ranges,
 * above/below flags and surface name. The command reads points in batches, marks points deleted
 * when they lie farther from the surface than the cleaning distance of the range their surface
 * value falls into, and writes the changes back. It then rebuilds maps, resets the tree and
 * reports per-range counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
    class DistanceToSurfaceCleaningTool : AreaTool
    {
        private DBSurvey sur;
        private DBTree tree;

        /// <summary>
        /// Caches the survey's tree; later calls return early if it is null, but the survey itself
        /// is used unconditionally by the command.
        /// </summary>
        public DistanceToSurfaceCleaningTool(DBSurvey sur)
        {
            this.sur = sur;
            this.tree = sur.tree;
        }

        protected override void execute(List<EVector3D> area_cm)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningDistanceToSurface)) return;
            DistanceToSurfaceCleaning(area_cm);
        }

        public override string ToString()
        {
            return "Distance To Surface Cleaning";
        }

        /// <summary>
        /// Additional function to support soundg cleaning of points with respect to the surface.
        /// </summary>
        /// <param name="area"></param>
        public void DistanceToSurfaceCleaning(List<EVector3D> area)
        {

            // Fewer than three vertices cannot form a polygon, so nothing is queued.
            if (area == null) return;
            if (area.Count < 3) return;
            if (tree == null) return;

            DistanceToSurfaceCleaningSettings t = new DistanceToSurfaceCleaningSettings();

            if ((new AutoForm(t, "Distance To Surface Cleaning", 300)).ShowDialog(GlobalSingleton.MF))
            {
                // The argument order here must match the casts in wDistanceToSurfaceCleaning,
                // which returns without work unless it gets exactly five entries.
                GlobalSingleton.CmdManager.Add("Distance To Surface Cleaning", wDistanceToSurfaceCleaning, new object[] { area, t.Ranges, t.CleanAboveSurface, t.CleanBelowSurface, t.SurfaceType });
            }
        }

        private class DistanceToSurfaceCleaningSettings : AutoForm.Host
        {
            private List<string> _surfaceTypes;

            /// <summary>
            /// A negative combo index, meaning no selection, falls back to "Average"; otherwise the
            /// name at that index in the survey's surface list is used.
            /// </summary>
            public string SurfaceType
            {
                get
                {
                    if (surfaceIndex < 0) return "Average";
                    return _surfaceTypes[surfaceIndex];
                }
            }
            public CleaningRanges[] Ranges { get; set; }

            //gui fields:
            private int _rangeCount = 5;
            private int surfaceIndex;
            public bool CleanAboveSurface = true, CleanBelowSurface = true;

            /// <summary>
            /// Starts with no ranges; ExposeGui grows the array to _rangeCount (default 5). Without
            /// a survey the only surface offered is "Average".
            /// </summary>
            public DistanceToSurfaceCleaningSettings()
            {
                Ranges = new CleaningRanges[0];
                _surfaceTypes = GlobalSingleton.DataModel.GetSurvey() is DBSurvey dbs ? dbs.getSurfaces() : new List<string> { "Average" };
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                v.IntNumericUpDown("Number of Ranges:", ref _rangeCount);
                v.Combo("Surface Type", ref surfaceIndex, _surfaceTypes);
                v.Check("Clean Above Survey", ref CleanAboveSurface);
                v.Check("Clean Below Survey", ref CleanBelowSurface);

                //update ranges
                if (Ranges.Length != _rangeCount)
                {
                    var oldRanges = Ranges;
                    Ranges = new CleaningRanges[_rangeCount];

                    for (int i = 0; i < oldRanges.Length; i++)
                    {
                        if (i < Ranges.Length) Ranges[i] = oldRanges[i];
                    }
                    for (int i = 0; i < Ranges.Length; i++)
                    {
                        if (Ranges[i] == null) Ranges[i] = new CleaningRanges();
                    }
                }

                // Each range's values go through locals into the editors and are written back
                // afterwards, so edits land on the range objects that are later passed to the
                // command.
                for (int i = 0; i < _rangeCount; ++i)
                {
                    var min = Ranges[i].Minimum;
                    var max = Ranges[i].Maximum;
                    var dist = Ranges[i].CleaningRange;

                    v.Section("Range " + (i + 1), false);
                    v.DoubleWithZUnit("Lower Bound:", ref min);
                    v.DoubleWithZUnit("Upper Bound:", ref max);
                    v.DoubleWithZUnit("Cleaning Distance:", ref dist);

                    Ranges[i].Minimum = min;
                    Ranges[i].Maximum = max;
                    Ranges[i].CleaningRange = dist;
                }
            }

            /// <summary>
            /// Bounds and cleaning distance are in metres. CleanedPoints is incremented by the
            /// command and appears in the report text.
            /// </summary>
            public class CleaningRanges : Range<double>
            {
                public double CleaningRange = 0.2;
                public int CleanedPoints { get; set; }

                public override string ToString()
                {
                    return string.Format("{0} (Cleaning Range: {1} m) {2} Points Removed", base.ToString(), CleaningRange, CleanedPoints);
                }
            }
        }

        #region commands
        private void wDistanceToSurfaceCleaning(object obj, progressCallback progress)
        {
            var args = obj as object[];
            if (args == null) return;
            if (args.Length != 5) return;

            var area_cm = (List<EVector3D>)args[0];
            if (area_cm == null) return;

            // The same range objects as in the dialog, so the CleanedPoints counters accumulate on
            // them.
            var ranges = (DistanceToSurfaceCleaningSettings.CleaningRanges[])args[1];
            if (ranges == null) return;

            var CleanAboveSurface = (bool)args[2];
            var CleanBelowSurface = (bool)args[3];
            var surfaceType = (string)args[4];

            var name = "Distance To Surface Cleaning";

            if (progress != null) progress(0, name); 

            NaviModelBaseDB db = tree.db;

            EPolygon2D boundary_cm = new EPolygon2D(area_cm);
            
            var pointsToModify = new commitMapData(db);

            //keep track of stats
            foreach (var points in db.pointDB.iteratePointsInPolygon(boundary_cm, progress))
            {
                // Holds the points of this batch to be deleted; it is flushed per batch while
                // pointsToModify collects changes across all batches.
                var depthPointsToClean = new List<DatabaseRecord>(points.Count);

                // Rejected points are skipped, and the batch is filtered again against the polygon
                // itself.
                var dBaseIndexedPoints = points
                    .Where(x => !x.IsRejected && boundary_cm.Contains(x.E_cm, x.N_cm))
                    .ToList();

                // One query position per kept point with z zeroed; GetBestZ fills z for the chosen
                // surface, and the loop below relies on surface[i] matching dBaseIndexedPoints[i].
                var surface = dBaseIndexedPoints
                    .Select(x => new EVector3D(x.E_cm, x.N_cm, 0))
                    .ToList();
                sur.GetBestZ(ref surface, surfaceType); 

                for (int i = 0; i < dBaseIndexedPoints.Count; i++)
                {
                    var dBasePoint = dBaseIndexedPoints[i];

                    var pointDepth = dBasePoint.depth_cm;
                    var surfaceDepth = surface[i].z;

                    // Range bounds are in metres and the surface value in cm, hence the 0.01
                    // factor; a point is checked against every range that contains its surface
                    // value.
                    foreach (var range in ranges.Where(x => x.ContainsValue(surfaceDepth * 0.01)))
                    {
                        var depthDifference = pointDepth - surfaceDepth;
                        // A positive difference is governed by the below flag and a negative one
                        // by the above flag. With both flags off nothing is removed.
                        if ((CleanBelowSurface && depthDifference > 0) || (CleanAboveSurface && depthDifference < 0))
                        {
                            // The cleaning distance is converted from m to cm. Example:
                            // CleaningRange 0.2 gives 20 cm, so depth 1530 against surface 1500
                            // (difference 30) is deleted, while 1515 is kept.
                            if (Math.Abs(depthDifference) > range.CleaningRange * 100.0)
                            {
                                dBasePoint.deleted = true;
                                depthPointsToClean.Add(dBasePoint);
                                range.CleanedPoints++;
                            }
                        }
                    }
                }

                db.modifyPoints(depthPointsToClean, pointsToModify);
            }
            // Maps are rebuilt once from all modifications collected across the batches.
            db.createMapsFromPoints(progress, pointsToModify);

            //update map handler
            tree.Reset(GlobalSingleton.glp, true);

            var aboveString = "Neither Above or Below";
            if (CleanAboveSurface && CleanBelowSurface) aboveString = "Above and Below";
            else
            {
                // Only reached when at most one flag is set, so the two assignments never
                // overwrite each other.
                if (CleanAboveSurface) aboveString = "Above";
                if(CleanBelowSurface) aboveString = "Below";
            }
            db.report(string.Format("{0}({1}) {2} surface cleaning", name, sur.GetSurface(), aboveString));
            foreach (var range in ranges)
            {
                db.report(range.ToString());
            }

            // The final accept step for the area is run through MF_Invoke rather than directly on
            // the command's thread.
            GlobalSingleton.MF_Invoke(delegate
            {
                sur.AcceptDeleteEnd(area_cm, name);
            });
        }
        #endregion
    }
}
