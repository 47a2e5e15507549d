/*
 * Models a cable route along a digitized host line and rebuilds it in the background whenever its
 * inputs change. On each timer tick OnTimer checks the settings, the surface, the no-go boundary
 * and the user line. When any of them differ, it puts the inputs into a RouteSettings and starts
 * buildRoute on a task. buildRouteNow densifies and softens the line, samples DTM cross profiles
 * (cached per PathPoint), drapes the cable with the chosen free-span calculator, and then derives
 * slopes, bending, chute positions, no-go flags, distances along and free spans. A revision
 * counter drops builds that a newer one has overtaken. The finished Route is published to _route,
 * where drawing, profile views, the info window and the CSV and shapefile exports read it.
 * center_pct and width_pct tie the profile window to the 3D camera through syncViews.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.InfoWindow;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;



#nullable enable

namespace NaviModel
	{
	public class NMRoute : ENMSelectable
		{
		/// <summary>
		/// Hides the base static name with new; GetTypeName returns this same string for instances.
		/// </summary>
		public static new string s_GetTypeName() { return "Route"; }
		public override string GetTypeName() { return s_GetTypeName(); }

		/// <summary>
		/// Read-only outside the class; the property grid sets the field through the name string
		/// "cableDiameter_m", so that string must match the field name.
		/// </summary>
		public double CableDiameter_m => this.cableDiameter_m;

		/// <summary>
		/// Latest completed build, replaced whole by buildRoute from a background task and null
		/// until the first build finishes. Methods copy it into a local first, so a swap during the
		/// method cannot mix two builds.
		/// </summary>
		public Route _route = null;

		/// <summary>
		/// Build revision: OnTimer raises it before starting a build and passes it by ref to the
		/// task. A build that sees a value different from its own stops or discards its result.
		/// </summary>
		int lineRevision = 0;


		/// <summary>
		/// Host line whose point list, in centimetres, is the control-point input of every build.
		/// </summary>
		readonly NMReference<EDigitizedLine> line = new();
		/// <summary>
		/// Profile window centre as a fraction of the total 2D route length; together with
		/// width_pct, centre 0.25 and width 0.1 on a 2000 m route show 400 m to 600 m.
		/// </summary>
		public double center_pct = 0.5;
		public double width_pct = 1.0;

		/// <summary>
		/// Turn radius in metres; the build converts it to centimetres for FSSettings.
		/// </summary>
		public double turnRadius_m = 10;
		/// <summary>
		/// Spacing in metres used to densify the control points; multiplied by 100 for
		/// interpolatePolyline, which works in centimetres.
		/// </summary>
		public double touchDownPointInterval_m = 1.0;

		double cableDiameter_m = 0.3;

		/// <summary>
		/// Half-width of each cross profile: the left and right DTM samples lie this far either
		/// side of the path along its normal, so 3 gives 6 m between them.
		/// </summary>
		double slope_calculation_distance_m = 3.0;

		/// <summary>
		/// Sentinel z (the value of int.MinValue) marking DTM samples without data; calculateSlope
		/// also returns it for slopes that cannot be computed.
		/// </summary>
		const double INVALID_Z = -2147483648.0;


		/// <summary>
		/// Cache for cross profiles: to avoid re-query the SIS for data that previously has been queried.
		/// </summary>
		ConcurrentDictionary<PathPoint, DTMCrossProfile> cache = new ConcurrentDictionary<PathPoint, DTMCrossProfile>();
		/// <summary>
		/// User line as it stood at the last rebuild; OnTimer compares the current host-line points
		/// with it through sameLine.
		/// </summary>
		List<EVector3D> userLine = new();

		/// <summary>
		/// Catenary curve options offered in the grid; index 0 is the default chosen in the
		/// constructor.
		/// </summary>
		CurveCalculator[] curveCalculators = new CurveCalculator[]
		{
		new CatenaryCurveCalculator(),
		new PolyCurveCalculator()
		};

		/// <summary>
		/// Selected curve method, used by the build for chute positions and also on the UI thread
		/// for drawing and export.
		/// </summary>
		CurveCalculator curveCalculator;

		/// <summary>
		/// Vessel drawing options; index 0 is the default.
		/// </summary>
		RoutePlannerVessel[] vessels = new RoutePlannerVessel[]
			{
				new DefaultRoutePlannerVessel(),
				new ShapeRoutePlannerVessel()
			};

		RoutePlannerVessel _routePlannerVessel;

		/// <summary>
		/// When set, DrawGL also draws the chute (vessel) polyline dashed.
		/// </summary>
		bool shouldDrawVesselRoute = false;

		/// <summary>
		/// Toggles node points on the drawn cable polyline.
		/// </summary>
		bool shouldDrawNodes = true;

		System.Drawing.Color lineColor = System.Drawing.Color.Silver;

		/// <summary>
		/// Chute height in metres, passed as the second argument of every getCurve call.
		/// </summary>
		double chuteHeight = 6;

		/// <summary>
		/// Cable weights and tension; a clone goes into each RouteSettings, so a running build
		/// keeps the values it started with.
		/// </summary>
		CableProperties cp = new();

		/// <summary>
		/// Supplies the DTM surface for builds; a change in its dirty code clears the cross-profile
		/// cache.
		/// </summary>
		SurfaceBridge surfaceBridge = new();

		/// <summary>
		/// Free spans lower than this height in metres are dropped from the result.
		/// </summary>
		double minheight_m = 0.2;
		/// <summary>
		/// Free spans shorter than this length in metres are dropped from the result.
		/// </summary>
		double minlength_m = 3;

		/// <summary>
		/// Referenced object whose boundary polygon defines the no-go test for chute positions.
		/// </summary>
		readonly NMReference<ENMSelectable> nogo_boundary = new();

		/// <summary>
		/// Search tree over the no-go polygon; OnTimer rebuilds it when the referenced boundary
		/// changes and leaves it null when there is none.
		/// </summary>
		Alvetro.Common.MGeometry.EPolygon2D.linetree? nogo_tree;

		/// <summary>
		/// Free-span method options built in the constructor; alternative_fs_load looks them up by
		/// type and falls back to element 0.
		/// </summary>
		FreespanCalculator[] fscalculators;
		/// <summary>
		/// Selected free-span method; a clone of it does the draping in each build.
		/// </summary>
		FreespanCalculator fsc;

		/// <summary>
		/// Inside means a chute position is good only inside the no-go polygon; Outside means only
		/// outside it.
		/// </summary>
		AreaGood boundarytype;


		/// <summary>
		/// Simulation panel whose frame and tail select the catenary curves drawn in 3D.
		/// </summary>
		SimulationPanel simulationPanel = new SimulationPanel();
		/// <summary>
		/// Used both as the grid slider label and by isSlopePropertyActive; if the two differ, the
		/// side-slope indicators never show.
		/// </summary>
		const string SLOPE_LABEL = "Slope calculation distance";

		/// <summary>
		/// Picks element 0 of each option array as the default, so the array order fixes the
		/// default curve method, vessel and free-span method.
		/// </summary>
		public NMRoute()
			{
			curveCalculator = curveCalculators[0];
			_routePlannerVessel = vessels[0];

			this.EModel.Name = "Route";
			List<FreespanCalculator> v = new ();
			v.Add(new CatenaryFreespanCalculator());
			v.Add(new TurnRadiusFreespanCalculator());
			v.Add(new Equilibrium());
			v.Add(new NoneFreespanCalculator());
			this.fscalculators = v.ToArray();
			this.fsc = this.fscalculators[0];
			}

		public static void s_onRoutePlanner(logWindowParams p)
			{
			// Returns without creating anything if the user cancels the line choice.
			if (!NMUtil.getInitialHostLineFromUser(out EDigitizedLine line, "Route planner")) return;

			RoutesFolder RouteFolder = GlobalSingleton.DataModel.getRoutesFolder(true);

			NMRoute newroute = new NMRoute();
			// Names the route uniquely among the children of the routes folder.
			newroute.EModel.Name = RouteFolder.getUniqueChildName("Route");

			RouteFolder.AddChild(newroute, true);
			newroute.setHostLine(line);
			// The host line is set before the depth view opens, so the first timer tick already
			// has a line to build from.
			newroute.onNewRouteDepthView();

			newroute.Select(newroute);
			}

		void setHostLine(EDigitizedLine v)
			{
			this.line.Target = v;
			}


		public override void GetContextMenuItems(ToolStripItemCollection items)
			{
			base.GetContextMenuItems(items);
			items.Add(new ToolStripSeparator());

			// The order of the names in getViewItems must match the tests in handleViewItemClick.
			ENMSelectable.addSubMenu("Views", items,this.getViewItems,this.handleViewItemClick);
			items.Add(new ToolStripSeparator());

			items.Add("Catenary calculator");
			items.Add("Simulation panel");


			items.Add(new ToolStripSeparator());
			items.Add("Export route...");
			items.Add("Export free spans...");
			items.Add("Export vessel route as shape...");
			items.Add("Add property area");
			}

		void getViewItems(List<string> v)
			{
			v.Add("Depth");
			v.Add("Side slope");
			v.Add("Along slope");
			v.Add("Bending");
			}

		void handleViewItemClick(int i)
			{
			// Each test post-decrements i, so exactly one call matches. For i = 2, the first test
			// sees 2 and leaves 1, the second sees 1 and leaves 0, and the third matches and opens
			// the along-slope view.
			if (i-- == 0) this.onNewRouteDepthView();
			if (i-- == 0) this.onNewRouteSlopeAcrossView();
			if (i-- == 0) this.onNewRouteSlopeAlongView();
			if (i-- == 0) this.onNewRouteBendingView();
			}

		public override int OnContextMenuCommand(int nIndex)
			{
			// The base handler processes its own entries and returns the remaining index. The
			// tests below must follow the order of the Add calls in GetContextMenuItems, and each
			// post-decrement moves on to the next entry.
			nIndex = base.OnContextMenuCommand(nIndex);
			--nIndex;
			if (nIndex-- == 0) { this.onCatenaryCalculator(); }
			if (nIndex-- == 0) { this.onSimulationPanel(); }



			if (nIndex-- == 0) { this.onExportRoute(); }
			if (nIndex-- == 0) { this.onExportFreespans(); }
			if (nIndex-- == 0) { this.onExportVesselRouteAsShape(); }
			if (nIndex-- == 0) { this.onAddPropertyArea(); }

			return nIndex;
			}

		void onAddPropertyArea()
			{
			var a = new NMPropertyArea();
			AddChild(a);
			}

		/// <summary>
		/// Writes each free span of the current route as one semicolon-separated CSV row of KPs,
		/// length, height and end coordinates. It stops with a message when there is no route,
		/// vessel route or span list.
		/// </summary>
		void onExportFreespans()
			{
			string title = "Export free spans";
			Route? rrep = _route;
			if (rrep == null)
				{
				EMessageBox.ShowError("No route", title);
				return;
				}

			List<VesselRoutePoint>? vesselroute = getVesselRoute_cm();
			if (vesselroute == null)
				{
				EMessageBox.ShowError("No route", title);
				return;
				}

			List<freespan>? fss = rrep.freespans;
			if (fss == null)
				{
				EMessageBox.ShowError("No free spans", title);
				return;
				}


			string? fn = NaviModel.UI.GUI.saveFileDialog(this, "fs", title);
			if (fn == null) return;

			CsvWriter csv = new CsvWriter(new string[] {
			"ID",
			"Start|$KP",
			"End|$KP",
			"Highest|$KP",
			"Reference|$KP",

			"Length|$XY",
			"Height|$XY",

			"EBeg|$XY",
			"NBeg|$XY",
			"ZBeg|$XY",

			"EEnd|$XY",
			"NEnd|$XY",
			"ZEnd|$XY"
			});
			csv.separator = ";";

			// Span IDs in the file start at 1.
			int counter = 1;
			foreach (freespan fs in fss)
				{
				// Span indices index route points; getVesselRoute_cm makes one VesselRoutePoint
				// per route point, so the same indices work here.
				VesselRoutePoint p0 = vesselroute[fs.i0];
				VesselRoutePoint p1 = vesselroute[fs.i1];
				VesselRoutePoint ph = vesselroute[fs.iheighest];

				EVector3D cablepos0 = p0.cablePos_m;
				EVector3D cablepos1 = p1.cablePos_m;


				CsvWriter.row r = csv.addrow();
				r.add(counter);
				r.add(p0.kp);
				r.add(p1.kp);
				r.add(ph.kp);
				// Reference KP at the highest point, taken from the data model's KP provider
				// rather than distance along this route.
				r.add(ph.refkp);
				r.add(fs.length_m);
				r.add(fs.height_m);
				r.add(cablepos0.x);
				r.add(cablepos0.y);
				r.add(cablepos0.z);
				r.add(cablepos1.x);
				r.add(cablepos1.y);
				r.add(cablepos1.z);
				++counter;
				}


			csv.write(fn, title);

			}

		double getKp(EVector3D p_m)
			{
			// KP of a position in metres from the data model's provider, stored as refkp in
			// exports.
			return GlobalSingleton.DataModel.GetKp(p_m);
			}


		static string getKp(NaviModel.Runline.NMRunline? kpp, EVector3D p_m)
			{
			// Returns "NA" without a KP provider; otherwise it converts the position to KP in the
			// unit scheme and formats it with three decimals in invariant culture.
			if (kpp == null) return "NA";
			return GlobalUnitScheme.GetKPValue(kpp.PositionToKp(p_m)).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
			}

		/// <summary>
		/// Create a table with the limits of all spans that are freestanding.
		/// </summary>
		/// <returns>Null if should be disregarded</returns>
		static List<freespan>? calculateFreespans(List<RoutePoint>? v, List<double> dal2d, freespansettings fss)
			{
			// Null input gives null, which callers treat as "no free spans".
			if (v == null) return null;
			freespan? fs = null;
			List<freespan> r = new();
			for (int i = 0; i < v.Count; ++i)
				{
				EVector3D xc0 = v[i].xp.center;
				EVector3D p0 = v[i].cable_bottom_pos_cm;

				// Terrain centre z minus cable-bottom z, converted from centimetres to metres;
				// only positive values count as free span.
				double h = (xc0.z - p0.z) * 0.01;

				// Consecutive positive points form one span and any other point closes it. For h
				// over indices 0..5 = [0, 0.5, 1.2, 0.3, 0, 0], one span comes out with i0 = 1, i1
				// = 3, highest index 2 and height 1.2.
				if (h > 0)
					{
					if (fs == null)
						{
						fs = new freespan();
						fs.i0 = i;
						r.Add(fs);
						}

					fs.i1 = i;
					if (h > fs.height_m)
						{
						fs.iheighest = i;
						fs.height_m = h;
						}
					}
				else
					{
					fs = null;
					}
				}

			foreach (freespan fs1 in r)
				{
				// Widens each span by one point on each side to reach the neighbouring contact
				// points, clamped to the list bounds; in the example above the span becomes 0..4.
				fs1.i0 = Alvetro.Common.MGeometry.Geometry.Clamp(fs1.i0 - 1, 0, v.Count - 1);
				fs1.i1 = Alvetro.Common.MGeometry.Geometry.Clamp(fs1.i1 + 1, 0, v.Count - 1);
				}


			foreach (freespan fs1 in r)
				{
				// Length is the 2D distance along between the widened ends, for example dal2d[4] -
				// dal2d[0].
				fs1.length_m = dal2d[fs1.i1] - dal2d[fs1.i0];
				}

			List<freespan> r2 = new List<freespan>(r.Count);
			foreach (freespan fs1 in r)
				{
				// Keeps a span only when it reaches both the minimum height and the minimum
				// length.
				if (fs1.height_m < fss.minheight_m) continue;
				if (fs1.length_m < fss.minlength_m) continue;
				r2.Add(fs1);
				}

			// Marks a span when any interior point lies in a curve; r2 holds the same span
			// objects, so the returned spans carry the flag.
			foreach (freespan fs1 in r)
				{
				for (int i = fs1.i0 + 1; i <= fs1.i1 - 1; ++i)
					{
					if (v[i].inCurve)
						{
						fs1.hasCurve = true;
						break;
						}
					}

				}


			return r2;

			}







		/// <summary>
		/// This interface is a work in progess and may change without notice.
		/// This allows collecting extra linear profiles that should be visualized with axis from 3D and 2D views.
		/// </summary>
		/// <param name="v">The collection is handed into the method, and exitsting content can remain in it.</param>
		public override void collectKpAxisObjects(List<KpAxisDrawable> v)
			{
			base.collectKpAxisObjects(v);
			v.Add(this);
			}

		public override void getStripNames(List<string> v)
			{
			v.Add("Route free spans");
			}

		public override List<KpAxisWindow.KPAxisRange>? collectKpAxisStrip(string sNames, double kp0, double kp1)
			{
			// Copies _route into a local so that a swap by a finishing build cannot change it
			// during the loop.
			Route? routecall = _route;

			NaviModel.Runline.NMRunline? linecall = GlobalSingleton.DataModel.GetKpProvider(null);
			if (linecall == null) return null;

			List<freespan>? fss = routecall != null ? routecall.freespans : null;
			if (fss == null) return null;

			List<KpAxisWindow.KPAxisRange> r = new List<KpAxisWindow.KPAxisRange>();


			List<RoutePoint> rp = routecall!.v;
			for (int i = 0; i < fss.Count; ++i)
				{
				freespan fs = fss[i];
				RoutePoint p0 = rp[fs.i0];
				RoutePoint p1 = rp[fs.i1];
				// Span ends are cable-bottom positions converted from centimetres to metres before
				// the KP lookup.
				double kpp0 = linecall.PositionToKp(p0.cable_bottom_pos_cm * 0.01);
				double kpp1 = linecall.PositionToKp(p1.cable_bottom_pos_cm * 0.01);

				// Skips spans wholly outside the requested KP window; spans that partly overlap
				// are kept whole.
				if (kpp0 > kp1) continue;
				if (kpp1 < kp0) continue;

				KpAxisWindow.KPAxisRange k = new KpAxisWindow.KPAxisRange(kpp0, kpp1, Pens.Red, "Route free spans");


				r.Add(k);
				}

			return r;
			}







		void onCatenaryCalculator()
			{
			CatenaryTool.s_onCatenaryTool(null);
			}


		#region Attribute editor...
		public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
			{
			// Fields are bound by their name strings, so renaming a field requires updating its
			// string here. addClass shows the settings of whichever free-span and curve method is
			// selected when the grid is built.
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Cable properties");
			dgc.addSlider("Cable weight dry", this.cp, "cableWeightDry", "kg/m", 1, 1, 500);
			dgc.addSlider("Cable weight wet", this.cp, "cableWeightWet", "kg/m", 1, 1, 500);
			dgc.addDoubleWithXYUnit("Diameter", "cableDiameter_m", 1, "Diameter of the cable.");
			dgc.addCategory("Route modelling");
			ReferenceExtensions.addReference(dgc,"Reference Line", this.line, "Line to calculate route along");
			dgc.addDoubleWithXYUnit("Node interval", "touchDownPointInterval_m", 1, "Touch down point interval. A larger interval improves performance. Interval smaller than cell size is not recommended.");
			dgc.addSlider("Tension", this.cp, "tension_kg", "kg", 1, 1, 1000);

			dgc.addDoubleWithXYUnit("Turn radius", "turnRadius_m", 1, "Maximum allowed turn radius for the route");
			// The slider label is SLOPE_LABEL, which isSlopePropertyActive compares against to
			// show the side-slope indicators.
			dgc.addSliderWithXYUnit(SLOPE_LABEL, "slope_calculation_distance_m", 0.1, 10, "Distance from the cable to sample the DTM for calculating side slope. A value of 3 gives us a total distance of 6 between beasureing points.");

			dgc.addClass(this.surfaceBridge);



			dgc.addCategory("View");
			dgc.addColor("Color", "lineColor", "Color of the cable");
			dgc.addBool("Nodes", "shouldDrawNodes", "Toggle node points on/off along the cable.");

			dgc.addCategory("Free span modelling");
			dgc.addList("Method", "fsc", this.fscalculators);
			dgc.addClass(this.fsc);

			dgc.addCategory("Free span filtering");
			dgc.addDoubleWithXYUnit("Minimum length", "minlength_m", 1,"");
			dgc.addDoubleWithXYUnit("Minimum height", "minheight_m",1,"");

			dgc.addCategory("Catenary simulation");
			dgc.addSliderWithXYUnit("Chute height", "chuteHeight", 0.0, 20, "", false);
			dgc.addList("Curve method", "curveCalculator", curveCalculators, "");
			dgc.addClass(curveCalculator);

			dgc.addCategory("No-go area");
			dgc.addBoundary("Boundary", nogo_boundary, "");
			dgc.addEnum("Vessel allowed", "boundarytype", "");

			dgc.addCategory("Vessel");
			dgc.addBool("Route", "shouldDrawVesselRoute", "");
			dgc.addList("Type", "_routePlannerVessel", this.vessels, "");
			dgc.addClass(_routePlannerVessel);
			}



		#endregion

		#region Serialization...
		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
			{
			// Each call reads or writes through its ref argument, and the default applies when a
			// key is absent. The key strings are the stored format, so renaming a key leaves
			// existing files on the default.
			base.Serialize(ser);
			ser.SerializeReference<EDigitizedLine>(this.line, "HostLine");
			ser.SerializeDouble(ref this.center_pct, "ViewCenter", 0.5);
			ser.SerializeDouble(ref this.width_pct, "ViewWidth", 1.05);
			ser.SerializeDouble(ref this.turnRadius_m, "TurnRadius", 10);
			ser.SerializeDouble(ref this.cableDiameter_m, "Diameter", 0.3);
			ser.SerializeDouble(ref this.slope_calculation_distance_m, "SlopeCalculationDistance", 3);

			ser.SerializeDouble(ref this.minheight_m, "MinHeight", 0.2);
			ser.SerializeDouble(ref this.minlength_m, "MinLength", 3);

			ser.SerializeDouble(ref this.touchDownPointInterval_m, "TouchDownPointInterval", 1.0);

			ser.SerializeDouble(ref this.chuteHeight, "ChuteHeight", 0);
			ser.SerializeBool(ref this.shouldDrawVesselRoute, "DrawVesselRoute", true);
			ser.SerializeBool(ref this.shouldDrawNodes, "DrawNodes", true);
			ser.SerializeEnum(ref this.boundarytype, "VesselAllowed", AreaGood.Inside);
			ser.SerializeOptions<RoutePlannerVessel>("VesselType", ref this._routePlannerVessel, this.vessels);

			ser.SerializeOptions<CurveCalculator>("CatenaryMethod", ref this.curveCalculator, this.curveCalculators);
			ser.SerializeReference<ENMSelectable>(this.nogo_boundary, "NogoBoundary");

			// alternative_fs_load offers another way to choose the free-span method from the
			// stored data.
			ser.SerializeOptions("FreespanCalculator", ref fsc, this.fscalculators, alternative_fs_load);

			ser.SerializeDouble(ref cp.cableWeightDry, "CableWeightDry_kgpm", 80);
			ser.SerializeDouble(ref cp.cableWeightWet, "CableWeightWet_kgpm", 48);
			ser.SerializeDouble(ref cp.tension_kg, "Tension_kg", 750);

			ser.SerializeSerializable(this.surfaceBridge, "Surface");



			}

		/// <summary>
		/// Reads the boolean key CalculateFreespans: true selects TurnRadiusFreespanCalculator and
		/// false NoneFreespanCalculator. Returns false when the key could not be read, and
		/// otherwise true after falling back to element 0 if the type is not in the array.
		/// </summary>
		bool alternative_fs_load(ESerializer ser)
			{
			bool calculateFreespans = false;
			if (ser.SerializeBool(ref calculateFreespans, "CalculateFreespans", false) == false) return false;
			if (calculateFreespans)
				{
				this.fsc = this.fscalculators.FirstOrDefault(k => k is TurnRadiusFreespanCalculator);
				}
			else
				{
				this.fsc = this.fscalculators.FirstOrDefault(k => k is NoneFreespanCalculator);
				}
			
			if(this.fsc == null) fsc = this.fscalculators[0];
			return true;


			}

		#endregion

		#region Route plotting...
		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
			{
			// Capability query: this object supplies exactly one line.
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
				{
				pcp.isSingleLine = true;
				return true;
				}

			if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
				{
				List<RoutePoint>? rp = this._route?.v;
				if (rp != null)
					{
					// Cable-bottom positions are kept in centimetres and are scaled by 0.01 to
					// metres for the collection.
					List<EVector3D> l = rp.Select(x => x.cable_bottom_pos_cm).ToList();
					pcp.addLine(this, Geometry.scale(l, 0.01), GetLabel());

					}
				return true;
				}

			// Any other task is not handled here.
			return false;
			}
		#endregion

		void onExportVesselRouteAsShape()
			{
			// Exports the chute track in metres as one polyline part; it stops on an empty route,
			// on a declined invalid-records prompt, or when geodesy or the file name is not
			// provided.
			List<VesselRoutePoint>? vesselroute = getVesselRoute_cm();
			if (vesselroute == null) return;
			if (!verifyAboutInvalidRecords(vesselroute)) return;

			SimpleGeodesy? geo;
			if (!DBSurvey.Helper.TryGetSimpleGeodesy(true, out geo)) return;

			string? fn = EFile.saveFileDialog("Shape (*.shp)|*.shp",GlobalSingleton.DataModel.ExportPath, "RoutePlanner_RecentVesselRoutePlath");
			if (fn == null) return;

			// 3 is the PolyLine shape type of the ESRI shapefile format.
			const int shapeTypePolyLine = 3;
			List<EVector3D> points = vesselroute.Select(k => k.chutePos_m).ToList();
			ShapeFile shp = new ShapeFile();
			ShapeFile.PolylineType item = new ShapeFile.PolylineType(shapeTypePolyLine);
			item.parts.Add(points);
			shp.m_vItems.Add(item);
			shp.save(fn, geo);

			EUtil.showFileReadyMessage(fn, "Save vessel route as shape");
			}

		/// <summary>
		/// Writes one CSV row per point with the values in header order; area and source flags are
		/// written as text, OK or ILLEGAL and INTERPOLATED or DTM.
		/// </summary>
		static void exportNow(List<VesselRoutePoint> points,string fn)
			{


			CsvWriter csv = new CsvWriter(new string[] {
				"DAL|$KP",
				"Reference|$KP",
				"Cable E|$XY",
				"Cable N|$XY",
				"Cable Z|$Z",
				"Chute E|$XY",
				"Chute N|$XY",
				"Chute Z|$Z",

				"Cable length|$XY",
				"Catenary length|$XY",
				"Total cable out|$XY",

				"DTM Z|$Z",
				"Freespan|$XY",
				"Bending|deg",
				"DTM slope across|deg",
				"DTM slope along|deg",
				"Area OK",

				"Cable Z Source"
			});

			foreach (VesselRoutePoint p in points)
				{
				CsvWriter.row r = csv.addrow();
				r.add(p.kp);
				r.add(p.refkp);
				r.add(p.cablePos_m.x);
				r.add(p.cablePos_m.y);
				r.add(p.cablePos_m.z);
				r.add(p.chutePos_m.x);
				r.add(p.chutePos_m.y);
				r.add(p.chutePos_m.z);
				r.add(p.cableLength_m);
				r.add(p.catenaryLength_m);
				r.add(p.totalCableOut_m);
				r.add(p.terrainz_m);
				r.add(p.freespan_m);
				r.add(p.cableBending3D);
				r.add(p.terrainSlopeAcross);
				r.add(p.terrainSlopeAlong);
				r.add(p.goodArea ? "OK" : "ILLEGAL");
				r.add(p.interpolated?"INTERPOLATED":"DTM");
				}


			csv.write(fn, "Export route");
			}

		void onExportRoute()
			{
			List<VesselRoutePoint>? vesselroute = getVesselRoute_cm();
			if (vesselroute == null) return;
			if (!verifyAboutInvalidRecords(vesselroute)) return;

			ExportSettings? e = AutoForm.getFromUser<ExportSettings>("Export Route");
			if (e == null) return;


			string? fn = e.fn.getFn(this,"cab");
			if (fn == null) return;

			// Resampling runs only when asked for and with a positive step. The step is in metres
			// while kp is in kilometres, so dividing by 1000 gives the KP step; for example 25 m
			// becomes 0.025.
			if (e.interpolate && e.step_m > 0)
				vesselroute = interpolateToExcactSteps(vesselroute, e.step_m / 1000 );




			exportNow(vesselroute,fn);

			}


		/// <summary>
		/// Dialog settings for the route export: target file, whether to resample, and the step in
		/// metres.
		/// </summary>
		class ExportSettings : AutoForm.Host
			{
			public ExportFileName fn = new ExportFileName();
			public bool interpolate = false;
			public double step_m = 0.0;

			public void ExposeGui(AutoControl.Handler v)
				{
				v.Check("Interpolate", ref interpolate, true, true, true);
				v.DoubleWithXYUnit("Step", ref step_m, 1, null, true, -1, interpolate);
				fn.ExposeGui(v);
				}
			}


		/// <summary>
		/// One exported point: kp is the 2D distance along in kilometres, refkp is the data model
		/// KP, and positions and lengths are in metres.
		/// </summary>
		class VesselRoutePoint
			{
			public double kp;
			public double refkp;
			public EVector3D chutePos_m;
			public EVector3D cablePos_m;
			public double terrainz_m;
			public double freespan_m;
			public double cableLength_m;
			public double catenaryLength_m;
			public double totalCableOut_m;
			public double cableBending3D;
			public double terrainSlopeAcross;
			public double terrainSlopeAlong;
			public bool goodArea;
			public bool interpolated;
			}


		/// <summary>
		/// Resamples from KP 0 up to and including the last KP in kpstep increments, interpolating
		/// every numeric field between the bracketing points. With a last KP of 0.003 and a step of
		/// 0.001, samples fall at 0, 0.001, 0.002 and 0.003.
		/// </summary>
		static List<VesselRoutePoint> interpolateToExcactSteps(List<VesselRoutePoint> points,double kpstep)
			{

			List<VesselRoutePoint> res = new List<VesselRoutePoint>();
			List<double> kps = points.Select(k => k.kp).ToList();

			double kp = 0;
			while (kp <= points.Last().kp)
				{
				Geometry.PointAlongLine(kps, kp, out int ir, out double si);
				VesselRoutePoint v0 = points[ir];
				VesselRoutePoint v1 = points[ir + 1];
				VesselRoutePoint v = new VesselRoutePoint();
				v.chutePos_m = new ();
				v.cablePos_m = new();
				v.kp = Geometry.interpolate(v0.kp, v1.kp, si);
				v.refkp = Geometry.interpolate(v0.refkp, v1.refkp, si);
				v.chutePos_m.x = Geometry.interpolate(v0.chutePos_m.x, v1.chutePos_m.x, si);
				v.chutePos_m.y = Geometry.interpolate(v0.chutePos_m.y, v1.chutePos_m.y, si);
				v.chutePos_m.z = Geometry.interpolate(v0.chutePos_m.z, v1.chutePos_m.z, si);
				v.cablePos_m.x = Geometry.interpolate(v0.cablePos_m.x, v1.cablePos_m.x, si);
				v.cablePos_m.y = Geometry.interpolate(v0.cablePos_m.y, v1.cablePos_m.y, si);
				v.cablePos_m.z = Geometry.interpolate(v0.cablePos_m.z, v1.cablePos_m.z, si);
				v.terrainz_m = Geometry.interpolate(v0.terrainz_m, v1.terrainz_m, si);
				v.freespan_m = Geometry.interpolate(v0.freespan_m, v1.freespan_m, si);
				v.cableLength_m = Geometry.interpolate(v0.cableLength_m, v1.cableLength_m, si);
				v.catenaryLength_m = Geometry.interpolate(v0.catenaryLength_m, v1.catenaryLength_m, si);
				v.totalCableOut_m = Geometry.interpolate(v0.totalCableOut_m, v1.totalCableOut_m, si);
				v.cableBending3D = Geometry.interpolate(v0.cableBending3D, v1.cableBending3D, si);
				v.terrainSlopeAcross = Geometry.interpolate(v0.terrainSlopeAcross, v1.terrainSlopeAcross, si);
				v.terrainSlopeAlong = Geometry.interpolate(v0.terrainSlopeAlong,v1.terrainSlopeAlong, si);
				// A resampled point is good only when both neighbours are good, and it counts as
				// interpolated when either neighbour is.
				v.goodArea = v0.goodArea && v1.goodArea;
				v.interpolated = v0.interpolated || v1.interpolated;
				kp+= kpstep;
				res.Add(v);
				}

			return res;

			}

		/// <summary>
		/// Return true if user wants to continue saving the file.
		/// Return false if you should not continue saving the file.
		/// Possible render invalid points in log as Err.
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		bool verifyAboutInvalidRecords(List<VesselRoutePoint> points)
			{
			// No invalid ranges means the export goes ahead without asking.
			List<IllegalRange> iranges = findInvalidRanges(points);
			if (iranges.Count == 0) return true;
			writeDetailsInLogWindow(iranges);

			// Button 0 saves anyway; button 1 opens the log window and still cancels the save; any
			// other result cancels.
			int result = EMessageBox.Show("Vessel route has invalid records. Details in log window.", "Invalid records", "Save anyway...|Open log window|Cancel", MessageIcon.Warning);
			if (result == 0) return true;
			if (result == 1) 
				{
				GlobalSingleton.MF.showLogWindow();
				}

			return false;
			}

		/// <summary>
		/// Logs each invalid range as its number and its begin and end 2D distance along in metres,
		/// rounded, formatted as a table.
		/// </summary>
		void writeDetailsInLogWindow(List<IllegalRange> iranges)
			{
			Route rrep = _route;

			List<List<string>> tvalues = new List<List<string>>();
			List<string> htext = new List<string>();
			htext.Add("Number");
			htext.Add("Begin");
			htext.Add("End");
			tvalues.Add(htext);
			GlobalSingleton.LogError("Vessel route invalid ranges");
			for (int i = 0; i < iranges.Count; ++i)
				{
				int i0 = iranges[i].i0;
				int i1 = iranges[i].i1;
				// Range indices are vessel-route indices, which match route point indices, so they
				// index dal2d directly.
				double x0 = rrep.dal2d[i0];
				double x1 = rrep.dal2d[i1];
				List<string> s2 = new List<string>();
				s2.Add( (i + 1).ToString()+":");
				s2.Add(Math.Round(x0).ToString());
				s2.Add(Math.Round(x1).ToString());
				tvalues.Add(s2);

				}

			foreach (string s in EUtil.formatTable(tvalues))
				{
				GlobalSingleton.LogError(s);
				}
			}

		/// <summary>
		/// Groups consecutive points whose chute z is NaN into ranges. NaN at indices 3, 4 and 7
		/// gives [3,4] and [7,7]. NaN comes from an empty catenary curve in getVesselRoute_cm.
		/// </summary>
		static List<IllegalRange> findInvalidRanges(List<VesselRoutePoint> points)
			{
			IllegalRange? k = null;
			List<IllegalRange> r = new();
			for (int i = 0; i < points.Count; ++i)
				{
				if (double.IsNaN(points[i].chutePos_m.z))
					{
					if (k == null)
						{
						k = new IllegalRange();
						r.Add(k);
						}

					k.add(i);
					}
				else
					{
					k = null;
					}
				}
			return r;
			}

		/// <summary>
		/// Turns the current Route into one VesselRoutePoint per route point in metres; returns
		/// null when no build has finished.
		/// </summary>
		List<VesselRoutePoint>? getVesselRoute_cm()
			{
			Route? route = _route;
			if (route == null) return null;
			List<RoutePoint> points = route.v;
			List<VesselRoutePoint> vr = new List<VesselRoutePoint>();
			// Running length of cable laid on the bottom: the 3D distance between consecutive
			// cable-bottom points, added up and converted to metres.
			double cableLength_m = 0;

			for (int i = 0; i < points.Count; ++i)
				{
				if (i >= 0 && i < points.Count())
					{

					// Tangent of the route at this point, taken from the route's cablett points,
					// used to place the chute ahead of the touchdown point.
					EVector3D tan = new EVector3D(Geometry.getDirectionVector(route.cablett.m_vPoints, i));
					EVector3D up = new EVector3D(0, 0, 1);

					// calculate chute position
					List<EVector2D> curve = this.curveCalculator.getCurve(points[i].cable_bottom_pos_cm.z * 0.01, this.chuteHeight, points[i].cableSlopeAlong, cp);

					if (i > 0)
						{
						EVector3D p0 = points[i - 1].cable_bottom_pos_cm;
						EVector3D p1 = points[i].cable_bottom_pos_cm;
						cableLength_m += p0.Distance(p1) * 0.01;
						}

					// An empty curve gives NaN here, so the chute position and catenary length
					// become NaN and findInvalidRanges reports the point.
					EVector2D curveLast = curve.Count > 0 ? curve.Last() : new EVector2D(double.NaN, double.NaN);
					double pipex_cm = curveLast.x * 100;
					double chutez_cm = curveLast.y * 100;

					// Chute position in centimetres: the 2D path point moved along the tangent by
					// the curve end's x and up by its y, both converted from metres.
					EVector3D p2 = new EVector3D(points[i].pp2d.p) + tan * pipex_cm + up * chutez_cm;

					double catenaryLength_m = curve.Count > 0 ? Geometry.calculateLength(curve) : double.NaN;

					VesselRoutePoint r = new VesselRoutePoint();
					// KP in kilometres from the 2D distance along in metres, for example 1250 m
					// becomes 1.25.
					r.kp = route.dal2d[i] * 0.001;
					r.refkp = getKp(points[i].cable_bottom_pos_cm * 0.01);
					r.chutePos_m = p2 * 0.01;
					r.cablePos_m = points[i].cable_bottom_pos_cm * 0.01;
					r.cableLength_m = cableLength_m;
					r.catenaryLength_m = catenaryLength_m;
					// Total cable paid out is the length already on the bottom plus the hanging
					// catenary length.
					r.totalCableOut_m = cableLength_m + catenaryLength_m;
					r.cableBending3D = points[i].cableBending3D;
					r.terrainSlopeAcross = points[i].terrainSlopeAcross;
					r.terrainSlopeAlong = points[i].terrainSlopeAlong;
					r.freespan_m = points[i].freespan;
					r.goodArea = points[i].goodArea;
					r.interpolated = points[i].interpolated;
					r.terrainz_m = points[i].xp.center.z * 0.01;
					vr.Add(r);
					}
				}


			return vr;
			}

		public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
			{
			base.drawProfile(g, profile);


			// Draws nothing extra while no route has been built, since the polyline is then null.
			profile.drawPolyline(this, g, this._route?.cablePolyline3D, GetLabel(), EProfile.profileDefinition.PointSymbol.None); 

			}




		#region 3d view...






		/// <summary>
		/// Draws the simulation curves first, then the cable with depth-buffer state saved around
		/// it, then the cursor arrow and slope indicators. Cable display settings are copied from
		/// the fields on every frame.
		/// </summary>
		public override void DrawGL(GLParameters Glp)
			{
			base.DrawGL(Glp);

			Route? r = this._route;
			
			if (r == null) return;
			List<RoutePoint>? v = r.v;
			if (v == null) return;

			EVector3D c = Glp.Camera.TargetENZ_cm;


			drawCatenaryCurves(Glp, v, c);

			eGl.PushAttributes(eGl.AttributeMask.DepthBufferBit);
			eGl.LineWidth(3);
			r.cablePolyline3D.m_dLineDiameter_cm = cableDiameter_m * 100;
			r.cablePolyline3D.m_dPointSize_m = cableDiameter_m * 1.1;
			r.cablePolyline3D.m_bDrawPoints = shouldDrawNodes;
			r.cablePolyline3D.lineColor = lineColor;
			r.cablePolyline3D.DrawGL(Glp);


			if(shouldDrawVesselRoute)
				{
				// Dashed pattern for the vessel route; PopAttributes below ends it.
				eGl.LineStripple(4, 0b1010101010101010);
				r.chutePolyline3D.DrawGL(Glp);
				}


			eGl.PopAttributes();

			drawCursorAlongLine(Glp, r);

			drawSideSlopeIndicators(Glp, r);
			}


		/// <summary>
		/// While the slope-distance grid row is selected, draws the left and right DTM sample
		/// points for up to 50 route points on each side of the point nearest the camera target.
		/// </summary>
		void drawSideSlopeIndicators(GLParameters Glp, Route rp)
			{
			if (rp.v.Count == 0) return;
			if (shouldDrawSlopeIndicators())
				{
				Glp.CameraLightBeg();
				int cf = this.getNearestFrame();
				int beg = Geometry.limit(cf - 50, 0, rp.v.Count - 1);
				int end = Geometry.limit(cf + 50, 0, rp.v.Count - 1);
				for (int i = beg; i <= end; ++i)
					{
					RoutePoint p = rp.v[i];
					Glp.DrawSphereManip(p.xp.left, 1);
					Glp.DrawSphereManip(p.xp.right, 1);
					}
				Glp.CameraLightEnd();

				}
			}

		public int getNearestFrame()
			{
			// Returns -1 without a route; otherwise the index of the cablett point nearest the
			// camera target, searched along the vertical direction.
			Route? rp = this._route;
			if (rp == null) return -1;
			EVector3D p = GlobalSingleton.getTargetENZ_cm(null);
			int i = rp.cablett.FindNearestPoint(p, new EVector3D(0, 0, 1));
			return i;
			}

		/// <summary>
		/// Draws the catenary curves of the simulation frames from frame - tail to frame, skipping
		/// indices outside the route. Each curve is drawn in the vertical plane along the route
		/// tangent.
		/// </summary>
		void drawCatenaryCurves(GLParameters glp, List<RoutePoint> v, EVector3D c)
			{
			if (!this.simulationPanel.visible) return;

			Route? rp = this._route;
			if (rp == null) return;

			eGl.PushAttributes(eGl.AttributeMask.EnableBit);
			int fr = this.simulationPanel.frame;
			for (int dfr = -this.simulationPanel.tail; dfr <= 0; ++dfr)
				{
				int i = fr + dfr;
				if (i >= 0 && i < v.Count)
					{

					EVector3D tan = new EVector3D(Geometry.getDirectionVector(rp.cablett.m_vPoints, i));
					EVector3D up = new EVector3D(0, 0, 1);

					// calculate chute position
					List<EVector2D> curve = this.curveCalculator.getCurve(v[i].cable_bottom_pos_cm.z * 0.01, this.chuteHeight, v[i].cableSlopeAlong, cp);

					if (curve.Count == 0) continue;

					List<EVector3D> pointlist = new List<EVector3D>();


					for (int k = 0; k < curve.Count; ++k)
						{
						EVector2D p2 = curve[k];
						// Curve point in metres: the path point with z set to 0, plus curve x
						// along the tangent and curve y up.
						EVector3D p3 = new EVector3D(v[i].pp2d.p * 0.01) { z = 0 } + tan * p2.x + up * p2.y;
						pointlist.Add(p3);
						}



					eGl.BeginLineStrip();
					for (int k = 0; k < pointlist.Count; ++k)
						{
						// Vertices are converted to centimetres and drawn relative to the camera
						// target c.
						eGl.glVertex((pointlist[k] * 100) - c);
						}
					eGl.End();

					EVector3D last = pointlist.Last();

					eGl.glColor(1, 1, 1);
					// The chute sphere is white in a good area and red otherwise.
					if (!v[i].goodArea) eGl.glColor(1, 0, 0);
					glp.DrawSphereManip(last * 100, 1);


					// The vessel is drawn at the curve end, scaled by 100 and turned to the
					// tangent heading.
					eGl.PushMatrix();
					eGl.glTranslate((last * 100) - c);

					double s = 100.0;
					eGl.Scale(s, s, s);

					eGl.Rotate(Geometry.heading(tan), 0, 0, -1);
					drawVessel();
					eGl.PopMatrix();
					}
				}
			eGl.PopAttributes();
			}

		void drawVessel()
			{
			if (_routePlannerVessel == null) return;
			_routePlannerVessel.draw();

			}



		#endregion

		/// <summary>
		/// Empty distance lists count as no route, so the lengths show NaN and int.MinValue marks
		/// counts that have no route.
		/// </summary>
		public override void getInfo(InfoWindowItems iw)
			{
			base.getInfo(iw);
			Route? route = this._route;
			List<double>? dal2d = route?.dal2d;
			if (dal2d is { Count: 0 }) dal2d = null;

			List<double>? dal3d = route?.dal3d;
			if (dal3d is { Count: 0 }) dal3d = null;

			iw.addCategory("Cable route summary");
			iw.addDoubleWithXYUnit("Route length 2D", dal2d == null ? double.NaN : dal2d.Last() );
			iw.addDoubleWithXYUnit("Route length 3D", dal3d == null ? double.NaN : dal3d.Last() );
			iw.addInt("Turn points", route == null ? int.MinValue : route.numOriginalPoints);
			iw.addInt("Number of free spans", route == null ? int.MinValue : route.freespans.Count);

			
			if (route != null)
				{
				// Top ten spans by height, each labelled with the KP of its start computed from
				// dal2d in kilometres.
				IEnumerable<freespan>? h = route.freespans?.OrderByDescending(k => k.height_m).Take(10);

				if (h != null)
					{
					iw.addCategory("Highest free spans");
					foreach (freespan item in h)
						{
						string kp = EUtil.FormatWithKPUnit(dal2d[item.i0] * 0.001 , 3,true);
						iw.addDoubleWithZUnit(kp, item.height_m);
						}
					}

				IEnumerable<freespan>? w = route.freespans?.OrderByDescending(k => k.length_m).Take(10);

				if (w != null)
					{
					iw.addCategory("Longest free spans");
					foreach (freespan item in w)
						{
						string kp = EUtil.FormatWithKPUnit(dal2d[item.i0] * 0.001, 3, true);
						string len = EUtil.FormatWithXYUnit(item.length_m, true);
						// Red marks spans that include curve points, green those that do not.
						iw.addStatus(kp,len, item.hasCurve?CoreColors.Red:CoreColors.Green);
						}

					}

				// Only spans with interior points in curves, the ten longest of them.
				IEnumerable<freespan>? w2 = route.freespans?.Where(k => k.hasCurve == true).OrderByDescending(k => k.length_m).Take(10);

				if (w2 != null)
					{
					iw.addCategory("Free spans in curves");
					foreach (freespan item in w2)
						{
						string kp = EUtil.FormatWithKPUnit(dal2d[item.i0] * 0.001, 3, true);
						string len = EUtil.FormatWithXYUnit(item.length_m, true);
						iw.addStatus(kp, len, item.hasCurve ? CoreColors.Red : CoreColors.Green);
						}

					}


				}
			}


		bool shouldDrawSlopeIndicators()
			{
			// Side-slope indicators show only while the slope-distance row is selected in the
			// property grid.
			return this.isSlopePropertyActive();
			}
		bool isSlopePropertyActive()
			{
			return GlobalSingleton.MF?._PropForm?.PropGrid?.SelectedGridItem?.Label == SLOPE_LABEL;
			}




		public override bool OnTimer(int ticks)
			{
			// View syncing runs before the rebuild check so that camera and profile stay aligned
			// even when nothing is rebuilt.
			syncViews();
			surfaceBridge.onTimer();

			bool b = base.OnTimer(ticks);

			// Toggling the slope row selection returns true so the indicators are redrawn.
			if (DirtyCheck.begin(this, "slope_property_active").add(isSlopePropertyActive()).isDirty())
				b = true;


			this.simulationPanel?.onTimer();

			bool rsch = DirtyCheck.begin(this, "rfgr").add(surfaceBridge.getDirtyCode()).isDirty();
			// A surface change replaces the cross-profile cache, since cached profiles hold z
			// values of the previous surface.
			if (rsch) cache = new ();

			GoodZoneCalculator gac;
			bool gc = DirtyCheck.begin(this, "gthy").add(this.getNogoRev()).isDirty();
			// The no-go tree is rebuilt only when the value from getNogoRev changes; without a
			// tree every position counts as good.
			if (gc) this.nogo_tree = this.getNogoArea()?.buildTree();
			if (this.nogo_tree == null) gac = new AllGoodCalculator();
			else gac = new AreaGoodZoneCalculator(this.nogo_tree, this.boundarytype==AreaGood.Inside);




			// Combines every build parameter listed here, including the free-span method type and
			// its settings and the cable properties, into one change check.
			bool dirty = DirtyCheck.begin(this, "routeDirty").add(this.turnRadius_m).add(this.touchDownPointInterval_m).add(this.minheight_m).add(this.minlength_m)
				.add(this.cableDiameter_m).add(this.slope_calculation_distance_m).add(this.boundarytype).add(this.getPropertyAreasHash())
				.add(this.fsc.GetType().GetHashCode()).add(this.fsc.getDirtyHash()).add(this.cp.getDirtyHash()).isDirty();


			List<EVector3D>? uu = this.getUserLine();
			// Skips the rebuild when surface, no-go, parameters and user line are all unchanged.
			if (!rsch && !gc && !dirty && sameLine(uu, this.userLine)) return b;


			// Stores the current line for the next comparison in sameLine.
			this.userLine = Geometry.scale(uu, 1.0);

			freespansettings fss = new freespansettings();
			fss.minheight_m = this.minheight_m;
			fss.minlength_m = this.minlength_m;


			RouteSettings rs = new RouteSettings();
			rs.controlpoints = userLine;
			rs.turnRadius_m = this.turnRadius_m;
			rs.touchDownPointInterval_m = this.touchDownPointInterval_m;
			rs.cableDiameter_m = this.cableDiameter_m;
			rs.slope_calculation_distance_m = this.slope_calculation_distance_m;
			rs.fss = fss;
			rs.cat = this.curveCalculator;
			rs.chuteHeight_m = this.chuteHeight;
			rs.goodZoneCalculator = gac;
			rs.pam = this.createPropertyAreaManager();
			// Clones keep the running build independent of grid edits made while it runs.
			rs.fsc = this.fsc.clone();
			rs.cp = this.cp.clone();

			// The lambda passes the field itself by ref, so the task sees later increments, while
			// the value argument is this build's own revision. The current cache object is
			// captured, so a build keeps filling the cache it started with.
			++lineRevision;

			ISurfaceQ? surface = surfaceBridge.getSurface();
			Task.Factory.StartNew(() => buildRoute(rs, surface, ref lineRevision, lineRevision, this.cache));




			return b;
			}

		/// <summary>
		/// Order-dependent hash of the child property areas: each step multiplies by 397 and then
		/// XORs. Child hashes 5 and 7 give 5, then 5*397 = 1985, XOR 7 = 1990.
		/// </summary>
		int getPropertyAreasHash()
			{
			int hash = 0;
			foreach (NMPropertyArea a in this.getSelectables<NMPropertyArea>(true))
				{
				hash= hash * 397 ^ a.getHash();
				}

			return hash;
			}

		PropertyAreaManager createPropertyAreaManager()
			{
			// Property areas combined with the base turn radius; the softening step uses this
			// manager as its turn-radius provider.
			PropertyAreaManager r = new PropertyAreaManager(this.turnRadius_m);
			foreach (NMPropertyArea pa in this.getSelectables<NMPropertyArea>())
				r.Add(pa.getPropertyArea());

			return r;
			}

		int getNogoRev()
			{
			// Zero when no boundary is referenced; otherwise the hash of the referenced object's
			// GUID.
			return this.nogo_boundary.Target?.GUID.GetHashCode() ?? 0;
			}
		EPolygon2D? getNogoArea()
			{
			return this.nogo_boundary.Target?.getPolylineCollectionBoundary(0.01);
			}

		/// <summary>
		/// Checked for updates if things changed in the world.
		/// Reason for having this solid and outside the rebuild every time routine is that user can browse and zoom around
		/// the route without this method rebuilding the curve for no reason.
		/// 
		/// User can them mouse-move a bit so the same profile renders more detailed, and so on. When user stops changing the width,
		/// the last version if detailed, and better correspondning width is applied.
		/// 
		/// </summary>
		void syncViews()
			{
			Route? r = this._route;
			if (r == null) return;

			// A changed profile window moves the camera. viewDirty_3D is then called only to
			// record the new camera, so the move is not read back as a user pan.
			if (viewDirty_profs())
				{
				update3DView();
				viewDirty_3D();
				}


			// A camera move recentres the profiles. If the nearest cablett point sits between
			// distances 400 m and 410 m with si 0.5, d is 405; on a 2000 m route centre becomes
			// 0.2025, and a 100 m screen width gives width 0.05.
			if (viewDirty_3D())
				{
				// sync other profiles with the moved camera
				EVector3D h = GlobalSingleton.getTargetENZ_cm(null);
				if (h != null)
					{
					r.cablett.FindNearestAlong(h, null, out int i, out double si, true);
					Console.WriteLine(i.ToString()+","+si.ToString());
					if(0<=i && i < r.dal2d.Count())
						{
						double d0 = r.dal2d[i];
						double d1 = r.dal2d[i + 1];
						double d = (d1 - d0) * si + d0;
						double totaldal = r.dal2d.Last();
						this.center_pct = d / totaldal;
						this.width_pct = GlobalSingleton.glp.Camera.screenWidth_m / totaldal;

						// Records the new centre and width so the next tick does not read them as
						// a profile change and move the camera back.
						viewDirty_profs();
						}

					}
				}
			}


		/// <summary>
		/// True when width or centre differ from the previous call. Every call stores the current
		/// values, so calling it also resets the check.
		/// </summary>
		bool viewDirty_profs()
			{
			DirtyCheck dc = DirtyCheck.begin(this, "profdirty");
			dc.add(width_pct);
			dc.add(center_pct);
			return dc.isDirty();
			}

		/// <summary>
		/// Used for pan and zoom of the 3d view
		/// </summary>
		/// <returns></returns>
		bool viewDirty_3D()
			{
			// 1e300 stands for "no camera", so a camera that appears or disappears counts as a
			// change.
			double camx = 1e300;
			double camy = 1e300;
			double camw = 1e300;

			ECamera? cam = GlobalSingleton.glp?.Camera;
			if(cam != null)
				{
				EVector3D target = cam.TargetENZ_cm;
				camx = target.x;
				camy = target.y;
				camw = cam.screenWidth_m;
				}

			DirtyCheck dc = DirtyCheck.begin(this, "camdirty");
			dc.add(camx);
			dc.add(camy);
			dc.add(camw);
			return dc.isDirty();
			}

		/// <summary>
		/// Runs on the background task and publishes the result only when no newer build has
		/// started and this build finished, then refreshes all views.
		/// </summary>
		void buildRoute(RouteSettings rs, ISurfaceQ? sur, ref int lineRevision, int myRevision, ConcurrentDictionary<PathPoint, DTMCrossProfile> cache)		{
		Route? glp = buildRouteNow(rs, sur, ref lineRevision, myRevision, cache);
			if (this.lineRevision != myRevision) return;
			if (glp == null) return;

			this._route = glp;
			GlobalSingleton.updateAllViews();
			}

		static Route? buildRouteNow(RouteSettings rs, ISurfaceQ? sur, ref int lineRevision, int myRevision, ConcurrentDictionary<PathPoint, DTMCrossProfile> cache)
			{
			// No host line means no route.
			if (rs.controlpoints == null) return null;
			table t = new table();

			// Densifies the control points at the touchdown interval in centimetres.
			List<EVector3D> uu = Geometry.interpolatePolyline(rs.controlpoints, rs.touchDownPointInterval_m * 100, true, true);
			// The control line indices refer to positions in uu as densified, before softening
			// moves its points.
			ControlLine cl = getControlLine(rs.controlpoints, sur, uu);

			softenToAcceptableTurnRadius(uu, rs.pam, ref lineRevision, myRevision, t);
			// Stops early when a newer build has started during softening.
			if (lineRevision != myRevision) return null;

			List<RoutePoint> v = new List<RoutePoint>(uu.Count);
			List<PathPoint> newPathPoints = new List<PathPoint>();
			List<DTMCrossProfile> newProfiles = new List<DTMCrossProfile>();
			for (int i = 0; i < uu.Count; ++i)
				{
				// Each path point, together with its neighbours, is the cache key; a hit reuses a
				// cross profile already filled from the DTM.
				PathPoint pp = getPathPoint(uu, i);
				if (!cache.TryGetValue(pp, out DTMCrossProfile? xp))
					{
					xp = new DTMCrossProfile();
					EVector3D n = pp.getNormal();
					// The left and right samples lie along the path normal at the slope distance
					// converted to centimetres.
					xp.left = pp.p + n * -rs.slope_calculation_distance_m * 100;
					xp.right = pp.p + n * rs.slope_calculation_distance_m * 100;
					xp.center = pp.p;
					newPathPoints.Add(pp);
					newProfiles.Add(xp);
					}

				RoutePoint rp = new RoutePoint();
				rp.pp2d = pp;
				rp.xp = xp;
				v.Add(rp);
				}

			// Queries only the new profiles, three points each. The profile vectors are then read
			// back for their z, so getDTMZ is expected to write z into these same objects.
			List<EVector3D> query = new List<EVector3D>(newProfiles.Count * 3);
			foreach (DTMCrossProfile xp in newProfiles)
				{
				query.Add(xp.left);
				query.Add(xp.center);
				query.Add(xp.right);
				}

			if (lineRevision != myRevision) return null;
			sur.getDTMZ(query);

			List<EVector3D> left = new List<EVector3D>(v.Count);
			List<EVector3D> center = new List<EVector3D>(v.Count);
			List<EVector3D> right = new List<EVector3D>(v.Count);
			foreach (RoutePoint rp in v)
				{
				left.Add(rp.xp.left);
				center.Add(rp.xp.center);
				right.Add(rp.xp.right);
				}

			// Records raw DTM gaps before InterpolateInvalid_z replaces the sentinels, so the
			// interpolated flag reflects the surface data.
			for (int i = 0; i < v.Count; ++i)
				v[i].interpolated = center[i].z == INVALID_Z;

			// The lists hold the profile vectors themselves, so values filled in here also land in
			// the profiles and in the cache.
			Geometry.InterpolateInvalid_z(left, INVALID_Z);
			Geometry.InterpolateInvalid_z(center, INVALID_Z);
			Geometry.InterpolateInvalid_z(right, INVALID_Z);

			// New profiles are cached only after they are filled, so later builds reuse complete
			// values.
			for (int i = 0; i < newPathPoints.Count; ++i)
				cache[newPathPoints[i]] = newProfiles[i];

			foreach (RoutePoint rp in v)
				rp.cable_bottom_pos_cm = new EVector3D(rp.xp.center);

			// The list holds the route points' own vectors, so changes made through it appear in
			// cable_bottom_pos_cm.
			List<EVector3D> cableBottom = v.Select(rp => rp.cable_bottom_pos_cm).ToList();
			snapToLiftedPoints(cl, cableBottom);

			double t0 = HiPerfTimer.GetTime_ms();
			FSSettings fs = new FSSettings();
			fs.turnRadius = rs.turnRadius_m * 100;
			fs.cp = rs.cp;
			rs.fsc.drapeWithConstrains(cableBottom, fs);
			double t1 = HiPerfTimer.GetTime_ms();
			t.newrow();
			t.add("Name", "Calculating free spans");
			t.add("Time", (t1 - t0).ToString("F2") + " ms");

			// Display line lowered by the cable radius in centimetres; a diameter of 0.3 m
			// subtracts 15 cm from z.
			List<EVector3D> cableLine = cableBottom.Select(k => new EVector3D(k.x, k.y, k.z - 100 * rs.cableDiameter_m * 0.5)).ToList();

			if (lineRevision != myRevision) return null;

			// Order matters: slopes use the final cable bottoms, chute positions need
			// cableSlopeAlong, and the no-go test needs chute positions.
			updateSlopes(v, t);
			updateBending(v, t);
			updateChutePosition(v, rs.cat, rs.cp, rs.chuteHeight_m, cableBottom, t);
			updateNogo(v, rs.goodZoneCalculator, t);
			t.ConsoleOut();

			List<EVector3D> chute = v.Select(k => k.chutePosition_m).ToList();
			// 2D and 3D cumulative distances in metres along the draped cable bottoms.
			List<double> dal2d = calculateDal(v, true);
			List<double> dal3d = calculateDal(v, false);

			Route r = new Route(v, dal2d, dal3d);
			r.chutePolyline3D = new EPolyline3D(chute, 1);
			r.cablePolyline3D = new EPolyline3D(cableLine, 0.01);
			r.cablePolyline3D.m_dLineDiameter_cm = rs.cableDiameter_m * 100;
			r.numOriginalPoints = rs.controlpoints.Count;
			// Free spans use dal2d for their lengths; their indices drive the red colouring of the
			// cable.
			r.freespans = calculateFreespans(v, dal2d, rs.fss);
			colorByFreeSpans(r.cablePolyline3D, r.freespans);
			colorByNogo(r.chutePolyline3D, r);
			r.revision = myRevision;
			return r;
			}

		/// <summary>
		/// Where a control point lies more than 1 m below the DTM in z terms, its cable point takes
		/// the control point's z, overriding the terrain value.
		/// </summary>
		static void snapToLiftedPoints(ControlLine cl, List<EVector3D> cableBottom)
			{
			for (int i = 0; i < cl.Count; ++i)
				{
				if (cl.isOffSurface(i))
					{
					int k = cl.index[i];
					cableBottom[k].z = cl.controlpoints[i].z;
					}
				}
			}

		/// <summary>
		/// Reads DTM z for the control points and finds the densified positions that equal each
		/// control point in order, so index[c] maps control point c into the densified line.
		/// </summary>
		static ControlLine getControlLine(List<EVector3D> controlpoints, ISurfaceQ? sur, List<EVector3D> interpolatedline)
			{
			List<EVector3D> dtm = Geometry.scale(controlpoints, 1.0);
			sur.getDTMZ(dtm);

			List<int> index = new List<int>();
			int c = 0;
			for (int i = 0; i < interpolatedline.Count; ++i)
				{
				if (interpolatedline[i].equalTo(controlpoints[c]))
					{
					index.Add(i);
					++c;
					}
				}

			ControlLine cl = new ControlLine();
			cl.controlpoints = controlpoints;
			cl.dtm = dtm;
			cl.index = index;

			if (index.Count > 0)
				{
				// Checks that the first and last control points sit at the ends of the densified
				// line and that all lists have matching counts.
				EUtil.Assert(index[0] == 0);
				EUtil.Assert(index.Last() == interpolatedline.Count - 1);
				EUtil.Assert(controlpoints.Count == cl.controlpoints.Count);
				EUtil.Assert(controlpoints.Count == cl.dtm.Count);
				EUtil.Assert(controlpoints.Count == cl.index.Count);
				}

			return cl;
			}

		static void colorByFreeSpans(EPolyline3D? polyline, List<freespan> v)
			{
			if (polyline == null) return;
			int good = CoreColors.Green.Brighten(0.1).ToArgb();
			int bad = CoreColors.Red.Brighten(0.1).ToArgb();
			polyline.SetupColorArray(good);
			foreach (freespan fs in v)
				{
				// Only interior points turn red, so the widened contact points at both ends stay
				// green; a span from 4 to 8 colours 5, 6 and 7.
				for (int i = fs.i0 + 1; i <= fs.i1 - 1; ++i)
					{
					polyline.m_aPointColors[i] = bad;
					}
				}
			}

		static void colorByNogo(EPolyline3D? polyline, Route route)
			{
			if (polyline == null) return;
			int good = CoreColors.Green.Brighten(0.1).ToArgb();
			int bad = CoreColors.Red.Brighten(0.1).ToArgb();
			polyline.SetupColorArray(good);
			for (int i = 0; i < route.v.Count; ++i)
				{
				// One colour per route point from the no-go result of its chute position.
				polyline.m_aPointColors[i] = route.v[i].goodArea ? good : bad;
				}
			}

		static void softenToAcceptableTurnRadius(List<EVector3D> uu, Geometry.ITurnRadiusProvider turnRadius, ref int currentRev, int thisrev, table t)
			{
			double t0 = HiPerfTimer.GetTime_ms();
			// The timing row is written only when softening reports success; the revision
			// arguments let it stop once a newer build starts.
			if (!Geometry.SoftenToAcceptableTurnRadius(uu, turnRadius, ref currentRev, thisrev, 100000, null)) return;
			double t1 = HiPerfTimer.GetTime_ms();
			t.newrow();
			t.add("Name", "Smoothing turns to turn radius");
			t.add("Time", (t1 - t0).ToString("F2"));
			}

		static void updateNogo(List<RoutePoint> v, GoodZoneCalculator gac, table t)
			{
			double t0 = HiPerfTimer.GetTime_ms();
			for (int i = 0; i < v.Count; ++i)
				{
				RoutePoint p = v[i];
				// The test uses the chute position, not the cable position.
				p.goodArea = gac.isPositionInGoodZone(p.chutePosition_m);
				}
			double t1 = HiPerfTimer.GetTime_ms();
			t.newrow();
			t.add("Name", "No-go area");
			t.add("Time", (t1 - t0).ToString("F2"));
			}

		static void updateChutePosition(List<RoutePoint> v, CurveCalculator cc, CableProperties cp, double chuteHeight, List<EVector3D> cableBottom, table t)
			{
			double t0 = HiPerfTimer.GetTime_ms();
			for (int i = 0; i < cableBottom.Count; ++i)
				{
				EVector3D tan = new EVector3D(Geometry.getDirectionVector(cableBottom, i));
				EVector3D up = new EVector3D(0, 0, 1);
				// Catenary from the cable depth in metres to the chute height, shaped by the along
				// slope of the cable and the cable properties.
				List<EVector2D> curve = cc.getCurve(v[i].cable_bottom_pos_cm.z * 0.01, chuteHeight, v[i].cableSlopeAlong, cp);
				EVector2D last = curve.Count > 0 ? curve.Last() : EVector2D.NaN;
				EVector3D p = new EVector3D(v[i].pp2d.p);
				p.z = 0;
				// Chute position in metres: the flattened path point moved along the tangent by
				// curve x and by curve y along the vertical. An empty curve makes it NaN.
				v[i].chutePosition_m = p * 0.01 + tan * last.x - up * last.y;
				}
			double t1 = HiPerfTimer.GetTime_ms();
			t.newrow();
			t.add("Name", "Chute position");
			t.add("Time", (t1 - t0).ToString("F2"));
			}

		static void updateBending(List<RoutePoint> v, table t)
			{
			double t0 = HiPerfTimer.GetTime_ms();
			EVector3D p0 = new EVector3D();
			EVector3D p1 = new EVector3D();
			EVector3D p2 = new EVector3D();
			for (int i = 0; i < v.Count; ++i)
				{
				// End points have no neighbours on both sides, so their bending is set to 0.
				if (i == 0 || i == v.Count - 1)
					{
					v[i].cableBending3D = 0;
					v[i].cableBending2D = 0;
					}
				else
					{
					p0.set(v[i - 1].cable_bottom_pos_cm);
					p1.set(v[i].cable_bottom_pos_cm);
					p2.set(v[i + 1].cable_bottom_pos_cm);
					v[i].cableBending3D = Geometry.getBending(p0, p1, p2) * 100;
					p0.z = 0;
					p1.z = 0;
					p2.z = 0;
					// Same bending measure with all three points flattened to z = 0, giving the
					// horizontal part.
					v[i].cableBending2D = Geometry.getBending(p0, p1, p2) * 100;
					}
				}
			double t1 = HiPerfTimer.GetTime_ms();
			t.newrow();
			t.add("Name", "Bending");
			t.add("Time", (t1 - t0).ToString("F2"));
			}

		/// <summary>
		/// Cumulative distance in metres starting at 0; cable-bottom points 300 cm apart give 0, 3,
		/// 6.
		/// </summary>
		static List<double> calculateDal(List<RoutePoint> v, bool horizontal)
			{
			List<double> r = new List<double>(v.Count);
			double dist = 0;
			r.Add(dist);
			for (int i = 1; i < v.Count; ++i)
				{
				EVector3D p0 = v[i - 1].cable_bottom_pos_cm;
				EVector3D p1 = v[i].cable_bottom_pos_cm;
				if (horizontal) dist += p0.horizontalDistance(p1);
				else dist += p0.Distance(p1);
				r.Add(dist * 0.01);
				}
			return r;
			}

		static void updateSlopes(List<RoutePoint> v, table t)
			{
			double t0 = HiPerfTimer.GetTime_ms();
			for (int i = 0; i < v.Count; ++i)
				{
				// Only values still holding 1e300 are computed, so values already set on a point
				// are kept.
				if (v[i].terrainSlopeAlong == 1e300)
					{
					// Central difference over the neighbours; at the ends the point itself stands
					// in for the missing neighbour.
					EVector3D p0 = i == 0 ? v[0].xp.center : v[i - 1].xp.center;
					EVector3D p1 = i == v.Count - 1 ? v[v.Count - 1].xp.center : v[i + 1].xp.center;
					v[i].terrainSlopeAlong = calculateSlope(p0, p1);
					}

				if (v[i].cableSlopeAlong == 1e300)
					{
					EVector3D p0 = i == 0 ? v[0].cable_bottom_pos_cm : v[i - 1].cable_bottom_pos_cm;
					EVector3D p1 = i == v.Count - 1 ? v[v.Count - 1].cable_bottom_pos_cm : v[i + 1].cable_bottom_pos_cm;
					v[i].cableSlopeAlong = calculateSlope(p0, p1);
					}

				if (v[i].terrainSlopeAcross == 1e300)
					{
					// Side slope across, from the left sample to the right sample of the cross
					// profile.
					v[i].terrainSlopeAcross = calculateSlope(v[i].xp.left, v[i].xp.right);
					}
				}
			double t1 = HiPerfTimer.GetTime_ms();
			t.newrow();
			t.add("Name", "Slope");
			t.add("Time", (t1 - t0).ToString("F2"));
			}

		/// <summary>
		/// Slope in degrees with the sign reversed: a 100 cm rise over 100 cm gives atan(1) = 45
		/// degrees and returns -45. Zero horizontal distance or a sentinel z returns INVALID_Z.
		/// </summary>
		static double calculateSlope(EVector3D p0, EVector3D p1)
			{
			double d = p0.horizontalDistance(p1);
			if (d == 0) return INVALID_Z;
			if (p0.z == INVALID_Z) return INVALID_Z;
			if (p1.z == INVALID_Z) return INVALID_Z;
			double dz = p1.z - p0.z;
			return -180 * Math.Atan(dz / d) / Math.PI;
			}

		static PathPoint getPathPoint(List<EVector3D> v, int i)
			{
			// Neighbours are null at the ends; the result is the cross-profile cache key.
			return new PathPoint()
				{
				p = v[i],
				prev = i == 0 ? null : v[i - 1],
				next = i == v.Count - 1 ? null : v[i + 1]
				};
			}

		/// <summary>
		/// Both null counts as equal and one null as different; otherwise it compares counts and
		/// then exact coordinates, with null entries matching only null entries.
		/// </summary>
		static bool sameLine(List<EVector3D>? a, List<EVector3D>? b)
			{
			if (a == null && b != null) return false;
			if (a != null && b == null) return false;
			if (a == null || b == null) return true;
			if (a.Count != b.Count) return false;

			for (int i = 0; i < a.Count; ++i)
				{
				EVector3D p = a[i];
				EVector3D q = b[i];
				if (p is null && q is not null) return false;
				if (p is not null && q is null) return false;
				if (p is null || q is null) continue;
				if (p.x != q.x) return false;
				if (p.y != q.y) return false;
				if (p.z != q.z) return false;
				}

			return true;
			}

		/// <summary>
		/// Opens a depth profile view bound to this route in the views folder; the three methods
		/// below do the same for their profile types.
		/// </summary>
		void onNewRouteDepthView()
			{
			RouteDepthProfile2 view = new RouteDepthProfile2();
			view.nmroute = this;
			GlobalSingleton.DataModel.GetViews().AddChild(view, true);
			}

		public void onNewRouteSlopeAcrossView()
			{
			RouteSlopeAcrossProfile view = new RouteSlopeAcrossProfile();
			view.nmroute = this;
			GlobalSingleton.DataModel.GetViews().AddChild(view, true);
			}

		public void onNewRouteSlopeAlongView()
			{
			RouteSlopeAlongProfile view = new RouteSlopeAlongProfile();
			view.nmroute = this;
			GlobalSingleton.DataModel.GetViews().AddChild(view, true);
			}

		public void onNewRouteBendingView()
			{
			RouteBendingProfile view = new RouteBendingProfile();
			view.nmroute = this;
			GlobalSingleton.DataModel.GetViews().AddChild(view, true);
			}

		/// <summary>
		/// Adds the host line to the list passed in by profile views, when a host line exists.
		/// </summary>
		public void getHiddenInProfile(List<ENMSelectable> h)
			{
			EDigitizedLine? l = this.line.Target;
			if (l == null) return;
			h.Add(l);
			}


		/// <summary>
		/// Index span of consecutive invalid points; the starting extremes make the first add set
		/// both ends.
		/// </summary>
		class IllegalRange
			{
			public int i0 = int.MaxValue;
			public int i1 = int.MinValue;

			public void add(int i)
				{
				if(i < i0) i0 = i;
				if(i > i1) i1 = i;
				}
			}


		/// <summary>
		/// Snapshot of all inputs for one background build, so the task does not read fields the UI
		/// may change.
		/// </summary>
		class RouteSettings
			{
			public List<EVector3D>? controlpoints;
			public double turnRadius_m;
			public double touchDownPointInterval_m;
			public double cableDiameter_m;
			public double slope_calculation_distance_m;

			public freespansettings fss;
			public double chuteHeight_m;
			public CurveCalculator cat;
			public GoodZoneCalculator goodZoneCalculator;
			public PropertyAreaManager pam;
			public FreespanCalculator fsc;
			public CableProperties cp;
			}

		/// <summary>
		/// This class is meant so maintain the processed version of the ocantrol points. Elevation on at the points the user
		/// has drawn is replaced by the DTM, which is now how the cable would actually follow.
		/// When modelling the route, it is circumvented b replacing the snapped points with the touchdown points, instead of 
		/// 'backtracking' to the user drawn line, snapping every point on top of the DTM includig the control points and then
		/// rebuilding the cable from the snapped points.
		/// 
		/// Key point is that the snappped control point away from the DTM is calculted once, unless the user moves the controlpoint
		/// Benefit is that this returns a DTM-version of the points that are drawn, and these can be replaced with the touchdown point
		/// values.
		/// </summary>
		class ControlLine
			{
			/// <summary>
			/// User-drawn points in centimetres.
			/// </summary>
			public List<EVector3D> controlpoints;
			/// <summary>
			/// The same points with z taken from the DTM, in the same order as controlpoints.
			/// </summary>
			public List<EVector3D> dtm;
			/// <summary>
			/// Position of each control point in the densified line.
			/// </summary>
			public List<int> index;

			public bool isOffSurface(int i)
				{
				// True when the DTM z exceeds the user z by more than 100 cm, which is 1 m.
				return dtm[i].z - controlpoints[i].z > 100;
				}

			public int Count => controlpoints.Count;
			}

		class freespansettings
			{
			public double minheight_m;
			public double minlength_m;
			}



		class AllGoodCalculator : GoodZoneCalculator
			{
			/// <summary>
			/// Used when no no-go boundary exists: every position is good.
			/// </summary>
			public override bool isPositionInGoodZone(EVector3D chutePosition_m)
				{
				return true;
				}
			}



		class AreaGoodZoneCalculator : GoodZoneCalculator
			{
			Alvetro.Common.MGeometry.EPolygon2D.linetree nogotree;
			bool goodinside;
			public AreaGoodZoneCalculator(Alvetro.Common.MGeometry.EPolygon2D.linetree nogotree, bool goodinside)
				{
				this.nogotree = nogotree;
				this.goodinside = goodinside;
				}

			public override bool isPositionInGoodZone(EVector3D chutePosition_m)
				{
				// With goodinside true a position is good only inside the polygon; with false,
				// only outside.
				return nogotree.pointInside(chutePosition_m) == this.goodinside;
				}
			}

		abstract class GoodZoneCalculator
			{
			public abstract bool isPositionInGoodZone(EVector3D chutePosition_m);
			}


		enum AreaGood
			{
			Inside,
			Outside,
			}

		#region Table
		/// <summary>
		/// Console timing table for a build: each step adds a row, and headers grow as new column
		/// names appear.
		/// </summary>
		public class table
			{
			List<string> header = new List<string>();
			List<row> rows = new List<row>();

			public void newrow()
				{
				row r = new row(this);
				rows.Add(r);
				}

			public void add(string col, string val)
				{
				rows.Last().add(col, val);
				}

			internal void ConsoleOut()
				{
				List<List<string>> rv = new List<List<string>>();
				rv.Add(header);
				foreach (row r in rows)
					{
					rv.Add(r.cols);
					}
				foreach (string s in EUtil.formatTable(rv,null,"   "))
					{
					Console.WriteLine(s.ToString());
					}

				}

			public class row
				{
				table t;
				public List<string> cols = new List<string>();
				public row(table t)
					{
					this.t= t;
					}

				public void add(string col, string val)
					{
					// Unknown column names are appended to the shared header, and the row is
					// padded with empty strings up to that column; adding "Name" then "Time" gives
					// the header Name, Time.
					int i = this.t.header.IndexOf(col);
					if (i == -1)
						{
						this.t.header.Add(col);
						i = this.t.header.Count - 1;
						}

					while (this.cols.Count <= i) this.cols.Add("");

					this.cols[i] = val;
					}
				}
			}


		#endregion

		#region Simulation panel...
		void onSimulationPanel()
			{
			// The panel starts at the route point nearest the camera target.
			this.simulationPanel.host = this;
			this.simulationPanel.dframe = this.getNearestFrame();
			this.simulationPanel.show();
			}
		#endregion

		public List<EVector3D>? getRoutePath()
			{
			EDigitizedLine? l = this.line.Target;

			if (l == null) return null;
			return l.m_vPointList_cm;
			}
		/// <summary>
		/// Host-line points in centimetres, or null without a host line; OnTimer compares them with
		/// the stored userLine.
		/// </summary>
		List<EVector3D>? getUserLine()
			{
			EDigitizedLine? l = this.line.Target;

			if (l == null) return null;
			return l.m_vPointList_cm;

			}


		public void getViewBordersLeftRight(Route r, out double x0, out double x1)
			{
			// Defaults to 0..100 when there is no route or fewer than two points.
			x0 = 0;
			x1 = 100;
			if (r == null) return;
			if (r.dal2d.Count < 2) return;
			double camrange = r.dal2d.Last();
			// On a 2000 m route, centre 0.5 and width 0.2 give 800 m to 1200 m.
			x0 = camrange * (this.center_pct - this.width_pct * 0.5);
			x1 = camrange * (this.center_pct + this.width_pct * 0.5);
			}

		public void mouseHover(RouteProfile view, double fracx, double fracy)
			{
			// 1e300 in either fraction means the mouse has left the view, which clears the cursor.
			if (fracx == 1e300 || fracy == 1e300)
				{
				this.cursor_pct = 1e300;
				return;
				}

			// Maps the view fraction into a route fraction; centre 0.5, width 0.2 and fracx 0.25
			// give 0.4 + 0.05 = 0.45.
			this.cursor_pct = (this.center_pct - this.width_pct * 0.5) + (fracx * this.width_pct);

			EVector3D? p = getCursorPosision(_route, cursor_pct);
			MouseTouchInfo.SetTouch(view, this, p);

			GlobalSingleton.updateAllViews();
			}

		void drawCursorAlongLine(GLParameters Glp,Route rp)
			{
			EVector3D? p1 = getCursorPosision(rp, this.cursor_pct);
			if (p1 == null) return;
			EVector3D p0 = new EVector3D(p1);
			p0.z -= 200;

			Glp.DrawArrow(p0, p1);

			}

		/// <summary>
		/// Returns null without a cursor or route points. Otherwise it finds the segment at that
		/// fraction of the 2D length and interpolates linearly between its cable-bottom points in
		/// centimetres.
		/// </summary>
		static EVector3D? getCursorPosision(Route rp, double cursor_pct)
			{
			if (cursor_pct == 1e300 || rp == null || !rp.v.Any()) return null;
			double d = rp.dal2d.Last() * cursor_pct;

			Geometry.PointAlongLine(rp.dal2d, d, out int i, out double si);
			if (i == -1) return null;

			EVector3D v0 = rp.v[i].cable_bottom_pos_cm;

			if (si == 0) return new EVector3D(v0);

			if (rp.v.Count <= i + 1) return null;

			EVector3D v1 = rp.v[i + 1].cable_bottom_pos_cm;


			EVector3D v = (v1 - v0) * si + v0;
			return v;
			}

		public void dragView(double fracx, double fracy)
			{

			// Moves the centre opposite to the drag by the dragged share of the window; width 0.2
			// and a drag of 0.1 lower the centre by 0.02.
			center_pct -= fracx * this.width_pct;
			GlobalSingleton.updateAllViews();
			}

		public void zoomView(double magnitude)
			{
			// Multiplies the window width, so magnitudes above 1 zoom out and below 1 zoom in.
			this.width_pct = this.width_pct * magnitude;
			GlobalSingleton.updateAllViews();
			}

		public void onDoubleClickAtFrac(double fracx)
			{
			// Recentres on the clicked point; fracx 0.75 with width 0.2 moves the centre by +0.05.
			this.center_pct = this.center_pct + ((fracx - 0.5) * this.width_pct);
			}

		public void onZoomAll()
			{
			this.center_pct = 0.5;
			// A width above 1 shows the whole route with some margin.
			this.width_pct = 1.1;
			}




		/// <summary>
		/// Cursor position as a fraction of route length; 1e300 means there is no cursor.
		/// </summary>
		double cursor_pct = 1e300;


		/// <summary>
		/// Points the camera at the cable-bottom point at the centre fraction and sets the screen
		/// width to the window width. On a 2000 m route with width 0.1 that is 200 m.
		/// </summary>
		void update3DView()
			{
			Route rrep = _route;
			if (rrep == null) return;
			if (rrep.dal2d == null) return;
			if (rrep.dal2d.Count < 2) return;
			double totaldist = rrep.dal2d.Last();
			double targetkp = totaldist * this.center_pct;


			Geometry.PointAlongLine(rrep.dal2d, targetkp, out int ip, out double ts);
			EVector3D p0 = rrep.v[ip].cable_bottom_pos_cm;
			EVector3D p1 = (rrep.v[ip + 1].cable_bottom_pos_cm - p0) * ts + p0;
			double w = totaldist * this.width_pct;

			GlobalSingleton.setCameraTarget(p1);
			GlobalSingleton.glp.Camera.screenWidth_m = w;
			GlobalSingleton.updateAllViews();
			}




		public override System.Drawing.Color GetTextColor()
			{
			// A red label shows that no host line is assigned.
			if (this.line.Target == null) return System.Drawing.Color.Red;

			return base.GetTextColor();
			}
		}
	}
#nullable restore
