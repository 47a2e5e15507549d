/*
 * Runs VideoManager.GetInfoFromFile over a fixed set of file names in several naming layouts and
 * checks that each yields the expected start time and camera name. Every case is ANDed into one
 * flag, so a single mismatch makes the result false while all later cases still run.
 */
using System;

namespace NaviModel.ProjectTree
{
    public class VideoManagerQuickTest
    {
        // For the time being this is not a serious test. Just a quick way to 
        // check that video files on certain formats are recognized correctly
        public static bool TestVideoFileRecognition()
        {
            bool ok = true;

            // The two expected times differ only in milliseconds: names carrying a 999 millisecond
            // field are checked against specificMS, names with whole seconds only against
            // specific.
            DateTime specific = new DateTime(2012, 12, 31, 23, 59, 59, 0);
            DateTime specificMS = new DateTime(2012, 12, 31, 23, 59, 59, 999);

            ok &= checkVideoFile("20121231235959999@Starboard.asf", specificMS, "Starboard");
            ok &= checkVideoFile("ST15612_20121231235959999@cam1.mp4", specificMS, "cam1");
            ok &= checkVideoFile("2012-1231-235959-999-Sampletown_1234-CENTRE.mpg", specificMS, "CENTRE");
            ok &= checkVideoFile("20121231-235959-CH1 CENTER.mpg", specific, "CH1 CENTER");
            ok &= checkVideoFile("20121231-235959999-CHx Description.mpg", specificMS, "CHx Description");
            ok &= checkVideoFile("DVII-ROV_20121231235959_0.mpg", specific, "0");
            ok &= checkVideoFile("20170906144005738-CH0 Center.mp4", new DateTime(2017, 09, 06, 14, 40, 05, 738),"Center");
            // These cases vary how many underscore-separated prefixes come before the date and
            // whether a trailing _00 follows the channel; each must still give 11:12:41 on that
            // day and camera Ch2.
            ok &= checkVideoFile("D_2019-10-24_111241_Ch2_00.mp4", new DateTime(2019,10,24,11,12,41), "Ch2");
            ok &= checkVideoFile("C_D_2019-10-24_111241_Ch2_00.mp4", new DateTime(2019, 10, 24, 11, 12, 41), "Ch2");
            ok &= checkVideoFile("B_C_D_2019-10-24_111241_Ch2_00.mp4", new DateTime(2019, 10, 24, 11, 12, 41), "Ch2");
            ok &= checkVideoFile("A_B_C_D_2019-10-24_111241_Ch2_00.mp4", new DateTime(2019, 10, 24, 11, 12, 41), "Ch2");
            ok &= checkVideoFile("D_2019-10-24_111241_Ch2.mp4", new DateTime(2019, 10, 24, 11, 12, 41), "Ch2");
            ok &= checkVideoFile("C_D_2019-10-24_111241_Ch2.mp4", new DateTime(2019, 10, 24, 11, 12, 41), "Ch2");
            ok &= checkVideoFile("B_C_D_2019-10-24_111241_Ch2.mp4", new DateTime(2019, 10, 24, 11, 12, 41), "Ch2");
            ok &= checkVideoFile("A_B_C_D_2019-10-24_111241_Ch2.mp4", new DateTime(2019, 10, 24, 11, 12, 41), "Ch2");
            return ok;
        }

        /// <summary>
        /// Both the parsed time and the camera name must match exactly; DateTime equality compares
        /// ticks, so a name read without its milliseconds fails against specificMS. The parsed file
        /// path is returned but not checked.
        /// </summary>
        private static bool checkVideoFile(string fn, DateTime expectedTime, string expectedCameraName)
        {
            DateTime actustartTime;
            string actualCameraName, actualfilepath;
            VideoManager.GetInfoFromFile(fn, out actustartTime, out actualfilepath, out actualCameraName);
            bool ok1 = actustartTime == expectedTime;
            bool ok2 = actualCameraName == expectedCameraName;
            return ok1 & ok2;
        }
    }
}
