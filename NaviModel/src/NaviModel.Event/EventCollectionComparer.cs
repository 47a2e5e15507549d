using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NaviModel.Event
{
    /// <summary>
    /// Compares two event collections (for example the events a detector logged against the events
    /// a surveyor logged): an event of the first matches the nearest unmatched event of the same type
    /// path in the second within the maximum horizontal distance. The result is the first collection
    /// with a "Comparison" value on every event ("Matched", "Only in 1") and the distance to its
    /// match, and the second's unmatched events under "Only in 2/&lt;type path&gt;"; the statistics are
    /// kept per type path. The settings file and the logs are the program's own.
    /// </summary>
    public class EventCollectionComparer
    {
        public const string StdUICaption = "Compare Event Collections";
        public const string ComparisonKey = "Comparison";
        public const string DistanceKey = "Distance to match (m)";

        /// <summary>
        /// Settings of a comparison, read from an XML file such as
        /// &lt;CompareEventCollections&gt;&lt;Input1 path=".."/&gt;&lt;Input2 path=".."/&gt;&lt;Output path=".."/&gt;&lt;MaxDistance m="1"/&gt;&lt;/CompareEventCollections&gt;.
        /// </summary>
        public class CompareEventCollectionsSettings
        {
            public string EventCollectionInput1;
            public string EventCollectionInput2;
            public string EventCollectionOutputPath;
            public double MaxDistance_m = 1;

            public bool Valid => File.Exists(EventCollectionInput1) && File.Exists(EventCollectionInput2) && !string.IsNullOrEmpty(EventCollectionOutputPath);

            public static CompareEventCollectionsSettings DeserializeFromXML(string xmlFile)
            {
                var settings = new CompareEventCollectionsSettings();
                try
                {
                    var root = XDocument.Load(xmlFile).Root;
                    settings.EventCollectionInput1 = root.getAttributeString("Input1/path");
                    settings.EventCollectionInput2 = root.getAttributeString("Input2/path");
                    settings.EventCollectionOutputPath = root.getAttributeString("Output/path");
                    if (root.Element("MaxDistance") != null)
                        settings.MaxDistance_m = root.getAttributeDouble("MaxDistance/m");
                }
                catch (Exception e)
                {
                    GlobalSingleton.LogError(StdUICaption + ": " + e.Message);
                }
                return settings;
            }
        }

        /// <summary>An event collection read for comparing, with its events by type path.</summary>
        public class EventTypeLite
        {
            public EventCollection Collection;
            public Dictionary<string, List<Event>> EventsByType = new Dictionary<string, List<Event>>();

            /// <summary>Reads the event collection file; cb (may be null) hears the progress.</summary>
            public EventTypeLite(string eventCollectionFile, progressCallback cb)
            {
                cb?.Invoke(0, "Reading " + eventCollectionFile);
                Collection = new EventCollection(Path.GetFileNameWithoutExtension(eventCollectionFile));
                Collection.LoadEvents(eventCollectionFile);
                foreach (var ev in Collection.GetEvents().Where(e => e.Location_m != null))
                {
                    string type = TypePath(ev);
                    if (!EventsByType.TryGetValue(type, out var list))
                        EventsByType[type] = list = new List<Event>();
                    list.Add(ev);
                }
                cb?.Invoke(1, "Read " + eventCollectionFile);
            }

            /// <summary>The path of the event's type below its collection ("Type/SubType").</summary>
            public static string TypePath(Event ev)
            {
                var names = new List<string>();
                for (var et = ev.m_Parent as EventType; et != null && !(et is EventCollection); et = et.m_Parent as EventType)
                    names.Insert(0, et.EModel.Name);
                return string.Join("/", names);
            }
        }

        /// <summary>The counts of one type path.</summary>
        public class TypeStatistics
        {
            public string TypePath;
            public int Count1, Count2, Matched;
            public double SumDistance_m;
            public int OnlyIn1 => Count1 - Matched;
            public int OnlyIn2 => Count2 - Matched;
            public double MeanDistance_m => Matched == 0 ? 0 : SumDistance_m / Matched;
        }

        public class ComparisonLog
        {
            public List<TypeStatistics> Types = new List<TypeStatistics>();

            /// <summary>One tab-separated line per type path, each begun by linePrefix (and the header by headerPrefix).</summary>
            public void WriteEventTypeLogCSV(string path, string linePrefix, string headerPrefix)
            {
                var lines = new List<string> { headerPrefix + "Type\tCount1\tCount2\tMatched\tOnlyIn1\tOnlyIn2\tMeanDistance_m" };
                foreach (var t in Types)
                    lines.Add(linePrefix + string.Join("\t", t.TypePath, t.Count1, t.Count2, t.Matched, t.OnlyIn1, t.OnlyIn2,
                        t.MeanDistance_m.ToString("F3", CultureInfo.InvariantCulture)));
                File.WriteAllLines(path, lines);
            }

            public void WriteSummaryToLogFile(string path)
            {
                int c1 = Types.Sum(t => t.Count1), c2 = Types.Sum(t => t.Count2), m = Types.Sum(t => t.Matched);
                File.WriteAllLines(path, new[]
                {
                    StdUICaption,
                    "Event types: " + Types.Count,
                    "Events in 1: " + c1,
                    "Events in 2: " + c2,
                    "Matched: " + m,
                    "Only in 1: " + (c1 - m),
                    "Only in 2: " + (c2 - m),
                    "Matched share of 1: " + (c1 == 0 ? 0 : 100.0 * m / c1).ToString("F1", CultureInfo.InvariantCulture) + " %",
                });
            }
        }

        public class ComparisonResult
        {
            public EventTypeLite First;
            public EventTypeLite Second;
            public List<Event> OnlyInSecond = new List<Event>();

            /// <summary>The first collection with the comparison values, and the second's unmatched events under "Only in 2".</summary>
            public EventCollection ToEventCollection()
            {
                var ec = First.Collection;
                foreach (var ev in OnlyInSecond)
                {
                    var et = ec.CreateEventTypePath("Only in 2/" + EventTypeLite.TypePath(ev), false);
                    ev.m_Parent?.m_Children.Remove(ev);
                    et.AddEvent(ev, false, true);
                }
                return ec;
            }
        }

        private readonly CompareEventCollectionsSettings settings;
        public ComparisonLog Log = new ComparisonLog();

        public EventCollectionComparer(CompareEventCollectionsSettings settings)
        {
            this.settings = settings;
        }

        public ComparisonResult Run(EventTypeLite ec1, EventTypeLite ec2)
        {
            var result = new ComparisonResult { First = ec1, Second = ec2 };
            Log = new ComparisonLog();
            foreach (var type in ec1.EventsByType.Keys.Union(ec2.EventsByType.Keys).OrderBy(k => k))
            {
                var firstEvents = ec1.EventsByType.TryGetValue(type, out var l1) ? l1 : new List<Event>();
                var secondEvents = ec2.EventsByType.TryGetValue(type, out var l2) ? l2 : new List<Event>();
                var stats = new TypeStatistics { TypePath = type, Count1 = firstEvents.Count, Count2 = secondEvents.Count };
                var unmatched = new List<Event>(secondEvents);
                foreach (var ev in firstEvents)
                {
                    var nearest = unmatched.OrderBy(o => Distance2D(ev, o)).FirstOrDefault();
                    double d = nearest == null ? double.MaxValue : Distance2D(ev, nearest);
                    if (nearest != null && d <= settings.MaxDistance_m)
                    {
                        unmatched.Remove(nearest);
                        stats.Matched++;
                        stats.SumDistance_m += d;
                        ev.AddStaticValue(ComparisonKey, "Matched");
                        ev.AddStaticValue(DistanceKey, d.ToString("F3", CultureInfo.InvariantCulture));
                    }
                    else
                        ev.AddStaticValue(ComparisonKey, "Only in 1");
                }
                foreach (var ev in unmatched)
                    ev.AddStaticValue(ComparisonKey, "Only in 2");
                result.OnlyInSecond.AddRange(unmatched);
                Log.Types.Add(stats);
            }
            return result;
        }

        private static double Distance2D(Event a, Event b)
        {
            double dx = a.Location_m.x - b.Location_m.x, dy = a.Location_m.y - b.Location_m.y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Compares two collections of the project that the user picks (copies of them, so the
        /// project's collections stay as they are) and adds the result as a new collection.
        /// </summary>
        public static void OnCompareEventCollections(object sender, EventArgs e)
        {
            var collections = GlobalSingleton.DataModel.getSelectables<EventCollection>();
            if (collections.Count < 2)
            {
                EMessageBox.Show("Two event collections are needed for a comparison.", StdUICaption);
                return;
            }
            var rows = collections.Select(c => new List<string> { c.EModel.Name }).ToList();
            var dlg = new ListSelectWindow(new List<string> { "Event collection" }, rows, true, "Pick the two collections to compare (first, then second)");
            if (dlg.ShowDialog(GlobalSingleton.MF) != System.Windows.Forms.DialogResult.OK || dlg.selectedIndices.Count != 2)
                return;
            string maxDistance = EUtil.GetUserString("Maximum horizontal distance of a match (m):", StdUICaption, "1");
            if (maxDistance == null || !double.TryParse(maxDistance, NumberStyles.Any, CultureInfo.InvariantCulture, out double max_m))
                return;

            var files = dlg.selectedIndices.Select(i =>
            {
                string fn = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
                ESerializer.Save(fn, collections[i]);
                return fn;
            }).ToList();
            var comparer = new EventCollectionComparer(new CompareEventCollectionsSettings { EventCollectionInput1 = files[0], EventCollectionInput2 = files[1], MaxDistance_m = max_m });
            var result = comparer.Run(new EventTypeLite(files[0], null), new EventTypeLite(files[1], null)).ToEventCollection();
            result.EModel.Name = collections[dlg.selectedIndices[0]].EModel.Name + " vs " + collections[dlg.selectedIndices[1]].EModel.Name;
            GlobalSingleton.DataModel.GetEventManager(true).AddEventCollection(result);
            files.ForEach(File.Delete);
        }
    }
}
