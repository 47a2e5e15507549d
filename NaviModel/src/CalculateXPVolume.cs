/*
 * Samples cross-sections at regular kp steps along a runline, takes each survey's terrain profile
 * across them, and reports cut and fill of every survey against the first one. The constructor
 * does all the sampling. For each kp it builds a crossSection with one crossProfileContainer per
 * survey, and for DBSurvey inputs it also stores a difference volume over that section's interval.
 * Export writes a .vol XML file: each section writes its profiles and then calls createHTML.
 * createHTML adds into the shared sums array, so sections must be written in kp order after sums
 * is reset. DrawGL records every 3D profile once and replays it.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.DBIO;
using CaltaTec;
using Alvetro.Utils;
using NaviModel.Runline;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace NaviModel {
	public class CalculateXPVolume : ENMSelectable {
		/// <summary>
		/// Both areas come out non-negative: ResultAbove sums the parts where the shifted
		/// difference is positive, and ResultBelow sums the magnitude of the parts where it is
		/// negative.
		/// </summary>
		private class crossProfileDifference {
			public double ResultAbove;
			public double ResultBelow;
			public crossProfileDifference() {
			}
		}

		private class crossProfileContainer {
			public VolumeReportResult volInfo;
			public string name;
			public List<EVector2D> points = new List<EVector2D>();
			public List<EVector3D> points3D = new List<EVector3D>();
			/// <summary>
			/// Each 3D point becomes (offset across the section, height), scaled by 0.01. The
			/// offset is centred by subtracting half the width. The width is multiplied by 100 to
			/// match the coordinate scale that calcStartStop uses.
			/// </summary>
			public crossProfileContainer(crossSection c, BaseSurvey db, double width) {
				name = db.EModel.Name;
				points3D = db.getCrossProfile(c.start, c.stop);
				if (points3D != null) {
					foreach (EVector3D p in points3D) {
						points.Add(new EVector2D(p.horizontalDistance(c.start) - width * 100.0 * 0.5, p.z) * 0.01);
					}
				}
			}
			/// <summary>
			/// Appends every point as ";x;y" with two decimals in invariant culture. The result is
			/// added to a prefix that exportVOL builds.
			/// </summary>
			public string profileContent() {
				string res = "";
				foreach (EVector2D p in points) {
					res += ";" + p.x.ToString("###.00", CultureInfo.InvariantCulture) +";" + p.y.ToString("###.00", CultureInfo.InvariantCulture);
				}
				return res;
			}
			/// <summary>
			/// Returns the exact y on an x match, or linearly interpolates within the first
			/// bracketing segment. It returns 0.0 when x lies outside the list. subtact only asks
			/// for x inside both ranges.
			/// </summary>
			public double interpolateY(List<EVector2D> pts, double x) {
				if (pts[0].x == x) {
					return pts[0].y;
				}
				for (int i=1;i<pts.Count;i++) { 
					if (pts[i].x == x) {
						return pts[i].y;
					}
					if ((pts[i - 1].x < x) && (pts[i].x > x)) {
						return pts[i - 1].y + (pts[i].y - pts[i - 1].y) * (x - pts[i - 1].x) / (pts[i].x - pts[i - 1].x);
					}
				}
				return 0.0;
			}
			/// <summary>
			/// Integrates (this - source + tolerance) over the x range the two profiles share,
			/// using the trapezoid rule. The first and last points are taken as the lowest and
			/// highest x, so each profile must be ordered along the section. With either profile
			/// empty, both results stay zero.
			/// </summary>
			internal crossProfileDifference subtact(crossProfileContainer sourceContainer, double tolerance) {
				crossProfileDifference result = new crossProfileDifference();
				List<EVector2D> mixed = new List<EVector2D>();
				if (points==null || points.Count==0 || sourceContainer.points ==null || sourceContainer.points.Count==0) {
					return result;
				}
				// Only the overlap of the two x ranges is integrated.
				double minX = Math.Max(sourceContainer.points[0].x, points[0].x);
				double maxX = Math.Min(sourceContainer.points[sourceContainer.points.Count - 1].x, points[points.Count - 1].x);
				// The breakpoints of both profiles are merged, so the difference is exactly linear
				// between neighbouring samples.
				foreach (EVector2D p in points) {
					mixed.Add(new EVector2D(p.x, 0.0));
				}
				foreach (EVector2D p in sourceContainer.points) {
					mixed.Add(new EVector2D(p.x, 0.0));
				}
				mixed.Sort(EVector2D.xSorter.instance);
				// After sorting, equal x values sit next to each other. This pass drops duplicates
				// and points outside the overlap. It steps i back after each removal so no element
				// is skipped.
				for (int i=0;i<mixed.Count;i++) {
					if ((mixed[i].x < minX) || (mixed[i].x > maxX) || ((i>0) && (mixed[i].x == mixed[i-1].x))) {
						mixed.RemoveAt(i);
						i--;
					}
				}
				for (int i = 0; i < mixed.Count; i++) {
					mixed[i].y = interpolateY(points, mixed[i].x) - interpolateY(sourceContainer.points, mixed[i].x) + tolerance;
				}
				for (int i = 1; i < mixed.Count; i++) {
					if ((mixed[i-1].y >=0) && (mixed[i].y >= 0)) {
						result.ResultAbove += (mixed[i].x - mixed[i - 1].x) * 0.5 * (mixed[i].y + mixed[i - 1].y);
					} else
					if ((mixed[i - 1].y <= 0) && (mixed[i].y <= 0)) {
						result.ResultBelow -= (mixed[i].x - mixed[i - 1].x) * 0.5 * (mixed[i].y + mixed[i - 1].y);
					} else {
						double delta = mixed[i].x - mixed[i - 1].x;
						double currentDelta = mixed[i - 1].y * delta;
						currentDelta /= (mixed[i - 1].y - mixed[i].y);
						if (mixed[i - 1].y < 0) {
							// These terms are the triangle areas (with the 0.5 factor), like the
							// trapezoid branches.
							result.ResultBelow += -currentDelta * mixed[i - 1].y * 0.5;
							result.ResultAbove += (delta - currentDelta) * mixed[i].y * 0.5;
						} else {
							result.ResultBelow += -(delta - currentDelta) * mixed[i].y * 0.5;
							result.ResultAbove += currentDelta * mixed[i - 1].y * 0.5;
						}
					}
				}
				return result;
			}
		}

		private class crossSection {
			public EVector2D start;
			public EVector2D stop;
			public EVector2D center;

			public double kp;
			public double width_m;

			/// <summary>
			/// center is the runline position at kp scaled by 100. start and stop lie half the
			/// width on either side of it, along the direction that kpToPosition returns. Example:
			/// width 20 puts each end 1000 units from the centre.
			/// </summary>
			public static void calcStartStop(NMRunline runline, double kp, double width, out EVector2D center, out EVector2D start, out EVector2D stop) {
				EVector3D dir;
				EVector3D coll = runline.kpToPosition(kp, out dir);
				center = new EVector2D(coll * 100.0);
				width *= 100.0;
				EVector2D ed = new EVector2D(dir);
				start = new EVector2D(center - ed * (width * 0.5));
				stop = new EVector2D(center + ed * (width * 0.5));
			}

			/// <summary>
			/// Filled in survey order, so profiles[i] belongs to sv[i] and profiles[0] is the
			/// reference.
			/// </summary>
			public List<crossProfileContainer> profiles = new List<crossProfileContainer>();
			public crossSection(NMRunline runline, double kp, double width_m) {
				calcStartStop(runline,kp,width_m,out center,out start,out stop);
				this.kp = kp;
				this.width_m = width_m;
			}
			internal void addSurvey(BaseSurvey survey) {
				profiles.Add(new crossProfileContainer(this, survey, width_m));
			}
			/// <summary>
			/// Writes one VolumeResult per section. It holds one Profile line per survey, where
			/// modelid is the survey's position in the list. The prefix is kp, the centre scaled
			/// back by 0.01, and a fixed 0.00 field. The HTML report follows.
			/// </summary>
			public void exportVOL(simpleXMLTag file, CalculateXPVolume cxv) {
				simpleXMLTag volRes = file.addTag("VolumeResult").setParam("kp", kp.ToString("0.000", CultureInfo.InvariantCulture));
				simpleXMLTag profiles = volRes.addTag("Profiles");
				int modelID = 0;
				string preFix = kp.ToString("0.000", CultureInfo.InvariantCulture) + ";" + (center.x*0.01).ToString("0.000", CultureInfo.InvariantCulture) + ";" + (center.y*0.01).ToString("0.000", CultureInfo.InvariantCulture) + ";0.00";
				foreach (crossProfileContainer cp in this.profiles) {
					profiles.addTag("Profile").setParam("modelid", modelID.ToString()).setContent(preFix + cp.profileContent());
					modelID++;
				}
				cxv.createHTML(volRes.addTag("HTML"), this);
			}
		}
		private List<crossSection> crossSections = new List<crossSection>();
		
		/// <summary>
		/// Interval length in km. It is also multiplied by 1000 to turn section areas into interval
		/// volumes.
		/// </summary>
		private double deltaKP_km;
		/// <summary>
		/// The start kp before the half-interval shift. It is used as the left end of the running
		/// SUM ranges.
		/// </summary>
		private double startKP;
		private double tolerance_m;
		/// <summary>
		/// Running totals. There is one 20-entry row per compared survey, indexed like profiles,
		/// and row 0 stays null. It is allocated on the first createHTML call and reset by
		/// onExportVol.
		/// </summary>
		private double[][] sums;

		/// <summary>
		/// Holds the recorded GL commands for all profiles. It is recorded on the first DrawGL
		/// call.
		/// </summary>
		private GLPlayList playlist = new GLPlayList();

		/// <summary>
		/// Survey sv[0] is the reference; every other survey is compared against it. Cross-sections
		/// sit at interval centres from kpStart+delta/2 while kp &lt;= kpEnd-delta/2. For example,
		/// 0 to 1 km with delta 0.1 gives kp 0.05 to 0.95. The kp steps are accumulated in
		/// decimal.
		/// </summary>
		public CalculateXPVolume(List<BaseSurvey> sv, double kpStart_km, double kpEnd_km, double deltaKP_km, double width_m, double tolerance_m, NMRunline runline, progressCallback cb) : base(s_GetTypeName()) {
			this.deltaKP_km = deltaKP_km;
			startKP = kpStart_km;
			this.tolerance_m = tolerance_m;
			kpStart_km += deltaKP_km / 2;
			kpEnd_km -= deltaKP_km / 2;
			// kp is stepped in decimal, so repeated addition of deltaKP_km does not drift past
			// kpEnd and drop the last section.
			for (decimal kpd=(decimal)kpStart_km;kpd<=(decimal)kpEnd_km;kpd+=(decimal)deltaKP_km) {
				double kp = (double)kpd;
				// Progress is measured between the shifted first and last section kp.
				cb?.Invoke((kp - kpStart_km) / (kpEnd_km - kpStart_km), null);
				crossSection cs = new crossSection(runline, kp, width_m);
				crossSections.Add(cs);
				// Calc master Volume:
				for (int i = 0; i < sv.Count; i++) {
					cs.addSurvey(sv[i]);
				}
				// The quadrilateral is bounded by the section lines at the two ends of this
				// interval. The order start, stop, stop', start' keeps its edges from crossing.
				List<EVector2D> volumeRegion = new List<EVector2D>();
				crossSection.calcStartStop(runline, kp - deltaKP_km / 2, width_m, out _, out EVector2D start, out EVector2D stop);
				volumeRegion.Add(new EVector2D(start));
				volumeRegion.Add(new EVector2D(stop));
				crossSection.calcStartStop(runline, kp + deltaKP_km / 2, width_m, out _, out start, out stop);
				volumeRegion.Add(new EVector2D(stop));
				volumeRegion.Add(new EVector2D(start));
				EPolygon2D poly = new EPolygon2D(volumeRegion);
				// Index 0 is skipped because it is the reference. The tolerance is multiplied by
				// 100 to the same scale as the coordinates.
				for (int i = 1; i < cs.profiles.Count; i++) {
					if (sv[i] is DBSurvey dBSurvey) {
						cs.profiles[i].volInfo = DBSurvey.wCalculateDifferenceVolume(new DBSurvey.DBGeo(sv[i],dBSurvey.tree.m_currentGeometryMap), sv[0], "Average", poly, tolerance_m*100, null, null);
					}
				}
			}
		}
		/// <summary>
		/// Unlike interpolateY, this returns NaN for a null or empty list, or for any idx outside
		/// the first and last x. Both ends count as inside. The report prints these as "-".
		/// </summary>
		private double valueAt(List<EVector2D> lst, double idx) {
			if ((lst == null) || (lst.Count == 0)) {
				return double.NaN;
			}
			if (lst[0].x > idx) {
				return double.NaN;
			}
			if (lst[lst.Count - 1].x < idx) {
				return double.NaN;
			}
			for (int i=1;i<lst.Count;i++) {
				if ((idx >= lst[i-1].x) && (idx <= lst[i].x))  {
					return lst[i - 1].y + (lst[i].y - lst[i-1].y) * (idx - lst[i - 1].x) / (lst[i].x - lst[i-1].x);
				}
			}
			return double.NaN;
		}
		/// <summary>
		/// Writes the three values and then the three running totals. The totals are kept in
		/// sum[off..off+2]. Callers use off 0, 3 and 6 for cut rows and 9, 12 and 15 for fill rows.
		/// </summary>
		private void createHTMLRow(simpleXMLTag row, double a, double b, double c, double[] sum, int off) {
			row.addTag("TD").setContent(a.ToString("0.000", CultureInfo.InvariantCulture));
			row.addTag("TD").setContent(b.ToString("0.000", CultureInfo.InvariantCulture));
			row.addTag("TD").setContent(c.ToString("0.000", CultureInfo.InvariantCulture));
			sum[off] += a;
			sum[1 + off] += b;
			sum[2 + off] += c;
			row.addTag("TD").setContent(sum[off].ToString("0.000", CultureInfo.InvariantCulture));
			row.addTag("TD").setContent(sum[1 + off].ToString("0.000", CultureInfo.InvariantCulture));
			row.addTag("TD").setContent(sum[2 + off].ToString("0.000", CultureInfo.InvariantCulture));
		}

		private void createHTML(simpleXMLTag tag, crossSection cs) {
			// The range is taken over every profile of the section. When there are no points at
			// all, minX stays above maxX and no columns are written.
			double minX = Int32.MaxValue;
			double maxX = Int32.MinValue;
			foreach(crossProfileContainer p in cs.profiles) {
				foreach (EVector2D pt in p.points) {
					if (pt.x < minX) {
						minX = pt.x;
					}
					if (pt.x > maxX) {
						maxX = pt.x;
					}
				}
			}
			// Snapped to the nearest 2.5 to give the grid. Example: -10.3 becomes -10.0 and 9.9
			// becomes 10.0. The loops below stop before maxX.
			maxX = Math.Round(maxX / 2.5) * 2.5;
			minX = Math.Round(minX / 2.5) * 2.5;

			tag.addTag("HEAD").addTag("STYLE").setParam("type", "text/css").setContent("TD{font-size : 9px;text-align: right;font-weight: normal;font-family: Arial,mono;}TH{font-size : 10px;text-align: left;font-weight: normal;font-family: Arial,mono;background-color:#a0a0a0;padding:0px 2px 0px 2px;}.c0{background-color:#a0a0a0;}.c2{background-color:#c0c0c0;}.c1{background-color:#e0e0e0;}.space{font-size:5px;padding:0px 0px 0px 0px;margin:0px 0px 0px 0px;border:0px none #000000;}");
			tag = tag.addTag("BODY");
			simpleXMLTag t = tag.addTag("TABLE").setParam("border", "0").setParam("cellpadding", "1").setParam("cellspacing", "1");
			simpleXMLTag r = t.addTag("TR").setParam("class", "c0");
			r.addTag("TH").setContent("KP");
			r.addTag("TD").setContent(cs.kp.ToString("0.000", CultureInfo.InvariantCulture));
			r.addTag("TD").setContent("km");
			r = t.addTag("TR").setParam("class", "c1");
			r.addTag("TH").setContent("IntervalSize");
			r.addTag("TD").setContent((deltaKP_km * 1000).ToString("0.000", CultureInfo.InvariantCulture));
			r.addTag("TD").setContent("m");
			r = t.addTag("TR").setParam("class", "c1");
			r.addTag("TH").setContent("Tolerance");
			r.addTag("TD").setContent(tolerance_m.ToString("0.000", CultureInfo.InvariantCulture));
			r.addTag("TD").setContent("m");
			t = tag.addTag("TABLE").setParam("border", "0").setParam("cellpadding", "1").setParam("cellspacing", "1");
			r = t.addTag("TR").setParam("class", "c0");
			r.addTag("TH").setContent("dX");
			for (double s=minX;s<maxX;s+=2.5) {
				r.addTag("TD").setContent(s.ToString("0.00", CultureInfo.InvariantCulture));
			}
			for (int j=0;j<cs.profiles.Count;j++) {
				crossProfileContainer p = cs.profiles[j];
				r = t.addTag("TR");
				// Rows alternate between the c1 and c2 styles.
				if ((j&1)==0) {
					r.setParam("class", "c1");
				} else {
					r.setParam("class", "c2");
				}
				r.addTag("TH").setContent(p.name);
				for (double s = minX; s < maxX; s += 2.5) {
					double v = valueAt(p.points, s);
					string str = null;
					if (double.IsNaN(v)) {
						str = "-";
					} else {
						str = v.ToString("0.00", CultureInfo.InvariantCulture);
					}
					r.addTag("TD").setContent(str);
				}
			}

			if (sums == null) {
				sums = new double[cs.profiles.Count + 1][];
			}
			t = tag.addTag("TABLE").setParam("border", "0").setParam("cellpadding", "1").setParam("cellspacing", "1");
			crossProfileContainer source = cs.profiles[0];
			// Compares every survey after the first against the reference profile, profiles[0].
			for (int j = 1; j < cs.profiles.Count; j++) {
				crossProfileContainer cc = cs.profiles[j];
				if (sums[j] == null) { sums[j] = new double[20]; }
				r = t.addTag("TR").setParam("class", "c0");
				r.addTag("TH").setContent(cc.name + " Cut");
				r.addTag("TD").setContent("");
				r.addTag("TD").setContent("+Tolerance");
				r.addTag("TD").setContent("-Tolerance");
				// The SUM range runs from the original start to the end of this section's
				// interval. This matches the totals, which grow with each exported section.
				string tmp = startKP.ToString("0.000", CultureInfo.InvariantCulture) + " - " + (cs.kp + deltaKP_km * 0.5).ToString("0.000", CultureInfo.InvariantCulture);
				r.addTag("TD").setContent("SUM(" + tmp + ")");
				r.addTag("TD").setContent("+SUM(" + tmp + ")");
				r.addTag("TD").setContent("-SUM(" + tmp + ")");
				// The three runs shift the difference by 0, -tolerance and +tolerance. Their
				// results fill the plain, "+Tolerance" and "-Tolerance" columns.
				crossProfileDifference acv = cc.subtact(source,0.0);
				crossProfileDifference acvPlus = cc.subtact(source, -tolerance_m);
				crossProfileDifference acvMinus = cc.subtact(source, tolerance_m);
				r = t.addTag("TR").setParam("class", "c1");
				r.addTag("TH").setContent("Area Calc");
				createHTMLRow(r, acv.ResultBelow, acvPlus.ResultBelow, acvMinus.ResultBelow, sums[j], 0 );

				r = t.addTag("TR").setParam("class", "c2");
				r.addTag("TH").setContent("Volume Interval calc.");
				// An interval volume is the section area times the interval length in metres.
				// Example: 2.5 m² over 0.1 km gives 250.
				createHTMLRow(r, acv.ResultBelow * deltaKP_km * 1000, acvPlus.ResultBelow * deltaKP_km * 1000, acvMinus.ResultBelow * deltaKP_km * 1000, sums[j], 0 + 3);
				if (cc.volInfo!=null) {
					// A missing tolerance result is replaced by the base result, so those columns
					// repeat the base value.
					if (cc.volInfo.posTolerance==null) {
						cc.volInfo.posTolerance = cc.volInfo;
					}
					if (cc.volInfo.negTolerance == null) {
						cc.volInfo.negTolerance = cc.volInfo;
					}
					r = t.addTag("TR").setParam("class", "c1");
					r.addTag("TH").setContent("Volume calc");
					createHTMLRow(r, cc.volInfo.vAbove, cc.volInfo.posTolerance.vAbove, cc.volInfo.negTolerance.vAbove, sums[j], 3 + 3);
				}

				r = t.addTag("TR").setParam("class", "c0");
				r.addTag("TH").setContent(cc.name + " Fill");
				r.addTag("TD").setContent("");
				r.addTag("TD").setContent("+Tolerance");
				r.addTag("TD").setContent("-Tolerance");
				r.addTag("TD").setContent("SUM(" + tmp + ")");
				r.addTag("TD").setContent("+SUM(" + tmp + ")");
				r.addTag("TD").setContent("-SUM(" + tmp + ")");

				r = t.addTag("TR").setParam("class", "c1");
				r.addTag("TH").setContent("Area Calc");
				// Fill rows use ResultAbove and the totals at offsets 9 to 17.
				createHTMLRow(r, acv.ResultAbove, acvPlus.ResultAbove, acvMinus.ResultAbove, sums[j], 9);

				r = t.addTag("TR").setParam("class", "c2");
				r.addTag("TH").setContent("Volume Interval calc.");
				createHTMLRow(r, acv.ResultAbove * deltaKP_km * 1000, acvPlus.ResultAbove * deltaKP_km * 1000, acvMinus.ResultAbove * deltaKP_km * 1000, sums[j], 12);
				if (cc.volInfo!=null) {
					if (cc.volInfo.posTolerance == null) {
						cc.volInfo.posTolerance = cc.volInfo;
					}
					if (cc.volInfo.negTolerance == null) {
						cc.volInfo.negTolerance = cc.volInfo;
					}
					r = t.addTag("TR").setParam("class", "c1");
					r.addTag("TH").setContent("Volume calc");
					createHTMLRow(r, cc.volInfo.vBelow, cc.volInfo.posTolerance.vBelow, cc.volInfo.negTolerance.vBelow, sums[j], 15);
				}
			}
		}
		/// <summary>
		/// Does nothing if the dialog returns null. The model list comes from the first section,
		/// which has one entry per survey in order.
		/// </summary>
		public void onExportVol() {
			string fn = EFile.saveFileDialog("Vol File (*.vol)|*.vol");
			if (fn == null) { return; }
			simpleXMLWriter sw = new simpleXMLWriter();
			simpleXMLTag t = sw.addTag("VolumeCalculationFile");
			simpleXMLTag head = t.addTag("Header");
			if ((crossSections.Count > 0) && (crossSections[0].profiles.Count > 0)) {
				head.addTag("ReferenceModel").setContent(crossSections[0].profiles[0].name);
			}
			head.addTag("ReferenceRunline").setContent("runline");
			head.addTag("VolumeType").setContent("Above");
			simpleXMLTag t1 = head.addTag("Models");
			if (crossSections.Count > 0) { 
				foreach (crossProfileContainer cpc in crossSections[0].profiles) {
					t1.addTag("Model").setContent(cpc.name);
				}
			}
			// Resetting here makes the running totals start again on every export.
			sums = null;
			foreach (crossSection cs in crossSections) {
				cs.exportVOL(t,this);
			}
			sw.write(fn);
		}

		public override void GetContextMenuItems(ToolStripItemCollection items) {
			base.GetContextMenuItems(items);
			items.Add("Export (.vol)...");
		}
		/// <summary>
		/// The base class handles its own entries first and returns the index relative to the items
		/// added here. Index 0 is the export entry, and the decremented index is returned to
		/// callers.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex) {
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0) {
				onExportVol();
			}
			return nIndex;
		}
		public override void DrawGL(GLParameters Glp) {
			eGl.PushAttributes(eGl.AttributeMask.EnableBit);
			eGl.DisableTexture2D();
			// Recorded only once. The vertices are stored relative to the camera target at
			// recording time, and playTranslated shifts them to the current target. The profiles
			// never change after construction.
			if (!playlist.isRecorded()) {
				playlist.beginRecord(Glp.Camera.TargetENZ_cm);
				foreach (crossSection cs in crossSections) {
					foreach (crossProfileContainer cpc in cs.profiles)
					{
						// A section whose survey returned no profile is skipped.
						if (cpc.points3D == null) {
							continue;
						}
						eGl.glColor(0, 0, 255);
						eGl.BeginLineStrip();
						foreach (EVector3D pt in cpc.points3D) {
							eGl.glVertex(pt - Glp.Camera.TargetENZ_cm);
						}
						eGl.End();
					}
				}
				playlist.endRecord();
			}
			playlist.playTranslated(Glp.Camera.TargetENZ_cm);

			eGl.PopAttributes();
		}
		/// <summary>
		/// Used both as the base constructor argument and by GetTypeName.
		/// </summary>
		public static string s_GetTypeName() {
			return "CalculateXPVolume";
		}
		public override string GetTypeName() {
			return s_GetTypeName();
		}
	}
}
