/*
 * Decides which program features the running product may use, imports ASCII files into the project
 * tree, saves and closes projects, builds the window title, cleans temporary files and tracks the
 * single selected item. Feature gating reads a product-by-feature table from the embedded
 * DongleLicense resource and, for a fixed set of features, also asks the dongle permissions. The
 * import and save entry points run CheckProgramFeature first and return early when it fails.
 * Saving resolves a target ProjectStyle, checks the project lock, then serializes _Project while
 * shared Temp entries are set. Closing resets model state and global managers before the temp
 * cleanup in Close.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using SelroNor;
using CaltaTec;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using System.Windows.Forms.Integration;
using System.Linq;
using Alvetro.Utils.AboutBox;
using Alvetro.Common.BasicStructure;
using Alvetro.Utils.LiveData;

namespace NaviModel
{
    public partial class DataModel : ENMSelectable, SelroNor.IDocument, CaltaTec.IDrawRoot, Alvetro.Common.ESerializer.IObjectFactory, CaltaTec.GLParameters.IGraphicsErrorListener, CaltaTec.ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// Parses the licence resource, splitting on CR and LF with empty entries dropped, so CRLF
        /// files give no blank rows. Row one is the product header; each later row starts with a
        /// feature name (case-insensitive) and puts a non-empty cell under every product that
        /// allows it. For example, header ",A,B" with products A and B and row "Feat,x," adds Feat
        /// to A only, since data column i maps to product i-1.
        /// </summary>
        public static Dictionary<ApplicationType, HashSet<programFeatures>> BuildLicenseTable()
        {
            List<string> NamesOfProgramFeatureEnumModel = Enum.GetNames(typeof(programFeatures)).ToList();
            List<programFeatures> ParsedAllowedProgramFeatures = new List<programFeatures>();
            string[] LicenceFileLines = Properties.Resources.DongleLicense.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);           
            // Column alignment holds only when the header's first cell does not parse as an
            // ApplicationType and every later header cell does, because GetProducts drops
            // unparsable names and so shifts the indices.
            List<ApplicationType> ProductsOrdered = GetProducts(LicenceFileLines.First());

            

            // Every header product gets an entry, even one with no features, so lookups for a
            // listed product never throw.
            Dictionary<ApplicationType, HashSet<programFeatures>> retVal = ProductsOrdered.ToDictionary(x => x, x => new HashSet<programFeatures>());

            foreach (string line in LicenceFileLines.Skip(1))
            {
                string[] splitLine = line.Split(',');
                programFeatures feature;
                // Rows made only of empty cells, or whose first cell is not a programFeatures
                // name, are skipped silently.
                if(!splitLine.All(string.IsNullOrEmpty) && Enum.TryParse<programFeatures>(splitLine.First(), true, out feature))
                {
                    ParsedAllowedProgramFeatures.Add(feature);
                    for (int indexProducts = 1; indexProducts < splitLine.Length; indexProducts++)
                    {
                        
                        if (!string.IsNullOrEmpty(splitLine[indexProducts]))
                        {
                            // A row with more cells than there are header products throws
                            // ArgumentOutOfRangeException here.
                            retVal[ProductsOrdered[indexProducts - 1]].Add(feature);
                        }
                    }
                }
            }

            List<string> missingEnums = NamesOfProgramFeatureEnumModel.Except(ParsedAllowedProgramFeatures.Select(x => x.ToString())).ToList();
            return retVal;
        }

        /// <summary>
        /// Keeps header cells in order and drops those that are not ApplicationType names, so the
        /// list can be shorter than the header.
        /// </summary>
        private static List<ApplicationType> GetProducts(string header)
        {
            List<ApplicationType> retVal = new List<ApplicationType>();
            foreach (string item in header.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList())
            {
                
                ApplicationType t;
                if(Enum.TryParse<ApplicationType>(item, true, out t))
                {
                    retVal.Add(t);
                }
            }
            return retVal;
        }

        /// <summary>
        /// The table is built lazily, from the resource, for a product that the start-up table does not
        /// name, and then cached in LicenseTables. The indexer throws if the running application type
        /// was not among the header products.
        /// </summary>
        private static bool CanUseProgramFeature(programFeatures feature)
        {
            // The table is rebuilt whenever it is null or lacks the current application type, so a
            // product missing from the resource triggers a rebuild on each call.
            if(LicenseTables == null || !LicenseTables.ContainsKey(GlobalSingleton.RenriNixApplication.GetApplicationType()))
            {
                LicenseTables = BuildLicenseTable();
            }

            return LicenseTables[GlobalSingleton.RenriNixApplication.GetApplicationType()].Contains(feature);
        }


        /// <summary>
        /// Returns true only if the product table lists the feature and, for the dongle-checked
        /// features, the dongle grants it. The first two checks run only when msgBoxIfError is
        /// true, so silent callers never get rejected by them. Every dialog is shown through
        /// MF_Invoke so it appears on the main form's thread.
        /// </summary>
        public static bool CheckProgramFeature(bool msgBoxIfError, programFeatures feature, Alvetro.AlvetroLock.key key = null)
        {
            // Any dongle-server user key blocks the operation outright when dialogs are requested.
            if (msgBoxIfError && GlobalSingleton.DongleServerLicenseKeys.UserKey != null)
            {
                GlobalSingleton.MF_Invoke(delegate ()
                {
                    
                        EMessageBox.Show("This operation failed, DongleServer is no longer supported. Please contact ALVETRO Support.",
                                            "DongleServer is no longer supported.",
                                            EMessageBox.Buttons.OK, MessageIcon.Error);
                });
                return false;
            }

            // A free server licence without a valid dongle counts as no licence left.
            if (msgBoxIfError && Alvetro.Common.Licence.WPF.Windows.LicenceCheckout.HasValidFreeServerLicence && !HaveValidDongle(null,true))
            {
                GlobalSingleton.MF_Invoke(delegate ()
                {

                    EMessageBox.Show("This operation requires a licence.\nYour licence server has no free licences left.",
                                        "Missing Licence",
                                        EMessageBox.Buttons.OK, MessageIcon.Error);
                });

                return false;
            }

            // Features the product allows but that are outside RequireCheckDongleFeature succeed
            // without consulting the dongle.
            if (CanUseProgramFeature(feature))
            {
                if (RequireCheckDongleFeature(feature))
                {
                    if (CheckDongleFeature(feature, key)) return true;

                    if (msgBoxIfError)
                    {
                        GlobalSingleton.MF_Invoke(delegate ()
                        {
                            EMessageBox.Show("This operation is requires a licence.\nContact support@vendor.example to obtain.",
                                                "Missing Licence",
                                                EMessageBox.Buttons.OK, MessageIcon.Error);
                        });
                    }
                    return false;
                }
                
                return true;



            }
            else
            {
                if (msgBoxIfError)
                {
                    GlobalSingleton.MF_Invoke(delegate ()
                    {
                        EMessageBox.Show("This operation is not supported in this program.\n" + feature.ToString() + "\nPlease contact support@vendor.example.",
                                            "Missing Program Feature",
                                            EMessageBox.Buttons.OK, MessageIcon.Error);
                    });
                }
            }
            return false;
        }

        /// <summary>
        /// Lists the features whose permission also needs the dongle in CheckProgramFeature; the
        /// other features depend only on the product table.
        /// </summary>
        private static bool RequireCheckDongleFeature(programFeatures feature)
        {
            return
                feature == programFeatures.SCAN ||
                feature == programFeatures.Pipe ||
                feature == programFeatures.MOVE3 ||
                feature == programFeatures.VSLAM ||
                feature == programFeatures.VSLAMBradanexDiscoveryRT ||
                feature == programFeatures.MissionPlanner;
        }

        /// <summary>
        /// Permissions for all keys found under the application start-up path are read first, and
        /// replaced by those of one key when a key is given. Each dongle-checked feature maps to
        /// one permission field, and VSLAMBradanexDiscoveryRT needs the DiscoveryRT flag in the
        /// variant set.
        /// </summary>
        public static bool CheckDongleFeature(programFeatures feature, Alvetro.AlvetroLock.key key = null)
        {
            Alvetro.AlvetroLock.DonglePermissions pp = Alvetro.AlvetroLock.GetDonglePermissionsForAllKeys(System.Windows.Forms.Application.StartupPath);

            if (key != null)
            {
                pp = Alvetro.AlvetroLock.GetDonglePermissions(key);
            }

            if (feature == programFeatures.Pipe)
            {
                return pp.Pipe;
            }

            if (feature == programFeatures.SCAN)
            {
                return pp.SCAN;
            }
            if (feature == programFeatures.MOVE3)
            {
                return pp.MOVE3;
            }
            if (feature == programFeatures.VSLAM)
            {
                return pp.VSLAM;                    
            }
            if(feature == programFeatures.MissionPlanner)
            {
                // MissionPlanner yields false here whatever the permissions hold.
                return false;
            }
            if (feature == programFeatures.VSLAMBradanexDiscoveryRT)
            {
                return pp.MobulaAndVSlamAndMissionPlanVariants.HasFlag(Alvetro.AlvetroLock.MobulaAndVSLAMAndMissionPlanTypes.DiscoveryRT_MMVP_VSlamFeatures) ;
            }
            // Any feature not handled above yields false.
            return false;
        }

        public void onImport()
        {
            OpenAsciiImportForm("", null);
        }

        /// <summary>
        /// Picks the import builder by template file name up to its first dot, so "Track.v2.tpl"
        /// selects the builder named "Track". Returns true also when no builder matches and nothing
        /// is imported.
        /// </summary>
        public bool LoadAsciiFile(string sFile, string sTemplateFile)
        {
            // Both paths are pushed onto the crash log's file stack so a crash during import
            // reports them; they are popped at the end.
            ECrashLog.sPushFile(sFile);
            ECrashLog.sPushFile(sTemplateFile);

            string templateName = System.IO.Path.GetFileName(sTemplateFile).Split('.')[0];
            ECrashLog.sLogMessage("Template: "+templateName);

            foreach (var importableBuilder in getImportables())
            {
                if(importableBuilder.GetObjectName() == templateName)
                {
                    Importable imp = importableBuilder.CreateImportableInstance();

                    if (imp == null)
                    {
                        return false;
                    }

                    EImportTemplate temp = importableBuilder.CreateImportableTemplate();

                    ESerializer es = new ESerializer(sTemplateFile);

                    // The template content is read from the "ImportTemplate" section of the
                    // template file.
                    es.Load(temp, "ImportTemplate");

                    // A template without a stored result gets an empty ImportResult before
                    // LoadFromTemplate uses it.
                    if (temp.result == null)
                    {
                        temp.result = new ImportResult();
                    }

                    imp.LoadFromTemplate(temp, sFile);

                    ENMSelectable newImp = (ENMSelectable)imp;
                    // Objects without a folder are refreshed directly instead of being attached to
                    // the tree.
                    ENMSelectable folder = getFolder(imp);
                    if (folder != null)
                    {
                        folder.AddChild(newImp);
                    }
                    else
                    {
                        Refresh(newImp);
                    }

                    Select(newImp);

                    // Only the first matching builder is used.
                    break;
                }
            }

            

            ECrashLog.sPopFile(sFile);
            ECrashLog.sPopFile(sTemplateFile);

            return true;
        }

        /// <summary>
        /// A null or empty path opens the form with no preloaded files.
        /// </summary>
        public void OpenAsciiImportForm(string sFile, System.Type selectedType = null)
        {
            var files = new List<string>();
            if(!(sFile == null || sFile == string.Empty))
            {
                files.Add(sFile);
            }
            OpenAsciiImportForm(files, selectedType);
        }
        /// <summary>
        /// Builds new builder instances on each call and sorts them by object name. The index
        /// search in OpenAsciiImportForm depends on the form showing this same list, in this order.
        /// </summary>
        private List<EImportableBuilder> getImportables()
        {
            return new List<EImportableBuilder>()
            {
                        new EDigitizedLine.ImportableBuilder(),
                        new PipeImporter.ImportableBuilder(),
                        new GeneralPolyline.ImportableBuilder(),
                        new EFormats.CrossProfile.ImportableBuilder(),
                        new EFormats.Flags.ImportableBuilder(),
                        new ETrack.ImportableBuilder(),
                        new NaviModel.ProjectTree.EventManager.ImportableBuilder(),
                        new NaviModel.Runline.NMRunlineContainer.ImportableBuilder(),
                        new DBSurvey.ImportableBuilder(),
                        new LevelAdjusterNode.ImportableBuilder(),
                        new NaviModel.Pointcloud.Memory.MemoryPointCloud.ImportableBuilder(),
                        new NaviModel.Pointcloud.Database.DatabaseManager.ImportableBuilder(),
                        new DataTable.ImportableBuilder(),
                        new WaypointFile.ImportableBuilder(),
                        new WellPath.ImportableBuilder(),
                        new DataLine.ImportableBuilder(),
                        new TinSurvey.ImportableBuilder(),
            }.OrderBy(k => k.GetObjectName()).ToList();
        }
        /// <summary>
        /// Opens the import dialog, then attaches each imported object to its folder, refreshes the
        /// folders, selects the first object and zooms the camera to all of them. Cancelling the
        /// dialog or importing nothing leaves the tree untouched.
        /// </summary>
        public void OpenAsciiImportForm(List<string> files, System.Type selectedType = null)
        {
            RobotDiagnostics.log("H5432", "DROP5-2");
            if (!CheckProgramFeature(true, programFeatures.AsciiImporter))
            {
                return;
            }
            RobotDiagnostics.log("H5432", "DROP5-3");
            List<EImportableBuilder> importables = getImportables();

            AsciiImportForm form = new AsciiImportForm();

            form.OpenPath(files);

            form.SetImportables(importables);

            if (selectedType != null)
            {
                // The preselection matches the exact runtime type, so a subclass of selectedType
                // is not selected.
                for (int i = 0; i < importables.Count; i++)
                {
                    if (importables[i].GetType() == selectedType)
                    {
                        form.ImportableList.SelectedIndex = i;
                        break;
                    }
                }
            }

            RobotDiagnostics.log("H5432", "DROP5-4");

            if (form.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
            {
                return;
            }

            RobotDiagnostics.log("H5432", "DROP5-5");

            if (form.importedObjects == null || form.importedObjects.Count == 0)
            {
                EMessageBox.ShowError("Nothing imported", "Import");
                RobotDiagnostics.log("H5432", "DROP5-6");
                return;
            }

            // Folders are gathered once each so every folder is refreshed once, however many
            // objects it receives.
            List<ENMSelectable> importFolders = new List<ENMSelectable>();

            for (int i = 0; i < form.importedObjects.Count; i++)
            {
                ENMSelectable dm = form.importedObjects[i] as ENMSelectable;
                ENMSelectable folder = getFolder(form.importedObjects[i]);
                if (folder != null)
                {
                    if (!importFolders.Contains(folder))
                    {
                        importFolders.Add(folder);
                    }

                    // An object is not added when the folder already holds it or when the object
                    // is the folder itself, which avoids duplicates and self-parenting.
                    bool containsChild = (folder.m_Children.IndexOf(dm) != -1);
                    bool folderAddedItself = folder == dm;

                    if (!containsChild && !folderAddedItself)
                    {
                        folder.AddChild(dm);
                    }
                }
            }

            foreach (ENMSelectable folder in importFolders)
            {
                folder.Refresh(folder);
            }

            // The first object in the import list gets the selection, even if it is not an
            // ENMSelectable, in which case null is passed.
            Select(form.importedObjects[0] as ENMSelectable);

            moveToImportedObjects(form?.importedObjects);
        }

        /// <summary>
        /// Merges the bounding boxes of all selectable imported objects and zooms the camera to
        /// them. Nothing happens without a graphics panel, and any exception from the zoom is
        /// caught and ignored.
        /// </summary>
        private void moveToImportedObjects(List<Importable> v)
        {
            try
            {
                var glp = GlobalSingleton.glp;
                if (glp == null) return;

                var bb = new Alvetro.Common.MGeometry.EBoundingBox();
                foreach (var dm in v)
                {
                    var ss = dm as ENMSelectable;
                    if (ss != null)
                        bb.Add(ss.GetBoundingBox());

                }
                glp.Camera.ZoomTo(bb);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the object's own default tree location when it has one; otherwise the first
        /// selectable whose folder type name matches. A null or empty name, or no match, gives null
        /// and the object stays out of the tree.
        /// </summary>
        private ENMSelectable getFolder(Alvetro.Utils.Importable ii)
        {
            var sel = ii as ENMSelectable;

            if (sel != null)
            {
                ENMSelectable f = sel.getDefaultLocationInTree();
                if (f != null)
                    return f;
            }
            string name = ii.GetFolderTypeName();

            if (name == null)
            {
                return null;
            }
            if (name == "")
            {
                return null;
            }

            List<ENMSelectable> folders = GetSelectables(name);
            if (folders.Count == 0)
            {
                return null;
            }
            return folders[0];
        }

        /// <summary>
        /// Takes the first file association that contains the project extension, strips the "(ext)"
        /// part and appends the file pattern. For an extension ".x" and an entry "Name (.x)" this
        /// gives "Name|*.x".
        /// </summary>
        public static string ProjectFilter
        {
            get
            {
                List<string> FileAssociations = getFileAssociationNames();

                string ext = GlobalSingleton.RenriNixApplication.GetProjectExtension();

                return FileAssociations.FirstOrDefault(x => x.Contains(ext)).Replace($"({ext})","").Trim() + "|*" + ext;
            }
        }

        /// <summary>
        /// Setting the same value is ignored, so the title is only flagged for rebuilding on a real
        /// change.
        /// </summary>
        public bool ProjectDirty
        {
            get
            {
                return _bProjectDirty;
            }
            set
            {
                if (_bProjectDirty == value)
                    return;
                _bProjectDirty = value;
                updateTitle();
            }
        }

        /// <summary>
        /// Only raises doUpdateTitle; the text is built later by GetTitle, which clears the flag.
        /// </summary>
        public void updateTitle()
        {
            doUpdateTitle = true;
        }
        /// <summary>
        /// Builds the window title from the application name and version plus optional tags. A
        /// 32-bit process gets " (32 Bit)" because IntPtr.Size is 4. The loading tag replaces the
        /// dirty mark, so a project being loaded never shows " *".
        /// </summary>
        private string GetTitle(NaviSuiteConnectionNode ns, string ip, Alvetro.MGeodesy.SimpleGeodesy geo)
        {
            doUpdateTitle = false;

            string title = ProjectStyle.GetApplicationTitle() + " - " + ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion();

            if (IntPtr.Size * 8 != 64)
            {
                title += " (" + (IntPtr.Size * 8) + " Bit)";
            }
            if(Alvetro.Common.Licence.WPF.Windows.LicenceCheckout.CurrentFloatingLicence != null)
            {
                title += " [Server licence]";
            }else if(Alvetro.Common.Licence.WPF.Windows.LicenceCheckout.HasValidFreeServerLicence)
            {
                title += " [Server user licence]";
            }

            var glp = GlobalSingleton.glp;
            if (glp != null && glp.StaticPar.GeodesyInTitle && geo != null)
            {
                title = title + " (" + geo.ToString() + ")";
            }

            if (loadingProject)
            {
                title = title + " (LOADING)";
            }
            else
            {
                if (_bProjectDirty)
                {
                    title = title + " *";
                }
            }

            // The expiry warning applies only to dongle licensing, with no server licence in use
            // and a known expiry date. With 12.5 days left it appends " (Licence expires in 12.5
            // days)"; an expired date gives a negative count because the test only checks below
            // 30.
            if(!Alvetro.Common.Licence.WPF.Windows.LicenceCheckout.HasValidFreeServerLicence && 
                Alvetro.Common.Licence.WPF.Windows.LicenceCheckout.CurrentFloatingLicence == null  && 
                MainForm.DongleExpireDate > DateTime.MinValue)
            {
                if ((MainForm.DongleExpireDate - DateTime.Now).TotalDays < 30)
                {
                    title = title + " (Licence expires in " + (MainForm.DongleExpireDate - DateTime.Now).TotalDays.ToString("F1", System.Globalization.CultureInfo.CurrentCulture) + " days)";
                }
            }

            // With remotes enabled the role suffix is "Local" by default. With a connection node
            // the later checks override the earlier ones, so a supervised master shows "Supervised
            // Master" whatever HmdStatus says, and stand-alone mode appends " Silent".
            if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false))
                {
                string s = "Local";

                if (ns != null)
                {
                    if (SyncRoot.IsUnSupervisedMaster()) s = "Master";
                    if (SyncRoot.HmdStatus == SyncRoot.HMD_Status.Remote) s = "Remote " + ip;
                    if (SyncRoot.HmdStatus == SyncRoot.HMD_Status.Offline) s = "Local";
                    if (SyncRoot.HmdStatus == SyncRoot.HMD_Status.Supervisor) s = "Supervisor " + ip;
                    if (SyncRoot.IsSupervisedMaster()) s = "Supervised Master";
                    if (SyncRoot.IsStandAlone) s = s + " Silent";
                }

                title = title + " " + s;
            }

            return title;
        }

        /// <summary>
        /// Returns false when source and destination are the same string, and true after a copy or
        /// a skipped copy. The copy is skipped when the destination exists with the same write
        /// time, length and file name. On any exception the user may retry in a loop; answering No
        /// returns false.
        /// </summary>
        public static bool copyToProject(string source, string destination)
        {
            if (source == destination)
            {
                return false;
            }

            while (true)
            {
                try
                {
                    bool bCopy = true;

                    if (System.IO.File.Exists(destination))
                    {
                        bCopy = false;
                        var sourceInfo = new System.IO.FileInfo(source);
                        var destInfo = new System.IO.FileInfo(destination);
                        bCopy = bCopy || sourceInfo.LastWriteTime != destInfo.LastWriteTime;
                        bCopy = bCopy || !(sourceInfo.Length == destInfo.Length);
                        bCopy = bCopy || sourceInfo.Name != destInfo.Name;
                    }

                    if (bCopy)
                    System.IO.File.Copy(source, destination, true);
                    return true;
                }
                catch (Exception e)
                {
                    if (EMessageBox.Show("Couldn't copy file to project, source file " + source + " or destination file " + destination + " could be in use!\n\n" +
                        e.Message +
                        "\n\nRetry?",
                        "Saving project",
                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        continue;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Acts as a toggle: when an interval is set it is cleared with no dialog. Otherwise the
        /// settings dialog is shown and the chosen time is kept only if it is accepted.
        /// </summary>
        public void OnAutoSave()
        {
            if (autoSaveTime != null)
            {
                autoSaveTime = null;
                return;
            }
            AutoSaveSettings ss = new AutoSaveSettings(autoSaveTime);
            AutoForm form = new AutoForm(ss, "Auto Save", 300);

            autoSaveTime = null;

            if (form.ShowDialog(GlobalSingleton.MF))
            {
                autoSaveTime = ss.Time;
            }
        }

        /// <summary>
        /// An unnamed project or one stored under the temp folder has to go through Save As.
        /// </summary>
        private static bool shouldsaveas(string fn)
        {
            if (string.IsNullOrEmpty(fn)) { return true; }
            if (fn.StartsWith(EUtil.getTempFolder())) { return true; }
            return false;
        }


        string getSaveLocationFromUser()
        {
            string extension = GlobalSingleton.RenriNixApplication.GetProjectExtension();
            string folder = getProjectSaveFolder();

            int save_method = 0;

            if (TestRobotForm.playing)
            {
                save_method = 0;
            }

            if (save_method == 0)
            {
                // The filter shown is the one built by ProjectFilter.
                return EFile.saveFileDialog(DataModel.ProjectFilter, folder, "SaveProjectFolder", null);
            }

            if (save_method == 1)
            {
                return SelroNor.WPF.WpfUtils.SaveFileDialog(GlobalSingleton.MF, "RecentProjectFolder", folder, extension, "Save project as", "Project name");
            }

            return null;
        }

        /// <summary>
        /// Stores a reason that saveDenied shows as a confirmation before the next save.
        /// </summary>
        public void setSaveExtraYesRequest(string reason)
        {
            extraYesRequestReason = reason;
        }


        /// <summary>
        /// Returns true when saving must not go ahead. Queued commands always block the save, but
        /// the message is only shown when the workspace has no remotes. A pending extra reason asks
        /// once: Yes clears it and allows the save, while No keeps it so the next save asks again.
        /// </summary>
        public bool saveDenied()
        {
            if (GlobalSingleton.CmdManager.queueSize() != 0)
            {
                if (!GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false))
                    EMessageBox.Show("Can't save when jobs are running!");
                return true;
            }

            if (!String.IsNullOrEmpty(extraYesRequestReason))
            {
                if (EMessageBox.Show(extraYesRequestReason, "Are you sure you want to save?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    extraYesRequestReason = String.Empty;
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The order matters: feature and job checks first, then the path and a new ProjectStyle,
        /// then tree tidying, then the write. A cancelled dialog or a creation error ends the call
        /// before the tree is changed.
        /// </summary>
        public void OnSaveAs()
        {
            if (!CheckProgramFeature(true, programFeatures.SaveProject))
            {
                return;
            }
            if (saveDenied())
            {
                return;
            }

            string fn = getSaveLocationFromUser();

            if (fn == null)
            {
                return;
            }

            string errorMessage;
            var ss = ProjectStyles.ProjectStyle.createNewProject(fn, null, null, out errorMessage);

            if (errorMessage != null)
            {
                EMessageBox.ShowError(errorMessage,"Save As");
                return;
            }

            ClearEmptyManagers();

            RenameExistingManagersToTheLatestNaming();

            savenow(ss);
        }

        /// <summary>
        /// Resets the model name of each top-level manager to its managerName before the project is
        /// written.
        /// </summary>
        private void RenameExistingManagersToTheLatestNaming()
        {
            foreach (var s in GlobalSingleton.DataModel.GetProjectManager().m_Children.ToArray())
            {
                var ncm = s as NaviModel.ProjectTree.ProjectTreeManager;
                if (ncm != null)
                    ncm.EModel.Name = ncm.managerName;
            }
        }

        /// <summary>
        /// Removes top-level managers that have no children. The loop runs over a ToArray copy
        /// because RemoveChild changes m_Children, and changing a List during foreach throws.
        /// </summary>
        private void ClearEmptyManagers()
        {
            var em = GlobalSingleton.DataModel.GetProjectManager();
            foreach (var s in em.m_Children.ToArray())
            {
                var ncm = s as NaviModel.ProjectTree.ProjectTreeManager;

                if (ncm != null)
                    if (ncm.m_Children.Count == 0)
                    {
                        em.RemoveChild(ncm);
                    }

            }
        }

        /// <summary>
        /// Without a usable path this becomes Save As; otherwise the current ProjectStyle is saved
        /// again, and nothing happens when there is none.
        /// </summary>
        public void onSaveProject()
        {
            if (!CheckProgramFeature(true, programFeatures.SaveProject))
            {
                return;
            }
            if (saveDenied())
            {
                return;
            }
            if (shouldsaveas(_ProjectFilePath))
            {
                OnSaveAs();
                return;
            }

            if (ProjectStyle != null)
            {
                savenow(ProjectStyle);
            }
        }

        /// <summary>
        /// The path is set from the target style before canSave, so the lock check runs against the
        /// new file. Palettes are copied from the current style when the target style's palette
        /// folder differs.
        /// </summary>
        private void savenow(ProjectStyles.ProjectStyle ss)
        {
            _ProjectFilePath = ss.GetNMPfullpath();
            if (canSave())
            {
                try
                {
                    if (ProjectStyle != null)
                    {
                        string oldPalettesDir = ProjectStyle.getPalettesDir();
                        string newPalettesDir = ss.getPalettesDir();
                        if (oldPalettesDir != newPalettesDir)
                        {
                            copyFiles(ProjectStyle, ss);
                        }
                    }

                    Notify(ENMSelectable.NotificationType.OnProjectSaving, _ProjectFilePath);

                    // The reference manager and the project file list live in Temp only while the
                    // project is serialized, and are removed after both success and I/O failure.
                    var man = new ENMSelectable.RefManager();
                    Temp.set("refmanager", man);

                    startGenerateProjectThumbnail(_ProjectFilePath, false);

                    Temp.set(projectFilesKey, new List<string>());

                    ESerializer myser = new ESerializer(_ProjectFilePath);

                    // The whole project is written under the "PROJECT" tag together with the
                    // application version.
                    myser.Save(_Project, "PROJECT", EUtil.GetApplicationVersionSVNRevCompensated());

                    RecentMenu.AddRecent(RecentMenu.RecentMenuTypes.RecentProjects, _ProjectFilePath, false);

                    GlobalSingleton.LogMessage("Project saved to " + _ProjectFilePath);

                    // Only after a successful write is the project locked, marked clean and
                    // announced as saved.
                    tryLockProject();

                    ProjectDirty = false;

                    Notify(ENMSelectable.NotificationType.OnProjectSaved, _ProjectFilePath);
                }
                catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
                {
                    EMessageBox.Show("Project was not properly saved!\n\n" +
                                     e.Message +
                                     "\n\nSaving the project was interrupted, the state is unknown. Try saving to another location.",
                                     "Error saving project",
                                     EMessageBox.Buttons.OK,
                                     MessageIcon.Error);
                    System.Console.WriteLine("Project files path length= " + _ProjectFilePath.Length);
                }

                Temp.remove("refmanager");

                Temp.remove(projectFilesKey);
            }
        }

        /// <summary>
        /// Derives the style from the serializer's file path, records the windows layout file path
        /// under the style's tag, writes the dock layout XML to that path, and lets the main form
        /// store the toolbar layout.
        /// </summary>
        internal void saveWindowsAndToolbars(ESerializer ser)
        {
            NaviModel.ProjectStyles.ProjectStyle ps = NaviModel.ProjectStyles.ProjectStyle.fromExistingPath(ser.m_sFile);

            string str;

            str = ps.GetWindowsFilePath(out _);

            ser.SerializeString(ref str, ps.GetWindowsProjectFileTag(), "");

            GlobalSingleton.MF.DockPanel.SaveAsXml(str);

            GlobalSingleton.MF.onSaveToolbarLayoutInProject(ser, ps.GetToolbarLayoutProjectFileTag());
        }

        private void copyFiles(ProjectStyles.ProjectStyle source, ProjectStyles.ProjectStyle target)
        {
            var ps = source.getPalettes();
            target.savePalettes(ps);
        }

        /// <summary>
        /// A file that does not exist yet can always be saved. For an existing file, a null result
        /// from tryLockProject counts as savable and the lock is released straight away; any other
        /// result blocks the save.
        /// </summary>
        private bool canSave()
        {
            bool ok = true;
            if (System.IO.File.Exists(_ProjectFilePath))
            {
                if (tryLockProject() == null)
                {
                    unLockProject();
                }
                else
                {
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Each verify step can cancel the close and return false with nothing reset. After them,
        /// projects with non-passive vehicles are saved without asking. The rest resets the current
        /// objects, weak-reference lists, Temp, data and video managers, the cursor, live data, the
        /// project lock and the shaders so a new project starts empty.
        /// </summary>
        public bool CloseProject(bool cleanRemotes = false)
        {
            ECrashLog.sLogMessage("Closing Project");

            string title = "Closing project";

            if (!verifyStopJobs(title))
                return false;

            if (!verifySaveNaviEdit(title))
                return false;

            if (!verifySaveProject(title))
                return false;

            if (AnyNonPassiveVehicles())
                onSaveProject();

            GlobalSingleton.MF?.OnProjectReset(cleanRemotes);
            m_CurrentSurvey = null;
            m_CurrentTool = null;
            m_CurrentTrack_wr.Target = null;
            m_CurrentKpProvider_wr = new WeakReference(null);
            drawObjects = new List<WeakReference>();
            m_InputListener = null;
            timerTargets = new List<WeakReference>();
            MyNaviSuitConnectionNode = null;
            autoSaveTime = null;
            _selectedItem = null;
            base.OnRemovedBase();
            NaviModel.ProjectTree.VideoManager.Reset();
            VideoWindow.Instance_Reset();
            Alvetro.Common.Utils.Temp.clear();            
            EDataManager.Reset();
            AlvetroWebColors.nextProfileColor = 0;
            SetCursor(null);
            LiveDataHandler.Clear();
            unLockProject();
            ShadersManager.ResetShaders();

            return true;
        }

        /// <summary>
        /// Runs CloseProject and stops if it was cancelled; otherwise temp files are removed,
        /// garbage collection is forced and the model is disposed.
        /// </summary>
        public bool Close()
        {
            if (!CloseProject())
                return false;

            ECrashLog.sLogMessage("Closing DataModel");

            deleteTempFiles();

            GC.Collect();

            Dispose();

            return true;
        }

        /// <summary>
        /// Cleans the global temp folder and the model's own temp folder, lower-cased and
        /// de-duplicated so one folder is not scanned twice. In each it deletes navimodel.*
        /// folders, *.nmtemp, navimodel.* and *.tmp files, then any file not accessed for a week.
        /// Any failure in the scan is only logged.
        /// </summary>
        private void deleteTempFiles()
        {
            try
            {
                List<string> foldersTodel = new List<string>();
                string dirTempNavimodel = EUtil.getTempFolder().ToLower();
                if (!foldersTodel.Contains(dirTempNavimodel))
                {
                    foldersTodel.Add(dirTempNavimodel);
                }
                dirTempNavimodel = getTempFolder().ToLower();
                if (!foldersTodel.Contains(dirTempNavimodel))
                {
                    foldersTodel.Add(dirTempNavimodel);
                }

                foreach (string dirTempNavimodel2 in foldersTodel)
                {
                    if (System.IO.Directory.Exists(dirTempNavimodel2))
                    {
                        string[] dirs = System.IO.Directory.GetDirectories(dirTempNavimodel2, "navimodel.*");
                        foreach (string s in dirs)
                        {
                            safeDeleteDirectory(s);
                        }

                        string[] files = System.IO.Directory.GetFiles(dirTempNavimodel2, "*.nmtemp");
                        deleteFiles(files);

                        files = System.IO.Directory.GetFiles(dirTempNavimodel2, "navimodel.*");
                        deleteFiles(files);

                        files = System.IO.Directory.GetFiles(dirTempNavimodel2, "*.tmp");
                        deleteFiles(files);


                        files = getFilesOlderThanOneWeek(dirTempNavimodel2);
                        deleteFiles(files);
                    }
                }
            }
            catch (Exception e)
            {
                ECrashLog.sLogMessage("Could not delete temp!" + e);
            }
        }

        /// <summary>
        /// Uses last access time: a file last accessed 8 days ago has a limit of 1 day ago, which
        /// is before now, so it is returned.
        /// </summary>
        private string[] getFilesOlderThanOneWeek(string sTemp)
        {
            var filesToBeDeleted = new List<string>();
            var files = System.IO.Directory.GetFiles(sTemp);
            DateTime now = DateTime.Now;
            foreach (string file in files)
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(file);

                if (fi.LastAccessTime.AddDays(7) < now)
                {
                    filesToBeDeleted.Add(file);
                }
            }

            return filesToBeDeleted.ToArray();
        }

        /// <summary>
        /// Returns false instead of throwing when the folder cannot be removed, so one locked
        /// folder does not stop the cleanup.
        /// </summary>
        private bool safeDeleteDirectory(string dir)
        {
            try
            {
                System.IO.Directory.Delete(dir, true);
                return true;
            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Returns false instead of throwing when the file cannot be deleted, so the remaining
        /// files are still tried.
        /// </summary>
        private static bool safeDeleteFile(string s)
        {
            try
            {
                System.IO.File.Delete(s);
                return true;
            }
            catch (Exception e)
            {

            }
            return false;
        }


        private void deleteFiles(string[] a)
        {
            foreach (var s in a)
            {
                safeDeleteFile(s);
            }
        }

        /// <summary>
        /// Keeps at most one selected item: the old one is deselected first, and the new one is
        /// marked and notified. Passing the current item does nothing, and null clears the
        /// selection. A non-null argument that is not an ENMSelectable throws InvalidCastException
        /// at the cast.
        /// </summary>
        public void SetSelectedItem(ESelectable o)
        {
            if (_selectedItem == o)
                return;

            if (_selectedItem != null)
            {
                _selectedItem.SetSelected(false);
            }

            _selectedItem = (ENMSelectable)o;

            if (_selectedItem != null)
            {
                _selectedItem.SetSelected(true);
                _selectedItem.OnSelected();
            }
        }

        /// <summary>
        /// Compares references, so only the stored instance counts as selected.
        /// </summary>
        public bool isSelected(ESelectable s)
        {
            return _selectedItem == s;
        }

        public ENMSelectable GetSelectedItem()
        {
            return _selectedItem;
        }
    }
}
