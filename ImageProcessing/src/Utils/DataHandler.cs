/*
 * Enumerations naming pixel formats, pixel states and compass directions.
 */
using System;
using System.Drawing.Imaging;

namespace ImageProcessing.Utils
{
    /// <summary>
    /// Pixel Type identifier
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// GreyScale, RGB and ARGB equal their channel counts.
        /// </summary>
        GreyScale =1,
        RGB       =3,
        ARGB      =4,
        BGR       =5,
    }

    public enum PixelValidator
    {

        Border,

        Valid,

        Invalid,

        /// <summary>
        /// Pixel out of bounds
        /// </summary>
        OutOfBounds

    }

    public enum PixelOrigin
    {
        /// <summary>
        /// Values run from 0 for DoesntMatter, then 1 (E) through 8 (SE) in declaration order.
        /// </summary>
        DoesntMatter = 0,
        E,
        S,
        W,
        N,
        NW,
        NE,
        SW,
        SE

    }


}
