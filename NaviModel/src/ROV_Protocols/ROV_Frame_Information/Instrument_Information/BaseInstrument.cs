/*
 * Base type for an instrument with a single numeric Value, whose limits and rest value come from
 * the subclass. The Value setter clamps to those limits. Name, Id, the zero-based index and the
 * mounting geometry are serialized through ESerializer.
 */
using Alvetro.Common.ESerializer;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    public abstract class BaseInstrument : ESerializable
    {
        #region Variables and Attributes

        public String Name;
        public int ZeroBasedIndex;
        public int Id;
        private double value;
        public abstract double GetZeroValue();
        public abstract double GetMinValue();
        public abstract double GetMaxValue();

        public abstract String GetTypeName();

        public InstrumentGeometry Geometry { get; }
        public double Value
        {
            get => value;
            // Every write is clamped to [GetMinValue, GetMaxValue]. For example, 2500 on a BlueROV
            // light becomes 2200.
            protected set => this.value = Utility.Clamp(value, GetMinValue(), GetMaxValue());
        }

        #endregion

        public BaseInstrument(String name, int id, InstrumentPosition position = null, InstrumentAttitude attitude = null)
        {
            this.Name = name;
            this.Id = id;
            this.Geometry = new InstrumentGeometry(position, attitude);
            // The zero-based index is derived as id minus 1, so id 1 gives index 0. The
            // parameterless constructor leaves both at 0.
            this.ZeroBasedIndex = id - 1;

            // This runs the subclass's GetZeroValue, GetMinValue and GetMaxValue before the
            // subclass constructor body, so those overrides must not depend on subclass fields.
            this.Value = GetZeroValue();
        }

        public BaseInstrument()
        {
            this.Name = "Instrument";
            this.Geometry = new InstrumentGeometry();
            this.Value = GetZeroValue();
        }

        public void ZeroOut()
        {
            this.Value = GetZeroValue();
        }

        public virtual void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref this.Name, "InstrumentName", "NoName");
            ser.SerializeInt(ref this.Id, "InstrumentId", -1);
            // The index is read independently of Id and is not recomputed from it. When the key is
            // absent, it loads as -1.
            ser.SerializeInt(ref this.ZeroBasedIndex, "ZeroBasedInstrumentId", -1);
            this.Geometry.Serialize(ser);
        }

        public virtual void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }


        public override String ToString()
        {
            // Produces the name and id joined by an underscore, for example "Light_3".
            return String.Format("{0}_{1}", this.Name, this.Id);
        }
    }
}
