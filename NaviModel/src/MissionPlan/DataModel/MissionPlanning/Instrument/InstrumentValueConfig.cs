/*
 * Holds one configurable instrument value as strings, with optional range, unit and display name.
 */
namespace NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument
{
    public class InstrumentValueConfig
    {
        public InstrumentValueConfig()
        {

        }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }

        public string Min { get; set; }

        public string Max { get; set; }

        public string Unit { get; set; }

        public string DefaultValue { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// True only when Min and Max are both set and differ as strings, so "0" and "0.0" count as
        /// different.
        /// </summary>
        public bool HasConditions => !string.IsNullOrEmpty(Min) && !string.IsNullOrEmpty(Max) && Min != Max;
    }
}
