using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.DBIO;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.ProjectTree;
using static NaviModel.IntensityWaterfall.IntensityWaterfall;

namespace NaviModel.IntensityWaterfall
{
    /// <summary>
    /// Makes intensity images from the backscatter of survey files, read with the program's survey
    /// readers: a waterfall (one image per file and sonar head, pings stacked as rows with the
    /// first ping at the bottom, or the beams gridded north up) added to the project as an
    /// IntensityWaterfall, or the gridded image of a polygon saved with its world file as a polygon
    /// event. Grey levels span the lowest to the highest intensity of the image; empty cells are
    /// black. An image spans the times of its first and last ping: the readers give milliseconds
    /// from the start of the file's NaviEdit block, which the model holds (DateTime.MinValue when it
    /// holds none); the images are placed by their bounding box (cm).
    /// </summary>
    public class WaterfallImageImporter
    {
        public void AddFiles(NaviModelBaseDB db, List<string> files, IntensityImage.imageType method, int cellsize_cm)
        {
            GlobalSingleton.CmdManager.Add("Intensity waterfall", (o, cb) =>
            {
                var images = new List<IntensityImage>();
                for (int i = 0; i < files.Count; i++)
                {
                    var reader = new PingReader(files[i], null);
                    reader.Execute();
                    foreach (var head in reader.pings.GroupBy(p => p.head))
                    {
                        var pings = head.ToList();
                        EBoundingBox bb = bounds(pings);
                        Bitmap image = method == IntensityImage.imageType.stackedIntensity ? stacked(pings) : gridded(pings, bb, cellsize_cm);
                        DateTime start = blockStart(db, files[i]);
                        images.Add(new IntensityImage(image, start.AddMilliseconds(pings[0].time), start.AddMilliseconds(pings[pings.Count - 1].time), head.Key, cellsize_cm, bb, method, "0", Path.GetFileName(files[i])));
                    }
                    cb?.Invoke((i + 1.0) / files.Count, "Reading intensities");
                }
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    if (images.Count == 0)
                    {
                        EMessageBox.ShowWarning("The files hold no intensities", "Intensity waterfall");
                        return;
                    }
                    var wf = new IntensityWaterfall(images);
                    wf.EModel.Name = "Intensity waterfall";
                    GlobalSingleton.DataModel.GetWaterfallManager(true).AddChild(wf);
                });
            });
        }

        /// <param name="poly">the event's area (m)</param>
        public void AddFiles(NaviModelBaseDB db, List<string> files, EPolygon2D poly, double cellsize_m, string eventName)
        {
            GlobalSingleton.CmdManager.Add("Intensity event", (o, cb) =>
            {
                var pings = new List<Ping>();
                for (int i = 0; i < files.Count; i++)
                {
                    var reader = new PingReader(files[i], poly);
                    reader.Execute();
                    pings.AddRange(reader.pings);
                    cb?.Invoke((i + 1.0) / files.Count, "Reading intensities");
                }
                if (pings.Count == 0)
                {
                    GlobalSingleton.MF_BeginInvoke(() => EMessageBox.ShowWarning("No intensities inside the area", "Intensity event"));
                    return;
                }
                int cellsize_cm = Math.Max(1, (int)Math.Round(cellsize_m * 100));
                EBoundingBox bb = bounds(pings);
                Bitmap image = gridded(pings, bb, cellsize_cm);
                string folder = Path.Combine(WaterfallManager.GetFolderPath(true), "IntensityEvents");
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, "intensity_" + DateTime.Now.ToFileTime() + ".png");
                image.Save(file, ImageFormat.Png);
                EVector3D center_m = bb.Center * 0.01;
                new WorldFileWriter().writeWorldFile(file, center_m.to2D(), 0, cellsize_cm, image.Width, image.Height);
                var points_cm = poly.getPoints().Select(p => new EVector3D((p.x - center_m.x) * 100, (p.y - center_m.y) * 100, 0)).ToList();
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    EventType tp = new EventMaker("IntensityMarkers").getEventType(null, "IntensityPolyline", "Intensity");
                    tp.AddEvent(new PolygonEvent(eventName, new EVector3D(center_m.x, center_m.y, 0), points_cm, file));
                    tp.Refresh();
                });
            });
        }

        /// <summary>The beams of one ping (not deleted, with an intensity): positions in cm.</summary>
        private class Ping
        {
            public uint head, time;
            public double[] x_cm, y_cm;
            public float[] intensity;
        }

        /// <summary>Collects the pings a survey reader delivers, only the beams inside poly (m) when one is given.</summary>
        private class PingReader : BaseFileImporter
        {
            public readonly List<Ping> pings = new List<Ping>();
            private readonly EPolygon2D poly;

            public PingReader(string fn, EPolygon2D poly) : base(fn, GlobalSingleton.DataModel.GetGeodesy())
            {
                this.poly = poly;
            }

            public override void addScan(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
            {
                if (backscatter == null)
                    return;
                var use = Enumerable.Range(0, nbeams).Where(i => !(deleted != null && deleted[i]) && (poly == null || poly.pointInside(x_cm[i] * 0.01, y_cm[i] * 0.01))).ToArray();
                if (use.Length > 0)
                    pings.Add(new Ping { head = headid, time = time, x_cm = use.Select(i => x_cm[i]).ToArray(), y_cm = use.Select(i => y_cm[i]).ToArray(), intensity = use.Select(i => backscatter[i]).ToArray() });
            }

            public override void addLaser(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
            {
            }

            public override void addSideScan(int time, int nPoints, double[] x_cm, double[] y_cm, float[] intensity, float[] range_sec, float[] angle_deg)
            {
            }
        }

        /// <summary>The start of the file's NaviEdit block as the model holds it, else DateTime.MinValue.</summary>
        private static DateTime blockStart(NaviModelBaseDB db, string file)
        {
            for (int id = 0; id <= db.getMaxFileID(); id++)
                if (db.getExternalPath(id) == file)
                    return DateTime.TryParse(db.getNEBlockStartTime(id), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t) ? t : DateTime.MinValue;
            return DateTime.MinValue;
        }

        private static EBoundingBox bounds(List<Ping> pings)
        {
            var bb = new EBoundingBox();
            foreach (var p in pings)
                for (int i = 0; i < p.x_cm.Length; i++)
                    bb.Add(p.x_cm[i], p.y_cm[i], 0);
            return bb;
        }

        /// <summary>One row per ping, one column per beam, the first ping at the bottom.</summary>
        private static Bitmap stacked(List<Ping> pings)
        {
            int w = pings.Max(p => p.intensity.Length), h = pings.Count;
            var v = new float[w * h];
            for (int i = 0; i < v.Length; i++) v[i] = float.NaN;
            for (int r = 0; r < h; r++)
                Array.Copy(pings[r].intensity, 0, v, (h - 1 - r) * w, pings[r].intensity.Length);
            return toBitmap(v, w, h);
        }

        /// <summary>The mean intensity of each cell, north up.</summary>
        private static Bitmap gridded(List<Ping> pings, EBoundingBox bb, int cellsize_cm)
        {
            double x0 = bb.MinVector.x, y1 = bb.MaxVector.y;
            int w = (int)((bb.MaxVector.x - x0) / cellsize_cm) + 1, h = (int)((y1 - bb.MinVector.y) / cellsize_cm) + 1;
            var sum = new float[w * h];
            var n = new int[w * h];
            foreach (var p in pings)
                for (int i = 0; i < p.intensity.Length; i++)
                {
                    int c = (int)((y1 - p.y_cm[i]) / cellsize_cm) * w + (int)((p.x_cm[i] - x0) / cellsize_cm);
                    sum[c] += p.intensity[i];
                    n[c]++;
                }
            for (int i = 0; i < sum.Length; i++)
                sum[i] = n[i] == 0 ? float.NaN : sum[i] / n[i];
            return toBitmap(sum, w, h);
        }

        private static Bitmap toBitmap(float[] v, int w, int h)
        {
            var valid = v.Where(x => !float.IsNaN(x)).DefaultIfEmpty(0).ToArray();
            float min = valid.Min(), range = Math.Max(valid.Max() - min, float.Epsilon);
            var argb = v.Select(x => float.IsNaN(x) ? unchecked((int)0xff000000) : grey((int)(255 * (x - min) / range))).ToArray();
            var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int r = 0; r < h; r++)
                Marshal.Copy(argb, r * w, data.Scan0 + r * data.Stride, w);
            bmp.UnlockBits(data);
            return bmp;
        }

        private static int grey(int g) => unchecked((int)0xff000000) | (g << 16) | (g << 8) | g;
    }
}
