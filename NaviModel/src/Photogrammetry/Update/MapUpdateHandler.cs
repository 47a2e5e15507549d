/*
 * Subscribes to the provider's map-update event in the constructor and stays subscribed until Stop
 * removes the handler. Each update's frame pose is Z-flipped once, and that one matrix is reused
 * for the keyframe or track point and then for the camera pose. The three handler fields are plain
 * references replaced by the Update methods, so each event uses whatever is stored when it runs.
 * Nothing here synchronises those swaps with the event handler.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using IDL;
using IDL.ALVETRO.VSLAM;
using SLAMBridge;
using System.Linq;

namespace NaviModel.Photogrammetry.Update
{
    /// <summary>
    /// Takes map updates and sends landmarks, track points and camera pose to the current handlers,
    /// which can be swapped while running.
    /// </summary>
    class MapUpdateHandler
    {
        private readonly SLAMBridge.IMapUpdateProvider mapUpdateProvider;

        private ICameraController cameraController;

        private ILandmarkDatabase landmarkDatabase;
        private ILiveTracker liveTracker;

        /// <summary>
        /// Subscribing comes last, after every field is assigned, so an event raised straight away
        /// finds its handlers set.
        /// </summary>
        public MapUpdateHandler(IMapUpdateProvider mapUpdateProvider, ILiveTracker liveTracker, ICameraController cameraController, ILandmarkDatabase landmarkDatabase)
        {
            this.mapUpdateProvider = mapUpdateProvider;
            this.liveTracker = liveTracker;
            this.cameraController = cameraController;
            this.landmarkDatabase = landmarkDatabase;
            SubscribeMapUpdateEvents();
        }

        public void UpdateCameraController(ICameraController cameraController)
        {
            this.cameraController = cameraController;
        }

        public void UpdateLiveTracker(ILiveTracker liveTracker)
        {
            this.liveTracker = liveTracker;
        }

        public void UpdateLandmarkDatabase(ILandmarkDatabase landmarkDatabase)
        {
            this.landmarkDatabase = landmarkDatabase; 
        }

        /// <summary>
        /// Only the event subscription is removed; the stored handlers stay referenced.
        /// </summary>
        public void Stop()
        {
            UnsubscribeMapUpdateEvents();
        }

        private void SubscribeMapUpdateEvents()
        {
            mapUpdateProvider.OnMapUpdateReceived += MapUpdateProvider_OnMapUpdateReceived;
        }

        private void UnsubscribeMapUpdateEvents()
        {
            mapUpdateProvider.OnMapUpdateReceived -= MapUpdateProvider_OnMapUpdateReceived;
        }

        private void MapUpdateProvider_OnMapUpdateReceived(MapUpdate mapUpdate)
        {
            // FlipZ converts the pose once, the same conversion LoopMapHandler applies to keyframe
            // poses before drawing.
            EMatrix H_kf_0 = TransformationHelper.FlipZ(mapUpdate.H_frame_0().ToArray());

            // An update with landmarks becomes a keyframe, while an empty one only moves the
            // temporary track point.
            if (mapUpdate.landmarks().num_points() != 0)
            {
                // The same update id keys both the stored landmarks and the keyframe, and the
                // landmarks are added first.
                landmarkDatabase.Add(mapUpdate.landmarks(), mapUpdate.id());
                AddKeyframe(mapUpdate.id(), H_kf_0, mapUpdate.timestamp_ns());

            }
            else
            {
                // Add temporary track points.
                UpdateTrackPoint(H_kf_0, mapUpdate.timestamp_ns());
            }

            // The camera pose is updated for every update, whether or not it has landmarks.
            UpdateCameraPose(H_kf_0);
        }

        private void AddKeyframe(ulong id, EMatrix transform, long timestamp_ns)
        {
            liveTracker.AddKeyframe(id, transform, timestamp_ns);
        }

        private void UpdateTrackPoint(EMatrix transform, long timestamp_ns)
        {
            liveTracker.UpdateTrackPoint(transform, timestamp_ns);
        }

        /// <summary>
        /// Every update reaches the controller with the flipped pose, so the view follows the
        /// latest frame even between keyframes.
        /// </summary>
        private void UpdateCameraPose(EMatrix transform)
        {
            cameraController.SetPose(transform);
        }
    }
}
