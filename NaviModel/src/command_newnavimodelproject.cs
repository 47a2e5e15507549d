/*
 * Builds a new navimodel project folder from the command XML. It copies template window and
 * settings files, then takes the project's .nmp either from an existing project (after adding
 * placeholder entries to its XML) or from the installed default template, and edits it as a list
 * of text lines. For each data kind, a placeholder block marked with $$ is cut out and repeated
 * once per input file with a matching extension, and those files are copied into that kind's save
 * folder. The view target is then centred on the bounding box of the .db surveys. Finally the
 * lines are written, imaging series and event collections are added to or removed from the saved
 * file, and Geodesy.conf is written.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using Alvetro.MGeodesy;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.IO.Abstractions;

namespace NaviModel
{
    public class command_newnavimodelproject  // command: create new navimodel project based on existing project file
    {

        /// <summary>
        /// Several extensions are joined with '|'; fix and ExtractFileNames split on it, so runline
        /// entries match both .rlx and .rln files. All constants are lower case because fix
        /// lower-cases file names before comparing them.
        /// </summary>
        private const string RUNLINE_EXT = ".rlx|.rln";
        private const string DBSURVEY_EXT = ".db";
        private const string PIPE_EXT = ".eff";
        private const string DIGITIZEDLINE_EXT = ".dig";
        private const string TRACK_EXT = ".etr";

        /// <summary>
        /// The steps run in a fixed order: folders and template files first, then the .nmp lines,
        /// then the files of each kind, and only after the .nmp is written the imaging and event
        /// edits, which work on the saved file rather than on the line list.
        /// </summary>
        public static void execute(string xml_file)
        {
            new ConsoleProgress();
            parameters p = CliSerializer.getParameters<parameters>(xml_file, exposeQ);
            veryfyInput(p);
            List<string> files = CliSerializer.collectFiles(p.files, "*.*").ToList();

            // create project
            string projecttemplateDir = EUtil.GetInstallFolder() + @"\NewProject";
            string projectdir = p.targetdir + @"\" + p.projectname;
            string toppingsfolder = projectdir + @"\Toppings";
            Directory.CreateDirectory(toppingsfolder);
            // The template windows.xml written here may later be overwritten by the existing
            // project's own copy in TryCopySettingsAndToppings, so this copy has to come first.
            File.Copy(projecttemplateDir + @"\windows.xml", projectdir + @"\windows.xml", true);
            File.Copy(projecttemplateDir + @"\settings.xml", projectdir + @"\Toppings\settings.xml", true);

            List<string> nmp;

            // Passes the real file system through the System.IO.Abstractions interface that
            // TryCreateNewProjectTemplate takes. On success samplePath holds the prepared XML of
            // the existing project; otherwise nmp falls back to the installed NewProject.nmp.
            if (TryCreateNewProjectTemplate(new FileSystem(), files, p.targetdir, p.existingProject, out XmlDocument samplePath))
            {
                var path = Path.Combine(p.targetdir, p.projectname + "_template.nmp");
                try
                {
                    // The document is saved to a temporary file only so it can be read back as
                    // text lines, the form that replace, fix and fixTargetPosition edit; the
                    // finally block removes the temporary file even if reading or copying throws.
                    using (var fileStream = File.Create(path))
                    {
                        samplePath.Save(fileStream);
                    }
                    nmp = new List<string>(File.ReadAllLines(path));
                    TryCopySettingsAndToppings(p.existingProject.ProjectDirectory, projectdir);
                }
                finally
                {
                    File.Delete(path);
                }

            }
            else
            {
                nmp = new List<string>(File.ReadAllLines(projecttemplateDir + @"\NewProject.nmp"));
            }

            // In the existing-project branch RenameContent set NAME to "$$PROJECTNAME.nmp", so a
            // project named Beta ends up with the name Beta.nmp.
            replace(nmp, "$$PROJECTNAME", p.projectname);

            // Each kind's files are copied into the save folder named by its project tree manager,
            // so these folders must exist before fix runs.
            string toppingsfolderRunlines = Path.Combine(projectdir, ProjectTree.RunlineManager.savefolder);
            string toppingsfolderSurveys = Path.Combine(projectdir, ProjectTree.SurveysManager.savefolder);
            string toppingsfolderEpipes = Path.Combine(projectdir, ProjectTree.EPipesManager.savefolder);
            string toppingsfolderDigitizedLines = Path.Combine(projectdir, ProjectTree.LinesManager.saveFolder);
            string toppingsfolderKp = Path.Combine(projectdir, ProjectTree.TrackManager.savefolder);
            Directory.CreateDirectory(toppingsfolderRunlines);
            Directory.CreateDirectory(toppingsfolderSurveys);
            Directory.CreateDirectory(toppingsfolderEpipes);
            Directory.CreateDirectory(toppingsfolderDigitizedLines);
            Directory.CreateDirectory(toppingsfolderKp);

            // Each call removes that tag's placeholder block and inserts one expanded copy per
            // matching file in its place; the tag must match the element names used in the
            // template, e.g. RUNLINE and DBSurvey.
            fix(nmp, "RUNLINE", RUNLINE_EXT, files, toppingsfolderRunlines);
            fix(nmp, "DBSurvey", DBSURVEY_EXT, files, toppingsfolderSurveys);
            fix(nmp, "Pipe", PIPE_EXT, files, toppingsfolderEpipes);
            fix(nmp, "DigitizedLine", DIGITIZEDLINE_EXT, files, toppingsfolderDigitizedLines);
            fix(nmp, "Track", TRACK_EXT, files, toppingsfolderKp);

            // Runs after fix on the same lines, and changes the default target and distance values
            // only if the surveys yield a valid bounding box.
            fixTargetPosition(nmp, files);

            string fn = p.targetdir + @"\" + p.projectname + ".nmp";

            File.WriteAllLines(fn, nmp.ToArray());

            // These edit the written .nmp file by path; with an empty list the Imaging or Events
            // element is removed from the file instead.
            AppendImagingSeries(fn, p.imagingSeries, p.existingProject.AcceptDuplicatedName);
            AppendEventCollections(fn, p.eventCollections, p.existingProject.AcceptDuplicatedName);

            EFile.WriteAllText(toppingsfolder + @"\Geodesy.conf", p.geodesy.Save());
        }

        /// <summary>
        /// Looks for window and toolbar layouts in a subfolder named like the existing project
        /// directory, e.g. D:\P\Alpha gives D:\P\Alpha\Alpha\windows.xml, and copies each one that
        /// exists over the new project's file.
        /// </summary>
        private static void TryCopySettingsAndToppings(string existingProjectDir, string projectFolder)
        {
            string projectFolderName = Path.GetFileName(existingProjectDir);
            string existingProjectfolder = Path.Combine(existingProjectDir, projectFolderName);

            CopyFileIfNotExists(Path.Combine(existingProjectfolder, "windows.xml"), Path.Combine(projectFolder, "windows.xml"));
            CopyFileIfNotExists(Path.Combine(existingProjectfolder, "ToolbarLayout.xml"), Path.Combine(projectFolder, "ToolbarLayout.xml"));
        }

        /// <summary>
        /// Copies a directory tree depth-first: each level's files go through CopyFileIfNotExists,
        /// then each subdirectory is copied recursively under the same name. Throws
        /// DirectoryNotFoundException when the source is missing and creates target folders as
        /// needed.
        /// </summary>
        private static void CopyAll(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(sourceDir))
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDir);
            }

            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string destFile = Path.Combine(targetDir, Path.GetFileName(file));
                
                CopyFileIfNotExists(file, destFile);
            }

            foreach (string dir in Directory.GetDirectories(sourceDir))
            {
                string destDir = Path.Combine(targetDir, Path.GetFileName(dir));
                CopyAll(dir, destDir);
            }
        }
        public static bool TryCreateNewProjectTemplate(IFileSystem fileSystem, List<string> projectFiles, string targetDir, ExistingProject existingProject, out XmlDocument xmlDoc)
        {
            // Creates a new project based on an existing one.
            // Each project should have a .nmp file within its dedicated folder that defines a navimodel project in XML format.
            // 
            // Returns:
            //   true if the .nmp file was found; false if the file was not found.

            xmlDoc = null;

            // The .nmp is expected to carry the name of its folder, e.g. the folder ...\Alpha
            // holds Alpha.nmp.
            string existingProjectName = fileSystem.Path.GetFileName(existingProject.ProjectDirectory);
            string suffixXAML = ".nmp";
            string existingProjectPath = fileSystem.Path.Combine(existingProject.ProjectDirectory, existingProjectName + suffixXAML);



            if (fileSystem.File.Exists(existingProjectPath))
            {
                xmlDoc = new XmlDocument();
                // The existing file is first copied into targetDir as <existing
                // name>_template.nmp, overwriting any earlier copy, and the document is loaded
                // from that copy.
                string templateFileName = existingProjectName + "_template" + suffixXAML;
                string tempPath = fileSystem.Path.Combine(targetDir, templateFileName);
                if (!fileSystem.Directory.Exists(targetDir))
                    fileSystem.Directory.CreateDirectory(targetDir);

                fileSystem.File.Copy(existingProjectPath, tempPath, true);
                using (var fileStream = fileSystem.File.OpenRead(tempPath))
                {
                    xmlDoc.Load(fileStream);
                }

                // Only the first NAME element in document order is renamed.
                RenameContent("NAME", "$$PROJECTNAME.nmp", xmlDoc);
                // Each call adds a block holding $$FILENAME_NO_EXT and Toppings\$$FILENAME_EXT,
                // unless a duplicate name blocks it; once saved, that block is what cutOutTemplate
                // recognises by the two $$ lines after the opening tag.
                AppendXMLElement("Runlines", "RUNLINE", "NAME",
                                       "$$FILENAME_NO_EXT", "File", @"Toppings\$$FILENAME_EXT",
                                       xmlDoc, existingProject.AcceptDuplicatedName, projectFiles, RUNLINE_EXT);   // Unprocessed file cannot be opened without this element

                AppendXMLElement("SURVEYS", "DBSurvey", "NAME",
                                       "$$FILENAME_NO_EXT", "DBFile", @"Toppings\$$FILENAME_EXT",
                                       xmlDoc, existingProject.AcceptDuplicatedName, projectFiles, DBSURVEY_EXT);  // Unprocessed file cannot be opened without this element

                AppendXMLElement("TOPPINGS", "Track", "NAME",
                                       "$$FILENAME_NO_EXT", "File", @"Toppings\$$FILENAME_EXT",
                                       xmlDoc, existingProject.AcceptDuplicatedName, projectFiles, TRACK_EXT); // Unprocessed file cannot be opened without this element

                AppendXMLElement("Pipes", "Pipe", "NAME",
                                       "$$FILENAME_NO_EXT", "File", @"Toppings\$$FILENAME_EXT",
                                       xmlDoc, existingProject.AcceptDuplicatedName, projectFiles, PIPE_EXT);       // Unprocessed file cannot be opened without this element

                AppendXMLElement("DigitizedLines", "DigitizedLine", "NAME",
                                       "$$FILENAME_NO_EXT", "File", @"Toppings\$$FILENAME_EXT",
                                       xmlDoc, existingProject.AcceptDuplicatedName, projectFiles, DIGITIZEDLINE_EXT); // Unprocessed file cannot be opened without this element

                // Events and Imaging get an empty CHILDREN container so the later append steps can
                // address //Events/CHILDREN and //Imaging/CHILDREN.
                TryCreateXMLElement("Events", xmlDoc);
                TryCreateXMLElement("Imaging", xmlDoc);

                return true;
            }
            else
            {
                Log.message("Existing project file not found " + existingProjectPath + " using default empty template instead of existing project");
                return false;
            }
        }

        /// <summary>
        /// Does nothing when the tag is absent.
        /// </summary>
        private static void RenameContent(string tag, string text, XmlDocument xmlDoc)
        {
            XmlNode tagNode = xmlDoc.SelectSingleNode(@"//" + tag);
            if (tagNode != null)
            {
                tagNode.InnerText = text;
            }
        }

        /// <summary>
        /// A missing main element is appended to the first CHILDREN element in document order,
        /// which then must exist; an existing one only gets a CHILDREN child if it lacks one.
        /// </summary>
        private static void TryCreateXMLElement(string mainTag, XmlDocument xmlDoc)
        {
            XmlNode mainNode = xmlDoc.SelectSingleNode(@"//" + mainTag);
            if (mainNode == null)
            {
                XmlNode newEventNode = xmlDoc.SelectSingleNode(@"//" + "CHILDREN").AppendChild(xmlDoc.CreateElement(mainTag));
                newEventNode.AppendChild(xmlDoc.CreateElement("CHILDREN"));
                return;
            }

            XmlNode childrenNode = mainNode.SelectSingleNode("CHILDREN");
            if (childrenNode == null)
            {
                mainNode.AppendChild(xmlDoc.CreateElement("CHILDREN"));
            }

            return;
        }

        /// <summary>
        /// Looks only at the first mainTag element and its direct CHILDREN child, and compares the
        /// name text exactly, so a name differing only in case counts as different.
        /// </summary>
        private static bool IsXMLElementExist(string mainTag, string subTag, string nameTag, string nameContent, XmlDocument xmlDoc)
        {
            XmlNode mainNode = xmlDoc.SelectSingleNode(@"//" + mainTag);
            if (mainNode == null)
            {
                return false;
            }
            XmlNode childrenNode = mainNode.SelectSingleNode("CHILDREN");
            if (childrenNode == null)
            {
                return false;
            }

            foreach (XmlNode subTagNode in childrenNode.SelectNodes(subTag))
            {
                XmlNode nameTagNode = subTagNode.SelectSingleNode(nameTag);
                if (nameTagNode != null)
                {
                    string foundContent = nameTagNode.InnerText;
                    if (foundContent == nameContent)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// When duplicates are not accepted, a single input file whose name without extension is
        /// already listed under mainTag stops the whole placeholder from being added, so this kind
        /// gets no new placeholder block for fix to expand.
        /// </summary>
        private static void AppendXMLElement(string mainTag, string subTag, string nameTag, string nameContent, string fileTag, string fileContent, XmlDocument xmlDoc, bool acceptDuplicate, List<string> projectFiles, string extensions)
        {
            if (!acceptDuplicate)
            {
                foreach(var fileName in ExtractFileNames(projectFiles, extensions))
                {
                    if (IsXMLElementExist(mainTag, subTag, "NAME", fileName, xmlDoc))
                    {
                        return;
                    }
                }
            }

            XmlNode mainNode = xmlDoc.SelectSingleNode(@"//" + mainTag);
            if (mainNode == null)
            {
                // Without mainTag, a new one is hung under the first CHILDREN element of the
                // document, with the same CHILDREN/subTag/name/file nesting as in the else branch.
                XmlNode newNode = xmlDoc.SelectSingleNode(@"//CHILDREN").AppendChild(xmlDoc.CreateElement(mainTag));
                XmlNode subtag = newNode.AppendChild(xmlDoc.CreateElement("CHILDREN"));
                XmlNode subtagcontent = subtag.AppendChild(xmlDoc.CreateElement(subTag));
                subtagcontent.AppendChild(xmlDoc.CreateElement(nameTag)).InnerText = nameContent;
                subtagcontent.AppendChild(xmlDoc.CreateElement(fileTag)).InnerText = fileContent;
            }
            else
            {
                var childrenNode = mainNode.SelectSingleNode("CHILDREN");
                if (childrenNode == null)
                {
                    childrenNode = mainNode.AppendChild(xmlDoc.CreateElement("CHILDREN"));
                }
                XmlNode subtagcontent2 = childrenNode.AppendChild(xmlDoc.CreateElement(subTag));
                subtagcontent2.AppendChild(xmlDoc.CreateElement(nameTag)).InnerText = nameContent;
                subtagcontent2.AppendChild(xmlDoc.CreateElement(fileTag)).InnerText = fileContent;
            }
        }

        private static void AppendEventCollections(string projectFileName, List<CliEventCollection.EventCollection> eventCollections, bool acceptDuplicate)
        {
            var tag = "Events";
            // An empty list removes the Events element, including the container
            // TryCreateXMLElement may have added.
            if (eventCollections.Count == 0)
            {
                CliSerializer.RemoveElementFromXMLDoc(projectFileName, tag);
                return;
            }

            CliEventCollection.AppendEventCollectionElement(projectFileName, "//" + tag + "/CHILDREN", eventCollections, acceptDuplicate);
        }

        private static void AppendImagingSeries(string projectFileName, List<CliImageSeries.ImagingSeries> imagingSeries, bool acceptDuplicate)
        {
            var tag = "Imaging";
            if (imagingSeries.Count == 0)
            {
                CliSerializer.RemoveElementFromXMLDoc(projectFileName, tag);
                return;
            }

            CliImageSeries.AppendImageSeriesElement(projectFileName, "//" + tag + "/CHILDREN", imagingSeries, acceptDuplicate);
        }

        /// <summary>
        /// Merges into one box the bounding boxes of every file id from 0 to the highest id in each
        /// .db input, skipping ids that return null.
        /// </summary>
        private static void fixTargetPosition(List<string> nmp, List<string> projectFiles)
        {
            EBoundingBox bb = new EBoundingBox();
            foreach (string fn in projectFiles.Where(k=>k.ToLower().EndsWith(DBSURVEY_EXT)))
            {
                //get minmax from database
                NaviModelDB db = new NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), fn);
                int maxfileid = db.getMaxFileID();
                for (int fileid = 0; fileid <= maxfileid; fileid++)
                {
                    EBoundingBox bb2 = db.getBoundingBox(fileid);
                    if (bb2 != null)
                    {
                        bb.Add(bb2);
                    }
                }
            }

            // With no .db inputs or no boxes, the .nmp keeps its default view values.
            if (!bb.IsValid)
                return; // couldnt compute boundingbox

            var target3d = bb.Center;
            // Coordinates are scaled by 1e-2 and printed with the invariant culture so the decimal
            // separator is a point, e.g. a centre x of 612345.5 is written as 6123.455.
            var targetx = "<targetx>" + (target3d.x * 1e-2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "</targetx>";
            var targety = "<targety>" + (target3d.y * 1e-2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "</targety>";
            var targetz = "<targetz>" + (target3d.z * 1e-2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "</targetz>";
            var distance = "<distance>" + (bb.Diagonal() * 1e-2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "</distance>";
            // Only the exact default texts are replaced, so a template whose target is not 0 or
            // whose distance is not 10000 stays unchanged.
            for (int i = 0; i < nmp.Count; i++)
            {
                nmp[i] = nmp[i].Replace("<targetx>0</targetx>", targetx);
                nmp[i] = nmp[i].Replace("<targety>0</targety>", targety);
                nmp[i] = nmp[i].Replace("<targetz>0</targetz>", targetz);
                nmp[i] = nmp[i].Replace("<distance>10000</distance>", distance);
            }
        }

        private static void replace(List<string> nmp, string oldValue, string newValue)
        {
            for (int i = 0; i < nmp.Count; i++)
            {
                nmp[i] = nmp[i].Replace(oldValue, newValue);
            }
        }

        /// <summary>
        /// Example: with ext ".rlx|.rln" and inputs a.rlx and B.RLN, both match after lower-casing.
        /// The template block is repeated for a, then B, with $$FILENAME_NO_EXT set to a / B and
        /// $$FILENAME_EXT to a.rlx / B.RLN, and the result is inserted where the block was cut out.
        /// </summary>
        private static void fix(List<string> nmp, string tag, string ext, List<string> projectFiles, string toppingsfolder)
        {
            List<string> template;
            int ii;
            cutOutTemplate(nmp, tag, out template, out ii);

            List<string> filelist = new List<string>();
            foreach (var SingleExt in ext.Split('|'))
            {
                var filteredFiles = projectFiles.Where(k => k.ToLower().EndsWith(SingleExt));
                filelist.AddRange(filteredFiles);
            }

            List<string> newnmp = createEntryForEachFile(template, filelist);
            // Files are copied even when no template block was found; in that case nothing is
            // inserted, at index 0.
            copyFiles(filelist, toppingsfolder); //copy from projectfolder to new project

            nmp.InsertRange(ii, newnmp);
        }

        /// <summary>
        /// A block starts at a line containing &lt;tag&gt; whose next two lines both contain $$.
        /// Lines from there up to and including the line with &lt;/tag&gt; are moved into template,
        /// and ii gets the start index. The test works on text lines, so it depends on each element
        /// sitting on its own line.
        /// </summary>
        private static void cutOutTemplate(List<string> nmp, string tag, out List<string> template, out int ii)
        {
            bool lookfortemplate = true;
            template = new List<string>();
            ii = 0;
            for (int i = 0; i < nmp.Count; i++)
            {
                string s;
                if (nmp[i].Contains("<" + tag + ">") && lookfortemplate && nmp[i + 1].Contains("$$") && nmp[i + 2].Contains("$$"))
                {
                    ii = i;
                    do
                    {
                        s = nmp[i];
                        template.Add(s);
                        nmp.RemoveAt(i);
                    }
                    while (!s.Contains("</" + tag + ">"));
                }
            }
        }

        private static List<string> createEntryForEachFile(List<string> template, List<string> filelist)
        {
            List<string> newex = new List<string>();
            foreach (string fn in filelist)
            {
                string fn_noext = Path.GetFileNameWithoutExtension(fn);
                // fn_ext holds the file name with its extension, not the extension alone.
                string fn_ext = Path.GetFileName(fn);
                foreach (string s in template)
                {
                    string s2 = s;
                    s2 = s2.Replace("$$FILENAME_NO_EXT", fn_noext);
                    s2 = s2.Replace("$$FILENAME_EXT", fn_ext);
                    newex.Add(s2);
                }
            }

            return newex;
        }

        /// <summary>
        /// Skips a file already in the target folder, which would otherwise be copied onto itself.
        /// </summary>
        private static void copyFiles(List<string> files, string targetdir)
        {
            foreach (var sourceFullFilename in files)
            {
                var filenameOnly = Path.GetFileName(sourceFullFilename);
                var targetPath = Path.Combine(targetdir, filenameOnly);
                if (!IsPathAreTheSame(sourceFullFilename, targetPath))
                    EUtil.copy(sourceFullFilename, targetdir);
            }
        }

        /// <summary>
        /// Callback for CliSerializer.getParameters that binds each parameter field to its path in
        /// the command XML.
        /// </summary>
        private static void exposeQ(parameters p, CliSerializer ser)
        {
            ser.FileList("input/files", ref p.files);
            ser.AttributeImagingSeries("ImagingSeries", ref p.imagingSeries);
            ser.AttributeEvents("Events", ref p.eventCollections);
            ser.AttributeString("input/projectname", ref p.projectname);
            ser.AttributeString("output/targetdir", ref p.targetdir);
            ser.AttributeGeodesy("Geodesy", ref p.geodesy);
            ser.AttributeExistingProject("ExistingProject", ref p.existingProject);
        }

        private static void veryfyInput(parameters p)
        {
        }

        /// <summary>
        /// An existing destination is overwritten; the copy is skipped only when the source is
        /// missing or both paths resolve to the same file. IO errors are logged rather than thrown.
        /// </summary>
        private static void CopyFileIfNotExists(string sourceFullPath, string destinationFullPath)
        {
            try
            {
                if (File.Exists(sourceFullPath))
                    if (!IsPathAreTheSame(sourceFullPath, destinationFullPath))
                        File.Copy(sourceFullPath, destinationFullPath, true);
            }
            catch (IOException ex)
            {
                Log.message("An error occurred while copying the file " + sourceFullPath + " to " + destinationFullPath + " with Exception " + ex.Message);
            }
        }

        /// <summary>
        /// Compares full paths with ordinal case-insensitive matching, so relative paths resolve
        /// against the current directory and C:\A\x.db equals c:\a\X.DB.
        /// </summary>
        private static bool IsPathAreTheSame(string path1, string path2)
        {
            string filenameOnly = Path.GetFullPath(path1);
            string filenameOnly1 = Path.GetFullPath(path2);

            return string.Equals(filenameOnly, filenameOnly1, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Matches extensions case-insensitively and returns names without extension, e.g.
        /// C:\data\Line1.RLX with ".rlx|.rln" gives Line1.
        /// </summary>
        private static List<string> ExtractFileNames(List<string> projectFiles, string extensions)
        {
            string[] extensionArray = extensions.Split('|');

            return projectFiles
                .Where(f => extensionArray.Any(ext => f.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))  // Use string.EndsWith() for each extension
                .Select(f => Path.GetFileNameWithoutExtension(f))  // Extract the filename without extension
                .ToList();  // Return the result as a list of strings
        }

        /// <summary>
        /// Filled by exposeQ from the command XML.
        /// </summary>
        class parameters
        {
            public List<string> files;
            public List<CliImageSeries.ImagingSeries> imagingSeries;
            public List<CliEventCollection.EventCollection> eventCollections;
            public string projectname;
            public string targetdir;
            public SimpleGeodesy geodesy;
            public ExistingProject existingProject;
        }
    }
}
