/*
 * Contract that takes pipeline argument text and a native window handle, with its own Dispose.
 */
using System;

namespace NaviModel.Photogrammetry.Interface
{
    public interface IWindowPipeline
    {
        void SetPipeline(string pipelineArgs);
        void SetWindowHandle(IntPtr handle);

        void Dispose();
    }
}
