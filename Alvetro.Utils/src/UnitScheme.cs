/*
 * Holds one active unit per measurement kind (horizontal and vertical length, chainage, area,
 * volume, direction, travel time, speed) and converts values between that unit and a fixed base
 * unit. Static tables pair each enum value with a short label, a scale and an EPSG_ID. The set
 * method picks one table row per kind and stores it in the instance fields that every getter and
 * conversion reads. A scale is the number of display units per base unit, so converting from the
 * base multiplies by it and converting to the base divides. The constructor applies the metric
 * choice and createUsftScheme then overwrites it, so the fields are filled before any getter runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Alvetro.Utils
{
    /// <summary>
    /// Instances change only through set. The static tables are shared by all instances, and no
    /// member adds rows to them or removes rows from them.
    /// </summary>
    public class UnitScheme
    {
        /// <summary>
        /// Each enum value is looked up by UnitType in its matching table below; sanity checks that
        /// every value here has a row there.
        /// </summary>
        public enum AreaUnits
        {
            [Extensions.FriendlyName("Square Meters (m²)")] SquareMeter,
            [Extensions.FriendlyName("Square International Feet (ft²)")] SquareFeet,
            [Extensions.FriendlyName("Square US Survey Feet (usft²)")] SquareUSft,
            [Extensions.FriendlyName("Square Yards (yd²)")] SquareYard,
        }

        public enum DirectionUnits
        {
            [Extensions.FriendlyName("Degree (deg)")] Degree,
            [Extensions.FriendlyName("Grade (gon)")] Grade,
            [Extensions.FriendlyName("Mils (mils)")] Mils,
            [Extensions.FriendlyName("Radians (rad)")] Radians,
        }

        /// <summary>
        /// One enum serves the XY, Z and chainage fields, so any length unit can be chosen for any
        /// of the three.
        /// </summary>
        public enum LengthUnits
        {
            [Extensions.FriendlyName("Meter")] Meter,
            [Extensions.FriendlyName("Centimeter")] Centimeter,
            [Extensions.FriendlyName("Millimeter")] Millimeter,

            [Extensions.FriendlyName("US Survey Feet")]
            USSurveyFeet,

            [Extensions.FriendlyName("International Feet")]
            InternationalFeet,

            [Extensions.FriendlyName("Kilometer Point")]
            KP,

            [Extensions.FriendlyName("Station Point")]
            STA,

            [Extensions.FriendlyName("Nautical Mile")]
            NauticalMile,

            [Extensions.FriendlyName("Mile")]
            Miles,

            [Extensions.FriendlyName("Yard")]
            Yard
        }

        public enum SpeedUnits
        {
            [Extensions.FriendlyName("Meters per second (m/s)")] Mps,
            [Extensions.FriendlyName("Knots (kt)")] Knots,
        }

        public enum TravelTimeUnits
        {
            [Extensions.FriendlyName("Seconds OWT (s OWT)")] Seconds,
            [Extensions.FriendlyName("Milliseconds OWT (ms OWT)")] Milliseconds,
            [Extensions.FriendlyName("Seconds TWT (s TWT)")] SecondsTwt,
            [Extensions.FriendlyName("Milliseconds TWT (ms TWT)")] MillisecondsTwt,
        }

        public enum VolumeUnits
        {
            [Extensions.FriendlyName("Cubic Meters (m³)")] CubicMeter,
            [Extensions.FriendlyName("Cubic International Feet (ft³)")] CubicFeet,
            [Extensions.FriendlyName("Cubic US Survey Feet (usft³)")] CubicUSft,
            [Extensions.FriendlyName("Cubic Yards (yd³)")] CubicYard,
        }

        /// <summary>
        /// Scale is units per meter, so 1 m is 100 cm, 3.28083… usft or 0.001 KP. Lookup goes by
        /// UnitType through First, not by position. Miles and Yard are written as reciprocals of
        /// their length in meters, so 1609.344 m gives 1 mi. STA has EPSG_ID 0, which is the same
        /// value the other tables pass when they carry no id.
        /// </summary>
        private static readonly List<LengthUnitObject> vLengthUnits =
            new List<LengthUnitObject>
            {
                new LengthUnitObject(LengthUnits.Meter, "m", 1, 9001),
                new LengthUnitObject(LengthUnits.Centimeter, "cm", 100, 1033),
                new LengthUnitObject(LengthUnits.Millimeter, "mm", 1000, 1025),
                new LengthUnitObject(LengthUnits.USSurveyFeet, "usft", 3.2808333333333333, 9003),
                new LengthUnitObject(LengthUnits.InternationalFeet, "ft", 3.280839895013123, 9002),
                new LengthUnitObject(LengthUnits.NauticalMile, "nmi", 0.0005399568034557236, 9030),
                new LengthUnitObject(LengthUnits.KP, "KP", 0.001, 9036),
                new LengthUnitObject(LengthUnits.STA, "STA", 0.03280833333333333, 0),
                new LengthUnitObject(LengthUnits.Miles, "mi", 1 / 1609.344, 9093),
                new LengthUnitObject(LengthUnits.Yard, "yd", 1 / 0.9144, 9096),
            };

        /// <summary>
        /// Scales are units per cubic meter, the cube of a per-meter factor. The second argument is
        /// a base label, and UnitShortName appends the cube sign to it, so CubicMeter shows as
        /// "m³".
        /// </summary>
        private static readonly List<VolumeUnitObject> vVolumeUnits =
            new List<VolumeUnitObject>
            {
                new VolumeUnitObject(VolumeUnits.CubicMeter, "m", 1, 0),
                new VolumeUnitObject(VolumeUnits.CubicUSft, "usft", Math.Pow(3.2808333333333333, 3), 0),
                new VolumeUnitObject(VolumeUnits.CubicFeet, "ft", Math.Pow(3.2808398950131, 3), 0),
                new VolumeUnitObject(VolumeUnits.CubicYard, "yd", Math.Pow(1.0936133, 3), 0),
            };

        /// <summary>
        /// Scales are units per square meter, the square of a per-meter factor. UnitShortName
        /// appends the square sign to the base label.
        /// </summary>
        private static readonly List<AreaUnitObject> vAreaUnits =
            new List<AreaUnitObject>
            {
                new AreaUnitObject(AreaUnits.SquareMeter, "m", 1, 0),
                new AreaUnitObject(AreaUnits.SquareUSft, "usft", Math.Pow(3.2808333333333333, 2), 0),
                new AreaUnitObject(AreaUnits.SquareFeet, "ft", Math.Pow(3.2808398950131, 2), 0),
                new AreaUnitObject(AreaUnits.SquareYard, "yd", Math.Pow(1.0936133, 2), 0),
            };

        /// <summary>
        /// Scale is units per second of one-way time. SecondsTwt has scale 2, so a one-way time of
        /// 1.5 s reads 3 s TWT through GetTravelTimeValue.
        /// </summary>
        private static readonly List<TravelTimeUnitObject> vTravelTimeUnits =
            new List<TravelTimeUnitObject>
            {
                new TravelTimeUnitObject(TravelTimeUnits.Seconds, "s OWT", 1, 0),
                new TravelTimeUnitObject(TravelTimeUnits.Milliseconds, "ms OWT", 0.001, 0),
                new TravelTimeUnitObject(TravelTimeUnits.SecondsTwt, "s TWT", 2, 0),
                new TravelTimeUnitObject(TravelTimeUnits.MillisecondsTwt, "ms TWT", 0.002, 0),
            };

        /// <summary>
        /// Each scale is the number of units per degree. Mils uses the radians-per-degree constant
        /// multiplied by 1000, giving about 17.45, and radians use π/180 ≈ 0.01745, which is radians
        /// per degree.
        /// </summary>
        private static readonly List<DirectionUnitObject> vDirectionUnits =
            new List<DirectionUnitObject>
            {
                new DirectionUnitObject(DirectionUnits.Degree, "deg", 1, 9102),
                new DirectionUnitObject(DirectionUnits.Grade, "gon", 200 / 180.0, 9105),
                new DirectionUnitObject(DirectionUnits.Mils, "mils", 17.453292519943295, 0),
                new DirectionUnitObject(DirectionUnits.Radians, "rad", 0.017453292519943295, 9101),
            };

        /// <summary>
        /// Scale is units per meter per second, so 10 m/s is about 19.44 kt. The instance exposes
        /// this scale and its label but has no value conversion for speed.
        /// </summary>
        private static readonly List<SpeedUnitObject> vSpeedUnits =
            new List<SpeedUnitObject>
            {
                new SpeedUnitObject(SpeedUnits.Mps, "m/s", 1, 0),
                new SpeedUnitObject(SpeedUnits.Knots, "kt", 1.9438444924406, 0),
            };

        /// <summary>
        /// Row of the length table whose properties have private setters, so only the constructor
        /// assigns them. It is public, unlike the area, volume, travel-time and speed rows, and it
        /// is the only row type that can be looked up by text.
        /// </summary>
        public class LengthUnitObject
        {
            public LengthUnitObject(LengthUnits unitType, string unitShortName, double unitScale, int epsg_id = 0)
            {
                UnitType = unitType;
                UnitShortName = unitShortName;
                UnitScale = unitScale;
                EPSG_ID = epsg_id;
            }

            public LengthUnits UnitType { get; private set; }

            public string UnitShortName { get; private set; }

            public double UnitScale { get; private set; }

            public int EPSG_ID { get; private set; }

            public string name()
            {
                return UnitType.FriendlyName();
            }

            /// <summary>
            /// Accepts three spellings of the unit: the FriendlyName text, the enum identifier, or
            /// the short label. Each is compared with string ==, which is ordinal and
            /// case-sensitive. So "usft", "USSurveyFeet" and "US Survey Feet" all match one row,
            /// while "USFT" matches none.
            /// </summary>
            public bool match(string anykey)
            {
                if (UnitType.FriendlyName() == anykey)
                {
                    return true;
                }

                if (UnitType.ToString() == anykey)
                {
                    return true;
                }

                if (UnitShortName == anykey)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Keeps the base label apart from the displayed one, so GetVolumeUnitBaseName can return
        /// "usft" while UnitShortName gives "usft³".
        /// </summary>
        private class VolumeUnitObject
        {
            public VolumeUnitObject(VolumeUnits unitType, string unitBaseName, double unitScale, int epsg_id = 0)
            {
                UnitType = unitType;
                UnitBaseName = unitBaseName;
                UnitScale = unitScale;
                EPSG_ID = epsg_id;
            }

            public VolumeUnits UnitType { get; private set; }

            public string UnitBaseName { get; private set; }

            /// <summary>
            /// Built on each read from UnitBaseName; it is not stored.
            /// </summary>
            public string UnitShortName => UnitBaseName + "³";

            public double UnitScale { get; private set; }

            public int EPSG_ID { get; private set; }
        }

        /// <summary>
        /// Same layout as the volume row, but with the square sign, so SquareYard shows as "yd²".
        /// </summary>
        private class AreaUnitObject
        {
            public AreaUnitObject(AreaUnits unitType, string unitBaseName, double unitScale, int epsg_id = 0)
            {
                UnitType = unitType;
                UnitBaseName = unitBaseName;
                UnitScale = unitScale;
                EPSG_ID = epsg_id;
            }

            public AreaUnits UnitType { get; private set; }

            public string UnitBaseName { get; private set; }

            public string UnitShortName => UnitBaseName + "²";

            public double UnitScale { get; private set; }

            public int EPSG_ID { get; private set; }
        }

        public class DirectionUnitObject
        {
            public DirectionUnitObject(DirectionUnits unitType, string unitShortName, double unitScale,
                int epsg_id = 0)
            {
                UnitType = unitType;
                UnitShortName = unitShortName;
                UnitScale = unitScale;
                EPSG_ID = epsg_id;
            }

            public DirectionUnits UnitType { get; private set; }

            public string UnitShortName { get; private set; }

            public double UnitScale { get; private set; }

            public int EPSG_ID { get; private set; }
        }

        private class TravelTimeUnitObject
        {
            public TravelTimeUnitObject(TravelTimeUnits unitType, string unitShortName, double unitScale,
                int epsg_id = 0)
            {
                UnitType = unitType;
                UnitShortName = unitShortName;
                UnitScale = unitScale;
                EPSG_ID = epsg_id;
            }

            public TravelTimeUnits UnitType { get; private set; }

            public string UnitShortName { get; private set; }

            public double UnitScale { get; private set; }

            public int EPSG_ID { get; private set; }
        }

        private class SpeedUnitObject
        {
            public SpeedUnitObject(SpeedUnits unitType, string unitShortName, double unitScale, int epsg_id = 0)
            {
                UnitType = unitType;
                UnitShortName = unitShortName;
                UnitScale = unitScale;
                EPSG_ID = epsg_id;
            }

            public SpeedUnits UnitType { get; private set; }

            public string UnitShortName { get; private set; }

            public double UnitScale { get; private set; }

            public int EPSG_ID { get; private set; }
        }

        /// <summary>
        /// The current choice for each kind. Each field references a row in the static tables, so
        /// schemes that pick the same unit share that row. The fields are null until set runs. The
        /// constructor runs it, and every getter below dereferences these fields without checks.
        /// </summary>
        private LengthUnitObject    XYUnit;
        private LengthUnitObject    ZUnit;
        private LengthUnitObject    KPUnit;
        private AreaUnitObject      AreaUnit;
        private VolumeUnitObject    VolumeUnit;
        private DirectionUnitObject DirectionUnit;
        private TravelTimeUnitObject TravelTimeUnit;
        private SpeedUnitObject SpeedUnit;
        
        /// <summary>
        /// Every construction path goes through the metric choice, so a new instance is fully
        /// populated.
        /// </summary>
        public UnitScheme()
        {
            setSchemeMetric();
        }

        public static UnitScheme createMetricScheme()
        {
            return new UnitScheme();
        }

        /// <summary>
        /// Builds a metric scheme first and then replaces all eight fields, so nothing from the
        /// metric choice remains.
        /// </summary>
        public static UnitScheme createUsftScheme()
        {
            var scheme = new UnitScheme();
            scheme.setSchemeUsft();
            return scheme;
        }

        /// <summary>
        /// Meters for XY and Z, KP for chainage, square and cubic meters, degrees, one-way seconds
        /// and knots.
        /// </summary>
        private void setSchemeMetric()
        {
            set(
                LengthUnits.Meter,
                LengthUnits.Meter,
                LengthUnits.KP,
                AreaUnits.SquareMeter,
                VolumeUnits.CubicMeter,
                DirectionUnits.Degree,
                TravelTimeUnits.Seconds,
                SpeedUnits.Knots
            );
        }

        /// <summary>
        /// XY is in US survey feet but Z is in international feet, chainage is in STA, and areas
        /// and volumes use yards. Direction, travel time and speed keep the metric choices.
        /// </summary>
        private void setSchemeUsft()
        {
            set(
                LengthUnits.USSurveyFeet,
                LengthUnits.InternationalFeet,
                LengthUnits.STA,
                AreaUnits.SquareYard,
                VolumeUnits.CubicYard,
                DirectionUnits.Degree,
                TravelTimeUnits.Seconds,
                SpeedUnits.Knots
            );
        }

        public LengthUnits GetXYUnit()
        {
            return XYUnit.UnitType;
        }

        public LengthUnits GetZUnit()
        {
            return ZUnit.UnitType;
        }

        public LengthUnits GetKPUnit()
        {
            return KPUnit.UnitType;
        }

        public AreaUnits GetAreaUnit()
        {
            return AreaUnit.UnitType;
        }

        public VolumeUnits GetVolumeUnit()
        {
            return VolumeUnit.UnitType;
        }

        public DirectionUnits GetDirectionUnit()
        {
            return DirectionUnit.UnitType;
        }

        public TravelTimeUnits GetTravelTimeUnit()
        {
            return TravelTimeUnit.UnitType;
        }

        public SpeedUnits GetSpeedUnit()
        {
            return SpeedUnit.UnitType;
        }

        /// <summary>
        /// Divides by the scale to get back to meters, so 328.0833 usft / 3.2808333 gives 100 m.
        /// With Meter, whose scale is 1, the value passes through unchanged.
        /// </summary>
        public double GetXYValueInMeter(double value)
        {
            return value / XYUnit.UnitScale;
        }

        // Convert from Current Unit to Meter
        public double GetZValueInMeter(double value)
        {
            return value / ZUnit.UnitScale;
        }

        /// <summary>
        /// Takes a value in the current chainage unit and returns kilometers, as the inverse of
        /// GetKPValue. With STA, 32.8083 × 0.001 / 0.0328083 gives 1 km; with KP, 12.5 × 0.001 /
        /// 0.001 gives 12.5.
        /// </summary>
        public double GetKPValueInKP(double value)
        {
            return (0.001 * value) / KPUnit.UnitScale;
        }

        public double GetAreaValueInMeter2(double value)
        {
            return value / (AreaUnit.UnitScale);
        }

        public double GetVolumeValueInMeter3(double value)
        {
            return value / (VolumeUnit.UnitScale);
        }

        public double GetDirectionValueInDeg(double value)
        {
            return value / (DirectionUnit.UnitScale);
        }

        public double GetTravelTimeValueInSec(double value)
        {
            return value / (TravelTimeUnit.UnitScale);
        }

        public string GetXYUnitShortName()
        {
            return XYUnit.UnitShortName;
        }

        public string GetZUnitShortName()
        {
            return ZUnit.UnitShortName;
        }

        public string GetKPUnitShortName()
        {
            return KPUnit.UnitShortName;
        }

        public string GetAreaUnitShortName()
        {
            return AreaUnit.UnitShortName;
        }

        public string GetVolumeUnitShortName()
        {
            return VolumeUnit.UnitShortName;
        }

        public string GetDirectionUnitShortName()
        {
            return DirectionUnit.UnitShortName;
        }

        public string GetTravelTimeUnitShortName()
        {
            return TravelTimeUnit.UnitShortName;
        }

        public string GetSpeedUnitShortName()
        {
            return SpeedUnit.UnitShortName;
        }

        public double GetXYUnitScale()
        {
            return XYUnit.UnitScale;
        }

        public double GetZUnitScale()
        {
            return ZUnit.UnitScale;
        }

        /// <summary>
        /// Scale per kilometer, not per meter like the other length getters: 1 for KP and about
        /// 32.81 for STA.
        /// </summary>
        public double GetKPUnitScale()
        {
            return 1000.0 * KPUnit.UnitScale;
        }

        public double GetAreaUnitScale()
        {
            return AreaUnit.UnitScale;
        }

        public double GetVolumeUnitScale()
        {
            return VolumeUnit.UnitScale;
        }

        public double GetDirectionUnitScale()
        {
            return DirectionUnit.UnitScale;
        }

        public double GetTravelTimeUnitScale()
        {
            return TravelTimeUnit.UnitScale;
        }
        
        public double GetSpeedUnitScale() => SpeedUnit.UnitScale;

        /// <summary>
        /// Each of these returns 0 for a unit whose table row was given no id.
        /// </summary>
        public int GetXYUnitEPSG_ID()
        {
            return XYUnit.EPSG_ID;
        }

        public int GetZUnitEPSG_ID()
        {
            return ZUnit.EPSG_ID;
        }

        public int GetKPUnitEPSG_ID()
        {
            return KPUnit.EPSG_ID;
        }

        public int GetAreaUnitEPSG_ID()
        {
            return AreaUnit.EPSG_ID;
        }

        public int GetVolumeUnitEPSG_ID()
        {
            return VolumeUnit.EPSG_ID;
        }

        public int GetDirectionUnitEPSG_ID()
        {
            return DirectionUnit.EPSG_ID;
        }

        public int GetTravelTimeUnitEPSG_ID()
        {
            return TravelTimeUnit.EPSG_ID;
        }

        public int GetSpeedUnitEPSG_ID() => SpeedUnit.EPSG_ID;

        /// <summary>
        /// Converts meters to the XY unit by multiplying by its scale, so 100 m in USSurveyFeet
        /// gives 328.0833 usft.
        /// </summary>
        public double GetXYValue(double value_m)
        {
            return XYUnit.UnitScale * (value_m * 1.0);
        }

        public double GetZValue(double value_m)
        {
            return ZUnit.UnitScale * (value_m * 1.0);
        }

        /// <summary>
        /// The input is in kilometers, so the per-meter scale is multiplied by 1000. For example,
        /// 1.2 km in STA gives 1000 × 0.0328083 × 1.2 ≈ 39.37 STA.
        /// </summary>
        public double GetKPValue(double value_km)
        {
            return 1000.0 * KPUnit.UnitScale * (value_km * 1.0);
        }

        public double GetAreaValue(double value_m2)
        {
            return (AreaUnit.UnitScale) * (value_m2 * 1.0);
        }

        public double GetVolumeValue(double value_m3)
        {
            return (VolumeUnit.UnitScale) * (value_m3 * 1.0);
        }

        /// <summary>
        /// With Grade, 90 deg × 200/180 gives 100 gon.
        /// </summary>
        public double GetDirectionValue(double value_deg)
        {
            return (DirectionUnit.UnitScale) * (value_deg * 1.0);
        }

        public double GetTravelTimeValue(double value_s)
        {
            return (TravelTimeUnit.UnitScale) * (value_s * 1.0);
        }

        /// <summary>
        /// Returns the label without the power sign, for example "yd" for CubicYard.
        /// </summary>
        public string GetVolumeUnitBaseName()
        {
            return VolumeUnit.UnitBaseName;
        }

        public string GetAreaUnitBaseName()
        {
            return AreaUnit.UnitBaseName;
        }

        /// <summary>
        /// Gives meters per unit of u, the reciprocal of its table scale, so InternationalFeet
        /// gives about 0.3048. Unlike GetXYUnitScale, this needs a UnitType that has a row;
        /// otherwise First throws InvalidOperationException.
        /// </summary>
        public static double GetXYScale2Meters(LengthUnits u)
        {
            return 1.0 / vLengthUnits.First(k => k.UnitType == u).UnitScale;
        }

        /// <summary>
        /// Finds the first row in table order that match accepts and returns its units-per-meter
        /// scale. Unknown, empty or null text returns 1.0, the Meter scale, so a caller cannot tell
        /// a failed lookup from meters.
        /// </summary>
        public static double GetXYUnitScale(string anykey)
        {
            foreach (var u in vLengthUnits)
            {
                if (u.match(anykey))
                    return u.UnitScale;
            }

            return 1.0;
        }

        /// <summary>
        /// Friendly names in table order. Each of them is accepted back by match, and so by
        /// GetXYUnitScale.
        /// </summary>
        public static List<string> GetXYUnits()
        {
            return vLengthUnits.Select(k => k.UnitType.FriendlyName()).ToList();
        }

        /// <summary>
        /// Each argument is resolved by First against its table, which throws
        /// InvalidOperationException if the enum value has no row; sanity reports whether such a
        /// gap exists. Fields are assigned in order, so a throw partway through leaves the earlier
        /// fields already updated.
        /// </summary>
        public void set(
            LengthUnits xyUnit,
            LengthUnits zUnit,
            LengthUnits kpUnit,
            AreaUnits areaUnit,
            VolumeUnits volumeUnit,
            DirectionUnits directionUnit,
            TravelTimeUnits travelTimeUnit,
            SpeedUnits speedUnit
        )
        {
            XYUnit = vLengthUnits.First(x => x.UnitType == xyUnit);
            ZUnit = vLengthUnits.First(x => x.UnitType == zUnit);
            KPUnit = vLengthUnits.First(x => x.UnitType == kpUnit);
            AreaUnit = vAreaUnits.First(x => x.UnitType == areaUnit);
            VolumeUnit = vVolumeUnits.First(x => x.UnitType == volumeUnit);
            DirectionUnit = vDirectionUnits.First(x => x.UnitType == directionUnit);
            TravelTimeUnit = vTravelTimeUnits.First(x => x.UnitType == travelTimeUnit);
            SpeedUnit = vSpeedUnits.First(x => x.UnitType == speedUnit);
        }

        // whole text construction starting from native unit for each type
        public string GetXYValueText(double value_m, int nDecimals = 2, bool includeUnit = true,
            bool enforceDecimalCount = true)
        {
            // With enforceDecimalCount, the pattern has exactly nDecimals zeros, so 328.0833 with
            // 2 decimals gives "328.08". Otherwise twenty '#' digits show up to twenty decimals
            // and drop trailing zeros. InvariantCulture keeps '.' as the decimal separator
            // whatever the thread culture.
            var res = string.Format(
                CultureInfo.InvariantCulture,
                @"{0:0." + (enforceDecimalCount ? new string('0', nDecimals) : new string('#', 20)) + "}",
                GetXYValue(value_m));

            return includeUnit ? res + " " + GetXYUnitShortName() : res;
        }

        public string GetZValueText(double value_m, int nDecimals = 2, bool includeUnit = true,
            bool enforceDecimalCount = true)
        {
            // Unlike the XY text, the optional form uses nDecimals '#' digits, so it shows at most
            // nDecimals decimals and drops trailing zeros. For example, 2.5 with 2 decimals gives
            // "2.5" rather than "2.50".
            var res = string.Format(
                CultureInfo.InvariantCulture,
                "{0:0." + (enforceDecimalCount ? new string('0', nDecimals) : new string('#', nDecimals)) + "}",
                GetZValue(value_m));

            return includeUnit ? $"{res} {GetZUnitShortName()}" : res;
        }

        /// <summary>
        /// Returns true only when every value of each of the six enums has a row in its table,
        /// which is the condition under which set and GetXYScale2Meters cannot throw for a defined
        /// enum value. It stops at the first missing value and checks neither duplicate rows nor
        /// scales.
        /// </summary>
        public static bool sanity()
        {
            foreach (LengthUnits u in Enum.GetValues((typeof(LengthUnits))))
            {
                if (vLengthUnits.FirstOrDefault(k => k.UnitType == u) == null)
                    return false;
            }

            foreach (AreaUnits u in Enum.GetValues((typeof(AreaUnits))))
            {
                if (vAreaUnits.FirstOrDefault(k => k.UnitType == u) == null)
                    return false;
            }

            foreach (VolumeUnits u in Enum.GetValues((typeof(VolumeUnits))))
            {
                if (vVolumeUnits.FirstOrDefault(k => k.UnitType == u) == null)
                    return false;
            }

            foreach (DirectionUnits u in Enum.GetValues((typeof(DirectionUnits))))
            {
                if (vDirectionUnits.FirstOrDefault(k => k.UnitType == u) == null)
                    return false;
            }

            foreach (TravelTimeUnits u in Enum.GetValues((typeof(TravelTimeUnits))))
            {
                if (vTravelTimeUnits.FirstOrDefault(k => k.UnitType == u) == null)
                    return false;
            }

            foreach (SpeedUnits u in Enum.GetValues((typeof(SpeedUnits))))
            {
                if (vSpeedUnits.FirstOrDefault(k => k.UnitType == u) == null)
                    return false;
            }

            return true;
        }
    }
}
