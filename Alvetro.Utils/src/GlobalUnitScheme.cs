/*
 * Holds one process-wide UnitScheme and exposes its unit queries, conversions and text formatting
 * through static wrappers. Every wrapper reads the scheme through the instance getter, so each
 * call runs EUtil.assertmain first. set, SetMetric and SetUSFT replace the scheme object rather
 * than change it. Serialize is the one exception: on load it writes into the passed scheme, or
 * into the global one when none is given. It uses a single code path for both directions: values
 * are read from the scheme, passed by ref to the serializer, and written back only when loading.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
namespace Alvetro.Utils
{
    public static class GlobalUnitScheme
    {
        /// <summary>
        /// Each access asserts through EUtil.assertmain before handing out the current scheme, so
        /// the wrappers below inherit that check.
        /// </summary>
        public static UnitScheme instance
        {
            get
            {
                EUtil.assertmain();
                return _instance;
            }
        }

        /// <summary>
        /// Scale factors, short names, EPSG ids and unit enums of the current scheme. Each call
        /// rereads instance, so results follow a later set, SetMetric or SetUSFT.
        /// </summary>
        public static double GetXYUnitScale() { return instance.GetXYUnitScale(); }
        public static double GetZUnitScale() { return instance.GetZUnitScale(); }
        public static double GetKPUnitScale() { return instance.GetKPUnitScale(); }
        public static double GetAreaUnitScale() { return instance.GetAreaUnitScale(); }
        public static double GetVolumeUnitScale() { return instance.GetVolumeUnitScale(); }
        public static double GetDirectionUnitScale() { return instance.GetDirectionUnitScale(); }
        public static double GetTravelTimeUnitScale() { return instance.GetTravelTimeUnitScale(); }
        public static double GetSpeedUnitScale() { return instance.GetSpeedUnitScale(); }


        public static string GetXYUnitShortName() { return instance.GetXYUnitShortName(); }
        public static string GetZUnitShortName() { return instance.GetZUnitShortName(); }
        public static string GetKPUnitShortName() { return instance.GetKPUnitShortName(); }
        public static string GetAreaUnitShortName() { return instance.GetAreaUnitShortName(); }
        public static string GetVolumeUnitShortName() { return instance.GetVolumeUnitShortName(); }
        public static string GetDirectionUnitShortName() { return instance.GetDirectionUnitShortName(); }
        public static string GetTravelTimeUnitShortName() { return instance.GetTravelTimeUnitShortName(); }
        public static string GetSpeedUnitShortName() { return instance.GetSpeedUnitShortName(); }

        public static int GetXYUnitEPSG_ID() { return instance.GetXYUnitEPSG_ID(); }
        public static int GetZUnitEPSG_ID() { return instance.GetZUnitEPSG_ID(); }
        public static int GetKPUnitEPSG_ID() { return instance.GetKPUnitEPSG_ID(); }
        public static int GetAreaUnitEPSG_ID() { return instance.GetAreaUnitEPSG_ID(); }
        public static int GetVolumeUnitEPSG_ID() { return instance.GetVolumeUnitEPSG_ID(); }
        public static int GetDirectionUnitEPSG_ID() { return instance.GetDirectionUnitEPSG_ID(); }
        public static int GetTravelTimeUnitEPSG_ID() { return instance.GetTravelTimeUnitEPSG_ID(); }
        public static int GetSpeedUnitEPSG_ID() { return instance.GetSpeedUnitEPSG_ID(); }


        public static UnitScheme.LengthUnits GetXYUnit() { return instance.GetXYUnit(); }
        public static UnitScheme.LengthUnits GetZUnit() { return instance.GetZUnit(); }
        public static UnitScheme.LengthUnits GetKPUnit() { return instance.GetKPUnit(); }
        public static UnitScheme.AreaUnits GetAreaUnit() { return instance.GetAreaUnit(); }
        public static UnitScheme.VolumeUnits GetVolumeUnit() { return instance.GetVolumeUnit(); }
        public static UnitScheme.DirectionUnits GetDirectionUnit() { return instance.GetDirectionUnit(); }
        public static UnitScheme.TravelTimeUnits GetTravelTimeUnit() { return instance.GetTravelTimeUnit(); }

        /// <summary>
        /// Converts from the display unit to the base unit. Under a US survey feet scheme,
        /// GetXYValueInMeter(1) is 0.3048006096012192 and GetKPValueInKP(1) is 0.0003048006096012,
        /// as UnitsQuickTest checks.
        /// </summary>
        public static double GetXYValueInMeter(double value) { return instance.GetXYValueInMeter(value); }
        public static double GetZValueInMeter(double value) { return instance.GetZValueInMeter(value); }
        public static double GetKPValueInKP(double value) { return instance.GetKPValueInKP(value); }
        public static double GetAreaValueInMeter2(double value) { return instance.GetAreaValueInMeter2(value); }
        public static double GetVolumeValueInMeter3(double value) { return instance.GetVolumeValueInMeter3(value); }
        public static double GetDirectionValueInDeg(double value) { return instance.GetDirectionValueInDeg(value); }
        public static double GetTravelTimeValueInSec(double value) { return instance.GetTravelTimeValueInSec(value); }
        

        /// <summary>
        /// Converts in the opposite direction, from the base unit to the display unit. For example,
        /// 1 metre becomes 3.280833333333333 under US survey feet.
        /// </summary>
        public static double GetXYValue(double value_m) { return instance.GetXYValue(value_m); }
        public static double GetZValue(double value_m) { return instance.GetZValue(value_m); }
        public static double GetKPValue(double value_km) { return instance.GetKPValue(value_km); }
        public static double GetAreaValue(double value_m2) { return instance.GetAreaValue(value_m2); }
        public static double GetVolumeValue(double value_m3) { return instance.GetVolumeValue(value_m3); }
        public static double GetDirectionValue(double value_deg) { return instance.GetDirectionValue(value_deg); }
        public static double GetTravelTimeValue(double value_s) { return instance.GetTravelTimeValue(value_s); }

        public static string GetAreaUnitBaseName() { return instance.GetAreaUnitBaseName(); }
        public static string GetVolumeUnitBaseName() { return instance.GetVolumeUnitBaseName(); }

        /// <summary>
        /// ProjectUnitTag is placed first, ahead of every fixed unit name, so a choice can defer to
        /// whatever the current scheme uses.
        /// </summary>
        public static List<string> GetXYUnits()
        {
            var list = new List<string> { ProjectUnitTag };
            list.AddRange(UnitScheme.GetXYUnits());
            return list;
        }
        public static double GetXYUnitScale(string unit)
        {
            // The tag is resolved against the global scheme at call time, so its factor changes
            // when the scheme is replaced. Any other string goes to the static UnitScheme lookup.
            if (unit == ProjectUnitTag) return GetXYUnitScale();
            return UnitScheme.GetXYUnitScale(unit);
        }

        /// <summary>
        /// Starts as a default-constructed UnitScheme and is only ever reassigned as a whole.
        /// </summary>
        private static UnitScheme _instance = new UnitScheme();
        /// <summary>
        /// Sentinel matched by string equality in GetXYUnitScale(string).
        /// </summary>
        public static string ProjectUnitTag { get { return "<PROJECTUNIT>"; } }

        /// <summary>
        /// A null argument falls back to the global scheme, so loading without an object overwrites
        /// the global units in place.
        /// </summary>
        public static void Serialize(ESerializer ser, UnitScheme unitObject = null)
        {
            if (unitObject == null) unitObject = instance;

            // The current units seed the ref variables: on save they are written out, and on load
            // the serializer may replace them. The third argument of each SerializeEnum call is
            // the fallback given to it.
            var xyUnit = unitObject.GetXYUnit();
            var zUnit = unitObject.GetZUnit();
            var kpUnit = unitObject.GetKPUnit();
            var areaUnit = unitObject.GetAreaUnit();
            var volumeUnit = unitObject.GetVolumeUnit();
            var directionUnit = unitObject.GetDirectionUnit();
            var ttUnit = unitObject.GetTravelTimeUnit();
            var speedUnit = unitObject.GetSpeedUnit();

            ser.SerializeEnum(ref xyUnit,    "XYUnit",   UnitScheme.LengthUnits.Meter);
            ser.SerializeEnum(ref zUnit,     "ZUnit",    UnitScheme.LengthUnits.Meter);
            ser.SerializeEnum(ref kpUnit,    "KPUnit",   UnitScheme.LengthUnits.KP);
            ser.SerializeEnum(ref areaUnit,  "AreaUnit", UnitScheme.AreaUnits.SquareMeter);
            ser.SerializeEnum(ref volumeUnit,"VolumeUnit", UnitScheme.VolumeUnits.CubicMeter);
            ser.SerializeEnum(ref directionUnit, "DirectionUnit", UnitScheme.DirectionUnits.Degree);
            ser.SerializeEnum(ref ttUnit, "TravelTimeUnit", UnitScheme.TravelTimeUnits.Seconds);
            ser.SerializeEnum(ref speedUnit, "SpeedUnit", UnitScheme.SpeedUnits.Knots);


            // The object changes only on load, and all eight units are applied together in one set
            // call.
            if (ser.IsLoading())
            {
                unitObject.set(xyUnit, zUnit, kpUnit, areaUnit, volumeUnit, directionUnit, ttUnit, speedUnit);
            }
        }

        /// <summary>
        /// XY and Z text are formatted entirely by the scheme itself.
        /// </summary>
        public static string GetXYValueText(double value_m, int nDecimals = 2, bool includeUnit = true, bool enforceDecimalCount = true)
        {
            return instance.GetXYValueText(value_m, nDecimals, includeUnit, enforceDecimalCount);
        }

        public static string GetZValueText(double value_m, int nDecimals = 2, bool includeUnit = true, bool enforceDecimalCount = true)
        {
            return instance.GetZValueText(value_m, nDecimals, includeUnit, enforceDecimalCount);
        }

        /// <summary>
        /// Unlike XY and Z, KP text is built here. The value is converted to the KP display unit
        /// and formatted with the invariant culture, so the decimal separator is always a dot.
        /// </summary>
        public static string GetKPValueText(double value_km, int nDecimals = 2, bool includeUnit = true, bool enforceDecimalCount = true)
        {
            var value = GetKPValue(value_km);

            // With enforceDecimalCount and nDecimals 2 the format is "0.00", so 12.3 prints
            // "12.30". Without it the format is "0." plus 20 '#', which prints up to 20 decimals
            // and drops trailing zeros, so 12 prints "12".
            var numFormat = "0." + (enforceDecimalCount ? new string('0', nDecimals) : new string('#', 20));

            var res = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:" + numFormat + "}", value);

            if (!includeUnit) return res;

            // The label comes from the current scheme's KP short name, joined with one space.
            return res + " " + GetKPUnitShortName();
        }

        /// <summary>
        /// A fresh scheme is fully set before the single assignment, so the global reference never
        /// points at a partly set scheme. References obtained earlier keep the old units.
        /// </summary>
        public static void set(
            UnitScheme.LengthUnits _xyUnit,
            UnitScheme.LengthUnits _zUnit,
            UnitScheme.LengthUnits _kpUnit,
            UnitScheme.AreaUnits _areaUnit,
            UnitScheme.VolumeUnits _volumeUnit,
            UnitScheme.DirectionUnits _directionUnit,
            UnitScheme.TravelTimeUnits _travelTimeUnit,
            UnitScheme.SpeedUnits _speedUnit)
        {
            var scheme = new UnitScheme();
            scheme.set(_xyUnit, _zUnit, _kpUnit, _areaUnit, _volumeUnit, _directionUnit, _travelTimeUnit, _speedUnit);
            _instance = scheme;
        }

        /// <summary>
        /// Replaces rather than mutates, so schemes fetched earlier through instance keep their
        /// units.
        /// </summary>
        public static void SetMetric()
        {
            _instance = UnitScheme.createMetricScheme();
        }
        public static void SetUSFT()
        {
            _instance = UnitScheme.createUsftScheme();
        }

    }
}
