/*
 * Contract that selects points with bounding planes and a 2D polygon in Normal, Add or Subtract
 * mode, clears the selection, and handles a key press with a bool result.
 */
using Alvetro.Common.MGeometry;
using System.Windows.Forms;

namespace NaviModel.Pointcloud
{
    public interface PointSelectable
    {
        void DeselectAllPoints();
        void SelectPoints(EPlane[] boundingPlanes, SelectionModes action, EPolygon2D polygon);
        bool OnKeyDown(KeyEventArgs e);
    }

    public enum SelectionModes
    {
        Normal,
        Add,
        Subtract
    }
}
