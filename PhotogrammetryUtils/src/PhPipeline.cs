/*
 * Contract for a photogrammetry pipeline: start, wait, stop or cancel, status queries, and its map
 * replies, images and assets.
 */
using NaviModelSLAMrpc;
using System.Collections.Generic;

namespace PhotogrammetryUtils
{
    public interface PhPipeline
    {
        void Start();
        void Wait();
        void Stop();
        string GetStatus();
        bool IsFinished();
        void Cancel();
        List<MapReply> getMapReplay();
        IEnumerable<ImageData> getImageData();
        Dictionary<string, string> getAssets();
    }
}
