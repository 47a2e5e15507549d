/*
 * Deletes the point cloud folder left by the previous loop closure. Delete reads a loop closure
 * number from the last path segment; for any number above zero, it looks among sibling directories
 * whose names contain the point cloud name for the one numbered one lower. That directory is
 * removed recursively. Deletion is retried while files are still locked, until the attempts run
 * out or cancellation is requested.
 */
using System;
using ESbyte = System.SByte;
using ESchar = System.Char;

using ESint16 = System.Int16;
using ESint32 = System.Int32;
using ESint64 = System.Int64;

using ESuint16 = System.UInt16;
using ESuint32 = System.UInt32;
using ESuint64 = System.UInt64;

using ESfloat = System.Single;
using ESdouble = System.Double;

using ESbool = System.Boolean;


using CaltaTec;
using Alvetro.Common.Utils;

using System.IO;
using CefSharp;
using Alvetro.Common.MGeometry;
using System.Threading;
using System.Linq;

namespace NaviModel.Photogrammetry.Update
{
    /// <summary>
    /// Handles the actual deletion of the old 
    /// </summary>
    public class LoopClosureFolderDeleter
    {
        /// <summary>
        /// Its cancellation state is checked before each delete attempt.
        /// </summary>
        private readonly CancellationTokenSource pcDeleterCancelSource;

        private readonly ISLAMLogger logger;

        private readonly string pointCloudName;

        /// <summary>
        /// Pause between attempts, used only when a delete fails because files are still in use.
        /// </summary>
        private readonly int timeBetweenRetry_ms;
        private readonly int retryAttempts;

        public LoopClosureFolderDeleter(string pointCloudName, int retryAttempts = 10,int timeBetweenRetry_ms = 1000 , ISLAMLogger logger = null)
        {
            this.pointCloudName = pointCloudName;
            this.logger = logger;

            this.retryAttempts = retryAttempts;
            this.timeBetweenRetry_ms = timeBetweenRetry_ms;

            pcDeleterCancelSource = new CancellationTokenSource();
        }

        public void Delete(string pathToPointCloud)
        {
            Log("Starting to delete: " + pathToPointCloud);

            //get number from the current pc 
            if (!ExtractLoopClosureNumberFromFileName(Path.GetFileName(pathToPointCloud), out int newLoopClosureNumber))
                return;

            if (newLoopClosureNumber == 0)
                return; //never delete the first pc

            //get previous number.
            int previousLoopClosureNumber = newLoopClosureNumber - 1;

            // For example, a path ending in "cloud 5 dec" gives 5, so the folder numbered 4 is
            // sought.
            DeleteLoopClosurePointCloudFolder(pathToPointCloud, previousLoopClosureNumber);
        }

        private void DeleteLoopClosurePointCloudFolder(string pathToPointCloud, int loopClosureNumberToDelete)
        {
            // Lists directories beside the given path and keeps those whose names contain
            // pointCloudName anywhere.
            var lcPointCloudFolders = Directory.GetDirectories(Path.GetDirectoryName(pathToPointCloud)).
                Where((dir) => { return dir.Contains(pointCloudName); }).ToArray();

            foreach (var directory in lcPointCloudFolders)
            {
                //get number from directory 
                if (!ExtractLoopClosureNumberFromFileName(Path.GetFileName(directory), out int decimatedPcLC))
                    continue;

                //use pre-determined number to gate which directory is deleted 
                if (decimatedPcLC == loopClosureNumberToDelete)
                {
                    // Only the first matching folder is deleted; any later folder with the same
                    // number is left.
                    DeleteDirectory(directory);
                    return;
                }
            }
        }

        private void DeleteDirectory(string directory)
        {
            // Retry deletion because loop closure point could be still in use.
            int tries = 1;
            // The counter starts at 1 so that, when every attempt fails, it ends at retryAttempts
            // plus one; with 10 attempts it reaches 11 and the timeout is logged.
            for (;
                !pcDeleterCancelSource.IsCancellationRequested && tries <= retryAttempts;
                tries++)
            {
                try
                {
                    Directory.Delete(directory, true);
                    Log("Successfully deleted: " + directory);
                }
                catch (IOException ex)
                {
                    // A locked file is recognised from the exception message text; any other
                    // IOException ends the method without retrying or logging, and non-IO
                    // exceptions propagate to the caller.
                    var filesAreStillBeingAccessed = ex.Message.Contains("The process cannot access the file");

                    if (filesAreStillBeingAccessed)
                    {
                        Thread.Sleep(timeBetweenRetry_ms);
                        continue;
                    }
                    return;
                }

                // Reached only after a successful delete.
                return;
            }

            // False when the loop stopped because of cancellation, so that case logs nothing.
            if (tries > retryAttempts)
            {
                Log("Timed out while trying to delete: " + directory);
            }
        }

        /// <summary>
        /// Reads the second-to-last space-separated token, so a name like "pc 3 x" gives 3. A name
        /// with no space gives false.
        /// </summary>
        private bool ExtractLoopClosureNumberFromFileName(string fileName, out int loopClosureNumber)
        {
            string[] tokens = fileName.Split(' ');
            loopClosureNumber = 0;
            if (tokens.Length < 2)
                return false;
            if(int.TryParse(tokens[tokens.Length - 2], out loopClosureNumber))
            {
                return true;
            }
            return false;
        }

        private void Log(string message)
        {
            // Nothing is logged when no logger was given; each message carries the [LCDeleter]
            // prefix.
            logger?.LogCrashMessage("[LCDeleter] " + message);
        }
    }
}
