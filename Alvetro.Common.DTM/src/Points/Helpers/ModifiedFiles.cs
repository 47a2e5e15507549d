/*
 * Keeps an in-memory list of modified file ids shared across threads. It reloads the list from the
 * database at most once a second and saves it back after each change. Every public method takes
 * the same lock and refreshes the list before using it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Points.Helpers
{
    class ModifiedFiles
    {
        private DateTime lastload = DateTime.MinValue;

        private readonly object syncRoot = new object();

        List<int> modifiedFiles;

        void init(NaviModelBaseDB db)
        {
            if (shoudload())
            {
                modifiedFiles = db.loadModifiedFilesList();
            }
        }

        /// <summary>
        /// Returns true, and records the time, only when at least one second has passed since the
        /// last accepted load; calls within that second reuse the cached list.
        /// </summary>
        bool shoudload()
        {
            DateTime now = DateTime.UtcNow;
            if ((now - lastload).TotalSeconds < 1.0)
            {
                return false;
            }
            lastload = now;
            return true;
        }


        public bool fileModified(int nmid, NaviModelBaseDB db)
        {
            // Reading the list needs it to be non-null, which only holds after a load has succeeded.
            lock (syncRoot)
            {
                init(db);
                return modifiedFiles.BinarySearch(nmid) >= 0;
            }
        }

        public void setModified(int nmid, bool modified, NaviModelBaseDB db)
        {
            lock (syncRoot)
            {
                init(db);
                if (modified)
                {
                    // BinarySearch relies on ascending order, which is kept by sorting after each
                    // add; an id already present returns without saving.
                    if (modifiedFiles.BinarySearch(nmid) >= 0)
                    {
                        return;
                    }
                    modifiedFiles.Add(nmid);
                    modifiedFiles.Sort();
                }
                else
                {
                    // Removing an id that is not present changes nothing, but the list is still
                    // saved.
                    modifiedFiles.Remove(nmid);
                }

                db.saveModifiedFilesList(modifiedFiles);
            }
        }

        public List<int> getModifiedFiles(NaviModelBaseDB db)
        {
            lock (syncRoot)
            {
                init(db);
                return modifiedFiles.Select(x => x).ToList(); // Clone to avoid others def LINQ evaluation.
                                                              // Clone before release lock to ensure concurrency
            }
        }
    }
}
