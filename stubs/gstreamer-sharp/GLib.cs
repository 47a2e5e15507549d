// Stands for glib-sharp's GLib.MainLoop, GLib.GException and GLib.GType, handing on to libglib/libgobject.
using System;
using System.Runtime.InteropServices;
using Gst;

namespace GLib
{
    public class MainLoop
    {
        private readonly IntPtr handle;

        /// <summary>A loop on the default main context, where bus watches are dispatched.</summary>
        public MainLoop()
        {
            handle = Native.g_main_loop_new(IntPtr.Zero, false);
        }

        public bool IsRunning => Native.g_main_loop_is_running(handle);

        public void Run() => Native.g_main_loop_run(handle);

        public void Quit() => Native.g_main_loop_quit(handle);
    }

    public class GException : Exception
    {
        /// <summary>Takes a GError (domain, code, message) and frees it.</summary>
        public GException(IntPtr error) : base(ReadMessage(error))
        {
            Native.g_error_free(error);
        }

        private static string ReadMessage(IntPtr error) => Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(error, 8));
    }

    public struct GType
    {
        public IntPtr Val;

        public GType(IntPtr val)
        {
            Val = val;
        }

        public override string ToString() => Marshal.PtrToStringAnsi(Native.g_type_name(Val));
    }
}
