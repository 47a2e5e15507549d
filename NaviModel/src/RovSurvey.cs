/*
 * Plans an area survey for a mission. The user defines a polygon of control points in centimetres
 * and an optional starting point, and a route in metres is computed from them, drawn in the 3D
 * view and exported in several text formats. Polygon and start-point editors hold in-progress
 * edits, and each getter prefers those over the stored model values. OnTimer copies finished edits
 * into the model and then calls getPath. getPath hashes the route inputs and, when they change,
 * queues a request on the RequestRunner that builds the route through an IMerlin and stores it in
 * path. Exports and timing read path, so they reflect the last completed computation rather than
 * the current inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonRovMissionClasses;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using System.Drawing;
using SelroNor;
using static SelroNor.AutoControl;
using System.Globalization;
using Alvetro.Utils;
using Newtonsoft.Json;
using Alvetro.Common.Utils;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using static NaviModel.PolylineCollectionParameters;
using NaviModel.Vehicles;

namespace NaviModel
{
	internal class RovSurvey : RovMission.MissionBehavior, ISpiceBehavior, IAlvetroRovBehavior, IGeoJSONBehavior, IFlatFishBehavior
	{
		/// <summary>
		/// Hides the base EModel with a typed view. The getter casts, so the base model must be a
		/// RovSurveyModel, which the constructor ensures.
		/// </summary>
		public new RovSurveyModel EModel
        {
			get { return (RovSurveyModel) base.EModel; }
			set { base.EModel = value; }
        }
		/// <summary>
		/// Latest route in metres, replaced whole by updatepath when a queued request finishes. It
		/// starts as a new default polyline.
		/// </summary>
		private EPolyline3D path = new EPolyline3D();
		private PolygonEditor editor = new PolygonEditor();
		private PointEditor pointeditor = new PointEditor();
		/// <summary>
		/// Copy of path taken on each timer tick. DrawGL draws this one.
		/// </summary>
		private EPolyline3D pp = new EPolyline3D();
		/// <summary>
		/// Runs the route requests queued by getPath.
		/// </summary>
		private RequestRunner runner = new RequestRunner();

		public RovSurvey()
		{
			// Wraps the base model into a RovSurveyModel so the cast in EModel holds. New surveys
			// start in altitude mode with z 2 m, 10 m line spacing, direction 0 and 1 m/s.
			EModel = new RovSurveyModel(base.EModel) {
				controlPoints_cm = new List<EVector3D>(),

				zmode = "altitude",

				z_m = 2,
				linespacing_m = 10,
				surveyDirection_deg = 0,
				speed_mps = 1,
			};
		}

		/// <summary>
		/// Static form of the type name. GetTypeName returns the same string.
		/// </summary>
		public static string s_GetTypeName()
		{
			return "SurveyBehavior";



		}

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        /// <summary>
        /// Returns the line held by the polygon editor while an edit is in progress, otherwise the
        /// stored control points, so drawing and route building follow the edit live.
        /// </summary>
        public List<EVector3D> getControlPoints_cm()
        {
            var line = editor.getEditLine();
            if (line != null)
                return line;

            return EModel.controlPoints_cm;
        }
		/// <summary>
		/// Uses the same precedence as getControlPoints_cm: an edit in progress wins over the
		/// stored starting point, which may be null.
		/// </summary>
		public EVector3D getStartingPoint_cm()
        {
			var point = pointeditor.getEditPoint();
			if(point != null)
            {
				return point;
            }

			return EModel.startingPoint_cm;
        }
        public override void GetActions(ActionItems.ActionCollection ac)
        {
			base.GetActions(ac);
			GetHeaderActions(ac);
        }

        /// <summary>
        /// Asks the user for an object and, if it supplies polylines, replaces the control points
        /// with the first point list scaled by 100. Any further lists are ignored. A cancelled pick
        /// or a refusing object leaves the polygon unchanged.
        /// </summary>
        private void onGetBoundaryFromObject()
        {
            var selectable = GlobalSingleton.DataModel.getBoundaryFromUser();
            if (selectable == null)
                return;

            var cmd = new PolylineCollectionParameters(polylineTask.collectCapabilities, this);
            // The request is built for the capabilities task and switched at once to getPolylines,
            // so the single call asks for the lines themselves.
            cmd.t = polylineTask.getPolylines;
            {
                if (!selectable.getPolylineCollection(cmd))
                    return;

                foreach (var v in cmd.getPointLists())
                {
                    EModel.controlPoints_cm = Geometry.scale(v, 100);
                    return;
                }
            }

        }
        /// <summary>
        /// Does nothing while a start-point edit is already open. The edited point reaches the
        /// model through the callback in OnTimer.
        /// </summary>
        private void onEditStartPoint()
        {
            if (pointeditor.getEditPoint() != null)
                return;
            pointeditor.onEdit(EModel.startingPoint_cm);
        }
        /// <summary>
        /// Same guard for the polygon editor. Edits reach the model only through the callback in
        /// OnTimer.
        /// </summary>
        private void onEdit()
        {
            if (editor.getEditLine() != null)
                return;

            editor.onEdit(EModel.controlPoints_cm);
        }

        /// <summary>
        /// Each tick copies edited values into the model before calling getPath, so a hash change
        /// caused by an edit is seen in the same tick. pp gets whatever route is current, which can
        /// be the previous one while a request is pending.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            var b = base.OnTimer(ticks);
            editor.onTimer((v) => { EModel.controlPoints_cm = v; });
			pointeditor.onTimer((p) => { EModel.startingPoint_cm = p; });
			pp = getPath();
            return b;
        }

        public override void DrawGL(GLParameters glp)
        {
            base.DrawGL(glp);

			// Draws an arrow rising to the start point at z 0. Its length h is the camera's
			// logical size for 100 at that point.
			var start = getStartingPoint_cm();
			if (start != null)
            {
				start.z = 0;
				var h = glp.Camera.LogicSize_cm(100, start);
				glp.DrawArrow(start - new EVector3D(0, 0, h), start);
			}

			// Draws the computed route with direction marks and its start and end markers. The
			// line width is set inside a pushed colour-buffer attribute state that is restored
			// afterwards.
			if ( pp != null)
            {
				eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
				eGl.LineWidth(getCurrentLineWidth(this, 1));
				pp.m_bDrawAttributeDirection = true;
				pp.SetColor(Color.LightBlue);
				pp.DrawGL(glp);
				eGl.PopAttributes();
				glp.drawStartAndEndPoints(pp);
            }
            // The polygon is drawn as a closed loop, with each vertex taken relative to the camera
            // target.
            var e = glp.Camera.TargetENZ_cm;
            var p = getControlPoints_cm();
            {
                eGl.glColor(Color.LightBlue);
                eGl.BeginLineLoop();
                foreach (var v in p)
                    eGl.glVertex(v.x - e.x, v.y - e.y, v.z - e.z);
                eGl.End();
            }
        }

        /// <summary>
        /// Hashes every input that shapes the route, including the start point and each control
        /// point, and queues a recalculation only when DirtyCheck reports the hash changed. Speed
        /// is not hashed, so changing it alone never triggers one. Returns the current path at
        /// once, not the one being requested, and returns null only when there are no control
        /// points.
        /// </summary>
        private EPolyline3D getPath()
        {
			var start = getStartingPoint_cm();
			var v = getControlPoints_cm();
			if (v == null)
				return null;

			Hash h = default;

			h.add(start?.GetHashCode() ?? 0);

            foreach (var ea in v)
                h.add(ea.GetHashCode());
            h.add(EModel.linespacing_m);
            h.add(EModel.surveyDirection_deg);
            h.add(EModel.z_m);
            h.add(EModel.zmode);

            if (DirtyCheck.begin(this, "rr").add(h.val).isDirty())
            {
                // The JSurvey is built before queuing and passed into the request. Without a
                // parent mission that supplies an IMerlin, a new LawnMowerPatternPath plans it.
                var jsurvey = JsonUtil.getSurvey(this);
                var mi = getParent<RovMission_Not_Used>()?.getMerlin() ?? new LawnMowerPatternPath();
                runner.addRequest(() => updatepath(jsurvey, mi), GUID.ToString() + "vgb", true);
            }
            return path;
        }

        /// <summary>
        /// Stores the new route, updates all views and posts Refresh for this behavior through
        /// MF_BeginInvoke.
        /// </summary>
        private void updatepath(JSurvey jsurvey, IMerlin mi)
        {
            path = getPathFromMerlinDesktop(jsurvey, mi);

            GlobalSingleton.updateAllViews();
            GlobalSingleton.MF_BeginInvoke(() => Refresh(this));
        }

        /// <summary>
        /// Asks the planner for the route, applies the z mode to it, and wraps it in a polyline
        /// drawn with direction marks whose attribute array comes from Geometry.calculateDal. A
        /// null planner gives a null route.
        /// </summary>
        private EPolyline3D getPathFromMerlinDesktop(JSurvey jsurvey, IMerlin mi)
        {
            if (mi == null)
                return null;

            var v = mi?.getPathForSurvey(jsurvey);

			v= applyDepthToRoute(v);
			return new EPolyline3D(v, 1)
            {
                m_aAttributeArray = Geometry.calculateDal(v),
                m_bDrawAttributeDirection = true
            };
        }

        /// <summary>
        /// Returns null, so the survey offers nothing to pick with the mouse.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            return null;
        }

        /// <summary>
        /// Answers two tasks. For collectCapabilities it reports a non-boundary line whose changes
        /// cannot be applied, marked single only when the area is valid. For getPolylines it adds
        /// the computed route, if any, under the label. Any other task returns false.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = false;
                pcp.isBoundary = false;
                pcp.isSingleLine = isvalid();
                pcp.canChangeNumberOfPoints = false;
                return true;
            }
            else if (pcp.t == polylineTask.getPolylines)
            {
                var pl = getPath()?.m_vPoints;

                if (pl != null)
                    pcp.addLine(this, pl, GetLabel());

                return true;
            }
            return false;
        }

        public override bool isvalid()
        {
            return getErrors() == null;
        }
        /// <summary>
        /// Returns the first problem found, or null when the polygon has at least three points.
        /// isvalid and the tree node both depend on this.
        /// </summary>
        private string getErrors()
        {
            var p = getControlPoints_cm();

            if (p == null)
                return "No area defined";

            if (p.Count < 3)
                return "Invalid area";

            return null;
        }

        /// <summary>
        /// Altitude mode applies only when a survey is loaded. The route is scaled from metres to
        /// centimetres, interpolated using its centimetre length divided by 1000, given z from the
        /// survey's "Average" terrain interpolation, lowered by z_m, and scaled back. Example: z_m
        /// 2 subtracts 200 cm. Depth mode writes z_m to every z directly in metres. Any other mode,
        /// or altitude without a survey, leaves the route as planned.
        /// </summary>
        private List<EVector3D> applyDepthToRoute(List<EVector3D> v)
        {
            if (EModel.zmode == "altitude")
            {
                var survey = GlobalSingleton.DataModel.GetSurvey();
                if (survey != null)
                {
                    var pv2 = Geometry.scale(v, 100);
                    var ln = Geometry.calculateLength(pv2, true) / 1000.0;
                    pv2 = Geometry.interpolatePolyline(pv2, ln, true, false);
                    survey.getdtmz_interpolated(pv2, "Average");
                    foreach (var e in pv2)
                        e.z -= EModel.z_m * 100;
                    v = Geometry.scale(pv2, 0.01);
                }
            }
            else if (EModel.zmode == "depth")
            {
                foreach (var e in v)
                    e.z = EModel.z_m;
            }

            return v;
        }

        /// <summary>
        /// Shows the estimated execution time when the polygon is valid, otherwise an error bulb
        /// with the message from getErrors.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            var s = getErrors();
            if (s == null)
            {
                tni.sequenceMessage = getExecutionTime();
            }
            else
            {
                tni.status_bulps.Add(StatusBulbs.Type.ERROR, s);
            }
        }

        internal void setPoints(List<EVector3D> v)
        {
            EModel.controlPoints_cm = v;
        }
        /// <summary>
        /// Seconds are route length over speed, rounded. A 600 m route at 1 m/s gives 600 s,
        /// formatted as a ten-minute span. Returns null before any route exists.
        /// </summary>
        string getExecutionTime()
        {
            var v = path?.m_vPoints;
            if (v == null)
                return null;

            int tExec = (int)Math.Round(Geometry.calculateLength(v, true) / EModel.speed_mps);
            return EUtil.formatTimeSpan(new TimeSpan(0, 0, tExec));
        }

        /// <summary>
        /// Adds a Settings action and the mission upload action after the base actions.
        /// </summary>
        public override void GetHeaderActions(ActionItems.ActionCollection ac)
        {
			base.GetHeaderActions(ac);
	
			ac.Add(new ActionItems.ActionItem("Settings", DataModel.programFeatures.General, this.OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
		}
        /// <summary>
        /// Each control reads and writes the model directly. Z is limited to 0–10 and the direction
        /// to 0–360 degrees. Z Mode offers only "depth" and "altitude", the two values
        /// applyDepthToRoute acts on.
        /// </summary>
        protected override void getLocalSettings(Handler v)
        {
			v.Button("Edit startpoint", onEditStartPoint);
			v.Button("Edit Polygon", onEdit);
            v.Button("Import polygon", onGetBoundaryFromObject);
            v.JekDoubleXY("Line Spacing", () => EModel.linespacing_m, (double newValue) => EModel.linespacing_m = newValue, null, true);
            v.SliderWithXYUnit("Z", () => EModel.z_m, (double newValue) => EModel.z_m = newValue, 0, 10, 1, false, 5);
            v.JekDoubleSpeed("Speed", () => EModel.speed_mps, (double newValue) => EModel.speed_mps = newValue);
            v.Slider("Survey Direction", () => EModel.surveyDirection_deg, (double newValue) => EModel.surveyDirection_deg = newValue, 0, 360, false, true);
            v.Combo("Z Mode", () => EModel.zmode, (string newValue) => EModel.zmode = newValue, new string[] { "depth", "altitude" });
        }

        /// <summary>
        /// Route points in metres from the last completed computation, or null.
        /// </summary>
        public override List<EVector3D> GetPoints_m()
        {
            return path?.m_vPoints;
        }

        /// <summary>
        /// Uses the same length-over-speed rule as getExecutionTime, without rounding.
        /// </summary>
        public override double GetTime()
        {
            return Geometry.calculateLength(GetPoints_m(), false) / EModel.speed_mps;
        }

        /// <summary>
        /// Reads and writes the model by key. Missing keys load as "depth", z 0, line spacing 10
        /// and speed 1, which differs from the constructor's altitude mode and z of 2.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
			base.Serialize(ser);
            ser.SerializeString(() => EModel.zmode, (newValue) => EModel.zmode = newValue, "zmode", "depth");
            ser.SerializeDouble(() => EModel.z_m, (newValue) => EModel.z_m = newValue, "z", 0.0);
            ser.SerializeList(() => EModel.controlPoints_cm, (newValue) => EModel.controlPoints_cm = newValue, "ControlPoints");
            ser.SerializeVector("StartingPoint", () => EModel.startingPoint_cm, (newValue) => EModel.startingPoint_cm = newValue);

            ser.SerializeDouble(() => EModel.surveyDirection_deg, (newValue) => EModel.surveyDirection_deg = newValue, "Surveydirection");
            ser.SerializeDouble(() => EModel.linespacing_m, (newValue) => EModel.linespacing_m = newValue, "LineSpacing", 10);
            ser.SerializeDouble(() => EModel.speed_mps, (newValue) => EModel.speed_mps = newValue, "Speed", 1);
        }

        /// <summary>
        /// Emits one command line per point, with the starting point first when it is set. Each
        /// line is a GDP or GAT prefix (depth or altitude) joined to MOVE, followed by [lon, lat,
        /// z, speed in knots] in the invariant culture. Every line carries z_m rather than the
        /// point's own z. A non-empty instrument string is put first as a SIGNAL line.
        /// </summary>
        public string GetSpiceExportString()
        {
            var behaviorName = "MOVE";
            var commandName = "GDP";
            if (EModel.zmode == "altitude")
                commandName = "GAT";

            var output = "";

            EVector3D lla = null;
            var speedInKnots = EUtil.mps2knots(EModel.speed_mps);
            if (EModel.startingPoint_cm != null)
            {
                // The start point is stored in centimetres and scaled to metres before conversion,
                // while path points are already in metres.
                var spm = EModel.startingPoint_cm * 0.01;
                lla = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(spm);
                var spicestring = "[" + lla.X.ToString(CultureInfo.InvariantCulture) + ", " + lla.Y.ToString(CultureInfo.InvariantCulture)
                    + ", " + EModel.z_m.ToString(CultureInfo.InvariantCulture) + ", " + speedInKnots.ToString(CultureInfo.InvariantCulture) + "]";

                output += commandName + behaviorName + " " + spicestring + "\n";
            }
            foreach (var v in path.m_vPoints)
            {
                lla = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(v);
                var spicestring = "[" + lla.X.ToString(CultureInfo.InvariantCulture) + ", " + lla.Y.ToString(CultureInfo.InvariantCulture)
                    + ", " + EModel.z_m.ToString(CultureInfo.InvariantCulture) + ", " + speedInKnots.ToString(CultureInfo.InvariantCulture) + "]";

                output += commandName + behaviorName + " " + spicestring + "\n";
            }
            var instrumentStr = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrumentStr))
            {
                output = "SIGNAL " + instrumentStr + "\n" + output;
            }
            return output;
        }

        public static string GetMenuName()
        {
            return "Survey";
        }

        /// <summary>
        /// The start point, converted to metres, is placed before the route points, which are
        /// copied into a new list so path itself is not changed.
        /// </summary>
        public string ExportGeoJson(double minSegmentLength)
        {
            var points = new List<EVector3D>(path.m_vPoints);
            if (EModel.startingPoint_cm != null)
            {
                points.Insert(0, EModel.startingPoint_cm * 0.01);
            }
            return EDigitizedLine.GeoJsonCoordinates(points, minSegmentLength, EModel.Name);
        }

        /// <summary>
        /// Writes the route as NMEA-style records: a $GPRTX header, then one $WPX line per
        /// simplified 2D point, with a further $GPRTX record before each pair of waypoints after
        /// the first. Every record ends with a checksum from GetChecksumForNMEA.
        /// </summary>
        public string ExportGPRTX(double minSegmentLength)
        {
            var result = "";
            var useStartingPoint = false;
            List<int> removedIndexes = new List<int>();
            var simplifiedPath = Geometry.simplifyPolylineMinDistance(path.m_vPoints?.ConvertTo2D()?.ToList(), minSegmentLength, ref removedIndexes);
            // The header count is half the number of simplified points, rounded up.
            var c = ((simplifiedPath.Count + (useStartingPoint ? 1 : 0) + 1) / 2);
            // The header uses waypoint id 1 and sequence ids 001 and 002, because arguments are
            // evaluated left to right. The next record therefore starts at 2 and 003.
            var wpId = 1;
            var seqId = 1;
            var nowExportString = string.Format("$GPRTX,{0},{1},w,{2},{3:D3},{4:D3}", c, wpId++, EModel.Name, seqId++, seqId++);
            var checksum1 = NaviScanVehicle.GetChecksumForNMEA(nowExportString);
            result += nowExportString + "*" + checksum1 + "\n\r";
            if (useStartingPoint)
            {
                var startEVector = EModel.startingPoint_cm * 0.01;
                var lonLat = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(startEVector);
                var lonMinuteString = Math.Abs(lonLat.x).ToString("0000.000000");
                var lonDirection = lonLat.x >= 0 ? "E" : "W";
                var latMinuteString = Math.Abs(lonLat.y).ToString("0000.000000");
                var latDirection = lonLat.y >= 0 ? "N" : "S";
                nowExportString = string.Format("$WPX,{0},{1},{2},{3},{4:D3}", latMinuteString, latDirection, lonMinuteString, lonDirection, Id);
                checksum1 = NaviScanVehicle.GetChecksumForNMEA(nowExportString);
                result += nowExportString + "," + checksum1 + "\n\r";
            }
            int sameRecordCount = 1;
            for (int i = 0; i < simplifiedPath.Count; i++)
            {
                // sameRecordCount reaches 3 after two waypoints, which opens a new $GPRTX record,
                // and its second sequence id is dropped when this is the last point. Example with
                // 5 points: header, WPX 1–2, $GPRTX 2 with 003,004, WPX 3–4, $GPRTX 3 with 005
                // only, WPX 5. That gives the 3 records the header count predicts.
                if (sameRecordCount % 3 == 0)
                {
                    var seqIdstr = string.Format(",{0:D3}", seqId++);
                    var seqIdstr2 = string.Format(",{0:D3}", seqId++);
                    if (simplifiedPath.Count - i < 2)
                                 {
                        seqIdstr2 = "";
                    }
                    nowExportString = string.Format("$GPRTX,,{0},w,{1}{2}{3}", wpId++, EModel.Name, seqIdstr, seqIdstr2);
                    checksum1 = NaviScanVehicle.GetChecksumForNMEA(nowExportString);
                    result += nowExportString + "*" + checksum1 + "\n\r";
                    sameRecordCount = 1;
                }
                var p = new EVector3D(simplifiedPath[i]);
                var spm = p;
                var lonLat = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(spm);

                // Coordinates are written as absolute values padded to four integer and six
                // decimal digits, with the hemisphere letter taken from the sign. The last field
                // is the 1-based index of the point.
                var lonMinuteString = Math.Abs(lonLat.x).ToString("0000.000000", CultureInfo.InvariantCulture);
                var lonDirection = lonLat.x >= 0 ? "E" : "W";
                var latMinuteString = Math.Abs(lonLat.y).ToString("0000.000000", CultureInfo.InvariantCulture);
                var latDirection = lonLat.y >= 0 ? "N" : "S";
                sameRecordCount++;
                nowExportString = string.Format("$WPX,{0},{1},{2},{3},{4:D3}", latMinuteString, latDirection, lonMinuteString, lonDirection, i + 1);
                checksum1 = NaviScanVehicle.GetChecksumForNMEA(nowExportString);
                result += nowExportString + "*" + checksum1 + "\n\r";

            }
            return result;
        }

        /// <summary>
        /// Same result as getControlPoints_cm.
        /// </summary>
        public List<EVector3D> getControlPoints()
        {
            var line = editor.getEditLine();
            if (line != null)
                return line;

            return EModel.controlPoints_cm;
        }

        /// <summary>
        /// Mirrors GetSpiceExportString, with DPT or ALT prefixes and an INSTRUMENTS header line
        /// instead of SIGNAL.
        /// </summary>
        public string GetFlatfishExportString()
        {
            var behaviorName = "MOVE";
            var commandName = "DPT";
            if (EModel.zmode == "altitude")
                commandName = "ALT";

            var output = "";

            EVector3D lla = null;
            var speedInKnots = EUtil.mps2knots(EModel.speed_mps);
            if (EModel.startingPoint_cm != null)
            {
                var spm = EModel.startingPoint_cm * 0.01;
                lla = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(spm);
                var flatFishStr = $"[{lla.X.ToString(CultureInfo.InvariantCulture)}, {lla.Y.ToString(CultureInfo.InvariantCulture)}, {EModel.z_m.ToString(CultureInfo.InvariantCulture)}, {speedInKnots.ToString(CultureInfo.InvariantCulture)}]";

                output += commandName + behaviorName + " " + flatFishStr + "\n";
            }
            foreach (var v in path.m_vPoints)
            {
                lla = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(v);
                var flatFishStr = "[" + lla.X.ToString(CultureInfo.InvariantCulture) + ", " + lla.Y.ToString(CultureInfo.InvariantCulture)
                    + ", " + EModel.z_m.ToString(CultureInfo.InvariantCulture) + ", " + speedInKnots.ToString(CultureInfo.InvariantCulture) + "]";

                output += commandName + behaviorName + " " + flatFishStr + "\n";
            }
            var instrumentStr = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrumentStr))
            {
                output = "INSTRUMENTS " + instrumentStr + "\n" + output;
            }
            return output;
        }
    }
}
