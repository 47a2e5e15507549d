/*
 * Runs edge detection over image files on worker threads, at most seven at a time, and writes each
 * result beside its image as a ".txt" file. The public wRun overloads fill the shared file list,
 * then the parameterless wRun polls every 100 ms, starting threads while fewer than seven run and
 * reporting progress to the ThreadInfo. Each worker updates the running and done counters through
 * Interlocked, and the polling loop reads these counters to know when to start more files and when
 * all are finished.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Alvetro.Utils;

namespace Alvetro.Utils {
    public class DetectManager {
        public DetectManager(bool saveDebugInfo) {
            this.saveDebugInfo = saveDebugInfo;
        }

        public void wRun(ProgressForm.ThreadInfo ti, string dir, bool cleanDirectory) {
            // Cleaning first removes earlier .txt and .png output before the .jpg list is
            // gathered.
            if (cleanDirectory) cleanDir(dir);

            var files = new List<string>(Directory.GetFiles(dir, "*.jpg"));
            // Sorting fixes the processing order by file name.
            files.Sort();
            this.files = files;

            wRun(ti);
        }

        public void wRun(ProgressForm.ThreadInfo ti, List<string> files) {
            this.files = files;
            wRun(ti);
        }
        public void wRun(ProgressForm.ThreadInfo ti) {
            this.ti = ti;
            t0 = Environment.TickCount;
            while (true) {
                // numDone is read once per pass so the progress fraction, the message and the
                // completion test all use one value while workers keep incrementing the field.
                int numDone = this.numDone;

                // numRunning is raised here, before the thread starts, so the next check already
                // counts the new job; nextStart is only touched by this polling thread.
                while (nextStart < files.Count && numRunning < 7)  //only 7 at a time
                {
                    Interlocked.Increment(ref this.numRunning);
                    start(files[this.nextStart++]);
                }

                if (this.files.Count == 0) {
                    //nothing to do
                    break;
                }

                if (numDone > 0) {
                    // Average wall-clock time since t0 per finished file: 4500 ms elapsed with 3
                    // done gives 1500 ms per image.
                    int timePer = (Environment.TickCount - t0) / numDone;
                    ti.onProgress(
                        1.0 * numDone / this.files.Count,
                        numDone + "/" + this.files.Count + " (" + timePer + " ms per image)"
                        );
                    // The loop ends only when every file has finished. An empty list ends it
                    // before this point.
                    if (numDone == this.files.Count) {
                        //done
                        break;
                    }
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Every file gets its own new thread rather than a pooled one.
        /// </summary>
        void start(string fn) {
            var t = new Thread(() => { wjob(fn); });
            t.Name = "edgedetector";
            t.Start();

        }
        void wjob(string fn) {
            // Any exception from detection or writing is swallowed, so a failed file still counts
            // as done and the loop can still reach its end.
            try {
                var stuff = EdgeDetector.burnEdgesToPipeImage(fn, saveDebugInfo);
                File.WriteAllText(fn + ".txt", stuff.toString());
            } catch {
            }
            // These counter updates run after success and failure alike, freeing a slot for the
            // next file and advancing progress.
            Interlocked.Decrement(ref numRunning);
            Interlocked.Increment(ref numDone);
        }
        /// <summary>
        /// Returns a new list in default string sort order.
        /// </summary>
        static List<string> sortFiles(string[] a) {
            var al = new List<string>(a);
            al.Sort();
            return al;
        }
        static void cleanDir(string dir) {
            var files = Directory.GetFiles(dir);
            foreach (var fn in files) {
                // The extension is lowercased so ".TXT" and ".PNG" match as well.
                var e = Path.GetExtension(fn).ToLower();
                if (e == ".txt" ||
                    e == ".png") {
                    EFile.Delete(fn);
                }
            }
        }

        List<string> files;
        int nextStart;
        /// <summary>
        /// Written by worker threads through Interlocked and read by the polling loop.
        /// </summary>
        int numDone;
        int numRunning;
        ProgressForm.ThreadInfo ti;
        /// <summary>
        /// Environment.TickCount in milliseconds when the run began.
        /// </summary>
        int t0;
        bool saveDebugInfo;
    }
}
