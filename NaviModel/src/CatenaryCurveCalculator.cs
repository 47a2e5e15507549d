/*
 * Builds a cable profile by loading depth, seabed slope, tension, dry and wet weight and chute
 * height into a StaticCatenary. It then samples the catenary at whole-number x steps and hands the
 * points to adjustToChute, which places the last point on the chute height.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static SelroNor.dynamicGridContent;
using System.Collections.Generic;
using SelroNor;
namespace NaviModel
{
    internal class CatenaryCurveCalculator : CurveCalculator
    {
        /// <summary>
        /// A single StaticCatenary is kept by the instance, and every getCurve call overwrites its
        /// fields.
        /// </summary>
        StaticCatenary cat = new StaticCatenary();

        public override List<EVector2D> getCurve(double depth, double chuteHeight, double seafloorSlope_deg, CableProperties cp)
        {
            cat.Dt = depth;
            cat.Bs_deg = seafloorSlope_deg;
            cat.Ht = cp.tension_kg;
            cat.Wcd = cp.cableWeightDry;
            cat.Wcw = cp.cableWeightWet;
            cat.hc = chuteHeight;
            // updateConstants runs after all inputs are assigned and before any gety call in this
            // method.
            cat.updateConstants();
            var ret = new List<EVector2D>();
            // x runs from 0 to 254. The loop keeps the first sample whose negated y falls below
            // -chuteHeight, so the last segment crosses the chute line for adjustToChute. If no
            // sample crosses, all 255 points reach adjustToChute.
            for (int x = 0; x < 255; x++)
            {
                var y = -cat.gety(x);
                ret.Add(new EVector2D(x, y));
                if (y < -chuteHeight)
                    break;

            }
            return adjustToChute(ret, chuteHeight);
        }


        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
        }

        public override string GetTypeName()
        {
            return "Catenary";
        }

        public override void Serialize(ESerializer ser)
        {
        }
    }
}
