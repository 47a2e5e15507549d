/*
 * Empty tool whose Enable and Disable do nothing when switched.
 */
using System.Windows.Forms;
using CaltaTec;

namespace NaviModel.Pointcloud
{
    public class NoneTool : ITool
    {
        public void Enable() { }
        public void Disable() { }
    }
}
