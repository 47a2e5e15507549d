/*
 * Main application window: it wires global UI hooks, hosts the docking panel and keeps toolbars,
 * menus and the status bar in step with the data model and the current workspace. The constructor
 * installs static callbacks and starts two WinForms timers. The 10 ms program timer drives
 * DataModel.OnTimer, the global timer and animations. The 100 ms toolstrip timer updates button
 * states, the job text and toolbar auto-hide. On load, an optional licence check runs, then
 * InitializeViews loads the workspace and restores window layout through
 * GetContentFromPersistString. Closing is cancelled while triggerExitCodeOnClose is set, so
 * shutdown goes through onExit, which sets exited and makes the Invoke overrides no-ops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

using System.Drawing.Imaging;


using WeifenLuo.WinFormsUI.Docking;

using SelroNor;

using WorldFileWriter = Alvetro.Common.Utils.WorldFileWriter;
using Timer = System.Windows.Forms.Timer;
using Alvetro.Common.Utils;
using CaltaTec.Controls;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using Alvetro.Utils.AboutBox;
using NaviModel.Workspace;
using Alvetro.Utils.Usage;
using System.Threading.Tasks;
using Alvetro.Common.Licence.WPF.Windows;
using static Alvetro.AlvetroLock;
using Alvetro.Common.MGeometry;
using static NaviModel.UI.GUI;
using Alvetro.Common.DTM;
using System.Xml;
using NaviModel.NaviPac;
using NaviModel.UI;
using Alvetro.Common.AlertCenter;
using NaviModel.GUI.Menu;
using NaviModel.GUI.GUIConverters;
using NaviModel.NaviPac.RigMove;
using NaviModel.GUI.ContextMenu;
using System.Management;
using System.IO.Compression;
using Alvetro.Common.ESerializer;
using NaviModel.WPF;
using System.Windows.Threading;
using static Alvetro.Utils.ECmdManager;
using Alvetro.Common.Model;
using NaviModel.SideScanSonar.SSSClassifierTool.Presenter;
using NaviModel.SideScanSonar.SSSClassifierTool.Model;
using NaviModel.SideScanSonar.SSSClassifierTool.View;
using NaviModel.SideScanSonar;
using System.Timers;
using NaviModel.WorkspaceEditor;

namespace NaviModel
{
    /// <summary>
    /// The main form of NaviModel responsible for setting up and hosting all other
    /// GUI stuff.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Holds the latest ExpireDate among the valid licence keys seen in MainFormInitialize. It
        /// stays DateTime.MinValue when none is found, and that value is what suppresses the expiry
        /// warning.
        /// </summary>
        public static DateTime DongleExpireDate = DateTime.MinValue;
        /// <summary>
        /// This is not a stored field: every read goes to GlobalSingleton.DataModel. After
        /// CreateDataModel builds a new model, all uses in this class see it without any
        /// reassignment here.
        /// </summary>
        private DataModel m_DataModel => GlobalSingleton.DataModel;
        public CoreUsage usage = new CoreUsage();
        private AlarmObserver _alarmObserver = new AlarmObserver();
        public EJoystick.EJoystick m_joystick;
        private List<EMenuContainer> m_vEToolStrips = new List<EMenuContainer>();
        private List<EMenuContainer> m_vEMenuStrips = new List<EMenuContainer>();
        /// <summary>
        /// Registry of single-instance dock windows, filled by GetStaticFormOrCreate.
        /// hideStockForms hides, rather than closes, the forms found here, and attachViews attaches
        /// those with HideOnClose to the data model.
        /// </summary>
        public List<EDockForm> m_vViewMenuForms = new List<EDockForm>();
        private Timer m_ProgramTimer;
        public NotifyDelegate OnNotify;

        /// <summary>
        /// Other code sets this to request a full collection. programTimer_tick resets it and
        /// collects on its next tick that passes the 10 ms throttle.
        /// </summary>
        public bool ForceGC = false;
        public static MBE_Calibration.MBE_Calibration_MainWindow CalibrationForm;

        private ActiveViewsWindow _activeViews = new ActiveViewsWindow();

        /// <summary>
        /// Toggled only by LockUnlock. While it is true, OnKeyDown swallows every key except
        /// Ctrl+F12, and OnKeyUp swallows every key-up.
        /// </summary>
        private bool _locked = false;
        /// <summary>
        /// Passed to DataModel.OnTimer and incremented once on each tick that gets past the
        /// throttle, so the model sees 0, 1, 2 and so on.
        /// </summary>
        private int _tickCounter = 0;
        private Timer toolStripUpdater;

        /// <summary>
        /// The survey whose tools the point cleaning toolbox lists now. updatePointCleaningToolbox
        /// compares it by reference to skip needless rebuilds.
        /// </summary>
        private BaseSurvey? surveyRepresentedInPointCleaningToolbox = null;

        /// <summary>
        /// When true, the top MenuStrip is left empty and hidden. CreateToolbars then puts a single
        /// "Menu Toolbar" holding the main-menu button at the front of the toolbar list.
        /// </summary>
        public bool newmenu;

        /// <summary>
        /// Caches resource bitmaps per resource name and requested size. Entries are never removed,
        /// and every caller gets the same Bitmap instance for a key, so callers must not dispose or
        /// change it.
        /// </summary>
        class BitmapCache
        {
            private Dictionary<string, Bitmap> cache = new Dictionary<string, Bitmap>();

            public Bitmap get(string fn, int w, int h)
            {
                // Key example: "status_green" at 16 by 16 gives "status_green_16_16". The 16 and
                // 32 pixel versions of one image are therefore separate entries.
                string key = fn + "_" + w.ToString() + "_" + h.ToString();
                Bitmap bm = null;
                if (!cache.TryGetValue(key, out bm))
                {
                    var o = Properties.Resources.ResourceManager.GetObject(fn);
                    bm = o as Bitmap;
                    // The image is resized only when both dimensions are positive. With w or h of
                    // zero or less, the resource bitmap is cached exactly as loaded.
                    if (w > 0 && h > 0)
                    {
                        bm = bm.resizeImage(w, h);
                    }

                    cache.Add(key, bm);
                }
                return bm;
            }
        }

        private BitmapCache bmc = new BitmapCache();

        /// <summary>
        /// Main property window. Only the Refresh notification makes it redraw its grid; every
        /// other notify code is ignored.
        /// </summary>
        class NMPropertyForm : PropertyForm
        {
            public override void Notify(NotifyCode nCode, IDocument doc)
            {
                if (nCode == NotifyCode.Refresh)
                {
                    // A NullReferenceException thrown by the grid refresh is logged and swallowed,
                    // so it never propagates out of Notify.
                    try
                    {
                        _PropGrid?.Refresh();
                    }
                    catch (NullReferenceException x)
                    {
                        GlobalSingleton.LogError(x.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Project tree window. The constructor turns on cached refresh and hides the root node, so
        /// the root's children appear as the top level.
        /// </summary>
        public class NMTreeForm : TreeForm
        {
            public NMTreeForm()
            {
                doCacheRefresh = true;
                Tree.rootVisible = false;
            }
        }
        /// <summary>
        /// Handles Refresh the same way as NMPropertyForm. Its own type lets
        /// GetOrCreateIndividualPropertyForm find the single open instance by type in
        /// Application.OpenForms.
        /// </summary>
        public class NMPIndividualPropertyForm : PropertyForm
        {
            public override void Notify(NotifyCode nCode, IDocument doc)
            {
                if (nCode == NotifyCode.Refresh)
                {
                    try
                    {
                        _PropGrid?.Refresh();
                    }
                    catch (NullReferenceException x)
                    {
                        GlobalSingleton.LogError(x.ToString());
                    }
                }
            }
        }

        public DataModel GetDataModel()
        {
            return m_DataModel;
        }

        /// <summary>
        /// Returns whatever panel the field holds now. loadWindowConfig replaces that field, so a
        /// reference kept from before a layout reload points at the removed panel.
        /// </summary>
        public DockPanel DockPanel => _DockPanel;

        public NMPIndividualPropertyForm GetOrCreateIndividualPropertyForm()
        {
            // The search uses Application.OpenForms, not m_vViewMenuForms, so this floating window
            // is never part of the dock registry. Once it is closed, the next call creates a new
            // one.
            var form = Application.OpenForms.OfType<NMPIndividualPropertyForm>().FirstOrDefault();
            if (form != null)
            {
                return form;
            }

            // Created as a free window owned by the main form, with no taskbar button, centred on
            // the screen.
            form = new NMPIndividualPropertyForm();
            form.Text = "Individual Properties";
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show(GlobalSingleton.MF);
            return form;
        }

        public void CloseIndividualPropertyForm()
        {
            // Nothing happens when the window is not open.
            var form = Application.OpenForms.OfType<NMPIndividualPropertyForm>().FirstOrDefault();
            form?.Close();
        }

        #region Properties with DockForms, singleton/one-to-a-time instances
        /// <summary>
        /// Each property in this region returns the one instance of its type from m_vViewMenuForms,
        /// creating and registering it on first access. Merely reading one of these properties can
        /// therefore construct a window.
        /// </summary>
        public PropertyForm _PropForm => GetStaticFormOrCreate<NMPropertyForm>();
        /// <summary>
        /// The TreeForm docked with the DataModel/tree of objects
        /// </summary>
        public TreeForm _TreeForm => GetStaticFormOrCreate<NMTreeForm>();
        /// <summary>
        /// JobManager window
        /// </summary>
        public JobListForm _JobListForm => GetStaticFormOrCreate<JobListForm>();

        public LogWindow _LogWindow => GetStaticFormOrCreate<LogWindow>();

        public NaviModel.Event.EventTableWindow _EventWindow => GetStaticFormOrCreate<NaviModel.Event.EventTableWindow>();

        public HistoryWindow _HistoryWindow => GetStaticFormOrCreate<HistoryWindow>();

        /// <summary>
        /// like chainage for profile data
        /// </summary>
        public KpAxisWindow _KpAxisWindow => GetStaticFormOrCreate<KpAxisWindow>();

        public LongProfileWindow _LongProfileWindow => GetStaticFormOrCreate<LongProfileWindow>();

        public VehicleControlWindow _VehicleControlWindow => GetStaticFormOrCreate<VehicleControlWindow>();

        public RigMoveViewForm _RigMoveViewWindow => GetStaticFormOrCreate<RigMoveViewForm>();

        public NaviModel.Event.EventingTabletWindow _EventingTablet => GetStaticFormOrCreate<NaviModel.Event.EventingTabletWindow>();

        public TableForm _TableForm => GetStaticFormOrCreate<TableForm>();

        /// <summary>
        /// The lookup runs through GlobalSingleton.MF_Invoke, and wnd is read as soon as that call
        /// returns. This relies on MF_Invoke having run the delegate by then, so the window is
        /// created on the UI thread even when the property is read from another thread.
        /// </summary>
        public AlarmWindow _AlarmWindow
        {
            get
            {
                AlarmWindow wnd = null;
                GlobalSingleton.MF_Invoke(() =>
                {
                    wnd = GetStaticFormOrCreate<AlarmWindow>();
                    return;
                });
                return wnd;
            }
        }
        public ClockWindow _clockWindow => GetStaticFormOrCreate<ClockWindow>();

        public SssClassifierToolView ClassifierToolView => GetStaticFormOrCreate<SssClassifierToolView>();

        public PointCleaningToolbox _PointCleaningToolbox => GetStaticFormOrCreate<PointCleaningToolbox>();

        public ExternalReferencesView _ExternalReferencesView => GetStaticFormOrCreate<ExternalReferencesView>();

        public JoystickSetupForm _joystickSetupForm => GetStaticFormOrCreate<JoystickSetupForm>();
        public RovLightsForm _rovLightsForm => GetStaticFormOrCreate<RovLightsForm>();

        public NaviModel.Event.EventProperties _EventProperties => GetStaticFormOrCreate<NaviModel.Event.EventProperties>();

        public static bool tabbed_windows = false;
        #endregion

        /// <summary>
        /// Returns the live list. CreateToolbars replaces it, so a list obtained earlier goes stale
        /// after a workspace or toolbar rebuild.
        /// </summary>
        public List<EMenuContainer> GetToolbars()
        {
            return m_vEToolStrips;
        }

        /// <summary>
        /// Win32 call that fills dwTime with the tick count of the last keyboard or mouse input.
        /// cbSize must be set to the structure size before the call. toolStripUpdater_Tick uses it
        /// to hide the toolbars after a period without input.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Field order and sizes follow the Win32 structure: two 32-bit unsigned values, with
        /// cbSize first.
        /// </summary>
        private struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwTime;

            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
        }

        /// <summary>
        /// When true, OnFormClosing cancels any close request and leaves shutdown to the data
        /// model's exit code. onExit clears it just before Application.Exit so that the final close
        /// goes through.
        /// </summary>
        internal static bool triggerExitCodeOnClose = true;

        /// <summary>
        /// Set once by doExit. From then on, the Invoke and BeginInvoke overrides return null
        /// without running the delegate.
        /// </summary>
        public static bool exited = false;

        /// <summary>
        /// Installed as DockPanel.userAllowsClosing, so it decides what a dock window's close
        /// button does. With the CLOSE_WINDOW_CONFIRMATION workspace setting off (the default),
        /// closing is allowed at once. Otherwise, closing is allowed only when the user picks
        /// "Close Window", the button with index 0.
        /// </summary>
        private bool closeFormOnCloseClick(string name)
        {
            if (!GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("CLOSE_WINDOW_CONFIRMATION", false))
            {
                return true;
            }
            return EMessageBox.Show("Are you sure you want to close this window?", "Close " + name + " View", "Close Window|Cancel") == 0;

        }

        /// <summary>
        /// The global hooks (message box owner, GlobalSingleton.MF, GUI factory, robot, formatter
        /// and icon callbacks) are installed first. That happens before InitializeComponent and
        /// before either timer starts, so code run by the timers and dock forms already finds them.
        /// </summary>
        public MainForm()
        {
            EMessageBox.MF = this;
            GlobalSingleton.MF = this;
            Alvetro.Utils.Gui.factory = new AlvetroCoreGuiFactory();
            AutoFormUI ui = new AutoFormUI();
            NaviModel.UI.GUI.ui = ui;
            EUtil.gui = ui;
            // Test-robot callbacks into this program: the end-of-script job check, clickable areas
            // of radio controls, LAS and raster comparison, and settings backup and restore.
            TestRobotForm.externalEndOfScriptError = getRobotEndOfScriptError;
            Alvetro.Utils.TestRobotTasks.Task.getClickableThingsForControl = getClickableRectanglesForRobot;
            TestRobotForm.externalcomparelas = LasStats.compareLas;
            TestRobotForm.externalgetlasstats = LasStats.getLasStatsAsJson;
            TestRobotForm.externalcompareraster = CustomRasterComparer.compareraster;
            TestRobotForm.externalmakeinfo = CustomRasterComparer.makeInfo;
            TestRobotForm.externalBackupSettings = RobotHelp.BackupSettings;
            TestRobotForm.externalRestoreSettings = RobotHelp.RestoreSettings;
            TestRobotForm.externalIsAnimating = RobotHelp.IsAnimating;

            EUtil.LogRobotSetText = GlobalSingleton.LogRobotSetText;
            EUtil.LogRobotClick = GlobalSingleton.LogRobotClick;
            EUtil.getRenriNixTempFolderFunc = DataModel.getTempFolder;

            UsageLogger.shouldlogitem = usage.shouldlogitem;

            Program.BootDebug("[MF]Init");

            tabbed_windows = false;

            // Close-button requests of dock windows are routed through closeFormOnCloseClick.
            DockPanel.userAllowsClosing = closeFormOnCloseClick;

            // do in background task
            Task.Run(cleanup3Dmodels);


            warnIfNot64Bit();
            // Refresh-all requests raised by dynamic grids end up in onRefreshAllViews.
            dynamicGridContent.RefreshAllViews = onRefreshAllViews;
            EFile.onFileSave += GlobalSingleton.LogRobotSaveFileDialog;

            // Latitude and longitude formatting is delegated to the project unit settings. These
            // formatters return "" until a data model with unit settings exists.
            EUtil.LatFormater = formatLat;
            EUtil.LonFormater = formatLon;
            EUtil.iconProvider = getProgramIcon;

            if (EUtil.enableFontFixing)
            {
                // for Dock form, hold control key to toggle detachment behavior
                DockContent.ALVETRO_applyParentFontOnDockFloatAction = false;
            }

            EUtil.fixFont(this);

            InitializeComponent();
            
            if (tabbed_windows)
            {
                _DockPanel.DocumentStyle = DocumentStyle.DockingWindow;
            }
            else
            {
                _DockPanel.DocumentStyle = DocumentStyle.DockingSdi;
            }

            this.ShowIcon = false;
            ThemeManager.current.loadSkinSoftSkin();

            // The joystick is optional. Any exception is logged and startup carries on, and
            // polling starts only when at least one device is reported.
            try
            {
                m_joystick = new EJoystick.EJoystick(5);
                if (m_joystick.getCount() > 0)
                {
                    ECrashLog.sLogMessage("joysticks found: " + m_joystick.getCount());
                    m_joystick.StartPolling(30);
                }
            }
            catch (Exception)
            {
                ECrashLog.sLogMessage("joystick exception: ");
            }

            Program.BootDebug("[MF]Done Joystick");

            EMessageBox.title = ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion();
            // The delegate reads GlobalSingleton.numDecimals at each call, so later settings
            // changes are picked up without rewiring.
            EUtil.numDecimals = () => GlobalSingleton.numDecimals;

            Program.BootDebug("[MF]Added menus");

            // A 100 ms UI timer for toolbar button states, the job text in the status bar and
            // toolbar auto-hide. Its handler switches the timer off while it works and back on
            // partway through.
            toolStripUpdater = new Timer { Interval = 100 };
            toolStripUpdater.Tick += toolStripUpdater_Tick;
            toolStripUpdater.Enabled = true;

            Program.BootDebug("[MF]Created toolstrip updater");
            Alvetro.Utils.WPF.Windows.PreLoader.PreLoad();
            Program.BootDebug("[MF]Starting timer");

            // The 10 ms main tick drives the data model, the global timer and the animation
            // manager. programTimer_tick adds its own throttle on top of this interval.
            m_ProgramTimer = new Timer();
            m_ProgramTimer.Interval = 10;

            m_ProgramTimer.Tick += programTimer_tick;
            m_ProgramTimer.Start();

            // InitializeComponent sets KeyPreview to true, so these handlers see key events before
            // the focused child control does. That is what lets the lock swallow input anywhere in
            // the window.
            KeyDown += OnKeyDown;
            KeyUp += OnKeyUp;

            // The kind of DB indexer comes from the recent-settings store, with 2 used when
            // nothing is stored there.
            NaviModelBaseDB.indexerfactory = DbIndexing.getIndexerFactory(Recent.getInt("dbindexer",2));
           
            Program.BootDebug("[MF]ctor end");
        }

        /// <summary>
        /// Returns null when WaitJobs reports nothing. Otherwise it returns that report behind a
        /// fixed code prefix.
        /// </summary>
        private string? getRobotEndOfScriptError()
        {
            string? jobsres = TestRobotNMTasks.WaitJobs.getjobsmessage(false);
            if (jobsres == null) return jobsres;
            return "E84G Jobs running: " + jobsres;
        }

        /// <summary>
        /// Robot helper for AutoControlRadio. It produces one entry per choice, placed at the
        /// centre of that choice's rectangle converted to screen coordinates, with the path
        /// parentpath\choice. Any other control gives null. Rectangles are read by the same index
        /// as choices, so the two collections must stay aligned.
        /// </summary>
        private List<Alvetro.Utils.TestRobotTasks.Task.ControlPos> getClickableRectanglesForRobot(Control arg1, string parentpath)
        {
            AutoControlRadio? acr = arg1 as AutoControlRadio;
            if (acr == null) return null;
            List<Alvetro.Utils.TestRobotTasks.Task.ControlPos> res = new List<Alvetro.Utils.TestRobotTasks.Task.ControlPos>();
            var choices = acr.choices.ToArray<string>();
            var rectangles = acr.rectangles;
            for(int idx = 0; idx < choices.Length; idx++)
            {
                int x = (int)rectangles[idx].CenterX;
                int y = (int)rectangles[idx].CenterY;
                Point p = acr.PointToScreen(new Point(x, y));
                Alvetro.Utils.TestRobotTasks.Task.ControlPos cp = new Alvetro.Utils.TestRobotTasks.Task.ControlPos();
                cp.position = p;
                cp.type = arg1.GetType().ToString();
                cp.path = parentpath+"\\"+choices[idx];
                res.Add(cp);
            }
            return res;
        }

        private void warnIfNot64Bit()
        {
        }

        /// <summary>
        /// Returns the first registered form that is a T; subclasses match too, unlike FormVisible,
        /// which needs the exact type. If none exists, T's parameterless constructor builds one and
        /// it is registered. With create false, a missing form gives null, which OnProjectReset
        /// relies on to touch only windows that already exist.
        /// </summary>
        public T? GetStaticFormOrCreate<T>(bool create = true) where T: EDockForm
        {
            var res = (T?)m_vViewMenuForms.FirstOrDefault(x => x is T);
            if (res != null)
            {
                return res;
            }
            if (!create)
            {
                return null;
            }
            res = (T)Activator.CreateInstance(typeof(T));
            m_vViewMenuForms.Add(res);
            return res;
        }
        /// <summary>
        /// Uses an exact type match and returns false when no such form was ever created.
        /// </summary>
        public bool FormVisible<T>() where T : EDockForm
        {
            EDockForm res = m_vViewMenuForms.FirstOrDefault(x => x.GetType() == typeof(T));
            if (res == null) return false;
            return res.Visible;
        }

        /// <summary>
        /// Remove old 3Dmodels from Previous installations.
        /// This is a background task started at program start
        /// </summary>
        private void cleanup3Dmodels()
        {
            // Runs on a thread-pool thread started by the constructor. Each listed name is tried
            // under the install's "3D Models" folder, both as a folder and as loose model files.
            string p3 = Path.Combine(EUtil.GetInstallFolder(), "3D Models");

            delete(p3,"418");
            delete(p3,"clam");
            delete(p3,"crane");
            delete(p3,"family");
            delete(p3,"jam 7");
            delete(p3,"JasonROV");
            delete(p3,"ScanFish Mini");
            delete(p3,"SF Auto");
            delete(p3,"ToughBoy_Panchax_1.1");
            delete(p3,"UFO");
            delete(p3,"Cockpit");
            delete(p3,"Tug2");
            delete(p3,"SCFIII_Katria_1.1");
            delete(p3,"SCFIII_Rocio_1.1");
            delete(p3,"SCFIII_Tropheus_1.1");
            delete(p3, "VideoRay Pro4");
            delete(p3, "VideoRay Pro5");
            delete(p3, "VideoRay Pro 5");
        }

        /// <summary>
        /// A folder with this name is deleted whole. Otherwise the .3ds, .met and .png files with
        /// that base name are deleted one by one. Every error is swallowed, so a locked or missing
        /// entry never stops the remaining deletions.
        /// </summary>
        private void delete(string dir, string name)
        {
            try
            {
                string path = dir + "\\" + name;
                if (Directory.Exists(path))
                {
                    EUtil.deleteDirectory(path);
                }
                else
                {
                    delete(dir + "\\" + name + ".3ds");
                    delete(dir + "\\" + name + ".met");
                    delete(dir + "\\" + name + ".png");
                }
            }
            catch (Exception)
            {
                // we don't care
            }
        }

        /// <summary>
        /// Deletes the file only if it exists, and ignores any error.
        /// </summary>
        private void delete(string fn)
        {
            try
            {
                if (File.Exists(fn))
                {
                    File.Delete(fn);
                }
            }
            catch (Exception)
            {
                // we don't care
            }
        }


        /// <summary>
        /// Both formatters return "" whenever any link from DataModel down to llformater is null,
        /// for example before a project is loaded.
        /// </summary>
        private string formatLat(double deg)
        {
            return GlobalSingleton.DataModel?.projectSettings?.unitSettings?.llformater?.formatlat(deg) ?? "";
        }
        private string formatLon(double deg)
        {
            return GlobalSingleton.DataModel?.projectSettings?.unitSettings?.llformater?.formatlon(deg) ?? "";
        }

        public bool IsLocked => _locked;
        /// <summary>
        /// Flips the lock and applies it everywhere at once. It hides the main menu, locks docking
        /// and property editing, disables the top toolbar panel's context menu, and refreshes every
        /// nested pane so the docking symbols redraw. A second call restores the unlocked state.
        /// </summary>
        public void LockUnlock()
        {
            _locked = !_locked;

            m_MainFormMenu.Visible = !_locked;

            DockPanel.IsLocked = _locked;

            PropertyForm.Locked = _locked;

            // This should make the main menu unaccessible
            m_ToolStripContainer.TopToolStripPanel.ContextMenuStrip.Enabled = !_locked;

            // refresh docking symbols
            foreach (DockWindow dw in this.DockPanel.DockWindows)
            {
                foreach (DockPane pane in dw.NestedPanes)
                {
                    pane.RefreshChanges();
                }
            }
        }

        /// <summary>
        /// While locked, every key-up is marked handled and suppressed, matching what OnKeyDown
        /// does for key-down.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (_locked)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Take apart keypresses
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F12 is checked before the lock test, so it works even while locked. It does
            // nothing when the project has no password. Otherwise the typed text must equal the
            // password exactly before LockUnlock toggles the state.
            if (e.Control && e.KeyCode == Keys.F12)
            {
                e.Handled = true;
                string password = m_DataModel.projectSettings.generalSettings.ProjectPassword;
                if (string.IsNullOrEmpty(password))
                {
                    return;
                }

                string userInput = Alvetro.Utils.EUtil.GetUserPassword("Enter password", "Lock/Unlock");

                if (password != userInput)
                {
                    return;
                }

                LockUnlock();
            }
            else if (_locked)
            {
                // While locked, any other key is swallowed before the Ctrl+Tab check, so the view
                // switcher cannot be opened in locked mode.
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
            else if (e.Control && e.KeyCode == Keys.Tab)
            {
                // If the switcher window was closed and disposed, a new one is created. It is
                // handed the current list of open dock forms on every Ctrl+Tab.
                if (_activeViews == null || _activeViews.IsDisposed)
                {
                    _activeViews = new ActiveViewsWindow();
                }

                _activeViews.EDockForms = DataModel.getOpenForms();

                if (!_activeViews.Visible)
                {
                    _activeViews.Show(GlobalSingleton.MF);
                }
                e.SuppressKeyPress = true;
            }
        }

        private void onRefreshAllViews()
        {
            // The ForceRefresh flag is set before Refresh is called, so code run by that refresh
            // can read it.
            Alvetro.Common.Utils.Temp.setBool("ForceRefresh", true);
            GlobalSingleton.DataModel.Refresh(GlobalSingleton.DataModel.GetSelectedItem());
        }

        void programTimer_tick(object sender, EventArgs e)
        {
            // handle update of quicktest progress

            updateQuickTestProgress();
            // The focus fix above and the quick-test update run on every tick, before the throttle
            // check below can return early.
            putMapViewInFocusIfToolbarIsFocus();


            double now = HiPerfTimer.GetTime_ms();

            Program.BootDebug("[MF]ProgramTimer Tick "+now.ToString());

            // Throttle: "tend" holds the time at the end of the previous full tick, and the tick
            // returns early when less than 10 ms has passed since then. Example: a previous end at
            // 5000 ms and a time of 5006 ms give 6, so the tick returns; at 5012 ms it runs. The
            // first tick reads the default (now), gets 0, which is not above 0, and runs.
            double oldtick = Temp.getDouble("tend", now);
            double elapsed = now - oldtick;
            if (0 < elapsed && elapsed < 10)
            {
                return;
            }

            // this is the only place we omit GC collect
            if (ForceGC)
            {
                ForceGC = false;
                // Collecting again after WaitForPendingFinalizers also frees objects that became
                // unreachable only once their finalizers had run.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            // this has to be the only place that writes to treeform
            if (m_DataModel != null)
            {
                // OnTimer receives the counter value from before the increment. A true result
                // makes every view update.
                if (m_DataModel.OnTimer(_tickCounter++))
                {
                    GlobalSingleton.updateAllViews();
                }
            }

            Alvetro.Utils.GlobalTimer.onProgramTimerTick();

            // move to next keyframe position if active and time is right...
            Alvetro.Common.MGeometry.EAnimationManager.Instance().OnTimer();


            now = HiPerfTimer.GetTime_ms();

            // Stored after the work is done, so the 10 ms gap is measured from the end of one tick
            // to the start of the next, not between starts.
            Temp.setDouble("tend", now);

            Program.BootDebug("[MF]ProgramTimer Tick Done");
        }

        private void putMapViewInFocusIfToolbarIsFocus()
        {
            // When the toolbar panel holds focus at a tick, for instance after a toolbar click,
            // focus goes back to the main 3D map view. Nothing happens when no map view exists.
            if (m_ToolStripContainer.ActiveControl is ToolStripPanel)
            {
                // Move focus to main map.
                GlobalSingleton.glp?.m_MapView3D?.Focus();
            }
        }

        private void updateQuickTestProgress()
        {
        }

        /// <summary>
        /// The current workspace is preselected by its index in the folder-name list, and IndexOf
        /// gives -1 when it is not listed. Choosing an entry loads a new Workspace for that folder
        /// through GlobalSingleton.LoadWorkspace.
        /// </summary>
        public void onWorkspace()
        {
            var workspaces = Workspace.Workspace.GetAllWorkspaces().ToList();

            string name = GlobalSingleton.CurrentWorkspace.Name;
            List<string> names = workspaces.Select(o => o.Folder.Name).ToList();

            int idx = EUtil.listSelect(
                new List<string>
                {
                    "Workspace", "Description"
                },
                workspaces.Select(x => new List<string> { x.Folder.Name, x.Description }).ToList(),
                "Select Workspace [" + name + "]",
                0,
                ColumnHeaderAutoResizeStyle.ColumnContent,
                null,
                new List<int> { names.IndexOf(name) },
                null,
                "",
                null);

            if (idx < 0)
            {
                return; // may be a user abort
            }

            GlobalSingleton.LoadWorkspace(new Workspace.Workspace(workspaces[idx].Folder));
            return;

        }

        public void onResetWindowLayout()
        {
            m_DataModel.onWindowLayoutFactoryReset();
        }

        /// <summary>
        /// Does nothing until both the data model and the global GL panel exist, so ticks during
        /// startup skip button updates.
        /// </summary>
        private void updateGui()
        {
            if (GetDataModel() == null)
            {
                return;
            }

            if (GlobalSingleton.glp == null)
            {
                return;
            }

            foreach (var tsi in m_vEToolStrips)
            {
                tsi.UpdateButtonState();
            }

            foreach (var msi in m_vEMenuStrips)
            {
                msi.UpdateButtonState();
            }

        }

        /// <summary>
        /// Runs every 100 ms. The timer is off while the handler works and is switched back on
        /// partway through, so ticks cannot pile up behind a slow update.
        /// </summary>
        private void toolStripUpdater_Tick(object sender, EventArgs e)
        {
            Program.BootDebug("[MF]Toolstrip Update tick");
            updateGui();
            ThemeManager.current.onTimer();
            toolStripUpdater.Enabled = false;

            // The list is read only after OnJobTick returns, so its contents come from that call.
            List<tickInfo> jobs = new List<tickInfo>();
            jobs.Reverse();
            GlobalSingleton.CmdManager.OnJobTick(jobs);

            string s = "";

            // The excess of jobs over runner slots is shown as a queue count. Up to two job texts
            // follow, fewer if runner slots run out, then "(+n)" for unlisted jobs beyond the
            // queue. Example: 5 jobs and 3 runners give "(Queue : 2) ". Two job texts follow, each
            // preceded by the separator because s is already non-empty. With queuelen 2, remaining
            // is 5-2-2 = 1, so " (+1)" ends the text.
            int queuelen = 0;
            int numRunners = GlobalSingleton.CmdManager.GetMaxRunners;

            if (jobs.Count > numRunners)
            {
                s += "(Queue : " + (jobs.Count - numRunners) + ") ";
                queuelen = jobs.Count - numRunners;
            }

            int added = 0;

            foreach (var ti in jobs)
            {
                if (s != "")
                {
                    s += "   |   ";
                }

                s += ti.str;

                ++added;
                --numRunners;
                if (numRunners == 0)
                {
                    break;
                }

                if (added == 2)
                {
                    break;
                }
            }

            int remaining = jobs.Count - added - queuelen;
            if (remaining > 0)
            {
                s += " (+" + remaining + ")";
            }

            // An empty job list shows "Idle", the same text the designer sets at start.
            if (jobs.Count == 0)
            {
                toolStripJob.Text = "Idle";
            }
            else
            {
                toolStripJob.Text = s;
            }

            Program.BootDebug("[MF]Toolstrip Update mid");
            toolStripUpdater.Enabled = true;

            // Toolbar auto-hide: the idle time is the current tick count minus dwTime, in
            // milliseconds. Example: 45000 ms since the last input gives 45 s, so the toolbars
            // hide. Any new input makes the gap drop below 30 s, and the next tick shows them
            // again.
            if (GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bHideToolbarWhenInactive)
            {
                int tickCount = Environment.TickCount;
                LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
                lastInputInfo.dwTime = 0;

                try
                {
                    // If the runtime cannot marshal the structure, the user is told and the
                    // application exits.
                    lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
                }
                catch (System.MissingMethodException)
                {
                    EMessageBox.ShowError("Correct .NET runtime not found. \nPlease install required .NET framework.\n\nProgram will exit now", "Missing .NET");
                    RobotDiagnostics.log("N7341", "MissingMethodException Exit");
                    Application.Exit();
                }

                if (GetLastInputInfo(ref lastInputInfo))
                {
                    var span = TimeSpan.FromSeconds((tickCount - (int)lastInputInfo.dwTime) / 1000.0);
                    setToolbarVisible(span.TotalSeconds < 30);
                }
            }
            Program.BootDebug("[MF]Toolstrip Update tick Done");
        }

        /// <summary>
        /// Shows or hides the whole top toolbar panel. When auto-hide is enabled, the idle check
        /// calls this on every toolstrip tick.
        /// </summary>
        public void setToolbarVisible(bool visible)
        {
            this.m_ToolStripContainer.TopToolStripPanel.Visible = visible;     

        }
        public void setTopMenuVisible(bool visible)
        {
            m_MainFormMenu.Visible = visible;           
        }

        /// <summary>
        /// Centres f over the main form on the UI thread and shows it owned by the main form,
        /// without a taskbar button. Example: a main form at (100, 50) sized 1000x800 and f sized
        /// 400x300 give a location of (100+300, 50+250) = (400, 300).
        /// </summary>
        public static void showFormCentered(Form f)
        {
            GlobalSingleton.MF_Invoke(new vdel(() =>
            {
                f.StartPosition = FormStartPosition.Manual;
                MainForm m = GlobalSingleton.MF;
                int mw = m.Location.X;
                int mh = m.Location.Y;
                int fw = (m.Width - f.Width) / 2;
                int fh = (m.Height - f.Height) / 2;
                f.Location = new Point(mw + fw, mh + fh);
                f.ShowInTaskbar = false;
                f.Show(GlobalSingleton.MF);
            }));
        }

        /// <summary>
        /// Three-way toggle for a dock form. A visible form is hidden. A form that is neither
        /// activated nor hidden is activated, with its DockState adjusted first when the state's
        /// name contains "autohide". Anything else is shown in the dock panel. The default float
        /// size is set to the form's size first, so a form that ends up floating keeps its size.
        /// Arguments that are not EDockForm are ignored.
        /// </summary>
        public void toggleForm(object form)
        {
            EDockForm df = form as EDockForm;
            if (df == null)
            {
                return;
            }

            ECrashLog.sLogMessage("toggleForm(): {Text=" + df.Text + "} {TabText=" + df.TabText + "}");

            _DockPanel.DefaultFloatWindowSize = df.Size;
            ECrashLog.sLogMessage("A:" + df.Visible.ToString());
            ECrashLog.sLogMessage("B:" + df.IsHidden.ToString());
            ECrashLog.sLogMessage("C:" + df.DockState.ToString());


            if (df.Visible)
            {
                df.Hide();
            }
            else if (!df.IsActivated && !df.IsHidden)
            {
                if (df.DockState.ToString().ToLower().Contains("autohide"))
                {
                    df.DockState = df.DockState + 5;
                }
                df.Activate();
            }
            else
            {
                df.Show(_DockPanel);
            }

            // Toggling the log window in either direction removes the ERROR status item.
            if (df == _LogWindow)
            {
                removeErrorIndicatorInStatusbar();
            }
        }
        /// <summary>
        /// Status items are found by their Tag. Nothing is removed when no item carries the tag.
        /// </summary>
        public void removeErrorIndicatorInStatusbar()
        {
            ToolStripItem tsi = getStatusItem("ERROR");
            if (tsi != null)
            {
                StatusBar.Items.Remove(tsi);
            }
        }

        /// <summary>
        /// Same as the error case, for the item tagged ALARM.
        /// </summary>
        public void removeAlarmIndicatorInStatusbar()
        {
            ToolStripItem tsi = getStatusItem("ALARM");
            if (tsi != null)
            {
                StatusBar.Items.Remove(tsi);
            }
        }

        /// <summary>
        /// A null survey is ignored.
        /// </summary>
        public void updateProjectPropertySurfaceSettings(DBSurvey newSurvey)
        {
            if (newSurvey == null)
            {
                return;
            }

            newSurvey.WriteSurfacesSettings();
        }

        /// <summary>
        /// Update the cleaning toolbox the different file surfaces
        /// </summary>
        /// <param name="currentSurvey"></param>
        public void updatePointCleaningToolbox(BaseSurvey currentSurvey)
        {
            // The check compares references, so passing the same survey object again leaves the
            // toolbox as it is. refreshPointCleaningToolbox rebuilds regardless.
            if (surveyRepresentedInPointCleaningToolbox == currentSurvey)
            {
                // same as before, no need to change names
                return;
            }

            surveyRepresentedInPointCleaningToolbox = currentSurvey;
            refreshPointCleaningToolbox();
        }

        /// <summary>
        /// Rebuilds from the remembered survey. A call before any survey is set therefore shows
        /// only the "No active survey" header.
        /// </summary>
        public void refreshPointCleaningToolbox()
        {
            List<object> v = new List<object>();
            getCleaningToolboxItems(v, surveyRepresentedInPointCleaningToolbox);

            _PointCleaningToolbox.setButtonNames(v);
        }

        /// <summary>
        /// One toolbox button. ToString gives the label shown, onClick runs the action on a survey,
        /// and requiresDB tells onToolBoxClick whether to look up a DB survey first.
        /// </summary>
        private class cleanItem
        {
            private string name;
            public fnc onClick;
            public bool requiresDB;

            public override string ToString()
            {
                return name;
            }

            public cleanItem(string name, fnc del, bool requiresDB = true)
            {
                this.name = name;
                this.onClick = del;
                this.requiresDB = requiresDB;
            }

            public delegate void fnc(DBSurvey sur);
        }

        /// <summary>
        /// Fills v with plain strings starting with "---" as section headers and cleanItem objects
        /// as buttons. onToolBoxClick ignores anything that is not a cleanItem, so headers do
        /// nothing. A survey that is not a DBSurvey yields only the "No active survey" header. The
        /// two feature-gated groups appear only when CheckProgramFeature allows them.
        /// </summary>
        void getCleaningToolboxItems(List<object> v, BaseSurvey currentBaseSurvey)
        {
            DBSurvey currentSur = currentBaseSurvey as DBSurvey;
            if (currentSur == null)
            {
                v.Add("--- No active survey");
                return;
            }

            v.Add("--- Automatic");
            if (DataModel.CheckProgramFeature(false, DataModel.programFeatures.Ec3D))
            {
                v.Add(new cleanItem("EC-3D", (sur) => { sur.onEC3D(); }));
            }

            if (DataModel.CheckProgramFeature(false, DataModel.programFeatures.SCAN))
            {
                // The only entry created with requiresDB false, so it runs without looking up a
                // survey by name.
                v.Add(new cleanItem("S-CAN Setup...", (sur) => { onScanSetup(); }, false));
                v.Add(new cleanItem("S-CAN Score", (sur) => { sur.onScanScore(); }));
                v.Add(new cleanItem("S-CAN Components", (sur) => { sur.onScanComponents(); }));
            }

            v.Add("--- Semi-automatic");
            v.Add(new cleanItem("Histogram Plane Cleaning", (sur) => { sur.onHistogramPlaneCleaning(); }));
            v.Add(new cleanItem("Histogram Spike Shooting", (sur) => { sur.onHistogramSpikeShooting(); }));
            v.Add(new cleanItem("Distance To Surface Cleaning", (sur) => { sur.onDistanceToSurfaceCleaning(); }));
            v.Add(new cleanItem("Stencil Reject", (sur) => { sur.onStencilReject(); }));
            v.Add(new cleanItem("Stencil Accept", (sur) => { sur.onStencilAccept(); }));
            v.Add("--- Manual");
            v.Add(new cleanItem("Point Editor", (sur) => { sur.onPointEditor(); }));
            v.Add(new cleanItem("Reject", (sur) => { sur.onReject(); }));
            v.Add(new cleanItem("Accept", (sur) => { sur.onAccept(); }));
            v.Add(new cleanItem("Accept Everything...", (sur) => { sur.onAcceptEverything(); }));
            v.Add("--- Write-back");
            v.Add(new cleanItem("Save to External...", (sur) => { GlobalSingleton.DataModel.onSaveToExternal(); }));

        }

        /// <summary>
        /// The first argument is not used. The current input listener is cleared before any action
        /// runs. Items that need a DB survey look it up by their label and do nothing when none is
        /// found. Other items get getDbSurvey(null), which may be null. All views are updated after
        /// every action that runs.
        /// </summary>
        public void onToolBoxClick(int whocares, object obj)
        {
            cleanItem ci = obj as cleanItem;
            if (ci == null)
            {
                return;
            }

            GetDataModel().SetInputListenerToNothing();
            DBSurvey dbSurvey = null;
            if (ci.requiresDB)
            {
                dbSurvey = GetDataModel().getDbSurvey(ci.ToString());
                if (dbSurvey == null)
                {
                    return;
                }
            }
            else
            {
                dbSurvey = GetDataModel().getDbSurvey(null);
            }

            ci.onClick(dbSurvey);
            GlobalSingleton.updateAllViews();

        }

        /// <summary>
        /// Returns at once when the feature check fails. Otherwise it starts the preferences
        /// executable from the folder returned by getScalgoDir. Any failure to start shows a
        /// reinstall message instead of throwing.
        /// </summary>
        public void onScanSetup()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.SCAN))
            {
                return;
            }

            string fn = DataModel.getScalgoDir(true) + "\\scan-preferences.exe";

            try
            {
                EProcess prc = new EProcess();
                prc.StartInfo.FileName = fn;
                prc.Start();
            }
            catch (Exception )
            {
                EMessageBox.Show("S-CAN Control Panel failed to start, please reinstall NaviModel.");
            }
        }

        /// <summary>
        /// An attempt to resize mainWindow to pfb when working area is smaller than real screen resolution
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="f"></param>
        public void setScreenResolution(int w, int h, Control f)
        {
            // Resizes the window that hosts f so that f ends up exactly w by h. The screens are
            // paired with their fit factors (0 for the screen containing the form's centre) and
            // handed to Geometry.Sort. The first screen on which fitToScreen succeeds ends the
            // search, and a message appears when none does.
            Rectangle formRect = f.RectangleToScreen(new Rectangle(0,0,f.Width,f.Height));
            List<Screen> screens = new List<Screen>(Screen.AllScreens);
            List<double> distances = new List<double>(screens.Count);

            foreach (Screen screen in screens)
            {
                Rectangle screenRect = new Rectangle(screen.Bounds.Location, screen.Bounds.Size);
                double fitFactor = getScreenFitFactor(formRect, screenRect);
                distances.Add(fitFactor);
            }

            Geometry.Sort(screens, distances);

            foreach (var scr in screens)
            {
                if (fitToScreen(scr, w, h, f))
                    return;
            }

            EMessageBox.Show("Could not find a screen with large enough working area!\n\nTry to undock other views in the same pane if possible.", "Program Resolution");
        }

        /// <summary>
        /// Zero when the form's centre lies on the screen; otherwise the distance between the
        /// form's centre and the screen's centre. Example: a form centre of (2500, 500) and a
        /// screen from (0,0) to (1920,1080) with centre (960, 540) give about 1540.5.
        /// </summary>
        private double getScreenFitFactor(Rectangle formRect, Rectangle screenRect)
        {
            int fcx = (formRect.Left + formRect.Right) / 2;
            int fcy = (formRect.Top + formRect.Bottom) / 2;

            if (screenRect.Contains(new Point(fcx,fcy)))
            {
                return 0;
            }

            int scx = (screenRect.Left + screenRect.Right) / 2;
            int scy = (screenRect.Top + screenRect.Bottom) / 2;

            EVector2D formV = new EVector2D(fcx, fcy);
            EVector2D screenV = new EVector2D(scx, scy);

            return formV.Distance(screenV);
        }

        /// <summary>
        /// w and h are the wanted size of f itself, and the frame around it (host size minus f's
        /// size) is added. Example: host 1200x900, f 1000x700 and a target of 1280x720 give
        /// 1480x920, which must fit the working area and is centred in it. Resizing the host can
        /// lay f out differently, so this repeats up to 20 times until f is exactly w by h.
        /// Otherwise f's original size is written back and false returned.
        /// </summary>
        private bool fitToScreen(Screen scr, int w, int h, Control f)
        {
            int mw = f.Width;
            int mh = f.Height;

            Form toAdjust = getFormToAdjust(f);
            if (toAdjust == null)
            {
                return false;
            }

            for (int i = 0; i < 20; i++)
            {
                int formWidth = w + (toAdjust.Width - f.Width);
                int formHeight = h + ( toAdjust.Height - f.Height );
                
                if (formWidth <= scr.WorkingArea.Width && formHeight <= scr.WorkingArea.Height)
                {
                    int x = scr.WorkingArea.Left + (scr.WorkingArea.Width - formWidth)/2;
                    int y = scr.WorkingArea.Top + (scr.WorkingArea.Height - formHeight) / 2;

                    toAdjust.WindowState = FormWindowState.Normal;
                    toAdjust.Location = new Point(x, y);
                    toAdjust.Width = formWidth;
                    toAdjust.Height = formHeight;

                    if (f.Width == w && f.Height == h)
                    {
                        return true;
                    }
                }
            }

            f.Width = mw;
            f.Height = mh;
            return false;
        }

        /// <summary>
        /// Moves df's hosting window to (0,0) when it overlaps no screen shrunk by 30 pixels on
        /// every side. A window that touches only that edge strip therefore counts as off-screen.
        /// Example: a 1920x1080 screen at the origin is tested as the rectangle from (30,30) to
        /// (1890,1050).
        /// </summary>
        public static void fixOutsideScreenForm(EDockForm df)
        {
            Form f = getFormToAdjust(df);
            if (f == null)
            {
                return;
            }

            Rectangle formRect = f.RectangleToScreen(new Rectangle(0,0,f.Width,f.Height));
            foreach (var s in Screen.AllScreens)
            {
                Rectangle scrRect = new Rectangle(s.Bounds.Location, s.Bounds.Size);
                const int OFFSET = 30;
                scrRect.Inflate(-OFFSET, -OFFSET);
                if (scrRect.IntersectsWith(formRect))
                {
                    return; // form is visible at least partially
                }
            }

            f.Location = new Point(0, 0);
        }

        /// <summary>
        /// Walks up at most 10 levels from target, target included, and returns the first
        /// FloatWindow or MainForm. That top-level window decides the position and size of a docked
        /// or floating form. Returns null if neither appears within that depth.
        /// </summary>
        public static Form getFormToAdjust(Control target)
        {
            Control c = target;
            for (int i=0;i<10;i++)
            {
                if (c == null)
                {
                    break;
                }

                FloatWindow fw = c as FloatWindow;
                if (fw != null)
                {
                    return fw;
                }

                MainForm m = c as MainForm;
                if (m != null)
                {
                    return m;
                }

                c = c.Parent;
            }

            return null;
        }

        /// <summary>
        /// Logs the click for usage statistics, forces a garbage collection, then records a
        /// readable path in the data model. Example: "&amp;Open" under "&amp;File" in the strip
        /// named m_MainFormMenu becomes "[m_MainFormMenu] -&gt; [File] -&gt; [Open]", with the
        /// &amp; mnemonics removed. A null item is recorded as "[null item clicked]".
        /// </summary>
        public void LogToolStripItemClick(ToolStripItem tsi)
        {
            UsageLogger.log_item_click(tsi);

            GC.Collect();

            if (m_DataModel == null)
            {
                return;
            }

            if (tsi == null)
            {
                m_DataModel.MenuItemClicked("[null item clicked]");
                return;
            }

            // Climbs through OwnerItem, putting each parent in front, so the topmost item ends up
            // first. After the loop, tsi is that topmost item, and its Owner is the strip.
            string pressed = "";
            while (true)
            {
                if (pressed.Length > 0)
                {
                    pressed = " -> " + pressed;
                }

                pressed = "[" + tsi.Text + "]" + pressed;

                if (tsi.OwnerItem == null)
                {
                    break;
                }

                tsi = tsi.OwnerItem;
            }

            if (tsi.Owner != null)
            {
                pressed = "[" + tsi.Owner.Name + "] -> " + pressed;
            }

            pressed = pressed.Replace("&", "");
            m_DataModel.MenuItemClicked(pressed);
        }

        /// <summary>
        /// Both the connection and the logging items are looked up by Tag and removed.
        /// </summary>
        public void removeNaviPacConnectionStatusInStatusbar()
        {
            ToolStripItem cs = getStatusItem("navipac connection status");
            ToolStripItem ls = getStatusItem("navipac logging status");
            StatusBar.Items.Remove(cs);
            StatusBar.Items.Remove(ls);
        }


        public void removeNaviPacMasterRemoteStatusInStatusbar()
        {
            ToolStripItem msrs = getStatusItem("navipac master/remote status");
            StatusBar.Items.Remove(msrs);
        }

        /// <summary>
        /// Display states for the status indicators. tag2human turns underscores into spaces in
        /// tooltips, so Not_Logging shows as "Not Logging".
        /// </summary>
        enum NaviPacConnectionStatus { Not_Connected, Valid, Invalid };

        enum NaviPacGeneralStatus { Unknown, Valid, Warning, Error, Disconnected}

        enum NaviPacLoggingStatus { Unknown, Logging, Not_Logging };
        /// <summary>
        /// Works only when the SHOW_NAVIPAC_CONNECTION_STATUS_IN_STATUS_BAR workspace setting is
        /// on. The five derived values go into a DirtyCheck keyed on this form, so icons and
        /// tooltips are rewritten only when one of them changed since the last call. Each indicator
        /// is written both to toolbar items whose lower-cased caption equals the field name and to
        /// a status bar image tagged with it.
        /// </summary>
        public void updateStatusOnUI()
        {
            if (!GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("SHOW_NAVIPAC_CONNECTION_STATUS_IN_STATUS_BAR", false))
            {
                return;
            }

            NaviPacConnectionStatus dcs = getConnectionStatus();
            NaviPacLoggingStatus dls = getLoggingStatus(dcs);
            SyncRoot.HMD_Status msrs = getMasterRemoteStatus(dcs);

            NaviPacGeneralStatus gens = getGeneralNaviPacStatus(dcs);

            bool sup = SyncRoot.IsSupervisedMaster();

            var dc = Alvetro.Common.Utils.DirtyCheck.begin(this, "connection_status");
            dc.add(dcs).add(dls).add(msrs).add(gens).add(sup);
            if (!dc.isDirty()) return;

            updateStatusOnUI("navipac connection status", getStatusImage(dcs), "NaviPac Connection Status: " + tag2human(dcs.ToString()));
            updateStatusOnUI("general navipac status", getStatusImage(gens), "NaviPac status: " + tag2human(gens.ToString()));
            updateStatusOnUI("navipac logging status", getStatusImage(dls), "NaviPac Logging Status: " + tag2human(dls.ToString()));
        }

        /// <summary>
        /// Not_Connected gives Disconnected, and Invalid gives Unknown. With a valid connection,
        /// the position quality of the connection object numbered 0 decides: NP_ALLOK gives Valid,
        /// NP_WATCHOUT Warning and NP_NOGOOD Error. A missing node or object also gives Unknown.
        /// </summary>
        private NaviPacGeneralStatus getGeneralNaviPacStatus(NaviPacConnectionStatus cs)
        {
            if (cs == NaviPacConnectionStatus.Not_Connected)
            {
                return NaviPacGeneralStatus.Disconnected;
            }
            else if (cs == NaviPacConnectionStatus.Invalid)
            {
                return NaviPacGeneralStatus.Unknown;
            }
            else if (cs != NaviPacConnectionStatus.Valid)
            {
                return NaviPacGeneralStatus.Unknown;
            }
            var cn = GetDataModel().getSelectable<NaviPacConnectionNode>();
            if (cn == null) return NaviPacGeneralStatus.Unknown;
            NaviPacConnectionObject bwp = null;
            bwp = cn.getSelectables<NaviPacConnectionObject>()
                .FirstOrDefault(o => o.ObjectNo == 0);
            if (bwp == null || bwp.ObjectNo != 0) return NaviPacGeneralStatus.Unknown;

            NaviPacGeneralStatus retVal = NaviPacGeneralStatus.Unknown;
            switch (bwp.PositionQualityStatus)
            {
                case NaviPacConnectionObject.NP_Status.NP_UNKNOWN:
                    retVal = NaviPacGeneralStatus.Unknown;
                    break;
                case NaviPacConnectionObject.NP_Status.NP_ALLOK:
                    retVal = NaviPacGeneralStatus.Valid;
                    break;
                case NaviPacConnectionObject.NP_Status.NP_WATCHOUT:
                    retVal = NaviPacGeneralStatus.Warning;
                    break;
                case NaviPacConnectionObject.NP_Status.NP_NOGOOD:
                    retVal = NaviPacGeneralStatus.Error;
                    break;
                default:
                    retVal = NaviPacGeneralStatus.Unknown;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Yields only Valid, when the node exists and its socket state is Connected, or Invalid. A
        /// missing node also counts as Invalid.
        /// </summary>
        private NaviPacConnectionStatus getConnectionStatus()
        {
            NaviPacConnectionStatus cs = NaviPacConnectionStatus.Invalid;
            NaviPacConnectionNode cn = GetDataModel().getSelectable<NaviPacConnectionNode>();
            if (cn != null)
            {
                if (cn.ConnectionStatus != NaviSuiteCommunication.NaviSuiteComSocketEventKind.Connected)
                {
                    cs = NaviPacConnectionStatus.Invalid;
                }
                else
                {
                    cs = NaviPacConnectionStatus.Valid;
                }
            }
            return cs;
        }

        /// <summary>
        /// Reads the static last log record: no record gives Unknown, status 1 gives Logging, and
        /// any other status gives Not_Logging.
        /// </summary>
        private NaviPacLoggingStatus getLoggingStatus(NaviPacConnectionStatus cs)
        {
            if (cs == NaviPacConnectionStatus.Not_Connected)
            {
                return NaviPacLoggingStatus.Unknown;
            }
            if (NaviPacConnectionNode.lastLogData == null)
            {
                return NaviPacLoggingStatus.Unknown;
            }

            if (NaviPacConnectionNode.lastLogData.value.status != 1)
            {
                return NaviPacLoggingStatus.Not_Logging;
            }

            return NaviPacLoggingStatus.Logging;
        }

        /// <summary>
        /// An Invalid connection forces Offline. Otherwise the status comes from SyncRoot.
        /// </summary>
        private SyncRoot.HMD_Status getMasterRemoteStatus(NaviPacConnectionStatus cs)
        {
            if (cs == NaviPacConnectionStatus.Invalid)
            {
                return SyncRoot.HMD_Status.Offline;
            }
            else
            {
                return SyncRoot.GetStatus();
            }
        }

        /// <summary>
        /// Writes the same image and tooltip to the matching toolbar items and to the tagged status
        /// bar item.
        /// </summary>
        private void updateStatusOnUI(string fieldName, string imageName, string toolTipText)
        {
            updateToolbarButton(fieldName, imageName, toolTipText);
            setStatusBarImage(fieldName, imageName, toolTipText);
        }

        private string tag2human(string tag)
        {
            return tag.Replace('_', ' ');
        }

        
        /// <summary>
        /// Matches on lower-cased item text, so buttonText must already be lower case, as the field
        /// names here are. Toolbar buttons get a 32x32 image shown image-only, with the owner's
        /// layout suspended around the change. Menu items get a 16x16 image. Every matching item is
        /// updated, not only the first.
        /// </summary>
        private void updateToolbarButton(string buttonText, string imageName, string toolTipText)
        {
            List<ToolStripItem> tsis = collectToolStipItems();
            
            foreach (var tsi in tsis)
            {
                if (tsi.Text.ToLower() != buttonText)
                {
                    continue;
                }

                tsi.ToolTipText = toolTipText;

                if (tsi is ToolStripButton)
                {
                    var owner = tsi.GetCurrentParent();
                    if(owner != null)
                    { 
                        owner.SuspendLayout();
                    }


                    tsi.Image = bmc.get(imageName, 32, 32);
                    tsi.DisplayStyle = ToolStripItemDisplayStyle.Image;

                    if (owner != null)
                    {
                        owner.ResumeLayout();
                    }
                }
                if (tsi is ToolStripMenuItem)
                {
                    tsi.Image = bmc.get(imageName, 16, 16);
                }
            }
        }

        /// <summary>
        /// Changes color of a toolbar button from the workspace
        /// </summary>
        /// <param name="buttonText">Button Caption</param>
        /// <param name="color">Color to use, or null for the default fore color</param>
        public void ChangeToolbarButtonForeColor(string buttonText, Color? color)
        {            
                // Only ToolStripButton items whose lower-cased text equals buttonText are changed.
                // A null color restores Control.DefaultForeColor.
                List<ToolStripItem> tsis = collectToolStipItems();

                foreach (var tsi in tsis)
                {
                    if (tsi.Text.ToLower() != buttonText) continue;                    

                    if (tsi is ToolStripButton)
                    {
                        var owner = tsi.GetCurrentParent();
                        if (owner != null)
                        {
                            owner.SuspendLayout();
                        }
                        if (color.HasValue)
                        {
                            tsi.ForeColor = color  ?? System.Drawing.Color.Transparent;
                        }
                        else
                        {
                            tsi.ForeColor = System.Windows.Forms.Control.DefaultForeColor;                                                       
                        }                        

                        if (owner != null)
                        {
                            owner.ResumeLayout();
                        }
                    }
                }            
        }

        /// <summary>
        /// Valid maps to green, Error to red and Warning to yellow. Unknown and Disconnected map to
        /// grey.
        /// </summary>
        private static string getStatusImage(NaviPacGeneralStatus gens)
        {
            string retVal = "status_grey";
            if (gens == NaviPacGeneralStatus.Valid)
            {
                retVal = "status_green";
            }
            if (gens == NaviPacGeneralStatus.Disconnected)
            {
                retVal = "status_grey";
            }
            if (gens == NaviPacGeneralStatus.Error)
            {
                retVal = "status_red";
            }
            if (gens == NaviPacGeneralStatus.Warning)
            {
                retVal = "status_yellow";
            }
            return retVal;
        }

        /// <summary>
        /// Logging maps to green, Not_Logging to red and Unknown to grey.
        /// </summary>
        private static string getStatusImage(NaviPacLoggingStatus ls)
        {
            string retVal = "status_grey";
            if (ls == NaviPacLoggingStatus.Logging)
            {
                retVal = "status_green";
            }
            if (ls == NaviPacLoggingStatus.Not_Logging)
            {
                retVal = "status_red";
            }
            return retVal;
        }

        /// <summary>
        /// Valid maps to green, Invalid to red and Not_Connected to grey.
        /// </summary>
        private static string getStatusImage(NaviPacConnectionStatus cs)
        {
            string retVal = "status_grey";
            if (cs == NaviPacConnectionStatus.Valid)
            {
                retVal = "status_green";
            }
            if (cs == NaviPacConnectionStatus.Invalid)
            {
                retVal = "status_red";
            }
            return retVal;
        }

        /// <summary>
        /// Depth-first: each item is added before the items of its drop-down. Recursion goes only
        /// through ToolStripMenuItem.
        /// </summary>
        private void collectToolStipItems(ToolStripItemCollection ic, List<ToolStripItem> v)
        {
            foreach (ToolStripItem tsi in ic)
            {
                v.Add(tsi);

                ToolStripMenuItem mi = tsi as ToolStripMenuItem;
                if (mi != null)
                {
                    collectToolStipItems(mi.DropDownItems,v);
                }
            }
        }

        /// <summary>
        /// Covers only the ToolStrips in the top toolbar panel, not the main MenuStrip or the
        /// status bar.
        /// </summary>
        private List<ToolStripItem> collectToolStipItems()
        {
            List<ToolStripItem> v = new List<ToolStripItem>();

            foreach (object o in m_ToolStripContainer.TopToolStripPanel.Controls)
            {
                ToolStrip c = o as ToolStrip;
                if (c != null)
                {
                    collectToolStipItems(c.Items, v);
                }
            }

            return v;
        }

        /// <summary>
        /// Adds the ALARM item once, at index 2. That places it after statusLabel and the spring
        /// Spacer from the designer, before the job label. Its 150x16 image is shown unscaled.
        /// Later calls do nothing while the item exists. A click opens the alarm window only when
        /// it is not visible.
        /// </summary>
        internal void setStatusBarAlarm()
        {
            Bitmap bmp = bmc.get("alarm", 150, 16);
            ToolStripItem cs = getStatusItem("ALARM");
            if (cs == null)
            {
                cs = new ToolStripStatusLabel(null, bmp);
                cs.Width = 80;
                cs.ImageScaling = ToolStripItemImageScaling.None;
                cs.Tag = "ALARM";

                cs.Click += delegate (object s, EventArgs e)
                {
                    GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                    {
                        if (!GlobalSingleton.MF._AlarmWindow.Visible)
                        {
                            GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._AlarmWindow);
                        }
                    }));
                };

                StatusBar.Items.Insert(2, cs);
            }
        }

        /// <summary>
        /// Creates the tagged item on first use, appended at the end of the status bar, then
        /// replaces its image and tooltip on every call. The double-click that opens the log is
        /// attached only when the item is first created as "ERROR" with "status_yellow". An item
        /// created with any other image never gets it.
        /// </summary>
        internal void setStatusBarImage(string fieldName, string imageName, string toolTip)
        {
            Bitmap bmp = bmc.get(imageName, 16, 16);
            ToolStripItem cs = getStatusItem(fieldName);
            if (cs == null)
            {
                cs = StatusBar.Items.Add(bmp);
                cs.Tag = fieldName;
                if(fieldName == "ERROR" && imageName == "status_yellow")
                {
                    cs.DoubleClickEnabled = true;
                    cs.DoubleClick += delegate(object s, EventArgs e) {
                        GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                        {
                            GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._LogWindow);
                        }));
                    }; 
                }
            }

            cs.Image = bmc.get(imageName, 16, 16);
            cs.ToolTipText = toolTip;
        }

        /// <summary>
        /// Returns the first item whose Tag string equals fieldName. With create true and no match,
        /// an empty text item with that tag is appended and returned.
        /// </summary>
        private ToolStripItem getStatusItem(string fieldName, bool create = false)
        {
            foreach (object o in StatusBar.Items)
            {
                var x = o as ToolStripItem;
                if (x == null) continue;
                if ((x.Tag as string) != fieldName) continue;
                return x;
            }

            if (!create) return null;

            var res = StatusBar.Items.Add("");
            res.Tag = fieldName;

            return res;

        }

        public ToolStripPanel GetToolStripPanel()
        {
            return m_ToolStripContainer.TopToolStripPanel;
        }

        /// <summary>
        /// Builds the persist string for a window owned by owner: the type string, "_" and the
        /// owner's GUID in hyphenated form, 36 characters. The plain type string is returned when
        /// there is no owner, no "refmanager" in Temp, or an empty GUID.
        /// GetContentFromPersistString later splits on '_' to find the owner again.
        /// </summary>
        internal static string getReferencedPersistString(string windowTypePersistString, ESelectable owner)
        {
            if (owner == null)
                return windowTypePersistString;

            ENMSelectable.RefManager lh = Alvetro.Common.Utils.Temp.get("refmanager", false) as ENMSelectable.RefManager;
            if (lh == null)
                return windowTypePersistString;

            Guid uid = (owner as ENMSelectable).GUID;
            if (uid == Guid.Empty)
                return windowTypePersistString;

            return windowTypePersistString + "_" + uid.ToString("D");
        }


        /// <summary>
        /// Callback for DockPanel.LoadFromXml that maps each saved persist string to a window.
        /// Branches are tested in order, so a string matching an earlier prefix never reaches a
        /// later branch. Singletons return their property instance. View prefixes with no suffix
        /// create a new view node; "_&lt;int&gt;" is looked up in the refmanager and
        /// "_&lt;guid&gt;" by GUID in the data model. Any exception ends in the outer catch, and
        /// null is returned for every entry not restored.
        /// </summary>
        private IDockContent GetContentFromPersistString(string persistString)
        {
            try
            {

                if (persistString == "")
                {
                }


                else if (persistString.StartsWith(LogWindow.s_GetPersistString()))
                {
                    // Only the exact log window string is restored; longer strings with the same
                    // prefix fall through to null.
                    if (persistString == LogWindow.s_GetPersistString())
                    {
                        return _LogWindow;
                    }
                }
                else if (persistString == JobListForm.s_GetPersistString())
                {
                    return _JobListForm;
                }
                else if (persistString == HistoryWindow.s_GetPersistString())
                {
                    return _HistoryWindow;
                }
                else if (persistString == TreeForm.s_GetPersistString())
                {
                    return _TreeForm;
                }
                else if (persistString == PropertyForm.s_GetPersistString())
                {
                    return _PropForm;
                }
                else if (persistString == VehicleControlWindow.s_GetPersistString())
                {
                    return _VehicleControlWindow;
                }
                else if (persistString == LongProfileWindow.s_GetPersistString())
                {
                    return _LongProfileWindow;
                }
                else if (persistString == KpAxisWindow.s_GetPersistString())
                {
                    return _KpAxisWindow;
                }
                else if (persistString == typeof(PointCleaningToolbox).ToString())
                {
                    return _PointCleaningToolbox;
                }
                else if (persistString == typeof(ExternalReferencesView).ToString())
                {
                    return _ExternalReferencesView;
                }
                else if (persistString == typeof(AlarmWindow).ToString())
                {
                    return _AlarmWindow;
                }
                else if (persistString == typeof(RigMoveViewForm).ToString())
                {
                    return _RigMoveViewWindow;
                }
                else if (persistString == typeof(NaviModel.Event.EventingTabletWindow).ToString())
                {
                    return _EventingTablet;
                }
                else if (persistString == typeof(TableForm).ToString())
                {
                    return _TableForm;
                }
                else if (persistString == typeof(NaviModel.Event.EventProperties).ToString())
                {
                    return _EventProperties;
                }
                else if (persistString == typeof(NaviModel.Event.EventTableWindow).ToString())
                {
                    return _EventWindow;
                }
                else if (persistString.StartsWith(MapForm.s_GetPersistString()))
                {
                    // One part creates a new map view node. With two parts, the suffix is tried
                    // first as an integer object id, then as a GUID. Example: the prefix plus
                    // "_12" resolves object 12 from the refmanager.
                    var idxs = persistString.Split('_');
                    if (idxs.Length == 1)
                    {
                        // create new MapView
                        try
                        {
                            // Failures are logged and rethrown, and the outer catch then turns
                            // them into a null result.
                            NM3DViewNode vn = ENMSelectable.CreateAndNotify<NM3DViewNode>();
                            GetDataModel().GetViews().AddChild(vn, true);
                            return vn.getForm();
                        }
                        catch (Exception)
                        {
                            ECrashLog.sLogMessage("Could not create MapView from persistString");
                            throw;
                        }
                    }
                    else if (idxs.Length == 2)
                    {
                        // MapView_%d
                        int oid = 0;
                        if (int.TryParse(idxs[1], out oid))
                        {
                            // The refmanager must be present in Temp here. A missing one throws,
                            // and the outer catch returns null.
                            ENMSelectable.RefManager lh = (ENMSelectable.RefManager)Alvetro.Common.Utils.Temp.get("refmanager", false);
                            ENMSelectable v = lh.getObject(oid);
                            if (v == null) return null;
                           return v.getForm();

                        }

                        Guid uid;
                        if (Guid.TryParse(idxs[1], out uid))
                        {
                            var v = GetDataModel().GetSelectableByGUID(uid);
                            return v?.getForm();
                        }
                    }

                    return null;
                }
                else if (persistString.StartsWith(EProfileForm.s_GetPersistString()))
                {
                    // form profileView_NN

                    var idxs = persistString.Split('_');
                    // Same suffix rules as the map view branch. With no suffix, a new
                    // ECrossProfile is added to the views.
                    if (idxs.Length == 1)
                    {
                        // create new Line
                        var x = new ECrossProfile();
                        GetDataModel().GetViews().AddChild(x, true);
                        return x.getForm();
                    }
                    else if (idxs.Length == 2)
                    {
                        int oid = 0;
                        if (int.TryParse(idxs[1], out oid))
                        {
                            ENMSelectable.RefManager lh = (ENMSelectable.RefManager)Alvetro.Common.Utils.Temp.get("refmanager", false);
                            ENMSelectable v = lh.getObject(oid);
                            if (v == null) return null;
                            return v.getForm();

                        }

                        Guid uid;
                        if(Guid.TryParse(idxs[1], out uid))
                        {
                            var v = GetDataModel().GetSelectableByGUID(uid);
                            return v?.getForm();
                        }
                    }

                    return null;
                }
                else if (persistString.StartsWith(LeftRightIndicatorForm.s_GetPersistString()))
                {
                    // form leftrightview_NN

                    var idxs = persistString.Split('_');
                    // Same suffix rules. With no suffix, a new LeftRightIndicatorNode is added to
                    // the views.
                    if (idxs.Length == 1)
                    {
                        var x = new LeftRightIndicatorNode();
                        GetDataModel().GetViews().AddChild(x, true);
                        return x.getForm();
                    }
                    else if (idxs.Length == 2)
                    {
                        int oid = 0;
                        if (int.TryParse(idxs[1], out oid))
                        {
                            ENMSelectable.RefManager lh = (ENMSelectable.RefManager)Alvetro.Common.Utils.Temp.get("refmanager", false);
                            ENMSelectable v = lh.getObject(oid);
                            if (v == null) return null;
                            return v.getForm();

                        }

                        Guid uid;
                        if(Guid.TryParse(idxs[1], out uid))
                        {
                            var v = GetDataModel().GetSelectableByGUID(uid);
                            return v?.getForm();
                        }
                    }

                    return null;
                }

                // window_%d where %d is the number of the window as spawned by NaviModel
                else if (persistString.StartsWith(GraphForm.s_GetPersistString()))
                {
                    // form graphview_NN

                    var idxs = persistString.Split('_');
                    // Same suffix rules. With no suffix, a new GraphWindowNode is added to the
                    // views.
                    if (idxs.Length == 1)
                    {
                        GraphWindowNode lgw = new GraphWindowNode();
                        GetDataModel().GetViews().AddChild(lgw, true);
                        return lgw.getForm();
                    }
                    else if (idxs.Length == 2)
                    {
                        int oid = 0;
                        if (int.TryParse(idxs[1], out oid))
                        {
                            ENMSelectable.RefManager lh = (ENMSelectable.RefManager)Alvetro.Common.Utils.Temp.get("refmanager", false);
                            ENMSelectable v = lh.getObject(oid);
                            if (v == null) return null;
                            return v.getForm();

                        }

                        Guid uid;
                        if (Guid.TryParse(idxs[1], out uid))
                        {
                            var v = GetDataModel().GetSelectableByGUID(uid);
                            return v?.getForm();
                        }
                    }

                    return null;
                }
                else if (persistString.StartsWith(DataViewForm.s_GetPersistString()))
                {
                    var idxs = persistString.Split('_');
                    // Same suffix rules. With no suffix, a new DataViewWindowNode is added to the
                    // views.
                    if (idxs.Length == 1)
                    {
                        var dvv = new DataViewWindowNode();
                        GetDataModel().GetViews().AddChild(dvv, true);
                        return dvv.getForm();
                    }
                    else if (idxs.Length == 2)
                    {
                        int oid = 0;
                        if (int.TryParse(idxs[1], out oid))
                        {
                            ENMSelectable.RefManager lh = (ENMSelectable.RefManager)Alvetro.Common.Utils.Temp.get("refmanager", false);
                            ENMSelectable v = lh.getObject(oid);
                            if (v == null) return null;
                            return v.getForm();

                        }

                        Guid uid;
                        if (Guid.TryParse(idxs[1], out uid))
                        {
                            var v = GetDataModel().GetSelectableByGUID(uid);
                            return v?.getForm();
                        }
                    }

                    return null;
                }

                #region derived properties saved as window_%d in simplified xml
                // form pangeocontrol_%guid
                else if (persistString.StartsWith("CynetecControlForm_"))
                {
                    var idxs = persistString.Split('_');
                    Guid uid;
                    // Strings with more parts or a suffix that is not a GUID fall through to null.
                    // So does a GUID that does not belong to a CynetecLibrary.
                    if (idxs.Length == 2 && Guid.TryParse(idxs[1], out uid))
                    {
                        // Only the "CynetecControlForm_<guid>" form restores a specific library.
                        // The bare type name further down takes whichever library getSelectable
                        // finds.
                        return (GetDataModel().GetSelectableByGUID(uid) as NaviModel.Cynetec.CynetecLibrary)?.getFormQ();
                    }
                }
                else if (persistString == "NaviModel.Cynetec.CynetecControlForm")
                {
                    return GetDataModel().getSelectable<NaviModel.Cynetec.CynetecLibrary>()?.getFormQ();
                }
                else if (persistString.StartsWith(ImageWindowForm.s_GetPersistString()))
                {
                    return getFormFromOwner(persistString);
                }
                else if (persistString.StartsWith(RouteViewForm.s_GetPersistString()))
                {
                    return getFormFromOwner(persistString);
                }
                else if (persistString.StartsWith(NearestImageForm.s_GetPersistString()))
                {
                    return getFormFromOwner(persistString);
                }
                else if (persistString.StartsWith(AnchorStateControlForm.s_GetPersistString()))
                {
                    return getFormFromOwner(persistString);
                }
                else if (persistString.StartsWith("ViewForm_"))
                {
                    return getFormFromOwner(persistString);
                }
                else if (persistString.StartsWith(NaviModel.Event.NMEventTablet.EventTabletForm.s_GetPersistString()))
                {
                    return getFormFromOwner(persistString);
                }
                else if (persistString == VideoWindow.s_GetPersistString())
                {
                    // The video window comes from VideoWindow.Instance rather than from
                    // m_vViewMenuForms. hideStockForms also leaves it open.
                    return VideoWindow.Instance;
                }

                else if (persistString.StartsWith(VideoForm.s_GetPersistString()))
                {
                    // The video manager's items are matched by name in the static
                    // getFormFromOwner. When no video manager exists, the list is null and so is
                    // the result.
                    var videoManagerItems = GlobalSingleton.DataModel.getVideoManager(false)?.getSelectables<ENMSelectable>() ?? null;
                    return getFormFromOwner(persistString, videoManagerItems);
                }

                else if (persistString.StartsWith(NaviModel.Profiles.ScanSetSelectorForm.s_GetPersistString()))
                {
                    // do not restore
                    return null;
                }
                else if (persistString.StartsWith(AutoControlWindow.s_GetPersistString()))
                {
                     
                        // Returning null leaves these window kinds out of the restored layout.
                        return null;
                }
                else if (persistString.StartsWith(ECBullsEyeForm.s_GetPersistString()))
                {
                    return null; // do nothing.... will be created on project load
                }
                else if (persistString.StartsWith(NaviModel.Tide.TideDataView.s_GetPersistString()))
                {
                    return null;
                }

                #endregion
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Everything after the first '_' is joined back as the owner's name, so names may contain
        /// underscores. Example: "P_Cam_1" looks for a selectable named "Cam_1". The form is
        /// returned only when it exists and is not disposed.
        /// </summary>
        private static EDockForm? getFormFromOwner(string persistString, List<ENMSelectable>? selectables )
        {
            var idxs = persistString.Split('_');
            if (idxs.Length >= 2)
            {
                string[] args = idxs.Skip(1).ToArray();
                string collectedName = string.Join("_", args);

                ENMSelectable v = selectables?.FirstOrDefault(o => o.EModel.Name == collectedName) ?? null;
                if (v == null) return null;
                EDockForm dv = v.getForm();
                if (dv != null && !dv.IsDisposed)
                    return dv;
            }

            return null;
        }

        /// <summary>
        /// For strings with exactly one '_', the suffix is tried first as a refmanager id, then as
        /// a GUID, as in the view branches above.
        /// </summary>
        private EDockForm? getFormFromOwner(string persistString)
        {
            var idxs = persistString.Split('_');
            if (idxs.Length == 2)
            {
                int oid = 0;
                if (int.TryParse(idxs[1], out oid))
                {
                    ENMSelectable.RefManager lh = (ENMSelectable.RefManager)Alvetro.Common.Utils.Temp.get("refmanager", false);
                    ENMSelectable v = lh.getObject(oid);
                    if (v == null) return null;
                    return v.getForm();
                }

                Guid uid;
                if (Guid.TryParse(idxs[1], out uid))
                {
                    var v = GetDataModel().GetSelectableByGUID(uid);
                    return v?.getForm();
                }
            }

            return null;
        }


        /// <summary>
        /// Forwards edits made in the main property grid to the data model. It is wired in
        /// InitializeViews.
        /// </summary>
        private static void propChanged(object s, PropertyValueChangedEventArgs e)
        {
            GlobalSingleton.DataModel.OnPropertyValueChanged(s, e);
        }

        /// <summary>
        /// Creates and populates the dock panel from an xml file.
        /// </summary>
        /// <param name="configFile"></param>
        public void loadWindowConfig(string configFile)
        {
            // Throws away the current dock panel and puts a fresh one in the content panel before
            // loading, so no pane state from the old layout survives. Default windows are shown
            // when the file is missing or fails to load. Views and model are refreshed afterwards.
            try
            {
                closeExistingWindows();

                // create a _new_ dock panel for the views
                _DockPanel = new DockPanel();
                _DockPanel.Theme = new PlainTheme();
                _DockPanel.DocumentStyle = DocumentStyle.DockingSdi;
                _DockPanel.Dock = DockStyle.Fill;
                m_ToolStripContainer.ContentPanel.Controls.Clear();
                m_ToolStripContainer.ContentPanel.Controls.Add(_DockPanel);

                if (loadWindowConfig(_DockPanel, configFile))
                {
                    showDefaultWindows();
                }

                GlobalSingleton.updateAllViews();
                m_DataModel.Refresh();

            }
            catch (System.InvalidOperationException)
            {
                // One retry after 100 ms on InvalidOperationException. This class never sets
                // _retryLoad back to true, so over the form's lifetime only one retry happens, and
                // a second failure rethrows.
                if (_retryLoad)
                {
                    ECrashLog.sLogMessage("4105601007: Could not load window.xml, trying again");
                    Thread.Sleep(100);
                    _retryLoad = false;
                    loadWindowConfig(configFile);
                }
                else
                {
                    ECrashLog.sLogMessage("4105601007: Could not load window.xml second time. bailing...");
                    throw;
                }
            }
        }
        private bool _retryLoad = true;
        /// <summary>
        /// Tries to load the dock panel from file
        /// </summary>
        /// <param name="dockPanel"></param>
        /// <param name="configFile"></param>
        /// <returns>true if the default windows should be shown</returns>
        public bool loadWindowConfig(DockPanel dockPanel, string configFile)
        {
            // Returns true, meaning show the defaults, when configFile is null or missing or when
            // LoadFromXml throws. Exceptions are only logged.
            bool fallback = true;
            try
            {
                if (configFile != null && File.Exists(configFile))
                {
                    dockPanel.LoadFromXml(configFile, GetContentFromPersistString);
                    // loaded, no fallback needed
                    fallback = false;
                }
            }
            catch (Exception e)
            {
                ECrashLog.writeLogLine(e.ToString());
                //ignore may be the case when the configfile doesn't exist
                // or when the file is old and has other content
                // fallback should be true by default
            }
            return fallback;
        }

        /// <summary>
        /// Runs hideStockForms up to 10 times, stopping after a pass in which the open-form count
        /// did not change. Forms whose owner sits in the project tree lose that owner from the tree
        /// and are taken off the close list. All forms still on the list are closed.
        /// </summary>
        void closeExistingWindows()
        {
            var vclose = new List<Form>();
            // keep only renrinix forms open
            for (int i = 0; i < 10; i++)
            {
                if (hideStockForms(vclose) == true)
                {
                    break;
                }
            }
            removeViewOwnersFromProjectTree(vclose);

            vclose.ForEach(x => x.Close());
        }

        private static void removeViewOwnersFromProjectTree(List<Form> vclose)
        {
            // i is decremented after RemoveAt, so the element that moves into slot i is not
            // skipped.
            for (int i = 0; i < vclose.Count; i++)
            {
                EDockForm f = vclose[i] as EDockForm;
                if (f != null)
                {
                    // some references if exist in ProjectTree must be removed
                    ENMSelectable sel = f.getOwner() as ENMSelectable;
                    if (sel != null)
                    {
                        ENMSelectable p = sel.m_Parent as ENMSelectable;
                        if (p != null)
                        {
                            p.RemoveChild(sel, ESelectable.RemoveEvents.TreeUpdate);
                            vclose.RemoveAt(i--);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The main form, the test robot form and the video window are always left alone.
        /// Registered forms are hidden, and all others are collected for closing. Returns true when
        /// Application.OpenForms has as many forms as the snapshot taken at the start of the pass.
        /// </summary>
        private bool hideStockForms(List<Form> vclose)
        {
            var foundopen = getOpenForms();

            foreach (Form frm in foundopen)
            {
                if (frm is MainForm)
                {
                    continue;
                }
                else if (frm is TestRobotForm)
                {
                    continue;
                }
                else if (frm is VideoWindow)
                {
                    continue;
                }

                EDockForm dfrm = frm as EDockForm;
                if (dfrm != null && isInViewMenuList(dfrm))
                {
                    dfrm.Hide();
                }
                else
                {
                    // The same form can be seen on several passes, so it is added only once.
                    if(!vclose.Contains(frm)) vclose.Add(frm);
                }

            }
            // did we close or hide something in this loop
            // ?
            return Application.OpenForms.Count == foundopen.Count;
        }

        List<Form> getOpenForms()
        {
            List<Form> foundopen = new List<Form>();
            foreach (Form frm in Application.OpenForms)
            {
                foundopen.Add(frm);
            }
            return foundopen;
        }

        /// <summary>
        /// utility to check if form is in menu or not for example option forms are not
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        bool isInViewMenuList(Form f)
        {
            // Compares references against the registry filled by GetStaticFormOrCreate.
            foreach (EDockForm ff in m_vViewMenuForms)
            {
                if (f == ff)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called when the main window are loaded to get config, then creates datamodel and
        /// possibly load a project.
        /// </summary>
        void OnFormLoad(object sender, EventArgs e)
        {
            // The window position is restored before the data model and views are created.
            WindowPosition.load(this);
            MainFormInitialize();
        }
       
        /// <summary>
        /// Creates a datamodel and connects it to our gui-components.
        /// </summary>
        protected void MainFormInitialize()
        {
            // note: datamodel now creates initial objects in xml-file if missing on first start
            if (!CreateDataModel(Program.startupProject))
            {
                // A failed model creation has already called onExit inside CreateDataModel, so
                // nothing else is set up here.
                return;
            }

            // The licence check runs only when there is no server user key and the RequireDongle
            // feature is active. Without a valid free server licence or dongle, initialisation
            // stops here and InitializeViews never runs.
            if (GlobalSingleton.DongleServerLicenseKeys.UserKey == null && DataModel.CheckProgramFeature(false, DataModel.programFeatures.RequireDongle))
            {
                DataModel.CheckForDongle();

                // dongle or licence server required
                if (!LicenceCheckout.HasValidFreeServerLicence && !DataModel.HaveValidDongle(null, false))
                {
                    return;
                }

                SoftDongleKey firstServerLicence = null;
                // Across all valid keys, the latest ExpireDate is kept. A later valid server
                // licence replaces an earlier one in firstServerLicence.
                foreach (var k in Alvetro.AlvetroLock.getAllKeys(Application.StartupPath))
                {
                    if (DataModel.HaveValidDongle(k, false))
                    {
                        DongleExpireDate = k.ExpireDate > DongleExpireDate ? k.ExpireDate : DongleExpireDate;
                        var sfk = k as SoftDongleKey;
                        if(sfk != null && sfk.IsServerLicence) firstServerLicence = sfk;
                    }
                }

                // A server licence becomes the current floating licence unless one is already set.
                // Otherwise, if any key had an expiry date, the user is warned when under 2 days
                // remain. For example, 1.5 days left warns and 3 days does not.
                if (firstServerLicence != null)
                {
                    if (LicenceCheckout.CurrentFloatingLicence == null) LicenceCheckout.CurrentFloatingLicence = firstServerLicence;
                }
                else if (DongleExpireDate > DateTime.MinValue)
                {
                    TimeSpan expireTimeSpan = DongleExpireDate - DateTime.Now ;
                    if (expireTimeSpan.TotalDays < 2)
                    {
                        EMessageBox.ShowWarning("Your Licence will soon run out:\nExpire: " + DongleExpireDate.ToString(), "Licence will soon expire");
                    }
                }

                // The dongle is checked again every 10 s on a thread-pool thread.
                Timer dt = new Timer { Interval = 10000 };
                dt.Tick += (sender, args) => {
                    Task.Run(() => {
                        DataModel.CheckForDongle();                        
                    });                                                            
                };
                dt.Start();
            }

            InitializeViews();
        }

        /// <summary>
        /// The part of the load that runs behind the licence check: the project tree, log and property
        /// windows wired to the data model, the alert centre, the workspace (menus, toolbars) and the
        /// start-up windows and parameters.
        /// </summary>
        private void InitializeViews()
        {
            // Tree drag-and-drop rules are delegated to TreeDragHandler. Items are cast to
            // ENMSelectable, so other item types arrive there as null.
            _TreeForm.Tree.itemIsMovable = a => TreeDragHandler.ItemIsMovable(a as ENMSelectable);
            _TreeForm.Tree.canMove = (a, b) => TreeDragHandler.CanMove(a as ENMSelectable, b as ENMSelectable);
            _TreeForm.Tree.move = (a, b) => TreeDragHandler.Move(a as ENMSelectable, b as ENMSelectable);
            
            // Tree and log window events both go to GlobalSingleton.instance.
            _TreeForm.Tree.m_Listener = GlobalSingleton.instance;
            TreeViewStrategy.onOpeningContextMenu = usage.onOpeningContextMenu;
            _LogWindow.m_Listener = GlobalSingleton.instance;

            _PropForm._PropGrid.PropertyValueChanged += propChanged;
            _PropForm.modify = modifydgc;
            

            EAlertCenter.Instance().Initialize();
            // Subscribed before the first GlobalSingleton.LoadWorkspace call. If that call raises
            // OnNewWorkspaceLoaded, menus and toolbars are built for the first workspace too.
            GlobalSingleton.OnNewWorkspaceLoaded += LoadWorkspace;
            string lastWorkspaceFolder = Recent.getString("Selected_WorkspaceFolder", null);
            // An empty or missing recent folder becomes a Workspace built from null.
            GlobalSingleton.LoadWorkspace(new Workspace.Workspace(string.IsNullOrEmpty(lastWorkspaceFolder) ? null : new DirectoryInfo(lastWorkspaceFolder)));

            // The saved layout or the default windows are shown only when no project was named at
            // startup.
            if (Program.startupProject == null)
            {
                showStartupForms();
            }

            // Cleared after the startup work so that the project starts as unmodified, before a
            // startup drop is processed.
            m_DataModel.ProjectDirty = false;
            handleStartupParameters();

            m_DataModel.Refresh();
        }

        /// <summary>
        /// Hook that _PropForm calls on grid content; MultiPropertyBuilder adds the shared
        /// properties.
        /// </summary>
        private void modifydgc(dynamicGridContent dgc)
        {
            MultiPropertyBuilder.addSharedProperties(dgc);
        }

        private void handleStartupParameters()
        {
            // startupDrop is cleared before OnDragDrop, so a second call does not handle the same
            // file again.
            if (Program.startupDrop != null)
            {
                string fn = Program.startupDrop;
                Program.startupDrop = null;
                m_DataModel.OnDragDrop(fn, false);
            }
        }

        /// <summary>
        /// Add some forms to the viewwindowform
        /// </summary>
        void showStartupForms()
        {
            // Loads layout.config from the window layout folder. A missing file, or an XML, IO,
            // invalid-operation or index error while loading, falls back to the default windows.
            // Any other exception type propagates.
            try
            {
                // only config menu controlled forms have config file
                string configFile = DataModel.getWindowLayoutFolder() + "\\layout.config";
                if (!File.Exists(configFile))
                {
                    showDefaultWindows();
                    return;
                }
                _DockPanel.LoadFromXml(configFile, GetContentFromPersistString);

            }
            catch (XmlException e)
            {
                ECrashLog.sLogMessage("6n78j3de:" + e.Message);
                showDefaultWindows();
            }
            catch (InvalidOperationException e)
            {
                ECrashLog.sLogMessage("bbyh53er:" + e.Message);
                showDefaultWindows();
            }
            catch (IndexOutOfRangeException e)
            {
                ECrashLog.sLogMessage("vcfg74k8:" + e.Message);
                showDefaultWindows();
            }
            catch (IOException)
            {
                showDefaultWindows();
            }
        }

        private void showDefaultWindows()
        {
            // A default 3D view is created only if the views node exists and holds no NM3DViewNode
            // yet. With a null views node the comparison is false and nothing is created. A failed
            // creation is logged and rethrown.
            if (GetDataModel().GetViews()?.getSelectables<NM3DViewNode>().Count == 0)
            {
                try
                {
                    NM3DViewNode vn = ENMSelectable.CreateAndNotify<NM3DViewNode>();
                    GetDataModel().GetViews().AddChild(vn, true);
                }
                catch (Exception)
                {
                    ECrashLog.sLogMessage("Could not create default mapView");
                    throw;
                }
            }
            // The tree is docked on the left, with the property window split below it in the same
            // pane, taking 0.45 of the height.
            _TreeForm.Show(_DockPanel,DockState.DockLeft);
            _PropForm.Show(_TreeForm.Pane, DockAlignment.Bottom, 0.45);
        }

        /// <summary>
        /// Runs on the UI thread. The order is: file watchers, toolbars, menus and action settings.
        /// Then the connection, master/remote and error indicators are removed so none from the
        /// previous workspace remain. Last come the icon and DataModel.ApplyWorkspaceSettings.
        /// </summary>
        private void LoadWorkspace()
        {
            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
            {
                WorkspaceFileWatcher();
                CreateToolbars();
                CreateMenues();
                SetupSettings();
                removeNaviPacConnectionStatusInStatusbar();
                removeNaviPacMasterRemoteStatusInStatusbar();
                removeErrorIndicatorInStatusbar();

                this.Icon = getProgramIcon();

                DataModel.ApplyWorkspaceSettings();
            }));
        }


        /// <summary>
        /// Connects only when the NAVIPACCONNECTION workspace setting parses as true, using the
        /// address from recent settings (loopback by default). Convert.ToBoolean throws for strings
        /// other than true or false.
        /// </summary>
        private static void initNaviPacConnection()
        {
            if (Convert.ToBoolean(GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("NAVIPACCONNECTION", "FALSE")))
            {
                string ip = Recent.getString("NAVIPACCONNECTION", "127.0.0.1");
                GlobalSingleton.DataModel.onConnectToNaviPac(ip, 4884);
            }
        }

        /// <summary>
        /// Whenever the workspace's Toolbars or Menus XML changes, the toolbars or menus are
        /// rebuilt on the UI thread.
        /// </summary>
        private void WorkspaceFileWatcher()
        {
            GlobalSingleton.CurrentWorkspace.SetupXmlWatcher<Toolbars>(() => { GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(CreateToolbars)); });
            GlobalSingleton.CurrentWorkspace.SetupXmlWatcher<Menus>(() => { GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(CreateMenues)); });
        }

        /// <summary>
        /// The workspace icon file is used first. A missing setting or an unreadable icon falls
        /// back to the executable's associated icon.
        /// </summary>
        private Icon getProgramIcon()
        {
            string icn = GlobalSingleton.CurrentWorkspace.GetProgramIcon();

            if (icn != null)
            {
                try
                {
                    return new Icon(icn);
                }
                catch (Exception)
                {
                    // just continue with default icon
                }
            }

            return EUtil.ExtractAssociatedIcon(Application.ExecutablePath);
        }

        private void SetupSettings()
        {
            WorkspaceSettings.ActionList.ExecuteActionSettings();
        }

        #region Toolbars
        /// <summary>
        /// Add a Toolbar
        /// </summary>
        /// <param name="toolbar"></param>
        public void AddToolbar(EMenuContainer toolbar)
        {
            // The toolbar helpers work on m_vEToolStrips and the container together, and the two
            // save callbacks are handed on to the toolbars.
            ToolbarTools.addToolbar(toolbar, m_vEToolStrips, m_ToolStripContainer, onSaveToolbarLayoutAsDefault, onSaveToolbarLayoutInSource);
        }
        /// <summary>
        /// Remove a Toolbar
        /// </summary>
        /// <param name="toolbar"></param>
        public void RemoveToolbar(EMenuContainer toolbar)
        {
            ToolbarTools.removeToolbar(toolbar, m_vEToolStrips, m_ToolStripContainer);
        }

        /// <summary>
        /// Create Toolbars from the workspace information.
        /// </summary>
        public void CreateToolbars()
        {
            // Replaces the whole toolbar list from the workspace and applies saved layouts before
            // laying out. Toolbars added earlier through AddToolbar are therefore not carried
            // over.
            m_vEToolStrips = GlobalSingleton.CurrentWorkspace.GetToolbars();
            ToolbarTools.loadlayout(m_vEToolStrips);
            if (newmenu)
            {
                insertMenuToolbar();
            }
            ToolbarTools.LayoutToolStrips(m_ToolStripContainer, m_vEToolStrips, onSaveToolbarLayoutAsDefault, onSaveToolbarLayoutInSource);
        }

        /// <summary>
        /// The single-button menu toolbar goes to the front of the list, so it is laid out before
        /// the workspace toolbars.
        /// </summary>
        private void insertMenuToolbar()
        {
            List<EMenuItem> vii = new List<EMenuItem>();
            vii.Add(EMenuButton.Create(Functions.GetFunction("mainmenu")));
            EMenuContainer emc = new EMenuContainer("Menu Toolbar", "Menu Toolbar", vii);
            emc.Panel = "T";
            m_vEToolStrips.Insert(0, emc);
        }

        public static void s_onNewMenu()
        {
            GlobalSingleton.MF.onToggleNewMenu();
        }

        /// <summary>
        /// Menus are rebuilt before toolbars. CreateMenues empties and hides the strip in new-menu
        /// mode, and CreateToolbars then adds or leaves out the menu toolbar.
        /// </summary>
        private void onToggleNewMenu()
        {
            newmenu = !newmenu;
            setTopMenuVisible(!newmenu);
            CreateMenues();
            CreateToolbars();
        }
        /// <summary>
        /// Popup form of the main menu at the cursor. It is built from the same definitions as the
        /// MenuStrip and coloured the same way.
        /// </summary>
        public void onShowMainMenu()
        {
            var v = m_vEMenuStrips.Select(NaviModel.GUI.GUIConverters.Converter.GetMenu).ToArray();

            ContextMenuStrip s = new ContextMenuStrip();
            s.Items.AddRange(v);
            usage.colormenu(m_MainFormMenu.Name, s.Items);
            s.Show(Cursor.Position);
        }

        public void onSaveToolbarLayoutInProject(ESerializer ser, string toolbarProjectFileTag)
        {
            ToolbarTools.onSaveToolbarLayoutInProject(m_ToolStripContainer, ser, toolbarProjectFileTag);
        }

        public void onSaveToolbarLayoutAsDefault()
        {
            ToolbarTools.onSaveToolbarLayoutAsDefault(m_ToolStripContainer);
        }

        public void onSaveToolbarLayoutInSource()
        {
            ToolbarTools.onSaveToolbarLayoutInSource(m_ToolStripContainer);
        }
        #endregion

        #region Menues
        /// <summary>
        /// Create Menues from workspace information.
        /// </summary>
        private void CreateMenues()
        {
            // Rebuilds the MenuStrip from the workspace menus. In new-menu mode the strip stays
            // empty and hidden. The DEBUG menu is added only for test versions. The handler is
            // removed before it is added, so repeated rebuilds keep exactly one subscription.
            m_vEMenuStrips = GlobalSingleton.CurrentWorkspace.GetMenues();
            m_MainFormMenu.Items.Clear();
            if (newmenu)
            {
                m_MainFormMenu.Hide();
                return;
            }
            var v = m_vEMenuStrips.Select(NaviModel.GUI.GUIConverters.Converter.GetMenu).ToArray();
            m_MainFormMenu.Items.AddRange(v);
            if (DataModel.IsTestVersion())
            {
                addDebugMenu();
            }
            EUtil.fixFont(m_MainFormMenu);
            usage.colormenu(m_MainFormMenu.Name, m_MainFormMenu.Items);

            m_MainFormMenu.MenuActivate -= update_recent_menus;
            m_MainFormMenu.MenuActivate += update_recent_menus;
        }

        /// <summary>
        /// The recent lists are refreshed each time the menu bar is activated.
        /// </summary>
        private void update_recent_menus(object sender, EventArgs e)
        {
            RecentMenu.Update(RecentMenu.RecentMenuTypes.RecentProjects);
            RecentMenu.Update(RecentMenu.RecentMenuTypes.RecentTerrains);
            RecentMenu.Update(RecentMenu.RecentMenuTypes.RecentFolders);
            RecentMenu.Update(RecentMenu.RecentMenuTypes.RecentFiles);
        }

        #region Debug Menu
        private void addDebugMenu()
        {
            ToolStripMenuItem tsmi = new ToolStripMenuItem("DEBUG");
            tsmi.DropDownItemClicked += debugmenu_DropDownItemClicked;
            tsmi.DropDownOpening += debugmenu_DropDownOpening;
            m_MainFormMenu.Items.Add(tsmi);
        }

        /// <summary>
        /// The items are regenerated from the data model each time the menu opens, so they reflect
        /// the model state at that moment.
        /// </summary>
        private void debugmenu_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            tsmi.DropDownItems.Clear();
            m_DataModel.GetContextMenuItems(tsmi.DropDownItems);
            TreeViewStrategy.cleanupToolstripSeparators(tsmi.DropDownItems);
        }

        /// <summary>
        /// The command index counts items but skips separators. Example: for items [A, separator,
        /// B], clicking B gives index 1.
        /// </summary>
        private void debugmenu_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            int idx = 0;
            for (int i = 0; i < tsmi.DropDownItems.Count; i++)
            {
                if (tsmi.DropDownItems[i] is ToolStripSeparator)
                {
                    continue;
                }
                
                if (tsmi.DropDownItems[i] == e.ClickedItem)
                {
                    m_DataModel.OnContextMenuCommand(idx);
                    return;
                }
                idx++;
            }
        }

        #endregion Debug Menu

        #endregion

        /// <summary>
        /// Rebuilds the toolbars, then raises OnToolStripsUpdate if anyone subscribed.
        /// </summary>
        public void ResetToolbars()
        {
            CreateToolbars();
            DataModel.OnToolStripsUpdate?.Invoke();
        }

        /// <summary>
        /// These hide Control.Invoke and BeginInvoke with new, so they apply only to calls made
        /// through a MainForm-typed reference. After exit they return null without running. A form
        /// disposed during the call also yields null instead of an ObjectDisposedException.
        /// </summary>
        public new Object Invoke(Delegate m)
        {
            if (exited)
            {
                return null;
            }
            try
            {
                return base.Invoke(m);
            }
            catch (ObjectDisposedException _)
            {
                // The controll we invoke on was just disposed
                // We failed to prevent the event handler from running after disposal.
                // So cath it here.
                return null;
            }
        }

        public new Object Invoke(Delegate m, Object[] a)
        {
            if (exited)
            {
                return null;
            }
            try
            {
                return base.Invoke(m, a);
            }
            catch (ObjectDisposedException _)
            {
                // The controll we invoke on was just disposed
                // We failed to prevent the event handler from running after disposal.
                // So cath it here.
                return null;
            }
        }

        // Same for BeginInvoke.

        public new Object BeginInvoke(Delegate m)
        {
            if (exited)
            {
                return null;
            }
            try
            {
                return base.BeginInvoke(m);
            }
            catch (ObjectDisposedException _)
            {
                // The controll we invoke on was just disposed
                // We failed to prevent the event handler from running after disposal.
                // So cath it here.
                return null;
            }
        }

        public new Object BeginInvoke(Delegate m, Object[] a)
        {
            if (exited)
            {
                return null;
            }

            try
            {
                return base.BeginInvoke(m, a);
            }
            catch (ObjectDisposedException _)
            {
                // The controll we invoke on was just disposed
                // We failed to prevent the event handler from running after disposal.
                // So cath it here.
                return null;
            }
        }

        /// <summary>
        /// While triggerExitCodeOnClose is set and a model exists, the close is cancelled. The
        /// window position is saved and DataModel is told to run its exit code on the next timer
        /// tick.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (triggerExitCodeOnClose && m_DataModel != null)
            {
                DataModel.runExitCodeOnNextTimer = true;
                e.Cancel = true;
                WindowPosition.save(this);
            }

        }

        /// <summary>
        /// This is called from menu (red cross)
        /// </summary>
        public void onExit()
        {
            // The flag stays set while doExit runs and is cleared only on success, so a refused
            // exit keeps the normal close handling.
            triggerExitCodeOnClose = true;
            if(doExit())
            {
                triggerExitCodeOnClose = false;
                RobotDiagnostics.log("L5436", "onExit Exit");
                Application.Exit();
            }
        }

        /// <summary>
        /// Save all and cleanup
        /// </summary>
        /// <returns></returns>
        private bool doExit()
        {
            // Compared with false, so a missing (null) model still lets exit proceed; only an
            // explicit refusal aborts.
            if (m_DataModel?.Close() == false)
            {
                // *** data didn't allow exit, get out of here ***
                return false;
            }

            // freeze logging. no more logging during exit
            exited = true;

            // From here on, crash reports are discarded.
            ECrashLog.crashEater = (Exception e) => { };

            // notify commandmanager
            GlobalSingleton.CmdManager.stop();

            EMessageBox.MF = null;


            NaviModel.ProjectTree.VideoManager.Reset();

            EAlertCenter.Instance().Uninitialize();

            if (CalibrationForm != null)
            {
                CalibrationForm.Close();
            }

            return true;
        }

        public void onNewProjectFromTemplate()
        {
            onNewProject();

            GetDataModel().onSelectProjectSettings();
        }

        /// <summary>
        /// Perform GUI parts of project reset
        /// </summary>
        public void OnProjectReset(bool cleanRemotes)
        {
            // With create false, only windows that already exist are reset, and none is created
            // just for the reset.
            KpAxisWindow? kp = GetStaticFormOrCreate<KpAxisWindow>(false);
            NaviModel.Event.EventTableWindow? evw = GetStaticFormOrCreate<NaviModel.Event.EventTableWindow>(false);
            var evt = GetStaticFormOrCreate<NaviModel.Event.EventingTabletWindow>(false);
            HistoryWindow? hsw = GetStaticFormOrCreate<HistoryWindow>(false);
            AlarmWindow? aw = GetStaticFormOrCreate<AlarmWindow>(false);
            LongProfileWindow? lpw = GetStaticFormOrCreate<LongProfileWindow>(false);

            kp?.Reset();
            evw?.Reset();
            evt?.NewActiveChild(null);
            hsw?.Reset();
            aw?.Reset();
            lpw?.Reset();

            // Synced objects are removed from remotes only when cleanRemotes is true and the USV
            // workspace setting is on.
            if (cleanRemotes && GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("USV", false))
            {
                SyncRoot.RemoveAllSyncedObjectsFromRemotes(GlobalSingleton.DataModel.getSelectable<EProject>());
            }

            removeErrorIndicatorInStatusbar();
        }

        public void onCreateNewProject()
        {
            // A null result from the wizard means no project was created.
            string projFileNmp = Wizards.StartupWizardHelper.ShowCreateWizard();
            if (projFileNmp == null) return;
            loadproject(projFileNmp);
        }
        public void loadproject(string nmp)
        {
            var x = nmp;
            m_DataModel.OpenProject(x);
        }
        
        /// <summary>
        /// Create a new project
        /// </summary>
        public void onNewProject()
        {
            // Closes the current project, returning if the close is refused, and builds a new data
            // model. It then restores layout.config, rebuilds toolbars, marks the project clean
            // and prints the elapsed milliseconds to the console.
            double before = HiPerfTimer.GetTime_ms(); ;
            if( !m_DataModel.Close())
                return;

            if (!CreateDataModel())
            {
                // *** creation of data model failed, get out of here ***
                return;
            }

            loadWindowConfig(DataModel.getWindowLayoutFolder() + "\\layout.config");

            ResetToolbars();

            m_DataModel.ProjectDirty = false;

            GC.Collect();

            double after = HiPerfTimer.GetTime_ms();

            Console.WriteLine("t=" + (after-before).ToString("F0"));
        }

        public void onNewNaviPacProject(string projectPath, NaviPacConnectionNode connection)
        {
            // The project is saved under projectPath before the connection is added to EProject
            // and set as MyNaviSuitConnectionNode. The save at the end writes it again with the
            // connection in place.
            onNewProject();

            GetDataModel()._ProjectFilePath = projectPath;
            GetDataModel().onSaveProject();

            Vessel.hack_follow_vessel_on_first_message = true;

            GlobalSingleton.DataModel.getSelectable<EProject>().AddChild(connection);
            GetDataModel().MyNaviSuitConnectionNode = connection;
            this.Refresh();

            // update save timestamp
            GetDataModel().onSaveProject();
        }

        public void onNewNaviSuiteProject(string projectPath, EOnline connection)
        {
            GetDataModel()._ProjectFilePath = projectPath;

            // update save timestamp
            GetDataModel().onSaveProject();
        }

        /// <summary>
        /// The new DataModel is not stored here; the rest of the form reaches it through
        /// GlobalSingleton.DataModel. On any exception, the stack trace, any inner trace and, for
        /// type-load failures, each loader exception are logged. An error is then shown and onExit
        /// called before returning false. On success, the registered dock forms are attached.
        /// </summary>
        private bool CreateDataModel(string project = null)
        {
            try
            {
                new DataModel(project);
                SurfaceNames.WriteCleanSurfacesSettings();
            }
            catch (Exception e)
            {
                ECrashLog.sLogMessage("------------");
                ECrashLog.sLogMessage(e.StackTrace);
                ECrashLog.sLogMessage("------------");

                if (e.InnerException != null)
                {
                    ECrashLog.sLogMessage(e.InnerException.StackTrace);
                    ECrashLog.sLogMessage("------------");
                }

                ReflectionTypeLoadException rtle = e as ReflectionTypeLoadException;
                if (rtle != null)
                {
                    Exception[] les = rtle.LoaderExceptions;
                    ECrashLog.sLogMessage("<loaderExceptions>");
                    foreach (Exception le in les)
                    {
                        ECrashLog.sLogMessage("<loaderEx>");
                        ECrashLog.sLogMessage(le.Message);
                        ECrashLog.sLogMessage("::::::::");
                        ECrashLog.sLogMessage(le.StackTrace);
                        ECrashLog.sLogMessage("</loaderEx>");
                    }
                    ECrashLog.sLogMessage("</loaderExceptions>");
                }

                EMessageBox.ShowError("Application is not properly installed!\n\n" + e.Message, "Couldn't create data model");
                onExit();
                // *** failed to create datamodel, get out of here ***
                return false;
            }

            attachViews();
            return true;
        }

        /// <summary>
        /// Bring a form to front
        /// </summary>
        /// <param name="form"></param>
        public void ShowForm(System.Windows.Forms.Form form)
        {
            form.Show(this);
        }

        /// <summary>
        /// Bring a dockform to front
        /// </summary>
        /// <param name="form"></param>
        public void ShowForm(EDockForm form)
        {
            form.Show(_DockPanel);
        }

        /// <summary>
        /// Attach some dockforms to datamodel
        /// </summary>
        private void attachViews()
        {
            // Returns quietly when no model exists. Only registered forms with HideOnClose are
            // attached.
            DataModel dm = m_DataModel;
            if (dm == null)
            {
                // this may happen because not all forms are open at shutdown
                return;
            }

            // Attach the forms to DataModel.
            for (int i = 0; i < m_vViewMenuForms.Count; ++i)
            {
                // add dataform to document list
                EDockForm df = m_vViewMenuForms[i];
                if (df != null && df.HideOnClose)
                {
                    dm.Attach(df);
                }
            }
        }

        /// <summary>
        /// Allows floating and the four side dock areas, but not the document area. ShowHint is the
        /// state the dock library uses when the form is shown without an explicit one.
        /// </summary>
        internal static void setDocking(EDockForm f, DockState prefered)
        {
            f.DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom;
            // indication when draggin over dockspaces
            f.ShowHint = prefered;
        }

        // store as jpg and provide worldfile also
        public void createScreenShot(string fn, bool showMessage = true)
        {
            // Rendering is delegated to the current map view. QQ is then called back with the
            // saved file name and the image size.
            GlobalSingleton.currentMapView.createScreenShot(fn, new QQ(showMessage));
        }

        /// <summary>
        /// After the image is saved, writes a world file from the camera's 2D corners. The pixel
        /// size is the length of the edge from corner 0 to corner 1 divided by the image width, and
        /// the rotation is that edge's angle. The reference point is the midpoint of corners 0 and
        /// 2 scaled by 0.01. Example: corners (0,0), (1000,0), (1000,500) and w = 500 give a pixel
        /// size of 2 and a point of (5, 2.5). With no corners, no world file is written.
        /// </summary>
        private class QQ : OpenGLWinFormsControl.IScreenShotHandler
        {
            private bool showMessage;

            public QQ(bool showMessage)
            {
                this.showMessage = showMessage;
            }

            public void onScreenShotSaved(string fn, int w, int h)
            {
                EVector2D[] v = GlobalSingleton.glp.Camera.corners2D();
                if (v != null)
                {
                    EVector2D d = v[1] - v[0];
                    EVector2D cc = (v[0] + v[2]) / 2 * 0.01;
                    double ccw = d.anglexDEG();
                    double pixSize = d.len() / w;

                    new WorldFileWriter().writeWorldFile(fn, cc, ccw, pixSize, w, h);
                }

                if (showMessage)
                {
                    if (v == null)
                    {
                        EUtil.showFileReadyMessage(fn, "Screenshot created", false, true, "To create a georeferenced screenshot, switch to 2D mode before creating the screenshot", Alvetro.Utils.MessageIcon.Warning);
                    }
                    else
                    {
                        EUtil.showFileReadyMessage(fn, "Geo referenced image created", false, true);
                    }
                }
            }
        }

        public void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
        }

        public delegate void NotifyDelegate(ENMSelectable.NotificationType nEvent, object o);

        private delegate void vdel();

        /// <summary>
        /// A visible log window just gets focus. Otherwise toggleForm shows it, which also removes
        /// the ERROR item.
        /// </summary>
        public void showLogWindow()
        {
            var f = _LogWindow;
            if (f.Visible)
            {
                f.Focus();
                return;
            }
            toggleForm(f);
        }

        /// <summary>
        /// handle secondary views. these needs to
        /// follow their parents visibility
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="secondaryForm"></param>
        /// <param name="secondaryCaption"></param>
        public static void handleSecondaryViewVisibility(ENMSelectable owner, EDockForm secondaryForm, string secondaryCaption)
        {
            // Needs both forms and the owner's primary form, and the caption is updated before the
            // primary form is checked. Each of the three blocks below has its own DirtyCheck key
            // on secondaryForm, so it acts only when its watched flag changed since the previous
            // call.
            if (secondaryForm == null)
            {
                return;
            }
            if (owner == null)
            {
                return;
            }
            // update caption
            secondaryForm.Text = owner.GetLabel() + " - " + secondaryCaption;

            EDockForm primaryForm = owner.getForm();
            if (primaryForm == null)
            {
                return;
            }

            bool ownerVisible = owner.m_bVisible;
            bool primaryVisible = primaryForm.Visible;
            bool secondaryVisible = secondaryForm.Visible;

            // bring the secondary form to front in its pane when the primary form becomes visible
            if (Alvetro.Common.Utils.DirtyCheck.begin(secondaryForm, "profile_visible").add(primaryVisible).isDirty())
            {
                // When the primary becomes visible, the secondary is made the active content of
                // its own pane. This is skipped when the secondary is hidden or both share a
                // parent.
                if (primaryVisible && secondaryForm.DockState != DockState.Hidden && primaryForm.Parent != secondaryForm.Parent)
                {
                    DockPane pane = secondaryForm.Parent as DockPane;
                    if (pane != null)
                    {
                        pane.ActiveContent = secondaryForm;
                    }
                }
            }

            // bring the primary form to front in its pane when the secondary form becomes visible
            if (Alvetro.Common.Utils.DirtyCheck.begin(secondaryForm, "selector_visible").add(secondaryVisible).isDirty())
            {
                // When the secondary becomes visible, the primary is made active in its own pane.
                // Errors from the dock library are ignored.
                if (secondaryVisible && primaryForm.Parent != secondaryForm.Parent)
                {
                    DockPane pane = primaryForm.Parent as DockPane;
                    if (pane != null)
                    {
                        try
                        {
                            pane.ActiveContent = primaryForm;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // keep visibility in sync with the owner
            if (Alvetro.Common.Utils.DirtyCheck.begin(secondaryForm, "scanselectwindowvisible").add(ownerVisible).isDirty())
            {
                // Show and Hide follow owner.m_bVisible, and only when that value changed.
                if (ownerVisible)
                {
                    secondaryForm.Show();
                }
                else
                {
                    secondaryForm.Hide();
                }
            }
        }

        public void ShowContextMenu(EContextMenuStrip menuStrip, Point showPosition)
        {
            // Converts the EContextMenuStrip into a WinForms ContextMenuStrip and shows it at the
            // given screen point.
            ContextMenuStrip msMenuStrip = Converter.GetContextMenu(menuStrip);
            msMenuStrip.Show(showPosition);
        }


        internal void invalidateToolbars()
        {
            // Repaints every control in the top toolbar panel, each treated as a ToolStrip.
            foreach (var o in m_ToolStripContainer.TopToolStripPanel.Controls)
            {
                (o as ToolStrip).Invalidate();
            }
        }

        internal void remake_menus()
        {
            CreateMenues();
        }

        /// <summary>
        /// Exposes the VisualStyler component created in InitializeComponent.
        /// </summary>
        public SkinSoft.VisualStyler.VisualStyler styler {
            get
            {
                return visualStyler1;
            }
        }

        public void onWorkspaceEditor()
        {
            WorkspaceEditorModel.s_onWorkspaceEditor(null);
        }

        public void onWorkspaceDesigner()
        {
            WorkspaceEditorModel.s_onWorkspaceDesigner(null);
        }

        /// <summary>
        /// Wired in InitializeComponent to a double click on the job label in the status bar. It
        /// opens or closes the job list.
        /// </summary>
        private void ToolStripJob_DoubleClick(object sender, EventArgs e)
        {
            GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._JobListForm);
        }
    }
}
