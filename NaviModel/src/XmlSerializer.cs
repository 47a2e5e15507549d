/*
 * Binds command parameters to an XML tree in both directions, so one expose delegate can either
 * fill a parameter object from a task file or write that object back out as XML. In load mode each
 * typed method formats the current value as a default string, sends it through AttributeString to
 * be replaced by the XML text if found, and then parses it back. In save mode the same call writes
 * the formatted value into a new "Command" element. Paths are slash-separated element names ending
 * in an attribute or child name, and "|" separates alternatives: load tries them in order, save
 * writes only the first. Static helpers expand file and folder lists and edit XML files, and
 * CliSerializerQuickTest loads small inline documents and returns true only when every check
 * holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Alvetro.Utils;
using System.Linq;
using Alvetro.Common.Utils;
using System.Globalization;
using System.Text;
using Alvetro.Common.DTM;
using Alvetro.Common.BasicStructure;
using System.Xml;

namespace NaviModel
{
    /// <summary>
    /// Bruges til at serialisere command-line parametre til eller fra xml filer
	/// </summary>
	public class CliSerializer
	{
        /// <summary>
        /// Element that all paths are resolved against: the "Command" child of an NMCLITask wrapper
        /// when Load finds one, otherwise the document root.
        /// </summary>
        XElement root;
        /// <summary>
        /// Selects the direction of every Attribute* call; save is just its negation, so an
        /// instance is either a reader or a writer, never both.
        /// </summary>
        public bool load;
        bool save { get { return !load; } }

        /// <summary>
        /// Its directory is the base for relative entries in FileList. CreateNew leaves it null,
        /// which only the save path tolerates.
        /// </summary>
        string xml_file;

        public static CliSerializer Load(string xml_file, Action<string> errorLogMethod)
        {
            var doc = XDocument.Load(xml_file);
            // getRoot unwraps the NMCLITask/Command envelope that getLines produces, so a logged
            // parameter dump can be loaded again as a task file.
            var cs = new CliSerializer() { error = errorLogMethod, load = true, root = getRoot(doc), xml_file = xml_file };
            return cs;
        }
        public static CliSerializer LoadFromXml(string file, string xmltext, Action<string> errorLogMethod)
        {
            var doc = XDocument.Parse(xmltext);
            // Unlike Load, no unwrapping is done; the parsed root is used as is. The file name
            // serves only to resolve relative file lists.
            var cs = new CliSerializer() { error = errorLogMethod, load = true, root = doc.Root, xml_file = file};
            return cs;
        }

        private static XElement getRoot(XDocument originalroot)
        {
            // Falls back to the document root when the wrapper is absent or has no Command child,
            // so plain command files load as well.
            if (originalroot.Root.Name == "NMCLITask")
            {
                var newroot = originalroot.Root.getElement("Command", true);
                if (newroot != null)
                    return newroot;
            }
            return originalroot.Root;
        }

        public static CliSerializer CreateNew()
        {
            var cs = new CliSerializer()
            {
                root = new XElement("Command"),
                load = false,
            };
            return cs;
        }

        public static void logParameters<T>(T p, Action<T, CliSerializer> expose, string rootname)
        {
            // Runs the same expose delegate used for loading, but against a fresh writer, so the
            // log shows exactly the parameters that a task file would hold.
            var traceCS = CliSerializer.CreateNew();
            expose.Invoke(p, traceCS);
            Log.message(traceCS.getLines(rootname));
        }

        public static T getParameters<T>(string xml_file, Action<T, CliSerializer> expose)
        {
            try
            {
                // T needs a public parameterless constructor; its field defaults are what survives
                // for any value missing from the file.
                var p = Activator.CreateInstance<T>();
                var root = CliSerializer.Load(xml_file, Log.error);
                expose.Invoke(p, root);
                return p;
            }
            catch (Exception e)
            {
                // Wraps every failure (missing file, bad XML, errors thrown by expose) with the
                // file name, keeping only the inner message.
                throw new Exception("Couldn't parse command file " + xml_file + ", " + e.Message);
            }
        }
        /// <summary>
        /// No-op by default, so writers made by CreateNew discard warnings.
        /// </summary>
        private Action<string> error = delegate (string s) { };

        private CliSerializer() { }

        public void AttributeGeodesy(string path, ref Alvetro.MGeodesy.SimpleGeodesy val)
        {
            // Stays 0 on load if neither path is found or the text isn't an integer, and that 0 is
            // then handed to FromEPSG.
            int epsg = 0;
            if (save)
                epsg = val.GetAlvetroReferenceSystem().RefSystemEpsg.Value;

            var p1 = path + "/Destination/crs";
            var p2 = path + "/Destination/Projection/epsg";
            // On load "crs" is tried before "Projection/epsg"; on save only the "crs" path is
            // written.
            AttributeInt(p1 + "|" + p2, ref epsg);

            if (load)
                val = Alvetro.MGeodesy.SimpleGeodesy.FromEPSG(epsg);
        }

        public void AttributeBool(string path, ref bool val)
        {
            // In load mode this string is the default kept when the value is missing, so a missing
            // entry leaves val unchanged.
            string value = val ? "yes" : "no";
            AttributeString(path, ref value);
            if (load)
            {
                var xhandling = value.ToLower();
                // Case-insensitive; only "yes" and "true" give true, so "1" or "on" read as false.
                val = xhandling == "yes" || xhandling == "true";
            }
        }

        public void DoubleWithXY(string path, ref double value_m)
        {
            // The " m" suffix makes the saved value carry its unit; the quick test expects "200
            // cm" to load as 2.
            string value = value_m.ToString(CultureInfo.InvariantCulture) + " m";
            AttributeString(path, ref value);
            if (load)
                EUtil.ParseDistance(value, ref value_m);
        }

        public void AttributeDouble(string path, ref double val)
        {
            string value = val.ToString(CultureInfo.InvariantCulture);
            AttributeString(path, ref value);
            if (load)
            {
                // Lets decimal commas through: "3,5" becomes "3.5" and parses as 3.5. A comma
                // meant as a thousands separator is turned into a decimal point as well.
                value = value.Replace(',', '.');
                double d;
                if (double.TryParse(value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                {
                    // On a failed parse val keeps its previous value and only a warning is raised.
                    val = d;
                }
                else
                    error("Warning: Couldn't interpret " + path + " as a number, reverting to default value " + value);
            }
        }
        public void Double(string path, ref double d, string unit)
        {
            string value = d.ToString(CultureInfo.InvariantCulture) + " " + unit;
            AttributeString(path, ref value);
            // The default string carries the given unit, so a missing entry parses back to the old
            // value of d.
            if (load)
                EUtil.Parse(value, ref d, 1, unit);
        }
        /// <summary>
        /// Load only: nothing is written in save mode. Entries are appended, so files must already
        /// be a list and keeps what it held.
        /// </summary>
        public void NeBlocks(string DatabasePath, ref List<string> files)
        {
            if (load)
            {
                List<string> xfiles = CommandUtil.readExternalPathsFromDatabaseBlock(root.getElement(DatabasePath, false));
                files.AddRange(xfiles);
            }
        }

        public void FileList(string path, ref List<string> files)
        {
            // A null list becomes an empty string, so callers may pass null; on load the list
            // reference is replaced, not appended to.
            string value = getFileListingString(files);
            AttributeString(path, ref value);
            if (load)
            {
                // loadstring has already trimmed each line; the extra trim and the filter drop
                // blank lines left by the joined default.
                var filesList = value.Split('\n')
                    .Select(k => k.Trim())
                    .Where(k => k != "")
                    .ToList();
                // Relative entries resolve against the XML file's folder: "BB.xyz" in
                // c:\some\path\file.xml becomes c:\some\path\BB.xyz. When the entry is missing,
                // the old list is kept as the default and resolved the same way.
                combineRelativeFiles(xml_file, filesList);
                files = filesList;
            }
        }

        private static string getFileListingString(List<string> v)
        {
            if (v == null)
                return "";
            return string.Join("\n", v);
        }

        private static void combineRelativeFiles(string xml_file, List<string> v)
        {
            string working_dir = Path.GetDirectoryName(xml_file);
            for (int i = 0; i < v.Count; i++)
                v[i] = PathTool.getAbsolutePath(working_dir, v[i]);
        }

        public void AttributeInt(string path, ref int val)
        {
            string value = val.ToString(CultureInfo.InvariantCulture);
            AttributeString(path, ref value);
            int d;
            // A missing or non-integer value leaves val untouched, and unlike AttributeDouble no
            // parse warning is raised.
            if (load && int.TryParse(value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                val = d;
        }

        public void AttributeString(string path, ref string val)
        {
            if (load)
            {
                loadstring(path, ref val);
                return;
            }
            // Only the first alternative is written, so reading back tries the preferred spelling
            // first.
            savestring(path.Split('|')[0], ref val);
        }

        private void loadstring(string path, ref string val)
        {
            // probe the given path for an attribute, could be distributed in several paths. 
            var paths1 = path.Split('|');
            foreach (var p in paths1)
            {
                // The part before the last separator picks the element and the last part names the
                // value inside it; a single name such as "P" gives an empty element path, which
                // resolves to root.
                var szPath = Path.GetDirectoryName(p);
                var szName = Path.GetFileName(p);
                var xAttributeHolder = GetElement(szPath, false);
                if (xAttributeHolder != null)
                {
                    // The first alternative whose element and value both exist wins; later ones
                    // are not consulted.
                    var a = xAttributeHolder.getAttributeString(szName);
                    if (a != null)
                    {
                        // Removes the indentation that multi-line XML text picks up: each line is
                        // trimmed and rejoined with '\n', so a listing under <GG> becomes
                        // "BB.xyz\nCC.xyz".
                        var lines = a.Trim().Split('\n');
                        var sb = new StringBuilder();
                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (i > 0) sb.Append('\n');
                            sb.Append(lines[i].Trim());
                        }

                        val = sb.ToString();
                        return;
                    }
                }
            }
            // When no alternative matches, the caller's formatted default stays in val (null
            // becomes ""), and one warning is raised naming the first alternative.
            if (val == null) val = "";
            error("Warning: Couldn't get value " + paths1[0] + " from xml, reverting to default value " + val + ".");
        }

        private void savestring(string path, ref string val)
        {
            // Creates every missing level, so writing "Model/path" builds <Model><path>; values
            // are stored as element text, never as attributes.
            var xml = GetElementNow(path, true);
            if (val == null) val = "";
            xml.Value = val;
        }

        private XElement GetElement(string path, bool create)
        {
            // Alternatives are tried in order and the first path that resolves is returned.
            var paths = path.Split('|');
            foreach (var lvl in paths)
            {
                var element = GetElementNow(lvl, create);
                if (element != null)
                    return element;
            }
            return null;
        }

        private XElement GetElementNow(string path, bool create)
            {
                // An empty path stands for the root itself, which is how a bare name is looked up
                // directly under it.
                if (path =="")
                {
                    return root;
                }
                // Backslashes are normalised because Path.GetDirectoryName in loadstring may
                // return them as separators.
                var t = path.Replace("\\","/").Split('/');
                var xml = root;
                var oldxml = root;
                for (int i = 0; i < t.Length; i++)
                {
                    var txt = t[i];
                    oldxml = xml;
                    // Names match case-insensitively and the first matching child is taken, so
                    // "tal" finds <Tal>; a duplicate sibling after it is never reached.
                    xml = oldxml.Elements().FirstOrDefault(x1 => x1.Name.LocalName.Equals(txt, StringComparison.OrdinalIgnoreCase));
                    if (xml == null)
                    {
                        if (create) 
                        {
                            // New levels use the caller's spelling, which is why save writes
                            // exactly the first alternative as given.
                            xml = new XElement(t[i]);
                            oldxml.Add(xml);
                        }
                        else return null;
                    }
                }
                return xml;
            }

        internal string[] getLines(string commandname)
        {
            var logsteam = new MemoryStream();
            var sw = new StreamWriter(logsteam);
            // The root is also moved under the NMCLITask wrapper below, which is the shape getRoot
            // unwraps.
            root.SetAttributeValue("name", commandname);

            XElement parent = new XElement("NMCLITask");
            parent.SetAttributeValue("name", commandname);
            parent.SetAttributeValue("logKeyword", commandname);
            parent.SetAttributeValue("output", "");
            parent.Add(root);
            XDocument xdoc = new XDocument();
            xdoc.Add(parent);

            xdoc.Save(sw);
            logsteam.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(logsteam);
            var l = new List<string>(); 
            while (true)
            {
                var line = sr.ReadLine();
                if (line == null) break;
                // Only the XML declaration on the very first line is skipped; every later line is
                // kept.
                if (l.Count == 0)
                    if (line.StartsWith("<?xml"))
                        continue;
                l.Add(line);
            }
            return l.ToArray();
        }


        public static List<string> getStringList(string xmlstring)
        {
            var r = new List<string>();
            var strings = xmlstring.Split('\n');
            foreach (var _s in strings)
            {
                var s = _s.Trim();
                // Surrounding whitespace and then double quotes are stripped, so a line `
                // "C:\data dir"  ` yields C:\data dir; blank lines are dropped.
                s = s.Trim('"');
                if (!string.IsNullOrEmpty(s))
                    r.Add(s);
            }
            return r;
        }

        public static List<string> collectFiles(string list_of_files_and_folders, string searchPattern)
        {
            return collectFiles(CliSerializer.getStringList(list_of_files_and_folders), searchPattern);
        }

        public static List<string> collectFiles(List<string> list_of_files_and_folders, string searchPattern)
        {
            var fileList = new List<string>();
            foreach (var item in list_of_files_and_folders)
                try
                {
                    // A directory is searched recursively for the pattern, while a plain file is
                    // added whatever its extension.
                    if (Directory.Exists(item))
                        collectFiles(item, fileList, searchPattern);

                    if (File.Exists(item))
                        fileList.Add(item);
                }
                catch (Exception) { } 
            return fileList;
        }

        private static void collectFiles(string dir, List<string> files, string searchPattern)
        {
            // Files at this level come before those of subfolders, which are walked depth first.
            files.AddRange(Directory.GetFiles(dir, searchPattern));
            string[] subDirs = Directory.GetDirectories(dir);
            foreach (string subDir in subDirs)
                CliSerializer.collectFiles(subDir, files, searchPattern);
        }

        public static void RemoveElementFromXMLDoc(string projectFileName, string tag)
        {
            XmlDocument xDoc = new XmlDocument();
            // Null resolver keeps Load from fetching external DTDs or entities.
            xDoc.XmlResolver = null;
            xDoc.Load(projectFileName);

            // Only the first element with that name anywhere in the document is removed, and the
            // file is rewritten only when one is found.
            XmlNode xNode = xDoc.SelectSingleNode("//" + tag);
            if (xNode != null)
            {
                xNode.ParentNode.RemoveChild(xNode);
                xDoc.Save(projectFileName);
            }
        }

        public void AttributeImagingSeries(string tag, ref List<CliImageSeries.ImagingSeries> imagingSeries)
        {
            // These wrappers hand the root and the current direction to the dedicated serializers,
            // so complex blocks follow the same load/save switch.
            CliImageSeries.SerializeImagingSeries(this.root, this.load, tag, ref imagingSeries);
        }

        public void AttributeEvents(string tag, ref List<CliEventCollection.EventCollection> eventCollections)
        {
            CliEvents.SerializeEvents(this.root, this.load, tag, ref eventCollections);
        }

        public void AttributeDTMFilters(string tag, ref nmcli.DTMFilters filters)
        {
            nmcli.CliDTMScanFilter.SerializeFilters(this.root, this.load, tag, ref filters);
        }

        public void AttributeExistingProject(string tag, ref NaviModel.ExistingProject existingProject)
        {
            CliExistingProject.SerializeExistingProject(this.root, this.load, tag, ref existingProject);
        }
    }
        

    /// <summary>
    /// Each check loads inline XML with a collector for warnings and combines its conditions with
    /// bitwise AND, so every condition is evaluated and one failure makes the result false.
    /// </summary>
    public class CliSerializerQuickTest
    {
        // not an r-2.1 xml task file
        public static bool FileList()
        {
            List<string> errors = new List<string>();
            List<string> lines = new List<string>();
            lines.Add("<CreateDTM>");
            lines.Add("  <FF>");
            lines.Add("    <GG>");
            lines.Add("      BB.xyz");
            lines.Add("      CC.xyz");
            lines.Add("    </GG>");
            lines.Add("  </FF>");
            lines.Add("</CreateDTM>");


            CliSerializer cs =  CliSerializer.LoadFromXml(@"c:\some\path\file.xml", string.Join("\n", lines), k => errors.Add(k));

            List<string> output = null;
            // output starts as null, which getFileListingString turns into an empty default; the
            // two indented lines resolve against c:\some\path.
            cs.FileList("FF/GG", ref output);
            return
                (1 &
                (errors.Count == 0 ? 1 : 0) &
                (output.Count == 2 ? 1 : 0) &
                (output[0] == @"c:\some\path\BB.xyz" ? 1 : 0) &
                (output[1] == @"c:\some\path\CC.xyz" ? 1 : 0)) != 0
                ;
        }

        public static bool String_FromAlternativePath()
        {
            List<string> errors = new List<string>();
            List<string> lines = new List<string>();
            lines.Add("<CreateDTM>");
            lines.Add("  <Input>");
            lines.Add("    <dbfile>AA</dbfile>");
            lines.Add("  </Input>");
            lines.Add("</CreateDTM>");

            CliSerializer cs = CliSerializer.LoadFromXml(@"c:\temp\aa\bb.xml", string.Join("\n", lines), k => errors.Add(k));

            string output = null;
            // "dbfile" is looked up directly under root first, misses there, then "Input/dbfile"
            // gives "AA" without a warning.
            cs.AttributeString("dbfile|Input/dbfile", ref output);
            return
                (1 &
                (errors.Count == 0 ? 1 : 0) &
                (output == "AA" ? 1 : 0)) != 0
                ;
        }
        public static bool Double_FromAlternativePath()
        {
            List<string> errors = new List<string>();
            var lines = new string[]{
                "<CreateDTM>",
                "  <Input>",
                "    <number>3</number>",
                "  </Input>",
                "</CreateDTM>",
            };

            CliSerializer cs = CliSerializer.LoadFromXml(@"c:\temp\aa\bb.xml", string.Join("\n", lines), k => errors.Add(k));

            double output = 0;
            cs.AttributeDouble("dbfile|Input/number", ref output);
            return
                (1 &
                (errors.Count == 0 ? 1 : 0) &
                (output == 3 ? 1 : 0)) != 0
                ;
        }

        public static bool Double_NoneExist_RevertToDefault()
        {
            List<string> errors = new List<string>();
            var lines = new string[]{
                "<CreateDTM>",
                "  <A>5</A>",
                "  <C>7</C>",
                "</CreateDTM>"
            };

            CliSerializer cs = CliSerializer.LoadFromXml(@"c:\temp\aa\bb.xml", string.Join("\n", lines), k => errors.Add(k));

            double output = 23;
            // B is absent, so the default text "23" survives, parses back to 23, and exactly one
            // warning is recorded.
            cs.AttributeDouble("B", ref output);
            return
                (1 &
                (errors.Count == 1 ? 1 : 0) &
                (output == 23 ? 1 : 0)) != 0
                ;
        }

        public static bool DoubleWithXY_cm_ReturnsValueInMeter()
        {
            List<string> errors = new List<string>();
            var lines = new string[]{
                "<Root>",
                "  <number>200 cm</number>",
                "</Root>"
            };

            CliSerializer cs = CliSerializer.LoadFromXml(@"c:\temp\aa\bb.xml", string.Join("\n", lines), k => errors.Add(k));

            double output = 0;
            cs.DoubleWithXY("number", ref output);
            return
                (1 &
                (errors.Count == 0 ? 1 : 0) &
                (output == 2 ? 1 : 0)) != 0
                ;
        }

        public static bool DoubleWithXY_NoneExist_RevertToDefault()
        {
            List<string> errors = new List<string>();
            var lines = new string[]{
                "<Root>",
                "</Root>"
            };

            CliSerializer cs = CliSerializer.LoadFromXml(@"c:\temp\aa\bb.xml", string.Join("\n", lines), k => errors.Add(k));

            double output = 2;
            // No <number> element: the default text "2 m" is kept and parsed back, and one warning
            // is recorded.
            cs.DoubleWithXY("number", ref output);
            return
                (1 &
                (errors.Count == 1 ? 1 : 0) &
                (output == 2 ? 1 : 0)) != 0
                ;
        }

        public static bool Misc()
        {
            List<string> errors = new List<string>();
            List<string> lines = new List<string>();
            lines.Add("<CreateDTM>");
            lines.Add("  <P>Abc</P>");
            lines.Add("  <Model>");
            lines.Add("    <path>AAA</path>");
            lines.Add("  </Model>");
            lines.Add("  <FF>");
            lines.Add("    <GG>");
            lines.Add("      BB.xyz");
            lines.Add("      CC.xyz");
            lines.Add("    </GG>");
            lines.Add("  </FF>");
            lines.Add("  <Tal>12</Tal>");
            lines.Add("  <BBB att=\"14\"></BBB>");
            lines.Add("  <QQ A1=\"SomeText\" A2=\"SomeText2\">bbbb</QQ>");
            lines.Add("</CreateDTM>");


            CliSerializer cs =  CliSerializer.LoadFromXml(@"c:\temp\aa\bb.xml", string.Join("\n", lines), k => errors.Add(k));

            string s = null;
            string ss = null;

            string sss = null;
            List<string> ssss = new List<string>();
            List<string> sssss = null;
            double sssss1 = 0;
            double sssss2 = 0;
            string opq = null;
            string opq2 = null;
            cs.AttributeString("P", ref s);
            // The lowercase name is expected to find <P> as well, since lookups ignore case.
            cs.AttributeString("p", ref ss);
            cs.AttributeString("Model/path", ref sss);
            cs.FileList("FF/GG", ref ssss);
            // A null list is accepted and replaced by the loaded two entries.
            cs.FileList("FF/GG", ref sssss);
            cs.AttributeDouble("tal", ref sssss1);
            // The last segment names an attribute here, so "BBB/att" reads att="14".
            cs.AttributeDouble("BBB/att", ref sssss2);
            cs.AttributeString("QQ/a1", ref opq);
            cs.AttributeString("QQ/a2", ref opq2);
            return 
                (1 &
                (errors.Count == 0 ? 1 : 0) &
                (s == "Abc" ? 1 : 0) &
                (ss == "Abc" ? 1 : 0) &
                (sss == "AAA" ? 1 : 0) &
                (ssss.Count == 2 ? 1 : 0) &
                (ssss[0] == @"c:\temp\aa\BB.xyz" ? 1 : 0) &
                (ssss[1] == @"c:\temp\aa\CC.xyz" ? 1 : 0) &
                (sssss.Count == 2 ? 1 : 0) &
                (sssss[0] == @"c:\temp\aa\BB.xyz" ? 1 : 0) &
                (sssss[1] == @"c:\temp\aa\CC.xyz" ? 1 : 0) &
                (sssss1 == 12 ? 1 : 0) &
                (sssss2 == 14 ? 1 : 0)) != 0
                ;
        }
    }



}
