/*
 * Keeps camera settings in step between views. On each timer call, SyncedViewsHandler groups views
 * by their sync key and compares each view's camera with the snapshot from the previous call. It
 * copies the first changed camera to the rest of that group and writes it to a per-key temp file,
 * and a recent file that this handler did not write is applied to the whole group. CameraDetails
 * carries one camera state with nullable fields and value equality. SyncViews separately mirrors
 * the global camera through a single configurable text file.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    /// <summary>
    /// A null field means the value is not set; two nulls compare equal, and a null never equals a
    /// set value.
    /// </summary>
    public class CameraDetails
    {
        public EVector3D pos_m;
        public double? anglex;
        public double? anglez;
        public double? width_m;
        public bool? is2d;
        /// <summary>
        /// Fields are compared one by one with exact floating-point equality, so 1.0 and 1.0000001
        /// count as different; other must not be null.
        /// </summary>
        public bool equals(CameraDetails other)
        {
            if (!equals(this.pos_m, other.pos_m)) return false;
            if (!equals(this.anglex, other.anglex)) return false;
            if (!equals(this.anglez, other.anglez)) return false;
            if (!equals(this.width_m, other.width_m)) return false;
            if (!equals(this.is2d, other.is2d)) return false;
            return true;
        }
        private bool equals(bool? a, bool? b)
        {
            if (a == null && b == null) return true;
            if (a != null && b != null)
            {
                // Both values are known to be non-null here, so the ?? default never takes effect.
                return (a ?? default(bool)) == (b ?? default(bool));
            }
            return false;
        }
        private bool equals(double? a, double? b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            if (a != null && b != null)
            {
                return (a ?? default(double)) == (b ?? default(double));
            }
            return false;
        }
        /// <summary>
        /// Vectors are compared by their components rather than by reference.
        /// </summary>
        private bool equals(EVector3D a, EVector3D b)
        {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;
            return a.x == b.x && a.y == b.y && a.z == b.z;

        }

    }
    public class SyncedViewsHandler
    {
        /// <summary>
        /// This is the previous call's entries per sync key, used to find which view changed. It is
        /// replaced wholesale at the end of onTimer, so keys with no views left drop out.
        /// </summary>
        private Dictionary<string, List<SyncEntry>> oldsituation = new Dictionary<string, List<SyncEntry>>();
        /// <summary>
        /// The last file write time seen or produced for each key, so that this handler's own
        /// writes and files it has already read are not applied again.
        /// </summary>
        private Dictionary<string, DateTime> keyfiletime = new Dictionary<string, DateTime>();
        private class SyncEntry
        {
            public SyncedView view;
            public CameraDetails cd;
            /// <summary>
            /// After applying, the details are read back from the view so that cd holds what the
            /// view actually adopted; this is what the next call compares against, which keeps
            /// followers from looking changed.
            /// </summary>
            public void setDetails(CameraDetails k)
            {
                view.setCameraDetails(k);
                this.cd = SyncedViewsHandler.getDetails(view);
            }
        }

        /// <summary>
        /// Each key is synced against its old list before the snapshot is swapped, so the
        /// comparison always uses the previous call's state.
        /// </summary>
        public void onTimer(List<SyncedView> views)
        {
            Dictionary<string, List<SyncEntry>> newlist = collectSyncLists(views);
            foreach (var k in newlist)
            {
                var key = k.Key;
                var entries = k.Value;

                syncLists(key, getOldList(key), entries);
            }
            oldsituation = newlist;
        }

        private void syncLists(string key, List<SyncEntry> oldlist, List<SyncEntry> newlist)
        {
            // When a key is seen for the first time there is no history, so the first view's
            // camera is copied one way to the others.
            if (oldlist == null)
            {
                // new list - need to sync all, one-way
                syncNewList(newlist);
                return;
            }
            // The first view whose camera differs from the last call becomes the source. Writing
            // it to disk first records its write time, so the loadFromDisk call below ignores that
            // write.
            int dirtyindex = findDirtyView(newlist, oldlist);
            if (dirtyindex != -1)
            {
                CameraDetails cd = newlist[dirtyindex].cd;
                writeToDisk(cd, key);
                for (int i = 0; i < newlist.Count; i++)
                {
                    if (i != dirtyindex)
                    {
                        newlist[i].setDetails(cd);

                    }
                }

            }
            // A fresh file from elsewhere is applied after any local change and overrides it for
            // every view in the group.
            loadFromDisk(key, newlist);

            // Views that join an existing group get the first view's details. For example, old
            // [A,B] and new [A,B,C]: C is skipped by findDirtyView and then takes A's camera.
            for (int i = 0; i < newlist.Count; i++)
            {
                var e = newlist[i];
                if (getEntryFromList(newlist[i].view, oldlist) == null)
                {
                    e.setDetails(newlist[0].cd);
                }
            }
        }

        private void loadFromDisk(string key, List<SyncEntry> newlist)
        {
            CameraDetails cd = getNewDetailsFromDisk(key);
            if (cd != null)
            {
                for (int i = 0; i < newlist.Count; i++)
                {
                    newlist[i].setDetails(cd);
                }
            }
        }
        /// <summary>
        /// Returns lines only if the file exists, its write time differs from the last one recorded
        /// and it was written within the last second; a file written 3 s earlier is ignored.
        /// </summary>
        private string[] readnew(string key)
        {
            string fn = getFileName(key);
            FileInfo fi = new FileInfo(fn);
            if (!fi.Exists) return null;
            DateTime ts = fi.LastWriteTimeUtc;
            if (keyfiletime.TryGetValue(key, out DateTime lastT) && lastT == ts) return null;

            // check DT           
            if ((DateTime.UtcNow - ts).TotalSeconds > 1.0) return null;
            // The time is recorded before reading, so the same write is not tried again on later
            // calls even if all three reads fail.
            keyfiletime[key] = ts;
            // A read that throws is retried up to three times, 5 ms apart.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    return File.ReadAllLines(fn);
                }
                catch (Exception ex) { }
                System.Threading.Thread.Sleep(5);
            }

            return null;
        }
        /// <summary>
        /// A null from readnew passes through createKeyValueMap and fromStrings as null, which
        /// means there is nothing new.
        /// </summary>
        private CameraDetails getNewDetailsFromDisk(string key)
        {
            string[] keyvals = readnew(key);
            Dictionary<string, string> m = createKeyValueMap(keyvals);
            return fromStrings(m);
        }
        private Dictionary<string, string> createKeyValueMap(string[] keyvals)
        {
            if (keyvals == null) return null;
            Dictionary<string, string> m = new Dictionary<string, string>();
            foreach (string l in keyvals)
            {
                // Lines without exactly one '=' are skipped, and a repeated key keeps its last
                // value.
                string[] e = l.Split('=');
                if (e.Length == 2)
                {
                    string key = e[0];
                    string val = e[1];
                    m[key] = val;
                }
            }
            return m;
        }
        private EVector3D getVec3(string key, Dictionary<string, string> m)
        {
            if (!m.TryGetValue(key, out string v)) return null;
            List<double> l = Geometry.parseLine(v);
            // The value must parse to exactly three numbers; the writer joins them with ';'.
            if (l.Count != 3) return null;
            return new EVector3D(l);
        }
        private bool? getBool(string key, Dictionary<string, string> m)
        {
            // A missing key gives false rather than null; only "yes", in any letter case, gives
            // true.
            if (!m.TryGetValue(key, out string v)) return false;
            return (v.ToLower() == "yes");
        }
        private double? getDouble(string key, Dictionary<string, string> m)
        {
            if (!m.TryGetValue(key, out string v)) return null;
            // An unparsable value gives null, which means the field is not set.
            if (!double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out double d)) return null;
            return d;
        }
        /// <summary>
        /// Null fields are left out, so on reading they come back as null, except is2d, which comes
        /// back false.
        /// </summary>
        private static Dictionary<string, string> toStrings(CameraDetails h)
        {
            Dictionary<string, string> k = new Dictionary<string, string>();
            add(k, h.anglex, "anglex");
            add(k, h.anglez, "anglez");
            add(k, h.pos_m, "pos");
            add(k, h.width_m, "width");
            add(k, h.is2d, "is2d");
            return k;
        }
        private CameraDetails fromStrings(Dictionary<string, string> m)
        {
            if (m == null) return null;
            return new CameraDetails()
            {
                anglex = getDouble("anglex", m),
                anglez = getDouble("anglez", m),
                pos_m = getVec3("pos", m),
                width_m = getDouble("width", m),
                is2d = getBool("is2d", m),
            };
        }

        private static void add(Dictionary<string, string> m, bool? val, string name)
        {
            if (val == null) return;
            m[name] = val.Value ? "yes" : "no";
        }
        private static void add(Dictionary<string, string> m, EVector3D p, string name)
        {
            if (p == null) return;
            m[name] = p.ToString(';');
        }
        private static void add(Dictionary<string, string> m, double? d, string name)
        {
            if (d == null) return;
            m[name] = d.Value.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Any process using the same key shares this file in the temp folder.
        /// </summary>
        private string getFileName(string key)
        {
            string fn = EUtil.GetLegalFileName(key);
            return Path.Combine(Path.GetTempPath(), "viewsync_" + fn + ".txt");
        }
        private void writeToDisk(CameraDetails h, string key)
        {
            string fn = getFileName(key);
            string[] keyvallines = toKeyValLines(toStrings(h));
            // Up to five attempts 5 ms apart. Recording the write time on success is what lets
            // readnew skip this handler's own write.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    File.WriteAllLines(fn, keyvallines);
                    FileInfo fi = new FileInfo(fn);
                    keyfiletime[key] = fi.LastWriteTimeUtc;
                    break;
                }
                catch (Exception ex) { }
                System.Threading.Thread.Sleep(5);
            }
        }
        private static string[] toKeyValLines(Dictionary<string, string> m)
        {
            List<string> l = new List<string>();
            foreach (var k in m)
            {
                l.Add(k.Key + "=" + k.Value);
            }
            return l.ToArray();
        }
        /// <summary>
        /// Views with no old entry are skipped. Returns the index of the first view whose camera
        /// changed, or -1 if none did.
        /// </summary>
        private static int findDirtyView(List<SyncEntry> newlist, List<SyncEntry> oldlist)
        {
            for (int i = 0; i < newlist.Count; i++)
            {
                var e = newlist[i];
                SyncEntry oe = getEntryFromList(newlist[i].view, oldlist);
                if (oe == null) continue;
                if (!oe.cd.equals(e.cd)) return i;

            }
            return -1;
        }

        private List<SyncEntry> getOldList(string key)
        {
            // Returns null when the key was not present on the previous call.
            oldsituation.TryGetValue(key, out List<SyncEntry> l);
            return l;
        }

        private static SyncEntry getEntryFromList(SyncedView view, List<SyncEntry> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Views are matched by reference.
                if (list[i].view == view) return list[i];
            }
            return null;
        }

        private static void syncNewList(List<SyncEntry> newlist)
        {
            if (newlist.Count < 2) return;
            for (int i = 1; i < newlist.Count; i++)
            {
                newlist[i].setDetails(newlist[0].cd);
            }
        }

        private static CameraDetails getDetails(SyncedView v)
        {

            CameraDetails h = new CameraDetails();
            // An exception from the view is swallowed, leaving whatever fields it had set; unset
            // fields stay null.
            try
            {
                v.getCameraDetails(h);
            }
            catch (Exception ex) { }
            return h;
        }
        private static Dictionary<string, List<SyncEntry>> collectSyncLists(List<SyncedView> views)
        {
            Dictionary<string, List<SyncEntry>> l = new Dictionary<string, List<SyncEntry>>();
            // Null views and views without a key are skipped. List order within a group follows
            // the input order, which makes the first view the reference for new groups and for
            // newcomers.
            foreach (var v in views)
            {
                if (v == null) continue;
                string n = v.getSyncedViewKey();
                if (string.IsNullOrEmpty(n)) continue;
                if (!l.TryGetValue(n, out List<SyncEntry> e))
                {
                    e = new List<SyncEntry>();
                    l.Add(n, e);
                }
                SyncEntry se = new SyncEntry();
                se.view = v;
                se.cd = getDetails(v);
                e.Add(se);


            }
            return l;
        }

    }


    /// <summary>
    /// Mirrors the global camera through one text file of six numbers: the local camera is written
    /// when it changes, otherwise the file is read and applied when its content differs.
    /// </summary>
    public class SyncViews : ENMSelectable
    {
        public static void s_onSyncViews(ENMSelectable.logWindowParams parameters)
        {
            GlobalSingleton.DataModel.getSelectable<EProject>().AddChild(new SyncViews());
        }

        /// <summary>
        /// The file path, stored via Serialize and editable in the grid.
        /// </summary>
        string fn = @"c:\temp\viewsync.txt";
        /// <summary>
        /// Runs once every this many ticks; 0 or 1 runs on every tick and avoids a modulo by zero.
        /// For example, 2 runs only on even ticks.
        /// </summary>
        int update_delay = 2;
        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = false;
        }

        protected override string getFileOrFolderAssociated()
        {
            return fn;
        }

        public override bool OnTimer(int ticks)
        {
            if (update_delay > 1 && ((ticks % update_delay) != 0)) return false;
            try
            {
                // The order here (distance, X angle, Z angle, target x, y, z) must match the
                // indices used when applying loaded values.
                List<double> dd = new List<double>();
                dd.Add(GlobalSingleton.glp.Camera.CameraDistance_cm);
                dd.Add(GlobalSingleton.glp.Camera.XAngle_deg);
                dd.Add(GlobalSingleton.glp.Camera.ZAngle_deg);
                dd.Add(GlobalSingleton.glp.Camera.TargetENZ_cm.x);
                dd.Add(GlobalSingleton.glp.Camera.TargetENZ_cm.y);
                dd.Add(GlobalSingleton.glp.Camera.TargetENZ_cm.z);
                string[] vals = tos(dd);
                // Local and loaded values share one dirty key, so after Save the check already
                // holds that content, and reading the same file back is not seen as a change.
                if (isDirty(vals))
                {
                    Save(vals);
                    return false;
                }
                vals = Load();
                if (isDirty(vals))
                {
                    dd = tod(vals);
                    GlobalSingleton.glp.Camera.CameraDistance_cm = dd[0];
                    GlobalSingleton.glp.Camera.XAngle_deg = dd[1];
                    GlobalSingleton.glp.Camera.ZAngle_deg = dd[2];
                    GlobalSingleton.glp.Camera.SetTarget(new EVector3D(dd[3], dd[4], dd[5]));
                    // After applying, the next call's rounded local values match the file, so the
                    // camera is not written back straight away.
                    GlobalSingleton.updateAllViews();
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        private string[] Load()
        {
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    return File.ReadAllLines(fn);
                }
                catch (Exception ex)
                {

                }
                System.Threading.Thread.Sleep(5);
            }

            return null;
        }

        private void Save(string[] s)
        {
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    File.WriteAllLines(fn, s);
                    break;

                }
                catch (Exception ex) { }
                System.Threading.Thread.Sleep(5);
            }

        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addFile("File sync", "fn", ".txt", "Test file (*.txt)|*.txt");
            dgc.addInt("Update interval", "update_delay", "ticks");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeFile(ref fn, "File");
        }
        private string[] tos(List<double> a)
        {
            string[] sa = new string[a.Count];
            for (int i = 0; i < a.Count; i++)
            {
                // Rounding to 5 decimals keeps tiny floating-point drift from counting as a
                // change; the invariant culture keeps the file the same on every locale.
                sa[i] = Math.Round(a[i], 5).ToString(CultureInfo.InvariantCulture);
            }
            return sa;
        }
        private List<double> tod(string[] a)
        {
            List<double> l = new List<double>(a.Length);
            for (int i = 0; i < a.Length; i++)
            {
                // double.Parse throws on a bad line, and OnTimer's catch absorbs the exception.
                l.Add(double.Parse(a[i], CultureInfo.InvariantCulture));
            }
            return l;
        }
        private bool isDirty(string[] lines)
        {
            // Joining with spaces turns the six values into one string for the shared "rr" check.
            string tmp = string.Join(" ", lines);
            return DirtyCheck.begin(this, "rr").add(tmp).isDirty();
        }
    }
}
