/*
 * Self-checks for UnitScheme that return a bool instead of throwing on a mismatch. aa builds one
 * scheme per length unit, with the same unit for XY, Z and KP and fixed defaults for the other
 * quantities. It then compares scales, EPSG ids and conversions in both directions using isApprox.
 * Results are ANDed into success, so one failed check makes the result false while later checks
 * still run.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    public class UnitsQuickTest
    {
        /// <summary>
        /// Delegates to UnitScheme.sanity; what it verifies is defined there.
        /// </summary>
        public static bool enum_matches() { return UnitScheme.sanity(); }

        public static bool aa()
        {
            var success = true;
            UnitScheme s;
            double v;


            s = getUnitScheme("usft", "usft", "usft");
            // The scale is display units per metre: 3.280833333333333 US survey feet per metre.
            // Its reciprocal, 0.3048006096012192, is the metres per US survey foot checked below.
            v = s.GetXYUnitScale(); success &= v.isApprox(3.280833333333333);
            // The EPSG id lands in the double v; Equals compares it with 9003 converted to double,
            // which is an exact match.
            v = s.GetXYUnitEPSG_ID(); success &= v.Equals(9003);
            v = s.GetXYValue(1); success &= v.isApprox(3.280833333333333);
            v = s.GetXYValueInMeter(1); success &= v.isApprox(0.3048006096012192);
            v = s.GetZUnitScale(); success &= v.isApprox(3.280833333333333);
            v = s.GetZValue(1); success &= v.isApprox(3.280833333333333);
            v = s.GetZValueInMeter(1); success &= v.isApprox(0.3048006096012192);
            // The KP scale is per kilometre, so it is 1000 times the XY scale: 3280.8333 US survey
            // feet per km, and 1 foot is 0.0003048006 km.
            v = s.GetKPUnitScale(); success &= v.isApprox(3280.833333333333);
            v = s.GetKPValue(1); success &= v.isApprox(3280.833333333333);
            v = s.GetKPValueInKP(1); success &= v.isApprox(0.0003048006096012);


            s = getUnitScheme("ft", "ft", "ft");
            v = s.GetXYUnitScale(); success &= v.isApprox(3.280839895013123);
            v = s.GetXYUnitEPSG_ID(); success &= v.Equals(9002);
            v = s.GetXYValue(1); success &= v.isApprox(3.280839895013123);
            v = s.GetXYValueInMeter(1); success &= v.isApprox(0.3048);
            v = s.GetZUnitScale(); success &= v.isApprox(3.280839895013123);
            v = s.GetZValue(1); success &= v.isApprox(3.280839895013123);
            v = s.GetZValueInMeter(1); success &= v.isApprox(0.3048);
            v = s.GetKPUnitScale(); success &= v.isApprox(3280.839895013123);
            v = s.GetKPValue(1); success &= v.isApprox(3280.839895013123);
            v = s.GetKPValueInKP(1); success &= v.isApprox(0.0003048);


            s = getUnitScheme("m", "m", "m");
            v = s.GetXYUnitScale(); success &= v.isApprox(1);
            v = s.GetXYUnitEPSG_ID(); success &= v.Equals(9001);
            v = s.GetXYValue(1); success &= v.isApprox(1);
            v = s.GetXYValueInMeter(1); success &= v.isApprox(1);
            v = s.GetZUnitScale(); success &= v.isApprox(1);
            v = s.GetZValue(1); success &= v.isApprox(1);
            v = s.GetZValueInMeter(1); success &= v.isApprox(1);
            v = s.GetKPUnitScale(); success &= v.isApprox(1000);
            v = s.GetKPValue(1); success &= v.isApprox(1000);
            v = s.GetKPValueInKP(1); success &= v.isApprox(0.001);


            s = getUnitScheme("sta", "sta", "sta");
            // 32.80833 is one hundredth of 3280.8333, so one station here equals 100 US survey
            // feet.
            v = s.GetKPUnitScale(); success &= v.isApprox(32.80833333333333);
            v = s.GetKPValue(1); success &= v.isApprox(32.80833333333333);
            v = s.GetKPValueInKP(1); success &= v.isApprox(0.03048006096012192);
            
            return success;
        }
        
        /// <summary>
        /// Only the three length units vary; area, volume, direction, travel time and speed are
        /// pinned to square metre, cubic metre, degree, seconds and knots.
        /// </summary>
        private static UnitScheme getUnitScheme(string xy, string z, string kp)
        {
            var xyU = getUnit(xy);
            var zU = getUnit(z);
            var kpU = getUnit(kp);
            var scheme = new UnitScheme();
            scheme.set(xyU, zU, kpU, UnitScheme.AreaUnits.SquareMeter, UnitScheme.VolumeUnits.CubicMeter, UnitScheme.DirectionUnits.Degree, UnitScheme.TravelTimeUnits.Seconds, UnitScheme.SpeedUnits.Knots);
            return scheme;
        }

        /// <summary>
        /// Accepts exactly these five codes; any other string throws.
        /// </summary>
        private static UnitScheme.LengthUnits getUnit(string u)
        {
            if (u == "m") return UnitScheme.LengthUnits.Meter;
            if (u == "ft") return UnitScheme.LengthUnits.InternationalFeet;
            if (u == "usft") return UnitScheme.LengthUnits.USSurveyFeet;
            if (u == "sta") return UnitScheme.LengthUnits.STA;
            if (u == "kp") return UnitScheme.LengthUnits.KP;
            throw new System.Exception("Unknown unit");
        }

        public static bool GetXYScale2Meters()
        {
            // The check uses exact equality, so it passes only if the KP factor to metres is
            // exactly 1000.
            var f = UnitScheme.GetXYScale2Meters(UnitScheme.LengthUnits.KP);

            return 1 * f == 1000;
        }
    }
}
