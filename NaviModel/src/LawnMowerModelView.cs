/*
 * Binds the fields of a LawnMowerLineSettings object to GUI controls and to a serializer, one call
 * site each, so editing and saving use the same fields. Distances use controls that follow the XY
 * unit scheme.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using System;
using static Alvetro.Common.MGeometry.Geometry;

namespace NaviModel
{
    public class LawnMowerModelView
    {
        public static void ExposeGui(Handler v, LawnMowerLineSettings lms)
        {
            v.SliderWithXYUnit("Distance between lines", ref lms.lineDistance, 1, 100, 1);
            v.Slider("Angle", ref lms.direction_deg, 0.0, 360.0, false, true);
            v.SliderWithXYUnit("Turn radius", ref lms.turnRadius, 1, 100, 1);
            v.Check("Split", ref lms.split);
            // The connection type is offered only when lines are not split.
            if (!lms.split)
                v.RadioEnum("Connection Type", ref lms.ConnectionType);

            v.Section("Exclusion Zones");
            v.SliderWithXYUnit("Offset for Exclusion Zones", ref lms.avoideZoneOffset, 0, 100, 1);
        }

        public static void Serialize(ESerializer ser, LawnMowerLineSettings lms)
        {
            // The string keys and defaults are what saved data is stored and read under; renaming
            // a key means earlier saved values for it are no longer matched.
            ser.SerializeDouble(ref lms.lineDistance, "LineDistance", 10);
            ser.SerializeDouble(ref lms.direction_deg, "Angle", 0);
            ser.SerializeDouble(ref lms.turnRadius, "TurnRadius", 5);
            ser.SerializeBool(ref lms.split, "Split");
            ser.SerializeEnum(ref lms.ConnectionType, "ConnectionType");

            ser.SerializeDouble(ref lms.avoideZoneOffset, "OffsetForExclusionZones", 0);
        }
    }
}
