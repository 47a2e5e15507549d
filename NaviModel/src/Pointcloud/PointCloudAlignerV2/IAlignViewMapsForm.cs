/*
 * Form contract that exposes the source and target as NM3DViewNode objects with a settable border
 * color for each, and is shown in a DockPanel or closed.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using System.Drawing;

namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    public interface IAlignViewMapsForm
    {
        void Show(WeifenLuo.WinFormsUI.Docking.DockPanel d);
        void Close();
        NM3DViewNode _srcNode { get; }
        NM3DViewNode _targetNode { get; }
        Color targetborder { get; set; }
        Color sourceborder { get; set; }

    }
}
