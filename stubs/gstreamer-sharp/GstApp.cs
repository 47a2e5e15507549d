// Stands for gstreamer-sharp's Gst.App.AppSrc, handing on to libgstapp.
using Gst;

namespace Gst.App
{
    public class AppSrc : Element
    {
        public AppSrc(string name) : base(Native.gst_element_factory_make("appsrc", name)) { }

        public FlowReturn PushBuffer(Buffer buffer) => (FlowReturn)Native.gst_app_src_push_buffer(Handle, buffer.Take());
    }
}
