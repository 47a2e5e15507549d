/*
 * Turns a picked 3D point into a waypoint. With no row selected, it appends a new named waypoint
 * to container and a partner with the same name to correspond. Otherwise it moves the selected
 * waypoint. Either way it clears the data model's input listener and raises OnNewWaypointCreated.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Windows.Forms;

namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    public class PointSelectorTool : PointPickingTool
    {
        /// <summary>
        /// A value of -1 means append; any other value is the index in container of the waypoint to
        /// move, and it is reset to -1 after one move.
        /// </summary>
        public int rowIndex = -1;
        public WaypointFile container;
        public WaypointFile correspond;
        public override void execute(EVector3D p)
        {
            if (rowIndex == -1)
            {
                // Names count from the container's current size, so the third point becomes "P 3".
                // The partner in correspond gets the same name, so both files grow together.
                string child_name = "P " + (container.m_Children.Count + 1).ToString();
                // Picked coordinates are scaled by 0.01, so a pick at (250, 100, 30) is stored as
                // (2.5, 1, 0.3).
                Waypoint w = new Waypoint(p * 0.01, null);
                w.EModel.Name = child_name;
                container.AddChild(w, true);
                GlobalSingleton.DataModel.SetInputListenerToNothing();
                w.onEditPositionFixData();
                OnWaypointAdded(new WaypointEventArgs(w));


                Waypoint w2 = new Waypoint(new EVector3D(999999, 999999, 999999), null);
                w2.EModel.Name = child_name;
                correspond.AddChild(w2, true);
                correspond.m_bVisible = false;
            }
            else
            {
                Waypoint waypoint = container.m_Children[rowIndex] as Waypoint;
                waypoint.SetPosition(p * 0.01);
                OnWaypointAdded(new WaypointEventArgs(waypoint));
                rowIndex = -1;
                GlobalSingleton.DataModel.SetInputListenerToNothing();
            }
        }

        public event EventHandler<WaypointEventArgs> OnNewWaypointCreated;
        public event EventHandler<KeyEventArgs> OnEscape;

        protected virtual void OnWaypointAdded(WaypointEventArgs e)
        {
            OnNewWaypointCreated?.Invoke(this, e);
        }

        /// <summary>
        /// Escape raises OnEscape before clearing the input listener, and every key is reported as
        /// handled.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                OnEscape?.Invoke(this, e);
                GlobalSingleton.DataModel.SetInputListenerToNothing();
            }
            return true;
        }


    }
}
