/*
 * Static helpers shared by command-line commands. They prepare output paths, match user surface
 * names to stored map names, and read CRS and external database paths from settings XML. They also
 * flip tile rows, write georeference side files, read flat XML parameters into fields by
 * reflection, log parameter objects, and load runlines and digitized lines. The class has no
 * fields, so no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.DBIO;
using Alvetro.GeneralObject;
using Alvetro.MGeodesy;
using Alvetro.SVProfiles;
using Alvetro.Utils;

namespace NaviModel
{
    public class CommandUtil
    {
        /// <summary>
        /// Creates the parent directory if it is missing. An existing file is deleted only when
        /// overwrite is true; otherwise the method throws before anything is written.
        /// </summary>
        public static void ensurePathReady(string fn, bool overwrite)
        {
            //create output directory if not existing
            string path = Path.GetDirectoryName(fn);
            // A bare file name has an empty directory part, and Directory.CreateDirectory rejects
            // an empty path, so this check is needed.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            if (File.Exists(fn))
            {
                //delete output file if allowed
                if (!overwrite)
                {
                    throw new Exception("File already exists, and overwrite was disabled in the settings file: " + fn);
                }
                else
                {
                    File.Delete(fn);
                }
            }
        }

        public static string translateSurfaceName(string surface, NaviModelBaseDB db)
        {           
            //Match a surface name to the naming used in the database.
            var fileNames = db.getAllSurfacesThatActuallyHaveTiles();
            return translateSurfaceName(surface, fileNames);
        }

        /// <summary>
        /// The method returns the matching list entry with its own casing and extension. For
        /// example, "Average.map" fails the exact pass. It then strips to "Average", which the
        /// alias table maps to "depth". That matches "depth" in the stripped list at index 0, so
        /// the result is "depth.map". A name that matches nothing, such as "foo.map", is returned
        /// unchanged.
        /// </summary>
        public static string translateSurfaceName(string surface, List<string> surfaceNames)
        {
            //first try matching without adding anything to the string (to support multi datalayer surfaces)
            int i = tryExact(surface, surfaceNames);
            if (i >= 0)
            {
                return surfaceNames[i];
            }

            //then try matching a surface name from an older version, where multi layers were not supported so there is no need for specifying the file extension
            i = tryExact(translateSurfaceAliases(removeMapExtension(surface)), surfaceNames.Select(k=>removeMapExtension(k)).ToList());
            // The index is valid for surfaceNames because the Select keeps the order and count of
            // the list.
            if (i >=0)
            {
                return surfaceNames[i];
            }

            // fallback to returning original surface name to support drag and drop of map files
            return surface;
        }

        /// <summary>
        /// Only whole names match, ignoring case. Any other name, including one that still has
        /// ".map", is returned as is.
        /// </summary>
        private static string translateSurfaceAliases(string surface)
        {
            //These are aliases for a subset of the map names that can be written to.
            if (surface.Equals("average", StringComparison.OrdinalIgnoreCase))
            {
                return "depth";
            }
            if (surface.Equals("minimum", StringComparison.OrdinalIgnoreCase))
            {
                return "min";
            }
            if (surface.Equals("maximum", StringComparison.OrdinalIgnoreCase))
            {
                return "max";
            }
            if (surface.Equals("stddev", StringComparison.OrdinalIgnoreCase))
            {
                return "std";
            }
            if (surface.Equals("density", StringComparison.OrdinalIgnoreCase))
            {
                return "count";
            }

            return surface;
        }

        /// <summary>
        /// The ".map" suffix is matched ignoring case, and its four characters are cut off. For
        /// example, "Depth.MAP" becomes "Depth".
        /// </summary>
        private static string removeMapExtension(string surface)
        {
            if (surface.EndsWithIgnoreCase(".map"))
            {
                return surface.Substring(0, surface.Length - 4);
            }

            return surface;
        }

        /// <summary>
        /// Returns the index of the first case-insensitive match, or -1. With duplicate names, the
        /// earliest one wins.
        /// </summary>
        private static int tryExact(string surface, List<string> v)
        {
            for (int i = 0; i < v.Count; ++i)
            {
                //matching with .map ending is for {Depth.Average(7)([0])} support
                if (v[i].EqualsIgnoreCase(surface))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns a comma-separated list of database file names ending in ".map". This suffix test
        /// is case-sensitive. It returns an empty string when there are none.
        /// </summary>
        public static string getAvailableSurfaces(NaviModelBaseDB db)
        {
            var surfaces = db.getFileNames()
                .Where(x => x.EndsWith(".map"))
                .ToList();
            var result = new StringBuilder();
            foreach (var surface in surfaces)
            {
                if (result.Length > 0)
                {
                    result.Append(", ");
                }
                result.Append(surface);
            }
            return result.ToString();
        }

        internal static SimpleGeodesy readGeodesy(XElement geodesyElement)
        {
            int epsg = -1;
            try
            {
                // If reading the attribute fails, epsg stays -1 and the message below reports a
                // missing CRS rather than a wrong one.
                epsg = geodesyElement.getAttributeInt("Destination/crs");
                return SimpleGeodesy.FromEPSG(epsg);
            }
            catch (Exception ex)
            {
                var x = "Wrong CRS definition (crs=" + epsg + ").";
                if (epsg == -1)
                {
                    x = "Missing CRS definition.";
                }
                throw new Exception(x + "The specification of a CRS as a EPSG code must be added as a crs attribute on the Destination element part of the Geodesy element, e.g. <Destination crs=\"3006\">...</Destination>", ex);
            }
        }

        internal static List<string> readExternalPathsFromDatabaseBlock(XElement databaseElement)
        {
            if (databaseElement == null)
            {
                return new List<string>();
            }
            string server = databaseElement.getAttributeString("SqlServer");
            string dbname =  databaseElement.getAttributeString("DatabaseName");
            return databaseElement.getIntegerList("BlockIds").Select(x=> "naviedit://" + server + ";" + dbname + ";" + x).ToList();
        }

        /// <summary>
        /// Mirrors a square, row-major tile of tilesize_px by tilesize_px values top to bottom, in
        /// place. Row i swaps with row size-1-i for i below size/2. Size 4 swaps rows 0↔3 and 1↔2.
        /// Size 5 swaps 0↔4 and 1↔3 and leaves row 2 alone. A null tile is ignored.
        /// </summary>
        public static void flipTileY(int[] tile, int tilesize_px)
        {
            if (tile == null)
            {
                return;
            }
            int m = tilesize_px / 2;
            for (int i = 0; i < m; ++i)
            {
                // a and b are the start offsets of the two rows. They advance together one column
                // per swap.
                int a = tilesize_px * i;
                int b = tilesize_px * ((tilesize_px - 1) - i);
                for (int j = 0; j < tilesize_px; ++j)
                {
                    int tmp = tile[a];
                    int tmp2 = tile[b];
                    tile[b++] = tmp;
                    tile[a++] = tmp2;
                }
            }
        }

        /// <summary>
        /// The origin is the centre of the extent. Cell counts convert the extent from metres to
        /// centimetres and divide by the cell size, truncating. For example, 10 m at 50 cm cells
        /// gives nx = 1000 / 50 = 20. The world file and the .prj are written beside imagefn.
        /// </summary>
        public static void writeGeoreferenceFiles(double e0_m, double n0_m, double e1_m, double n1_m, int cellSize_cm, SimpleGeodesy geo, string imagefn)
        {
            EVector2D origo = new EVector2D();
            origo.x = (e1_m + e0_m) * .5;
            origo.y = (n1_m + n0_m) * .5;
            int nx = (int)((e1_m - e0_m) * 100.0 / cellSize_cm);
            int ny = (int)((n1_m - n0_m) * 100.0 / cellSize_cm);
            Geometry.writeWorldFile(imagefn, origo, 0, cellSize_cm, nx, ny, 1);
            FileGeodesy.writePrj(imagefn, geo);
        }

        /// <summary>
        /// Logs the public fields, then the public properties, of the static type T as an aligned
        /// name = value table. A List&lt;string&gt; field gives one row per element with the name
        /// and "=" only on the first row, and an empty list gives no row. A string gives one row
        /// per trimmed line. Anything else gives a single row, showing "null" for null values.
        /// </summary>
        public static void LogParameters<T>(T parameters) where T : class
        {
            Type t = typeof(T);
            List<List<string>> cols = new List<List<string>>();
            foreach (var fi in t.GetFields().ToList())
            {
                var val = fi.GetValue(parameters);
                var list = val as List<string>;
                var text = val as string;
                if (list != null)
                {
                    for (int k = 0; k < list.Count; k++)
                    {
                        cols.Add(new List<string>() { k == 0 ? fi.Name : "", k == 0 ? "=" : "", list[k] });
                    }
                }
                else if (text != null)
                {
                    var lines = text.Trim().Split('\n');
                    for (int k = 0; k < lines.Length; k++)
                    {
                        cols.Add(new List<string>() { k == 0 ? fi.Name : "", "=", lines[k].Trim() });
                    }
                }
                else
                {
                    string s = (val == null) ? "null" : val.ToString();
                    cols.Add(new List<string>() { fi.Name, "=", s });
                }
            }

            foreach (var pi in t.GetProperties().ToList())
            {
                var val = pi.GetValue(parameters);
                string s = (val == null) ? "null" : val.ToString();
                cols.Add(new List<string>() { pi.Name, "=", s });
            }

            foreach (var txt in EUtil.formatTable(cols))
            {
                Log.message(txt.TrimEnd());
            }
        }

        /// <summary>
        /// Reads the parameters through CliSerializer using the same expose callback. It then logs
        /// them twice: once through CliSerializer under rootname and once as the reflected field
        /// table.
        /// </summary>
        public static T getAndLogParameter<T>(string xml_file, string rootname, Action<T, CliSerializer> expose) where T : class
        {
            T parameters = CliSerializer.getParameters<T>(xml_file, expose);
            CliSerializer.logParameters<T>(parameters, expose, rootname);
            CommandUtil.LogParameters<T>(parameters);
            return parameters;
        }

        /// <summary>
        /// Each public field of T must appear as a single-line &lt;name&gt;value&lt;/name&gt;
        /// element, matched by lower-cased name. All missing or unparsable fields are collected
        /// before failing. The thrown message then lists them along with an example command block.
        /// cmdname is used only in that example.
        /// </summary>
        public static T getParameters<T>(string xml_file, string cmdname) where T : class
        {
            var v = typeof(T).GetFields().ToList();
            T instance = Activator.CreateInstance<T>();
            List<string> errors = new List<string>();
            var xmlvals = getVals(File.ReadAllLines(xml_file));
            for (int i = 0; i < v.Count; i++)
            {
                string val;
                if (xmlvals.TryGetValue(v[i].Name.ToLower(), out val))
                {
                    try
                    {
                        setField<T>(v[i], val, instance);
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex.Message);
                    }
                }
                else
                {
                    errors.Add(v[i].Name + " parameter was not found");
                }
            }
            if (errors.Count > 0)
            {
                string csv = "Errors encountered reading parameters\n";
                csv += string.Join(", ", errors) + "\n";
                csv += "Example xml:\n";
                // A fresh instance makes the example show default values rather than the partly
                // filled ones.
                instance = Activator.CreateInstance<T>();
                csv += "<Command name = \"" + cmdname + "\">\n";

                foreach (var p in v)
                {
                    var des = p.GetValue(instance);
                    csv += "\t";
                    csv += "<" + p.Name + ">" + (des == null ? "" : des.ToString()) + "</" + p.Name + ">";
                    csv += "\n";
                }
                csv += "</Command>";
                throw new Exception(csv);
            }

            return instance;
        }

        /// <summary>
        /// The field type is chosen by its type name. Double and Int32 throw when EUtil.Parse
        /// fails, and strings are stored unchanged. Booleans are true only for "true", "yes" or
        /// "on" in any case, and any other text gives false. Fields of other types keep their
        /// default.
        /// </summary>
        private static void setField<T>(System.Reflection.FieldInfo fi, string val, T instance) where T : class
        {
            Type type = fi.FieldType;
            if (type.Name == "Double")
            {
                double a = 0;
                if (!EUtil.Parse(val, ref a, 1))
                {
                    throw new Exception(fi.Name + " could not be parsed as a number");
                }
                fi.SetValue(instance, a);
            }
            else if (type.Name == "Int32")
            {
                int i = 0;
                if (!EUtil.Parse(val, ref i, 1))
                {
                    throw new Exception(fi.Name + " could not be parsed as a number");
                }
                fi.SetValue(instance, i);
            }
            else if (type.Name == "String")
            {
                fi.SetValue(instance, val);
            }
            else if (type.Name == "Boolean")
            {
                string key = val.ToLower();
                bool b = key=="true" || key == "yes" || key =="on";
                fi.SetValue(instance, b);
            }
        }

        /// <summary>
        /// This is a line scanner, not an XML parser. Each trimmed line that starts with "&lt;" and
        /// is not a comment yields its tag name as the key and the text up to the matching closing
        /// tag on the same line as the value. Later lines overwrite earlier keys. Tags with
        /// attributes and empty values such as "&lt;A&gt;&lt;/A&gt;" are skipped.
        /// </summary>
        private static Dictionary<string, string> getVals(string[] v)
        {
            Dictionary<string, string> hash = new Dictionary<string, string>();
            for (int i = 0; i < v.Length; i++)
            {
                string s = v[i].Trim();
                if (s.StartsWith("<!--"))
                    continue;
                //<Heading>0</Heading>
                if (s.StartsWith("<"))
                {
                    int s1 = s.IndexOf('>');
                    if (s1 > 0)
                    {
                        // Tracing "<Heading>0</Heading>": '>' is at 8, so s1 becomes 9 and the key
                        // is Substring(1, 7), which is "Heading". The closing tag starts at 10, so
                        // the value is Substring(9, 1), which is "0".
                        s1++;
                        string key = s.Substring(1, s1 - 2);
                        int s2 = s.IndexOf("</" + key + ">");
                        if (s2 > s1)
                        {
                            string va = s.Substring(s1, s2 - s1);
                            hash[key.ToLower()] = va;
                        }
                    }
                }
            }
            return hash;
        }




        /// <summary>
        /// Only the first object in the runline file is used, cast to GRunline. The method returns
        /// null when the file has no objects.
        /// </summary>
        public static CurvedAxis loadRunline(string fn, double recordDistance_m)
        {
            foreach (var b in loadRunlineFromFile(fn).Objects)
            {
                return interpolateRunline((GRunline)b, recordDistance_m);
            }

            return null;
        }

        /// <summary>
        /// Splits the runline into points with a 0.05 partition argument and sets z to 0. It then
        /// resamples the points every recordDistance_m and pairs each resampled point with its KP
        /// on the same runline.
        /// </summary>
        public static CurvedAxis interpolateRunline(GRunline rr, double recordDistance_m)
        {
            List<ParamPoint3D> pts = new List<ParamPoint3D>();
            rr.Partition(pts, 0.05);
            var r = Geometry.interpolatePolyline(pts.Select(k=>new EVector3D(k.x, k.y, 0)).ToList(), recordDistance_m, false, false);
            List<double> kp = new List<double>(r.Count);
            foreach (var xyz in r)
            {
                double d = rr.PositionToKp(xyz.to2D()).KP;
                kp.Add(d);
            }
            return new CurvedAxis(r, kp);
        }

        public static RunlineContainer loadRunlineFromFile(string fn)
        {
            return NaviModel.Runline.RunlineLoader.load(fn);
        }

        /// <summary>
        /// The digitized line files are loaded in list order, and LocalGeometry.joinlines combines
        /// the resulting lines into one.
        /// </summary>
        public static List<EVector3D> lineFromDigitizedLines(List<string> fileNames)
        {
            var groups = loadDigitizedLines(fileNames);

            var r = LocalGeometry.joinlines(groups);
            return r;
        }

        private static List<List<EVector3D>> loadDigitizedLines(List<string> files)
        {
            List<List<EVector3D>> ret = new List<List<EVector3D>>();
            foreach (var fn in files)
            {
                var v =LocalGeometry.LoadDigitizedLine(fn);
                ret.Add(v);
            }

            return ret;
        }




    }
}
