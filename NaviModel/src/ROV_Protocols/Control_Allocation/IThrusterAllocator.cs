/*
 * Thruster allocators take a wrench as an EMatrix through Apply and also accept updates.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.Control_Allocation
{
    interface IThrusterAllocator: IUpdateable
    {
        void Apply(EMatrix wrench);
        
    }

}
