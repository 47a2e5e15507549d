/*
 * Exception type for raster read and write failures, with the three standard constructors.
 */
using System;

namespace Alvetro.GDAL.Raster
{
    public class RasterFacadeException : Exception
    {
        public RasterFacadeException(): base()
        { }

        public RasterFacadeException(string message) : base(message)
        { }

        public RasterFacadeException(string message, Exception inner) : base(message, inner)
        { }
    }
}
