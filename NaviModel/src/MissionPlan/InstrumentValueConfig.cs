using Alvetro.Common.ESerializer;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument;
using System;
using System.Collections.Generic;

namespace NaviModel.MissionPlan
{
    /// <summary>
    /// Makes the datamodel's InstrumentValueConfig, a different class with the same simple name,
    /// serializable by wrapping one instance of it. Serialize gives the serializer a getter and a
    /// setter for each string field under a fixed key. CreateSerializable passes object creation on
    /// to the global data model.
    /// </summary>
    public class InstrumentValueConfig : ESerializable, IObjectFactory
    {
        /// <summary>
        /// Created with the wrapper, so Model returns an instance unless a caller assigns null
        /// through the setter.
        /// </summary>
        private NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument.InstrumentValueConfig _instrumentValueConfig = new NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument.InstrumentValueConfig();

        /// <summary>
        /// Assigning a new model makes Serialize and the getters read and write that instance from
        /// then on.
        /// </summary>
        public NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument.InstrumentValueConfig Model
        {
            get { return _instrumentValueConfig; }
            set { _instrumentValueConfig = value; }
        }

        public InstrumentValueConfig(string n, string defaultValue, string t, string min, string max, string unit,string displayName)
        {
            _instrumentValueConfig.Name = n;
            // The same defaultValue fills both Value and DefaultValue (set again below), so a new
            // config starts at its default.
            _instrumentValueConfig.Value = defaultValue;
            _instrumentValueConfig.Type = t;
            _instrumentValueConfig.Min = min;
            _instrumentValueConfig.Max = max;
            _instrumentValueConfig.Unit = unit;
            _instrumentValueConfig.DefaultValue = defaultValue;
            _instrumentValueConfig.DisplayName = displayName;
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(() => { return _instrumentValueConfig.Name; }, (n) => { _instrumentValueConfig.Name = n; }, "Name");
            ser.SerializeString(() => { return _instrumentValueConfig.Type; }, (n) => { _instrumentValueConfig.Type = n; }, "Type");
            // The stored key is "Val", not the property name. Keys must stay unchanged so data
            // written earlier still matches.
            ser.SerializeString(() => { return _instrumentValueConfig.Value; }, (n) => { _instrumentValueConfig.Value = n; }, "Val");
            ser.SerializeString(() => { return _instrumentValueConfig.Min; }, (n) => { _instrumentValueConfig.Min = n; }, "Min");
            ser.SerializeString(() => { return _instrumentValueConfig.Max; }, (n) => { _instrumentValueConfig.Max = n; }, "Max");
            ser.SerializeString(() => { return _instrumentValueConfig.DefaultValue; }, (n) => { _instrumentValueConfig.DefaultValue = n; }, "DefaultValue");
            ser.SerializeString(() => { return _instrumentValueConfig.DisplayName; }, (n) => { _instrumentValueConfig.DisplayName = n; }, "DisplayName");
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            // Type name the serializer records for this object. It is a constant string equal to
            // the class name.
            return "InstrumentValueConfig";
        }

        public ESerializable CreateSerializable(string sTypeName, string guid = null)
        {
            // Hands the type name to the data model's factory and returns whatever it creates.
            return GlobalSingleton.DataModel.CreateSerializable(sTypeName, null);
        }
    }
}
