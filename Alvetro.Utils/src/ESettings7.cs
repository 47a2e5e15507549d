/*
 * Collects small independent helpers: an index-to-colour generator, a weighted progress aggregator
 * that reports at most about ten times a second, an assert logger and a static choice of Button
 * class. The assert logger writes each distinct stack trace once to a shared log folder and prunes
 * old logs. AssertLogger keeps process-wide static state, so run and logProblem work from any
 * caller without setup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils {
    public class DistinctColorGenerator {
        private byte alpha;
        public DistinctColorGenerator(byte alpha = 0xff) {
            this.alpha = alpha;

        }

        /// <summary>
        /// Indexes above 1024 return Color.Empty; every other index, negative ones included, goes
        /// to GetColorFromIndex.
        /// </summary>
        public System.Drawing.Color GetColor(int index) {
            if (index > 1024) {
                return System.Drawing.Color.Empty;
            } else {
                return GetColorFromIndex(index);
            }
        }

        /// <summary>
        /// Produces one intensity per level by halving twice and then adding 128, giving 255, 128,
        /// 64, 192, 96, 48, 176 for levels 0 to 6. For example, level 3 goes 256 to 128 to 64, then
        /// 64 + 128 = 192.
        /// </summary>
        private byte GetColorValueFromIndex (int index) {
            int currentCnt = 1;
            int currentStep = 0x100;

            int remainingSteps = 0x80;

            int intIndex = index;
            if (intIndex < 0) {
                intIndex = 0;
            }
            // Level 0, and any negative level clamped to it above, gives full intensity.
            if (intIndex <= 0) {
                return 0xFF;
            }
            bool endOuter = false;
            while (currentCnt <= intIndex) {
                for (int i = 0; i < 3; i++) {
                    if (i < 2) {
                        currentStep = (int)(currentStep * 0.5);
                    } else {
                        currentStep += remainingSteps;
                    }
                    if (currentCnt >= intIndex) {
                        endOuter = true;
                        break;
                    }
                    currentCnt++;
                }
                if (endOuter) {
                    break;
                }
            }
            // Keeps the value within byte range so Convert.ToByte cannot throw.
            if (currentStep < 0) {
                return 0;
            }
            if (currentStep > 0xFF) {
                return 0xFF;
            }
            return Convert.ToByte(currentStep);
        }

        private System.Drawing.Color GetColorFromIndex(int index) {
            // The index picks one of six channel patterns (red, green, blue, red+green,
            // green+blue, red+blue) and index / 6 picks the intensity level. Index 7 gives pattern
            // 1 at level 1, that is (0, 128, 0); index 0 gives red at 255.
            int typeCnt = index % 6;
            
            int colorValue = GetColorValueFromIndex(CalcColorIndex(index));

            // The C# remainder keeps the sign, so a negative index falls back to the red pattern.
            if (typeCnt < 0)
                typeCnt = 0;
            if (typeCnt == 0) {
                return System.Drawing.Color.FromArgb(alpha, (byte)colorValue, 0, 0);
            } else if (typeCnt == 1) {
                return System.Drawing.Color.FromArgb(alpha, 0, (byte)colorValue, 0);
            } else if (typeCnt == 2) {
                return System.Drawing.Color.FromArgb(alpha, 0, 0, (byte)colorValue);
            } else if (typeCnt == 3) {
                return System.Drawing.Color.FromArgb(alpha, (byte)colorValue, (byte)colorValue, 0);
            } else if (typeCnt == 4) {
                return System.Drawing.Color.FromArgb(alpha, 0, (byte)colorValue, (byte)colorValue);
            } else if (typeCnt == 5) {
                return System.Drawing.Color.FromArgb(alpha, (byte)colorValue, 0, (byte)colorValue);
            } else {
                throw new System.IndexOutOfRangeException("Colour index " + typeCnt + " must be within the range of [0..5].");
            }
        }

        private int CalcColorIndex(int index) {
            return Convert.ToInt32(Math.Floor((double)index / 6.0));
        }
    }

    /// <summary>
    /// Combines per-task completion fractions into one overall fraction, each task weighted by its
    /// share of the summed weights.
    /// </summary>
    public class progresskeeper {
        private double[] weights;
        private double[] fracs;
        private double totalw;
        private progressCallback cb;
        private int lastq = 0;

        public progresskeeper(double[] task_weights, progressCallback cb) {
            this.cb = cb;
            this.weights = task_weights;
            fracs = new double[task_weights.Length];
            totalw = task_weights.Sum();
        }
        public void progress(int taskindex, double f) {

            System.Threading.Interlocked.Exchange(ref fracs[taskindex], f);

            int ntick = System.Environment.TickCount;
            // Reports only when more than 100 ms have passed since the last report, but a fraction
            // of exactly 1 always reports, so a task's completion is not dropped.
            if (ntick - lastq > 100 || f == 1) { // limit to 10 per sec.
                lastq = ntick;

                double totalp = 0;
                for (int i = 0; i < fracs.Length; i++) {
                    totalp += weights[i] * fracs[i];
                }
                // Weights {1, 3} with fractions {1, 0.5} give (1 + 1.5) / 4 = 0.625; if the
                // weights sum to zero the result is NaN or infinity.
                double tfrac = totalp / totalw;

                cb(tfrac, null);

            }
        }
    }
    public class AssertLogger {

        private class logAssert {
            /// <summary>
            /// Static and kept sorted for BinarySearch, so a hash is logged once across all
            /// instances for the life of the process.
            /// </summary>
            private static List<int> loggedproblems = new List<int>(); // only keep hash
            public logAssert(string stack, int hash, string tag) {
                lock (loggedproblems) {
                    if (loggedproblems.BinarySearch(hash) >= 0)
                        return;
                    loggedproblems.Add(hash);
                    loggedproblems.Sort();
                }

                // The file write runs on the thread pool, so the caller is not held up by disk or
                // network I/O.
                System.Threading.Tasks.Task.Run(() => lognow(stack, hash, tag));
            }

            /// <summary>
            /// Writes the user name and stack to tag.HASH.method.txt in a folder named by the
            /// major.minor application version; any exception is swallowed.
            /// </summary>
            private static void lognow(string stack, int hash, string tag) {
                try {
                    string message = String.Join("\n", Environment.UserName, stack);


                    string method = getMethod(stack);
                    string shash = hash.ToString("X8");
                    string filename = EUtil.GetLegalFileName(tag + "." + shash + "." + method + ".txt");



                    string destdir = Path.Combine(assertlogdir, getversion());
                    Directory.CreateDirectory(destdir);
                    File.WriteAllText(Path.Combine(destdir, filename), message);
                } catch (Exception) {
                }
            }
            private static string getversion() {
                string[] appversion = EUtil.GetApplicationVersionSVNRevCompensated().Split('.');
                return appversion[0] + "." + appversion[1];
            }

            private static string getMethod(string stack) {


                var ss = stack.Split('\n');
                foreach (var s in ss) {
                    string line = s.Trim();
                    if (line.StartsWith("at NaviModel")) {
                        int beg = 3;
                        int left = line.IndexOf('(');
                        int right = line.IndexOf(')');
                        int last = line.Length;
                        if (beg >= 0 && left >= 0 && right >= 0 && last >= 0 && left > beg && right > left && last > right) {
                            left++;
                            var m1 = line.Substring(beg, left - beg);
                            var m2 = line.Substring(right, last - right);
                            return m1 + m2;
                        }
                    }
                }
                return "UNKNOWN";
            }
        }


        public static String m;
        private static String r;
        public static string assertlogdir = "\\\\fileserver.example\\data\\DataSets\\Internal_use_only\\_TestData\\NaviModel\\assertlog";

        /// <summary>
        /// Starts the busy animation, then deletes logs older than 180 days in the root and in each
        /// subfolder. It stores the count of files kept, or "?" on any exception, in r, which ends
        /// the animation.
        /// </summary>
        public static void run() {
            System.Threading.Tasks.Task.Run(() => progress());
            try {
                int c = removeoldfiles(assertlogdir);
                var d = Directory.GetDirectories(assertlogdir);
                foreach (var dd in d) {
                    // A subfolder left empty after pruning is deleted; otherwise the folder is
                    // listed again to count the files kept.
                    if (removeoldfiles(dd) == 0) {
                        Directory.Delete(dd);
                    } else {
                        c += removeoldfiles(dd);
                    }
                }

                r = c.ToString();
            } catch (Exception) {
                r = "?";
            }
        }

        private static int removeoldfiles(string d) {
            var files = new List<string>(Directory.GetFiles(d));
            var n = DateTime.Now;
            for (int i = 0; i < files.Count; i++) {
                var f = new FileInfo(files[i]);
                // Age is truncated to whole days, so a file goes only once it is at least 181 days
                // old.
                if ((int)(n - f.LastWriteTime).TotalDays > 180) {
                    File.Delete(files[i]);
                    // Stepping i back keeps the loop on the element that shifted into the removed
                    // slot.
                    files.RemoveAt(i--);
                }
            }
            return files.Count;
        }

        /// <summary>
        /// Publishes in m a six-character indicator whose dot moves one place every 200 ms, until
        /// run sets r; then m shows r.
        /// </summary>
        private static void progress() {
            while (r == null) {
                var s = new System.Text.StringBuilder();
                int c = Environment.TickCount / 200 % 6;
                for (int i = 0; i < 6; i++) {
                    s.Append(i == c ? '.' : ' ');
                }
                m = s.ToString();
                System.Threading.Thread.Sleep(100);
            }
            m = r;
        }
        /// <summary>
        /// Identical stacks give the same hash, so a repeated problem is logged only once per
        /// process.
        /// </summary>
        public static void logProblem(string tag) {
            string st = new System.Diagnostics.StackTrace().ToString();
            var l = new logAssert(st, st.GetHashCode(), tag);

        }
    }

    public class DefaultGuiFactory : IGuiControlFactory {
        public System.Windows.Forms.Button newButton() {
            return new System.Windows.Forms.Button();
        }
    }
    public class AlvetroCoreGuiFactory : IGuiControlFactory {

        public System.Windows.Forms.Button newButton() {
            return new ECustomDrawButton();
        }


    }
    public class Gui {
        /// <summary>
        /// This can be replaced, for example with AlvetroCoreGuiFactory, to change which button
        /// every newButton call creates.
        /// </summary>
        public static IGuiControlFactory factory = new DefaultGuiFactory();
        public static System.Windows.Forms.Button newButton() {
            return factory.newButton();
        }
    }


}
