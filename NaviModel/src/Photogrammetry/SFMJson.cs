/*
 * Reads a structure-from-motion JSON file through AliceJson and turns it into a camera track and a
 * coloured point cloud. LoadPointCloudFromAliceJson loads the file once, queues the track for the
 * data model through GlobalSingleton.MF_BeginInvoke, and returns a point cloud built from the
 * file's structure points. Both paths use the file's H_0_n0 matrix and mirror the z axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using PhotogrammetryUtils;

namespace NaviModel.Photogrammetry
{
    class SFMJson
    {
        public static Pointcloud.Memory.MemoryPointCloud LoadPointCloudFromAliceJson(string name, string file_name)
        {
            AliceJson sfm = AliceJson.Load(file_name);
            // The track is added through the queued delegate, so it may reach the data model after
            // the point cloud has been returned.
            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => {
                GlobalSingleton.DataModel.AddTrackDataWithoutAskingUser(getTrack(sfm), "Track" + name);
            }));
            return Pointcloud.Memory.MemoryPointCloud.Load(name, getGlobalPoints(sfm));
        }

        public static List<TrackRecord> getTrack(PhotogrammetryUtils.AliceJson sfm) {
            List<TrackRecord> trk = new List<TrackRecord>();
            EMatrix H_0_n0 = new SE3.TF();
            // Setting [2,2] to -1 and sandwiching each pose as C*H*C mirrors the pose's z axis,
            // matching the negated z in getGlobalPoints.
            EMatrix EliceCorrection = new SE3.TF();
            EliceCorrection[2, 2] = -1.0;

            // When H_0_n0 is absent, the matrix keeps whatever SE3.TF starts with.
            if (sfm?.H_0_n0 != null)
                foreach (double v in sfm.H_0_n0)
                    H_0_n0.Add(v);

            EMatrix invH = SE3.invH(H_0_n0);

            Dictionary<int, View> views = new Dictionary<int, View>();
            // If views or poses are missing, an empty track is returned.
            if (sfm?.views == null || sfm?.poses == null)
                return trk;

            // Views are keyed by poseId, so a later view with the same poseId replaces an earlier
            // one; a pose with no matching view throws KeyNotFoundException below.
            foreach (var view in sfm.views)
                views[view.poseId] = view;
            foreach (ViewPose vp in sfm.poses)
            {
                DateTime timeStamp = getTimeFromPath(views[vp.poseId].path);
                EMatrix H = AliceJson.toSE3(vp.pose.transform) * invH;
                trk.Add(new TrackRecord(EliceCorrection * H * EliceCorrection, 0.0, timeStamp));
            }

            return trk;
        }
        private static DateTime getTimeFromPath(string path)
        {
            bool successfulParse = true;
            string filename = System.IO.Path.GetFileName(path);

            // Matches a filename containing D, then year-month-day, T,
            // hour-minute-second-millisecond, then a dot; only the first match is used.
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(@"D(?<year>\d{4})-(?<month>\d{2})-(?<day>\d{2})T(?<hour>\d{2})-(?<min>\d{2})-(?<sec>\d{2})-(?<msec>\d{3})\.", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.MatchCollection mc = rgx.Matches(filename);

            if (mc.Count > 0 && successfulParse &&
                Int32.TryParse(mc[0].Groups["month"].Value, out int month) &&
                Int32.TryParse(mc[0].Groups["day"].Value, out int day) &&
                Int32.TryParse(mc[0].Groups["year"].Value, out int year) &&
                Int32.TryParse(mc[0].Groups["hour"].Value, out int hour) &&
                Int32.TryParse(mc[0].Groups["min"].Value, out int min) &&
                Int32.TryParse(mc[0].Groups["sec"].Value, out int sec) &&
                Int32.TryParse(mc[0].Groups["msec"].Value, out int msec))
            {
                // An out-of-range value such as month 13 passes the regex but makes this
                // constructor throw.
                return new DateTime(year, month, day, hour, min, sec, msec);
            }

            // Filenames without the pattern get DateTime.MinValue.
            return DateTime.MinValue;
        }

        static public IEnumerable<Pointcloud.rgbiPoint> getGlobalPoints(PhotogrammetryUtils.AliceJson sfm)
        {
            EMatrix H_0_n0 = new SE3.TF();
            if (sfm?.H_0_n0 != null)
                foreach (double v in sfm?.H_0_n0)
                    H_0_n0.Add(v);


            if (sfm?.structure != null)
                foreach (var l in sfm?.structure)
                {
                    // A homogeneous column vector, so H_0_n0 applies both rotation and
                    // translation.
                    EMatrix p = new EMatrix(4, 1) { l.X[0], l.X[1], l.X[2], 1.0 };
                    EMatrix P = H_0_n0 * p;
                    var g = new Pointcloud.rgbiPoint()
                    {
                        x = P[0, 0] * 100.0,
                        y = P[1, 0] * 100.0,
                        z = -P[2, 0] * 100.0,
                        r = Convert.ToByte(Math.Max(0, Math.Min(l.color[0], 254))),
                        g = Convert.ToByte(Math.Max(0, Math.Min(l.color[1], 254))),
                        b = Convert.ToByte(Math.Max(0, Math.Min(l.color[2], 254))),
                        i = 1.0
                    };
                    // Points are yielded lazily, so the transform runs only when the caller
                    // enumerates.
                    yield return g;
                }
        }

    }
}
