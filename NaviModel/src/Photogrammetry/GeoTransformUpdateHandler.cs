/*
 * Turns each geo-transform update into a drawing offset and hands it to every live display. The
 * constructor subscribes to the provider's update event. Each update runs through CreateH_0_world
 * and then PublishGooreferenceOffset. The live tracker and landmark database can be swapped at
 * runtime, and later updates go to the new instances.
 */
using System.Linq;
using Alvetro.Common.MGeometry;
using SLAMBridge;
using IDL.ALVETRO.VSLAM;
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.Photogrammetry
{
    class GeoTransformUpdateHandler
    {
        private readonly IGeoTransformProvider provider;
        private readonly IGlobalSingletonWrapper globalSingleton;
        private readonly Update.IGeoLiveMapRenderer geoLiveRenderer;
        private readonly Update.ILoopHandler loopHandler;

        private ILandmarkDatabase landmarkDatabase;
        private ILiveTracker liveTracker;
        private ICameraFollowController cameraFollowController;

        public GeoTransformUpdateHandler(IGeoTransformProvider provider, IGlobalSingletonWrapper globalSingleton, ILiveTracker liveTracker, ILandmarkDatabase landmarkDatabase, 
                                         Update.IGeoLiveMapRenderer geoLiveRenderer, Update.ILoopHandler loopHandler, ICameraFollowController cameraFollowController)
        {
            this.provider = provider;
            this.globalSingleton = globalSingleton;
            this.liveTracker = liveTracker;
            this.landmarkDatabase = landmarkDatabase;
            this.geoLiveRenderer = geoLiveRenderer;
            this.loopHandler = loopHandler;
            this.cameraFollowController = cameraFollowController;
            SubscribeINSUpdateEvents();
        }

        public void UpdateLiveTracker(ILiveTracker liveTracker)
        {
            this.liveTracker = liveTracker;
        }

        public void UpdateLandmarkDatabase(ILandmarkDatabase landmarkDatabase)
        {
            this.landmarkDatabase = landmarkDatabase;
        }

        private void SubscribeINSUpdateEvents()
        {
            provider.GeoTransformUpdate += Provider_GeoTransformUpdate;
        }

        public void Provider_GeoTransformUpdate(GeoTransform geoTransformUpdate)
        {
            CreateH_0_world(geoTransformUpdate);
        }

        /// <summary>
        /// Converts longitude and latitude to local metres and builds the sensor pose. Its position
        /// is set with the second geodesy component first, then depth. The sensor-to-body transform
        /// gives the body pose, which is expressed relative to the inverse of the keyframe init
        /// pose. Finally the result is conjugated by A.
        /// </summary>
        private void CreateH_0_world(GeoTransform geoTransformUpdate)
        {

            var EN = globalSingleton.GetDataModel().GetGeodesy().LonLat2EN_m(new EVector2D(geoTransformUpdate.longitude(), geoTransformUpdate.latitude()));
            SE3.TF H_sensor_world = new TF();
            H_sensor_world.block(3, 3)[0, 0] = new EMatrix(3, 3, geoTransformUpdate.R_sensor_world().ToArray());
            SE3.TF H_world_sensor = SE3.invH(H_sensor_world);
            H_world_sensor.pos = new EMatrix(3, 1) { EN.y, EN.x, geoTransformUpdate.depth() };


            EMatrix H_body_world = SE3.invH(H_world_sensor * new EMatrix(4, 4, geoTransformUpdate.H_sensor_body().ToArray()));
            EMatrix diff_change = SE3.invH(new EMatrix(4, 4, geoTransformUpdate.H_kf_init().ToArray())) * H_body_world;

            // This symmetric permutation swaps the first two axes, matching the swapped order of
            // the position components. Conjugating by A re-expresses the change in those swapped
            // axes.
            double[] rot_z = { 0, 1, 0, 1, 0, 0, 0, 0, 1 };
            EMatrix rot_z_m = new EMatrix(3, 3, rot_z);
            SE3.TF A = new SE3.TF();
            A.rot = rot_z_m;

            var H_0_world = new SE3.TF(A * diff_change * SE3.invH(A));

            PublishGooreferenceOffset(H_0_world);
        }
        /// <summary>
        /// Every consumer gets the same offset before camera follow is engaged, so the camera
        /// follows already-shifted content.
        /// </summary>
        private void PublishGooreferenceOffset(TF H_0_world)
        {
            landmarkDatabase.AddDrawingOffset(H_0_world);
            liveTracker.AddDrawingOffset(H_0_world);
            geoLiveRenderer.AddGeoDrawingOffset(H_0_world);
            loopHandler.AddDrawingOffset(H_0_world);
            cameraFollowController.EngageCameraFollow();
        }
    }
}
