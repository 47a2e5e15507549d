/*
 * Static helpers with four jobs: look up names and GUIDs in lists of pairs, turn enum members into
 * their Description texts and back, map projection types, and copy the data model's reference
 * system into a MOVE3 configuration. The pair lookups scan the whole list, count the matches and
 * return the first match in list order. The enum helpers read DescriptionAttribute through
 * reflection and fall back to the member name when a member has none.
 * UpdateMove3GeodesyFromNaviModelGeodesy uses AlvetroProjectionToMove3Projection, which relies on
 * the UTM name tests. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Alvetro;
using Alvetro.MGeodesy.Definitions;
using MOVE3COMLib;

namespace NaviModel.MOVE3.Helper
{
    public class Move3Helper
    {
        /// <summary>
        /// Returns the name of the first pair whose GUID equals guid, or an empty string when none
        /// does; numberOfNamesFound gets the total number of matches, so two pairs with that GUID
        /// give a count of 2 and the earlier name.
        /// </summary>
        public static string GetNameFromGuid(Guid guid, List<Tuple<Guid, string>> tupleList, out int numberOfNamesFound)
        {
            List<Tuple<Guid, string>> tupleFound = tupleList.FindAll(x => x.Item1.Equals(guid));
            numberOfNamesFound = tupleFound.Count;
            if (tupleFound.Count > 0)
                return tupleFound.First().Item2;
            return string.Empty;
        }

        /// <summary>
        /// Works like GetNameFromGuid in reverse, but compares names ordinally and
        /// case-sensitively, so "P1" and "p1" differ; with no match it returns Guid.Empty and a
        /// count of 0.
        /// </summary>
        public static Guid GetGuidFromName(string name, List<Tuple<Guid, string>> tupleList, out int numberOfGuidsFound)
        {
            List<Tuple<Guid, string>> tupleFound = tupleList.FindAll(x => string.Compare(x.Item2, name, StringComparison.Ordinal) == 0);
            numberOfGuidsFound = tupleFound.Count;
            if (tupleFound.Count > 0)
                return tupleFound.First().Item1;
            return Guid.Empty;
        }

        /// <summary>
        /// Tells whether the name stored with the point's GUID in tupleList differs from the
        /// point's own name. When it differs, newPointTuple receives the list's first pair for that
        /// GUID; otherwise newPointTuple stays (Guid.Empty, empty string). The GUID must be in the
        /// list, or an ArgumentException is thrown.
        /// </summary>
        public static bool PointNameGuidIsDirty(Tuple<Guid, string> pointTuple, List<Tuple<Guid, string>> tupleList, out Tuple<Guid, string> newPointTuple)
        {
            newPointTuple = new Tuple<Guid, string>(Guid.Empty, string.Empty);
            List<Tuple<Guid, string>> tupleFound = tupleList.FindAll(x => x.Item1.CompareTo(pointTuple.Item1) == 0);

            if (tupleFound.Count > 0)
            {
                Tuple<Guid, string> firstTupleFound = tupleFound.First();
                if (string.Compare(pointTuple.Item2, firstTupleFound.Item2, StringComparison.Ordinal) != 0)
                {
                    newPointTuple = firstTupleFound;
                    return true;
                }
                return false;
            }
            throw new ArgumentException("The point tuple GUID must exist in list of available Survey Points due to precondition.", nameof(pointTuple));
        }

        /// <summary>
        /// Builds (text, integer) pairs in the order Enum.GetValues yields them, which is sorted by
        /// underlying value; the text is the member's Description, or its name if it has none. The
        /// BaseType test rejects a non-enum T at run time, because the generic parameter has no
        /// constraint.
        /// </summary>
        public static List<KeyValuePair<string, int>> GetEnumValuesAndDescriptionList<T>()
        {
            if (typeof(T).BaseType != typeof(Enum))
                throw new ArgumentException("Type T is not System.Enum");

            List<KeyValuePair<string, int>> enumValuesDescriptionList = new List<KeyValuePair<string, int>>();
            foreach (Object value in Enum.GetValues(typeof(T)))
            {
                var attrib = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                // The (int) unboxing cast succeeds only for enums whose underlying type is int;
                // any other underlying type throws InvalidCastException.
                enumValuesDescriptionList.Add(new KeyValuePair<string, int>((attrib.Length > 0) ? attrib[0].Description : value.ToString(), (int)value));
            }
            return enumValuesDescriptionList;
        }

        
        /// <summary>
        /// Uses the same traversal and fallback as GetEnumValuesAndDescriptionList but keeps only
        /// the texts, so index i lines up with the i-th value in ascending value order.
        /// </summary>
        public static List<string> GetEnumDescriptionList<T>()
        {
            if (typeof(T).BaseType != typeof(Enum))
                throw new ArgumentException("Type T is not System.Enum");

            List<string> enumDescriptionList = new List<string>();
            foreach (Object value in Enum.GetValues(typeof(T)))
            {
                var attrib = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                enumDescriptionList.Add((attrib.Length > 0) ? attrib[0].Description : value.ToString());
            }
            return enumDescriptionList;
        }
        
        public static string GetDescriptionFromEnumValue(Enum value)
        {
            DescriptionAttribute attribute = value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .SingleOrDefault() as DescriptionAttribute;
            // A member without a Description yields its plain name, so a member Foo with no
            // attribute gives "Foo".
            return attribute?.Description ?? value.ToString();
        }
        
        /// <summary>
        /// Scans T's public fields for a Description equal to description, using case-sensitive
        /// string equality. With no match it returns default(T), which is the member with value 0,
        /// or just 0 if no member has that value. If two members share the same Description,
        /// SingleOrDefault throws InvalidOperationException.
        /// </summary>
        public static T GetEnumValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            if (!type.IsEnum) throw new ArgumentException();
            var field = type.GetFields()
                .SelectMany(f => f.GetCustomAttributes(typeof(DescriptionAttribute), false), (f, a) => new { Field = f, Att = a }).Where(a => ((DescriptionAttribute)a.Att).Description == description)
                .SingleOrDefault();
            return field == null ? default(T) : (T)field.Field.GetRawConstantValue();
        }

        /// <summary>
        /// Finds enumItem among the declared values by comparing ToString texts. A value with no
        /// named member, such as (T)99 whose text is "99", matches nothing and returns an empty
        /// string.
        /// </summary>
        public static string GetEnumDescription<T>(T enumItem)
        {
            if (typeof(T).BaseType != typeof(Enum))
                throw new ArgumentException("Type T is not System.Enum");
            
            foreach (Object value in Enum.GetValues(typeof(T)))
            {
                if (string.Compare(value.ToString(), enumItem.ToString(), StringComparison.Ordinal) == 0)
                {
                    var attrib = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                    return attrib.Length > 0 ? attrib[0].Description : value.ToString();
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Runs a case-sensitive prefix and suffix test on a projection name: "UTM31N" counts as
        /// north, while "utm31N" does not. The name must not be null.
        /// </summary>
        public static bool IsUtmNorth(string name)
        {
            if (name.StartsWith("UTM") && name.EndsWith("N"))
                return true;
            return false;
        }
        
        /// <summary>
        /// Works like IsUtmNorth but requires a trailing "S", so "UTM33S" is south.
        /// </summary>
        public static bool IsUtmSouth(string name)
        {
            if (name.StartsWith("UTM") && name.EndsWith("S"))
                return true;
            return false;
        }
        
        /// <summary>
        /// Maps a projection type onto the COM library's projection enum. Transverse Mercator is
        /// split by name: "UTM32N" becomes UTM_NORTH, "UTM32S" becomes UTM_SOUTH, and any other
        /// name becomes plain TM. The north test runs first, so it wins when both tests could
        /// apply.
        /// </summary>
        public static move3ProjectionType AlvetroProjectionToMove3Projection(Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection alvetroProjection)
        {
            switch (alvetroProjection.ProjectionType)
            {
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.TRANSVERSE_MERCATOR:
                    if (IsUtmNorth(alvetroProjection.Name))
                        return move3ProjectionType.cProjectionUTM_NORTH;
                    if (IsUtmSouth(alvetroProjection.Name))
                        return move3ProjectionType.cProjectionUTM_SOUTH;
                    return move3ProjectionType.cProjectionTM;
                // Both the oblique and the polar stereographic types collapse to the same generic
                // STEREOGRAPHIC value.
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.OBLIQUE_STEREOGRAPHIC:
                    return move3ProjectionType.cProjectionSTEREOGRAPHIC;
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.AZIMUTHAL_EQUIDISTANT:
                    return move3ProjectionType.cProjectionLOCAL;
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.POLAR_STEREOGRAPHIC:
                    return move3ProjectionType.cProjectionSTEREOGRAPHIC;
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.UTM_NORTH:
                    return move3ProjectionType.cProjectionUTM_NORTH;
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.UTM_SOUTH:
                    return move3ProjectionType.cProjectionUTM_SOUTH;
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.GAUSS_KRUEGER:
                    return move3ProjectionType.cProjectionGAUSS_KRUGER;
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.RD_STEREOGRAPHIC:
                    return move3ProjectionType.cProjectionRD;
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL:
                    return move3ProjectionType.cProjectionLAMBERT2;
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL_ONE:
                    return move3ProjectionType.cProjectionLAMBERT1;
                // These types get LOCAL, as does azimuthal equidistant above.
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.LOCAL:
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.ALBERS:
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.EQUAL_AREA:
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.EQUIDISTANT_CONIC:
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.EQUIRECTANGULAR:
                case Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroProjection.ProjectionTypes.MERCATOR:
                    return move3ProjectionType.cProjectionLOCAL;
            }
            // Any projection type not named in the switch falls through to NONE.
            return move3ProjectionType.cProjectionNONE;
        }
    
        /// <summary>
        /// Overwrites config's ellipsoid and projection settings with the data model's reference
        /// system. The ellipsoid is always marked user-defined, so the explicit name, inverse
        /// flattening and semi-major axis take effect instead of a built-in ellipsoid. Easting,
        /// northing and scale are copied unchanged.
        /// </summary>
        public static void UpdateMove3GeodesyFromNaviModelGeodesy(Move3Config config, DataModel dataModel)
        {
            AlvetroReferenceSystem alvetroReferenceSystem = dataModel.GetGeodesy().GetAlvetroReferenceSystem();
            AlvetroReferenceSystem.AlvetroProjection alvetroProj = alvetroReferenceSystem.Projection;
            AlvetroReferenceSystem.AlvetroDatumShift alvetroDatum = alvetroReferenceSystem.DatumShift;
            AlvetroReferenceSystem.AlvetroEllipsoid alvetroEllipsoid = alvetroReferenceSystem.Ellipsoid;
            
            config.Ellipsoid = move3EllipsoidType.cEllipsoidUSER;
            config.EllipsoidName = alvetroEllipsoid.Name;
            config.InverseFlattening = alvetroEllipsoid.InverseFlattening;
            config.SemiMajorAxis = alvetroEllipsoid.SemiMajor;
            config.SemiMajorAxis = alvetroEllipsoid.SemiMajor;
            config.UserProjectionName = alvetroProj.Name;
            // The projection type is derived by name and type through
            // AlvetroProjectionToMove3Projection, so a TM projection named "UTM31N" is written as
            // UTM_NORTH.
            config.Projection = AlvetroProjectionToMove3Projection(alvetroProj);
            config.FalseEasting = alvetroProj.Easting;
            config.FalseNorthing = alvetroProj.Northing;
            config.ProjectionScaleFactor = alvetroProj.Scale;
            // Angles in the model are in degrees and are written as radians; for example, 52° ×
            // π/180 ≈ 0.9076 rad.
            config.OriginLatitude = alvetroProj.Latitude * (Math.PI / 180.0);
            config.OriginLongitude = alvetroProj.Longitude * (Math.PI / 180.0);
            config.StandardParallel1 = alvetroProj.FirstParallel * (Math.PI / 180.0);
            config.StandardParallel2 = alvetroProj.SecondParallel * (Math.PI / 180.0);
        }
        
        /// License check
        public static bool HasValidMove3License()
        {
            // Reads the dongle permissions for all keys, passing the application's startup folder,
            // and returns only the MOVE3 flag from the result.
            var alvetroDongleLic = AlvetroLock.GetDonglePermissionsForAllKeys(System.Windows.Forms.Application.StartupPath);
            return alvetroDongleLic.MOVE3;
        }
    }
}
