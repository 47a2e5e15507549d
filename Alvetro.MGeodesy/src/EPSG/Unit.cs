using System;
using System.Collections.Generic;
using Alvetro.MGeodesy.Definitions;
using static Alvetro.Common.MGeometry.Geometry;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Describes a measurement unit and the factors used to convert its values to a target unit.
    /// </summary>
    public interface IUnit
    {
        /// <summary>
        /// Unit Code primary ID
        /// </summary>
        Int32 Code { get; set; }
        /// <summary>
        /// Read-only here; implementations may derive it from an attached data source.
        /// </summary>
        String Source { get; }


        /// <summary>
        /// Is this deprecated? 
        /// </summary>
        Boolean Deprecated { get; set; }

        Double Factor { get; }

        /// <summary>
        /// Numerator for general unit factor N/M, E.g. 30.48 for foot 
        /// </summary>
        Double FactorA { get; set; }

        /// <summary>
        /// Denominator for general unit factor N/M, E.g. 100000 for foot
        /// </summary>
        Double FactorB { get; set; }

        /// <summary>
        /// Numerator for internal mulitplication
        /// </summary>
        Double FactorC { get; set; }

        /// <summary>
        /// Denominator for internal mulitplication
        /// </summary>
        Double FactorD { get; set; }

        /// <summary>
        /// Format of the conversion number
        /// </summary>
        EPSG_Format Format { get; set; }

        String Name { get; set; }

        /// <summary>
        /// The target for of the conversion factor, the targeruint
        /// </summary>
        Int32 Target { get; set; }

        /// <summary>
        /// The measurement type for this quantity
        /// </summary>
        MeasurementType Type { get; set; }

    }

    /// <summary>
    /// Unit record. Descriptions and abbreviations come from the base class and are replaced only
    /// when non-null dictionaries are passed.
    /// </summary>
    public class Unit : AdditionalInformation, IUnit
    {
        /// <summary>
        /// The parameterless constructor starts as a length unit with FactorB and FactorC set to 1
        /// and FactorA and FactorD left at 0.
        /// </summary>
        public Unit()
        {
            Type = MeasurementType.length;
            FactorB = 1.0;
            FactorC = 1.0;
        }

        /// <summary>
        /// Takes the four factor parts in the order A, B, C, D. The target code defaults to 0 and
        /// the format defaults to binary.
        /// </summary>
        public Unit(Int32 code, ISource dataSource, String name, MeasurementType type,
            Double a, Double b, Double c, Double d,
            Int32 target = 0, EPSG_Format format = default(EPSG_Format),
            Boolean deprecated = false,
             Dictionary<GeodeticDescription, string> descriptions = null,
             Dictionary<NamingSystem, string> abbreviations = null)
        {
            Code = code;
            Name = name;
            Type = type;
            FactorA = a;
            FactorB = b;
            FactorC = c;
            FactorD = d;
            Format = format;
            Target = target;
            Deprecated = deprecated;
            _dataSource = dataSource; 
            // Passing null keeps the base class's existing collections.
            if (descriptions != null)
                Descriptions = descriptions;
            if (abbreviations != null)
                Abbreviations = abbreviations;

        }
        public MeasurementType Type { get; set; }

        public Int32 Code { get; set; }

        private ISource _dataSource;
        public String Source { get { return _dataSource == null ? null : _dataSource.Description; } }

        public EPSG_Format Format { get; set; }

        public String Name { get; set; }

        public Int32 Target { get; set; }

        public Double FactorA { get; set; }

        public Double FactorB { get; set; }

        public Double FactorC { get; set; }

        public Double FactorD { get; set; }

        public Double Factor
        {
            get { return (FactorA + FactorB) / (FactorC + FactorD); }
        }

        public Boolean Deprecated { get; set; }

    }
}
