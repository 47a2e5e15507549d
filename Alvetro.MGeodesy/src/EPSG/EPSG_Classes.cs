/*
 * Defines the abstract contract for EPSG transformation calculations and the parameter record that
 * feeds them. TransformationCalculation pairs a method code with forward and reverse mappings for
 * 2D and 3D vectors, each in a _deg variant and a plain variant. TransformationParameter holds a
 * parameter code, an optional unit and either a number or, for the four difference-file codes, a
 * text value.
 */
using System;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.Geometry;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Each overload reports its outcome through the status reference argument.
    /// </summary>
    public abstract class TransformationCalculation : ITransformationCalculation
    {
        public MethodCode Method { get; set; }

        public abstract EVector2D ForwardTransformation_deg(EVector2D lonlat, ref int status);


        public abstract EVector2D ReverseTransformation_deg(EVector2D lonlat, ref int status);

        public abstract EVector3D ForwardTransformation_deg(EVector3D lonlat, ref int status);


        public abstract EVector3D ReverseTransformation_deg(EVector3D lonlat, ref int status);

        public abstract EVector2D ForwardTransformation(EVector2D lonlat, ref int status);


        public abstract EVector2D ReverseTransformation(EVector2D lonlat, ref int status);

        public abstract EVector3D ForwardTransformation(EVector3D lonlat, ref int status);


        public abstract EVector3D ReverseTransformation(EVector3D lonlat, ref int status);
    }

    /// <summary>
    /// File-name parameters keep their value in SValue. All other codes keep a number in Value.
    /// </summary>
    public class TransformationParameter : IParameter
    {
        public ParameterCode Code { get; set; }

        private Unit _unit; 
        public Unit Unit
        {
            get => _unit;
            set => _unit = value;
        }
        public double Value { get; set; }
        public string SValue { get; set; }  
        public bool OperationSignReversible { get; set; }

        /// <summary>
        /// These shortcuts leave Unit null.
        /// </summary>
        public TransformationParameter(ParameterCode code, string svalue) : this(code, null, svalue)
        { }

        public TransformationParameter(ParameterCode code, double value) : this(code, null, value)
        { }

        /// <summary>
        /// The value is taken as object so one body serves the string and double shortcuts, which
        /// both pass a null unit.
        /// </summary>
        public TransformationParameter(ParameterCode code, Unit unit, object value, bool reversible = false)
        {
            Code = code;
            // For these codes the value is stored as text through ToString, and Value stays 0.
            if (code == ParameterCode.latitude_longitude_difference_file || code == ParameterCode.ellipsoidal_height_difference_file
                || code == ParameterCode.latitude_difference_file || code == ParameterCode.longitude_difference_file)
                SValue = value.ToString();
            else
            {
                var val = value as IConvertible;
                // Any IConvertible is converted with a null provider, so the current culture
                // applies: int 3 gives 3.0, and the string "2.5" is parsed by current-culture
                // rules. A null or non-convertible value gives 0.
                if (val != null)
                    Value = val.ToDouble(null);
                else
                    Value = 0;
            }

            OperationSignReversible = reversible;
            _unit = unit;
        }
    }
}
