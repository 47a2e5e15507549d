/*
 * Three small contracts. Connectable and ConnectableDense each take a process through SetProcesss,
 * one for PhotogrammetryProcess and one for PhotogrammetryProcessDense. DenseStatusMonitor
 * receives status text and, through Finished, a string-to-string asset map.
 */
using System.Collections.Generic;

namespace NaviModel.Photogrammetry
{
    public interface Connectable
    {
        void SetProcesss(PhotogrammetryProcess process);
    }

    public interface ConnectableDense
    {
        void SetProcesss(PhotogrammetryProcessDense process);
    }
    public interface DenseStatusMonitor
    {
        void Finished(Dictionary<string, string> assets);
        void SetStatus(string message);
    }
}
