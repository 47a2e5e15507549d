/*
 * Wraps one coordinate reference system and exposes conversions between plane east/north metres
 * and longitude/latitude degrees, plus datum shifts between WGS84 and the system's own datum. An
 * instance always holds an Alvetro system, and also keeps the EPSG-style ReferenceSystem when it
 * was built from one; many members prefer that system when present. Both constructors create a
 * conversion bridge that every projection method uses. They create a transformation bridge only
 * when a datum shift is attached, so without one the shift methods pass input through unchanged.
 * Static factories build instances from EPSG codes, WKT, Geodesy.load text or Geodesy XML, and
 * ToWKT, ToPrj and Save write them back out. The full WGS84-to-grid path chains the forward shift,
 * a stereographic scale-range check, the projection and a round-trip check, returning null when
 * any step rejects the point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using Alvetro.MGeodesy.Definitions.CoordinateOperationMethods;
using static Alvetro.MGeodesy.Definitions.Geodesy;
using static Alvetro.MGeodesy.Definitions.ReferenceSystem;
using static Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem;

namespace Alvetro.MGeodesy
{
    /// <summary>
    /// Two construction paths give two shapes of state: the ReferenceSystem constructor fills _rfs,
    /// _gc and _erfs, while the AlvetroReferenceSystem constructor fills only _erfs and leaves _rfs
    /// and _gc null. Members that branch on _rfs != null therefore behave differently depending on
    /// which factory produced the instance.
    /// </summary>
    public class SimpleGeodesy
    {
        /// <summary>
        /// Null whenever the instance came from the AlvetroReferenceSystem constructor, which
        /// includes FromEPSG(int, int?), GetGeodesy and every WKT branch of FromWKT except the EPSG
        /// authority lookup.
        /// </summary>
        private readonly ReferenceSystem _rfs;          // Reference system used to instantiate the class.

        /// <summary>
        /// Created only in the ReferenceSystem constructor; in this class it is read only by Equals
        /// and GetHashCode.
        /// </summary>
        private readonly GeodesyCalculator _gc;         // Calculator for the reference system

        /// <summary>
        /// Both constructors dereference this right after assigning it, so it is non-null once
        /// construction completes. GetAlvetroReferenceSystem hands out this same object, so outside
        /// changes affect this instance.
        /// </summary>
        private readonly AlvetroReferenceSystem _erfs;     // Use this to get a surveyors interpretation of the reference system.

        /// <summary>
        /// Taken from _erfs at construction and not refreshed later; ToWKT uses it when _rfs is
        /// null, and GetHashCode mixes it in.
        /// </summary>
        private CoordinateOperationMethod _projection;  // Method that converts between curvilinear coordinates (eg. LatLon) and plane coordinates (eg. UTM)

        /// <summary>
        /// Taken from _erfs at construction; in this class it is read only by GetHashCode.
        /// </summary>
        private CoordinateOperationMethod _datumShift;  // Method that shifts curvilinear coordinates between datums

        /// <summary>
        /// Created by both constructors before anything else can use it; every EN/LonLat
        /// conversion, meridian convergence and point scale call dereferences it without a null
        /// check.
        /// </summary>
        private ConversionConnectionBridge _projLibConversion;   //This is a projlib-backed conversion class. It's supersedes builtin classes that doesn't handle minor edge cases as well as projlib.

        /// <summary>
        /// Stays null unless _erfs.DatumShift is non-null at construction. A shift whose Name is
        /// "None" is still non-null and so still gets a bridge.
        /// </summary>
        private TransformationConnectionBridge _projLibTransformation;  //This is another projlib-backed class. This one helps with CRS shifts. It supersedes our builtin functionality.

        #region BasicPropertiesAndFunctions

        /// <summary>
        /// Static, so one value is shared by every instance in the process.
        /// </summary>
        public static bool UseProjLib = true;

        /// <summary>
        /// With an EPSG system, only the ellipsoid code is compared with 7030. Otherwise the
        /// Alvetro ellipsoid decides.
        /// </summary>
        public bool IsWGS84 => _rfs != null ? _rfs.datum.ellipsoid_code == 7030 : _erfs.Ellipsoid.IsWgs84;

        /// <summary>
        /// Returns 0 both when there is no Alvetro system and when that system carries no EPSG
        /// code, so 0 means "no code" to callers.
        /// </summary>
        public int EPSGCode
        {
            get
            {
                if (_erfs != null)
                {
                    if(_erfs.RefSystemEpsg != null)
                        return (int)_erfs.RefSystemEpsg;
                }
                return 0;
            }
        }

        #endregion BasicPropertiesAndFunctions

        #region EquivalentOf_AlvetroDotNetGeodesy_class

        /// <summary>
        /// Is a datum shift defined ?
        /// </summary>
        public bool DatumShiftDefined => _erfs.DatumShift != null && _erfs.DatumShift.Name != "None";

        /// <summary>
        /// Is a NADCON datum shift defined ?
        /// </summary>
        public bool IsNADCONTransformation => _erfs.DatumShift != null && _erfs.DatumShift.Name != "None" && _erfs.DatumShift.Method == AlvetroDatumShift.Methods.DS_NADCON;

        /// <summary>
        /// Provide the reference system that was used to instantiate this class.
        /// </summary>
        private ReferenceSystem BaseReferenceSystem => _rfs;

        /// <summary>
        /// When _erfs exists the live object is returned, not a copy. Otherwise a new system is
        /// built from _rfs on every call, so two calls then yield distinct objects.
        /// </summary>
        public AlvetroReferenceSystem GetAlvetroReferenceSystem()
        {
            // If _erfs is null, then _rfs should be defined.
            return _erfs != null ? _erfs : new AlvetroReferenceSystem(_rfs);
        }

        /// <summary>
        /// Callers must handle null, which comes back both when there is no Alvetro system and when
        /// it has no EPSG system.
        /// </summary>
        public ReferenceSystem GetEPSGSystem()
        {
            if (_erfs == null)
                return null;
            return _erfs.EpsgSystem == null ? null : _erfs.EpsgSystem;
        }

        #endregion EquivalentOf_AlvetroDotNetGeodesy_class

        #region EquivalentOf_AlvetroDotNetGeodesy_class_UsedInPrint

        /// <summary>
        /// getUTMIdentifier parses this text, so any change to either system's ToString format
        /// changes which UTM identifiers are recognised.
        /// </summary>
        public override string ToString()
        {
            if (_rfs != null)
                return _rfs.ToString();
            return _erfs.ToString();
        }

        /// <summary>
        /// Returns the type of UTM coordinates associated with this system. If none, then "" is returned.
        /// </summary>
        /// <returns></returns>
        public string getUTMIdentifier()
        {
            return getUtmIdentifierFrom(ToString());
        }

        /// <summary>
        /// This method takes a simple geodesy type string and tries to figure out what UTM identifier (if any) should
        /// belong with it.
        /// </summary>
        /// <param name="s">Input string like WGS 84 / UTM zone 33N</param>
        /// <returns></returns>
        public static string getUtmIdentifierFrom(string s)
        {
            // Every index access and int.Parse sits inside this try. Too few tokens, a null string
            // or a bad zone number therefore all end in the catch and yield "".
            try
            {
                // Both substring tests are case-sensitive, so "wgs 84" or "utm" in lower case
                // returns "" at once.
                if (!s.Contains("WGS 84"))
                    return "";
                if (!s.Contains("UTM"))
                    return "";
                // Splitting on single spaces means a double space produces an empty token and
                // shifts every later index by one.
                string[] parts = s.Split(' ');
                // This is the first accepted layout, and since && short-circuits, later indices
                // are read only if earlier tests pass. Example: "WGS 84 - UTM (north) (Zone: 32)"
                // splits into WGS, 84, -, UTM, (north), (Zone:, 32); token 6 is "32)", giving "WGS
                // 84 - UTM zone 32N".
                if (parts[0] == "WGS" && parts[1] == "84" && parts[3] == "UTM" && parts[4].StartsWith("(") && parts[5].StartsWith("(Zone:"))
                {
                    string numberString = parts[6];
                    // Drops the last character, the closing parenthesis. A one-character token
                    // becomes "", int.Parse throws, and the result is "".
                    numberString = numberString.Substring(0, numberString.Length - 1);
                    int number = int.Parse(numberString);
                    // Only the exact token "(north)" gives N; "(North)" or anything else gives S.
                    string key = parts[4] == "(north)" ? "N" : "S";
                    return "WGS 84 - UTM zone " + number.ToString() + key;
                }
                // Second layout, e.g. "WGS 84 / UTM zone 33N" gives tokens WGS, 84, /, UTM, zone,
                // 33N and returns "WGS 84 - UTM zone 33N". The zone token is copied verbatim
                // without checking.
                if (parts[0] == "WGS" && parts[1] == "84" && parts[3] == "UTM" && parts[4] == "zone")
                {
                    return "WGS 84 - UTM zone " + parts[5];
                }
                // Same as the second layout but shifted by one leading token before "WGS". It is
                // reached only if the earlier conditions were false without throwing.
                if (parts[1] == "WGS" && parts[2] == "84" && parts[4] == "UTM" && parts[5] == "zone")
                {
                    return "WGS 84 - UTM zone " + parts[6];
                }
            }
            catch (Exception)
            {
                // Silently drop this. We'll return ""
            }
            // Strings that contain both markers but match none of the three layouts also end here.
            return "";
        }

        /// <summary>
        /// Without _rfs this returns the Alvetro ellipsoid's name, not a datum name; ToWKT relies
        /// on it for both its datum and ellipsoid labels.
        /// </summary>
        public string DatumName => _rfs != null ? _rfs.datum.name : _erfs.Ellipsoid.Name;

        #region PropertiesThatDoNotDependOnProjLibExclusively
        /// <summary>
        /// Systems built from a ReferenceSystem defer entirely to it. Alvetro-only systems count as
        /// supported only when they have no datum shift, no ITRF part and no height calculator, and
        /// do have a projection method.
        /// </summary>
        public bool IsSupportedInDotNet
        {
            get
            {
                if (_rfs != null)
                    return _rfs.isSupported();
                if (_erfs != null)
                {
                    if (_erfs.DatumShift != null)
                        return false;
                    if (_erfs.Itrf != null)
                        return false;
                    if (_erfs.HeightCalc != null)
                        return false;
                    return _erfs.GetProjectionMethod() != null;
                }
                return false;
            }
        }
        #endregion PropertiesThatDoNotDependOnProjLibExclusively
        /// <summary>
        /// With _rfs this is the EPSG projection's name; otherwise the Alvetro projection's name,
        /// which FromWKT sets to the PROJCS text after any "/".
        /// </summary>
        public string ProjectionName => _rfs != null ? _rfs.projection.name : _erfs.Projection.Name;
        #endregion EquivalentOf_AlvetroDotNetGeodesy_class_UsedInPrint


        /// <summary>
        /// Must run before any conversion method; both constructors call it unconditionally.
        /// </summary>
        private void CreateProjLibConversion()
        {
            // Never employ height calculator
            _projLibConversion = ConversionConnectionBridge.Create(_erfs, 0);
        }

        /// <summary>
        /// Callers invoke this only when _erfs.DatumShift is non-null, so the bridge always
        /// receives a shift object.
        /// </summary>
        private void CreateProjLibTransformation()
        {
            _projLibTransformation = TransformationConnectionBridge.Create(_erfs.Ellipsoid, _erfs.DatumShift);
        }

        #region BasicConstructorLogic

        /// <summary>
        /// This is the only constructor that keeps the EPSG system and builds a GeodesyCalculator.
        /// It does not touch System34Hack, so the flag keeps whatever the new
        /// AlvetroReferenceSystem starts with.
        /// </summary>
        public SimpleGeodesy(ReferenceSystem rfs)
        {
            // _erfs must be built before the projection and datum-shift lookups and before the
            // bridges, because all of them read from it.
            _rfs = rfs;
            _erfs = new AlvetroReferenceSystem(rfs);
            _projection = _erfs.GetProjectionMethod();
            _datumShift = _erfs.GetDatumShiftMethod();
            _gc = GeodesyCalculator.create(rfs);
            CreateProjLibConversion();
            // Whether a transformation bridge exists depends only on whether the derived Alvetro
            // system carries a datum shift.
            if (_erfs.DatumShift != null)
            {
                CreateProjLibTransformation();
            }
        }
        /// <summary>
        /// Only this constructor assigns System34Hack. A system built from a ReferenceSystem keeps
        /// whatever value its AlvetroReferenceSystem starts with.
        /// </summary>
        public SimpleGeodesy(AlvetroReferenceSystem system)
        {
            // Assigned first because every later step reads it. The bridges are created before the
            // System 1934 check below, so they see the flag's previous value.
            _erfs = system;
            CreateProjLibConversion();
            if (_erfs.DatumShift != null)
            {
                CreateProjLibTransformation();
            }

            _projection = _erfs.GetProjectionMethod();
            _datumShift = _erfs.GetDatumShiftMethod();
            // Kinematisk dansk system
            if (_erfs.Projection.Name != null && _erfs.Projection.Name.Contains("System 1934"))
            {
                // "System 1934" is matched case-sensitively, but "jutland" and "zealand" are
                // matched case-insensitively. Jutland is tested first, so a name with both gets
                // JutlandFunen, and any other System 1934 name resets the flag to None. Names
                // without "System 1934" leave the flag untouched. The flag is written on the
                // passed-in object, which other holders share.
                if (_erfs.Projection.Name.ToLower().Contains("jutland"))
                    _erfs.System34Hack = AlvetroReferenceSystem.System34Hacks.JutlandFunen;
                else if (_erfs.Projection.Name.ToLower().Contains("zealand"))
                    _erfs.System34Hack = AlvetroReferenceSystem.System34Hacks.Zealand;
                else
                    _erfs.System34Hack = AlvetroReferenceSystem.System34Hacks.None;
            }
        }
        #endregion BasicConstructorLogic

        #region UsedInConnection

        /// <summary>
        /// Looks up both codes with no existence check and, unlike the single-argument overload,
        /// without calling Geodesy.init(). The result is built through the Alvetro constructor, so
        /// _rfs stays null and Equals, ToWKT authorities and IsWGS84 use the Alvetro data.
        /// </summary>
        public static SimpleGeodesy FromEPSG(int epsgRefSys, int? epsgDatumShift = null)
        {
            ReferenceSystem refSystem = ReferenceSystem.referenceSystems[epsgRefSys];
            CoordinateOperation datumShift = null;
            if (epsgDatumShift != null)
                datumShift = CoordinateOperation.coordinateOperations[(int)epsgDatumShift];
            return GetGeodesy(refSystem, datumShift);
        }

        /// <summary>
        /// Wraps the EPSG system in a new Alvetro system and optionally attaches a datum shift
        /// built from the coordinate operation.
        /// </summary>
        private static SimpleGeodesy GetGeodesy(ReferenceSystem epsgRefSys, CoordinateOperation epsgDatumShift)
        {
            AlvetroReferenceSystem s = new AlvetroReferenceSystem(epsgRefSys);

            if (epsgDatumShift != null)  // Ellers ingen transformation
            {
                s.DatumShift = new AlvetroReferenceSystem.AlvetroDatumShift(epsgDatumShift);
                // This is counterintuitive, but apparently allowed in WKT.
                if (epsgDatumShift.destination.datum.ellipsoid.IsWgs84)
                {
                    s.DatumShift.Invert();
                }
            }

            // Goes through the Alvetro constructor, so the transformation bridge is created from
            // the shift just attached, and the System 1934 name check runs.
            return new SimpleGeodesy(s);    // Bygg ny koordinat system med datumtransformation
        }
        #endregion UsedInConnection

        #region VeryExtensiveCriticalEditable_MostlyIgnore

        #region UTM_S34

        /// <summary>
        /// Forward polynomial tables used by UTMtoS34 when the flag is Zealand. Index 0 is the
        /// constant term and index 3 the highest power, as the loop reads them from 3 down to 0.
        /// </summary>
        private readonly double[] zS34a = new double[] { 96432.190004, 0.99980074884, -0.0000000000072077820180, 0.000000000000000062510854612 };

        private readonly double[] zS34b = new double[] { -119353.22229, 0.019555849611, 0.0000000021675209626, -0.00000000000000025215002720 };

        /// <summary>
        /// Reverse polynomial tables used by S34toUTM when the flag is Zealand, indexed like the
        /// forward tables.
        /// </summary>
        private readonly double[] zS34a1 = new double[] { 6232935.6122, 0.99945508220, -0.000000000073897597436, -0.000000000000000052080308192 };

        private readonly double[] zS34b1 = new double[] { 595335.3482, -0.019979251874, -0.0000000020717946709, 0.00000000000000025703781294 };

        /// <summary>
        /// Origin subtracted from the input Y and X in UTMtoS34 for the Zealand case.
        /// </summary>
        private readonly double zS34y0 = 6131000;

        private readonly double zS34x0 = 678000;

        /// <summary>
        /// Forward tables and origin used by UTMtoS34 when the flag is JutlandFunen.
        /// </summary>
        private readonly double[] jS34a = new double[] { 199371.14647, 1.0001365021, -0.000000000016486053260, -0.000000000000000018877421278 };

        private readonly double[] jS34b = new double[] { -265381.72775, 0.019995520454, 0.00000000034452862838, -0.000000000000000096740792784 };

        /// <summary>
        /// Reverse tables used by S34toUTM when the flag is JutlandFunen.
        /// </summary>
        private readonly double[] jS34a1 = new double[] { 6232935.0512, 0.99950870832, -0.000000000022732469700, 0.000000000000000026264691305 };

        private readonly double[] jS34b1 = new double[] { 595335.58288, -0.019984265541, -0.00000000033921905837, 0.000000000000000094810550416 };

        private readonly double jS34y0 = 6231000;

        private readonly double jS34x0 = 530000;

        /// <summary>
        /// Offsets used by S34toUTM for both regions.
        /// </summary>
        private readonly double S34y01 = 200000;

        private readonly double S34x01 = 200000;

        /// <summary>
        /// "Kinematic system" – polynomial approximation between UTM and System 34
        /// </summary>
        /// <param name="utmLatLon_rad"></param>
        /// <returns></returns>
        private EVector3D UTMtoS34(EVector3D utmLatLon_rad)
        {
            // With no flag set the input object itself is returned unchanged.
            if (_erfs.System34Hack == AlvetroReferenceSystem.System34Hacks.None)
                return utmLatLon_rad;   // No hack.
            // Defaults are the Zealand tables; any flag other than None and JutlandFunen uses
            // them.
            double y0 = zS34y0, x0 = zS34x0;
            double[] a = zS34a, b = zS34b;
            if (_erfs.System34Hack == AlvetroReferenceSystem.System34Hacks.JutlandFunen)
            {
                y0 = jS34y0;
                x0 = jS34x0;
                a = jS34a;
                b = jS34b;
            }
            // Offsets from the chosen origin; a point exactly at (x0, y0) gives dx = dy = 0.
            double dy = utmLatLon_rad.Y - y0, dx = utmLatLon_rad.X - x0;
            double u = 0.0;
            double v = 0.0;
            // This is Horner's scheme in complex arithmetic: each step computes (u + iv)·(dy +
            // i·dx) + (a[i] + i·b[i]). The end result is the cubic a0+ib0 + (a1+ib1)z + (a2+ib2)z²
            // + (a3+ib3)z³ with z = dy + i·dx. At the origin z = 0, so u = a[0] and v = b[0].
            for (int i = 3; i >= 0; i--)
            {
                // u and v switched on purpose for polynom transformation. w is omitted.
                double uNew = u * dy - v * dx + a[i];
                v = u * dx + v * dy + b[i];
                // uNew is needed because the v update must use the old u; assigning u first would
                // corrupt v.
                u = uNew;
            }
            // The real part u becomes Y and the imaginary part v becomes X; Z is copied through
            // untouched.
            return new EVector3D(v, u, utmLatLon_rad.z); //v and u are switched back.
        }

        /// <summary>
        /// "Kinematic system" – revere operation
        /// </summary>
        /// <param name="s34_m"></param>
        /// <returns></returns>
        private EVector3D S34toUTM(EVector3D s34_m)
        {
            // With no flag set the input object itself is returned.
            if (_erfs.System34Hack == AlvetroReferenceSystem.System34Hacks.None)
                return s34_m;
            double[] a1 = zS34a1, b1 = zS34b1;
            if (_erfs.System34Hack == AlvetroReferenceSystem.System34Hacks.JutlandFunen)
            {
                a1 = jS34a1;
                b1 = jS34b1;
            }
            // Same complex Horner evaluation as UTMtoS34, using the a1/b1 tables and offsets built
            // from S34y01 and S34x01.
            double dy0 = s34_m.Y - S34y01, dx = s34_m.X + S34x01;
            double u = 0.0;
            double v = 0.0;
            for (int i = 3; i >= 0; i--)
            {
                double uNew = u * dy0 - v * dx + a1[i];
                v = u * dx + v * dy0 + b1[i];
                u = uNew;
            }
            // As in UTMtoS34, v becomes X and u becomes Y, and Z passes through.
            return new EVector3D(v, u, s34_m.z); //v and u are switched back.
        }
        #endregion UTM_S34

        #region Useful_for_debugging
        /// <summary>
        /// Lists all projection parameters in a single string.
        /// </summary>
        public string ProjectionToParameterString()
        {
            // Invariant culture keeps '.' as the decimal separator whatever the thread culture is.
            // Metre values use four decimals and the rest ten; PT is the enum's integer value.
            return new StringBuilder()
                .AppendFormat("Projection: PT={0} EN={1} SMA={2} IF={3} OS={4} OL={5} OP={6} FE={7} FN={8} FP={9} SP={10} UTM={11}",
                (int)_erfs.Projection.ProjectionType, _erfs.Ellipsoid.Name,
                _erfs.Ellipsoid.SemiMajor.ToString("F4", CultureInfo.InvariantCulture),
                _erfs.Ellipsoid.InverseFlattening.ToString("F10", CultureInfo.InvariantCulture),
                _erfs.Projection.Scale.ToString("F10", CultureInfo.InvariantCulture),
                _erfs.Projection.Longitude.ToString("F10", CultureInfo.InvariantCulture),
                _erfs.Projection.Latitude.ToString("F10", CultureInfo.InvariantCulture),
                _erfs.Projection.Easting.ToString("F4", CultureInfo.InvariantCulture),
                _erfs.Projection.Northing.ToString("F4", CultureInfo.InvariantCulture),
                _erfs.Projection.FirstParallel.ToString("F10", CultureInfo.InvariantCulture),
                _erfs.Projection.SecondParallel.ToString("F10", CultureInfo.InvariantCulture),
                _erfs.Projection.Zone)
                .ToString();
        }


        /// <summary>
        /// Lists all datum shift parameters in a single string.
        /// </summary>
        public string DatumShiftToParameterString()
        {
            // A missing shift and one whose method is NO_DATUM_SHIFT print the same text. A shift
            // merely named "None" with another method still prints its parameters.
            if (_erfs.DatumShift == null)
                return ("Datumshift: None");
            else if (_erfs.DatumShift.Method == AlvetroDatumShift.Methods.NO_DATUM_SHIFT)
                return ("Datumshift: None");
            // Rotations are divided by 3600 and the PPM value multiplied by 1E-6. For example
            // RotationX_sec 36 prints 0.0100000000 and Scale_PPM 2.5 prints 0.0000025000.
            return new StringBuilder()
                .AppendFormat("Datumshift: {0} ME {1} TX = {2} TY = {3} TZ = {4} RX = {5} RY = {6} RZ = {7} PPM = {8}",
                _erfs.DatumShift.Name, (int)_erfs.DatumShift.Method,
                _erfs.DatumShift.TranslationX_m.ToString("F4", CultureInfo.InvariantCulture),
                _erfs.DatumShift.TranslationY_m.ToString("F4", CultureInfo.InvariantCulture),
                _erfs.DatumShift.TranslationZ_m.ToString("F4", CultureInfo.InvariantCulture),
                (_erfs.DatumShift.RotationX_sec / 3600).ToString("F10", CultureInfo.InvariantCulture),
                (_erfs.DatumShift.RotationY_sec / 3600).ToString("F10", CultureInfo.InvariantCulture),
                (_erfs.DatumShift.RotationZ_sec / 3600).ToString("F10", CultureInfo.InvariantCulture),
                (_erfs.DatumShift.Scale_PPM * 1E-6).ToString("F10", CultureInfo.InvariantCulture)).
                ToString();
        }

        #endregion Useful_for_debugging



        /// <summary>
        /// Create a wkt string with the parameters of this geodesy.
        /// </summary>
        /// <returns>a string of the wellknown text format</returns>
        public string ToWKT()
        {
            // Without _rfs, ellName and datumName both come from DatumName, which is then the
            // Alvetro ellipsoid name.
            string projName = ProjectionName;
            string datumName = DatumName;
            string ellName = DatumName;
            // With an EPSG system, the PROJCS name becomes the whole system's name, and the datum
            // and ellipsoid names come from the EPSG datum.
            if (BaseReferenceSystem != null)
            {
                projName = BaseReferenceSystem.name;
                datumName = BaseReferenceSystem.datum.name;
                ellName = BaseReferenceSystem.datum.ellipsoid.name;
            }

            WKT header = new WKT
            {
                type = "PROJCS",
                name = projName
            };
            // The tree is PROJCS at the root with GEOGCS under it and DATUM then SPHEROID nested
            // below; the spheroid values are added next.
            WKT geog = header.addChild("GEOGCS", ellName);
            WKT spheroid = geog.addChild("DATUM", datumName).addChild("SPHEROID", ellName);
            // Semi-major axis first, then inverse flattening. FromWKT reads them back in that
            // order as parameters 0 and 1.
            if (_rfs != null)
            {
                spheroid.addOptions(_rfs.datum.ellipsoid.semiMajor.ToString(CultureInfo.InvariantCulture),
                    _rfs.datum.ellipsoid.invFlat.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                spheroid.addOptions(_erfs.Ellipsoid.SemiMajor.ToString(CultureInfo.InvariantCulture),
                _erfs.Ellipsoid.InverseFlattening.ToString(CultureInfo.InvariantCulture));
            }
            geog.addChild("PRIMEM", "Greenwich").addOptions("0")
                .addChild("AUTHORITY", "EPSG").addOptions("8901");
            geog.addChild("UNIT", "Degree").addOptions("0.01745329251994328")
                .addChild("AUTHORITY", "EPSG").addOptions("9122");
            // The GEOGCS authority is written only with an EPSG system and carries the datum's ID,
            // not the system's.
            if (BaseReferenceSystem != null)
                geog.addChild("AUTHORITY", "EPSG")
                    .addOptions(BaseReferenceSystem.datum.ID.ToString());


            // With _rfs the projection is rebuilt from the EPSG definition; otherwise the method
            // cached at construction is used. If it matches none of the four types below, no
            // PROJECTION node is written, only units and axes.
            CoordinateOperationMethod projection;
            if (_rfs != null)
                projection = _rfs.projection.getConversion(_rfs.datum);
            else
                projection = _projection;

            // Transverse Mercator fields are already in degrees, so they are written without
            // conversion.
            if (projection is TransverseMercator)
            {
                TransverseMercator mercator = projection as TransverseMercator;
                header.addChild("PROJECTION", "Transverse_Mercator");
                header.addChild("PARAMETER", "latitude_of_origin")
                    .addOptions(mercator.orgLat_deg.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "central_meridian")
                    .addOptions(mercator.orgLon_deg.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "scale_factor")
                    .addOptions(mercator.scale.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "false_easting")
                    .addOptions(mercator.falseE.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "false_northing")
                    .addOptions(mercator.falseN.ToString(CultureInfo.InvariantCulture));
            }
            // Lambert parallels are stored in radians and converted with 180/π; e.g. 1.0 rad is
            // written as 57.29577951308232.
            if (projection is Lambert)
            {
                Lambert conic = projection as Lambert;
                header.addChild("PROJECTION", "Lambert_Conformal_Conic");
                // Only the two-parallel form writes both standard parallels, and only the
                // one-parallel form writes a scale factor. Any other LambertType writes neither.
                if (conic.LambertType == Lambert.LambertTypes.TwoParallel)
                {
                    header.addChild("PARAMETER", "standard_parallel_1")
                    .addOptions((conic.FirstParallel_rad * (180 / Math.PI)).ToString(CultureInfo.InvariantCulture));
                    header.addChild("PARAMETER", "standard_parallel_2")
                    .addOptions((conic.SecondParallel_rad * (180 / Math.PI)).ToString(CultureInfo.InvariantCulture));
                }
                header.addChild("PARAMETER", "latitude_of_origin")
                    .addOptions(conic.OriginLatitude.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "central_meridian")
                    .addOptions(conic.CentralMeridian.ToString(CultureInfo.InvariantCulture));
                if (conic.LambertType == Lambert.LambertTypes.OneParallel)
                {
                    header.addChild("PARAMETER", "scale_factor")
                    .addOptions(conic.OrgScale.ToString(CultureInfo.InvariantCulture));
                }
                header.addChild("PARAMETER", "false_easting")
                    .addOptions(conic.FalseEasting.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "false_northing")
                    .addOptions(conic.FalseNorthing.ToString(CultureInfo.InvariantCulture));
            }

            // Variant A writes latitude of origin and scale, C writes latitude of origin and
            // standard parallel, and every other type is written as B with only the standard
            // parallel. Longitude and false easting/northing are written for all.
            if (projection is Mercator)
            {
                Mercator mercator = projection as Mercator;
                var mergeType = mercator.MercatorType;
                switch (mergeType)
                {
                    case Mercator.MercatorTypes.A:
                        header.addChild("PROJECTION", "Mercator_Variant_A");
                        header.addChild("PARAMETER", "latitude_of_origin")
                            .addOptions((mercator.OrgPhi * (180 / Math.PI)).ToString(CultureInfo.InvariantCulture));
                        break;
                    case Mercator.MercatorTypes.C:
                        header.addChild("PROJECTION", "Mercator_Variant_C");
                        header.addChild("PARAMETER", "latitude_of_origin")
                            .addOptions((mercator.OrgPhi * (180 / Math.PI)).ToString(CultureInfo.InvariantCulture));
                        header.addChild("PARAMETER", "standard_parallel_1")
                            .addOptions((mercator.ParallelPhi * (180 / Math.PI)).ToString(CultureInfo.InvariantCulture));
                        break;
                    default:    //and version of type B
                        header.addChild("PROJECTION", "Mercator_Variant_B");
                        header.addChild("PARAMETER", "standard_parallel_1")
                            .addOptions((mercator.ParallelPhi * (180 / Math.PI)).ToString(CultureInfo.InvariantCulture));
                        break;
                }
                header.addChild("PARAMETER", "longitude_of_origin")
                    .addOptions((mercator.OrgLambda * (180 / Math.PI)).ToString(CultureInfo.InvariantCulture));
                // Only variant A carries a scale factor, matching FromWKT, which treats a scale
                // parameter as selecting the scale form.
                if (mergeType == Mercator.MercatorTypes.A)
                {
                    header.addChild("PARAMETER", "scale_factor")
                        .addOptions(mercator.OrgScale.ToString(CultureInfo.InvariantCulture));
                }
                header.addChild("PARAMETER", "false_easting")
                    .addOptions(mercator.FalseEasting.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "false_northing")
                    .addOptions(mercator.FalseNorthing.ToString(CultureInfo.InvariantCulture));
            }

            // Only projType HotineObliqueMercator_B gets the "B" suffix; every other value is
            // labelled A.
            if (projection is HotineObliqueMercator)
            {
                HotineObliqueMercator formula = projection as HotineObliqueMercator;
                string mapType = "Hotine_Oblique_Mercator_";
                mapType += formula.projType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B ? "B" : "A";
                header.addChild("PROJECTION", mapType);
                header.addChild("PARAMETER", "latitude_of_centre")
                    .addOptions(formula.LatitudeCentre.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "longitude_of_centre")
                    .addOptions(formula.LongitudeCentre.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "azimuth")
                    .addOptions(formula.Azimuth.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "scale_factor")
                    .addOptions(formula.OrgScale.ToString(CultureInfo.InvariantCulture));
                header.addChild("PARAMETER", "rectified_grid_angle")
                    .addOptions(formula.SkewAngle.ToString(CultureInfo.InvariantCulture));
                // The same RefEasting/RefNorthing values are written under centre labels for B and
                // false-origin labels for A. FromWKT reads either label back into the same fields.
                if (formula.projType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B)
                {
                    header.addChild("PARAMETER", "easting_at_centre")
                        .addOptions(formula.RefEasting.ToString(CultureInfo.InvariantCulture));
                    header.addChild("PARAMETER", "northing_at_centre")
                        .addOptions(formula.RefNorthing.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    header.addChild("PARAMETER", "false_easting")
                        .addOptions(formula.RefEasting.ToString(CultureInfo.InvariantCulture));
                    header.addChild("PARAMETER", "false_northing")
                        .addOptions(formula.RefNorthing.ToString(CultureInfo.InvariantCulture));
                }
            }

            // The PROJCS authority uses the system ID and is only written when built from a
            // ReferenceSystem.
            if (BaseReferenceSystem != null)
                header.addChild("AUTHORITY", "EPSG").addOptions(BaseReferenceSystem.ID.ToString());
            // Units and axes are fixed: every output claims metres with easting then northing.
            header.addChild("UNIT", "metre").addOptions("1").addChild("AUTHORITY", "EPSG").addOptions("9001");
            header.addChild("AXIS", "Easting").addOptions("EAST");
            header.addChild("AXIS", "Northing").addOptions("NORTH");

            return header.save(false);
        }

        /// <summary>
        /// A single-argument call binds to this overload rather than the one with an optional datum
        /// shift. It initialises definitions first, then keeps the EPSG system so _rfs is set. Any
        /// failure, including a missing code, becomes a plain Exception naming the code, and the
        /// original exception is dropped.
        /// </summary>
        public static SimpleGeodesy FromEPSG(int epsg)
        {
            try
            {
                Geodesy.init();
                return new SimpleGeodesy(ReferenceSystem.referenceSystems[epsg]);
            }
            catch (Exception)
            {
                throw new Exception("Couldn't create geodesy reference system from epsg " + epsg.ToString());
            }
        }

        /// <summary>
        /// Returns null for null input and when the spheroid numbers do not parse. Other malformed
        /// input throws, and Load turns that into null.
        /// </summary>
        private static SimpleGeodesy FromWKT(string input)
        {
            if (input == null)
                return null;
            // Text starting with "SRC[" is handed to Geodesy.load rather than the WKT parser.
            if (input.StartsWith("SRC["))
            {
                var geoFile = Geodesy.load(input);
                return new SimpleGeodesy(geoFile.getReferenceSystem());
            }

            //WKT

            WKT wkt = WKT.load(input).getChild("PROJCS", 0);
            // If the first AUTHORITY under PROJCS is "epsg" in any case and carries a positive
            // integer code present in referenceSystems, the EPSG system is used and the rest of
            // the WKT is ignored. Otherwise parsing continues.
            WKT epsgWkt = wkt.getChild("AUTHORITY", 0);
            if (epsgWkt != null && epsgWkt.name.ToLower() == "epsg")
            {
                int epsg;
                // The default "-1" makes a missing value fail the positive check instead of
                // throwing.
                if (int.TryParse(epsgWkt.getParameter(0, "-1"), out epsg))
                {
                    if (epsg > 0)
                    {
                        ReferenceSystem rfs;
                        if (referenceSystems.TryGetValue(epsg, out rfs))
                        {
                            return new SimpleGeodesy(rfs);
                        }
                    }
                }
            }

            // getChild returns null when a node is absent, so a WKT without GEOGCS, DATUM or
            // SPHEROID throws here.
            WKT geogWkt = wkt.getChild("GEOGCS", 0);
            WKT ellWkt = geogWkt.getChild("DATUM", 0).getChild("SPHEROID", 0);

            double a, f;
            // "A" is not numeric, so a missing value fails TryParse and the method falls through
            // to return null. The second value, which ToWKT writes from the inverse flattening,
            // goes into f unchanged.
            if (double.TryParse(ellWkt.getParameter(0, "A"), NumberStyles.Any, CultureInfo.InvariantCulture, out a)
                && double.TryParse(ellWkt.getParameter(1, "A"), NumberStyles.Any, CultureInfo.InvariantCulture, out f))
            {
                // A missing PRIMEM or an unparsable value is accepted as Greenwich; only a parsed
                // non-zero value is rejected.
                WKT prim = geogWkt.getChild("PRIMEM", 0);
                if (prim != null)
                {
                    double m;
                    string _m = prim.getParameter(0, "0");
                    if (_m != null)
                    {
                        if (double.TryParse(_m, NumberStyles.Any, CultureInfo.InvariantCulture, out m))
                        {
                            if (m != 0)
                            {
                                throw new ArgumentException("We do not support PrimeMeridian other than Greenwich");
                            }
                        }
                    }
                }
                // A missing PROJECTION node makes projWkt null and the next line throw. The tests
                // run in this order so "transverse" and "hotine_oblique_mercator" names are caught
                // before the generic "mercator_" test, which both of them would also match.
                WKT projWkt = wkt.getChild("PROJECTION", 0);

                // Any name containing "transverse" in any case takes this branch.
                if (projWkt.name.ToLower().Contains("transverse"))
                {
                    double phi = 0, lambda = 0, k = 0, x = 0, y = 0;
                    int i = 0;
                    WKT parameter;
                    // Walks PARAMETER children by index until getChild returns null. Matching is
                    // by case-insensitive substring, several tests can fire for one parameter, and
                    // a later parameter overwrites an earlier one. Example: "latitude_of_origin"
                    // sets phi, "central_meridian" sets lambda, "false_easting" sets x.
                    while ((parameter = wkt.getChild("PARAMETER", i)) != null)
                    {
                        if (parameter.name.ToLower().Contains("latitude"))      // Origo not parallel (any writing of 'latitude')
                            phi = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("longitude")      // Origo not parallel (any writing of 'longitude' or 'central_meridian')
                            || parameter.name.ToLower().Replace(" ", "_").Contains("central_meridian"))
                            lambda = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        // Scale starts at 0 in this branch, so a WKT without a scale parameter
                        // produces a zero scale factor.
                        if (parameter.name.ToLower().Contains("scale"))         // Always any mercator type
                            k = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("easting"))       // The longitude of the point where
                            x = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("northing"))      // the scale factor is defined.
                            y = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        ++i;
                    }

                    var projection = new AlvetroReferenceSystem(
                        new TransverseMercator(phi, lambda, k, x, y, f, a, true));

                    // The ellipsoid name comes from the SPHEROID node and the projection name from
                    // PROJCS. Text after the first "/" is kept and trimmed, e.g. "ETRS89 / UTM
                    // zone 32N" becomes "UTM zone 32N".
                    projection.Ellipsoid.Name = ellWkt.name;
                    projection.Projection.Name = wkt.name;
                    // Tager det efter "/" hvis der er et "/" (og renser mellemrum væk)
                    if (projection.Projection.Name.Contains("/"))
                        projection.Projection.Name = projection.Projection.Name.Substring(projection.Projection.Name.IndexOf('/') + 1).Trim();

                    // The Alvetro constructor checks this trimmed name; e.g. "X / System 1934
                    // Jutland" becomes "System 1934 Jutland" and sets the JutlandFunen flag.
                    return new SimpleGeodesy(projection);
                }
                else if (projWkt.name.ToLower().Replace(" ", "_") == "lambert_conformal_conic")
                {
                    // Scale defaults to 1.0 here, unlike the transverse branch. The parallels stay
                    // null unless a parameter names them.
                    double k = 1.0, phi = 0, lambda = 0, x = 0, y = 0;
                    double? phi_1 = null;
                    double? phi_2 = null;
                    int i = 0;
                    WKT parameter;
                    while ((parameter = wkt.getChild("PARAMETER", i)) != null)
                    {
                        if (parameter.name.ToLower().Contains("latitude"))      // Origo not parallel (any writing of 'latitude')
                            phi = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("longitude")      // Origo not parallel (any writing of 'longitude' or 'central_meridian')
                            || parameter.name.ToLower().Replace(" ", "_").Contains("central_meridian"))
                            lambda = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("scale"))         // Always any mercator type
                            k = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("easting"))       // The longitude of the point where
                            x = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("northing"))      // the scale factor is defined.
                            y = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        // "standard_parallel_1" contains neither "latitude" nor "longitude", so it
                        // sets only phi_1.
                        if (parameter.name.ToLower().Contains("parallel_1"))
                            phi_1 = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("parallel_2"))
                            phi_2 = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        ++i;
                    }
                    Lambert projectionFormula = null;
                    // Both parallels must be present for the two-parallel form. A lone parallel_1
                    // is discarded and the one-parallel form with k is used.
                    if (phi_1 != null && phi_2 != null)
                    {
                        projectionFormula = new Lambert(f, a, lambda, phi, k, x, y, (double)phi_1, (double)phi_2);
                    }
                    else
                    {
                        projectionFormula = new Lambert(f, a, lambda, phi, k, x, y);
                    }

                    AlvetroReferenceSystem projection = new AlvetroReferenceSystem(projectionFormula);
                    projection.Ellipsoid.Name = ellWkt.name;
                    projection.Projection.Name = wkt.name;
                    // Tager det efter "/" hvis der er et "/" (og renser mellemrum væk)
                    if (projection.Projection.Name.Contains("/"))
                        projection.Projection.Name = projection.Projection.Name.Substring(projection.Projection.Name.IndexOf('/') + 1).Trim();

                    return new SimpleGeodesy(projection);
                }
                else if (projWkt.name.ToLower().Replace(" ", "_").Contains("hotine_oblique_mercator"))
                {
                    // Type A unless the PROJECTION name ends in "B" in any case.
                    AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes projType = AlvetroProjection.ProjectionTypes.HotineObliqueMercator_A;
                    if (projWkt.name.ToUpper().EndsWith("B"))
                        projType = AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B;

                    int i = 0;
                    WKT parameter;
                    // Scale defaults to 1 and every angle and offset to 0 when its parameter is
                    // absent.
                    double lat_c = 0, long_c = 0, k = 1, x = 0, y = 0, alpha_c = 0, gamma = 0;

                    while ((parameter = wkt.getChild("PARAMETER", i)) != null)
                    {
                        if (parameter.name.ToLower().Contains("latitude"))      // latitude_c (any writing of 'latitude')
                            lat_c = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("longitude"))      // longitude_c (any writing of 'longitude')
                            long_c = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("azimuth"))      // alpha_c
                            alpha_c = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("scale"))         // Always any mercator type
                            k = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        // Any name containing "angle" sets gamma, so "rectified_grid_angle"
                        // matches twice with the same value. "azimuth" only sets alpha_c.
                        if (parameter.name.ToLower().Contains("rectified")     // gamma_c (naming "Rectified grid angle")
                            || parameter.name.ToLower().Contains("skew")       // gamma_c (naming "Skew angle")
                            || parameter.name.ToLower().Contains("angle"))     // gamma_c (naming "angle to skew grid")
                            gamma = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        // Both "easting_at_centre" and "false_easting" contain "easting", so
                        // either label lands in x; the same holds for northing.
                        if (parameter.name.ToLower().Contains("easting"))       // The point where
                            x = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("northing"))      // the cooridante are given.
                            y = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        ++i;
                    }

                    AlvetroReferenceSystem projection = new AlvetroReferenceSystem(new HotineObliqueMercator(
                            projType,
                            lat_c, long_c, k, x, y, alpha_c, gamma, f, a));

                    projection.Ellipsoid.Name = ellWkt.name;
                    projection.Projection.Name = wkt.name;
                    // Tager det efter "/" hvis der er et "/" (og renser mellemrum væk)
                    if (projection.Projection.Name.Contains("/"))
                        projection.Projection.Name = projection.Projection.Name.Substring(projection.Projection.Name.IndexOf('/') + 1).Trim();

                    return new SimpleGeodesy(projection);
                }
                else if (projWkt.name.ToLower().Replace(" ", "_").Contains("mercator_"))
                {
                    // Scale and parallels default to 0. The flag named versionB records that a
                    // scale parameter was seen, and versionC that a parallel was seen.
                    double phi = 0, phi1 = 0, l = 0, k = 0, x = 0, y = 0;
                    bool versionB = false, versionC = false;
                    int i = 0;
                    WKT parameter;
                    while ((parameter = wkt.getChild("PARAMETER", i)) != null)
                    {
                        if (parameter.name.ToLower().Contains("latitude"))      // Origo not parallel (any writing of 'latitude')
                            phi = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);

                        // "standard_parallel_1" sets only phi1, since it contains neither
                        // "latitude" nor "longitude".
                        if (parameter.name.ToLower().Contains("parallel"))      // Any writing of "Standard_parallel_1"
                        {
                            phi1 = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                            versionC = true;
                        }

                        if (parameter.name.ToLower().Contains("longitude"))      // Origo not parallel (any writing of 'longitude')
                            l = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);

                        // A scale parameter wins over a parallel when both appear, because
                        // versionB is tested first below.
                        if (parameter.name.ToLower().Contains("scale"))         // Always any mercator type
                        {
                            k = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                            versionB = true;
                        }

                        if (parameter.name.ToLower().Contains("easting"))       // The longitude of the point where
                            x = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        if (parameter.name.ToLower().Contains("northing"))      // the scale factor is defined.
                            y = double.Parse(parameter.getParameter(0, "A"), CultureInfo.InvariantCulture);
                        ++i;
                    }
                    Mercator mercatorFormula = null;
                    // Traced from ToWKT output: variant A (with scale) takes this branch, while
                    // variants B and C both carry a standard parallel and take the next one.
                    if (versionB)
                    {
                        mercatorFormula = new Mercator(f, a, l, phi, null, k, x, y);
                    }
                    else if (versionC)
                    {
                        mercatorFormula = new Mercator(f, a, l, phi, phi1, null, x, y);
                    }
                    else
                    {
                        // Reached only when neither a scale nor a parallel parameter appeared;
                        // phi1 is then still 0 and the origin latitude is passed as null.
                        mercatorFormula = new Mercator(f, a, l, null, phi1, null, x, y);
                    }
                    AlvetroReferenceSystem projection = new AlvetroReferenceSystem(mercatorFormula);
                    projection.Ellipsoid.Name = ellWkt.name;
                    projection.Projection.Name = wkt.name;
                    // Tager det efter "/" hvis der er et "/" (og renser mellemrum væk)
                    if (projection.Projection.Name.Contains("/"))
                        projection.Projection.Name = projection.Projection.Name.Substring(projection.Projection.Name.IndexOf('/') + 1).Trim();

                    return new SimpleGeodesy(projection);
                }
                else
                    throw new ArgumentException("Does not support projection type: " + projWkt.name);
            }
            // Reached only when the spheroid semi-major axis or second value fails to parse.
            return null;
        }

        /// <summary>
        /// Removes carriage returns, line feeds and tabs and trims the ends, leaving the inner
        /// spaces, so the WKT fits on one line.
        /// </summary>
        public string ToPrj()
        {
            return ToWKT().Replace("\r", "").Replace("\n", "").Replace("\t", "").Trim();
        }

        /// <summary>
        /// SaveOptions.None gives indented XML without a declaration.
        /// </summary>
        public string Save()
        {
            // GetAlvetroReferenceSystem builds a fresh system from _rfs when _erfs is absent, so
            // Save always has something to serialise.
            XElement element = GetAlvetroReferenceSystem().Save();
            XDocument document = new XDocument(element);

            return document.ToString(SaveOptions.None);
        }

        /// <summary>
        /// Order matters: "&lt;Geodesy&gt;" and "SRC["/"[Names]" are handled first and their
        /// exceptions propagate. A "&lt;geodesy..." prefix in any case is tried with failures
        /// swallowed, then WKT is tried with failures swallowed, and null comes back if nothing
        /// worked.
        /// </summary>
        public static SimpleGeodesy Load(string wktData)
        {
            if (wktData == null)
                return null;


            // Matches only the exact tag with no attributes at the very start; leading whitespace
            // or attributes fall through to the case-insensitive test below.
            if (wktData.StartsWith("<Geodesy>"))
            {
                return new SimpleGeodesy(AlvetroReferenceSystem.Load(XElement.Parse(wktData)));
            }
            // Both prefixes go to Geodesy.load, outside any try, so parse errors reach the caller.
            if (wktData.StartsWith("SRC[") || wktData.StartsWith("[Names]"))
            {
                var geoFile = Geodesy.load(wktData);
                return new SimpleGeodesy(geoFile.getReferenceSystem());
            }

            try
            {
                // A Geodesy XML that fails to load is not reported; the text then falls through to
                // the WKT attempt.
                if (wktData.ToLower().StartsWith("<geodesy"))
                {
                    return new SimpleGeodesy(AlvetroReferenceSystem.Load(XElement.Parse(wktData)));
                }
            }
            catch (Exception)
            {

            }

            // ReSharper disable once EmptyGeneralCatchClause
            try
            {
                // Errors such as an unsupported projection or a non-Greenwich prime meridian are
                // swallowed here, so callers see null without the message.
                SimpleGeodesy geodesy = FromWKT(wktData);
                if (geodesy != null)
                {
                    return geodesy;
                }
            }
            catch (Exception)
            {

            }
            // Null also comes back for text that FromWKT parsed but whose spheroid values failed
            // to parse.
            return null;
        }

        /// <summary>
        /// Initialised to local time when each instance is created; being a public field, callers
        /// may reassign it to mark changes.
        /// </summary>
        public DateTime DirtyTime = DateTime.Now;

        // Så vi kan afgøre om en GUI dirty.
        public string getDirtyCheckString()
        {
            // The "O" round-trip format keeps full tick precision, so any change of DirtyTime
            // yields a different string.
            return DirtyTime.ToString("O");
        }

        #region EqualsAndHashcode
        /// <summary>
        /// Requires the exact same runtime type, so an instance of a subclass never equals a
        /// base-class instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SimpleGeodesy)obj);
        }

        /// <summary>
        /// Compares by EPSG id when both systems have one, otherwise by calculator and reference system.
        /// </summary>
        protected bool Equals(SimpleGeodesy other)
        {
            // When both sides carry an EPSG system only the IDs are compared; two FromEPSG(int)
            // results for the same code are equal.
            if (_rfs != null && other._rfs != null)
                return _rfs.ID == other._rfs.ID;
            // Equals with two arguments resolves to object.Equals here, which is true when both
            // are null. Two instances from the Alvetro constructor, whose _gc is null, are
            // therefore compared by their Alvetro systems alone.
            return (object.Equals(_gc, other._gc) && Equals(_erfs, other._erfs));
        }

        /// <summary>
        /// Get list of string representations of requested CRS types.
        /// </summary>
        /// <returns>List of string representation of provided CRS types.
        /// The string representation of CRS object is in form of [EPSG] name, e.g. "23432 - ETRS89 / UTM Zone 30N".
        /// </returns>
        public static List<string> GetCRSList()
        {
            // Uses the fixed type mask 4 and locate key 0, and discards the index.
            int indexOfProjCRS;
            return GetCRSList(4, 0, out indexOfProjCRS);
        }

        public static List<string> GetCRSList(int requestedCrsTypes)
        {
            int indexOfProjCRS;
            return GetCRSList(requestedCrsTypes, 0, out indexOfProjCRS);
        }

        /// <summary>
        /// A system is listed only when every bit of its type value is set in the mask; e.g. mask 6
        /// keeps types 2, 4 and 6 but not 1 or 3, and type 0 always passes. The index counts only
        /// entries actually added, and stays -1 when locateCRS is not found.
        /// </summary>
        public static List<string> GetCRSList(int requestedCrsTypes, int locateCRS, out int indexOfProjectCRS)
        {
            List<string> result = new List<string>();
            indexOfProjectCRS = -1;

            foreach (KeyValuePair<int, ReferenceSystem> systemPair in ReferenceSystem.referenceSystems)
            {
                ReferenceSystem system = systemPair.Value;
                // Null entries are skipped before their type is read.
                if (system == null || (requestedCrsTypes & (int)system.refSystemType) != (int)system.refSystemType)
                {
                    // skip
                    continue;
                }
                string name = system.name;
                if (string.IsNullOrEmpty(name))
                {
                    // skip
                    continue;
                }

                result.Add(string.Format("{0} - {1}", system.ID, name));
                // The match uses the dictionary key, while the listed text uses system.ID.
                if (systemPair.Key == locateCRS)
                {
                    indexOfProjectCRS = result.Count - 1;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the live ellipsoid object, not a copy, or null when there is no Alvetro system.
        /// </summary>
        public Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroEllipsoid exposeEllipsoid()
        {
            if (_erfs == null)
                return null;
            return _erfs.Ellipsoid;
        }

        /// <summary>
        /// Returns the live projection object, or null when there is no Alvetro system.
        /// </summary>
        public Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection exposeProjection()
        {
            if (_erfs == null)
                return null;
            return _erfs.Projection;
        }

        /// <summary>
        /// Tjek om to refererencesystemer er i lav opløsningsgrad nok til at transformation i egne systemer er meningsfuldt.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>0 hvis sammenlignelige, 1 hvis elispoiderne adskiller sig, 2 hvis projektionsparametre og 3 hvis der er en botanisk fejl.</returns>
        public int compareOther(SimpleGeodesy other)
        {
            // The result is a sum: 1 for an ellipsoid mismatch plus 2 for a projection mismatch. A
            // missing ellipsoid or projection on either side counts as a mismatch. So 3 also
            // arises when both differ, e.g. same ellipsoid with other projection gives 2, and both
            // different gives 3.
            int retval = 0;

            // Only here is 3 returned without looking at other; otherwise other must be non-null,
            // as it is dereferenced next.
            if (this._erfs == null)
            {
                retval = 3;
            }
            else
            {
                Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroEllipsoid otherEllipsoid = other.exposeEllipsoid();

                if (this._erfs.Ellipsoid == null || otherEllipsoid == null)
                {
                    ++retval; //1 -> different ellipsoids
                } else if (!this._erfs.Ellipsoid.NumericallyEquals(otherEllipsoid))
                {
                    ++retval; 
                }

                Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection otherProjection = other.exposeProjection();

                if (this._erfs.Projection == null || otherProjection == null)
                {
                    retval += 2; //2 or 3 both means incompatible projections (2 means different parameters and 3 means wrong projection method).
                } else if (!this._erfs.Projection.NumericallyEquals(otherProjection))
                {
                    retval += 2;
                }
            }
            return retval;
        }

        /// <summary>
        /// Each null field contributes 0. The running value is multiplied by 397 and XORed with the
        /// next field's hash inside unchecked, so overflow wraps instead of throwing; e.g. hashes 1
        /// then 2 give 1·397 ^ 2 = 399.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (_rfs != null ? _rfs.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_gc != null ? _gc.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_erfs != null ? _erfs.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_projection != null ? _projection.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_datumShift != null ? _datumShift.GetHashCode() : 0);
                return hashCode;
            }
        }

        #endregion EqualsAndHashcode

        #region Forward_and_Reverse
        /// <summary>
        /// Rejects NaN easting or northing, converts the grid point back to lon/lat and rejects a
        /// NaN result. The round trip must land within 0.001 (squared distance below 1e-6) of the
        /// input. The input vector ll is changed in place.
        /// </summary>
        private bool verifyProjection(EVector3D xy, EVector3D ll, bool projLib = true)
        {
            if (double.IsNaN(xy.x))
            {
                return false;
            }

            if (double.IsNaN(xy.y))
            {
                return false;
            }

            // The inverse uses the same conversion bridge without any datum shift, so the check is
            // made in this system's own datum.
            EVector3D res = _projLibConversion.EN2LonLat_deg(xy);
            if (double.IsNaN(res.x))
            {
                return false;
            }

            if (double.IsNaN(res.y))
            {
                return false;
            }
            // Longitudes are rounded to ten decimals before wrapping. ll is the caller's object:
            // with no transformation bridge it is the same vector passed to WGS84LonLat2EN_m.
            ll.x = Math.Round(ll.x, 10);
            res.x = Math.Round(res.x, 10);
            // Wraps into (-180, 180], so -180 and 180 compare as equal. Only one step of 360 is
            // applied, e.g. 190 becomes -170 but 600 stays outside the range.
            if (ll.x <= -180.0)
            {
                ll.x += 360.0;
            }

            if (ll.x > 180.0)
            {
                ll.x -= 360.0;
            }

            if (res.x <= -180.0)
            {
                res.x += 360.0;
            }

            if (res.x > 180.0)
            {
                res.x -= 360.0;
            }
            // SquaredDistance compares the whole vectors after the longitudes have been
            // normalised.
            return ll.SquaredDistance(res) < 0.000001;
        }

        /// <summary>
        /// Rejects conversions for stereographic projections where the point scale factor is out of range.
        /// </summary>
        /// <param name="ll"></param>
        /// <returns></returns>
        private bool conversionAllowedByMikkelsHack(EVector3D ll)
        {
            // Only polar and equatorial stereographic projections are checked; every other
            // projection type is always allowed.
            if (GetAlvetroReferenceSystem().Projection.ProjectionType == AlvetroProjection.ProjectionTypes.POLAR_STEREOGRAPHIC
                || GetAlvetroReferenceSystem().Projection.ProjectionType == AlvetroProjection.ProjectionTypes.EQUATORIAL_STEREOGRAPHIC)
            {
                // The absolute point scale factor must lie within [0.6, 1.4]; e.g. 1.5 rejects the
                // point and WGS84LonLat2EN_m returns null.
                double k = Math.Abs(PointScaleFactorLL(ll));
                if (k > 1.4 || k < 0.6)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion Forward_and_Reverse




        #region MovedFromBriefcalc
        /// <summary>
        /// Shifts WGS84 lon, lat to the datum of this system.
        /// </summary>
        /// <param name="LonLat_deg"></param>
        public EVector2D ForwardTransformation_deg(EVector2D LonLat_deg)
        {
            // The null-conditional keeps a null 3D result from throwing when converted back to 2D.
            return ForwardTransformation_deg(new EVector3D(LonLat_deg))?.to2D();
        }

        /// <summary>
        /// Shifts WGS84 lon, lat to the datum of this system.
        /// </summary>
        /// <param name="LonLat_deg"></param>
        public EVector3D ForwardTransformation_deg(EVector3D LonLat_deg)
        {
            // Without a bridge the same object is returned unshifted. The bridge's error code is
            // never inspected; whatever vector it returns is passed on.
            if (_projLibTransformation != null)
            {
                int errCode = 0;
                LonLat_deg = _projLibTransformation.ForwardTransformation_deg(LonLat_deg, ref errCode);
            }
            return LonLat_deg;
        }

        /// <summary>
        /// Transformerer givne WGS84 lon, lat til EN
        /// </summary>
        /// <param name="LonLat_deg"></param>
        /// <returns></returns>
        public EVector2D WGS84LonLat2EN_m(EVector2D LonLat_deg)
        {
            return WGS84LonLat2EN_m(new EVector3D(LonLat_deg))?.to2D();
        }

        /// <summary>
        /// Transformerer givne WGS84 lon, lat til EN (med transformation)
        /// </summary>
        /// <param name="LonLat_deg"></param>
        /// <returns></returns>
        public EVector3D WGS84LonLat2EN_m(EVector3D LonLat_deg)
        {
            // The pipeline order is: shift into this datum, the stereographic scale check,
            // projection, then the round-trip check, which compares against the shifted lon/lat.
            // Null means the point was rejected.
            LonLat_deg = ForwardTransformation_deg(LonLat_deg);
            // The scale check runs on the shifted coordinates, before any projection is attempted.
            if (!conversionAllowedByMikkelsHack(LonLat_deg))
            {
                return null;
            }

            EVector3D xyz = _projLibConversion.LonLat2EN_m(LonLat_deg);
            // The projected point is kept only if projecting it back reproduces the shifted input.
            if (verifyProjection(xyz, LonLat_deg, false))
            {
                return xyz;
            }
            return null;
        }

        /// <summary>
        /// Shifts lon, lat from the datum of this system back to WGS84.
        /// </summary>
        /// <param name="LonLat_deg"></param>
        /// <returns></returns>
        public EVector2D ReverseTransformation_deg(EVector2D LonLat_deg)
        {
            return ReverseTransformation_deg(new EVector3D(LonLat_deg))?.to2D();
        }

        /// <summary>
        /// Shifts lon, lat from the datum of this system back to WGS84.
        /// </summary>
        /// <param name="LonLat_deg"></param>
        /// <returns></returns>
        public EVector3D ReverseTransformation_deg(EVector3D LonLat_deg)
        {
            // Mirrors ForwardTransformation_deg: without a bridge the input object is returned
            // unchanged, and the error code is ignored.
            if (_projLibTransformation != null)
            {
                int errCode = 0;
                LonLat_deg = _projLibTransformation.ReverseTransformation_deg(LonLat_deg, ref errCode);
            }
            return LonLat_deg;
        }

        /// <summary>
        /// Angive east, north -> wgs84 lat/lon
        /// </summary>
        /// <param name="en_m"></param>
        /// <returns></returns>
        public EVector2D EN2WGS84LonLat_deg(EVector2D en_m)
        {
            // Goes through the 3D overload and wraps its result.
            return new EVector2D(EN2WGS84LonLat_deg(new EVector3D(en_m)));
        }

        /// <summary>
        /// Angive east, north -> wgs84 lat/lon
        /// </summary>
        /// <param name="en_m"></param>
        /// <returns></returns>
        public EVector3D EN2WGS84LonLat_deg(EVector3D en_m)
        {
            // Uses the bridge's EN2LonLat rather than EN2LonLat_deg, which the round-trip check
            // and EN2LonLat_deg use. The result is then shifted back to WGS84, without any
            // round-trip or scale check.
            EVector3D retValue = _projLibConversion.EN2LonLat(en_m);
            return ReverseTransformation_deg(retValue);
        }

        public EVector2D LonLat2EN_m(EVector2D LonLat_deg)
        {
            return new EVector2D(LonLat2EN_m(new EVector3D(LonLat_deg)));
        }

        /// <summary>
        /// Projection only: no datum shift and no checks, so the input must already be in this
        /// system's datum, and NaN results pass through.
        /// </summary>
        public EVector3D LonLat2EN_m(EVector3D LonLat_deg)
        {
            EVector3D retValue = _projLibConversion.LonLat2EN_m(LonLat_deg);
            return retValue;
        }

        /// <summary>
        /// When IsWGS84 holds, no shift is applied even if a transformation bridge exists.
        /// Otherwise the forward shift is used when a bridge exists. No scale or round-trip checks
        /// are made.
        /// </summary>
        public EVector3D WGS84LonLat_deg2EN_mOld(EVector3D wgs84LonLat_deg)
        {
            int errCode = 0;
            // IsWGS84 uses the EPSG ellipsoid code when _rfs is set and the Alvetro ellipsoid flag
            // otherwise.
            if (IsWGS84)
            {
                // No transformation needed, just do native geodesy.
                return _projLibConversion.LonLat2EN_m(wgs84LonLat_deg);
            }

            // First transform from base WGS84 to local reference system
            EVector3D xyz = _projLibTransformation != null
                ? _projLibTransformation.ForwardTransformation_deg(wgs84LonLat_deg, ref errCode)
                : wgs84LonLat_deg;

            // Then convert to UTM.
            return _projLibConversion.LonLat2EN_m(xyz);
        }
        #endregion MovedFromBriefcalc

        #region HelperStuff
        /// <summary>
        /// Compute meridian convergence. The angle between grid north and table parallel.
        /// </summary>
        /// <param name="en_m"></param>
        /// <returns>Angle between grid north and table parallel in degrees.</returns>
        public double MeridianConvergenceEN_deg(EVector3D en_m)
        {
            // Converts the grid point to lon/lat in this system's datum with no datum shift, then
            // scales radians to degrees; e.g. 0.01 rad gives about 0.573°.
            return MeridianConvergenceEN_rad(en_m) * 180 / Math.PI;
        }

        /// <summary>
        /// Compute meridian convergence. The angle between grid north and table parallel.
        /// </summary>
        /// <param name="en_m"></param>
        /// <returns>Angle between grid north and table parallel in radians.</returns>
        public double MeridianConvergenceEN_rad(EVector3D en_m)
        {
            // Note: angles in radians
            return _projLibConversion.MeridianConvergence(EN2LonLat_deg(en_m));
        }

        /// <summary>
        /// Compute meridian convergence at specific lon, lat. The angle between grid north and table parallel.
        /// </summary>
        /// <param name="lon_deg"></param>
        /// <param name="lat_deg"></param>
        /// <returns>Angle between grid north and table parallel in degrees.</returns>
        public double MeridianConvergenceLonLat_deg(double lon_deg, double lat_deg)
        {
            // The bridge receives lon, lat and a zero height, and its radian result is scaled by
            // 180/π.
            return _projLibConversion.MeridianConvergence(new EVector3D(lon_deg, lat_deg, 0)) * 180 / Math.PI;
        }

        /// <summary>
        /// Compute point scale.
        /// </summary>
        /// <param name="en_m"></param>
        /// <returns>Scale factor at the coordinate.</returns>
        public double PointScaleFactorEN(EVector3D en_m)
        {
            // Converts the grid point to lon/lat in this system's datum first; no datum shift is
            // involved.
            var val = _projLibConversion.PointScaleFactor(EN2LonLat_deg(en_m));
            return val;
        }

        /// <summary>
        /// Compute point scale.
        /// </summary>
        /// <param name="LonLat_deg"></param>
        /// <returns>Scale factor at the coordinate.</returns>
        public double PointScaleFactorLL(EVector3D LonLat_deg)
        {
            // Also used by the stereographic scale-range check, which takes the absolute value of
            // this result.
            return _projLibConversion.PointScaleFactor(LonLat_deg);
        }
        #endregion HelperStuff


        // Bruges inden man kalder dem fra .Net
        public static SimpleGeodesy DefaultGeodesy()
        {
            // Initialises the definitions on every call, then uses the ReferenceSystem
            // constructor, so the result keeps its EPSG system and _rfs is set.
            Geodesy.init();
            return new SimpleGeodesy(ReferenceSystem.WGS84_UTM32N);
        }

        public EVector2D EN2LonLat_deg(EVector2D en_m)
        {
            return new EVector2D(EN2LonLat_deg(new EVector3D(en_m)));
        }

        /// <summary>
        /// Inverse projection only: no datum shift and no validity check, so NaN from the bridge
        /// reaches the caller.
        /// </summary>
        public EVector3D EN2LonLat_deg(EVector3D en_m)
        {
            EVector3D retValue = _projLibConversion.EN2LonLat_deg(en_m);
            return retValue;
        }
    }
    #endregion VeryExtensiveCriticalEditable_MostlyIgnore
}
