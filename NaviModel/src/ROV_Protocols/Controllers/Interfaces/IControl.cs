/*
 * Controllers that also produce a Wrench when Control is called.
 */
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.ROV_Protocols.Controllers.Interfaces
{
    interface IControl: IController
    {
        Wrench Control();
        
    }
}
