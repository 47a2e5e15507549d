/*
 * Menu command handlers on the partial DataModel class; many show a dialog, read or update Recent
 * settings, and then act on the project tree, the camera or files on disk. Several handlers use
 * the camera state in GlobalSingleton.glp (target, distance, heading) to place geometry or size KP
 * steps, and they find their objects through getTrack, getDbSurvey or GetDigitizedLineManager,
 * returning early when one is missing. The SBD splitter runs in stages: onSbdSplitter opens a
 * non-modal settings form, onStartSplit checks it and starts a progress worker that calls
 * splitSbdFile for each file, and onSplitEnd reports back on the UI thread. Connection handlers
 * create or reuse a connection node under the project and keep it in MyNaviSuitConnectionNode.
 * File-association setup is static, runs without a DataModel instance, and parses the "Description
 * (.ext, .ext)" entries that getFileAssociationNames returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using NaviModel;
using NaviModel.ProjectTree;
using System.IO.Compression;
using CaltaTec;
using NaviModel.Commands;
using Alvetro.Common.Model;

namespace NaviModel
{
    public partial class DataModel : ENMSelectable, IDocument, IDrawRoot, GLParameters.IGraphicsErrorListener, IObjectFactory, ECamera.IListener, AsciiExportForm.ErrorListener, ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// Adds a digitized line built from the given points to the digitized-line manager, names
        /// it, refreshes the manager and selects the new line.
        /// </summary>
        public void addDigitizedLine(List<EVector3D> v_m, string name)
        {
            // A line needs at least two points; a null or one-point list shows an error and adds
            // nothing.
            if (v_m == null || v_m.Count < 2)
            {
                EMessageBox.ShowError("Can't create digitized line with less than two points", "Add Digitized Line");
                return;
            }

            // The true argument is passed so the manager can be obtained even in a project that
            // has no digitized lines yet; a null result still ends the call quietly.
            LinesManager lm = GetDigitizedLineManager(true);
            if (lm == null)
                return;


            // Every incoming point is scaled by 100 through Geometry.scale, so a coordinate of 1.5
            // becomes 150 in the stored line.
            var dl = new EDigitizedLine(EDigitizedLine.Types.None, Geometry.scale(v_m, 100.0));
            dl.EModel.Name = name;
            lm.AddChild(dl);
            Refresh(lm);
            Select(dl);
        }
        /// <summary>
        /// With no track loaded this returns the zero vector rather than null, so callers always
        /// get a position.
        /// </summary>
        public EVector3D GetCurrentVideoPosition_cm()
        {
            ETrack selectable = getTrack();
            return selectable == null ? new EVector3D(0.0, 0.0, 0.0) : selectable.GetVideoPosition_cm();
        }

        /// <summary>
        /// DateTime.MinValue stands for "no track" here; callers must test for it instead of null.
        /// </summary>
        public DateTime GetCurrentVideoTime()
        {
            var track_VisualVideo = getTrack();
            if (track_VisualVideo == null)
                return DateTime.MinValue;
            return track_VisualVideo.GetVideoTime();
        }

        /// <summary>
        /// Asks whether to add a palette image, asks for a file name, writes the palette image if
        /// wanted, then takes the screenshot.
        /// </summary>
        internal void onScreenshot()
        {
            // The palette question is asked only when the survey has a colour mode; otherwise no
            // palette image is made.
            bool createPaletteImage = false;
            var survey = getDbSurvey();
            if (survey?.getColorMode() != null)
            {
                // Button indices follow the "|" list: 0 makes a palette image, 1 skips it, 2
                // cancels the whole screenshot.
                var r = EMessageBox.Show("Create a palette image next to the screenshot?", "Screenshot", "Create palette image|No palette image|Cancel");
                if (r == 2)
                    return;
                else
                    createPaletteImage = r == 0;
            }

            // A cancelled save dialog returns null and nothing is written, not even the palette
            // image.
            var fn = EFile.saveFileDialog("PNG Image (*.png)|*.png|TIF Image (*.tif)|*.tif");
            if (fn == null)
                return;

            // The palette image is written before the screenshot, using the same base file name.
            if (createPaletteImage)
                savePaletteBitmap(fn);

            GlobalSingleton.MF.createScreenShot(fn);
        }

        /// <summary>
        /// Writes the current colour mode's palette as a PNG beside the screenshot; any failure is
        /// logged and the screenshot still goes ahead.
        /// </summary>
        private void savePaletteBitmap(string fn)
        {
            try
            {
                var moDll = getDbSurvey()?.getColorMode();
                if (moDll == null) return;

                // Each packed colour is split into three 0–255 channels by shifting 16, 8 and 0
                // bits, so 0x336699 gives (51, 102, 153); the list is then reversed before the
                // image is drawn.
                var clrs2 = moDll.getPalette()?.getColors().Select(x => new EVector3D((double)((x >> 0x10) & 0xff), (double)((x >> 0x08) & 0xff), (double)((x >> 0x00) & 0xff))).Reverse().ToList();
                string range = "";
                double min = 0;
                double max = 1;
                bool extrapolate = false;
                // getRange fills min and max by ref; if it leaves them unchanged, the image is
                // labelled with the defaults 0 and 1.
                moDll.getRange(ref range, ref min, ref max, ref extrapolate);

                // ChangeExtension swaps only the last extension, so "shot.png" becomes
                // "shot.palette.png" in the same folder.
                string bn = Path.ChangeExtension(fn, ".palette.png");
                var palettePng = EUtil.createPaletteImage(clrs2, min, max);
                palettePng.Save(bn, System.Drawing.Imaging.ImageFormat.Png);
                // The bitmap is disposed only after a successful save; the catch below covers a
                // failed Save.
                palettePng.Dispose();
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError("Couldn't save palette. " + e.Message);
            }
        }

        public void onNaviPacConnectionStatus()
        {
        }

        public void onNaviPacLoggingStatus()
        {
        }

        /// <summary>
        /// True when at least one Vessel in the data model is in a state other than Passive; with
        /// no vessels it is false.
        /// </summary>
        public bool AnyNonPassiveVehicles() => GlobalSingleton.DataModel.getSelectables<Vessel>().Select(x => x).FirstOrDefault(x => x.CurrentSurveyingState != SurveyingState.Passive) != null;

        /// <summary>
        /// Opens the online connect dialog, first saving the project on the main form's thread if
        /// any vessel is active.
        /// </summary>
        internal void onConnect()
        {
            // A save failure is only logged, so the connect dialog below opens whether or not the
            // save worked.
            if (AnyNonPassiveVehicles())
            {
                try
                {
                    GlobalSingleton.MF_Invoke(GlobalSingleton.DataModel.onSaveProject);
                }
                catch (Exception e) { GlobalSingleton.LogMessage(e.ToString()); }
            }

            // GetOnlineManager(true) is passed true so the manager is there even when the project
            // has none yet.
            GlobalSingleton.DataModel.GetOnlineManager(true).openConnectDialog();
        }

        /// <summary>
        /// Sets up a connection to the host in the given endpoint, either by starting a new project
        /// for it or by adding or updating a connection node in the open project.
        /// </summary>
        public void DoNewNaviPacConnection(System.Net.IPEndPoint res)
        {
            // The workspace setting defaults to false, and then the project step below is skipped.
            bool newProjectOnNewNaviPacConnection = GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("NEED_NEW_PROJECTON_NAVIPAC_CONNECTION", false);

            string host = res.Address.ToString();
            // Only the endpoint's address is used; the port is always this fixed value.
            ushort port = 4884;

            // Create a new project if this setting is true, and there is no project open
            if (newProjectOnNewNaviPacConnection)
            {
                String fn = GlobalSingleton.DataModel._ProjectFilePath;

                // The host is remembered in Recent whenever the setting is on, even if the user
                // later cancels the project dialog.
                Recent.setString("NAVIPACCONNECTION", host);

                // A new project is made only when no project file is open; with a project already
                // open the code falls through and reuses it.
                if (String.IsNullOrEmpty(fn))
                {
                    fn = EFile.saveFileDialog(DataModel.ProjectFilter, null, "RecentProjectFolder");

                    if (fn == null)
                    {
                        EMessageBox.ShowWarning("You need to create a project to connect to NaviPac", "Connect to NaviPac");
                        return;
                    }

                    File.Exists(fn);

                    // The new project and its connection node are created later through
                    // BeginInvoke on the main form, so this method returns before they exist.
                    GlobalSingleton.MF.BeginInvoke(new Action(() => { GlobalSingleton.MF.onNewNaviPacProject(fn, new NaviPacConnectionNode(host, port) ); }));
                    return;
                }
            }

            // This static flag is set before the node is made or updated, whichever branch runs
            // below.
            Vessel.hack_follow_vessel_on_first_message = true;

            // With no current node, or a node of another type, a new connection node is added
            // under the project; otherwise the existing one is reconfigured. Both run
            // synchronously on the main form's thread through Invoke.
            if (MyNaviSuitConnectionNode == null || MyNaviSuitConnectionNode is NaviPacConnectionNode == false)
            {
                GlobalSingleton.MF.Invoke(new Action(() =>
                {
                    var naviPacConnectionNode = new NaviPacConnectionNode(host, port);
                    GlobalSingleton.DataModel.getSelectable<EProject>().AddChild(naviPacConnectionNode);
                    MyNaviSuitConnectionNode = naviPacConnectionNode;
                    Refresh();
                }));
            }
            else
            {
                // The node to update is looked up again in the project rather than taken from
                // MyNaviSuitConnectionNode, and is then stored back into that field.
                GlobalSingleton.MF.Invoke(new Action(() =>
                {
                    var naviPacConnectionNode = GlobalSingleton.DataModel.getSelectable<EProject>().getSelectable<NaviPacConnectionNode>();
                    naviPacConnectionNode.SetConnection(host, port);
                    MyNaviSuitConnectionNode = naviPacConnectionNode;
                    Refresh();
                }));
            }
        }

        /// <summary>
        /// Adds a connection node for host h and port p only if the data model has none yet; an
        /// existing node keeps its own host and port.
        /// </summary>
        internal void onConnectToNaviPac(string h, ushort p)
        {
            string myHost = h;
            ushort myPort = p;

            // A null result from getSelectable means no connection node exists yet, which is the
            // only case that adds one.
            if (GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>()==null)
            {
                var c = new NaviPacConnectionNode(myHost, myPort);
                // With no project the null-conditional skips AddChild, but the new node still
                // becomes MyNaviSuitConnectionNode.
                GlobalSingleton.DataModel.getSelectable<EProject>()?.AddChild(c);
                MyNaviSuitConnectionNode = c;
            }
            Refresh(this);
        }

        /// <summary>
        /// Opens palette selection for the selected survey, or for getDbSurvey's survey when the
        /// selection is not a DBSurvey; with neither it does nothing.
        /// </summary>
        internal void onPalette()
        {
            DBSurvey selectedSurvey = null;
            ENMSelectable selected = GetSelectedItem();
            if (selected is DBSurvey)
                selectedSurvey = selected as DBSurvey;
            if (selectedSurvey == null)
                selectedSurvey = getDbSurvey();
            selectedSurvey?.onSelectPalette();
        }

        internal void onStepKPBack()
        {
            stepKP(-1.0);
        }

        internal void onStepKPForward()
        {
            stepKP(1.0);
        }

        /// <summary>
        /// Moves the view along the runline by a step scaled to the camera distance; magnitude only
        /// sets the direction, -1 for back and 1 for forward.
        /// </summary>
        private void stepKP(double magnitude)
        {
            double kp = 0;
            var name = "Step " + (magnitude > 0 ? "Forward" : "Backwards");
            if (!getCurrentKP(ref kp,name))
                return;

            // For example, a camera distance of 200000 cm gives a raw step of 200000 × 5e-7 = 0.1
            // before it goes to Geometry.FindNiceStep.
            double step = Geometry.FindNiceStep(GlobalSingleton.glp.Camera.CameraDistance_cm * 5e-7 * magnitude, 1);
            OnGoToKp(kp + step);
        }

        /// <summary>
        /// Converts the camera target into a KP through the current KP provider; returns false when
        /// there is no provider or the position gives no KP.
        /// </summary>
        public bool getCurrentKP(ref double kp, string task)
        {
            var kpp = GetKpProvider(task);
            if (kpp == null)
                return false;

            // The camera target is held in cm and is multiplied by 0.01 before it goes to
            // PositionToKp.
            kp = kpp.PositionToKp(GlobalSingleton.glp.Camera.TargetENZ_cm * 0.01);

            // PositionToKp returning 1e300 is treated as "no KP"; every other value counts as a
            // valid KP.
            if (kp != 1e300)
                return true;

            // An empty or null task suppresses the warning, so callers can ask silently.
            if (!string.IsNullOrEmpty(task))
                EMessageBox.ShowWarning("No runline", task);
            return false;
        }

        /// <summary>
        /// Compares two text files chosen in a form, shows how many lines are unique to each and
        /// shared, and offers to open the result folder.
        /// </summary>
        internal void onTextFileComparer()
        {
            var tfc_set = new TextFileComparerSettings();
            // The two file paths are read from Recent before the form opens and saved back only
            // after it closes with a result.
            tfc_set.f1 = Recent.getString("TextFileComparerFile1", "");
            tfc_set.f2 = Recent.getString("TextFileComparerFile2", "");

            var af = new AutoForm(tfc_set, "Text File Comparer", bOkCancel: false, width: 600);

            if (!af.ShowDialog(GlobalSingleton.MF))
                return;

            Recent.setString("TextFileComparerFile1", tfc_set.f1);
            Recent.setString("TextFileComparerFile2", tfc_set.f2);

            // A null result ends the command with no summary shown.
            var res = EUtil.compareAndSeperateXyzFiles(tfc_set.f1, tfc_set.f2);

            if (res == null)
                return;

            var msg = res.onlyin1 + " lines only in file 1\n" + res.onlyin2 + " lines only in file 2\n" + res.inbothfiles + " lines in both files";

            // Both "only in" counts being zero means every line appears in both files, whatever
            // their order.
            if (res.onlyin1 == 0 && res.onlyin2 == 0)
                msg += "\n\nThe files contained same set of lines";

            // The three files are written beside file 1, the folder named here and opened below.
            string folder = Path.GetDirectoryName(Path.GetFullPath(tfc_set.f1));
            msg += "\n\nResult in " + folder;

            // Index 0 is the OK button, so only the second button goes on to open the folder.
            if (EMessageBox.Show(msg, "Text File Comparer", "OK|Open Folder{folder}") == 0)
                return;

            EUtil.OpenFolder(folder);
        }

        /// <summary>
        /// Opens the non-modal SBD splitter form, with the first digitized line in the model as the
        /// default boundary.
        /// </summary>
        internal void onSbdSplitter()
        {
            ETrack track = getTrack("Split SBD");
            if (track == null)
                return;

            var sss = new SbdSplitterSettings();

            var digLines = GetDataModel().getSelectables<EDigitizedLine>();

            // With no digitized lines the boundary stays unset, and onStartSplit will refuse to
            // run until one is chosen.
            if (digLines.Count > 0)
                sss.boundary = digLines[0];
            sss.sbdfile = Recent.getString("RecentSplitSBDFile", "");
            var wnd = new AutoForm(sss, "SBD Splitter", bOkCancel: false, width: 600);

            // Show does not block; onStartSplit is called back when the user starts the split.
            wnd.Show(GlobalSingleton.MF, onStartSplit);
        }

        /// <summary>
        /// Checks the splitter settings, builds the boundary polygon, collects the SBD files and
        /// starts the split on a progress worker.
        /// </summary>
        private void onStartSplit(AutoForm.Host h)
        {
            // The track is fetched again because it may have changed while the form was open.
            ETrack track = getTrack("Split SBD");
            if (track == null)
                return;

            // The AutoForm host given to the callback is the SbdSplitterSettings object passed in
            // onSbdSplitter.
            var sss = h as SbdSplitterSettings;
            Recent.setString("RecentSplitSBDFile", sss.sbdfile);

            if (sss.boundary == null)
            {
                EMessageBox.ShowError("You must select a boundary to split sbd", "No Boundary");
                return;
            }

            // The boundary is turned into a polygon with 0.01 passed as the parameter; a null
            // polygon stops the split.
            var poly = sss.boundary.getPolylineCollectionBoundary(0.01);
            if (poly == null)
            {
                EMessageBox.ShowError("Couldn't get boundary from " + sss.boundary.GetLabel(), "No Boundary");
                return;
            }

            var files = getSbdFiles(sss.sbdfile);
            if (files == null)
                return;

            var newFiles = new List<string>();

            // newFiles is filled on the worker and handed to onSplitEnd when the worker finishes.
            ProgressForm.Start("aaa", "bbb", (t) => splitSbdFiles(track, poly, files, newFiles, t, sss), true,
                null, GlobalSingleton.MF);
        }

        /// <summary>
        /// Splits each file in turn, ticking the progress once per file; runs on the progress
        /// worker, not the UI thread.
        /// </summary>
        private void splitSbdFiles(ETrack track, EPolygon2D polygon, List<string> files, List<string> newFiles, ProgressForm.ThreadInfo t, SbdSplitterSettings sss)
        {
            t.Init(files.Count);
            foreach (string fn in files)
            {
                t.tick(fn);
                // A failure on one file is logged and the loop goes on to the next file.
                try
                {
                    string nfn = splitSbdFile(track, polygon, fn);
                    if (nfn != null)
                        newFiles.Add(nfn);
                }
                catch (Exception ee)
                {
                    GlobalSingleton.LogMessage("Error splitting fn: " + ee.Message);
                }
            }

            // The summary dialog must run on the main form's thread, so it is marshalled there
            // with MF_Invoke.
            GlobalSingleton.MF_Invoke(() => onSplitEnd(sss, newFiles));
        }

        /// <summary>
        /// Shows how many split files were made and lets the user import them (button 1) or open
        /// the folder given by the settings path (button 2); button 0 does nothing.
        /// </summary>
        private void onSplitEnd(SbdSplitterSettings sss, List<string> newFiles)
        {
            int res = EMessageBox.Show("What do you want to do with the fileS?", newFiles.Count + " SBD files ready", "OK|Import to NaviEdit SQL|Open Containing Folder{folder}", MessageIcon.Question);
            if (res == 1)
                importFilesToNaviEdit(newFiles.ToArray());
            else if (res == 2)
                EUtil.OpenFolder(sss.sbdfile);
        }

        /// <summary>
        /// Returns the *.sbd files directly inside a folder (subfolders are not searched), or the
        /// single file given; returns null with an error when the path is neither.
        /// </summary>
        private List<string> getSbdFiles(string fileOrFolder)
        {
            var result = new List<string>();

            // An existing folder with no SBD files gives an empty list, not null, so the worker
            // then runs over zero files.
            if (Directory.Exists(fileOrFolder))
                result.AddRange(Directory.GetFiles(fileOrFolder, "*.sbd"));
            else if (File.Exists(fileOrFolder))
                result.Add(fileOrFolder);
            else
            {
                EMessageBox.ShowError("\"" + fileOrFolder + "\" is not a file or folder", "SBD Split");
                return null;
            }

            return result;
        }

        /// <summary>
        /// Writes a copy of one SBD file that keeps the file header plus only the packets that pass
        /// the tests below; returns null when the file cannot be opened.
        /// </summary>
        private static string splitSbdFile(ETrack track, EPolygon2D polygon, string fn)
        {
            SBDFile sbdr = new SBDFile();
            if (sbdr.open(fn) == false)
                return null;

            long start = 0;
            // After open, the stream position marks the end of the file header, so bytes 0 to this
            // position are copied unchanged.
            long end = sbdr.br.BaseStream.Position;

            // getUniqueFilename supplies the output name, and the input file is only read.
            string newfn = EUtil.getUniqueFilename(fn, null);
            var writer = new BinaryWriter(new FileStream(newfn, FileMode.Create));
            sbdr.br.BaseStream.Seek(start, SeekOrigin.Begin);

            // The (int) cast limits any single copied block to int range.
            var data = sbdr.br.ReadBytes((int)(end - start));
            writer.Write(data);

            SBDFile.NavibatLogHeader8_2 hdr = null;
            SBDFile.PacketHead8_0 ph;
            List<SBDFile.SubPacket6_0> subPackets;

            int ni = 0;
            int nx = 0;
            while (true)
            {
                // The packet's start offset is recorded before reading, so its raw bytes can be
                // copied again later.
                start = sbdr.br.BaseStream.Position;
                if (sbdr.readNextPacket(out ph, out subPackets) == false)
                    break;
                // Packets with this first spec byte carry the start header, read through
                // readStart; all other packets are skipped, leaving the stream at the packet end
                // in either case.
                if (ph.spec[0] == 0x53)
                    hdr = sbdr.readStart();
                else
                    sbdr.skipPacket();

                // Until a start header has been read there is no base time, so earlier packets are
                // dropped.
                if (hdr == null)
                    continue;

                // Packets whose first spec byte is one of these four values are always kept; all
                // others are kept only if their position is inside the boundary.
                bool keep = ph.spec[0] == 0x53 || ph.spec[0] == 0x45 || ph.spec[0] == 0x44 || ph.spec[0] == 0x50;

                if (!keep)
                {
                    // Packet time is the header time plus rel_time in milliseconds; a header at
                    // 12:00:00.000 with rel_time 2500 gives 12:00:02.500.
                    DateTime t = hdr.time.AddMilliseconds((double)ph.rel_time);
                    var p = track.GetNavRecord(t);
                    keep = polygon.Contains(p);
                }

                // Kept packets are copied by seeking back to their start and re-reading the raw
                // bytes, which leaves the stream at the packet end for the next loop.
                if (keep)
                {
                    end = sbdr.br.BaseStream.Position;
                    sbdr.br.BaseStream.Seek(start, SeekOrigin.Begin);
                    data = sbdr.br.ReadBytes((int)(end - start));
                    writer.Write(data);
                    ni++;
                }
                else
                    nx++;
            }
            writer.Close();
            sbdr.close();

            return newfn;
        }

        /// <summary>
        /// Writes the chosen settings files to the temp folder and packs them into a zip the user
        /// names.
        /// </summary>
        internal void onCreateProjectBundle()
        {
            string tempPath = Path.GetTempPath();
            // All three options start checked, and their order fixes the indices 0, 1 and 2 read
            // below.
            CheckBoxWindow boxWindow = new CheckBoxWindow(new List<string> { "Project Settings", "Layout Settings", "Event Layout Settings" },
                                                          new List<bool> { true, true, true },
                                                          "Settings to Include in Bundle");
            if (boxWindow.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            bool bHasProjectSettings= boxWindow.GetAllObjectStatus()[0].bChecked;
            bool bHasLayoutSettings = boxWindow.GetAllObjectStatus()[1].bChecked;
            bool bHasEventSettings = boxWindow.GetAllObjectStatus()[2].bChecked;
            List<string> fileToSave = new List<string>();
            if (bHasProjectSettings)
            {
                string projectSettingFile = GetFilePath(tempPath, "ProjectSettings.xml");
                GlobalSingleton.DataModel.projectSettings.SaveXMLSettings(projectSettingFile);
                fileToSave.Add(projectSettingFile);
            }

            if(bHasLayoutSettings)
            {
                string layoutFile = GetFilePath(tempPath, "Layout.Config");
                GlobalSingleton.MF.DockPanel.SaveAsXml(layoutFile);
                fileToSave.Add(layoutFile);
            }

            if(bHasEventSettings)
            {
                string eventSettingFile = GetFilePath(tempPath, "EventLayout.xml");
                // SaveEventHierarchy also returns further label files, which go into the bundle
                // with the event layout file.
                var eventLabelFiles = GlobalSingleton.DataModel.GetEventManager(true).SaveEventHierarchy(eventSettingFile);
                fileToSave.Add(eventSettingFile);
                fileToSave.AddRange(eventLabelFiles);
            } 

            var savefile = new System.Windows.Forms.SaveFileDialog();
            savefile.AddFilter("ZIP Package", "*.zip");
            if (savefile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ZipPacker packer = new ZipPacker();
                packer.PackageFiles(fileToSave, savefile.FileName);
                // After packing, the text "\nSetup" is appended to the end of the zip file.
                File.AppendAllText(savefile.FileName, "\nSetup");
            }
        }

        /// <summary>
        /// Returns path\sfile after deleting any file already at that path, so each bundle starts
        /// from freshly written files.
        /// </summary>
        private string GetFilePath(string path, string sfile)
        {
            string file = Path.Combine(path, sfile);
            if (File.Exists(file))
                File.Delete(file);

            return file;
        }

        /// <summary>
        /// Lets the user tick which file types to associate, all ticked by default, and reports any
        /// that failed.
        /// </summary>
        internal void onFileAssociations()
        {
            var names = getFileAssociationNames();
            List<bool> checks = new List<bool>(names.Count);
            for (int i = 0; i < names.Count; i++)
                checks.Add(true);
            var chk = new CheckBoxWindow(names, checks, "Associate Files");
            chk.ShowDialog(GlobalSingleton.MF);

            // The tick list is read from the window after it closes and passed as it stands.
            var fail = setFileAssociations(names, chk.checkList);
            if (fail != null)
                EMessageBox.Show("One or more files could not be associated\n\n" + fail, "Associations Failed", "OK", MessageIcon.Error);
        }

        /// <summary>
        /// Associates the ticked entries' extensions with the program; returns null when all
        /// succeed, one line per failed extension otherwise, or the exception message if anything
        /// throws.
        /// </summary>
        public static string setFileAssociations(List<string> names, List<bool> checks)
        {
            try
            {
                // Null names fall back to the default list, and null checks tick every entry.
                if (names == null)
                    names = getFileAssociationNames();

                // The loop runs over checks, so checks and names must be index-aligned.
                if (checks == null)
                {
                    checks = new List<bool>(names.Count);
                    for (int i = 0; i < names.Count; i++)
                        checks.Add(true);
                }

                String fail = "";
                for (int i = 0; i < checks.Count; i++)
                {
                    if (checks[i] == false)
                        continue;

                    // Each entry is parsed as "Description (.ext, .ext)"; an entry without
                    // parentheses makes Substring throw, and the catch returns that message.
                    var a = names[i].IndexOf('(');
                    var b = names[i].IndexOf(')');
                    // "Runline (.rln, .rlx)" gives the description "Runline" and the extensions
                    // ".rln" and " .rlx", trimmed when used.
                    var ext = names[i].Substring(a + 1, b - a - 1).Split(',');
                    var desc = names[i].Substring(0, a).Trim();

                    string an = null;
                    // The "Point Editor" entry is tied to PointEdit3D.exe and is skipped when that
                    // program is not installed. The other entries pass null as the program. This
                    // depends on the description used in getFileAssociationNames.
                    if (desc == "Point Editor")
                    {
                        an = EUtil.GetInstallFolder() + "\\PointEdit3D\\PointEdit3D.exe";
                        if (File.Exists(an) == false)
                            continue;
                    }

                    foreach (var e in ext)
                    {
                        // A non-null return is an error text for that extension; it is collected
                        // and the remaining extensions are still tried.
                        var er = EUtil.setFileAssociation(e.Trim(), desc, an);
                        if (er != null)
                            fail += desc + ", " + er + "\n";
                    }
                }
                // An empty fail string means no errors, reported to callers as null.
                return fail == "" ? null : fail;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Each entry must keep the "Description (.ext, .ext)" form that setFileAssociations
        /// parses.
        /// </summary>
        public static List<string> getFileAssociationNames()
        {
            return new List<string>
            {
                "NaviModel Project (.nmp)",
                "Helmsman Project (.hmp)",
                "QuickStitch Project (.qsp)",
                "Uca Project (.uca)",
                "Mobula Project (.mbl)",
                "Perio Project (.pio)",
                "ALVETRO Acquisition Project (.acq)",
                "DTM Model (.db)",
                "TIN Model (.tin)",
                "Digitized Line (.dig)",
                "Runline (.rln, .rlx)",
                "Contours (.nmc)",
                "Display Line (.dis)",
                "Track (.etr)",
                "3D Object (.3ds)",
                "Pipetracker (.pip)",
                "Chart Definition File (.cdf)",
                "Shape File (.shp)",
                "AutoCad Drawing (.dxf)",
                "SAS Volume (.sas)",
                "Point Editor (.xyz, .sbd, .ned)",
                "Discovery Powered by NaviSuite (.nvs)"
            };
        }

        /// <summary>
        /// Starts the monitor executable from the install folder if it exists; otherwise says it
        /// was not found.
        /// </summary>
        internal void onNedMonitor()
        {
            string fn = EUtil.GetInstallFolder() + "\\NedMonitor.exe";

            if (File.Exists(fn))
            {
                var pr = new EProcess();
                pr.StartInfo.FileName = fn;
                pr.Start();
            }
            else
                EMessageBox.Show(fn + " does not exist", "NedMonitor was not found", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Lets the user pick a resolution and a target, then resizes the main program or the map
        /// view's parent control.
        /// </summary>
        internal void onProgramResolution()
        {
            var sr = new ScreenResolution();

            sr.vres = new List<string>();
            // The choices come from a comma-separated Recent string, with three defaults when none
            // is stored.
            sr.vres.AddRange(Recent.getString("ProgramResolutions", "1280 x 720,1600 x 900,1920 x 1080").Split(','));

            sr.vapplyto = new List<string>();
            sr.vapplyto.Add("Program");
            sr.vapplyto.Add("Map View");

            // A cancelled dialog changes nothing.
            if (!new AutoForm(sr, "Program Resolution", height: 400, bOkCancel: true).ShowDialog(GlobalSingleton.MF))
                return;

            // "1920 x 1080" becomes "1920   1080" after the x is replaced, and parseLine reads it
            // as 1920 and 1080.
            var res = Geometry.parseLine(sr.vres[sr.ires].Replace("x", " "));

            int width = (int)res[0];
            int height = (int)res[1];

            if (sr.fixBackgroundColor)
            {
                GlobalSingleton.glp.StaticPar.m_BackgroundColor = System.Drawing.Color.Black;
                GlobalSingleton.glp.StaticPar.EnvironmentType = EStaticParameters.efog.Solid;
            }

            // Target index 0 is the main form; index 1 is the map view's parent control.
            var c = (Control)GlobalSingleton.MF;
            if (sr.iapplyto == 1)
                c = GlobalSingleton.currentMapView.Parent;

            GlobalSingleton.MF.setScreenResolution(width, height, c);
        }

        /// <summary>
        /// Floats every pane docked to an edge of the DockPanel that contains control f.
        /// </summary>
        private static void undockFoms(Control f)
        {
            DockPanel dp = null;
            Control c = f;
            // Walks up at most ten parents to find the DockPanel; with none, or a null parent on
            // the way, nothing changes.
            for (int i = 0; i < 10; i++)
            {
                dp = c as DockPanel;
                if (dp != null)
                    break;
                c = c.Parent;
                if (c == null)
                    return;
            }

            if (dp == null)
                return;

            var panes = new List<DockPane>();
            foreach (DockPane p in dp.Panes)
            {
                if (p.DockState == DockState.DockLeft)
                    panes.Add(p);
                if (p.DockState == DockState.DockRight)
                    panes.Add(p);
                if (p.DockState == DockState.DockTop)
                    panes.Add(p);
                if (p.DockState == DockState.DockBottom)
                    panes.Add(p);
            }

            // Floating happens in a second loop, after enumeration of dp.Panes has finished.
            foreach (var p in panes)
                p.DockState = DockState.Float;
        }

        /// <summary>
        /// Explains the Windows Problem Steps Recorder and offers to start it (button 0) or open a
        /// web search about it (button 1).
        /// </summary>
        internal void onShowUsProblem()
        {
            int r = EMessageBox.Show("The 'Problem Steps Recorder', in the Windows operating system, is a feature that enables users to record their interactions with an application and provide a detailed screen-by-screen view with accompanying information.\n\nWhen you're done, please send your recorded file to support@vendor.example",
                "Show us a Problem", "Run 'Problem Steps Recorder'{play}|More Information{browser}|Close", MessageIcon.Information);
            // A process that fails to start is reported in an error box and not thrown.
            try
            {
                if (r == 0)
                {
                    EUtil.startProcess("psr.exe");
                }
                else if (r == 1)
                {
                    string vq = "Problem Steps Recorder";
                    EUtil.startProcess("http://www.google.com/search?q=" + vq);
                }
            }
            catch (Exception e)
            {
                EMessageBox.Show(e.Message, "Couldn't start process", "OK", MessageIcon.Error);
            }
        }

        /// <summary>
        /// Removes any existing "Quick Profile" line and profile view, then, if the toggle turns
        /// profiles on, creates a new line across the view with its profile.
        /// </summary>
        internal void onToggleProfile()
        {
            var pm = this.GetDigitizedLineManager(true);
            if (pm == null)
                return;

            var profs = getSelectables<EDigitizedLineProfile>();
            if (profs == null)
                return;

            var name = "Quick Profile";

            // i-- after RemoveAt makes the next pass check the item that moved into the freed
            // index.
            for (int i = 0; i < pm.m_Children.Count; i++)
            {
                var dl = pm.m_Children[i] as EDigitizedLine;
                if (dl != null && dl.EModel.Name == name)
                    pm.m_Children.RemoveAt(i--);
            }

            var tr = new List<ESelectable>();
            foreach (var pr in profs)
            {
                if (pr.EModel.Name == name)
                {
                    // Parents of removed profiles are gathered so each one is refreshed once the
                    // removals are done.
                    pr.m_Parent.m_Children.Remove(pr);
                    tr.Add((pr.m_Parent as ENMSelectable));
                }
            }
            foreach (var t in tr)
                t.Refresh();


            // Old quick profiles are removed on every call; a new one is made only when this flip
            // sets the flag to true.
            GlobalSingleton.DataModel.profileEnabled = !GlobalSingleton.DataModel.profileEnabled;
            if (GlobalSingleton.DataModel.profileEnabled)
            {
                // The line's half-length is 0.2 of the camera distance, turned to the camera
                // heading; a distance of 10000 cm gives a 4000 cm line centred on the target.
                var v = new EVector2D(GlobalSingleton.glp.Camera.CameraDistance_cm * 0.2, 0);
                v.rotateDEG(-GlobalSingleton.glp.Camera.ZAngle_deg);
                var v2 = new EVector3D(v);

                var t1 = GlobalSingleton.glp.Camera.TargetENZ_cm - v2;
                var t2 = GlobalSingleton.glp.Camera.TargetENZ_cm + v2;
                var survey = GlobalSingleton.DataModel.GetSurvey();
                if (survey != null)
                {
                    t1.z = survey.GetFastZInterpolated(t1.x, t1.y);
                    t2.z = survey.GetFastZInterpolated(t2.x, t2.y);
                }

                // int.MinValue from the survey interpolation is treated as "no height", and the
                // camera target's height is used instead.
                if (t1.z == int.MinValue)
                    t1.z = GlobalSingleton.glp.Camera.TargetENZ_cm.z;
                if (t2.z == int.MinValue)
                    t2.z = GlobalSingleton.glp.Camera.TargetENZ_cm.z;

                var vv = new List<EVector3D>();
                vv.Add(t1);
                vv.Add(t2);
                var d = new EDigitizedLine(EDigitizedLine.Types.None, vv);
                d.EModel.Name = name;

                // The line is added through AddChildNoLog rather than AddChild.
                pm.AddChildNoLog(d);
                var np = new EDigitizedLineProfile();
                np.EModel.Name = name;

                np.digLine = d;
                GetViews().AddChild(np, true);
                np.frm.Show(GlobalSingleton.MF.DockPanel);
                // Line and profile point to each other, so both are needed for the profile to
                // follow the line.
                d.AttachedProfile = np;

                d.Select(d);
            }
            pm.Refresh();
        }

        /// <summary>
        /// Toggles the view profile through the static ViewProfile.onToggle.
        /// </summary>
        internal void onToggleViewProfile()
        {
            NaviModel.Profiles.ViewProfile.onToggle();
        }
    }
}
