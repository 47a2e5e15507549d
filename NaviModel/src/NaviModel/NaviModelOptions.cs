using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using NaviModel.NaviPac.PositionFix.Model;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// The program's options (not the project's): general, runline, eventing, waypoint and
    /// shortcut settings. Read from NaviModelOptions.xml in the program data folder when it is
    /// there; the values below are the defaults otherwise.
    /// </summary>
    public class NaviModelOptions : ESerializable
    {
        private const string FileName = "NaviModelOptions.xml";

        private GeneralSettings _general = new GeneralSettings();
        private RunlineSettings _runline = new RunlineSettings();
        private EventingSettings _eventing = new EventingSettings();
        private WaypointSettings _waypoint = new WaypointSettings();
        private ShortcutSettings _shortcuts = new ShortcutSettings();

        public GeneralSettings GetGeneralSettings() => _general;
        public RunlineSettings GetRunlineSettings() => _runline;
        public EventingSettings GetEventingSettings() => _eventing;
        public WaypointSettings GetWaypointSettings() => _waypoint;
        public ShortcutSettings GetShortcutSettings() => _shortcuts;

        /// <summary>The options stored in the program data folder, or the defaults when none are stored.</summary>
        public static NaviModelOptions FromProgramData()
        {
            var o = new NaviModelOptions();
            string file = Path.Combine(EUtil.GetProgramDataFolder(), FileName);
            if (File.Exists(file))
                new ESerializer(file).Load(o, "NaviModelOptions", null);
            return o;
        }

        /// <summary>The surface a new survey view shows.</summary>
        public static string getDefaultSurface() => GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_sDefaultSurface;

        /// <summary>The palette a new depth colour mode uses.</summary>
        public static string getDefaultDtmPalette() => GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_sDefaultDtmPalette;

        public void Serialize(ESerializer ser)
        {
            ser.SerializeClass(_general, "GeneralSettings", true);
            ser.SerializeClass(_runline, "RunlineSettings", true);
            ser.SerializeClass(_eventing, "EventingSettings", true);
            ser.SerializeClass(_waypoint, "WaypointSettings", true);
        }

        public string GetTypeName() => "NaviModelOptions";

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        /// <summary>A page of settings shown in a grid; it tells when its grid must be rebuilt.</summary>
        public class SettingsTab : dynamicGridContent.IPropertyHost
        {
            public delegate void UpdateGridDelegate();

            public event UpdateGridDelegate OnUpdateGrid;

            public string Name;

            public SettingsTab(string name)
            {
                Name = name;
            }

            protected void UpdateGrid()
            {
                OnUpdateGrid?.Invoke();
            }

            /// <summary>Rebuilds the grid the tab is shown in (as UpdateGrid).</summary>
            protected void RefreshDynamicGrid() => UpdateGrid();

            /// <summary>Rebuilds the grid the given tab is shown in.</summary>
            protected static void Refresh(SettingsTab tab) => tab.UpdateGrid();

            /// <summary>Lets go of what the tab holds; tabs that hold something override it.</summary>
            public virtual void Dispose()
            {
            }

            /// <summary>Saves or loads the tab's settings; tabs with settings to keep override it.</summary>
            public virtual void ListSettings(ESettingsFile sf)
            {
            }

            public virtual void GetDynamicGrid(dynamicGridContent dgc)
            {
            }
        }

        /// <summary>
        /// A set of rows a view may show, one bool per row (all shown by default). Kept in projects as
        /// "Name=1;Other=0"; names missing from the text keep their current value.
        /// </summary>
        public abstract class DefaultView<T> where T : DefaultView<T>
        {
            private IEnumerable<FieldInfo> rows => GetType().GetFields().Where(f => f.FieldType == typeof(bool));

            public T Clone() => (T)MemberwiseClone();

            public string Serialize() => string.Join(";", rows.Select(f => f.Name + "=" + ((bool)f.GetValue(this) ? "1" : "0")));

            public void FromString(string s)
            {
                foreach (string pair in s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split('=');
                    FieldInfo f = rows.FirstOrDefault(k => k.Name == kv[0]);
                    if (f != null && kv.Length == 2)
                        f.SetValue(this, kv[1] == "1");
                }
            }
        }

        public class GeneralSettings
        {
            public enum OpenCLPerformanceSetting { Low, Medium, High }

            /// <summary>How imported files get their units and z direction: the defaults below, or asked per import.</summary>
            public enum sourceImportOptions { UseDefault, AskUser }

            public enum zConventionModes { AlwaysHeight, AlwaysDepth }

            public string m_selectedPlatform;
            public OpenCLPerformanceSetting m_eOpenCLPerformanceSetting = OpenCLPerformanceSetting.Medium;
            public bool m_UseAllPointsForPreviewCalculation = true;
            public int m_PreviewPointNumberLimit = 1000000;

            public string m_sNaviEditDirectory = "";
            public string m_sTextEditor = "notepad.exe";
            public string m_sCustomTempFolder = "";
            public string m_sDefaultSurface = "Average";
            public string m_sDefaultDtmPalette = "Spectra";

            public double m_dStepTime = 10;
            public bool m_bPauseVideoOnEvent;
            public bool m_bMoveVideo;
            public bool m_bExpandToSelection = true;
            public bool m_bHideToolbarWhenInactive;
            public bool m_bDrawTreeThumb = true;
            public bool m_bHardCamera;
            public bool m_bLocalZoom;
            public double m_dMovementSpeed = 2.0;
            public int m_nZoomLevel1 = 1;
            public int m_nZoomLevel2 = 2;
            public int m_nZoomLevel3 = 3;
            public int m_nZoomLevel4 = 4;

            public Color targetColor = Color.Red;
            public Color mouseCursorColor = Color.Yellow;

            public sourceImportOptions srcImportOptions = sourceImportOptions.UseDefault;
            public zConventionModes importZConvention = zConventionModes.AlwaysHeight;
            public UnitScheme.LengthUnits importUnitXY = UnitScheme.LengthUnits.Meter;
            public UnitScheme.LengthUnits importUnitZ = UnitScheme.LengthUnits.Meter;

            /// <summary>Seconds without news after which a NaviPac vehicle counts as lost (ten times that for AIS).</summary>
            public double validTimeout = 30;
            public int m_nNumberSamplesForFixPoints = 10;
            public PositionalFixTechnique PositionalFixTechnique;
            public int amountOfPointsInCircle = 36;
            public bool loadNotVisibleLayers;
            public bool ReuseInstrumentSettings = true;
            public bool RemoteToUseOwnURL;
            public bool IsSupervisor;
            public bool AlertIfRangeBearingPassesThroughExclusionZone = true;
            public bool _singleLine;
            public bool _useDoubleClickToExit;

            public TugDefaultView TugViewSettings = new TugDefaultView();
            public RunlineDefaultView RunlineViewSettings = new RunlineDefaultView();
            public RBDefaultView RangeBearingViewSettings = new RBDefaultView();

            /// <summary>The geofence rows of the general options.</summary>
            public void GetDynmaicGridForGeofences(dynamicGridContent dgc)
            {
                dgc.addBool("Alert if range/bearing crosses an exclusion zone", this, nameof(AlertIfRangeBearingPassesThroughExclusionZone), "");
            }

            public class TugDefaultView : DefaultView<TugDefaultView>
            {
                public bool Name = true, State = true, Easting = true, Northing = true, Depth = true, Heading = true, Gyro = true,
                    CMG = true, SMG = true, DAL = true, DOL = true, Anchor_Name = true, AnchorProposedRange = true,
                    AnchorProposedGridBearing = true, FairleadToTug = true, FairleadToTugGridBearing = true;
            }

            public class RunlineDefaultView : DefaultView<RunlineDefaultView>
            {
                public bool Header = true, RunlineName = true, RunlineNavigation = true, KP = true, DAL = true, DOL = true, DCC = true,
                    DEOL = true, DEOS = true, ETA_EOL = true, ETA_EOS = true, ETT_EOL = true, ETT_EOS = true, SegmentHeading = true,
                    SegmentHeadingTrue = true, NextSegmentHeading = true, NextSegmentHeadingTrue = true, NextSegmentLength = true;
            }

            public class RBDefaultView : DefaultView<RBDefaultView>
            {
                public bool Header = true, To = true, Range2D = true, Range3D = true, GridBearing = true, TrueBearing = true,
                    dX = true, dY = true, dZ = true, DOT = true, ETA = true, ETT = true;
            }

            /// <summary>The live data a vehicle view shows, by provider name; kept in projects as "a;b;c".</summary>
            public class VehicleViewSettings
            {
                public List<string> DefaultVehicleViewSelection = new List<string>();

                public VehicleViewSettings Clone() => new VehicleViewSettings { DefaultVehicleViewSelection = new List<string>(DefaultVehicleViewSelection) };

                public string Serialize() => string.Join(";", DefaultVehicleViewSelection);

                public void FromString(string s)
                {
                    if (s.Length > 0)
                        DefaultVehicleViewSelection = s.Split(';').ToList();
                }
            }
        }

        public class RunlineSettings
        {
            public Color runlinecolor = Color.White;
            public Color runlineCompletioncolor = Color.Green;
            public Color runlineUncompletedcolor = Color.Red;
            public double runlineweight = 1;
            public double runlinepointSize_m = 1;
            public bool drawAttributeWhenClose;
            public bool drawName = true;
            public bool drawSegmentIDs;
            public bool drawAttributeDirection;
            public bool showKPAtWaypoints;
            public bool _showProjectionPoint;
            public double m_dRunin;
            public double m_dRunout;
            public int m_DisplayLineWidth = 3;
            public int m_DisplayLineStyle = 0xAAAA;
        }

        public class EventingSettings
        {
            public int m_buttonsizeX = 100;
            public int m_buttonsizeY = 60;
            public int m_bigbuttonDiff = 20;
            public int m_smallbuttonDiff = -20;
            public bool m_bMoveToSelectedProjecttreeEvent = true;
            public bool m_bMoveToSelectedEventEditorEvent = true;
        }

        public class WaypointSettings
        {
            public Color waypointColor = Color.Yellow;
        }

        /// <summary>The program's keyboard shortcuts: a text, the keys and the action each runs.</summary>
        public class ShortcutSettings
        {
            public class ShortcutItem
            {
                public string text;
                public Action action;
                public string category;
                public Shortcut keys;
                public string description;
            }

            public List<ShortcutItem> ShortCuts = new List<ShortcutItem>();

            /// <summary>Adds the shortcut, or replaces the one with the same text.</summary>
            public void AddShortcut(string text, Action action, string category, Shortcut keys, string description)
            {
                RemoveShortcut(text);
                ShortCuts.Add(new ShortcutItem { text = text, action = action, category = category, keys = keys, description = description });
            }

            public void RemoveShortcut(string text)
            {
                ShortCuts.RemoveAll(k => k.text == text);
            }

            public Shortcut GetShortcut(string text) => ShortCuts.FirstOrDefault(k => k.text == text)?.keys ?? Shortcut.None;

            /// <summary>Runs the action of the shortcut the pressed keys make; false when none has them.</summary>
            public bool ExecuteAction(KeyEventArgs e)
            {
                ShortcutItem si = ShortCuts.FirstOrDefault(k => k.keys != Shortcut.None && (Keys)k.keys == e.KeyData && k.action != null);
                if (si == null)
                    return false;
                si.action();
                return true;
            }
        }
    }
}
