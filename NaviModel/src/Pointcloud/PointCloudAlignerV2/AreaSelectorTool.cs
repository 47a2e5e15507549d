/*
 * Adds key hooks to the point-select tool over a database point cloud. After the base key handling
 * runs, Escape, X and Return each raise their own event, so a caller can react to those keys
 * without subclassing.
 */
using Alvetro.Common.DTM;
using NaviModel.Pointcloud.Database;
using System;
using System.Windows.Forms;

namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    public class AreaSelectorTool : PointSelectTool
    {
        private DatabasePointcloud _pointcloud;
        public event EventHandler<KeyEventArgs> OnEscape;
        public event EventHandler<KeyEventArgs> OnEnter;
        public event EventHandler<KeyEventArgs> OnX;

        public AreaSelectorTool(DatabasePointcloud pointcloud) : base(pointcloud)
        {
            _pointcloud = pointcloud;
        }


        /// <summary>
        /// The base handler runs first, but its result is ignored: this override always returns
        /// true. Keys other than the three checked raise nothing.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                OnEscape ?.Invoke(this, e);
            }
            if (e.KeyCode == System.Windows.Forms.Keys.X)
            {
                OnX?.Invoke(this, e);
            }
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                OnEnter?.Invoke(this, e);
            }

            return true;

        }



       
    }
}
