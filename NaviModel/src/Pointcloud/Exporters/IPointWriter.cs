/*
 * Writer contract with a name, a file extension, a target file name and a format string. Execute
 * runs it with a progress callback, and flags choose whether accepted or rejected points are
 * provided.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.Pointcloud.Exporters
{
    public interface IPointWriter
    {
        string WriterName { get; }
        string WriterFileExtension { get; }
        string FileName { get; set; }
        string FormatString { get; set; }

        void Execute(progressCallback onProgressChanged);
        bool ProvideAccepted { get; set; }
        bool ProvideRejected { get; set; }
    }
}
