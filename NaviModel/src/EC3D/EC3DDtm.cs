/*
 * Wraps a survey surface and its noise cleaner as one cleaning source. The constructor hides the
 * surface and builds a first preview from every point of the cleaner's point cloud. Preview runs
 * the chosen cleaning methods asynchronously, and OnPreCalcDone then swaps in the accepted points.
 * Commit queues the command that writes the result back into the survey. Preview points are kept
 * both as vectors and as a flat x,y,z double array shifted by a median-based center, which keeps
 * the drawn values small. CleanUp brings back the surface opacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using EOpenCL.OpenCL;
using NaviModel.Pointcloud.Memory;

namespace NaviModel.EC3D
{
    public class EC3DDtm : EC3DSource
    {
        /// <summary>
        /// This is passed by ref to generateSortedPoints, so the call may write back into it, and
        /// since the field is static, any change is seen by all instances.
        /// </summary>
        internal static float _defaultRadius_cm = 0.2f;
        private DBSurvey _dtm;

        private DBCleanEC3D _cleaner;

        private MemoryPointCloud _pc;


        private List<EVector3D> _previewPts;
        private double[] _glPts;
        private EVector3D _glPtsCenter;
        private float[] _glIntensities;
        private double _originalDTMOpacity = 0;

        public EC3DDtm(DBSurvey dtm, DBCleanEC3D cleaner)
        {
            this._dtm = dtm;

            this._cleaner = cleaner;

            _pc = _cleaner.pc;

            if (_dtm != null)
            {
                // This runs only when a surface is present, and before the preview below is built
                // from the same point cloud.
                _cleaner.generateSortedPoints(ref _defaultRadius_cm, true);
            }

            // The surface is hidden while cleaning and its opacity is stored so CleanUp can
            // restore it; dtm is only read when it is present.
            if (dtm != null)
            {
                _originalDTMOpacity = dtm.m_dOpacity;
                dtm.m_dOpacity = 0;
            }

            _previewPts = _pc.GetAllxyzPoints();
            _glPtsCenter = findProperDrawCenter(_previewPts);
            // Flattens n points into 3n doubles as x,y,z relative to the center, e.g. the point
            // (105.4, 200, 3) with center (100, 200, 3) becomes 5.4, 0, 0.
            _glPts = _previewPts.SelectMany(delegate (EVector3D x)
            {
                return new double[3] { x.x - _glPtsCenter.x, x.y - _glPtsCenter.y, x.z - _glPtsCenter.z };
            }).ToArray();
        }

        /// <summary>
        /// Takes the median of each axis separately after truncating coordinates to int, so x =
        /// 12.7 counts as 12, which keeps a few far outliers from pulling the center away. Accepts
        /// either a plain vector list or the point/intensity tuples of a preview result; any other
        /// object leaves the histograms empty.
        /// </summary>
        private static EVector3D findProperDrawCenter(object result)
        {
            Histogram x = new Histogram();
            Histogram y = new Histogram();
            Histogram z = new Histogram();

            if (result is List<Tuple<EVector3D, float>> pts2)
            {
                foreach (var item in pts2)
                {
                    x.add((int) item.Item1.x);
                    y.add((int) item.Item1.y);
                    z.add((int) item.Item1.z);
                }
            }
            else if (result is List<EVector3D> pts)
            {
                foreach (var item in pts)
                {
                    x.add((int)item.x);
                    y.add((int)item.y);
                    z.add((int)item.z);
                }
            }

            int mx = x.getMedian(0.5);
            int my = y.getMedian(0.5);
            int mz = z.getMedian(0.5);

            EVector3D result2 = new EVector3D(mx, my, mz);
            return result2;
        }

        public void Preview(List<CleaningMethod> methods, int votes, Action onFin,
            Alvetro.Utils.ProgressForm.ThreadInfo ti, bool resetFiltered = true)
        {
            foreach (var item in methods)
            {
                // DistanceToSurface methods without their own survey are pointed at this source's
                // surface before the run; ones already set are kept.
                if (item is DistanceToSurface dts)
                {
                    if (dts.Survey == null)
                    {
                        dts.Survey = this._dtm;
                    }
                }
            }

            // OnPreCalcDone is the completion callback, and the result comes back through
            // _pc.TempAcceptPoints rather than as a return value.
            _pc.RemoveNoise(false, ()=>OnPreCalcDone( onFin), ref methods, null, (uint) votes, false, true,
                resetFiltered, ti);
        }

        private void OnPreCalcDone(Action onFinished)
        {
            //This function is called after the calculation started by RemoveNoise() is finished
            List<Tuple<EVector3D, float>> result = _pc.TempAcceptPoints;
            // With no result, only the flat draw array is cleared and onFinished is not called;
            // _previewPts and the intensities keep their previous values.
            if (result == null)
            {
                _glPts = null;
                return;
            }
            _previewPts = result.Select(x => x.Item1).ToList();
            // Cleared once read, since the needed vectors are already copied into _previewPts.
            _pc.TempAcceptPoints = null;

            _glPtsCenter = findProperDrawCenter(result);
            _glPts = result.SelectMany(delegate (Tuple<EVector3D, float> x)
            {
                return new double[3]
                {
                    x.Item1.x - _glPtsCenter.x,
                    x.Item1.y - _glPtsCenter.y,
                    x.Item1.z - _glPtsCenter.z
                };
            }).ToArray();
            // Intensities line up by index with the point triples: entry k belongs to
            // _glPts[3k..3k+2].
            _glIntensities = result.Select(x => x.Item2).ToArray();

            if (onFinished != null)
            {
                onFinished();
            }
        }

        public void Commit(string name, List<CleaningMethod> methods, int votes, bool cutout = false)
        {

            // With results present, only the vote threshold is applied and the commit is queued at
            // once. Otherwise a calculation command is queued first, and its completion callback
            // queues the commit.
            if (_cleaner.ResultValues != null && _cleaner.ResultValues.Length != 0)
            {
                _cleaner.SetVotesFilter(methods, votes);
                
                GlobalSingleton.CmdManager.Add(name, delegate (object o1, Alvetro.Common.MGeometry.progressCallback cb2)
                {
                    this._dtm.EC3DCleaningCommit(this._cleaner, cb2);
                });
            }
            else
            {
                // In this branch the vote count goes to calculate instead of SetVotesFilter.
                GlobalSingleton.CmdManager.Add("EC-3D Remove noise", delegate (object o, Alvetro.Common.MGeometry.progressCallback cb)
                {
                    //No cleaning results yet, calculate them
                    _cleaner.calculate(false, ref methods ,
                        new Action(delegate
                        {
                            GlobalSingleton.CmdManager.Add(name, delegate (object o1, Alvetro.Common.MGeometry.progressCallback cb2)
                            {
                                this._dtm.EC3DCleaningCommit(this._cleaner, cb2);
                            });
                        }), votes, cb, false);
                }
                );
            }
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

        public float[] GetGlIntensities()
        {
            return _glIntensities;
        }

        /// <summary>
        /// Restores the opacity saved by the constructor and does nothing when the source was built
        /// without a surface.
        /// </summary>
        public void CleanUp()
        {
            if (_dtm != null)
                _dtm.m_dOpacity = _originalDTMOpacity;
        }

        public bool CutOutImplemented()
        {
            return false;
        }

        public DBSurvey GetDbSurvey()
        {
            return this._dtm;
        }
    }
}
