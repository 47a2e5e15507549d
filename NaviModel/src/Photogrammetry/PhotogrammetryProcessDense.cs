/*
 * Same calls as PhotogrammetryProcess, except that GetProcessStatus reports into a
 * DenseStatusMonitor.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel.Photogrammetry
{
    public interface PhotogrammetryProcessDense
    {
        void Start(progressCallback cb);
        void StopAll();
        void StopSfMAndProceed();
        void GetProcessStatus(DenseStatusMonitor monitor);
        void Serialize(ESerializer ser);
    }
}
