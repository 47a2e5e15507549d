/*
 * Declares helper types nested in the DataModel partial class: a dockable form paired with the
 * selectable object that owns it, the programFeatures enum naming switchable program capabilities,
 * a settings host exposing sphere options, and small delegates and listener interfaces.
 * SomeFormOwner builds its SomeForm in its constructor and passes itself in, so the form's
 * getOwner returns the object that created it. On each timer tick the owner hands that form to
 * updateFormVisibility. Category attributes on some enum members group them into Wizard,
 * LicenceRequired and General sets.
 */
using System.Net.NetworkInformation;
using static NaviModel.DataViewWindowNode;
using System.Collections.Generic;
using System.ComponentModel;
using SelroNor;
using CaltaTec;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using System.Runtime.Serialization.Formatters.Binary;
using static Alvetro.Utils.ECrashLog.Method;
using Microsoft.CSharp;
using static Alvetro.Utils.ECrashLog;
using System.IO.Compression;
using WeifenLuo.WinFormsUI.Docking;
using NaviModel.ProjectTree;
using Microsoft.Win32;
using NaviModel.Event;
namespace NaviModel {
    public partial class DataModel : ENMSelectable, IDocument, IDrawRoot, IObjectFactory, GLParameters.IGraphicsErrorListener, ECamera.IListener, AsciiExportForm.ErrorListener, ECrashLog.Method.ObjectFormater {

        /// <summary>
        /// May float or dock to any side, and first appears docked on the right.
        /// </summary>
        class SomeForm : EDockForm {
            /// <summary>
            /// Set once in the constructor and returned by getOwner as this form's ESelectable
            /// owner.
            /// </summary>
            SomeFormOwner owner;
            public SomeForm(SomeFormOwner owner){
                this.owner = owner;
                DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom;
                ShowHint = DockState.DockRight;
            }
            public override ESelectable getOwner() {
                return owner;
            }
        }
        class SomeFormOwner : ENMSelectable {
            /// <summary>
            /// Created in the constructor, so each owner has its form from the start and never
            /// swaps it.
            /// </summary>
            SomeForm frm;
            public SomeFormOwner() {
                this.frm = new SomeForm(this);
            }
            /// <summary>
            /// Refreshes the form's visibility through updateFormVisibility on every tick and
            /// always returns false.
            /// </summary>
            public override bool OnTimer(int ticks) {
                updateFormVisibility(frm);
                return false;
            }
        }
        /// <summary>
        /// Holds only an indent string that starts empty; no other members are declared.
        /// </summary>
        class ControlWalker {
            public string indent = "";
            public ControlWalker() {
            }
        }

        public delegate void vdel();

        /// <summary>
        /// Members have no explicit values, so each takes the next integer from 0 in declaration
        /// order. Inserting, removing or reordering a member changes the number of every later
        /// member, which matters wherever a feature is stored or compared as an integer.
        /// </summary>
        public enum programFeatures {
            [Description("Startup wizard shows when program is started (without a temp project is created")]
            [Category("Wizard")]
            StartupWizard,

            [Description("Startup wizard shows 'Create' button, and clicking new will show Create Project Wizard")]
            [Category("Wizard")]
            NewProjectWizard,

            [Description("Startup wizard shows 'Connect' button")]
            [Category("Wizard")]
            ConnectWizard,

            [Description("Startup wizard shows 'Data viewer' button")]
            [Category("Wizard")]
            TempProjectWizard,

            [Description("New Project Wizard has a Config control")]
            [Category("Wizard")]
            ProjectHasHWConfig,

            /// <summary>
            /// The five members tagged LicenceRequired are SCAN, Pipe, MOVE3,
            /// VSLAMBradanexDiscoveryRT and MissionPlanner.
            /// </summary>
            [Category("LicenceRequired")]
            SCAN,

            [Category("LicenceRequired")]
            Pipe,

            /// <summary>
            /// Unlike its neighbours, Ec3D has no Category, so it is not one of the LicenceRequired
            /// members.
            /// </summary>
            Ec3D,

            [Category("LicenceRequired")]
            MOVE3,

            [Category("LicenceRequired")]
            VSLAMBradanexDiscoveryRT,

            [Category("LicenceRequired")]
            MissionPlanner,

            /// <summary>
            /// RequireDongle is the only member in the General category; the member named General
            /// below carries no attribute at all.
            /// </summary>
            [Category("General")]
            [Description("Does this program need a dongle to run")]
            RequireDongle,

            /// <summary>
            /// From here to the end of the enum no member carries a Description or Category
            /// attribute.
            /// </summary>
            General,

            SaveProject,
            VolumeCalculation,

            SaveToNaviEdit,

            SaveToCaris,

            SaveToStarfix,

            RealtimeData,
            EditDigitizedLines,

            Matchup,
            Rectify,

            ConnectToNaviEdit,
            ConnectToStarfix,

            AsciiImporter,

            Distribute,

            CHRT,

            TPU,

            SafetyZones,

            Go2Waypoint,

            OrbitWaypoint,

            LookAtWaypoint,

            /// <summary>
            /// The prefixes Load, Cleaning, Export, LineExport, Line, Dtm, Eventing and PointCloud
            /// group members by name only; the enum itself records no grouping.
            /// </summary>
            LoadGisDatabase,
            LoadStepFile,
            LoadCoaContours,
            LoadKpAxisObject,
            LoadAltimeterTrack,
            LoadFivePointFile,
            LoadDisplayLine,
            LoadShapeFile,
            LoadContour,
            LoadChartSerie,
            LoadGeoImage,
            LoadTrack,
            LoadCollada,
            LoadLargePointCloud,
            LoadRunline,
            Load3DModel,
            LoadDigitizedLine,
            LoadCynetecData,
            LoadWayPoint,
            LoadPointCloud,
            LoadPipetracker,
            LoadPipe,
            LoadImageDraping,
            LoadImagingSeries,
            LoadXpaProfiles,
            LoadZip,
            LoadAutoCadDrawing,
            LoadNmscr,
            LoadMacro,
            LoadObjFile,
            LoadTin,
            LoadKalmanLine,
            LoadScourStuff,
            LoadCADFiles,

            CleaningHistogram,
            CleaningPointEdit,
            CleaningStencil,
            CleaningSpikeShooting,
            CleaningAcceptEverything,
            CleaningDeletePolygon,
            CleaningAlongLine,
            CleaningDistanceToSurface,

            ExportShadedRelief,
            ExportChartData,
            ExportWpt,
            ExportCsv,
            ExportEvt,
            ExportPerformanceTest,
            ExportPdfProfiles,
            ExportPipeRanges,
            ExportShp,
            ExportEsriGrid,
            ExportDxf,
            ExportContour,
            ExportBathyplot,
            ExportWavefrontOBJ,
            ExportEtr,
            ExportRelativePipe,
            ExportStdPos,
            ExportVtf,
            ExportVisualSoft,
            ExportXtf,

            LineExportDig,
            LineExportRln,
            LineExportXyz,
            LineExportPip,
            LineExportShp,
            LineExportDis,
            LineExportDxf,
            LineExportKml,
            LineExportGeoJson,

            AsciiExport,

            LineReverse,
            LineOffsetXyz,
            LineAddDtmDepth,
            LineScaleXyz,
            LineMoveToFixedDepth,
            LineFlipZ,
            LineInterpolate,
            LineEditCoordinates,
            LineSplitLongSegment,
            LineSimplyfy,
            LineSmooth,
            LineDrapeToTerrain,

            DtmScale,
            DtmOffsetZ,
            DtmOffsetXyz,

            EventingRelocate,

            EventingExport,
            EventingExportKmz,
            EventingExportShp,

            EventingNewCollection,
            EventingLoadHierarchy,
            EventingSaveHierarchy,
            EventingNewEvent,

            EventFindGaps,

            Photogrammetry,

            PointCloudGenerateMesh,

            PointCloudAutoAlign,
            PointCloudSave,
            PointCloudAlign,
            PointCloudTransformTool,
            PointCloudSelection,
            PointCloudDeleteSelection,
            PointCloudCutoutSelection,
            PointCloudCopySelection,
            PointCloudInvertSelection,
            PointCloudLevelAlign,
            PointCloudSnapWall,
            PointCloudAutoRegister,
            PointCloudRemoveNoise,

            VSLAM,

            // Features the product tables (BuildLicenseTable) and command attributes name; granted only where a table lists them.
            ROVProject,
            NaviEditControllers,
            BlueRov2,
            BlueROVSimulator,
            VRPRO4,
            VRPRO5,
            VRDefender,
            Citadel,
            Acomar,
            UCA,
            LoadOdrProfiles,
            LoadPanorama,
            DiscoMode,
            SnookStream,
            LVC,
            VIDEO,
            VIDEOGRAPH,
            SynchTimeOfArrival,
            LoadVpsTpuResults,
            Encom,
            recordStandardDeviationInDTMat,
            outputTransmitModeLVC,
            DisconnectTransmitter,
            ConnectTransmitter,
            NaviScanCommunications
        }

        /// <summary>
        /// ExposeGui passes each field by ref, so the handler edits this object in place. Defaults
        /// are a radius of 5, 1000 points, hemisphere option 0 with the options listed Top then
        /// Bottom, and no equator line.
        /// </summary>
        class SphereSettings : AutoForm.Host {
            public double radius_m = 5;
            public int numPoints = 1000;
            public int ihemissphere = 0;
            public bool digline = false;
            public void ExposeGui(AutoControl.Handler v) {
                v.DoubleWithXYUnit("Radius", ref this.radius_m);
                // The last argument is an error text computed from the count at the moment
                // ExposeGui runs: 1000 gives null, while 0 or -3 gives "Number of points must be >
                // 0".
                v.Int("Number of points", ref this.numPoints, "", 1, this.numPoints > 0 ? null : "Number of points must be > 0");
                v.Radio("Hemisphere", ref this.ihemissphere, new List<string> { "Top", "Bottom" });
                v.Check("Make equator line", ref this.digline, false, true, true);
            }
        }

        public enum DTMCalculationMode { Difference, Additive }
        /// <summary>
        /// Callback for objects that draw using the GLParameters passed to DrawGL.
        /// </summary>
        public interface DrawListener {
            void DrawGL(GLParameters glp);
        }
        /// <summary>
        /// Private delegate taking just an error description string.
        /// </summary>
        private delegate void MessageBoxErrorDelegate(string sDescription);

        /// <summary>
        /// Single callback with no arguments and no result.
        /// </summary>
        public interface TimerTarget {
            void onTick();
        }
    }
}
