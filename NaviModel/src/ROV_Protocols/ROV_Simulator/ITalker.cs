/*
 * Disposable simulator talker initialized with a port that sends SimulatedPhysicsPose values.
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    public interface ITalker : IDisposable
    {
        void Initialize(int port = 0);
        void SendPose(SimulatedPhysicsPose pose);
    }
}
