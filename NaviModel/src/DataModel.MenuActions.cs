/*
 * Implements the `DataModel` partial's user commands: menu, toolbar, hotkey and job-runner entry
 * points, each tagged with attributes that carry its caption, icon, shortcut, group and licence or
 * level gates. Most handlers find a target first (the active survey, the active DTM survey, the
 * selected point cloud, the excavator setup node, the current map view or the shared graphics
 * parameters), then return quietly or show an error when it is missing. Otherwise they hand the
 * work to that object. Shared state is reached through `GlobalSingleton`: flags in
 * `glp.StaticPar`, the camera, options and project settings, so a toggle here changes what every
 * view draws. A few helpers do real work: launching external editor executables, building the
 * graphics diagnostics report, ranking template files, and opening the video and nearest-image
 * windows before seeking video to the time at the camera target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using CefSharp;
using Alvetro;
using Alvetro.Common.DTM;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Licence.LicenceActivator;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using SelroNor;
using Alvetro.Utils;
using static Alvetro.Utils.AlvetroIO.AlvetroOnline;
using CaltaTec;
using NaviModel.Dredging;
using NaviModel.NaviScan.Instruments;
using NaviModel.Perio;
using NaviModel.Pointcloud;
using NaviModel.Profiles;
using NaviModel.ROV_Controllers;
using NaviModel.Template_Form;
using NaviScanCommunication;
using WeifenLuo.WinFormsUI.Docking;
using MessageIcon = Alvetro.Utils.MessageIcon;

namespace NaviModel
{
    public partial class DataModel : ENMSelectable, IDocument, IDrawRoot, IObjectFactory, GLParameters.IGraphicsErrorListener,
        ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// Turns the X/Y axis profile pair on or off. Any child profile of the views container
        /// named "X-axis Profile" or "Y-axis Profile" is removed first, whichever way the toggle
        /// goes. If `axisProfiles` already held entries, clearing it leaves both profiles off.
        /// Otherwise two new profiles are built along the unit X and unit Y directions, recorded in
        /// `axisProfiles` and added as views. The views are refreshed in both cases.
        /// </summary>
        [WindowsTarget("Toggle Axis Profiles", "Show X-Axis and Y-Axis profiles", true, true, -46)]
        [Caption("X+Y Profiles")]
        [Icon("AxisProfile_32")]
        [Alignment("Editor")]
        internal void onToggleAxisProfile()
        {
            var v = GetViews();
            // With no views container there is nothing to remove or add to, so the toggle does
            // nothing and `axisProfiles` stays as it was.
            if (v == null)
            {
                return;
            }

            for (var i = 0; i < v.m_Children.Count; i++)
            {
                if (v.m_Children[i] is TargetProfile profile)
                {
                    if (profile.EModel.Name == "X-axis Profile" || profile.EModel.Name == "Y-axis Profile")
                    {
                        // The post-decrement makes the next pass test the same index again, which
                        // now holds the element that followed the removed one. Without it, two
                        // adjacent axis profiles would leave the second one in place.
                        v.m_Children.RemoveAt(i--);
                    }
                }
            }

            // The shared list decides the direction of the toggle, not the children just removed.
            // A non-empty list means the profiles were on, so clearing it turns them off.
            if (GlobalSingleton.DataModel.axisProfiles.Any())
            {
                GlobalSingleton.DataModel.axisProfiles.Clear();
            }
            else
            {

                var p = new TargetProfile(new EVector3D(1, 0, 0));
                p.EModel.Name = "X-axis Profile";
                GlobalSingleton.DataModel.axisProfiles.Add(p);
                // The Y-axis profile's form is set to dock on the right, while the X-axis profile
                // keeps its default placement.
                var p2 = new TargetProfile(new EVector3D(0, 1, 0)) { frm = { ShowHint = DockState.DockRight } };
                p2.EModel.Name = "Y-axis Profile";
                GlobalSingleton.DataModel.axisProfiles.Add(p2);

                // The profiles are added as views only after both are named and recorded. The
                // removal loop above finds them again by these names on the next toggle.
                addProfile(p);
                addProfile(p2);
            }

            v.Refresh();
        }

        /// <summary>
        /// Returns the active survey of any kind. When there is none and `task` is non-null, shows
        /// an error titled with `task`. A null `task` makes the lookup silent, so callers can probe
        /// without a dialog. Returns null in both failure cases.
        /// </summary>
        public BaseSurvey getSurvey(string task)
        {
            var sh = GetSurvey();
            if (sh != null)
            {
                return sh;
            }

            if (task != null)
            {
                EMessageBox.Show("No active survey", task, MessageIcon.Error);
            }

            return null;
        }

        /// <summary>
        /// Like `getSurvey`, but succeeds only when the active survey is a `DBSurvey`. The pattern
        /// match also rejects a null survey. Most point-cloud commands below pass their own caption
        /// as `task`, so a missing DTM shows up as an error dialog titled with that caption, and
        /// the `?.` calls that follow do nothing.
        /// </summary>
        public DBSurvey getDbSurvey(string task = null)
        {
            if (GetSurvey() is DBSurvey db)
            {
                return db;
            }

            if (task != null)
            {
                EMessageBox.Show("No DTM model. Please activate a DTM model.", task, MessageIcon.Error);
            }

            return null;
        }

        //=================================================================================
        // File Menu
        //=================================================================================
        [Category("File")]
        [Group("Import")]
        [Priority(2)]
        [IconTarget("ClamShellClose_32", "Send close clamshell message", true, true)]
        [Caption("Clamshell Close")]
        public void onClamshellClosed()
        {
            // All three clamshell commands build the same packet type and set one double value to
            // 1; only the key differs (C1 here, C2 for open, C3 for top). With no online manager
            // the `?.` drops the message and no error is shown.
            var packet = new onlinePacket(packetType.Continuous_EXCAV);
            packet.setDoubleValue("C1", 1);
            GlobalSingleton.DataModel.GetOnlineManager()?.BrodcastSceneServerMessage(packet);
        }

        [Category("File")]
        [Group("Import")]
        [Priority(1)]
        [IconTarget("ClamShellOpen_32", "Send open clamshell message", true, true)]
        [Caption("Clamshell Open")]
        public void onClamshellOpen()
        {
            var packet = new onlinePacket(packetType.Continuous_EXCAV);
            packet.setDoubleValue("C2", 1);
            GlobalSingleton.DataModel.GetOnlineManager()?.BrodcastSceneServerMessage(packet);
        }

        [Category("File")]
        [Group("Import")]
        [Priority(0)]
        [Caption("Clamshell Top")]
        [IconTarget("ClamShellTop_32", "Send clamshell top", true, true)]
        public void onClamshellAtTop()
        {
            var packet = new onlinePacket(packetType.Continuous_EXCAV);
            packet.setDoubleValue("C3", 1);
            GlobalSingleton.DataModel.GetOnlineManager()?.BrodcastSceneServerMessage(packet);
        }
        //=================================================================================
        // System Menu
        //=================================================================================

        [WindowsTarget("Append Camera Keyframe", "Add key to camera path", true, true, -43)]
        [Caption("Add Camera Key")]
        internal void onAddCameraKey()
        {
            // Delegates to the camera path manager, requested with the argument `true`, which
            // appends the key.
            GetCameraPathManager(true).onAddCameraKey();
        }

        [Category("System")]
        [Priority(11)]
        [WindowsTarget("Create ghost", "Create ghost", true, true, -41, Shortcut = Shortcuts.CTRL_G)]
        [Icon("Ghost_32")]
        [Caption("Ghost")]
        [MinIntJob(eJobType.NAVISCAN, 2)]
        [Alignment("S-CAN/S-LCB")]
        public void onCreateGhost()
        {
            // All ghost creation is done by the static helper on `GhostButtonTargetAttribute`;
            // this command only forwards to it.
            GhostButtonTargetAttribute.MakeGhosts();
        }

        //=================================================================================
        // Tools Menu forms/dialogs
        //=================================================================================
        NaviModel.Dredging.ExcavatorSetupNode getExcavatorSetup(string task)
        {
            // Finds an `ExcavatorSetupNode` among the selectables. Behaves like `getSurvey`: an
            // error titled with `task` appears only when `task` is non-null, and null is returned
            // when no node exists.
            var es = getSelectable<NaviModel.Dredging.ExcavatorSetupNode>();
            if (es != null)
            {
                return es;
            }

            if (task != null)
            {
                EMessageBox.ShowError("No excavator", task);
            }

            return null;
        }

        [Category("Dredging")]
        [IconTarget("ExcavatorModel_32")]
        [WindowsTarget("Build cone", "Build cone of sand at bucket tip", true, true, -55, Shortcut = Shortcuts.CTRL_B)]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("Dredging")]
        public void onBuildConeAtTip()
        {
            var es = getExcavatorSetup("Build cone at bucket tip");
            if (es == null)
            {
                return;
            }

            // Cone building and material dumping both need the excavator's DTM model set. The
            // check sits here, so the node methods are only reached when `Dtm` is non-null.
            if (es.Dtm == null)
            {
                EMessageBox.ShowError("Please select a DTM Model from the Excavator setup node to use this feature", "No DTM Model specified");
                return;
            }

            es.onBuildConeAtBucketTip();
        }

        [Category("Dredging")]
        [IconTarget("ExcavatorModel_32")]
        [WindowsTarget("Dump material", "Dump Material", true, true, -54)]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("Dredging")]
        public void onDumpMaterial()
        {
            var es = getExcavatorSetup("Dump material");
            if (es == null)
            {
                return;
            }

            if (es.Dtm == null)
            {
                EMessageBox.ShowError("Please select a DTM Model from the Excavator setup node to use this feature", "No DTM Model specified");
                return;
            }

            es.onDumpMaterial();
        }

        [Category("Dredging")]
        [OptionsCaption("S-DIG", "Excavator")]
        [WindowsTarget("Find waypoint nearest to bucket", "Find waypoint nearest to bucket", true, true, -53)]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("Dredging")]
        public void onFindWaypointNearesToBucket()
        {
            // Unlike the cone and dump commands, this one does not check for a DTM before calling
            // the node.
            var es = getExcavatorSetup("Find waypoint nearest to bucket");
            if (es == null)
            {
                return;
            }

            es.onFindWaypointNearestBucket();
        }

        [Category("Help")]
        [Group("Tutorials")]
        [WindowsTarget]
        [JobRunnerTarget("Help.Tutorials.NaviModel.General.Plugins/Extensions")]
        public void onOnlineTraining()
        {
            // Opens a fixed training page through `EUtil.startProcess`, which gives the address to
            // the system's default handler.
            EUtil.startProcess("http://download.vendor.example/online-training/NaviModel3.htm");
        }

        [Category("Help")]
        [Group("Software")]
        [WindowsTarget]
        [JobRunnerTarget("Help.Tutorials.NaviEdit Compatibility MATRIX")]
        public void onNaviEditCompatibilityMatrix()
        {
            EUtil.startProcess("https://www.vendor.example/compatibility-matrix");
        }

        [Category("Help")]
        [WindowsTarget]
        [JobRunnerTarget("Help.Search...")]
        public void onSearchHelp()
        {
            // A null reply from the prompt ends the command with no browser launch.
            var find = EUtil.GetUserString("Enter your search", "Search for help");
            if (find == null)
            {
                return;
            }

            // The user's text is escaped with `Uri.EscapeDataString` before it joins the query
            // string. For example, "grid & tide" becomes "grid%20%26%20tide", so the ampersand
            // cannot end the query early. A site filter is then appended outside the escaped part.
            EUtil.startProcess("http://www.google.com/search?q=" + Uri.EscapeDataString(find) + "+site:vendor.example");
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Show S-CAN score", "Show S-CAN score", true, true, -52)]
        [Caption("Show S-CAN Score")]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("S-CAN/S-LCB")]
        public void onScanScore()
        {
            // The S-CAN score, components, histogram and cleaning commands below share this shape:
            // fetch the active `DBSurvey` with a caption for the error dialog, then call the
            // matching method only if one was found.
            var db = getDbSurvey("S-CAN Score");
            db?.onScanScore();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Show S-CAN components", "Show S-CAN components", true, true, -51)]
        [Caption("Show S-CAN Components")]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("S-CAN/S-LCB")]
        public void onScanComponents()
        {
            var db = getDbSurvey("S-CAN Components");
            db?.onScanComponents();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Histogram Plane Cleaning", "Adjust layer for plane cleaning", true, true, -50)]
        [Caption("Histogram Plane Cleaning")]
        public void onHistogramPlaneCleaning()
        {
            var db = getDbSurvey("Histogram Plane Cleaning");
            db?.onHistogramPlaneCleaning();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Histogram Spike Shooting", "Adjust layer for spike shooting", true, true, -49)]
        [Caption("Histogram Spike Shooting")]
        public void onHistogramSpikeShooting()
        {
            var db = getDbSurvey("Spike Shooting");
            db?.onHistogramSpikeShooting();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Online DTM Cleaning", "Online DTM Cleaning", false, false)]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("S-CAN/S-LCB")]
        public void onOnlineDtmCleaning()
        {
            // The user picks a `PointCloudInstrument` in a dialog owned by the main form. A null
            // result (no pick) skips the filter setup.
            var pci = GetDataModel().getSelectableFromUser<PointCloudInstrument>("Select Instrument", GlobalSingleton.MF);
            pci?.onSetupFilters();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("EC-3D Cleaning", "EC-3D Point filtering", true, true, -48)]
        [Caption("EC-3D Cleaning")]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("S-CAN/S-LCB")]
        public void onEC3DCleaning()
        {
            var db = getDbSurvey("EC-3D Cleaning");
            db?.onEC3D();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Distance to surface cleaning", "Distance to surface point filtering", true, true, -47)]
        [Caption("Distance to Surface Cleaning")]
        [Icon("DistToSurface_32")]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("S-CAN/S-LCB")]
        public void onDistanceToSurfaceCleaning()
        {
            var db = getDbSurvey("Distance to surface cleaning");
            db?.onDistanceToSurfaceCleaning();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Open point editor", "Show the point editor", true, true, -46)]
        [Caption("Point Editor")]
        [Icon("PointEditor_32")]
        [Alignment("Editor")]
        public void onPointEditor()
        {
            var db = getDbSurvey("Point Editor");
            db?.onPointEditor();
        }

        //=================================================================================
        // NaviModel\Tools menu
        //=================================================================================
        [Category("Tools.Point Cloud")]
        [WindowsTarget("Reject points in region", "Reject points in region", true, true, -45)]
        [Caption("Reject")]
        [Icon("PointReject_32")]
        [ShortcutTarget("Control+Alt+D1")]
        [Alignment("Editor")]
        public void onReject()
        {
            // The reject, accept, stencil and accept-all commands act on the active `DBSurvey`
            // only. Each one reports its own caption when no DTM survey is active.
            var db = getDbSurvey("Reject points in region");
            db?.onReject();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Accept points in region", "Accept points in region", true, true, -44)]
        [Caption("Accept")]
        [Icon("PointAccept_32")]
        [ShortcutTarget("Control+Alt+D2")]
        [Alignment("Editor")]
        public void onAccept()
        {
            var db = getDbSurvey("Accept points in region");
            db?.onAccept();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Stencil Reject", "Stencil Reject", true, true, -43)]
        [Caption("Stencil")]
        [Icon("PointStencilReject_32")]
        [ShortcutTarget("Control+Alt+D3")]
        [Alignment("Profiles+S-CAN/S-LCB")]
        public void onStencilReject()
        {
            var db = getDbSurvey("Stencil Reject");
            db?.onStencilReject();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Stencil Accept", "Stencil Accept", true, true, -42)]
        [Caption("Stencil")]
        [Icon("PointStencilAccept_32")]
        [ShortcutTarget("Control+Alt+D4")]
        [Alignment("Profiles+S-CAN/S-LCB")]
        public void onStencilAccept()
        {
            var db = getDbSurvey("Stencil Accept");
            db?.onStencilAccept();
        }

        [Category("Tools.Point Cloud")]
        [WindowsTarget("Accept Everything", "Accept Everything", true, true, -41)]
        [Caption("Accept All")]
        [Icon("PointAcceptAll_32")]
        [ShortcutTarget("Control+Alt+D5")]
        [Alignment("Profiles+S-CAN/S-LCB")]
        public void onAcceptEverything()
        {
            var db = getDbSurvey("Accept Everything");
            db?.onAcceptEverything();
        }

        //=================================================================================
        // Archive UI
        //=================================================================================
        [Category("X-Integration.Tools.Point Cloud")]
        [WindowsTarget("Save to external", "Save points to external drive as used by OneView", true, true, -48)]
        [Caption("Save To External")]
        [Alignment("S-CAN/S-LCB")]
        public void onSaveToExternal()
        {
            // Every `DBSurvey` from `getSelectables` (called with `true`) contributes the `db` of
            // its `tree`. The whole list is passed to `Writeback.onSaveToExternal` in one call,
            // even when it is empty.
            Writeback.onSaveToExternal(getSelectables<DBSurvey>(true).Select(k => k.tree.db).ToList());
        }

        #region Snap Picking
        [Category("Drawing")]
        [WindowsTarget("Snap Picking", "Snap picking to positions in recent read file or runline", true, true, -48, Shortcut = Shortcuts.CTRL_SHIFT_P)]
        [Caption("Snap Pipe")]
        public void onSnapPipe()
        {
            // Computes the new state first so the runline check runs only when snapping is being
            // switched on. Switching it off never needs a KP provider and always succeeds.
            var snap = !GlobalSingleton.glp.StaticPar.m_bSnapPipe;
            // `GetKpProvider(null)` returning null means the project has no runline to snap to.
            // The flag is then left unchanged and a message explains why.
            if (snap && GlobalSingleton.DataModel.GetKpProvider(null) == null)
            {
                EMessageBox.Show("No runline in project!", "Can't snap");
                return;
            }
            GlobalSingleton.glp.StaticPar.m_bSnapPipe = snap;
        }
        #endregion

        [Category("Drawing")]
        [WindowsTarget("Toggle Auto Forward", "Toggle Auto Forward", true, true, -47, Shortcut = Shortcuts.CTRL_K)]
        [Caption("Auto Forward")]
        public void onAutoForward()
        {
            // Flips the global auto-forward flag for pipe digitizing. The flag lives in
            // `StaticPar`, so every view sees the new value.
            var autoForward = !GlobalSingleton.glp.StaticPar.m_bAutoForwardPipeDigitizing;
            GlobalSingleton.glp.StaticPar.m_bAutoForwardPipeDigitizing = autoForward;
        }


        [Category("Help")]
        [Priority(3)]
        [Group("Manuals")]
        [Caption("Graphics Properties")]
        [WindowsTarget("Graphics Properties", "Diagnostics about the OpenGL driver of your computer", true, true, -44, image = "lightning")]
        [JobRunnerTarget("Help.Manuals.Graphics Properties")]
        internal void onGraphics()
        {
            // The report is built only when the shared graphics parameters exist; otherwise the
            // command does nothing.
            var glp = GlobalSingleton.glp;
            if (glp == null)
            {
                return;
            }

            // `m_nGLVersion` is compared as major*100 + minor*10, matching the table below. A 3.3
            // driver is 330 and passes; a 2.1 driver is 210 and fails. The result picks the
            // opening text and the icon of the dialog.
            var graphicsOk = glp.m_nGLVersion >= 300;

            string text;
            if (graphicsOk)
            {
                text = "Your graphics driver is ok\n";
            }
            else
            {
                text = "Your OpenGL graphics driver is not optimal for running\n";
                text += "NaviModel. You may see better graphics performance with\n";
                text += "an updated graphics card or driver\n";
            }

            // `years` and `OpenGLVersion` are parallel arrays, read with the same index. Versions
            // run in descending order, and the marker loop below depends on that order.
            int[] years = { 2017, 2014, 2013, 2012, 2011, 2010, 2010, 2010, 2009, 2009, 2008, 2006, 2004, 2003, 2002, 2001, 1998, 1997, 1992 };
            int[] OpenGLVersion = { 460, 450, 440, 430, 420, 410, 400, 330, 320, 310, 300, 210, 200, 150, 140, 130, 120, 110, 100 };
            var found = false;

            text += "\n";
            text += "OpenGL Version History\n";
            text += "\n";

            for (var i = 0; i < years.Length; i++)
            {
                // Shows each version as the stored integer divided by 100, with two decimals and
                // the invariant culture. For example, 450 prints as "4.50" on every locale.
                text += years[i] + " - " + (OpenGLVersion[i] / 100.0).ToString("F2", CultureInfo.InvariantCulture);
                // Because the table descends, the first row whose version is at or below the
                // driver's version is the closest one the driver supports. A driver at 425 gets
                // the mark on the 420 row. `found` keeps later, lower rows unmarked. A driver
                // below 100 gets no mark at all.
                if (!found && glp.m_nGLVersion >= OpenGLVersion[i])
                {
                    text += " <<-- Your driver";
                    found = true;
                }

                // The 300 row is tagged as the minimum, the same threshold that sets `graphicsOk`
                // above.
                if (OpenGLVersion[i] == 300)
                {
                    text += " <<-- Minimum";
                }

                text += "\n";
            }

            text += "\n";
            text += "OpenGL configuration:\n";
            text += "\n";
            text += "Vendor: " + glp.m_sGLVendor + "\n";
            text += "Renderer: " + glp.m_sGLRenderer + "\n";
            text += "Version: " + glp.m_sGLVersion + "\n";
            text += "\n";
            text += "System configuration:\n";
            text += "\n";

            var physicalMemory = EUtil.getSystemMemory();
            text += "System Memory: " + EUtil.FormatFileSize(physicalMemory) + "\n";
            text += "OS Version: " + EUtil.OSVersion() + "\n";
            text += "Processors: " + Environment.ProcessorCount + "\n";
            // `IntPtr.Size` is 8 in a 64-bit process and 4 in a 32-bit one, so this prints 64 or
            // 32 bits for the running process.
            text += "Mode: " + IntPtr.Size * 8 + " bit\n";

            // The dialog has two buttons; a return value of 1 means the second one was chosen,
            // which opens an OpenGL history page in the browser. The icon is informational when
            // the driver meets the minimum and an error icon otherwise.
            if (EMessageBox.Show(text, "Graphics Diagnostics", "OK|OpenGL History...{browser}", graphicsOk ? MessageIcon.Information : MessageIcon.Error) == 1)
            {
                EUtil.startProcess("https://www.khronos.org/opengl/wiki/History_of_OpenGL");
            }
        }

        /// <summary>
        /// Opens the external header editor (app code 0) on a single block id.
        /// </summary>
        public static void onOpenNaviEditHeaderEditor(int blockid)
        {
            onOpenNaviEdit(new List<int> { blockid }, 0);
        }

        /// <summary>
        /// Opens the external data editor (app code 1) on a single block id.
        /// </summary>
        public static void onOpenNaviEditDataEditor(int blockid)
        {
            onOpenNaviEdit(new List<int> { blockid }, 1);
        }

        /// <summary>
        /// Opens the job planner (app code 2) with no ids, so it starts without arguments.
        /// </summary>
        public static void onOpenNaviEditJobPlanner()
        {
            onOpenNaviEdit(null, 2);
        }

        /// <summary>
        /// Launches one of four external executables, chosen by `app`: 0 header editor, 1 data
        /// editor, 2 job planner, 3 interpreter. Any other code leaves `cmd` empty and returns
        /// without a message. The executable is located by a recursive search under the editor
        /// directory from the general settings, and the ids are passed as its command line.
        /// </summary>
        public static void onOpenNaviEdit(List<int> ids, int app)
        {
            var cmd = "";
            if (app == 0)
            {
                cmd = "header editor.exe";
            }

            if (app == 1)
            {
                cmd = "data editor.exe";
            }

            if (app == 2)
            {
                cmd = "JobPlanner.exe";
            }

            if (app == 3)
            {
                cmd = "Multibeam Interpreter.exe";
            }

            if (cmd == "")
            {
                return;
            }

            string fileName = null;
            try
            {
                // The first match of a recursive search is used. No match makes the `[0]` index
                // throw, and a missing or unset directory makes `GetFiles` throw. Both land in the
                // catch below, which handles them as "not installed".
                fileName = Directory
                    .GetFiles(GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_sNaviEditDirectory, cmd,
                        SearchOption.AllDirectories)[0];
            }
            catch (Exception)
            {
                // The second button (result 1) opens the general options dialog, so the user can
                // correct the editor directory and retry the command.
                if (EMessageBox.Show("Please make sure NaviEdit is installed, and that the install directory is defined correctly in Tools->Options", "Couldn't find " + cmd, "OK|Open Options", MessageIcon.Warning) == 1)
                {
                    GlobalSingleton.DataModel.onOptions();
                }

                return;
            }

            try
            {
                string arguments = null;
                // The ids are joined with single spaces. For example, [12, 7] gives the arguments
                // "12 7". A null list leaves `arguments` null, so the program starts with no
                // arguments. An empty list gives an empty string.
                if (ids != null)
                {
                    var s = new StringBuilder();
                    for (var i = 0; i < ids.Count; i++)
                    {
                        if (i > 0)
                        {
                            s.Append(' ');
                        }

                        s.Append(ids[i].ToString());
                    }

                    arguments = s.ToString();
                }

                // The process object is released right after `Start`, so the launched program
                // keeps running without being tracked or waited on here.
                var p = new EProcess { StartInfo = { FileName = fileName, Arguments = arguments } };
                p.Start();
                p.Dispose();
                p.Close();
            }
            catch (Exception)
            {
                // A launch failure shows the resolved path as the message and the executable name
                // in the title.
                EMessageBox.ShowError(fileName, "Couldn't start " + cmd);
            }
        }

        //=================================================================================
        // Tools\Options\Project Settings
        //=================================================================================
        [Category("Home")]
        [Caption("Project Settings")]
        [WindowsTarget("Project Settings...", "Project Settings", true, true, -36)]
        [JobRunnerTarget("DataModel.Tools.Options.ProjectSettings")]
        internal void onProjectSettings()
        {
            // The settings window is opened on the current `projectSettings`. Nothing is replaced
            // unless the dialog returns OK. After OK, the new settings are stored before views
            // repaint and before the change notification goes out, so listeners read the updated
            // values.
            var pw = new ProjectSettingsWindow(projectSettings);
            if (pw.ShowDialog(GlobalSingleton.MF) != DialogResult.OK) return;
            projectSettings = pw.settings;
            GlobalSingleton.updateAllViews();
            Notify(NotificationType.ProjectSettingsChanged, null);
        }

        //=================================================================================
        // '2D/3D View'
        //=================================================================================    
        [ToolStripTarget(2)]
        [BigButton]
        [Group("Drawing")]
        public string getViewIcon()
        {
            // Picks the toolbar icon from the current map view's camera mode. The cases are
            // checked in the order 3D, 2D, side view. A null view or camera matches no case and
            // falls through to the 3D icon, as does a camera with none of the three flags set.
            switch (GlobalSingleton.currentMapView?.m_Camera)
            {
                case { Display3D: true }:
                    return "Toggle3D_32";
                case { Display2D: true }:
                    return "Toggle2D_32";
                case { DisplaySideView: true }:
                    return "ToggleSide_32";
            }

            return "Toggle3D_32";
        }


        [OptionsCaption("General Settings", "Enhanced Depth Lightin")]
        [ToolStripTarget(4)]
        [BigButton("EDL_32")]
        public void onToggleEdl()
        {
            var g = GlobalSingleton.glp;
            if (g == null)
            {
                return;
            }

            // Flips the enhanced depth lighting flag in the shared static parameters. Missing
            // graphics parameters make the command do nothing.
            g.StaticPar.EdlEnabled = !g.StaticPar.EdlEnabled;
        }

        //=================================================================================
        // '2D' Lock North Up
        //=================================================================================    
        [ToolStripTarget(4)]
        [SmallButton]
        [JobRunnerTarget("APC2.Lock North Up in 2D", true, 2)]
        public void onToggleLockNorthUpin2D()
        {
            var g = GlobalSingleton.glp;
            if (g == null)
            {
                return;
            }

            // The north-up lock is flipped only while the camera is in 2D. In 3D or side view the
            // command changes nothing.
            if (g.Camera.Display2D)
            {
                g.StaticPar.LockNorthUpin2D = !g.StaticPar.LockNorthUpin2D;
            }
        }

        #region Hotkeys static wrappers

        [Hotkey("c", "2D", "2D", Shortcuts.C, Shortcuts.C)]
        [ToolStripTarget(0)]
        [BigButton("Toggle2D_32", Caption = "2D")]
        [Alignment("2D")]
        public static void s_onToggle2D()
        {
            // The static view-mode wrappers act on whichever map view is current. With no current
            // view the `?.` makes them do nothing.
            GlobalSingleton.currentMapView?.onToggle2D();
        }

        /// <summary>The caption of the 3D toggle on the toolbar.</summary>
        public const string TOOLBAR_3D_CAPTION_ALIAS = "3D";

        [Hotkey("3", "3D", "3D", Shortcuts.NUM3, Shortcuts.NUM3)]
        [ToolStripTarget(0)]
        [BigButton("Toggle3D_32", Caption = TOOLBAR_3D_CAPTION_ALIAS)]
        [Alignment("3D")]
        public static void s_onToggle3D()
        {
            GlobalSingleton.currentMapView?.onToggle3D();
        }

        [Hotkey("x", "SideView", "Side View", Shortcuts.X, Shortcuts.X)]
        [ToolStripTarget(0)]
        [BigButton("ToggleSide_32", Caption = "Side View")]
        [Alignment("Side View")]
        public static void s_onToggleSideView()
        {
            GlobalSingleton.currentMapView?.onToggleSideView();
        }

        [Hotkey("e", "Cycle view", "Toggle 3D/Side View", Shortcuts.E, Shortcuts.E)]
        [ToolStripTarget(0)]
        [BigButton("ToggleMultiple_32", Caption = "Cycle View")]
        [Alignment("Cycle View")]
        public static void s_onCycleView()
        {
            GlobalSingleton.currentMapView?.onCycleView();
        }

        [Hotkey("<ctrl>c", "2D", "2D", Shortcuts.CTRL_C, Shortcuts.CTRL_C)]
        [ToolStripTarget(4)]
        [SmallButton]
        [MinLevel(LegacyMigration.I3_1_1)]
        public static void s_onSet2D()
        {
            // Calls `set2D(false)` on the current map view's camera. Only the view is checked for
            // null, not the camera.
            GlobalSingleton.currentMapView?.m_Camera.set2D(false);
        }
        #endregion

        [Category("Drawing")]
        [Group("EDL")]
        [WindowsTarget]
        [JobRunnerTarget("APC3.Set EDL mode")]
        public void onSetEdlMode(Dictionary<string, string> pars)
        {
            var g = GlobalSingleton.glp;
            if (g == null)
            {
                return;
            }

            // Both "shadow" and "edge" must be present and parse as floats in the invariant
            // culture. For example, {"shadow":"0.5","edge":"1.2"} stores 0.5 and 1.2 and switches
            // EDL on. "0,5" fails to parse, and so does a single missing key; those cases fall
            // through to the else branch.
            if (pars != null && pars.TryGetValue("shadow", out var shadow) && pars.TryGetValue("edge", out var edge)
                                                                          && float.TryParse(shadow, NumberStyles.Float,
                                                                              CultureInfo.InvariantCulture, out var shadow_float)
                                                                          && float.TryParse(edge, NumberStyles.Float,
                                                                              CultureInfo.InvariantCulture, out var edge_float))
            {
                g.StaticPar.SetEdlSettings(shadow_float, edge_float);
                g.StaticPar.EdlEnabled = true;
            }
            else
            {
                // Without valid parameters the 3D view's filter settings are opened instead. The
                // call is told whether Shift is held at that moment.
                g.m_MapView3D.GLFilter.Settings(KeyboardInfo.GetKeyState(Keys.Shift).IsPressed, g);
            }
        }

        [Category("Drawing")]
        [WindowsTarget]
        [JobRunnerTarget("APC3.Toggle Smooth Points")]
        public void onTogglePointSmooth()
        {
            // Returns without change when the shared graphics parameters are absent; otherwise
            // flips the `EdlEnabled` flag in `StaticPar`.
            var g = GlobalSingleton.glp;
            if (g == null)
            {
                return;
            }

            g.StaticPar.EdlEnabled = !g.StaticPar.EdlEnabled;
        }


        [Category("System")]
        [Group("Terminate")]
        [Caption("NaviPac")]
        [WindowsTarget("NaviPac", "NaviPac", true, true, 1)]
        [JobRunnerTarget("System.Terminate.NaviPac")]
        public static void TerminateNaviPac()
        {
            try
            {
                // The home directory comes from an environment variable. If it is unset, the
                // command returns without trying anything.
                var home = Environment.GetEnvironmentVariable("EIVAHOME");
                if (home == null)
                {
                    return;
                }

                // Runs the stop program under the home directory's `Bin` folder and blocks the
                // calling thread until it exits. Any failure, such as a missing executable, is
                // swallowed, so the command ends silently.
                EProcess.Start(Path.Combine(home, "Bin\\StopNaviPac.exe")).WaitForExit();
            }
            catch (Exception)
            {
            }
        }

        [Category("System")]
        [Group("Terminate")]
        [Caption("NaviScan")]
        [WindowsTarget("NaviScan", "NaviScan", true, true, 1)]
        [JobRunnerTarget("System.Terminate.NaviScan")]
        public static void TerminateNaviScan()
        {
            // Every process with this name is killed and waited for in turn. The try sits inside
            // the loop, so one process that cannot be killed, or has already exited, does not stop
            // the others.
            foreach (var p in System.Diagnostics.Process.GetProcessesByName("NaviScan"))
            {
                try
                {
                    p.Kill();
                    p.WaitForExit();
                }
                catch (Exception)
                {
                }
            }
        }

        //=================================================================================
        // Prompt for file, open project
        //=================================================================================
        [Hotkey("<ctrl>o", "Projects", "Open...", Shortcuts.CTRL_O, Shortcuts.CONTROL_O)]
        [ToolStripTarget(0)]
        [BigButton("Open_32", true, true, Caption = "Open Project")]
        [Category("File")]
        [Group("Projects")]
        [WindowsTarget("Open Project", "Open DataModel", true, true, 4)]
        [JobRunnerTarget("File.Projects.Open Project")]
        [InitStartup]
        public void onOpenProject()
        {
            // Passes null to `OpenProject`.
            OpenProject(null);
        }

        //=================================================================================
        // Tools\Options
        //=================================================================================

        [Category("Tools")]
        [Group("Options")]
        [Caption("General Settings...")]
        [WindowsTarget("Options...", "Options", true, true, -46)]
        [JobRunnerTarget("Tools.Options.General Settings")]
        public bool onOptions()
        {
            // Shows the general settings on the current options. The options are replaced only on
            // OK, and the return value tells callers whether that happened; the external-editor
            // error dialog uses this to let the user fix the install path.
            var nm = new NMsettingsWindow(GlobalSingleton.NaviModelOptions);
            if (nm.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            GlobalSingleton.NaviModelOptions = nm.m_Settings;
            return true;
        }


        public void applyTransparency(bool enabled)
        {
            // Applies the same transparency setting to every `DBSurvey` among the selectables.
            var achors = getSelectables<DBSurvey>();
            foreach (var key in achors)
            {
                key.setTransparency(enabled);
            }
        }

        //=================================================================================
        // Toggle points show. Sets filter
        //=================================================================================
        [Category("Drawing")]
        [Group("Points")]
        [Hotkey("<ctrl>p", "Toggle Points", "Toggle Points", Shortcuts.CTRL_P, Shortcuts.CONTROL_P, true)]
        [Caption("Toggle Points")]
        [WindowsTarget("Toggle Points", "Toggle Points", true, false, -47)]
        [BigButton("Points_32", true, true)]
        [ToolStripTarget(2)]
        [StartupTriger(-50)]
        [JobRunnerTarget("APC3.Points.Toggle Points", true, 1)]
        [ToggledBy("Toggle/Points")]
        [JobIsToggle]
        [Alignment("DTM Target")]
        [ToolStripTarget(1, 1, selectableType.Survey)]
        internal void onTogglePoints()
        {
            // With no shared graphics parameters, neither the point flag nor the cycle painter is
            // touched.
            var g = GlobalSingleton.glp?.StaticPar;
            if (g == null)
            {
                return;
            }

            // The new value is the negation of the current raw-points flag. `togglePoints` stores
            // it and applies matching transparency to every `DBSurvey`.
            togglePoints(!g.m_bDrawRawPoints);
            // The cycle painter is set after the flag has changed, so it reads the new value. With
            // points now on it shows "Points"; otherwise "Surface". The second argument lists the
            // two choices it cycles through.
            GlobalSingleton.DataModel.getCurrentViewNode()?
                .cyclepainter?.set(g.m_bDrawRawPoints ? "Points" : "Surface",
                    new List<string> { "Points", "Surface" });
        }

        void togglePoints(bool enabled)
        {
            var g = GlobalSingleton.glp?.StaticPar;
            if (g == null)
            {
                return;
            }

            // Stores the flag before applying transparency, so `DBSurvey.setTransparency` runs
            // with `m_bDrawRawPoints` already set.
            g.m_bDrawRawPoints = enabled;
            applyTransparency(enabled);
        }

        [Category("File")]
        [Group("Import")]
        [WindowsTarget("Add xyz files...", "Add xyz file to current grid (if selected)", true, true, -38)]
        [Caption("Add XYZ File(s)")]
        [Priority(12)]
        [JobRunnerTarget("File.Import.Magnetics.Add xyz files...")]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("Dredging")]
        internal void onAddXyzFiles()
        {
            // The filter index 0 is passed with the XYZ-then-all-files filter. A null result ends
            // the command; otherwise the chosen paths go through the same drag-and-drop import
            // path with `true` as its second argument.
            var files = getFilesFromUser("XYZ Files (*.xyz)|*.xyz|All Files (*.*)|*.*", 0);
            if (files == null)
            {
                return;
            }

            GlobalSingleton.DataModel.OnDragDrop(files, true);
        }

        /// <summary>
        /// Thin static pass-through to `EUtil.getFilesFromUser`. The XYZ import above treats a null
        /// result as "nothing chosen".
        /// </summary>
        public static string[] getFilesFromUser(string filter, int filterIndex)
        {
            return EUtil.getFilesFromUser(filter, filterIndex);
        }


        //=================================================================================
        // Help About
        //=================================================================================
        [Category("Help")]
        [Priority(2)]
        [Group("About")]
        [Caption("About NaviModel...")]
        [ImageTarget("SynefenNavisuite128.png")]
        [WindowsTarget("NaviModel3...", "About NaviModel3", true, true, -46, image = "SynefenNavisuite16.png")]
        [JobRunnerTarget("Help.About.About NaviModel...")]
        [InitStartup]
        internal void onAbout()
        {
            // The product starts as the default, and the two application-type checks may replace
            // it. Both conditions compare the same call against different types, so at most one of
            // them applies.
            var product = Alvetro.Utils.AboutBox.Product.NaviModel;
            AlvetroLock.key key = null;

            if (GlobalSingleton.RenriNixApplication.GetApplicationType() == ApplicationType.Helmsman)
            {
                product = Alvetro.Utils.AboutBox.Product.Helmsman;
            }

            if (GlobalSingleton.RenriNixApplication.GetApplicationType() == ApplicationType.DiscoveryPoweredbyNaviSuite)
            {
                product = Alvetro.Utils.AboutBox.Product.DiscoveryPoweredbyNaviSuite;
            }

            // A licence key is passed to the about box only when a network dongle is in use. The
            // producer key is preferred and the user key is the fallback. Otherwise `key` stays
            // null.
            if (AlvetroLock.usingNetworkDongle())
            {
                key = GlobalSingleton.DongleServerLicenseKeys.ProducerKey;
                if (key == null)
                {
                    key = GlobalSingleton.DongleServerLicenseKeys.UserKey;
                }
            }

            var ab = new Alvetro.Utils.AboutBox.SharedAboutBoxModern(product, key);
            ab.ShowDialog(GlobalSingleton.MF);
        }

        [Category("Help")]
        [Group("About")]
        [Caption("License Activator")]
        [WindowsTarget("License Activator...", "Activate NaviSuite license", false, true, -45)]
        [JobRunnerTarget("Help.About.Licence Activator")]
        internal void onLicenceActivator()
        {
            try
            {
                // Shows the wait cursor while the activator starts. Exceptions from the launch are
                // caught and shown in an error dialog with the exception message, instead of
                // reaching the menu dispatcher.
                Cursor.Current = Cursors.WaitCursor;
                LicenceActivator.StartActivator(EUtil.GetApplicationName(), true);
            }
            catch (Exception ex)
            {
                EMessageBox.ShowError("An unexpected error did occur when launching the Licence Activator: " +
                                      ex.Message +
                                      "\nThis error might be caused by security settings enforced by your IT department.\nPlease contact ALVETRO Support for possible solutions.",
                    "License Activator Error");
            }
        }

        [Hotkey("<ctrl>l", "Linear Filtering", "Linear Filtering", Shortcuts.CTRL_L, Shortcuts.CONTROL_L, true)]
        [Category("Drawing")]
        [Group("Options")]
        [BigButton("LinearFiltering_32", false, false, "", "Linear Filtering")]
        [WindowsTarget("Linear Filtering", "Toggle linear filtering", true, true, -39)]
        [Caption("Linear Filtering")]
        [MinIntJob(eJobType.DREDGING, 2)]
        [ToolStripTarget(2)]
        [StartupTriger(-50)]
        [Alignment("Data Channels")]
        [JobRunnerTarget("Drawing.Options.Linear Filtering", true)]
        [ToggledBy("Toggle/Linear_Filtering")]
        internal void onLinearFiltering()
        {
            // Linear filtering and fill-secondary are flipped by methods on `StaticPar`. Unlike
            // most toggles here, neither command checks `glp` for null.
            GlobalSingleton.glp.StaticPar.toggleLinearFiltering();
        }

        [Category("Drawing")]
        [Group("Options")]
        [WindowsTarget("Fill secondary map", "Toggle fill 'secondary' map", true, true, -38)]
        [Caption("Fill secondary map")]
        [StartupTriger(-50)]
        [ToolStripTarget(2)]
        [JobRunnerTarget("Drawing.Options.Fill secondary map", true)]
        [ToggledBy("Toggle/Fill_Secondary")]
        internal void onFillSecondary()
        {
            GlobalSingleton.glp.StaticPar.toggleFillSecondary();
        }

        [Category("Edit")]
        [WindowsTarget("Adjust Opacity", "Adjust Opacity", true, true, -45, Shortcut = Shortcuts.CTRL_O)]
        [Caption("Adjust Opacity")]
        [MinIntJob(eJobType.DREDGING, 2)]
        internal void onOpacity()
        {
            // A `DBSurvey` that is the selected item takes priority over the active survey. The
            // fallback reports an error titled "Opacity" when neither exists.
            var db = GetSelectedItem() as DBSurvey ?? getDbSurvey("Opacity");
            db?.onOpacity();
        }

        [ShortcutTarget("Control+D1")]
        [Hotkey("<ctrl>1", "Zoom In", "Zoom to heightLevel 1", Shortcuts.CTRL_1, Shortcuts.CONTROL_1)]
        [Alignment("3D,PT3D")]
        [JobRunnerTarget("GoTo.Zoom In", true)]
        public void onZoomLevel1()
        {
            // Each zoom level reads its own configured value from the general settings and passes
            // it to `zoomtolevel`.
            zoomtolevel(GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_nZoomLevel1);
        }

        [ShortcutTarget("Control+D2")]
        [Hotkey("<ctrl>2", "Zoom mid", "Zoom to heightLevel 2", Shortcuts.CTRL_2, Shortcuts.CONTROL_2)]
        [Alignment("3D,PT3D")]
        [JobRunnerTarget("GoTo.Zoom Mid", true)]
        public void onZoomLevel2()
        {
            zoomtolevel(GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_nZoomLevel2);
        }

        [Hotkey("<ctrl>3", "Zoom out", "Zoom to heightLevel 3", Shortcuts.CTRL_3, Shortcuts.CONTROL_3)]
        [ShortcutTarget("Control+D3")]
        [Alignment("3D,PT3D")]
        [JobRunnerTarget("GoTo.Zoom out", true)]
        public void onZoomLevel3()
        {
            zoomtolevel(GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_nZoomLevel3);
        }

        [ShortcutTarget("Control+D4")]
        [Hotkey("<ctrl>4", "Zoom farther", "Zoom to heightLevel 4", Shortcuts.CTRL_4, Shortcuts.CONTROL_4)]
        [Alignment("3D")]
        [JobRunnerTarget("GoTo.Zoom farther", true)]
        public void onZoomLevel4()
        {
            zoomtolevel(GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_nZoomLevel4);
        }

        void zoomtolevel(int k)
        {
            var c = GlobalSingleton.glp?.Camera;
            if (c == null)
            {
                return;
            }

            // The configured integer becomes the camera's screen height in metres. For example, a
            // level set to 200 makes the view 200 m tall, whatever the current zoom. Without a
            // camera nothing changes.
            c.screenHeight_m = k;
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Step Custom Forward")]
        [WindowsTarget("Step Custom Forward", "Step custom forward", true, true, -10, image = "play")]
        [Hotkey("<ctrl>shift", Shortcuts.CONTROL_SHIFT, Shortcuts.RIGHT)]
        [BigButton("CustomForward_32", false, false, "", "Step Custom Forward")]
        [JobRunnerTarget("Tools.Video Control.Step Custom Forward", true)]
        internal void onVideoStepCustomForward()
        {
            // Steps by the configured step time: forward uses the value as is, backward uses its
            // negation.
            VideoWindow.Instance.JumpInTime(GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_dStepTime);
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Step Custom Backward")]
        [WindowsTarget("Step Custom Backward", "Step custom backward", true, true, -9)]
        [Hotkey("<ctrl>shift", Shortcuts.CONTROL_SHIFT, Shortcuts.LEFT)]
        [BigButton("CustomBackward_32", false, false, "", "Step Custom Backward")]
        [JobRunnerTarget("Tools.Video Control.Step Custom Backward", true)]
        internal void onVideoStepCustomBackward()
        {
            VideoWindow.Instance.JumpInTime(-GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_dStepTime);
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Large Jump Forward")]
        [WindowsTarget("Large Jump Forward", "Jump ahead by 60 seconds", true, false, -8, image = "play->")]
        [Hotkey("<shift>", Shortcuts.SHIFT, Shortcuts.RIGHT)]
        [BigButton("LargeJumpForward_32", false, false, "", "Large Jump Forward")]
        [JobRunnerTarget("Tools.Video Control.Large Jump Forward", true)]
        internal void onVideoLargeJumpForward()
        {
            // The large jumps move by a fixed 60 seconds and the small jumps by a fixed 10
            // seconds, with negative values for backward. They do not depend on settings.
            VideoWindow.Instance.JumpInTime(60.0);
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Large Jump Backward")]
        [WindowsTarget("Large Jump Backward", "Jump back by 60 seconds", true, false, -7, image = "<-play")]
        [Hotkey("<shift>", Shortcuts.SHIFT, Shortcuts.LEFT)]
        [BigButton("LargeJumpBackward_32", false, false, "", "Large Jump Backward")]
        [JobRunnerTarget("Tools.Video Control.Large Jump Backward", true)]
        internal void onVideoLargeJumpBackward()
        {
            VideoWindow.Instance.JumpInTime(-60.0);
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Small Jump Forward")]
        [WindowsTarget("Small Jump Forward", "Jump ahead by 10 seconds", true, true, -999, image = "play->")]
        [Hotkey("<ctrl>", Shortcuts.CONTROL, Shortcuts.RIGHT)]
        [BigButton("SmallJumpForward_32", false, false, "", "Small Jump Forward")]
        [JobRunnerTarget("Tools.Video Control.Small Jump Forward", true)]
        internal void onVideoSmallJumpForward()
        {
            VideoWindow.Instance.JumpInTime(10.0);
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Small Jump Backward")]
        [WindowsTarget("Small Jump Backward", "Jump back by 10 seconds", true, true, -999, image = "<-play")]
        [Hotkey("<ctrl>", Shortcuts.CONTROL, Shortcuts.LEFT)]
        [BigButton("SmallJumpBackward_32", false, false, "", "Small Jump Backward")]
        [JobRunnerTarget("Tools.Video Control.Small Jump Backward", true)]
        internal void onVideoSmallJumpBackward()
        {
            VideoWindow.Instance.JumpInTime(-10.0);
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Increase Play Speed")]
        [WindowsTarget("Increase Play Speed", "Increase play speed", true, true, -4, image = "play+")]
        [Hotkey("<alt>", Shortcuts.ALT, Shortcuts.RIGHT)]
        [BigButton("IncreasePlaySpeed_32", false, false, "", "Increase Play Speed")]
        internal void onVideoIncreasePlaySpeed()
        {
            // Play speed changes are delegated to the shared video window instance.
            VideoWindow.Instance.IncreasePlaySpeed();
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Decrease Play Speed")]
        [WindowsTarget("Decrease Play Speed", "Decrease play speed", true, true, -3, image = "play-")]
        [Hotkey("<alt>", Shortcuts.ALT, Shortcuts.LEFT)]
        [BigButton("DecreasePlaySpeed_32", false, false, "", "Decrease Play Speed")]
        internal void onVideoDecreasePlaySpeed()
        {
            VideoWindow.Instance.DecreasePlaySpeed();
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Bring Video")]
        [WindowsTarget("Bring Video Here", "Bring Video to picked position", true, true, -6, image = "Bring_video")]
        [Hotkey("<ctrl>", Shortcuts.CTRL_F1, Shortcuts.F1)]
        [BigButton("BringVideo_32", false, false, "", "Bring Video")]
        [JobRunnerTarget("Tools.Video Control.Bring Video", true, 1)]
        internal void onBringVideo()
        {
            bringvideo();
        }

        [Category("File")]
        [Group("Video Control")]
        [Caption("Bring Video and Play")]
        [WindowsTarget("Bring Video Here & Play", "Bring Video Here & Play", true, true, -5, image = "Bring_video")]
        [Hotkey("<ctrl>", Shortcuts.CTRL_F2, Shortcuts.F2)]
        [BigButton("BringVideoAndPlay_32", false, false, "", "Bring Video and Play")]
        [JobRunnerTarget("Tools.Video Control.Bring Video and Play", true)]
        internal void onBringVideoAndPlay()
        {
            bringvideo();
            // Plays after the jump. If `bringvideo` returned early (no track or no video at the
            // location), `Play` still runs on the video window.
            VideoWindow.Instance.Play();
        }

        [Category("File")]
        [Group("Video Control")]
        [WindowsTarget("Bring Video Here", "Region of the active DBSurvey to nearest GPS Track and image", true, true, -35)]
        [Caption("Bring Video®")]
        [JobRunnerTarget("File.Video.Bring Video", true)]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("Bring Video")]
        public void OnNewVesselWaypoint()
        {
            // The two "Bring Video" commands differ only in the flag passed to
            // `newVesselWaypoint`: false here, true for AUTO.
            newVesselWaypoint(false);
        }

        [Category("File")]
        [Group("Video Control")]
        [WindowsTarget("Bring Video Here Auto", "Region of the active DBSurvey to nearest GPS Track and ONLY open image if video is not available", true, true, -34)]
        [Caption("Bring Video® AUTO")]
        [JobRunnerTarget("File.Video.Auto.Bring Video AUTO", true)]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("Bring Video AUTO")]
        public void OnNewVesselWaypointAuto()
        {
            newVesselWaypoint(true);
        }

        void bringvideo()
        {
            // A track must exist. `getTrack` receives the task caption, which it can use in its
            // own message.
            var track = getTrack("Bring video here");
            if (track == null)
            {
                return;
            }

            var timeAtShip = getCameraTargetTime();
            // `DateTime.MinValue` is the "no time found" result of `getCameraTargetTime`. It is
            // logged rather than shown as a dialog, and the windows are left as they are.
            if (timeAtShip == DateTime.MinValue)
            {
                GlobalSingleton.LogMessage("No video at location");
                return;
            }

            // The two crash-log markers bracket the window opening. A crash log then shows whether
            // a failure happened while opening the windows or during the seek.
            Alvetro.Utils.ECrashLog.sLogMessage("A");
            EnsureVideoWindowOpen();
            Alvetro.Utils.ECrashLog.sLogMessage("B");
            VideoWindow.Instance.JumpToTimePosition(timeAtShip);
        }

        internal void EnsureVideoWindowOpen()
        {
            // Both windows are opened either way; only the order changes. The window named by the
            // preference is opened second. Each helper opens only windows that are currently
            // hidden, so calling this while both are visible changes nothing.
            if (GlobalSingleton.DataModel.projectSettings.eventSettings.m_bVideoPreferredOverImaging)
            {
                ToggleNearestImageWindow();
                ToggleVideoWindow();
            }
            else
            {
                ToggleVideoWindow();
                ToggleNearestImageWindow();
            }
        }

        private static void ToggleNearestImageWindow()
        {
            // Only nearest-image views flagged `m_bVisible` whose form is hidden are toggled.
            // Forms already on screen are not toggled, so they cannot be closed by accident.
            foreach (var nmi in GlobalSingleton.DataModel.getSelectables<NMNearestImageView>())
            {
                if (nmi != null && nmi.m_bVisible && !nmi.form.Visible)
                {
                    GlobalSingleton.MF.toggleForm(nmi.form);
                }
            }
        }

        private static void ToggleVideoWindow()
        {
            // The video window is toggled only when it is hidden and a video manager exists
            // (looked up with `false`). Without a manager it stays closed.
            if (!VideoWindow.FormVisible && GlobalSingleton.DataModel.getVideoManager(false) != null)
            {
                GlobalSingleton.MF.toggleForm(VideoWindow.Instance);
            }
        }

        [Category("File")]
        [Group("Project")]
        [Caption("Project Settings...")]
        [WindowsTarget("Project Settings...", "Show Project Settings form", true, true, 3)]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("Dredging")]
        [JobRunnerTarget("!Project.Archived/", true, 1)]
        internal void onSelectProjectSettings()
        {
            var template = new SelectTemplate();
            var af = new AutoForm(template, @"New Project", 330, false);
            af.HideResetButton();
            if (!af.ShowDialog(GlobalSingleton.MF))
            {
                return;
            }

            template.saveRecentlySelected();
            loadProjectSettings(template.getPath());
            af.Dispose();
        }

        #region Perio

        [Category("File")]
        [Group("Projects")]
        [Caption("Perio II Wizard")]
        [WindowsTarget("Perio I & II Wizard", "Create a new Perio I or II project", true, true, 2,
            image = "PerioII_128.jpg", alignment = "Apply template", Icon = "Perio+O_32", TargetPriority = 4)]
        [BigButton("Perio_32", true, true, Alignment = "New", Caption = @"New", TargetPriority = 5)]
        [MinLevel(LegacyMigration.I2_0_1)]
        [CheckIconLicense("Perio_32", UserAgreementConstants.Screens.NEW_PROJECT_FROM_TEMPLATE_PERIO)]
        [JobRunnerTarget("File.Projects.Perio II Wizard", true)]
        [IconTarget("PerioII_128.jpg")]
        public static void PerioWizard()
        {
            // Starts the Perio flow with a null argument.
            PerioEntry.s_onPerio(null);
        }

        #endregion


        #region Blue ROV wizard

        [Category("File")]
        [Group("Projects")]
        [Caption("Blue ROV Wizard")]
        [WindowsTarget("Blue ROV Wizard", "Create a new Blue ROV project", true, true, 1, image = "Templates_128.jpg", alignment = "Apply template", TargetPriority = 4)]
        [BigButton("ROV_32", true, true, Alignment = "New", Caption = "New", TargetPriority = 4)]
        [JobRunnerTarget("File.Projects.Blue ROV Wizard", true, 2)]
        [MinLevel(LegacyMigration.I2_1_1)]
        [CheckExtensionLicense(DataModel.programFeatures.ROVProject, DataModel.programFeatures.BlueRov2)]
        [IconTarget("Templates_128.jpg")]
        public static void onBlueROVWizard()
        {
            // Forwards to `ROVController.s_onB0l0u0e0RfOfV` with a null argument.
            ROVController.s_onB0l0u0e0RfOfV(null);
        }

        #endregion

        #region Simulator

        [Category("File")]
        [Group("Projects")]
        [Caption("Simulator")]
        [WindowsTarget("Simulator", "Create a new Blue ROV simulator", true, true, 1, image = "Templates_128.jpg", alignment = "Apply template", TargetPriority = 4)]
        [BigButton("Simulator_32", true, true, Alignment = "New", Caption = "New", TargetPriority = 4)]
        [JobRunnerTarget("Tools.Simulator", true)]
        [MinLevel(LegacyMigration.I2_3_0)]
        [CheckLicense(DataModel.programFeatures.BlueROVSimulator)]
        [IconTarget("Templates_128.jpg")]
        public static void onSimulator()
        {
            // Forwards to the controller's simulator entry with a null argument.
            ROVController.s_onSimulator(null);
        }

        #endregion

        #region VideoRayPRO4
        /// <summary>
        /// Ranks a template file by the part of its name after the first '+', with the project
        /// extension removed and case ignored. For example, "Vehicle+USBLFix" plus the extension
        /// gives "usblfix" and rank 4. The five known kinds rank 5 to 1; anything else gets 666.
        /// The name must contain a '+', because the code reads `Split('+')[1]`.
        /// </summary>
        static int MobulaGetSortIndex(FileInfo fileInfo)
        {
            var s = fileInfo.Name.ToLower();
            // The length to keep is the original name's length minus the extension's length,
            // applied to the lowercased copy. This assumes the name ends with the project
            // extension.
            var t = s.Substring(0, fileInfo.Name.Length - GlobalSingleton.RenriNixApplication.GetProjectExtension().Length).Split('+')[1];
            switch (t)
            {
                case "usblgps":
                    return 5;
                case "usblfix":
                    return 4;
                case "external":
                    return 3;
                case "manualfix":
                    return 2;
                case "freeflying":
                    return 1;
                default:
                    return 666;
            }
        }

        [Category("File")]
        [Group("Projects")]
        [Caption("VideoRayPRO4 / Mobula")]
        [WindowsTarget("VideoRayPRO4 / Mobula", "Create a new VideoRayPRO4 project", true, true, 1, image = "Templates_128.jpg", alignment = "Apply template", TargetPriority = 4)]
        [BigButton("VideorayPRO_32", true, true, Caption = "New", Alignment = "New", TargetPriority = 4)]
        [MinLevel(LegacyMigration.I3_0_1)]
        [CheckExtensionLicense(DataModel.programFeatures.ROVProject, DataModel.programFeatures.VRPRO4)]
        [JobRunnerTarget("File.Projects.VideoRayPRO4 / Mobula", true)]
        [IconTarget("Templates_128.jpg")]
        public static void onVideoRayPRO4Wizard()
        {
        }

        #endregion

        #region VideoRayPRO5

        [Category("File")]
        [Group("Projects")]
        [Caption("VideoRay Mission Specialist v2")]
        [WindowsTarget("VideoRay Mission Specialist v2", "Create a new VideoRay Mission Specialist v2 project", true, true, 1, image = "Templates_128.jpg", alignment = "Apply template", TargetPriority = 4)]
        [BigButton("VideorayPRO_32", true, true, Caption = "New", Alignment = "New", TargetPriority = 4)]
        [MinLevel(LegacyMigration.I3_0_1_3)]
        [CheckExtensionLicense(DataModel.programFeatures.ROVProject, DataModel.programFeatures.VRPRO5)]
        [JobRunnerTarget("File.Projects.VideoRay Mission Specialist v2", true)]
        [IconTarget("Templates_128.jpg")]
        public static void onVideoRayPRO5Wizard()
        {
        }
        #endregion

        #region VR Defender

        [Category("File")]
        [Group("Projects")]
        [Caption("VR Defender")]
        [WindowsTarget("VR Defender", "Create a new VR Defender project", true, true, 1, image = "Templates_128.jpg", alignment = "Apply template", TargetPriority = 4)]
        [BigButton("VRDefender_32", true, true, Alignment = "New", Caption = "New")]
        [JobRunnerTarget("File.Projects.VR Defender", true)]
        [MinLevel(LegacyMigration.I3_0_0)]
        [CheckExtensionLicense(DataModel.programFeatures.ROVProject, DataModel.programFeatures.VRDefender)]
        [IconTarget("Templates_128.jpg")]
        public static void onVideoRayDefenderWizard()
        {
            // Forwards to the controller's VR Defender entry with a null argument.
            ROVController.s_onVRDefender(null);
        }

        #endregion

        #region Seatronics Valor 

        [Category("File")]
        [Group("Projects")]
        [Caption("Citadel")]
        [WindowsTarget("Citadel", "Citadel", true, true, 1, image = "Templates_128.jpg", alignment = "Apply template", TargetPriority = 4)]
        [BigButton("Citadel_32", true, true, Alignment = "New", Caption = "Citadel", TargetPriority = 5)]
        [JobRunnerTarget("File.Projects.Citadel", true)]
        [MinLevel(LegacyMigration.I3_4_0)]
        [CheckExtensionLicense(DataModel.programFeatures.ROVProject, DataModel.programFeatures.Citadel)]
        [IconTarget("Templates_128.jpg")]
        public static void onSeatronicsValorWizard()
        {
            // Forwards to the controller's Valor entry with a null argument.
            ROVController.s_onValor(null);
        }


        [Category("File")]
        [Group("Projects")]
        [Caption("Acomar")]
        [WindowsTarget("Acomar", "Acomar", true, true, 1, image = "Templates_128.jpg", alignment = "Apply template", TargetPriority = 4)]
        [BigButton("Acomar_32", true, true, Alignment = "New", Caption = "Acomar")]
        [JobRunnerTarget("File.Projects.Acomar", true)]
        [MinLevel(LegacyMigration.I5_7_0)]
        [CheckExtensionLicense(DataModel.programFeatures.ROVProject, DataModel.programFeatures.Acomar)]
        [IconTarget("Templates_128.jpg")]
        public static void onAcomarWizard()
        {
            throw new NotSupportedException("ACOMAR under implemnetation");
        }


        #endregion

        #region UCA Setup
        [Category("File")]
        [Group("Projects")]
        [Caption("UCA Projects")]
        [WindowsTarget("UCA Projects", "Create an UCA project", true, true, 1, image = "Templates_128.jpg", alignment = "Apply template", TargetPriority = 4)]
        [BigButton("UCA_32", BigButtonAttribute.Type.New, Alignment = "New", Caption = "UCA Projects", TargetPriority = 5)]
        [JobRunnerTarget("File.Projects.UCA Projects", true)]
        [MinLevel(LegacyMigration.I2_3_0)]
        [CheckLicense(DataModel.programFeatures.UCA)]
        [IconTarget("Templates_128.jpg")]
        public static void onUcaSetupWizard()
        {
            // Online connections are allowed before the template form is built, so the setting is
            // already on even when the form turns out not valid and is never shown.
            GlobalSingleton.DataModel.GetOnlineManager().SetAllowConnections(true);
            // The form receives `UcaGetSortIndex` as its ranking function and is shown modally
            // only when it reports `Valid`.
            var uca = new UcaTemplateForm(UcaGetSortIndex);
            if (uca.Valid)
            {
                uca.ShowDialog(GlobalSingleton.MF);
            }
        }

        /// <summary>
        /// Ranks a template file by lowercase substrings of its name, checked in a fixed order.
        /// "custom" wins first with 1000, then "crane" with 333. Names with "excavator" get 1, or 2
        /// if they also contain "clam", or 3 if they contain "clam" and "rotating". Anything else
        /// gets 555. For example, "Rotating_Clam_Excavator" gives 3, while "Crane_Excavator" gives
        /// 333 because the crane test comes first.
        /// </summary>
        static int UcaGetSortIndex(FileInfo fileInfo)
        {
            var s = fileInfo.Name.ToLower();
            if (s.Contains("custom"))
            {
                return 1000;
            }

            if (s.Contains("crane"))
            {
                return 333;
            }

            if (s.Contains("excavator"))
            {
                if (s.Contains("clam"))
                {
                    if (s.Contains("rotating"))
                    {
                        return 3;
                    }

                    return 2;
                }

                return 1;
            }

            return 555;
        }
        #endregion

        [Category("Dredging")]
        [OptionsCaption("S-DIG", "New Excavator Project")]
        [WindowsTarget("New Excavator Project", "Create a new S-DIG project", true, true, 6, image = "Excavator_32", alignment = "S-DIG", TargetPriority = 666)]
        [Caption("New S-DIG")]
        [BigButton("Excavator_32", BigButtonAttribute.Type.New, Alignment = "New", TargetPriority = 0)]
        [JobRunnerTarget("Import.New S-DIG", true)]
        [JobRunnerTarget("File.Projects.New S-DIG", true)]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Priority(16)]
        [InitStartup(14)]
        [CheckIconLicense("Excavator_32", UserAgreementConstants.Screens.NEW_EXCAVATOR_PROJECT)]
        [ChildTree(new[] { typeof(ExcavatorSetupNode) })]
        public static void onNewExcavatorRoot()
        {
            // Adds a new excavator setup node as a child of the project found among the
            // selectables.
            GlobalSingleton.DataModel.getSelectable<EProject>().AddChild(new NaviModel.Dredging.ExcavatorSetupNode());
        }

        public static IPointcloudToolbar getSelectedPointCloud(string task = null)
        {
            // Only the currently selected item is considered. A point cloud that exists but is not
            // selected is not found, and the command gets a warning (when `task` is given) and
            // null.
            if (GlobalSingleton.DataModel.GetSelectedItem() is IPointcloudToolbar p)
            {
                return p;
            }

            if (task != null)
            {
                EMessageBox.ShowWarning("No point clouds in project", task);
            }

            return null;
        }

        [Category("Edit")]
        [OptionsCaption("S-CAN/S-LCB", "Point Cloud Export XYZ")]
        [WindowsTarget("Export XYZ", "Export point cloud in XYZ format", true, true, 4,
            Shortcut = Shortcuts.CTRL_SHIFT_X)]
        [Caption("Export XYZ")]
        [MinIntJob(eJobType.DREDGING, 2)]
        [ContextMenuTarget("", "Point Cloud Export XYZ", true)]
        [JobRunnerTarget("PC.Point Cloud Export XYZ")]
        [Alignment("S-CAN/S-LCB")]
        internal void onPointCloudExportXYZ()
        {
            var p = getSelectedPointCloud("Point Cloud Export XYZ");
            if (p == null)
            {
                return;
            }

            // Export is delegated to the selected point cloud; this command only locates it.
            p.onSaveAsXYZ();
        }

        [Category("Edit")]
        [OptionsCaption("S-CAN/S-LCB", "Optimize Point Cloud")]
        [WindowsTarget("Optimize", "Optimize Point Cloud", true, true, 3)]
        [ContextMenuTarget("", "Point Cloud Optimize", true)]
        [JobRunnerTarget("PC.Point Cloud Optimize", true)]
        [Alignment("S-CAN/S-LCB")]
        internal void onPointCloudOptimize()
        {
            var p = getSelectedPointCloud("Point Cloud Optimize");
            p?.onOptimizePointCloud();
        }

        [Category("Edit")]
        [OptionsCaption("S-CAN/S-LCB", "Align Point Cloud")]
        [WindowsTarget("Point Cloud Align", "Point Cloud Align", true, true, 7, IsWindowsTarget = false,
            PreCondition = "AlignPointCloudAvailable")]
        [JobRunnerTarget("PC.Point Cloud Align", true, 2)]
        [ToolStripTarget(6, 2, selectableType.PointCloud)]
        [MinIntJob(eJobType.DREDGING, 2)]
        [Alignment("S-CAN/S-LCB")]
        internal void onPointCloudAlign()
        {
            // The feature check runs before the point cloud lookup. Without the `PointCloudAlign`
            // feature the command stops before any selection warning can appear.
            if (!CheckProgramFeature(true, DataModel.programFeatures.PointCloudAlign))
            {
                return;
            }

            var p = getSelectedPointCloud("Point Cloud Align");
            p?.onPointCloudAlign();
        }

        [Category("Edit")]
        [OptionsCaption("S-CAN/S-LCB", "Point Cloud Increase Point Size")]
        [AutoCaptionAttribute.Ignore]
        [Caption("Larger Points")]
        [JobRunnerTarget("PC.Point Cloud Larger Points", false, 1)]
        [WindowsTarget(PreCondition = "PointCloudSelected")]
        [ToolStripTarget(6)]
        [ContextMenuTarget("", "Point Cloud Larger Points", true)]
        [Alignment("S-CAN/S-LCB")]
        [MinIntJob(eJobType.DREDGING, 2)]
        internal void onPointCloudLargerPoints()
        {
            var p = getSelectedPointCloud("Point Cloud Larger Points");
            if (p == null)
            {
                return;
            }

            // The point size change is followed by a repaint of every view, so all views show the
            // new size.
            p.onIncreasePointSize();
            GlobalSingleton.updateAllViews();
        }

        [Category("Edit")]
        [OptionsCaption("S-CAN/S-LCB", "Point Cloud Decrease Point Size")]

        [Caption("Smaller Points")]
        [JobRunnerTarget("PC.Point Cloud Smaller Points")]
        [WindowsTarget(PreCondition = "PointCloudSelected")]
        [ToolStripTarget(6)]
        [ContextMenuTarget("", "Point Cloud Smaller Points", true)]
        [Alignment("S-CAN/S-LCB")]
        [MinIntJob(eJobType.DREDGING, 2)]
        internal void onPointCloudSmallerPoints()
        {
            var p = getSelectedPointCloud("Point Cloud Smaller Points");
            if (p == null)
            {
                return;
            }

            // Same pattern as the larger-points command: change the size on the selected cloud,
            // then repaint every view.
            p.onDecreasePointSize();
            GlobalSingleton.updateAllViews();
        }

        [Category("Edit")]
        [OptionsCaption("S-CAN/S-LCB", "Point Cloud Toggle No Tool")]
        [WindowsTarget("No tool", "Point Cloud Toggle No Tool", true, true, 5)]
        [JobRunnerTarget("PC.Point Cloud No Tool", true)]
        [Alignment("S-CAN/S-LCB")]
        internal void onPointCloudNoTool()
        {
            var p = getSelectedPointCloud("Point Cloud Tool");
            if (p == null)
            {
                return;
            }

            // Turns off the active tool on the selected point cloud. The caption passed for the
            // warning is "Point Cloud Tool".
            p.onDisableTool();
        }

        [Category("Edit")]
        [OptionsCaption("S-CAN/S-LCB", "Point Cloud Transform Tool")]
        [WindowsTarget("Transform tool", "Point Cloud Transform Tool", true, true, 6)]
        [JobRunnerTarget("PC.Point Cloud Transform Tool", true)]
        [Alignment("S-CAN/S-LCB")]
        internal void onPointCloudTransformTool()
        {
            // Gated on the `PointCloudTransformTool` feature before the selected cloud is looked
            // up. The tool is set only when a point cloud is selected.
            if (!CheckProgramFeature(true, DataModel.programFeatures.PointCloudTransformTool))
            {
                return;
            }

            var p = getSelectedPointCloud("Point Cloud Transform Tool");
            p?.setTransformTool();
        }
    }
}
