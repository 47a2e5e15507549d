// Stands for gstreamer-sharp's Gst.Video.Global and VideoOverlayAdapter, handing on to libgstvideo.
using System;
using Gst;

namespace Gst.Video
{
    public static class Global
    {
        public static bool IsVideoOverlayPrepareWindowHandleMessage(Message message) =>
            Native.gst_is_video_overlay_prepare_window_handle_message(message.Handle);
    }

    /// <summary>The GstVideoOverlay interface of a video sink.</summary>
    public class VideoOverlayAdapter
    {
        private readonly IntPtr handle;

        public VideoOverlayAdapter(IntPtr handle)
        {
            this.handle = handle;
        }

        public IntPtr WindowHandle
        {
            set => Native.gst_video_overlay_set_window_handle(handle, (UIntPtr)(ulong)value.ToInt64());
        }

        public void HandleEvents(bool handleEvents) => Native.gst_video_overlay_handle_events(handle, handleEvents);
    }
}
