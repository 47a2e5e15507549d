/*
 * Maintains the project's camera tree node. It holds camera instances as children, creates new
 * ones from a dialog or from video files and folders, and pushes shared recording settings down to
 * each camera's config. The cached cameraList is refreshed from the children after every add and
 * remove. GetCameras rebuilds it whenever it is empty, and every loop over cameras here goes
 * through GetCameras. The record folder is stored in the project's export settings, not in this
 * object; the constructor and Serialize fill it only when it is empty or still the temp folder.
 * Settings can be snapshotted and restored through backup structs, with cameras matched by channel
 * name.
 */
using static NaviModel.DataModel;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.SystemExtensions;
using SelroNor;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using static NaviModel.ProjectTree.VideoManager;

namespace NaviModel.VideoDisplay
{
    public class CamerasManager : ENMSelectable
    {
        /// <summary>
        /// Checked case-insensitively against dropped file paths in getDropOptions; for example
        /// "Clip.MP4" matches. The pattern is not anchored, so a match anywhere in the path counts.
        /// </summary>
        public static string extensionsRegexPattern = "((.*\\.avi)|(.*\\.mp.*g)|(.*\\.mov)|(.*\\.asf)|(.*\\.mp4)|(.*\\.wmv)|(.*\\.m4v))";

        /// <summary>
        /// Backing field for isRecording. The "Record all cameras" grid entry names this field as
        /// "record". Changing the field alone changes no camera until OnRecordClick copies it out.
        /// </summary>
        private bool record = false;

        public bool isRecording
        {
            get
            {
                return record;
            }
            // Assigning copies the new flag into every camera's config, through OnRecordClick.
            set
            {
                record = value;
                OnRecordClick();
            }
        }

        /// <summary>
        /// Cache of the CameraInstance children, kept in step by AddChild and RemoveChild and
        /// lazily rebuilt by GetCameras.
        /// </summary>
        List<CameraInstance> cameraList = new List<CameraInstance>();

        /// <summary>
        /// Recording length in minutes, default 15. It is serialized and edited in the grid under
        /// the name "recordtimeMin".
        /// </summary>
        int recordtimeMin = 15;

        /// <summary>
        /// Last settings window opened; creating a camera from the dialog resets its tabs if one
        /// exists.
        /// </summary>
        public NaviModel.VideoDisplay.GUI.CameraSettingsWindow csw;

        /// <summary>
        /// After construction the export settings hold a record folder, falling back to the temp
        /// folder if none was set.
        /// </summary>
        public CamerasManager()
        {
            this.EModel.Name = "Camera Manager";

            if (String.IsNullOrEmpty(GetRecordPath()))
            {
                GlobalSingleton.DataModel._projectSettings.exportSettings.CameraStreamRecordFolder = EUtil.getTempFolder();
            }
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Settings...");
            items.Add("Edit Overlays");
        }

        /// <summary>
        /// The base handles its own menu items and returns the index relative to the items added
        /// here. The post-decrements map 0 to Settings and 1 to Edit Overlays. Example: the base
        /// returns 1, the first test sees 1 and leaves 0, the second sees 0, runs UpdateAllOverlays
        /// and returns -1.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) OnCameraManagerSettings();
            if (nIndex-- == 0) UpdateAllOverlays();
            return nIndex;
        }

        /// <summary>
        /// The camera list is refreshed before the window is built from this manager. The method
        /// returns true only when the dialog closes with OK.
        /// </summary>
        public bool OnCameraManagerSettings()
        {
            UpdateCameraList();
            csw = new GUI.CameraSettingsWindow(this);
            if (csw.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops at the first connected camera; with no cameras the result is false.
        /// </summary>
        public bool IsAnyCameraConnected()
        {
            var a = false;
            foreach (var c in GetCameras())
            {
                if (c.IsConnectedToCamera())
                {
                    a = true;
                    break;
                }
            }

            return a;
        }

        /// <summary>
        /// The new camera is only configured here. It joins the tree in OnCreate(host), and only
        /// when the Create button (result index 0) is pressed.
        /// </summary>
        public void OnAddCamera()
        {
            var cameraInstance = new CameraInstance();
            var host = new GUI.CameraFormHostConfig(cameraInstance.GetCameraConfig());
            new AutoForm(host, "New Camera", 450, true, null, null, 600).Show(GlobalSingleton.MF, "Create|Cancel",
                new List<DialogResult>(){DialogResult.OK,DialogResult.Cancel}, (i) => buttonClick(host, i));
        }

        /// <summary>
        /// A folder is searched below itself for the VideoManager extensions. Its videos are named
        /// by their full file name (for example "a.mp4"), and names already used by a camera are
        /// skipped. A single file is named without its extension ("a"). Null input does nothing.
        /// </summary>
        public void OnAddVideosFromFileOrFolder(string itemPath)
        {
            if(itemPath == null) return;

            if (System.IO.Directory.Exists(itemPath))
            {
                var videos = Search(ProjectTree.VideoManager.videoExtensions, itemPath, 3);

                foreach (var video in videos)
                {
                    if (!GetCameras().Any(x => x.EModel.Name == video.Name))
                    {
                        OnCreate(video.Name, video.FullName);
                    }
                }
            }
            else if (System.IO.File.Exists(itemPath))
            {
                var videoName = System.IO.Path.GetFileNameWithoutExtension(itemPath);
                OnCreate(videoName, itemPath);
                // If no camera carries the file's name after creation, the user gets OK or Browse.
                // OK returns; Browse re-enters this method with the chosen folder and returns, and
                // a cancelled browse returns too. All of these skip the Refresh below.
                if (!GetCameras().Any(x => x.EModel.Name == videoName))
                {
                    
                    var result = EMessageBox.Show(itemPath, "Video folder was not found", "OK|Browse{folder}", MessageIcon.Error);
                    if (result == 0)
                    {
                        return;
                    }
                    else if (result == 1)
                    {
                        var folder = EUtil.GetUserFolder("Select a new video folder", "Replace video folder", "VideoSearchFolder", @"c:\");
                        if (folder == null) return;
                        OnAddVideosFromFileOrFolder(folder);
                        return;
                    }
                
                }
            }
            else
            {
                EMessageBox.Show("This path does not exist", "No videos found or wrong naming");
                return;
            }
        
            // Reached only after a folder search or a file whose camera was found.
            Refresh(this);
        }

        private void buttonClick(AutoForm.Host host, int index)
        {
            //0 = Create Button, 1 == Cancel 

            if (index == 0)
                OnCreate(host);
        }

        /// <summary>
        /// Builds the camera from the dialog's config. The pipeline argument is rebuilt from the
        /// URL before the stream is hard-restarted. AddChild then refreshes cameraList, and the
        /// views are refreshed last.
        /// </summary>
        private void OnCreate(AutoForm.Host host)
        {
            var csHost = host as GUI.CameraFormHostConfig;
            if (csHost == null)
                return;

            var cameraConfig = csHost.getCameraConfig();
            var camera = cameraConfig.GetCamera();
            cameraConfig.UpdatePipelineArgWithUrl();
            camera.HardRestartStream();
            camera.SetName(cameraConfig.GetName());
            AddChild(camera);
            Select(camera);

            csw?.ResetTabs();
            Refresh(GetDataModel().GetViews());
        }

        /// <summary>
        /// An empty presetPipelineArgs means the pipeline argument is derived from the URL; a
        /// non-empty one is kept. The channel name is set only when a preset is given.
        /// </summary>
        public void OnCreate(string cameraName, string cameraAddress, string presetPipelineArgs = "", string presetRecordChannelName = "")
        {
            var camera = new CameraInstance(presetPipelineArgs);
            var cameraConfig = camera.GetCameraConfig();
            cameraConfig.EModel.Name = cameraName;
            cameraConfig.Url = cameraAddress;


            var c = cameraConfig.GetCamera();
            if (presetPipelineArgs == "")
            {
                cameraConfig.UpdatePipelineArgWithUrl();
            }
            if (presetRecordChannelName != "")
            {
                cameraConfig.SetChannelName(presetRecordChannelName);
            }
            c.HardRestartStream();
            c.SetName(cameraConfig.GetName());
            AddChild(c);
            Select(c);
            Refresh(GetDataModel().GetViews());
        }

        /// <summary>
        /// Kills every camera's stream before the base removal runs.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            foreach (var camera in GetCameras())
            {
                camera?.Kill();
            }
            base.OnRemoved(mode);
        }

        /// <summary>
        /// Resyncs the cache after the base has changed the children.
        /// </summary>
        public override void RemoveChild(ESelectable sel, RemoveEvents mode)
        {
            base.RemoveChild(sel, mode);
            UpdateCameraList();
        }

        public override void AddChild(ESelectable sel)
        {
            base.AddChild(sel);
            UpdateCameraList();
        }

        public void OnRefreshClick()
        {
            foreach (var c in GetCameras())
            {
                c?.HardRestartStream();
            }
        }

        /// <summary>
        /// Copies the manager's record flag into each camera's config. Both the isRecording setter
        /// and the grid's change handler call it.
        /// </summary>
        public void OnRecordClick()
        {
            foreach (var c in GetCameras())
            {
                c.GetCameraConfig().record = record;
            }
        }

        public string GetRecordPath()
        {
            return GlobalSingleton.DataModel._projectSettings.exportSettings.CameraStreamRecordFolder;
        }

        public int GetRecordingTime()
        {
            return recordtimeMin;
        }

        private void UpdateCameraList()
        {
            this.cameraList = GetChildren<CameraInstance>();
        }

        /// <summary>
        /// A null or empty cache triggers a rescan of the children, so a manager with no cameras
        /// rescans on every call.
        /// </summary>
        public List<CameraInstance> GetCameras()
        {
            if (cameraList == null || cameraList.Count <= 0)
            {
                UpdateCameraList();
            }

            return cameraList;
        }

        /// <summary>
        /// Sets every camera's record flag without changing this manager's own record field.
        /// </summary>
        public void StartRecording()
        {
            foreach (var c in GetCameras())
            {
                c.GetCameraConfig().record = true;
            }
        }

        public void StopRecording()
        {
            foreach (var c in GetCameras())
            {
                c.GetCameraConfig().record = false;
            }
        }

        /// <summary>
        /// Accepts a folder only if CanReadFolder finds a video near its top, and a file only if it
        /// exists and matches extensionsRegexPattern. All accepted paths go into one drag-and-drop
        /// option. No option is added when none qualify.
        /// </summary>
        public static void getDropOptions(String[] files, List<DropGeneration2_jek.DropOption> options)
        {
            List<string> videoFolders = new List<string>();

            for (int i = 0; i < files.Length; i++)
            {
                var path = files[i];
                if (System.IO.Directory.Exists(path))
                {
                    if (CanReadFolder(path))
                    {
                        videoFolders.Add(path);
                    }
                    continue;
                }
                else if (EFile.Exists(path) != null)
                {
                    if (Regex.Matches(path, extensionsRegexPattern, RegexOptions.IgnoreCase).Count > 0)
                    {
                        videoFolders.Add(path);
                    }
                }
            }


            if (videoFolders.Count > 0)
            {
                options.Add(new AddVideoOptionFromDragAndDrop(videoFolders));
            }
        }

        /// <summary>
        /// Recurses while nDepth &gt;= 0, so a call with 3 collects files from the folder and four
        /// levels below it. Trace: 3, 2, 1 and 0 each descend, and -1 stops. Any exception ends the
        /// search and returns the files gathered so far.
        /// </summary>
        static List<FileInfo> Search(IEnumerable<string> vFilter, string sPath, int nDepth)
        {
            List<FileInfo> aFiles = new List<FileInfo>();
            DirectoryInfo di = new DirectoryInfo(sPath);

            try
            {
                foreach (string sFilter in vFilter)
                    aFiles.AddRange(di.GetFiles(sFilter));

                if (nDepth >= 0)
                    foreach (DirectoryInfo d in di.GetDirectories())
                        aFiles.AddRange(Search(vFilter, d.FullName, nDepth - 1));
            }
            catch
            {
                return aFiles;
            }

            return aFiles;
        }

        /// <summary>
        /// Returns false for a missing folder; otherwise searches with the VideoManager extensions
        /// starting at depth 0.
        /// </summary>
        public static bool CanReadFolder(string sFolder)
        {
            if (System.IO.Directory.Exists(sFolder))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(sFolder);
                var videoExtensionsList = ProjectTree.VideoManager.videoExtensions;


                return CanReadFolder(directoryInfo, videoExtensionsList, 0);


            }

            return false;
        }

        /// <summary>
        /// Depth 3 returns false before looking, so only the folder and two levels below it are
        /// checked. The first extension pattern with a match returns true.
        /// </summary>
        private static bool CanReadFolder(DirectoryInfo di, IEnumerable<string> aFiles, int nDepth)
        {
            if (nDepth == 3)
            {
                return false;
            }

            if (aFiles.Any(t => di.GetFiles(t).Length > 0))
            {
                return true;
            }

            return di.GetDirectories().Any(d => CanReadFolder(d, aFiles, nDepth + 1));
        }

        /// <summary>
        /// The record entry targets the field named "record", not isRecording. Its change handler
        /// calls OnRecordClick so the cameras receive the new value.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addStringReadOnly("Directory", GetRecordPath()).setReadOnly(true);
            dgc.addInt("Record time", "recordtimeMin", "Min", 1,
              "Set the time length for a recording in minutes");
            dgc.addTextButton("Refresh all cameras", () => { return "Refresh cameras"; }, OnRefreshClick, "Refresh stream");

            dynamicEntry entry = (dynamicEntry)dgc.addBool("Record all cameras", "record", "Start recording all active cameras");
            entry.onChanged += () =>
            {
                OnRecordClick();
            };
        }

        /// <summary>
        /// The record path is read only when loading, from the "recordPath" key with the temp
        /// folder as default. It overrides the project's folder only when that is empty or still
        /// the temp folder. recordtimeMin is read or written both ways, defaulting to 15.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            if (ser.IsLoading())
            {
                var recordPath = "";
                ser.SerializeString(ref recordPath, "recordPath", EUtil.getTempFolder());

                if (!String.IsNullOrEmpty(recordPath))
                {
                    if (String.IsNullOrEmpty(GetRecordPath()) || GetRecordPath() == EUtil.getTempFolder())
                    {
                        GlobalSingleton.DataModel._projectSettings.exportSettings.CameraStreamRecordFolder = recordPath;
                    }
                }
            }

            ser.SerializeInt(ref recordtimeMin, "recordtimeMin", 15);
        }

        /// <summary>
        /// Snapshot of the manager's settings plus one backup per camera, in GetCameras order.
        /// </summary>
        public InterfacesAbstractsStructs.CameraManagerSettingsBackup GetBackup()
        {
            InterfacesAbstractsStructs.CameraManagerSettingsBackup backup = default(InterfacesAbstractsStructs.CameraManagerSettingsBackup);
            backup.name = this.EModel.Name;
            backup.visible = visible;
            backup.recordParth = GetRecordPath();
            backup.recordtimeMin = recordtimeMin;
            backup.record = record;
            backup.cameraInstanceSettingsBackups = new List<InterfacesAbstractsStructs.CameraInstanceSettingsBackup>();
            foreach (var c in GetCameras())
            {
                backup.cameraInstanceSettingsBackups.Add(c.GetBackup());
            }
            return backup;
        }

        /// <summary>
        /// Writes record directly, so camera configs are not updated here. Each camera backup
        /// restores every current camera whose channel name equals it; backups with no match are
        /// ignored, and no camera is created or removed.
        /// </summary>
        public void RestoreFromBackup(InterfacesAbstractsStructs.CameraManagerSettingsBackup backup)
        {
            this.EModel.Name = backup.name;
            visible = backup.visible;
            GlobalSingleton.DataModel._projectSettings.exportSettings.CameraStreamRecordFolder = backup.recordParth;
            recordtimeMin = backup.recordtimeMin;
            record = backup.record;
            var cl = GetCameras(); //list of current cameraInstances
            foreach (InterfacesAbstractsStructs.CameraInstanceSettingsBackup b in backup.cameraInstanceSettingsBackups)
            {
                foreach (var c in cl)
                {
                    if (b.channelName.Equals(c.GetCameraConfig().GetChannelName()))
                    {
                        c.RestoreFromBackup(b);
                    }
                }
            }
            Refresh(GetDataModel().GetViews());
        }

        /// <summary>
        /// Exposes each entry of widgetValues as a text field labelled by its index, copying
        /// through a local because the handler takes a ref. widgetValues must be set before the
        /// form calls ExposeGui.
        /// </summary>
        private class WidgetEditor : SelroNor.AutoForm.Host
        {
            public String[] widgetValues = null;

            public WidgetEditor()
            {
            }

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                for (int i = 0; i < widgetValues.Length; i++)
                {
                    var text = widgetValues[i];
                    v.String("" + i, ref text);
                    widgetValues[i] = text;

                }
            }
        }

        /// <summary>
        /// Text widgets are grouped by their current text, so one edited field changes every widget
        /// that shared it. Example: three widgets showing "Depth" and one showing "Speed" give two
        /// fields.
        /// </summary>
        public void UpdateAllOverlays()
        {
            
            getSelectables<BaseWidget>();
            var groupedByText = getSelectables<TextWidget>().GroupByAttribute(x => x.liveString.str);
            var widgetValues = new string[groupedByText.Count];

            for (int i = 0; i < groupedByText.Count; i++)
            {
                var s = groupedByText[i].FirstOrDefault()?.liveString.str ?? "";
                widgetValues[i] = s;
            }

            var host = new WidgetEditor()
            {
                widgetValues = widgetValues
            };

            // A cancelled dialog leaves every widget unchanged.
            if (!new AutoForm(host, "Overlay Editor", 300, false).ShowDialog(GlobalSingleton.MF))
                return;

            widgetValues = host.widgetValues;
            // Field i is written back to every widget in group i.
            for (int i = 0; i < groupedByText.Count; i++)
            {
                foreach (var widget in groupedByText[i])
                {
                    widget.liveString.str = widgetValues[i];
                    
                }
            }
        }
    }
}
