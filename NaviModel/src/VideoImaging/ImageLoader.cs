using System;
using System.IO;

using NaviModel.Event;
using System.Windows.Forms;

namespace NaviModel.VideoImaging
{
    public interface ImageLoader {

        /// <summary>
        /// Loads image and returns it as array of pixels. Each pixel is represented as an 8-component color 
        /// using the following scheme: RRRR.RRGG.GGBB.BBAA or equivalently: red*(2^24) + green* (2^16) + blue*(2^8) + alpha.
        /// </summary>
        /// <param name="fn">File name</param>
        /// <param name="resx">Resolution in x</param>
        /// <param name="resy">Resolution in y</param>
        /// <param name="allocator">Memory allocator to use when loading</param>
        /// <returns>resx * resy number of colors</returns>
        int[] loadPixels(string fn, out int resx, out int resy, MemoryAllocator allocator);

    }
}
