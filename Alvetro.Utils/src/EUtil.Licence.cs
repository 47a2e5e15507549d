using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    public static partial class EUtil
    {
        public static string showOpenFileDialog(string initialFolder, string settingName) => showOpenFileDialog(initialFolder, settingName, "All files (*.*)|*.*");

        /// <summary>
        /// Asks for a file to open; the folder chosen last under settingName (kept in Recent) is
        /// offered first, else initialFolder. Returns null when cancelled.
        /// </summary>
        public static string showOpenFileDialog(string initialFolder, string settingName, string filter)
        {
            // Some callers give the extension alone (".csv"), which a dialog filter can't be.
            if (filter != null && !filter.Contains("|")) filter = "(*" + filter + ")|*" + filter;
            using (var dialog = new OpenFileDialog { Filter = filter })
            {
                string last = Recent.getString("EFile." + settingName, null);
                dialog.InitialDirectory = last != null && Directory.Exists(last) ? last : initialFolder ?? "";
                if (dialog.ShowDialog() != DialogResult.OK) return null;
                Recent.setString("EFile." + settingName, Path.GetDirectoryName(dialog.FileName));
                return dialog.FileName;
            }
        }

        public static string FormatFileSize(this int nBytes) => FormatFileSize((long)nBytes);

        /// <summary>The two largest parts of a time span, e.g. "2 days 3 hours"; negative spans start with '-'.</summary>
        public static string ToReadableStringShort(this TimeSpan span)
        {
            var parts = Parts(span).Select(p => p.count + " " + p.name + (p.count == 1 ? "" : "s")).Take(2).ToList();
            return (span < TimeSpan.Zero ? "-" : "") + (parts.Count == 0 ? "0 seconds" : string.Join(" ", parts));
        }

        /// <summary>The largest part of a time span, e.g. "2d"; negative spans start with '-'.</summary>
        public static string ToReadableStringExtraShort(this TimeSpan span)
        {
            var part = Parts(span).FirstOrDefault();
            return (span < TimeSpan.Zero ? "-" : "") + (part.name == null ? "0s" : part.count + part.name.Substring(0, 1));
        }

        private static IEnumerable<(int count, string name)> Parts(TimeSpan span)
        {
            span = span.Duration();
            if (span.Days > 0) yield return (span.Days, "day");
            if (span.Hours > 0) yield return (span.Hours, "hour");
            if (span.Minutes > 0) yield return (span.Minutes, "minute");
            if (span.Seconds > 0) yield return (span.Seconds, "second");
        }

        /// <summary>
        /// Makes the collection follow items: rows with no match in items are removed, matched rows are
        /// updated in place (update(existing, fresh)), and unmatched items are added.
        /// </summary>
        public static void UpdateItems<T>(this ObservableCollection<T> collection, IEnumerable<T> items, Func<T, T, bool> match, Action<T, T> update)
        {
            var fresh = items.ToList();
            foreach (var gone in collection.Where(a => !fresh.Any(b => match(a, b))).ToList())
                collection.Remove(gone);
            foreach (var item in fresh)
            {
                var existing = collection.FirstOrDefault(a => match(a, item));
                if (existing == null) collection.Add(item);
                else update(existing, item);
            }
        }
    }

    public static partial class ECrashLog
    {
        private static bool attached;

        /// <summary>Logs exceptions that no handler catches (once per process).</summary>
        public static void Attach()
        {
            if (attached) return;
            attached = true;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => sLogMessage("Unhandled exception: " + e.ExceptionObject);
        }
    }
}
