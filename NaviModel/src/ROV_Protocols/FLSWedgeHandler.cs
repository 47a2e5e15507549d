/*
 * Connects one Wedge instrument to an ROVStatus. Link subscribes to the wedge's data and removal
 * events. Each data event copies the distances and angles into the status and stamps the receive
 * time both here and on the status. InstrumentState reads that timestamp to decide whether FLS
 * counts as on. Dispose removes the subscriptions.
 */
using System;
using NaviModel.NaviScan.Instruments;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.NaviScan;

namespace NaviModel.ROV_Protocols
{
    public class FLSWedgeHandler
    {
        public bool IsLinked { get; private set; }
        /// <summary>
        /// Starts at construction time, so InstrumentState's three-second check reports FLS as on
        /// for about three seconds even before any data arrives.
        /// </summary>
        public DateTime LatestFLSUpdateReceived = DateTime.Now;

        private readonly NMReference<Wedge> wedge = new NMReference<Wedge>();
        private readonly ROVStatus status;
        public FLSWedgeHandler(ROVStatus status)
        {
            this.status = status;
        }

        /// <summary>
        /// A null wedge is ignored, leaving IsLinked and the subscriptions unchanged.
        /// </summary>
        public void Link(Wedge wedge)
        {
            if (wedge == null)
                return;

            this.wedge.Target = wedge;
            SubscribeWedgeEvents();
            IsLinked = true;
        }

        private void SubscribeWedgeEvents()
        {
            wedge.Target.OnWedgeDataReceived += Target_OnWedgeDataReceived;
            wedge.Target.OnWedgeRemoved += Target_OnWedgeRemoved;
        }

        private void UnsubscribeWedgeEvents()
        {
            wedge.Target.OnWedgeDataReceived -= Target_OnWedgeDataReceived;
            wedge.Target.OnWedgeRemoved -= Target_OnWedgeRemoved;
        }

        private void Target_OnWedgeDataReceived(WedgeData wedgeData)
        {
            if (wedgeData.Distances != null)
                status.FLSDistances = wedgeData.Distances;

            // Both status fields are updated only when the event carries distances.
            if (wedgeData.Distances != null)
                status.FLSAngles = wedgeData.Angles;

            LatestFLSUpdateReceived = DateTime.Now;
            status.LatestFLSUpdateReceived = LatestFLSUpdateReceived;
        }

        /// <summary>
        /// Only clears IsLinked; the event handlers stay subscribed until Dispose.
        /// </summary>
        private void Target_OnWedgeRemoved()
        {
            IsLinked = false;
        }

        public void Dispose()
        {
            // Needed because UnsubscribeWedgeEvents dereferences Target, which is null if Link
            // never succeeded.
            if(wedge.Target == null)
                return;

            UnsubscribeWedgeEvents();
            IsLinked = false;
        }
    }
}
