using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using NaviModel.Event;

namespace NaviModel.FindGaps2
{
    /// <summary>
    /// The full circle gap search over a survey: the union of circles about the accepted points is
    /// built tile by tile, and each hole in it (negative area) of at least minGapArea_m2 becomes a
    /// "Gap" polygon event. The area limit drops the slivers left between the polygonal circles.
    /// </summary>
    public static class FindGaps2
    {
        public static void start(NaviModelBaseDB db, int radius_cm, int minGapArea_m2, int numCirclePoints, EPolygon2D boundary)
        {
            GlobalSingleton.CmdManager.Add(FindGapsCirclesTool.task, (o, cb) =>
            {
                var union_m = TileByTileGapFinder.findGaps_TileByTile(db, radius_cm, numCirclePoints, boundary, cb);
                var holes = union_m.Where(p => -p.area() >= minGapArea_m2).ToList();
                GlobalSingleton.MF_BeginInvoke(() => createEvents(holes, db.getDbName() + " - Gaps (circles)"));
            });
        }

        private static void createEvents(List<List<EVector3D>> holes_m, string collectionName)
        {
            var em = new EventMaker(collectionName);
            EventType tp = em.getEventType(null, "Gaps", "Gap");
            for (int i = 0; i < holes_m.Count; i++)
            {
                var bb = new EBoundingBox();
                foreach (var p in holes_m[i]) bb.Add(p.x, p.y, 0);
                EVector3D location_m = bb.Center;
                var points_cm = holes_m[i].Select(k => new EVector3D((k.x - location_m.x) * 100, (k.y - location_m.y) * 100, 0)).ToList();
                tp.AddChild(new PolygonEvent("Gap " + (i + 1), location_m, points_cm) { Area = -holes_m[i].area() });
            }
            tp.Refresh();
        }
    }
}
