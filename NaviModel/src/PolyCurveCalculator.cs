/*
 * Produces a cable curve shaped as the parabola y = depth − strength·x², sampled at whole-number x
 * and trimmed with adjustToChute. strength is its only setting; it is editable in the property
 * grid and serialized with default 0.08.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static SelroNor.dynamicGridContent;
using System.Collections.Generic;
using SelroNor;

namespace NaviModel
{
    internal class PolyCurveCalculator : CurveCalculator
    {
        private double strength = 0.08;

        public PolyCurveCalculator()
        {

        }


        public override List<EVector2D> getCurve(double depth, double chuteHeight, double seafloorSlope_deg, CableProperties cp)
        {
           
            var ret = new List<EVector2D>();
            // Sampling stops after the first point below maxY, so the last segment crosses the
            // chute line. For example, depth 10, strength 0.08 and chute height 2 give y -1.52 at
            // x 12 and -3.52 at x 13, where the loop breaks.
            var maxY = -chuteHeight;

            // At most 250 samples, at x 0 to 249.
            for (int i = 0; i < 250; i++)
            {
                var alvetro2d = new EVector2D();
                alvetro2d.x = i;
                alvetro2d.y = depth - strength * i * i;
                ret.Add(alvetro2d);
                if (alvetro2d.y < maxY)
                    break;
            }

            return adjustToChute(ret, chuteHeight);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addDouble("Strength", "strength", "");
        }

        public override string GetTypeName()
        {
            return "Polynomium";
        }

        public override void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref strength, "Strength", 0.08);
        }
    }
}
