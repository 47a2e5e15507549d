using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.EC3D;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// EC-3D noise removal on a memory cloud: the leaves' points go to the engine as an OpenClDto (one entry per
    /// leaf, in the order the DataBag gives them; every score array follows that order), the cleaning methods score
    /// them, the votes pick the points to remove, and those are taken out of their leaves.
    /// </summary>
    public partial class MemoryPointCloud
    {
        /// <summary>The cloud each DTO entry (by its point array) came from, for applying the result.</summary>
        private readonly Dictionary<float[], MemoryPointCloud> noiseDtoClouds = new Dictionary<float[], MemoryPointCloud>();

        public OpenClDto FetchPointsForNoiseRemoval()
        {
            var dto = new OpenClDto();
            noiseDtoClouds.Clear();
            var clouds = new List<MemoryPointCloud>();
            GetAllPointCloudChildren(clouds);
            foreach (var cloud in clouds)
            {
                var part = new OpenClDto();
                cloud.m_rootNode.FetchPointsForNoiseRemoveOpenCL(part, cloud);
                foreach (var e in part.DataBag)
                {
                    dto.Add(e.Info, e.GlPoints, e.SelectedIds, e.dbRawIdxs, e.GlobalCoordinates);
                    noiseDtoClouds[e.GlPoints] = cloud;
                }
            }
            return dto;
        }

        /// <summary>
        /// Scores the points with the methods (absolute ones first; methods is left in that order) and counts the votes
        /// against each. With applyChange the voted-out points are removed and returned; with preview the points
        /// kept, each with the last method's score, are left in TempAcceptPoints. onFinished runs at the end.
        /// </summary>
        public List<rgbiPoint> RemoveNoise(bool applyChange, Action onFinished, ref List<CleaningMethod> methods, progressCallback cb, uint votes, bool cutout,
            bool preview = false, bool resetFiltered = true, ProgressForm.ThreadInfo ti = null)
        {
            _RemoveNoiseCalculationHasFinished = false;
            var removed = new List<rgbiPoint>();
            var dto = FetchPointsForNoiseRemoval();
            var absolute = methods.Where(m => m.IsAbsoluteMethod).ToList();
            var relative = methods.Where(m => !m.IsAbsoluteMethod).ToList();
            methods = absolute.Concat(relative).ToList();
            if (_ec3DEngine == null)
                _ec3DEngine = new EC3DEngine();
            double counter = 0;
            _ec3DEngine.ComputeAbsolute(ref dto, ref absolute, ref counter, this, methods.Count, resetFiltered, ti);
            _ec3DEngine.ComputeRelative(ref dto, ref relative, ref counter, absolute.LastOrDefault(), this, methods.Count, ti);
            uint limit = methods.Count > 1 ? votes : 1;
            var flags = CleaningMethodHelper.VotingBasedFilter(methods, limit);
            if (flags != null)
            {
                if (applyChange)
                    removed = ApplyChangeAndDeleteIDs(true, flags, limit, dto);
                if (preview)
                {
                    var scores = methods.Last().NeighborScores;
                    var kept = new List<Tuple<EVector3D, float>>();
                    int c = 0;
                    foreach (var e in dto.DataBag)
                        for (int l = 0; l < e.GlPoints.Length / 3; l++, c++)
                            if (c < flags.Length && flags[c] < limit)
                                kept.Add(Tuple.Create(new EVector3D(e.GlobalCoordinates[3 * l], e.GlobalCoordinates[3 * l + 1], e.GlobalCoordinates[3 * l + 2]), scores[c]));
                    TempAcceptPoints = kept;
                }
            }
            cb?.Invoke(1, "EC-3D");
            _RemoveNoiseCalculationHasFinished = true;
            onFinished?.Invoke();
            return removed;
        }

        /// <summary>Scores one method and removes the points outside its thresholds.</summary>
        public List<rgbiPoint> RemoveNoise(CleaningMethod method)
        {
            var methods = new List<CleaningMethod> { method };
            return RemoveNoise(true, GlobalSingleton.updateAllViews, ref methods, null, 1, false);
        }

        /// <summary>
        /// Removes, with applyChange, the points whose flag (by DTO order) reaches limit from the clouds they came
        /// from; returns them.
        /// </summary>
        public List<rgbiPoint> ApplyChangeAndDeleteIDs(bool applyChange, uint[] flags, uint limit, OpenClDto dto)
        {
            var removed = new List<rgbiPoint>();
            if (!applyChange)
                return removed;
            var perCloud = new Dictionary<MemoryPointCloud, ConcurrentDictionary<string, List<int>>>();
            int c = 0;
            foreach (var e in dto.DataBag)
            {
                var ids = new List<int>();
                for (int l = 0; l < e.GlPoints.Length / 3; l++, c++)
                    if (c < flags.Length && flags[c] >= limit)
                        ids.Add(l * 3);
                if (ids.Count == 0 || e.Info == null || !noiseDtoClouds.TryGetValue(e.GlPoints, out var cloud))
                    continue;
                if (!perCloud.TryGetValue(cloud, out var dict))
                    perCloud[cloud] = dict = new ConcurrentDictionary<string, List<int>>();
                // The key RemovePointsFromIDs looks each leaf up by: its centre cut to whole centimetres.
                dict["E" + ((int)e.Info.X) + "N" + ((int)e.Info.Y) + "Z" + ((int)e.Info.Z)] = ids;
            }
            foreach (var p in perCloud)
            {
                var cloud = p.Key;
                removed.AddRange(cloud.m_rootNode.RemovePointsFromIDs(p.Value));
                cloud.m_rootNode.UpdateBoundingBox();
                cloud.UpdateTreeRotations();
                GlobalSingleton.CmdManager.Add("Optimizing PointCloud", (o, cb2) => cloud.UpdateCacheNodes(cb2, false));
                cloud.Refresh();
            }
            return removed;
        }

        /// <summary>The scores of the points the previous method left (filtered false), for the method's histogram and thresholds.</summary>
        public float[] GetPointsForDialogPreview(OpenClDto dto, float[] scores, int count, EVector3D offset, bool[] filtered)
        {
            return Enumerable.Range(0, Math.Min(count, scores.Length)).Where(i => filtered == null || i >= filtered.Length || !filtered[i]).Select(i => scores[i]).ToArray();
        }

        /// <summary>The points EC-3D removed become a cloud of their own beside this one.</summary>
        public void CutoutAndApply(List<rgbiPoint> removed)
        {
            if (removed == null || removed.Count == 0)
                return;
            var cut = new MemoryPointCloud(removed, _pointCloudType);
            cut.EModel.Name = GetLabel() + " (EC-3D cutout)";
            addPointCloud(cut);
        }

        /// <summary>
        /// Builds the cloud again from these points: the positions (centimetres, as the view shows them) and the points
        /// with their attributes. The rotation is in the positions, so the cloud starts unrotated.
        /// </summary>
        public void AddPointsToExisting(IEnumerable<EVector3D> points, IEnumerable<rgbiPoint> more)
        {
            var all = points.Select(p => new rgbiPoint { x = p.x, y = p.y, z = p.z }).Concat(more).ToList();
            _rotation = EMatrix3D.EYE();
            if (HasIntensity && all.Count > 0)
            {
                minIntensity = all.Min(p => p.i);
                maxIntensity = all.Max(p => p.i);
            }
            var projection = GlobalSingleton.DataModel.GetGeodesy().GetAlvetroReferenceSystem().Projection;
            var rootNode = new OcNode(0x80000000, new EVector3D(projection.Easting * 100, projection.Northing * 100, 0), this);
            foreach (var p in all)
                rootNode.AddPointParallel(p);
            Init(rootNode, minIntensity, maxIntensity);
            Refresh();
        }

        /// <summary>The selected points of each leaf (offsets into its point array), by the leaf's key.</summary>
        public ConcurrentDictionary<string, List<int>> GetSelectedIDs()
        {
            var ids = new ConcurrentDictionary<string, List<int>>();
            var clouds = new List<MemoryPointCloud>();
            GetAllPointCloudChildren(clouds);
            foreach (var cloud in clouds)
                cloud.m_rootNode.CollectSelectedIDs(ids);
            return ids;
        }
    }
}
