/*
 * Describes one axis of a coordinate system and works out where that axis sits in a coordinate
 * tuple. The constructor stores the given values, then maps the axis name, or the abbreviation
 * when the name is empty, to an index of 0, 1 or 2 through a fixed table of names. Names outside
 * the table fall back to the caller's one-based default order minus one.
 */
using Alvetro.MGeodesy.Definitions;
using System;

namespace Alvetro.MGeodesy.EPSG
{
    public class CoordinateSystemAxis : GeodesyObject, ICoordinateSystemAxis
    {
        private Unit _unit;
        /// <summary>
        /// Definition of axis orientation. This should be guessed from the axis name
        /// </summary>
        public string Orientation { get; set; }
        /// <summary>
        /// Definition of axis abbreviation. This shoul be guessed from the axis name / orientation
        /// </summary>
        public string Abbreviation { get; set; }
        /// <summary>
        /// Definition of axis order in the list (tradinitonaly 0=x, 1=y, 2=z)
        /// </summary>
        public int CoordinateOrder { get; set; }
        /// <summary>
        /// Unit of measurement to be used with this dimension
        /// </summary>
        public Unit Unit {
            get { return _unit; }
            set { _unit = value; }
        }

        /// <summary>
        /// The name must not be null, since its Length is read. With an empty name the abbreviation
        /// is used instead, and it must then not be null.
        /// </summary>
        public CoordinateSystemAxis(int code, string name, string orientation, string abbreviation, Unit unit, int defaultOrder)
        {
            Code = code;
            Name = name;
            Orientation = orientation;
            Abbreviation = abbreviation;
            Unit = unit;
            CoordinateOrder = DeriveCoordinateIndex(name.Length>0? name:abbreviation, defaultOrder);
        }

        /// <summary>
        /// Matches whole strings after lowercasing, so "Easting" and "EASTING" both give 0, while a
        /// name with extra words or spaces falls to the default.
        /// </summary>
        private int DeriveCoordinateIndex(string name, int defaultOrder) {
            switch (name.ToLower()) {
                case "starboard":
                case "crossline":
                case "local eastring":
                case "geodetic latitude":
                case "east":
                case "easting":
                case "westing":
                case "geocentric x":
                case "first local axis":
                case "topocentric east":
                case "plant east":
                case "bin grid i":
                case "platform east":
                case "spherical latitude":
                // The single-letter abbreviations are reached when the name is empty: "E" gives 0
                // here and "N" below gives 1.
                case "e":
                    return 0;
                case "local northing":
                case "platform north":
                case "second local axis":
                case "topocentric north":
                case "forward":
                case "geocentric y":
                case "bin grid j":
                case "geodetic longitude":
                case "north":
                case "northing":
                case "southing":
                case "plant north":
                case "inline":
                case "spherical longitude":
                case "n":
                    return 1;
                case "geocentric z":
                case "local height":
                case "third local axis":
                case "platform down":
                case "ellipsoidal height":
                case "topocentric height":
                case "depth":
                case "platform up":
                case "local depth":
                case "gravity-related height":
                    return 2;
                default:
                    // The default order counts from one, so an unlisted axis such as "Up" with
                    // defaultOrder 3 gets index 2.
                    return defaultOrder-1;
            }
        }
    }
}
