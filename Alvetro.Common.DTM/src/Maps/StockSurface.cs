/*
 * Keeps a static table of the known stock surfaces. Each entry is a SurfaceInfo holding a display
 * name, map filename, integer scale, unit, type tag, three flags and a list of lowercase aliases.
 * The table is built on the first read of surfaceInfos and reused afterwards. getInfo lowercases a
 * name and compares it against each entry's aliases in table order, returning the first match or
 * null. getSurfaceFn and getHumaReadableSurfaceName return that entry's filename or display name,
 * or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Maps
{
    /// <summary>
    /// Functions related to the DTM MapDB's "stock" surfaces (things like the average depth, max depth, backscatter, etc.).
    /// </summary>
    public class StockSurface
    {
        // External constants names for stock surfaces:
        public const string Average = "Average";
        public const string Minimum = "Minimum";
        public const string Maximum = "Maximum";
        public const string Variance = "Variance";
        public const string Std = "Std";
        public const string Latest = "Latest";
        public const string Median = "Median";
        public const string Count = "Count";
        public const string RejectedCount = "Rejected count";
        public const string DeletedCount = "Deleted count";
        public const string FileCount = "File count";
        public const string Backscatter = "Backscatter";
        public const string BackscatterEqualized = "Backscatter Equalized";
        public const string Quality = "Quality";
        public const string TVU = "TVU";
        public const string THU = "THU";

        /// <summary>
        /// Describes one surface; every field is readonly, so only the contents of the aliases list
        /// can change after construction.
        /// </summary>
        public class SurfaceInfo
        {
            public readonly string humanname;
            public readonly string mapfn;
            public readonly int mapscale;
            public readonly string unit;
            public readonly string type;
            public readonly bool isgeometry;
            public readonly bool isremovable;
            public readonly bool isaddable;
            public readonly List<string> aliases = new List<string>();
            public SurfaceInfo(string humanname, string mapfn, int mapscale, string unit, string type, bool isgeometry, bool isremovable, bool isaddable, string[] aliases)
            {
                this.humanname = humanname;
                this.mapfn = mapfn;
                this.mapscale = mapscale;
                this.unit = unit;
                this.type = type;
                this.isgeometry = isgeometry;
                this.isremovable = isremovable;
                this.isaddable = isaddable;

                // The human name is a valid "alias"
                this.aliases.Add(humanname.ToLower());
                // The filename and the filename without its extension are aliases too, followed by
                // the extra aliases, all lowercased; for Std this gives "std", "std.map", "std",
                // "stdev" and "stddev", where the repeated entry does no harm to Contains.
                this.aliases.Add(mapfn.ToLower());
                this.aliases.Add(removeextension(mapfn).ToLower());
                this.aliases.AddRange(from k in aliases select k.ToLower());
            }
            /// <summary>
            /// Cuts at the last dot only: "depth.map" gives "depth", "a.b.map" gives "a.b", and a
            /// name with no dot comes back unchanged.
            /// </summary>
            static string removeextension(string fn)
            {
                // remove the extension, if any
                var i = fn.LastIndexOf('.');
                if (i == -1)
                    return fn;
                return fn.Substring(0, i);
            }
            /// <summary>
            /// Matching is case-insensitive because both the stored aliases and name are
            /// lowercased; name must be non-null, since ToLower is called on it.
            /// </summary>
            internal bool match(string name)
            {
                return aliases.Contains( name.ToLower() );
            }
        }


        /// <summary>
        /// Cache for the table; null until surfaceInfos is first read.
        /// </summary>
        static List<SurfaceInfo> _sis = null;
        /// <summary>
        /// List of known surfaces.  
        /// </summary>
        public static List<SurfaceInfo> surfaceInfos {
            get
            {
                if( _sis == null )
                {
                    _sis = buildSurfaceInfoMap();
                }
                return _sis;
            }
        }

        /// <summary>
        /// Linear scan in table order, so if two entries shared an alias the earlier one would be
        /// returned; unknown names give null.
        /// </summary>
        public static SurfaceInfo getInfo(string alias)
        {
            foreach (var a in surfaceInfos)
                if (a.match(alias))
                    return a;
            // not found
            return null;
        }

        /// <summary>
        /// Builds the table of known stock surfaces.
        /// </summary>
        static List<SurfaceInfo> buildSurfaceInfoMap()
        {
            var sis = new List<SurfaceInfo>();
            // Arguments are display name, filename, scale, unit, type tag, isgeometry,
            // isremovable, isaddable and extra aliases; most filenames come from each indexer's
            // s_MapFileName, so the table follows the indexers.
            sis.Add(new SurfaceInfo(Average, Indexers.AverageIndexer.s_MapFileName(), 100, "m", "$Z", true, false, true, new String[] {}));
            // isgeometry is true only for the five depth surfaces Average, Minimum, Maximum,
            // Latest and Median, and Average and Count are the only entries with isremovable
            // false.
            sis.Add(new SurfaceInfo(Minimum, Indexers.MinIndexer.s_MapFileName(), 100, "m", "$Z", true, true, true, new String[] {}));
            sis.Add(new SurfaceInfo(Maximum, Indexers.MaxIndexer.s_MapFileName(), 100, "m", "$Z", true, true, true, new String[] {}));
            sis.Add(new SurfaceInfo(Latest, Indexers.LatestIndexer.s_MapFileName(), 100, "m", "$Z", true, true, true, new String[] {}));
            sis.Add(new SurfaceInfo(Median, Indexers.MedianIndexer.s_MapFileName(), 100, "m", "$Z", true, true, true, new String[] {}));
            // Variance uses scale 10000 and unit "m2" while Std uses 1000 and "m"; Std also
            // answers to "stdev" and "stddev", and Count to "density".
            sis.Add(new SurfaceInfo(Variance, Indexers.VarianceIndexer.s_MapFileName(), 10000, "m2", "", false, true, true, new String[] {}));
            sis.Add(new SurfaceInfo(Std, Indexers.StdIndexer.s_MapFileName(), 1000, "m", "$Z", false, true, true, new String[] { "stdev", "stddev" }));
            sis.Add(new SurfaceInfo(Count, Indexers.CountIndexer.s_MapFileName(), 1, "", "", false, false, true, new String[] { "density" }));
            sis.Add(new SurfaceInfo(RejectedCount, Indexers.RejectedCountIndexer.s_MapFileName(), 1, "", "", false, true, true, new String[] {}));
            sis.Add(new SurfaceInfo(DeletedCount, Indexers.DeletedCountIndexer.s_MapFileName(), 1, "", "", false, true, true, new String[] {}));
            sis.Add(new SurfaceInfo(FileCount, Indexers.FileCountIndexer.s_MapFileName(), 1, "", "", false, true, true, new String[] {}));
            sis.Add(new SurfaceInfo(Backscatter, Indexers.BackscatterIndexer.s_MapFileName(), 1000, "", "", false, true, true, new String[] {}));
            sis.Add(new SurfaceInfo(BackscatterEqualized, Indexers.BackscatterEqualizedIndexer.s_MapFileName(), 1000, "", "", false, true, true, new String[] {})); 
            sis.Add(new SurfaceInfo(Quality, Indexers.QualityIndexer.s_MapFileName(), 1000, "", "", false, true, true, new String[] {}));
            // TVU and THU use literal filenames, scale 1000_000 and type tag "$XY", and are the
            // only entries with isaddable false.
            sis.Add(new SurfaceInfo(TVU, "TVU.map", 1000_000, "m", "$XY", false, true, false, new String[] {}));
            sis.Add(new SurfaceInfo(THU, "THU.map", 1000_000, "m", "$XY", false, true, false, new String[] {}));
            return sis;
        }

        /// <summary>
        /// Returns null for an unrecognised name rather than throwing.
        /// </summary>
        public static string getSurfaceFn(string alias)
        {
            var si = getInfo(alias);
            if (si == null)
                return null;
            return si.mapfn;
        }
        /// <summary>
        /// Same lookup as getSurfaceFn but returns the display name, so "depth" resolves through
        /// the Average entry's extension-less filename and gives "Average".
        /// </summary>
        public static string getHumaReadableSurfaceName(string alias)
        {
            var si = getInfo(alias);
            if (si == null)
                return null;
            return si.humanname;
        }
    }
}
