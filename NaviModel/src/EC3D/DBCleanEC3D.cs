/*
 * Scores a region of database points for noise on the OpenCL engine and maps each per-point score
 * back to its database record. The polygon constructor reads points from the survey database and
 * reports failure through Success. It builds only pc, so generateSortedPoints must fill Dto before
 * any calculation. calculate runs each method, keeps the last scores in ResultValues and builds a
 * vote filter. The Get/Flag methods then walk Dto.DataBag in enumeration order. A running counter
 * c indexes the scores, and dbRawIdxs leads back into _points.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using NaviModel.Pointcloud.Memory;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Utils;

namespace NaviModel.EC3D
{
    public class DBCleanEC3D : ENMSelectable
    {
        NoiseCalcOpenCLEngine _calcEngine;
        public List<EVector3D> regionLine;
        EPolygon2D _area;
        /// <summary>
        /// Records in database order. dbRawIdxs in each DataBag entry index into this list.
        /// </summary>
        List<DatabaseRecord> _points;
        public CleaningMethod method;
        EBoundingBox _region;
        public float[] DrawPoints;
        public float[] ResultValues;
        public bool Success = true;
        public EVector3D PointsCenter_cm;
        DBSurvey _sur;

        /// <summary>
        /// Per-point vote counts from VotingBasedFilter, in DataBag order. A point is deleted when
        /// its count reaches _votes.
        /// </summary>
        private uint[] _votesFilter;
        private int _votes;

        public MemoryPointCloud pc;
        public OpenClDto Dto;
        public DBCleanEC3D(List<EVector3D> points_cm, NoiseCalcOpenCLEngine calcEngine, DBSurvey sur)
        {
            // Without an engine nothing else is set and Success is false, so callers must check
            // Success before using the object.
            if (calcEngine == null)
            {
                Alvetro.Utils.EMessageBox.ShowWarning("No OpenCL platform could be found.", "No OpenCL support");
                Success = false;
                return;
            }
            else
                _calcEngine = calcEngine;


            regionLine = points_cm;
            _area = new EPolygon2D(points_cm);
            try
            {
                _sur = sur;
                // A missing survey, tree or db all give null here.
                _points = sur?.tree?.db?.getPointsInBoundary(_area, true, false, false);
                if (_points == null)
                {
                    EMessageBox.Show("Empty points due to a null reference. Please confirm that db survey is existing.");
                    Success = false;
                    return;
                }
                pc = new MemoryPointCloud(_points);
            }
            catch (OutOfMemoryException)
            {
                EMessageBox.Show("This cleaning operation is about to run out of memory.\nOperation Aborted...");
                Success = false;
            }
        }
        public DBCleanEC3D(EBoundingBox region, List<DatabaseRecord> dbpoints, NoiseCalcOpenCLEngine calcEngine)
        {
            _calcEngine = calcEngine;
            _points = dbpoints;
            pc = new MemoryPointCloud(_points);
            Dto = pc.FetchPointsForNoiseRemoval();
            _region = region;
        }
        public DBCleanEC3D(List<DatabaseRecord> dbpoints, NoiseCalcOpenCLEngine calcEngine)
        {
            _calcEngine = calcEngine;
            _points = dbpoints;
            pc = new MemoryPointCloud(_points);
            Dto = pc.FetchPointsForNoiseRemoval();
            var b = new EBoundingBox();
            foreach (var d in dbpoints)
            {
                b.AddXY(d.E_cm, d.N_cm);
            }

            // The region is the XY extent of the supplied records.
            _region = b;
        }

        public void generateSortedPoints(ref float estimatedRadius, bool getpointsfromdb)
        {
            Dto = pc.FetchPointsForNoiseRemoval();
        }

        public void calculate(bool applyChange, ref List<CleaningMethod> methods, Action onFinished, int votes, progressCallback cb = null, bool calcPreviewFirst = false)
        {
            if (calcPreviewFirst)
            {
                // An optional first pass lets the point cloud compute previews for all methods
                // before the per-method OpenCL runs.
                pc.RemoveNoise(
                    false,
                    null,
                    ref methods,
                    null,
                    1,
                    false,
                    true,
                    true);
            }

            double counter = 0.0;
            var allCount = methods.Count;
            foreach (var m in methods)
            {
                method = m;
                EVector3D mpt = new EVector3D();
                // Calculation technique
                var linesw = System.Diagnostics.Stopwatch.StartNew();

                // A DistanceToSurface method falls back to this cleaner's survey. Without surfaces
                // it is marked DoDelete and skipped, and it does not advance the progress counter.
                if (m is DistanceToSurface dts)
                {
                    if (dts.Survey == null)
                    {
                        dts.Survey = _sur;
                    }
                    if (dts.Survey == null || dts.Survey.getSurfaces().Count == 0)
                    {
                        GlobalSingleton.MF_Invoke(() => {
                            EMessageBox.ShowError($"No surface(s) calculated. Aborting {dts}.", "Surface(s) required");
                        });
                        dts.DoDelete = true;
                        continue;
                    }
                }

                // progress is the share of methods reached. With 4 methods the first call reports
                // 0.25 and the second 0.5.
                var r = _calcEngine.setupNoiseCalculation(Dto, m, ref mpt, applyChange, CLI: false, cb: cb, progress: (++counter) / allCount);
                // A null result ends the run early: the vote filter is not rebuilt and onFinished
                // is not invoked.
                if (r == null)
                    return;

                linesw.Stop();
                var tt2 = linesw.ElapsedMilliseconds;
                GlobalSingleton.LogMessage(System.DateTime.Now.ToStringHH() + " OpenCL calculation time " + tt2 + "ms");
                // All three fields point to the same array. After the loop, ResultValues and
                // method belong to the last method, and score-based deletion uses them.
                m.NeighborScores = r.Item1;
                ResultValues = r.Item1;
                m.PreviewValues = ResultValues;
            }

            // With a single method the threshold is 1, so that method's rejection alone deletes a
            // point.
            _votes = methods.Count > 1 ? votes : 1;

            // Voting-based filtering
            _votesFilter = CleaningMethodHelper.VotingBasedFilter(methods, (uint)_votes);


            onFinished?.Invoke();
        }
        public void calculateCLI(CleaningMethod method)
        {
            this.method = method;
            var nodeInformationArray = pc.FetchPointsForNoiseRemoval();
            // The polygon constructor sets no region, so the box is built from all points in the
            // cloud.
            if (_region == null)
            {
                var b = new EBoundingBox();
                foreach (var d in pc.GetAllxyzPoints())
                {
                    b.Add(d);
                }

                _region = b;
            }

            regionLine = new List<EVector3D>();
            foreach (var f in _region.Get2DCorners())
            {
                regionLine.Add(new EVector3D(f.x, f.y, _region.zmin));
            }
            bool applyChange = true;
            EVector3D mpt = new EVector3D();
            var r = _calcEngine.setupNoiseCalculation(nodeInformationArray, method, ref mpt, applyChange, CLI: true);
            if (r != null)
                ResultValues = r.Item1;
        }
        /// <summary>
        /// Vote mode treats a missing filter or an out-of-range id as not deleted. Score mode
        /// deletes a point whose ResultValues entry lies outside the current method's range.
        /// </summary>
        bool IsPointDeleted(int pointId, bool useVotesFilter=false)
        {
            if (useVotesFilter)
            {
                if (_votesFilter == null)
                    return false;
                return pointId >= 0 && pointId < _votesFilter.Length && _votesFilter[pointId] >= _votes;
            }
            float score = ResultValues[pointId];
            return score < method.MinThresshold || score > method.MaxThresshold;
        }
        public int GetPointCount()
        {
            return _points.Count;
        }
        /// <summary>
        /// Reorders scores from DataBag order into database order. With dbRawIdxs [5, 2],
        /// CalcRes[0] goes to ns[5] and CalcRes[1] to ns[2].
        /// </summary>
        public float[] getResultForWrite(float[] CalcRes)
        {
            int c = 0;
            var ns = new float[CalcRes.Length];
            foreach (var i in Dto.DataBag)
            {
                // GlPoints holds three floats per point.
                for (int l = 0; l < i.GlPoints.Length / 3; l++)
                {
                    int dbindex = i.dbRawIdxs[l];
                    ns[dbindex] = CalcRes[c];
                    c++;
                }
            }
            return ns;
        }
        /// <summary>
        /// Returns only records whose deleted flag would change, with the new flag set on each.
        /// </summary>
        public List<DatabaseRecord> GetCleanedPoints(bool useVotesFilter = false)
        {
            List<DatabaseRecord> cleanedPoints = new List<DatabaseRecord>();
            int c = 0;
            foreach (var i in Dto.DataBag)
            {
                for (int l = 0; l < i.GlPoints.Length / 3; l++)
                {
                    int dbindex = i.dbRawIdxs[l];
                    if (_points[dbindex].deleted != IsPointDeleted(c, useVotesFilter))
                    {
                        DatabaseRecord record = _points[dbindex];
                        record.deleted = IsPointDeleted(c, useVotesFilter);
                        cleanedPoints.Add(record);
                    }
                    c++;
                }
            }
            return cleanedPoints;
        }

        /// <summary>
        /// Sets every record's flag from score mode and returns them all.
        /// </summary>
        public List<DatabaseRecord> FlagCleanedPointsAsRejected()
        {
            int c = 0;
            List<DatabaseRecord> cleanedPoints = new List<DatabaseRecord>();
            foreach (var i in Dto.DataBag)
            {
                for (int l = 0; l < i.GlPoints.Length / 3; l++)
                {
                    int dbindex = i.dbRawIdxs[l];
                    DatabaseRecord record = _points[dbindex];
                    record.deleted = IsPointDeleted(c);
                    cleanedPoints.Add(record);
                    c++;
                }
            }
            return cleanedPoints;
        }
        /// <summary>
        /// Returns records whose flag already matches the score-based decision.
        /// </summary>
        public List<DatabaseRecord> GetUnCleanedPoints()
        {
            int c = 0;
            List<DatabaseRecord> cleanedPoints = new List<DatabaseRecord>();
            foreach (var i in Dto.DataBag)
            {
                for (int l = 0; l < i.GlPoints.Length / 3; l++)
                {
                    int dbindex = i.dbRawIdxs[l];
                    if (_points[dbindex].deleted == IsPointDeleted(c))
                    {
                        DatabaseRecord record = _points[dbindex];
                        record.deleted = IsPointDeleted(c);
                        cleanedPoints.Add(record);
                    }
                    c++;
                }
            }
            return cleanedPoints;
        }


        /// <summary>
        /// Rebuilds the vote filter with the same rule as calculate, without running the OpenCL
        /// calculation again.
        /// </summary>
        public void SetVotesFilter(List<CleaningMethod> methods, int votes)
        {
            _votes = methods.Count > 1 ? votes : 1;
            _votesFilter = CleaningMethodHelper.VotingBasedFilter(methods, (uint)_votes);
        }

        /// <summary>
        /// Same region and outline logic as calculateCLI: the box's 2D corners, all placed at zmin.
        /// </summary>
        public void SetRegionLine()
        {
            if (_region == null)
            {
                var b = new EBoundingBox();
                foreach (var d in pc.GetAllxyzPoints())
                {
                    b.Add(d);
                }
                _region = b;
            }

            regionLine = new List<EVector3D>();
            foreach (var f in _region.Get2DCorners())
            {
                regionLine.Add(new EVector3D(f.x, f.y, _region.zmin));
            }
        }
    }
}
