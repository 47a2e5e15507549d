/*
 * Holds one process-wide libvlc instance, which Player obtains through Get_Instance. The native
 * library is first found with Core.Initialize's default search. If that throws, it is loaded from
 * the folder that LibVLC.findPath returns.
 */
using LibVLCSharp.Shared;
using System;

namespace VLC
{
    public class VLC_Instance
    {
        //We should share the LibVLC instance
        private static LibVLCSharp.Shared.LibVLC instance;

        /// <summary>
        /// Args are used only when the instance is created; later calls return the existing
        /// instance unchanged.
        /// </summary>
        public static LibVLCSharp.Shared.LibVLC Get_Instance(String[] args)
        {
            if (instance == null)
            {
                try
                {
                    DisposeInstance();
                    Core.Initialize();
                }
                catch
                {
                    Get_Instance228(args);
                }
                instance = new LibVLCSharp.Shared.LibVLC(args);
            }
            return instance;
        }

        /// <summary>
        /// Initialization errors are swallowed, so a failure shows only if the LibVLC constructor
        /// below throws.
        /// </summary>
        public static LibVLCSharp.Shared.LibVLC Get_Instance228(String[] args)
        {
            try
            {
                DisposeInstance();
                String s = LibVLC.findPath();
                Core.Initialize(s);
            }
            catch (System.Exception ex) { }
            instance = new LibVLCSharp.Shared.LibVLC(args);
            return instance;
        }

        /// <summary>
        /// Releases the shared instance and clears the field, so the next Get_Instance call creates
        /// a new one.
        /// </summary>
        public static void DisposeInstance()
        {
            DisposeInstance(instance);
            instance = null;
        }

        /// <summary>
        /// Setting the parameter to null only clears the local copy; the public overload clears
        /// the static field.
        /// </summary>
        private static void DisposeInstance(LibVLCSharp.Shared.LibVLC vlcinstance)
        {
            if (vlcinstance != null)
            {
                try
                {
                    vlcinstance.UnsetDialogHandlers();
                    vlcinstance.Dispose();
                    vlcinstance = null;
                }
                catch { }
            }
        }
    }
}
