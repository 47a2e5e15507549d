/*
 * Converts angles between radians and the direction unit set in the global unit scheme (degree,
 * gon or radian). The unit is read again on every call, so a change to the scheme takes effect at
 * once. The height variants also return NaN for angles beyond a quarter turn, as every method does
 * for an unknown unit.
 */
using System;
using Alvetro.Utils;

namespace NaviModel.MOVE3.Helper
{
    public class DirectionConverter
    {
        /// <summary>
        /// Paired factors for each unit; for example, 90 degrees times Deg_to_rad gives π/2, and
        /// 100 gon times gon_to_rad gives π/2.
        /// </summary>
        const double Deg_to_rad = Math.PI / 180.0;
        const double Rad_to_deg = 180.0 / Math.PI;
        const double gon_to_rad = Math.PI / 200.0;
        const double rad_to_gon = 200.0 / Math.PI;
        /// <summary>
        /// Quarter turn, the limit that both height methods check.
        /// </summary>
        const double Pid2       = Math.PI / 2.0;

        public DirectionConverter()
        {
        }

        /// <summary>
        /// Scales by the global direction unit; an unknown unit gives NaN rather than an exception.
        /// </summary>
        public static double UnitToRad(double val)
        {
            switch (GlobalUnitScheme.GetDirectionUnit())
            {
                case UnitScheme.DirectionUnits.Degree:
                    return val*Deg_to_rad;
                case UnitScheme.DirectionUnits.Grade:
                    return val*gon_to_rad;
                case UnitScheme.DirectionUnits.Radians:
                    return val;
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Inverse of UnitToRad for the same unit, e.g. π gives 180 in degrees and 200 in gon.
        /// </summary>
        public static double RadToUnit(double val)
        {
            switch (GlobalUnitScheme.GetDirectionUnit())
            {
                case UnitScheme.DirectionUnits.Degree:
                    return val*Rad_to_deg;
                case UnitScheme.DirectionUnits.Grade:
                    return val*rad_to_gon;
                case UnitScheme.DirectionUnits.Radians:
                    return val;
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// The bound is ±π/2 given in the direction unit (±90 degrees, ±100 gon), the same angle
        /// limit that RadToUnitHeight checks.
        /// </summary>
        public static double UnitToRadHeight(double val)
        {
            // The limit goes through RadToUnit so it is compared in the caller's unit; in gon, 100
            // passes and 100.5 returns NaN before any scaling.
            if (val > RadToUnit(Pid2) || val < -RadToUnit(Pid2)) return double.NaN;

            switch (GlobalUnitScheme.GetDirectionUnit())
            {
                case UnitScheme.DirectionUnits.Degree:
                    return val * Deg_to_rad;
                case UnitScheme.DirectionUnits.Grade:
                    return val * gon_to_rad;
                case UnitScheme.DirectionUnits.Radians:
                    return val;
                default:
                    return double.NaN;
            }
        }
        public static double RadToUnitHeight(double val)
        {
            // Range check in radians: ±π/2 is an angle of at most 90 degrees.
            if (val > Pid2 || val < -Pid2) return double.NaN;

            // Scaling is the same as in RadToUnit, applied once the value has passed the range
            // check.
            switch (GlobalUnitScheme.GetDirectionUnit())
            {
                case UnitScheme.DirectionUnits.Degree:
                    return val * Rad_to_deg;
                case UnitScheme.DirectionUnits.Grade:
                    return val * rad_to_gon;
                case UnitScheme.DirectionUnits.Radians:
                    return val;
                default:
                    return double.NaN;
            }
        }
    }
}
