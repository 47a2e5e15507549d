/*
 * Runs lines typed into the log window and holds a set of DataModel helpers.
 * OnLogWindowUserCommand splits off the first word, answers the built-in "?" help forms itself,
 * then hands other commands to logWindowCommand and finally tries the calculator. GetSavePath
 * builds file names under the project data folder, sanitised and made unique against a
 * project-wide list of names already given out, and the relative/absolute path helpers convert
 * against the project folder. Other members move the camera to a KP, scale points for
 * serialization, list export types for point lists, and create nodes such as monitors, views,
 * vector hierarchies and geodetic network actions, usually selecting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using System.Drawing;
using NaviModel.Properties;
using Alvetro.Common.Utils.Calculator;
using System.Reflection;
using System.Timers;
using NaviScanCommunication;
using NaviModel.Workspace;
using NaviModel.MOVE3;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using SelroNor;
using CaltaTec;

namespace NaviModel
{
    public partial class DataModel : ENMSelectable
    {
        /// <summary>
        /// Command extracted from command line only
        /// </summary>
        /// <param name="s">Command as an one line string</param>
        public void OnLogWindowUserCommand(string s)
        {
            // Every line is written to the crash log before it is parsed, including help requests
            // and unknown commands.
            ECrashLog.sLogMessage("User: " + s);
            // Splits at the first space. For "calc 1+2", i is 4, so cmd is "calc", and i moves
            // past the space to 5, leaving "1+2" as parameters. With no space, cmd is the whole
            // line and the parameters come from an empty string.
            int i = s.IndexOf(' ');
            if (i < 0)
            {
                i = s.Length;
            }
            string cmd = s.Substring(0, i);
            if (i != s.Length)
            {
                i++;
            }
            logWindowParams pars = new logWindowParams(s.Substring(i));
            // "?" with an argument is handled here, and a bare "?" is handled below.
            if (cmd == "?" && pars.Length > 0)
            {
                if (pars[0] == "calc")
                {
                    GlobalSingleton.LogMessage("Using the calculator:");
                    GlobalSingleton.LogMessage(" The internal calculator supports most basic calculations");
                    GlobalSingleton.LogMessage(" Eg. writing: 10+10  in the log window, will result in =20, and sin(pi/2) results in =1");
                    GlobalSingleton.LogMessage(" There is also support for variables, and multiple calculations pr line (separated by ;): a=10;b=20;=c=a+b;d=a*b");
                    GlobalSingleton.LogMessage(" The = in front of c, means that this is the equation to take the result from.");
                    GlobalSingleton.LogMessage("Calculator Commmands:");
                    GlobalSingleton.LogMessage("? <function>      Help about the function.");
                    GlobalSingleton.LogMessage("----------------------------------------");
                    Scanner sc = new Scanner();
                    // Prints five names per line, tab-separated, with empty slots at the end. With
                    // seven functions, the first line holds names 0 to 4 and the second holds 5
                    // and 6 plus three blanks.
                    for (int j = 0; j < sc.functions.Count; j += 5)
                    {
                        GlobalSingleton.LogMessage(sc.functions[j].name + "\t" +
                            ((j + 1 < sc.functions.Count) ? sc.functions[j + 1].name : "") + "\t" +
                            ((j + 2 < sc.functions.Count) ? sc.functions[j + 2].name : "") + "\t" +
                            ((j + 3 < sc.functions.Count) ? sc.functions[j + 3].name : "") + "\t" +
                            ((j + 4 < sc.functions.Count) ? sc.functions[j + 4].name : "")
                        );
                    }
                    return;
                }
                else if (pars[0] == "color")
                {
                    GlobalSingleton.LogMessage("Current known colors:");
                    // Color's public static properties are the named colors, so their names form
                    // the list printed here.
                    MemberInfo[] mi = typeof(System.Drawing.Color).GetProperties(BindingFlags.Static | BindingFlags.Public);
                    foreach (MemberInfo m in mi)
                    {
                        if (m.MemberType != MemberTypes.Property) continue;
                        GlobalSingleton.LogMessage(" " + m.Name);
                    }
                    return;
                }
                else if (pars[0] == "str")
                {
                    GlobalSingleton.LogMessage("String Commmands:");
                    GlobalSingleton.LogMessage("? string functionv      Help about the function.");
                    GlobalSingleton.LogMessage("------------------------------------------------");
                    Scanner sc = new Scanner();
                    for (int j = 0; j < sc.strFunctions.Count; j += 5)
                    {
                        GlobalSingleton.LogMessage(sc.strFunctions[j].name + "\t" +
                            ((j + 1 < sc.strFunctions.Count) ? sc.strFunctions[j + 1].name : "") + "\t" +
                            ((j + 2 < sc.strFunctions.Count) ? sc.strFunctions[j + 2].name : "") + "\t" +
                            ((j + 3 < sc.strFunctions.Count) ? sc.strFunctions[j + 3].name : "") + "\t" +
                            ((j + 4 < sc.strFunctions.Count) ? sc.strFunctions[j + 4].name : ""));
                    }
                    return;
                }
                // Any other argument is matched exactly and case-sensitively, first against
                // calculator functions and then against string functions. The first hit prints its
                // help text. With no hit, control falls through to the general dispatch below with
                // cmd "?".
                Scanner scan = new Scanner();
                for (int j = 0; j < scan.functions.Count; j++)
                {
                    if (scan.functions[j].name != pars[0]) continue;
                    GlobalSingleton.LogMessage(scan.functions[j].name + ": " + scan.functions[j].helpText);
                    return;
                }
                for (int j = 0; j < scan.strFunctions.Count; j++)
                {
                    if (scan.strFunctions[j].name != pars[0]) continue;
                    GlobalSingleton.LogMessage(scan.strFunctions[j].name + ": " + scan.strFunctions[j].helpText);
                    return;
                }
            }
            else if (cmd == "?")
            {
                GlobalSingleton.LogMessage("Commmands:");
                List<logHelpItem> h = new List<logHelpItem>();
                h.Add(new logHelpItem("?", "This help menu."));
                h.Add(new logHelpItem("? calc", "Calculator help menu."));
                h.Add(new logHelpItem("? str", "String function help menu."));
                // The list goes to logWindowHelp before the layout pass, so any items it adds are
                // aligned along with the three fixed ones.
                this.logWindowHelp(h);
                // Each command is padded to the longest command length plus one space: with "?
                // calc" at 6 characters as the longest, "?" gets six spaces before its text.
                int maxCmdLen = 0;
                foreach (logHelpItem lhi in h)
                {
                    if (lhi.command.Length > maxCmdLen)
                    {
                        maxCmdLen = lhi.command.Length;
                    }
                }
                foreach (logHelpItem lhi in h)
                {
                    string filler = " ";
                    for (int j = lhi.command.Length; j < maxCmdLen; j++)
                    {
                        filler += " ";
                    }
                    GlobalSingleton.LogMessage(lhi.command + filler + lhi.pars);
                }
                return;
            }

            // logWindowCommand returns false for commands it doesn't handle, and only those reach
            // the calculator fallback.
            if (!logWindowCommand(cmd, pars))
            {
                if (cmd.ToLower() == "calc")
                {
                    // The check for "calc" ignores case, but only a lowercase "calc " prefix is
                    // stripped before the rest of the line is evaluated with calcDoubles.
                    if (s.StartsWith("calc ")) s = s.Substring(5);
                    Calculator calc = new Calculator();
                    calc.onError += x => GlobalSingleton.LogMessage(x);
                    double d;
                    // When evaluation fails, the calculator's own errors reach the log through
                    // onError, and "Unknown command." follows them.
                    if (calc.calc(s, out d, calcDoubles))
                    {
                        GlobalSingleton.LogMessage("=" + d.ToString());
                        return;
                    }
                }
                GlobalSingleton.LogMessage("Unknown command.");
            }
        }


        private void onMergePics()
        {
            // Reads every PNG in a fixed folder and merges them with fixed settings in
            // centimetres. A world file is written next to the output before the image is saved.
            var files = System.IO.Directory.GetFiles(@"C:\Temp\tiffs.2016-03-17 13-04-04", "*.png");
            var config = new GeotiffFromScreenshots.ImageSettings();
            config.center_cm = new EVector3D(59933500, 556180500, 0);
            config.w_cm = 512 * 100;
            config.h_cm = 291 * 100;
            config.angle_deg = -50;
            config.cellSize_cm = 100;
            var res = GeotiffFromScreenshots.mergeGeotiffs(files, config);
            var ouput_file = @"c:\temp\bigpic.png";

            var word = new WorldFileWriter();
            // The centre is converted from centimetres to metres with 0.01, and the angle is
            // passed with its sign flipped.
            word.writeWorldFile(ouput_file, config.center_cm.to2D() * 0.01, -config.angle_deg, config.cellSize_cm, res.Width, res.Height);
            res.Save(ouput_file);
            // The merged bitmap is disposed once saved, before the ready message is shown.
            res.Dispose();
            EUtil.showFileReadyMessage(ouput_file, "merged pic", false, true);
        }


        /// <summary>
        /// Goto a KP
        /// </summary>
        /// <param name="kp">KP</param>
        public bool OnGoToKp(double kp)
        {
            // A null provider ends the call with false. The caption is passed to GetKpProvider.
            var pipe = GetKpProvider("Go to KP");
            if (pipe == null)
            {
                return false;
            }
            var moveTo_m = pipe.KpToPosition(kp);
            if (moveTo_m == null)
            {
                EMessageBox.ShowError("Couldn't resolve position for kp " + kp.ToString(), "Go to KP");
                return false;
            }
            // KpToPosition gives metres and the camera works in centimetres, so the position is
            // multiplied by 100: 1234.5 m becomes 123450 cm.
            var moveTo = moveTo_m * 100;
            var cam = GlobalSingleton.glp.Camera;
            // The height keeps the camera's current target height unless the survey has a depth at
            // this spot. GetFastZ returns int.MinValue when it has no value there.
            moveTo.z = cam.TargetENZ_cm.z;
            var survey = this.GetSurvey();
            if (survey != null)
            {
                var d = survey.GetFastZ(moveTo.x, moveTo.y);
                if (d != int.MinValue)
                {
                    moveTo.z = d;
                }
            }
            cam.SetTarget(moveTo);
            // The log shows the KP with five decimals and the position in metres, not the
            // centimetres sent to the camera.
            GlobalSingleton.LogMessage("KP " + kp.ToString("F5") + " at " + moveTo_m.x.ToString("F2") + " " + moveTo_m.y.ToString("F2"));
            return true;
        }

        #region ECamera.IListener

        public void OnCameraChanged(ECamera cam)
        {
            NotifyViews(EDockForm.NotifyCode.CameraParameters);
        }

        #endregion

        #region Serialization Support

        /// <summary>
        /// On save, each point is multiplied by dResolution_m and appended to v, which is not
        /// cleared first. On load, vPoints is replaced by a new list with each stored value divided
        /// by dResolution_m. With 0.01, (100, 200, 3) is saved as (1, 2, 0.03) and read back as
        /// (100, 200, 3). Every element of v must be an NMVector3D, or the foreach cast throws.
        /// </summary>
        internal void SerializePoints(ref List<EVector3D> vPoints, List<ESerializable> v, bool bSaving, double dResolution_m)
        {
            if (bSaving)
            {
                foreach (var p1 in vPoints)
                {
                    v.Add(new NMVector3D(p1 * (dResolution_m)));
                }
            }
            else
            {
                vPoints = new List<EVector3D>();
                foreach (NMVector3D vec in v)
                {
                    vPoints.Add(new EVector3D((EVector3D)vec / dResolution_m));
                }
            }
        }

        /// <summary>
        /// Both public overloads pass a null extension, so no extension is ever added through them.
        /// </summary>
        public string GetSavePath(string sToppingNamePlusExtension)
        {
            string relativePath;
            return GetSavePath(sToppingNamePlusExtension, out relativePath, false);
        }

        public string GetSavePath(string sToppingNamePlusExtension, out string relativePath, bool bOverwriteIfExists = false)
        {
            return GetSavePath(sToppingNamePlusExtension, null, out relativePath, bOverwriteIfExists);
        }

        /// <summary>
        /// Returns a full path under DataPath for the requested name, or null on failure, and
        /// reports the path relative to the project folder in relativePath.
        /// </summary>
        private string GetSavePath(string sToppingNamePlusExtension, string extension, out string relativePath, bool bOverwriteIfExists = false)
        {
            try
            {

                // The arguments are pushed as crash-log parameters for the duration of the call
                // and popped on the normal return path.
                ECrashLog.sPushParameters().add(sToppingNamePlusExtension, extension, bOverwriteIfExists);
                string folder = DataPath;
                // A null name becomes "unnamed". An extension is added only when the name doesn't
                // already end with it, ignoring case.
                if (sToppingNamePlusExtension == null)
                    sToppingNamePlusExtension = "unnamed";
                if (extension != null && !sToppingNamePlusExtension.ToLower().EndsWith(extension.ToLower()))
                    sToppingNamePlusExtension += extension;

                if (!Directory.Exists(folder))
                {
                    relativePath = null;
                    ECrashLog.sPopParameters();
                    // When the data folder can't be created, the result is null, and relativePath
                    // is already null.
                    if (EFile.CreateDirectory(folder) == null)
                    {

                        return null;
                    }
                }

                // Leading backslashes are removed because Path.Combine drops earlier parts when a
                // later part is rooted, which would take the file out of the data folder.
                sToppingNamePlusExtension = sToppingNamePlusExtension.TrimStart('\\');
                string fName = Path.GetFileName(sToppingNamePlusExtension);
                string fDir = Path.GetDirectoryName(sToppingNamePlusExtension);
                // Invalid characters are replaced with "_", separately in the file name and in the
                // directory part: "a:b.txt" becomes "a_b.txt".
                Array.ForEach(Path.GetInvalidFileNameChars(), x => { fName = fName.Replace(x.ToString(), "_"); });
                Array.ForEach(Path.GetInvalidPathChars(), x => { fDir = fDir.Replace(x.ToString(), "_"); });
                string filename = Path.Combine(folder, fDir, fName);
                string fileDir = Path.GetDirectoryName(filename);
                if (!Directory.Exists(fileDir))
                {
                    EFile.CreateDirectory(fileDir);
                }
                int nr = 0;
                // The list holds the lowercased paths already handed out in this project. Without
                // it, no uniqueness check is made and the name is used as built.
                var list = Alvetro.Common.Utils.Temp.get(projectFilesKey, false) as List<string>;
                if (list != null)
                {
                    string ext = Path.GetExtension(sToppingNamePlusExtension);
                    string main = Path.ChangeExtension(sToppingNamePlusExtension, null);
                    // When the path is taken, a counter is added before the extension:
                    // "Report.txt" becomes "Report (1).txt", then "Report (2).txt". With
                    // bOverwriteIfExists the existing path is reused. Either way the final path is
                    // added to the list.
                    while (list.Contains(filename.ToLower()))
                    {
                        if (bOverwriteIfExists) break;
                        filename = Path.Combine(folder, main + " (" + (++nr) + ")" + ext);
                    }
                    list.Add(filename.ToLower());
                }
                relativePath = getRelativePath(filename);
                ECrashLog.sPopParameters();

                return filename;
            }
            catch (Exception e)
            {
                // Any exception is logged with the requested name and message, and the method then
                // returns null with relativePath null.
                ECrashLog.sLogMessage("ERROR4823: sToppingName:" + sToppingNamePlusExtension);
                ECrashLog.sLogMessage("ERROR4823: e.Message:" + e.Message);
            }

            relativePath = null;
            return null;
        }



        #endregion


        #region GraphWindow


        public NMGraphWindow AddGraphWindow(string caption)
        {
            NMGraphWindow p = new NMGraphWindow(null, caption);
            NaviModel.MainForm.setDocking(p, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
            // When the PDF profile export feature isn't available, the window is marked as a demo
            // version.
            if (!CheckProgramFeature(false, programFeatures.ExportPdfProfiles, null))
            {
                p.isDemoVersion = true;
            }
            // The window is attached to the model before it is shown, docked at the bottom of the
            // main form.
            Attach(p);
            p.Show(GlobalSingleton.MF.DockPanel);
            return p;
        }

        #endregion

        #region BaseSurvey

        public void AddSurvey(BaseSurvey p)
        {
            p.addToProject();
        }

        /// <summary>
        /// m_vTypes and m_vDescription are parallel arrays read at fixed indices. A base set is
        /// always added. Extra entries are added only when a survey, a KP provider or a track
        /// exists.
        /// </summary>
        public void GetExportTypesForPointList(string sName, AsciiExportForm.ExportTypes et)
        {
            string[] types = m_vTypes;
            string[] ds = m_vDescription;
            et.Add(types[0], ds[0], sName);
            et.Add(types[1], ds[1], sName);
            et.Add(types[2], ds[2], sName);

            et.Add(types[11], ds[11], sName);
            et.Add(types[12], ds[12], sName);
            et.Add(types[16], ds[16], sName);
            et.Add(types[41], ds[41], sName);
            et.Add(types[42], ds[42], sName);

            et.Add(types[52], ds[52], sName);
            et.Add(types[60], ds[60], sName);
            et.Add(types[63], ds[63], sName);
            et.Add(types[64], ds[64], sName);
            et.Add(types[106], ds[106], sName);
            et.Add(types[107], ds[107], sName);
            et.Add(types[108], ds[108], sName);
            if (GetSurvey() != null)
            {
                et.Add(types[9], ds[9], sName);
                et.Add(types[10], ds[10], sName);
                et.Add(types[68], ds[68], sName);
                et.Add(types[105], ds[105], sName);
                et.Add(types[95], ds[95], sName);
                et.Add(types[96], ds[96], sName);
                et.Add(types[109], ds[109], sName);
                et.Add(types[110], ds[110], sName);
            }
            if (GetKpProvider(null) != null)
            {
                // The KP entry uses the current KP unit text as both its type and its description.
                et.Add(string.Format("{0}", Alvetro.Utils.GlobalUnitScheme.GetKPUnit()), string.Format("{0}", Alvetro.Utils.GlobalUnitScheme.GetKPUnit()), sName);
                et.Add(types[15], ds[15], sName);
            }
            if (getTrack(null) != null)
            {
                et.Add(types[19], ds[19], sName);
                et.Add(types[20], ds[20], sName);
                et.Add(types[21], ds[21], sName);
            }

        }

        #endregion

        public void assciiExportFormErrorMessage(string message)
        {
            GlobalSingleton.LogMessage(message);
        }




        public string getRelativePath(string abs)
        {
            // With no saved project there is no folder to be relative to, so the absolute path is
            // returned unchanged.
            if (ProjectPathIsEmpty())
            {
                return abs;
            }
            string abs2 = getProjectFolder();
            return PathTool.getRelativePath(abs, abs2);
        }

        public string getAbsolutePath(string rel)
        {
            // Unlike getRelativePath, this throws when the project path is empty, because a
            // relative path can't be resolved without a folder.
            if (ProjectPathIsEmpty())
            {
                throw new Exception("Project not saved, cannot create absolute path");
            }
            return PathTool.getAbsolutePath(getProjectFolder(), rel);
        }

        public void onDropMultiple()
        {
            DropMultipleForm f = new DropMultipleForm();
            // Only an OK result passes the chosen files to the drag-and-drop handling.
            if (f.ShowDialog(GlobalSingleton.MF) != DialogResult.OK) return;
            OnDragDrop(f.m_vFiles, true);
        }

        #region pipes

        internal void onNewPipe()
        {
            var pm = GetPipesManager(true);
            // The pipes manager is requested with true, and the null check skips the call if none
            // is returned.
            pm?.onNewPipe();
        }

        #endregion

        #region data model things

        public void onNewChartSeries()
        {
            NewThings.onNewChartSeries();
        }

        public void onNewWaypointGroup()
        {
            NewThings.onNewWaypointGroup();
        }

        internal void onNewLevelAdjuster()
        {
            var adj = new LevelAdjusterNode();
            adj.addToProject();
            Select(adj);
        }

        public void onCatenaryCalculator()
        {
            CatenaryTool.s_onCatenaryTool(null);
        }

        #region geodetic network

        public void OnNewGeodeticNetworkManager()
        {
            NaviModel.MOVE3.NmMove3ProjectManager.s_onMove3ProjectManager(null);
        }

        public bool HasGeodeticProjectManager()
        {
            var projectManager = GlobalSingleton.DataModel.getSelectable<NmMove3ProjectManager>();
            return projectManager != null;

        }

        public void OnDesignGeodeticNetwork()
        {
            var projectManager = GlobalSingleton.DataModel.getSelectable<NmMove3ProjectManager>();
            // These actions work on the active project of the geodetic project manager and do
            // nothing when there is no manager or no active project.
            var proj = projectManager?.GetActiveProject();
            if (proj == null) return;
            proj.getSelectable<NmMove3Calculations>().OnDesignNetwork();

        }

        public void OnAdjustGeodeticNetwork()
        {
            var projectManager = GlobalSingleton.DataModel.getSelectable<NmMove3ProjectManager>();
            var proj = projectManager?.GetActiveProject();
            if (proj == null) return;
            proj.getSelectable<NmMove3Calculations>().OnAdjustNetwork();

        }

        public void OnAddSurveyPointGeodeticNetwork()
        {
            var projectManager = GlobalSingleton.DataModel.getSelectable<NmMove3ProjectManager>();
            var proj = projectManager?.GetActiveProject();
            if (proj == null) return;
            var spm = proj.getSelectable<NmSurveyPointManager>();
            spm.AddNewSurveyPoint(null);
        }

        public void OnAddSurveyPointsGeodeticNetwork()
        {
            // Toggles the survey point input tool, so points are added by interaction instead of
            // through AddNewSurveyPoint.
            ToggleInputListener(typeof(MOVE3.Tools.SurveyPointTool));
        }

        #endregion

        public void onNewTinAlongLine()
        {
            var res = ModelAlongLine.getSettingsFromUser();
            // A null result means the user cancelled the settings, and no node is created.
            if (res == null) return;
            var t = new ModelAlongLine(res, null);

            // The node is added to the project and selected before digitizing starts.
            t.addToProject();
            Select(t);
            t.StartDigitizing();
        }

        public void onEnableVideoManager()
        {
            var m = getVideoManager(true);
            Select(m);
        }

        public void onEnableGStreamerManager()
        {
            var m = GetGStreamingManager(true);
            Select(m);
        }

        public void onNewVectorHierarchy()
        {
            // The button index follows the label order: 0 for a new waypoint, 1 for picking from a
            // list, 2 for cancel.
            int res = EMessageBox.Show("Select a root for the vector hierarchy", "New Vector Hierarchy", "New Waypoint|Select from list...|Cancel");
            if (res == 2) return;
            E3DLink link = null;
            if (res == 1)
            {
                link = GetDataModel().getSelectableFromUser<E3DLink>("Select Root", GlobalSingleton.MF, null);
            }
            else if (res == 0)
            {
                // A new waypoint is added as a static object named "Root" to the current waypoint
                // container. The creation stops if no container is returned.
                var e = GlobalSingleton.DataModel.GetCurrentWaypointContainer(true);
                if (e == null) return;
                link = e.AddStaticObject("Root", null);
            }
            VectorHierarchy h = new VectorHierarchy();
            h.waypoint = link;
            // The hierarchy goes under the project node and is then selected.
            this.getSelectable<EProject>().AddChild(h, true);
            Select(h);
        }

        #endregion

        #region Logger com

        public void onNewDobMonitor()
        {
            var d = new DOBMonitor();
            // Each monitor handler adds its node to the live data manager, which is requested with
            // true, and then selects it.
            GetLiveDataManager(true).AddChild(d, true);
            Select(d);
        }

        public void onNewDistanceMonitor()
        {
            var d = Live_Data.LiveDistanceProviderGen2.GetLiveDataNode();
            GetLiveDataManager(true).AddChild(d, true);
            Select(d);
        }

        public void onNewDistanceToDTMMonitor()
        {
            var d = NaviModel.LiveDistanceToDTMProvider.GetLiveDataNode();
            GetLiveDataManager(true).AddChild(d, true);
            Select(d);
        }

        public void onNewRangeBearingView()
        {
            var f = new RangeBearingViewNodeFactory();
            var r = f.CreateNewRangeBearingView();
            // A null view means nothing was created. Range/bearing views go under Views, and the
            // views node is refreshed instead of selecting the new view.
            if (r == null) return;
            GetViews().AddChild(r, true);
            Refresh(GetDataModel().GetViews());
        }

        public void onNewDistanceToLineMonitor()
        {
            var d = NaviModel.LiveDistanceToLineProvider.GetLiveDataNode();
            GetLiveDataManager(true).AddChild(d, true);
            Select(d);
        }

        public void onNewDistanceToMouseCursorMonitor()
        {
            var d = LiveDistanceToMouseCursorProvider.GetLiveDataNode();
            GetLiveDataManager(true).AddChild(d, true);
            Select(d);
        }

        #endregion
    }
}
