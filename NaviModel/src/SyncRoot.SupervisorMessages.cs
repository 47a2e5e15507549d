/*
 * Pushes supervisor-side changes and commands to a master. To send a selectable, the code bumps
 * its revision numbers, saves the project and reads the saved file back. It then finds the
 * selectable's element by GUID and skips the send when that element matches the cached master
 * copy. Otherwise it writes the element's whole top-level subtree to a temporary XML file, uploads
 * it with any referenced external files, and announces it with a NaviPac message. Other members
 * send boundary, vehicle-control, coverage-assist, online-DTM and delete commands, each gated by
 * role checks; they also report Windows service status and start master or remote mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Linq;

using SelroNor;
using Alvetro.Utils;

namespace NaviModel {
    public partial class SyncRoot : ENMSelectable {
        /// <summary>
        /// Returns true when the selectable was sent or already matches the master copy, and false
        /// when it can't be located, isn't syncable, or a read, save or upload fails. When the
        /// selectable has no GUID element of its own in the saved file, the method calls itself on
        /// m_Parent. So sending a leaf that isn't stored separately ends up sending the nearest
        /// stored ancestor.
        /// </summary>
        public static bool SendENMSelectableToMaster(ENMSelectable selectable) {
            // This runs before the save and re-read below, so the file that gets compared and sent
            // reflects the new revision numbers.
            UpdateRevisionNumberOfSendingSelectableIncludingItsChildren(selectable);

            // Syncability is judged on the top-level ancestor, not on the selectable itself. A
            // child of a node that isSyncableObject rejects is refused as well.
            var parent = GetHighestLevelParent(selectable);

            if (parent == null || !isSyncableObject(parent))
                return false;

            // Saving first makes the file on disk hold the in-memory state, because the comparison
            // and upload below work only from that file.
            GlobalSingleton.DataModel.onSaveProject();
            var projectDoc = ReadProjectFile(GlobalSingleton.DataModel._ProjectFilePath);
            if (projectDoc == null)
                return false;
            // GUID elements are matched by their text. The element's Parent is the selectable's
            // own XML element, and that parent is what gets compared and sent.
            var elementFromMaster = projectDoc.Descendants("GUID")?.Where(x => x.Value == selectable.GUID.ToString())?.FirstOrDefault();

            if (elementFromMaster == null)
                return SendENMSelectableToMaster(selectable.m_Parent as ENMSelectable);

            // CurrentMasterProjectFile is the cached copy of the master's file. If that copy or
            // the element is absent, the null-conditional chain yields null and the send goes
            // ahead.
            var elementFromMasterBackup = CurrentMasterProjectFile?.Descendants("GUID")?.Where(x => x.Value == selectable.GUID.ToString())?.FirstOrDefault();
            // XNode.DeepEquals compares names, attributes and all descendants. Any difference
            // anywhere in the subtree, including a bumped revision number, forces a resend.
            if (elementFromMasterBackup != null && XNode.DeepEquals(elementFromMasterBackup.Parent, elementFromMaster.Parent))
                return true;

            bool uploadExternalFiles = true;
            // SurveysManager and DBSurvey nodes are sent as XML only; their referenced files are
            // not uploaded.
            if (selectable is NaviModel.ProjectTree.SurveysManager || selectable is DBSurvey)
                uploadExternalFiles = false;

            return CreateAndSendTemporaryXML(elementFromMaster.Parent, selectable.GUID.ToString(), selectable.EModel.Name, uploadExternalFiles);
        }

        /// <summary>
        /// Only the selectable and the children GetChildren returns get new revision numbers; other
        /// ancestors are left as they are.
        /// </summary>
        private static void UpdateRevisionNumberOfSendingSelectableIncludingItsChildren(ENMSelectable selectable) {
            selectable.UpdateRevisionNumber();

            foreach (var child in selectable.GetChildren<ENMSelectable>())
                child.UpdateRevisionNumber();
        }

        /// <summary>
        /// Returns true only when the temporary XML was saved and uploaded and the announcement was
        /// sent. The error box at the end appears only when the external-file upload fails; save
        /// and upload failures of the XML itself return false silently apart from logging.
        /// </summary>
        private static bool CreateAndSendTemporaryXML(System.Xml.Linq.XElement element, string guidS, string name, bool uploadExternalFiles = true) {
            // When uploadExternalFiles is false, the conditional yields true and no external
            // upload runs. Otherwise the XML is built only if every external upload succeeded.
            if (!uploadExternalFiles ? true : UploadPossibleExternalFiles(element)) {
                var TempFolder = Alvetro.Utils.EUtil.getTempFolder();
                // The display name becomes the file name. For example "Area→Lines" loses the
                // arrow, and a name like "A/B:C" becomes "A_B_C" because each invalid character
                // becomes a split point rejoined with "_".
                name = name.Replace(NaviModel.UnicodeStrings.RightArrow(), "");
                name = string.Join("_", name.Split(System.IO.Path.GetInvalidFileNameChars()));
                var TempFileName = System.IO.Path.Combine(TempFolder, name + ".xml");
                // The temporary document holds the ancestor directly under PROJECT (or
                // PROJECT/CHILDREN), not just the changed element. The GUID sent in the message
                // still names the changed selectable.
                var highestLevelXML = GetHighestLevelParentXML(element);
                var tempDoc = new System.Xml.Linq.XDocument(new System.Xml.Linq.XDeclaration("1.0", "utf-8", null));

                // LINQ to XML copies an element that already has a parent when it is added
                // elsewhere, so the project document read earlier is not modified.
                tempDoc.Add(highestLevelXML);

                try {
                    // The file is overwritten on each send of a selectable with the same cleaned
                    // name.
                    tempDoc.Save(TempFileName);
                }
                catch (Exception e) {
                    GlobalSingleton.LogError(e.Message + ": " + TempFileName);
                    Alvetro.Utils.ECrashLog.writeLogLine(e.ToString());
                    return false;
                }

                // The announcement goes out only after a successful upload, so the master never
                // gets a message for a file that failed to upload.
                var success = GlobalSingleton.DataModel.GetSyncRoot().UploadFile(TempFileName);

                if (success) {
                    Guid g = new Guid(guidS);
                    // relpath is set to the full temporary file path, unlike the boundary message,
                    // which carries a path relative to the project folder.
                    var sendProjectInfo = new NaviSuiteCommunication.HK2_SupervisorSendStaticObjectFileToMaster() { ToppingContainerGuid = g, relpath = TempFileName };

                    GlobalSingleton.DataModel.SendNaviPacMessage(ref sendProjectInfo, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_SEND_STATICOBJECT_FILE_TOMASTER);
                    return success;
                }
                else
                    return false;
            }

            Alvetro.Utils.EMessageBox.ShowError("Could not send the selectable " + name + " to the Master. There might be lost connection.", "Send info to Master");
            return false;
        }

        /// <summary>
        /// For each candidate relative path the method uploads the file itself, then other files
        /// under the project folder whose names start with the same base name, then images beside
        /// it. After that it uploads the SHAPE3D and PROFILESHAPE files the file references and
        /// sends any referenced Object3D selectable. Because of the short-circuit "&amp;&amp;",
        /// once success is false the later uploads in a chain are not attempted.
        /// </summary>
        private static bool UploadPossibleExternalFiles(System.Xml.Linq.XElement element) {
            bool success = true;

            // Candidate paths are resolved against the project folder, so they must be relative to
            // it.
            string cpDir = GlobalSingleton.DataModel.getProjectFolder();

            foreach (string name in GetPossibleRelativePathForAFile(element)) {
                string logFileName = System.IO.Path.GetFileNameWithoutExtension(name);
                string s1 = System.IO.Path.Combine(cpDir, name);

                var sync = GlobalSingleton.DataModel.GetSyncRoot();

                //Get all files matching the filename
                success = sync.UploadFile(s1);
                // The pattern is a prefix match over all subfolders. For base name "Line1", the
                // files "Line1.log", "sub/Line1_a.dat" and also "Line10.txt" are picked up. The
                // file itself and any .xml file are skipped.
                foreach (string file in System.IO.Directory.GetFiles(cpDir, logFileName + "*", System.IO.SearchOption.AllDirectories)) {
                    if (file == s1)
                        continue;
                    if (file.ToLower().EndsWith(".xml"))
                        continue;
                    success = success && sync.UploadFile(file);
                }

                //Get all images from folder
                var imageFiles = System.IO.Directory.EnumerateFiles(System.IO.Path.GetDirectoryName(s1), "*.*", System.IO.SearchOption.TopDirectoryOnly)
                                      .Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".jpeg") || s.ToLower().EndsWith(".bmp")).ToList();

                foreach (string file in imageFiles)
                    success = success && sync.UploadFile(file);

                // The candidate file is parsed as XML to find references. Only the first SHAPE3D,
                // PROFILESHAPE and Object3D element is used; values that are blank or contain
                // "null" in any case are ignored.
                var xmlDoc = ReadXMLFile(s1);
                if (xmlDoc != null) {
                    var shape3D_element = (from x in xmlDoc.Descendants("SHAPE3D") select x).FirstOrDefault();
                    if (shape3D_element != null && !string.IsNullOrWhiteSpace(shape3D_element.Value) && !shape3D_element.Value.ToLower().Contains("null")) {
                        // The SHAPE3D value is taken as a path relative to the project folder.
                        success = success && sync.UploadFile(System.IO.Path.Combine(cpDir, shape3D_element.Value));
                    }

                    var profileShape_element = (from x in xmlDoc.Descendants("PROFILESHAPE") select x).FirstOrDefault();
                    if (profileShape_element != null && !string.IsNullOrWhiteSpace(profileShape_element.Value) && !profileShape_element.Value.ToLower().Contains("null")) {
                        success = success && sync.UploadFile(System.IO.Path.Combine(cpDir, profileShape_element.Value));
                    }

                    var object3d_element = (from x in xmlDoc.Descendants("Object3D") select x).FirstOrDefault();
                    if (object3d_element != null && !string.IsNullOrWhiteSpace(object3d_element.Value) && !object3d_element.Value.ToLower().Contains("null")) {
                        // Object3D holds the GUID of another selectable. That selectable is sent
                        // to the master as a whole, which can call back into this method for its
                        // own files.
                        var object3d = GlobalSingleton.DataModel.GetSelectableByGUID(object3d_element.Value);

                        if (object3d != null) {
                            success = success && SendENMSelectableToMaster(object3d);
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Returns false for a missing file. It also returns false when opening it with
        /// FileMode.Open throws for any reason, such as a conflicting handle held by another
        /// process or denied access.
        /// </summary>
        private static bool IsFileReadyToSend(string filepath) {
            //If the file can be opened it means that the file
            //is no longer locked by another process.
            if (!System.IO.File.Exists(filepath))
                return false;
            try {
                using (System.IO.FileStream inputStream = new System.IO.FileStream(filepath, System.IO.FileMode.Open))
                    return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Climbs from any element to the one that sits directly under PROJECT or under
        /// PROJECT/CHILDREN. For PROJECT/CHILDREN/ITEM/CHILDREN/SUB, starting at SUB the method
        /// steps to the inner CHILDREN and then to ITEM. ITEM is returned because its parent is
        /// CHILDREN, whose parent is PROJECT.
        /// </summary>
        private static System.Xml.Linq.XElement GetHighestLevelParentXML(System.Xml.Linq.XElement element) {
            if (element?.Parent?.Name == "PROJECT")
                return element;

            if (element?.Parent?.Name == "CHILDREN") {
                if (element?.Parent?.Parent?.Name == "PROJECT")
                    return element;
            }

            return GetHighestLevelParentXML(element.Parent);
        }

        /// <summary>
        /// Returns null, not an empty document, when the file can't be opened or parsed. The error
        /// is logged through MF_BeginInvoke using the message captured before the lambda runs.
        /// </summary>
        private static System.Xml.Linq.XDocument ReadProjectFile(string projectFilePath) {
            var doc = new System.Xml.Linq.XDocument();
            string errorMsg;
            try {
                using (var streamReader = new System.IO.StreamReader(projectFilePath))
                {
                    doc = System.Xml.Linq.XDocument.Load(streamReader);
                }
                return doc;
            }
            catch (Exception e) {
                errorMsg = e.ToString();
                GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("Failed to read this file " + projectFilePath + " from master for this reason: " + errorMsg); });
                return null;
            }
        }

        /// <summary>
        /// The listed types are never sent to the master; every other selectable counts as
        /// syncable. In the Views clause "&amp;&amp;" binds tighter than "||": children of Views
        /// are excluded unless they are RangeBearingViewNode or VehicleViewNode.
        /// </summary>
        public static bool isSyncableObject(ENMSelectable selectable) {
            if (selectable is NM3DViewNode ||
               selectable is NaviPacConnectionNode ||
               selectable is EUSensor ||
               selectable is NaviModel.Vehicles.VehicleManager ||
               selectable.m_Parent is Views && !(selectable is RangeBearingViewNode) && !(selectable is VehicleViewNode) ||
               selectable is EOnline ||
               selectable is AisConnectionType ||
               selectable is NM3DObject.MaterialList ||
               selectable is NM3DObject.NodeList ||
               selectable is NM3DObject.NM3DNode ||
               selectable is NM3DObject.NM3DMaterial ||
               selectable is NaviModel.ProjectTree.EventManager ||
               selectable is RunlineViewNode ||
               selectable is NaviModel.OnlineConnection.NMOnlineConnection ||
               selectable is MeasureObject) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks m_Parent upward. It stops at a NaviPacConnectionType or at the node whose parent
        /// is EProject. A node without a parent, such as a root, yields null, which the send treats
        /// as not sendable.
        /// </summary>
        private static ENMSelectable GetHighestLevelParent(ENMSelectable selectable) {
            if (selectable == null || selectable.m_Parent == null)
                return null;

            if (selectable is NaviPacConnectionType || selectable.m_Parent is EProject)
                return selectable;

            return GetHighestLevelParent((ENMSelectable)selectable.m_Parent);
        }

        /// <summary>
        /// This method checks CanSendOnshoreNaviPacMessagesAndAcks but not IsSupervisor. A line
        /// without a sync file is logged and not sent. The file path is sent relative to the
        /// project folder.
        /// </summary>
        public static void TransmitSupervisorSendBoundaryToMaster(ENMSelectable line) {
            if (!CanSendOnshoreNaviPacMessagesAndAcks())
                return;
            if (string.IsNullOrWhiteSpace(line.getSyncFile())) {
                GlobalSingleton.MF_BeginInvoke(delegate { GlobalSingleton.LogError("Selectable " + line.EModel.Name + " did not have a reference to a file."); });
                return;
            }

            var relPath = MakeRelativePath(GlobalSingleton.DataModel.getProjectFolder(), line.getSyncFile());

            var message = new NaviSuiteCommunication.HK2_SupervisorSendBoundaryLineToMaster() {
                LineGuid = line.GUID,
                relpath = relPath
            };
            GlobalSingleton.DataModel.SendNaviPacMessage(ref message, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_SEND_BOUNDARY);
        }

        /// <summary>
        /// When npObj is null, obNum is sent as -1.
        /// </summary>
        public static void TransmitSupervisorNaviPacVehicleControlMessage(Vessel npObj, VehicleControlWindow.VehicleControlMessages message, Guid guid) {
            if (!IsSupervisor()) return;

            var msg = new NaviSuiteCommunication.HK2_SupervisorVehicleControlMessage() {
                obNum = npObj == null ? -1 : npObj.ObjectNo,
                vcMessage = (int)message,
                staticNPobjGuid = guid
            };

            GlobalSingleton.DataModel.SendNaviPacMessage(ref msg, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_VEHICLE_CONTROL_MESSAGE);
        }

        /// <summary>
        /// Same as the previous overload, but it also carries optionalMessage.
        /// </summary>
        public static void TransmitSupervisorNaviPacVehicleControlMessage(Vessel npObj, VehicleControlWindow.VehicleControlMessages message, Guid guid, int optionalMessage) {
            if (!IsSupervisor())
                return;

            var msg = new NaviSuiteCommunication.HK2_SupervisorVehicleControlMessage() {
                obNum = npObj == null ? -1 : npObj.ObjectNo,
                vcMessage = (int)message,
                staticNPobjGuid = guid,
                optionalMessage = optionalMessage
            };

            GlobalSingleton.DataModel.SendNaviPacMessage(ref msg, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_VEHICLE_CONTROL_MESSAGE);
        }

        /// <summary>
        /// Unlike the other overloads, this one reads npObj.ObjectNo directly, so npObj must be
        /// non-null. It adds a file GUID and an x, y, z position.
        /// </summary>
        public static void TransmitSupervisorNaviPacVehicleControlMessage(Vessel npObj, VehicleControlWindow.VehicleControlMessages message, Guid guid, Guid fileGuid, double x, double y, double z) {
            if (!IsSupervisor())
                return;

            var msg = new NaviSuiteCommunication.HK2_SupervisorVehicleControlMessage() {
                obNum = npObj.ObjectNo,
                vcMessage = (int)message,
                staticNPobjGuid = guid,
                FileGuid = fileGuid,
                x = x,
                y = y,
                z = z,
            };

            GlobalSingleton.DataModel.SendNaviPacMessage(ref msg, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_VEHICLE_CONTROL_MESSAGE);
        }

        public static void TransmitSupervisorCoverageAssistRunlineMessage() {
            if (!IsSupervisor())
                return;

            var msg = new NaviSuiteCommunication.HK2_SupervisorCoverageAssistRunline();
            GlobalSingleton.DataModel.SendNaviPacMessage(ref msg, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_COVERAGE_ASSIST_RUNLINE);
        }

        /// <summary>
        /// IsSupervisingCoverageAssist chooses the direction. While it is set, a stop is sent with
        /// an empty boundary GUID. Otherwise the user picks a boundary; cancelling sends nothing.
        /// </summary>
        public static void TransmitSupervisorToggleCoverageAssisMessage() {
            if (!IsSupervisor()) return;

            if (IsSupervisingCoverageAssist) {
                var msg = new NaviSuiteCommunication.HK2_SupervisorCoverageAssist {
                    BoundaryLineGuid = Guid.Empty
                };

                GlobalSingleton.DataModel.SendNaviPacMessage(ref msg, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_STOP_COVERAGE_ASSIST);
            }
            else {
                var line = GlobalSingleton.DataModel.getBoundaryFromUser();
                if (line == null) {
                    return;
                }
                // The boundary's file message goes out before the start message that names the
                // line's GUID. The start is still sent if this call returns early without sending.
                TransmitSupervisorSendBoundaryToMaster(line);

                TransmitSupervisorStartCoverageAssisMessage(line);
            }
        }

        /// <summary>
        /// This method has no role check of its own, so callers must apply one.
        /// </summary>
        public static void TransmitSupervisorStartCoverageAssisMessage(ENMSelectable boundaryLine) {
            var startCoverageAssistMessage = new NaviSuiteCommunication.HK2_SupervisorCoverageAssist {
                BoundaryLineGuid = boundaryLine.GUID
            };

            GlobalSingleton.DataModel.SendNaviPacMessage(ref startCoverageAssistMessage, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_START_COVERAGE_ASSIST);
        }

        public static void TransmitSupervisorRequestCoverageAssistSettings() {
            if (!IsSupervisor())
                return;

            var message = new NaviSuiteCommunication.HK2_SupervisorCoverageAssistRequestSettings();
            GlobalSingleton.DataModel.SendNaviPacMessage(ref message, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_COVERAGE_ASSIST_REQUEST_SETTINGS);
        }

        public static void TransmitSupervisorCoverageAssistSendSettingsMessage(NaviSuiteCommunication.HK2_SupervisorCoverageAssistSettings message, NaviSuiteCommunication.HK_CMD cmd) {
            // Settings may flow either way, so both a supervised master and a supervisor may send
            // them.
            if (!IsSupervisedMaster() && !IsSupervisor()) return;

            GlobalSingleton.DataModel.SendNaviPacMessage(ref message, cmd);
        }

        public static void TransmitSupervisorBuildOnlineDTMMessage(NaviSuiteCommunication.HK2_Supervisor_BUILD_ONLINE_DTM message, NaviSuiteCommunication.HK_CMD cmd) {
            if (!IsSupervisor()) return;

            GlobalSingleton.DataModel.SendNaviPacMessage(ref message, cmd);
        }

        /// <summary>
        /// Handles the upload request by asking for the current coverage-assist settings; that call
        /// applies its own supervisor check.
        /// </summary>
        public static void OnSupervisorUploadAssistedCoverageToMaster(System.Collections.Generic.Dictionary<string, string> dictionary) {
            TransmitSupervisorRequestCoverageAssistSettings();
        }

        /// <summary>
        /// Cancelling the dialog sends and builds nothing. Cell size is converted from metres to
        /// whole centimetres by truncation, so 0.25 becomes 25 and 1.5 becomes 150.
        /// </summary>
        public static void OnSupervisorBuildDTM(System.Collections.Generic.Dictionary<string, string> dictionary) {
            var buildDTM = new BuildDTMSettings(GlobalSingleton.DataModel.getSelectables<NaviModel.NaviScan.Instruments.PointCloudInstrument>());
            var form = new AutoForm(buildDTM, "Create Online");
            if (!form.ShowDialog()) return;

            if (IsSupervisor()) {
                foreach (var item in buildDTM.checkItems) {
                    if ((item?.Checked ?? false) && item.Data is NaviModel.NaviScan.Instruments.PointCloudInstrument pc) {
                        TransmitSupervisorBuildOnlineDTMMessage(
                            new NaviSuiteCommunication.HK2_Supervisor_BUILD_ONLINE_DTM() {
                                CellSize_cm = (int)(buildDTM.CellSize * 100.0),
                                ObjectGuid = pc.GUID,
                                OnlyWhileLogging = buildDTM.onlyWhileLogging
                            },
                            NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_BUILD_ONLINE_DTM);
                    }
                }
            }
            // A supervisor reaches both blocks, so it sends a build request for each checked
            // instrument and also builds the same DTMs locally.
            if (IsSupervisedMaster() || IsSupervisor()) {
                foreach (var item in buildDTM.checkItems) {
                    if ((item?.Checked ?? false) && item.Data is NaviModel.NaviScan.Instruments.PointCloudInstrument pc) {
                        BuildOnlineDTMForAllNaviScanItems((int)(buildDTM.CellSize * 100.0), pc, buildDTM.onlyWhileLogging);
                    }
                }
            }
        }

        /// <summary>
        /// Offers for deletion only items whose GUIDs occur in the master's file, exist locally and
        /// report canBeDeleted. Those picked are filtered by FilterAccordingToHierarchyForDeletion
        /// and then sent one message each.
        /// </summary>
        public static void OnSupervisorDeleteOnMaster(System.Collections.Generic.Dictionary<string, string> dictionary) {
            var selectables = GetAllSelectablesFromMasterFile();
            if (selectables == null || selectables.Count == 0) {
                Alvetro.Utils.EMessageBox.ShowWarning("There is nothing possible to delete.", "Supervisor to Master");
                return;
            }

            var selectedSelectables = GlobalSingleton.DataModel.getSelectablesFromUser<ENMSelectable>("Select items to Delete in Master", null, (p) => { return false; }, selectables);

            if (selectedSelectables == null || selectedSelectables.Count == 0)
                return;

            selectedSelectables = FilterAccordingToHierarchyForDeletion(selectedSelectables);

            foreach (var selectable in selectedSelectables)
                TransmitDeleteObjectOnMaster(selectable);
        }

        /// <summary>
        /// Returns an empty list, never null, when the master file or its GUIDs are missing. GUIDs
        /// that don't resolve to a local selectable are dropped.
        /// </summary>
        private static List<ENMSelectable> GetAllSelectablesFromMasterFile() {
            var selectables = new List<ENMSelectable>();

            var masterDoc = GetMasterProjectFileFromServer();

            var masterGuids = masterDoc?.Descendants("GUID")?.ToList();

            if (masterGuids == null || masterGuids.Count == 0)
                return selectables;

            RemoveGuidsThatNoNeedToCompare(masterGuids);

            foreach (var item in masterGuids) {
                var selectable = GlobalSingleton.DataModel.GetSelectableByGUID(item.Value);

                if (selectable != null && selectable.canBeDeleted())
                    selectables.Add(selectable);
            }

            return selectables;
        }

        /// <summary>
        /// Nothing is sent unless this is a supervisor, the selectable is non-null and onshore
        /// messaging is possible.
        /// </summary>
        public static void TransmitDeleteObjectOnMaster(ENMSelectable selectable) {
            if (!IsSupervisor())
                return;

            if (selectable == null)
                return;

            if (!CanSendOnshoreNaviPacMessagesAndAcks())
                return;

            var guidS = selectable.GUID;

            var message = new NaviSuiteCommunication.HK2_Supervisor_DeleteObject() {
                ObjectGuid = guidS
            };

            GlobalSingleton.DataModel.SendNaviPacMessage(ref message, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_DELETEOBJECT);
        }
        #region Rename
        /// <summary>
        /// Runs on the receiving side. With no point-cloud instruments a failure acknowledge is
        /// sent. Otherwise the instrument with the requested GUID is used, or the first one when
        /// none matches, and a success acknowledge echoes the requested GUID.
        /// </summary>
        public static void onBuildOnlineDTMForAll_NS_Items(int cellSize_cm, Guid guid, bool valueOnlyWhileLogging) {
            var list = GlobalSingleton.DataModel.getSelectables<NaviModel.NaviScan.Instruments.PointCloudInstrument>();

            if (!list.Any()) {
                GlobalSingleton.DataModel.TransmitAcknowledge(NaviSuiteCommunication.SupervisedMasterAcknowledgeTypes.BuildOnlineDTMFailure, false, guid);
                return;
            }

            var ns_dtmSource = (list.Where(o => o.GUID.Equals(guid)).FirstOrDefault()) ?? list.FirstOrDefault();

            BuildOnlineDTMForAllNaviScanItems(cellSize_cm, ns_dtmSource, valueOnlyWhileLogging);

            GlobalSingleton.DataModel.TransmitAcknowledge(NaviSuiteCommunication.SupervisedMasterAcknowledgeTypes.BuildOnlineDTMSuccess, true, guid);
        }

        /// <summary>
        /// The logging-only flag is stored on the instrument before the build starts. The surveys
        /// folder is created if absent, and the DTM name carries the current time, so each build
        /// gets its own name.
        /// </summary>
        public static void BuildOnlineDTMForAllNaviScanItems(int cellSize_cm, NaviModel.NaviScan.Instruments.PointCloudInstrument ns_dtmSource, bool buildingOptionsOnlyWhileLogging) {
            ns_dtmSource._onlineDTMOnlyLogging = buildingOptionsOnlyWhileLogging;

            var name = "Supervised_NS_DTM_" + DateTime.Now.ToStringCC();
            var folderpath = NaviModel.ProjectTree.SurveysManager.GetFolderPath(true);
            if (!System.IO.Directory.Exists(folderpath))
                System.IO.Directory.CreateDirectory(folderpath);

            ns_dtmSource?.BuildOnlineDTM(name, cellSize_cm);
        }

        /// <summary>
        /// The surveys folder is ensured even when the list is null or empty; each listed
        /// instrument is then told to stop.
        /// </summary>
        public static void StopBuildOnlineDTMForAllNaviScanItems(List<NaviModel.NaviScan.Instruments.PointCloudInstrument> ns_dtmSources) {
            var surveyPath = NaviModel.ProjectTree.SurveysManager.GetFolderPath(true);
            if (!System.IO.Directory.Exists(surveyPath))
                System.IO.Directory.CreateDirectory(surveyPath);

            if (ns_dtmSources != null) {
                foreach (var ns_dtmSource in ns_dtmSources) {
                    ns_dtmSource.StopBuildingDTM();
                }
            }
        }
        #endregion
        /// <summary>
        /// The installed-service list is checked first because a ServiceController for an unknown
        /// service name throws when Status is read. ContinuePending and PausePending fall through
        /// to "Status Changing".
        /// </summary>
        public static string MasterServiceStatus() {
            ServiceController[] services = ServiceController.GetServices();
            var svc = services.FirstOrDefault(s => s.ServiceName == HMDMASTERHTTPSERVERSERVICE_NAME);
            if (svc == null)
                return "Master Service not found!!!";

            var sc = new ServiceController(HMDMASTERHTTPSERVERSERVICE_NAME);
            switch (sc.Status) {
                case ServiceControllerStatus.Running:
                    return "Running";
                case ServiceControllerStatus.Stopped:
                    return "Stopped";
                case ServiceControllerStatus.Paused:
                    return "Paused";
                case ServiceControllerStatus.StopPending:
                    return "Stopping";
                case ServiceControllerStatus.StartPending:
                    return "Starting";
                default:
                    return "Status Changing";
            }
        }

        /// <summary>
        /// Same mapping as MasterServiceStatus, applied to the remote client service.
        /// </summary>
        public static string RemoteServiceStatus() {
            ServiceController[] services = ServiceController.GetServices();
            var svc = services.FirstOrDefault(s => s.ServiceName == HMDREMOTEHTTPCLIENTSERVICE_NAME);
            if (svc == null)
                return "Remote Service not found!!!";

            var sc = new ServiceController(HMDREMOTEHTTPCLIENTSERVICE_NAME);
            switch (sc.Status) {
                case ServiceControllerStatus.Running:
                    return "Running";
                case ServiceControllerStatus.Stopped:
                    return "Stopped";
                case ServiceControllerStatus.Paused:
                    return "Paused";
                case ServiceControllerStatus.StopPending:
                    return "Stopping";
                case ServiceControllerStatus.StartPending:
                    return "Starting";
                default:
                    return "Status Changing";
            }
        }

        /// <summary>
        /// Uses the instance's IpAddress; the master branch of StartService doesn't pass it on.
        /// </summary>
        public void TryStartMaster() {
            StartService(IpAddress, HMD_Status.Master);
        }

        public void TryStartRemote() {
            StartService(IpAddress, HMD_Status.Remote);
        }

        /// <summary>
        /// The work is queued through MF_BeginInvoke instead of running inline. Without a saved
        /// project path the instance goes offline and logs instead of switching. The status held
        /// before the switch is passed to the start routine.
        /// </summary>
        private void StartService(string serverip, SyncRoot.HMD_Status stateToBe) {
            GlobalSingleton.MF_BeginInvoke(() => {
                if (GlobalSingleton.DataModel.ProjectPathIsEmpty()) {
                    GoOffline();
                    GlobalSingleton.LogError("No Project Path found, please save your project");
                    return;
                }

                HMD_Status oldState = HmdStatus;

                if (stateToBe == HMD_Status.Master)
                {
                    StartMasterOnCondition(oldState);
                    return;
                }

                if (stateToBe == HMD_Status.Remote)
                {
                    StartRemoteOnCondition(serverip, oldState);
                    return;
                }
            });
        }
    }
}
