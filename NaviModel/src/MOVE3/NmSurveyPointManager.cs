/*
 * Keeps the tree node that owns the survey stations of a MOVE3 project and pushes its display
 * settings down to every NmSurveyPoint child. New stations come from the context-menu dialog, from
 * addStation or from a geodetic network import. Each path asks the project's factory for a MOVE3
 * point, wraps it in the matching NmSurveyPoint subclass through CreateSurveyPointNode and adds it
 * as a child. Display flags live in this manager's fields, and each setter stores its value before
 * walking m_Children. Children therefore only see a change when a setter, UpdateDrawStatistics or
 * RefreshStatistics runs. Serialize restores a subset of the fields, and Notify re-applies
 * statistics after a project load.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Common.MGeometry;
using MOVE3COMLib;
using NaviModel.MOVE3;
using NaviScanCommunication;
using Alvetro.GeodeticNetworks.Readers;

namespace NaviModel.MOVE3
{
	/// <summary>
	/// Manages survey points
	/// </summary>
	public class NmSurveyPointManager : ENMSelectable
	{
		public NmSurveyPointManager()
		{
			EModel.Name = "Stations";
		}

		/// <summary>
		/// Reaches the MOVE3 project through the NmMove3Project parent, so the node must sit under
		/// one before any point can be created.
		/// </summary>
		protected Move3Project GetProject()
		{
			return getParent<NmMove3Project>().GetProject();
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public static string s_GetTypeName()
		{
			return "NmSurveyPointManager";
		}
		
		#region ENMSelectable PropertyFlags
		protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf) 
		{
			pf.hasVisible = false;
			pf.hasName	= false;
		}
		/// <summary>
		/// The station container itself cannot be deleted, but canRemoveChildren lets its stations
		/// be removed.
		/// </summary>
		public override bool canBeDeleted() { return false; }
		protected override bool canRemoveChildren()
		{
			return true;
		}
		#endregion
		#region implementation of SonarObjectBase

		public override string GetHelpURL() { return String.Empty; }

		/// <summary>
		/// Only NmSurveyPoint children are added, by their GetPositionEND_cm position, so the box
		/// is in centimetres; with no such child the box stays as the EBoundingBox constructor
		/// leaves it.
		/// </summary>
		public override EBoundingBox GetBoundingBox()
		{
			EBoundingBox bb = new EBoundingBox();

			foreach (ESelectable child in m_Children)
			{
				NmSurveyPoint p = child as NmSurveyPoint;
				if (p != null)
				{
					bb.Add(p.GetPositionEND_cm());
				}
			}
			
			return bb;
		}
		#endregion

		#region ContextMenu
		/// <summary>
		/// The order of the two command entries must match the decrement order in
		/// OnContextMenuCommand.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add(new ToolStripSeparator());
			items.Add("New Station...");
			items.Add(new ToolStripSeparator());
			items.Add("Error Ellipse Scaling...");
		}

		public override int OnContextMenuCommand(int nIndex)
		{
			// The base handles its own entries and returns the index shifted past them; each
			// post-decrement test then consumes one of this class's two commands. Example: a
			// shifted index of 1 fails the first test, becomes 0 and runs OnScaleErrorEllipses.
			// The value left after both decrements is returned so a derived class can continue the
			// same scheme.
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0) // New Station ...
				AddNewSurveyPoint();
			if (nIndex-- == 0) // Error Ellipse Scaling ...
			    OnScaleErrorEllipses();
			return nIndex;
		}

		#endregion
		#region dynamicGrid
		
		public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addCategory("Display");

			dgc.addBool("Show Related Observations", "ShowRelatedObservations", "Toggle to true to view related survey observations (default=false).");
			dgc.addBool("Show Fixed Symbols", "DrawFixedSymbolsForStations", "Show fixed/free symbol for stations. Colors to be defined in Options dialog (default=false).");
			dgc.addBool("Show Labels", "DrawLabelsForStations", "Show Labels for stations (default=true).");
			dynamicEntry entryShowStatistic = (dynamicEntry)dgc.addBool("Show Statistics", "DrawStatisticSymbolsForStations", "Show statistics such as error ellipses when available for stations (default=true).");
			// The axis entry below depends on this value, so a change calls Refresh(this).
			entryShowStatistic.onChanged += () =>
			{
				Refresh(this);
				return;
			};
			
			// The axis option is only listed while statistics are drawn.
			if (DrawStatisticSymbolsForStations)
			{
				dgc.addBool("Show Error Ellipse Axis", "DrawErrorEllipseAxis", "Show Major, Minor and Depth residual axis on the Error Ellipses (default=false).");
			}
			
			dynamicEntry entryCoordinates = (dynamicEntry)dgc.addBool("Use Adjusted Coordinates", "UseAdjustedCoordinatesForDisplay", "Toggle to true to used Adjusted coordinates for display of Survey Stations/Survey Points is available else Measured coordinates are used (default=false, displayed according to measured coordinates.).");
			entryCoordinates.onChanged += () =>
			{
				Refresh(this);
				return;
			};
			
			dgc.addBool("Show Station Points", "ShowOriginalStationPoints", "Toggle to false to disable display of the original and not adjusted stations  (default=true).");
			
			dgc.addCategory("Scaling");
			dynamicEntry entryErrorEllipseFactor = (dynamicEntry) dgc.addInt("Error Ellipse Scale Factor", "ErrorEllipseScaleFactor", "", 1.0, "Scale factor [1..100] applied to 3D display of error ellipse.");
			// Locked while the modeless slider from OnScaleErrorEllipses is open, so the two
			// editors do not change the factor at once.
			entryErrorEllipseFactor.setReadOnly(_bErrorEllipseScalingPropertyIsReadonly);
		}
		#endregion
		#region properties

		/// <summary>
		/// Type preselected in the New Station dialog; OnNewPointCreate overwrites it with the
		/// user's last choice.
		/// </summary>
		private SurveyPoint.PointTypes _m3PointType = SurveyPoint.PointTypes.Grid;
		private bool _bDrawFixedSymbolsForStations;

		private bool _bShowLabelsForStations = true;

		/// <summary>
		/// Each of these display setters stores the flag and then applies it to every NmSurveyPoint
		/// child, skipping children of other types.
		/// </summary>
		public bool DrawFixedSymbolsForStations
		{
			get { return _bDrawFixedSymbolsForStations; }
			set
			{
				_bDrawFixedSymbolsForStations = value;
				foreach (ESelectable child in m_Children)
				{
					NmSurveyPoint nmSp = child as NmSurveyPoint;
					if (nmSp != null)
						nmSp.SetDrawFixedFreeSymbols(_bDrawFixedSymbolsForStations);
				}
			}
		}

		public bool DrawLabelsForStations
		{
			get { return _bShowLabelsForStations; }
			set
			{
				_bShowLabelsForStations = value;
				foreach (ESelectable child in m_Children)
				{
					NmSurveyPoint nmSp = child as NmSurveyPoint;
					if (nmSp != null)
						nmSp.SetDrawLabel(_bShowLabelsForStations);
				}
			}
		}

		private bool _bDrawStatisticSymbolsForStations = true;
		public bool DrawStatisticSymbolsForStations
		{
			get { return _bDrawStatisticSymbolsForStations; }
			set 
			{
				_bDrawStatisticSymbolsForStations = value;
				UpdateDrawStatistics();
				GlobalSingleton.updateAllViews();
			}
		}

		/// <summary>
		/// Passes the statistics flag, the scale factor and the axis flag together. Any of the
		/// three setters and the slider callback must call this after storing their value, or the
		/// children keep the old settings.
		/// </summary>
		private void UpdateDrawStatistics()
		{
			foreach (ESelectable child in m_Children)
			{
				NmSurveyPoint nmSp = child as NmSurveyPoint;
				
				if (nmSp != null)
					nmSp.SetDrawDrawStatisticSymbols(_bDrawStatisticSymbolsForStations, _iErrorEllipseScaleFactor, _bDrawErrorEllipseAxis);
			}
		}

		private bool _bShowOriginalStationPoints = true;
		public bool ShowOriginalStationPoints
		{
			get
			{
				return _bShowOriginalStationPoints;
			}
			set
			{
				_bShowOriginalStationPoints = value;
				
				foreach (ESelectable child in m_Children)
				{
					NmSurveyPoint nmSp = child as NmSurveyPoint;
					if (nmSp != null)
						nmSp.SetShowOriginalStationPoint(_bShowOriginalStationPoints);
				}
			}
		}

		private bool _bShowRelatedObservations;

		/// <summary>
		/// Only stored and serialized here; no child is updated when it changes.
		/// </summary>
		public bool ShowRelatedObservations
		{
			get { return _bShowRelatedObservations; }
			set
			{
				_bShowRelatedObservations = value;
			}
		}


		private bool _bUseAdjustedCoordinatesForDisplay = false;

		public bool UseAdjustedCoordinatesForDisplay
		{
			get { return _bUseAdjustedCoordinatesForDisplay; }
			set
			{
				_bUseAdjustedCoordinatesForDisplay = value;
				// Unlike the other flags, this one goes through RefreshStatistics, which gives
				// each point both the adjusted-coordinate flag and the show-original flag.
				RefreshStatistics();
			}
		}

		private int _iErrorEllipseScaleFactor = 1;

		public int ErrorEllipseScaleFactor
		{
			get { return _iErrorEllipseScaleFactor; }
			set
			{
				// Values outside 0..100 are ignored and the previous factor stays. The slider in
				// OnScaleErrorEllipses writes the field directly, so values up to 5000 reach the
				// points without this check.
				if ((value >= 0) && (value <= 100))
				{
					_iErrorEllipseScaleFactor = value;

					UpdateDrawStatistics();
					GlobalSingleton.updateAllViews();
				}
			}
		}
		
		private bool _bDrawErrorEllipseAxis;
		public bool DrawErrorEllipseAxis
		{
			get { return _bDrawErrorEllipseAxis; }
			set
			{
				_bDrawErrorEllipseAxis = value;
				UpdateDrawStatistics();
				GlobalSingleton.updateAllViews();
			}
		}

		public SurveyPoint.PointTypes DefaultSurveyPointType
		{
			get { return _m3PointType; }
			set { _m3PointType = value; }
		}

		#endregion

		/// <summary>
		/// Returns a new default surveypoint name in sequence identical to the sequence in the list 
		/// </summary>
		private string GetDefaultSurveyPointName()
		{
			// Numbering follows the child count, so with 4 children the result is "S5"; format "D"
			// adds no padding, and the name is not checked against existing names here.
			int newStationIndex = m_Children.Count + 1;
			string newStationName = "S" + newStationIndex.ToString("D");
			return newStationName;
		}

		/// <summary>
		/// pos is in centimetres, because CreateSurveyPointNode scales it by 0.01; when it is null
		/// the node is placed at the current target position. Cancelling the dialog creates
		/// nothing.
		/// </summary>
		public void AddNewSurveyPoint(EVector3D pos = null)
		{
			Move3PointSetup setup = new Move3PointSetup(GetDefaultSurveyPointName(), _m3PointType);
			AutoForm af = new AutoForm(setup, "New Station");
			af.HideResetButton();
			if (af.ShowDialog(GlobalSingleton.MF) == false)
				return;
			OnNewPointCreate(setup, pos);
		}

		/// <summary>
		/// Dialog model for a new station. AutoForm calls ExposeGui to show and edit the name and
		/// type, and OnNewPointCreate reads the result back through PointName and PointType.
		/// </summary>
		public class Move3PointSetup : AutoForm.Host
		{
			string _pointName;
			SurveyPoint.PointTypes _m3PointType;

			public Move3PointSetup(string pointName, SurveyPoint.PointTypes m3PointType)
			{
				_pointName = pointName;
				_m3PointType = m3PointType;
			}
			public string PointName { get { return _pointName; } }
			public SurveyPoint.PointTypes PointType { get { return _m3PointType; } }

			public void ExposeGui(AutoControl.Handler v)
			{
				// The view edits local copies, and they are written back only when varsChanged
				// reports an edit, so an untouched dialog keeps the constructor values.
				var name = this._pointName;
				var type = this._m3PointType;

				var typeList = Enum.GetNames(typeof(SurveyPoint.PointTypes)).ToList();
				// Drops the second enum name, in Enum.GetNames order (sorted by underlying value),
				// so that type cannot be chosen in this dialog.
				typeList.RemoveAt(1);
				var selectedString = Enum.GetName(typeof(SurveyPoint.PointTypes), type);

				v.String("Name", ref name);
				v.Combo("Type", ref selectedString, typeList);

				if (v.varsChanged())
				{
					// The combo only offers names taken from the enum, so Enum.Parse maps the
					// selection back to one of its values.
					this._m3PointType = (SurveyPoint.PointTypes) Enum.Parse(typeof(SurveyPoint.PointTypes), selectedString);
					this._pointName = name;
				}
			}
		}

		private void OnNewPointCreate(Move3PointSetup pointSetup, EVector3D pos = null)
		{
			Move3Project m3Project = GetProject();
			// The factory throws ArgumentException for a type other than Cartesian, Geodetic or
			// Grid.
			SurveyPoint move3Point = m3Project.GetMove3Factory().CreateMove3Point(pointSetup.PointType);

			// assign name for display:
			move3Point.StationName = pointSetup.PointName;
			
			// Remembered so the next New Station dialog preselects the same type.
			DefaultSurveyPointType = pointSetup.PointType;

			NmSurveyPoint surveyPointNode = NmSurveyPointManager.CreateSurveyPointNode(move3Point, pointSetup.PointType, m3Project, pos);

			// add it to the project ...
			AddChild(surveyPointNode);
			// The node is selected only after AddChild has placed it in the tree.
			Select(surveyPointNode);
		}

		/// <summary>
		/// Handles scaling of the graphical representation of the error ellipses
		/// </summary>
		public void OnScaleErrorEllipses()
		{
			// Slider runs from 1 to 5000 and starts at the current factor. Each move stores the
			// value straight into the field, bypassing the 0..100 check of
			// ErrorEllipseScaleFactor, then updates the children and redraws all views.
			SliderWindow sw = new SliderWindow("Error Ellipse Scale Factor", 1, 5000, _iErrorEllipseScaleFactor, false, "x", 1);

			sw.onSliderValueChanged += delegate(int index, int val)
			{
				_iErrorEllipseScaleFactor = val;
				UpdateDrawStatistics();
				GlobalSingleton.updateAllViews();
			};

			// make the dialog modeless and setup a callback for when it is closed
			_bErrorEllipseScalingPropertyIsReadonly = true;
			sw.Show(GlobalSingleton.MF);
			// The handler is attached after Show. On close it clears the read-only flag and calls
			// Refresh(this), so the scale-factor entry becomes editable again.
			sw.onClose += () =>
			{
				_bErrorEllipseScalingPropertyIsReadonly = false;
				Refresh(this);
			};
		}

		/// <summary>
		/// True while the slider window is open; GetDynamicGrid reads it to lock the scale-factor
		/// entry.
		/// </summary>
		private bool _bErrorEllipseScalingPropertyIsReadonly = false;

		/// <summary>
		/// Creates a new NmSurveyPoint node containing the m3point and parent node based on the pointType.
		/// </summary>
		/// <param name="move3PointType">The point type which is used to cast obs to proper type.</param>
		/// <returns>The newly created surveypoint node</returns>
		private static NmSurveyPoint CreateSurveyPointNode(SurveyPoint obs, SurveyPoint.PointTypes move3PointType, Move3Project m3Project, EVector3D pos = null)
		{
			// Stays null when move3PointType matches none of the three cases, and the node is
			// returned null.
			NmSurveyPoint surveyPointNode = null;

			// The default position is the current target in centimetres; a non-null pos replaces
			// it.
			EVector3D p_cm = GlobalSingleton.getTargetENZ_cm(new EVector3D(0, 0, 0));
			if (pos != null)
			{
				p_cm.set(pos);
			}
			// Converts centimetres to metres for SetPosition: (12345, 500, 2000) cm becomes
			// (123.45, 5, 20) m.
			EVector3D p_m = p_cm * 0.01;

			// Each case casts obs to the class matching move3PointType. obs must come from
			// CreateMove3Point with the same type, or the cast throws InvalidCastException.
			switch (move3PointType)
			{
				case SurveyPoint.PointTypes.Grid:
					surveyPointNode = new NmSurveyPointGrid((SurveyPointGrid) obs);
					surveyPointNode.SetPosition(p_m, m3Project);
					break;

				case SurveyPoint.PointTypes.Cartesian:
					surveyPointNode = new NmSurveyPointCartesian((SurveyPointCartesian) obs);
					surveyPointNode.SetPosition(p_m, m3Project);
					break;

				case SurveyPoint.PointTypes.Geodetic:
					surveyPointNode = new NmSurveyPointGeodetic((SurveyPointGeodetic) obs);
					surveyPointNode.SetPosition(p_m, m3Project);
					break;
			}

			if (surveyPointNode != null)
			{
				// Default uncertainty comes from the project configuration and is only applied
				// when a node was built.
				surveyPointNode.AssignDefaultUncertainty(m3Project.GetConfig());
			}

			return surveyPointNode;
		}

		/// <summary>
		/// Takes p_m in metres and multiplies by 100 to get the centimetre position
		/// CreateSurveyPointNode expects. Unlike OnNewPointCreate, it neither selects the node nor
		/// changes DefaultSurveyPointType.
		/// </summary>
		public void addStation(EVector3D p_m, string name, SurveyPoint.PointTypes type)
		{
			Move3Project m3Project = getParent<NmMove3Project>().GetProject();
			SurveyPoint move3Point = m3Project.GetMove3Factory().CreateMove3Point(type);

			// assign name for display:
			move3Point.StationName = name;

			NmSurveyPoint surveyPointNode = NmSurveyPointManager.CreateSurveyPointNode(move3Point, type, m3Project, p_m * 100.0);

			// add it to the project ...
			AddChild(surveyPointNode);
		}

		#region properties for Snapshot
		public List<string> GetSurveyPointNameList()
		{
			List<string> retList = new List<string>();

			// The foreach casts every child to NmSurveyPoint, so a child of another type throws;
			// only null entries are skipped.
			foreach (NmSurveyPoint child in m_Children)
			{
				if (child != null)
					retList.Add(child.EModel.Name);
			}
			return retList;
		}

		/// <summary>
		/// Same traversal as GetSurveyPointNameList, pairing each point's GUID with its name in
		/// child order.
		/// </summary>
		public List<Tuple<Guid, string>> GetSurveyPointGuidNameList()
		{
			List<Tuple<Guid, string>> retList = new List<Tuple<Guid, string>>();

			foreach (NmSurveyPoint child in m_Children)
			{
				if (child != null)
				{
					Guid guid = child.GetGUID();
					string name = child.EModel.Name;
					Tuple<Guid, string> newTuple = new Tuple<Guid, string>(guid, name);
					retList.Add(newTuple);
				}
			}
			return retList;
		}

		public bool SurveyPointNameInUse(string pointName, Guid pointGuid)
		{
			// The name check is delegated to the parent project; pointGuid is passed along with
			// the name.
			return getParent<NmMove3Project>().SurveyPointNameInUse(pointName, pointGuid);
		}
		#endregion

		public override bool OnTimer(int ticks)
		{
			return base.OnTimer(ticks);
		}

		/// <summary>
		/// Only these five fields are stored, and each gets its listed default when absent. The
		/// fields are written directly, so children are not updated here; Notify refreshes
		/// statistics after a project load.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);

			ser.SerializeEnum(ref _m3PointType, "DefaultSurveyPointType", SurveyPoint.PointTypes.Grid);
			ser.SerializeBool(ref _bShowRelatedObservations, "ShowRelatedObservations", false);
			ser.SerializeBool(ref _bUseAdjustedCoordinatesForDisplay, "UseAdjustedCoordinatesForDisplay", false);
			ser.SerializeBool(ref _bShowOriginalStationPoints, "ShowOriginalStationPoints", true);
			ser.SerializeInt(ref _iErrorEllipseScaleFactor, "ErrorEllipseScaleFactor", 1);
		}

		public override void Notify(NotificationType nEvent, object o)
		{
			base.Notify(nEvent, o);
			// A newly loaded project gets the restored coordinate and show-original flags pushed
			// to every point.
			if (nEvent == NotificationType.OnNewProjectLoaded)
			{
				RefreshStatistics();
			}
		}

		public void AddSurveyPointsToProject(Move3Project m3Project)
		{
			// Each point adds itself to the given project; children that are not NmSurveyPoint are
			// skipped.
			foreach (ESelectable child in m_Children)
			{
				if (child is NmSurveyPoint)
				{
					((NmSurveyPoint)child).AddToProject(m3Project);
				}
			}
		}

		/// <summary>
		/// Linear search in child order that returns the first point whose GUID compares equal, or
		/// null when none matches.
		/// </summary>
		public NmSurveyPoint GetSurveyPointFromGuid(Guid surveyPointGuid)
		{
			foreach (ESelectable child in m_Children)
			{
				if (child is NmSurveyPoint)
				{
					NmSurveyPoint sp = (NmSurveyPoint) child;
					if (sp.GetGUID().CompareTo(surveyPointGuid) == 0)
					{
						return sp;
					}
				}
			}
			return null;
		}

		public void RefreshStatistics()
		{
			// Uses the current adjusted-coordinate and show-original flags for every point child.
			foreach (ESelectable child in m_Children)
			{
				if (child is NmSurveyPoint)
				{
					((NmSurveyPoint)child).RefreshStatistics(this._bUseAdjustedCoordinatesForDisplay, this._bShowOriginalStationPoints);
				}
			}
		}

		public void ImportGeodeticNetwork(IGeodeticNetworkReader networkReader, int projectNumber, string projectName)
		{
			// Creates one grid station per entry that the reader returns for projectName, in the
			// reader's order.
			foreach (IGeodeticNetworkStation gridStation in networkReader.GetNetworkStationList(projectName))
			{
				CreateNewGridStation(gridStation.StationName, gridStation.StationPositionEast, gridStation.StationPositionNorth, gridStation.StationPositionVertical);
			}
		}

        private void CreateNewGridStation(string stationName, double posX, double posY, double posZ)
		{
			Move3Project m3Project = GetProject();
            SurveyPoint move3Point = m3Project.GetMove3Factory().CreateMove3Point(SurveyPoint.PointTypes.Grid);
            move3Point.StationName = stationName;
			// Metres become centimetres, and the vertical value is made positive first: an entry
			// of (1000.5, 2000, -25.3) gives (100050, 200000, 2530) cm, later 25.3 m.
			NmSurveyPoint surveyPointNode = CreateSurveyPointNode(move3Point, SurveyPoint.PointTypes.Grid, GetProject(), new EVector3D(posX * 100, posY * 100, Math.Abs(posZ) * 100));

			// add it to the project ...
            AddChild(surveyPointNode);
            Select(surveyPointNode);

            // Runs after the node has been added and selected.
            surveyPointNode.InitializeDepthOffsetFromDTM();
        }
	}
}
