/*
 * Supplies sonar fan images per head, looked up by time, ping number or index; an image series
 * provider is the concrete source shown. The abstract base defaults to one head, no associated
 * file, no time range and a minimum time. The series provider reads a referenced image series,
 * which the dynamic grid edits and the serializer saves. It turns each image file into a FanImage,
 * and it returns null when the series is unset, has no such image, or the file fails to load.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using NaviModel.VideoImaging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NaviModel.Watercolumn
{
    internal abstract class ImageProvider : DynamicGridOption
    {
        /// <summary>
        /// A return of null means no image is available; callers skip that ping.
        /// </summary>
        public abstract FanImage getImageNearestTime(int head, DateTime t);
        public abstract FanImage getImageAtPingNumber(int head, int pingno);
        public abstract FanImage getImageAtIndex(int head, int index);
        internal abstract bool isValid();

        /// <summary>
        /// The default is a list with a single head named "0".
        /// </summary>
        internal virtual List<HeadInfo> getHeadInfo()
        {
            var ret = new List<HeadInfo>();
            var hi = new HeadInfo();
            hi.name = "0";
            ret.Add(hi);
            return ret;
        }

        internal virtual string getFileOrFolderAssociated()
        {
            return null;
        }

        public virtual void SetFile(string fn)
        {
        }

        public virtual TimeRange getTimeRange()
        {
            return null;
        }

        /// <summary>
        /// ImagingSeriesProvider keeps this default and the null time range above.
        /// </summary>
        public virtual DateTime getTimeAtIndex(int head, int index)
        {
            return DateTime.MinValue;
        }
    }

    internal class ImagingSeriesProvider : ImageProvider
    {
        /// <summary>
        /// isValid only checks that this reference has a target.
        /// </summary>
        private NMReference<ImagingSeries> imageSeries = new NMReference<ImagingSeries>();

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addReference("Image series", imageSeries, "");
        }

        public override void Serialize(ESerializer ser)
        {
            ser.SerializeReference(imageSeries, "ImageSeries");
        }


        public override string getOptionName()
        {
            return "Imaging Series";
        }

        /// <summary>
        /// The head argument is ignored, so every head reads the same series.
        /// </summary>
        public override FanImage getImageNearestTime(int head, DateTime t)
        {
            return getFanImage(imageSeries.Target?.getNearestImage(t));
        }

        /// <summary>
        /// Ping number is used as an index into the series, the same as getImageAtIndex.
        /// </summary>
        public override FanImage getImageAtPingNumber(int head, int i)
        {
            return getFanImage(imageSeries.Target?.getImageAt(i));
        }
        public override FanImage getImageAtIndex(int head, int i)
        {
            return getFanImage(imageSeries.Target?.getImageAt(i));
        }

        private static FanImage getFanImage(ImagingSeries.ImageInfo q)
        {
            // A series with no target, or no image at that time or index, gives null here.
            if (q == null) return null;

            try
            {
                // The using disposes the bitmap once its pixels are copied into the array.
                using (var bmp = (Bitmap)Image.FromFile(q.fn))
                {
                    int w;
                    int h;
                    // For example, a low byte of 255 gives 100 and 51 gives 20.
                    int[] pixels = EUtil.getPixelsFromBitmap(bmp, out w, out h);

                    // Only the low byte of each pixel is kept, scaled 0..255 to 0..100; the fan is
                    // fixed at -45..45 degrees with range 10.
                    return new FanImage(pixels.Select(k => (k & 0xff) * 100.0f / 255).ToArray(), w, h, q.index, -45, 45, 10, q.time);
                }
            }
            catch (Exception err) // ArgumentException, OutOfMemoryException
            {
                // The error is logged with the time and file name, and null is returned.
                GlobalSingleton.LogError("hk5rf " + DateTime.Now.ToString("HH.mm.ss.fff") + " " + q.fn + " " + err.Message);
                return null;
            }
        }

        internal override bool isValid()
        {
            return imageSeries.Target != null;
        }
    }
}
