/*
 * Receiver interfaces for full-state updates: each display takes its one item type through a
 * single set call, and status text arrives separately as a plain string.
 */
namespace NaviModelSLAMrpc
{
    public interface FrameDisplay
    {
        void set(KeyframeType item);
    }

    public interface LineDisplay
    {
        void set(LineType item);
    }
    public interface LiveDataDisplay
    {
        void set(LiveDataType item);
    }

    public interface PointDisplay
    {
        void set(LandmarkType item);
    }

    public interface StatusDisplay
    {
        void setStatusMessage(string text);
    }
}
