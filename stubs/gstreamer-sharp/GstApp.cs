// Stands for gstreamer-sharp's Gst.App.AppSrc, handing on to libgstapp.
using Gst;

namespace Gst.App
{
    public class AppSrc : Element
    {
        public AppSrc(string name) : base(Native.gst_element_factory_make("appsrc", name)) { }

        public FlowReturn PushBuffer(Buffer buffer) => (FlowReturn)Native.gst_app_src_push_buffer(Handle, buffer.Take());

        public Caps Caps
        {
            get
            {
                var caps = Native.gst_app_src_get_caps(Handle);
                return caps == System.IntPtr.Zero ? null : new Caps(caps);
            }
            set => Native.gst_app_src_set_caps(Handle, value.Handle);
        }

        /// <summary>The "format" property, given as the enum's number.</summary>
        public Format Format
        {
            set => this["format"] = (int)value;
        }

        /// <summary>
        /// Set-only here; gstreamer-sharp's AppSrc also lets IsLive and Format be read.
        /// </summary>
        public bool IsLive
        {
            set => this["is-live"] = value;
        }
    }
}
