/*
 * Cuts a large picture into a time-stamped sequence of smaller PNG crops, as a camera passing at
 * constant speed and fixed frame rate would capture it. s_onClipImage runs this for two pictures
 * with different IDirection strategies. RightDirection slides a full-height window along the
 * width, and CenterDirection slides a full-width window upward along the height.
 * create_into_series turns each frame time into a position in metres and then pixels. It keeps
 * only frames whose window fits entirely inside the picture and saves each crop in a folder named
 * after the picture, with getfn building names from the frame time.
 */
using Alvetro.Common.MGeometry;
using ImageProcessing.Utils;
using System;
using System.Drawing;
using System.Linq;
using static NaviModel.VideoImaging.SeriesGenerator;

namespace NaviModel.VideoImaging
{
    public class SeriesGenerator
    {
        public static void s_onClipImage()
        {
            // the image coverage in the direction away from the ROV is: 4 meters
            // the image length or width is 1 meter
            // the camera looks at a vessel that moves 1 m/s
            // the ROV is standing still.
            double image_coverage_m = 4;
            double image_length_m = 1;
            double seconds = 26;
            double speed_of_rov_mps = 1;
            // 2024-9-03-120000 is the initial time
            //reference time
            DateTime tref = new DateTime(2024, 9, 3, 12, 0, 0);
            // scan time start
            DateTime t0 = tref.AddSeconds(seconds / speed_of_rov_mps);
            // ScanTimestart
            DateTime t_start = new DateTime(2024, 09, 03, 12, 0,0);
            // Each call passes seconds as length_m, image_length_m as images_per_second, tref as
            // t0 and t0 as t1, so frames run one per second from t_start until 26 s after tref.
            create_into_series(@"C:\Users\user\OneDrive\Workbench\2024-09-03 video imaging test\CamR.png", seconds, image_length_m, image_coverage_m, t_start, tref, t0, speed_of_rov_mps, 0, new RightDirection());
            create_into_series(@"C:\Users\user\OneDrive\Workbench\2024-09-03 video imaging test\CamC.png", seconds, image_length_m, image_coverage_m, t_start, tref, t0, speed_of_rov_mps, 1, new CenterDirection());
        }
        /// <summary>
        /// length_m is the picture's length in metres along the travel axis and image_coverage_m
        /// the crop's length. Frame times step from tstart by 1/images_per_second while before t1,
        /// and positions are measured from t0.
        /// </summary>
        private static void create_into_series(string imagepath,double length_m, double images_per_second, double image_coverage_m, DateTime tstart, DateTime t0, DateTime t1, double speed_of_rov_mps, double cam_offset, IDirection direction)
        {
            // always start outside the measured area
            Bitmap bm = (Bitmap)Image.FromFile(imagepath);
            var imagelength = direction.getImageLength(bm);
            var image_sec = 1 / images_per_second;
            // For example, a picture 2600 px long with length_m 26 gives 100 px per metre and a
            // 400 px window; at 3 s the position is 300 px, so lo is 100 and hi is 500.
            var image_pixels_per_m = imagelength / length_m;
            // how many pixels are covered by the image
            var image_pixels = (int) (image_coverage_m * image_pixels_per_m);

            var directory = System.IO.Path.GetDirectoryName(imagepath);
            var filename = System.IO.Path.GetFileNameWithoutExtension(imagepath);
            var direx = directory + "\\" + filename;
            System.IO.Directory.CreateDirectory(direx);

            for (DateTime t = tstart; t < t1; t = t.AddSeconds(image_sec))
            {
                var delta_t = (t - t0).TotalSeconds;
                // cam_offset shifts every position by that many metres; the second call uses 1.
                var position_m = delta_t * speed_of_rov_mps + cam_offset;
                var position_image_pixels = (int)(position_m * image_pixels_per_m);

                var lo = position_image_pixels - image_pixels / 2;
                var hi = position_image_pixels + image_pixels / 2;
                // A frame whose window would extend past either end is skipped rather than cropped
                // partially, so early and late frames produce no file.
                if (0<=lo && hi <= imagelength)
                {
                    direction.getRect(bm, position_image_pixels, image_pixels, out var xx_px, out var yy_px, out var ww_px, out var hh_px);
                    Bitmap newbm = (Bitmap)bm.Crop(new Point(xx_px, yy_px), ww_px, hh_px);
                    if (newbm != null)
                    {
                        // tt equals t, so each file name carries its frame time.
                        var tt = t0.AddSeconds(delta_t);
                        string fn = getfn(direx, tt);
                        newbm.Save(fn);
                        newbm.Dispose();
                    }
                }
            }

            bm.Dispose();
        }

        /// <summary>
        /// Builds image_DYYYY-MM-DDThh-mm-ss-fffZ.png in dir, with hyphens in place of colons. The
        /// trailing Z is appended as text without converting t.
        /// </summary>
        private static string getfn(string dir, DateTime t)
        {
            string year = t.Year.ToString("0000");
            string month = t.Month.ToString("00");
            string day = t.Day.ToString("00");
            string hour = t.Hour.ToString("00");
            string minute = t.Minute.ToString("00");
            string sec = t.Second.ToString("00");
            string msec = t.Millisecond.ToString("000");
            var fn = dir + "\\" + "image_D" + year + "-" + month + "-" + day + "T" + hour + "-" + minute + "-" + sec + "-" + msec + "Z.png";
            return fn;

        }

        private class RightDirection : IDirection
        {
            public int getImageLength(Image image)
            {
                return image.Width;
            }

            public void getRect(Bitmap bm, int along_px, int image_length_px, out int xx_px, out int yy_px, out int ww_px, out int hh_px)
            {
                // Centres a window of image_length_px on along_px horizontally and keeps the full
                // picture height.
                xx_px = along_px - image_length_px / 2;
                yy_px = 0;
                ww_px = image_length_px;
                hh_px = bm.Height;
            }
        }
        private class CenterDirection : IDirection
        {
            public int getImageLength(Image image)
            {
                // Height is the travel length because this direction moves vertically through the
                // picture.
                return image.Height;
            }
            public void getRect(Bitmap bm, int along_px, int image_length_px, out int xx_px, out int yy_px, out int ww_px, out int hh_px)
            {
                xx_px = 0;
                // Counts along from the bottom edge, so larger positions move up the picture; the
                // window is centred on the position.
                yy_px = bm.Height-along_px - image_length_px / 2;
                ww_px = bm.Width;
                hh_px = image_length_px;
            }
        }

        /// <summary>
        /// Abstracts the travel axis: getImageLength gives the picture's length along it, and
        /// getRect gives the crop for a window centred at a position on it.
        /// </summary>
        private interface IDirection
        {
            int getImageLength(Image image);
            void getRect(Bitmap bm, int along_px, int image_length_px, out int xx_px, out int yy_px, out int ww_px, out int hh_px);
        }

    }
}
