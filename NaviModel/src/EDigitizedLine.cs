/*
 * Holds a digitized polyline whose nodes are kept in centimetres (m_vPointList_cm), alongside a
 * parallel list of KP values along the run line taken from the data model. Almost every edit path
 * (constructors, file load, point add, move or remove, undo and redo, polyline apply, divide,
 * spike removal) ends in UpdateSortedLists. That call rebuilds the bounding box, the render
 * polyline, the KP list, the KP-sorted copies and the min/max KP, and then reruns the cover or
 * pipe quality check against the loaded survey. Interactive edits record undo events and broadcast
 * the touched KP range and box through the data model. The class also reads and writes .dig text
 * files, places pipe points automatically with a pipe detector on survey profiles in a background
 * command, snaps new points to a detected pipe or the pipetracker, and holds many geometry drawing
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows.Forms;

using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ActionItems;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.Model.Line;
using static NaviModel.ENMSelectable;

namespace NaviModel
{
	public partial class EDigitizedLine : EDigitizer, Alvetro.Utils.Importable, IEVector3DList, PolylineCollectionParameters.IModifyPolylineExtras, IManipulatable
	{
		/// <summary>
		/// Default name of a digitized line
		/// </summary>
		public const string DefaultName = "Line";
		/// <summary>
		/// Controls whether the context menu offers "Split into good lines" and "Remove lines based
		/// on this line". GetContextMenuItems and OnContextMenuCommand both test it, so the two
		/// always agree on how many command indices these entries use.
		/// </summary>
		public bool m_bAutoLine = false;

		/// <summary>
		/// If true, the label of a node in project tree will be the same as the Name of the digitized line.
		/// </summary>
		public bool m_bNameAsLabel = false;

		/// <summary>
		/// Only its count is read in this class: when it is non-null and non-empty, and m_bAutoLine
		/// is set, the "Remove lines based on this line" command appears.
		/// </summary>
		public List<EDigitizedLine> m_vLineBasedOnMe;

		/// <summary>
		/// Cached tube geometry built by createPolyline. drawTextureMappedTube rebuilds it only
		/// when it is null or when the diameter or the top points have changed since the last dirty
		/// check.
		/// </summary>
		private EPolyline3D texturedPolyline;

		/// <summary>
		/// Narrows the base model to DigitizedLine. Each constructor in this class stores a
		/// DigitizedLine, so the cast holds for instances built here.
		/// </summary>
		public DigitizedLine EModel
		{
			get
			{
				return (DigitizedLine)base.EModel;
			}
			set
			{
				base.EModel = value;
			}
		}
		/// <summary>
		/// Forwards to the model's _diameter. It is saved under "diameter" only for Pipe lines, and
		/// in wFindPoints and SnapInsertionPoint half of it is subtracted from centimetre z values
		/// to move a centre down to the pipe bottom.
		/// </summary>
		public double m_diameter
		{
			get
			{
				return this.EModel._diameter;
			}
			set
			{
				this.EModel._diameter = value;
			}
		}
		/// <summary>
		/// The getter reads the code from the current LineType object. The setter swaps in a new
		/// one through LineType.fromTypeCode, which scans the assembly by reflection, so each
		/// assignment has a cost and also changes the default colour available from _tt.
		/// </summary>
		public Types m_type
		{
			get
			{
				return _tt.t;
			}
			set
			{
				_tt = LineType.fromTypeCode(value);
			}
		}
		/// <summary>
		/// Reads and writes the colour on the view settings of the current view. When those
		/// settings are missing or of another type, the getter returns White and the setter does
		/// nothing.
		/// </summary>
		public Color color
		{
			get
			{
				EDigitizedLineViewSettings vs = this.vs as EDigitizedLineViewSettings;
				if (vs == null) return System.Drawing.Color.White;
				return vs.EModel.color;
			}
			set
			{
				EDigitizedLineViewSettings vs = this.vs as EDigitizedLineViewSettings;
				if (vs == null) return;
				vs.EModel.color = value;
			}
		}
		/// <summary>
		/// Holds the auto-placement parameters (KP window, profile width, step, points per profile,
		/// chosen line name) together with the per-profile normals, fix points and KPs that
		/// AutoPipePlacement collects and wFindPoints consumes.
		/// </summary>
		private readonly DataModel.AutoPlacementStuff m_AutoPlace = new DataModel.AutoPlacementStuff();
		/// <summary>
		/// The starting values -1e300 and +1e300 are inverted sentinels, so the first real KP fed
		/// through Math.Max/Math.Min replaces both. Elsewhere, m_dMinKP == 1e300 is read as "no KP
		/// range yet".
		/// </summary>
		public double m_dMaxKP = -1e300;
		public double m_dMinKP = 1e300;

		/// <summary>
		/// Starts as None, so m_type reads None until a constructor or loader sets the type.
		/// </summary>
		private LineType _tt = new None();
		/// <summary>
		/// KP ranges where the cover check failed, filled by QCDigitizedLine and drawn as the red
		/// "Bad CoverLine Data" KP axis strip.
		/// </summary>
		public List<EDigitizer.StatusRange> m_vBadCover = new List<EDigitizer.StatusRange>();

		/// <summary>
		/// KP ranges where the pipe check failed, filled by QCDigitizedLine and drawn as the red
		/// "Bad DigitizedPipe Data" strip.
		/// </summary>
		public List<EDigitizer.StatusRange> m_vBadPipe = new List<EDigitizer.StatusRange>();

		/// <summary>
		/// Kp positions of the respective points in m_vPointList_cm
		/// </summary>
		public List<double> m_vKP = new trackedList<double>("Digiline.KP");

		/// <summary>
		/// This list is sorted after kp of the points. It's stored here to avoide constant sorting when rendering
		/// </summary>
		public List<double> m_vSortedKps = new trackedList<double>("Digiline.SortedKP");
		/// <summary>
		/// This list is sorted after kp of the points. It's stored here to avoide constant sorting when rendering
		/// </summary>
		public List<EVector3D> m_vSortedPoints = new trackedList<EVector3D>("Digiline.SortedPoints");

		/// <summary>
		/// Pen width fed to getCurrentLineWidth. The "Thickness" slider in the dynamic grid binds
		/// to it by name, with a range of 1 to 10 px.
		/// </summary>
		public double thickness { get; private set; } = 1.0;

		/// <summary>
		/// Parameterless construction, used by file loading and the importer. The new DigitizedLine
		/// copies Id and RevisionNumber from the model the base constructor created, so identity
		/// survives the swap. The name is DefaultName so that Load recognises the line as unnamed
		/// and takes its type and name from the file name.
		/// </summary>
		public EDigitizedLine()
		{
			EModel = new DigitizedLine()
			{
				Id = base.EModel.Id,
				Name = DefaultName,
				RevisionNumber = base.EModel.RevisionNumber,
				drapeFlags = true,
				m_UserDefinedFlagName = "",
				drawLegend = false,
				m_GetZDist = 1,
				_diameter = 0.0,
				burialMode = "Auto",
				m_GetZFrom = default(GetZOptions)
			};
			// Set before the colour, because the colour comes from the LineType instance that this
			// setter installs.
			m_type = Types.None;
			color = _tt.getDefaultColor();
			m_Attributes = new ECAttributeHandler(this);
		}

		/// <summary>
		/// Typed construction. The name comes from the type's FriendlyName, and the diameter from
		/// the project's pipe settings, so a data model must be reachable while the initializer
		/// runs.
		/// </summary>
		public EDigitizedLine(Types t)
		{
			EModel = new DigitizedLine()
			{
				Name = t.FriendlyName(),
				Id = base.EModel.Id,
				RevisionNumber = base.EModel.RevisionNumber,
				drapeFlags = true,
				m_UserDefinedFlagName = "",
				drawLegend = false,
				m_GetZDist = 1,
				_diameter = GetDataModel().projectSettings.pipeSettings.m_dDiameter_cm,
				burialMode = "Auto",
				m_GetZFrom = default(GetZOptions)
			};
			m_type = t;
			color = _tt.getDefaultColor();
			// Runs after m_type is set: the Cover branch of initTypeParameters tests m_type, not
			// its argument.
			initTypeParameters(t);

			m_Attributes = new ECAttributeHandler(this);
		}

		/// <summary>
		/// Pulls type-specific defaults from project settings: a Pipe gets the project's z-source
		/// option and a Cover gets the cover auto distance. Other types keep the constructor
		/// defaults.
		/// </summary>
		private void initTypeParameters(Types t)
		{
			if (t == Types.Pipe)
			{
				EModel.m_GetZFrom = GetDataModel().projectSettings.pipeSettings.m_digi_getZOption;
			}
			if (m_type == Types.Cover)
			{
				EModel.m_GetZDist = GetDataModel().projectSettings.pipeSettings.m_Cover_dCoverAutoDistance_m;
			}
		}


		/// <summary>
		/// Builds a line from existing points. When points_cm is null, the line has no points and
		/// skips KP and bounds work. Otherwise, KPs come from CalculateKP at scale 0.01,
		/// UpdateSortedLists then recomputes them per point and runs the QC, and the diameter is
		/// taken from project settings.
		/// </summary>
		public EDigitizedLine(Types t, IEnumerable<EVector3D> points_cm)
		{
			EModel = new DigitizedLine()
			{
				Id = base.EModel.Id,
				Name = t.ToString(),
				RevisionNumber = base.EModel.RevisionNumber,
				drapeFlags = true,
				m_UserDefinedFlagName = "",
				drawLegend = false,
				m_GetZDist = 1,
				_diameter = 0.0,
				burialMode = "Auto",
				m_GetZFrom = default(GetZOptions)
			};
			m_type = t;
			initTypeParameters(t);

			m_vPointList_cm = new List<EVector3D>();
			if (points_cm != null)
			{
				m_vPointList_cm.AddRange(points_cm);

				// Fills m_vKP so it is parallel to the points before the sorted lists are built.
				GetDataModel().CalculateKP(m_vPointList_cm, 0.01, m_vKP, -1, -1);
				UpdateSortedLists();

				m_BoundingBox_cm.Reset();
				m_BoundingBox_cm.Add(m_vPointList_cm);

				m_diameter = GetDataModel().projectSettings.pipeSettings.m_dDiameter_cm;
			}

			m_Attributes = new ECAttributeHandler(this);
		}

		/// <summary>
		/// Always creates a Pipe line with the project's z-source option. The diameter argument
		/// stays in effect only when points_cm is null; with points, the project pipe diameter
		/// replaces it below.
		/// </summary>
		public EDigitizedLine(IEnumerable<EVector3D>  points_cm, double diameter_m)
		{
			EModel = new DigitizedLine()
			{
				Id = base.EModel.Id,
				Name = Types.Pipe.ToString(),
				RevisionNumber = base.EModel.RevisionNumber,
				drapeFlags = true,
				m_UserDefinedFlagName = "",
				drawLegend = false,
				m_GetZDist = 1,
				_diameter = diameter_m,
				burialMode = "Auto",
				m_GetZFrom = GetDataModel().projectSettings.pipeSettings.m_digi_getZOption
			};
			m_type = Types.Pipe;
			m_vPointList_cm = new List<EVector3D>();
			if (points_cm != null)
			{
				m_vPointList_cm.AddRange(points_cm);

				GetDataModel().CalculateKP(m_vPointList_cm, 0.01, m_vKP, -1, -1);
				UpdateSortedLists();

				m_BoundingBox_cm.Reset();
				m_BoundingBox_cm.Add(m_vPointList_cm);

				m_diameter = GetDataModel().projectSettings.pipeSettings.m_dDiameter_cm;
			}

			m_Attributes = new ECAttributeHandler(this);
		}

		/// <summary>
		/// The line does not keep its lawn mower settings alive: once no one else holds the
		/// settings object, the getter returns null and DrawGL stops drawing the pattern.
		/// </summary>
		private System.WeakReference<LawnMowerLineSettings> lawnMowerSettingsRef = new System.WeakReference<LawnMowerLineSettings>(null);

		/// <summary>
		/// Returns null both when nothing was attached and when the attached settings have been
		/// collected.
		/// </summary>
		public LawnMowerLineSettings LawnMowerLineSettings
		{
			get { if (!lawnMowerSettingsRef.TryGetTarget(out LawnMowerLineSettings target)) return null;
				else return target;
			}
			set { lawnMowerSettingsRef.SetTarget(value); }
		}

		/// <summary>
		/// Draws the lawn mower pattern set up on this line (its settings attach themselves while their form is open, and
		/// Cancel takes them off), which also measures the pattern's length and, split, its end KP.
		/// </summary>
		public override void DrawGL(GLParameters Glp)
		{
			base.DrawGL(Glp);
			LawnMowerLineSettings?.DrawLawnMowerPattern(Glp);
		}

		/// <summary>
		/// Extends the base report by logging, for each view, the view index and the RGB components
		/// of this line's colour in that view.
		/// </summary>
		public override void onRobotReport()
		{
			base.onRobotReport();
			foreach (KeyValuePair<int, ENMSelectableViewSettings> kvp in viewSettingsMap)
			{
				int viewIndex = kvp.Key;
				EDigitizedLineViewSettings vs = kvp.Value as EDigitizedLineViewSettings;
				GlobalSingleton.LogMessage(viewIndex.ToString() + ":" + vs.EModel.color.R.ToString() + " " + vs.EModel.color.G.ToString() + " " + vs.EModel.color.B.ToString());
			}
		}

		/// <summary>
		/// Needs the pipe dongle check to pass and a non-null target. After the move command runs,
		/// the sorted lists are rebuilt so that KPs, bounds and the QC ranges follow the moved
		/// point.
		/// </summary>
		public override void onProfileClickToMove(EProfile.profileDefinition profile, EVector3D newPosition_cm, EProfile.ElementInfo ei)
		{
			if (!EPipeLine.CheckForPipeDongle())
				return;
			if (newPosition_cm == null)
				return;

			new ProfileClickToMove(this, profile, newPosition_cm).execute();
			UpdateSortedLists();
		}

		public override ENMSelectable.moveToOptions ableToMoveTo()
		{
			return ENMSelectable.moveToOptions.toAll;
		}

		/// <summary>
		/// Logs only when the point is null, writing a stack trace and the tag with the index. The
		/// calling Insert, Add or indexer still stores the null point afterwards.
		/// </summary>
		private void log(string tag, EVector3D p, int index)
		{
			if (p == null)
			{
				ECrashLog.sLogMessage("bfghw12 " + new StackTrace().ToString());
				ECrashLog.sLogMessage(tag + " EVector3D is null " + index.ToString());
			}
		}

		/// <summary>
		/// Reads the pattern parameters from named sliders, builds a LawnMowerLineSettings with
		/// this line as its boundary, and attaches it through the weak reference that DrawGL reads.
		/// </summary>
		private void TestDrawLawnMowerPattern()
		{
			double remove_m = GlobalSingleton.DataModel.getSliderValue("Offset for avoid zones", 0, 100, 0, false);
			double lineDistance_m = GlobalSingleton.DataModel.getSliderValue("Distance between lines", 1, 100, 10, false);
			double direction_deg = GlobalSingleton.DataModel.getSliderValue("Angle", 0, 360, 0, false);
			double turnR_m = GlobalSingleton.DataModel.getSliderValue("Turn radius", 1, 10000, 50, false);

			lawnMowerSettingsRef.SetTarget(new LawnMowerLineSettings()
			{
				Boundary = this,
				lineDistance = lineDistance_m,
				turnRadius = turnR_m,
				direction_deg = direction_deg,
				avoideZoneOffset = remove_m
			});
		}

		/// <summary>
		/// The test is case-insensitive through ToLower: "A.DIG" passes, while "a.dig.bak" fails
		/// because only the ending counts.
		/// </summary>
		public static bool HasCorrectFileExtension(string sPath)
		{
			return (sPath.ToLower().EndsWith(".dig"));
		}

		/// <summary>
		/// Returns null when the file is missing, does not end in .dig, or Load fails (unreadable
		/// file or no point lines). Otherwise it returns a loaded line.
		/// </summary>
		public static ENMSelectable CreateInstance(string sFile)
		{
			ENMSelectable sel = null;
			if (File.Exists(sFile) && HasCorrectFileExtension(sFile))
			{
				EDigitizedLine line = new EDigitizedLine();
				line.selFileInfo.filepath = sFile;
				if (line.Load())
				{
					sel = line;
				}
			}
			return sel;
		}

		/// <summary>
		/// Shared by GetTypeName, so instances and static callers report the same type tag.
		/// </summary>
		public static string s_GetTypeName()
		{
			return "DigitizedLine";
		}

		/// <summary>
		/// Stores the slider fraction, truncated to an int, under "smoothNorm"; drawNormalsTest
		/// reads it as its smoothing count. For example, 37.8 is stored as 37. All views are then
		/// redrawn.
		/// </summary>
		private void smoothSliderForm_SliderChanged(string id, double fraction)
		{
			Temp.setInt("smoothNorm", (int)fraction);
			GlobalSingleton.updateAllViews();
		}

		/// <summary>
		/// Writes a unit header and then one "x y z" line per non-null point, with each coordinate
		/// multiplied by resolution_m times the XY unit scale and printed with five decimals in
		/// invariant culture. For example, resolution 0.01 and unit scale 1 turn 1234 cm into
		/// "12.34000". A null list produces the header only. Nothing is written when the
		/// SaveProject feature is missing or the writer cannot be opened.
		/// </summary>
		public static void saveAs(List<EVector3D> v, double resolution_m, string path)
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.SaveProject)) return;

			StreamWriter sw = EFile.writeFile(path);
			if (sw == null)
				return;
			CultureInfo ci = CultureInfo.InvariantCulture;
			double dd = resolution_m * GlobalUnitScheme.GetXYUnitScale();
			string g_sUnitTag = "#unit=" + GlobalUnitScheme.GetXYUnitShortName();
			sw.WriteLine(g_sUnitTag);


			if (v != null) {
				foreach (EVector3D p in v)
				{
					if (p != null)
					{

						string ns0_cm = (p.x * dd).ToString("F5", ci);
						string ns1_cm = (p.y * dd).ToString("F5", ci);
						string ns2_cm = (p.z * dd).ToString("F5", ci);
						sw.WriteLine(ns0_cm + " " + ns1_cm + " " + ns2_cm);
					}
				}
			}

			sw.Close();
		}

		/// <summary>
		/// Uses Enum.TryParse, which is case-sensitive by default and also accepts numeric text, so
		/// "Cover" and "2" both give Cover. Any other text falls back to None.
		/// </summary>
		public static Types TypeFromString(string input)
		{
			Types t;
			if (Enum.TryParse(input, out t))
				return t;
			return Types.None;
		}

		/// <summary>
		/// Publishes this line's nodes as an export source named "Line" with line point
		/// arrangement. It offers no RGB or intensity channels, so both option lists stay empty.
		/// </summary>
		class DigitizedLineSourceDescriptor : SourceDescriptor
		{
			EDigitizedLine line;
			public DigitizedLineSourceDescriptor(EDigitizedLine line, string category)
			 :base("Line", line.GetLabel(), category, SourceDescriptor.PointArrangement.Line) {
				this.line = line;
			}

			/// <summary>
			/// The eater, settings and args are ignored here; ExportJob receives its writer later,
			/// through run.
			/// </summary>
			public override IPointIterator createPointIterator(IPointEater bw, SourceSettings ss, CustomArgs ca) {
				return new ExportJob(line);
			}
			public override void getRgbOptions(List<string> v) {
			}

			public override void getIntensityOptions(List<string> v) {
			}
		}

		/// <summary>
		/// Streams the line's nodes to a point writer, converting centimetres to metres by
		/// multiplying by 0.01.
		/// </summary>
		class ExportJob : IPointIterator
		{
			EDigitizedLine line;
			public ExportJob(EDigitizedLine line)
			{
				this.line = line;
			}

			public string run(progressCallback cb, IPointEater writer)
			{
				// A single iteratept instance is refilled for every node before it is handed to
				// the writer.
				iteratept p = new iteratept();
				foreach (EVector3D v in line.m_vPointList_cm)
				{
					p.x = v.x * 0.01;
					p.y = v.y * 0.01;
					p.z = v.z * 0.01;
					writer.writep(p);
				}

				// Returns null once every node has been written.
				return null;
			}
		}


		/// <summary>
		/// Collects positions, optionally with scan and beam numbers. The three-argument Add keeps
		/// the three lists index-parallel; the one-argument override extends only Position, so
		/// mixing the two breaks the alignment.
		/// </summary>
		public class GetScanPoints : RawPointEater
		{
			public List<int> m_ScanNumbers = new List<int>();
			public List<int> m_BeamNumber = new List<int>();
			public List<EVector3D> Position = new List<EVector3D>();
			public override void Add(EVector3D p)
			{
				Position.Add(p);
			}

			public void Add(EVector3D p, int scanNumber, int beamNumber)
			{
				Position.Add(p);
				m_ScanNumbers.Add(scanNumber);
				m_BeamNumber.Add(beamNumber);
			}
		}

		/// <summary>
		/// Captures one point and its KP so the append can run later on the UI thread. run appends
		/// to the point list, the KP list and the bounding box together, which keeps the lists
		/// parallel.
		/// </summary>
		private class addpoint
		{
			private EDigitizedLine owner;
			public EVector3D p;
			public double kp;

			public addpoint(EDigitizedLine owner, EVector3D p, double kp)
			{
				this.owner = owner;
				this.p = p;
				this.kp = kp;
			}

			public void run()
			{
				owner.m_vPointList_cm.Add(p);
				owner.m_vKP.Add(kp);
				owner.m_BoundingBox_cm.Add(p);
			}
		}

		/// <summary>
		/// Check if this is useful.
		/// In case of interactive line, then return false.
		/// In case of a line and a glb track, then return true
		/// </summary>
		/// <returns></returns>
		public virtual bool IsValid()
		{
			return true;
		}
		/// <summary>
		/// Samples pipe profiles along a chosen cover-like line and queues a background command
		/// that runs the pipe detector on them. It returns false when the dialog reset fails, when
		/// the chosen line has no points, or when normals and distances cannot be paired. It
		/// returns true after a successful reset even when no matching line was found and nothing
		/// was queued.
		/// </summary>
		public bool AutoPipePlacement()
		{
			// Offers every selectable that reports itself as a single line as a candidate, keyed
			// by its line name or, when that is empty, its label.
			List<ENMSelectable> lines = GlobalSingleton.DataModel.getSelectables<ENMSelectable>();
			List<KeyValuePair<string, ENMSelectable>> li = new List<KeyValuePair<string, ENMSelectable>>();
			foreach (ENMSelectable sel in lines)
			{
				PolylineCollectionParameters p = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
				sel.getPolylineCollection(p);
				if (p.isSingleLine) li.Add(new KeyValuePair<string, ENMSelectable>((string.IsNullOrEmpty(p.LineName) ? sel.GetLabel() : p.LineName), sel));
			}

			// Reset receives the candidate names and fills dStartKP, dEndKP, dWidthOfProfile_cm,
			// dDeltaDist_cm and sLine, which are read right after.
			bool bRes = m_AutoPlace.Reset(li.Select(x => x.Key).ToList());

			double dStartKP = m_AutoPlace.dStartKP;
			double dEndKP = m_AutoPlace.dEndKP;
			double dWidthOfProfile_cm = m_AutoPlace.dWidthOfProfile_cm;
			double dDeltaDist_cm = m_AutoPlace.dDeltaDist_cm;
			string sLine = m_AutoPlace.sLine;
			List<EVector3D> vCoverLocation = null;
			// The key must match sLine exactly. With duplicate names, First picks the earliest
			// candidate. Without a match, vCoverLocation stays null and the placement loop is
			// skipped.
			if (li.Any(x => x.Key.Equals(m_AutoPlace.sLine))) {
				ENMSelectable selLine = li.Where(x => x.Key.Equals(m_AutoPlace.sLine)).First().Value;
				PolylineCollectionParameters p = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.getPolylines, this);
				// These Recent flags are set before the polyline request and are not restored
				// afterwards.
				Recent.setBool("IncludePipe", true);
				Recent.setBool("IncludeFlags", false);
				selLine.getPolylineCollection(p);
				// getPolylines returns the line in metres, which is why the positions are scaled
				// by 100 further down.
				if (p.getPointCount() <= 0) return false;
				vCoverLocation = p.getPoints();
			}

			if (bRes)
			{
				eList<EVector3D> d_ll = new eList<EVector3D>();
				NMRunline pRunline = GetDataModel().GetKpProvider();

				string sDataBaseKey = GetDataModel().TypeToGeometryMode(Types.Pipe);

				if (vCoverLocation != null)
				{
					List<EVector3D> vNormals = Geometry.CalculateNormalList(vCoverLocation);
					// The cover points are in metres, so they are scaled by 100 for this GetKp
					// overload, giving one KP per cover point.
					List<double> vDistances = vCoverLocation
						.Select(x => GetDataModel().GetKp(x.x * 100, x.y * 100))
						.ToList();
					// Each normal needs a matching KP. An empty or mismatched normal list aborts
					// the placement with false.
					if(vNormals.Count()==0 || vNormals.Count()!=vDistances.Count())
						return false;

					// sorted after distances along cover, so the normals need to be sorted correctly
					var v = vCoverLocation.Select((t, i) => new Tuple<EVector3D,EVector3D,double>(t, vNormals[i], vDistances[i])).OrderBy(x => x.Item3).ToList();
					vCoverLocation = v.Select(x => x.Item1).ToList();
					vNormals = v.Select(x => x.Item2).ToList();
					vDistances = v.Select(x => x.Item3).ToList();

					double dDist = dStartKP;
					// Steps from the start KP to the end KP by the configured step, creating one
					// profile per kept sample.
					while (dDist < dEndKP)
					{
						// A sample is kept only when it lies inside the runline's KP span and
						// inside the cover's own KP span [first, last). Samples outside are
						// skipped, but the loop continues.
						if (pRunline.StartKP <= dDist && dDist < pRunline.EndKP && vDistances.First() <= dDist && dDist < vDistances.Last())
						{
							EVector3D vNormal = Geometry.PointAlongLine(vNormals, vDistances, dDist);
							// Interpolates in metres and converts the position to centimetres. The
							// normal is interpolated the same way and stays unscaled.
							EVector3D vPos = Geometry.PointAlongLine(vCoverLocation, vDistances, dDist) * 100;

							m_AutoPlace.m_vNormals.Add(new EVector2D(vNormal.x, vNormal.y));
							m_AutoPlace.m_vFixPoints.Add(vPos);
							m_AutoPlace.m_vKps.Add(dDist);

							// Widens the line's KP range to cover every profile that gets placed.
							m_dMaxKP = Math.Max(m_dMaxKP, dDist);
							m_dMinKP = Math.Min(m_dMinKP, dDist);

							// Spacing of the profile points. For example, a 1000 cm width with 100
							// points gives 10 cm, with offsets running from -500 to 490. Because
							// each point is vPos minus normal times offset, the first point lies
							// on the +normal side.
							double dcmperdot = m_AutoPlace.dWidthOfProfile_cm / m_AutoPlace.m_nPointNr;

							double dOffset = -(m_AutoPlace.dWidthOfProfile_cm / 2);
							for (int i = 0; i < m_AutoPlace.m_nPointNr; i++)
							{
								// z is a placeholder that GetDTMZ overwrites with the survey depth
								// in wFindPoints.
								EVector3D p = new EVector3D()
								{
									x = vPos.x - (vNormal.x * dOffset),
									y = vPos.y - (vNormal.y * dOffset),
									z = 0
								};
								// Profiles are stored back to back: profile k occupies
								// d_ll[k*m_nPointNr] to d_ll[k*m_nPointNr + m_nPointNr - 1], which
								// is the layout wFindPoints indexes.
								d_ll.Add(p);
								dOffset += dcmperdot;
							}
						}
						dDist += dDeltaDist_cm;
					}
					// The argument order (points, geometry source key, survey, placement data)
					// must match the casts at the top of wFindPoints.
					GlobalSingleton.CmdManager.Add("AutoPlacePipe", wFindPoints, new object[] { d_ll, sDataBaseKey, GetDataModel().GetSurvey(), m_AutoPlace });
				}


				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Take the zdata from survey or dgb, and run a pipe detector on each profile
		/// to place the points of this line at the bottom of the pipe.
		/// </summary>
		private void wFindPoints(object obj, progressCallback cb)
		{
			// Unpacks the argument array in the order AutoPipePlacement built it. With no survey,
			// the job ends without adding points.
			object[] aa = (object[])obj;

			eList<EVector3D> d_ll = (eList<EVector3D>)aa[0];
			string aSource = (string)aa[1];
			BaseSurvey aSurvey = (BaseSurvey)aa[2];
			DataModel.AutoPlacementStuff pp = (DataModel.AutoPlacementStuff)aa[3];
			if (aSurvey == null) return;

			// Fills the z of every profile point from the DTM. Points without data are later
			// recognised by z == int.MinValue.
			aSurvey.GetDTMZ(d_ll.ToList(), aSource, 0, d_ll.Count - 1, 0, delegate(double progress)
			{
				cb(progress, "Measuring Depth");
			});

			// The detector is sized by this line's diameter. An out-of-memory failure is logged
			// with the diameter and then rethrown.
			Alvetro.Common.MGeometry.Filters.PipeDetector p = null;
			try
			{
                p = new Alvetro.Common.MGeometry.Filters.PipeDetector(m_diameter, 1.5, true);
			}
			catch (System.OutOfMemoryException x)
			{
				ECrashLog.sLogMessage("DigitizedLine::findPoints d=" + m_diameter.ToString());
				throw x;
			}

			// Progress is reported about every 1 %. For example, 250 profiles give a sizefactor of
			// 3, so every third profile reports.
			int sizefactor = pp.m_vNormals.Count / 100 + 1;

			int ifeedback = 0;
            double lastValueSeconds = int.MaxValue;
			DateTime T00 = DateTime.Now;
			for (int i1 = 0; i1 < pp.m_vNormals.Count; ++i1)
			{
				p.reset();
				// First point of profile i1 in the back-to-back layout built by AutoPipePlacement.
				int index = i1 * pp.m_nPointNr;
				for (int k = index; k < index + pp.m_nPointNr; ++k)
				{
					if (d_ll[k].z != int.MinValue)
					{
						// Projects each sample onto the profile normal: x is the signed offset
						// across the profile in cm, y is the depth. Both go to the detector in
						// metres, with depth negated.
						EVector3D v = new EVector3D(pp.m_vNormals[i1].x, pp.m_vNormals[i1].y, 0);
						EVector2D p1 = new EVector2D(
							(d_ll[k] - pp.m_vFixPoints[i1]).dot(v),
							d_ll[k].z);
						p.addPoint_m(p1.x / 100, -p1.y / 100);
					}
				}

				if (i1 % sizefactor == 0)
				{
					//Refresh dynamically, in the hope that we one day can get real time points to show along the line.
					double progress = i1 / (double)pp.m_vNormals.Count;
					// The view refresh is marshalled to the UI thread only when this runs off it.
					if (GlobalSingleton.MF_InvokeRequired)
					{
						GlobalSingleton.MF_Invoke(new MethodInvoker(() => { GetDataModel().Update(this); }));
					}

					// After ten reports, the remaining time is the average seconds per report
					// times the number of reports left out of about 100, capped by the previous
					// estimate so it never rises. For example, 20 s over 10 reports gives 2 × 90 =
					// 180 s, shown as "3.0 Min. left".
					ifeedback++;
					string sFeedback = "";
					if (ifeedback >= 10)
					{
						TimeSpan T0_cur = DateTime.Now - T00;
						double avgPerPeriod = T0_cur.TotalSeconds / ifeedback;
						double estMoment = Math.Min((100 - ifeedback) * avgPerPeriod, lastValueSeconds);
						if (estMoment < 60)
							sFeedback = "Filtering Data ~ " + Math.Floor(estMoment) + "." + (60 * (estMoment % 1)).ToString("F0") + " Sec. left";
						else
							sFeedback = "Filtering Data ~ " + ((int)estMoment / 60) + "." + (estMoment % 60).ToString("F0") + " Min. left";

						lastValueSeconds = estMoment;
					}
					else
						sFeedback = "Filtering Data ~ ?? Sec. left";


					cb(progress, sFeedback);
				}

				EVector3D p1_cm = new EVector3D();
				double x = 0.0;

                // The detector returns the pipe point in the profile frame, in metres: x across
                // the profile and y as negated depth.
                GetPointfromFilter(p, ref x, ref p1_cm.z);

                // Undoes the negation and converts back to centimetres. The x offset then moves
                // along the normal from the profile's fix point.
                p1_cm.z *= -100;
                p1_cm.x = pp.m_vFixPoints[i1].x + (pp.m_vNormals[i1].x * (x * 100.0));
                p1_cm.y = pp.m_vFixPoints[i1].y + (pp.m_vNormals[i1].y * (x * 100.0));

                //set it to the bottom of the pipe instead
				p1_cm.z = p1_cm.z - m_diameter / 2;

                // The append is queued on the UI thread, so the point list and KP list change only
                // there.
                addpoint m_0 = new addpoint(this, p1_cm, pp.m_vKps[i1]);

				GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(delegate()
				{
					m_0.run();
				}));
			}

			// Queued after the last point, so the sorted lists, bounds and QC are rebuilt once
			// every placed point is in.
			GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(delegate() 
			{
				UpdateSortedLists();
			}));
		}

		public override bool CanRemoveChild(ESelectable sel)
		{
			return true;
		}

		/// <summary>
		/// Hash over the current points, which lets consumers of the polyline collection detect
		/// changes.
		/// </summary>
		public override int getPolylineCollectionHash()
		{
			return Geometry.calculateHash(m_vPointList_cm);
		}

        /// <summary>
        /// Adds this line's nodes as the "Nodes" export source after the base sources.
        /// </summary>
        public override void getSourceDesctriptors(List<SourceDescriptor> sources) {
            base.getSourceDesctriptors(sources);
			sources.Add(new DigitizedLineSourceDescriptor(this, "Nodes"));
		}
		public override void collectKpAxisObjects(List<KpAxisDrawable> v)
		{
			base.collectKpAxisObjects(v);
			v.Add(this);
		}

		/// <summary>
		/// Returns bars for the named KP axis strip; the names must match those added by
		/// getStripNames. While m_dMinKP is still the 1e300 sentinel, nothing is returned. The type
		/// strip uses "Digitized " + the type name, for example "Digitized Pipe".
		/// </summary>
		public override List<KpAxisWindow.KPAxisRange> collectKpAxisStrip(string sNames, double kp0, double kp1)
		{
			List<KpAxisWindow.KPAxisRange> vRet = new List<KpAxisWindow.KPAxisRange>();

			if (m_dMinKP != 1e300)
			{
				if (sNames == "Digitized " + m_type.ToString())
				{
					{
						Pen pen = new Pen(color);
						vRet.Add(new KpAxisWindow.KPAxisRange(m_dMinKP, m_dMaxKP, pen, sNames));
					}
				}

				if (sNames == "Bad CoverLine Data")
				{
					Pen pen = new Pen(Color.Red);
					for (int i = 0; i < m_vBadCover.Count; ++i)
					{
						vRet.Add(new KpAxisWindow.KPAxisRange(m_vBadCover[i].kp0, m_vBadCover[i].kp1, pen, sNames));
					}
				}

				if (sNames == "Bad DigitizedPipe Data")
				{
					Pen pen = new Pen(Color.Red);
					for (int i = 0; i < m_vBadPipe.Count; ++i)
					{
						vRet.Add(new KpAxisWindow.KPAxisRange(m_vBadPipe[i].kp0, m_vBadPipe[i].kp1, pen, sNames));
					}
				}
			}
			return vRet;
		}

		/// <summary>
		/// Inserts the midpoint of every segment, so n points become 2n-1. New KPs are averages of
		/// their neighbours (for example KPs 0 and 10 give 5), though UpdateSortedLists then
		/// recomputes all KPs from positions. The method does nothing on an empty line or when the
		/// point and KP counts differ.
		/// </summary>
		public void onDivide()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EditDigitizedLines)) return;

			if (m_vPointList_cm.Count == 0)
				return;

			if (m_vPointList_cm.Count != m_vKP.Count)
				return;

			trackedList<EVector3D> points_list_temp = new trackedList<EVector3D>("EDigitizer.Points");
			trackedList<double> kp_points_temp = new trackedList<double>("EDigitizer.kp");
			for (int i = 0; i < m_vPointList_cm.Count - 1; i++)
			{
				EVector3D p = m_vPointList_cm[i];
				EVector3D pnext = m_vPointList_cm[i + 1];
				double kp_cur = m_vKP[i];
				double kp_next = m_vKP[i + 1];

				EVector3D middlePoi = (pnext + p) / 2;
				double middleKp = (kp_next + kp_cur) / 2;
				points_list_temp.Add(m_vPointList_cm[i]);
				kp_points_temp.Add(m_vKP[i]);
				kp_points_temp.Add(middleKp);
				points_list_temp.Add(middlePoi);
			}

			// The loop covers only segment starts, so the last point and its KP are appended here.
			points_list_temp.Add(m_vPointList_cm[m_vPointList_cm.Count - 1]);
			kp_points_temp.Add(m_vKP[m_vKP.Count - 1]);
			m_vPointList_cm = points_list_temp;
			m_vKP = kp_points_temp;
			UpdateSortedLists();
		}

		/// <summary>
		/// Line width for rendering, derived from the thickness property.
		/// </summary>
		protected virtual float getLineWidth()
		{
			return getCurrentLineWidth(this, thickness);
		}

		protected virtual Color getColor(GLParameters glp)
		{
			return (getViewSettings(glp) as EDigitizedLineViewSettings).EModel.color;
		}

		/// <summary>
		/// Triangulates the outline by ear clipping, fills the triangles grey and outlines each one
		/// in black. As in the other GL helpers, vertices are sent relative to the camera target.
		/// </summary>
		private void drawEarClippingTriangulation(GLParameters glp)
		{
			EVector3D target = glp.Camera.TargetENZ_cm;
			List<EarClippingTriangulation.Triangle> triangles = EarClippingTriangulation.ear_clipping(m_vPointList_cm);

			eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
			eGl.glColor(0x808080);
			eGl.BeginTriangles();
			for (int i = 0; i < triangles.Count; i++)
			{
				eGl.glVertex(m_vPointList_cm[triangles[i].a] - target);
				eGl.glVertex(m_vPointList_cm[triangles[i].b] - target);
				eGl.glVertex(m_vPointList_cm[triangles[i].c] - target);
			}
			eGl.End();

			eGl.glColor(0);
			for (int i = 0; i < triangles.Count; i++)
			{
				eGl.BeginLineLoop();
				eGl.glVertex(m_vPointList_cm[triangles[i].a] - target);
				eGl.glVertex(m_vPointList_cm[triangles[i].b] - target);
				eGl.glVertex(m_vPointList_cm[triangles[i].c] - target);
				eGl.End();
			}
			eGl.PopAttributes();
		}

		/// <summary>
		/// Only runs for a selected line with at most 400 nodes and a bounding box of non-zero
		/// width and height. It samples a 60×60 grid over the box, kriges z only at cells inside
		/// the outline polygon, and draws the grid points and their row and column polylines.
		/// </summary>
		private void drawKriging(GLParameters glp)
		{
			if (!IsSelected())
				return;
			if (m_vPointList_cm.Count > 400)
				return;

			double correlation = GlobalSingleton.DataModel.getSliderValue("correlation", 1, 10000000, 10000, true);
			EBoundingBox box = GetBoundingBox();
			if (box == null || box.dx == 0 || box.dy == 0)
				return;

			int gridSize = 60;
			List<EVector3D> grid = new List<EVector3D>();
			EKrigingInterpolator kriging = new EKrigingInterpolator(m_vPointList_cm, correlation);
			EPolygon2D polygon = new EPolygon2D(m_vPointList_cm);
			for (int row = 0; row < gridSize; row++)
			{
				for (int col = 0; col < gridSize; col++)
				{
					double x = box.dx * col / (gridSize - 1) + box.xmin;
					double y = box.dy * row / (gridSize - 1) + box.ymin;
					if (polygon.Contains(x, y))
					{
						double z = kriging.getz(x, y);
						grid.Add(new EVector3D(x, y, z));
					}
				}
			}

			glp.DrawPointList(grid, (GLPlayList)null, Color.Yellow, 3);

			// Points in one grid column share the exact same x, because every row uses the same
			// col formula, so grouping on x rebuilds the columns; grouping on y rebuilds the rows.
			foreach (var column in grid.GroupBy(u => u.x))
			{
				glp.DrawPolyline(column.OrderBy(h => h.y).ToList(), 1);
			}
			foreach (var row in grid.GroupBy(u => u.y))
			{
				glp.DrawPolyline(row.OrderBy(h => h.x).ToList(), 1);
			}
		}

		/// <summary>
		/// Returns the points with the pending insertion point spliced in before index
		/// m_nInsertionIndex. For example, 3 points with insertion index 1 give p0, ins, p1, p2,
		/// and an index equal to the count appends it at the end. The result is the shared static
		/// buffer, so the next call from any line overwrites it. Exceptions are swallowed, leaving
		/// a partial list.
		/// </summary>
		private List<EVector3D> getpts()
		{
			List<EVector3D> pts = pts_array;
			pts.Clear();
			try
			{
				int index = 0;
				for (int i = 0; i < m_vPointList_cm.Count; i++)
				{
					if (m_nInsertionIndex == index && m_InsertionPoint != null)
						pts.Add(m_InsertionPoint);
					pts.Add(m_vPointList_cm[i]);
					index++;
				}
				if (index == m_nInsertionIndex)
					pts.Add(m_InsertionPoint);
			}
			catch (Exception)
			{
			}
			return pts;
		}

		/// <summary>
		/// Clusters the nodes with a radius converted from metres to centimetres and a minimum
		/// point count read from the "Noise" slider, then draws the clusters.
		/// </summary>
		private void drawDBScanClustering(GLParameters glp)
		{
			double radius_m = GlobalSingleton.DataModel.getSliderValue("Radius", 1, 100, 10, true);
			double noise = GlobalSingleton.DataModel.getSliderValue("Noise (points in circle)", 1, 5, 3, false);
			List<List<DBScanClustering.Point>> clusters = LocalGeometry.GetClusters(m_vPointList_cm, radius_m * 100, (int)noise);
			drawClusters(glp, radius_m, clusters);
		}

		/// <summary>
		/// The fixed seed 123 gives each cluster the same colour on every frame. Each cluster's
		/// points are drawn as large points with a circle of radius d_m around each; all line nodes
		/// are then drawn small and white.
		/// </summary>
		private void drawClusters(GLParameters glp, double d_m, List<List<DBScanClustering.Point>> gg)
		{
			EVector3D target = glp.Camera.TargetENZ_cm;
			eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
			eGl.PointSize(12);
			Random rnd = new Random(123);
			for (int i = 0; i < gg.Count; i++)
			{
				List<DBScanClustering.Point> cluster = gg[i];
				byte r = (byte)rnd.Next(20, 255);
				byte g = (byte)rnd.Next(20, 255);
				byte b = (byte)rnd.Next(20, 255);
				eGl.PointSize(12);
				eGl.glColor(r, g, b);
				eGl.BeginPoints();
				foreach (DBScanClustering.Point pt in cluster)
				{
					eGl.glVertex(pt.p, target);
				}
				eGl.End();

				foreach (DBScanClustering.Point pt in cluster)
				{
					eGl.PushMatrix();
					eGl.glTranslate(pt.p - target);
					glp.DrawCircle(d_m * 100);
					eGl.PopMatrix();
				}

				eGl.PointSize(4);
				eGl.glColor((byte)255, (byte)255, (byte)255);
				eGl.BeginPoints();
				foreach (EVector3D v in m_vPointList_cm)
				{
					eGl.glVertex(v, target);
				}
				eGl.End();
			}
			eGl.PopAttributes();
		}

		/// <summary>
		/// Draws three simplifications of the line with the same error tolerance, in red, dark blue
		/// and green, and adds a legend message for each. Lines with fewer than three points are
		/// skipped.
		/// </summary>
		private void drawSimplifyRamerDouglasPeucker(GLParameters glp)
		{
			if (m_vPointList_cm.Count < 3)
				return;

			double error = GlobalSingleton.DataModel.getSliderValue("Error", 0, 1000, 100, false);
			Color cDouglas = Color.Red;
			Color cSimple = Color.DarkBlue;
			Color cImproved = Color.Green;

			drawpolyline(glp, cDouglas, Geometry.SimplifyPolylineDouglasPeucker(m_vPointList_cm, error));
			drawpolyline(glp, cSimple, Geometry.SimplifyPolyline(m_vPointList_cm, error));
			drawpolyline(glp, cImproved, Geometry.SimplifyPolylineImproved(m_vPointList_cm, error));

			glp.AddMessage("Douglas Peucker [%LINE " + cDouglas.ToArgb().ToString() + "%]");
			glp.AddMessage("Kal [%LINE " + cSimple.ToArgb().ToString() + "%]");
			glp.AddMessage("Kal Improved [%LINE " + cImproved.ToArgb().ToString() + "%]");
		}

		/// <summary>
		/// Draws consecutive vertex pairs as 4 px segments; lists with fewer than two points draw
		/// nothing.
		/// </summary>
		private static void drawpolyline(GLParameters glp, Color c1, List<EVector3D> vnew)
		{
			for (int i = 1; i < vnew.Count; i++)
			{
				glp.DrawLine(vnew[i - 1], vnew[i], c1, 4);
			}
		}

		/// <summary>
		/// Compares two rotated bounding-box fits of the outline: the first method in red, the "try
		/// every edge" method in yellow. Each is drawn only when its fit succeeds.
		/// </summary>
		private void drawRotatedBoundingBox(GLParameters glp)
		{
			double w, h, heading;
			EVector3D center;
			if (LocalGeometry.getWidthAndHeightOfPolygon(m_vPointList_cm, out w, out h, out heading, out center))
			{
				drawBox(glp, w, h, heading, center, Color.Red);
			}
			if (LocalGeometry.getWidthAndHeightOfPolygonTryEveryEdge(m_vPointList_cm, out w, out h, out heading, out center))
			{
				drawBox(glp, w, h, heading, center, Color.Yellow);
			}
		}

		/// <summary>
		/// Builds the box from a heading direction and its clockwise perpendicular. The corners are
		/// ±w/2 along the side axis and ±h/2 along the heading. A red tick along the side axis and
		/// a green tick along the heading, each w/4 long, mark the orientation.
		/// </summary>
		private static void drawBox(GLParameters glp, double w, double h, double heading, EVector3D p, Color color)
		{
			EVector3D dir = new EVector3D(heading);
			EVector3D side = dir.hatcw();
			double halfW = w * 0.5;
			double halfH = h * 0.5;
			EVector3D c0 = p + side * -halfW + dir * -halfH;
			EVector3D c1 = p + side * halfW + dir * -halfH;
			EVector3D c2 = p + side * halfW + dir * halfH;
			EVector3D c3 = p + side * -halfW + dir * halfH;
			glp.DrawLine(c0, c1, color, 2);
			glp.DrawLine(c1, c2, color, 2);
			glp.DrawLine(c2, c3, color, 2);
			glp.DrawLine(c3, c0, color, 2);
			glp.DrawSphereManip(p, 1);
			glp.DrawLine(p, p + side * (w * 0.25), Color.Red, 2);
			glp.DrawLine(p, p + dir * (w * 0.25), Color.Green, 2);
		}

		/// <summary>
		/// Chaikin-style smoothing: each iteration replaces every segment with points at 1/4 and
		/// 3/4 along it, so n points become 2(n-1) and the original endpoints drop out. The result
		/// is drawn as a red strip with points.
		/// </summary>
		private void drawSmoothLineChaikinsCornerCuttingAlgorithm(GLParameters glp)
		{
			int iterations = (int)GlobalSingleton.DataModel.getSliderValue("smooth", 1, 8, 1, false);
			List<EVector3D> source = m_vPointList_cm;
			List<EVector3D> smoothed = null;
			for (int it = 0; it < iterations; it++)
			{
				smoothed = new List<EVector3D>();
				for (int i = 1; i < source.Count; i++)
				{
					EVector3D cur = source[i];
					EVector3D prev = source[i - 1];
					EVector3D delta = cur - prev;
					smoothed.Add(new EVector3D(
						1.0 * delta.x / 4 + prev.x,
						1.0 * delta.y / 4 + prev.y,
						1.0 * delta.z / 4 + prev.z));
					smoothed.Add(new EVector3D(
						3.0 * delta.x / 4 + prev.x,
						3.0 * delta.y / 4 + prev.y,
						3.0 * delta.z / 4 + prev.z));
				}
				source = smoothed;
			}

			eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit, eGl.AttributeMask.PointBit);
			eGl.PointSize(3);
			eGl.glColor((byte)255, (byte)0, (byte)0);
			eGl.BeginLineStrip();
			for (int i = 0; i < smoothed.Count; i++)
			{
				eGl.glVertex(smoothed[i] - glp.Camera.TargetENZ_cm);
			}
			eGl.End();
			eGl.BeginPoints();
			for (int i = 0; i < smoothed.Count; i++)
			{
				eGl.glVertex(smoothed[i] - glp.Camera.TargetENZ_cm);
			}
			eGl.End();
			eGl.PopAttributes();
		}

		/// <summary>
		/// Softens the visible line until its turns fit the slider radius, drawing every tenth
		/// intermediate iteration and the final result in green.
		/// </summary>
		private void drawPathRoundedCorners(GLParameters glp)
		{
			if (!m_bVisible)
				return;

			double radius = GetDataModel().getSliderValue("Radius", 100, 10000, 500, false);
			int maxIterations = (int)GetDataModel().getSliderValue("Max Iterations", 1, 500, 250, true);
			Geometry.SoftenDiagnostics diagnostics = new Geometry.SoftenDiagnostics();
			diagnostics.iterations = new List<List<EVector3D>>();
			List<EVector3D> softened = Geometry.SoftenToAcceptableTurnRadius(m_vPointList_cm, radius, maxIterations, diagnostics);
			drawSofteningIterations(glp, radius, diagnostics.iterations);
			drawPolyline(glp, radius, softened, Color.Green);
		}

		/// <summary>
		/// Draws the softened curve, its intersections with the original line, the shifted result,
		/// spheres at the extreme drifts, and connector lines from curve to intersections.
		/// </summary>
		private void drawShiftedLine(GLParameters glp)
		{
			if (!m_bVisible)
				return;

			double radius = GetDataModel().getSliderValue("Radius", 100, 10000, 500, false);
			int shift = (int)GetDataModel().getSliderValue("Shift", 1, 50, 5, false);
			int maxIterations = (int)GetDataModel().getSliderValue("Max Iterations", 1, 500, 250, true);
			ShiftedLine shifted = calculateShiftedLine(m_vPointList_cm, maxIterations, radius, shift);
			drawSofteningIterations(glp, radius, shifted.dia.iterations);
			drawPolyline(glp, radius, shifted.curve, Color.Green);
			drawPolyline(glp, radius, shifted.iii.intersections, Color.Yellow);
			drawPolyline(glp, radius, shifted.v, Color.Teal);
			drawSpheresAtMaximumDrifts(glp, shifted.iii.intersections, shifted.maximums);
			drawLinesFromCurveToIntersections(glp, shifted.curve, shifted.iii.intersections);
		}

		/// <summary>
		/// Softens the line, measures how far the original lies from the softened curve along each
		/// curve normal, and pushes the curve toward the original around each local extreme. A
		/// closed loop has its duplicate closing point removed before the work and restored
		/// afterwards. If any curve point finds no intersection, an empty result is returned.
		/// </summary>
		private static ShiftedLine calculateShiftedLine(List<EVector3D> points_cm, int maxIterations, double r, int adjustr)
		{
			bool loop = extensions.isLoop(points_cm);
			Geometry.SoftenDiagnostics diagnostics = new Geometry.SoftenDiagnostics();
			diagnostics.iterations = new List<List<EVector3D>>();
			List<EVector3D> curve = Geometry.SoftenToAcceptableTurnRadius(points_cm, r, maxIterations, diagnostics);
			if (loop)
				curve.RemoveAt(curve.Count - 1);

			Intersections intersections = calculateIntersections(curve, points_cm);
			if (intersections.Count != curve.Count)
				return ShiftedLine.empty();

			FetchList fetch = FetchList.create(curve.Count, loop);
			List<int> maximums = findMostDistantLocations(intersections, fetch);
			List<EVector3D> shifted = calculateShiftedList(maximums, curve, intersections.distances, intersections.normals, adjustr, fetch);
			if (loop)
			{
				extensions.makeLoop(curve);
				extensions.makeLoop(intersections.intersections);
				extensions.makeLoop(intersections.normals);
				extensions.makeLoop(intersections.distances);
				extensions.makeLoop(shifted);
			}
			return new ShiftedLine() { v = shifted, maximums = maximums, dia = diagnostics, iii = intersections, curve = curve };
		}

		/// <summary>
		/// Starts from a copy of the curve. Around each extreme, neighbours within ±adjustr are
		/// shifted along their normals by a raised-cosine weight times the extreme's distance:
		/// weight 1 at the centre, 0 at ±adjustr. For example, adjustr 5 and offset 2 give (cos
		/// 0.4π + 1)/2 ≈ 0.65. adjustr must be non-zero because the weight divides by it. Indices
		/// that FetchList rejects are skipped.
		/// </summary>
		private static List<EVector3D> calculateShiftedList(List<int> maximums, List<EVector3D> curve, List<double> distances, List<EVector3D> normals, int adjustr, FetchList ddd)
		{
			List<EVector3D> result = new List<EVector3D>();
			for (int i = 0; i < curve.Count; i++)
			{
				result.Add(curve[i]);
			}
			for (int m = 0; m < maximums.Count; m++)
			{
				int center = maximums[m];
				double distance = distances[center];
				for (int offset = -adjustr; offset <= adjustr; offset++)
				{
					double weight = (Math.Cos(Math.PI * offset / Math.Abs(adjustr)) + 1) * 0.5;
					int index = ddd.getValidIndex(center + offset);
					if (ddd.isValidIndex(index))
					{
						result[index] = result[index] + normals[index] * (weight * distance);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Collects indices where the signed distance is a strict local maximum above zero or a
		/// strict local minimum below zero. Distances under 0.001 in magnitude are ignored, and
		/// positions without a valid neighbour triple are skipped.
		/// </summary>
		private static List<int> findMostDistantLocations(Intersections iii, FetchList ddd)
		{
			List<int> result = new List<int>();
			for (int i = 0; i < iii.distances.Count; i++)
			{
				int prev, cur, next;
				if (ddd.getNeighbors(i, out prev, out cur, out next))
				{
					double dPrev = iii.distances[prev];
					double dCur = iii.distances[cur];
					double dNext = iii.distances[next];
					if (!(Math.Abs(dCur) < 0.001))
					{
						if (dCur > 0 && dPrev < dCur && dCur > dNext)
							result.Add(i);
						if (dCur < 0 && dPrev > dCur && dCur < dNext)
							result.Add(i);
					}
				}
			}
			return result;
		}

		private static void drawSpheresAtMaximumDrifts(GLParameters glp, List<EVector3D> intersections, List<int> maximums)
		{
			foreach (int index in maximums)
			{
				glp.DrawSphere(intersections[index], glp.Camera.TargetENZ_cm, Color.Red, 20);
			}
		}

		/// <summary>
		/// For each curve point, intersects the original polyline with that point's plane and keeps
		/// the first hit, recording the unit normal, the signed distance along it and the hit
		/// point. It stops at the first point without a hit, so a shorter result means failure to
		/// the caller.
		/// </summary>
		private static Intersections calculateIntersections(List<EVector3D> curve, List<EVector3D> points_cm)
		{
			Intersections result = new Intersections();
			EPolyline3D polyline = new EPolyline3D(points_cm, 0.01);
			for (int i = 0; i < curve.Count; i++)
			{
				EPlane plane = Geometry.getPolylinePlane(curve, i);
				List<EVector3D> hits = new List<EVector3D>();
				polyline.PlaneIntersections(plane, hits);
				if (hits.Count == 0)
					break;

				EVector3D hit = hits[0];
				EVector3D curvePoint = curve[i];
				EVector3D normal = plane.m_N.hat();
				double distance = normal.dot(hit - curvePoint);
				result.normals.Add(normal);
				result.distances.Add(distance);
				result.intersections.Add(hit);
			}
			return result;
		}

		/// <summary>
		/// Draws every tenth softening iteration, with a point size that scales with the radius.
		/// </summary>
		private static void drawSofteningIterations(GLParameters glp, double r, List<List<EVector3D>> vv)
		{
			if (vv == null)
				return;
			for (int i = 0; i < vv.Count; i += 10)
			{
				new EPolyline3D(vv[i], 0.01)
				{
					lineColor = Color.SandyBrown,
					m_dPointSize_m = r * 0.01 * 0.1 * 0.05
				}.DrawGL(glp);
			}
		}

		private static void drawPolyline(GLParameters glp, double r, List<EVector3D> v_cm, Color c)
		{
			new EPolyline3D(v_cm, 0.01)
			{
				lineColor = c,
				m_dPointSize_m = r * 0.001 * 0.2
			}.DrawGL(glp);
		}

		/// <summary>
		/// Each connector extends 10 cm past both ends. Pairs closer than 0.001 are skipped, which
		/// also avoids normalizing a zero vector.
		/// </summary>
		private static void drawLinesFromCurveToIntersections(GLParameters glp, List<EVector3D> curve, List<EVector3D> intersections)
		{
			eGl.BeginLines();
			for (int i = 0; i < curve.Count; i++)
			{
				EVector3D from = curve[i];
				EVector3D to = intersections[i];
				if (!(from.Distance(to) < 0.001))
				{
					EVector3D dir = (to - from).normalize();
					eGl.glVertex(from - dir * 10 - glp.Camera.TargetENZ_cm);
					eGl.glVertex(to + dir * 10 - glp.Camera.TargetENZ_cm);
				}
			}
			eGl.End();
		}

		/// <summary>
		/// After an arc is found, i jumps by count-2 and the loop adds 1, so the next search starts
		/// count-1 points later.
		/// </summary>
		private void drawArcsAlongLine(GLParameters glp)
		{
			for (int i = 0; i < m_vPointList_cm.Count; i++)
			{
				int count;
				Arc arc = ArcFinder.getCircleArcAt(m_vPointList_cm, i, out count);
				if (arc != null)
				{
					drawArc(glp, arc);
					i += count - 2;
				}
			}
		}

		private void drawBestFitCircle(GLParameters glp)
		{
			Circle circle = Geometry.bestFitCircle(m_vPointList_cm);
			drawCircle(glp, circle);
		}

		private static void drawCircle(GLParameters glp, Circle c)
		{
			if (c == null)
				return;
			glp.DrawSphereManip(new EVector3D(c.x, c.y, 0), 1);
			eGl.PushMatrix();
			eGl.glTranslate(new EVector3D(c.x, c.y, 0) - glp.Camera.TargetENZ_cm);
			glp.DrawCircle(c.r);
			eGl.PopMatrix();
		}

		/// <summary>
		/// Draws the arc as a closed pie outline: centre, then steps points rotated from the start
		/// direction, then back to the centre. The step count is the rounded angle magnitude with a
		/// minimum of 10; the angle is applied through rotateDEG.
		/// </summary>
		private static void drawArc(GLParameters glp, Arc c)
		{
			if (c == null)
				return;

			eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit, eGl.AttributeMask.LineBit);
			eGl.glColor(Color.DarkGoldenrod);
			eGl.LineWidth(2);
			glp.DrawSphereManip(new EVector3D(c.center), 1);
			eGl.PushMatrix();
			eGl.glTranslate(new EVector3D(c.center) - glp.Camera.TargetENZ_cm);
			EVector2D begDir = c.beg - c.center;
			EVector2D endDir = c.end - c.center;
			double angle = begDir.angle2(endDir, c.cw);
			eGl.BeginLineStrip();
			eGl.glVertex(0.0, 0.0);
			int steps = (int)Math.Round(Math.Abs(angle));
			if (steps < 10)
				steps = 10;
			for (int i = 0; i < steps; i++)
			{
				double a = angle * i / (steps - 1);
				EVector2D v = new EVector2D(begDir);
				v.rotateDEG(a);
				eGl.glVertex(new EVector3D(v, 0));
			}
			eGl.glVertex(0.0, 0.0);
			eGl.End();
			eGl.PopMatrix();
			eGl.PopAttributes();
		}

		/// <summary>
		/// Classifies a small box around the camera target against the outline polygon. The box is
		/// inflated by 3 % of the camera distance. It is drawn green when inside, red when outside,
		/// yellow when intersecting and blue when it contains the polygon.
		/// </summary>
		private void drawPolygonClipCodeTest(GLParameters Glp)
		{
			EPolygon2D polygon = new EPolygon2D(m_vPointList_cm);
			EBoundingBox box = new EBoundingBox();
			box.Add(Glp.Camera.TargetENZ_cm);
			box.Inflate(Glp.Camera.CameraDistance_cm * 0.03);
			EPolygon2D.ClipCodes code = polygon.calculateClipCode(box);
			eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
			if (code == EPolygon2D.ClipCodes.BoxInsidePolygon)
				eGl.glColor((byte)0, (byte)255, (byte)0);
			if (code == EPolygon2D.ClipCodes.BoxOusidePolygon)
				eGl.glColor((byte)255, (byte)0, (byte)0);
			if (code == EPolygon2D.ClipCodes.BoxIntersecting)
				eGl.glColor((byte)255, (byte)255, (byte)0);
			if (code == EPolygon2D.ClipCodes.PolygonInsideBox)
				eGl.glColor((byte)0, (byte)0, (byte)255);
			Glp.DrawLineBoxAbs(box);
			eGl.PopAttributes();
		}

		/// <summary>
		/// Builds lines offset by -500, 0 and +500 cm from the digitized line with the slider's
		/// bulge value, then draws each as a strip.
		/// </summary>
		private void drawParallelLines(GLParameters glp)
		{
			double bulge = GlobalSingleton.DataModel.getSliderValue("Bulge", 0, 45, 10, false);
			List<EVector2D> offsets = new List<EVector2D>();
			offsets.Add(new EVector2D(-500, 0));
			offsets.Add(new EVector2D(0, 0));
			offsets.Add(new EVector2D(500, 0));
			List<ParallelLine> lines = Geometry.createParallelLines(m_vPointList_cm, offsets, bulge, false, false);
			if (lines != null)
			{
				EVector3D target = glp.Camera.TargetENZ_cm;
				for (int i = 0; i < lines.Count; i++)
				{
					eGl.BeginLineStrip();
					List<EVector3D> points = lines[i].points;
					for (int j = 0; j < points.Count; j++)
					{
						eGl.glVertex(points[j] - target);
					}
					eGl.End();
				}
			}
		}

		/// <summary>
		/// Fits a polynomial of the slider degree to the 2D points and draws it at 100 samples
		/// across the x extent widened by half its span on each side.
		/// </summary>
		private void drawPolynomTest(GLParameters Glp)
		{
			int dim = (int)GetDataModel().getSliderValue("dim", 1, 6, 2, false);
			List<EVector2D> points = Geometry.ConvertTo2D(m_vPointList_cm).ToList();
			EBoundingBox box = new EBoundingBox();
			box.Add(points);
			int steps = 100;
			double x0 = box.xmin - (box.xmax - box.xmin) * 0.5;
			double x1 = box.xmax + (box.xmax - box.xmin) * 0.5;
			EVector3D target = Glp.Camera.TargetENZ_cm;
			eGl.BeginLineStrip();
			for (int i = 0; i < steps; i++)
			{
				double x = i * (x1 - x0) / (steps - 1) + x0;
				double y = Polynom.FitPolynomialAndGetValueAt(points, x, dim);
				eGl.glVertex(x - target.x, y - target.y, 0 - target.z);
			}
			eGl.End();
		}

		/// <summary>
		/// Same sampling as drawPolynomTest, but for a least-squares straight line; the time taken
		/// to build the fit is reported as a debug message.
		/// </summary>
		private void drawBestFitLine(GLParameters Glp)
		{
			List<EVector2D> points = Geometry.ConvertTo2D(m_vPointList_cm).ToList();
			EBoundingBox box = new EBoundingBox();
			box.Add(points);
			double x0 = box.xmin - (box.xmax - box.xmin) * 0.5;
			double x1 = box.xmax + (box.xmax - box.xmin) * 0.5;
			double t0 = HiPerfTimer.GetTime_ms();
			BestFitLine line = new BestFitLine(points);
			double t1 = HiPerfTimer.GetTime_ms();
			Glp.AddDebugMessage("Time to calculate constants = " + (t1 - t0).ToString("F3") + " ms");
			EVector3D target = Glp.Camera.TargetENZ_cm;
			eGl.BeginLineStrip();
			int steps = 100;
			for (int i = 0; i < steps; i++)
			{
				double x = i * (x1 - x0) / (steps - 1) + x0;
				double y = line.y(x);
				eGl.glVertex(x - target.x, y - target.y, 0 - target.z);
			}
			eGl.End();
		}

		/// <summary>
		/// Rebuilds the textured tube only when the diameter or the top points changed since the
		/// last check; otherwise it redraws the cached one.
		/// </summary>
		private void drawTextureMappedTube(GLParameters Glp, List<EVector3D> top)
		{
			if (texturedPolyline == null || Alvetro.Common.Utils.DirtyCheck.begin(this, "tpline").add(m_diameter).add(top).isDirty())
			{
				texturedPolyline = createPolyline(top, m_diameter);
			}
			texturedPolyline.DrawGL(Glp);
		}

		/// <summary>
		/// Raises the top line by half the diameter to get the tube centre. If the attribute values
		/// do not increase from first to last, the attributes, centre points and diameters are all
		/// reversed together so the attributes run upward.
		/// </summary>
		private EPolyline3D createPolyline(List<EVector3D> top, double diameter_cm)
		{
			List<EVector3D> center = Geometry.translate(top, 0, 0, diameter_cm * 0.5);
			List<double> attributes = getAttributes();
			List<double> diameters = getDiameters_m(diameter_cm);
			if (!(attributes.First() < attributes.Last()))
			{
				attributes = Geometry.reverse(attributes);
				center = Geometry.reverse(center);
				diameters = Geometry.reverse(diameters);
			}
			return new EPolyline3D(center, 0.01)
			{
				m_dLineDiameter_cm = diameter_cm,
				m_dPointSize_m = 0.1,
				m_bDrawPoints = false,
				m_aAttributeArray = attributes,
				m_aDiameter_m = diameters.ToArray(),
				pixelGetter = new VideoImagePixelGetter(diameter_cm, EModel.wrapImagesFolder)
			};
		}

		/// <summary>
		/// One diameter per node, converted from centimetres to metres; for example, 40 cm becomes
		/// 0.4 for every node.
		/// </summary>
		private List<double> getDiameters_m(double basediameter_cm)
		{
			List<double> result = new List<double>(m_vPointList_cm.Count);
			for (int i = 0; i < m_vPointList_cm.Count; i++)
			{
				result.Add(basediameter_cm * 0.01);
			}
			return result;
		}

		/// <summary>
		/// Without a track, the attribute is the distance along the line. With a track, each node
		/// gets the seconds from a fixed reference time to the time the track was at that position.
		/// </summary>
		private List<double> getAttributes()
		{
			if (GlobalSingleton.DataModel.getTrack(null) == null)
				return Geometry.calculateDal(m_vPointList_cm, true);

			List<double> result = new List<double>(m_vPointList_cm.Count);
			DateTime start = new DateTime(2010, 1, 1);
			foreach (EVector3D v in m_vPointList_cm)
			{
				DateTime time = GlobalSingleton.DataModel.getTimeForPosition(v, false);
				if (start == DateTime.MinValue)
					start = time;
				result.Add((time - start).TotalSeconds);
			}
			return result;
		}

		/// <summary>
		/// Splits the boundary polygon into 100-unit grid cells, drawing the boundary cells opaque
		/// red and the inner cells half-transparent green.
		/// </summary>
		private void drawGetTilesInBoundary(GLParameters glp)
		{
			double cellSize = 100;
			EPolygon2D boundary = getPolylineCollectionBoundary(0.01);
			List<int[]> innerCells = new List<int[]>();
			List<int[]> boundaryCells = new List<int[]>();
			Geometry.getTilesInBoundary(boundary, cellSize, boundaryCells, innerCells);
			eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
			eGl.glColor((byte)255, (byte)0, (byte)0, (byte)255);
			drawCells(cellSize, boundaryCells, glp);
			eGl.glColor((byte)0, (byte)255, (byte)0, (byte)128);
			drawCells(cellSize, innerCells, glp);
			eGl.PopAttributes();
		}

		private void drawGetTilesInBoundary2(GLParameters glp)
		{
			double cellSize = 100;
			List<EBoundingBox> first, second;
			LocalGeometry.getTilesInBoundary(getPolylineCollectionBoundary(0.01), cellSize, out first, out second);
			eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
			eGl.glColor((byte)255, (byte)0, (byte)0, (byte)255);
			drawCells(first, glp);
			eGl.glColor((byte)0, (byte)255, (byte)0, (byte)128);
			drawCells(second, glp);
			eGl.PopAttributes();
		}

		private static void drawCells(List<EBoundingBox> v, GLParameters glp)
		{
			for (int i = 0; i < v.Count; i++)
			{
				glp.DrawBoundingBoxGlobal(v[i]);
			}
		}

		/// <summary>
		/// Each entry holds integer cell indices, and multiplying them by cellSize gives the cell's
		/// lower-left corner.
		/// </summary>
		private static void drawCells(double cellSize, List<int[]> v, GLParameters glp)
		{
			EVector3D target = glp.Camera.TargetENZ_cm;
			for (int i = 0; i < v.Count; i++)
			{
				double x = v[i][0] * cellSize;
				double y = v[i][1] * cellSize;
				eGl.BeginLineLoop();
				eGl.glVertex(x - target.x, y - target.y, 0 - target.z);
				eGl.glVertex(x - target.x + cellSize, y - target.y, 0 - target.z);
				eGl.glVertex(x - target.x + cellSize, y - target.y + cellSize, 0 - target.z);
				eGl.glVertex(x - target.x, y - target.y + cellSize, 0 - target.z);
				eGl.End();
			}
		}

		/// <summary>
		/// Calibrates the line against the centres of every waypoint in the model and draws the
		/// result as a polyline.
		/// </summary>
		private void drawCalibrateLineTest(GLParameters Glp)
		{
			List<Waypoint> waypoints = GetDataModel().getSelectables<Waypoint>();
			List<EVector3D> positions = new List<EVector3D>(waypoints.Count);
			for (int i = 0; i < waypoints.Count; i++)
			{
				positions.Add(waypoints[i].GetCenterPositionENZ_cm());
			}
			List<EVector3D> calibrated = Geometry.calibrateLine(m_vPointList_cm, m_vPointList_cm, positions);
			EPolyline3D polyline = new EPolyline3D();
			polyline.SetPoints(calibrated, 0.01);
			polyline.m_dPointSize_m = 0.05;
			polyline.DrawGL(Glp);
		}

		/// <summary>
		/// Draws a labelled sphere at about 15 px screen size, using the global GL parameters
		/// rather than a passed-in set.
		/// </summary>
		private void drawFixedSizeSphere(EVector3D p, Color color, string name)
		{
			GLParameters glp = GlobalSingleton.glp;
			glp.CameraLightBeg();
			EVector3D target = glp.Camera.TargetENZ_cm;
			eGl.PushMatrix();
			eGl.glColor(color);
			eGl.glTranslate(p - target);
			double size = glp.Camera.LogicSizeFast_cm(15, p);
			glp.DrawSphere(size);
			glp.DrawStringPost(name, 1, 2, false, false, null, null);
			eGl.PopMatrix();
			glp.CameraLightEnd();
		}

		/// <summary>
		/// Projects the mouse ray onto the z = 0 plane and compares nearest-along results from a
		/// touch tree (red sphere labelled "90") and a curved axis (green sphere and plane normal),
		/// then draws the node normals. The blue sphere shows the round trip through xyz2stz and
		/// stz2xyz, labelled with its along and across values. updateView keeps the view redrawing
		/// while this is active.
		/// </summary>
		private void drawNearestAlong(GLParameters glp)
		{
			List<EVector3D> points = m_vPointList_cm;
			if (points.Count < 2)
				return;

			EVector3D mouse = new EPlane(new EVector3D(0, 0, 0), new EVector3D(0, 0, 1)).rayIntersection(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, true);
			drawTouchTreeNearestAlong(glp, points);
			CurvedAxis axis = new CurvedAxis(points, (List<double>)null);
			CurvedAxis.AlongPoint along = axis.findNearestAlong(mouse, false);
			drawAlongPointOnLine(along);
			drawAlongPointNormal(glp, along);
			drawNormals(glp, points);
			EVector3D stz = axis.xyz2stz(mouse);
			EVector3D xyz = axis.stz2xyz(stz);
			drawFixedSizeSphere(xyz, Color.Blue, "DAL=" + Math.Round(stz.x).ToString() + "\nDCC=" + Math.Round(stz.y).ToString());
			glp.updateView();
		}

		private void drawTouchTreeNearestAlong(GLParameters glp, List<EVector3D> v)
		{
			int index;
			double fraction;
			ETouchTree<EVector3D> tree = new ETouchTree(v, 0.01);
			tree.FindNearestAlong(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, out index, out fraction, false);
			// Interpolates inside the segment the tree returned, so index + 1 must be a valid
			// node.
			EVector3D p = (v[index + 1] - v[index]) * fraction + v[index];
			drawFixedSizeSphere(p, Color.Red, "90");
		}

		private void drawAlongPointOnLine(CurvedAxis.AlongPoint pa)
		{
			if (pa == null)
				return;
			if (pa.alongPoint == null)
				return;
			drawFixedSizeSphere(pa.alongPoint, Color.FromArgb(100, 255, 0), "");
		}

		private static void drawAlongPointNormal(GLParameters glp, CurvedAxis.AlongPoint pa)
		{
			if (pa == null)
				return;
			if (pa.alongPoint == null)
				return;
			if (pa.planeNormal == null)
				return;

			EVector3D normal = pa.planeNormal.hat();
			normal.normalize(1);
			eGl.BeginLines();
			eGl.glVertex(pa.alongPoint - normal * 5000 - glp.Camera.TargetENZ_cm);
			eGl.glVertex(pa.alongPoint + normal * 5000 - glp.Camera.TargetENZ_cm);
			eGl.End();
		}

		private static void drawNormals(GLParameters glp, List<EVector3D> v)
		{
			for (int i = 0; i < v.Count; i++)
			{
				EVector3D normal = new EVector3D(Geometry.getNormal(v, i));
				normal.normalize(1);
				eGl.BeginLines();
				eGl.glVertex(v[i] - glp.Camera.TargetENZ_cm);
				eGl.glVertex(v[i] + normal * 50000 - glp.Camera.TargetENZ_cm);
				eGl.End();
			}
		}

		/// <summary>
		/// Replaces each interior corner with a circular arc of the slider radius and then prunes
		/// sharp kinks. segmentAngle works out to 2π / (2πr / (r/10)) = 0.1 rad for any radius
		/// above zero. Points are drawn green, or red when a pruning step had to be undone.
		/// </summary>
		protected void drawCircleCorners(GLParameters glp)
		{
			List<EVector3D> points = m_vPointList_cm;
			points = Geometry.removeDoublets(points);
			if (points.Count < 3)
				return;

			eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
			List<EVector3D> rounded = new List<EVector3D>();
			rounded.Add(points[0]);
			double radius = GlobalSingleton.DataModel.getSliderValue("Radius", 0, 50000, 100, false);
			double segmentLength = radius / 10;
			double numSegments = 2 * Math.PI * radius / segmentLength;
			double segmentAngle = 2 * Math.PI / numSegments;

			for (int i = 1; i <= points.Count - 2; i++)
			{
				EPlaneCoordinateSystem cs = new EPlaneCoordinateSystem(points[i], points[i - 1], points[i + 1]);
				EVector2D prev2D = cs.to2D(points[i - 1]);
				EVector2D next2D = cs.to2D(points[i + 1]);
				double angle = prev2D.angleRAD(next2D);
				// Distance from the corner to the tangent points, r / tan(θ/2). For example, a
				// right-angle corner (θ = π/2) gives a tangent distance equal to r.
				double tangentDistance = radius / Math.Tan(angle * 0.5);

				// The arc centre lies on the corner bisector at the hypotenuse of the tangent
				// distance and the radius.
				EVector2D arcCenter = new EVector2D(Math.Sqrt(tangentDistance * tangentDistance + radius * radius), 0);
				arcCenter.rotateRAD(angle * 0.5);
				EVector2D arcStart = new EVector2D(tangentDistance, 0);
				arcStart.sub(arcCenter);
				angle = (Math.PI - angle * 0.5 - Math.PI / 2) * 2;

				EVector3D arcCenter3D = cs.to3D(arcCenter);
				eGl.PushMatrix();
				eGl.glTranslate(arcCenter3D - glp.Camera.TargetENZ_cm);
				eGl.glColor(Color.Yellow);
				glp.DrawSphere(radius / 10);
				eGl.PopMatrix();

				// About one step per 0.1 rad of arc plus two, with a minimum of three.
				int steps = (int)(angle / segmentAngle + 2);
				if (steps < 3)
					steps = 3;
				for (int s = 0; s < steps; s++)
				{
					EVector2D v = new EVector2D(arcStart);
					double a = s * angle / (steps - 1);
					v.rotateRAD(-a);
					v.add(arcCenter);
					rounded.Add(cs.to3D(v));
				}
			}
			rounded.Add(points[points.Count - 1]);

			// minDot is cos(0.1) ≈ 0.995. Any turn sharper than one arc segment triggers the
			// pruning below.
			EVector2D unit = new EVector2D(1, 0);
			unit.rotateRAD(segmentAngle);
			double minDot = unit.x;
			Color color = Color.Green;
			for (int i = 1; i <= rounded.Count - 2; i++)
			{
				// Removes the pair at i and i+1, steps back two positions (not below 1), and puts
				// the pair back if that made the turn there worse.
				double dot = getPointDotAngle(rounded, i);
				if (dot < minDot)
				{
					EVector3D first = rounded[i];
					EVector3D second = rounded[i + 1];
					rounded.RemoveAt(i);
					rounded.RemoveAt(i);
					i -= 2;
					if (i < 1)
						i = 1;
					if (getPointDotAngle(rounded, i) > dot)
					{
						i += 2;
						rounded.Insert(i, second);
						rounded.Insert(i, first);
						color = Color.Red;
					}
				}
			}

			eGl.glColor(color);
			for (int i = 0; i < rounded.Count; i++)
			{
				eGl.PushMatrix();
				eGl.glTranslate(rounded[i] - glp.Camera.TargetENZ_cm);
				glp.DrawSphere(radius / 10);
				eGl.PopMatrix();
			}
			eGl.PopAttributes();
		}

		/// <summary>
		/// Cosine of the turn at index: 1 for straight, 0 for a right angle. index must be between
		/// 1 and Count-2.
		/// </summary>
		protected double getPointDotAngle(List<EVector3D> v, int index)
		{
			EVector3D incoming = v[index] - v[index - 1];
			EVector3D outgoing = v[index + 1] - v[index];
			incoming.normalize(1);
			outgoing.normalize(1);
			return incoming.dot(outgoing);
		}

		/// <summary>
		/// Creates the smoothing slider form once and keeps it in Temp. It then draws normals
		/// smoothed by the stored count at ten times as many evenly spaced positions as there are
		/// nodes.
		/// </summary>
		private void drawNormalsTest(GLParameters glp)
		{
			List<EVector3D> points = m_vPointList_cm;
			if (points.Count < 2)
				return;

			SliderForm smoothForm = Temp.get("SmoothForm", false) as SliderForm;
			if (smoothForm == null)
			{
				smoothForm = new SliderForm("smooth normals", "n", 0, 100, 0, false);
				smoothForm.SliderChanged += smoothSliderForm_SliderChanged;
				smoothForm.Show(GlobalSingleton.MF);
				Temp.set("SmoothForm", smoothForm);
			}

			int smooth = Temp.getInt("smoothNorm", 0);
			List<EVector3D> normals = Geometry.CalculateNormalList(points);
			normals = Geometry.Smooth(normals, 7, smooth, (geometryProgress)null);
			EVector3D target = glp.Camera.TargetENZ_cm;
			int count = points.Count * 10;
			List<double> dal = Geometry.calculateDal(points);
			double totalLength = dal[dal.Count - 1];

			eGl.BeginLines();
			for (int i = 0; i < count; i++)
			{
				double along = i * totalLength / (count - 1);
				EVector3D pos = Geometry.PointAlongLine(points, dal, along);
				EVector3D normal = Geometry.PointAlongLine(normals, dal, along);
				normal.normalize(1);
				EVector3D end = pos + normal * 10000;
				eGl.glVertex(pos - target);
				eGl.glVertex(end - target);
			}
			eGl.End();
		}

		/// <summary>
		/// Copies the current diameter and colour onto the render polyline before each profile
		/// draw. Pipes are drawn with a circle whose top sits on the line.
		/// </summary>
		public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
		{
			if (m_Polyline != null)
			{
				m_Polyline.m_dLineDiameter_cm = EModel._diameter;
				m_Polyline.lineColor = color;
				EProfile.profileDefinition.PointSymbol symbol = EProfile.profileDefinition.PointSymbol.Point;
				if (m_type == Types.Pipe)
					symbol = EProfile.profileDefinition.PointSymbol.CircleCenteredAtTop;
				profile.drawPolyline(this, g, m_Polyline, EModel.Name, symbol, false);
			}
		}

		/// <summary>
		/// Reads easting, northing and Z columns through the import template. Geographical rows are
		/// converted through the model's geodesy, metres are scaled to centimetres, and rows
		/// without a parsable position are skipped. Any exception is logged on the UI thread,
		/// leaving whatever points were read.
		/// </summary>
		public void LoadFromTemplate(EImportTemplate it, string sFile)
		{
			try
			{
				ImportTemplate t = (ImportTemplate)it;
				StreamReader sr = EFile.readTextFile(sFile);
				if (sr == null)
					return;
				m_vPointList_cm = new List<EVector3D>();
				SimpleGeodesy gd = t.m_bGeographical ? GlobalSingleton.DataModel.GetGeodesy() : null;

				try
				{
					while (true)
					{
						string sLine = sr.ReadLine();
						if (sLine == null)
							break;

						string[] s = t.SplitLine(sLine);
						if (t.ParseEN(s, t.m_sE, t.m_sN, out double E, out double N, gd))
						{
							// A missing or unparsable Z falls back to 0.
							t.ParseDoubleWithZUnit(s, t.m_sD, out double d, 0);

							m_vPointList_cm.Add(new EVector3D(E * 100d, N * 100d, d * 100d));
						}
					}
				}
				finally
				{
					sr.Close();
				}
				GetDataModel().CalculateKP(m_vPointList_cm, 0.01, m_vKP, -1, -1);

				UpdateSortedLists();

				m_BoundingBox_cm.Reset();
				m_BoundingBox_cm.Add(m_vPointList_cm);

				// The file name, with its extension, becomes the line's name.
				EModel.Name = Path.GetFileName(sFile);
			}
			catch (Exception ex)
			{
				GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(delegate()
				{
					GlobalSingleton.LogError("Failed to load digitized line from file " + sFile + " with error message: " + ex.Message);
				}));

            }
		}

        /// <summary>
        /// Always returns true. For pipe lines it only logs a warning when the current survey
        /// surface is not the "Minimum" model.
        /// </summary>
        bool SurfaceAndTypeCheck()
		{
			if (m_type != Types.Pipe)
				return true;

			BaseSurvey surf = GetDataModel().GetSurvey();
			if (surf == null) return true;

			string sSurf = surf.GetSurface();
			if (sSurf != "Minimum")
			{
				GlobalSingleton.LogMessage("Warning: Pipes are best digitized on a minimum model type. You are currently working on model of type " + sSurf + ".");
			}
			return true;
		}

        /// <summary>
        /// A new run or a newly loaded project changes the KP reference, so all KPs and the sorted
        /// lists are recomputed.
        /// </summary>
        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            if (nEvent == NotificationType.OnNewRunReRun || nEvent == NotificationType.OnNewProjectLoaded)
            {
				GlobalSingleton.LogMessage("Digitized line ["+GetLabel()+"] recalculating kp");
                GetDataModel().CalculateKP(m_vPointList_cm, 0.01, m_vKP, -1, -1);
                UpdateSortedLists();
            }
        }

        /// <summary>
        /// Announces the line's full KP range to listeners before the base handling.
        /// </summary>
        public override void OnAdded()
        {
            NotifyTotalRangeChanged();
            base.OnAdded();
        }

        /// <summary>
        /// Broadcasts the full KP range only when the type, z source, burial mode, z distance or
        /// drape flag changed since the last check under the "DigiLine" key.
        /// </summary>
        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);

            if (Alvetro.Common.Utils.DirtyCheck.begin(this, "DigiLine")
                .add(m_type)
                .add(EModel.m_GetZFrom)
                .add(EModel.burialMode)
                .add(EModel.m_GetZDist)
                .add(EModel.drapeFlags)
                .isDirty())
            {
                NotifyTotalRangeChanged();
            }
        }

        /// <summary>
        /// Removal modes other than kNone first announce the line's KP range so dependants can
        /// update.
        /// </summary>
        public override void OnRemoved(ESelectable.RemoveEvents mode)
		{
			if (mode != ESelectable.RemoveEvents.kNone)
				NotifyTotalRangeChanged();

			base.OnRemoved(mode);
		}

		/// <summary>
		/// When the line loses selection while adding points, the input listener is released. The
		/// mouse mode always returns to nothing.
		/// </summary>
		public override bool OnTimer(int ticks)
		{
			if (!(IsSelected(this)))
			{
				if (m_eMouseMode == mousemode.adding)
				{
					GetDataModel().SetInputListenerToNothing();
				}
				m_eMouseMode = mousemode.nothing;
			}
			return base.OnTimer(ticks);
		}

		/// <summary>
		/// Apply the filter and find the good parts of this digitized line.
		/// The check is performed on DTM values from the loaded survey.
		/// </summary>
		/// <param name="line"></param>
		public void QCDigitizedLine(EDigitizedLine line)
		{
			if (GetDataModel() == null) return;
			if (GetDataModel().GetSurvey() == null) return;
			if (line.m_vPointList_cm.Count < 2) return;

			LinesManager pLM = GetDataModel().GetDigitizedLineManager(false);
			if (pLM == null)
				return;

			// The pipe list is cleared for every pipe check, even when manual burial from lines is
			// off and no new ranges are computed.
			if (line.m_type == Types.Pipe)
				m_vBadPipe.Clear();

			// Only cover lines, and pipe lines with manual burial from lines enabled, are checked;
			// other types leave the ranges as they are.
			if (line.m_type == Types.Cover || (line.m_type == Types.Pipe && GetDataModel().projectSettings.pipeSettings.m_bManuelBurialFromLines))
			{
				if (line.m_type == Types.Cover)
					m_vBadCover.Clear();

				List<EVector3D> v = new List<EVector3D>();
				// Densifies segments longer than 100 cm. frac works out to 100 / length, so a 400
				// cm segment gives 0.25 and adds points at a = 1, 0.75, 0.5 and 0.25 from point i
				// toward point i+1. Shorter segments contribute only their start point.
				for(int i=0; i<line.m_vPointList_cm.Count-1; i++) {
					double segLength_cm_ = line.m_vPointList_cm[i].Distance(line.m_vPointList_cm[i+1]);
					if (segLength_cm_ > 100) {
						double MinSegLength_cm = 100;
						double frac = MinSegLength_cm / (segLength_cm_ * 0.01) * 0.01;
						EVector3D dir = line.m_vPointList_cm[i + 1] - line.m_vPointList_cm[i];
						double a = 1;
						while (a > 0){
							v.Add(line.m_vPointList_cm[i] + dir * a);
							a -= frac;
						}
					} else {
						v.Add(line.m_vPointList_cm[i]);
					}
				}

				BaseSurvey aSurvey = GetDataModel().GetSurvey();

				double dCoverOffset_m = pLM.CoverLineWarning;
				double dPipeOffset_m = pLM.PipeLineWarning;

				StatusRange sr = new StatusRange();
				for (int i = 0; i < v.Count; i++)
				{
					// GetFastZ returns centimetres. Samples where it returns int.MinValue are
					// skipped without closing the current range.
					double dSampledDepth_m = aSurvey.GetFastZ(v[i].x, v[i].y);
					if (dSampledDepth_m != int.MinValue)
					{
						bool bOutOfCheck = false;
						if (line.m_type == Types.Cover)
						{
							// Surface and point are in cm (GetFastZ gives cm), the offsets in m.
							double dullInCoverCheck = (dSampledDepth_m - v[i].z);

							// The cover fails where the sampled surface minus the line's z exceeds
							// the cover warning converted from metres to centimetres.
							if (dullInCoverCheck > dCoverOffset_m * 100)
							{
								bOutOfCheck = true;
							}
						}
						else
						{
							double dullInPipeCheck = (v[i].z - dSampledDepth_m);

							// The pipe fails where the line's z minus the sampled surface exceeds
							// the pipe warning converted to centimetres.
							if (dullInPipeCheck > dPipeOffset_m * 100)
							{
								bOutOfCheck = true;
							}
						}

						if (bOutOfCheck)
						{
							// kp0 equal to int.MinValue is read as "no open range". The first
							// failing sample opens a range and later failing samples extend kp1.
							if (sr.kp0 == int.MinValue)
							{
								sr.kp0 = GetDataModel().GetKp(v[i]*0.01);
								sr.kp1 = sr.kp0;
							}
							else
							{
								sr.kp1 = GetDataModel().GetKp(v[i]*0.01);
							}
						}
						else
						{
							if (sr.kp0 != int.MinValue)
							{
								// Ranges are stored with kp0 ≤ kp1 even when the line runs against
								// the KP direction.
								if (sr.kp1 < sr.kp0)
								{
									double dSwap = sr.kp0;
									sr.kp0 = sr.kp1;
									sr.kp1 = dSwap;
								}

								if (line.m_type == Types.Cover)
								{
									m_vBadCover.Add(sr);
								}
								else
								{
									m_vBadPipe.Add(sr);
								}

								sr = new StatusRange();
							}
						}
					}
				}


				// Closes a range still open at the last sample.
				if (sr.kp0 != int.MinValue)
				{
					if (sr.kp1 < sr.kp0)
					{
						double dSwap = sr.kp0;
						sr.kp0 = sr.kp1;
						sr.kp1 = dSwap;
					}

					if (line.m_type == Types.Cover)
					{
						m_vBadCover.Add(sr);
						return;
					}
					else
					{
						m_vBadPipe.Add(sr);
					}
				}
			}
		}

		/// <summary>
		/// Replays the edit recorded in the event (move, add, remove or whole-line change), then
		/// rebuilds the sorted lists and announces the recorded KP range and box.
		/// </summary>
		public override void Redo(UserEvent ue)
		{
			base.Redo(ue);

			if (ue is ChangeEvent)
			{
				ChangeEvent cei = (ChangeEvent)ue;

				if (ue is PointMoveEvent)
				{
					PointMoveEvent pme = (PointMoveEvent)ue;
					this[pme.nIndex] = pme.newpos;
				}
				if (ue is PointAddedEvent)
				{
					PointAddedEvent pme = (PointAddedEvent)ue;
					Insert(pme.nIndex, pme.p);
				}
				if (ue is PointRemovedEvent)
				{
					PointRemovedEvent pme = (PointRemovedEvent)ue;
					m_vPointList_cm.RemoveAt(pme.nIndex);
				}

				if (ue is LineChangedEvent)
				{
					LineChangedEvent pme = (LineChangedEvent)ue;
					m_vPointList_cm = pme.newLinePoints.Select(x => new EVector3D(x)).ToList();
				}


				UpdateSortedLists();
				NotifyRangeChanged(cei.kprangebeg, cei.kprangeend, cei.boxofchange);
			}
		}

		/// <summary>
		/// Files older than the version checked here stored the type, drape flag and user flag name
		/// in the project, so the type is restored before the type-dependent fields below are read.
		/// Colours are read per view on load only, as "Color", "Color_1", "Color_2" and so on.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			if (ser.LoadingVersionEarlierThan("3.6.0.6"))
			{
				string sType = "";
				ser.SerializeString(ref sType, "Type", "");
				m_type = TypeFromString(sType);

				if (isFlagType(m_type))
				{
					ser.SerializeBool(() => EModel.drapeFlags, n => EModel.drapeFlags = n, "DrapeFlags", true);
				}
				if (m_type == Types.UserDefined)
				{
					ser.SerializeString(() => EModel.m_UserDefinedFlagName, n => EModel.m_UserDefinedFlagName = n, "UserDefinedFlagName", "");
				}
			}
			ser.SerializeBool(() => EModel.drawLegend, n => EModel.drawLegend = n, "DrawLegend", false);
			if (ser.IsLoading())
			{
				int j = 0;
				foreach (ENMSelectableViewSettings entry in viewSettingsMap.Values)
				{
					EDigitizedLineViewSettings vs = entry as EDigitizedLineViewSettings;
					string name = "Color" + (j == 0 ? "" : "_" + j);

					ser.SerializeColor(() => vs.EModel.color, n => vs.EModel.color = n, name, vs.EModel.color);
					j++;
				}
			}

			// Which fields are serialized depends on m_type, so m_type must already be known on
			// load.
			if (m_type == Types.Cover)
			{
				ser.SerializeDouble(() => EModel.m_GetZDist, n => EModel.m_GetZDist = n, "AutoDistance", 1.0);
			}
			if (m_type == Types.Pipe)
			{
				ser.SerializeDouble(() => EModel._diameter, n => EModel._diameter = n, "diameter", 40.0);
				ser.SerializeEnum(() => EModel.m_GetZFrom, n => EModel.m_GetZFrom = n, "GetZFrom", default(GetZOptions));

				ser.SerializeString(() => EModel.burialMode, n => EModel.burialMode = n, "Burial", "Auto");
				serializePathRelatively(() => EModel.wrapImagesFolder, n => EModel.wrapImagesFolder = n, "WrapImagesFolder", ser);
			}
		}

		public override ENMSelectableViewSettings getNewViewSettingsInstance()
		{
			return new EDigitizedLineViewSettings();
		}

		/// <summary>
		/// Overrides the KP range directly, without touching points or KPs.
		/// </summary>
		public void SetKP(double minKP, double maxKP)
		{
			m_dMinKP = minKP;
			m_dMaxKP = maxKP;
		}

		/// <summary>
		/// Without the edit feature it returns true without entering adding mode; it returns false
		/// only if the surface check fails. On success it takes over mouse input with the
		/// square-cross cursor.
		/// </summary>
		public override bool StartDigitizing()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EditDigitizedLines))
				return true;

			if (!SurfaceAndTypeCheck())
				return false;

			m_eMouseMode = mousemode.adding;

			GlobalSingleton.DataModel.SetInputListener(this, null, "SquareCross.cur");
			return true;
		}

		/// <summary>
		/// The command items added here must stay in the same order and under the same conditions
		/// as in OnContextMenuCommand, because commands are matched by position.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);

			items.Add("Edit");

			((ToolStripMenuItem)items.Add("Split line")).ShortcutKeyDisplayString = "Shift+DELETE";

			items.Add(new ToolStripSeparator());

			items.Add("Show Profile");

			items.Add(new ToolStripSeparator());

			if (m_bAutoLine)
			{
				items.Add("Split into good lines");

				if (m_vLineBasedOnMe != null && m_vLineBasedOnMe.Count > 0)
					items.Add("Remove lines based on this line");
			}

			if (SyncRoot.GetStatus() == SyncRoot.HMD_Status.Supervisor)
			{
				items.Add(new ToolStripSeparator());
				items.Add("Send Line To Master");
			}
		}


		/// <summary>
		/// Each command item uses one index after the base class has taken its share; separators
		/// use none. The remainder is returned to subclasses.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0) { onEdit(); }
			if (nIndex-- == 0)
			{
				onSplitLine();
			}

			if (nIndex-- == 0)
			{
				onShowProfile();
			}

			if (m_bAutoLine)
			{
				if (nIndex-- == 0)
				{
					onSplitIntoGoodLines();
				}

				if (m_vLineBasedOnMe != null && m_vLineBasedOnMe.Count > 0)
					if (nIndex-- == 0)
						onRemoveLinesBasedOnThisLine();
			}

			if (SyncRoot.GetStatus() == SyncRoot.HMD_Status.Supervisor)
			{
				if (nIndex-- == 0)
				{
					// The project is saved before the line is sent to the master.
					GetDataModel().onSaveProject();
					SyncRoot.TransmitSupervisorSendBoundaryToMaster(this);
				}
			}
			return nIndex;
		}

		/// <summary>
		/// Softens the surface along this line between its first and last points with factor 0.5.
		/// </summary>
		void onJekSlopeBuilder()
		{
			SFAltimeter.SlopedSurface.softenSuface(m_vPointList_cm, m_vPointList_cm.First(), m_vPointList_cm.Last(), 0.5);
		}
		/// <summary>
		/// Line-edit actions shown in the modify menu, each gated on the EditDigitizedLines
		/// feature.
		/// </summary>
		public virtual List<IActionItem> GetModifyActionItems()
		{
			return new List<IActionItem>
			{
				new ActionSeparator(),
				new ActionItem("Sort by $KP", DataModel.programFeatures.EditDigitizedLines, onSortByKp),
				new ActionItem("Divide",DataModel.programFeatures.EditDigitizedLines, onDivide),
				new ActionItem("Remove large spikes",DataModel.programFeatures.EditDigitizedLines, onRemoveLargeSpikes),
				new ActionItem("Snap endpoints to pipetracker",DataModel.programFeatures.EditDigitizedLines, onSnapEndPointsToPipeTracker),
			};
		}
		void onSplitIntoGoodLines()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EditDigitizedLines)) return;

			((LinesManager)m_Parent).SplitMe(this);
		}

		#region DEBUG_FLAGS
		/// <summary>
		/// These flags live in Temp under fixed keys, so they are shared by every digitized line.
		/// </summary>
		public bool DEBUG_drawPipeWrap
		{
			get { return Temp.getBool("DrawPipeWrap", false); }
			set { Temp.setBool("DrawPipeWrap", value); }
		}
		bool DEBUG_drawSegments
		{
			get { return Temp.getBool("DrawSegments", false); }
			set { Temp.setBool("DrawSegments", value); }
		}
		bool DEBUG_drawAttributes
		{
			get { return Temp.getBool("DrawAttributes", false); }
			set { Temp.setBool("DrawAttributes", value); }
		}
		#endregion

		/// <summary>
		/// Builds a corridor polygon around the line, iterates the database points in its bounding
		/// box, and returns the records that fall inside the polygon. The full data built for each
		/// point is not part of the result.
		/// </summary>
		public List<DatabaseRecord> OnTest()
		{
			List<EVector3D> bp = Geometry.createCorridor(1500, m_vPointList_cm, 10);

			var testrr = new List<DatabaseRecord>();

			EPolygon2D tempboundaryForTesting = new EPolygon2D(bp);

			if (tempboundaryForTesting == null)
				return testrr;


			DBSurvey pTotalSurv = GetDataModel().GetSurvey() as DBSurvey;

			if (pTotalSurv != null)
			{
				List<Tuple<DatabaseRecord, RawPointEater.fullData>> ptList = new List<Tuple<DatabaseRecord, RawPointEater.fullData>>();
				var folderIterator = pTotalSurv.tree.db.pointDB.iteratePointsInBox(tempboundaryForTesting.getBoundingBox(), null, true);

				foreach (var folder in folderIterator.Where(xx=>xx.Count>0))
				{
					foreach (var p in folder)
					{
						if (tempboundaryForTesting.Contains(p.E_cm, p.N_cm))
						{
							RawPointEater.fullData fd;
							rawPointExporter.CreateFullData(p, pTotalSurv.tree.db, out fd);
							ptList.Add(new Tuple<DatabaseRecord, RawPointEater.fullData>(p, fd));
						}
					}
				}

				if (ptList.Any())
				{
					foreach(var p_ in ptList) {
						testrr.Add(p_.Item1);
					}
				}
			}

			return testrr;
		}

		/// <summary>
		/// Opens a docked profile view for this line, named after its label.
		/// </summary>
		void onShowProfile()
		{
			EDigitizedLineProfile dlp = new EDigitizedLineProfile();
			dlp.digLine = this;
			dlp.EModel.Name = GetLabel() + " profile";
			GetDataModel().GetViews().AddChild(dlp, true);
			GetDataModel().Attach(dlp.frm);
			dlp.frm.Show(GlobalSingleton.MF.DockPanel);
		}

		/// <summary>
		/// Removes spikes with threshold 3, logs how many were removed, and rebuilds the derived
		/// data.
		/// </summary>
		void onRemoveLargeSpikes()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EditDigitizedLines)) return;

			GlobalSingleton.LogMessage("" + Geometry.FixSpikes(m_vPointList_cm, 3).Count + " Spikes have been removed");
			UpdateSortedLists();
			Refresh(this);
		}
		/// <summary>
		/// Reorders points and KPs together by KP in place. It does not rebuild the sorted lists or
		/// the render polyline.
		/// </summary>
		void onSortByKp()
		{
			Geometry.SortPoints(m_vPointList_cm, m_vKP);
		}

		void onUseAsCleaningPlane()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EditDigitizedLines)) return;

			GlobalSingleton.DataModel.GetSurvey().CleanPlane(m_vPointList_cm, "DigitizedHistogram");
		}

		void onRemoveLinesBasedOnThisLine()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EditDigitizedLines)) return;

			((LinesManager)m_Parent).RemoveAutoLinesBasedOn(this);
		}

		public override string ToString()
		{
			return GetLabel();
		}

		/// <summary>
		/// Reverses the recorded edit: a move restores the old position, an add removes the point,
		/// a remove reinserts it, and a line change restores the old points. The rebuild and range
		/// notification are the same as in Redo.
		/// </summary>
		public override void Undo(UserEvent ue)
		{
			base.Undo(ue);
			if (ue is ChangeEvent)
			{
				ChangeEvent cei = (ChangeEvent)ue;
				if (ue is PointMoveEvent)
				{
					PointMoveEvent pme = (PointMoveEvent)ue;
					this[pme.nIndex] = pme.p;
				}
				if (ue is PointAddedEvent)
				{
					m_vPointList_cm.RemoveAt(((PointAddedEvent)ue).nIndex);
				}
				if (ue is PointRemovedEvent)
				{
					PointRemovedEvent pme = (PointRemovedEvent)ue;
					Insert(pme.nIndex, pme.p);
				}

				if (ue is LineChangedEvent)
				{
					LineChangedEvent pme = (LineChangedEvent)ue;
					m_vPointList_cm = pme.oldLinePoints.Select(x => new EVector3D(x)).ToList();
				}

				UpdateSortedLists();
				NotifyRangeChanged(cei.kprangebeg, cei.kprangeend, cei.boxofchange);
			}
		}

		/// <summary>
		/// Stores a fresh box of the current points and returns the union of the old and new boxes,
		/// which is the area that needs redrawing.
		/// </summary>
		public EBoundingBox UpdateBoundingBox()
		{
			EBoundingBox b = m_BoundingBox_cm;
			m_BoundingBox_cm = new EBoundingBox();
			m_BoundingBox_cm.Add(m_vPointList_cm);
			b.Add(m_BoundingBox_cm);
			return b;
		}

		/// <summary>
		/// Rebuilds the render polyline in metres (scale 0.01) with the current colour and bumps
		/// the revision number so caches depending on it refresh.
		/// </summary>
		public void UpdatePolyLine()
		{
			EPolyline3D npl = new EPolyline3D();
			npl.lineColor = color;
			npl.SetPoints(m_vPointList_cm, 0.01);
			m_Polyline = npl;
			UpdateRevisionNumber();
		}

		/// <summary>
		/// Central rebuild after any change. The KP of each point comes from the curved axis when
		/// one is given, otherwise from the data model (the point in metres), otherwise it stays
		/// 1e300. m_vKP is replaced, copies sorted by KP are stored, min and max are taken from the
		/// sorted ends, and the QC reruns. With no points both KP bounds stay 1e300, which is read
		/// as "no range".
		/// </summary>
		public void UpdateSortedLists(CurvedAxis ca = null)
		{
            m_BoundingBox_cm = new EBoundingBox();
            m_BoundingBox_cm.Add(m_vPointList_cm);
            UpdatePolyLine();

			var att = new List<EVector3D>(m_vPointList_cm.Count);
			var kps = new List<double>(m_vPointList_cm.Count);
			m_vKP = new List<double>(m_vPointList_cm.Count);
			m_dMinKP = 1e300;
			m_dMaxKP = 1e300;
			if (m_vPointList_cm.Count > 0)
			{
				for (int i = 0; i < m_vPointList_cm.Count; i++)
				{
					double kp = 1e300;
					if (ca != null)
					{
						kp = ca.xyz2stz(m_vPointList_cm[i]).x;
					}
					else if (GetDataModel() != null)
					{
						kp = GetDataModel().GetKp(m_vPointList_cm[i] * 0.01);
					}

					m_vKP.Add(kp);
					att.Add(m_vPointList_cm[i]);
					kps.Add(kp);
				}

				Geometry.SortPoints(att, kps);
				m_dMinKP = kps[0];
				m_dMaxKP = kps[kps.Count - 1];
			}

			m_vSortedPoints = att;
			m_vSortedKps = kps;
            QCDigitizedLine(this);
        }

		/// <summary>
		/// Full recompute of KPs, sorted lists and bounds, followed by a redraw.
		/// </summary>
		internal void RecalcKp()
		{
            GetDataModel().CalculateKP(m_vPointList_cm, 0.01, m_vKP, -1, -1);
            UpdateSortedLists();

            m_BoundingBox_cm.Reset();
            m_BoundingBox_cm.Add(m_vPointList_cm);
            Refresh(this);
		}

		/// <summary>
		/// Node arrows are shown only for lines with a type.
		/// </summary>
		protected override bool nodeArrowsEnabled()
		{
			return m_type != Types.None;
		}

		protected override bool FlyToNewPoint()
		{
			return GlobalSingleton.glp.StaticPar.m_bAutoForwardPipeDigitizing;
		}

		/// <summary>
		/// Returns the instance whether or not Load succeeded; CreateInstance is the variant that
		/// returns null on failure.
		/// </summary>
		public static EDigitizedLine Load(string sFile)
		{
			EDigitizedLine pDIG = new EDigitizedLine();
			pDIG.selFileInfo.filepath = sFile;
			pDIG.Load();

			return pDIG;
		}
		/// <summary>
		/// Choices for the "Burial" list in the dynamic grid; "Auto" matches the constructor
		/// default.
		/// </summary>
		public static string[] burialModes = new string[] { "Auto", "Covered", "Exposed", "Freespan" };

		/// <summary>
		/// Shared scratch buffer that getpts clears and refills on every call.
		/// </summary>
		private static List<EVector3D> pts_array = new List<EVector3D>();

		/// <summary>
		/// For example, "Pipe Route A 1.250 - 3.500.dig" splits into six words: the type is parsed
		/// from "Pipe", "-" sits second to last, and both numbers parse, so the name becomes "Pipe
		/// Route A". If the first word is not a type name, the type is None. This reverses the
		/// "&lt;Type&gt; &lt;min&gt; - &lt;max&gt;" form that GetFileName produces.
		/// </summary>
		private static (Types, string) extractTypeAndNameFromFileName(string fn)
		{
			// If we had file names not adhering to the format "<LineType> <description> <x> - <y>.dig"
			// we would get in trouble, so we try to parse the line file names, and extract the line description.
			string basename = Path.GetFileNameWithoutExtension(fn);
			string[] sStrSpl = basename.Split(' ');
			var LineType = TypeFromString(sStrSpl[0]);
			string newName = basename;
			if (sStrSpl.Length >= 4 &&				// kp range should be two doubles separated by a space dash space
				sStrSpl[sStrSpl.Length - 2] == "-")	// pattern check for "<x> - <y>"
			{
				double d = 0;
				if (!EUtil.Parse(sStrSpl[sStrSpl.Length - 3], ref d, 1))	// check for number on third-last position
					return (LineType, newName);
				if (!EUtil.Parse(sStrSpl[sStrSpl.Length - 1], ref d, 1))	// check for number on last position
					return (LineType, newName);

				// It passed all requirements, subtract from the name
				newName = String.Join(" ", sStrSpl, 0, sStrSpl.Length - 3);
			}
			return (LineType, newName);
		}

		/// <summary>
		/// Reads a .dig file: lines starting with "#" are "key=value" headers, with keys matched
		/// case-insensitively and values used as written. Other lines that parse as three numbers
		/// become points scaled by the current unit. The method fails when the file is missing or
		/// unreadable or yields no points.
		/// </summary>
		protected override bool Load()
		{
			if (!File.Exists(selFileInfo.filepath))
				return false;

			double[] v = new double[3];
			double scale = 1.0;

			StreamReader sr;
			sr = EFile.readTextFile(selFileInfo.filepath);
			if (sr == null)
				return false;

			// Only an unnamed or default-named line takes its type and name from the file name. A
			// "#Type" header read later still overrides the type.
			if (EModel.Name == null || EModel.Name == "" || EModel.Name.Trim() == DefaultName)
            {
				var (t, n) = extractTypeAndNameFromFileName(selFileInfo.filepath);
				m_type = t; EModel.Name = n;
			}

			m_vPointList_cm.Clear();
			while (true)
			{
				string sLine = sr.ReadLine();
				if (sLine == null)
					break;

				if (sLine.StartsWith("#"))
				{
					string[] sUnit2 = sLine.Split('=');
					if (sUnit2.Length == 2)
					{
						string a2 = sUnit2[0].ToLower();
						string b = sUnit2[1];
						if (a2 == "#unit")
						{
							// The scale applies only to point lines that follow the header, so
							// "#unit" must come before the coordinates; DoFileSave writes it
							// first.
							scale = EUtil.convert(1.0, b, "cm");
						}
						else
						{
							switch (a2)
							{
								case "#type":
									m_type = TypeFromString(b);
									break;
								case "#userdefinedflagname":
									EModel.m_UserDefinedFlagName = b;
									break;
								case "#drapeflags":
									EModel.drapeFlags = b.ToLower() == "true";
									break;
							}
						}
					}
				}
				else if (Geometry.parseLine(sLine, v, scale) == 3)
				{
					m_vPointList_cm.Add(new EVector3D(v));
					// Placeholder KP, replaced by CalculateKP and then by UpdateSortedLists.
					m_vKP.Add(1e300);
				}

			}
			sr.Close();

			if (m_vPointList_cm.Count == 0)
				return false;

			if (GetDataModel() != null)
			{
				GetDataModel().CalculateKP(m_vPointList_cm, 0.01, m_vKP, -1, -1);
			}
			UpdateSortedLists();

			m_BoundingBox_cm.Add(m_vPointList_cm);

			return true;
		}

		/// <summary>
		/// Gives the new point its KP and widens the min and max. It records an undo event whose
		/// box and KP range span the point and its direct neighbours, rebuilds, and announces that
		/// range.
		/// </summary>
		protected override void OnPointAdded(int nIndex, EVector3D p)
		{
			double kp = GetDataModel().GetKp(p * 0.01);
			m_vKP.Insert(nIndex, kp);
			if (kp < m_dMinKP) m_dMinKP = kp;
			if (kp > m_dMaxKP) m_dMaxKP = kp;

			PointAddedEvent pme = new PointAddedEvent(this);
			pme.boxofchange = new EBoundingBox();
			pme.nIndex = nIndex;
			pme.p = new EVector3D(p);
			pme.kprangebeg = kp;
			pme.kprangeend = kp;
			pme.boxofchange.Add(p);

			// Neighbour indices are clamped to the list. For example, inserting at 0 in a
			// three-point line scans indices 0 to 1.
			int index0 = nIndex - 1;
			int index1 = nIndex + 1;
			if (index0 < 0) index0 = 0;
			if (index1 > m_vKP.Count - 1) index1 = m_vKP.Count - 1;
			for (int i = index0; i <= index1; ++i)
			{
				pme.boxofchange.Add(m_vPointList_cm[i]);
				if (m_vKP[i] < pme.kprangebeg) pme.kprangebeg = m_vKP[i];
				if (m_vKP[i] > pme.kprangeend) pme.kprangeend = m_vKP[i];
			}
			UpdateSortedLists();
			NotifyRangeChanged(pme.kprangebeg, pme.kprangeend, pme.boxofchange);
			GetDataModel().GetHistory().AddEvent(pme, false);
			Refresh();
		}

        /// <summary>
        /// m_FromPoint holds the position before the drag and becomes the undo position. The range
        /// starts at the old KP and grows to include the new KP and those of the neighbours.
        /// </summary>
        protected override void OnPointMoved()
        {
            if (0 <= m_nHitIndex && m_nHitIndex < m_vPointList_cm.Count)
            {
                double oldkp = m_vKP[m_nHitIndex];
                m_vKP[m_nHitIndex] = GetDataModel().GetKp(m_vPointList_cm[m_nHitIndex] * 0.01);
                PointMoveEvent pme = new PointMoveEvent(this);
                pme.newkp = m_vKP[m_nHitIndex];
                pme.nIndex = m_nHitIndex;
                pme.p = new EVector3D(m_FromPoint);
                pme.info = GetLabel() + ", point " + (m_nHitIndex + 1).ToString();
                pme.newpos = new EVector3D(m_vPointList_cm[m_nHitIndex]);
                pme.boxofchange = new EBoundingBox();
                pme.boxofchange.Add(pme.p);
                pme.kprangebeg = oldkp;
                pme.kprangeend = oldkp;

                int index0 = m_nHitIndex - 1;
                int index1 = m_nHitIndex + 1;
                if (index0 < 0) index0 = 0;
                if (index1 > m_vPointList_cm.Count - 1) index1 = m_vPointList_cm.Count - 1;
                for (int i = index0; i <= index1; ++i)
                {
                    pme.boxofchange.Add(m_vPointList_cm[i]);
                    if (m_vKP[i] < pme.kprangebeg) pme.kprangebeg = m_vKP[i];
                    if (m_vKP[i] > pme.kprangeend) pme.kprangeend = m_vKP[i];
                }
                GetDataModel().GetHistory().AddEvent(pme, false);
                UpdateSortedLists();
                NotifyRangeChanged(pme.kprangebeg, pme.kprangeend, pme.boxofchange);
            }
        }

		/// <summary>
		/// Ah, the weakness of encapsulating values required to restore changes in an undo redo event.
		/// The inherited EDigitizer class can not retrieve the values that are desired. We have to do it here to access private variables in EDIgitizedLine
		/// </summary>
        protected override void OnPointRemoved()
        {
            // The KP of the removed point starts the event's range, and m_FromPoint is stored as
            // the position to reinsert on undo. The neighbour scan covers the points at
            // m_nCurrentPoint-1 and m_nCurrentPoint after removal.
            double oldkp = m_vKP[m_nCurrentPoint];
            m_vKP.RemoveAt(m_nCurrentPoint);
            PointRemovedEvent pme = new PointRemovedEvent(this);
            pme.nIndex = m_nCurrentPoint;
            pme.p = new EVector3D(m_FromPoint);
            pme.kprangebeg = oldkp;
            pme.kprangeend = oldkp;
            pme.boxofchange = new EBoundingBox();
            pme.boxofchange.Add(pme.p);
            int index0 = m_nCurrentPoint - 1;
            int index1 = m_nCurrentPoint;
            if (index0 < 0) index0 = 0;
            if (index1 > m_vKP.Count - 1) index1 = m_vKP.Count - 1;
            for (int i = index0; i <= index1; ++i)
            {
                pme.boxofchange.Add(m_vPointList_cm[i]);
                if (m_vKP[i] < pme.kprangebeg) pme.kprangebeg = m_vKP[i];
                if (m_vKP[i] > pme.kprangeend) pme.kprangeend = m_vKP[i];
            }
            GetDataModel().GetHistory().AddEvent(pme, false);
            UpdateSortedLists();
            NotifyRangeChanged(pme.kprangebeg, pme.kprangeend, pme.boxofchange);
        }

		/// <summary>
		/// The six flag-bearing types. Only these save and show the drape flag, and
		/// TypeFromString-based loads of older files read it only for them.
		/// </summary>
		static bool isFlagType(Types t)
		{
			if (t == Types.Cover) return true;
			if (t == Types.LeftSeabedInner) return true;
			if (t == Types.LeftSeabedOuter) return true;
			if (t == Types.RightSeabedInner) return true;
			if (t == Types.RightSeabedOuter) return true;
			if (t == Types.UserDefined) return true;
			return false;
		}


		public string GetFolderTypeName()
		{
			return null;
		}

		public override ENMSelectable getDefaultLocationInTree()
		{
			return GlobalSingleton.DataModel.GetDigitizedLineManager(true);
		}

		/// <summary>
		/// Always writes metres: "#unit=m", the optional type, user flag name and drape headers,
		/// then "x y z" lines with five decimals in invariant culture. For example, 123456 cm is
		/// written as "1234.56000". Null points are skipped.
		/// </summary>
		protected override bool DoFileSave(string absolutePath)
		{
			StreamWriter sw = EFile.writeFile(absolutePath);
			if (sw == null)
				return false;
			CultureInfo ci = CultureInfo.InvariantCulture;
			string g_sUnitTag = "#unit=m";

			sw.WriteLine(g_sUnitTag);

			if (m_type != Types.None)
			{
				sw.WriteLine("#Type=" + m_type.ToString());
			}
			if (m_type == Types.UserDefined)
			{
				sw.WriteLine("#UserDefinedFlagName=" + EModel.m_UserDefinedFlagName);
			}
			if (isFlagType(m_type))
			{
				sw.WriteLine("#DrapeFlags=" + (EModel.drapeFlags ? "TRUE" : "FALSE"));
			}

			foreach (EVector3D p in m_vPointList_cm)
			{
				if (p != null)
				{
					string ns0_cm = (p.x * 0.01).ToString("F5", ci);
					string ns1_cm = (p.y * 0.01).ToString("F5", ci);
					string ns2_cm = (p.z * 0.01).ToString("F5", ci);
					sw.WriteLine(ns0_cm + " " + ns1_cm + " " + ns2_cm);
				}
			}


			sw.Close();
			return true;
		}

		protected override void Save()
		{

		}

		/// <summary>
		/// Snapping priority: a pipetracker point when Shift or Ctrl is held, then an automatic
		/// pipe snap, otherwise null (no snap).
		/// </summary>
		protected override EVector3D SnapInsertionPoint(GLParameters glp)
		{

			//first shift / ctrl snap pipe tracker for any type of line
			EVector3D v = snapPipetracker(glp);
			if (v != null)
				return v;
			//then the pipe snap
			if (trySnapToPipe(glp))
			{
				//SnapPipeCenter defines where the center of the digitized position og the pipe came from.
				//each point in a pipe line should be the centerpoint at the pipes bottom, therefore we move up
				if (SnapPipeCenter == null)
					return null;

				// The detected pipe centre is moved down by half the diameter so the stored point
				// is the pipe bottom.
				EVector3D p = new EVector3D(SnapPipeCenter);
				p.z = p.z - m_diameter / 2;

				return p;
			}

			return null;
		}

		/// <summary>
		/// Clamps the range to the point list. KPs are collected before and after recomputation so
		/// the announced range covers both. For example, an old span of 10 to 12 that becomes 11 to
		/// 14 is announced as 10 to 14. The announced box is the whole line.
		/// </summary>
		protected override void UpdateData(int i0, int i1)
		{
			if (i0 < 0) i0 = 0;
			if (i1 > m_vPointList_cm.Count - 1) i1 = m_vPointList_cm.Count - 1;

			if (i1 >= i0)
			{
				List<double> v = new List<double>();
				for (int i = i0; i <= i1; ++i)
				{
					v.Add(m_vKP[i]);
				}
				GetDataModel().CalculateKP(m_vPointList_cm, 0.01, m_vKP, i0, i1);
				for (int i = i0; i <= i1; ++i)
				{
					v.Add(m_vKP[i]);
				}

				v.Sort();
				var box = new EBoundingBox();
				box.Add(m_vPointList_cm);
				UpdateSortedLists();
				NotifyRangeChanged(v[0], v[v.Count - 1], box);
				Refresh(this);
			}
		}

		/// <summary>
		/// Rotates the z axis onto the arrow direction, draws a shaft of length dist minus the head
		/// height, then a cone head. The head height is converted from pixels at the tip, and the
		/// widths are fractions of that height.
		/// </summary>
		protected static void drawArrow(GLParameters glp, EVector3D from, EVector3D to, double headSize_px)
		{
			double dist = from.Distance(to);
			double height = glp.Camera.LogicSize_cm(headSize_px, to);
			double arrowwidth = height * 0.35;
			double linewidth = height * 0.35 * 0.4;

			EVector3D dirZ = new EVector3D(0, 0, 1);
			EVector3D dir = to - from;
			EVector3D perpdir = dirZ.cross(dir);
			double a = dir.Angle(dirZ);
			eGl.PushMatrix();
			eGl.glTranslate(from - glp.Camera.TargetENZ_cm);
			eGl.Rotate(a, perpdir.x, perpdir.y, perpdir.z);
			glp.CameraLightBeg();
			eGl.DrawCylinder(linewidth, linewidth, dist - height, 12, false);
			eGl.glTranslate(0, 0, dist - height);
			eGl.DrawCylinder(arrowwidth, 0, height, 12, true);
			glp.CameraLightEnd();
			eGl.PopMatrix();
		}

		/// <summary>
		/// Copies the detector's pipe point into the two out values: across offset first, then
		/// vertical.
		/// </summary>
		private static void GetPointfromFilter(Alvetro.Common.MGeometry.Filters.PipeDetector p, ref double X, ref double Y)
		{
			EVector2D vTemp = p.getPipePoint();
			X = vTemp.x;
			Y = vTemp.y;
		}

		protected override string GetSaveFolderName()
		{
			return LinesManager.saveFolder;
		}

		public override string GetFileExtension()
		{
			return LinesManager.fileExtension;
		}

		/// <summary>
		/// A typed line is named "&lt;Type&gt; &lt;min&gt; - &lt;max&gt;" with three decimals, for
		/// example "Pipe 1.250 - 3.500", but only when both KP bounds are real values. An untyped
		/// line uses its model name.
		/// </summary>
		public override string GetFileName()
		{
			if (m_type == Types.None)
				return EModel.Name;
			CultureInfo ci = CultureInfo.InvariantCulture;
			string s = m_type.ToString();
			if (m_dMinKP != -1e300 && m_dMinKP != 1e300 && m_dMaxKP != -1e300 && m_dMaxKP != 1e300)
			{
				s = s + " " + (m_dMinKP).ToString("F3", ci) + " - " + (m_dMaxKP).ToString("F3", ci);
			}
			return s;
		}

		/// <summary>
		/// Broadcasts a digitized-line change for the given KP span and box to all data model
		/// listeners.
		/// </summary>
		protected void NotifyRangeChanged(double kp0, double kp1, EBoundingBox boxBoundingChange)
		{
			ChangeArgs p = new ChangeArgs();
			p.box = boxBoundingChange;
			p.line = this;
			p.kp0 = kp0;
			p.kp1 = kp1;
			GetDataModel().Notify(NotificationType.OnDigitizedLineChanged, p);
		}
		/// <summary>
		/// Broadcasts the whole KP range without a box, and only once the range has been set.
		/// </summary>
		private void NotifyTotalRangeChanged()
		{
			if (m_dMinKP != 1e300)
			{
				ChangeArgs p = new ChangeArgs();
				p.line = this;
				p.kp0 = m_dMinKP;
				p.kp1 = m_dMaxKP;
				GetDataModel().Notify(NotificationType.OnDigitizedLineChanged, p);
			}
		}

		/// <summary>
		/// Looks across the runline at the clicked position for a pipe. It needs snapping enabled,
		/// a terrain hit and a runline KP. It samples the survey across the search width, feeds the
		/// profile to a pipe detector, and stores the pipe centre in SnapPipeCenter when more than
		/// 80 samples were accepted.
		/// </summary>
		private bool  trySnapToPipe(GLParameters glp)
		{
			double thisPipeZ = 0;
			double defaultedsnap = 0;
			double snapY = 0;

			SnapPipeCenter = null;

			if (!GlobalSingleton.glp.StaticPar.m_bSnapPipe) return false;

			if(glp.m_TerrainIntersectionPoint == null) return false;

			EVector2D pos_m = new EVector2D(glp.m_TerrainIntersectionPoint.x / 100, glp.m_TerrainIntersectionPoint.y / 100);

			var line = GetDataModel()?.GetKpProvider();

			if (line == null) return false;


			double kp = line.PositionToKp(pos_m);
			if (kp == 1e300) return false; //not on runline
			var loc1 = line.KpToPosition(kp);
			var loc2 = line.KpToPosition(kp + 0.00005);
			if (loc1 == null || loc2 == null) return false;
			EVector2D v2 = new EVector2D(loc1.x, loc1.y);
			EVector2D v3 = new EVector2D(loc2.x, loc2.y);
			// Perpendicular to the runline direction, scaled to length 100, so multiplying it by
			// an offset n in metres gives centimetres.
			v2 = (v2 - v3).hat();
			v2.normalize(100);


			var p = new Alvetro.Common.MGeometry.Filters.PipeDetector(m_diameter, 1.5, true);



			int count = 0;
			pos_m.scale(100);
			if (GetDataModel() == null || GetDataModel().projectSettings == null || GetDataModel().projectSettings.pipeSettings == null)
				return false;
            double rangeToSearch_m = GetDataModel().projectSettings.pipeSettings.m_dSnapPipeSearchWidth_m; //max distance between track and pipeline
            double range = rangeToSearch_m / 2;

            // About 100 samples across the full search width.
            double stepsize_m = rangeToSearch_m / 100; // alongline search step


			for (double n = -range; n < range; n += stepsize_m)
			{
				double ultradyne = 0;
				int counter = 0;
				defaultedsnap = pos_m.x +
							   (v2.x * n);
				snapY = pos_m.y +
							(v2.y * n);
				var Survey = GlobalSingleton.DataModel?.GetSurvey();
				if (Survey != null)
				{
					// Each sample averages 20 survey heights at dd = -0.20 to 0.18 in steps of
					// 0.02 along the offset direction. The sum is then converted to metres with
					// its sign flipped.
					for (double dd = -0.20; dd < 0.20; dd += 0.02)
					{
						ultradyne += Survey.GetFastZ(defaultedsnap + v2.y * dd, snapY + v2.x * dd);
						counter++;
					}
				}


				thisPipeZ = -(ultradyne) / (counter * 100);
				// Samples above 0 or below -15000 in this flipped metre value are rejected.
				if (thisPipeZ < -15000 || thisPipeZ > 0)
					continue;

	


				// SnapPipeR records the first accepted sample. SnapPipeL, set after the loop,
				// holds the last scanned position.
				if (count == 0)
				{
					if (SnapPipeR == null) SnapPipeR = new EVector3D();
					SnapPipeR.x = defaultedsnap;
					SnapPipeR.y = snapY;
					SnapPipeR.z = -thisPipeZ * 100;
				}

				count++;
				p.addPoint_m(n, thisPipeZ);
			}



			if (SnapPipeL == null) SnapPipeL = new EVector3D();
			SnapPipeL.x = defaultedsnap;
			SnapPipeL.y = snapY;
			SnapPipeL.z = -thisPipeZ * 100;

			if (count > 80)
			{
				EVector2D v1 = p.getPipePoint();
				defaultedsnap = v1.x;
				snapY = v1.y;
				// Rescales the direction to the detected across offset converted to centimetres,
				// so the centre lies that far from the clicked point.
				v2.normalize(defaultedsnap * 100);
				if (SnapPipeCenter == null) SnapPipeCenter = new EVector3D();
				SnapPipeCenter.x = pos_m.x + v2.x;
				SnapPipeCenter.y = pos_m.y + v2.y;
				SnapPipeCenter.z = -snapY * 100;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Arrow handle positions from the last overlay draw. drawTouchOverlays resets them each
		/// frame, so only the arrows currently drawn can be hit.
		/// </summary>
		EVector3D manipvertical;
		EVector3D manipnext;
		EVector3D manipprev;

        public EVector3D SnapPipeL;
        public EVector3D SnapPipeR;
        public EVector3D SnapPipeCenter;

        /// <summary>
        /// Shift takes x and y from the filtered pipetracker point, Ctrl takes its z, and both take
        /// all three. A cross marks the tracker point. Without either key, it returns straight
        /// away.
        /// </summary>
        EVector3D snapPipetracker(GLParameters glp)
		{
            bool shift = (Control.ModifierKeys & Keys.Shift) != 0;
            bool ctrl = (Control.ModifierKeys & Keys.Control) != 0;

			//early check to make sure, there's no performance hit if this is not used.
			if (!shift && !ctrl) return null;

			EVector3D p = glp?.m_TerrainIntersectionPoint;
			if (p == null) return null;

			var ptm = GetDataModel().GetPipeTrackerManager(false);

			if (ptm == null) return null;

			EVector3D q = ptm.getFilteredPointAtLocation(p);

			if (q == null) return null;

			glp.drawCross(q, 10000);

			EVector3D _out = new EVector3D(p);

			if (shift)
			{
				_out.x = q.x;
				_out.y = q.y;
			}
			if (ctrl)
			{
				_out.z = q.z;
			}

			return _out;
		}

		/// <summary>
		/// Needs at least two points, a runline and pipetracker data, and reports each missing item
		/// in a message box. Each endpoint is replaced only when the tracker has a point there,
		/// then KPs are recomputed.
		/// </summary>
		public void onSnapEndPointsToPipeTracker()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EditDigitizedLines)) return;

			string caption = "Snap end points to pipetracker";
			if (m_vPointList_cm.Count < 2)
			{
				EMessageBox.ShowError("No points", caption);
				return;
			}
			if (GetDataModel().GetKpProvider() == null)
			{
				EMessageBox.ShowError("No runline", caption);
				return;
			}
			PipetrackerManager ptm = GetDataModel().GetPipeTrackerManager(false);
			if (ptm == null)
			{
				EMessageBox.ShowError("No pipetracker data", caption);
				return;
			}

			int first = 0;
			int last = m_vPointList_cm.Count - 1;
			EVector3D start = ptm.getFilteredPointAtLocation(m_vPointList_cm[first]);
			EVector3D end = ptm.getFilteredPointAtLocation(m_vPointList_cm[last]);
			if (start != null)
				this[first] = start;
			if (end != null)
				this[last] = end;
			RecalcKp();
		}

		/// <summary>
		/// Draws drag arrows on the hit node of a selected line: up, toward the previous node and
		/// toward the next node. While dragging, only the arrow for the active drag mode is shown,
		/// in a shifted colour.
		/// </summary>
		public override void drawTouchOverlays(GLParameters glp)
		{
			manipvertical = null;
			manipprev = null;
			manipnext = null;

			if (!IsSelected(this))
				return;
			if (0 <= m_nHitIndex && m_nHitIndex < m_vPointList_cm.Count)
			{
				EVector3D hitPoint = m_vPointList_cm[m_nHitIndex];
				if (glp.getSphereSize_cm(hitPoint) <= 0)
					return;
				double distance = glp.Camera.LogicSize_cm(manipDistance_px, hitPoint);
				double size = glp.Camera.LogicSize_cm(manipHeadSize_px, hitPoint);

				bool bAllowVertical = m_eMouseMode == mousemode.nothing || m_eMouseMode == mousemode.dragging && m_eDragMode == dragmode.vertically;
				bool bAllowPrevious = m_eMouseMode == mousemode.nothing || m_eMouseMode == mousemode.dragging && m_eDragMode == dragmode.towardsprevious;
				bool bAllowNext = m_eMouseMode == mousemode.nothing || m_eMouseMode == mousemode.dragging && m_eDragMode == dragmode.towardsnext;

				eGl.PushAttributes(
					eGl.AttributeMask.ColorBufferBit,
					eGl.AttributeMask.LineBit);

				eGl.LineWidth(4);

				eGl.PushMatrix();
				if (bAllowVertical)
				{
					EVector3D dir = new EVector3D(0.0, 0.0, glp.Camera.GetUpDirection());
					EVector3D posArrow = hitPoint + dir * (distance - size * 0.5);

					if (enableManipulator(glp, posArrow))
					{
						Color c = Color.FromArgb(50, 80, 255);
						if (m_eDragMode == dragmode.vertically)
						{
							c = EUtil.getSimilarColor(c, 50);
						}
						eGl.glColor(c);
						manipvertical = posArrow;
						drawArrow(glp, hitPoint, hitPoint + dir * distance, manipHeadSize_px);
					}
				}
				if (bAllowPrevious)
				{
					if (m_nHitIndex - 1 >= 0 && m_nHitIndex - 1 < m_vPointList_cm.Count)
					{
						EVector3D dir = (m_vPointList_cm[m_nHitIndex - 1] - hitPoint).normalize();
						EVector3D posArrow = hitPoint + dir * (distance - size * 0.5);

						if (enableManipulator(glp, posArrow))
						{
							Color c = Color.FromArgb(255, 120, 30);
							if (m_eDragMode == dragmode.towardsprevious)
							{
								c = EUtil.getSimilarColor(c, 50);
							}
							eGl.glColor(c);
							manipprev = posArrow;
							drawArrow(glp, hitPoint, hitPoint + dir * distance, manipHeadSize_px);
						}
					}
				}
				if (bAllowNext)
				{
					if (m_nHitIndex + 1 >= 0 && m_nHitIndex + 1 < m_vPointList_cm.Count)
					{
						EVector3D dir = (m_vPointList_cm[m_nHitIndex + 1] - hitPoint).normalize();
						EVector3D posArrow = hitPoint + dir * (distance - size * 0.5);

						if (enableManipulator(glp, posArrow))
						{
							Color c = Color.FromArgb(255, 120, 30);
							if (m_eDragMode == dragmode.towardsnext)
							{
								c = EUtil.getSimilarColor(c, 50);
							}
							eGl.glColor(c);
							manipnext = posArrow;
							drawArrow(glp, hitPoint, hitPoint + dir * distance, manipHeadSize_px);
						}
					}
				}
				eGl.PopMatrix();

				eGl.PopAttributes();
			}
		}

		/// <summary>
		/// The current flag value is read before the GUI pass and written back only on a load
		/// action.
		/// </summary>
		public override void ExposeGui(AutoControl.Handler v)
		{
			bool b = DEBUG_drawPipeWrap;
			base.ExposeGui(v);

			v.Check("Wrap images", ref b, false, true, hideIfUnchecked: true);
			
			v.Slider("Diameter",
				() => { return EModel._diameter; },
				n => { EModel._diameter = n; },
				0, 200, false, true
				);
			
			if (v.action == AutoControl.exposeaction.kLoad) DEBUG_drawPipeWrap = b;
		}

		/// <summary>
		/// Shows the read-only KP range and the view settings. Pipe, Cover, UserDefined and flag
		/// types each get their own extra fields, so the grid contents follow m_type.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.add("$KP Start", EUtil.FormatWithKPUnit(m_dMinKP)).setReadOnly().setDescription("$KP of start point.");
			dgc.add("$KP End", EUtil.FormatWithKPUnit(m_dMaxKP)).setReadOnly().setDescription("$KP of end point.");

			dgc.addCategory("View");

			var fi = dgc.addColor("Color", "color", "Color of this line");

            fi.onChanged += () =>
            {
                // Keeps the cached render polyline's colour in step when the user edits the
                // colour.
                if (m_Polyline != null)
                    m_Polyline.lineColor = color;
            };

            dgc.addSlider("Thickness", "thickness", "px", 1, 1, 10, "Pen size");

			dgc.addBool("Legend", EModel, nameof(EModel.drawLegend), "If legend should be drawn in upper right corner");

			dgc.addCategory("Type");

			dgc.addEnum("Type", nameof(m_type), "Type of this digitized line");
			if (m_type == Types.Pipe)
			{
                dgc.addDoubleWithXYUnit("Diameter",
					nameof(m_diameter),
					0.01,
					"Diameter of the pipe. Digitized lines of pipe type, draw as pipe when selected. This diameter is also used when searching for a pipe using snap."
					);
				dgc.addEnum("Depth Alignment", nameof(EModel.m_GetZFrom), "Where should the depth of the pipe come from; The Digitized Line? The Pipetracker? or Interpolating the depth?", EModel);

                dgc.addList("Burial", EModel, nameof(EModel.burialMode), burialModes);
            }

			if (m_type == Types.Cover)
			{
                dgc.addDouble("Pipe Z offset", EModel, nameof(EModel.m_GetZDist),
                    GlobalUnitScheme.GetZUnitShortName(), GlobalUnitScheme.GetZUnitScale(), EUtil.numDecimals.Invoke(),
					"Move the Pipe x meters below the cover line");
            }
			if (m_type == Types.UserDefined)
			{
				dgc.addString("User Flag Name", EModel, nameof(EModel.m_UserDefinedFlagName), "What user defined flagline should this line affect?");
			}
			if (isFlagType(m_type))
			{
				dgc.addBool("Snap to DTM", EModel, nameof(EModel.drapeFlags), "If flags aligned to this line should drape to the surface. Otherwise keep position on the line itself");
			}
			AddAttributeToDynamicGrid(dgc);
		}


		/// <summary>
		/// Returns the live point list in centimetres, with DefaultName as the name, whatever the
		/// step.
		/// </summary>
		public override List<EVector3D> GetExportPointList(out string sName, out bool bInterpolate, double step)
		{
			sName = DefaultName;
			bInterpolate = true;
			return m_vPointList_cm;
		}

		public override void GetFlyRoute(out List<EVector3D> vRoute, out string sName)
		{
			vRoute = m_vPointList_cm;
			sName = EModel.Name;
		}

		/// <summary>
		/// Untyped lines show no KP text; typed lines show "min to max" only when both bounds are
		/// valid.
		/// </summary>
		public override void GetTreeNodeInfo(TreeNodeInfo tni)
		{
			base.GetTreeNodeInfo(tni);

			//If it's none - then we won't get KP-range - so no need to set a time-stap string
			if (m_type == Types.None)
				return;

			//Check if it had a valid KP range
			if (m_dMinKP.isValid() && m_dMaxKP.isValid())
			{
				tni.sequenceMessage = EUtil.FormatWithKPUnit(m_dMinKP) + " to " + EUtil.FormatWithKPUnit(m_dMaxKP);
			}
		}

		/// <summary>
		/// The name is the label when m_bNameAsLabel is set or the line is untyped; UserDefined
		/// lines show their flag name instead.
		/// </summary>
		public override string GetLabel()
		{
			if (m_bNameAsLabel)
			{
				return EModel.Name;
			}
			if (m_type == Types.None)
			{
				return EModel.Name;
			}
			string s = "";
			if (m_type == Types.UserDefined)
			{
				s += EModel.m_UserDefinedFlagName;
			}
			else
			{
				s += EModel.Name;
			}

			return s;
		}

		/// <summary>
		/// Returns the diameter for pipes and -1 for every other type.
		/// </summary>
		public override double getLineDiameter()
		{
			if (m_type != Types.Pipe) return -1;
			return m_diameter;
		}

		public void getPlaneIntersections(EPlane plane, List<EVector3D> v)
		{
			if (m_Polyline == null)
				return;
			m_Polyline.PlaneIntersections(plane, v);
		}

		/// <summary>
		/// Advertises an editable single boundary line and hands out its points in metres.
		/// applyChanges takes metres back, scales them to centimetres, records deep copies of the
		/// old and new points for undo, rebuilds and announces the change.
		/// </summary>
		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
		{
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
			{
				pcp.canApplyChanges = true;
				pcp.isBoundary = true;
				pcp.isSingleLine = true;
				pcp.canChangeNumberOfPoints = true;

				return true;
			}
			if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
			{
				pcp.addLine(this, Geometry.scale(m_vPointList_cm, 0.01), GetLabel());
				return true;
			}
			if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
			{
				LineChangedEvent ce = new LineChangedEvent(this);
				ce.oldLinePoints = m_vPointList_cm.Select(x => new EVector3D(x)).ToList();
				m_vPointList_cm = Geometry.scale(pcp.getPoints(), 100);
				ce.newLinePoints = m_vPointList_cm.Select(x => new EVector3D(x)).ToList();
				// The undo range uses the first and last KPs before the change, or inverted
				// sentinels when there were none.
				ce.kprangebeg = m_vKP.Count > 0 ? m_vKP.First() : 1e300;
				ce.kprangeend = m_vKP.Count > 0 ? m_vKP.Last() : -1e300;
                ce.boxofchange = new EBoundingBox();
                ce.boxofchange.Add(m_vPointList_cm);
                GetDataModel().GetHistory().AddEvent(ce, false);

                UpdateSortedLists();
                NotifyRangeChanged(ce.kprangebeg, ce.kprangeend, ce.boxofchange);
				return true;
			}
			return false;
		}

		/// <summary>
		/// These strip names must match the strings collectKpAxisStrip compares against. The "bad
		/// data" strips appear only when ranges exist.
		/// </summary>
		public override void getStripNames(List<string> v)
		{
			if (m_type == Types.Cover)
			{
				v.Add("Digitized Cover");
				if (m_vBadCover.Count > 0)
				{
					v.Add("Bad CoverLine Data");
				}
			}
			if (m_type == Types.Pipe)
			{
				v.Add("Digitized Pipe");
				if (m_vBadPipe.Count > 0)
				{
					v.Add("Bad DigitizedPipe Data");
				}
			}
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		/// <summary>
		/// Inserts without recomputing KPs or sorted data; the callers shown here (Redo, Undo)
		/// rebuild afterwards.
		/// </summary>
		public virtual void Insert(int insertIndex, EVector3D p)
		{
			log("gvhtrw", p, insertIndex);
			m_vPointList_cm.Insert(insertIndex, p);
		}

		public virtual void Add(EVector3D p)
		{
			log("jku764", p, m_vPointList_cm.Count);
			m_vPointList_cm.Add(p);
		}

		public int Count
		{
			get { return m_vPointList_cm.Count; }
		}

		/// <summary>
		/// The setter refreshes the view but does not recompute KPs; callers such as
		/// onSnapEndPointsToPipeTracker follow with RecalcKp.
		/// </summary>
		public EVector3D this[int index]
		{
			get { return m_vPointList_cm[index]; }
			set
			{
				log("453hu4", value, m_vPointList_cm.Count);
				m_vPointList_cm[index] = value;
				Refresh();
			}
		}

		/// <summary>
		/// Lets the importer create empty digitized lines and the matching column template.
		/// </summary>
		public class ImportableBuilder : EImportableBuilder
		{
			public override string GetObjectName()
			{
				return "Digitized line";
			}

			public override Importable CreateImportableInstance()
			{
				return new EDigitizedLine();
			}

			public override EImportTemplate CreateImportableTemplate()
			{
				return new EDigitizedLine.ImportTemplate();
			}
		}

		/// <summary>
		/// Maps source columns to easting, northing and Z for LoadFromTemplate. Geographical marks
		/// the coordinates as degrees to be projected through the model's geodesy.
		/// </summary>
		public class ImportTemplate : EImportTemplate
		{
			public bool m_bGeographical = false;

			public ImportTemplate() : base((UnitScheme)null)
			{
			}

			public override void GetColumnNames(ColumnList cl)
			{
				cl.Add(m_sE, "Easting");
				cl.Add(m_sN, "Northing");
				cl.Add(m_sD, "Z");
			}

			[System.ComponentModel.Category(" Columns")]
			public string Easting { get { return m_sE; } set { m_sE = value; } }
			[System.ComponentModel.Category(" Columns")]
			public string Northing { get { return m_sN; } set { m_sN = value; } }
			[System.ComponentModel.Category(" Columns")]
			public string Z { get { return m_sD; } set { m_sD = value; } }

			[System.ComponentModel.Category("Geodesy"), DisplayName("Lat/Long"), Description("If the easting and northings are inface geographical coordinates in degrees.")]
			public bool Geographical
			{
				get { return m_bGeographical; }
				set { m_bGeographical = value; }
			}

			public override void Serialize(ESerializer ser)
			{
				base.Serialize(ser);
				ser.SerializeString(ref m_sE, "EastingColumn", "");
				ser.SerializeString(ref m_sN, "NorthingColumn", "");
				ser.SerializeString(ref m_sD, "ZColumn|DepthColumn", "");
				ser.SerializeBool(ref m_bGeographical, "Geographical", false);
			}

			public string m_sD = "";
			public string m_sE = "";
			public string m_sN = "";
		}

		/// <summary>
		/// Shared undo payload: index, old point, touched box and the KP span announced again on
		/// undo and redo.
		/// </summary>
		protected class ChangeEvent : UserEvent
		{
			public EBoundingBox boxofchange;
			public int nIndex;
			public EVector3D p;
            /// <summary>
            /// After this edit, these are the first and last values along the runline.
            /// Might not be sorted - could have a loop in it.
            /// </summary>
			public double kprangebeg;
            public double kprangeend;
			public ChangeEvent(Undoable u) : base(u)
			{
			}
		}

		/// <summary>
		/// Holds deep copies of the points before and after a whole-line replacement.
		/// </summary>
		private class LineChangedEvent : ChangeEvent
		{
			public List<EVector3D> newLinePoints;
			public List<EVector3D> oldLinePoints;

			public LineChangedEvent(Undoable u) : base(u)
			{
			}
			public override string ToString()
			{
				return "Digitized line changed";
			}
		}


		private class PointAddedEvent : ChangeEvent
		{
			public PointAddedEvent(Undoable u) : base(u)
			{
			}
			public override string ToString()
			{
				return "Digitized point added";
			}
		}

		/// <summary>
		/// p is the position before the move and newpos the position after; Undo and Redo pick one
		/// each.
		/// </summary>
		protected class PointMoveEvent : ChangeEvent
		{
			public string info;
			public double newkp;
			public EVector3D newpos;

			public PointMoveEvent(Undoable u) : base(u)
			{
			}

			public override string ToString()
			{
				string s = "Digitized point moved";
				if (!string.IsNullOrEmpty(info))
				{
					s += ", " + info;
				}
				return s;
			}
		}

		private class PointRemovedEvent : ChangeEvent
		{
			public PointRemovedEvent(Undoable u) : base(u)
			{
			}
			public override string ToString()
			{
				return "Digitized point removed";
			}
		}

		/// <summary>
		/// Payload of the OnDigitizedLineChanged notification; box is null when the whole range is
		/// announced.
		/// </summary>
		public class ChangeArgs
		{
			public EBoundingBox box;
			public double kp0, kp1;
			public EDigitizedLine line;
		}

		/// <summary>
		/// Result bundle of calculateShiftedLine; empty() gives non-null lists so the drawing code
		/// can iterate without checks.
		/// </summary>
		private class ShiftedLine
		{
			public List<EVector3D> v;
			public List<int> maximums;
			public Geometry.SoftenDiagnostics dia;
			public Intersections iii;
			public List<EVector3D> curve;

			public static ShiftedLine empty()
			{
				return new ShiftedLine()
				{
					v = new List<EVector3D>(),
					maximums = new List<int>(),
					dia = new Geometry.SoftenDiagnostics(),
					iii = new Intersections(),
					curve = new List<EVector3D>()
				};
			}
		}

		/// <summary>
		/// Three index-parallel lists filled together by calculateIntersections; Count reads the
		/// normals list.
		/// </summary>
		private class Intersections
		{
			public int Count { get { return normals.Count; } }
			public List<EVector3D> normals = new List<EVector3D>();
			public List<double> distances = new List<double>();
			public List<EVector3D> intersections = new List<EVector3D>();
		}

		/// <summary>
		/// Per-view colour setting, defaulting to white and serialized under "Color".
		/// </summary>
		class EDigitizedLineViewSettings : ENMSelectableViewSettings
        {
            const string colorName = "Color";

            new public DigitizedLineViewSettings EModel
            {
                get
                {
                    return (DigitizedLineViewSettings)base.EModel;
                }
                set
                {
                    base.EModel = value;
                }
            }
            public EDigitizedLineViewSettings() : base()
            {
                EModel = new DigitizedLineViewSettings()
                {
                    visible = base.EModel.visible,
                    syncVisibility = base.EModel.syncVisibility,
                    viewIndex = base.EModel.viewIndex,
                    color = Color.White
                };
            }

			public override string GetTypeName()
			{
				return "EDigitizedLineViewSettings";
			}

			public override void Serialize(ESerializer ser)
			{
				base.Serialize(ser);
				ser.SerializeColor(() => EModel.color, n => EModel.color = n, colorName, Color.White);
			}
		}

		/// <summary>
		/// Maps each Types value to a subclass that can supply a default colour.
		/// </summary>
		public abstract class LineType
		{
			public abstract Types t { get; }

			/// <summary>
			/// Instantiates every direct subclass in the executing assembly until one reports the
			/// requested code. Subclasses need a parameterless constructor, and unmatched codes
			/// fall back to None.
			/// </summary>
			public static LineType fromTypeCode(Types value)
			{
				Type parentType = typeof(LineType);
				foreach (Type type in System.Reflection.Assembly.GetExecutingAssembly().GetTypesSafe().Where(x => x.BaseType == parentType))
				{
					LineType lineType = Activator.CreateInstance(type) as LineType;
					if (lineType != null && lineType.t == value)
						return lineType;
				}
				return new None();
			}

			public virtual Color getDefaultColor()
			{
				return Color.White;
			}
		}

		public class None : LineType
		{
			public override Types t { get { return Types.None; } }
		}

		public class Pipe : LineType
		{
			public override Types t { get { return Types.Pipe; } }
		}

		public class Cover : LineType
		{
			public override Types t { get { return Types.Cover; } }

			public override Color getDefaultColor()
			{
				return Color.FromArgb(255, 255, 0);
			}
		}

		public class LeftSeabedOuter : LineType
		{
			public override Types t { get { return Types.LeftSeabedOuter; } }
		}

		public class LeftSeabedInner : LineType
		{
			public override Types t { get { return Types.LeftSeabedInner; } }
		}

		public class RightSeabedInner : LineType
		{
			public override Types t { get { return Types.RightSeabedInner; } }
		}

		public class RightSeabedOuter : LineType
		{
			public override Types t { get { return Types.RightSeabedOuter; } }
		}

		public class LeftTrenchTop : LineType
		{
			public override Types t { get { return Types.LeftTrenchTop; } }
		}

		public class RightTrenchTop : LineType
		{
			public override Types t { get { return Types.RightTrenchTop; } }
		}

		public class LeftTrenchBottom : LineType
		{
			public override Types t { get { return Types.LeftTrenchBottom; } }
		}

		public class RightTrenchBottom : LineType
		{
			public override Types t { get { return Types.RightTrenchBottom; } }
		}

		public class UserDefined : LineType
		{
			public override Types t { get { return Types.UserDefined; } }
		}

		private class circlesettings : AutoForm.Host
		{
			public double r_m;
			public int numPoints;

			public void ExposeGui(AutoControl.Handler v)
			{
				v.DoubleWithXYUnit("Radius", ref r_m);
				v.Int("Points", ref numPoints);
			}
		}

		/// <summary>
		/// Numeric values are stable codes; files and older projects store the names, which
		/// TypeFromString parses.
		/// </summary>
		public enum Types
		{
			[Description("Default")]
			None = 0,
			[Description("Pipe")]
			Pipe = 1,
			[Description("Cover")]
			Cover = 2,
			[Description("Left Outer")]
			LeftSeabedOuter = 3,
			[Description("Left Inner")]
			LeftSeabedInner = 4,
			[Description("Right Inner")]
			RightSeabedInner = 5,
			[Description("Right Outer")]
			RightSeabedOuter = 6,
			[Description("Left Trench Top")]
			LeftTrenchTop = 7,
			[Description("Right Trench Top")]
			RightTrenchTop = 8,
			[Description("Left Trench Bottom")]
			LeftTrenchBottom = 9,
			[Description("Right Trench Bottom")]
			RightTrenchBottom = 10,
			[Description("User Defined")]
			UserDefined = 11,
		}

		/// <summary>
		/// Places numPoints points evenly on a circle around the camera target, in metres, at z 0.
		/// For example, 4 points of radius 10 land at +x, +y, -x and -y of the centre. It adds them
		/// as a new line named "Circle" and does nothing if the dialog is cancelled.
		/// </summary>
		public static void s_onCircle(logWindowParams p)
		{
			circlesettings c = AutoForm.getFromUser<circlesettings>("Circle");
			if (c == null) return;

			EVector3D cntr = GlobalSingleton.getTargetENZ_m(new EVector3D());

			List<EVector3D> L = new List<EVector3D>(c.numPoints);
			for (int i = 0; i < c.numPoints; ++i)
			{
				double phi = i * 2 * Math.PI / c.numPoints;
				double x = c.r_m * Math.Cos(phi) + cntr.x;
				double y = c.r_m * Math.Sin(phi) + cntr.y;
				L.Add(new EVector3D(x, y, 0));
			}
			GlobalSingleton.DataModel.addDigitizedLine(L, "Circle");
		}

		public string GetGeoJsonCoordinates(double minSegmentLength_m)
		{
			return EDigitizedLine.GeoJsonCoordinates(Geometry.scale(m_vPointList_cm, 0.01), minSegmentLength_m, EModel.Name);
		}

		/// <summary>
		/// Thins the points by a minimum segment length, converts them to longitude and latitude,
		/// and writes a single GeoJSON LineString Feature string that starts with a newline. If the
		/// conversion throws, the error is logged and the coordinates array is left empty.
		/// </summary>
		public static string GeoJsonCoordinates(List<EVector3D> pointList_m, double minSegmentLength_m, string name)
		{
			List<int> indices = new List<int>();
			List<EVector2D> points2D = pointList_m == null ? null : Geometry.ConvertTo2D(pointList_m)?.ToList();
			List<EVector2D> vl1 = Geometry.simplifyPolylineMinDistance(points2D, minSegmentLength_m, ref indices);
			List<EVector2D> vl2 = new List<EVector2D>();
			try
			{
				vl2 = vl1.Select(o =>
				{
					var p = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(o);
					return new EVector2D(p.x, p.y);
				}).ToList();
			}
			catch (Exception e)

			{
				GlobalSingleton.LogError("Exporting Geojson failed, converting to lat lon");
				ECrashLog.writeLogLine(e.ToString());
			}

			string g = "\n{\"type\": \"Feature\",\"properties\": {\"name\": \"" + name + "\"},\"geometry\": { \"type\": \"LineString\",\"coordinates\": [ ";

			for (int i = 0; i < vl2.Count(); i++)
			{
				var pt = vl2[i];
				g += "[" + pt.x.ToString(CultureInfo.InvariantCulture) + "," +
					 pt.y.ToString(CultureInfo.InvariantCulture) + "]" +
					 (i == vl2.Count - 1 ? "" : ",");
			}

			g += "]}}";
			return g;
		}

		/// <summary>
		/// Rotates every point except the first about the first point, around the chosen axis by
		/// -angle, so the first point stays fixed. The render polyline is then rebuilt; KPs are not
		/// recomputed here.
		/// </summary>
		public void ApplyRotation(double angle, Manipulator.Axis axis)
		{
			var first = m_vPointList_cm[0];
			for (int i = 1; i < m_vPointList_cm.Count; i++)
			{
				var v = m_vPointList_cm[i];
				m_vPointList_cm[i] = (v - first).rotate(-angle, new EVector3D(axis == Manipulator.Axis.X ? 1 : 0, axis == Manipulator.Axis.Y ? 1 : 0, axis == Manipulator.Axis.Z ? 1 : 0)) + first;
			}

            UpdatePolyLine();

            int i0 = 0;
            OnPropertyChanged(ref i0);
        }

		/// <summary>
		/// Moves every point by the same vector, then runs the property-changed handling.
		/// </summary>
		public void ApplyTransformation(EVector3D translation)
		{
			for (int i = 0; i < m_vPointList_cm.Count; i++)
			{
				m_vPointList_cm[i] += translation;
			}
            int i0 = 0;
            OnPropertyChanged(ref i0);
        }

		/// <summary>
		/// The first point anchors the manipulator; it is null on an empty line.
		/// </summary>
		public EVector3D GetManipulatorPosition()
		{
            UpdateRevisionNumber();
			return m_vPointList_cm.FirstOrDefault();
		}

		/// <summary>
		/// Toggles the manipulator for locally owned lines: it is disabled and dropped when
		/// present, or created with z-only tools when absent.
		/// </summary>
		public virtual void onEdit()
		{
            ENMSelectable tmp;
			if (!IamLocal(out tmp))
				return;
			if (IsInEditingMode())
			{
				manipulator.Disable();
				manipulator = null;
			}
			else
			{
				manipulator = new Manipulator(this, true);
				manipulator.EnableTools(Manipulator.TransformType.Z);
				manipulator.Enable();
			}
		}
		/// <summary>
		/// Non-null exactly while the line is in editing mode.
		/// </summary>
		public Manipulator manipulator;
		public bool IsInEditingMode()
		{
			return manipulator != null;
		}
	}
}
