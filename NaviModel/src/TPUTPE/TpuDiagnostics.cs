/*
 * Backs a small diagnostics window whose buttons open the TPU file and tile folders, check the
 * layout of a TPU block file, and render TPU data as PNG images next to the source files. TPUFile
 * parses block files into scans, each a header line followed by lines of beam, horizontal and
 * vertical uncertainty. Layout checks log counts and two pass or fail results through
 * GlobalSingleton. The image makers map each value range onto red intensity using histogram
 * bounds, so extreme values saturate. Tile images are made inside a queued command that reports
 * progress per file.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace NaviModel.TPUTPE
{
    public class TpuDiagnostics
    {
        /// <summary>
        /// Lists the window's sections and buttons; each button calls a static handler defined in
        /// this file.
        /// </summary>
        class K : AutoForm.Host
        {
            public void ExposeGui(Handler v)
            {
                v.Section("TPU Files");
                v.Button("Open folder", onOpenTpuFileFolder);
                v.Button("Create image", TpuFileImageMaker.onCreateTpuFileImage);
                v.Button("Verify layout", onVerifyTpuFile);

                v.Section("TPU Tiles");
                v.Button("Open folder", onOpenTilesFolder);
                v.Button("Create tile images", TpuTileImageMaker.onCreateTileImages);
            }
        }

        public static void
        s_onTpuDiagnostics()
        {
            var f = new AutoForm(new K(), "TPU Diagnostics", 300);
            f.Show(GlobalSingleton.MF, false, null);
        }

        public static void
        onOpenTilesFolder()
        {
            EUtil.OpenFolder(TPUUtil.getTpuTilesFolder());
        }

        public static void
        onOpenTpuFileFolder()
        {
            EUtil.OpenFolder(TPUUtil.getTpuFileFolder());
        }

        public static void
        onVerifyTpuFile()
        {
            // A null answer stops without reading any file.
            string fn = EUtil.GetUserString("TPU file (.txt)", "Verify TPU file", "");
            if (fn == null)
            {
                return;
            }
            
            check(fn);
        }

        static void 
        check(string fn)
        {
            try
            {
                List<TPUFile.Scan> scans = TPUFile.readScansFromTpuBlockFile(fn);
                
                // The head count is the highest head number plus one, so heads are taken as
                // numbered from 0. Step is the scan-number gap between the first scan and the one
                // numheads entries later, which is the first head's next scan when heads are
                // interleaved. A file with fewer than numheads + 1 scans makes that index throw.
                int numheads = scans.Max(k => k.head) + 1;
                int step = scans[numheads].scannumber - scans[0].scannumber;
                // Integer division drops any remainder, so 10 scans over 3 heads gives 3.
                int scansperhead = scans.Count / numheads;

                GlobalSingleton.LogMessage(fn);
                logok("Scans", scans.Count + "");
                logok("Heads", numheads + "");
                logok("Step", step + "");
                logok("Scans per head", scansperhead + "");

                log("Equally many scans from each head", equallyMany(scans));
                log("Scans are sorted", checksorted(scans, numheads, step, scansperhead));
            }
            catch (Exception e)
            {
                // Parse failures, empty files (Max on an empty list throws) and index errors all
                // end here, so only this code is logged instead of counts.
                GlobalSingleton.LogError("E89301 " + e.Message);
            }
        }

        /// <summary>
        /// Walks the first scansperhead × numheads scans in groups of numheads. Scan numbers must
        /// never decrease, and the j-th scan in a group must have scan number % numheads equal to
        /// j. With two heads, 100 then 101 passes, but 101 then 102 fails. Null means success,
        /// which log prints as OK.
        /// </summary>
        static string 
        checksorted(List<TPUFile.Scan> scans, int numheads, int step, int scansperhead)
        {
            int k = 0;
            int prev = -1;
            for (int i = 0; i < scansperhead; i++)
            {
                for (int j = 0; j < numheads; j++)
                {
                    int scannumber = scans[k++].scannumber;
                    if (scannumber < prev)
                    {
                        return "Scans are not sorted, at scan " + scannumber;
                    }
                    prev = scannumber;

                    int head = scannumber % numheads;
                    if (j != head)
                    {
                        return "Head order problem, at scan " + scannumber;
                    }
                }
            }
            return null;
        }

        static void 
        logok(string key, string val)
        {
            GlobalSingleton.LogMessage(key + " = " + val);
        }

        /// <summary>
        /// A null error means the check passed; any text is logged as an error.
        /// </summary>
        static void
        log(string key, string error)
        {
            if (error == null)
            {
                GlobalSingleton.LogMessage(key + " = OK");
            }
            else
            {
                GlobalSingleton.LogError(key + " = " + error);
            }
        }

        /// <summary>
        /// Counts scans per head in a ten-slot array, so a head number outside 0 to 9 throws, and
        /// check catches that. Heads with no scans are ignored: counts 5, 5, 0, 5 pass, while
        /// counts 5, 4 fail.
        /// </summary>
        static string
        equallyMany(List<TPUFile.Scan> scans)
        {
            int[] heads = new int[10];
            for (int i = 0; i < scans.Count; i++)
            {
                int head = scans[i].head;
                heads[head]++;
            }

            if (heads.Where(k => k != 0).Distinct().Count() == 1)
            {
                return null;
            }
            else
            {
                return "Scan count differs per head";
            }
        }

        class TpuFileImageMaker
        {
            /// <summary>
            /// Asks for a file name, offering the TPU file folder as the default answer.
            /// </summary>
            public static void onCreateTpuFileImage()
            {
                string ftr = TPUUtil.getTpuFileFolder();
                string fn = EUtil.GetUserString("TPU file (in folder NaviEditTPU)", 
                    "Create TPU file image", ftr);
                if (fn == null)
                {
                    return;
                }

                checkfile(fn);
            }

            static void
            checkfile(string fn)
            {
                saveTpuFileAsImage_jek(fn);
            }

            /// <summary>
            /// Any exception while reading or drawing is swallowed, so a failure shows no message,
            /// and images already written for earlier heads stay on disk.
            /// </summary>
            public static void 
            saveTpuFileAsImage_jek(string fn)
            {
                try
                {
                    saveTpuFileAsImage_Risky(fn);
                }
                catch (Exception)                
                {
                
                }
            }

            
            /// <summary>
            /// Splits the scans by head number and writes one image per head, named after the file
            /// plus the head; for example, scans.txt becomes scans.txt.0.h.png for head 0.
            /// </summary>
            static void 
            saveTpuFileAsImage_Risky(string fn)
            {
                var it = TPUFile.readScansFromTpuBlockFile(fn);

                var gr = it.GroupBy(k => k.head);
                foreach (var pair in gr)
                {
                    int head = pair.Key;
                    var grouplist = pair.ToList();
                    saveTpuFile(fn + "." + head, grouplist);
                }
            }

            /// <summary>
            /// Each row is one scan and each column one beam, with the horizontal values in the
            /// left half, the vertical values in the right half, and the first scan on the bottom
            /// row. Every scan in the group must have the same point count, or getNumPoints throws.
            /// </summary>
            static void
            saveTpuFile(string fn, List<TPUFile.Scan> scans)
            {
                int numPoints = getNumPoints(scans);

                //Discard outliers
                Histogram h0 = new Histogram();
                Histogram h1 = new Histogram();
                foreach (TPUFile.Scan scan in scans)
                {
                    foreach (TPUFile.Entry en in scan.points)
                    {
                        if (!double.IsNaN(en.hu))
                        {
                            // Values are scaled by 100000 and rounded so the integer histogram
                            // keeps five decimals; NaN values are left out.
                            h0.add((int)Math.Round(100000 * en.hu));
                        }
                        if (!double.IsNaN(en.vu))
                        {
                            h1.add((int)Math.Round(100000 * en.vu));
                        }
                    }
                }

                // Colour bounds are the histogram results at 0.01 and 0.99, scaled back; values
                // outside them clamp to 0 or 255 red in setPixel.
                double k0 = h0.getMedian(0.01) / 100000;
                double k1 = h0.getMedian(0.99) / 100000;

                double v0 = h1.getMedian(0.01) / 100000;
                double v1 = h1.getMedian(0.99) / 100000;

                Bitmap bm = new Bitmap(numPoints * 2, scans.Count);
                for (int y = 0; y < scans.Count; y++)
                {
                    var scan = scans[y];

                    for (int x = 0; x < numPoints; x++)
                    {
                        var sk = scan.points[x].hu;
                        var sv = scan.points[x].vu;

                        setPixel(bm, sk, k0, k1, x, scans.Count - 1 - y);
                        setPixel(bm, sv, v0, v1, x + numPoints, scans.Count - 1 - y);
                    }
                }

                bm.Save(fn + ".h.png", ImageFormat.Png);
                bm.Dispose();
            }

            /// <summary>
            /// Maps k linearly from k0..k1 onto red 0..255, rounding and then limiting to that
            /// range. With k0 0.05 and k1 0.15, k 0.10 gives 127.5, which Math.Round makes 128. NaN
            /// leaves the pixel at the bitmap's initial value.
            /// </summary>
            static void
            setPixel(Bitmap bm, double k, double k0, double k1, int x, int y)
            {
                if (double.IsNaN(k))
                {
                    return;
                }

                int c = (int)Math.Round(255 * (k - k0) / (k1 - k0));
                c = Geometry.limit(c, 0, 255);
                bm.SetPixel(x, y, Color.FromArgb(c, 0, 0));
            }

            /// <summary>
            /// Returns the first scan's point count and throws if any other scan differs; an empty
            /// list throws on scans[0].
            /// </summary>
            static int
            getNumPoints(List<TPUFile.Scan> scans)
            {
                int k = scans[0].points.Count;
                for (int j = 1; j < scans.Count; j++)
                {
                    if (scans[j].points.Count != k)
                    {
                        throw new Exception("Num points not equal");
                    }
                }
                return k;
            }

        }


        class TpuTileImageMaker
        {
            public static void 
            onCreateTileImages()
            {
                string ftr = TPUUtil.getTpuTilesFolder();
                string ftm = EUtil.GetUserString("TPU tile directory (TempTPUQuadMap)", 
                    "Make tile images", ftr);
                if (ftm == null)
                {
                    return;
                }
                
                string[] files = Directory.GetFiles(ftm);
                // PNG files are skipped so that images from earlier runs are not read as tile
                // files.
                files = files.Where(k => !k.EndsWith(".png")).ToArray();
                // An answer of 1 stops; any other answer queues the work as a command that
                // receives a progress callback.
                int ww = EMessageBox.Show(files.Length + " files found", "Create tile images", "Go|Cancel");
                if (ww == 1)
                {
                    return;
                }

                GlobalSingleton.CmdManager.Add("Mke tile images", new simpleCommand(
                    delegate (object o, progressCallback cb)
                    {
                        wwww(files, cb);
                    }));
            }

            /// <summary>
            /// Processes the files in order and reports (i + 1) / count after each, so 4 files
            /// report 0.25, 0.5, 0.75 and 1.0.
            /// </summary>
            static void 
            wwww(string[] files, progressCallback cb)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    generateTileImageNextToTpuTileFile_jek(files[i]);
                    cb(((double)(i + 1)) / files.Length, null);
                }
            }

            /// <summary>
            /// Keeps only lines of exactly four numbers: two positions, then two values. Each
            /// position is divided by 43 and truncated to give a pixel in a 64 × 64 image, so it
            /// must stay below 2752 or SetPixel throws; positions 100 and 2000 give pixel (2, 46).
            /// Value columns 2 and 3 go to the .2.png and .3.png images.
            /// </summary>
            static void
            generateTileImageNextToTpuTileFile_jek(string fn)
            {
                string[] lines = File.ReadAllLines(fn);
                List<List<double>> kk = new List<List<double>>();
                foreach (string line in lines)
                {
                    var list = Geometry.parseLine(line);
                    if (list.Count == 4)
                    {
                        kk.Add(list);
                    }
                }

                Histogram h0 = new Histogram();
                Histogram h1 = new Histogram();
                foreach (var k in kk)
                {
                    // Values are truncated to int for the histograms, so the colour bounds are
                    // whole numbers.
                    h0.add((int)k[2]);
                    h1.add((int)k[3]);
                }

                // Bounds at 0.02 and 0.98 from each histogram; values beyond them clamp to 0 or
                // 255 after the scaling below.
                int kmin = h0.getMedian(0.02);
                int kmax = h0.getMedian(0.98);

                int vmin = h1.getMedian(0.02);
                int vmax = h1.getMedian(0.98);

                Bitmap bm0 = new Bitmap(64, 64);
                Bitmap bm1 = new Bitmap(64, 64);
                foreach (var k in kk)
                {
                    int tx = (int)(k[0] / 43);
                    int ty = (int)(k[1] / 43);

                    double vk = k[2];
                    double vv = k[3];

                    // The int cast truncates rather than rounds, unlike setPixel in the file image
                    // maker.
                    int c0 = (int)(255 * (vk - kmin) / (kmax - kmin));
                    int c1 = (int)(255 * (vv - vmin) / (vmax - vmin));

                    c0 = Geometry.limit(c0, 0, 255);
                    c1 = Geometry.limit(c1, 0, 255);

                    bm0.SetPixel(tx, ty, Color.FromArgb(c0, 0, 0));
                    bm1.SetPixel(tx, ty, Color.FromArgb(c1, 0, 0));
                }

                bm0.Save(fn + ".2.png", ImageFormat.Png);
                bm1.Save(fn + ".3.png", ImageFormat.Png);
                bm0.Dispose();
                bm1.Dispose();
            }
        } //TpuTileImageMaker

        /// <summary>
        /// Parses TPU block text files into scans, kept in file order.
        /// </summary>
        private class TPUFile
        {
            public class Scan
            {
                public int scannumber;
                public int head;
                public List<Entry> points = new List<Entry>();

                public Scan(int scannumber, int head)
                {
                    this.scannumber = scannumber;
                    this.head = head;
                }

                internal void add(Entry k)
                {
                    points.Add(k);
                }
            }

            public class Entry
            {
                public double beam;
                public double hu;
                public double vu;

                public Entry(double aa, double bb, double cc)
                {
                    this.beam = aa;
                    this.hu = bb;
                    this.vu = cc;
                }
            }

            /// <summary>
            /// A line starting with "# Scannumber" opens a new Scan, and after splitting on single
            /// spaces, token 2 is the scan number and token 6 the head, as in the sample line.
            /// Lines of exactly three invariant-culture numbers become an Entry (beam, hu, vu) on
            /// the latest scan. Lines before the first header and all other lines are ignored, and
            /// a malformed header makes int.Parse throw.
            /// </summary>
            public static List<Scan>
            readScansFromTpuBlockFile(string fn)
            {
                bool allNumeric = true;

                List<Scan> scans = new List<Scan>();

                string[] lines = File.ReadAllLines(fn);

                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].StartsWith("# Scannumber"))
                    {
                        string[] part = lines[i].Split(' ');
                        //"# Scannumber 11754 BeamNumber 49 Headnumber 0 horizontal_uncertainty_m 9.760001153498075E-02 vertical_uncertainty_m 5.392394238762672E-02

                        int scannumber = int.Parse(part[2]);
                        int head = int.Parse(part[6]);

                        var scan = new Scan(scannumber, head);
                        scans.Add(scan);

                        continue;
                    }

                    string[] fields = lines[i].Split(' ');
                    if (fields.Length == 3 && allNumeric)
                    {
                        if (double.TryParse(fields[0], System.Globalization.NumberStyles.Any,
                                System.Globalization.CultureInfo.InvariantCulture, out double number1) &&
                            double.TryParse(fields[1], System.Globalization.NumberStyles.Any,
                                System.Globalization.CultureInfo.InvariantCulture, out double number2) &&
                            double.TryParse(fields[2], System.Globalization.NumberStyles.Any,
                                System.Globalization.CultureInfo.InvariantCulture, out double number3) &&
                            scans.Count > 0)
                        {
                            var ilist = scans.Last();
                            var entry = new Entry(number1, number2, number3);
                            ilist.add(entry);
                        }
                    }
                }

                return scans;
            }
        } 
    }
}
