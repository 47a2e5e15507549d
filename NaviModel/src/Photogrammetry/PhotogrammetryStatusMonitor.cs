/*
 * Status sink for a photogrammetry process that joins the point, frame, status and live data
 * display contracts, and adds a running flag, a bitmap image, status text and a finished asset
 * map.
 */
using System.Collections.Generic;
using System.Drawing;
using NaviModelSLAMrpc;

namespace NaviModel.Photogrammetry
{
    public interface PhotogrammetryStatusMonitor : PointDisplay, FrameDisplay, StatusDisplay, LiveDataDisplay
    {
        void SetIsRunning(bool isRunning);
        void SetImage(Bitmap image);
        void Finished(Dictionary<string, string> assets);
        void SetStatus(string message);
    }
}
