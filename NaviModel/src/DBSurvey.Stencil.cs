using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>
        /// Accepts (or rejects) the raw points inside the stencil: the tube of diameter pipe + thickness
        /// around the line (m), as the stencil tool previews it, leaving the blocked files alone. The line
        /// points sampled along it (linePoints) give the tube's axis; the maps are rebuilt afterwards.
        /// </summary>
        private void wStencilCleaning(List<EVector3D> v, double pipe_diameter_m, double thickness_m, List<int> blockedids, List<EVector3D> linePoints, bool accept, progressCallback progress)
        {
            NaviModelBaseDB db = tree.db;
            List<EVector3D> line_cm = Geometry.scale(linePoints != null && linePoints.Count > 1 ? linePoints : v, 100);
            double width_cm = (pipe_diameter_m + thickness_m) * 100;
            var corridor = new EPolygon2D(Geometry.createCorridor(width_cm, line_cm));
            var axis = new CurvedAxis(line_cm);
            var centre = new EVector2D(0, 0);
            List<int[]> tiles = db.getMapsInBoundary(corridor, 32);
            var cm = new commitMapData(db);
            for (int i = 0; i < tiles.Count; i++)
            {
                progress?.Invoke((double)i / tiles.Count, accept ? "Stencil accept" : "Stencil reject");
                var changed = new List<DatabaseRecord>();
                foreach (DatabaseRecord r in db.iteratePointsInTile(tiles[i][0], tiles[i][1]))
                {
                    if (r.deleted == !accept || blockedids.Contains(r.sourceID))
                        continue;
                    if (!corridor.pointInside(r.E_cm_asInteger, r.N_cm_asInteger))
                        continue;
                    EVector3D stz = axis.xyz2stz(new EVector3D(r.E_cm_asInteger, r.N_cm_asInteger, r.Depth_cm_asInteger));
                    if (centre.Distance(new EVector2D(stz.y, stz.z)) >= width_cm * 0.5)
                        continue;
                    r.deleted = !accept;
                    changed.Add(r);
                }
                db.modifyPoints(changed, cm);
            }
            db.createMapsFromPoints(progress, cm);
            GlobalSingleton.MF_BeginInvoke(() => tree.Reset(GlobalSingleton.glp, true));
        }
    }
}
