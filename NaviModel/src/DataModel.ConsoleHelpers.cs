/*
 * Command handlers for DataModel that the log window and menus reach: toggling coverage assist, a
 * tide port dialog whose close handler builds a port and adds it to the tide manager, a patch-test
 * launcher that reads a folder tree from the NaviEdit database and lets the user pick a folder
 * with blocks, and several test and utility routines. firePluginCommand is a reflection dispatcher
 * that looks for a public static void method named "s_on" plus the command in this assembly and in
 * the plugin assemblies. tryTelvevanTestTransformationWithShift runs a fixed point through a
 * Helmert shift and a transverse Mercator projection and measures how far it lands from a fixed
 * reference. The ppm helpers convert between parts per million and scale factors.
 */
using CefSharp.WinForms;
using IxbeLia.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.SVProfiles;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.GDAL;
using CaltaTec;
using Alvetro.MGeodesy.Definitions;
using System.Reflection;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using System.IO;
using Alvetro.Common.Utils.Calculator;
using NaviModel.Workspace;
using NaviModel.MOVE3;
using NaviModel.MBE_Calibration;
using NaviModel.Runline;
using static Alvetro.Utils.ECrashLog.Method;
using NaviModel;
using Newtonsoft.Json;
using static Alvetro.Utils.ECrashLog;
using Alvetro.Common.Utils;
using System.Windows.Forms;

namespace NaviModel
{
    public partial class DataModel : ENMSelectable, IDocument, IDrawRoot, IObjectFactory, GLParameters.IGraphicsErrorListener, ECamera.IListener, AsciiExportForm.ErrorListener, ObjectFormater
    {

        public void onCoverageAssist()
        {
            // On a supervisor the toggle is sent as a message instead of being applied here, and
            // the early return stops a second, local toggle.
            if (SyncRoot.IsSupervisor())
            {
                SyncRoot.TransmitSupervisorToggleCoverageAssisMessage();
                return;
            }

            CoverageAssist.toggle();
        }

        public void onCoverageAssistRunline()
        {
            // The instance is reached through Target, so it can be null when no coverage assist
            // exists, and then nothing happens.
            CoverageAssist assist = CoverageAssist.instance.Target;
            if (assist == null) return;

            assist.onCreateRunline();
        }

        private bool firePluginCommand(string command, logWindowParams param)
        {
            // Both the command and each method name are lowercased, so matching ignores case:
            // "catenarytool" finds s_onCatenaryTool.
            command = command.ToLower();
            // This assembly's types come before the plugin assemblies' types, so if both define
            // the same handler, the one in this assembly is found first and runs.
            var @types = GetType().Assembly.GetTypesSafe().Concat(GlobalSingleton.RenriNixApplication.PluginAssemblies().SelectMany(x => x.GetTypesSafe())).ToArray();
            foreach (Type t in types)
            {
                // GetMethods without binding flags returns only public methods, so private or
                // internal handlers are never found.
                var tps = t.GetMethods();
                foreach (MethodInfo m in tps)
                {
                    if (m.Name.ToLower() == "s_on" + command && m.IsStatic && m.ReturnType == typeof(void))
                    {
                        ParameterInfo[] parms = m.GetParameters();
                        // A handler with one parameter receives the log window parameters, and one
                        // with none is called bare. A matching name with two or more parameters is
                        // skipped and the search goes on.
                        if (parms.Length == 1)
                        {
                            // Invoke wraps any exception the handler throws in a
                            // TargetInvocationException, which reaches the caller.
                            m.Invoke(null, new object[] { param });
                            return true;
                        }
                        else if (parms.Length == 0)
                        {
                            m.Invoke(null, null);
                            return true;
                        }
                    }
                }
            }
            // False means no handler matched, so the caller can try other handling or report the
            // command as unknown.
            return false;
        }

        private void onRobotStatus()
        {
            string targetDir = "\\\\datastore.example\\data\\DataSets\\Internal_use_only\\_TestData\\NaviModel\\TestRobot\\successlog";
            string path2 = Path.Combine(targetDir, "status.html");

            // The HTML is built into the target folder first, and the ready message opens the
            // status.html that was written there.
            if (StatusTableBuilder.buildStatusHtml(targetDir))
            {
                EUtil.showFileReadyMessage(path2, "Robot status table", true, true);
            }
            else
            {
                EMessageBox.ShowError("Failed", "Build robot status table");
            }
        }

        /// <summary>
        /// Takes a fixed latitude/longitude, applies the Helmert transform forward or backward,
        /// projects the result with transverse Mercator and returns its distance from a fixed
        /// easting/northing. The two scale arguments multiply the shifts and the rotations, so
        /// callers can compare sign or unit variants. For example, scaleoffset -1 flips all three
        /// shifts, and a smaller result means that variant lands closer to the reference.
        /// </summary>
        private static double tryTelvevanTestTransformationWithShift(double scaleoffset, double scalerotations, bool shiftForward)
        {
            double dx;                      // Helmert shift X
            double dy;                      // Helmert shift Y
            double dz;                      // Helmert shift Z
            double rotX;                    // Rotation about X
            double rotY;                    // Rotation about Y
            double rotZ;                    // Rotation about Z
            double rotScale;                // Scale
            double a;                       // inverse flattening of source ellipsoid
            double rFlat;                   // semi-major axis of source ellipsoid
            double de = 9;
            double rfs = 1;
            double fe = 3500000;            // False Easting in meters
            double fn = 0;                  // False Northing
            double lat = 0;                 // lat in degrees
            double lon = 0;                 // lon in degrees

            EVector2D en;

            {
                lat = Geometry.toDegrees(9 /*DEG*/, 36 /*MIN*/, 32.06913 /*SEC*/);
                lon = Geometry.toDegrees(53 /*DEG*/, 36 /*MIN*/, 7.708 /*SEC*/);

                en = new EVector2D(3540379.474, 5941366.121);

                // Only dx, dy, dz use scaleoffset and only the three rotations use scalerotations.
                // rotScale is never scaled.
                double scl = scaleoffset;
                dx = -589.1595 * scl;
                dy = -69.5748 * scl;
                dz = -405.3311 * scl;

                scl = scalerotations;
                rotX = 0.5704 * scl;
                rotY = 0.1088 * scl;
                rotZ = 3.3373 * scl;
                rotScale = 9.2092;

                a = 299.1528128;
                rFlat = 6.377397155e6;
            }

            // The target ellipsoid is built from the WGS84 semi-major axis and inverse flattening,
            // and the source ellipsoid from rFlat and a.
            var ref_ell = new Ellipsoid(ReferenceSystem.WGS84.datum.ellipsoid.semiMajor, ReferenceSystem.WGS84.datum.ellipsoid.invFlat);
            var toTimOFF = new Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.HelmertTransform(new Ellipsoid(rFlat, a), ref_ell, dx, dy, dz, rotX, rotY, rotZ, rotScale);
            // The projection gets the same a and rFlat as the Helmert source ellipsoid, so it
            // works on the source ellipsoid's values.
            var toTimer = new Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.TransverseMercator(0, de, rfs, fe, fn, a, rFlat, true);

            // The point is packed as (lat, lon) in degrees, in that order, before it is
            // transformed.
            EVector2D p = new EVector2D(lat, lon);
            EVector2D p2 = shiftForward ? toTimOFF.projectForward(p) : toTimOFF.projectBackward(p);
            EVector2D p3 = toTimer.projectForward(p2);
            return p3.Distance(en);
        }


        public void onTideCalculator()
        {
            // The dialog is modal. Nothing happens after it returns, because f_FormClosed does all
            // the work of adding the port.
            NaviModel.Tide.PortSetupForm f = new NaviModel.Tide.PortSetupForm();
            f.SetHelpUrl(GetHelpFile(), "Tide_PortAndTidalParametres.htm#TideAddPortAndTidalParams");
            f.FormClosed += f_FormClosed;
            f.ShowDialog(GlobalSingleton.MF);
        }

        void f_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The tide manager is fetched before AddPort is checked, so this call runs even when
            // the dialog was closed without adding a port.
            NaviModel.Tide.Tide t = GlobalSingleton.DataModel.GetManager<NaviModel.Tide.Tide>(true) as NaviModel.Tide.Tide;
            NaviModel.Tide.PortList p = new NaviModel.Tide.PortList();
            var port = sender as NaviModel.Tide.PortSetupForm;
            // A dialog closed without choosing to add returns here, and no port is built or added.
            if (!port.AddPort) return;
            p.Name = port.TextBoxPortName;
            p.Easting = port.Easting;
            p.Northing = port.Northing;
            p.MeanSeaLevel = port.MeanSeaLevel;
            p.useAdmiralityMethod = port.useAdmiralityMethod;
            // The Admiralty flag is set on the port and on its calc object so that both use the
            // same method.
            p.calc.useAdmiralityMethod = port.useAdmiralityMethod;
            p.location = new EVector3D(port.Easting, port.Northing, 0.0);
            p.calculator = port.GetCalculator;
            p.EModel.Name = p.Name.Trim();
            // Only a path to an existing file is remembered in Recent and stored on the port and
            // its calculator. A non-empty path that doesn't exist gives a warning, an empty path
            // is skipped silently, and the port is added in every case.
            if (File.Exists(port.AdmiralityConstantsPath))
            {
                Alvetro.Utils.Recent.setString("admiralityTableConstants", port.AdmiralityConstantsPath);
                p.m_sAdmiralityConstantsFile = port.AdmiralityConstantsPath;
                p.calc.absoluteFilePathToAdmiralityConstants = port.AdmiralityConstantsPath;
            }
            else
            {
                if (port.AdmiralityConstantsPath.Length > 0)
                    EMessageBox.ShowWarning("Path to admiralty file could not be found!", "Admiralty constants"); 
            }
            // The port becomes a child of the tide manager, and Refresh updates it so the new
            // entry shows.
            t.AddChild(p);
            t.Refresh();
        }

        public void onPatchTest()
        {
            // Any failure, including a failed database lookup, ends in the error box below, which
            // suggests checking the NaviEdit install.
            try
            {
                // find the location of NaviEdit in the users configuration
                var conf = SelroNor.NEDBAccess.GetNaviEditCurrentDbLogin();
                // get a reference to the root folder
                var r = (SelroNor.NaviEditEntry)SelroNor.NEDBAccess.rootFolder(conf.SQLServerName, conf.SQLDataBase);
                // get everything below the root (if it contains 10.000+ blocks this might take a very long time)
                var tree = SelroNor.NEDBAccess.loadEverything(r.db);

                var col1 = new List<string>();
                col1.Add("Folder");
                col1.Add("Blocks");
                List<List<string>> rows = new List<List<string>>();
                List<SelroNor.NEDBAccess.loadTree> nodes = new List<SelroNor.NEDBAccess.loadTree>();
                // rows and nodes are filled in step, so the row index listSelect returns indexes
                // straight into nodes.
                collectFolders(tree, rows, nodes);
                var iSelected =
                    Alvetro.Utils.EUtil.listSelect(col1, rows, "Patch Test Folder",
                    0,
                    ColumnHeaderAutoResizeStyle.HeaderSize,
                    null,/*colors*/
                    null,/*sizes*/
                    null,/*selection*/
                    "",/*text for last col after table*/
                    null/*min sizes*/);

                // A negative index means the user cancelled the selection.
                if (iSelected < 0)
                {
                    return;
                }

                // Only one calibration window may be open. The check comes after folder selection,
                // so the user picks a folder first and only then learns another window is running.
                if (MainForm.CalibrationForm != null && !MainForm.CalibrationForm.IsDisposed)
                {
                    EMessageBox.ShowWarning("Patch test is already running. Please close the running patch test window first.", "Patch test");
                    return;
                }
                MainForm.CalibrationForm = new NaviModel.MBE_Calibration.MBE_Calibration_MainWindow(nodes[iSelected].blocks, "");
                // Show is skipped when the new window is already disposed right after
                // construction.
                if (!MainForm.CalibrationForm.IsDisposed)
                    MainForm.CalibrationForm.Show(GlobalSingleton.MF);
            }
            catch (Exception ex)
            {
                EMessageBox.ShowError(ex.Message + "\n\nMake sure NaviEdit is installed", "Couldn't start patch test");
            }
        }

        void onDesigner()
        {
            Compiler.onDesigner();
        }

        /// <summary>
        /// Walks the tree depth first, parents before children. Only folders with at least one
        /// block become rows, but folders without blocks are still searched for blocks in their
        /// subfolders.
        /// </summary>
        private void collectFolders(SelroNor.NEDBAccess.loadTree t, List<List<string>> rows, List<SelroNor.NEDBAccess.loadTree> nodes)
        {
            if (t.blocks.Count > 0)
            {
                var row = new List<string>();
                row.Add(t.folder.name);
                // The block count goes into the table as text, in the second column.
                row.Add("" + t.blocks.Count);
                rows.Add(row);
                nodes.Add(t);
            }
            foreach (var o in t.subFolders)
            {
                collectFolders(o, rows, nodes);
            }
        }

        void onEdgeDetectTest2()
        {
            Alvetro.Utils.EdgeDetector.burn2(@"C:\Users\surveyor\Desktop\ed2\20110818-081713.000@CENTRE.jpg");
        }

        void onEdgeDetectTest()
        {
            // The last argument is the starting folder. A null result means the user cancelled.
            var dir = EUtil.GetUserFolder("Select folder with *.jpg pipe images", "Edge Detect", "recentedfolder",
                @"C:\data\nmdemos\13 - Video Tool\NETMC\netmc.video\2011-0818-080427-000--CENTRE");
            if (dir == null) return;
            // The edge search runs through ProgressForm on the chosen folder, so the user sees its
            // progress.
            ProgressForm.Start("Edge Detection", dir, (threadinfo) => wFindEdges(threadinfo, dir), false, null, GlobalSingleton.MF);
        }

        double ppm2scale(double ppm)
        {
            // Converts parts per million to a scale factor: 5 ppm gives 1.000005, and -5 ppm gives
            // 0.999995.
            return 1.0 + ppm / 1e6;
        }

        double scale2ppm(double scale)
        {
            // Does the reverse of ppm2scale: 1.000005 gives about 5 ppm, subject to floating-point
            // rounding.
            return (scale - 1.0) * 1e6;
        }

    }
}
