/*
 * Describes an ROV instrument with its name, type, id, power-channel flag and list of value
 * settings. Clone copies the scalar properties and gives the copy its own attribute list, so edits
 * to a clone's settings do not reach the original.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument;

namespace NaviModel.MissionPlan.DataModel.MissionPlanning.Instrument
{
    public class RovInstrument
    {
        public bool Enabled { get; set; }

        public string m_sName { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public bool HasPowerChannel { get; set; } = true;

        public List<Datamodel.MissionPlanning.Instrument.InstrumentValueConfig> Attributes { get; set; } = new List<Datamodel.MissionPlanning.Instrument.InstrumentValueConfig>();

        public RovInstrument()
        {

        }

        /// <summary>
        /// The argument order differs from the property layout: mSName first, name third, enabled
        /// and hasPowerChannel last.
        /// </summary>
        public RovInstrument(string mSName, string type, string name, string id, List<Datamodel.MissionPlanning.Instrument.InstrumentValueConfig> attributes, bool enabled, bool hasPowerChannel)
        {
            m_sName = mSName;
            Type = type;
            Name = name;
            Id = id;
            Attributes = attributes;
            Enabled = enabled;
            HasPowerChannel = hasPowerChannel;
        }

        public RovInstrument Clone()
        {
            // MemberwiseClone copies the strings and flags but would share the Attributes list,
            // hence the replacement below.
            var clone = (RovInstrument)MemberwiseClone();
            clone.Attributes = CloneAttributes();
            return clone;
        }

        public List<Datamodel.MissionPlanning.Instrument.InstrumentValueConfig> CloneAttributes()
        {
            // A JSON round trip makes new setting objects; only properties Newtonsoft can write
            // back survive, and a null Attributes list comes back as null.
            return JsonConvert.DeserializeObject<List<Datamodel.MissionPlanning.Instrument.InstrumentValueConfig>>(JsonConvert.SerializeObject(Attributes));
        }
    }
}
