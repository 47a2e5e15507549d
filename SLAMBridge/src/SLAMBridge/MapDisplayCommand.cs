/*
 * Command with one execute overload per diff item type: colored points, keyframes and lines.
 */
using NaviModelSLAMDiffrpc;

namespace SLAMBridge
{
    internal interface MapDisplayCommand
    {
        void execute(ColorPointType point);
        void execute(KeyframeType point);
        void execute(LineType point);
    }
}
