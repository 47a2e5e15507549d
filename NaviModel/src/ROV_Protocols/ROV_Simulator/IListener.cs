/*
 * Disposable simulator listener on a local port that reports whether data is arriving.
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    public interface IListener : IDisposable
    {
        void Initialize(int localPort = 0);
        bool IsReceivingData { get; }
    }
}
