/*
 * Holds one position sample: a metre position, headings, line offsets, waypoint range and bearing,
 * the unit scales and a timestamp. It also carries a flag that says whether the sample counts
 * toward the fix. Each sample can be deep-copied, and written to or read from an ESerializer field
 * by field.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel.NaviPac.PositionFix.Model
{
    public class PositionalFixData : ESerializable
    {
        public double DCC { get; set; }
        public double EOL { get; set; }
        
        public double GridHeading { get; set; }
        
        public double KP { get; set; }

        public NaviPacUnits npu { get; set; } = new NaviPacUnits();
        
        public EVector3D position_m { get; set; } = new EVector3D();
        
        public double SOL { get; set; }
        
        /// <summary>
        /// Initialised to local time at construction, unlike the container's UTC start time.
        /// </summary>
        public DateTime TimeStamp { get; set; } = DateTime.Now;
        
        public double TrueHeading { get; set; }
        
        /// <summary>
        /// New samples start as used; clearing the flag excludes the sample from the used counts
        /// without removing it.
        /// </summary>
        public bool IsUsed { get; set; } = true;


        public double waypointBearing { get; set; }
        
        public double waypointRange { get; set; }

        public PositionalFixData() { }

        public PositionalFixData(PositionalFixData data)
        {
            // Fresh NaviPacUnits and EVector3D instances are built so the copy shares no mutable
            // objects with the source.
            npu = new NaviPacUnits() {m_per_u_xy= data.npu.m_per_u_xy,m_per_u_z = data.npu.m_per_u_z};
            position_m = new EVector3D(data.position_m);
            DCC = data.DCC;
            EOL = data.EOL;
            GridHeading = data.GridHeading;
            KP = data.KP;
            SOL = data.SOL;
            TrueHeading = data.TrueHeading;
            waypointBearing = data.waypointBearing;
            waypointRange = data.waypointRange;
            TimeStamp = data.TimeStamp;
            IsUsed = data.IsUsed;
        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string s_GetTypeName()
        {
            return "PositionFixData";
        }
        #region ESerializable
        public void Serialize(ESerializer ser)
        {
            // Each call passes the property's current value as the default, so the value held
            // before loading is the fallback for a missing entry.
            ser.SerializeDouble(() => DCC, n => DCC = n, nameof(DCC), DCC);
            ser.SerializeDouble(() => EOL, n => EOL = n, nameof(EOL), EOL);
            ser.SerializeDouble(() => GridHeading, n => GridHeading = n, nameof(GridHeading), GridHeading);
            ser.SerializeDouble(() => KP, n => KP = n, nameof(KP), KP);
            ser.SerializeDouble(() => SOL, n => SOL = n, nameof(SOL), SOL);
            ser.SerializeDouble(() => TrueHeading, n => TrueHeading = n, nameof(TrueHeading), TrueHeading);
            ser.SerializeDouble(() => waypointBearing, n => waypointBearing = n, nameof(waypointBearing), waypointBearing);
            ser.SerializeDouble(() => waypointRange, n => waypointRange = n, nameof(waypointRange), waypointRange);

            // The unit scales are serialized by ref directly into the npu object's members, with 1
            // as the default scale; this needs npu to be non-null.
            ser.SerializeDouble(ref npu.m_per_u_z, "m_per_u_z", 1d);
            ser.SerializeDouble(ref npu.m_per_u_xy, "m_per_u_xy", 1d);

            ser.SerializeVector("position_m", () => position_m, (v) => position_m = v, position_m);

            ser.SerializeBool(() => IsUsed, (b) => IsUsed = b, nameof(IsUsed), IsUsed);

            ser.SerializeDateTime(() => TimeStamp, (dt) => TimeStamp = dt, nameof(TimeStamp), TimeStamp);
        }
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
#endregion
    }
}
