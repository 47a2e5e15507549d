/*
 * Keeps the camera keyframes (points of interest) of a project and plays them back as a
 * fly-through, optionally while the screen is recorded. Adding a key stores a new keyframe, names
 * it after its save file and writes a screenshot there as its thumbnail. The POI view reads those
 * thumbnails back by the keyframe's GUID. Playback is a state machine driven by the animation
 * manager: _smoothMoveStep indexes the next keyframe, AnimationDone alternates a six-value camera
 * move with a "pause" animation, and SetAnimatingVariable applies each animated value to the
 * camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using AlvetroUtils = Alvetro.Utils;
using EEui = SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// All cameraPaths (the animation way points) belong to this class
    /// </summary>
    public class CameraPathManager : ProjectTreeManager, IAnimatable
    {
        /// <summary>
        /// Folder name handed to the base constructor and returned by GetSaveFolderName; keyframe
        /// thumbnails are written there with fileExtension.
        /// </summary>
        public static string savefolder = "CameraPath";
        public static string fileExtension = ".png";
        /// <summary>
        /// Read by DrawGL to decide whether the path polyline is drawn; stored by Serialize and
        /// bound to the "Show Path" grid row.
        /// </summary>
        bool m_bShowCameraPath = false;
        public CameraPathManager()
            : base(savefolder)
        {
        }
        /// <summary>
        /// Keys and defaults written here must match older project files: travel time defaults to
        /// 50 frames, the two flags to false.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref travelTime_frames, "TravelTimeFrames", 50);
            ser.SerializeBool(ref m_bShowCameraPath, "ShowCameraPath", false);
            ser.SerializeBool(ref _infiniteLoop, "_infiniteLoop", false);
        }
        /// <summary>
        /// Set before the save path is built, because GetFileName takes the file name from this
        /// keyframe's GUID and returns null when it is unset.
        /// </summary>
        ECameraKeyFrame latestCamKeyFrame;
        public void onAddCameraKey()
        {
            latestCamKeyFrame = new ECameraKeyFrame();
            // Runs before AddChild, so GetFileName numbers the new key as the current child count
            // plus one.
            var path = GetFullSavePath(true);
            if (path == null)
            {
                GlobalSingleton.LogError("Failed to save POI in folder because filepath ended being empty");
                return;
            }
            // The keyframe's name is the file name without extension, which ends in its GUID;
            // getPoiBitmap relies on that suffix to find the thumbnail.
            string filename = Path.GetFileNameWithoutExtension(path);
            latestCamKeyFrame.EModel.Name = filename;
            this.AddChild(latestCamKeyFrame);
            Refresh();
            // The screenshot is taken after Refresh so that the tree already lists the new
            // keyframe.
            savePoiThumbnailInProject(path);
        }

        void savePoiThumbnailInProject(string filepath)
        {
            GlobalSingleton.MF.createScreenShot(filepath, false);
        }

        /// <summary>
        /// While a cycle runs, any key stops it and releases keyboard input; the key is reported as
        /// handled and is not passed to the base.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if(m_bCycle)
            {
                m_bCycle = false;
                GetDataModel().SetInputListenerToNothing();
                return true;
            }
            return base.OnKeyDown(e);
        }
        /// <summary>
        /// Grabs the actions from the context menu
        /// </summary>
        /// <param name="items"></param>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Set Pause time on all keyframes...");
            items.Add("Cycle Camera");
            items.Add("Record fly-through...");
            items.Add("POI view");
        }
        /// <summary>
        /// Called from the context menu
        /// </summary>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public override int OnContextMenuCommand(int nIndex)
        {
            // The base consumes its own menu entries and returns the index relative to the four
            // added here. Each test post-decrements, so index 1 runs onCycleCamera and comes back
            // as -3, while index 5 belongs to none of them and comes back as 1 for the caller.
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
                onSetPauseTimeOnAllKeyFrames();
            if (nIndex-- == 0)
                onCycleCamera();
            if (nIndex-- == 0)
                onRecordFlyThrough();
            if (nIndex-- == 0)
                onPoiView();
            return nIndex;
        }

        void onPoiView()
        {
            // One label per keyframe; the thumbnail window calls back with a label, and
            // findKeyframe maps it back to the keyframe.
            var labels = getSelectables<ECameraKeyFrame>().Select(k => k.GetLabel()).ToList();
            var iRect = GlobalSingleton.currentMapView.RectangleToScreen(GlobalSingleton.currentMapView.ClientRectangle);
            iRect = new Rectangle(iRect.Right - 176,iRect.Top,176,iRect.Height);
            iRect.Inflate(-3,-3);

            var pf_uis = MainForm.getFormToAdjust(GlobalSingleton.currentMapView);

            // getPoiBitmap supplies each thumbnail, and onPoiClicked moves the camera when a
            // thumbnail is chosen.
            WindowTools.openThumbnailSelectWindow(labels,onPoiClicked,getPoiBitmap,"POI");
        }

        protected override string GetSaveFolderName()
        {
            return savefolder;
        }
        public override string GetFileExtension()
        {
            return fileExtension;
        }
        public override string GetFileName()
        {
            // Example: with two keys already present, the new one is numbered "003", giving
            // "POI_003_" plus its GUID.
            var menu_number = (m_Children.Count + 1).ToString("000");
            var latest_guid = latestCamKeyFrame?.GUID.ToString();
            if (latest_guid == null)
                return null;
            return $"POI_{menu_number}_" + latest_guid;
        }

        /// <summary>
        /// Returns the thumbnail image for a keyframe label, or null when the label, the file or
        /// the folder is missing; any exception also yields null.
        /// </summary>
        Bitmap getPoiBitmap(string label)
        {
            try
            {
                var keyframe = findKeyframe(label);
                if (keyframe != null)

                {

                    string[] filePaths = Directory.GetFiles(GetFolderPath());
                    var guid = keyframe.GUID.ToString();
                    foreach (var f in filePaths)
                    {
                        // Thumbnail files end with the keyframe GUID and ".png", because
                        // GetFileName puts the GUID last.
                        if (f.EndsWith(guid + ".png"))
                        {
                            return EUtil.ImageFromFile(f);
                        }


                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Failures are swallowed so that a bad click in the thumbnail window cannot throw into the
        /// UI.
        /// </summary>
        void onPoiClicked(string label)
        {
            try
            {
                var keyframe = findKeyframe(label);
                keyframe?.onSetCamera();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first keyframe whose label matches, so with duplicate labels the later ones
        /// are unreachable; returns null when none matches.
        /// </summary>
        private ECameraKeyFrame findKeyframe(string label)
        {
            var list = getSelectables<ECameraKeyFrame>();

            for (int j = 0; j < list.Count; j++)
            {
                if (list[j].GetLabel() == label)
                    return list[j];
            }
            return null;
        }

        public static void onOpenRecordingPanel()
        {
            var panel = new RecordingPanel();
            var f = new SelroNor.AutoForm(panel, "Recording", 300, false, null, null, 600);

            // Closing the form through its cancel path makes the same stopRecording(false) call as
            // the panel's Cancel button.
            f.Show(GlobalSingleton.MF, false, onRecordCancel);
        }

        static void onRecordOK(SelroNor.AutoForm.Host h)
        {
            GlobalSingleton.DataModel.stopRecording(true);
        }
        static void onRecordCancel(SelroNor.AutoForm.Host h)
        {
            GlobalSingleton.DataModel.stopRecording(false);
        }
        /// <summary>
        /// Recording panel whose ExposeGui is rebuilt by the form; the Start, Stop and Cancel
        /// buttons enable according to whether recording is active.
        /// </summary>
        internal class RecordingPanel : SelroNor.AutoForm.Host
        {

            /// <summary>
            /// Renderer frame count captured when Start is pressed; the status label shows frames
            /// recorded since then.
            /// </summary>
            int f0;
            bool addMouse = true;
            /// <summary>
            /// 0 selects the full application window, 1 only the 3D window; onClick passes "== 1"
            /// as the 3D-only flag.
            /// </summary>
            int recoaardFrame;
            bool force30fps;
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                var isRecording = GlobalSingleton.DataModel?.isRecording() ?? false;
                var glp = GlobalSingleton.glp;
                var d = glp?.DynamicPar;
                // Falls back to 0 frames when the renderer or its dynamic parameters are not yet
                // available.
                var frames = glp != null && d != null ? d.m_nFrameCount - f0 : 0;
                v.Buttons("Recording", new[] { "Start", "Stop", "Cancel" },
                    onClick, new bool[] { !isRecording , isRecording, isRecording });
                v.Radio("Recording Frame", ref recoaardFrame, new List<string>
                {
                    $"Full {EUtil.GetApplicationName()} Window",
                    $"Only 3D Window"
                });

                v.Check("Add mouse cursor", ref addMouse);
                v.Check("Force 30 fps", ref force30fps);

                v.Label("Status", isRecording ? "RECORDING (" + frames.ToString() + ") FRAMES" : "NOT RECORDING");
            }

            private void onClick(int button)
            {
                // Button indices follow the array order in ExposeGui: 0 Start, 1 Stop, 2 Cancel.
                if (button == 0)
                {
                    GlobalSingleton.DataModel.startRecording(recoaardFrame == 1, force30fps, addMouse);
                    f0 = GlobalSingleton.glp.DynamicPar.m_nFrameCount;
                }
                if (button == 1)
                    GlobalSingleton.DataModel.stopRecording(true);
                if (button == 2)
                    GlobalSingleton.DataModel.stopRecording(false);
            }
        }

        /// <summary>
        /// Default travel time between keys; a keyframe with a negative travelToTime_frames uses
        /// this value instead.
        /// </summary>
        int travelTime_frames = 50;

        private void onRecordFlyThrough()
        {
            // A fly-through needs a move, so at least two keys are required.
            if (!verifyChildCountForFlyThrough())
                return;

            // The returned index follows the button list: 0 is 3D window only, 1 is full window, 2
            // is Cancel.
            var button = EMessageBox.Show("Specify recording area", "Record Fly Through", "Only 3D Window|Full NaviModel Window|Cancel", MessageIcon.Question, null);

            if (button == 2) return;

            if (!verifyScreenResolutionForFlyThrough(button == 0))
                return;

            // Start at the the first keyframe
            var first = this.m_Children[0] as ECameraKeyFrame;
            if (first != null)
                first.onSetCamera();

            int okcancel = EMessageBox.Show("Ready for recording...", "Record fly-through", "GO|Cancel", MessageIcon.Information, null);
            if (okcancel == 1)
                return;

            // onCycleCamera runs before recording starts, so the animation is already primed; the
            // recording is forced to 30 fps and has no mouse cursor.
            onCycleCamera();
            GetDataModel().startRecording(button == 0, true, false);
        }
        /// <summary>
        /// Starts playback and registers this manager as input listener, so that a key press
        /// reaches OnKeyDown and stops it.
        /// </summary>
        void onCycleCamera()
        {
            if (!verifyChildCountForFlyThrough())
                return;
            m_bCycle = true;
            GlobalSingleton.DataModel.SetInputListener(this);

        }
        private bool verifyChildCountForFlyThrough()
        {
            if (m_Children.Count < 2)
            {
                EMessageBox.ShowError("No key frames. You need at least two camera key frames to make a fly-through.", "Record fly-through");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true to continue recording and false to abort. It checks the window that will be
        /// recorded, either the 3D view or the main form.
        /// </summary>
        private bool verifyScreenResolutionForFlyThrough(bool only3Dwindow)
        {


            double width = GlobalSingleton.glp.Camera.m_nWindowSizeX_px;
            double height = GlobalSingleton.glp.Camera.m_nWindowSizeY_px;
            if (!only3Dwindow)
            {
                width = GlobalSingleton.MF.Size.Width;
                height = GlobalSingleton.MF.Size.Height;
            }

            // Example: 1920 x 1080 gives 1.7778, which matches 16:9 within 0.00001 and passes
            // silently; 1920 x 1200 gives 1.6 and raises the prompt.
            var a = width / height;
            var wanted = 16.0 / 9.0;
            if (Math.Abs(a - wanted) < 0.00001)
                return true;

            var answer = EMessageBox.Show("Aspect is not 16:9 as recommended. Are you sure about this?", "Questionable Screen Resolution", "Continue anyway|Fix Screen Resolution...|Cancel");

            if (answer == 0)
                return true;

            if (answer == 2)
                return false;

            // "Fix Screen Resolution..." opens the resolution dialog and then carries on without
            // checking the aspect again.
            var dm = GetDataModel();
            dm.onProgramResolution();
            return true;
        }

        private void onSetPauseTimeOnAllKeyFrames()
        {
            // Default offered to the user; the stored key remembers the last entered value.
            double frames = 10.0;

            if (!EUtil.GetUserValue("Pause time for keyframes?", "Apply pause time", ref frames,
                 "frames", "camerapausetime")) return;

            var keyframes = getSelectables<ECameraKeyFrame>();

            // Any running cycle is stopped first, so new pause times are not mixed into a playback
            // already in progress.
            m_bCycle = false;
            foreach (ECameraKeyFrame k in keyframes)
            {
                // Rounded to whole frames; Math.Round rounds halves to even, so 12.5 becomes 12
                // and 12.6 becomes 13.
                k.pauseFrames = Math.Round(frames);
            }
            return;
        }


        /// <summary>
        /// Playback state is held entirely in _smoothMoveStep: -1 means inactive, any value from 0
        /// up means cycling.
        /// </summary>
        bool m_bCycle
        {
            get
            {
                return _smoothMoveStep >= 0;
            }
            set
            {
                // Setting true restarts from the first key. Setting false stops this manager's
                // animations and ends any recording through stopRecording(false).
                if (value)
                {
                    InitMoving();
                }
                else
                {
                    _smoothMoveStep = -1; // Inactive
                    EAnimationManager.Instance().Stop(this);
                    GetDataModel().stopRecording(false);
                }
            }
        }
        // Camera animation stuff begins here
        void InitMoving()
        {
            // Only starts when the first child is a camera keyframe; otherwise _smoothMoveStep is
            // left unchanged.
            ECameraKeyFrame start = m_Children[0] as ECameraKeyFrame;

            if (start != null)
            {
                _smoothMoveStep = 0;
                // Jumps straight to the first key, then feeds a synthetic "tarZ" completion so
                // that AnimationDone starts that key's pause and advances the step to 1.
                GlobalSingleton.glp.Camera.SetupCamera(start.target, start.position);
                AnimationDone("tarZ");
            }
        }
        /// <summary>
        /// Index of the next keyframe to use; -1 is the inactive state tested by m_bCycle and
        /// AnimationDone.
        /// </summary>
        private int _smoothMoveStep;
        /// <summary>
        /// When set, finishing the last key's pause moves on to key 0 instead of stopping.
        /// </summary>
        private bool _infiniteLoop;
        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            pf.hasVisible = false;
        }
        public override void GetDynamicGrid(EEui.dynamicGridContent dgc)
        {
            dgc.addCategory("Orientation");
            dgc.addCategory("Path");

            // Rows are bound by field name through nameof, so renaming a field also renames its
            // binding.
            dgc.addBool("Show Path", nameof(m_bShowCameraPath),
                "Show the camera path in the 3D view.");
            dgc.addDouble("Travel Time", nameof(travelTime_frames), "frames", 1.0,
                "Number of frames it takes to travel from one camera key to the next.");
            dgc.addBool("Infinite loop", nameof(_infiniteLoop),
                "Cycle to first frame when done with last");
        }

        EPolyline3D m_PolyCam;
        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            base.DrawGL(Glp);

            if (m_bShowCameraPath)
            {
                // The polyline is rebuilt only when it is missing or when the number of keyframes
                // differs from its point count; otherwise the cached points are drawn.
                if (m_PolyCam == null || m_PolyCam.m_vPoints.Count != m_Children.Count)
                {
                    m_PolyCam = new EPolyline3D();
                    m_PolyCam.m_dPointSize_m = 0.5;
                    m_PolyCam.SetColor(System.Drawing.Color.MediumVioletRed);
                    foreach (object k in m_Children)
                    {
                        // Every child is cast to ECameraKeyFrame; the path joins their positions
                        // in child order.
                        EVector3D p = ((ECameraKeyFrame)k).position;
                        m_PolyCam.Add(p);
                    }

                    m_PolyCam.Update();
                }

                m_PolyCam.DrawGL(Glp);

            }
        }

        /// <summary>
        /// Latest value of each animated variable by name, filled by SetAnimatingVariable.
        /// </summary>
        private readonly Dictionary<string, double> _smoothAnimDoubles = new Dictionary<string, double>();
        public static string s_GetTypeName()
        {
            return "CameraPath";
        }
        public override string GetTypeName()
        {
            return CameraPathManager.s_GetTypeName();
        }
        #region Animate interface requires these functions
        public ENMSelectable getFollowObject()
        {
            // The animation interface asks for a follow object; this forwards whatever the camera
            // currently follows.
            return GlobalSingleton.glp.Camera.getFollowObject() as ENMSelectable;
        }
        public void SetAnimatingVariable(string sName, double dValue)
        {
            this._smoothAnimDoubles[sName] = dValue;
            // Only a "tarZ" update rebuilds the camera, from the six values stored so far. Before
            // all six names exist, the dictionary lookup throws and that update is skipped.
            if (sName == "tarZ")
            {
                var args = _smoothAnimDoubles;
                try
                {
                    GlobalSingleton.glp.Camera.SetupCamera(
                        new EVector3D(args["tarX"], args["tarY"], args["tarZ"]),
                        new EVector3D(args["camX"], args["camY"], args["camZ"])
                    );
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Animates from keyFrame to keyFrame.
        /// When last keyFrame has been passed, recording is stopped.
        /// </summary>
        /// <param name="sName"></param>
        public void AnimationDone(string sName)
        {
            // Completions that arrive after the cycle is stopped are ignored, so a stopped cycle
            // cannot restart itself.
            if (_smoothMoveStep == -1) return; // Inactive : Never animate after Stop()
            CaltaTec.GLParameters glp = GlobalSingleton.glp;
            // A finished "pause" starts the move to the keyframe at _smoothMoveStep.
            if (sName == "pause")
            {
                // Trace with three keys: after key 2's pause the step is 3, which equals Count;
                // with the loop flag it wraps to 0 and the camera travels back to key 0.
                if (_infiniteLoop && _smoothMoveStep == m_Children.Count)
                {
                    // repeat from the first.
                    _smoothMoveStep = 0;
                }

                if (_smoothMoveStep < m_Children.Count)
                {
                    ECameraKeyFrame ecfNext = m_Children[_smoothMoveStep] as ECameraKeyFrame;
                    if (ecfNext != null)
                    {
                        // A negative per-key travel time means the manager's travelTime_frames is
                        // used.
                        var frames = ecfNext.travelToTime_frames;
                        if (frames < 0)
                            frames = travelTime_frames;

                        // Six separate animations run from the current camera position and target
                        // to the key's values. "tarZ" is started last and is the one whose
                        // completion AnimationDone reacts to.
                        EAnimationManager.Instance().Animate(this, "camX", glp.Camera.PositionENZ_cm.x, ecfNext.position.x, frames);
                        EAnimationManager.Instance().Animate(this, "camY", glp.Camera.PositionENZ_cm.y, ecfNext.position.y, frames);
                        EAnimationManager.Instance().Animate(this, "camZ", glp.Camera.PositionENZ_cm.z, ecfNext.position.z, frames);
                        EAnimationManager.Instance().Animate(this, "tarX", glp.Camera.TargetENZ_cm.x, ecfNext.target.x, frames);
                        EAnimationManager.Instance().Animate(this, "tarY", glp.Camera.TargetENZ_cm.y, ecfNext.target.y, frames);
                        EAnimationManager.Instance().Animate(this, "tarZ", glp.Camera.TargetENZ_cm.z, ecfNext.target.z, frames);
                    }
                }
                else
                { // done: stop
                    // Past the last key without looping: the recording is stopped with true, then
                    // clearing m_bCycle sets the step to -1 and stops the animations.
                    _smoothMoveStep = 0;
                    var dp = GetDataModel();
                    dp.stopRecording(true);
                    m_bCycle = false;
                }
                return;
            }
            // A finished "tarZ" means the camera has arrived at key _smoothMoveStep; the pause for
            // that key starts and the step moves to the next key.
            if (sName == "tarZ")
            {
                if (_smoothMoveStep == m_Children.Count)
                {
                    // repeat from the first.
                    _smoothMoveStep = 0;
                }

                if (_smoothMoveStep < m_Children.Count)
                {
                    ECameraKeyFrame ecfNext = m_Children[_smoothMoveStep] as ECameraKeyFrame;
                    _smoothMoveStep++;
                    if (ecfNext != null)
                    {
                        // The pause is a dummy animation from 0 to 0 that lasts pauseFrames
                        // frames, truncated to int; its completion re-enters AnimationDone with
                        // "pause".
                        EAnimationManager.Instance().Animate(this, "pause", 0, 0, (int)ecfNext.pauseFrames);
                    }
                }
            }
            
        }
        #endregion
    }
}
