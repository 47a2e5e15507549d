/*
 * Diagnostic handlers on DataModel that exercise fitting and image utilities and then show or save
 * what they find. The plane test builds random orthonormal frames, scatters points in a thin slab
 * around each plane, fits them with several methods, and tabulates the angle errors and timings.
 * The curve tests read or synthesize profiles, resample them with local polynomial fits or
 * smoothing, and plot them in graph forms. Other handlers extract video frames through an external
 * process, run text detection on a file or on screen captures, and open a profile analyzer test
 * form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using static Alvetro.Utils.GraphPainter;
using Alvetro.Utils;
using SymeMex;
using Alvetro.MGeodesy;
using NaviModel;
using NaviModel.CrossProfileAnalyzers;
using Newtonsoft.Json;
using PhotogrammetryUtils;
using Alvetro.Common.ESerializer;
using CaltaTec;
using static CaltaTec.ECamera;
using static CaltaTec.GLParameters;
using EJoystick;
using EOpenCL;
using ZenbeDex;
using static Alvetro.Utils.ECrashLog.Method;

namespace NaviModel {
    public partial class DataModel : ENMSelectable, SelroNor.IDocument, CaltaTec.IDrawRoot, Alvetro.Common.ESerializer.IObjectFactory, CaltaTec.GLParameters.IGraphicsErrorListener, CaltaTec.ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// Produces a random orthonormal frame and a random origin for a test plane. nz is the
        /// plane normal, and nx and ny span the plane.
        /// </summary>
        private void getRandomPlane(out EVector3D pos, out EVector3D nz, out EVector3D nx, out EVector3D ny)
        {
            Random r = new Random();
            do
            {
                // The components come from Random.Next(-1000, 1000), so each lies in -1000..999.
                ny = new EVector3D(r.Next(-1000, 1000), r.Next(-1000, 1000), r.Next(-1000, 1000));
                nx = new EVector3D(r.Next(-1000, 1000), r.Next(-1000, 1000), r.Next(-1000, 1000));
                // nz is perpendicular to both seed vectors. It is zero if they are parallel or
                // either one is zero.
                nz = ny.cross(nx);

                // Rebuilding ny from nx and nz, and then nx from nz and ny, leaves three mutually
                // perpendicular vectors without any explicit Gram-Schmidt step.
                ny = nx.cross(nz);
                nx = nz.cross(ny);
            } while ((nx.squaredlen() == 0) || (ny.squaredlen() == 0) || (nz.squaredlen() == 0));

            // Normalizing only after the loop is safe because the loop has already rejected
            // zero-length results.
            nx.normalize();
            ny.normalize();
            nz.normalize();

            double cubeSize = 10000;
            // The origin lies in a cube of -10000..9999 on each axis, so the test also covers
            // planes far from the world origin.
            pos = new EVector3D(r.Next((int)-cubeSize, (int)cubeSize), r.Next((int)-cubeSize, (int)cubeSize), r.Next((int)-cubeSize, (int)cubeSize));

        }

        /// <summary>
        /// Scatters numPoints points in a slab centred on pos: in-plane offsets along nx and ny in
        /// [-size, size), and out-of-plane noise along nz in [-planeThickness, planeThickness).
        /// With size 5000 and thickness 20, the slab is about 10000 wide and 40 thick.
        /// </summary>
        private static List<EVector3D> createPointsOnPlane(EVector3D pos, EVector3D nx, EVector3D ny, EVector3D nz, int size, int numPoints, int planeThickness)
        {
            Random r = new Random();
            List<EVector3D> pts = null;
            pts = new List<EVector3D>();
            for (int i = 0; i < numPoints; i++)
            {
                double l = r.Next(-size, size);
                double m = r.Next(-size, size);
                double n = r.Next(-planeThickness, planeThickness);

                EVector3D pt = nx * l + ny * m + nz * n;
                pts.Add(pos + pt);
            }
            return pts;
        }

        /// <summary>
        /// Runs 100 random planes through five fits: RANSAC, Geometry best fit, weighted least
        /// squares, and two SVD least-squares constructions. It records each fit's angle from the
        /// true normal and its elapsed ticks, then saves all ten series as a table.
        /// </summary>
        private void onTestPlaneFitting()
        {
            Random r = new Random();
            List<double> ran = new List<double>();
            List<double> rang = new List<double>();
            List<double> best = new List<double>();
            List<double> bestg = new List<double>();
            List<double> weighted = new List<double>();
            List<double> weightedg = new List<double>();
            List<double> gpu = new List<double>();
            List<double> gpug = new List<double>();
            List<double> cpu = new List<double>();
            List<double> cpug = new List<double>();
            for (int d = 0; d < 100; d++)
            {
                getRandomPlane(out EVector3D pos, out EVector3D nz, out EVector3D nx, out EVector3D ny);
                // Each trial uses 5000 points over a 10000-wide plane with ±20 of noise.
                List<EVector3D> pts = createPointsOnPlane(pos, nx, ny, nz, 5000, 5000, 20);
                try
                {
                    // Environment.TickCount has millisecond resolution. Each timing is the
                    // difference between consecutive readings, so the fits must stay in this order
                    // for the labels to match.
                    int before = Environment.TickCount;
                    var plane3 = Geometry.calculateBestFitPlaneRansac(pts);
                    int after3 = Environment.TickCount;
                    var plane = Geometry.calculateBestFitPlane(pts);
                    int after = Environment.TickCount;
                    var plane2 = new EPlane(pts, EPlane.FitMethod.WeightedLeastSquare);
                    int after2 = Environment.TickCount;
                    var plane4 = new EPlane(pts, EPlane.FitMethod.LeastSquareSVD);
                    int after4 = Environment.TickCount;
                    var plane5 = new EPlane(pts, EPlane.FitMethod.LeastSquareSVD);
                    int after5 = Environment.TickCount;


                    // A fitted normal may point either way. Flipping it to agree with nz makes the
                    // angle measure tilt error instead of reaching about 180 degrees for a correct
                    // but reversed normal.
                    var rn = nz.dot(plane3.m_N) > 0 ? plane3.m_N : plane3.m_N * -1;
                    var bestn = nz.dot(plane.m_N) > 0 ? plane.m_N : plane.m_N * -1;
                    var weightedn = nz.dot(plane2.m_N) > 0 ? plane2.m_N : plane2.m_N * -1;
                    var gpun = nz.dot(plane4.m_N) > 0 ? plane4.m_N : plane4.m_N * -1;
                    var cpun = nz.dot(plane5.m_N) > 0 ? plane5.m_N : plane5.m_N * -1;

                    double ranr = nz.Angle(rn);
                    double best_r = nz.Angle(bestn);
                    double weighted_r = nz.Angle(weightedn);
                    double gpu_r = nz.Angle(gpun);
                    double cpu_r = nz.Angle(cpun);

                    ran.Add(ranr);
                    best.Add(best_r);
                    weighted.Add(weighted_r);
                    gpu.Add(gpu_r);
                    cpu.Add(cpu_r);

                    int rant = after3 - before;
                    int bestt = after - after3;
                    int weightedt = after2 - after;
                    int gput = after4 - after2;
                    int cput = after5 - after4;

                    rang.Add(rant);
                    bestg.Add(bestt);
                    weightedg.Add(weightedt);
                    gpug.Add(gput);
                    cpug.Add(cput);
                }
                catch (Exception)
                {
                    EUtil.saveAsXyz(pts, "c:\\temp\\crash.xyz");
                    continue;
                }
            }
            // Each list is sorted on its own. The saved rows no longer pair values from the same
            // trial, and each column becomes an ascending distribution for one method.
            ran.Sort();
            best.Sort();
            weighted.Sort();
            gpu.Sort();
            cpu.Sort();

            rang.Sort();
            bestg.Sort();
            weightedg.Sort();
            gpug.Sort();
            cpug.Sort();

            // After sorting, the last element is the worst angle error or the slowest time for
            // that method.
            var ranv = ran[ran.Count - 1];
            var bestv = best[best.Count - 1];
            var weightedv = weighted[weighted.Count - 1];
            var gpuv = gpu[gpu.Count - 1];
            var cpuv = cpu[cpu.Count - 1];

            var rangv = rang[rang.Count - 1];
            var bestgv = bestg[bestg.Count - 1];
            var weightedgv = weightedg[weightedg.Count - 1];
            var gpugv = gpug[gpug.Count - 1];
            var cpugv = cpug[cpug.Count - 1];

            string fn = "c:\\temp\\graph.txt";
            EUtil.saveTable(fn, ran, best, weighted, gpu, cpu, rang, bestg, weightedg, gpug, cpug);
            EUtil.showFileReadyMessage(fn, "Test best fit plane", true, true);

        }

        /// <summary>
        /// Lets the user choose between frame extraction and waterfall creation. Results 0 and 1
        /// run the first two listed choices, and any other result does nothing.
        /// </summary>
        private void onTestVideoWaterfall()
        {
            int ret = EMessageBox.Show("waterfall", "waterfall", "Extract images from video|Create waterfall from images|Cancel", MessageIcon.Question);
            if (ret == 0)
                extractImages();
            if (ret == 1)
                createWaterfall();
        }

        /// <summary>
        /// Extracts still frames from a user-chosen video at a user-chosen rate into a folder named
        /// after the video plus ".images".
        /// </summary>
        private void extractImages()
        {
            string fn = EUtil.showOpenFileDialog(null, "waterfallvideofile", null);
            if (fn == null)
                return;
            double fps = 1;
            // If the value prompt is cancelled, the method returns before any folder is touched.
            if (!EUtil.GetUserValue("FramesPerSecond?", "Extract Images", ref fps, "", "waterfallfps"))
                return;

            var outdir = fn + ".images";
            // An existing output folder is deleted recursively, so frames from an earlier run are
            // lost.
            if (Directory.Exists(outdir))
                Directory.Delete(outdir, true);
            Directory.CreateDirectory(outdir);
            // The rate is formatted with the invariant culture so it always uses a dot as the
            // decimal separator on the command line. Output files are numbered through the image2
            // pattern.
            var cmd = $"-i \"{fn}\" -r {fps.ToString(System.Globalization.CultureInfo.InvariantCulture)} -f image2 \"{outdir}\\thumb-%5d.jpg\"";

            var ffmpegexe = "C:\\source\\NM\\bin_Debug\\ffmpeg.exe";
            EProcess p = new EProcess();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.RedirectStandardError = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.FileName = ffmpegexe;
            p.StartInfo.Arguments = cmd;
            // The process is started without waiting for it. The method returns while extraction
            // continues in the background, and no exit code is checked.
            p.Start();
        }

        /// <summary>
        /// Runs text detection on a fixed test image and shows each string it finds on its own line
        /// in a message box.
        /// </summary>
        private void onFindTextTest()
        {
            TextFinder findtext = new TextFinder();
            List<string> strings = findtext.findTextStrings("C:\\Temp\\findnumbers\\ne-shot.png");

            StringBuilder sb = new StringBuilder();
            foreach (var s in strings)
            {
                sb.AppendLine(s);
            }
            EMessageBox.Show(sb.ToString());
        }

        public void onProfileAnalyzer()
        {
            CrossProfileAnalyzerForm.TestForm();
        }

        /// <summary>
        /// Captures the working area of each monitor, which excludes areas such as the taskbar,
        /// into a 32-bit bitmap and searches it for a key image.
        /// </summary>
        private void onMonitorNaviEditPosition()
        {
            var monitors = Screen.AllScreens;

            var f = new TextFinder();

            foreach (var monitor in monitors)
            {
                int width = monitor.WorkingArea.Width;
                int height = monitor.WorkingArea.Height;
                using (var screenBmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    int left = monitor.WorkingArea.Left;
                    int top = monitor.WorkingArea.Top;
                    using (var g = Graphics.FromImage(screenBmp))
                        g.CopyFromScreen(left, top, 0, 0, new Size(width, height));

                    // The found x and y are written to locals and not used afterwards.
                    TextFinder.findKey("c:\\temp\\findnumbers\\ne\\easting.png", screenBmp, out int x, out int y);
                }

            }

        }

        /// <summary>
        /// Plots each profile file from the test folder next to the install folder, together with
        /// its smoothed and polynomial-filled versions, in one graph.
        /// </summary>
        private void onTestCurveFitting_jek()
        {
            var appDir = new DirectoryInfo(EUtil.GetInstallFolder());
            var dir = Path.Combine(appDir.Parent.FullName, @"test\filltests");
            var fileEntries = Directory.GetFiles(dir);

            EGraphForm f = new EGraphForm("Polynomial Fitting");
            // The colours are fetched once, before the loop, so every profile uses the same three
            // colours for input, smooth, and polynom.
            var c1 = AlvetroWebColors.getNextProfileColor();
            var c2 = AlvetroWebColors.getNextProfileColor();
            var c3 = AlvetroWebColors.getNextProfileColor();
            var yoffset = 0.0;
            foreach (var fileName in fileEntries)
            {
                var line = readPointsFromProfile(fileName);
                // The mean is taken before any shift, and both fills are computed from the
                // unshifted profile. Each set is then centred on zero and stacked 2 units above
                // the previous one: the first at 0, the second at 2, and so on.
                var avg = line.Average(p => p.y);

                var line2 = fill_smoothing(line);
                var line3 = fill_polynom(line);
                foreach (var pt in line)
                {
                    pt.y += yoffset - avg;
                }
                foreach (var pt in line2)
                {
                    pt.y += yoffset - avg;
                }
                foreach (var pt in line3)
                {
                    pt.y += yoffset - avg;
                }
                var gline = new GraphLine(line);
                gline.drawType = GraphLine.DrawType.DASHED | GraphLine.DrawType.CROSS;
                // Only the first profile's lines get names, so the legend shows one entry per
                // series instead of one per file.
                if (yoffset == 0)
                    gline.Name = "Input";
                gline.color = c1;
                var gline2 = new GraphLine(line2);
                gline2.drawType = GraphLine.DrawType.DASHED | GraphLine.DrawType.LINE;
                gline2.color = c2;
                if (yoffset == 0)
                    gline2.Name = "Smooth (n=3)";
                var gline3 = new GraphLine(line3);
                gline3.drawType = GraphLine.DrawType.DASHED | GraphLine.DrawType.LINE;
                gline3.color = c3;
                if (yoffset == 0)
                    gline3.Name = "Polynom (5 hver side)";
                f.painter.addLine(gline);
                f.painter.addLine(gline2);
                f.painter.addLine(gline3);
                yoffset += 2;
            }
            f.painter.invertedY = true;
            f.Show(GlobalSingleton.MF);
        }
        /// <summary>
        /// Resamples a profile every 0.1 in x, from 0 up to but not including the last point's x.
        /// Each sample comes from a polynomial fitted to the points near that x.
        /// </summary>
        private List<EVector2D> fill_polynom(List<EVector2D> vin)
        {
            // The end is read from the last element, so the input is expected in ascending x. The
            // start is fixed at 0, so any part of the profile at negative x is not sampled.
            var last = vin.Last().x;
            double pos = 0;
            List<EVector2D> ret = new List<EVector2D>();
            while (pos < last)
            {
                var neareset = getNearest(pos, vin);
                var nearest3D = new List<EVector3D>();
                foreach (var pt2 in neareset)
                {
                    // The 2D y becomes the 3D z, with y set to 0, because the polynomial routines
                    // fit z as a function of x.
                    nearest3D.Add(new EVector3D(pt2.x, 0, pt2.y));
                }
                var interpolated = Polynom.FitPolynomialAndGetValueAt(nearest3D, new EVector3D(pos, 0, 0));
                ret.Add(new EVector2D(pos, interpolated));
                pos += 0.1;
            }
            return ret;
        }
        /// <summary>
        /// Returns a window of up to ten points around x. startIndex is the first point with x
        /// greater than the query, or Count if there is none. The window runs from startIndex-5 up
        /// to, but not including, startIndex+5. For example, with 20 points and x between points 7
        /// and 8, startIndex is 8 and GetRange(3, 10) returns points 3 through 12.
        /// </summary>
        List<EVector2D> getNearest(double x, List<EVector2D> vin)
        {
            var startIndex = 0;
            for (; startIndex < vin.Count; startIndex++)
            {
                if (vin[startIndex].x > x)
                    break;
            }
            var toppoints = 5;
            var start = startIndex - toppoints;
            var stop = startIndex + toppoints;
            // Both ends are limited to 0..Count so the range stays valid near the ends of the
            // profile. There the window holds fewer points.
            start = Geometry.limit(start, 0, vin.Count);
            stop = Geometry.limit(stop, 0, vin.Count);
            return vin.GetRange(start, stop - start);
        }
        /// <summary>
        /// Moves the profile into 3D for the Geometry polyline routines, resamples it at 0.1
        /// spacing, smooths it, and converts it back to 2D.
        /// </summary>
        private List<EVector2D> fill_smoothing(List<EVector2D> v)
        {
            var vin3d = Geometry.ConvertTo3D(v, 0).ToList();
            var vinInt = Geometry.interpolatePolyline(vin3d, 0.1, true, false);
            var vinSmooth = Geometry.Smooth(vinInt, 7, 3, null);
            var vinok = Geometry.ConvertTo2D(vinSmooth).ToList();
            return vinok;
        }

        /// <summary>
        /// Reads x,y pairs from a text file. Any line that does not parse to exactly two values,
        /// such as a header or a blank line, is skipped.
        /// </summary>
        private List<EVector2D> readPointsFromProfile(string fn)
        {
            StreamReader sr = EFile.readTextFile(fn);
            var ret = new List<EVector2D>();
            for (; ; )
            {
                string lin = sr.ReadLine();
                if (lin == null)
                    break;
                var vals = Geometry.parseLine(lin);
                if (vals.Count != 2)
                    continue;
                ret.Add(new EVector2D(vals[0], vals[1]));
            }
            return ret;
        }

        /// <summary>
        /// Checks how well a local polynomial fit bridges a gap in the samples. It uses a random
        /// quadratic and a random cubic, sampled densely for reference and sparsely with a hole in
        /// the middle.
        /// </summary>
        private void onTestPolynomialFitting()
        {
            var lp = new List<EVector2D>();
            var lp2 = new List<EVector2D>();
            var lp3 = new List<EVector2D>();
            var lp4 = new List<EVector2D>();
            var lp5 = new List<EVector2D>();
            var lp6 = new List<EVector2D>();

            Random rand = new Random();
            // Each coefficient is an integer draw divided by 100. For example, a1 lies in
            // -1.00..0.99 and a3 in -4.00..3.99.
            double a1 = rand.Next(-100, 100) / 100.0;
            double a2 = rand.Next(-200, 200) / 100.0;
            double a3 = rand.Next(-400, 400) / 100.0;

            double a4 = rand.Next(-100, 100) / 100.0;
            double a5 = rand.Next(-200, 200) / 100.0;
            double a6 = rand.Next(-400, 400) / 100.0;
            double a7 = rand.Next(-600, 600) / 100.0;

            double x = -5.0;
            // The loop makes 101 dense reference samples from -5 to 5 in steps of 0.1.
            for (int i = 0; i <= 100; i++)
            {
                lp.Add(new EVector2D(x, a1 * Math.Pow(x, 2) + a2 * x + a3));
                lp2.Add(new EVector2D(x, a4 * Math.Pow(x, 3) + a5 * Math.Pow(x, 2) + a6 * x + a7));
                x += 0.1;
            }
            x = -5.0;
            var mp = new List<EVector3D>();
            var mp2 = new List<EVector3D>();
            // This builds 13 sparse samples. i = 0..6 gives x = -5..-2 in steps of 0.5. After i ==
            // 6 the extra 4 moves x from -1.5 to 2.5, so i = 7..12 gives 2.5..5. No samples lie
            // strictly between -2 and 2.5.
            for (int i = 0; i <= 12; i++)
            {

                lp3.Add(new EVector2D(x, a1 * Math.Pow(x, 2) + a2 * x + a3));
                mp.Add(new EVector3D(x, 0, a1 * Math.Pow(x, 2) + a2 * x + a3));
                lp4.Add(new EVector2D(x, a4 * Math.Pow(x, 3) + a5 * Math.Pow(x, 2) + a6 * x + a7));
                mp2.Add(new EVector3D(x, 0, a4 * Math.Pow(x, 3) + a5 * Math.Pow(x, 2) + a6 * x + a7));
                x += 0.5;
                if (i == 6)
                    x += 4;
            }

            // The 44 evaluations run from -1.9 to 2.4, entirely inside the sampling gap, so they
            // show pure interpolation across the hole.
            x = -1.9;
            for (int i = 0; i <= 43; i++)
            {
                var v3a = Polynom.FitPolynomialAndGetValueAt(mp, new EVector3D(x, 0, 0), 1);
                lp5.Add(new EVector2D(x, v3a));

                var v3b = Polynom.FitPolynomialAndGetValueAt(mp2, new EVector3D(x, 0, 0), 1);
                lp6.Add(new EVector2D(x, v3b));

                x += 0.1;
            }

            var lp_ = new GraphLine(lp);
            var lp2_ = new GraphLine(lp2);
            lp_.penSize = 1;
            lp2_.penSize = 1;


            // The legend names show the true formulas so the fitted points can be compared with
            // the curves they were drawn from.
            lp_.Name = "f1(x) = " + a1.ToString() + "*x^2 + " + a2.ToString() + "*x +" + a3.ToString();
            lp2_.Name = "f2(x) = " + a4.ToString() + "*x^3 + " + a5.ToString() + "*x^2 + " + a6.ToString() + "*x +" + a7.ToString();

            var lp3_ = new GraphLine(lp3);
            var lp4_ = new GraphLine(lp4);
            lp3_.drawType = GraphLine.DrawType.DASHED | GraphLine.DrawType.CROSS;
            lp4_.drawType = GraphLine.DrawType.DASHED | GraphLine.DrawType.CROSS;

            var lp5_ = new GraphLine(lp5);
            var lp6_ = new GraphLine(lp6);
            lp5_.drawType = GraphLine.DrawType.LINE | GraphLine.DrawType.POINTS;
            lp6_.drawType = GraphLine.DrawType.LINE | GraphLine.DrawType.POINTS;
            lp5_.penSize = 7;
            lp6_.penSize = 7;

            EGraphForm f = new EGraphForm("Polynomial Fitting");

            f.painter.addLine(lp_);
            f.painter.addLine(lp2_);
            f.painter.addLine(lp3_);
            f.painter.addLine(lp4_);
            f.painter.addLine(lp5_);
            f.painter.addLine(lp6_);
            f.painter.xNumberFormat = new defaultNumberFormatter();
            f.Show(GlobalSingleton.MF);

            var fn = "c:\\temp\\polyfit.xyz";
            var sw = EFile.writeFile(fn);
            sw.Write("f(x) = " + a1.ToString() + "*x^2 + " + a2.ToString() + "*x +" + a3.ToString());

            sw.WriteLine();
            sw.Write(" x     f(x)     fcal(x)     fcalc(x)-f(x)");
            sw.WriteLine();
            x = -1.9;
            // Index 31 of the dense list is x = -5 + 31*0.1 = -1.9, which lines up with lp5[0].
            // The 43 rows cover -1.9 to 2.3 and give the quadratic's true value, the fitted value,
            // and their difference.
            for (int i = 31; i < 74; i++)
            {
                sw.Write(x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sw.Write("  ");
                sw.Write(lp[i].y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sw.Write("  ");
                sw.Write(lp5[i - 31].y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sw.Write("  ");
                sw.Write((lp5[i - 31].y - lp[i].y).ToString(System.Globalization.CultureInfo.InvariantCulture));
                sw.WriteLine();
                x += 0.1;
            }
            sw.Close();
            EUtil.showFileReadyMessage(fn, "Poly file created", true, false);
        }

        /// <summary>
        /// Evaluates a polynomial whose coefficients are listed from the constant term upward. For
        /// constants [1, 2, 3] and x = 2 this gives 1 + 4 + 12 = 17. An empty list gives 0.
        /// </summary>
        private double calculatePolyValue(double x, List<double> constants)
        {
            double ret = 0;
            for (int i = 0; i < constants.Count; i++)
            {
                ret += constants[i] * Math.Pow(x, i);
            }
            return ret;
        }

        /// <summary>
        /// Fits a degree-6 polynomial to twelve fixed points and plots the data and the fitted
        /// curve. It also plots the maxima, minima, inclination points, and inflection points the
        /// fit reports, with its R², adjusted R², BIC, and AIC in the legend.
        /// </summary>
        private void onTestPolynomialFitting2()
        {

            var _points = new List<EVector3D>();
            var frank_points = new List<EVector2D>();
            var fit_frank_points = new List<EVector2D>();

            EGraphForm f = new EGraphForm("Polynomial Fitting");
            // The form is shown before any lines are added. The Update call at the end repaints it
            // once the lines are in place.
            f.Show(GlobalSingleton.MF);
            int polyNomDegree = 6;
            _points.Add(new EVector3D(10.1, 0, 1.2));
            _points.Add(new EVector3D(12.6, 0, 2.8));
            _points.Add(new EVector3D(14.8, 0, 7.6));
            _points.Add(new EVector3D(16, 0, 12.8));
            _points.Add(new EVector3D(17.5, 0, 15.1));
            _points.Add(new EVector3D(19.2, 0, 12.1));
            _points.Add(new EVector3D(23.8, 0, 10.6));
            _points.Add(new EVector3D(27.6, 0, 13.7));
            _points.Add(new EVector3D(32.8, 0, 18.2));
            _points.Add(new EVector3D(36.1, 0, 22.5));
            _points.Add(new EVector3D(40.8, 0, 16.2));
            _points.Add(new EVector3D(46.7, 0, 9.5));

            // These are the same twelve values as 2D points for plotting. The 3D list above
            // carries the value in z for the fit.
            frank_points.Add(new EVector2D(10.1, 1.2));
            frank_points.Add(new EVector2D(12.6, 2.8));
            frank_points.Add(new EVector2D(14.8, 7.6));
            frank_points.Add(new EVector2D(16, 12.8));
            frank_points.Add(new EVector2D(17.5, 15.1));
            frank_points.Add(new EVector2D(19.2, 12.1));
            frank_points.Add(new EVector2D(23.8, 10.6));
            frank_points.Add(new EVector2D(27.6, 13.7));
            frank_points.Add(new EVector2D(32.8, 18.2));
            frank_points.Add(new EVector2D(36.1, 22.5));
            frank_points.Add(new EVector2D(40.8, 16.2));
            frank_points.Add(new EVector2D(46.7, 9.5));

            double x = _points[0].x;
            // The step is one hundredth of the x span, here (46.7 - 10.1) / 100 = 0.366, so the
            // 101 samples run from the first x to the last.
            var la = Math.Abs(_points[0].x - _points[_points.Count - 1].x) / 100;
            Polynom poly = new Polynom(_points, polyNomDegree);
            for (int k = 0; k <= 100; k++)
            {
                var yfit = poly.GetValueAt(_points, new EVector3D(x, 0, 0), polyNomDegree);
                fit_frank_points.Add(new EVector2D(x, yfit));
                x += la;
            }

            double rSqr = poly.m_Rsqr;
            double rAdjSqr = poly.m_RadjSqr;
            double bic = poly.m_BIC;
            double aic = poly.m_AIC;

            var maxPoints = new List<EVector2D>();
            var minPoints = new List<EVector2D>();
            var inclinationPoints = new List<EVector2D>();
            var inflectionPoints = new List<EVector2D>();

            // The reported points store the value in z, so each is mapped to (x, z) for the 2D
            // graph.
            var maxima = poly.m_maksimumPoints;
            for (int i = 0; i < maxima.Count; i++)
            {
                maxPoints.Add(new EVector2D(maxima[i].x, maxima[i].z));
            }
            var minima = poly.m_mimimumPoints;
            for (int i = 0; i < minima.Count; i++)
            {
                minPoints.Add(new EVector2D(minima[i].x, minima[i].z));
            }
            var inclination = poly.m_inclination;
            for (int i = 0; i < inclination.Count; i++)
            {
                inclinationPoints.Add(new EVector2D(inclination[i].x, inclination[i].z));
            }
            var inflection = poly.m_inflectionPoints;
            for (int i = 0; i < inflection.Count; i++)
            {
                inflectionPoints.Add(new EVector2D(inflection[i].x, inflection[i].z));
            }

            var frank1_collection_g = new GraphLine(frank_points);
            var fit_frank_points_g = new GraphLine(fit_frank_points);
            var maxLine = new GraphLine(maxPoints);
            var minLine = new GraphLine(minPoints);
            var inclinationLine = new GraphLine(inclinationPoints);
            var inflectionLine = new GraphLine(inflectionPoints);

            maxLine.drawType = GraphLine.DrawType.DASHED | GraphLine.DrawType.CROSS;
            maxLine.penSize = 7;
            minLine.drawType = GraphLine.DrawType.LINE | GraphLine.DrawType.CROSS;
            minLine.penSize = 5;
            inclinationLine.drawType = GraphLine.DrawType.LINE | GraphLine.DrawType.CROSS;
            inclinationLine.penSize = 7;
            inflectionLine.drawType = GraphLine.DrawType.LINE | GraphLine.DrawType.CROSS;
            inflectionLine.penSize = 7;
            fit_frank_points_g.penSize = 1;
            frank1_collection_g.drawType = GraphLine.DrawType.LINE | GraphLine.DrawType.POINTS;
            frank1_collection_g.penSize = 7;
            frank1_collection_g.Name = "f(x) = https://www.wolframalpha.com/input/?i=quadratic+fit+{10.1%2C1.2}%2C{12.6%2C+2.8}%2C{14.8%2C7.6}%2C{16.0%2C12.8}%2C{17.5%2C15.1}&lk=3";
            fit_frank_points_g.Name = "fitted curve f_fit(x) R^2 = " + rSqr.ToString() + " Adj_R^2 = " + rAdjSqr.ToString() + " BIC = " + bic.ToString() + " AIC = " + aic.ToString();

            f.painter.addLine(frank1_collection_g);
            f.painter.addLine(fit_frank_points_g);
            f.painter.addLine(maxLine);
            f.painter.addLine(minLine);
            f.painter.addLine(inclinationLine);
            f.painter.addLine(inflectionLine);
            f.painter.xNumberFormat = new defaultNumberFormatter();
            f.Update();

        }
    }
}
