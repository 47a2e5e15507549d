/*
 * Turns a pick into a request instead of creating anything: execute confirms that a current
 * waypoint container exists and then raises OnNewLocationRequested with the raw centimetre point
 * for subscribers to handle.
 */
using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
    public class NewWayPointLocationTool : PointPickingTool
    {
        public event EventHandler<WaypointLocationEventArgs> OnNewLocationRequested;

        public override void execute(EVector3D p)
        {
            // The container is not used here; a null result only stops the request from being
            // raised.
            WaypointFile wf = GlobalSingleton.DataModel.GetCurrentWaypointContainer(true);
            if (wf == null)
            {
                return;
            }

            OnWaypointAdded(new WaypointLocationEventArgs(p));
        }
        public override string ToString()
        {
            return "Add Waypoints";
        }

        protected virtual void OnWaypointAdded(WaypointLocationEventArgs e)
        {
            EventHandler<WaypointLocationEventArgs> handler = this.OnNewLocationRequested;
            if (null != handler) handler(this, e);
        }
    }

    public class WaypointLocationEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the point exactly as picked, still in centimetres.
        /// </summary>
        public EVector3D point_cm { get; private set; }
        public WaypointLocationEventArgs(EVector3D p)
        {
            this.point_cm = p;
        }
    }
}
