/*
 * Receives loop-closure landmark and keyframe updates from a SLAM bridge and keeps the converted
 * keyframes keyed by id, while status messages go to the global log. The first landmark or
 * keyframe update creates a DatabasePointCloudMonitor from the name and loop counter given at
 * construction, so that property stays null until one of those updates arrives. Image,
 * running-state, live-data and finish notifications are accepted and ignored.
 */
using System.Collections.Generic;
using System.Drawing;
using NaviModelSLAMrpc;
using SLAMBridge;

namespace NaviModel.Photogrammetry.Loop_Closure
{
#pragma warning disable CA1416
    class LoopClosureStatusMonitor : PhotogrammetryStatusMonitor, PointDisplay, FrameDisplay, StatusDisplay, LiveDataDisplay
    {
        private readonly string name;
        private readonly int loopCounter;

        public DatabasePointCloudMonitor DatabasePointCloudMonitor { get; private set; }
        /// <summary>
        /// Keyed by keyframe id; a later update with the same id replaces the stored keyframe
        /// instead of adding a second entry.
        /// </summary>
        public Dictionary<ulong, Keyframe> Keyframes { get; private set; } = new Dictionary<ulong, Keyframe>();

        public LoopClosureStatusMonitor(string name, int loopCounter)
        {
            this.name = name;
            this.loopCounter = loopCounter;
        }

        private void CreateDatabasePointCloudMonitor()
        {
            this.DatabasePointCloudMonitor = new DatabasePointCloudMonitor(name, loopCounter);
        }

        public void Finished(Dictionary<string, string> assets)
        {
        }

        public void set(LandmarkType item)
        {
            if (DatabasePointCloudMonitor == null)
            {
                CreateDatabasePointCloudMonitor();
            }
            SLAMUtility.Convert(item);
        }

        public void set(KeyframeType item)
        {
            if (DatabasePointCloudMonitor == null)
            {
                CreateDatabasePointCloudMonitor();
            }

            var convertedKeyframe = SLAMUtility.Convert(item);
            if (Keyframes.ContainsKey(item.Id))
            {
                Keyframes[item.Id] = convertedKeyframe;
            }
            else
            {
                Keyframes.Add(item.Id, convertedKeyframe);
            }
        }

        public void set(LiveDataType item)
        {
        }

        public void SetImage(Bitmap image)
        {
        }

        public void SetIsRunning(bool isRunning)
        {
        }

        public void setStatusMessage(string text)
        {
            // Null or empty text is dropped so only real messages reach the log; SetStatus applies
            // the same rule.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            GlobalSingleton.LogMessage(text);
        }

        public void SetStatus(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            GlobalSingleton.LogMessage(message);
        }
    }
}
