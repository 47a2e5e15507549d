/*
 * Defines the base for a single coordinate operation's maths: forward and backward projection of
 * 3D points, with 2D overloads that go through the 3D ones. getMethod is the factory that maps an
 * operation method code to a concrete method, optionally wrapped so that forward and backward
 * swap. opParam holds one named operation parameter with its unit and converts it to SI on
 * request. Static tables give display names, WKT names and support status for the known method
 * codes.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.MGeodesy.Definitions
{
    public abstract class CoordinateOperationMethod
    {
        /// <summary>
        /// An identity method: both directions return the input unchanged.
        /// </summary>
        public class NullCoordinateOperationMethod : CoordinateOperationMethod
        {
            public override EVector3D projectForward(EVector3D lonLat_deg)
            {
                return lonLat_deg;
            }

            public override EVector3D projectBackward(EVector3D v)
            {
                return v;
            }
        }

        public abstract EVector3D projectForward(EVector3D lonLat_deg);

        public abstract EVector3D projectBackward(EVector3D v);

        public class opParam
        {
            /// <summary>
            /// Shared display names for parameter codes. Codes missing from this table are shown as
            /// their digits.
            /// </summary>
            public static Dictionary<int, String> codeNames = new Dictionary<int, string>();
            private double val;
            public int UnitOfMeasure;
            public int code;
            /// <summary>
            /// Text form of val, kept in step by the value and svalue setters.
            /// </summary>
            string sVal = "";
            public string UnitOfMeasureString
            {
                get
                {
                    CoordinateSystem.UnitOfMeasurement u;
                    if (CoordinateSystem.UnitOfMeasurement.units.TryGetValue(UnitOfMeasure, out u))
                        return u.name;
                    return "unknown";
                }
            }

            /// <summary>
            /// Gives the target unit's name when the unit converts to another unit, an empty string
            /// when it is its own target, and "unknown" when the unit is not registered.
            /// </summary>
            public string TargetUnitOfMeasureString
            {
                get
                {
                    CoordinateSystem.UnitOfMeasurement u;
                    if (CoordinateSystem.UnitOfMeasurement.units.TryGetValue(UnitOfMeasure, out u))
                    {
                        if (u.id != u.target_uom)
                            return u.targetUnit.name;
                        return "";
                    }
                    return "unknown";
                }
            }

            public opParam(int code, double value)
            {
                this.value = value;
                this.code = code;
            }
            public opParam()
            {
            }

            /// <summary>
            /// Unit 9001 returns the raw value. Unit 9110 is read as sexagesimal, turned into
            /// degrees and then into radians. Other registered units go through their own
            /// convertToSI. An unregistered unit falls back to the raw value.
            /// </summary>
            public double valueSI
            {
                get
                {
                    if (UnitOfMeasure == 9001)
                        return val;
                    if (UnitOfMeasure == 9110)
                        return Geometry.sexagesimal2degrees(val) * (Math.PI / 180d);
                    CoordinateSystem.UnitOfMeasurement u;
                    if (CoordinateSystem.UnitOfMeasurement.units.TryGetValue(UnitOfMeasure, out u))
                        return u.convertToSI(val);
                    return this.value;
                }
            }

            internal double value
            {
                get
                {
                    return val;
                }
                set
                {
                    // Setting the number also sets the text, using invariant "G" format so the
                    // text round-trips regardless of culture.
                    val = value;
                    sVal = val.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            public string svalue
            {
                get { return sVal; }
                set
                {
                    sVal = value;
                    // When the text does not parse, TryParse leaves val at 0 while sVal keeps the
                    // unparsed text.
                    double.TryParse(sVal, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val);
                }
            }

            public string name
            {
                get
                {
                    string n;
                    if (!codeNames.TryGetValue(code, out n))
                    {
                        n = code.ToString();
                    }
                    return (n);
                }
            }

            /// <summary>
            /// Five origin, scale and false-offset codes get fixed WKT names. Any other code uses
            /// name.
            /// </summary>
            public string wktName
            {
                get
                {
                    switch(code)
                    {
                        case 8801: return "Latitude_Of_Origin";
                        case 8802: return "Longitude_Of_Origin";
                        case 8805: return "Scale_Factor";
                        case 8806: return "False_Easting";
                        case 8807: return "False_Northing";
                        default: return name;/// not containig whitespaces.
                    }
                }
            }
            public override string ToString()
            {
                return "(" + name + ") " + value.ToString();
            }
        }

        /// <summary>
        /// The method codes offered to callers through KnownOpCodes. The getter hands out this same
        /// list, not a copy.
        /// </summary>
        private static List<int> knownOpCodes = new List<int>()
        {
            9602,9603,9606,9619,9801,9802,9807,9659
        };
        public static Dictionary<int, List<opParam>> RequiredParameters = new Dictionary<int, List<opParam>>();

        public static List<int> KnownOpCodes
        {
            get
            {
                return knownOpCodes;
            }
        }

        /// <summary>
        /// Unknown codes get a new empty list. Known codes return the shared stored list.
        /// </summary>
        public static List<opParam> GetRequiredParameters(int opCode)
        {
            if (!RequiredParameters.ContainsKey(opCode)) return new List<opParam>();
            return RequiredParameters[opCode];
        }

        /// <summary>
        /// Both Helmert variants share one WKT name, and so do both Lambert variants. Codes without
        /// a WKT name fall back to the display name.
        /// </summary>
        public static string wktNameFromOpCode(int code)
        {
            switch (code)
            {
                case 9603: return "Helmert";
                case 9606: return "Helmert";
                case 9801: return "Lambert_Conformal_Conic";// 1SP, should not appear note 2 page 109
                case 9802: return "Lambert_Conformal_Conic";//2SP
                case 9807: return "Transverse_Mercator";

                default:return nameFromOpCode(code);
            }
        }

        /// <summary>
        /// Tests the display name for "unsupported". It is false for 9613 and for every code
        /// outside the switch below, which all get "Unsupported Transformation".
        /// </summary>
        public static bool supportedMethod(int id)
        {
            return !nameFromOpCode(id).ToLower().Contains("unsupported");
        }
        public static string nameFromOpCode(int code)
        {
            switch (code)
            {
                case 9602: return ("Geographic/geocentric");
                case 9603: return ("Helmert 3 Parameter");
                case 9606: return ("Helmert 7 Parameter");
                case 9613: return ("[NADCON Unsupported]"); //Currently NOT supported
                case 9619: return ("Geographic2D offset");
                case 9801: return ("Lambert Conic Conformal (1SP)");// 1SP, should not appear note 2 page 109
                case 9802: return ("Lambert Conic Conformal (2SP)");//2SP
                case 9807: return ("Transverse Mercator");
                case 9804: return ("Mercator Variant A");
                case 9805: return ("Mercator Variant B");
                case 9809: return ("Oblique Stereographic");
                case 9812: return ("Hotine Oblique Mercator A");
                case 9815: return ("Hotine Oblique Mercator B");
                case 9818: return ("American Polyconic");
                case 1044: return ("Mercator Variant C");
                case 9659: return ("3D to 2D");
                default: return "Unsupported Transformation";
            }
        }

        /// <summary>
        /// Builds the method for op.opMethod. The projection methods need an ellipsoid and return
        /// null without one. Codes with a name but no case here, such as 9809 or 9818, also return
        /// null. When backwards is true, the result is wrapped so its directions swap.
        /// </summary>
        public static CoordinateOperationMethod getMethod(List<opParam> pars, CoordinateOperation op, Ellipsoid ellipse, bool backwards)
        {
            CoordinateOperationMethod m = null;

            switch (op.opMethod)
            {
                case 9603:
                    m = new CoordinateOperationMethods.HelmertTransform(pars, op);
                    break;
                case 9606:
                    m = new CoordinateOperationMethods.HelmertTransform(pars, op);
                    break;
                case 9613:
                    m = new CoordinateOperationMethods.Nadcon();
                    break;
                case 9619:
                    m = new CoordinateOperationMethods.Geographic2Doffsets(pars);
                    break;
                case 9659:
                    m = new CoordinateOperationMethods._3Dto2D();
                    break;
                case 9801:
                    if (ellipse == null)
                        return (null); //Can not initialize without ellipsoid.
                    m = new CoordinateOperationMethods.Lambert(pars, ellipse);
                    break;
                case 9802:
                    if (ellipse == null)
                        return (null); //Can not initialize without ellipsoid.
                    m = new CoordinateOperationMethods.Lambert(pars, ellipse);
                    break; //2SP
                case 9807:
                    if (ellipse == null)
                        return (null); //Can not initialize without ellipsoid.
                    m = new CoordinateOperationMethods.TransverseMercator(pars, ellipse);
                    break;
                case 9804: 
                case 9805: 
                case 1044: 
                    if (ellipse == null)
                        return (null); //Can not initialize without ellipsoid.
                    m = new CoordinateOperationMethods.Mercator(pars, ellipse);
                    break;
                case 9812:
                case 9815:
                    if (ellipse == null)
                        return (null); //Can not initialize without ellipsoid.
                    m = new CoordinateOperationMethods.HotineObliqueMercator(pars, ellipse);
                    break;
                case 9811:
                return null;
            default: 
                return null;
            }

            if (m != null & backwards)
            {
                return new CoordinateOperationMethod.BackwardsTransform(m);
            }
            return m;
        }

        /// <summary>
        /// Swaps the directions of the wrapped method. It does not override MeridianConvergence or
        /// PointScaleFactor, so it reports the base values 0 and 1.
        /// </summary>
        public class BackwardsTransform : CoordinateOperationMethod
        {
            public CoordinateOperationMethod b;

            public BackwardsTransform(CoordinateOperationMethod b)
            {
                this.b = b;
            }

            public override EVector3D projectBackward(EVector3D v)
            {
                return b.projectForward(v);
            }

            public override EVector3D projectForward(EVector3D lonLat_deg)
            {
                return b.projectBackward(lonLat_deg);
            }
            public override string ToString()
            {
                return b.ToString();
            }
        }
        /// <summary>
        /// Returns the SI value of the first parameter with the given code, or defaultVal when none
        /// matches.
        /// </summary>
        protected double getOPValue(List<CoordinateOperationMethod.opParam> pars, int id, double defaultVal)
        {
            foreach (opParam p in pars)
            {
                if (p.code == id)
                    return p.valueSI;
            }
            return defaultVal;
        }
        protected CoordinateOperationMethod()
        {

        }
        /// <summary>
        /// The 2D overloads convert to a 3D vector and back, so subclasses only need the 3D
        /// versions.
        /// </summary>
        public virtual EVector2D projectForward(EVector2D v)
        {
            return new EVector2D(projectForward(new EVector3D(v)));
        }
        public virtual EVector2D projectBackward(EVector2D v)
        {
            return new EVector2D(projectBackward(new EVector3D(v)));
        }

        /// <summary>
        /// The base values, 0 convergence and scale 1, apply to any method that does not override
        /// them.
        /// </summary>
        public virtual double MeridianConvergence(EVector3D point)//degrees
        {
            return 0;
        }
        public virtual double PointScaleFactor(EVector3D point)
        {
            return 1;
        }

    }

}
