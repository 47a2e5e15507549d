/*
 * Holds project-level state for the main data model and sends its outgoing NaviPac messages. The
 * project file path is the root of this state: the project style, export and data folders,
 * per-name project folders and the saved/unsaved test are all derived from it whenever they are
 * read. The list of openable file types is rebuilt on each read and filtered by program-feature
 * checks. Each outgoing message follows the same route: a Transmit or Send method fills an HK2
 * message struct, a SendNaviPacMessage overload checks the current SyncRoot role, and the matching
 * field of an HK2_PACKET is filled. The packet then goes to SendMessage, which logs it and passes
 * it to the NaviSuite connection node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Net;
using System.Xml.Linq;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM;
using Alvetro.Common.ESerializer;
using Alvetro.MGeodesy;

using CaltaTec;
using static CaltaTec.GLParameters;
using static CaltaTec.ECamera;

using Models3D;

using NaviSuiteCommunication;




using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using static Alvetro.AlvetroLock;
using System.Linq.Expressions;
using static NaviModel.AsciiExportForm;
using System.Windows;
using static System.Security.Principal.WellKnownSidType;
using System.IO.Compression;
using System.Runtime.Remoting.Channels;
using NaviModel.Serialization;
using NaviModel.VideoDisplay;


namespace NaviModel
{
    using VideoDisplay;
    using static GlobalSingleton;


    public partial class DataModel : ENMSelectable, SelroNor.IDocument, CaltaTec.IDrawRoot, Alvetro.Common.ESerializer.IObjectFactory, CaltaTec.GLParameters.IGraphicsErrorListener, CaltaTec.ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
    {
        #region Object factory
        /// <summary>
        /// Object factory for XML-based object creation; a new one is made with each DataModel
        /// instance, so instances do not share it.
        /// </summary>
        public IObjectFactory objfac = new XMLObjectFactory();
        #endregion
        #region Serializer/deserializer
        /// <summary>
        /// Readonly, so it can only be assigned during construction.
        /// </summary>
        private readonly ITypeSerializationService _typeSerializationService;
        public bool profileEnabled = false;
        #endregion
        #region misc functions
        private EProject _Project;

        /// <summary>
        /// Every assignment also goes to the recent-files store under the key "RecentProject", so
        /// whatever path was set last is what the store remembers.
        /// </summary>
        public string _ProjectFilePath
        {
            get { return _projectFilePath; }
            set
            {
                _projectFilePath = value;
                Alvetro.Utils.Recent.setString("RecentProject", _projectFilePath);
            }
        }


        /// <summary>
        /// Recomputed from the current project path on every read, so it follows path changes at
        /// once; callers that read it repeatedly build a new style each time.
        /// </summary>
        public NaviModel.ProjectStyles.ProjectStyle ProjectStyle
        {
            get
            {
                return NaviModel.ProjectStyles.ProjectStyle.fromExistingPath(_projectFilePath);
            }
        }
        /// <summary>
        /// Reading this creates the export folder on disk as a side effect, every time; a null
        /// style leads to an empty path instead of a call on null.
        /// </summary>
        public String ExportPath { get { string exportFolderPath = ProjectStyle?.GetExportFolderPath() ?? ""; Directory.CreateDirectory(exportFolderPath); return exportFolderPath; } }

        /// <summary>
        /// Like ExportPath, each read creates the data folder; unlike ExportPath, the style is used
        /// without a null check.
        /// </summary>
        public String DataPath { get { string path = ProjectStyle.GetDataFolderPath(); Directory.CreateDirectory(path); return path; } }

        private System.Collections.Generic.List<string> colormodeToggles = null;
        private System.Collections.Generic.List<string> paletteToggles = null;

        private string _projectFilePath;


        /// <summary>
        /// Always returns the program's documents folder and does not depend on the current project
        /// or its path.
        /// </summary>
        string getProjectSaveFolder()
        {
            return EUtil.GetProgramDocumentsFolder();
        }

        /// <summary>
        /// Prefers the custom temp folder from the general settings, with trailing backslashes
        /// trimmed first, and uses it only when it exists on disk. For example, "D:\Temp\\" becomes
        /// "D:\Temp" and is returned if present. If there is no setting, the folder is missing, or
        /// reading the settings throws, the exception is swallowed and EUtil.getTempFolder() is
        /// returned.
        /// </summary>
        public static string getTempFolder()
        {
            // Try the custom temp folder
            try
            {
                var customTempFolder = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_sCustomTempFolder;
                if (customTempFolder != null)
                {
                    customTempFolder = customTempFolder.TrimEnd('\\');
                    if (Directory.Exists(customTempFolder))
                        return customTempFolder;
                }
            }
            catch (Exception)
            {
            }
            // If we fail, just return EUtil.getTempFolder
            return EUtil.getTempFolder();
        }
        #endregion
        #region autosave timer
        /// <summary>
        /// Null means auto-save is off; any value, including zero, counts as on for AutoSave.
        /// </summary>
        private int? autoSaveTime = null;

        public bool AutoSave
        {
            get { return autoSaveTime.HasValue; }
        }
        #endregion
        #region properties dialog
        /// <summary>
        /// Adds nothing of its own; the property grid content comes entirely from the base class.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }
        #endregion
        #region workspace functions
        /// <summary>
        /// Static, so a single handler list is shared by all DataModel instances.
        /// </summary>
        public static Workspace.Functions.WorkSpaceContainerUpdate OnToolStripsUpdate;
        #endregion
        #region projectsettings
        /// <summary>
        /// Takes the EModel name of the project selectable and removes its folder and extension,
        /// e.g. "C:\Jobs\Harbour.nmdb" gives "Harbour".
        /// </summary>
        internal string GetProjectName()
        {
            return Path.GetFileNameWithoutExtension(getSelectable<EProject>().EModel.Name);
        }
        /// <summary>
        /// For a saved project with a resolvable style, the folder is the style's data folder for
        /// the given name. Otherwise it is the "temp" folder under the user's Personal folder, and
        /// the name is ignored. Unless create is false, the folder is created.
        /// </summary>
        public string GetProjectFolder(string name, bool create = true)
        {
            string dir;
            if (this.ProjectIsSaved() && this.ProjectStyle != null)
                dir = ProjectStyle.GetDataFolderPath(name);
            else
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "temp");

            // A failure to create the folder is only logged with the ERROR4824 tag; the path is
            // still returned, so callers may get a folder that does not exist.
            try
            {
                if (create)
                    Directory.CreateDirectory(dir);
            }
            catch (Exception e)
            {
                ECrashLog.sLogMessage("ERROR4824: FolderName: " + name);
                ECrashLog.sLogMessage("ERROR4824: e.Message: " + e.Message);
            }
            return dir;
        }

        /// <summary>
        /// "Saved" means only that a project path has been set; it does not check that the file
        /// exists or that it is up to date.
        /// </summary>
        public bool ProjectIsSaved()
        {
            return !ProjectPathIsEmpty();
        }

        public bool ProjectPathIsEmpty()
        {
            return string.IsNullOrEmpty(_ProjectFilePath) ? true : false;
        }

        /// <summary>
        /// Must be read on the main thread (asserted). On first read, with no settings assigned, a
        /// default ProjectSettings(false) is created and kept.
        /// </summary>
        public ProjectSettings projectSettings
        {
            get
            {
                GlobalSingleton.assertmainthread();
                if (_projectSettings == null)
                {
                    _projectSettings = new ProjectSettings(false);
                }
                return _projectSettings;
            }
            // Assigning new settings applies their unit settings at once. Writing _projectSettings
            // directly skips both this step and the main-thread check.
            set
            {
                _projectSettings = value;
                _projectSettings.unitSettings.SetUnits();
            }
        }

        #endregion
        #region xp compressions analyzing feature
        public NaviModel.CrossProfileAnalyzers.CrossProfileStatistic CrossProfileAnalyzerData { get; set; }
        #endregion

        /// <summary>
        /// Backing store for projectSettings; null until the getter creates it or a value is
        /// assigned.
        /// </summary>
        public ProjectSettings _projectSettings = null;

        ENMSelectable _selectedItem;

        /// <summary>
        /// The node is resolved lazily. When the reference has no target, the
        /// NaviSuiteConnectionNode selectable is looked up, and off the UI thread this lookup is
        /// marshalled through MF_Invoke. The result stays cached until the target is cleared again.
        /// </summary>
        public NaviSuiteConnectionNode MyNaviSuitConnectionNode
        {
            get
            {
                if (_navisuiteConnectionNodRef?.Target == null)
                {
                    if (MF_InvokeRequired)
                    {
                        MF_Invoke(() =>
                        {
                            _navisuiteConnectionNodRef.Target = getSelectable<NaviSuiteConnectionNode>();
                        });
                    }
                    else
                    {
                        _navisuiteConnectionNodRef.Target = getSelectable<NaviSuiteConnectionNode>();
                    }
                }
                return _navisuiteConnectionNodRef?.Target;
            }
            // OnConnectionChange is called only when the new value differs from the current
            // target, so assigning the same node twice fires no notification. The node notified is
            // the new one.
            set
            {
                bool prevValueIsDiff = false;
                if (_navisuiteConnectionNodRef?.Target != value)
                {
                    prevValueIsDiff = true;
                }
                _navisuiteConnectionNodRef.Target = value;
                if (prevValueIsDiff)
                {
                    _navisuiteConnectionNodRef?.Target?.OnConnectionChange();
                }
            }
        }


        /// <summary>
        /// Nullable so that "not yet decided" can be told apart from false; static, so it is shared
        /// by all instances.
        /// </summary>
        private static System.Nullable<bool> _requireDongle = null;
        private static bool _waitingForDongle = false;

        private Locker locker;
        private FileStream lockStream;

        #region fileopening
        /// <summary>
        /// Builds the open-dialog filter list in a fixed order. DTM models always come first, and
        /// the final block of point and sensor formats is always added. Every other entry appears
        /// only when CheckProgramFeature(false, feature) passes for its feature. Rows with
        /// extension "-----" act as group separators.
        /// </summary>
        private static List<FileType> GetKnownFileTypes()
        {

            List<FileType> fileTypes = new System.Collections.Generic.List<FileType>() {
                new FileType("DTM Model", "*.db;*.nmdb"),
            };

            if (CheckProgramFeature(false, programFeatures.LoadTin))
            {
                fileTypes.Add(new FileType("TIN Model", "*.tin"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadTin))
            {
                fileTypes.Add(new FileType("Land XML", "*.xml"));
            }
            fileTypes.Add(new FileType("----------------", "-----"));
            if (CheckProgramFeature(false, programFeatures.LoadAutoCadDrawing))
            {
                fileTypes.Add(new FileType("AutoCAD", "*.dxf;*.dwg;*.dgn"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadDisplayLine))
            {
                fileTypes.Add(new FileType("Displayline", "*.dis"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadContour))
            {
                fileTypes.Add(new FileType("NaviModel Contours", "*.nmc"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadCoaContours))
            {
                fileTypes.Add(new FileType("Ascii Contours", "*.coa"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadDigitizedLine))
            {
                fileTypes.Add(new FileType("Digitized line", "*.dig"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadRunline))
            {
                fileTypes.Add(new FileType("Runline", "*.rln;*.rlx"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadTrack))
            {
                fileTypes.Add(new FileType("Track data", "*.etr"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadTrack))
            {
                fileTypes.Add(new FileType("Ukooa Track", "*.ukooa"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadTrack))
            {
                fileTypes.Add(new FileType("Norcom Track", "*.dat"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadDigitizedLine))
            {
                fileTypes.Add(new FileType("Ukooa P5/94 Pipeline", "*.P594;*.p5pipe"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadPipetracker))
            {
                fileTypes.Add(new FileType("Pipetracker data", "*.pip"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadChartSerie))
            {
                fileTypes.Add(new FileType("Chart definitions", "*.cdf"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadFivePointFile))
            {
                fileTypes.Add(new FileType("Five Point File", "*.5pt"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadXpaProfiles))
            {
                fileTypes.Add(new FileType("Cross profiles", "*.xpa"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadPipe))
            {
                fileTypes.Add(new FileType("Pipe and flags", "*.eff"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadPipetracker))
            {
                fileTypes.Add(new FileType("Fix points", "*.fix"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadKalmanLine))
            {
                fileTypes.Add(new FileType("Kalman line", "*.kal"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadAltimeterTrack))
        {
                fileTypes.Add(new FileType("Altimeter Track", "*.tss"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadShapeFile))
            {
                fileTypes.Add(new FileType("ESRI Shape", "*.shp"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadWayPoint))
            {
                fileTypes.Add(new FileType("Waypoints", "*.wpt;*.wp2;*.cir"));
            }
            fileTypes.Add(new FileType("----------------", "-----"));
            if (CheckProgramFeature(false, programFeatures.LoadKpAxisObject))
            {
                fileTypes.Add(new FileType("KP Axis Ranges", "*.ckr"));
            }
            if (CheckProgramFeature(false, programFeatures.LoadScourStuff))
            {
                fileTypes.Add(new FileType("Scour Monitor", "*.raw"));
            }
            fileTypes.Add(new FileType("----------------", "-----"));
            if (CheckProgramFeature(false, programFeatures.LoadCynetecData))
            {
                fileTypes.Add(new FileType("SAS Volume", "*.sas"));
            }
            fileTypes.Add(new FileType("----------------", "-----"));
            if (CheckProgramFeature(false, programFeatures.Load3DModel))
            {
                fileTypes.Add(new FileType("3D Studio Object", "*.3ds"));
            }
            if (CheckProgramFeature(false, programFeatures.Load3DModel))
            {
                fileTypes.Add(new FileType("Wavefront", "*.obj"));
            }
            if (CheckProgramFeature(false, programFeatures.Load3DModel))
            {
                fileTypes.Add(new FileType("Fbx", "*.fbx"));
            }
            if (CheckProgramFeature(false, programFeatures.Load3DModel))
            {
                fileTypes.Add(new FileType("STEP", "*.stp;*.step"));
            }
            if (CheckProgramFeature(false, programFeatures.Load3DModel))
            {
                fileTypes.Add(new FileType("PLY", "*.ply;"));
            }
            fileTypes.Add(new FileType("----------------", "-----"));


            fileTypes.Add(new FileType("ASCII XYZ data", "*.xyz"));
            fileTypes.Add(new FileType("NaviEdit xyz", "*.ned"));
            fileTypes.Add(new FileType("NaviScan data", "*.sbd"));
            fileTypes.Add(new FileType("Lormemex data", "*.all"));
            fileTypes.Add(new FileType("Seabed Elevation Model", "*.sem"));
            fileTypes.Add(new FileType("Farvandsvaesenet", "*.fau"));
            fileTypes.Add(new FileType("Generic Sensor Format", "*.gsf"));
            fileTypes.Add(new FileType("NaviEdit Extended (SS)", "*.nex"));


            // Walks backwards, dropping any entry whose extension equals the one before it, so a
            // group whose entries are all filtered out leaves one separator instead of two. For
            // example, with the KP axis and scour features off, the separators on either side of
            // that group become adjacent and one is removed. Only neighbours are compared, and
            // going from the end keeps the indices valid after RemoveAt.
            for (int i = fileTypes.Count - 1; i >= 1; i--)
            {
                if (fileTypes[i].Extension == fileTypes[i - 1].Extension)
                {
                    fileTypes.RemoveAt(i);
                }
            }
            return fileTypes;
        }

        /// <summary>
        /// Rebuilt on every read, so feature changes show up at once and each caller gets its own
        /// list.
        /// </summary>
        public static List<FileType> knownFiles
        {
            get { return GetKnownFileTypes(); }
        }

        #endregion
        #region license server

        /// <summary>
        /// Maps each application type to the program features it enables. HashSet gives
        /// constant-time membership tests and ignores duplicates. Demo has by far the largest set
        /// here, while NaviEdit enables a single feature.
        /// </summary>
        static Dictionary<ApplicationType, HashSet<programFeatures>> LicenseTables = new Dictionary<ApplicationType, HashSet<programFeatures>>()
        {
            {
                ApplicationType.Demo, new HashSet<programFeatures>
                {
                     programFeatures.NaviEditControllers,
                     programFeatures.LoadAutoCadDrawing,
                     programFeatures.LoadDisplayLine,
                     programFeatures.LoadContour,
                     programFeatures.LoadCoaContours,
                     programFeatures.LoadDigitizedLine,
                     programFeatures.LoadRunline,
                     programFeatures.LoadTrack,
                     programFeatures.LoadPipetracker,
                     programFeatures.LoadChartSerie,
                     programFeatures.LoadFivePointFile,
                     programFeatures.LoadXpaProfiles,
                     programFeatures.LoadOdrProfiles,
                     programFeatures.LoadPipe,
                     programFeatures.LoadKalmanLine,
                     programFeatures.LoadShapeFile,
                     programFeatures.LoadWayPoint,
                     programFeatures.LoadKpAxisObject,
                     programFeatures.LoadScourStuff,
                     programFeatures.LoadCynetecData,
                     programFeatures.Load3DModel,
                     programFeatures.LoadPanorama,
                     programFeatures.DiscoMode,
                     programFeatures.SnookStream,
                     programFeatures.LVC,
                     programFeatures.VIDEO,
                     programFeatures.VIDEOGRAPH,
                     programFeatures.LoadAltimeterTrack,
                     programFeatures.SynchTimeOfArrival,
                     programFeatures.LoadVpsTpuResults,
                     programFeatures.Encom
                }
            },
            { ApplicationType.NaviEdit, new HashSet<programFeatures> { programFeatures.recordStandardDeviationInDTMat } },
            {ApplicationType.NaviPac, new HashSet<programFeatures>
                        {
                            programFeatures.NaviEditControllers,
                            programFeatures.outputTransmitModeLVC,
                            programFeatures.DisconnectTransmitter,
                            programFeatures.ConnectTransmitter
                        }
            },
            {ApplicationType.NaviCom, new HashSet<programFeatures>
                        {
                          programFeatures.NaviEditControllers,
                          programFeatures.NaviScanCommunications
                        }
            },
        };
        #endregion
        #region supervisor

        /// <summary>
        /// Returns without sending unless SyncRoot allows onshore messages and acks. The password
        /// defaults to 0 when there is no sync root. SupervisorRequested is set before the message
        /// goes out.
        /// </summary>
        public void TransmitStartSupervisorMode()
        {
            if (!SyncRoot.CanSendOnshoreNaviPacMessagesAndAcks())
                return;

            SyncRoot syncRoot = GlobalSingleton.DataModel.GetSyncRoot();
            NaviSuiteCommunication.HK2_StartStopSupervisor message = new NaviSuiteCommunication.HK2_StartStopSupervisor
            {
                ipAddress = new byte[] { 0, 0, 0, 0 },
                start = true,
                password = syncRoot?.password ?? 0
            };

            System.Net.IPAddress ip = syncRoot?.myIP;

            syncRoot.SupervisorRequested = true;

            // Uses the sync root's own IP when there is one; otherwise it uses the first IPv4
            // address that DNS resolves for the local host name.
            message.ipAddress = ip?.GetAddressBytes() ?? Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(address => address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).GetAddressBytes();

            GlobalSingleton.LogMessage("Start sent");

            GlobalSingleton.DataModel.SendNaviPacMessage(ref message, NaviSuiteCommunication.HK_CMD.CMD_HK_STARTSTOP_SUPERVISOR);
        }

        /// <summary>
        /// Same as the start message, except start is false, the IP comes from the caller (with the
        /// same local IPv4 fallback), and SupervisorRequested is left unchanged.
        /// </summary>
        public void TransmitStopSupervisorMode(System.Net.IPAddress myip)
        {
            if (!SyncRoot.CanSendOnshoreNaviPacMessagesAndAcks())
                return;

            SyncRoot syncRoot = GlobalSingleton.DataModel.GetSyncRoot();
            NaviSuiteCommunication.HK2_StartStopSupervisor message = new NaviSuiteCommunication.HK2_StartStopSupervisor
            {
                ipAddress = new byte[] { 0, 0, 0, 0 },
                start = false,
                password = syncRoot?.password ?? 0
            };
            message.ipAddress = myip?.GetAddressBytes() ?? Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).GetAddressBytes();

            GlobalSingleton.LogMessage("Stop sent");

            GlobalSingleton.DataModel.SendNaviPacMessage(ref message, NaviSuiteCommunication.HK_CMD.CMD_HK_STARTSTOP_SUPERVISOR);
        }

        /// <summary>
        /// The IP is chosen in layers. It starts as the local IPv4 address, becomes the sync root's
        /// own IP when a remote service is used, and then the supervisor's IP when this side is
        /// master, so master wins if both apply. If the result is null, it falls back to the local
        /// IPv4 address again.
        /// </summary>
        public void TransmitAcknowledge(NaviSuiteCommunication.SupervisedMasterAcknowledgeTypes ack_type, bool start, Guid g, bool e = false)
        {
            if (!SyncRoot.CanSendOnshoreNaviPacMessagesAndAcks())
                return;

            SyncRoot syncRoot = GlobalSingleton.DataModel.GetSyncRoot();
            System.Net.IPAddress ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(address => address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

            if (SyncRoot.UsesRemoteService())
            {
                ip = syncRoot?.myIP;
            }

            if (SyncRoot.IsMaster())
            {
                ip = syncRoot?.mySupervisorIP;
            }

            ip = ip ?? Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(address => address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            NaviSuiteCommunication.HK2_Acknowledge message = new NaviSuiteCommunication.HK2_Acknowledge
            {
                acknowledge_type = (int)ack_type,
                objectGuid = g,
                ipAddress = new byte[] { 0, 0, 0, 0 }
            };

            // Replaces the placeholder zero address; the enum type is sent as its int value and
            // the GUID identifies the object being acknowledged.
            message.ipAddress = ip.GetAddressBytes();

            GlobalSingleton.DataModel.SendNaviPacMessage(ref message, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_ACKNOWLEDGE);
        }

        /// <summary>
        /// Only for a side with master capabilities. It sends the camera target point (obtained
        /// from a zero offset) plus the camera distance and X/Y/Z angles to the given IP. The IP
        /// must be non-null because its bytes are read directly.
        /// </summary>
        public void TransmitSendLocationFromSupervisorToRemote(System.Net.IPAddress ip)
        {

            if (!SyncRoot.HasMasterCapabilities())
                return;

            Alvetro.Common.MGeometry.EVector3D target = GlobalSingleton.getTargetENZ_cm(new Alvetro.Common.MGeometry.EVector3D(0, 0, 0.0 ));
            double camZoom = GlobalSingleton.glp.m_MapView3D.m_Camera.CameraDistance_cm;
            double camXangle = GlobalSingleton.glp.m_MapView3D.m_Camera.XAngle_deg;
            double camYangle = GlobalSingleton.glp.m_MapView3D.m_Camera.YAngle_deg;
            double camZangle = GlobalSingleton.glp.m_MapView3D.m_Camera.ZAngle_deg;

            NaviSuiteCommunication.HK2_SupervisorRequestIPToLocation message = new NaviSuiteCommunication.HK2_SupervisorRequestIPToLocation
            {
                Easting_cm = target.X,
                Northing_cm = target.Y,
                Depth_cm = target.Z,
                CameraDistance_cm = camZoom, 
                CameraOrientationX = camXangle,
                CameraOrientationY = camYangle,
                CameraOrientationZ = camZangle,
                ipAddress = ip.GetAddressBytes()
            };

            // Sent under the SUPERVISOR_SEND_RUNLINE command; the overload used checks
            // HasMasterCapabilities again.
            GlobalSingleton.DataModel.SendNaviPacMessage(ref message, NaviSuiteCommunication.HK_CMD.CMD_HK_SUPERVISOR_SEND_RUNLINE);


        }

        /// <summary>
        /// The alert type's int value must lie between -2 and 3 inclusive; otherwise
        /// ArgumentOutOfRangeException is thrown before anything is shown or sent.
        /// </summary>
        public void SendAlertToNaviPac(Alvetro.Common.AlertCenter.AlertAbout.AlertType type, String message, int uniqueID)
        {
            int t = (int) type;
            if (t < -2 || t > 3)
            {
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            // ASCII encoding turns any character outside ASCII into '?', so accented text arrives
            // changed.
            var data = Encoding.ASCII.GetBytes(message);
            NaviSuiteCommunication.HK2_RAW_DATA alert = new NaviSuiteCommunication.HK2_RAW_DATA()
            {
                sid = "$RAW",
                ivalue = t,
                data = data,
                id = uniqueID,

            }; 
            // The local alarm window is raised with the snoozed exclusion-zone alerts on every
            // call. The network send that follows only happens on a master.
            NaviPacConnectionNode.AlertAlarmWindow(this.MyNaviSuitConnectionNode.ExclusionZoneSnoozedAlerts, uniqueID, message, t);

            GlobalSingleton.DataModel.SendNaviPacAlertMessage(ref alert, NaviSuiteCommunication.HK_CMD.CMD_KH_RAW_DATA);

        }

        /// <summary>
        /// Drops the alert silently unless this side is master.
        /// </summary>
        public void SendNaviPacAlertMessage(ref NaviSuiteCommunication.HK2_RAW_DATA alert, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.IsMaster())
            {

                SendRawDataMessage(ref alert, cmd);
            }
        }

         /// <summary>
         /// Has no role check of its own; callers decide whether raw data may go out. The nested
         /// initializer fills the packet's existing data member rather than creating a new one.
         /// </summary>
         public void SendRawDataMessage(ref NaviSuiteCommunication.HK2_RAW_DATA alert, NaviSuiteCommunication.HK_CMD cmd)
        {
             NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
            {
                data =
                {
                    raw = alert
                }
            };

            SendMessage(ref packet, cmd, alert.GetType());
         }
        /// <summary>
        /// Waypoints are sent only when SyncRoot allows normal NaviPac messages; otherwise the call
        /// does nothing and reports nothing.
        /// </summary>
        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_WAYPOINT_DATA wpt, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.CanSendNormalNaviPacMessage() )
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        waypoint = wpt
                    }
                };

                SendMessage(ref packet, cmd, wpt.GetType());
            }
        }

        /// <summary>
        /// Same gate as waypoints; after sending, the runline's segment id and its runline and
        /// container GUIDs are logged for tracing.
        /// </summary>
        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_RUNLINE rl, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.CanSendNormalNaviPacMessage())
            {

                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        rlnTug = rl
                    }
                };

                SendMessage(ref packet, cmd, rl.GetType());
                string rlguid = NaviPacConnectionNode.ExtractGUIDFromGuid(rl.uuid.guid.rln);
                string containerguid = NaviPacConnectionNode.ExtractGUIDFromGuid(rl.uuid.guid.file);
                GlobalSingleton.LogMessage($"NP Message : {cmd.ToString()}  {rl.segmentData.id} rln guid[{rlguid}] container guid [{containerguid}]");
            }
        }

        /// <summary>
        /// Forwards to the AIS controller handler with a null argument.
        /// </summary>
        internal void onVirtualBuoy()
        {
            NaviModel.AIS.AISForms.AISController.s_onAIS(null);
        }

        internal void onBlueROV()
        {
            NaviModel.ROV_Controllers.ROVController.s_onB0l0u0e0RfOfV(null);
        }

        internal void onVideoRayPRO4()
        {
            NaviModel.ROV_Controllers.ROVController.s_onPffrffo014(null);
        }

        /// <summary>
        /// Toggles the new-virtual-buoy tool as the active input listener, so a second call
        /// switches it off again.
        /// </summary>
        internal void onCreateNewVirtualBuoy()
        {
            ToggleInputListener(typeof(NewVirtualBuoyTool));
        }

        /// <summary>
        /// Start/stop supervisor messages need the onshore messages-and-acks permission; the
        /// Transmit methods above check it too.
        /// </summary>
        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_StartStopSupervisor msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.CanSendOnshoreNaviPacMessagesAndAcks())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        StartStopSupervisorMessage = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        /// <summary>
        /// Logs the acknowledge type by name only when the gate passes and the message was handed
        /// on.
        /// </summary>
        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_Acknowledge msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.CanSendOnshoreNaviPacMessagesAndAcks())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        SupervisorAcknowledge = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
                GlobalSingleton.LogMessage("Acknowledge sent: " + ((NaviSuiteCommunication.SupervisedMasterAcknowledgeTypes)msg.acknowledge_type).ToString());
            }
        }

        /// <summary>
        /// Gated on master capabilities, matching TransmitSendLocationFromSupervisorToRemote.
        /// </summary>
        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_SupervisorRequestIPToLocation msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.HasMasterCapabilities())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        Hk2RequestIpToLocationToLocation = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_SupervisorSendStaticObjectFileToMaster msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.CanSendOnshoreNaviPacMessagesAndAcks())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        Hk2SupervisorSendStaticObjectFileToMaster = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        /// <summary>
        /// This overload and the boundary-line, coverage-assist request, coverage-assist, coverage
        /// runline and online-DTM overloads below are sent only from the supervisor side.
        /// </summary>
        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_SupervisorVehicleControlMessage msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.IsSupervisor())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        SupervisorVehicleControlMessage = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_SupervisorSendBoundaryLineToMaster msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.IsSupervisor())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        Hk2SendBoundaryLineToMaster = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_SupervisorCoverageAssistRequestSettings msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.IsSupervisor())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        SupervisorCoverageAssistRequestSettings = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        /// <summary>
        /// Coverage-assist settings can flow both ways, so a supervised master may also send them.
        /// </summary>
        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_SupervisorCoverageAssistSettings msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.IsSupervisor() || SyncRoot.IsSupervisedMaster())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        SupervisorCoverageAssistSettings = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_SupervisorCoverageAssist msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.IsSupervisor())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        SupervisorCoverageAssist = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_SupervisorCoverageAssistRunline msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.IsSupervisor())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        SupervisorCoverageAssistRunline = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_Supervisor_BUILD_ONLINE_DTM msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            if (SyncRoot.IsSupervisor())
            {
                NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
                {
                    data =
                    {
                        SupervisorBuildOnlineDTM = msg
                    }
                };

                SendMessage(ref packet, cmd, msg.GetType());
            }
        }

        /// <summary>
        /// Delete-object messages have no role gate here; whether they go out depends only on
        /// SendMessage finding a connection node.
        /// </summary>
        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_Supervisor_DeleteObject msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
            {
                data =
                {
                    Supervisor_DeleteObject = msg
                }
            };

            SendMessage(ref packet, cmd, msg.GetType());
        }

        public void SendNaviPacMessage(ref NaviSuiteCommunication.HK2_Master_DeleteObject msg, NaviSuiteCommunication.HK_CMD cmd)
        {
            NaviSuiteCommunication.HK2_PACKET packet = new NaviSuiteCommunication.HK2_PACKET
            {
                data =
                {
                    Master_DeleteObject = msg
                }
            };

            SendMessage(ref packet, cmd, msg.GetType());
        }

        /// <summary>
        /// Logs the command unless SendTolog is false, then passes the packet and its payload type
        /// to the connection node. If there is no node, nothing is sent. Any exception is written
        /// to the crash log and swallowed, so callers never learn that a send failed.
        /// </summary>
        public void SendMessage(ref NaviSuiteCommunication.HK2_PACKET packet, NaviSuiteCommunication.HK_CMD cmd, Type data, bool SendTolog = true)
        {
            try
            {

            if (SendTolog)
            {
                GlobalSingleton.LogMessage("Send NP Message : " + cmd.ToString());
            }
            this.MyNaviSuitConnectionNode?.SendMessage(ref packet, cmd, data);
        }
            catch(Exception e)
            {
                Alvetro.Utils.ECrashLog.writeLogLine(e.ToString());
            }
        }

        #endregion

        #region LastTimerTick
        int lastTimerTick = 0;
        int timercnt = 0;
        #endregion

        #region Geodesy
        Alvetro.MGeodesy.SimpleGeodesy _geodesy;
        #endregion

        #region WSprofiler
        private bool notifyProjectFinishedWhenCommandQueueEmpty = false;
        /// <summary>
        /// Static, so one form instance is shared by all DataModel instances.
        /// </summary>
        static BeamRangesForm beamRangesForm;
        private bool timingHistograms;
        #endregion

        #region DataModel Class Variables
        RawPointsSettings rawPointsSettings;
        SelroNor.AutoForm rawPointsForm;
        #endregion

        #region GraphicsError
        private bool graphicserrorshown = false;
        #endregion

        #region ENMSelectable drawing of datamodel
        EVector3D[] _testList = null;
        MEM_TEST Tclass = null;

        private ENMSelectable m_MouseDown = null;
        private ENMSelectable m_InputListener = null;
        private ENMSelectable _manipulator;

        currenttool m_CurrentTool;

        private int m_nNumBobbles;
        private double dBobbleUpTime;

        public GLTexture m_PipeTexture;
        #endregion

        #region SelroNor.IDocument Members

        private bool _bProjectDirty = false;

        public string extraYesRequestReason = null;

        #endregion

        #region ScreenRecorder/Videotools
        ScreenRecorder recorder = null;
        System.Windows.Forms.Timer UpdateScreen;
        DateTime StartTime;
        /// <summary>
        /// Starts with a TimeSpan whose tick count equals the current UTC ticks, i.e. the time
        /// elapsed since DateTime.MinValue, not zero.
        /// </summary>
        TimeSpan RecordingTime = new TimeSpan(DateTime.UtcNow.Ticks);
        #endregion

        #region recordstream
        /// <summary>
        /// Looks up the streaming manager with false and clears its recording flag; if no manager
        /// is returned, nothing happens.
        /// </summary>
        internal void onStopRecordStream()
        {
            var gcMan = GlobalSingleton.DataModel.GetGStreamingManager(false);
            if (gcMan != null)
            {
                gcMan.isRecording = false;
            }
        }

        /// <summary>
        /// Mirror of onStopRecordStream: sets the recording flag on an existing streaming manager
        /// and does nothing when none is returned.
        /// </summary>
        internal void onRecordStream()
        {
            var gcMan = GlobalSingleton.DataModel.GetGStreamingManager(false);
            if (gcMan != null)
            {
                gcMan.isRecording = true;
            }
        }
        #endregion

        #region vehicle track

        private E3DLink lastVesselWaypointObject;

        #endregion
    }
}
