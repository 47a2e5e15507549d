/*
 * Compares a comparison polyline against a reference polyline after the user picks both, plus
 * limits and event types, in a modal settings dialog. The reference is sampled at fixed spacing.
 * At each sample both lines are cut by a plane transverse to the reference, and the offsets
 * between the first hits are recorded against distance along the reference. Offsets are turned
 * into a percentage of the sample's Z value, and stretches at or above the limit become Start/End
 * point event pairs. A graph node for the reference, with a child graph for the comparison line,
 * is then added to the views. The dialog wrapper writes Settings; the event steps read it and fill
 * in any event types left unset.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Event.Tools
{
    public static class CompareLines
    {
        /// <summary>
        /// Cancelling the modal dialog over the main form returns before any geometry or event work
        /// is done.
        /// </summary>
        public static void Compare()
        {
            var settings = new Settings();
            if (!new AutoForm(new SettingsWrap(settings), "Compare Lines").ShowDialog(GlobalSingleton.MF))
                return;            

            CreateEventsAndGraph(settings);
        }

        static void CreateEventsAndGraph(Settings settings)
        {
            string msgCaption = "Compare lines";

            //Get and validate reference line
            var points = settings.lineref.getPolylines().getPoints();
            // A polyline needs at least two points to have a length to sample along.
            if (points.Count < 2)
            {
                Alvetro.Utils.EMessageBox.ShowError("Reference line must have 2 or more points", msgCaption);
                return;
            }

            {
                ENMSelectable linecom = settings.linecom;
                // A missing comparison line ends the command without any message, unlike a short
                // reference line.
                if (linecom == null)
                    return;

                //Get and validate comparison line
                var pcoms = linecom.getPolylines().getPoints();
                if (pcoms.Count < 2)
                {
                    Alvetro.Utils.EMessageBox.ShowWarning("Comparison line must have 2 or more points. Line " + linecom.EModel.Name + " will be skipped.", msgCaption);
                    return;
                }

                //Resample reference line
                var pos = new List<EVector3D>();
                var vt = new List<double>();
                // dal.Last() serves as the reference line's total length. For a length of 12.34
                // this gives nresample = 123 and a step of 12.34 / 122, so the first sample sits
                // at 0 and the last at the full length.
                double distresample = 0.1;//m
                var dal = Geometry.calculateDal(points);
                int nresample = (int)(dal.Last() / distresample);
                for (int i = 0; i < nresample; i++)
                {
                    double t = i * dal.Last() / (nresample - 1);
                    vt.Add(t);
                    // Sample positions are kept at 100 times the source coordinates, the same
                    // scale as the two polylines built below. Offsets are multiplied by 0.01
                    // afterwards to return to source units.
                    pos.Add(Geometry.PointAlongLine(points, dal, t) * 100);
                }

                //Calc graph and event init
                var graphh = new List<EVector2D>();
                var graphv = new List<EVector2D>();
                var graphd = new List<EVector2D>();
                var eprh = new EPolyline3D(Geometry.scale(points, 100), 0.01);
                var eprv = new EPolyline3D(Geometry.scale(pcoms, 100), 0.01);

                var extrapos0 = new List<EVector3D>();
                var extrapos1 = new List<EVector3D>();
                var extrareft = new List<double>();

                // Samples without a plane or without hits on both lines are skipped. The graph
                // lists and the extra lists therefore stay aligned with each other but can be
                // shorter than vt.
                for (int i = 0; i < vt.Count; i++)
                {
                    //Orthoganl tranverse poistion plane
                    EPlane plane = Geometry.getPolylinePlane(pos, i);
                    if (plane == null)
                        continue;

                    //Vertical halfplane
                    EVector3D up = new EVector3D(0, 0, 1);
                    // The plane normal runs along the reference, so crossing it with vertical
                    // gives the horizontal direction across the track; h is the signed sideways
                    // offset along it.
                    EVector3D na = plane.m_N.cross(up);

                    var postrackh = new List<EVector3D>();
                    var postrackv = new List<EVector3D>();
                    eprh.PlaneIntersections(plane, postrackh);
                    eprv.PlaneIntersections(plane, postrackv);

                    if (postrackh.Count == 0 || postrackv.Count == 0)
                        continue;

                    // Only the first intersection of each line is used; any further crossings of
                    // the same plane are ignored.
                    var p0 = postrackh[0];
                    var p1 = postrackv[0];

                    extrapos0.Add(p0);
                    extrapos1.Add(p1);
                    extrareft.Add(vt[i]);

                    double h = na.dot(p1 - p0);
                    double v = up.dot(p1 - p0);
                    double d = p0.Distance(p1);

                    h *= 0.01;
                    v *= 0.01;
                    d *= 0.01;

                    // In each graph point, x is the distance along the reference and y is the
                    // offset in source units.
                    graphh.Add(new EVector2D(vt[i], h));
                    graphv.Add(new EVector2D(vt[i], v));
                    graphd.Add(new EVector2D(vt[i], d));
                }

                if (graphd.Count == 0)
                {
                    Alvetro.Utils.EMessageBox.ShowWarning("Couldn't calculate any distances between the reference line " + settings.lineref.EModel.Name + " and comparison line " + linecom.EModel.Name, msgCaption);
                    return;
                }

                // Only the horizontal and vertical graphs drive events; graphd is only checked for
                // being empty. extrapos1 holds the comparison-line hits at 100 scale, and the
                // comparison line's end points are scaled to match.
                var nmgraph = CreateEventsOnSignificantDifferences(new EventingInfo(linecom.EModel.Name, settings, graphh, graphv, extrapos1, extrareft, pcoms.First() * 100, pcoms.Last() * 100));

                Views views = GlobalSingleton.DataModel.GetViews();

                // The graph node takes the unique name that initEventTypes produced, so the graph
                // and its event folder share a name.
                var alGraph = new AlongLineGraphNode(settings.lineref);
                alGraph.EModel.Name = nmgraph;
                DccGraph ref0 = new DccGraph(linecom, DccGraph.eDistanceMethod.H);
                alGraph.AddChild(ref0);
                views.AddChild(alGraph);
            }
        }

        static string CreateEventsOnSignificantDifferences(EventingInfo evInfo)
        {
            // initEventTypes must run first, because createEvents uses the event types it fills in
            // when they were left unset.
            string nmgraph = evInfo.settings.initEventTypes();

            if (evInfo.settings.createHorizontal)
            {
                createEvents(evInfo.graphh, evInfo.vt, evInfo.vpos, evInfo.settings.percentageh, evInfo.settings.etbegh, evInfo.settings.etendh, evInfo.pbeg, evInfo.pend);
            }


            if (evInfo.settings.createVertical)
            {
                createEvents(evInfo.graphv, evInfo.vt, evInfo.vpos, evInfo.settings.percentagev, evInfo.settings.etbegv, evInfo.settings.etendv, evInfo.pbeg, evInfo.pend);
            }

            return nmgraph;
        }

        /// <summary>
        /// vpos holds points at 100 scale, keyed by the distances in vt, and limit is compared
        /// directly with the percentages computed below.
        /// </summary>
        static void createEvents(List<EVector2D> graph, List<double> vt, List<EVector3D> vpos, double limit, EventType typebeg, EventType typeend, EVector3D pbeg, EVector3D pend)
        {
            typebeg.m_EventGui.SymbolColor = Alvetro.Utils.CoreColors.Green;
            typeend.m_EventGui.SymbolColor = Alvetro.Utils.CoreColors.Red;

            typebeg.AddDynamicValue("Annotation", "Start");
            typeend.AddDynamicValue("Annotation", "End");

            List<double> vdist = new List<double>();
            for (int i = 0; i < graph.Count; i++)
            {
                // The comparison-line point at this distance is interpolated and scaled back to
                // source units, so that its Z value can serve as the divisor.
                EVector3D pos = Geometry.PointAlongLine(vpos, vt, graph[i].x);
                pos.Scale(0.01);

                double d = Math.Abs(graph[i].y);
                // The offset is expressed as a percentage of Z: an offset of 0.3 at Z = 6 gives 5.
                vdist.Add(100 * d / pos.Z);
            }

            EVector3D iv = null;
            // iv holds the start of the current stretch at or above the limit. A value equal to
            // the limit counts as exceeding.
            for (int i = 1; i < vdist.Count; i++)
            {
                double d0 = vdist[i - 1];
                double d1 = vdist[i];

                bool pass00 = d0 < limit;
                bool pass11 = d1 < limit;
                bool faile00 = !pass00;
                bool faile11 = !pass11;

                if (pass00 && faile11)
                {
                    // One value is below the limit and the other is not, so d1 differs from d0.
                    // With d0 = 4, d1 = 6 and limit 5, lambda is 0.5, putting the start midway
                    // between the two samples.
                    double lambda = (limit - d0) / (d1 - d0);
                    EVector3D p0 = vpos[i - 1];
                    iv = (vpos[i] - p0) * lambda + p0;
                }
                else if (faile00 && pass11) //Seg[i0] is the last one for the part where distance is over the limits
                {
                    double lambda = (limit - d0) / (d1 - d0);
                    EVector3D p0 = vpos[i - 1];
                    EVector3D p1 = (vpos[i] - p0) * lambda + p0;
                    // A stretch that is already over the limit at the first sample has no recorded
                    // start, so it begins at the comparison line's first point.
                    if (iv == null)
                        iv = pbeg;

                    // Points are brought back from 100 scale before the events are created.
                    AddPairEvent(iv * 0.01, p1 * 0.01, typebeg, typeend);

                    iv = null;
                }
            }
            // A stretch still open after the last sample is closed at the comparison line's last
            // point.
            if (iv != null)
                AddPairEvent(iv * 0.01, pend * 0.01, typebeg, typeend);
        }

        /// <summary>
        /// Each exceedance becomes two events: Start under the begin type and End under the end
        /// type.
        /// </summary>
        static void AddPairEvent(EVector3D p0, EVector3D p1, EventType typebeg, EventType typeend)
        {
            PointEvent e0 = new PointEvent("Start", p0);
            PointEvent e1 = new PointEvent("End", p1);
            typebeg.AddEvent(e0, true, true);
            typeend.AddEvent(e1, true, true);
        }

        /// <summary>
        /// Maps Settings fields onto AutoForm controls. The last lambda on each line selector
        /// returns a prompt while no line is chosen, and null once one is.
        /// </summary>
        class SettingsWrap : AutoForm.Host
        {
            Settings settings;
            public SettingsWrap(Settings settings) { this.settings = settings; }
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Reference", new string[] { "..." }, () => (ObjectSelector.getLabel(settings.lineref)), (i) => { ObjectSelector.selectLine(ref settings.lineref); }, () => (ObjectSelector.getSaveKey(settings.lineref)), (s) => ObjectSelector.set(s, ref settings.lineref), 
                    () => (settings.lineref != null ? null : "Please select a reference line"));
                v.StringButtonsReadOnly("Comparison", new string[] { "..." }, () => (ObjectSelector.getLabel(settings.linecom)), (i) => { ObjectSelector.selectLine(ref settings.linecom); }, () => (ObjectSelector.getSaveKey(settings.linecom)), (s) => ObjectSelector.set(s, ref settings.linecom), 
                    () => (settings.linecom != null ? null : "Please select a comparison line"));
                v.Check("Horizontal", ref settings.createHorizontal);
                // The limit and event-type pickers for a direction appear only while that
                // direction's box is checked.
                if (settings.createHorizontal)
                {
                    v.Double("Waterdepth|1", ref settings.percentageh, "%", 1);
                    v.StringButtonsReadOnly("Start|1", new string[] { "..." }, () => (ObjectSelector.getLabel(settings.etbegh)), (i) => { ObjectSelector.select(ref settings.etbegh);}, () => (ObjectSelector.getSaveKey(settings.etbegh)), (s) => ObjectSelector.set(s, ref settings.etbegh));
                    v.StringButtonsReadOnly("End|1", new string[] { "..." }, () => (ObjectSelector.getLabel(settings.etendh)), (i) => { ObjectSelector.select(ref settings.etendh); }, () => (ObjectSelector.getSaveKey(settings.etendh)), (s) => ObjectSelector.set(s, ref settings.etendh));
                }
                v.Check("Vertical", ref settings.createVertical);
                if (settings.createVertical)
                {
                    v.Double("Waterdepth|2", ref settings.percentagev, "%", 1);
                    v.StringButtonsReadOnly("Start|2", new string[] { "..." }, () => (ObjectSelector.getLabel(settings.etbegv)), (i) => { ObjectSelector.select(ref settings.etbegv); }, () => (ObjectSelector.getSaveKey(settings.etbegv)), (s) => ObjectSelector.set(s, ref settings.etbegv));
                    v.StringButtonsReadOnly("End|2", new string[] { "..." }, () => (ObjectSelector.getLabel(settings.etendv)), (i) => { ObjectSelector.select(ref settings.etendv); }, () => (ObjectSelector.getSaveKey(settings.etendv)), (s) => ObjectSelector.set(s, ref settings.etendv));
                }
            }
        }

        class Settings
        {
            /// <summary>
            /// The default limits are 0.05 and 0.01 in the same percentage units that createEvents
            /// compares against.
            /// </summary>
            public bool createHorizontal = true;
            public bool createVertical = true;
            public double percentageh = 0.05f;
            public double percentagev = 0.01f;
            public List<string> lineNames = new List<string>();
            public ENMSelectable lineref;
            public ENMSelectable linecom;


            public EventType etbegh;
            public EventType etendh;
            public EventType etbegv;
            public EventType etendv;

            /// <summary>
            /// Asks the event manager for a unique child name, then creates event type paths under
            /// it only for the enabled directions whose types are still null. Types the user picked
            /// are kept as they are.
            /// </summary>
            internal string initEventTypes()
            {
                var em = GlobalSingleton.DataModel.GetEventManager(true);
                string nmgraph = em.getUniqueChildName("Compare lines");
                if (createHorizontal)
                {
                    if (etbegh == null)
                        etbegh = em.CreateEventTypePath(nmgraph + "/Horizontal/Start");
                    if (etendh == null)
                        etendh = em.CreateEventTypePath(nmgraph + "/Horizontal/End");
                }
                if (createVertical)
                {
                    if (etbegv == null)
                        etbegv = em.CreateEventTypePath(nmgraph + "/Vertical/Start");
                    if (etendv == null)
                        etendv = em.CreateEventTypePath(nmgraph + "/Vertical/End");
                }

                return nmgraph;
            }
        }

        /// <summary>
        /// Bundles everything the event step needs; vpos and vt are the comparison hits and their
        /// distances along the reference.
        /// </summary>
        class EventingInfo
        {
            public string comparisonLineName;
            public Settings settings;
            public List<EVector2D> graphh;
            public List<EVector2D> graphv;
            public List<EVector3D> vpos;
            public List<double> vt;
            public EVector3D pbeg;
            public EVector3D pend;

            public EventingInfo(string comparisonLineName, Settings settings, List<EVector2D> graphh, List<EVector2D> graphv, List<EVector3D> vpos, List<double> vt, EVector3D pbeg, EVector3D pend)
            {
                this.comparisonLineName = comparisonLineName;
                this.settings = settings;
                this.graphh = graphh;
                this.graphv = graphv;
                this.vpos = vpos;
                this.vt = vt;
                this.pbeg = pbeg;
                this.pend = pend;
            }
        }
    }
}
