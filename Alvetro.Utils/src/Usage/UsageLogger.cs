/*
 * Counts in memory which tool strip and menu items were shown and which were clicked, keyed by an
 * owner name and a "|"-joined text path from the top menu down. Showing a menu creates zero-count
 * entries for each item and its submenus. A click registers the whole strip as seen and then
 * increments the clicked item. The shouldlogitem filter gates every entry, and writeusage dumps
 * all counts to a timestamped file and clears them.
 */
using Alvetro.Common.SystemExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Alvetro.Utils;

namespace Alvetro.Utils.Usage
{
    public static class UsageLogger
    {
        private static List<Entry> entries = new List<Entry>();

        /// <summary>
        /// Replaceable filter; rejecting a menu also skips its whole submenu, because the recursion
        /// runs only inside the accepted branch.
        /// </summary>
        public static Func<string, string, bool> shouldlogitem = (string owner, string path) => { return true; };

        private class Entry
        {
            public Entry(string owner, string itempath)
            {
                this.owner = owner;
                this.itempath = itempath;

            }
            public string owner;
            public string itempath;
            /// <summary>
            /// Stays 0 for items that were only seen.
            /// </summary>
            public int cnt=0;
        }
        /// <summary>
        /// The owner comes from the caller here, while log_item_click takes it from the root
        /// strip's Name, so both must match for counts to land on one entry.
        /// </summary>
        public static void log_contextmenu_seen(string owner, ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripSeparator)
                {
                }
                else
                {
                    string path = getMenuItemPath(item);
                    if (shouldlogitem(owner, path))
                    {
                        getEntry(owner, path);
                        var menudrop = item as ToolStripMenuItem;
                        if (menudrop != null)
                        {
                            log_contextmenu_seen(owner, menudrop.DropDownItems);
                        }
                    }
                }
            }
        }
        public static void log_item_click(ToolStripItem item)
        {
            // Marking the whole menu as seen first records unclicked siblings with count 0.
            logstripseen(getRootCollection(item));
            getItemInfo(item, out var owner, out var itempath);
            logused(owner, itempath);

        }

        public static void logused(string owner, string itempath)
        {
            if (!shouldlogitem(owner, itempath)) return;
            getEntry(owner, itempath).cnt++;
        }
        /// <summary>
        /// Walks up through OwnerItem, so File, Export and PDF give "File|Export|PDF"; a null item
        /// gives an empty string.
        /// </summary>
        public static string getMenuItemPath(ToolStripItem item)
        {
            if (item == null) return "";
            var path = item.Text;
            for (var owner = item.OwnerItem; owner != null; owner = owner.OwnerItem)
            {
                path = owner.Text + "|" + path;
            }
            return path;
        }
        /// <summary>
        /// Writes nothing when there are no entries; otherwise writes four "#" header lines and
        /// then one owner, path and count line per entry, separated by "¤".
        /// </summary>
        public static void writeusage(bool as_unsent)
        {
            try
            {
                if (entries.Count > 0)
                {
                    var log = new StreamWriter(getFn(as_unsent));
                    log.WriteLine("#usageversion=1");
                    log.WriteLine("#app=" + EUtil.GetApplicationName());
                    log.WriteLine("#version=" + EUtil.GetApplicationVersionSVNRevCompensated());
                    log.WriteLine("#userid=" + EUtil.getUserAndMachineHash());
                    foreach (var entry in entries)
                    {
                        log.WriteLine(entry.owner + "¤" + entry.itempath + "¤" + entry.cnt.ToString());
                    }
                    log.Close();
                }
            }
            catch (Exception)
            { }
            // Entries are cleared whether or not the write succeeded, so counts from a failed
            // write are lost.
            entries.Clear();
        }
        /// <summary>
        /// Climbs OwnerItem links to the top item and returns its strip's items, or null when the
        /// top item has no strip.
        /// </summary>
        private static ToolStripItemCollection getRootCollection(ToolStripItem item)
        {
            if (item.OwnerItem != null) return getRootCollection(item.OwnerItem);
            if (item.Owner != null) return item.Owner.Items;
            return null;
        }
        private static void logstripseen(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripSeparator)
                {
                }
                else
                {
                    getItemInfo(item, out var owner, out var path);
                    if (shouldlogitem(owner, path))
                    {
                        getEntry(owner, path);

                        var menudrop = item as ToolStripMenuItem;
                        if (menudrop != null)
                        {
                            logstripseen(menudrop.DropDownItems);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the existing entry or appends a new one with count 0; both strings are compared
        /// ordinally.
        /// </summary>
        private static Entry getEntry(string owner, string itempath)
        {
            foreach (var entry in entries)
            {
                if (entry.owner == owner && entry.itempath == itempath)
                {
                    return entry;
                }
            }
            Entry entry2 = new Entry(owner, itempath);
            entries.Add(entry2);
            return entry2;
        }

        /// <summary>
        /// Builds the same path as getMenuItemPath; the owner is the Name of the strip holding the
        /// top item, or null when there is none.
        /// </summary>
        private static void getItemInfo(ToolStripItem item, out string owner, out string path)
        {
            owner = string.Empty;
            path = string.Empty;
            List<string> parts = new List<string>();
            {
                ToolStripItem ownerItem = item;
                while (true)
                {
                    parts.Insert(0, ownerItem.Text);
                    if (ownerItem.OwnerItem == null)
                    {
                        break;
                    }

                    ownerItem = ownerItem.OwnerItem;
                }

                var topItem = ownerItem;
                var ownerstrip = topItem.Owner;
                owner = ownerstrip?.Name;
            }
            path = string.Join("|", parts);
        }

        /// <summary>
        /// Unsent files go to the crash log directory with an extra .unsent suffix; otherwise the
        /// fixed shared folder is used.
        /// </summary>
        private static string getFn(bool as_unsent)
        {
            var fn = "usage." + DateTime.Now.ToStringCC() + ".txt";
            if (as_unsent)
            {
                return ECrashLog.GetLogDir() + @"\" + fn + ".unsent";
            }
            else
            {
                return @"\\fileserver.example\data\DataSets\Internal_use_only\_TestData\CrashReportsDataFiles\" + fn;
            }
        }
    }
}
