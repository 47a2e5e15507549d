/*
 * Basic controllers report which BasicControllerType they serve, expose an active flag with
 * Activate, and produce a Wrench through IControl.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;

namespace NaviModel.ROV_Protocols.Controllers.Interfaces
{
    /// <summary>
    /// Members take the implicit values 0 to 8 in order, so reordering them changes their numbers.
    /// </summary>
    public enum BasicControllerType
    {
        Yaw,
        Pitch,
        Roll,
        Depth,
        Altitude,
        Displace,
        DisplaceBodyFrame,
        KeepDistance,
        HeadingCorrection,
    }

    interface IBasicController: IControl
    {
        bool IsActive { get; set; }
        BasicControllerType ControllerType { get; }
        bool Activate();
    }
}
