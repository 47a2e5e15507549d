/*
 * Keeps a time-ordered list of track records and mirrors it into a 3D polyline, a bounding box and
 * a sorted kp sample table, then serves drawing, mouse touching, hover text, context menu, kp-axis
 * strips and roll/pitch/heading graphs from that state. Any edit to m_vNavRecords must be followed
 * by NavRecordsUpdated, which rebuilds the polyline and box and then calls BuildKpTimeTable.
 * GetMouseTouchPoint lets the polyline record a touch index and fraction, and getTouchRecord,
 * drawCursorText and OnMouseUp later read that shared touch state. Record coordinates are scaled
 * by 0.01 wherever they are handed to kp or metre-based code, and by 100 on the way back.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using static NaviModel.EProfile;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using NaviModel.Runline;

namespace NaviModel{
    public class TrackLine: ENMSelectable
        , GraphHost
    {
        /// <summary>
        /// Kp of the first and last record, set by BuildKpTimeTable only when a kp provider exists,
        /// and drawn as the "Track" strip range.
        /// </summary>
        private double kpBegin;
        private double kpEnd;

        /// <summary>
        /// Binary searches in colorByVideo and the first/last time reads in getTimeRange assume
        /// this list is sorted by time.
        /// </summary>
        public List<TrackRecord> m_vNavRecords = new List<TrackRecord>();
        public EPolyline3D m_Polyline3D = new EPolyline3D(1);
        /// <summary>
        /// Rebuilds the polyline and bounding box from scratch with one polyline point per record,
        /// so point index i matches record index i, which colorByVideo and the touch code rely on.
        /// </summary>
        internal void NavRecordsUpdated(){
            m_Polyline3D.Clear();
            m_bb.Reset();
            foreach(TrackRecord p in m_vNavRecords){
                m_bb.Add(p.x, p.y, p.z);
                m_Polyline3D.Add(p);
            }
            // Each point's attribute is its record time as Unix time, in record order.
            m_Polyline3D.m_aAttributeArray=m_vNavRecords.Select(k => k.time.ToUnixTime()).ToList();
            m_Polyline3D.SetResolution(0.01);
            m_Polyline3D.Update();
            // Runs last so the kp table sees the refreshed records.
            BuildKpTimeTable();
        }

        /// <summary>
        /// Colours the record ranges covered by each video file and uses noVideoColor everywhere
        /// else. Colouring alternates between hasVideoColor and DarkCyan, so neighbouring videos
        /// stay apart; n counts only the videos that actually coloured something.
        /// </summary>
        internal void colorByVideo(System.Drawing.Color hasVideoColor, System.Drawing.Color noVideoColor){
            var otherColor=System.Drawing.Color.DarkCyan.ToArgb();
            var useColor=hasVideoColor.ToArgb();
            m_Polyline3D.SetupColorArray(noVideoColor.ToArgb());

            IComparer<TrackRecord> sorter=new TrackRecord.TimeSorter();
            var n=0;
            foreach(var vv in ProjectTree.VideoManager.GetVideoFiles()){
                var ss=new TrackRecord();
                ss.time=vv.StartTime;
                // The search needs time-sorted records; a negative result is turned into the
                // insertion index. Example: record times 0..9 and a video from 2.5 to 5 give ssi 3
                // and eei 5, so indices 3 and 4 are coloured.
                var ssi=m_vNavRecords.BinarySearch(ss, sorter);
                if(ssi<0){
                    ssi=~ssi;
                }
                // A video that starts after the last record is skipped.
                if(ssi<m_vNavRecords.Count){
                    var ee=new TrackRecord();
                    ee.time=vv.EndTime;
                    var eei=m_vNavRecords.BinarySearch(ee, sorter);
                    if(eei<0){
                        eei=~eei;
                    }
                    // An end index of 0 means the video ends at or before the first record, so it
                    // colours nothing.
                    if(0!=eei){
                        // The end is clamped to Count-1 because the loop stops before eei, so the
                        // last record itself is not coloured.
                        if(eei>=m_vNavRecords.Count){
                            eei=m_vNavRecords.Count;
                            eei--;
                        }
                        if(ssi<0){
                            ssi=0;
                        }
                        for(var i=ssi; i<eei; i++){
                            if(0==(n%2)){
                                m_Polyline3D.m_aPointColors[i]=useColor;
                            }else{
                                m_Polyline3D.m_aPointColors[i]=otherColor;
                            }
                        }
                        n++;
                    }
                }
            }
            m_Polyline3D.Update();
        }

        /// <summary>
        /// Finds where the track crosses a plane, looking only at records within 1000 units of the
        /// plane point (squared distance 1000*1000). The first nearby record sets the starting
        /// side. The first nearby record on the other side gives cropTime. otherEnd is the time of
        /// whichever track end lies in the same half as the crossing: in a 100-record track, a
        /// crossing at index 30 gives the first record's time. Returns false with both times at
        /// MinValue when no crossing is found.
        /// </summary>
        internal bool getCropRecords(EPlane plane, out DateTime cropTime, out DateTime otherEnd){
            cropTime=DateTime.MinValue;
            otherEnd=DateTime.MinValue;
            var sidx=-1;
            for(int i=0; i<m_vNavRecords.Count; i++){
                if(plane.m_P.SquaredDistance(m_vNavRecords[i])>1000*1000){
                    continue;
                }
                if(-1==sidx){
                    sidx = (plane.DistanceToPoint(m_vNavRecords[i])>0)?1:0;
                    continue;
                }else{
                    var ds=(plane.DistanceToPoint(m_vNavRecords[i])>0)?1:0;
                    if(ds!=sidx){
                        cropTime=m_vNavRecords[i].time;
                        if(i<(m_vNavRecords.Count/2)){
                            otherEnd=m_vNavRecords[0].time;
                        }else{
                            otherEnd=m_vNavRecords[m_vNavRecords.Count-1].time;
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Answers the three polyline-editor requests. getPolylines hands out the records scaled by
        /// 0.01; applyChanges writes the edited points back scaled by 100 and rebuilds.
        /// applyChanges indexes the returned points by record index, so the editor must return one
        /// point per record.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp){
            if(pcp.t==PolylineCollectionParameters.polylineTask.collectCapabilities){
                pcp.isSingleLine=true;
                pcp.canApplyChanges=true;
                return true;
            }
            if(pcp.t==PolylineCollectionParameters.polylineTask.getPolylines){
                pcp.addLine(this, m_vNavRecords.Select(x => {return new EVector3D((EVector3D)x*0.01);}).ToList(), GetLabel());
                return true;
            }
            if(pcp.t==PolylineCollectionParameters.polylineTask.applyChanges){
                var v=pcp.getPoints();
                for(int i=0; i<m_vNavRecords.Count; i++){
                    m_vNavRecords[i].set(v[i]*100.0);
                }
                NavRecordsUpdated();
                return true;
            }
            return false;
        }

        public override void drawProfile(Alvetro.Utils.GraphicsWrapper g, profileDefinition profile) {
            profile.drawPolyline(this, g, m_Polyline3D, "Track", profileDefinition.PointSymbol.Triangle, false);
        }

        static public string s_GetTypename() {
            return "TrackLine";
        }
        public override string GetTypeName() {
            return s_GetTypename();
        }
        public override void collectKpAxisObjects(List<KpAxisDrawable> v) {
            base.collectKpAxisObjects(v);
            v.Add(this);
	    }
        public override void getStripNames(List<String> v) {
            v.Add("Track");
	    }
        /// <summary>
        /// Returns one range for the "Track" strip and none for any other name. The pen takes the
        /// parent track colour with alpha forced to 0xff, so the strip is fully opaque, and is 3
        /// wide when this line is selected, otherwise 1.
        /// </summary>
        public override List<KpAxisWindow.KPAxisRange> collectKpAxisStrip(String sNames, double kp0, double kp1) {
            List<KpAxisWindow.KPAxisRange> v = new List<KpAxisWindow.KPAxisRange>();
            if (sNames == "Track") {
                ETrack track = (ETrack)m_Parent;
                int nPenWidth = 1;
                int argb = track.Color.ToArgb();
                if (IsSelected(this)){
                    nPenWidth = 3;
                }
                System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(argb | unchecked((int)0xff000000)), nPenWidth);
                v.Add(new KpAxisWindow.KPAxisRange(kpBegin, kpEnd, pen, sNames));
            }
            return v;
	    }
        /// <summary>
        /// Draws a coordinate system at a record's pose and skips records with any NaN angle. The
        /// translation is relative to the camera target. Rotations are applied as heading about -z,
        /// then pitch about -x, then roll about -y, and this order fixes how the axes combine.
        /// </summary>
        public static void drawCS(GLParameters Glp, TrackRecord position) {
            if (position == null) {
                return;
            }
            if (Double.IsNaN(position.m_heading)) {
                return;
            }
            if (Double.IsNaN(position.m_pitch)) {
                return;
            }
            if (Double.IsNaN(position.m_roll)) {
                return;
            }

            eGl.PushMatrix();
            eGl.glTranslate((EVector3D)position - Glp.Camera.TargetENZ_cm);
            GL.Rotate(position.m_heading, 0, 0, -1);
            GL.Rotate(position.m_pitch, -1, 0, 0);
            GL.Rotate(position.m_roll, 0, -1, 0);
            Glp.DrawCoordinateSystem(true);
            eGl.PopMatrix();
        }

        void drawMatrixAlong(GLParameters Glp) {
            if ((m_vNavRecords == null) || (m_vNavRecords.Count == 0)) {
                return;
            }

            TrackRecord along = getNearestRecord(Glp.Camera.TargetENZ_cm);
            if (along == null) {
                return;
            }

            Glp.CameraLightBeg();
            Glp.DrawSphereManip(along, 1);
            Glp.CameraLightEnd();

            drawCS(Glp, along);
        }
        /// <summary>
        /// Projects a point onto the polyline and returns the record there. A fraction below 0
        /// gives the first record; a fraction above 1, or a hit on the last segment or beyond,
        /// gives the last record. Otherwise the record is interpolated between i and i+1. Any
        /// exception, and an empty list, give null.
        /// </summary>
        public TrackRecord getNearestRecord(EVector3D k_cm) {
            try {
                int i;
                double frac;

                m_Polyline3D.m_TouchTree.FindNearestAlong(k_cm, null, out i, out frac, true);

                TrackRecord result;
                if(frac<0){
                    result=m_vNavRecords.FirstOrDefault();
                }else if((frac>1)||(i>=m_vNavRecords.Count()-1)){
                    result=m_vNavRecords.LastOrDefault();
                }else{
                    result=m_vNavRecords[i]
                        .Interpolate(m_vNavRecords[i+1], frac);
                }
                return result;
            } catch (Exception) {

            }
            return null;
        }

        /// <summary>
        /// Leaves t0 and t1 untouched with fewer than two records; otherwise sets them from the
        /// first and last record, which is only the span when records are in time order.
        /// </summary>
        public override void getTimeRange(ref DateTime t0, ref DateTime t1) {
            if (m_vNavRecords==null){return;}
            if (m_vNavRecords.Count < 2) { return;}
            t0 = m_vNavRecords.First().time;
            t1 = m_vNavRecords.Last().time;
        }
        public override void GetTreeNodeInfo(TreeNodeInfo tni) {
            base.GetTreeNodeInfo(tni);
        }
        /// <summary>
        /// Line and colour state changes are wrapped in PushAttributes/PopAttributes so they don't
        /// leak into other objects. Attribute-direction drawing turns on when this line or its
        /// parent is selected.
        /// </summary>
        public override void DrawGL(GLParameters Glp) {

            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            m_Polyline3D.m_bDrawAttributeDirection = IsSelected(this) || IsSelected(m_Parent as ENMSelectable);
            var ptrack = (ETrack)m_Parent;
            eGl.LineWidth(getCurrentLineWidth(this, 1));
            m_Polyline3D.SetColor(ptrack.Color);
            m_Polyline3D.m_dPointSize_m = ptrack.pointSize_m;
            m_Polyline3D.DrawGL(Glp);
            eGl.PopAttributes();
        }
        /// <summary>
        /// Sort key for the rough kp table; CompareTo casts its argument, so comparing against any
        /// other type throws.
        /// </summary>
        public class Kp_Pos:IComparable {
            public double m_dKp;
            public EVector3D m_Point;
            public int CompareTo(object obj) {
                Kp_Pos p = (Kp_Pos)obj;
                return m_dKp.CompareTo(p.m_dKp);
            }

        }

        private EBoundingBox m_bb = new EBoundingBox();
        /// <summary>
        /// Rough kp-to-position samples in metres, rebuilt by BuildKpTimeTable and sorted by kp.
        /// </summary>
        public readonly List<Kp_Pos> m_vRoughTrack = new List<Kp_Pos>();

        /// <summary>
        /// Turns the last touch index and fraction into a time. Example: records at 10 s and 12 s
        /// with fraction 0.25 give 10.5 s. It then looks up the record for that time. Index -1
        /// means no touch. Any exception, such as a touch on the last record with no next record,
        /// gives null.
        /// </summary>
        TrackRecord getTouchRecord() {
            try {
                var idx = m_Polyline3D.m_nTouchAlongIndex;
                if(-1==idx){
                    return null;
                }
                var nt0 = m_vNavRecords[idx].time;
                var nt1 = m_vNavRecords[idx+1].time;
                var difms = (nt1-nt0).TotalMilliseconds*m_Polyline3D.m_dTouchAlongFraction;
                var nt=nt0.AddMilliseconds(difms);

                return ETrack.GetNavRecord(nt, m_vNavRecords);
            } catch (Exception) {

            }
            return null;
        }
        /// <summary>
        /// "Activate" and its separator are added first, only when the parent track isn't already
        /// the active one. OnContextMenuCommand repeats the same check to keep the indices aligned.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items) {
            var ptrack = this.m_Parent as ETrack;
            if(null!=ptrack){
                if(GetDataModel().getTrack()!=ptrack){
                    items.Add("Activate");
                    items.Add(new ToolStripSeparator());
                }
            }
            base.GetContextMenuItems(items);
            new ContextWrap(this, items).add("New graph window...", onNewGraphwindow);
        }
        /// <summary>
        /// Index 0 is "Activate"; the index is decremented before handing on to the base items.
        /// "Activate" is only added when the parent track is not already active, so the same
        /// condition is checked here.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex) {
            var ptrack = this.m_Parent as ETrack;
            if ((null != ptrack) && (GetDataModel().getTrack() != ptrack)) {
                if (nIndex-- == 0) {
                    onActivate();
                    return nIndex;
                }
            }
            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }
        void onActivate(){
            var ptrack = this.m_Parent as ETrack;
            if(null!=ptrack){
                GetDataModel().setTrack(ptrack);
            }
        }
        void onNewGraphwindow(){
            var gv=HostedGraphViewNode.create(this, HostedGraphViewNode.axisstyle.number);
            if(null!=gv){
                gv.EModel.Name="Track";
                GetDataModel().GetViews().AddChild(gv);
            }
        }
        /// <summary>
        /// Draws hover text at the touched polyline position, translated relative to the camera
        /// target. KP, DCC and tide show "NA" when they can't be worked out.
        /// </summary>
        void drawCursorText(GLParameters Glp) {
            var r=getTouchRecord();
            if(null==r){
                return;
            }
            var ref0 = Glp.Camera.TargetENZ_cm;
            var along = m_Polyline3D.m_TouchAlongPosition;

            eGl.PushMatrix();
            eGl.glTranslate(along.x - ref0.x, along.y - ref0.y, along.z - ref0.z);

            var spKp="NA";
            var spDCC="NA";

            if(getkp(along*0.01, out var fkp, out var fdcc)){
                spKp=fkp.FormatWithKPUnit();
                spDCC=fdcc.FormatWithXYUnit(true);
            }

            var tide="NA";
            if(!Double.IsNaN(r.m_tide)) tide=r.m_tide.ToString("F2");

            var f=new HoverTextFormatter{};
            f.add("Name", GetLabel());
            f.addSeparator();
            f.addPosition(along);
            f.addSeparator();
            f.add("$KP", spKp);
            f.add("DCC", spDCC);
            f.addSeparator();
            f.add("Date", r.time.ToStringVV());
            f.add("Time", r.time.ToStringZZ());
            f.addSeparator();
            f.add("Roll", r.m_roll.ToString("F2") + "°");
            f.add("Pitch", r.m_pitch.ToString("F2") + "°");
            f.add("Heading", DoubleExtensions.toHeading(r.m_heading).ToString("F2") + "°");
            f.addSeparator();
            f.add("Tide", tide);

            Glp.DrawStringPost(f.tostring());

            eGl.PopMatrix();
        }

        /// <summary>
        /// Only draws when the track overlay option is on.
        /// </summary>
        public override void drawTouchOverlays(GLParameters glp){
            if(!glp.StaticPar.DrawTrackOverlay){
                return;
            }
            base.drawTouchOverlays(glp);
            drawCursorText(glp);
        }
        /// <summary>
        /// Asks the kp provider for kp and DCC at a metre position. It returns false, with NaN
        /// outputs, when there is no provider, and also when the provider returns the 1e300
        /// sentinel or a NaN kp.
        /// </summary>
        private bool getkp(EVector3D p, out double kp, out double dcc){
            kp=Double.NaN;
            dcc=Double.NaN;
            var kpp=GetDataModel().GetKpProvider();
            if(null==kpp){
                return false;
            }
            EVector3D o=null;
            double p_wayPosition_m=0;
            kp=kpp.positionToEverything(p, ref o, ref dcc, ref p_wayPosition_m);
            if (1e300==kp) {
                return false;
            }
            if(Double.IsNaN(kp)){
                return false;
            }

            return true;
        }
        public override EBoundingBox GetBoundingBox() {
            return m_bb;
        }
        /// <summary>
        /// A data model change can change the kp provider, so the kp table is rebuilt.
        /// </summary>
        public override void Notify(NotificationType nEvent, object o) {
            switch (nEvent) {
                case NotificationType.dataModelChanged:
                    BuildKpTimeTable();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Computes the kp range of the first and last records and a sorted kp-to-position sample
        /// list. Only runs when a kp provider exists. m_vRoughTrack is cleared first, so repeated
        /// calls rebuild it from the current records.
        /// </summary>
        public void BuildKpTimeTable() {
            m_vRoughTrack.Clear();
            // Without a kp provider, the rough table stays empty and kpBegin/kpEnd keep their
            // previous values.
            var kpprovider=GetDataModel()?.GetKpProvider();
            if(null!=kpprovider){
                var v = new EVector2D();
                kpBegin = 0;
                kpEnd = 0;
                if (m_vNavRecords.Count > 0) {
                    v.x = m_vNavRecords[0].x * 0.01;
                    v.y = m_vNavRecords[0].y * 0.01;
                    kpBegin = GetDataModel().GetKp(v);
                    v.x = m_vNavRecords[m_vNavRecords.Count - 1].x * 0.01;
                    v.y = m_vNavRecords[m_vNavRecords.Count - 1].y * 0.01;
                    kpEnd = GetDataModel().GetKp(v);
                }
                // Returning here on an empty track leaves kpBegin and kpEnd at 0 and the table
                // empty.
                if (m_vNavRecords.Count == 0) {
                    return;
                }

                var pos=new EVector3D(m_vNavRecords[0]);
                Kp_Pos ne = new Kp_Pos {
                    m_dKp = GetDataModel().GetKp(pos*0.01),
                    m_Point = pos*0.01,
                };
                m_vRoughTrack.Add(ne);
                 // step_sq works out to 10*10*100 = 10000 squared record units. Every tenth record
                 // is checked, and one farther than 100 units from the last sample becomes a new
                 // sample, so closely spaced records add nothing.
                 const double step_m=10;
                var step_sq=step_m*step_m*100;
                for (int i = 0; i < m_vNavRecords.Count; i += 10) {
                    var sqd=m_vNavRecords[i].SquaredDistance(pos);
                    if(sqd>step_sq){
                        pos = new EVector3D(m_vNavRecords[i]);
                        ne = new Kp_Pos {m_dKp =GetDataModel().GetKp(pos*0.01),m_Point =pos*0.01};
                        m_vRoughTrack.Add(ne);
                    }
                }
                m_vRoughTrack.Sort();
                ClearChildren();
            }
        }

        /// <summary>
        /// Builds one TrackRecordFraction per polyline/plane intersection from the three parallel
        /// lists the polyline fills.
        /// </summary>
        public List<TrackRecordFraction> GetRovInfoFromPlane(EPlane plane) {
            List<int> indices = new List<int>();
            List<int> nexts = new List<int>();
            List<double> fractions = new List<double>();
            m_Polyline3D.PlaneIntersections(plane, indices, nexts, fractions);
            List<TrackRecordFraction> result=new List<TrackRecordFraction>();
            for(var i=0; i<indices.Count; i++){
                TrackRecordFraction t=new TrackRecordFraction(indices[i], nexts[i], fractions[i], this);
                result.Add(t);
            }
            return result;
        }

        /// <summary>
        /// Records the touch time and kp for later clicks and hover text. The time is interpolated
        /// between the touched record and the next one by the touch fraction. The kp starts at the
        /// 1e300 sentinel and is replaced only by a valid provider kp, computed from the touch
        /// point scaled by 1/100.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp) {
            var tc = m_Polyline3D.TouchAlong(glp);
            if (tc!=null) {
                glp.updateView();
                m_dTouchAlongKp = 1e300;
                var idx = m_Polyline3D.m_nTouchAlongIndex;
                if ((0 <= idx) && (idx < m_vNavRecords.Count)) {
                    m_TouchAlongTime = m_vNavRecords[idx].time;
                    if(m_Polyline3D.m_dTouchAlongFraction>0){
                        var dif=(m_vNavRecords[idx+1].time-m_TouchAlongTime);
                        var miliseconds=dif.TotalMilliseconds;
                        miliseconds*=m_Polyline3D.m_dTouchAlongFraction;
                        m_TouchAlongTime=m_TouchAlongTime.AddMilliseconds(miliseconds);
                    }

                    NMRunline kpProvider=GetDataModel().GetKpProvider();
                    if(null!=kpProvider){
                        var v=new EVector2D(tc.x/100, tc.y/100);
                        var kp=kpProvider.PositionToKp(v);
                        if(1e300!=kp){
                            m_dTouchAlongKp=kp;
                        }
                    }
                }
            }
            return new TouchedObject(tc, this);
        }
        /// <summary>
        /// A click on a selected line with a touch position sends the touch time to the parent
        /// track as video time. The event is always reported as handled.
        /// </summary>
        public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e) {
            if (IsSelected(this)) {
                if (Glp.m_bClicked) {
                    if (m_Polyline3D.m_TouchAlongPosition != null) {
                        ((ETrack)m_Parent).SetVideoTime(m_TouchAlongTime);
                    }
                }
            }
            return true;
        }
        DateTime m_TouchAlongTime = new DateTime();
        double m_dTouchAlongKp = 0;

        /// <summary>
        /// Delegates to the track's shared time lookup using this line's records.
        /// </summary>
        internal TrackRecord GetPositionForTime(DateTime t, bool extrapolate, out double error_m) {
            return ETrack._GetPositionForTime(t, m_vNavRecords, extrapolate, out error_m);
        }
        public List<String> getAvailableGraphs() {
            return new List<string>{"Roll", "Pitch", "Heading"};
        }
        /// <summary>
        /// Graph source that reads the host's records live. x is the record index, not time, so the
        /// graphs are spaced by sample rather than by time.
        /// </summary>
        private abstract class track_graph:ValueProvider {
            public abstract void getXY(int i, ref double x, ref double y);
            protected TrackLine host;
            public track_graph(TrackLine k) {
                host=k;
            }
            public int getNumPoints() {
                return host.m_vNavRecords.Count;
            }
        }
        private class rollgetter:track_graph {
            public rollgetter(TrackLine k):base(k) {}
            public override void getXY(int i, ref double x, ref double y){
                TrackRecord r=host.m_vNavRecords[i];
                x=i;
                y=r.m_roll;
            }
        }
        private class pitchgetter:track_graph {
            public pitchgetter(TrackLine k):base(k) {}
            public override void getXY(int i, ref double x, ref double y){
                TrackRecord r=host.m_vNavRecords[i];
                x=i;
                y=r.m_pitch;
            }
        }
        private class headinggetter:track_graph {
            public headinggetter(TrackLine k):base(k) {}
            public override void getXY(int i, ref double x, ref double y){
                TrackRecord r=host.m_vNavRecords[i];
                x=i;
                y=r.m_heading;
            }
        }

        /// <summary>
        /// Names match getAvailableGraphs; any other name returns null.
        /// </summary>
        public ValueProvider getValueProvider(String datatype) {
            if(datatype=="Roll"){
                return new rollgetter(this);
            }else if(datatype=="Pitch"){
                return new pitchgetter(this);
            }else if(datatype=="Heading"){
                return new headinggetter(this);
            }
            return null;
        }
        /// <summary>
        /// Returns the polyline position as segment index plus fraction, for example segment 4 at
        /// fraction 0.25 gives 4.25. This is not a provider kp. kp2pos_m maps such a value back to
        /// a point in metres.
        /// </summary>
        public double pos2kp(EVector3D pos_m) {
            m_Polyline3D.m_TouchTree.FindNearestAlong(pos_m*100, null, out var i, out var f, false);
            return i+f;
        }
        public void drawHostedGraphOverlay(GraphicsWrapper g, Alvetro.Common.MGeometry.Transform t) {
        }
        public EVector3D kp2pos_m(double kp) {
            return Geometry.PointAlongLine(m_Polyline3D.m_vPoints, kp)*0.01;
        }
    }
}
