/*
 * Plots the cable's 2D bending along a route as a graph profile. An optional horizontal limit line
 * is derived from the route's turn radius. The toggle for that line is shown in the grid and saved
 * with the profile.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using System.Linq;

namespace NaviModel
{
    class RouteBendingProfile : RouteProfile
    {
        public static new string s_GetTypeName()
        {
            return "RouteBendingProfile";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        bool drawBendingLimit = true;

        public RouteBendingProfile()
        {
            EModel.Name = "Cable Bending Profile [degrees/" + Alvetro.Utils.GlobalUnitScheme.GetXYUnitShortName()+"]";
        }

        protected override bool getGraphDataInRange(GraphData gd, ResultData rd, out double ytop, out double ybottom)
        {
            var rr = gd.rr;            
            // The bending graph uses a fixed vertical range of 0 to 20 rather than fitting the
            // data.
            ytop = 20;
            ybottom = 0;
            for (int i = gd.i0; i <= gd.i1; i++)
            {
                var bendingAngle = rr.v[i].cableBending2D;
                // int.MinValue marks a gap. A run of gap samples is collapsed to a single marker,
                // so one gap is not stored many times over.
                if (bendingAngle == int.MinValue && rd.val.Count > 0 && rd.val.Last() == int.MinValue)
                {
                    continue;
                }
                rd.dal.Add(rr.dal2d[i]);
                rd.val.Add(bendingAngle);
            }           
            return true;
        }

        protected override double getLimit()
        {
            // 1e300 pushes the limit line far outside any plotted range, which hides it.
            if (!drawBendingLimit) return 1e300;
            var nmr = this.nmroute;
            // Without a route there is no turn radius to convert, so the base profile's limit
            // applies.
            if (nmr == null) return base.getLimit();
            return Alvetro.Common.MGeometry.Geometry.radius2bending(nmr.turnRadius_m);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Draw bending limit", "drawBendingLimit", "Toggle limit line on/off");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeBool(ref drawBendingLimit, "DrawBendingLimit", true);
        }
    }
}
