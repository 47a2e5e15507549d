/*
 * A point-cloud instrument with a 1000-point cache and a running average of readings seeded with
 * 5000. handlePackage stamps the mounted position onto each package and posts that position to
 * live data under the cached instrument name. SetDepth stores a depth only once a position exists.
 */
using System.Windows.Forms;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils.LiveData;
using static NaviScanCommunication.NaviScanPackages;
using Alvetro.Common.MGeometry;

namespace NaviModel.NaviScan.Instruments
{
    public class MagnetometerInstrument : PointCloudInstrument
    {
        public static new string s_GetTypeName()
        {
            return "MagnetometerInstrument";
        }

        /// <summary>
        /// A float view of the running average over every value added, including the seed.
        /// </summary>
        public float RunningAverage => (float) raa.getAverage();

        RunningAverage raa = new RunningAverage ();

        public void SetRunningAverage(float f)
        {
            raa.add (f);
        }

        public MagnetometerInstrument()
        {
            PointCacheSize = 1000;
            //init the running average on 5000 ppm or nT
            raa.add(5000);
        }

        public void handlePackage(MagnetometerInstrumentData magnetometerInstrumentData)
        {
            EVector3D pos = GetMountedPosition_m();
            // Assigned before the null check, so the package carries null when no mounted position
            // exists, and live data is then skipped.
            magnetometerInstrumentData.MountedPosition = pos;
            if (pos == null) return;
            var t = magnetometerInstrumentData.commonInstrumentData.TimeUTC;
            // instrumentName is filled in by GetTreeNodeInfo and stays empty until the tree asks
            // for node info.
            GlobalSingleton.LiveDataHandler.AddPosition(this, pos, instrumentName, "Magnetometer", t);
        }
        
        public void SetDepth(float f)
        {
            // The depth is ignored while pos_m is null.
            if (pos_m == null) return;
            instrumentDepth = f;
        }
    }
}
