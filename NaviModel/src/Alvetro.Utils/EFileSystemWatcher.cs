using System;
using System.IO;

namespace Alvetro.Utils
{
    /// <summary>
    /// Watches files matching a filter in a folder (optionally its subfolders) and calls back on any
    /// change, creation, deletion or rename. start replaces a running watch; a folder that is null or
    /// does not exist is not watched.
    /// </summary>
    public class EFileSystemWatcher
    {
        private FileSystemWatcher _watcher;

        public void start(string folder, string filter, Action onChanged, bool includeSubdirectories)
        {
            stop();
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return;
            var w = new FileSystemWatcher(folder, string.IsNullOrEmpty(filter) ? "*.*" : filter)
            {
                IncludeSubdirectories = includeSubdirectories,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size
            };
            FileSystemEventHandler h = (s, e) => onChanged?.Invoke();
            w.Changed += h;
            w.Created += h;
            w.Deleted += h;
            w.Renamed += (s, e) => onChanged?.Invoke();
            w.EnableRaisingEvents = true;
            _watcher = w;
        }

        public void stop()
        {
            if (_watcher == null)
                return;
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
            _watcher = null;
        }
    }
}
