/*
 * Loads and applies a workspace, a folder under the program-data Workspace directory that holds
 * XML files for toolbars, menus, dialog and context-menu filters, a property-grid blacklist and
 * settings. Workspace picks the folder: either the one passed in, or one chosen by fuzzy name
 * matching against the application and its program flavors. It hands that folder to each XML
 * handler in its fixed list and routes each public query to the handler of the matching type.
 * ShowList keeps a flat map from "type-name" keys to show flags and reloads it when empty or when
 * IsFileUpdated reports true. PropertyBlackList adds a per-type tree of seen names so the filter
 * file can be rewritten with every item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Utils;
using NaviModel.GUI.Menu;

namespace NaviModel.Workspace
{
    /// <summary>
    /// Holds per-type visibility flags for property-grid items; an item with no stored flag is
    /// shown.
    /// </summary>
    internal class PropertyBlackList : ShowList
    {
        /// <summary>
        /// Maps each type name to the XML-escaped item names seen through Filter or loaded from
        /// file. It only grows, since Init clears the flags but not this tree, and it is the sole
        /// source of what WriteXMLFilter writes.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _TreeStructur = new Dictionary<string, HashSet<string>>();
                
        public override string GetXMLTag()
        {
            return "PropertyBlackListXML";
        }

        public override string GetFileName()
        {
            return "PropertyBlackList.xml";
        }

        /// <summary>
        /// The default root is empty, so a fresh file loads no flags and every item shows.
        /// </summary>
        public override string GetDefault()
        {
            return string.Format(@"<{0} version='1.0' date='{1:yyyy-MM-dd}' time='{1:HH:mm:ss}'>
</{0}>", GetXMLTag(), DateTime.Now);
        } 
        
        /// <summary>
        /// A null or empty item name yields the empty key without loading anything. Otherwise the
        /// data is loaded if needed and the key built, e.g. ("Pipe", "Diameter") gives "Pipe-"
        /// followed by GetXmlString("Diameter").
        /// </summary>
        private string GetContextKey(string typeName, string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                return string.Empty;
            }
            LoadData();
            return GetXMLKey(typeName, itemName);
        }

        /// <summary>
        /// Sets the filter value of an item
        /// </summary>
        public void SetFilter(string typeName, string itemName, bool value)
        {
            string key = GetContextKey(typeName, itemName);
            // Inserts or overwrites, so the last call wins. The change lives in memory until
            // WriteXMLFilter runs.
            if (_ShowList.ContainsKey(key))
            {
                _ShowList[key] = value;
            }
            else
            {
                _ShowList.Add(key, value);
            }
        }

        /// <summary>
        /// Writes dictionary to XML
        /// </summary>
        public void WriteXMLFilter(string sFile)
        {
            // Only names in _TreeStructur are written, so a flag set through SetFilter for an item
            // that was never filtered or loaded is not saved.
            var root = new System.Xml.Linq.XElement(GetXMLTag());
            foreach (var type in _TreeStructur.Keys)
            {
                var typeNode = new System.Xml.Linq.XElement(GetXmlString(type));
                foreach (var name in _TreeStructur[type].Distinct().ToList().Where(x=>!string.IsNullOrEmpty(x)))
                {
                    // Tree names are already escaped, so the unescaping GetKey produces the same
                    // key GetXMLKey builds from the raw name.
                    var key = GetKey(type, name);
                    // Items with no stored flag are written as Show="true".
                    var value = true;
                    if (_ShowList.ContainsKey(key))
                    {
                        value = _ShowList[key];
                    }
                    var subNode = new System.Xml.Linq.XElement(name);
                    subNode.SetAttributeValue("Show", value);
                
                    typeNode.Add(subNode);
                }
                root.Add(typeNode);
            }
            Alvetro.Utils.EUtil.WriteXml(sFile, root);
        }
        /// <summary>
        /// Only records the name in the tree; the flag itself was already stored by AddData.
        /// </summary>
        public override void AddXMLData(string type, string name, bool value)
        {
            AddToTree(type, name);
        }
        public bool Filter(string typeName, string itemName)
        {
            // Tabs are stripped before the lookup, so "\tDepth" and "Depth" read the same flag.
            var changedName = itemName.Replace("\t","");
            var key = GetContextKey(typeName, changedName);
            bool value = true;
            if (_ShowList.ContainsKey(key))
            {
                value = _ShowList[key];
            }
            // Recording the item here makes the next WriteXMLFilter include it, even if it was
            // never hidden.
            AddToTree(typeName, itemName);
            return value;
        }
        private void AddToTree(string typeName, string itemName)
        {
            // A type gets its name set the first time it is seen.
            if (!_TreeStructur.ContainsKey(typeName))
            {
                _TreeStructur.Add(typeName, new HashSet<string>());
            }
            var name = GetXmlString(itemName);

            if (!_TreeStructur[typeName].Contains(name))
            {
                _TreeStructur[typeName].Add(name);
            }
        }
        /// <summary>
        /// Unescapes the name from the file, and GetXMLKey escapes it again. For a duplicate key
        /// the first value read wins; the name is then added to the tree so saving writes it back.
        /// </summary>
        protected override void AddData(string type, string name, bool value)
        {
            var key = GetXMLKey(type, WorkspaceXML.GetStringFromXml(name));
            if (!_ShowList.ContainsKey(key))
            {
                _ShowList.Add(key, value);
            }
            AddXMLData(type, WorkspaceXML.GetStringFromXml(name), value);
        }
    }

    /// <summary>
    /// Base for workspace XML files that map type/item pairs to show flags.
    /// </summary>
    public abstract class ShowList : WorkspaceXML
    {
        /// <summary>
        /// Keys look like "type-escapedName"; a missing key means the caller's default applies.
        /// </summary>
        protected readonly Dictionary<string, bool> _ShowList = new Dictionary<string, bool>();

        protected virtual void LoadData()
        {
            // Reloads when nothing is cached or the file reports an update. If the load yields
            // nothing, the map stays empty and the next call tries again.
            if (!_ShowList.Any() || IsFileUpdated())
            {
                Init();
                var xmlData = GetXmlData();
                // A missing document or a root whose name differs from GetXMLTag leaves the map
                // empty.
                if (xmlData == null || xmlData.Name.ToString() != GetXMLTag())
                {
                    return;
                }

                foreach (var child in xmlData.Elements())
                {
                    AddData(child);
                }
            }
        }

        public override void Init()
        {
            _ShowList.Clear();
        }

        /// <summary>
        /// Escapes the item name; GetKey below expects a name that is already escaped.
        /// </summary>
        protected string GetXMLKey(string nodeName, string keyName)
        {
            return string.Format("{0}-{1}", nodeName, GetXmlString(keyName));
        }

        protected string GetKey(string nodeName, string keyName)
        {
            return string.Format("{0}-{1}", nodeName, keyName);
        }

        /// <summary>
        /// Walks the tree recursively. Each attribute on a node adds one entry keyed by the
        /// parent's name and the node's name. For &lt;Pipe&gt;&lt;Diameter
        /// Show="False"/&gt;&lt;/Pipe&gt; under the root, this gives ("Pipe", "Diameter", false);
        /// Pipe itself has no attributes and adds nothing.
        /// </summary>
        protected virtual void AddData(System.Xml.Linq.XElement node)
        {
            foreach (var attribute in node.Attributes())
            {
                // Only the text "false", in any letter case, gives false; "0", empty or any other
                // value gives true. Any attribute counts, not only Show.
                bool value = !attribute.Value.ToLower().Equals("false");
                if(node.Parent != null)
                {
                    AddData(node.Parent.Name.ToString(), node.Name.ToString(), value);
                }
            }

            foreach (var child in node.Elements())
            {
                AddData(child);
            }
        }

        /// <summary>
        /// Unescapes both parts before building the key. As in the override, the first value for a
        /// key wins.
        /// </summary>
        protected virtual void AddData(string type, string name, bool value)
        {
            var key = GetXMLKey(GetStringFromXml(type), GetStringFromXml(name));
            if (!_ShowList.ContainsKey(key))
            {
                _ShowList.Add(key, value);
            }
            AddXMLData(GetStringFromXml(type), GetStringFromXml(name), value);
        }

        /// <summary>
        /// Hook for subclasses to track loaded names; the base version does nothing.
        /// </summary>
        public virtual void AddXMLData(string type, string name, bool value)
        {
        }
    }

    /// <summary>
    /// Supplies the toolbar layout: root tag, file name Toolbars.xml and default XML.
    /// </summary>
    public class Toolbars : WorkspaceGuiBase
    {
        public override string GetXMLTag()
        {
            return "ToolbarXML";
        }

        public override string GetFileName()
        {
            return "Toolbars.xml";
        }

        public override string GetDefault()
        {
            // Each child of the root is one toolbar, and its children name the buttons in order,
            // with Separator elements as dividers. {0} and {1} fill the root tag and the current
            // date and time, as in the menu default.
            return string.Format(@"<{0} version='1.0' date='{1:yyyy-MM-dd}' time='{1:HH:mm:ss}'>
 <File_Toolbar>
  <newproject/>
  <openToolStripButton/>
  <saveToolStripButton/>
  <Separator/>
  <OnConnect/>
 </File_Toolbar>
 <View_Toolbar>
  <toggle2DButton/>
  <OnToggleBoundingBox/>
  <togglesurfacegrid/>
  <OnNorthUp/>
  <ToggleProfileButton/>
  <measureButton/>
  <newGeoRef/>
  <AddCameraKey/>
 </View_Toolbar>
 <DTM_Toolbar>
  <LightSettings/>
  <SelectPalette/>
  <fillSecondaryButton/>
  <fadeButton/>
  <OpacityButton/>
  <Separator/>
  <ShowPoints/>
  <ShowAccepted/>
  <ShowRejected/>
  <Bigger/>
  <Smaller/>
 </DTM_Toolbar>
 <Tools_Toolbar>
  <digitizeButton/>
  <newWaypointButton/>
  <newChartButton/>
 </Tools_Toolbar>
 <Video_Toolbar>
  <BringVideo/>
  <VideoBackward/>
  <VideoForward/>
  <VideoPlay/>
  <VideoDecrease/>
  <VideoIncrease/>
 </Video_Toolbar>
 <KP_Toolbar>
  <StepKpBack/>
  <StepKpForward/>
  <GoToKp/>
 </KP_Toolbar>
 <Pipe_Toolbar>
  <newPipe/>
  <newDigitizedPipe/>
  <newDigitizedCover/>
  <SnapPipe/>
  <AutoForward/>
 </Pipe_Toolbar>
 <FlyMode_Toolbar>
  <toggleFlyModeButton/>
 </FlyMode_Toolbar>
 <Point_Cloud_Toolbar>
  <exportXYZButton/>
  <optimizePointCloudButton/>
  <ToggleAxisProfileButton/>
  <Separator/>
  <PointSizePlusButton/>
  <PointSizeMinusButton/>
  <AlignPointCloudButton/>
  <Separator/>
  <PointCloudEdgeDetection/>
  <PointCloudDetail/>
  <Separator/>
  <PCSelectToolButton/>
  <PCTransformToolButton/>
  <PCRegionToolButton/>
  <Separator/>
  <PCRegionDeleteButton/>
  <PCRegionremovenoisebutton/>
  <PCRegionCutoutButton/>
  <pcregioncopybutton/>
  <PCRegionInvertButton/>
  <PCRegionRadiusButton/>
  <PCRegionRegisterButton/>
 </Point_Cloud_Toolbar>
</{0}>", GetXMLTag(), DateTime.Now);
        }
    }

    /// <summary>
    /// A Workspace contains a list of different Guis which can be Toolbars or Menus
    /// A file with the workspace layout can store all the information for one workspace
    /// </summary>
    public class Workspace
    {
        public string Name
        {
            get
            {
                // The folder's name is the workspace name.
                return Folder.Name;
            }
        }

        /// <summary>
        /// Pairs a workspace directory with the text of its optional Description.txt. The text is
        /// read once at construction and is null when the file is absent.
        /// </summary>
        public class WorkspaceFolder
        {
            public DirectoryInfo Folder { get; set; }
            public WorkspaceFolder(DirectoryInfo folder)
            {
                Folder = folder;
                // The exact file name is used as the search pattern, so at most one match is
                // expected.
                var descriptionFilePath = Folder.GetFiles("Description.txt");
                if (descriptionFilePath.Any())
                {
                    Description = File.ReadAllText(descriptionFilePath.First().FullName);
                }
            }

            public string Description { get; set; }
        }

        /// <summary>
        /// Returns the path to the file with the toolbar functions or null
        /// </summary>
        public string GetToolbarsFile()
        {
            // Null when no folder is indexed or the folder has no toolbar file.
            return getWorkspaceFilePath(_Toolbar.GetFileName());
        }

        /// <summary>
        /// Returns the path to the file with the filter for the right click context memnu
        /// </summary>
        public string GetContextFilterFile()
        {
            return getWorkspaceFilePath(_ContextMenue.GetFileName());
        }

        public DirectoryInfo Folder { get; private set; }

        /// <summary>
        /// Holds one instance of each handler type. The private accessors below fetch them by type
        /// with First, and IndexWorkspaceFolder prepares them in this order.
        /// </summary>
        private List<WorkspaceXML> _XmlFiles = new List<WorkspaceXML>
        {
            new Toolbars(), new Menus(),new DialogsShowList(),new ContextShowList(),
            new PropertyBlackList(), new WorkspaceSettings()
        };

        public Workspace(DirectoryInfo folder = null)
        {
            // An explicit folder is used only if it exists on disk; otherwise the program-data
            // search runs.
            if (folder != null && Directory.Exists(folder.FullName))
            {
                IndexWorkspaceFolder(folder);
            }
            else
            {
                var path = System.IO.Path.Combine(Alvetro.Utils.EUtil.GetProgramDataFolder(), "Workspace");
                if (Directory.Exists(path))
                {
                    var allAvailableWorkSpaces = Directory.GetDirectories(path);
                    if (allAvailableWorkSpaces.Any())
                    {
                        // Only the subfolders of the first top-level entry returned are candidates
                        // here.
                        allAvailableWorkSpaces = Directory.GetDirectories(allAvailableWorkSpaces.FirstOrDefault());
                        var appName = Alvetro.Utils.EUtil.GetApplicationName();
                        var allAvailablePrograms = Compiler.getPrograms();

                        //make a fuzzy search here 
                        string bestmatchAppName = Alvetro.Utils.FuzzySearch.GetBestMatch(appName, allAvailablePrograms.Select(x => x).ToList());
                        // The program closest to the application name is looked up, and its first
                        // flavor becomes the name to match against the workspace folders.
                        var dropdown = Compiler.getProgramsAndWorkspaces().Where(k => k.name == bestmatchAppName).FirstOrDefault()?.flavors;
                        var selectedProgram = dropdown?.FirstOrDefault();
                        // With no candidate subfolders or no flavor, GetAvailableWorkSpaces
                        // indexes the top-level folder closest to the application name and returns
                        // all top-level folders. Without a flavor, that choice stands. With a
                        // flavor, the match below runs over the top-level folders and re-indexes,
                        // replacing it.
                        if (!allAvailableWorkSpaces.Any() || selectedProgram == null)
                        {
                            allAvailableWorkSpaces = GetAvailableWorkSpaces(path);
                            if (selectedProgram == null)
                            {
                                return;
                            }
                        }
                        //filter out the workspace with the best match
                        var availableWorkspaces = allAvailableWorkSpaces.ToDictionary(x => Path.GetFileName(x), y => y);
                        string bestMatchWorkspaceName = Alvetro.Utils.FuzzySearch.GetBestMatch(selectedProgram, allAvailableWorkSpaces.Select(x => Path.GetFileName(x)).ToList());

                        // If no Workspace directory or no top-level folder exists, this is never
                        // reached and Folder stays null, so every file-path getter returns null.
                        IndexWorkspaceFolder(new DirectoryInfo(availableWorkspaces[bestMatchWorkspaceName]));

                    }
                }
            }
        }

        /// <summary>
        /// Indexes as a side effect and returns the top-level folder paths for the caller to reuse.
        /// </summary>
        private string[] GetAvailableWorkSpaces(string dir)
        {
            var allAvailableWorkSpaces = Directory.GetDirectories(dir);
            var appName = Alvetro.Utils.EUtil.GetApplicationName();
            //get the workspace name with the best mtch with the program name
            var availableWorkspaces = allAvailableWorkSpaces.ToDictionary(x => Path.GetFileName(x), y => y);
            string bestMatchWorkspaceName = Alvetro.Utils.FuzzySearch.GetBestMatch(appName, allAvailableWorkSpaces.Select(x => Path.GetFileName(x)).ToList());
            IndexWorkspaceFolder(new DirectoryInfo(availableWorkspaces[bestMatchWorkspaceName]));
            return allAvailableWorkSpaces;
        }

        /// <summary>
        /// The result is lazy: each enumeration builds new WorkspaceFolder objects and rereads
        /// every Description.txt. DirectoryInfo.GetDirectories throws if the Workspace directory
        /// does not exist.
        /// </summary>
        public static IEnumerable<WorkspaceFolder> GetAllWorkspaces()
        {
            var path = System.IO.Path.Combine(Alvetro.Utils.EUtil.GetProgramDataFolder(), "Workspace");
            var folderInfo = new DirectoryInfo(path);
            var folders = folderInfo.GetDirectories();
            return folders.Select(x => new WorkspaceFolder(x));
        }

        /// <summary>
        /// Calling this again switches workspaces: Folder is replaced, and each handler is given
        /// the new folder.
        /// </summary>
        private void IndexWorkspaceFolder(DirectoryInfo folder)
        {
            Folder = folder;
            foreach (var xml in _XmlFiles)
            {
                xml.CreateDefaultIfNeeded(folder);
            }
        }

        public List<EMenuContainer> GetToolbars()
        {
            return _Toolbar.CreateGui();
        }

        public List<EMenuContainer> GetMenues()
        {
            return _Menu.CreateGui();
        }

        /// <summary>
        /// The overload is chosen by the default's type, e.g. GetWorkspaceSetting("key", 5) uses
        /// the int version.
        /// </summary>
        public bool GetWorkspaceSetting(string sKey, bool defaultAnswer)
        {
            return _Settings.GetValue(sKey, defaultAnswer);
        }

        public int GetWorkspaceSetting(string sKey, int defaultAnswer)
        {
            return _Settings.GetValue(sKey, defaultAnswer);
        }

        public string GetWorkspaceSetting(string sKey, string defaultAnswer)
        {
            return _Settings.GetValue(sKey, defaultAnswer);
        }

        public bool ContextMenuFilter(string typeName, string itemName)
        {
            // While GlobalSingleton.MF.IsLocked is true, every context-menu item is filtered out,
            // whatever the filter file says.
            if (GlobalSingleton.MF.IsLocked)
            {
                return false;
            }
            return _ContextMenue.Filter(typeName, itemName);
        }
        public void SetContextMenuFilter(string typeName, string itemName, bool value)
        {
            _ContextMenue.SetFilter(typeName, itemName, value);
        }

        public void SaveContextMenuFilter()
        {
            // The target path comes from GetContextFilterFile, which is null when no such file
            // exists in the folder.
            _ContextMenue.WriteXMLFilter(GetContextFilterFile());
        }

        public bool PropertyGridFilter(string typeName, string itemName)
        {
            return _PropertyGrid.Filter(typeName, itemName);
        }

        /// <summary>
        /// Behaves the same as SetPropertyGridFilter.
        /// </summary>
        public void PropertyGridFilter(string typeName, string itemName, bool value)
        {
            _PropertyGrid.SetFilter(typeName, itemName, value);
        }

        public void PropertyGridFilter()
        {
            // Writes to the property grid filter file, and does nothing
            // useful when that file is missing.
            _PropertyGrid.WriteXMLFilter(getWorkspaceFilePath(_PropertyGrid.GetFileName()));
        }

        public void SetPropertyGridFilter(string typeName, string itemName, bool value)
        {
            _PropertyGrid.SetFilter(typeName, itemName, value);
        }

        public void SavePropertyGridFilter()
        {
            _PropertyGrid.WriteXMLFilter(getWorkspaceFilePath(_PropertyGrid.GetFileName()));
        }

        /// <summary>
        /// Filter for MessageBox with Dialogbuttons
        /// </summary>
        public bool DisplayMessageBoxButtons(string sKey, string sButton)
        {
            return _Dialog.DisplayMessageBoxButtons(sKey, sButton);
        }

        /// <summary>
        /// T may be a base type: SetupXmlWatcher&lt;ShowList&gt; attaches the callback to
        /// PropertyBlackList and to any other list entry deriving from ShowList.
        /// </summary>
        public void SetupXmlWatcher<T>(Action onXmlFileChanged)
            where T : WorkspaceXML
        {
            foreach(var xml in _XmlFiles.OfType<T>())
            {
                xml.SetupFileWatcher(onXmlFileChanged);
            }
        }

        /// <summary>
        /// Each accessor returns the first entry of its type from _XmlFiles, so all callers share
        /// the one instance built with the list.
        /// </summary>
        private Toolbars _Toolbar
        {
            get
            {
                return _XmlFiles.OfType<Toolbars>().First();
            }
        }

        private Menus _Menu
        {
            get
            {
                return _XmlFiles.OfType<Menus>().First();
            }
        }

        private DialogsShowList _Dialog
        {
            get
            {
                return _XmlFiles.OfType<DialogsShowList>().First();
            }
        }

        private ContextShowList _ContextMenue
        {
            get
            {
                return _XmlFiles.OfType<ContextShowList>().First();
            }
        }

        private PropertyBlackList _PropertyGrid
        {
            get
            {
                return _XmlFiles.OfType<PropertyBlackList>().First();
            }
        }

        private WorkspaceSettings _Settings
        {
            get
            {
                return _XmlFiles.OfType<WorkspaceSettings>().First();
            }
        }

        public bool MenuFilterRecording { get; set; }

        /// <summary>
        /// Both asset paths are null unless the file sits in the indexed workspace folder.
        /// </summary>
        internal string GetToolbarLogo()
        {
            return getWorkspaceFilePath("ToolbarLogo.png");
        }
        internal string GetProgramIcon()
        {
            return getWorkspaceFilePath("ProgramIcon.ico");
        }

        /// <summary>
        /// Every handler in the list is asked to drop its file watcher.
        /// </summary>
        public void RemoveFileWatchers()
        {
            foreach (var xml in _XmlFiles)
            {
                xml.RemoveWatcher();
            }
        }

        /// <summary>
        /// Returns a full path only when a folder is indexed and the file exists; otherwise null,
        /// which callers must handle.
        /// </summary>
        private string getWorkspaceFilePath(string file)
        {
            if (Folder == null)
            {
                return null;
            }
            var file2 = System.IO.Path.Combine(Folder.FullName, file);
            if (!File.Exists(file2))
            {
                return null;
            }
            return file2;
        }
    }
}
