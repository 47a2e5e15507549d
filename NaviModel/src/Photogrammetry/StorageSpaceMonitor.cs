/*
 * Polls the free space of the drive holding the project path on a background task and reports it
 * through OnSpaceMonitored about every five seconds. Start creates a new task and cancellation
 * source when needed, then starts the task. Stop cancels the source and signals the wait handle,
 * so the loop wakes at once instead of finishing its delay. The path delegate is called again on
 * each cycle, so a changed project location is picked up.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel.Photogrammetry
{
    internal class StorageSpaceMonitor : IDisposable
    {
        /// <summary>
        /// Auto-reset wait handle that serves as the poll delay; Set ends the current wait early.
        /// </summary>
        private readonly AutoResetEvent workSignal = new AutoResetEvent(false);

        private readonly Func<string> GetProjectPath;
        private CancellationTokenSource cancelSource;
        private Task storageSpaceMonitorTask;

        public StorageSpaceMonitor(Func<string> GetProjectPath)
        {
            this.GetProjectPath = GetProjectPath;
        }

        public delegate void SpaceUsedPercentDelegate(DriveInfo driveInfo, double spaceRemainingPercent, double spaceUsedPercent, double spaceRemaining_GB);
        public event SpaceUsedPercentDelegate OnSpaceMonitored;

        /// <summary>
        /// A finished task cannot be restarted, so a fresh one with a new cancellation source is
        /// created whenever the previous one has completed or been stopped, or none exists.
        /// </summary>
        public void Start()
        {
            if (storageSpaceMonitorTask == null || storageSpaceMonitorTask.IsCompleted || cancelSource.IsCancellationRequested)
            {
                InitializeStorageSpaceMonitorTask();
            }

            // Only tasks still in the Created state can be started; this returns early when the
            // task has already been started.
            if (storageSpaceMonitorTask.Status != TaskStatus.Created)
            {
                return;
            }
            storageSpaceMonitorTask.Start();
        }

        public void Stop()
        {
            cancelSource?.Cancel();
            workSignal.Set();
        }

        private void InitializeStorageSpaceMonitorTask()
        {
            storageSpaceMonitorTask = new Task(StorageSpaceMonitorWork);
            cancelSource = new CancellationTokenSource();
        }

        private void StorageSpaceMonitorWork()
        {
            // Keeps this run's source in a local, so a later Start that replaces cancelSource does
            // not change which token ends this loop.
            var source = cancelSource;
            while (!source.IsCancellationRequested)
            {
                DriveInfo drive = GetDriveToMonitor();
                double spaceRemainingPercentage = ComputeDriveSpaceRemainingPercentage(drive);
                double spaceUsedPercentage = 100 - spaceRemainingPercentage;

                // Bytes times 1e-9 gives decimal gigabytes; for example, 250,000,000,000 bytes
                // gives 250.
                double availableFreeSpace_GB = drive.AvailableFreeSpace * 1e-9;

                OnSpaceMonitored?.Invoke(drive, spaceRemainingPercentage, spaceUsedPercentage, availableFreeSpace_GB);
                workSignal.WaitOne(5000);
            }
        }

        private DriveInfo GetDriveToMonitor()
        {
            var projectPath = GetProjectPath.Invoke();
            var projectFile = new FileInfo(projectPath);

            // Takes the root of the directory that contains the project path, so any path on a
            // drive resolves to that drive.
            return new DriveInfo(projectFile.Directory.Root.FullName);
        }

        private double ComputeDriveSpaceRemainingPercentage(DriveInfo drive)
        {
            // Example: 250 GB free of 1000 GB gives 25.0 after rounding to one decimal, so the
            // caller reports 75.0 used.
            var spaceRemainingPercentage = (double)drive.AvailableFreeSpace / (double)drive.TotalSize * 100d;
            return Math.Round(spaceRemainingPercentage, 1);
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
