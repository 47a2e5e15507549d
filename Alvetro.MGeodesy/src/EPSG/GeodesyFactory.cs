using static Alvetro.Common.MGeometry.Geometry;
using Alvetro.MGeodesy.Definitions;
using Alvetro.MGeodesy.EPSG.P1;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Class providing factory methods for individual types in this library.
    /// </summary>
    public class GeodesyFactory
    {
        #region Create individual objects
        /// <summary>
        /// Create source object using refecence information
        /// </summary>
        /// <returns>source object if successfull</returns>
        public static Source CreateSource(string inData)
        {
            // Thin factory wrappers: each passes its arguments unchanged to the matching
            // constructor, so the validation rules are those of the constructors.
            return new Source(inData);
        }
        /// <summary>
        /// Create unit object with requested parameters
        /// </summary>
        /// <param name="code">EPSG code within UOM dataset</param>
        /// <param name="dataSource">Name of the dataset where this unit is stored</param>
        /// <param name="name">Name of this unit in plain English</param>
        /// <param name="type">Type of conversion contained in this unit. For angular measurements, relation to SI unit must be stated</param>
        /// <param name="a">Conversion parameters depending on the conversion given in type parameter. For angular measurements it is the factor</param>
        /// <param name="b">Conversion parameter depending on the conversion given in type parameter. For angular measurements the a/b ratio represents factor</param>
        /// <param name="c">Conversion parameter depending on the conversion given in type parameter. For angular measurements second unit is used. If it is 0, a/b ration is a factor</param>
        /// <param name="d">Conversion parameter depending on the conversion given in type parameter. For angular measurements subdivision is used (normaly 1e-6 for full degree)</param>
        /// <param name="target">Target unit where it is relevant. For angular measurements, it is supposed to be the target SI unit</param>
        /// <param name="format">Required format for string representation (either hexadecimal degree or decimal value)</param>
        /// <param name="deprecated">Shows whether conversion should be used only for backward compatibility and shouldn't be used for new stuff.</param>
        /// <param name="descriptions">Additional descriptions related to this unit</param>
        /// <param name="abbreviations">Additional abbreviations for this unit either standard abbreviaiotn(s) or commonly used abbr.</param>
        public static Unit CreateUnit(int code, Source dataSource, string name, MeasurementType type,
            double a, double b, double c, double d, int target = 0, EPSG_Format format = default(EPSG_Format), 
            bool deprecated = false, Dictionary<GeodeticDescription, string> descriptions = null, Dictionary<NamingSystem, string> abbreviations = null)
        {
            // For angular units, the a/b ratio is the factor when c is 0. For example, a = pi and
            // b = 180 gives radians per degree.
            return new Unit(code, dataSource, name, type, a, b, c, d, target, format, deprecated, descriptions, abbreviations);
        }
        /// <summary>
        /// Create coordinate system object
        /// </summary>
        /// <param name="code">EPSG code of this coordinate system</param>
        /// <param name="source">Dataset where this system is defined</param>
        /// <param name="name">Name of this coordinate system</param>
        /// <param name="type">Type of coordinate system</param>
        /// <param name="dimensions">Number of dimensions if this coordinate system. For individual axis, use create axis method instead</param>
        /// <param name="unit">Unit of measurement this system uses in its definitions</param>
        public static CoordinateSystem CreateCoordinateSystem(int code, Source source, string name, GeodeticObject type, int dimensions, Unit unit) {
            // The returned system has an empty axis array of the requested length.
            return new CoordinateSystem(code, source, name, type, dimensions, unit);
        }
        /// <summary>
        /// Create instance of individual coordinate axis
        /// </summary>
        /// <param name="code">EPSG code of the axis</param>
        /// <param name="name">Name of the axis</param>
        /// <param name="orientation">Orientation of the axis and its name</param>
        /// <param name="abbreviation">Abbreviation of the axis</param>
        /// <param name="unit">Unit used for measurements in the axis</param>
        /// <param name="defaultOrder">Which dimension on the list should be considered as this one.</param>
        public static CoordinateSystemAxis CreateCoordinateSystemAxis(int code, string name, string orientation, string abbreviation, Unit unit, int defaultOrder) {
            // defaultOrder is one-based. It is used only when the name is not in the axis table.
            return new CoordinateSystemAxis(code, name, orientation, abbreviation, unit, defaultOrder);
        }
        /// <summary>
        /// Create coordinate reference system object
        /// </summary>
        /// <param name="code">EPSG code of this CRS</param>
        /// <param name="source">Source of the dataset where this CRS is defined</param>
        /// <param name="name">Name of this coordinate reference system</param>
        /// <param name="type">Type of this system (CRS type)</param>
        /// <param name="deprecated">Shows whether conversion should be used only for backward compatibility and shouldn't be used for new stuff.</param>
        /// <param name="descriptions">Additional descriptions related to this CRS</param>
        public static CoordinateReferenceSystem CreateCoordinateReferenceSystem(int code, Source source, string name, GeodeticObject type, bool deprecated = false, Dictionary<GeodeticDescription, string> descriptions = null)
        {
            // With a null descriptions argument, the base defaults are left in place.
            return new CoordinateReferenceSystem(code, source, name, type, deprecated, descriptions);
        }
        /// <summary>
        /// Create conversion object.
        /// </summary>
        /// <param name="code">EPSG conversion code</param>
        /// <param name="source">Where this conversion information can be found</param>
        /// <param name="name">Name of this conversion</param>
        public static Conversion CreateConversion(int code, Source source, string name)
        {
            // Creates a conversion with no method or parameters. Those must be supplied before a
            // calculator can use it.
            return new Conversion(code, source, name);
        }
        /// <summary>
        /// Create conversion object.
        /// </summary>
        /// <param name="code">EPSG conversion code</param>
        /// <param name="source">Where this conversion information can be found</param>
        /// <param name="method">EPSG method associated with this conversion</param>
        /// <param name="name">Name of this conversion</param>
        /// <param name="parameters">Conversion specific parameters</param>
        /// <param name="deprecated">Shows whether conversion should be used only for backward compatibility and shouldn't be used for new stuff.</param>
        public static Conversion CreateConversion(int code, Source source, MethodCode method, string name, List<ConversionParameter> parameters, bool deprecated = false)
        {
           return new Conversion(code, source, method, name, parameters, deprecated);
        }
        /// <summary>
        /// Create datum object
        /// </summary>
        /// <param name="code">EPSG datum code</param>
        /// <param name="inDataSource">Where this datum can be found</param>
        /// <param name="type">Geodetic type for this datum</param>
        /// <param name="name">Name of this datum</param>
        /// <param name="realisationEpoch">Epoch associated with this datum</param>
        public static Datum CreateDatum(int code, Source inDataSource, GeodeticObject type, string name, DateTime realisationEpoch)
        {
            return new Datum( code,  inDataSource,  type,  name,  realisationEpoch);
        }
        /// <summary>
        /// Create ellipsoid specified in extended format (all parameters may be described)
        /// </summary>
        /// <param name="code">EPSG code of this ellipsoid</param>
        /// <param name="inDataSource">Where this object can be found as defined by Source helper class</param>
        /// <param name="type">Geodetic object type for this ellipsoid. Shouldnt be sphere since it should be described in optional re-parameters </param>
        /// <param name="name">Name of this ellipsoid</param>
        /// <param name="semiMajor">Semimajor axis as defined in EPSG dataset</param>
        /// <param name="secondParameter">Semiminor or inverse flattening axis as defined in EPSG dataset depending on argument definition</param>
        /// <param name="unit">Unit of measurement used for describing individual axes. If there is only inverse flattening axis as second parameter, it will be ignored.</param>
        /// <param name="definition">Definition parameter 0=undefined, 1=semimajor-axis & inverse flattening, 2=semimajor-axis & semiminor-axis, 3=semimajor-axis & flattening </param>
        public static Ellipsoid CreateEllipsoid(int code, Source inDataSource, GeodeticObject type, string name,  double semiMajor, double secondParameter,  Unit unit, byte definition = 0)
        {
            // Definition decides how secondParameter is read. A mismatch gives wrong derived axes
            // without any error.
            return new Ellipsoid(code, inDataSource, type, name, semiMajor, secondParameter, unit, definition);
        }
        /// <summary>
        /// Create prime meridian object
        /// </summary>
        /// <param name="code">EPSG code of this ellipsoid</param>
        /// <param name="inDataSource">Dataset where this ell is defined</param>
        /// <param name="name">Name of this ellipsoid</param>
        /// <param name="unit">Unit of measurement used for greenwich longitude parameter. If not set, its supposed to be degrees</param>
        /// <param name="greenwichLongitude">Longitudinal origin </param>
        /// <returns>Prime meridian class instance</returns>
        public static PrimeMeridian CreatePrimeMeridian(int code, Source inDataSource, string name, Unit unit = null, double greenwichLongitude = 0)
        {
            // greenwichLongitude is in the given unit, and in degrees when unit is null.
            return new PrimeMeridian(code, inDataSource, name, unit, greenwichLongitude);
        }
        /// <summary>
        /// Create a transformation instance 
        /// </summary>
        /// <param name="code">EPSG code of this ellipsoid</param>
        /// <param name="source">Dataset where this ell is defined</param>
        /// <param name="name">Name of this ellipsoid</param>
        /// <param name="method">EPSG method to be used in this transformation</param>
        /// <param name="deprecated">Shows whether conversion should be used only for backward compatibility and shouldn't be used for new stuff</param>
        /// <param name="descriptions">Additional description entries if any. May contain description of remarks, area of use, area of use... description of this transformation</param>
        public static Transformation CreateTransformation(int code, Source source, string name, MethodCode method, bool deprecated = false, Dictionary<GeodeticDescription, string> descriptions = null)
        {
            return new Transformation(code, source, name, method, deprecated, descriptions);
        }
        /// <summary>
        /// Create unit conversion instance for later use (mostly inside loaders)
        /// </summary>
        /// <returns>UnitConversion instance if succesfull, null otherwsie</returns>
        public static UnitConversion CreateUnitConversion()
        {
            return new UnitConversion();
        }
        /// <summary>
        /// Create example point conversion instance
        /// </summary>
        /// <returns>ExamplePointConversion instance if succesfull, null otherwsie</returns>
        public static ExamplePointConversion CreateExamplePointConversion()
        {
            return new ExamplePointConversion();
        }
        /// <summary>
        /// Create named example point conversion with defined number or attributes having defined values
        /// </summary>
        public static ExamplePointConversion CreateExamplePointConversion(int number, string name)
        {
            return new ExamplePointConversion(number, name);
        }
        public static FileContents_Attributes CreateFileAttribute(int number, string name)
        {
            // The attribute starts with a null value.
            return new FileContents_Attributes(number, name, null);
        }
        #endregion
        #region Creation of calculation classes for individual objects
        /// <summary>
        /// Create a conversion calculator assocoated with specyfiel CRS
        /// </summary>
        /// <param name="crs">Request conversion between related geographic 2D or 3D and projected 2D or 3D coordinates</param>
        /// <param name="codeBase">Initial source of calculations (i.e. GeodeticLib or something else)</param>
        /// <param name="requestedEngine">Calculation engine to be used within specific library</param>
        /// <returns>conversion calculator if successful, null otherwise</returns>
        public static ConversionCalculation CreateConversionCalculator(CoordinateReferenceSystem crs, ComputationEngine codeBase = ComputationEngine.MGeodesy, ComputationEngine requestedEngine = ComputationEngine.Default)
        {
            // Throws if crs is null. A CRS lacking an ellipsoid or conversion passes nulls on to
            // the bridge.
            return CreateConversionCalculator(crs.Ellipsoid, crs.Conversion,  codeBase, requestedEngine);
        }
        /// <summary>
        /// Create a conversion calculator from individually specified geodetic elemnts
        /// </summary>
        /// <param name="ellipsoid">Lat, Lon reference object defining orientation of all by geodetic longitude/latitude normal grids</param>
        /// <param name="conversion">object defining actual conversion of lon/lat to projected grid</param>
        /// <param name="codeBase">Initial source of calculations (i.e. GeodeticLib or something else)</param>
        /// <param name="requestedEngine">Calculation engine to be used within specific library</param>
        /// <returns>conversion calculator if successful, null otherwise</returns>
        public static ConversionCalculation CreateConversionCalculator(Ellipsoid ellipsoid, Conversion conversion, ComputationEngine codeBase = ComputationEngine.MGeodesy, ComputationEngine requestedEngine = ComputationEngine.Default) {
            // Only the MGeodesy code base is supported. Any other code base returns null, so
            // callers must check the result.
            if (codeBase == ComputationEngine.MGeodesy) 
                return new ConversionBridge(ellipsoid, conversion, ComputationEngine.Default);
            return null;
        }
        /// <summary>
        /// Create a transformation calculator based on provided transformation description
        /// </summary>
        /// <param name="transformation">Requested transformation</param>
        /// <param name="codeBase">Requested code base</param>
        /// <param name="requestedEngine">Requested computation engine</param>
        public static TransformationCalculation CreateTransformationCalculator(Transformation transformation, ComputationEngine codeBase = ComputationEngine.MGeodesy, ComputationEngine requestedEngine = ComputationEngine.Default)
        {
            // Same rule as for conversions: only the MGeodesy code base yields a calculator, and
            // null is returned otherwise.
            if (codeBase == ComputationEngine.MGeodesy)
                return new TransformationBridge(transformation, requestedEngine);
            return null;
        }

        #endregion
    }
}
