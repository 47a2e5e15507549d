using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Pairs an EPSG parameter code with a numeric value. The unit says how to read that value.
    /// </summary>
    public class ConversionParameter : IParameter
    {
        /// <summary>
        ///  Create a conversion parameter based on parameter code and its value without the unit
        /// </summary>
        /// <param name="code">EPSG Identification of the parameter type</param>
        /// <param name="value">Numeric value of the parameter</param>
        public ConversionParameter(ParameterCode code, double value) : this(code, null, value) { }
        /// <summary>
        ///  Create a conversion parameter based on parameter code and its value with a given unit
        /// </summary>
        /// <param name="code">EPSG identification of the parameter type</param>
        /// <param name="unit">Unit to be used with this parameter</param>
        /// <param name="value">Numeric value of the parameter</param>
        public ConversionParameter(ParameterCode code, Unit unit, double value)
        {
            Code = code;
            Value = value;
            // Null is allowed here, and no conversion of the value happens at construction.
            _unit = unit;
        }
        private Unit _unit;

        /// <summary>
        /// Parameter code as per EPSG definition
        /// </summary>
        public ParameterCode Code { get; set; }
        /// <summary>
        /// Unit object accociated with parameter value
        /// </summary>
        public Unit Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }
        /// <summary>
        /// Value of the parameter
        /// </summary>
        public double Value { get; set; }
    }
}
