/*
 * Turns a pipe's burial-status records into linked start/end point events for each stretch with
 * one chosen status. execute collects settings through a dialog, splits the pipe's records into
 * runs of equal status and keeps the runs that match. compute then optionally merges runs
 * separated by small gaps, handing each gap to the chosen HoleEventMaker, and optionally filters
 * out short, low or NA-affected runs. Finally it writes one linked start/end event pair per
 * remaining run. The merge and filter steps edit the shared spans list in place, so their order in
 * compute decides what the events cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    class CreateSpanEvents
    {
        /// <summary>
        /// Settings form that adds a pipe chooser above the shared event options; getError makes
        /// the form show "No pipe selected" while pipe is null.
        /// </summary>
        public class FindPipeEvents : FindEventsSettingsQ
        {
            public EPipeLine pipe;

            override public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Pipe", new string[] { "..." },
                    () => ObjectSelector.getLabel((ENMSelectable)pipe),
                    (int i) => ObjectSelector.select(ref pipe),
                    () => ObjectSelector.getSaveKey(pipe),
                    (s) => ObjectSelector.set(s, ref pipe), getError);

                base.ExposeGui(v);
            }

            string getError()
            {
                return (pipe != null) ? null : "No pipe selected";
            }
        }

        /// <summary>
        /// Options shared by the span searches: start and end event types, optional merging of
        /// nearby spans with a gap-event mode, and optional length, height and NA filters.
        /// Distances are in metres; mergeDistance_m and minLength_m default to 1 and minHeight_m to
        /// 0.
        /// </summary>
        public class FindEventsSettingsQ : SelroNor.AutoForm.Host
        {
            public Event.EventType etbeg;
            public Event.EventType etend;
            public bool combineCloseSpans;
            public bool filter;
            public double minHeight_m;
            public bool removeSpansWithInvalidRecords;

            public double mergeDistance_m = 1;
            public double minLength_m = 1;

            private HoleEventMaker emaker;

            private List<HoleEventMaker> makers;

            public FindEventsSettingsQ()
            {
                // The Mode combo offers exactly these three makers; the default is index 0,
                // NoEvents, so no gap events are made unless the user picks another mode.
                makers = new List<HoleEventMaker>(new HoleEventMaker[] {
                    new NoEvents(),
                    new EventInTheMiddle(),
                    new EventAtStartAndEnd() });
                emaker = makers[0];
            }

            virtual public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Start", new string[] { "..." },
                    () => ObjectSelector.getLabel(etbeg),
                    (int i) => ObjectSelector.select(ref etbeg),
                    () => ObjectSelector.getSaveKey(etbeg),
                    (s) => ObjectSelector.set(s, ref etbeg));

                v.StringButtonsReadOnly("End", new string[] { "..." },
                    () => ObjectSelector.getLabel(etend),
                    (int i) => ObjectSelector.select(ref etend),
                    () => ObjectSelector.getSaveKey(etend),
                    (s) => ObjectSelector.set(s, ref etend));

                v.Check("Combine", ref combineCloseSpans);
                // Merge options, including the selected mode's own controls, appear only while
                // Combine is ticked.
                if (combineCloseSpans)
                {
                    v.DoubleWithXYUnit("Closer than", ref mergeDistance_m, 1, mergeDistance_m > 0 ? null : "Value must be positive");
                    v.Combo("Mode", ref emaker, makers, (k) => k.asString());
                    emaker.ExposeGui(v);
                }

                v.Check("Filter", ref filter);
                if (filter)
                {
                    v.DoubleWithXYUnit("Minimum length", ref minLength_m);
                    v.DoubleWithXYUnit("Minimum height", ref minHeight_m);
                    v.Check("Remove ranges that have N/A nodes", ref removeSpansWithInvalidRecords, false);
                }
            }

            public HoleEventMaker getHoleEventMaker()
            {
                return emaker;
            }
        }

        /// <summary>
        /// A gap closed by merging, given as the kp where one span ends and the kp where the next
        /// one starts.
        /// </summary>
        public class Span
        {
            public double kpmin;
            public double kpmax;

            public Span(double kpmin, double kpmax)
            {
                this.kpmin = kpmin;
                this.kpmax = kpmax;
            }
        }

        /// <summary>
        /// A run of consecutive records with one status. length_m treats kp as kilometres, so 0.120
        /// to 0.125 gives 5 m. height_cm is the largest record height in the run, and heightPos_kp
        /// is the kp where that height first occurs.
        /// </summary>
        public class StatusSpan
        {
            public double kpbeg;
            public double kpend;
            public double height_cm;
            public double heightPos_kp;
            public EPipeLine.BurialStatus status;

            public StatusSpan(double kpbeg, double kpend, double height_cm, double heightPos_kp, EPipeLine.BurialStatus status)
            {
                this.kpbeg = kpbeg;
                this.kpend = kpend;
                this.height_cm = height_cm;
                this.status = status;
                this.heightPos_kp = heightPos_kp;
            }

            internal double length_m { get { return (kpend - kpbeg) * 1000; } }
            internal double height_m { get { return height_cm * 0.01; } }
        }

        /// <summary>
        /// Strategy for marking the gaps that merging closes: start is called once with the run's
        /// EventMaker, then add once per gap.
        /// </summary>
        public abstract class HoleEventMaker
        {
            public abstract void start(EventMaker em);
            public abstract void add(Span span);
            public abstract string asString();
            public abstract void ExposeGui(SelroNor.AutoControl.Handler v);
        }

        /// <summary>
        /// Mode that makes nothing for gaps.
        /// </summary>
        private class NoEvents : HoleEventMaker
        {
            public override void start(EventMaker em)
            {

            }
            public override void add(Span span)
            {

            }
            public override string asString()
            {
                return "None";
            }
            public override void ExposeGui(SelroNor.AutoControl.Handler v)
            {

            }
        }

        private class EventInTheMiddle : HoleEventMaker
        {
            private Event.EventType etbeg;

            public EventInTheMiddle()
            {
            }

            /// <summary>
            /// Asks em for the event type, passing the user's earlier choice and "Touchdown" as the
            /// default name.
            /// </summary>
            public override void start(EventMaker em)
            {
                etbeg = em.getEventType(etbeg, "Touchdown",
                "[" + Event.DynamicEventData.DynamicEventTypes.Level1 + "]");
            }
            public override void add(Span span)
            {
                // A gap from kp 1.2000 to 1.2008 gets one event at kp 1.2004, placed through
                // KpToPosition and then recalculated against the pipe.
                double kp_mid = (span.kpmin + span.kpmax) / 2;
                Alvetro.Common.MGeometry.EVector3D pos_mid = GlobalSingleton.DataModel.KpToPosition(kp_mid);
                Event.PointEvent ee = new Event.PointEvent(etbeg.GetName(), pos_mid);
                ee.RecalcPosition(Event.EventRelocation.BasedOn.Pipe, null, null, true);
                ee.AddDynamicValue(Event.DynamicEventData.DynamicEventTypes.KP);
                etbeg.AddEvent(ee, false, true);
            }
            public override string asString()
            {
                return "Middle";
            }
            public override void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Event type", new string[] { "..." },
                () => ObjectSelector.getLabel(etbeg),
                (int i) => ObjectSelector.select(ref etbeg));
            }
        }

        private class EventAtStartAndEnd : HoleEventMaker
        {
            private Event.EventType etbeg;
            private Event.EventType etend;
            private Event.EventCollection collection;

            public EventAtStartAndEnd()
            {
            }

            public override void start(EventMaker em)
            {
                etbeg = em.getEventType(etbeg, "Touchdown Start",
                "[" + Event.DynamicEventData.DynamicEventTypes.Level1 + "]");

                etend = em.getEventType(etend, "Touchdown End",
                "[" + Event.DynamicEventData.DynamicEventTypes.Level1 + "]");

                // The link between each start/end pair is registered in the collection that owns
                // the start type.
                collection = etbeg.getParent<Event.EventCollection>();
            }
            /// <summary>
            /// Puts one event at each end of the gap and links them as Start and End of each other.
            /// </summary>
            public override void add(Span span)
            {
                double kpbeg = span.kpmin;
                Alvetro.Common.MGeometry.EVector3D posbeg = GlobalSingleton.DataModel.KpToPosition(kpbeg);
                Event.PointEvent eebeg = new Event.PointEvent(etbeg.GetName(), posbeg);
                eebeg.RecalcPosition(Event.EventRelocation.BasedOn.Pipe, null, null, true);
                eebeg.AddDynamicValue(Event.DynamicEventData.DynamicEventTypes.KP);
                etbeg.AddEvent(eebeg, false, true);

                double kpend = span.kpmax;
                Alvetro.Common.MGeometry.EVector3D posend = GlobalSingleton.DataModel.KpToPosition(kpend);
                Event.PointEvent eeend = new Event.PointEvent(etend.GetName(), posend);
                eeend.RecalcPosition(Event.EventRelocation.BasedOn.Pipe, null, null, true);
                eeend.AddDynamicValue(Event.DynamicEventData.DynamicEventTypes.KP);
                etend.AddEvent(eeend, false, true);

                eebeg.AddDynamicValue(Event.DynamicEventData.DynamicEventTypes.KP);
                eeend.AddDynamicValue(Event.DynamicEventData.DynamicEventTypes.KP);

                eebeg.LinkEvent(eeend, Event.Event.LinkType.Start, true);
                eeend.LinkEvent(eebeg, Event.Event.LinkType.End, true);

                collection.AddEventLink(eebeg.GetUserFriendlyPath(), eeend.GetUserFriendlyPath());
            }
            public override string asString()
            {
                return "Start and end";
            }
            public override void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Start|0", new string[] { "..." },
                () => ObjectSelector.getLabel(etbeg),
                (int i) => ObjectSelector.select(ref etbeg));
                v.StringButtonsReadOnly("End|1", new string[] { "..." },
                () => ObjectSelector.getLabel(etend),
                (int i) => ObjectSelector.select(ref etend));

            }
        }

        private FindPipeEvents settings;
        private string annotation;
        private List<StatusSpan> spans;
        EventMaker em;

        /// <summary>
        /// Shared by the burial and freespan commands; nothing changes if the dialog is cancelled.
        /// The pipe taken from the dialog result (s.pipe) is used, so a pipe chosen in the form
        /// replaces the pipe argument.
        /// </summary>
        public static void execute(string caption, EPipeLine pipe, string name, string annotaion, EPipeLine.BurialStatus status)
        {
            FindPipeEvents s = getEventSettings(caption, pipe);
            if (s == null)
            {
                return;
            }

            List<StatusSpan> statusSpans = getStatusSpans(s.pipe, status);
            CreateSpanEvents sse = new CreateSpanEvents(s, name, annotaion, statusSpans);
            sse.compute();
        }

        public CreateSpanEvents(FindPipeEvents settings, string defaultCollectionName, string annotation, List<StatusSpan> spans)
        {
            this.settings = settings;
            this.spans = spans;
            this.annotation = annotation;

            em = new EventMaker(defaultCollectionName);
        }

        public void compute()
        {
            // Types are resolved first, so the user's start/end choices, or the defaults "Start"
            // and "End", exist before any events are added.
            Event.EventType ebeg = em.getEventType(settings.etbeg, "Start",
                "[" + Event.DynamicEventData.DynamicEventTypes.Level1 + "]");
            Event.EventType eend = em.getEventType(settings.etend, "End",
                "[" + Event.DynamicEventData.DynamicEventTypes.Level1 + "]");

            // Merging runs before filtering, so the minimum length and height are tested on merged
            // spans. Gap events are made for every gap, including gaps inside spans that are
            // filtered out later.
            if (settings.combineCloseSpans)
            {
                List<Span> holes;
                joinCloseRanges(spans, settings.mergeDistance_m, out holes);
                createEventsForHoles(settings, holes);
            }

            if (settings.filter)
            {
                removeSpansThatAreTooSmall(settings.minLength_m, settings.minHeight_m);

                if (settings.removeSpansWithInvalidRecords)
                {
                    removeSpansWithInvalidPipeRecords();
                }
            }

            createStartAndEndEvents(ebeg, eend);
        }

        /// <summary>
        /// Returns null when the eventing feature check fails or the user cancels; otherwise it
        /// repeats the dialog until a pipe is set.
        /// </summary>
        public static FindPipeEvents getEventSettings(string task, EPipeLine pipe)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EventingNewEvent))
            {
                return null;
            }

            FindPipeEvents settings = new FindPipeEvents();
            settings.pipe = pipe;

            for (; ; )
            {
                SelroNor.AutoForm af = new SelroNor.AutoForm(settings, task, 300, true, null, null, 600);
                if (!af.ShowDialog(GlobalSingleton.MF))
                {
                    return null;
                }
                if (settings.pipe != null)
                {
                    break;
                }
                // Button index 1 is Cancel. Any other answer reopens the dialog with the same
                // settings object, so earlier inputs are kept.
                string txt = "Retry|Cancel";
                int retAbort = Alvetro.Utils.EMessageBox.Show("No pipe selected", task, txt, Alvetro.Utils.MessageIcon.StopSign_14x14);
                if (retAbort == 1)
                {
                    return null;
                }
            }
            return settings;
        }

        /// <summary>
        /// With no pipelines it reports an error and returns null, and with exactly one it returns
        /// that pipeline without asking. Otherwise the user chooses, and the result of that prompt
        /// is returned as it is.
        /// </summary>
        public static EPipeLine getPipeFromUser(string task)
        {

            List<EPipeLine> pipelines = GlobalSingleton.DataModel.getSelectables<EPipeLine>();

            if (pipelines.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError("No pipelines in project", task);
                return null;
            }

            if (pipelines.Count == 1)
            {
                return pipelines[0];
            }

            return GlobalSingleton.DataModel.getSelectableFromUser<EPipeLine>(task, GlobalSingleton.MF, null);
        }

        /// <summary>
        /// All records are split into runs before the status filter, so runs of other statuses
        /// still separate matching runs from each other.
        /// </summary>
        private static List<StatusSpan> getStatusSpans(EPipeLine pipe, EPipeLine.BurialStatus spanStatus)
        {
            List<EPipeLine.BurialStatusRecord> heightRecords =
                pipe.GetEventData(0.01, pipe.m_Children.OfType<EFlagLine>(), 0, 0);

            List<StatusSpan> spans = findSpans(heightRecords);

            return spans.Where(o => o.status == spanStatus).ToList();
        }

        /// <summary>
        /// Walks the records in order and closes a run whenever the status changes, ending it at
        /// the previous record's kp. Example: kp 0.00 Covered 5 cm, 0.01 Covered 8 cm, 0.02
        /// Freespan 3 cm, 0.03 Freespan 6 cm gives Covered 0.00–0.01 with height 8 at 0.01, and
        /// Freespan 0.02–0.03 with height 6 at 0.03. Empty input gives an empty list.
        /// </summary>
        private static List<StatusSpan> findSpans(List<EPipeLine.BurialStatusRecord> heightRecords)
        {
            var spans = new List<CreateSpanEvents.StatusSpan>();
            if (heightRecords.Count == 0)
            {
                return spans;
            }

            double kpbeg = heightRecords.First().kp;
            // MinValue makes the first record's height win the first Math.Max, which also sets
            // heightPos_kp to that record's kp.
            double height_cm = double.MinValue;
            double heightPos_kp = 0;
            var status = heightRecords.First().status;

            int m = heightRecords.Count;
            for (int i = 0; i < m; i++)
            {
                if (status != heightRecords[i].status)
                {
                    spans.Add(new StatusSpan(kpbeg, heightRecords[i - 1].kp, height_cm, heightPos_kp, heightRecords[i - 1].status));
                    status = heightRecords[i].status;
                    kpbeg = heightRecords[i].kp;
                    height_cm = heightRecords[i].height_cm;
                    heightPos_kp = heightRecords[i].kp;
                }

                double currentHeight = height_cm;
                height_cm = Math.Max(heightRecords[i].height_cm, height_cm);
                // The position moves only on a strictly higher value, so when two peaks are equal
                // the first one's kp is kept.
                if (currentHeight != height_cm)
                {
                    heightPos_kp = heightRecords[i].kp;
                }
            }

            // No status change follows the last run, so it is closed here.
            spans.Add(new StatusSpan(kpbeg, heightRecords.Last().kp, height_cm, heightPos_kp, heightRecords.Last().status));

            return spans;
        }

        /// <summary>
        /// Merges neighbours whose gap, converted from kp to metres, is at most mergeDistance_m,
        /// and records each gap. Example: one span ends at 1.2000 and the next starts at 1.2008, a
        /// 0.8 m gap. With a 1 m limit the first span extends to the next one's end and takes its
        /// height if higher, and the next span is removed. i does not advance, so the grown span is
        /// compared with the following one. Spans that touch or overlap give a zero or negative gap
        /// and are merged too.
        /// </summary>
        private void joinCloseRanges(List<StatusSpan> statusSpans, double mergeDistance_m, out List<Span> touchDownSpans)
        {
            touchDownSpans = new List<Span>();

            int i = 0;
            while (i + 1 < statusSpans.Count)
            {
                var current = statusSpans[i];
                var next = statusSpans[i + 1];

                double currentEnd = current.kpend;
                double nextStart = next.kpbeg;
                double dist = (nextStart - currentEnd) * 1000;
                if (dist <= mergeDistance_m)
                {
                    touchDownSpans.Add(new Span(currentEnd, nextStart));

                    current.kpend = next.kpend;
                    if (next.height_cm > current.height_cm)
                    {
                        current.height_cm = next.height_cm;
                        current.heightPos_kp = next.heightPos_kp;
                    }

                    statusSpans.RemoveAt(i + 1);
                }
                else
                {
                    i++;
                }
            }
        }

        private void createEventsForHoles(FindPipeEvents settings, List<Span> holes)
        {
            HoleEventMaker heb = settings.getHoleEventMaker();
            // start runs once, before any gap is added.
            heb.start(em);
            foreach (Span span in holes)
            {
                heb.add(span);
            }
        }

        /// <summary>
        /// Writes one Start and one End event per span and links them with the kp length, the
        /// height in metres and the peak kp. It tags both events with the pipe source property and
        /// records the link in the collection that owns the start type. Event window updates are
        /// switched off during the loop and back on after it.
        /// </summary>
        private void createStartAndEndEvents(Event.EventType ebeg, Event.EventType eend)
        {
            Event.EventCollection collection = ebeg.getParent<Event.EventCollection>();
            ProjectTree.EventManager.UpdateEventWindow = false;
            foreach (StatusSpan span in spans)
            {
                Event.PointEvent eventBeg = new Event.PointEvent(ebeg.GetName(), GlobalSingleton.DataModel.KpToPosition(span.kpbeg));
                Event.PointEvent eventEnd = new Event.PointEvent(eend.GetName(), GlobalSingleton.DataModel.KpToPosition(span.kpend));

                ebeg.AddChildNoLog(eventBeg);
                eend.AddChildNoLog(eventEnd);

                eventBeg.RecalcPosition(Event.EventRelocation.BasedOn.Pipe, null, null, true);
                eventEnd.RecalcPosition(Event.EventRelocation.BasedOn.Pipe, null, null, true);

                Event.EventCollection.AddNaviModelStaticProperties(eventBeg);
                Event.EventCollection.AddNaviModelStaticProperties(eventEnd);

                eventBeg.AddDynamicValue(Event.DynamicEventData.DynamicEventTypes.KP);
                eventEnd.AddDynamicValue(Event.DynamicEventData.DynamicEventTypes.KP);

                Event.Event.Link(eventBeg, eventEnd, (Math.Abs(span.kpend - span.kpbeg)), span.height_m, span.heightPos_kp);
                eventBeg.AddStaticValue(Event.EventLibraryInfomation.StaticPropertySourceName, Event.SourceLibrary.SourcePropertyPipeName);
                eventEnd.AddStaticValue(Event.EventLibraryInfomation.StaticPropertySourceName, Event.SourceLibrary.SourcePropertyPipeName);

                collection.AddEventLink(eventBeg.GetUserFriendlyPath(), eventEnd.GetUserFriendlyPath());
            }
            ProjectTree.EventManager.UpdateEventWindow = true;

        }

        /// <summary>
        /// RemoveAt(i--) steps back, so the element shifted into slot i is checked next. With the
        /// defaults, a 0.6 m span (0.5000 to 0.5006) is dropped, while a height of 0 passes
        /// minHeight_m 0.
        /// </summary>
        private void removeSpansThatAreTooSmall(double minlen_m, double minheight_m)
        {
            for (int i = 0; i < spans.Count; i++)
            {
                if (spans[i].height_m < minheight_m)
                {
                    spans.RemoveAt(i--);
                    continue;
                }

                if (spans[i].length_m < minlen_m)
                {
                    spans.RemoveAt(i--);
                    continue;
                }
            }
        }

        /// <summary>
        /// For each pipe record of quality "NA", removes every span whose kp range, ends included,
        /// contains that record's kp; j-- keeps the index on the span that moved into the removed
        /// slot.
        /// </summary>
        private void removeSpansWithInvalidPipeRecords()
        {
            int N = settings.pipe.numberOfRecords;
            for (int i = 0; i < N; i++)
            {
                if (settings.pipe.getQualityAt(i) == "NA")
                {
                    double kp = settings.pipe.getKpAt(i);

                    for (int j = 0; j < spans.Count; j++)
                    {
                        if (spans[j].kpbeg <= kp && kp <= spans[j].kpend)
                        {
                            spans.RemoveAt(j--);
                        }
                    }
                }
            }
        }
    }
}
