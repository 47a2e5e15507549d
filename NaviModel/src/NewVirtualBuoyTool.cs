/*
 * Creates a virtual buoy at the picked point, scaling the centimetre pick by 0.01 before passing
 * it to the buoy manager.
 */
using NaviModel.AIS.VirtualBuoyInformation;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class NewVirtualBuoyTool : PointPickingTool
    {
        public override void execute(EVector3D p)
        {
            var virtualBuoyManager = GlobalSingleton.DataModel.GetManager<VirtualBuoyManager>(false);
            virtualBuoyManager.CreateBuoyUsingPointPickingTool(p * 0.01);
        }
    }
}
