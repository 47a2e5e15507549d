/*
 * Follows a live SLAM camera. It keeps the latest pose for drawing and camera follow, exposes
 * roll, pitch and yaw as attitude data, and builds two tracks of TrackRecords. Keyframes go into a
 * persistent track, which AssetsInProjectTree registers in the project tree, and into a dictionary
 * by id so UpdateTrack can move them later. Intermediate poses extend a snake track that restarts
 * at each keyframe. Every incoming pose is right-multiplied by H_0_world; AddDrawingOffset
 * replaces that transform and rebuilds both tracks under trackLock.
 */
namespace NaviModel.Photogrammetry
{
    using Alvetro;
    using Alvetro.Common.MGeometry;
    using static Alvetro.Common.MGeometry.SE3;
    using SelroNor;
    using Alvetro.Utils.LiveData;
    using CaltaTec;
    using NaviModel.Photogrammetry.AttitudeDataProvider;
    using NaviModelSLAMrpc;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    public class LiveTrackMonitor : ENMSelectable,
                                    ILiveTracker,
                                    ICameraController,
                                    IAttitudeDataProvider
    {
        /// <summary>
        /// Pose translations are in metres, while track records and the follow centre use
        /// centimetres.
        /// </summary>
        private const int Meter2Centimeter = 100;
        private readonly IGlobalSingletonWrapper globalSingletonWrapper;
        private readonly ETrack keyframeTrack;
        /// <summary>
        /// Keyframe records by SLAM id. Dictionary.Add in AddKeyframe throws if an id arrives
        /// twice.
        /// </summary>
        private readonly Dictionary<ulong, TrackRecord> keyframeTrackRecords = new Dictionary<ulong, TrackRecord>();
        private readonly ILiveDataProvider liveDataProvider;
        private readonly NM3DModelDisplay nM3DModelDisplay;
        private readonly SnakeTrack snakeTrack = new SnakeTrack();

        /// <summary>
        /// Null until the first SetPose. DrawGL and the follow getters test it to know whether any
        /// pose has arrived.
        /// </summary>
        private Alvetro.Common.MGeometry.EVector3D cameraPosition;
        private Alvetro.Common.MGeometry.EMatrix H_camera_0;
        private double pitch;
        private double roll;
        private double yaw;

        private readonly double frustumSize = 30;
        /// <summary>
        /// Applied on the right to every incoming pose, and replaced only by AddDrawingOffset.
        /// </summary>
        private SE3.TF H_0_world;

        private DateTime latestDataComputed = DateTime.MinValue;
        private bool shouldDrawFrustum = true;
        private object trackLock=new object();

        public LiveTrackMonitor(string name,
                                IGlobalSingletonWrapper globalSingletonWrapper,
                                ILiveDataProvider liveDataProvider,
                                int segmentCounter = 0,
                                int runCounter = 0)
        {
            this.globalSingletonWrapper = globalSingletonWrapper;
            this.liveDataProvider = liveDataProvider;
            this.EModel.Name = name;
            this.keyframeTrack = new ETrack(574922);
            this.keyframeTrack.EModel.Name = $"VSLAM track {segmentCounter} - Run {runCounter}";
            this.keyframeTrack.Color = Color.FromArgb(0, 255, 0);
            this.nM3DModelDisplay = new NM3DModelDisplay(this);
            // If a current map view with a camera exists, it is switched to horizontal follow
            // mode, which uses getFollowCenter and getFollowHeading.
            this.SetCameraFollowMode();
            this.H_0_world = new SE3.TF();
        }

        public event EventHandler AttitudeDataUpdated;

        public void NewTrack(int segmentCounter, int runCounter)
        {
            var track = new TrackLine();
            track.EModel.Name = $"VSLAM track {segmentCounter} - Run {runCounter}";
            keyframeTrack.AddChild(track);
        }

        public void AssetsInProjectTree()
        {
            DataModel dataModel = this.globalSingletonWrapper.GetDataModel();
            if (dataModel == null)
            {
                return;
            }

            ENMSelectable toppingManager = dataModel.GetToppingManager(true);
            if (toppingManager == null)
            {
                return;
            }

            toppingManager.AddChild(this.keyframeTrack);
        }

        private void SetCameraFollowMode()
        {
            MapView3D currentView = this.globalSingletonWrapper.GetCurrentMapView();
            if (currentView == null)
            {
                return;
            }

            ECamera camera = currentView.m_Camera;
            if (camera == null)
            {
                return;
            }

            camera.setFollowMode(ECamera.FollowMode.Horisontal);
        }

        /// <summary>
        /// Turns a pose into roll, pitch and yaw. A fixed transform, the exponential of a twist
        /// whose only nonzero entry is -π/2 in the first component, is composed with the inverted
        /// pose, and the result is inverted again. The top-left 3×3 block is then split into
        /// Tait-Bryan angles in the default order.
        /// </summary>
        private void ComputeRPY(EMatrix H_frame_0)
        {
            var H_frame_camera = (EMatrix)SE3.exp(new SE3.Twist() { -Math.PI / 2, 0, 0, 0, 0, 0 });
            var H_frame_0_road = (EMatrix)SE3.invH(H_frame_camera * (EMatrix)SE3.invH(H_frame_0));
            var coco = H_frame_0_road.block(3, 3);
            var R = (EMatrix3D)coco[0, 0];
            R.getTaitBryanRotation(out this.roll, out this.pitch, out this.yaw, default(EMatrix3D.TaitBryanRotationOrder));

            // Listeners are notified after the angles are written, so GetHeading and the other
            // getters already return the new values; latestDataComputed is set after the event.
            this.PopulateLiveData();
            this.AttitudeDataUpdated?.Invoke(this, EventArgs.Empty);

            this.latestDataComputed = DateTime.Now;
        }

        private void  PopulateLiveData()
        {
            
        }

        private void ComputeCameraPosition(EMatrix transformation)
        {
            // The inverted pose applied to the homogeneous origin gives the camera centre in
            // metres.
            var camera_0 = SE3.invH(transformation) * new EMatrix(4, 1) { { 0 }, { 0 }, { 0 }, { 1 } };
            this.cameraPosition = new EVector3D(camera_0[0, 0], camera_0[1, 0], camera_0[2, 0]);
        }

        /// <summary>
        /// Nanoseconds are divided by 1,000,000 with integer division, so 2,500,000 ns becomes 2
        /// ms; the result is converted to local time.
        /// </summary>
        private DateTime GetLocalTime(long unixtime_ns)
        {
            var dt = DateTimeOffset.FromUnixTimeMilliseconds(unixtime_ns / 1000000);
            dt = dt.ToLocalTime();
            return dt.DateTime;
        }

        /// <summary>
        /// Rebuilds a pose from a stored record: position divided by 100 back to metres, and
        /// rotation set from roll, pitch and heading in degrees. It is left-multiplied by the
        /// inverse of the current H_0_world, inverted, and wrapped in a new record with the same
        /// time.
        /// </summary>
        private TrackRecord TransformTrackRecord(TrackRecord trackRecord)
        {
            EMatrix H_0_src = new TF();
            H_0_src[0, 3] = trackRecord.x / 100.0;
            H_0_src[1, 3] = trackRecord.y / 100.0;
            H_0_src[2, 3] = trackRecord.z / 100.0;
            var R = (EMatrix3D)H_0_src.block(3, 3)[0, 0];
            R.setupRotationMatrixDEG(trackRecord.m_roll, trackRecord.m_pitch, trackRecord.m_heading);
            var H_0_dst = (EMatrix)SE3.invH(H_0_world) * H_0_src;
            var H_0_src_new = (EMatrix)SE3.invH(H_0_dst);
            return new TrackRecord(H_0_src_new, trackRecord.time);
        }

        public void AddKeyframe(ulong id, EMatrix H_pose_world, long timestamp_ns)
        {
            // When MF_InvokeRequired is true, the method re-runs itself synchronously through
            // Invoke and returns, so the body below runs only in that second call.
            if (this.globalSingletonWrapper.MF_InvokeRequired)
            {
                this.globalSingletonWrapper.Invoke(new GlobalSingleton.voidDel(() => { this.AddKeyframe(id, H_pose_world, timestamp_ns); }));
                return;
            }

            lock (this.trackLock)
            {
                // Returns without recording unless at least one dimension is 4.
                if (H_pose_world.X != 4 && H_pose_world.Y != 4)
                {
                    return;
                }

                // Right-multiplied by H_0_world, the same as in UpdateTrackPoint and SetPose.
                H_pose_world *= H_0_world;
                var keyframeTrackRecord = new TrackRecord(H_pose_world, this.GetLocalTime(timestamp_ns));
                this.keyframeTrackRecords.Add(id, keyframeTrackRecord);

                // The persistent track is extended asynchronously through BeginInvoke, while the
                // snake track below is updated at once.
                globalSingletonWrapper.BeginInvoke(new GlobalSingleton.voidDel(() => { this.keyframeTrack.AddTrackRecord(keyframeTrackRecord); }));

                // Each keyframe restarts the snake: it is cleared and seeded with only this
                // keyframe, and UpdateTrackPoint appends the poses that follow.
                this.snakeTrack.Clear();
                this.snakeTrack.EModel.Name = "LIVE TRACK";
                this.snakeTrack.Color = Color.FromArgb(255, 0, 0);
                this.snakeTrack.AddTrackRecord(keyframeTrackRecord);
            }
        }

        public void UpdateTrackPoint(EMatrix transformation, long timestmap_ns)
        {
            if (this.globalSingletonWrapper.MF_InvokeRequired)
            {
                this.globalSingletonWrapper.Invoke(new GlobalSingleton.voidDel(() => { this.UpdateTrackPoint(transformation, timestmap_ns); }));
                return;
            }

            lock (this.trackLock)
            {
                transformation *= this.H_0_world;
                var trackRecord = new TrackRecord(transformation, this.GetLocalTime(timestmap_ns));
                this.snakeTrack.AddTrackRecord(trackRecord);
            }
        }

        /// <summary>
        /// Moves a known keyframe record to a corrected pose and ignores unknown ids. Only X, Y and
        /// Z change, in centimetres, taken from the inverse of the composed pose. Unlike
        /// AddKeyframe, it does not check MF_InvokeRequired.
        /// </summary>
        public void UpdateTrack(ulong id, EMatrix H_pose_world)
        {
            lock (trackLock)
            {
                if (!this.keyframeTrackRecords.ContainsKey(id))
                {
                    return;
                }

                var trackRecord = this.keyframeTrackRecords[id];
                var H_0_pose = SE3.invH(H_pose_world * this.H_0_world);
                trackRecord.X = H_0_pose[0, 3] * Meter2Centimeter;
                trackRecord.Y = H_0_pose[1, 3] * Meter2Centimeter;
                trackRecord.Z = H_0_pose[2, 3] * Meter2Centimeter;
            }
        }

        /// <summary>
        /// Replaces H_0_world, then rebuilds both tracks by passing each stored record through
        /// TransformTrackRecord with the new offset. Records are copied into lists first because
        /// each track is cleared before it is refilled.
        /// </summary>
        public void AddDrawingOffset(TF H_0_world)
        {
            if (this.globalSingletonWrapper.MF_InvokeRequired)
            {
                this.globalSingletonWrapper.Invoke(new GlobalSingleton.voidDel(() => { this.AddDrawingOffset(H_0_world); }));
                return;
            }

            lock (trackLock)
            {
                this.H_0_world = H_0_world;
                var keyframeRecords = new List<TrackRecord>(this.keyframeTrack.getRecords());
                this.keyframeTrack.Clear();
                foreach (var keyframeRecord in keyframeRecords)
                {
                    var transformedTrackRecord = TransformTrackRecord(keyframeRecord);
                    this.keyframeTrack.AddTrackRecord(transformedTrackRecord);
                }

                var snakeRecords = new List<TrackRecord>(this.snakeTrack.getRecords());
                this.snakeTrack.Clear();
                foreach (var snakeRecord in snakeRecords)
                {
                    var transformedTrackRecord = TransformTrackRecord(snakeRecord);
                    this.snakeTrack.AddTrackRecord(transformedTrackRecord);
                }
            }
        }

        /// <summary>
        /// Stores the raw pose. The angles and camera position are computed from it composed with
        /// H_0_world, and neither step takes trackLock.
        /// </summary>
        public void SetPose(EMatrix H_frame_0)
        {
            if (H_frame_0.X != 4 && H_frame_0.Y != 4)
            {
                return;
            }

            this.H_camera_0 = H_frame_0;
            this.ComputeRPY(H_frame_0 * this.H_0_world);
            this.ComputeCameraPosition(H_frame_0 * this.H_0_world);
        }

        public override void DrawGL(GLParameters Glp)
        {
            if (cameraPosition == null)
            {
                return;
            }

            base.DrawGL(Glp);

            // The last raw pose is composed with the current offset at draw time, so a later
            // AddDrawingOffset also moves the drawn camera model.
            var H_frame_world = new SE3.TF(this.H_camera_0 * this.H_0_world);
            this.nM3DModelDisplay.draw3DModelInHFrame(Glp, H_frame_world, this.shouldDrawFrustum);
            this.snakeTrack.DrawGL(Glp);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDouble("Frustum size", "frustumSize", "", 1, "Size of camera");
            dgc.addBool("Draw Frustum", "shouldDrawFrustum", "Determines if a camera should be drawn on the live position");
            this.nM3DModelDisplay.GetDynamicGrid(dgc);
        }

        public override EVector3D getFollowCenter()
        {
            if (this.cameraPosition == null)
            {
                return base.getFollowCenter();
            }
            // Converts metres to centimetres for the follow camera.
            return cameraPosition * Meter2Centimeter;
        }

        public override double getFollowHeading()
        {
            if (this.cameraPosition == null)
            {
                return base.getFollowHeading();
            }
            return yaw;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // The attach-model menu is offered only when the 3D models directory exists.
            if (Directory.Exists(DataModel.get3DModelsDir()))
            {
                this.nM3DModelDisplay.addAttachMenu(items);
            }
        }

        /// <summary>
        /// Heading is reported as the yaw from ComputeRPY.
        /// </summary>
        public double GetHeading() => this.yaw;

        public double GetPitch() => this.pitch;

        public double GetRoll() => this.roll;

        public DateTime GetLatestDataReceived() => this.latestDataComputed;
    }
}
