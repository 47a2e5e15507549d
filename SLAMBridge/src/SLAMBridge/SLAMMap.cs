using System.Collections.Generic;

namespace SLAMBridge
{
    /// <summary>
    /// A snapshot of the SLAM map: its landmarks and keyframes by their unique id.
    /// </summary>
    public class SLAMMap
    {
        public Dictionary<ulong, Landmark> landmarks = new Dictionary<ulong, Landmark>();
        public Dictionary<ulong, Keyframe> keyframes = new Dictionary<ulong, Keyframe>();
    }
}
