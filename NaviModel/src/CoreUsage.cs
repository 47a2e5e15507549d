/*
 * Records which context menu items are seen and used, and can paint menu items and toolbar buttons
 * by how often they were used, with statistics loaded lazily from UsageLib. Each context menu
 * opening is logged through UsageLogger, but coloring is applied only while the toggle is on. The
 * static entry points pass UI commands to the instance held by the main form. The stats command
 * lists every stored entry in a table. On exit, usage is written only for one login name.
 */
using Alvetro.Utils;
using Alvetro.GeneralObject;
using Alvetro.Utils.Usage;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Management;

namespace NaviModel
{
    public class CoreUsage
    {
        bool colorbyusage;
        UsageLib lib;

        public void onExit()
        {
            if (shouldWriteUsage())
                UsageLogger.writeusage(true);
        }

        /// <summary>
        /// Returns true only when the lowercased login name equals "devuser". Any exception while
        /// reading the name gives false, so exit never stops on this check.
        /// </summary>
        bool shouldWriteUsage()
        {
            try
            {
                return Environment.UserName.ToLower() == "devuser";
            }
            catch (Exception)
            {

            }
            return false;
        }
        public void colormenu(string owner, ToolStripItemCollection items)
        {
            if (colorbyusage)
            {
                coloritems(owner, items);
            }
        }


        public void onOpeningContextMenu(string owner, ToolStripItemCollection items)
        {
            // Keep this information even if we disable the coloring of the context menus

            //log the command
            UsageLogger.log_contextmenu_seen(owner, items);


            //color the items in the current color 
            if (colorbyusage)
            {
                coloritems(owner, items);
            }
        }

        /// <summary>
        /// Skips separators and any other items that are not menu items. A submenu is visited only
        /// when its parent had a usage entry, so items under an unlogged parent stay uncolored.
        /// </summary>
        void coloritems(string owner, ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {

                if (item is ToolStripMenuItem)
                {
                    ToolStripMenuItem tsi = (ToolStripMenuItem)item;
                    Color usagecolor;

                    if (getColorFor(owner, tsi, out usagecolor))
                    {
                        tsi.BackColor = usagecolor;
                        coloritems(owner, tsi.DropDownItems);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the statistics on first use and keeps them until a flush clears the cache. Returns
        /// false with a fully transparent color when owner or item is null or no entry exists.
        /// Otherwise a count above 1 gives green, exactly 1 gives yellow, and 0 or less gives red,
        /// each using channel value 120. For example, cnt 3 gives (0,120,0) and cnt 1 gives
        /// (120,120,0).
        /// </summary>
        bool getColorFor(string owner, ToolStripItem item, out Color c)
        {
            if (lib == null)
            {
                lib = UsageLib.readStats();
            }
            c = Color.FromArgb(0, 0, 0, 0);

            byte GW = 120;
            UsageLib.Entry entry;
            if (owner != null && item != null && lib.getEntry(owner, item, out entry))
            {
                if (entry.cnt > 1)
                {
                    c = Color.FromArgb(0, GW, 0);
                }
                else if (entry.cnt > 0)
                {
                    c = Color.FromArgb(GW, GW, 0);
                }
                else
                {
                    c = Color.FromArgb(GW, 0, 0);
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Fills the bounds with the usage color and returns true only when coloring is on and the
        /// item has an entry. A false result means nothing was drawn.
        /// </summary>
        public bool rendertoolbarbg(string owner, ToolStripItem item, System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds)
        {
            if (!colorbyusage)
                return false;

            Color usagecolor;
            if (getColorFor(owner, item, out usagecolor))
            {
                using (System.Drawing.Brush backBrush = new System.Drawing.SolidBrush(usagecolor))
                {
                    graphics.FillRectangle(backBrush, bounds);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Toggle whether context menu items and toolbar buttons should be colored by their usage.
        /// </summary>
        public bool onToggleColorByUsage()
        {
            colorbyusage = !colorbyusage;
            return colorbyusage;
        }

        /// <summary>
        /// Determines whether to log an execution in the statistics
        /// </summary>
        /// <param name="path">Menu item choice to assess</param>
        public bool shouldlogitem(string owner, string path)
        {
            // Returns false for a null path and for any path containing one of the listed
            // fragments; every other path is logged.
            if (path == null)
                return false;
            if (path.Contains("|Recent"))
                return false;
            if (path.Contains("Show difference|"))
                return false;
            if (path.Contains("Calculate Volume|"))
                return false;

            // Text editor file names are always different
            if (path.Contains("Open in text editor ("))
                return false;

            return true;
        }
        public void onUsageStats()
        {
            // Reloads the statistics each time, so the table shows the stored data rather than a
            // copy cached earlier by getColorFor.
            lib = UsageLib.readStats();

            List<List<string>> entries = new List<List<string>>();
            foreach (var e in lib.entries)
            {
                // Values are added in the same order as the header names passed to listSelect, and
                // counts of zero appear as "-".
                List<string> b = new List<string>();

                b.Add(e.program);
                b.Add(e.host);
                b.Add(e.path);
                b.Add(e.cnt.tocnt());
                b.Add(e.users.Count.tocnt());

                b.Add(e.seen.ToStringVV());
                b.Add(getRecentUses(e));

                entries.Add(b);
            }
            EUtil.listSelect(new List<string>() { "Program", "Host", "What", "Clicks", "Users", "Last seen", "Recent uses" }, entries, "Usage stats", -3, ColumnHeaderAutoResizeStyle.ColumnContent, (List<Color>)null, (List<int>)null, (List<string>)null, "",
                new int[] { 3, 4, 5 }); // right align integers
        }

        void onUsageFlush()
        {
            // Clearing the cached library makes the next getColorFor call read the statistics
            // again through UsageLib.readStats.
            lib = null;
            UsageLogger.writeusage(false);
        }

        static string getRecentUses(UsageLib.Entry e)
        {
            // Keeps the five latest dates, newest first, joined by spaces; an entry with fewer
            // dates shows all of them.
            var v = e.dates_of_use.OrderByDescending(k => k).Take(5).ToArray();

            return string.Join(" ", v);
        }

        #region Static implementations of UICommands / window events

        /// <summary>
        /// Toggle whether context menu items and toolbar buttons should be colored by their usage.
        /// </summary>
        public static void s_onUsageColor()
        {
            // Leaves the toggle unchanged when UsageLib reports it is not available.
            if (!UsageLib.available())
            {
                EMessageBox.ShowError("UsageLib not available", "UsageColor");
                return;
            }

            var v = GlobalSingleton.MF.usage.onToggleColorByUsage();
            // Menus are rebuilt and toolbars invalidated so the new toggle state is drawn at once.
            GlobalSingleton.MF.remake_menus();
            GlobalSingleton.MF.invalidateToolbars();

            GlobalSingleton.LogMessage("ColorByUsage is " + (v ? "on" : "off"));
        }

        /// <summary>
        /// Show the stored usage statistics.
        /// </summary>
        public static void s_onUsageStats()
        {
            GlobalSingleton.MF.usage.onUsageStats();
        }

        /// <summary>
        /// Flush all stored usage statistics (alltogether)
        /// 
        /// The code doesn't reload the file until the next time the statistics as accessed / written
        /// </summary>
        public static void s_onUsageFlush()
        {
            GlobalSingleton.MF.usage.onUsageFlush();
        }
        #endregion
    }

    static class AA
    {
        /// <summary>
        /// Formats a count for the stats table, showing zero as "-". For example, 0 gives "-" and
        /// 12 gives "12".
        /// </summary>
        public static string tocnt(this int cnt)
        {
            if (cnt == 0)
                return "-";

            return cnt.ToString();
        }
    }
}
