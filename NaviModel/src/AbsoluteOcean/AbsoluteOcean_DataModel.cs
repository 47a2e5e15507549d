/*
 * Drives the Absolute Ocean menu commands: it keeps one shared AbsoluteOcean connection, logs it
 * in on demand, and lets the user pick an active survey, upload files, download files and request
 * visualisations. Each command first runs its dialogs on the caller's thread, then queues one
 * CmdManager command per file. The queued worker blocks on the async service call and passes its
 * success flag to MF_Invoke, whose callback shows an error only on failure. The active project is
 * remembered by name in Recent settings. Looking up a project also copies its EPSG codes into the
 * shared connection, which the visualisation dialog reads later.
 */
namespace NaviModel.AbsoluteOcean
{
    public static class AbsoluteOcean_DataModel
    {
        /// <summary>
        /// The single shared connection, null until ConfigureAbsoluteOcean or
        /// IsAbsoluteOceanConfigured creates or loads one. Every operation below goes through this
        /// instance, so its project CRS values carry over from one command to the next.
        /// </summary>
        private static AbsoluteOcean _absoluteOcean;

        /// <summary>
        /// Asserts that the caller is on the main thread. ConnectToAbsoluteOcean reads the field
        /// directly, so queued commands do not pass through this assertion.
        /// </summary>
        public static AbsoluteOcean GetAbsoluteOcean()
        {
            Alvetro.Utils.EUtil.assertmain();
            return _absoluteOcean;
        }

        private static void SetAbsoluteOcean(AbsoluteOcean newConnection)
        {
            _absoluteOcean = newConnection;
        }

        /// <summary>
        /// Creates the shared connection on first use and afterwards updates the existing instance
        /// in place, so code already holding it sees the new credentials. Always returns true; no
        /// login is tried here, only on the next ConnectToAbsoluteOcean.
        /// </summary>
        public static bool ConfigureAbsoluteOcean(bool persist, string userName, string password)
        {
            AbsoluteOcean absoluteOcean = GetAbsoluteOcean();
            if (absoluteOcean == null)
            {
                absoluteOcean = new AbsoluteOcean(persist, userName, password);
                SetAbsoluteOcean(absoluteOcean);
            }
            else
            {
                absoluteOcean.UpdateConfiguration(persist, userName, password);
            }
            return true;
        }

        /// <summary>
        /// Returns the shared connection once it is logged in, or null when none is configured or
        /// login still fails. The login runs on a pool thread and is waited on, so this blocks its
        /// caller until the attempt finishes; it is called both from menu handlers and from queued
        /// workers.
        /// </summary>
        private static AbsoluteOcean ConnectToAbsoluteOcean()
        {
            AbsoluteOcean aO = _absoluteOcean;
            if (aO == null)
            {
                return null;
            }

            if (!aO.IsLoggedIn())
                System.Threading.Tasks.Task.Run<bool>(()=>aO.LoginInAsync()).GetAwaiter().GetResult();
            if(aO.IsLoggedIn())
                return aO;
            return null;
        }

        /// <summary>
        /// Lets the user choose the active survey from the private surveys of the logged-in
        /// account. It stops with an error box when login fails or the list is null or empty, and
        /// silently when the dialog is cancelled or nothing is chosen.
        /// </summary>
        internal static void SelectAOProject()
        {
            AbsoluteOcean absoluteOcean = ConnectToAbsoluteOcean();
            if (absoluteOcean == null)
            {
                Alvetro.Utils.EMessageBox.ShowError("Cannot login to the Absolute Ocean site.  Please check the user name and password in the 'Tools / AbsoluteOcean / User Configuration' menu", "Login Error");
                return;
            }

            var projectList = System.Threading.Tasks.Task.Run<System.Collections.Generic.List<ObvoRix.Models.Domain.SurveyDomain>>(() => absoluteOcean.GetListOfPrivateSurveysAsync()).GetAwaiter().GetResult();
            if (projectList == null || projectList.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError("No private surveys found. Please create a survey on the Absolute Ocean site.", "No Surveys Found");
                return;
            }

            // The previously chosen name preselects its entry; an unknown or empty name leaves the
            // combo with no selection.
            var recentProject = Alvetro.Utils.Recent.getString("AbsoluteOcean_CurrentProject", "");
            var selectProjectUI = new AbsoluteOcean_UI.SelectProjectUI(recentProject, projectList);
            var f = new SelroNor.AutoForm(selectProjectUI, "Select Active Project", 400);
            if (!f.ShowDialog(GlobalSingleton.MF))
            {
                return;
            }
            ObvoRix.Models.Domain.SurveyDomain selectedSurvey = selectProjectUI.GetSelectedProject();
            if (selectedSurvey == null)
            {
                return;
            }
            int intValue;
            // EPSG codes arrive as strings; a value that does not parse leaves the CRS of the
            // previous project unchanged.
            if (int.TryParse(selectedSurvey.MainEPSG, out intValue))
                _absoluteOcean.ProjectHorizontalCRS = intValue;
            if (int.TryParse(selectedSurvey.VerticalEPSG, out intValue))
                _absoluteOcean.ProjectVerticalCRS = intValue;

            // Save active project name in recent settings
            Alvetro.Utils.Recent.setString("AbsoluteOcean_CurrentProject", selectedSurvey.Name);
            // Only the name is read back, by GetActiveProject, and the other commands resolve the
            // survey from that name through IsProjectAvailableAsync.
            Alvetro.Utils.Recent.setString("AbsoluteOcean_CurrentProject_UUID", selectedSurvey.Id);
        }

        /// <summary>
        /// Shows an error box when no configuration is found; it returns nothing, so callers cannot
        /// branch on the outcome.
        /// </summary>
        internal static void AOConfigurationStatus()
        {
            if (!AbsoluteOcean_Utils.IsAbsoluteOceanConfigured())
            {
                Alvetro.Utils.EMessageBox.ShowError("The Absolute Ocean connection should be configured in the menu 'Tools / Absolute Ocean / User Configuration'.", "Configuration Required");
            }
        }
        /// <summary>
        /// Opens the credentials dialog prefilled from the current connection and applies the
        /// entered values only when the dialog is confirmed; the values are passed on without any
        /// checks.
        /// </summary>
        internal static void AOConfiguration()
        {
            var aO = new AbsoluteOcean_UI.AOConfigurationUI();
            var f = new SelroNor.AutoForm(aO, "Configure AbsoluteOcean user", 500);
            if (!f.ShowDialog(GlobalSingleton.MF))
            {
                return;
            }
            bool persist = aO.GetConfigurationPersist();
            string userName = aO.GetConfigurationUserName();
            string password = aO.GetConfigurationPassword();

            ConfigureAbsoluteOcean(persist, userName, password);
        }
        internal static void CreateAOProject()
        {

        }
        #region Upload files to Absolute Ocean project
        /// <summary>
        /// Needs a selected project and a confirmed file dialog. A cancelled dialog returns null
        /// and nothing is queued, while an empty selection simply queues nothing.
        /// </summary>
        internal static void UploadFilesToAOProject()
        {
            string projectName = GetActiveProject();
            if (projectName == null || projectName == string.Empty)
            {
                return;
            }
            var filesList = SelectFilesForUpload(projectName);
            if (filesList == null)
            {
                return;
            }

            // Each foreach iteration has its own variable, so every queued lambda uploads its own
            // file and not the last one.
            foreach (var item in filesList)
            {
                GlobalSingleton.CmdManager.Add($"Uploading {System.IO.Path.GetFileName(item)}",
                    (o, cb) => { wCollectProcessUpload(item, projectName, cb); });
            }
        }
        /// <summary>
        /// Runs as a queued command: the upload blocks this worker, and only the boolean result
        /// reaches the main form through MF_Invoke. The progress callback is not used.
        /// </summary>
        static void wCollectProcessUpload(string file, string activeProjectName, Alvetro.Common.MGeometry.progressCallback cb)
        {
            bool uploadCheck = ProcessUpload(file, activeProjectName);
            GlobalSingleton.MF_Invoke(() => onProcessUpLoadCollected(uploadCheck, file, activeProjectName));
        }

        /// <summary>
        /// Success is silent; only a failure is reported, and the message names just the file part
        /// of the path.
        /// </summary>
        static void onProcessUpLoadCollected(bool uploadCheck, string file, string projectName)
        {
            if (!uploadCheck)
            {
                Alvetro.Utils.EMessageBox.ShowError($"Failed to upload the file '{System.IO.Path.GetFileName(file)}' to Absolute Ocean Project '{projectName}'. Please check the file and try again.", "Upload Error");
                return;
            }            
        }

        /// <summary>
        /// Returns null for an empty project name or a cancelled dialog; otherwise it returns the
        /// list the dialog filled, which may be empty.
        /// </summary>
        static System.Collections.Generic.List<string> SelectFilesForUpload(string activeProjectName)
        {
            if (activeProjectName == null || activeProjectName == string.Empty)
            {
                return null;
            }
            var fileUploadUI = new AbsoluteOcean_UI.UploadFilesUI();
            var form = new SelroNor.AutoForm(fileUploadUI, $"Upload files to '{activeProjectName.Trim()}'", 300);
            if (!form.ShowDialog(GlobalSingleton.MF))
            {
                return null;
            }

            return fileUploadUI.GetSelectedFiles();
        }
        /// <summary>
        /// Checks login first, then resolves the survey by name for each upload; if the name no
        /// longer resolves to a survey the method returns false. Only InvalidOperationException is
        /// caught and shown; any other exception passes out of this method.
        /// </summary>
        static bool ProcessUpload(string file, string activeProjectName)
        {
            if (ConnectToAbsoluteOcean() == null)
            {
                return false;
            }
            try
            {
                var uploadTask = System.Threading.Tasks.Task.Run(async () =>
                {
                    var survey = await _absoluteOcean.IsProjectAvailableAsync(activeProjectName);
                    if (survey == null)
                    {
                        return false;
                    }
                    return await _absoluteOcean.UploadFile(survey.Id, file, "");
                });
                return uploadTask.GetAwaiter().GetResult();
            }
            catch (System.InvalidOperationException ex)
            {
                Alvetro.Utils.EMessageBox.ShowError(ex.Message, "Upload Error");
                return false;
            }
        }
        #endregion

        #region Download files from Absolute Ocean project
        /// <summary>
        /// Logs in, resolves the project by name and lists its contents, filtered by objectType:
        /// all returns the service list unchanged, folder keeps virtual directories, and file keeps
        /// non-directory entries whose Status is "loaded". Returns null after showing an error when
        /// login fails or the project is not found.
        /// </summary>
        static System.Collections.Generic.List<ObvoRix.Models.Domain.FileDomain> GetAOObjects(string projectName, AbsoluteOcean.AO_object objectType)
        {
            System.Collections.Generic.List<ObvoRix.Models.Domain.FileDomain> objectList = new System.Collections.Generic.List<ObvoRix.Models.Domain.FileDomain>();
            AbsoluteOcean absoluteOcean = ConnectToAbsoluteOcean();
            if (absoluteOcean == null)
            {
                Alvetro.Utils.EMessageBox.ShowError("Cannot login to the Absolute Ocean site.  Please check the user name and password in the Options menu", "Login Error");
                return null;
            }

            var surveyTask = System.Threading.Tasks.Task.Run(() => _absoluteOcean.IsProjectAvailableAsync(projectName));
            ObvoRix.Models.Domain.SurveyDomain project = surveyTask.GetAwaiter().GetResult();

            if (project == null)
            {
                Alvetro.Utils.EMessageBox.ShowError($"The Project '{projectName}' is not available on the Absolute Ocean site.", "Project selection error");
                return null;
            }

            // set EPSG Codes for the project
            int intValue;
            // CreateVisualisation relies on this side effect: the shared connection takes this
            // project's EPSG codes before ConfigureVisualisation builds its CRS lists from them.
            if (int.TryParse(project.MainEPSG, out intValue))
                _absoluteOcean.ProjectHorizontalCRS = intValue;
            if (int.TryParse(project.VerticalEPSG, out intValue))
                _absoluteOcean.ProjectVerticalCRS = intValue;

            var filesTask = System.Threading.Tasks.Task.Run(() => absoluteOcean.GetListOfFilesInProjectAsync(project.Id, AbsoluteOcean.AO_object.file));
            var folder_file_List = filesTask.GetAwaiter().GetResult();

            if (objectType == AbsoluteOcean.AO_object.all)
            {
                return folder_file_List;
            }
            // Example with objectType file: the entries (directory A), (file b, "loaded") and
            // (file c, any other status) give a list holding only b.
            foreach (var item in folder_file_List)
            {
                if (item.IsVirtualDir && objectType == AbsoluteOcean.AO_object.folder)
                {
                    objectList.Add(item);
                    continue;
                }
                if (!item.IsVirtualDir && objectType == AbsoluteOcean.AO_object.file && item.Status == "loaded")
                {
                    objectList.Add(item);
                    continue;
                }
            }
            return objectList;
        }

        /// <summary>
        /// Downloads the chosen files of the active project into the remembered directory, queuing
        /// one command per file.
        /// </summary>
        internal static void DownloadFilesFromAOProject()
        {
            string projectName = GetActiveProject();
            if (projectName == null || projectName == string.Empty)
            {
                return;
            }
            var AO_File_list = GetAOObjects(projectName, AbsoluteOcean.AO_object.file);
            if (AO_File_list == null)
            {
                return;
            }
            if (AO_File_list.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError($"There no files available for download in Project '{projectName}'.", "File selection error");
                return;
            }
            // The result holds indexes into AO_File_list, not row positions in the dialog grid.
            var selectedFiles = SelectFilesForDownload(projectName, AO_File_list);
            if (selectedFiles == null || selectedFiles.Count == 0)
            {
                return;
            }
            // Read only after SelectFilesForDownload, which stores the confirmed directory in
            // Recent settings just before it returns; reading it earlier would give the previous
            // choice.
            string destinationDirectory = GetDownloadDirectory();
            foreach (var item in selectedFiles)
            {
                GlobalSingleton.CmdManager.Add($"Downloading {AO_File_list[item].FilePath + AO_File_list[item].Name}",
                    (o, cb) => { wCollectProcessDownload(AO_File_list[item], projectName, destinationDirectory, cb); });
            }
        }
        /// <summary>
        /// Queued worker for one file: the blocking download result and the file's full path go to
        /// the main form through MF_Invoke.
        /// </summary>
        static void wCollectProcessDownload(ObvoRix.Models.Domain.FileDomain file, string activeProjectName, string downloadDirectory, Alvetro.Common.MGeometry.progressCallback cb)
        {
            bool downloadCheck = ProcessDownload(file, downloadDirectory);
            GlobalSingleton.MF_Invoke(() => onProcessDownLoadCollected(downloadCheck, file.FilePath + file.Name, activeProjectName));
        }

        static void onProcessDownLoadCollected(bool downloadCheck, string file, string projectName)
        {
            if (!downloadCheck)
            {
                Alvetro.Utils.EMessageBox.ShowError($"Failed to download the file '{System.IO.Path.GetFileName(file)}' from the Absolute Ocean Project '{projectName}'. Please check the file and try again.", "Download Error");
                return;
            }
        }

        /// <summary>
        /// Logs in if needed and waits for one file to download into destinationDirectory. Returns
        /// false on login failure, on a false result from the service, or on an
        /// InvalidOperationException, whose message is shown.
        /// </summary>
        static bool ProcessDownload(ObvoRix.Models.Domain.FileDomain file, string destinationDirectory)
        {
            if (ConnectToAbsoluteOcean() == null)
            {
                return false;
            }
            try
            {
                var uploadTask = System.Threading.Tasks.Task.Run(async () =>
                {
                    return await _absoluteOcean.DownloadFile(file, destinationDirectory);
                });
                return uploadTask.GetAwaiter().GetResult();
            }
            catch (System.InvalidOperationException ex)
            {
                Alvetro.Utils.EMessageBox.ShowError(ex.Message, "Download Error");
                return false;
            }
        }
        /// <summary>
        /// Shows the file grid and a directory picker and returns the chosen files as indexes into
        /// files. Returns null when the project name is empty, the dialog is cancelled, the chosen
        /// directory does not exist, or no file is selected.
        /// </summary>
        static System.Collections.Generic.List<int> SelectFilesForDownload(string activeProjectName, System.Collections.Generic.List<ObvoRix.Models.Domain.FileDomain> files)
        {
            // transfer files to grid format
            if (activeProjectName == null || activeProjectName == string.Empty)
            {
                return null;
            }
            System.Collections.Generic.List<string> fields = new System.Collections.Generic.List<string> { "File Name", "File Size"};
            System.Collections.Generic.List<System.Collections.Generic.List<string>> fileDisplayList = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();

            for (int i = 0; i < files.Count; i++)
            {
                // Each row has a third, unlabelled cell holding the row's index in files, and the
                // selection is mapped back through it. Example: the fourth file gives a row ending
                // in "3".
                fileDisplayList.Add(new System.Collections.Generic.List<string> { files[i].FilePath + files[i].Name, ShowFileSize(files[i].FileSize), $"{i}"});
            }
            var selectedDirectory = Alvetro.Utils.Recent.getString("AbsoluteOcean_DownloadDirectory", "");
            // A remembered directory that no longer exists is dropped, so the dialog opens with no
            // directory set.
            if (!System.IO.Directory.Exists(selectedDirectory))
                selectedDirectory = "";

            var fileDownloadUI = new DownloadFilesUI(selectedDirectory, fields, fileDisplayList);
            var form = new SelroNor.AutoForm(fileDownloadUI,$"Download files from '{activeProjectName.Trim()}'", 500);
            if (!form.ShowDialog(GlobalSingleton.MF))
            {
                return null;
            }
            selectedDirectory = fileDownloadUI.GetSelectedDirectory();
            if(!System.IO.Directory.Exists(selectedDirectory))
                return null;
            System.Collections.Generic.List<int> indices = fileDownloadUI.GetSelectedFiles();
            System.Collections.Generic.List<int> fileIndex = new System.Collections.Generic.List<int>();
            foreach (int i in indices)
            {
                // indices are positions in the grid rows; the stored third cell turns each one
                // into a position in files.
                fileIndex.Add(System.Convert.ToInt32(fileDisplayList[i][2]));
            }
            if (indices.Count == 0)
            {
                return null;
            }
            // Save destination directory for download in recent settings

            Alvetro.Utils.Recent.setString("AbsoluteOcean_DownloadDirectory", selectedDirectory);
            return fileIndex;
        }
        /// <summary>
        /// Formats a byte count with 1024-based units and integer division, so fractions are
        /// dropped. Example: 1536 gives "1 KBytes", 5242880 gives "5 MBytes", and null gives
        /// "Unknown".
        /// </summary>
        internal static string ShowFileSize (long? size)
        {
            if (size == null)
            {
                return "Unknown";
            }
            if (size < 1024)
            {
                return $"{size} Bytes";
            }
            if (size < 1048576)
            {
                return $"{size / 1024} KBytes";
            }
            if (size < 1073741824)
            {
                return $"{size / 1048576} MBytes";
            }
            return $"{size / 1073741824} GBytes";
        }
        #endregion
        /// <summary>
        /// Returns the trimmed stored project name. When none is stored, it shows an error and
        /// returns an empty string; a null from the settings is treated as empty.
        /// </summary>
        static string GetActiveProject()
        {
            string activeProjectName = Alvetro.Utils.Recent.getString("AbsoluteOcean_CurrentProject", "");
            if (activeProjectName == null)
            {
                activeProjectName = string.Empty;
            }
            if(activeProjectName.Trim().Length>0)
            {
                return activeProjectName.Trim();
            }
            Alvetro.Utils.EMessageBox.ShowError("Please select the Absolute Ocean project first.", "No Project Selected");
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when no download directory has been confirmed yet.
        /// </summary>
        static string GetDownloadDirectory()
        {
            return Alvetro.Utils.Recent.getString("AbsoluteOcean_DownloadDirectory", "");
        }
        #region Visualisation of files in Absolute Ocean project
        /// <summary>
        /// Settings for one visualisation request. The dialog fills most of them, and
        /// ConfigureVisualisation adds OrganisationID and ProjectID.
        /// </summary>
        public class VisualisationParameters
        {
            public string OrganisationID { get; set; }
            public string ProjectID { get; set; }
            public AbsoluteOcean.AOFileType FileType { get; set; }
            public string DataProductType { get; set; }
            public string DataProductSubType { get; set; }
            public string VisualisationName { get; set; }
            public string VectorColour { get; set; }
            public System.Collections.Generic.List<int> SelectedFileIndex { get; set; } = new System.Collections.Generic.List<int>();
            public int FileVerticalCRS { get; set; } = 5714; // default MSL height
            public int FileHorizontalCRS { get; set; } = 32632; // default UTM zone 32N
            /// <summary>
            /// Makes a shallow copy: the string and number properties are separate in each copy,
            /// but SelectedFileIndex is the same list object in the original and in every clone.
            /// </summary>
            public VisualisationParameters Clone() => (VisualisationParameters)MemberwiseClone();
        }
        /// <summary>
        /// Requests a visualisation for each chosen file of the active project. GetAOObjects must
        /// run before ConfigureVisualisation, because it sets the project CRS codes that open the
        /// dialog's CRS lists.
        /// </summary>
        internal static void CreateVisualisation()
        {
            string projectName = GetActiveProject();
            if (projectName == null || projectName == string.Empty)
            {
                return;
            }

            var AO_File_list = GetAOObjects(projectName, AbsoluteOcean.AO_object.file);
            if (AO_File_list == null)
            {
                return;
            }
            if (AO_File_list.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError($"There no files available to visualise in Project '{projectName}'.", "File selection error");
                return;
            }

            VisualisationParameters visualisationParameters = ConfigureVisualisation(projectName, AO_File_list);
            if (visualisationParameters == null)
            {
                return;
            }
            if (visualisationParameters.SelectedFileIndex.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError("No files selected for visualisation.", "Visualisation Error");
                return;
            }
            // Each queued request gets its own copy of the parameters, so with several files every
            // command keeps its own file name.
            foreach (var item in visualisationParameters.SelectedFileIndex)
            {
                var itemParameters = visualisationParameters.Clone();
                // With one file, the name typed in the dialog is kept; with several, each request
                // is named after its file. Example: selecting files 0 and 3 gives the names
                // AO_File_list[0].Name and AO_File_list[3].Name.
                itemParameters.VisualisationName = visualisationParameters.SelectedFileIndex.Count == 1 ? visualisationParameters.VisualisationName : AO_File_list[item].Name;
                GlobalSingleton.CmdManager.Add($"Requesting Visualisation for {AO_File_list[item].FilePath + AO_File_list[item].Name}",
                    (o, cb) => { wCollectProcessVisualisation(AO_File_list[item], itemParameters, projectName, cb); });
            }
        }
        /// <summary>
        /// Queued worker: the blocking request result and the file's full path go to the main form
        /// through MF_Invoke.
        /// </summary>
        static void wCollectProcessVisualisation(ObvoRix.Models.Domain.FileDomain file, VisualisationParameters parameters, string activeProjectName, Alvetro.Common.MGeometry.progressCallback cb)
        {
            bool visualisationCheck = ProcessVisualisation(file, parameters);
            GlobalSingleton.MF_Invoke(() => onProcessVisualisationRequested(visualisationCheck, file.FilePath + file.Name, activeProjectName));
        }

        static void onProcessVisualisationRequested(bool downloadCheck, string file, string projectName)
        {
            if (!downloadCheck)
            {
                Alvetro.Utils.EMessageBox.ShowError($"The request to visualise the file '{System.IO.Path.GetFileName(file)}' from the Absolute Ocean Project '{projectName}' failed. Please check the file and try again.", "Upload Error");
                return;
            }
        }

        /// <summary>
        /// Returns false on login failure, on a false result from RequestVisualisation, or on an
        /// InvalidOperationException, whose message is shown.
        /// </summary>
        static bool ProcessVisualisation(ObvoRix.Models.Domain.FileDomain file, VisualisationParameters parameters)
        {
            if (ConnectToAbsoluteOcean() == null)
            {
                return false;
            }
            try
            {
                var uploadTask = System.Threading.Tasks.Task.Run(async () =>
                {
                    var result = await _absoluteOcean.RequestVisualisation(file, parameters);
                    return result;
                });
                return uploadTask.GetAwaiter().GetResult();
            }
            catch (System.InvalidOperationException ex)
            {
                Alvetro.Utils.EMessageBox.ShowError(ex.Message, "Create Visualisation Error");
                return false;
            }
        }
        /// <summary>
        /// Builds three grids for the dialog (files, horizontal CRS and vertical CRS), shows them,
        /// and returns the dialog's parameters with the organisation and project IDs added. Returns
        /// null for an empty project name, an empty horizontal CRS list or a cancelled dialog.
        /// </summary>
        static VisualisationParameters ConfigureVisualisation(string activeProjectName, System.Collections.Generic.List<ObvoRix.Models.Domain.FileDomain> files)
        {
            // transfer files to grid format
            if (activeProjectName == null || activeProjectName == string.Empty)
            {
                return null;
            }
            // File Selection //
            System.Collections.Generic.List<string> fields = new System.Collections.Generic.List<string> { "File Name", "File Size" };
            System.Collections.Generic.List<System.Collections.Generic.List<string>> fileDisplayList = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();

            for (int i = 0; i < files.Count; i++)
            {
                // Same layout as the download grid: the third cell holds the index in files.
                fileDisplayList.Add(new System.Collections.Generic.List<string> { files[i].FilePath + files[i].Name, ShowFileSize(files[i].FileSize), $"{i}" });
            }
            // File Coordinate Reference System Selection //
            System.Collections.Generic.List<string> fields1 = new System.Collections.Generic.List<string> { "#", "EPSG No.", "Coordinate Reference System", "Coordinate Type" };
            System.Collections.Generic.List<string> fields2 = new System.Collections.Generic.List<string> { "#", "EPSG No.", "Coordinate Reference System" };

            var geo = GlobalSingleton.DataModel.GetGeodesy();
            System.Collections.Generic.List<System.Collections.Generic.List<string>> fileHorizontalCRSList = CreateHorizontalCRSList(_absoluteOcean.ProjectHorizontalCRS, geo);
            if (fileHorizontalCRSList.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError("The Absolute Ocean project has an invalid Horizontal CRS defined. Please check the project settings on the Absolute Ocean site.", "Invalid Horizontal CRS");
                return null;
            }
            System.Collections.Generic.List<System.Collections.Generic.List<string>> fileVertical = CreateVerticalCRSList(_absoluteOcean.ProjectVerticalCRS);

            // The project is looked up again by name here to supply ProjectID once the dialog is
            // confirmed.
            var surveyTask = System.Threading.Tasks.Task.Run(() => _absoluteOcean.IsProjectAvailableAsync(activeProjectName));
            ObvoRix.Models.Domain.SurveyDomain project = surveyTask.GetAwaiter().GetResult();

            VisualiseFileUI visualiseFileUI = new VisualiseFileUI("", fields, fileDisplayList, fields1, fileHorizontalCRSList, fields2, fileVertical);
            var form = new SelroNor.AutoForm(visualiseFileUI, $"Create visualisation of files from '{activeProjectName.Trim()}'", 500);
            if (!form.ShowDialog(GlobalSingleton.MF))
            {
                return null;
            }
            VisualisationParameters parameters = visualiseFileUI.GetParameters();
            parameters.OrganisationID = _absoluteOcean.User_Organisation();
            parameters.ProjectID = project.Id;

            return parameters;
        }

        /// <summary>
        /// Row 1 always holds the project's code. Row 2 adds the geodesy's current EPSG system when
        /// its ID is positive, and row 3 adds that system's base system when it exists and has a
        /// positive ID. The # labels are fixed, so when row 2 is skipped the labels run 1, 3.
        /// </summary>
        private static System.Collections.Generic.List<System.Collections.Generic.List<string>> CreateHorizontalCRSList(int AO_EPSGCode, Alvetro.MGeodesy.SimpleGeodesy geo)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<string>> horizontalCRSList = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();
            Alvetro.MGeodesy.Definitions.ReferenceSystem refSys = geo.GetEPSGSystem();
            horizontalCRSList.Add(new System.Collections.Generic.List<string> { "1", (AO_EPSGCode).ToString(), "<Absolute Ocean Project - Horizontal CRS>", "Unknown" });
            if (refSys == null)
                return horizontalCRSList;
            if (refSys.ID > 0)
                horizontalCRSList.Add(new System.Collections.Generic.List<string> { "2", refSys.ID.ToString(), refSys.name, "Cartesian" });
            if (refSys.baseSystem != null && refSys.baseSystem.ID > 0)
                horizontalCRSList.Add(new System.Collections.Generic.List<string> { "3", refSys.baseSystem.ID.ToString(), refSys.baseSystem.name, "Geographical" });
            return horizontalCRSList;
        }

        /// <summary>
        /// Always eight rows: the project's vertical code first, then a fixed set of MSL and LAT
        /// choices, each labelled with its row number.
        /// </summary>
        private static System.Collections.Generic.List<System.Collections.Generic.List<string>> CreateVerticalCRSList(int AO_EPSGCode)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<string>> verticalCRSList = new System.Collections.Generic.List<System.Collections.Generic.List<string>>();
            verticalCRSList.Add(new System.Collections.Generic.List<string> { "1", AO_EPSGCode.ToString(), "<Absolute Ocean Project - Vertical CRS>" });
            verticalCRSList.Add(new System.Collections.Generic.List<string> { "2", "5715", "MSL depth (m)" });
            verticalCRSList.Add(new System.Collections.Generic.List<string> { "3", "8051", "MSL depth (ft)" });
            verticalCRSList.Add(new System.Collections.Generic.List<string> { "4", "8053", "MSL depth (ftUS)" });
            verticalCRSList.Add(new System.Collections.Generic.List<string> { "5", "5714", "MSL height (m)" });
            verticalCRSList.Add(new System.Collections.Generic.List<string> { "6", "8050", "MSL height (ft)" });
            verticalCRSList.Add(new System.Collections.Generic.List<string> { "7", "8062", "MSL height (ftUS)" });
            verticalCRSList.Add(new System.Collections.Generic.List<string> { "8", "5861", "LAT depth (m)" });
            return verticalCRSList;
        }

        #endregion
        /// <summary>
        /// When no connection exists yet, this tries to load one from the credentials file in the
        /// program data folder and keeps it as the shared connection, so later calls skip the file.
        /// Returns false when nothing can be loaded; otherwise it returns the loaded connection's
        /// own IsAbsoluteOceanConfigured result.
        /// </summary>
        internal static bool IsAbsoluteOceanConfigured()
        {
            // check global setting existence
            AbsoluteOcean datastat = GetAbsoluteOcean();

            if (datastat == null)
            {
                // Check if credentials are configured in the program data folder
                string filePath = System.IO.Path.Combine(Alvetro.Utils.EUtil.GetProgramDataFolder(), "AbsoluteOceanCredentials.dat");
                datastat = AbsoluteOcean_Utils.LoadAbsoluteOceanConfiguration(filePath);
                if (datastat == null)
                {
                    return false;
                }
                SetAbsoluteOcean(datastat);
            }

            return datastat.IsAbsoluteOceanConfigured();
        }
    }
}
