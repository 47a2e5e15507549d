/*
 * Routes each loop update from the provider first to the loop closure strategy, which changes the
 * landmark database, and then to the live tracker as a keyframe pose. The strategy is always the
 * replace-whole one. The database and tracker can be swapped later, and events arriving afterwards
 * use whatever is set at that time. The subscription starts in the constructor and ends in Stop.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using IDL;
using SLAMBridge;

namespace NaviModel.Photogrammetry.Update
{
    class LoopMapHandler : ILoopHandler
    {
        private readonly ILoopClosureDatabaseStrategy loopClosureStrategy;

        private readonly SLAMBridge.ILoopMapProvider loopMapProvider;

        private ILandmarkDatabase landmarkDatabase;
        private ILiveTracker liveTracker;
        private TF H_0_world = new TF();

        public LoopMapHandler(ILoopMapProvider loopMapProvider, ILiveTracker liveTracker, ILandmarkDatabase landmarkDatabase, ISLAMLogger slamLogger)
        {
            this.loopMapProvider = loopMapProvider;
            this.landmarkDatabase = landmarkDatabase;
            this.liveTracker = liveTracker;
            loopClosureStrategy = new LoopClosureReplaceWholeStrategy(logger: slamLogger);

            H_0_world = new TF();

            SubscribeLoopMapEvents();
        }

        public bool IsLoopClosureRunning()
        {
            return loopClosureStrategy.IsLoopClosureRunning();
        }

        public void SetNewRunParams(string pcName)
        {
            loopClosureStrategy.SetNewRunParams(pcName);
        }

        public void Stop()
        {
            UnsubscribeLoopMapEvents();
        }

        public void UpdateLiveTracker(ILiveTracker liveTracker)
        {
            this.liveTracker = liveTracker;
        }

        public void UpdateLandmarkDatabase(ILandmarkDatabase landmarkDatabase)
        {
            this.landmarkDatabase = landmarkDatabase;
        }

        private void SubscribeLoopMapEvents()
        {
            loopMapProvider.OnLoopUpdateReceived += LoopMapProvider_OnLoopUpdateReceived;
        }

        private void UnsubscribeLoopMapEvents()
        {
            loopMapProvider.OnLoopUpdateReceived -= LoopMapProvider_OnLoopUpdateReceived;
        }

        private void LoopMapProvider_OnLoopUpdateReceived(IDL.ALVETRO.VSLAM.LoopUpdate loopUpdate)
        {
            loopClosureStrategy.Perform(loopUpdate, landmarkDatabase);

            // Runs after Perform, so the track is updated once the database has taken the update.
            UpdateTrack(loopUpdate.id(), loopUpdate.H_kf_0().ToArray());
        }

        private void UpdateTrack(ulong id, double[] H_kf_0)
        {
            // The keyframe pose is Z-flipped and then multiplied by the world offset on its right.
            EMatrix H_draw_0 = TransformationHelper.FlipZ(H_kf_0) * H_0_world;
            liveTracker.UpdateTrack(id, H_draw_0);
        }

        public void AddDrawingOffset(TF H_0_world)
        {
            this.H_0_world = H_0_world;
            // The offset is also passed to the strategy, which hands it to each new database it
            // creates.
            loopClosureStrategy.AddDrawingOffset(H_0_world);
        }
    }
}
