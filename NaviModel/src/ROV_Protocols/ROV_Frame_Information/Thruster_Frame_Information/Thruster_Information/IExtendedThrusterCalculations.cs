/*
 * Additional thruster quantities: the H_co_thruster matrix, the propeller area and the current
 * force.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    public interface IExtendedThrusterCalculations
    {
        EMatrix H_co_thruster();
        double GetProppelerArea();
        
        double GetCurrentForce();
        
    }
}
