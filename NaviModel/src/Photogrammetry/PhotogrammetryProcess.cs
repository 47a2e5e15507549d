/*
 * Process contract that is started with a progress callback, stopped through StopAll or
 * StopSfMAndProceed, reports into a PhotogrammetryStatusMonitor and writes itself to an
 * ESerializer.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel.Photogrammetry
{
    public interface PhotogrammetryProcess
    {
        void Start(progressCallback cb);
        void StopAll();
        void StopSfMAndProceed();
        void GetProcessStatus(PhotogrammetryStatusMonitor monitor);
        void Serialize(ESerializer ser);
    }
}
