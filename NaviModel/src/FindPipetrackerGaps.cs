/*
 * Turns runs of rejected pipetracker records into start, end and middle point events. execute
 * shows a settings dialog and, once it is confirmed, run scans the container's meta records in
 * index order for rejected runs. Each candidate range goes to HandleNewGap, which drops short
 * ranges and merges ranges that nearly touch the previous one into shared start and end KP lists.
 * run then places events at those KPs on a line built by sorting the container's points by KP,
 * adds them to the chosen event types, and links each start to its end when a KP provider exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.ProjectTree;
using static Alvetro.GeneralObject.GPipe;

namespace NaviModel
{
    public class FindPipetrackerGaps
    {
        internal static readonly String task = "Identify pipetracker rejected events";
        private PipContainer m_Line_all;

        /// <summary>
        /// Works on the loaded pipetracker manager rather than on a container, and only reports an
        /// error when none is loaded.
        /// </summary>
        public static void onFindRejectedPipetracker()
        {
            var pipetrackerManager = GlobalSingleton.DataModel.GetPipeTrackerManager();
            // If we have some pipetracker loaded
            if (pipetrackerManager == null)
            {
                EMessageBox.ShowError("No pipetracker data", task);
                return;
            }

            pipetrackerManager.onCreatePipetrackerGapEvents();
        }

        public FindPipetrackerGaps(PipContainer m_Line_all)
        {
            this.m_Line_all = m_Line_all;
        }

        public void execute()
        {
            var cpe = new Settings();

            // Detection runs only when ShowDialog returns true; any exception from run, such as
            // Last() on an empty meta list, ends in one error box with no detail.
            if (new AutoForm(cpe, "Gap detection", 600, skin: null, hostName: task, tabHeight: 300).ShowDialog(GlobalSingleton.MF))
            {
                try
                {
                    run(cpe);
                }
                catch (Exception)
                {
                    EMessageBox.ShowError("Error during gap detection", task);
                }
            }
        }

        /// <summary>
        /// Dialog state: the three target event types, the name of the event collection they go
        /// into, and two thresholds that HandleNewGap scales by 0.001 before comparing them with KP
        /// differences.
        /// </summary>
        private class Settings : AutoForm.Host
        {
            public EventType etbeg = null;
            public EventType etend = null;
            public EventType etmid = null;

            private String collectionName;

            public double _MaxNoDataRange = 1.0;
            public double _MinimumAllowedDistanceBetweenGaps = 0.5;

            public Settings()
            {
                // The collection name is chosen once, when the dialog is built, from the event
                // manager's getUniqueChildName.
                collectionName = GlobalSingleton.DataModel.GetEventManager(true).getUniqueChildName("Pipetracker Rejected");
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Start", new[] { "..." },
                    () => ObjectSelector.getLabel(etbeg),
                    (i) => { ObjectSelector.select(ref etbeg); },
                    () => ObjectSelector.getSaveKey(etbeg),
                    (s) => { ObjectSelector.set(s, ref etbeg); });

                v.StringButtonsReadOnly("End", new[] { "..." },
                    () => ObjectSelector.getLabel(etend),
                    (i) => { ObjectSelector.select(ref etend); },
                    () => ObjectSelector.getSaveKey(etend),
                    (s) => { ObjectSelector.set(s, ref etend); });

                v.StringButtonsReadOnly("Middle", new[] { "..." },
                    () => ObjectSelector.getLabel(etmid),
                    (i) => { ObjectSelector.select(ref etmid); },
                    () => ObjectSelector.getSaveKey(etmid),
                    (s) => { ObjectSelector.set(s, ref etmid); });

                // The labels differ from the field names: the first value is the length a gap must
                // exceed to be kept, and the second is the distance under which a gap merges into
                // the previous one.
                v.DoubleWithXYUnit("Minimum gap length", ref _MaxNoDataRange);
                v.DoubleWithXYUnit("Minimum distance between gaps", ref _MinimumAllowedDistanceBetweenGaps);
            }

            /// <summary>
            /// Must run before any events are made: each field is replaced by what
            /// EventMaker.getEventType returns for the current choice, its label and a name pattern
            /// built from DynamicEventTypes.Level1.
            /// </summary>
            internal void initEventTypes()
            {
                var em = new EventMaker(this.collectionName);

                etbeg = em.getEventType(etbeg, "Start", "PT-[" + DynamicEventData.DynamicEventTypes.Level1.ToString() + "]");
                etmid = em.getEventType(etmid, "Middle", "PT-[" + DynamicEventData.DynamicEventTypes.Level1.ToString() + "]");
                etend = em.getEventType(etend, "End", "PT-[" + DynamicEventData.DynamicEventTypes.Level1.ToString() + "]");
            }
        }

        private void run(Settings cpe)
        {
            cpe.initEventTypes();

            var vStartKp = new List<Double>();
            var vEndKp = new List<Double>();


            // Order matters: the interior scan runs first, so a trailing rejected run is appended
            // last and can still merge into the final interior gap.
            this.handleStartAndEndRanges(cpe, vStartKp, vEndKp);
            this.handleBadDataInend(cpe, vStartKp, vEndKp);

            List<EVector3D> vp;
            List<Double> vt;

            this.createvpvt(out vp, out vt);

            // Start and end lists always have equal length, because HandleNewGap adds or replaces
            // ends together with starts; sorting by start orders the events along the line.
            var l3 = vStartKp.PairWith(vEndKp)
                .OrderBy(x => x.Item1)
                .ToList();

            var vBegEvents = new List<PointEvent>();
            var vEndEvents = new List<PointEvent>();
            var vMidEvents = new List<PointEvent>();

            var eventPairs = new List<Tuple<PointEvent, PointEvent>>();
            for (int i = 0; i < l3.Count; i++)
            {
                var item = l3[i];

                PointEvent o1 = null;
                PointEvent o2 = null;
                PointEvent o3 = null;

                if (cpe.etbeg != null)
                {
                    // PointAlongLine's result is scaled by 0.01 to give the event position; the
                    // middle event uses the mean KP, e.g. a gap from 2.100 to 2.140 puts it at
                    // 2.120.
                    o1 = new PointEvent(cpe.etbeg.GetName(), Geometry.PointAlongLine(vp, vt, item.Item1) * 0.01);
                    vBegEvents.Add(o1);
                }

                if (cpe.etend != null)
                {
                    o2 = new PointEvent(cpe.etend.GetName(), Geometry.PointAlongLine(vp, vt, item.Item2) * 0.01);
                    vEndEvents.Add(o2);
                }

                if (cpe.etmid != null)
                {
                    o3 = new PointEvent(cpe.etmid.GetName(), Geometry.PointAlongLine(vp, vt, (item.Item1 + item.Item2) * 0.5) * 0.01);
                    vMidEvents.Add(o3);
                }

                // A pair may hold a null side when that event type is null, so the linking below
                // guards each side.
                if (GlobalSingleton.DataModel.GetKpProvider() != null)
                {
                    eventPairs.Add(new Tuple<PointEvent, PointEvent>(o1, o2));
                }
            }

            foreach (var p1 in vBegEvents)
            {
                if (cpe.etbeg != null)
                    cpe.etbeg.AddEvent(p1, false, true);
            }

            foreach (var p2 in vEndEvents)
            {
                if (cpe.etend != null)
                    cpe.etend.AddEvent(p2, false, true);
            }

            foreach (var p3 in vMidEvents)
            {
                if (cpe.etmid != null)
                    cpe.etmid.AddEvent(p3, false, true);
            }

            if (eventPairs.Any())
            {
                foreach (var tuple in eventPairs)
                {
                    var startEvent = tuple.Item1;
                    var endEvent = tuple.Item2;
                    // Links go both ways, each tagged Start or End; the active event child gets a
                    // path link only when both ends exist.
                    startEvent?.LinkEvent(endEvent, Event.Event.LinkType.Start);
                    endEvent?.LinkEvent(startEvent, Event.Event.LinkType.End);

                    if (startEvent != null && endEvent != null)
                        EventManager.ActiveChild?.AddEventLink(startEvent.GetUserFriendlyPath(),
                            endEvent.GetUserFriendlyPath());
                }
            }


            cpe.etbeg?.Refresh();
            cpe.etend?.Refresh();
            cpe.etmid?.Refresh();
        }

        /// <summary>
        /// Zips m_vKp with m_vPoints by index, so m_vPoints needs at least as many entries as
        /// m_vKp, then sorts the pairs by KP and splits them into two parallel lists.
        /// </summary>
        private void createvpvt(out List<EVector3D> vp, out List<Double> vt)
        {
            var l = this.m_Line_all.m_vKp.Select((t, i) => new Tuple<Double, EVector3D>(t, this.m_Line_all.m_vPoints[i]))
                .OrderBy(x => x.Item1)
                .ToList();

            vp = l.Select(x => x.Item2).ToList();
            vt = l.Select(x => x.Item1).ToList();
        }

        /// <summary>
        /// Covers a rejected run that reaches the last record, which handleStartAndEndRanges leaves
        /// out because no accepted record follows it. The gap runs from the KP of the last accepted
        /// record to the last KP; if no record is accepted, no gap is added.
        /// </summary>
        private void handleBadDataInend(Settings cpe, List<Double> vStartKp, List<Double> vEndKp)
        {
            // Are there bad data at the end
            if (this.m_Line_all.m_vMeta.Last().isAccepted() == false)
            {
                var l7 =
                    this.m_Line_all.m_vMeta
                        .Select((x, i) => new Tuple<MetaRecord, Int32>(x, i))
                        .LastOrDefault(x => x.Item1.isAccepted());
                if (l7 != null)
                {
                    this.HandleNewGap(this.m_Line_all.m_vKp[l7.Item2], this.m_Line_all.m_vKp.Last(), cpe, vStartKp, vEndKp);
                }
            }
        }

        /// <summary>
        /// For each rejected record, takes the KP just before it, or the first KP when the run
        /// starts at index 0, as the gap start and the next accepted record's KP as the end, then
        /// jumps i to that record. Example: flags T,F,F,T,T with KPs 0..4 give one gap from 0 to 3.
        /// </summary>
        private void handleStartAndEndRanges(Settings cpe, List<Double> vStartKp, List<Double> vEndKp)
        {
            for (int i = 0; i < (m_Line_all.m_vKp.Count - 1); i++)
            {
                // Verify that a span is not accepted
                if (m_Line_all.m_vMeta[i].isAccepted() == false)
                {
                    int i_back = i - 1;
                    if (i_back < 0)
                        i_back = 0;
                    var kp0 = m_Line_all.m_vKp[i_back];
                    int fix = -1;
                    for (int j = i + 1; j < m_Line_all.m_vKp.Count; j++)
                    {
                        if (m_Line_all.m_vMeta[j].isAccepted() == true)
                        {
                            fix = j;
                            i = j;
                            break;
                        }
                    }
                    if (fix < 0)
                        break;
                    this.HandleNewGap(kp0, m_Line_all.m_vKp[fix], cpe, vStartKp, vEndKp);
                }
            }
        }

        /// <summary>
        /// A gap is kept only if its span exceeds _MaxNoDataRange × 0.001, so with the default of
        /// 1.0 the span must be over 0.001. If a kept gap starts within
        /// _MinimumAllowedDistanceBetweenGaps × 0.001 of the last stored end, it extends that
        /// stored gap instead of being added. Example with the default of 0.5: a stored end at
        /// 3.0000 and a new gap from 3.0004 to 3.0100 move the stored end to 3.0100. Short gaps are
        /// dropped before this check, so they never bridge two other gaps.
        /// </summary>
        private void HandleNewGap(Double kpStart, Double kpEnd, Settings cpe, List<Double> vStartKp, List<Double> vEndKp)
        {
            // Check if the gap is large enough
            if (Math.Abs(kpEnd - kpStart) > cpe._MaxNoDataRange * 0.001)
            {
                // We found a new one
                var didAdjustLastEvent = false;

                // If we have at least one start
                // => Check if the start of the preceding event range is next to the current one
                if (vEndKp.Any() && Math.Abs(kpStart - vEndKp.Last()) < cpe._MinimumAllowedDistanceBetweenGaps * 0.001)
                {
                    // In this case update last
                    vEndKp.Remove(vEndKp.Last());
                    vEndKp.Add(kpEnd);
                    didAdjustLastEvent = true;
                }

                if (!didAdjustLastEvent)
                {
                    // Add to collections
                    vStartKp.Add(kpStart);
                    vEndKp.Add(kpEnd);
                }
            }
        }
    }
}
