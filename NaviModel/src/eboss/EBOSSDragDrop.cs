/*
 * Accepts dropped files whose 16-bit value at byte offset 4 matches one of four listed values, and
 * offers them to the drop system as "eBOSS files". When they are dropped, each file is read in
 * sorted path order. Each model's track is converted to project coordinates and appended to one
 * shared track named "eBOSS", which is created the first time it is needed. The model is then
 * wrapped in an EBOSS node under the NMEBossManager. A file that fails to load shows an error box
 * and adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using System.Runtime.CompilerServices;

namespace NaviModel.eboss {
    public class EBOSSDragDrop {
        /// <summary>
        /// Only existing files are tested, and only their first bytes are read. Files that fail the
        /// test are left out of this action.
        /// </summary>
        static public void _GetDropActions(DropInfo di, DropActions da) {
            List<EFileInfo> validfiles = new List<EFileInfo>();
            foreach (var file in di.Files) {
                if (file.Exists) {
                    var bytes = file.FirstBytes;
                    var bb = new BitGrabber(bytes, false);
                    ushort ver = bb.getUShort(4);
                    if (ver == 4034 ||
                        ver == 4000 ||
                        ver == 2060 ||
                        ver == 2091) {
                        validfiles.Add(file);
                    }
                }
            }
            // The action is registered even when validfiles is empty.
            da.Add(validfiles, "eBOSS files", onDropFiles);
        }

        private static void onDropFiles(IEnumerable<EFileInfo> files) {
            List<string> filenames = files.Select(k => k.fn).ToList();
            // Sorting by full path makes the load order, and so the order of points appended to
            // the shared track, independent of the order in which the files were dropped.
            filenames.Sort();
            foreach (var fn in filenames) {
                read_eboss(fn);
            }
        }

        /// <summary>
        /// The track is appended before the EBOSS node is created. When the reader returns null,
        /// neither happens and the reader's error text is shown under the file name.
        /// </summary>
        private static void read_eboss(string fn) {
            var m = eboss_reader.read_eboss_file(fn, out string error);
            if (m == null) {
                EMessageBox.ShowError(Path.GetFileName(fn) + ":\n" + error, "Error loading eBOSS");
                return;
            }
            addtrackdata(m.track);
            var eboss = new EBOSS(m, fn);
            var manager = GlobalSingleton.DataModel.GetManager<NMEBossManager>(true);
            manager.AddChild(eboss);
        }

        /// <summary>
        /// The first ETrack whose name is "eBOSS" is reused, so successive files add to one track
        /// instead of creating one track each.
        /// </summary>
        private static void addtrackdata(List<track_record> track) {
            List<TrackRecord> trackdata = createTrackData(track);
            var manager = GlobalSingleton.DataModel.GetTrackManager(true);
            var selectables = manager.getSelectables<ETrack>();
            var e = selectables.Where(k => k.EModel.Name == "eBOSS").FirstOrDefault();
            if (e == null) {
                e = new ETrack();
                e.EModel.Name = "eBOSS";
                e.addToProject();
            }
            e.addData(trackdata);
        }

        /// <summary>
        /// Converts lon/lat to east/north metres with the project geodesy. Easting, northing and
        /// depth are each multiplied by 100. A null or empty track gives an empty list.
        /// </summary>
        private static List<TrackRecord> createTrackData(List<track_record> track) {
            SimpleGeodesy geodesy = GlobalSingleton.DataModel.GetGeodesy();
            List<TrackRecord> trackdata = new List<TrackRecord>();
            if (track != null && track.Count > 0) {
                foreach (var tr in track) {
                    EVector2D EN = geodesy.LonLat2EN_m(new EVector2D(tr.lon_deg, tr.lat_deg));
                    TrackRecord t = new TrackRecord();
                    t.x = EN.x * 100;
                    t.y = EN.y * 100;
                    t.z = tr.depth * 100;
                    t.m_roll = tr.roll;
                    t.m_pitch = tr.pitch;
                    t.m_heading = tr.heading;
                    // The time is seconds since the Unix epoch, rounded to whole milliseconds in
                    // UTC. For example, 12.3456 s becomes 12346 ms.
                    t.time = DateTimeOffset.FromUnixTimeMilliseconds((long)Math.Round(tr.time_s * 1000)).UtcDateTime;
                    trackdata.Add(t);
                }
            }

            return trackdata;
        }
    }
}
