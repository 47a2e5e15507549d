/*
 * Plots terrain depth under the route, with the cable bottom as a second line and freespans drawn,
 * scaled by the Z display unit. The vertical window follows the data. It is centred on the terrain
 * value at the middle of the visible distance range, and its height follows the plot's aspect.
 */
using static Alvetro.Common.MGeometry.Geometry;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    class RouteDepthProfile2 : RouteProfile
    {
        public static new string s_GetTypeName()
        {
            return "RouteDepthProfile";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public RouteDepthProfile2()
        {
            EModel.Name = "Cable Depth Profile";
            _drawFreespans = true;
        }

        protected override double getYUnitScale()
        {
            return GlobalUnitScheme.GetZUnitScale();
        }

        protected override bool getGraphDataInRange(GraphData gd, ResultData rd, out double ytop, out double ybottom)
        {
            var rr = gd.rr;
            // These starting values are overwritten below once the window is centred on the data.
            ytop = 0;
            ybottom = 10;
            for (int i = gd.i0; i <= gd.i1; i++)
            {
                var z0 = rr.v[i].xp.center.z;
                if (z0 == int.MinValue && rd.val.Count > 0 && rd.val[rd.val.Count - 1] == int.MinValue)
                {
                    continue;
                }
                rd.dal.Add(rr.dal2d[i]);
                // Values are shown in metres, since terrain and cable z are stored in centimetres; a
                // gap keeps its int.MinValue marker, which the drawing skips.
                rd.val.Add(z0 == int.MinValue ? int.MinValue : z0 * 0.01);
                // The cable-bottom line has no gap check, so every sample adds a point here.
                rd.valline.Add(rr.v[i].cable_bottom_pos_cm.z * 0.01);
            }                
            {
                var xplotmid = (gd.xlef + gd.xrig) * 0.5;
                var ymid = Geometry.PointAlongLine(rd.val, rd.dal, xplotmid);
                // Window height is its width times the aspect. For example, xlef 0, xrig 100,
                // aspect 0.2 and ymid -50 give ytop -60 and ybottom -40.
                var yampl = (gd.xrig - gd.xlef) * gd.aspect;
                ytop = ymid - yampl * 0.5;
                ybottom = ymid + yampl * 0.5;
                
            }
            return true;
        }
    }
}
