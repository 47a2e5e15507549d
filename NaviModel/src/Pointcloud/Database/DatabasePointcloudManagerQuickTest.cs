/*
 * Runs a timed end-to-end conversion of a text point cloud into a new database, then cleans up and
 * logs the run. The main test creates a converter and a DatabasePointcloud under a fresh name and
 * starts the load. It polls until the database reports finished. Then, in a finally block, it
 * releases the object, waits for the database side files to go away, deletes every file carrying
 * the name, appends a result line to a CSV log and checks recent log lines against a 40-second
 * limit.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.PointCloud;
using System.Threading;
using OpenTK;
using System.Security.AccessControl;
using System.Security.Principal;

namespace NaviModel.Pointcloud.Database
{
    public class DatabasePointcloudManagerQuickTest
    {
        public static bool APGdatabaseCreationPerformanceTest()
        {
            var val = true;
            const string outputDirBase = @"C:\temp\NewPointcloudPerformanceCheck";
            // The whole test runs only when this folder exists; otherwise nothing is done and true
            // is returned.
            if (Directory.Exists(@"C:\Users\jdoe"))
            {
                var now = DateTime.Now;
                var currentDate = $"{now.Day}/{now.Month}/{now.Year}";
                var appName = EUtil.GetApplicationName();
                var appVersion = EUtil.GetApplicationVersionSVNRevCompensated();
                var folder = @"C:\Users\jdoe\Documents\Pointclouds";
                var source = Path.Combine(folder, "full_laser_9_2_8_(WithHeader).xyz");
                var targetFileName = GetDatabaseName();
                var converter = DatabaseManager.GetConverter(folder, targetFileName, DatabasePipeline.DatabaseState.newDb, out var converterStarted);
                // A converter that did not start marks the result false, but the test still goes
                // on.
                if (!converterStarted)
                {
                    val = false;
                }
                var newDatabasePointcloudObject = new DatabasePointcloud(folder, targetFileName, converter.DatabaseFinished, converter.GetCancellationToken);
                newDatabasePointcloudObject.SetSavedProjectLoaded = true;

                var start = DateTime.Now;
                // The fifth log field is true whenever GlobalSingleton.DataModel is set.
                var offlineMode = GlobalSingleton.DataModel != null;
                try
                {
                    DatabaseManager.LoadPointCloudFromFile(source, converter);
                    // Polls every 100 ms with no timeout, so the loop ends only when the database
                    // reports finished or loading throws.
                    while (!newDatabasePointcloudObject.DatabaseFinished())
                    {
                        Thread.Sleep(100);
                    }
                }
                finally
                {
                    // Cleanup and logging run in finally so that they also happen when loading
                    // throws; the duration is wall-clock time from just before the load.
                    var durationSec = (DateTime.Now - start).TotalSeconds;
                    newDatabasePointcloudObject.BeforeDeleteSelectable();
                    // The &= keeps val false once any step fails, while the remaining steps still
                    // run.
                    val &= WaiForDatabaseToClose(folder, targetFileName);
                    val &= DeleteFiles(folder, targetFileName);

                    var performanceAnalysisFile = outputDirBase + @"\full_laser_9_2_8_(WithHeader).csv";

                    // The fields are joined by single spaces: date, application name, version,
                    // duration and offline flag. CheckPerformance reads the duration at index 3,
                    // which holds only while the date and application name contain no spaces.
                    string newLine = string.Format("{0} {1} {2} {3} {4}", currentDate, appName, appVersion.ToString(CultureInfo.InvariantCulture), durationSec.ToString(CultureInfo.InvariantCulture), offlineMode) + Environment.NewLine;
                    Directory.CreateDirectory(outputDirBase);
                    File.AppendAllText(performanceAnalysisFile, newLine);
                    var lastLines = ReadLastLines(performanceAnalysisFile, 20);
                    // Passes if any of the recent runs read back, this one included, took at most
                    // 40 seconds.
                    val &= CheckPerformance(lastLines, 40);
                }
            }
            return val;
        }

        /// <summary>
        /// Returns true at the first line whose fourth space-separated field parses as an
        /// invariant-culture number within the limit. Lines that do not parse are skipped, and
        /// empty input gives false. A line with fewer than four fields makes the indexer throw.
        /// </summary>
        private static bool CheckPerformance(IEnumerable<string> lastLines, double acceptedTime_sec)
        {
            foreach (var line in lastLines)
            {
                if (double.TryParse(line.Trim().Split(' ')[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var durationSec))
                {
                    if (durationSec <= acceptedTime_sec)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans the file backwards in 1 KiB blocks, counting LF bytes to find where the last lines
        /// begin, then reads forward from there. Because the final newline is counted, a file
        /// ending in a newline yields lineCount-1 lines. For "a\nb\nc\n" with lineCount 2, the
        /// second LF from the end is at offset 3, so reading restarts at offset 4 and only "c" is
        /// returned.
        /// </summary>
        static IEnumerable<string> ReadLastLines(string path, int lineCount)
        {
            // 1KiB buffer size
            var buffer = new byte[1024];

            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var remainingBytes = fs.Length;

            var lineCounter = 0;

            while (remainingBytes > 0 && lineCounter < lineCount)
            {
                // how much to read
                var bytesToRead = (int)Math.Min(buffer.Length, remainingBytes);
                // update remaining byte count
                remainingBytes -= bytesToRead;
                // move back
                fs.Seek(remainingBytes, SeekOrigin.Begin);
                var bytesRead = fs.Read(buffer, 0, bytesToRead);

                // handle multiple lines found within read block
                for (var i = bytesRead - 1; i >= 0; i--)
                {
                    if (buffer[i] == 10)
                    {
                        // multiple new lines within this buffer?
                        lineCounter++;
                    }

                    if (lineCounter == lineCount)
                    {
                        // found required number of lines
                        if (remainingBytes + i + 1 < fs.Length)
                        {
                            // advance position to first character after new line
                            // update remaining byte count to be length of data till 
                            // beginning of the line
                            remainingBytes += i + 1;
                            fs.Seek(remainingBytes, SeekOrigin.Begin);
                            using var sr = new StreamReader(fs);
                            while (!sr.EndOfStream)
                            {
                                var line = sr.ReadLine();
                                if (line != null)
                                    yield return line;
                            }
                            yield break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            // reached beginning of file but couldn't get lineCount worth of lines.
            fs.Seek(0, SeekOrigin.Begin);
            // Fallback when fewer newlines than requested exist: the entire file is returned.
            using var sr2 = new StreamReader(fs);
            while (!sr2.EndOfStream)
            {
                var line = sr2.ReadLine();
                if (line != null)
                    yield return line;
            }
        }

        public static string GetDatabaseName()
        {
            // The GUID suffix gives each run its own name, so the cleanup's name matching does not
            // pick up files from other runs.
            string dbName = "databaseTest" + Guid.NewGuid().ToString();
            return dbName;
        }
        /// <summary>
        /// Polls up to 20 times, 100 ms apart (about 2 seconds). It returns true as soon as no file
        /// name in the folder contains any of the four patterns for the .pcdb and .3Ddb side files,
        /// and false after the last try.
        /// </summary>
        public static bool WaiForDatabaseToClose(string databaseDir, string databaseName)
        {
            var maxTime = 20;
            var tic = 100;
            for (var i = 0; i < maxTime; ++i)
            {
                string[] lockPatterns = { $"*{databaseName}.pcdb-wal", $"*{databaseName}.3Ddb-wal", $"*{databaseName}.pcdb-shm", $"*{databaseName}.3Ddb-shm" };
                if (Directory.EnumerateFiles(databaseDir).Where((file) => lockPatterns.Any(pattern => Path.GetFileName(file).Contains(pattern))).ToArray().Length == 0)
                {
                    return true;
                }
                Thread.Sleep(tic);
            }
            return false;
        }

        public static bool DeleteFiles(string folder, string filename)
        {
            bool deleted = true;
            var start = DateTime.Now;
            // Passes repeat for at most 10 seconds, each after a 200 ms pause.
            while (deleted && (DateTime.Now - start).TotalSeconds < 10)
            {
                Thread.Sleep(200);
                foreach (var file in Directory.EnumerateFiles(folder))
                {
                    if (file.Contains(filename))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            var message = ex.Message;
                            // A failed delete ends this pass and keeps the flag set, so the while
                            // loop tries again.
                            deleted = true;
                            break;
                        }
                    }
                    // Any file visited without a failed delete clears the flag, so one clean pass
                    // ends the retries.
                    deleted = false;
                }
            }


            // Success is judged only by whether any full path in the folder still contains the
            // name.
            foreach (var file in Directory.EnumerateFiles(folder))
            {
                if (file.Contains(filename))
                {
                    return false;
                }
            }
            return true;
        }

    }
}
