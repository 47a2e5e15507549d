using Alvetro.Common.MGeometry;

namespace Alvetro.Common.DTM.Maps.Helpers
{
    /// <summary>
    /// Pairs a DataPolyline with a polygon built from its points and a display colour chosen from
    /// the polyline's name, with red for any other name. Point-inside and box-overlap tests pass
    /// straight to the polygon.
    /// </summary>
    public class CleanedRegion
    {
        EPolygon2D poly;
        public DataPolyline line;

        public EColor color;        
        
        public CleanedRegion(DataPolyline pl)
        {                      
            if (pl.name == "PointEdit")
                color = new EColor(0, 0, 255);
            else if (pl.name == "PlaneCleaning")
                color = new EColor(0, 255, 0);
            else if (pl.name == "Components")
                color = new EColor(255, 255, 0);
            else if (pl.name == "Score")
                color = new EColor(0, 255, 255);
            else
                color = new EColor(255, 0, 0);

            line = pl;
            poly = new EPolygon2D(pl.points);            
        }

        public bool pixelInside(long E, long N)
        {
            return poly.pointInside(E, N);
        }

        public bool touchesBox(long x0, long y0, long x1, long y1)
        {
            return poly.touchesBox(x0, y0, x1, y1);
        }

    }
}
