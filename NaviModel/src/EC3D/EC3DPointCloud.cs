/*
 * Wraps a memory point cloud as an EC3D cleaning source. It works on either the current selection
 * or the whole cloud, and keeps those points as a preview list and as a flat coordinate array
 * offset by a draw center. Preview runs noise removal without committing, and OnPreCalcDone then
 * replaces the preview with the accepted points. Commit registers a named command that runs the
 * committing noise removal and, when only the selection was cleaned, merges it back into the full
 * cloud. That command can also cut out the removed points and then calls the optional finish
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.Pointcloud.Memory;
using System.Windows.Forms;
using System.Collections.Concurrent;
using NaviModel.Pointcloud;

namespace NaviModel.EC3D
{
    /// <summary>
    /// Source class for point clouds
    /// </summary>
    public class EC3DPointCloud : EC3DSource
    {
        private readonly MemoryPointCloud _pc;
        /// <summary>
        /// Stays null unless a selection existed at construction; Preview and OnPreCalcDone work on
        /// this cloud instead of _pc when it is set.
        /// </summary>
        private MemoryPointCloud _pcSelection;

        private List<EVector3D> _previewPts;
        /// <summary>
        /// Holds x, y, z triples in sequence, each minus _glPtsCenter; null when building it failed
        /// or a preview produced no accepted points.
        /// </summary>
        private double[] _glPts;
        private EVector3D _glPtsCenter;
        private bool _onlyUseSelected;
        private ConcurrentDictionary<string, List<int>> _selectedIds;
        private IEnumerable<EVector3D> _unSelectedPts;
        private Action<Dictionary<string, List<int>>, List<rgbiPoint>, bool> OnFinishedCommit;
        private Dictionary<string, List<int>> allSelectedIndices;

        public EC3DPointCloud(MemoryPointCloud pc, Dictionary<string, List<int>> allSelectedIndices = null, Action<Dictionary<string, List<int>>, List<rgbiPoint>, bool> OnFinishedCommit = null)
        {
            _pc = pc;
            this.OnFinishedCommit = OnFinishedCommit;
            this.allSelectedIndices = allSelectedIndices;

            //If selected points exists only take those points
            _onlyUseSelected = pc.GetSelectTool()?.SomethingSelected() ?? false;
            if (_onlyUseSelected)
            {
                _selectedIds = _pc.GetSelectedIDs();
                _previewPts = _pc.getSelectedPoints("get selected").ToList();
                // The selection is inverted to read the unselected points and inverted again so
                // the cloud's selection ends as it started; Commit merges _unSelectedPts back in.
                _pc.GetSelectTool().InvertSelection();
                _unSelectedPts = _pc.getSelectedPoints("get unselected").ToList();
                _pc.GetSelectTool().InvertSelection();

                // A separate cloud built only from the selected points and sharing the parent's
                // center, so noise removal in selection mode sees just those points.
                _pcSelection = new MemoryPointCloud(_previewPts, false, false)
                {
                    Center = _pc.Center
                };
            }
            else
            {
                _previewPts = _pc.GetAllxyzPoints();
            }

            _glPtsCenter = findProperDrawCenter(_previewPts);

            try
            {
                // Example: point (105.2, 40.0, 3.5) with center (100, 40, 3) adds 5.2, 0.0, 0.5 to
                // the array, three doubles per point.
                _glPts = _previewPts.SelectMany(x => new[] { x.x - _glPtsCenter.x, x.y - _glPtsCenter.y, x.z - _glPtsCenter.z }).ToArray();
                
            }
            catch (OutOfMemoryException)
            {
                // On failure the array is left null and an error is shown; the constructor does
                // not throw, so callers must cope with a null from GetGlPts.
                _glPts = null;
                EMessageBox.ShowError("EC3D failed because they were too many points", "EC-3D Preview Error");
            }
            catch (Exception exc)
            {
                _glPts = null;
                EMessageBox.ShowError("EC3D failed with this error message: " + exc.Message, "EC-3D Preview Error");
            }
        }

        public void Preview(List<CleaningMethod> methods, int votes, System.Action onFinished, ProgressForm.ThreadInfo ti, bool resetFiltered = true)
        {
            var pc = _pcSelection ?? _pc;
            // Runs noise removal without committing; OnPreCalcDone then reads the accepted points.
            // resetFiltered is passed through unchanged from the presenter.
            pc.RemoveNoise(false, () => OnPreCalcDone(onFinished), ref methods, null, (uint)votes, false, true, resetFiltered, ti);
        }

        private void OnPreCalcDone(System.Action onAction)
        {
            //Filter
            var pc = _pcSelection ?? _pc;
            if (pc != null)
            {
                var points = pc.TempAcceptPoints;
                _previewPts = points?.Select(x => x.Item1).ToList();
                // TempAcceptPoints is read once and then cleared, so a second callback sees null
                // and clears the preview points below.
                pc.TempAcceptPoints = null;

                // With no accepted points the array is cleared and the method returns without
                // calling onAction.
                if (points == null)
                {
                    _glPts = null;
                    return;
                }

                _glPtsCenter = findProperDrawCenter(points);

                _glPts = points.SelectMany(x => new[] { x.Item1.x - _glPtsCenter.x, x.Item1.y - _glPtsCenter.y, x.Item1.z - _glPtsCenter.z }).ToArray();
            }

            //Callback
            if (onAction != null)
                onAction();
        }

        /// <summary>
        /// Picks a center from per-axis histograms of coordinates truncated to int (12.9 becomes
        /// 12, -3.7 becomes -3), taking getMedian(0.5) on each axis. It reads only a list of tuples
        /// (using Item1) or a list of vectors; any other object adds nothing to the histograms.
        /// </summary>
        public static EVector3D findProperDrawCenter(object result)
        {
            var hx = new Histogram();
            var hy = new Histogram();
            var hz = new Histogram();

            if (result is List<Tuple<EVector3D, float>>)
            {
                foreach (var t in (List<Tuple<EVector3D, float>>)result)
                {
                    hx.add((int)t.Item1.x);
                    hy.add((int)t.Item1.y);
                    hz.add((int)t.Item1.z);
                }
            }
            else if (result is List<EVector3D>)
            {
                foreach (var t in (List<EVector3D>)result)
                {
                    hx.add((int)t.x);
                    hy.add((int)t.y);
                    hz.add((int)t.z);
                }
            }

            var xc = hx.getMedian(0.5);
            var yc = hy.getMedian(0.5);
            var zc = hz.getMedian(0.5);

            return new EVector3D(xc, yc, zc);
        }

        public void Commit(string name, List<CleaningMethod> cleaningMethods, int votes, bool cutout = false)
        {
            List<rgbiPoint> removedPts = null;
            // Both lambdas capture removedPts, so the finish callback sees what the work lambda
            // stored.
            GlobalSingleton.addCommand(name, (o, cb3) => {
                if (_onlyUseSelected)
                {
                    removedPts = _pcSelection.RemoveNoise(true, null, ref cleaningMethods, cb3, (uint)votes, cutout, false);
                    // In selection mode the full cloud is rebuilt from the unselected points plus
                    // whatever survived in the selection cloud.
                    _pc.AddPointsToExisting(_unSelectedPts, _pcSelection.GetAllrgbiPoints());
                }
                else
                    removedPts = _pc.RemoveNoise(true, GlobalSingleton.updateAllViews, ref cleaningMethods, cb3, (uint)votes, cutout);

                if (cutout) {
                    // With cutout, the removed points go to CutoutAndApply and the views are
                    // refreshed for the full cloud.
                    _pc.CutoutAndApply(removedPts);
                    GlobalSingleton.updateAllViews(_pc);
                }

            }, x =>
            {
                // The finish callback runs only when both it and the selection indices were given
                // to the constructor.
                if (OnFinishedCommit != null && allSelectedIndices != null)
                    OnFinishedCommit(allSelectedIndices, removedPts, cutout);
            }, null);
        }

        public List<EVector3D> GetPreviewPts()
        {
            return _previewPts;
        }

        public double[] GetGlPts()
        {
            return _glPts;
        }

        public EVector3D GetGlPtsCenter()
        {
            return _glPtsCenter;
        }

        public void CleanUp()
        {
            _pc.SetSelected(true);
        }

         public bool CutOutImplemented()
        {
            return true;
        }

        public DBSurvey GetDbSurvey()
        {
            return null;
        }
    }
}
