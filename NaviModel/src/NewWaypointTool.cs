/*
 * Creates a waypoint at a picked point, adds it to the current waypoint container and announces it
 * through OnNewWaypointCreated. A unique default name is generated and, if the constructor asked
 * for it, offered to the user for editing. Cancelling the name prompt gives null and aborts
 * without creating anything.
 */
using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
    public class NewWayPointTool : PointPickingTool
    {
        public event EventHandler<WaypointEventArgs> OnNewWaypointCreated;

        bool _askForName = true;

        public NewWayPointTool(bool askForName)
        {
            _askForName = askForName;
        }

        public override void execute(EVector3D p)
        {
            WaypointFile wf = GlobalSingleton.DataModel.GetCurrentWaypointContainer(true);
            if (wf == null)
            {
                return;
            }

            var name = NewThings.getNewObjectName(wf, "Waypoint");
            
            if (_askForName)
            {
                name = EUtil.GetUserString("Name", "New waypoint", name, null);
            }

            if (name == null)
            {
                return;
            }
            // The centimetre pick is scaled by 0.01 before the waypoint is built.
            Waypoint newWaypoint = new Waypoint(p * 0.01, null);
            newWaypoint.EModel.Name = name;
            wf.AddChild(newWaypoint, true);

            OnWaypointAdded(new WaypointEventArgs(newWaypoint));
        }

        /// <summary>
        /// Goes straight to execute with PositionAlways_cm, bypassing the base mouse-up path's null
        /// check and water-surface fallback.
        /// </summary>
        public override void OnMouseClick()
        {
            execute(MouseTouchInfo.PositionAlways_cm);
        }

        public override string ToString()
        {
            return "Add Waypoints";
        }

        protected virtual void OnWaypointAdded(WaypointEventArgs e)
        {
            EventHandler<WaypointEventArgs> handler = this.OnNewWaypointCreated;
            if (null != handler) handler(this, e);
        }
    }

    public class WaypointEventArgs : EventArgs
    {
        public Waypoint Waypoint { get; private set; }
        public WaypointEventArgs(Waypoint p)
        {
            this.Waypoint = p;
        }
    }
}
