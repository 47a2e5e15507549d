/*
 * Holds application-wide state behind static accessors: the data model, main form, current map
 * view, workspace, options and background command manager. Worker code reaches the UI through
 * MF_Invoke, MF_BeginInvoke and invoke, which differ in what they do when no main form exists.
 * Logging always goes to the crash log, and to the log window once one exists. Robot-test lines
 * are added only while a test robot form is open or the build is a test version. Camera helpers
 * mostly return defaults when there is no view, and projects are created from templates by copying
 * them and regenerating GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Resources;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static Alvetro.AlvetroLock;
using Alvetro.GDAL;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using Newtonsoft.Json;
using NaviModel.GUI.Menu;
using NaviModel.Logging;
using NaviModel.Workspace;
using NaviModel.ProjectStyles;
using PhotogrammetryUtils;
using Microsoft.Extensions.Logging;

namespace NaviModel;

/// <summary>
///     Class is singleton.
///     There exists only one unique instance of the GlobalSingleton class in the project.
/// </summary>
public class GlobalSingleton : IDisposable, TreeViewStrategy.Listener, LogWindow.Listener
{
    /// <summary>
    /// Raised as the last step of LoadWorkspace, after the workspace and its filter hooks are in
    /// place.
    /// </summary>
    public static NewWorkspaceLoaded OnNewWorkspaceLoaded;

    private static readonly GlobalSingleton _uniqueInstance = new();

    /// <summary>
    /// Static initializers run in textual order, so this instance is built last and its constructor
    /// is the one that leaves its command manager in ECmdManager.GlobalManager; every static
    /// accessor below reads this instance.
    /// </summary>
    private static GlobalSingleton uniqueInstance { get; } = new();

    public static ECmdManager CmdManager => uniqueInstance._cmdManager;

    public static RenriNixApplication RenriNixApplication { get; private set; } = null;

    private DataModel _dataModel;
    private Workspace.Workspace m_CurrentWorkspace;
    /// <summary>
    /// The setter takes a lock on the instance, while the getter reads without a lock after calling
    /// EUtil.assertmain.
    /// </summary>
    public static DataModel DataModel
    {
        get
        {
            EUtil.assertmain();
            return uniqueInstance._dataModel;
        }
        set
        {
            lock (uniqueInstance)
                uniqueInstance._dataModel = value;
        }
    }

    public static bool DeprecatedOptionsEnabled { get; set; }
    /// <summary>
    /// Builds a new array on each access.
    /// </summary>
    public static string[] DeprecatedOptions => new[]
    {
        "DTM -> LAS/Z (*.las/z)..."
    };

    /// <summary>
    /// Joins the options into lines, each prefixed by + when enabled or - when not, with no
    /// trailing newline; for the one current option and true the result is "+ DTM -&gt; LAS/Z
    /// (*.las/z)...".
    /// </summary>
    public static string GetDeprecatedOptions_string(bool optionsEnabled)
    {
        var prefix = optionsEnabled ? "+" : "-";
        var retval = "";
        if (DeprecatedOptions == null) return retval;
        for (var no = 0; no < DeprecatedOptions.Length; no++)
        {
            retval += prefix + " " + DeprecatedOptions[no];
            if (no < DeprecatedOptions.Length - 1)
                retval += "\n";
        }

        return retval;
    }

    /// <summary>
    /// Falls back to 2 decimals when no data model or settings are loaded; the two properties after
    /// it read the chain directly and need a loaded data model.
    /// </summary>
    public static int numDecimals => DataModel?.projectSettings?.generalSettings?.numDecimals ?? 2;
    public static int outlineWidth => DataModel.projectSettings.generalSettings.outlineWidth;
    public static Color outlineColor => DataModel.projectSettings.generalSettings.outlineColor;

    public static LiveDataHandler LiveDataHandler => DataModel.LiveDataHandler;

    /// <summary>
    /// The pool size comes from the stored NumberOfParallelJobs value and defaults to the manager's
    /// own default pool size.
    /// </summary>
    private ECmdManager _cmdManager =
        new("JOB_MANAGER", Recent.getInt("NumberOfParallelJobs", ECmdManager.defaultPoolSize()));

    /// <summary>
    /// Registers this manager as the process-wide one and routes its job execution log through
    /// cmdManagerLog.
    /// </summary>
    private GlobalSingleton()
    {
        ECmdManager.GlobalManager = _cmdManager;
        _cmdManager.m_bLogJobExecution = true;
        _cmdManager.executeLog = cmdManagerLog;
    }

    /// <summary>
    /// A weak reference, so keeping the current view here does not keep a closed view alive;
    /// currentMapView then returns null.
    /// </summary>
    private static WeakReference _mv = new(null);
    /// <summary>
    /// Null when there is no main form or no live current view, and most camera helpers below treat
    /// that as nothing to do.
    /// </summary>
    public static GLParameters glp => MF == null ? null : currentMapView?.GlParam;

    /// <summary>The distance from the lidar sensor to a point given relative to it.</summary>
    public static double MeasureTo(NaviModel.Pictures.Vector3D relativeToSensor) => relativeToSensor.Length;

    public static MapView3D currentMapView
    {
        get => _mv.Target as MapView3D;
        set => _mv = new WeakReference(value);
    }

    /// <summary>
    /// Only sets a flag on the data model, and the redraw happens wherever that flag is read; the
    /// overload below instead marks one object dirty and does nothing without a data model.
    /// </summary>
    public static void updateAllViews()
    {
        DataModel.m_bViewUpdate = true;
    }

    public static void updateAllViews(ENMSelectable dirtyObject)
    {
        DataModel?.markDirty(dirtyObject);
    }

    public static void updateCurrentView()
    {
        glp?.updateView();
    }

    /// <summary>
    /// The getter creates an empty workspace on first use, so it never returns null. The setter
    /// removes the old workspace's file watchers before replacing it and stores the new folder path
    /// in the recent settings; value must not be null.
    /// </summary>
    public static Workspace.Workspace CurrentWorkspace
    {
        get => uniqueInstance.m_CurrentWorkspace ??= new Workspace.Workspace(null);
        private set
        {
            if (uniqueInstance == null)
                return;
            lock (uniqueInstance)
            {
                uniqueInstance.m_CurrentWorkspace?.RemoveFileWatchers();
                uniqueInstance.m_CurrentWorkspace = value;
                Recent.setString("Selected_WorkspaceFolder", value.Folder?.FullName);
            }
        }
    }

    /// <summary>
    /// The workspace is set first because the three filter hooks are read from CurrentWorkspace.
    /// The main form must exist, and subscribers to OnNewWorkspaceLoaded run last.
    /// </summary>
    public static void LoadWorkspace(Workspace.Workspace workspace)
    {
        CurrentWorkspace = workspace;
        EMessageBox.HideButtonFunction = CurrentWorkspace.DisplayMessageBoxButtons;
        TreeViewStrategy.FilterFunction = CurrentWorkspace.ContextMenuFilter;
        PropertyForm.FilterFunction = CurrentWorkspace.PropertyGridFilter;
        MF.ShowIcon = true;
        OnNewWorkspaceLoaded?.Invoke();
    }

    public static MainForm MF
    {
        get => uniqueInstance._mainForm;
        set
        {
            lock (uniqueInstance)
                uniqueInstance._mainForm = value;
        }
    }

    private MainForm _mainForm;

    /// <summary>
    /// False when no main form exists, so callers then run their code directly.
    /// </summary>
    public static bool MF_InvokeRequired
    {
        get
        {
            var mf = MF;
            if (mf == null) return false;
            return mf.InvokeRequired;
        }
    }

    public delegate void voidDel();

    /// <summary>
    /// A null method is ignored rather than passed on.
    /// </summary>
    public static void MF_Invoke(voidDel method)
    {
        if (method == null) return;
        MF_Invoke(method, Array.Empty<object>());
    }

    public static void MF_BeginInvoke(voidDel method)
    {
        if (method == null) return;
        MF_BeginInvoke(method, Array.Empty<object>());
    }

    #region Invokation_ExtraParam

    /// <summary>
    /// Without a main form the method runs directly on the calling thread, and with a disposed form
    /// it is dropped; otherwise it runs on the UI thread and this call waits for it.
    /// </summary>
    public static void MF_Invoke(Delegate method, params object[] p)
    {
        var mf = MF;
        if (mf == null)
        {
            method.DynamicInvoke(p);
            return;
        }

        if (mf.IsDisposed) return;
        if (mf.InvokeRequired)
            mf.Invoke(method, p);
        else
            method.DynamicInvoke(p);
    }

    /// <summary>
    /// Follows the same rules as MF_Invoke, but marshals with BeginInvoke so the caller does not
    /// wait; without a main form it still runs synchronously.
    /// </summary>
    private static void MF_BeginInvoke(Delegate method, params object[] p)
    {
        var mf = MF;
        if (mf == null)
        {
            method.DynamicInvoke(p);
            return;
        }

        if (mf.IsDisposed) return;
        if (mf.InvokeRequired)
            mf.BeginInvoke(method, p);
        else
            method.DynamicInvoke(p);
    }

    #endregion
    #region NaviModelOptions
    /// <summary>
    /// Loaded from program data on first read; setting null makes the next read load it again.
    /// </summary>
    public static NaviModelOptions NaviModelOptions
    {
        get
        {
            EUtil.assertmain();
            m_NMOptions ??= NaviModel.NaviModelOptions.FromProgramData();
            return m_NMOptions;
        }
        set => m_NMOptions = value;
    }

    private static NaviModelOptions m_NMOptions = null;

    #endregion

    public static GlobalSingleton instance => uniqueInstance;

    /// <summary>
    /// Background command that calls method with args and the progress callback. endMethod is not
    /// run here; endHandler runs it once the command manager reports completion.
    /// </summary>
    private class simpleWorker: Command
    {
        private readonly simpleCommand method;
        public object args;
        public simpleDel endMethod;

        public simpleWorker(string name, simpleCommand method, simpleDel endMethod, object args) : base(name)
        {
            this.method = method;
            this.args = args;
            this.endMethod = endMethod;
        }

        public override void Execute()
        {
            method?.Invoke(args, OnProgressChanged);
        }
    }

    public delegate void simpleDel(object o);

    public static Color getTargetCursorColor()
    {
        return NaviModelOptions.GetGeneralSettings().targetColor;
    }

    public static Color getMouseCursorColor()
    {
        return NaviModelOptions.GetGeneralSettings().mouseCursorColor;
    }

    /// <summary>
    /// Job log lines are dropped until a data model exists.
    /// </summary>
    private void cmdManagerLog(string s)
    {
        if (DataModel == null) return;
        LogMessage(s);
    }

    #region CleanUp

    /// <summary>
    /// CleanUp releases nothing; Dispose only suppresses this finalizer.
    /// </summary>
    ~GlobalSingleton()
    {
        CleanUp(false);
    }

    // Implement IDisposable.
    // Do not make this method virtual.
    // A derived class should not be able to override this method.
    private void CleanUp(bool CalledFromDispose)
    {
        if (CalledFromDispose) GC.SuppressFinalize(this);
    }

    // Do not make this method virtual.
    // A derived class should not be able to override this method.
    public void Dispose()
    {
        // Pass true in the CalledFromDispose parameter.
        CleanUp(true);
    }

    #endregion

    #region Robot Testing

    // Log methods for use in Robot Tests

    internal static void LogRobotClick(string s)
    {
        if (!LogForRobot()) return;
        LogRobotMessage("Click\t\t" + s);
    }

    public static void LogRobotSetText(string boxname, string text)
    {
        if (!LogForRobot()) return;
        LogRobotMessage("SetText\t\t" + boxname + " = " + text);
    }

    /// <summary>
    /// Writes a three-line script step: the dialog, with only the file name kept under a temp
    /// placeholder folder, then the OK click, then a comparison of the output folder against the
    /// reference folder.
    /// </summary>
    internal static void LogRobotSaveFileDialog(string fn)
    {
        if (!LogForRobot()) return;
        LogRobotMessage("SaveFormDialog\t{LOCALTEMP}\\somefolder\\" + Path.GetFileName(fn));
        LogRobotMessage("Click\t\t\tOK");
        LogRobotMessage("CompareDirs\t\t({SCRIPTFOLDER}\\reference) ({LOCALTEMP}\\output)");
    }

    public static void LogRobotContextClick(ENMSelectable sel, string sMenuText)
    {
        if (!LogForRobot()) return;
        LogRobotMessage("RightClick\t\t(" + sel.GetTreePath_withoutbuggyendingslash() + ")(" + sMenuText + ")");
    }

    /// <summary>
    /// Main menu paths become a |-joined chain. For example, "[m_MainFormMenu] -&gt; [File] -&gt;
    /// [Open]" has its 21-character prefix cut to give "File] -&gt; [Open]", and then becomes
    /// "File|Open". Other paths log only their last level, so "[Tree] -&gt; [Export]" logs
    /// "Export".
    /// </summary>
    public static void LogRobotMenuClick(string s)
    {
        if (!LogForRobot()) return;
        if (s.StartsWith("[m_MainFormMenu] -> ["))
        {
            var menuLevels = s.Substring(21).Replace("] -> [", "|").TrimEnd(new[] {']'})
                .Split(new[] {'|'});
            var what = "Click\t\t";
            for (var no = 0; no < menuLevels.Length; no++)
            {
                if (no > 0) what = what + "|";
                what = what + menuLevels[no];
            }

            LogRobotMessage(what);
        }
        else
        {
            var fn = s.Replace(" -> ", "|").Split(new[] {'|'}).Last().Trim(new[] {'[', ']'});

            LogRobotMessage("Click\t\t" + fn);
        }
    }

    public static void LogRobotDrop(string[] files)
    {
        if (!LogForRobot()) return;
        // Only the first dropped file is recorded, under the test data placeholder folder.
        if (files == null || files.Length == 0) return;
        LogRobotMessage("Drop\t\t{SCRIPTFOLDER}\\testdata\\" + Path.GetFileName(files[0]));
    }

    /// <summary>
    /// Robot lines carry a {ROBOT} prefix and are lost when there is no log window.
    /// </summary>
    private static void LogRobotMessage(string s)
    {
        if (MF?._LogWindow == null) return;
        MF._LogWindow.LogMessage("{ROBOT}" + s);
    }

    /// <summary>
    /// The open-form check runs first, so DataModel is only consulted when no test robot form is
    /// open.
    /// </summary>
    private static bool LogForRobot()
    {
        return Application.OpenForms.OfType<TestRobotForm>().Any() || DataModel.IsTestVersion();
    }

    #endregion

    public static void LogClick(string controlName)
    {
        LogMessage("Click\t\t" + controlName);
    }

    /// <summary>
    /// The crash log always gets the message; the log window gets it only once the main form has
    /// one.
    /// </summary>
    public static void LogMessage(string s)
    {
        ECrashLog.sLogMessage(s);

        if (MF?._LogWindow == null) return;

        MF._LogWindow.LogMessage(s);
    }

    /// <summary>
    /// The status bar change is queued with invoke, so it is skipped when there is no live main
    /// form.
    /// </summary>
    public static void LogError(string s)
    {
        ECrashLog.sLogMessage(s);
        MF?._LogWindow?.LogError(s);
        invoke(() => MF.setStatusBarImage("ERROR", "status_yellow", "Errors encountered, open logwindow for details"));
    }

    /// <summary>
    /// Builds a new logger at Information level on every call; nothing is cached.
    /// </summary>
    public static ILogger CreateLogger(string categoryName)
    {
        var eCoreLogCfg = new RenriNixLoggerConfiguration()
        {
            LogLevel = LogLevel.Information,
        };

        return new RenriNixLogger(categoryName, eCoreLogCfg);
    }

    /// <summary>
    /// Subscribes endHandler so that endMethod, if one is given, is posted to the UI thread with
    /// args after the command completes.
    /// </summary>
    public static Command addCommand(string text, simpleCommand method, simpleDel endMethod, object args)
    {
        var smplCmd = new simpleWorker(text, method, endMethod, args);
        smplCmd.CommandCompleted += endHandler;
        CmdManager.AddCommand(smplCmd);
        return smplCmd;
    }

    /// <summary>
    /// Posts the callback asynchronously with BeginInvoke. It is skipped when the main form is
    /// missing or disposed at completion time, or when there is no endMethod.
    /// </summary>
    private static void endHandler(Command cmd, object ob)
    {
        var smplCmd = (simpleWorker) cmd;
        var mf = MF;
        if (mf == null) return;
        if (mf.IsDisposed) return;
        if (smplCmd.endMethod == null) return;
        mf.BeginInvoke(smplCmd.endMethod.Invoke, smplCmd.args);
    }

    /// <summary>
    /// Goes straight to the command manager, so no end callback is attached.
    /// </summary>
    public static Command addCommand(string text, simpleCommand method, object args)
    {
        return CmdManager.Add(text, method, args);
    }

    /// <summary>Queues method as a background command, with no args.</summary>
    public static Command addCommand(string text, simpleCommand method)
    {
        return addCommand(text, method, null);
    }

    /// <summary>
    /// Unlike MF_BeginInvoke, these overloads drop the call when there is no live main form instead
    /// of running it directly, and they never wait.
    /// </summary>
    public static void invoke(simpleDel method, object args)
    {
        var mf = MF;
        if (mf == null) return;
        if (mf.IsDisposed) return;
        mf.BeginInvoke(method, args);
    }

    public static void invoke(voidDel method)
    {
        var mf = MF;
        if (mf == null) return;
        if (mf.IsDisposed) return;
        mf.BeginInvoke(method);
    }

    /// <summary>
    /// Listener callbacks are forwarded to the data model; a tree item that is not an ENMSelectable
    /// arrives there as null.
    /// </summary>
    public void OnPreContextMenuClick(ITreeItem item, string sText, int nIndex)
    {
        DataModel.OnPreContextMenuClick(item as ENMSelectable, sText);
    }

    public void OnTreeContextPerformed()
    {
        DataModel.OnTreeContextPerformed();
    }

    public void OnLogWindowUserCommand(string s)
    {
        DataModel.OnLogWindowUserCommand(s);
    }

    /// <summary>
    ///     Gently move in the current view to box, center it in the view
    /// </summary>
    /// <param name="bb"></param>
    public static void ZoomTo(EBoundingBox bb)
    {
        // Logs a coded message and returns when there is no current view.
        if (glp == null)
        {
            LogMessage("U7432 no glparameters");
            return;
        }

        glp.Camera.ZoomTo(bb);
        ENMSelectable.logMovedTo(glp.Camera);
    }

    public static void setCameraTarget(EVector3D pos_cm)
    {
        if (glp == null) return;
        glp.Camera.SetTarget(pos_cm);
    }

    /// <summary>
    /// Returns 0 when there is no view or camera.
    /// </summary>
    public static double getTargetViewWidth_m()
    {
        var cam = glp?.Camera;
        if (cam == null) return 0;
        return cam.screenWidth_m;
    }

    /// <summary>
    /// Returns defaultPosition, which may be null, when there is no view or camera.
    /// </summary>
    public static EVector3D getTargetENZ_cm(EVector3D defaultPosition = null)
    {
        var glParameters = glp;
        if (glParameters == null) 
            return defaultPosition;
        var eCamera = glParameters.Camera;
        return eCamera == null
            ? defaultPosition
            : eCamera.TargetENZ_cm;
    }

    /// <summary>
    /// Scales centimetres to metres, so (12345, 678, 90) cm becomes (123.45, 6.78, 0.9) m; null
    /// passes through.
    /// </summary>
    public static EVector3D getTargetENZ_m(EVector3D defaultPosition = null)
    {
        var v = getTargetENZ_cm(defaultPosition);
        if (v == null) return null;
        return v * 0.01;
    }

    public static void gotokp(double kp)
    {
        if (glp == null) return;
        var trackpos = getConvenientPositionForKP_cm(kp);
        glp.Camera.SetTarget(trackpos);
    }

    /// <summary>
    /// KpToPosition gives metres, so the track point is scaled by 100 into centimetres before the
    /// survey lookup. If GetFastZInterpolated returns int.MinValue, the track's own z is kept.
    /// Without a survey, the scaled track point is returned as it is.
    /// </summary>
    public static EVector3D getConvenientPositionForKP_cm(double kp)
    {
        if (glp == null) return null;
        var track = DataModel.KpToPosition(kp);
        if (track == null) return null;
        track = track * 100; //cm
        var sv = DataModel.GetSurvey();
        if (sv == null)
            return track;

        var z = sv.GetFastZInterpolated(track.x, track.y);
        if (z != int.MinValue) track.z = z;
        return track;
    }

    public static bool getPositiveUp(bool defaultValue)
    {
        var glParameters = glp;
        if (glParameters == null) return defaultValue;
        var eCamera = glParameters.Camera;
        return eCamera == null ? defaultValue : eCamera.PositiveUp;
    }

    public static bool InvokeRequired
    {
        get
        {
            var mf = MF;
            if (mf == null) return false;
            return mf.InvokeRequired;
        }
    }

    /// <summary>
    /// Copies the template folder, renames the project in the Project file, then replaces every
    /// GUID with a fresh one. The XML project file is processed first because it builds the
    /// old-to-new map that the settings file and camera setup file then reuse, so references
    /// between them stay consistent. The settings path uses the style of the currently loaded data
    /// model and that file must exist, while the camera setup file is optional.
    /// </summary>
    public static void CreateProjectFromTemplate(string templateDirectory, string newProjectDirectory)
    {
        var newProjectName = Path.GetFileName(newProjectDirectory);
        // Copy template files including referenced files
        EUtil.copy(templateDirectory + "\\.", newProjectDirectory);
        var projectExtension = RenriNixApplication.GetProjectExtension();

        // Update the project name in the new project
        var projectFilePath = $"{newProjectDirectory}\\Project{projectExtension}";
        var projectXDoc = XDocument.Load(projectFilePath);
        projectXDoc.Root.Element("NAME").Value = newProjectName;

        // Update the GUIDs in the new project while keeping references
        var guidChanges = new Dictionary<string, string>();
        UpdateGUIDs(projectXDoc, guidChanges);
        projectXDoc.Save(projectFilePath);

        var style = DataModel.ProjectStyle;
        // Update the GUIDs in the setting files, e.g. Target.xss
        UpdateGUIDs(
            Path.Combine(newProjectDirectory, @"Project", style.GetSettingsFolderName(),
                style.GetWindowsFileNameWithExt()), guidChanges);

        // Update GUIDs in the camera setup file
        var cameraSetupPath = Path.Combine(newProjectDirectory, @"Project", ProjectTree.VideoManager.savefolder, "CameraSetup.txt");
        if (File.Exists(cameraSetupPath))
            UpdateGUIDs(cameraSetupPath, guidChanges);
    }

    /// <summary>
    /// A GUID seen again reuses its new value from guidChanges, so duplicates stay equal. Each
    /// replacement covers every text node in the document that contains the old GUID, not only GUID
    /// elements.
    /// </summary>
    private static void UpdateGUIDs(XDocument xDoc, Dictionary<string, string> guidChanges)
    {
        foreach (var xItem in xDoc.Root.Descendants("GUID"))
        {
            var oldGuid = xItem.Value;
            string newGuid;
            if (guidChanges.ContainsKey(oldGuid))
                newGuid = guidChanges[oldGuid];
            else
            {
                newGuid = Guid.NewGuid().ToString();
                guidChanges.Add(oldGuid, newGuid);
            }

            var allDescXText = xDoc.Root.DescendantNodes().OfType<XText>();
            var xTextWithOldGuid = allDescXText.Where(x => x.Value.Contains(oldGuid));
            foreach (var xTextNode in xTextWithOldGuid)
                xTextNode.Value = xTextNode.Value.Replace(oldGuid, newGuid);
        }
    }

    /// <summary>
    /// Only GUIDs already in guidChanges are replaced, one key after another, and the file is
    /// rewritten as UTF-16.
    /// </summary>
    private static void UpdateGUIDs(string path, Dictionary<string, string> guidChanges)
    {
        var filetext = File.ReadAllText(path);
        var newfiletext = guidChanges.Aggregate(filetext, (current, value) => current.Replace(value.Key, value.Value));
        File.WriteAllText(path, newfiletext, System.Text.Encoding.Unicode);
    }

    public static void SetStartupProgram(RenriNixApplication program)
    {
        RenriNixApplication = program;
    }

    public static void ResetStartupProgram()
    {
        RenriNixApplication = null;
    }

    public delegate void NewWorkspaceLoaded();

    /// <summary>
    /// Returns -1 when the camera is positive up and 1 otherwise, including when there is no
    /// camera.
    /// </summary>
    internal static double getPositiveUpScale()
    {
        var cam = glp?.Camera; 
        return cam != null && cam.PositiveUp ? -1 : 1;
    }

    public static SkinPalette getSkinColors(int skinid = -1)
    {
        return SkinPalette.getPaletteQ(translate(skinid));
    }

    /// <summary>
    /// An explicit id wins, then the global skin id, then 1 for the Light theme, and otherwise 0.
    /// </summary>
    private static int translate(int skinid)
    {
        if (skinid != -1) return skinid;
        if (GlobalSkin.skinid != -1) return GlobalSkin.skinid;
        if (ThemeManager.current.name == "Light") return 1;
        return 0;
    }

    public static void assertmainthread()
    {
    }

    public static class DongleServerLicenseKeys
    {
        public static key UserKey;
        public static key ProducerKey;
    }
}
