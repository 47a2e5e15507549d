// Stands for the native side of gstreamer-sharp/glib-sharp: the GLib, GObject and GStreamer 1.x
// C functions the binding hands on to (Debian's libgstreamer1.0-0, libglib2.0-0, plugins-base).
using System;
using System.Runtime.InteropServices;

namespace Gst
{
    internal static class Native
    {
        /// <summary>
        /// These are fixed Linux shared-object names, so the imports load only where files with
        /// exactly these names are found. glib-sharp and gstreamer-sharp instead map each library
        /// to a name for each platform.
        /// </summary>
        private const string GLibLib = "libglib-2.0.so.0";
        private const string GObjectLib = "libgobject-2.0.so.0";
        internal const string GstLib = "libgstreamer-1.0.so.0";
        internal const string GstAppLib = "libgstapp-1.0.so.0";
        internal const string GstVideoLib = "libgstvideo-1.0.so.0";

        // Offsets in GStreamer 1.x structures on 64-bit platforms: GstMessage.type follows the
        // 64-byte GstMiniObject, GstMessage.src follows type and the 64-bit timestamp.
        internal const int MessageTypeOffset = 64;
        internal const int MessageSrcOffset = 80;

        [DllImport(GLibLib)] internal static extern void g_free(IntPtr mem);
        [DllImport(GLibLib)] internal static extern void g_error_free(IntPtr error);
        [DllImport(GLibLib)] internal static extern IntPtr g_main_loop_new(IntPtr context, bool isRunning);
        [DllImport(GLibLib)] internal static extern void g_main_loop_run(IntPtr loop);
        [DllImport(GLibLib)] internal static extern void g_main_loop_quit(IntPtr loop);
        [DllImport(GLibLib)] internal static extern bool g_main_loop_is_running(IntPtr loop);

        [DllImport(GObjectLib)] internal static extern IntPtr g_object_ref(IntPtr obj);
        [DllImport(GObjectLib)] internal static extern IntPtr g_object_ref_sink(IntPtr obj);
        [DllImport(GObjectLib)] internal static extern void g_object_unref(IntPtr obj);
        [DllImport(GObjectLib)] internal static extern IntPtr g_object_class_find_property(IntPtr objectClass, string name);
        [DllImport(GObjectLib)] internal static extern IntPtr g_type_name(IntPtr type);
        [DllImport(GObjectLib)] internal static extern bool g_type_is_a(IntPtr type, IntPtr isAType);
        [DllImport(GObjectLib)] internal static extern IntPtr g_value_get_object(IntPtr value);
        [DllImport(GObjectLib)] internal static extern void g_value_unset(IntPtr value);
        /// <summary>
        /// The C function takes a GCallback of any shape, but this import takes only a
        /// SyncMessageCallback. Only handlers shaped (instance, message, data) can be connected
        /// through it.
        /// </summary>
        [DllImport(GObjectLib)] internal static extern ulong g_signal_connect_data(IntPtr instance, string signal, SyncMessageCallback handler, IntPtr data, IntPtr destroy, int flags);
        [DllImport(GObjectLib)] internal static extern void g_signal_handler_disconnect(IntPtr instance, ulong handlerId);

        [DllImport(GstLib)] internal static extern void gst_init(ref int argc, ref IntPtr argv);
        [DllImport(GstLib)] internal static extern IntPtr gst_pipeline_new(string name);
        [DllImport(GstLib)] internal static extern IntPtr gst_pipeline_get_type();
        [DllImport(GstLib)] internal static extern void gst_pipeline_set_latency(IntPtr pipeline, ulong latency);
        [DllImport(GstLib)] internal static extern IntPtr gst_bin_get_type();
        [DllImport(GstLib)] internal static extern IntPtr gst_element_get_type();
        [DllImport(GstLib)] internal static extern bool gst_bin_add(IntPtr bin, IntPtr element);
        [DllImport(GstLib)] internal static extern IntPtr gst_bin_iterate_elements(IntPtr bin);
        [DllImport(GstLib)] internal static extern int gst_iterator_next(IntPtr iterator, IntPtr value);
        [DllImport(GstLib)] internal static extern void gst_iterator_free(IntPtr iterator);
        [DllImport(GstLib)] internal static extern IntPtr gst_element_factory_make(string factoryName, string name);
        [DllImport(GstLib)] internal static extern IntPtr gst_parse_launch(string description, out IntPtr error);
        [DllImport(GstLib)] internal static extern int gst_element_set_state(IntPtr element, int state);
        [DllImport(GstLib)] internal static extern int gst_element_get_state(IntPtr element, out int state, out int pending, ulong timeout);
        [DllImport(GstLib)] internal static extern bool gst_element_link(IntPtr src, IntPtr dest);
        [DllImport(GstLib)] internal static extern int gst_element_change_state(IntPtr element, int transition);
        [DllImport(GstLib)] internal static extern IntPtr gst_element_get_clock(IntPtr element);
        [DllImport(GstLib)] internal static extern ulong gst_clock_get_time(IntPtr clock);
        [DllImport(GstLib)] internal static extern bool gst_element_query_position(IntPtr element, int format, out long cur);
        [DllImport(GstLib)] internal static extern bool gst_element_query_duration(IntPtr element, int format, out long duration);
        [DllImport(GstLib)] internal static extern IntPtr gst_caps_from_string(string caps);
        [DllImport(GstLib)] internal static extern IntPtr gst_caps_to_string(IntPtr caps);
        [DllImport(GstLib)] internal static extern bool gst_element_send_event(IntPtr element, IntPtr gstEvent);
        [DllImport(GstLib)] internal static extern IntPtr gst_element_get_bus(IntPtr element);
        [DllImport(GstLib)] internal static extern IntPtr gst_object_get_name(IntPtr obj);
        [DllImport(GstLib)] internal static extern void gst_util_set_object_arg(IntPtr obj, string name, string value);
        [DllImport(GstLib)] internal static extern IntPtr gst_event_new_eos();
        [DllImport(GstLib)] internal static extern IntPtr gst_buffer_new_allocate(IntPtr allocator, UIntPtr size, IntPtr parameters);
        [DllImport(GstLib)] internal static extern UIntPtr gst_buffer_fill(IntPtr buffer, UIntPtr offset, byte[] src, UIntPtr size);
        [DllImport(GstLib)] internal static extern void gst_mini_object_unref(IntPtr miniObject);
        [DllImport(GstLib)] internal static extern uint gst_bus_add_watch(IntPtr bus, BusCallback func, IntPtr userData);
        [DllImport(GstLib)] internal static extern bool gst_bus_remove_watch(IntPtr bus);
        [DllImport(GstLib)] internal static extern void gst_bus_enable_sync_message_emission(IntPtr bus);
        [DllImport(GstLib)] internal static extern void gst_bus_disable_sync_message_emission(IntPtr bus);
        [DllImport(GstLib)] internal static extern IntPtr gst_bus_timed_pop_filtered(IntPtr bus, ulong timeout, int types);
        [DllImport(GstLib)] internal static extern IntPtr gst_message_get_structure(IntPtr message);
        [DllImport(GstLib)] internal static extern void gst_message_parse_error(IntPtr message, out IntPtr error, out IntPtr debug);
        [DllImport(GstLib)] internal static extern IntPtr gst_structure_to_string(IntPtr structure);

        [DllImport(GstAppLib)] internal static extern int gst_app_src_push_buffer(IntPtr appsrc, IntPtr buffer);
        [DllImport(GstAppLib)] internal static extern void gst_app_src_set_caps(IntPtr appsrc, IntPtr caps);
        [DllImport(GstAppLib)] internal static extern IntPtr gst_app_src_get_caps(IntPtr appsrc);

        [DllImport(GstVideoLib)] internal static extern bool gst_is_video_overlay_prepare_window_handle_message(IntPtr message);
        [DllImport(GstVideoLib)] internal static extern void gst_video_overlay_set_window_handle(IntPtr overlay, UIntPtr handle);
        [DllImport(GstVideoLib)] internal static extern void gst_video_overlay_handle_events(IntPtr overlay, bool handleEvents);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate bool BusCallback(IntPtr bus, IntPtr message, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void SyncMessageCallback(IntPtr bus, IntPtr message, IntPtr userData);

        /// <summary>Takes a newly allocated C string and frees it.</summary>
        internal static string TakeString(IntPtr str)
        {
            if (str == IntPtr.Zero) return null;
            var s = Marshal.PtrToStringAnsi(str);
            g_free(str);
            return s;
        }
    }
}
