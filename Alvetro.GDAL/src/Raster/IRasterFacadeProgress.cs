using System;

namespace Alvetro.GDAL.Raster
{
    public interface IRasterFacadeProgress
    {
        /// <summary>
        /// Reports completion as a fraction in [0,1] with a readable message.
        /// </summary>
        void OnProgress(double fraction, string message);
        /// <summary>
        /// A method that can be used by the caller of a raster processing method in order to receive progress messages.
        /// </summary>
        /// <param name="complete">A fraction in the range [0,1] of completion</param>
        /// <param name="message">The message</param>
        /// <param name="data">A data object that may have been sent with the call</param>
        int CallBack(double complete, IntPtr message, IntPtr data);
        /// <summary>
        /// Data object that may be sent along with CallBack calls.
        /// </summary>
        string CallBackData { get; set; }
    }
}
