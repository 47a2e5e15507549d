/*
 * Draws the latest VSLAM live map as a coloured point cloud. A provider event copies positions,
 * colours, count and frame pose into fields under a lock and flags pending work. On the next draw
 * pass, RenderPoints uploads those arrays into two preallocated vertex buffers and renders them.
 * SetDraw and the arrival of a first map gate drawing, and AddGeoDrawingOffset sets the world
 * transform placed between the frame pose and the camera target shift.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using CaltaTec;
using IDL;
using IDL.ALVETRO.VSLAM;

namespace NaviModel.Photogrammetry.Update
{
    class LiveMapRenderer : ENMSelectable, IGeoLiveMapRenderer
    {
        #region Fields
        private readonly SLAMBridge.ILiveMapProvider liveMapProvider;

        private EMatrix H_frame_0;

        /// <summary>
        /// Holds three doubles per landmark, so its length is three times landmarkCount.
        /// </summary>
        private double[] landmarkPositions; //x y z
        private byte[] landmarkColors; //r g b 
        private int landmarkCount;
        private bool hasPendingUpdates;

        private bool dataReceived;
        private bool shouldDraw;

        private int positionVbo;
        private int colorVbo;
        private int pointSize_px = 2;

        /// <summary>
        /// Guards the arrays, count and frame pose between the event handler and the render pass.
        /// </summary>
        private object dataLock = new object();

        private TF H_0_world = new TF();
        #endregion

        #region Constructor
        public LiveMapRenderer(SLAMBridge.ILiveMapProvider liveMapProvider)
        {
            this.liveMapProvider = liveMapProvider;
            shouldDraw = true;
            SubscribeProviderEvents();

            H_0_world = new TF();
            // Both buffers are sized once for the maximum point count: three doubles per point for
            // positions and three bytes per point for colours.
            eGl.CreateBufferStorage(ref positionVbo, csharp_fastdds_idl.ALVETRO_MAX_LIVEMAP_BUFFER_SIZE * 3 * sizeof(double));
            eGl.CreateBufferStorage(ref colorVbo, csharp_fastdds_idl.ALVETRO_MAX_LIVEMAP_BUFFER_SIZE * 3 * sizeof(byte));
        }
        #endregion

        public void SetDraw(bool draw)
        {
            shouldDraw = draw;
        }

        public void Stop()
        {
            UnsubscribeProviderEvents();
        }

        #region subscribe and unsubscribe
        private void SubscribeProviderEvents()
        {
            liveMapProvider.OnLiveMapReceived += Provider_OnLiveMapReceived;
        }

        private void UnsubscribeProviderEvents()
        {
            liveMapProvider.OnLiveMapReceived -= Provider_OnLiveMapReceived;
        }
        #endregion

        #region Event Handlers
        private void Provider_OnLiveMapReceived(LiveMap liveMap)
        {
            lock (dataLock)
            {
                landmarkPositions = liveMap.points_xyz().ToArrayCopy();
                landmarkColors = liveMap.colors_rgb().ToArrayCopy();
                landmarkCount = (int)liveMap.num_points();

                // The frame pose has its Z axis flipped before it is stored.
                H_frame_0 = TransformationHelper.FlipZ(liveMap.H_frame_0().ToArray());
            }

            // Set after the lock is released; RenderPoints clears hasPendingUpdates once it has
            // uploaded.
            hasPendingUpdates = true;
            dataReceived = true;
        }
        #endregion

        public override void DrawGL(GLParameters Glp)
        {
            if (!shouldDraw)
                return;
            if (!dataReceived)
                return;
            base.DrawGL(Glp);

            DrawWithVBO(Glp);
        }

        private void DrawWithVBO(GLParameters Glp)
        {
            TF H_look = new TF();
            // The camera target is given in centimetres, so it is divided by 100 into a
            // translation in metres; a target at 250 cm gives 2.5.
            H_look.block(3, 1)[0, 3] = new EMatrix(Glp.Camera.TargetENZ_cm, false) / 100.0;

            // The composition order is frame pose, then world offset, then target shift.
            EMatrix H_draw_0 = H_frame_0 * H_0_world * H_look;

            Glp.drawInHFrame(H_draw_0, RenderPoints);
            eGl.PointSize(pointSize_px);
        }

        private void RenderPoints()
        {
            // Scales metres back to centimetres and negates Z for drawing.
            eGl.Scale(100.0, 100.0, -100.0);
            // Uploads only when a map has arrived since the last upload; otherwise the buffers
            // from the previous map are drawn again.
            if (hasPendingUpdates)
            {
                lock (dataLock)
                {
                    eGl.UpdateBufferStorage(positionVbo, landmarkPositions);
                    eGl.UpdateBufferStorage(colorVbo, landmarkColors);
                    hasPendingUpdates = false;
                }
            }

            // Draws landmarkCount points from the two buffers.
            eGl.RenderPointsFromVBO(positionVbo, colorVbo, landmarkCount);

        }

        public void AddGeoDrawingOffset(TF H_0_world)
        {
            this.H_0_world = H_0_world;
        }
    }
}
