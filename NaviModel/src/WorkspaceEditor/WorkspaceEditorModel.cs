/*
 * Builds an editable model of programs, their workspaces and the menu and toolbar feature trees
 * each workspace shows, then writes the edits back. Two entry points share the class. The designer
 * reads a master CSV table whose columns hold per-program, per-workspace check marks. The editor
 * merges the menus.xml and toolbars.xml files found in each folder under the program-data
 * Workspace directory. Either load fills Programs and SelectedProgram before the window is built;
 * when the window closes, OnControlClosed copies the edited models back into Programs and the
 * writeToCSV flag picks the output: a rewritten master table plus programs file and compile step,
 * or one XML document per feature file in every workspace folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Forms.Integration;
using Alvetro.Utils;
using JaldaZa;
using NaviModel.Workspace;
using WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces;
using WorkspaceEditorAbstractions.MasterCsvEditor.Models;
using WorkspaceEditorAbstractions.MasterCsvEditor.ViewModels;
using IProgram = WorkspaceEditorAbstractions.MasterCsvEditor.Interfaces.IProgram;
using WorkspaceEditorAbstractions.ViewModels;

namespace NaviModel.WorkspaceEditor
{
    /// <summary>
    /// Each instance serves one window session: a static entry point creates it, loads data into it
    /// and hands it to the window, which later calls OnControlClosed on it.
    /// </summary>
    public class WorkspaceEditorModel
    {
        /// <summary>
        /// Designer entry. The table is loaded before the window is constructed, so the window's
        /// view model sees the populated Programs. EnableModelessKeyboardInterop lets keyboard
        /// input reach this WPF window while it is shown modelessly from a Windows Forms host.
        /// </summary>
        public static void s_onWorkspaceDesigner(ENMSelectable.logWindowParams p)
        {
            var vm = GetWorkspaceDesigner();
            vm.LoadProductsFromCSV();

            Window window = new WorkspaceEditor(vm);
            ElementHost.EnableModelessKeyboardInterop(window);
            window.Show();
        }
        /// <summary>
        /// Default construction leaves writeToCSV true, so closing the window writes the master
        /// table rather than workspace XML.
        /// </summary>
        public static WorkspaceEditorModel GetWorkspaceDesigner()
        {
            return new WorkspaceEditorModel();
        }
        /// <summary>
        /// Editor entry: same window as the designer, but the data comes from the workspace folders
        /// on disk and is written back there on close.
        /// </summary>
        public static void s_onWorkspaceEditor(ENMSelectable.logWindowParams p)
        {
            var vm = GetWorkspaceEditor();
            vm.LoadWorkspacesFromProgramData();

            Window window = new WorkspaceEditor(vm);
            ElementHost.EnableModelessKeyboardInterop(window);
            window.Show();
        }
        /// <summary>
        /// writeToCSV false routes OnControlClosed to WriteToProgramData and makes the remote-sync
        /// prompt possible.
        /// </summary>
        public static WorkspaceEditorModel GetWorkspaceEditor()
        {
            return new WorkspaceEditorModel()
            {
                writeToCSV = false
            };
        }
        /// <summary>
        /// One entry per program. The designer adds one per entry of the programs list; the editor
        /// adds a single one named after the running application. A program's position here is the
        /// column index used when reading and writing the table.
        /// </summary>
        public List<IProgram> Programs { get; set; }
        public IProgram SelectedProgram { get; set; }
        /// <summary>
        /// Maps program name to its workspace names and is filled only by LoadProductsFromCSV. Its
        /// count decides how many check columns a table row must have.
        /// </summary>
        public Dictionary<string, List<string>> ProgramWorkSpacesMapping { get; set; }
        /// <summary>
        /// Chooses the save path in OnControlClosed: true writes and compiles the master CSV, false
        /// writes workspace XML to program data.
        /// </summary>
        bool writeToCSV = true;

        public WorkspaceEditorModel()
        {
            Programs = new List<IProgram>();
        }
        
        /// <summary>
        /// Merges one workspace's XML document into the shared feature file. Each child of the root
        /// is a section matched by name across workspaces; an unknown section is inserted at the
        /// element's own position, or appended when the list is shorter. Example: after workspace 0
        /// gives sections X,Y, workspace 1 with Y,Z ticks Y at index 1, then inserts Z at position
        /// 1, giving X,Z,Y. Returns the same ff it was given.
        /// </summary>
        private static IFeatureFile GetFunctionsFromXml(XDocument doc, IFeatureFile ff,int index, string[] workspaces)
        {
            var elements = doc.Root.Elements().ToList();

            for (var i = 0; i < elements.Count; i++)
            {
                var el = elements[i];
                // A fresh list per element, sized to the workspace count so index is in range, and
                // holding distinct objects so one section's checks never alter another's.
                var inheritedWorkspaces = new List<IWorkspaceMapping>(workspaces.Select(o => new WorkspaceMappingModel()).ToList());

                var name = el.Name.ToString();
                var sectionModel = new SectionModel()
                {
                    Name = name,
                    WorkspaceMappings = inheritedWorkspaces
                };

                var s = ff.Sections.FirstOrDefault(o => o.Name == el.Name.ToString());

                if (s == null)
                {
                    if (ff.Sections.Count > i)
                        ff.Sections.Insert(i, sectionModel);
                    else
                        ff.Sections.Add(sectionModel);
                    s = sectionModel;
                    
                }
                else
                {
                    // A section already contributed by an earlier workspace gets this workspace's
                    // column ticked.
                    s.WorkspaceMappings[index].IsChecked = true;
                }
                // Called for new and existing sections alike, so functions from later workspaces
                // are merged into the section object already in the list.
                AddFunctionsToSection(el, s, index, workspaces);
            }

            return ff;
        }

        /// <summary>
        /// Merges the children of one section element into sectionModel.Features for workspace
        /// index. Separators are matched by tag and a running position counter, so the nth
        /// separator of each workspace lands on the same entry; other functions are matched by tag
        /// alone, first hit wins. Unmatched children are created with this workspace ticked. Nested
        /// children go to AddFunctionsToFunction with id passed by reference, so separators inside
        /// nested functions continue the same count instead of restarting.
        /// </summary>
        private static void AddFunctionsToSection(XElement el, ISection sectionModel, int index, string[] workspaces)
        {
            int id = 0;
            foreach (var ele in el.Elements())
            {
                var inheritedWorkspaces = new List<IWorkspaceMapping>(workspaces.Select(o => new WorkspaceMappingModel()).ToList());
                var nodeName = ele.Name.ToString();

                // Sections created in GetFunctionsFromXml start without a Features list; it is
                // created on first use.
                if(sectionModel.Features == null)
                    sectionModel.Features = new List<IWorkSpaceFunction>();
                
                var features = sectionModel.Features;
                if (ele.Name == "Separator")
                {
                    // Separator ids are the counter as a string, such as "0" or "1".
                    var separator = features.FirstOrDefault(o => o.Tag.Tag == nodeName && o.Id == id.ToString());
                    if (separator == null)
                    {
                        inheritedWorkspaces[index].IsChecked = true;
                        features.Add(new WorkSpaceFunctionModel(nodeName, ele.Value, "", null, inheritedWorkspaces, sectionModel.Name, true, id.ToString()));
                    }
                    else
                    {
                        separator.WorkspaceMappings[index].IsChecked = true;
                    }
                    // The counter advances for every separator, whether it is created here or
                    // matched from another workspace.
                    id++;
                }
                else
                {
                    // Tag.Tag is compared with the bare element name, the same string passed as
                    // the first constructor argument below.
                    var feature = features.FirstOrDefault(o => o.Tag.Tag == nodeName);
                    if (feature == null)
                    {
                        inheritedWorkspaces[index].IsChecked = true;
                        // Catalog lookup key: the lower-cased name with slashes and angle brackets
                        // removed, trimmed. A name missing from the catalog still gets an entry,
                        // with null text and icon and an empty description.
                        var f = Functions.GetFunction(nodeName.ToLower().Replace("/","").Replace("<","").Replace(">","").Trim());

                        // Top-level non-separator functions all get Id "-1"; they are told apart
                        // by tag.
                        var workSpaceFunctionModel = new WorkSpaceFunctionModel(nodeName, f?.Text, f?.Description ?? "", f?.Icon, inheritedWorkspaces, sectionModel.Name, false, "-1");
                        feature = workSpaceFunctionModel;
                        features.Add(workSpaceFunctionModel);
                    }
                    else
                    {
                        feature.WorkspaceMappings[index].IsChecked = true;
                    }
                    // Only non-separator children are descended into.
                    if (ele.HasElements)
                    {
                        AddFunctionsToFunction(feature, sectionModel, ele, index, workspaces,ref id);
                    }
                }
            }
        }

        /// <summary>
        /// Same merge as AddFunctionsToSection, one level down and recursive. Lookups are scoped to
        /// this parent's Features, so equal tags under different parents stay separate. New
        /// non-separator children take their tag name as Id, which matters because
        /// FindFeatureRecursive matches on tag and Id together.
        /// </summary>
        private static void AddFunctionsToFunction(IWorkSpaceFunction workSpaceFunctionModel, ISection sectionModel, XElement ele, int index, string[] workspaces, ref int id)
        {
            if(workSpaceFunctionModel.Features == null)
                workSpaceFunctionModel.Features = new List<IWorkSpaceFunction>();
            
            foreach (var el in ele.Elements())
            {
                var inheritedWorkspaces = new List<IWorkspaceMapping>(workspaces.Select(o => new WorkspaceMappingModel()).ToList());
                var nodeName = el.Name.ToString();
                
                if (el.Name == "Separator")
                {
                    // A ref parameter cannot be captured by a lambda, so the current counter is
                    // copied into a local before the search.
                    var sepId = id;
                    var separator =
                        workSpaceFunctionModel.Features.FirstOrDefault(o =>
                            o.Tag.Tag == nodeName && o.Id == sepId.ToString());
                    if (separator == null)
                    {
                        // Like top-level separators, a new nested separator ticks this
                        // workspace's mapping.
                        inheritedWorkspaces[index].IsChecked = true;
                        separator = new WorkSpaceFunctionModel(nodeName, el.Value, "", null, inheritedWorkspaces, sectionModel.Name, true, id.ToString());
                        workSpaceFunctionModel.Features.Add(separator);
                    }
                    else
                    {
                        separator.WorkspaceMappings[index].IsChecked = true;
                    }
                    id++;
                }
                else
                {
                    var workSpaceFunction = workSpaceFunctionModel.Features.FirstOrDefault(o => o.Tag.Tag == nodeName);

                    if (workSpaceFunction == null)
                    {
                        var f = Functions.GetFunction(nodeName.ToLower().Replace("/", "").Replace("<", "").Replace(">", "").Trim());
                        inheritedWorkspaces[index].IsChecked = true;
                        workSpaceFunction = new WorkSpaceFunctionModel(nodeName, f?.Text, f?.Description ?? "", f?.Icon, inheritedWorkspaces, sectionModel.Name, false,nodeName);
                        workSpaceFunctionModel.Features.Add(workSpaceFunction);
                    }
                    else
                    {
                        workSpaceFunction.WorkspaceMappings[index].IsChecked = true;
                    }
                    if (el.HasElements)
                    {
                        // Recursion continues to any depth, sharing the same separator counter.
                        AddFunctionsToFunction(workSpaceFunction, sectionModel, el, index, workspaces,ref id);
                    }
                }
            }
        }

        /// <summary>
        /// Designer load. First builds one ProgramModel per programs-list entry, with empty Files
        /// and the whole function catalog as OptionalFunctions. Then it walks the master table line
        /// by line: a "#File=" line names the current file, the first cell holds a tag, and each
        /// further cell holds one program's ';'-separated workspace checks. Closing tags pop the
        /// nesting stack, an unknown open tag outside a section starts one, and every other tag is
        /// added as a function to each program.
        /// </summary>
        public void LoadProductsFromCSV()
        {
            // The local shadows the property and is stored into it below; its key order fixes
            // program order and so column order.
            var ProgramWorkSpacesMapping = Compiler.getProgramsAndWorkspaces().ToDictionary(o => o.name, p => p.flavors);
            var table = File.ReadAllLines(Compiler.GetMasterLocation());

            // Holds the text after "#File=" up to the first comma, and stays null until such a
            // line is seen.
            string currentFile = null;
            // The user's choice of column to copy is asked once and reused for every short row.
            int? selIndex = null;
            this.ProgramWorkSpacesMapping = ProgramWorkSpacesMapping;

            foreach (var program in this.ProgramWorkSpacesMapping)
            {
                var model = new ProgramModel()
                {
                    Name = program.Key,
                    Workspaces = new List<IWorkspace>(program.Value.Select((o) => new WorkspaceModel()
                    {
                        Name = o
                    }).ToList()),
                    Files = new List<IFeatureFile>()
                };
                // Catalog entries become tags of the form "<name/>" with no workspace mappings.
                var funcs = NaviModel.Workspace.Functions.getFunctions()
                    .Select(o => GetWorkSpaceFunctionModel("<" + o.Key + "/>", o.Value, new List<IWorkspaceMapping>(), "",false,"-1")).ToList();

                model.OptionalFunctions = new List<IWorkSpaceFunction>(funcs.ToList());
                Programs.Add(model);
            }

            string currentSection = "";
            // Each entry pairs a row id with the tag of a function row that opened a block and has
            // not been closed yet; the top is the innermost open function.
            Stack<KeyValuePair<string,string> > feautresInFeatureStack = new Stack<KeyValuePair<string, string>>();
            // The pair ("-1", "") means no function block is open.
            KeyValuePair<string, string> currentFeatureContainer = new KeyValuePair<string, string>("-1", "");

            foreach (var line in table)
            {
                // A new id per row, shared by the models this row creates in every program, so a
                // parent can later be found in each program's tree by the same tag and id.
                var id = Guid.NewGuid().ToString();
                if (!string.IsNullOrEmpty(line))
                {
                    if (line.StartsWith("#File="))
                    {
                        var s = line.Replace("#File=", "").Split(',').FirstOrDefault();
                        if (s != null)
                            currentFile = s.Trim();
                        continue;
                    }

                    var parts = line.Split(',');
                    if (parts[0] == "") continue;
                    // A cell counts as checked when it contains an x in either case; here only the
                    // array length is used, to detect missing program columns.
                    var programChecks = parts.Skip(1).Select(x => x.ToLower().Trim() == "x" || x.ToLower().Trim().Contains("x")).ToArray();
                    // A row with fewer check cells than programs means the last program has no
                    // column yet; the user picks one of the other programs and its cell is copied
                    // into a new last cell. Example: with three programs, a row "<Open/>,X,X;X"
                    // has two cells; choosing index 1 resizes parts to four entries and sets
                    // parts[3] to parts[2].
                    if (programChecks.Length < ProgramWorkSpacesMapping.Count)
                    {
                        Array.Resize(ref programChecks, ProgramWorkSpacesMapping.Count);

                        if (selIndex == null)
                        {
                            var ls = ProgramWorkSpacesMapping.Keys.Take(ProgramWorkSpacesMapping.Count - 1).ToList();
                            selIndex = EUtil.listSelectSingle(ls, "Select Program feature set to copy to new app: " + ls[ls.Count - 1]);
                        }
                        // -1 from the selection dialog abandons the load: the programs added above
                        // keep no files and SelectedProgram stays null.
                        if (selIndex == -1)
                        {
                            return;
                        }
                        programChecks[programChecks.Length - 1] = programChecks[(int)selIndex];
                        Array.Resize(ref parts, ProgramWorkSpacesMapping.Count + 1);
                        parts[parts.Length - 1] = parts[(int)selIndex + 1];
                    }

                    var tag = parts[0].Trim();

                    // A closing tag ends the innermost open function if one is open; with the
                    // stack empty it ends the current section or the file root, so the next
                    // unknown open tag starts a new section.
                    if (tag.Contains("</")) // Pop closing tag
                    {
                        if (feautresInFeatureStack.Count > 0)
                        {
                            feautresInFeatureStack.Pop();
                            currentFeatureContainer = feautresInFeatureStack.Count > 0 ? feautresInFeatureStack.Peek() : new KeyValuePair<string, string>("-1", "");
                        }
                        else
                        {
                            currentFeatureContainer = new KeyValuePair<string, string>("-1","");
                            currentSection = "";
                        }
                        continue;
                    }
                    else if (line.Contains("<"))
                    {
                        // Brackets and slashes are stripped so "<Open/>" and "<Open>" both look up
                        // "open" in the catalog.
                        var featureName = tag.Replace("/","").Replace("<","").Replace(">","").Trim();
                        Functions.WorkspaceFunction feature = Functions.GetFunction(featureName.ToLower());
                            
                        // An open tag that is neither a catalog function nor a separator, seen
                        // while no section is open, starts a section. The first such tag after a
                        // "#File=" line is the file's root tag: AddSection finds no file yet,
                        // creates it and clears currentSection, so the next such tag becomes the
                        // first real section.
                        if(feature == null && tag != "<Separator/>" && string.IsNullOrEmpty(currentSection))
                        {
                            // Section start tag
                            if (!tag.Contains("/>"))
                            {
                                currentSection = featureName;
                                // A start tag carrying "version=" sets the current section but
                                // adds nothing to any program.
                                if (!tag.Contains("version="))
                                {
                                    for (var k = 0; k < ProgramWorkSpacesMapping.Count; k++)
                                    {
                                        // Each program receives the section with its own column of
                                        // checks.
                                        AddSection(k, parts, Programs, currentFile, ref currentSection);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Open tag =>  store on this objects = add it to the previous Features or the next one
                            if (!tag.Contains("/>"))
                            {
                                feautresInFeatureStack.Push(new KeyValuePair<string, string>(id , tag));
                                currentFeatureContainer = feautresInFeatureStack.Peek();
                            }
                                
                           // Runs once per program column, with the same row id each time.
                           for (var k = 0; k < ProgramWorkSpacesMapping.Count; k++)
                           {
                               AddFunction(k, parts, tag, feature, currentSection, currentFeatureContainer, Programs, feautresInFeatureStack, id);
                           }
                        }
                    }
                }
            }

            // The best fuzzy match must be a key of the programs mapping, otherwise the dictionary
            // indexer throws KeyNotFoundException.
            var app = EUtil.GetApplicationName();
            var keys = Compiler.getPrograms();
            var bestMatch = Alvetro.Utils.FuzzySearch.GetBestMatch(app,keys.Select(x=>x).ToList());
            var selectedProgram = new KeyValuePair<string, List<string>>(bestMatch, ProgramWorkSpacesMapping[bestMatch]);
            SelectedProgram = Programs.FirstOrDefault(x => x.Name == selectedProgram.Key);
            }



        /// <summary>
        /// Editor load. Each subfolder of the program-data Workspace folder is one workspace, and
        /// its position in the directory list is the index into every mapping list built from it.
        /// The steps run in order because each uses the previous result: workspace models, the
        /// shared file-level mapping, the merged feature files, then the flattened optional
        /// functions, all wrapped into one program that becomes SelectedProgram. Any exception is
        /// logged and swallowed, leaving Programs as far as it got.
        /// </summary>
        public void LoadWorkspacesFromProgramData()
        {
            try
            {
                var workspacesPathOnDisk = Path.Combine(EUtil.GetProgramDataFolder(), "Workspace");
                if (!Directory.Exists(workspacesPathOnDisk))
                {
                    GlobalSingleton.LogError("Workspace folder not found: " + workspacesPathOnDisk);
                    return;
                }
                
                var workspacePaths = GetWorkspaceDirectories(workspacesPathOnDisk);
                // With no subfolders the load still continues and adds a program with no
                // workspaces or files.
                if (workspacePaths.Length == 0)
                {
                    GlobalSingleton.LogMessage("No workspace directories found in: " + workspacesPathOnDisk);
                    
                }
                var workspaceModels = BuildWorkspaceModels(workspacePaths);
                // ProcessFeatureFiles sets mapping[i] for each workspace it visits, so every entry
                // of this shared list ends up checked once all workspaces are processed, whatever
                // files they contain.
                var mapping         = InitializeWorkspaceMappings(workspacePaths);
                var featureFiles = ProcessFeatureFiles(workspacePaths, mapping);
                var optionalFunctions = BuildOptionalFunctions(featureFiles);

                AddProgramModel(workspaceModels, featureFiles, optionalFunctions);
                SelectedProgram = Programs.FirstOrDefault();
                
            }
            catch (Exception ex)
            {
                GlobalSingleton.LogError($"LoadWorkspacesFromProgramData failed\n{ex}");
            }
        }
        
        /// <summary>
        /// Returns every sub-directory inside the top-level Workspace folder.
        /// </summary>
        private static string[] GetWorkspaceDirectories(string workspacesFolder)
        {
            try
            {
                return Directory.GetDirectories(workspacesFolder);
            }
            catch (Exception ex)
            {
                GlobalSingleton.LogError($"Failed reading workspace directories\n{ex}");
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Builds one <see cref="WorkspaceModel"/> per directory.
        /// </summary>
        private static List<IWorkspace> BuildWorkspaceModels(string[] workspacePaths)
        {
            var list = new List<IWorkspace>(workspacePaths.Length);

            foreach (var path in workspacePaths)
            {
                // The folder name is the workspace name that WriteToProgramData later uses to
                // rebuild the folder path.
                var name = Path.GetFileName(path);
                list.Add(new WorkspaceModel { Name = name });
            }
            return list;
        }

        /// <summary>
        /// Creates an empty, fully-unchecked mapping list (one entry per workspace).
        /// This list is *shared* by all files and is later updated in place.
        /// </summary>
        private static List<IWorkspaceMapping> InitializeWorkspaceMappings(string[] workspacePaths) =>
            new List<IWorkspaceMapping>(workspacePaths
                .Select(_ => new WorkspaceMappingModel())
                .ToList());

        /// <summary>
        /// Parses menus.xml + toolbars.xml of every workspace and fills in
        /// the UI hierarchy.  Returns the list of distinct feature files.
        /// </summary>
        private static List<IFeatureFile> ProcessFeatureFiles(string[] workspacePaths, List<IWorkspaceMapping> mapping)
        {
            // Files are matched across workspaces by root element name, so documents with the same
            // root in different workspaces merge into one feature file whose sections and
            // functions carry one check per workspace.
            var featureFiles = new List<IFeatureFile>();

            for (var i = 0; i < workspacePaths.Length; i++)
            {
                var workspacePath = workspacePaths[i];

                // Mark that the current workspace contains files by default.
                mapping[i].IsChecked = true;

                // Always look for both XML-Files – missing ones are simply skipped.
                var xmlCandidates = new[]
                {
                    Path.Combine(workspacePath, "menus.xml"),
                    Path.Combine(workspacePath, "toolbars.xml")
                };

                foreach (var xmlPath in xmlCandidates)
                {
                    // A workspace lacking one of the files contributes nothing to it, but its
                    // index is still kept in all mappings.
                    if (!File.Exists(xmlPath)) continue;

                    try
                    {
                        // A load or parse failure is logged per file, and the remaining files are
                        // still processed.
                        var doc = XDocument.Load(xmlPath);
                        var rootName = doc.Root?.Name;
                        if (rootName == null) continue;

                        var existing = featureFiles
                            .FirstOrDefault(o => o.Name == rootName);

                        if (existing == null)
                        {
                            var newFileModel = new FeatureFileModel
                            {
                                Name             = rootName.ToString(),
                                Sections         = new List<ISection>(),
                                WorkspaceMappings = mapping
                            };

                            // GetFunctionsFromXml fills and returns the same model, so adding its
                            // result adds newFileModel.
                            featureFiles.Add(GetFunctionsFromXml(doc, newFileModel, i, workspacePaths));
                        }
                        else
                        {
                            // existing.WorkspaceMappings is the shared mapping list, already
                            // ticked for i above.
                            existing.WorkspaceMappings[i].IsChecked = true;
                            GetFunctionsFromXml(doc, existing, i, workspacePaths);
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalSingleton.LogError($"{xmlPath}\n{ex}");
                    }
                }
            }
            return featureFiles;
        }
        /// <summary>
        /// Flattens the whole tree once to build the list of *all*
        /// selectable workspace functions (incl. nested children).
        /// </summary>
        private static List<IWorkSpaceFunction> BuildOptionalFunctions(List<IFeatureFile> featureFiles)
        {
            // Top-level functions are checked by tag before being added, nested ones are added
            // unchecked, and the final GroupBy keeps the first entry per Name, so a name found at
            // several depths appears once, from its first occurrence in file, section and feature
            // order.
            var collected = new List<IWorkSpaceFunction>();

            foreach (var file in featureFiles)
            {
                foreach (var section in file.Sections)
                {
                    if (section.Features == null) continue;

                    foreach (var func in section.Features)
                    {
                        // Deduplicate at root-level
                        if (collected.FirstOrDefault(o => o.Tag.Tag == func.Tag.Tag) == null)
                        {
                            collected.Add(new WorkSpaceFunctionModel(func));
                        }

                        // Collect children recursively
                        CollectNestedFunctions(func, collected);
                    }
                }
            }

            // Remove accidental duplicates introduced by the nested step
            return collected
                .GroupBy(f => f.Name)
                .Select(g => g.First())
                .ToList();
        }

        /// <summary>Depth-first recursion that flattens a feature tree into <paramref name="bucket"/>.</summary>
        private static void CollectNestedFunctions(IWorkSpaceFunction parent,
                                                   List<IWorkSpaceFunction> bucket)
        {
            // A null parent or one without children ends the branch.
            if (parent?.Features == null) return;

            foreach (var child in parent.Features)
            {
                // Each child is appended before its own children, giving parent-before-child
                // order.
                bucket.Add(new WorkSpaceFunctionModel(child));
                CollectNestedFunctions(child, bucket);
            }
        }

        /// <summary>
        /// Adds the assembled model to the <see cref="Programs"/> list.
        /// </summary>
        private void AddProgramModel(List<IWorkspace>        workspaceModels,
                                     List<IFeatureFile>      featureFiles,
                                     List<IWorkSpaceFunction> optionalFunctions)
        {
            // The editor path builds exactly one program, named after the running application.
            Programs.Add(new ProgramModel
            {
                Name              = EUtil.GetApplicationName(),
                Workspaces        = workspaceModels,
                Files             = featureFiles,
                OptionalFunctions = optionalFunctions
            });
        }
        /// <summary>
        /// When the catalog entry is null, text, description and icon are all null; otherwise the
        /// icon is taken from getIcon(32).
        /// </summary>
        private static WorkSpaceFunctionModel GetWorkSpaceFunctionModel(string tag, Functions.WorkspaceFunction f, List<IWorkspaceMapping> mapping, string currentSection, bool isSeparator, string id)
        {
            return new WorkSpaceFunctionModel(tag, f?.Text 
                                                 , f?.Description 
                                                 , f?.Icon == null ? null : f.getIcon(32), mapping, currentSection, isSeparator, id);
        }
        /// <summary>
        /// Adds one table row's function to program i. Column i+1 is split on ';' into one check
        /// per workspace, each mapping carrying the program name. The target section is the last
        /// section of the program's last file, so rows attach to whatever AddSection created most
        /// recently. A row becomes a child when an open function other than itself is on top of the
        /// stack, or when more than one is open; otherwise it is a top-level feature of that
        /// section.
        /// </summary>
        private void AddFunction(int i, string[] parts,string tag, Functions.WorkspaceFunction feature, string currentSection, KeyValuePair<string,string> currentFeatureContainer, List<IProgram> programs, Stack<KeyValuePair<string,string> > feautresInFeatureStack, string id)
        {
            var pp = programs.ElementAt(i);
            var programChecks = parts[i + 1]?.Split(';').Select(x => x.ToLower() == "x" || x.ToLower().Contains("x")).ToArray();
            var mapping = new List<IWorkspaceMapping>(programChecks.Select(o => new WorkspaceMappingModel() { IsChecked = o, Name = pp.Name }).ToList());
            var isSeparator = tag.Contains("<Separator/>");
            var fm = GetWorkSpaceFunctionModel(tag, feature, mapping, currentSection,isSeparator,id);
            var fl = programs.ElementAt(i).Files.LastOrDefault();

            var section = fl?.Sections.LastOrDefault();

            // Stack enumeration runs from top to bottom, so the innermost open function is tried
            // first.
            var reverseList = feautresInFeatureStack.ToList();

            // Recursive feature under feautres case
            if (
                (!string.IsNullOrEmpty(currentFeatureContainer.Value) && currentFeatureContainer.Value != tag)  ||  // This is case where the feature is a child of a feautre
                feautresInFeatureStack.Count >1
                )
            {
                // Example: rows "<A>", "<B/>", "</A>". Row "<A>" is pushed; the container is its
                // own tag and the stack holds one entry, so A goes to the section. Row "<B/>" sees
                // container "<A>" differing from its tag, finds A by tag and A's row id, and is
                // added under A.
                IWorkSpaceFunction parentFeature = null;
                
                foreach (var p in reverseList)
                {
                    // The search starts at the section's last feature, since an open block belongs
                    // to the most recent top-level entry.
                    parentFeature = FindFeatureRecursive(section.Features.LastOrDefault(), p.Value,p.Key);
                    if (parentFeature != null)
                    {
                        break;
                    }
                }

                

                // Fallbacks: look inside the last child of that feature for the current container,
                // and failing that attach to the section's last feature itself.
                if (parentFeature == null)
                {
                    var ll = section.Features.LastOrDefault();
                    parentFeature = FindFeatureRecursive(ll?.Features?.LastOrDefault(), currentFeatureContainer.Value, currentFeatureContainer.Key);

                    if (parentFeature == null)
                    {
                         parentFeature = section.Features.LastOrDefault();
                    }
                }
                // The parent's Features may still be null; it is created before the first child is
                // added.
                if (parentFeature.Features == null)
                {
                    parentFeature.Features = new List<IWorkSpaceFunction>();
                }
                parentFeature.Features?.Add(fm);
                
            }
            else if (section != null)
            {
                // This is the case when top-level features
                section.Features.Add(fm);
            }
        }

        /// <summary>
        /// Handles a block start tag for program i. If the program already has a file whose name
        /// contains fileTag, a section named after the tag without "_Toolbar" is appended with this
        /// row's checks. Otherwise this row is the file's root tag: a file model is created with
        /// the row's checks as its file-level mapping, and currentSection is cleared so the next
        /// unknown tag starts a section.
        /// </summary>
        private void AddSection(int i, string[] parts, List<IProgram> Programs, string fileTag, ref string currentSection)
        {
            var pp = Programs.ElementAt(i);
            // Cells are trimmed before the x test; any cell containing an x counts as checked.
            var programChecks = parts[i + 1]?.Split(';').Select(x => x.ToLower().Trim() == "x" || x.ToLower().Trim().Contains("x")).ToArray();
            var mapping = new List<IWorkspaceMapping>(programChecks.Select(o => new WorkspaceMappingModel() { IsChecked = o, Name = pp.Name }).ToList());
            
            // Containment, not equality, finds the file, and the last match is taken.
            var f = pp.Files.LastOrDefault(o => o.Name.Contains(fileTag));

            if (f != null)
            {
                f.Sections.Add(new SectionModel()
                {
                    Name = currentSection.Replace("_Toolbar",""),
                    Features = new List<IWorkSpaceFunction>(),
                    WorkspaceMappings = mapping
                });
            }
            else
            {
                var fileModel = new FeatureFileModel()
                {
                    Name = fileTag,
                    Sections = new List<ISection>(),
                    WorkspaceMappings = mapping
                };
                pp.Files.Add(fileModel);
                currentSection = "";
            }
        }

        /// <summary>
        /// Rebuilds the master table from the edited view model. Each row has a first cell padded
        /// to 78 characters followed by one 11-wide cell per program, holding that program's
        /// workspace checks joined with ';'. Only the first program's files, sections and features
        /// decide which rows exist; each program's checks are looked up in its own tree by file
        /// name, section name, tag and id, and left blank where nothing matches.
        /// </summary>
        public void WriteToCSV(MasterCsvEditorViewModel vm, string masterLocation)
        {
            Programs = vm.Programs.Select(o => o.Model).ToList();
            var table = new List<List<string>>();
        
            // Write the headers
            var p = Programs.Count;
        
            // Program names lose a "NaviModel " prefix and are padded to the 11-character cell
            // width.
            var headers = Programs.Select(o => o.Name.Replace("NaviModel ", "").PadRight(11)).ToList();
            var checks = new List<string>();
            for (int i = 0; i < p; i++)
            {
                checks.Add(" ".PadRight(11));
            }

            // A blank 78-character first cell keeps the check columns aligned under tag rows.
            var emptyChecks = new List<string> { " ".PadRight(78) };
            emptyChecks.AddRange(checks);

            var emptyLine = new List<string> {  " ".PadRight(78) };
            emptyLine.AddRange(headers);
            
            // Blank row, program-name row, blank row; inserted after each file's root tag and
            // after every section.
            var sectionSeparator = new List<List<string>>{ emptyChecks, emptyLine, emptyChecks };
        
            // No programs, or a first program without files, yields an empty table that still
            // overwrites the file.
            var files = Programs.FirstOrDefault()?.Files;
            
            if (files != null)
            {
                foreach (var file in files)
                {
                    AddFileToTable(file,table,checks,emptyChecks,sectionSeparator);
                }
            }
        
            WriteTableToFile(masterLocation,table);
        }

        /// <summary>
        /// Saves each program's name with its workspace names through WriteProgramsToXml to the
        /// location from GetProgramsAndWorkspacesLocation. Two programs with the same name make
        /// ToDictionary throw ArgumentException.
        /// </summary>
        private void WriteProgramsAndWorkspacesCsv()
        {
            var location = Compiler.GetProgramsAndWorkspacesLocation();
            var workspaces = Programs.ToDictionary(
                o => o.Name, p => p.Workspaces.Select(j => j.Name).ToList());
            var models = workspaces.Select(kvp => new Compiler.program(kvp.Key, kvp.Value)).ToList();
            Compiler.WriteProgramsToXml(location, models); 
        }
        
        /// <summary>
        /// Writes one file block: a "#File=" row, the root open tag with file-level checks, the
        /// header block, every section, the root close tag and two blank rows. As called from
        /// WriteToCSV, emptyChecks receives only the blank per-program cells and emptyLine a
        /// complete blank row.
        /// </summary>
        private void AddFileToTable(IFeatureFile file, List<List<string>> table,List<string> emptyChecks, List<string> emptyLine,
            List<List<string>> sectionSeparator)
        {
            var fileHeader = new List<string>{("#File=" + file.Name).PadRight(78)};
            // Files whose name contains "Toolbar", matched case-sensitively, get "_Toolbar"
            // appended to every section tag; AddSection strips it again when reading.
            var append = file.Name.Contains("Toolbar") ? "_Toolbar" : "";

            fileHeader.AddRange(emptyChecks);
            table.Add(fileHeader);

            // The root tag replaces "s.xml" in the file name with "XML", so "menus.xml" gives
            // "<menuXML>".
            var fileSection = file.Name.Replace("s.xml","XML");
            var sectionOpenTag = new List<string> { ("<" + fileSection + ">").PadRight(78) };
            var sectionCloseTag = new List<string> { ("</" + fileSection + ">").PadRight(78) };

            // The open-tag row enters the table before its checks are computed; the checks still
            // appear because the table holds the list itself and is written only at the end.
            table.Add(sectionOpenTag);

            var fileChecks = new List<string>();
            GetFileChecks(file, fileChecks);
            
            sectionOpenTag.AddRange(fileChecks);
            
            table.AddRange(sectionSeparator);
            foreach (var section in file.Sections)
            {
                AddSectionToTable(section, file, table,append,sectionSeparator);
            }
            sectionCloseTag.AddRange(fileChecks);

            table.Add(sectionCloseTag);
            table.Add(emptyLine);

            table.Add(emptyLine);
        }

        /// <summary>
        /// Writes one section: the open tag with section checks, one row per feature with nested
        /// ones between open and close rows, the close tag with the same checks, then the header
        /// block. Example: section "File Menu" in a toolbar file gives "&lt;File_Menu_Toolbar&gt;",
        /// while its checks are looked up under the unchanged name.
        /// </summary>
        private void AddSectionToTable(ISection section, IFeatureFile file, List<List<string>> table, string append, List<List<string>> sectionSeparator)
        {
            var sectionName = section.Name;
            var tag = (sectionName+append).Replace(" ","_");

            var listSectionOpenTag = new List<string>{("<" + tag + ">").PadRight(78)};
            var listSectionCloseTag = new List<string>{("</" + tag + ">").PadRight(78)};
            var sectionChecks = new List<string>();
            GetSectionChecks(file, sectionName, sectionChecks);
            
            listSectionOpenTag.AddRange(sectionChecks);
            
            table.Add(listSectionOpenTag);
            
            GetFeatureChecks(section.Features,file,sectionName,table);

            listSectionCloseTag.AddRange(sectionChecks);
            table.Add(listSectionCloseTag);
            table.AddRange(sectionSeparator);
        }
        
        /// <summary>
        /// Each row is written as its cells joined by commas, one row per line, overwriting an
        /// existing file.
        /// </summary>
        private void WriteTableToFile(string filePath, List<List<string>> table)
        {
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                foreach (var row in table)
                {
                    writer.WriteLine(string.Join(",", row));
                }

                writer.Flush();
            }
        }
        
        /// <summary>
        /// One cell per program: the file-level checks of the program's file with the same name, or
        /// a blank cell when the file or its mappings are missing. Example: checked, unchecked,
        /// checked gives "X; ;X" padded to 11 characters; longer joins are not cut to 11.
        /// </summary>
        private void GetFileChecks(IFeatureFile file, List<string> filechecks)
        {
            foreach (var p in Programs)
            {
                var x = p.Files.FirstOrDefault(o => o.Name == file.Name);
                var checks = x?.WorkspaceMappings.Select(o => o.IsChecked ? "X" : " ").ToList();
                if (checks != null && checks.Count > 0)
                {
                    filechecks.Add(string.Join(";", checks).PadRight(11));
                }
                else
                {
                    filechecks.Add(" ".PadRight(11));
                }
            }
        }
        
        /// <summary>
        /// Same cell format as GetFileChecks, taken from the same-named section of the same file in
        /// each program.
        /// </summary>
        private void GetSectionChecks(IFeatureFile file, string sectionName, List<string> sectionChecks)
        {
            foreach (var p in Programs)
            {
                var checks = p.Files.FirstOrDefault(o => o.Name == file.Name)
                    ?.Sections.FirstOrDefault(o => o.Name == sectionName)
                    ?.WorkspaceMappings.Select(o => o.IsChecked ? "X" : " ").ToList();
                if (checks != null && checks.Count > 0)
                {
                    sectionChecks.Add(string.Join(";", checks).PadRight(11));
                }
                else
                {
                    sectionChecks.Add(" ".PadRight(11));
                }
            }
        }
        
        /// <summary>
        /// Writes one row per function in order. A function with children gets an open row, its
        /// children through a recursive call, then a closing row made by turning "&lt;" into
        /// "&lt;/", both with the same checks. Its tag is pushed before the call and popped at the
        /// start of the call, where it becomes the parent tag used to find the children's checks.
        /// Top-level rows are indented 6 spaces, rows with a parent tag 6 more, plus 6 per tag
        /// still left on the stack.
        /// </summary>
        private void GetFeatureChecks(List<IWorkSpaceFunction> workSpaceFunctions ,IFeatureFile file, string sectionName, List<List<string>> table, Stack<string> parentFeatureTags = null)
        {
            var tag = "";
            
            if (parentFeatureTags != null && parentFeatureTags.Count > 0)
            {
                tag = parentFeatureTags.Pop();
            }
            foreach (var workSpaceFunction in workSpaceFunctions)
            {
                var currentTag = workSpaceFunction.Tag.Tag;
                var id = workSpaceFunction.Id;
                var featureTag = currentTag.Trim();
                featureTag = featureTag.PadLeft(6 + featureTag.Length);
                
                if (!string.IsNullOrWhiteSpace(tag))
                {
                    featureTag = featureTag.PadLeft(6 + featureTag.Length);
                }
                for (var j = 0; j < (parentFeatureTags?.Count ?? 0); j++)
                {
                    featureTag = featureTag.PadLeft(6+featureTag.Length);
                }
                
                // The -78 alignment pads the cell to 78 characters on the right without truncating
                // longer tags.
                var tableRow = new List<string>(){$"{featureTag,-78}"};
                
                var tableRowClosingTag = new List<string>(){$"{featureTag.Replace("<", "</"),-78}"};
                var featureChecks = new List<string>();
                
                GetFeatureChecks(file, sectionName, tag, currentTag, featureChecks,id);

                if (workSpaceFunction.Features != null && workSpaceFunction.Features.Any())
                {
                    tableRow.AddRange(featureChecks);
                    table.Add(tableRow);

                    if (parentFeatureTags == null)
                    {
                        parentFeatureTags = new Stack<string>();
                    }
                    parentFeatureTags.Push(currentTag);
                    GetFeatureChecks(workSpaceFunction.Features, file, sectionName, table,parentFeatureTags);
                    tableRowClosingTag.AddRange(featureChecks);
                    table.Add(tableRowClosingTag);
                }
                else
                {
                    tableRow.AddRange(featureChecks);
                    table.Add(tableRow);
                }
                
            }
        }
        
        /// <summary>
        /// Fills one check cell per program for one function. With a parent tag ft, the parent is
        /// sought among the section's top-level features with that tag, by id when several share
        /// it, and the function is then searched inside it by tag and id. When no top-level parent
        /// matches, as for a function whose parent is itself nested unless a top-level feature
        /// shares that tag, every top-level tree of the section is searched instead. Without a
        /// parent, only top-level features with the tag count, and id decides only among
        /// duplicates.
        /// </summary>
        private void GetFeatureChecks(IFeatureFile file, string sectionName, string ft, string featureName,List<string> featureChecks,string id)
        {
            foreach(var p in Programs)
            {
                var section = p.Files.FirstOrDefault(o => o.Name == file.Name)?.Sections.FirstOrDefault(o => o.Name == sectionName);
                IWorkSpaceFunction foundFeature = null;
                if (!string.IsNullOrEmpty(ft))
                {
                    var children = section?.Features.Where(o => o.Tag.Tag == ft).ToList();
                    IWorkSpaceFunction parentFeature;
                    if (children != null && children.Count() > 1)
                    {
                        parentFeature = children?.FirstOrDefault(o => o.Id == id);
                    }
                    else if (children != null && children.Count() == 1)
                    {
                        parentFeature = children?.FirstOrDefault();
                    }
                    else
                    {
                        parentFeature = section?.Features.FirstOrDefault(o => o.Tag.Tag == ft);
                    }

                    if (parentFeature != null)
                    {
                        foundFeature = FindFeatureRecursive(parentFeature, featureName, id);
                    }
                    else if(section?.Features != null)
                    {
                        foreach (var t in section?.Features)
                        {
                            foundFeature = FindFeatureRecursive(t, featureName, id);
                            if (foundFeature != null)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    var children = section?.Features.Where(o => o.Tag.Tag == featureName).ToList();
                    if (children != null && children.Count() > 1)
                    {
                        foundFeature = children?.FirstOrDefault(o => o.Id == id);
                    }
                    else if (children != null && children.Count() == 1)
                    {
                        foundFeature = children?.FirstOrDefault();
                    }
                }
                
                
                // No match yields a blank cell rather than an error.
                var checks = foundFeature?.WorkspaceMappings.Select(o => o.IsChecked ? "X" : " ").ToList();
                
                if (checks != null && checks.Count > 0)
                {
                    featureChecks.Add(string.Join(";", checks).PadRight(11));
                }
                else
                {
                    featureChecks.Add(" ".PadRight(11));
                }
            }
        }
        
        /// <summary>
        /// Drops only characters outside the XML character range; it does not make a string a valid
        /// element name.
        /// </summary>
        string ReplaceInvalidXmlCharacters(string input)
        {
            return new string(input.Where(c => System.Xml.XmlConvert.IsXmlChar(c)).ToArray());
        }
        
        /// <summary>
        /// Depth-first, parent before children; returns the first feature whose tag and Id both
        /// match, or null, so a feature with the right tag but another id is passed over.
        /// </summary>
        private IWorkSpaceFunction FindFeatureRecursive(IWorkSpaceFunction feature, string featureName, string id)
        {
            if (feature == null)
                return null;

            if (feature.Tag.Tag == featureName && feature.Id == id)
                return feature;

            if (feature.Features != null && feature.Features.Any())
            {
                foreach (var childFeature in feature.Features)
                {
                    var foundFeature = FindFeatureRecursive(childFeature, featureName,id);
                    if (foundFeature != null)
                        return foundFeature;
                }
            }

            return null;
        }


        /// <summary>
        /// Runs the save. Each edited program's model is copied into the program with the same
        /// name, so programs missing from the view model keep their state. In designer mode the
        /// programs list and then the master table are written before the table is compiled. In
        /// editor mode the workspace XML is written, and the returned paths go to remotes only when
        /// this machine is the sync master, at least one file was written and the user answers OK,
        /// which the message box reports as 0.
        /// </summary>
        public void OnControlClosed(MasterCsvEditorViewModel masterCsvEditorViewModel)
        {
            foreach (var wf in masterCsvEditorViewModel.Programs)
            {
                Programs.FirstOrDefault(o => o.Name == wf.Name)?.Update(wf.Model);
            }

            var lla = new List<string>();
            if (writeToCSV)
            {
                WriteProgramsAndWorkspacesCsv();
                var masterLocation = Compiler.GetMasterLocation();
                WriteToCSV(masterCsvEditorViewModel, masterLocation);
                EUtil.showFileReadyMessage(masterLocation, "new Master", true, true);
                Compiler.Compile(masterLocation);
            }
            else
            {
                lla = WriteToProgramData();
            }

            if(SyncRoot.IsMaster() && !writeToCSV
                && lla.Any()
                && EUtil.ShowMessageBox("Send to remotes?", "Workspaces","OK|Cancel") == 0)
            {
                SyncRoot.SendToRemotes(lla);
            }
        }
        
        /// <summary>
        /// Writes the first program's feature tree into one folder per workspace under program
        /// data. Folders of workspaces no longer listed are deleted recursively first, which also
        /// keeps them out of the template choice for new folders. A new workspace folder is seeded
        /// by copying the template folder's files, which the generated documents then overwrite.
        /// Returns the paths that were saved.
        /// </summary>
        private List<string> WriteToProgramData()
    {
        // ――― prepare fresh workspace folders on disk ―――
        var workpsacesFolder = EUtil.GetProgramDataFolder() + "\\Workspace";
        var workspacefiles = new List<string>();

        var featureFiles = Programs.FirstOrDefault()?.Files;      // master feature sets
        var workspaces   = Programs.FirstOrDefault()?.Workspaces; // target folders

        // No workspaces means nothing is deleted or written, and the empty list suppresses the
        // sync prompt.
        if (workspaces == null || !workspaces.Any())
            return workspacefiles;

        // Delete any obsolete workspace folders
        foreach (var folder in Directory.GetDirectories(workpsacesFolder))
        {
            var name = Path.GetFileName(folder);
            // Folder names are compared exactly with workspace names, so a renamed workspace's old
            // folder is removed.
            if (!workspaces.Select(o => o.Name).Contains(name))          // no longer needed
                Directory.Delete(folder, true);
        }

        // ――― walk through every workspace in the UI ―――
        for (var i = 0; i < workspaces.Count; i++)
        {
            var ws = workspaces[i];

            // 1) build one XDocument per feature-file (menus.xml, toolbars.xml …)
            var xdocs = new List<XDocument>();
            // The index i selects each feature's check for this workspace.
            PrepareWorkspaceDocumentsFromGui(featureFiles, xdocs, i);

            // 2) make sure target folder exists and is seeded with template files
            var wsFolder = Path.Combine(workpsacesFolder, ws.Name);

            if (!Directory.Exists(wsFolder))
            {
                // With no template folder available, the workspace folder is not created here.
                var defaultFolder = GetDefaultWorkspaceFolder(workpsacesFolder);
                if (defaultFolder != null)
                    PrepareNewFolderWithFilesFromDefaultWorkspace(defaultFolder, wsFolder);
            }

            // 3) save (overwrite if the file already existed)
            foreach (var doc in xdocs)
                WriteWorkspaces(doc, wsFolder,workspacefiles);
        }
        return workspacefiles;
    }

        /// <summary>
        /// Converts the (possibly modified) tag/checkbox tree into one
        /// <see cref="XDocument"/> per feature file for the given workspace.
        /// </summary>
        private void PrepareWorkspaceDocumentsFromGui(List<IFeatureFile> featureFiles,
                                                      List<XDocument>   workspaceDocs,
                                                      int               i)
        {
            // Each feature file yields a document for every workspace, even when only the root
            // remains. A section is emitted only when at least one of its top-level features is
            // checked for workspace i; the section's own mapping is not consulted. Top-level
            // element names drop the angle brackets and slash of the stored tag, so "<Open/>"
            // becomes Open.
            foreach (var file in featureFiles)
            {
                // root element e.g. <menus> ...
                var xdoc = new XDocument();
                workspaceDocs.Add(xdoc);

                var root = new XElement(ReplaceInvalidXmlCharacters(file.Name));
                xdoc.Add(root);

                foreach (var section in file.Sections)
                {
                    if (section.Features == null || !section.Features.Any()) continue;
                    // Each top-level feature needs a mapping at index i.
                    if (!section.Features.Any(o => o.WorkspaceMappings[i].IsChecked)) continue;

                    var sectionEl = new XElement(ReplaceInvalidXmlCharacters(section.Name));
                    root.Add(sectionEl);

                    foreach (var feature in section.Features)
                    {
                        if (!feature.WorkspaceMappings[i].IsChecked) continue;

                        var funcEl = new XElement(ReplaceInvalidXmlCharacters(feature.Tag.Tag)
                                                  .Replace("<", "")
                                                  .Replace("/>", "")
                                                  .Replace(">", ""));
                        sectionEl.Add(funcEl);

                        AddFeatures(feature, funcEl, i);
                    }
                }
            }
        }

        /// <summary>Saves the document into the workspace folder and records the written file.</summary>
        static void WriteWorkspaces(XDocument workspaceDoc, string workspaceFolder, List<string> workspacefiles)
        {
            // e.g. "menus.xml"
            var fileName = workspaceDoc.Root.Name
                                        .ToString()
                                        .ToLower()
                                        .Replace("xml", "s.xml");

            // The file name is the root name lower-cased with "xml" replaced by "s.xml", so a root
            // named MenuXML gives "menus.xml".
            var fileLocation = Path.Combine(workspaceFolder, fileName);

            try
            {
                // Wait until the file is free (avoids collisions if another
                // application still holds a lock)
                int timeOut = 0;
                // Polls up to 1000 times with no pause, then saves whether or not the file became
                // ready.
                while (!FileUtils.IsFileReady(fileLocation))
                {
                    timeOut++;
                    if (timeOut > 1000) break;
                }

                workspaceDoc.Save(fileLocation);
                workspacefiles.Add(fileLocation);
            }
            catch (Exception ex)
            {
                // A failed save is logged and its path is left out of the returned list, so it is
                // not sent to remotes.
                GlobalSingleton.LogError("Workspace File not written to: " + fileLocation);
                ECrashLog.writeLogLine(ex.ToString());
            }
        }
        
        /// <summary>Creates the directory and copies every file from the seed workspace.</summary>
        static void PrepareNewFolderWithFilesFromDefaultWorkspace(string defaultWorkspaceFolder,
                                                                  string newWorkspaceFolder)
        {
            // Only files directly inside the template folder are copied, overwriting same-named
            // files; subfolders are not copied.
            Directory.CreateDirectory(newWorkspaceFolder);

            foreach (var src in Directory.GetFiles(defaultWorkspaceFolder))
            {
                var dst = Path.Combine(newWorkspaceFolder, Path.GetFileName(src));
                File.Copy(src, dst, true);
            }
        }
        
        /// <summary>
        /// Chooses the workspace that will act as the template to copy from:
        /// 1) Folder named like the running application
        /// 2) otherwise the first existing folder
        /// </summary>
        public static string GetDefaultWorkspaceFolder(string workpsacesFolder)
        {
            // Returns null when the Workspace folder has no subfolders or does not exist.
            // WriteToProgramData calls this after deleting obsolete folders, so the template is
            // always one of the kept workspaces.
            string defaultWorkspaceFolder = Path.Combine(workpsacesFolder, EUtil.GetApplicationName());

            if (!Directory.Exists(defaultWorkspaceFolder))
            {
                defaultWorkspaceFolder = GetDirectoriesFromPath(workpsacesFolder).FirstOrDefault();
                if(defaultWorkspaceFolder == null)
                    return null;

                if (!Directory.Exists(defaultWorkspaceFolder))
                    return null;
            }

            return defaultWorkspaceFolder;
        }
        
        /// <summary>Return every first-level sub-directory below <paramref name="path"/>.</summary>
        private static string[] GetDirectoriesFromPath(string path)
        {
            if (Directory.Exists(path))
            {
                return Directory.GetDirectories(path);
            }
            else
            {
                // A missing path yields an empty array, which makes GetDefaultWorkspaceFolder
                // return null.
                Console.WriteLine("The specified path does not exist.");
                return Array.Empty<string>();
            }
        }
        
        /// <summary>
        /// Adds only those features that are checked for the selected workspace.
        /// Recursion keeps the childs that live inside a parent.
        /// </summary>
        static void AddFeatures(IWorkSpaceFunction workSpaceFunction,
                                XElement           featureNode,
                                int                index)
        {
            foreach (var child in workSpaceFunction.Features)
            {
                // A child whose mapping list is too short for index counts as unchecked, and
                // skipping a child also drops all of its descendants.
                if (index < 0 || index >= child.WorkspaceMappings.Count ||
                    !child.WorkspaceMappings[index].IsChecked) continue;

                // The element name is the stored tag as it stands, with no bracket removal.
                var childNode = new XElement( child.Tag.Tag);
                featureNode.Add(childNode);

                // Continue down the tree
                AddFeatures(child, childNode, index);
            }
        }
    }
}
