/*
 * Models one line of flags beside a pipeline, with one 3D point in centimetres for each pipe
 * record, and keeps it in step with digitized lines, the seabed survey and user edits. Automatic
 * placement runs through NewFlagLine and AlignFlags_index: each pipe cross-section plane is cut
 * against digitized lines of the same type, and where none is found the flag falls back to a fixed
 * offset along the pipe normal, draped on the terrain. Users move single flags by dragging in 3D
 * or clicking in a profile. Each move marks the point dirty, so later realignment leaves it alone
 * unless told otherwise, and is recorded as an undoable event. The same point list feeds drawing,
 * touch tooltips and column export, which reads the parent pipe's per-record information at
 * matching indices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using NaviModel.UI;

namespace NaviModel
{
	[DebuggerDisplay("{m_type}, KP({minKP} - {maxKP})")]
	public class EFlagLine : ENMSelectable
	{

		/// <summary>
		/// Drag state: 0 when idle, 1 while a flag is being dragged. OnMouseDown sets it to 1 and
		/// OnMouseUp sets it back to 0; while it is 1, GetMouseTouchPoint returns no touch.
		/// </summary>
		int m_nMouseStatus;
		/// <summary>
		/// Chooses which trench edge MoveFlagToTrench searches toward: the left or the right outer
		/// seabed flag.
		/// </summary>
		public enum SideOfPipe
		{
			Left,
			Right
		}
		/// <summary>
		/// How a user-defined line gets its z. Depth keeps the aligned value; Mean, Minimum and
		/// Maximum replace z in handleUserDefined with that statistic over the lines in
		/// m_vBaseDepthOn.
		/// </summary>
		public enum DepthFrom
		{
			Depth,
			Mean,
			Minimum,
			Maximum
		}
		/// <summary>
		/// Packed ARGB colour. The default of -1 has every bit set, so Color.FromArgb gives opaque
		/// white.
		/// </summary>
		public int m_nColor = -1;
		public EFlagLine.DepthFrom m_depthFrom;
		/// <summary>
		/// Unit of m_dist. Meter is a plain distance in metres; Radier is a multiple of the local
		/// pipe radius (see GetDistanceAt_m).
		/// </summary>
		public enum DistanceType{ 
			Meter,
			Radier
		}
		/// <summary>
		/// Set by the m_type setter for every type except UserDefined; it also decides which
		/// distance editor GetDynamicGrid shows.
		/// </summary>
		DistanceType m_distType;
		/// <summary>
		/// Nominal offset of the flags from the pipe centre along the pipe normal, read through
		/// GetDistanceAt_m in the unit given by m_distType.
		/// </summary>
		double m_dist;
		/// <summary>
		/// Position of the flag before the current move. UpdatePoint stores it as p0 of the undo
		/// event, so it must be set before UpdatePoint registers a move.
		/// </summary>
		EVector3D m_MoveP0;
		/// <summary>
		/// Vertical cross-section plane through the dragged flag's pipe point. It exists only
		/// between OnMouseDown and OnMouseUp.
		/// </summary>
		EPlane m_MovementPlane;
		public EPipeLine m_pipe;
		/// <summary>
		/// One entry per flag, true where the user has moved the flag by hand. AlignFlags_index
		/// skips these entries unless told to discard them, and the tooltip shows them as "User".
		/// </summary>
		public List<bool> m_vDirtyPointList;
		/// <summary>
		/// Flag positions in centimetres, one per pipe record. sanityCheck expects its count to
		/// equal the pipe's record count, and m_polyline draws from this same list object.
		/// </summary>
		public trackedList<EVector3D> m_vPointList_cm;
		/// <summary>
		/// Other flag lines whose z values are combined by handleUserDefined. It is used only when
		/// the line is UserDefined and depthFrom is not Depth.
		/// </summary>
		public List<EFlagLine> m_vBaseDepthOn = new List<EFlagLine>();
		/// <summary>
		/// Setting any type other than UserDefined also renames the line after the type and resets
		/// m_distType, so a user-defined name survives only for UserDefined.
		/// </summary>
		public EDigitizedLine.Types m_type
		{
			get => _type;
			set
			{
				_type = value;
				if(_type != EDigitizedLine.Types.UserDefined)
				{
					EModel.Name = _type.FriendlyName();
					if(_type == EDigitizedLine.Types.LeftSeabedInner || _type == EDigitizedLine.Types.RightSeabedInner)
					{
						m_distType = DistanceType.Radier;
					}
					else
					{
						m_distType = DistanceType.Meter;
					}
				}
			}
		}
		private EDigitizedLine.Types _type;
		/// <summary>
		/// Terrain points and their KPs picked with the mouse during a trench range action. Each KP
		/// sits at the same index as its point, and DrawTransparentGL labels each point with its
		/// KP.
		/// </summary>
		private List<EVector3D> m_vRangePoints = new List<EVector3D>();
		private List<double> m_vRangeKps = new List<double>();
		public double GetDistance()
		{
			return m_dist;
		}
		/// <summary>
		/// Returns the offset in metres at pipe record index. For inner seabed lines, or any Radier
		/// line, m_dist scales the outer radius: a diameter of 80 cm and m_dist 1.5 give 80 * 0.5 *
		/// 0.01 * 1.5 = 0.6 m. Otherwise m_dist is returned unchanged.
		/// </summary>
		public double GetDistanceAt_m(int index)
		{
			if(m_type == EDigitizedLine.Types.LeftSeabedInner ||
				m_type == EDigitizedLine.Types.RightSeabedInner ||
				m_distType == DistanceType.Radier)
			{
				//pipeDia is based on wall thickness
				//we want a distance to seabed => we need diameter to outer pipe surface
				return m_pipe.getPipeDiameterAt_cm(index) * 0.5 * 0.01 * m_dist;
			}
			return m_dist;
		}

		public void SetDistance(double dist)
		{
			m_dist = dist;
		}
		public void SetDistanceType(DistanceType type)
		{
			m_distType = type;
		}
		public DistanceType GetDistanceType()
		{
			return m_distType;
		}

		/// <summary>
		/// Drawable form of the flags. After NewFlagLine, Clone, Undo or Redo its m_vPoints refers
		/// to m_vPointList_cm itself, so every edit to the list has to be followed by an Update or
		/// UpdateRange call.
		/// </summary>
		public EPolyline3D m_polyline = new EPolyline3D();


		/// <summary>
		/// Assigning Cover through the m_type setter overwrites the name just set with Cover's
		/// friendly name and sets the distance type to Meter. No points exist until NewFlagLine
		/// runs.
		/// </summary>
		public EFlagLine(EPipeLine pipe)
		{
			EModel.Name = "FlagLine";
			m_type = EDigitizedLine.Types.Cover;
			m_pipe = pipe;
		}

		public EDigitizedLine.Types lineType
		{
			get => m_type;
			set => m_type = value;
		}
		/// <summary>
		/// Property over m_nColor so the property grid can edit it as a Color. The round trip keeps
		/// the alpha byte.
		/// </summary>
		public Color col
		{
			get => Color.FromArgb(m_nColor);
			set => m_nColor = value.ToArgb();
		}

		// User Defined Flag Line Related
		#region UERDEFINEDFLAGLINE

		public DepthFrom depthFrom
		{
			get => m_depthFrom;
			set
			{
				m_depthFrom = value;
				// For any statistic other than Depth, the user picks from sibling flag lines that
				// still use plain Depth, and the dialog opens modally. An empty choice keeps the
				// previous base list. The line is then rebuilt from the pipe, so all manual moves
				// are lost. Every child of the parent is iterated as an EFlagLine.
				if (m_depthFrom != DepthFrom.Depth)
				{
					// get a list of normal flag lines
					List<EFlagLine> fl = new List<EFlagLine>();
					foreach(EFlagLine item in m_Parent.m_Children)
					{
						if(item != this)
						{
							if(item.depthFrom == DepthFrom.Depth)
							{
								fl.Add(item);
							}
						}
					}

					FlagLineDepthWindow FLDW = new FlagLineDepthWindow(fl, "Flag Line Depth - " + value.ToString());
					FLDW.ShowDialog();

					if (FLDW.m_vFlags.Count > 0)
					{
						m_vBaseDepthOn = FLDW.m_vFlags;
					}
					NewFlagLine();
					Refresh(this);
				}
			}
		}

		#endregion

		/// <summary>
		/// Builds a copy for the same pipe. Points are copied element by element and the dirty list
		/// is copied, but m_vBaseDepthOn refers to the same list object as the source. The name is
		/// assigned after m_type because the type setter renames lines that are not user-defined.
		/// </summary>
		public EFlagLine Clone()
		{
			EFlagLine outputFlag = new EFlagLine(m_pipe);
			outputFlag.m_nColor = m_nColor;
			outputFlag.SetDistance(m_dist);
			outputFlag.m_depthFrom = m_depthFrom;
			outputFlag.m_pipe = m_pipe;
			outputFlag.m_type = m_type;
			outputFlag.EModel.Name = EModel.Name;
			outputFlag.m_vBaseDepthOn = m_vBaseDepthOn;
			outputFlag.m_vDirtyPointList = new List<bool>(m_vDirtyPointList.Count);
			outputFlag.m_vDirtyPointList.AddRange(m_vDirtyPointList);
			outputFlag.m_vPointList_cm = new trackedList<EVector3D>("flagline");
			m_vPointList_cm.ForEach(x => outputFlag.m_vPointList_cm.Add(new EVector3D(x)));
			// The polyline is pointed at the copied point list so later edits to the clone's
			// points show when it is drawn.
			outputFlag.m_polyline.m_vPoints = outputFlag.m_vPointList_cm;
			outputFlag.m_polyline.SetColor((uint)(outputFlag.m_nColor));
			outputFlag.m_polyline.Update();
			return outputFlag;
		}

		public override string ToString()
		{
			return EModel.Name;
		}


		public static void PipeIsNullErrorMessage(string sReason)
		{
			EMessageBox.Show("The Pipe do not have the required information\n" + sReason);
		}

		/// <summary>
		/// Serves the generic polyline-editing protocol. collectCapabilities reports a single
		/// editable line when points exist. getPolylines hands out the points scaled to metres.
		/// applyChanges takes only the z of each edited point back, scaled to centimetres, and
		/// records the whole line before and after as one undoable event.
		/// </summary>
		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
		{
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
			{
				pcp.canApplyChanges = true;
				pcp.isSingleLine = true;
				return m_vPointList_cm.Count > 0;
			}
			else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
			{
				pcp.addLine(this, Geometry.scale(m_vPointList_cm, 0.01), GetLabel());
				return true;
			}
			else if(pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
			{
				List<EVector3D> vNewPoints = pcp.getPoints();
				// The current points and dirty flags are copied before the loop changes z in
				// place, so Undo can restore the exact previous line.
				FlagLineChangedEvent ue = new FlagLineChangedEvent(this,
					m_vPointList_cm.Select(x => new EVector3D(x)).ToList(),
					m_vDirtyPointList.Select(x => x).ToList()
					);

				for (int i = 0; i < vNewPoints.Count; i++)
				{
					// Only z is taken over; x and y of the flags stay on their cross-sections.
					// Example: an edited z of -12.34 m becomes -1234 cm.
					m_vPointList_cm[i].z = vNewPoints[i].z * 100;
				}
				ue.vNewPoints = m_vPointList_cm.Select(x => new EVector3D(x)).ToList();
				// Editing z through this path does not change which flags count as user-moved, so
				// the new dirty list equals the old one.
				ue.vNewDirty = ue.vOldDirty;
				GetDataModel().GetHistory().AddEvent(ue, false);
				m_polyline.Update();
				return true;
			}
			return false;
		}


		/// <summary>
		/// Undo record for a whole-line change. Undo restores the old lists and Redo the new ones,
		/// and both work on fresh copies so the stored snapshots stay unchanged.
		/// </summary>
		private class FlagLineChangedEvent : UserEvent
		{
			public List<EVector3D> vOldPoints;
			public List<EVector3D> vNewPoints;
			public List<bool> vOldDirty;
			public List<bool> vNewDirty;

			public FlagLineChangedEvent(Undoable u, List<EVector3D> vOldPoints, List<bool> vOldDirty) : base(u)
			{
				this.vOldPoints = vOldPoints;
				this.vOldDirty = vOldDirty;
			}

			public override string ToString()
			{
				return string.Format("{0} changed", (m_target as EFlagLine).GetLabel());
			}
		}

		public static string s_GetTypeName()
		{
			return "Flags";
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		/// <summary>
		/// Builds the property grid. The distance editor shows a radius multiple for Radier and a
		/// length in XY units otherwise, and colour and depth basis appear only for UserDefined
		/// lines. Creation-info strings from the pipe of the form "name:value" become read-only
		/// rows; any other string becomes a category heading.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Settings");
			dgc.addEnum("Line Type", "lineType", "Line type");
			if(GetDistanceType() == DistanceType.Radier)
			{
				dgc.addDouble("Distance", "m_dist", "R", 1, "Distance to PipeTop");
			}
			else
			{
				dgc.addDoubleWithXYUnit("Distance", "m_dist", 1, "Distance to PipeTop");
			}

			if(m_type == EDigitizedLine.Types.UserDefined)
			{
				dgc.addColor("Color", "col", "Color of the flag line");
				dgc.addEnum("Base Depth on", "depthFrom", "How should the depth of the flags be calculated"); // Mean, Min, Max 
			}

			EPipeLine pipe = GetPipe();
			if (pipe != null)
			{
				List<string> creationInfo = pipe.getCreationInfo(m_type);
				if (creationInfo != null)
				{
					foreach (string type in creationInfo)
					{
						var parameters = type.Split(':');
						if (parameters.Length == 2)
						{
							dgc.addStringReadOnly(parameters[0], parameters[1]);
						}
						else
						{
							dgc.addCategory(type);
						}
					}
				}
			}
			
		}

		/// <summary>
		/// The six items added here must stay in the same order as the index checks in
		/// OnContextMenuCommand.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
            items.Add("Recalculate");
			items.Add("New Digitized " + EModel.Name + " line");
			items.Add("Move Flags to DTM");
			items.Add("Move Flags to Left Trench Edge");
			items.Add("Move Flags to Right Trench Edge");
			items.Add("Flags no deeper than pipe");
		}

		
		/// <summary>
		/// The base class handles its own items first and returns the index relative to the items
		/// added here. Each post-decrement test then counts down one item, so an index of 2 after
		/// the base call runs onMoveFlagToDTM. What remains after the six checks is returned for
		/// the caller.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                onRecalculate();
            }
            if (nIndex-- == 0)
            {
				onNewDigitizedFlagLine();
			}
			if (nIndex-- == 0)
			{
				onMoveFlagToDTM();
			}
			if (nIndex-- == 0)
			{
				onMoveflagsToTrenchLeft();
			}
			if (nIndex-- == 0)
			{
				onMoveFlagsToTrenchRight();
			}
			if (nIndex-- == 0)
			{
				onFlagsNoDeeperThanPipe();
			}
			return nIndex;
		}

		void onMoveFlagsToTrenchRight()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Pipe, null))
			{
				return;
			}
			MoveFlagToTrench(SideOfPipe.Right);
		}
		
		void onMoveflagsToTrenchLeft()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Pipe, null))
			{
				return;
			}
			MoveFlagToTrench(SideOfPipe.Left);
		}

		/// <summary>
		/// Starts interactive digitizing of a new line with this line's type. The line is tagged
		/// with this line's name so LineIsMyType matches it to this user-defined line, and it is
		/// added to the manager only if digitizing actually started.
		/// </summary>
		void onNewDigitizedFlagLine()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EditDigitizedLines, null))
			{
				return;
			}
			var digitizedLine = new EDigitizedLine(m_type);
			digitizedLine.EModel.m_UserDefinedFlagName = EModel.Name;
			if (digitizedLine.StartDigitizing())
			{
				GetDataModel().GetDigitizedLineManager(true).AddChild(digitizedLine, true);
				Select(digitizedLine);
			}
		}

		/// <summary>
		/// Asks for a recalculation over the whole pipe, from KP 0 to the KP of the last record,
		/// and on Yes realigns all records. The form's flag decides whether flags the user moved by
		/// hand are overwritten too.
		/// </summary>
		void onRecalculate()
		{
			if (!EPipeLine.CheckForPipeDongle())
			{
				return;
			}
			RecalcFlagRangeForm form = new RecalcFlagRangeForm(0, GetPipe().getKpAt(GetPipe().numberOfRecords - 1));
			if (form.ShowDialog() == DialogResult.Yes)
			{
				AlignFlags_index(0, GetPipe().numberOfRecords - 1, form.m_bRecalcUserMovedFlags);
			}
		}

		//
		//	Move the flag lines out to the side into the trench
		//
		void MoveFlagToTrench(SideOfPipe side)
		{
			// Without a runline there is no KP reference to pick a range in, so the action stops
			// with a message.
			NMRunline RL = GetDataModel().GetKpProvider(null);
			if(RL == null)
			{
				EMessageBox.Show("No runline in project\n\n" + "Please load a runline by dragging a file from file explorer (.rln, .rlx)", "Can't create pipe");
				return;
			}
			double dStartKP = RL.StartKP;
			double dEndKP = RL.EndKP;
			if (GetDataModel().GetSurvey() != null)
			{
				Parallel.Invoke(() =>
				{
					EPipesManager.FindKpRange(ref dStartKP, ref dEndKP);
				});
			}
			// The user either types a KP range, which runs the move at once, or chooses to pick it
			// with the mouse. In that case the side is stored and two terrain clicks are handled
			// later in OnMouseUp.
			KpRange kpRange = UI.GUI.GetKpRangeFromUser(RL.StartKP, RL.EndKP);
			if (kpRange != null)
			{
				if (kpRange.action == KpRange.Action.OK)
				{
					MoveFlagToTrench(side, kpRange.kp0, kpRange.kp1);
				}
				if (kpRange.action == KpRange.Action.UseMouse)
				{
					m_SideOfPipe = side;
					SetRange(RangeAction.TrenchRangeAction);
				}
			}
		}

		/// <summary>
		/// Pending mouse-driven actions, kept in Temp under "FlagRangeAction" between SetRange and
		/// OnMouseUp.
		/// </summary>
		public enum RangeAction
		{
			TrenchRangeAction,
		}

		/// <summary>
		/// Registers this line as the mouse input listener with a crosshair cursor and clears
		/// earlier picks. OnMouseUp then collects one point per click and runs the action once two
		/// KPs are gathered.
		/// </summary>
		public void SetRange(RangeAction action)
		{
			Temp.set("FlagRangeAction", action);
			GlobalSingleton.DataModel.SetInputListener(this, null, "SquareCross.cur");
			m_vRangePoints.Clear();
			m_vRangeKps.Clear();
		}

		/// <summary>
		/// For each record from i0 up to but not including i1, moves this line's flag toward the
		/// chosen trench edge. All four seabed lines (left and right, inner and outer) and a survey
		/// are required, otherwise nothing happens. The work runs as a command behind a progress
		/// form.
		/// </summary>
		void MoveFlagToTrench(SideOfPipe side, double kp0, double kp1)
		{
			Geometry.CalculateIndexRange(kp0, kp1, GetvKpList(), out int i0, out int i1, true);
			EPipeLine pipe = GetPipe();
			var wantedLines = pipe.m_Children.OfType<EFlagLine>().ToList();
			var leftOuter = wantedLines.FirstOrDefault(x => x.m_type == EDigitizedLine.Types.LeftSeabedOuter);
			var rightOuter = wantedLines.FirstOrDefault(x => x.m_type == EDigitizedLine.Types.RightSeabedOuter);
			var leftInner = wantedLines.FirstOrDefault(x => x.m_type == EDigitizedLine.Types.LeftSeabedInner);
			var rightInner = wantedLines.FirstOrDefault(x => x.m_type == EDigitizedLine.Types.RightSeabedInner);
			if (leftOuter == null || rightOuter == null || leftInner == null || rightInner == null)
			{
				return;
			}

			BaseSurvey sur = GetDataModel().GetSurvey();
			if(sur == null)
			{
				return;
			}
			ProgressForm pf = new ProgressForm("Calculating", "Please wait" + Environment.NewLine + "Searching for Trench");
			pf.DisableCancel();
			pf.Show(GlobalSingleton.MF);
			GlobalSingleton.addCommand("Searching for Trench", new simpleCommand((sender, args) =>
			{
				double tolerance = 0.05;
				// The tolerance is entered in metres and compared in centimetres further down, so
				// the default of 0.05 allows 5 cm.
				if (!EUtil.GetUserValueUseXYUnit("How close to the mean seabed should the trench edge be located?" + Environment.NewLine + "Too low a value and the trench edge might not be found." + Environment.NewLine + "Too high and the trench edge might be located too low",
					"Trench Precision", ref tolerance, "TrenchEdgePrecision"))
				{
					return;
				}
				for (int k = i0; k < i1; k++)
				{
					pf.onProgress(1.0 / m_vPointList_cm.Count * k, "Calculating..");

					// Only edit if bottom is deep enough 
					EVector3D C = pipe.m_vPoints_cm[k];
					EVector3D LO = leftOuter.m_vPointList_cm[k];
					EVector3D RO = rightOuter.m_vPointList_cm[k];
					EVector3D LI = leftInner.m_vPointList_cm[k];
					EVector3D RI = rightInner.m_vPointList_cm[k];

					// Projects the left inner flag, the right inner flag and the pipe centre onto
					// the straight line between the two outer flags, measuring by horizontal
					// distance, to get the z that line has at each of them.
					EVector3D PotentialPoint = Geometry.PointAlongLine(new List<EVector3D>() { LO, RO }, new List<double>() { 0, LO.horizontalDistance(RO) }, LO.horizontalDistance(LI));
					EVector3D PotentialPoint2 = Geometry.PointAlongLine(new List<EVector3D>() { RO, LO }, new List<double>() { 0, RO.horizontalDistance(LO) }, RO.horizontalDistance(RI));
					EVector3D CenterPotential = Geometry.PointAlongLine(new List<EVector3D>() { LO, RO }, new List<double>() { 0, LO.horizontalDistance(RO) }, LO.horizontalDistance(C));

					// The trench edge is searched only when both inner flags and the pipe centre
					// lie more than 5 cm above that straight outer line; otherwise the flag is set
					// to the inner flag of the chosen side.
					if ((LI.z - PotentialPoint.z) > 5 && (RI.z - PotentialPoint2.z) > 5 && (C.z - CenterPotential.z) > 5)
					{
						EVector3D pSideOut = LO;
						EVector3D pSideIn = PotentialPoint;
						if (side == SideOfPipe.Right)
						{
							pSideOut = RO;
							pSideIn = PotentialPoint2;
						}

						double dist = pSideIn.horizontalDistance(pSideOut);
						bool foundDepth = false;
						// Walks outward one centimetre at a time from the projected inner point to
						// the outer flag. Each step samples the survey seabed, and the first point
						// whose seabed lies at most the tolerance above the straight line is
						// taken. If no step qualifies, the outer flag itself is used.
						for (int i = 1; i <= dist; i++)
						{
							// Overlooking the trench		
							EVector3D searchP = Geometry.PointAlongLine(new List<EVector3D>() { pSideIn, pSideOut }, new List<double>() { 0, dist }, i);
							double oldz = searchP.z;
							searchP.z = sur.GetBestZ(searchP.x, searchP.y, "Average", 100000);  // Searches for z on the seabed
							if (searchP.z - oldz <= tolerance * 100)
							{
								m_vPointList_cm[k] = new EVector3D(searchP);
								foundDepth = true;
								break;
							}
						}
						if (!foundDepth)
						{
							if (side == SideOfPipe.Right)
							{
								m_vPointList_cm[k] = RO;
							}
							if (side == SideOfPipe.Left)
							{
								m_vPointList_cm[k] = LO;
							}
						}
					}
					else
					{
						// ELSE goes directly to trench, so that it is not placed in the middle. 
						if (side == SideOfPipe.Right)
						{
							m_vPointList_cm[k] = RI;
						}
						if (side == SideOfPipe.Left)
						{
							m_vPointList_cm[k] = LI;
						}
					}

					UpdateRange(0, (int)m_vPointList_cm.Count - 1);
				}
			}), null).WaitForFinished(false);
			pf.Close();
		}

		/// <summary>
		/// Where a flag lies above the pipe centre at the same index, its z is set to one radius
		/// below that centre. Flags already at or below the centre are left as they are. It assumes
		/// the pipe and the flag list have the same number of points.
		/// </summary>
		void onFlagsNoDeeperThanPipe()
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Pipe, null))
			{
				return;
			}
			EPipeLine pipe = GetPipe();
			if (pipe != null)
			{
				for (int i = 0; i < m_vPointList_cm.Count; i++)
				{
					double pipeR = pipe.getPipeDiameterAt_cm(i) * 0.5;
					if (m_vPointList_cm[i].z > pipe.m_vPoints_cm[i].z)
					{
						m_vPointList_cm[i].z = pipe.m_vPoints_cm[i].z - pipeR;
					}
				}
			}
		}

		EPipeLine GetPipe()
		{
			return m_pipe;
		}

		/// <summary>
		/// Handles flags whose own position has no DTM value, reported as int.MinValue. A 10-step
		/// bisection over a factor between 0 and 100 of GetDistanceAt_m along the pipe normal finds
		/// the largest factor that still hits the DTM; after 10 halvings the interval is about 0.1
		/// wide. If no sample hits, the flag stays where it was.
		/// </summary>
		void onMoveFlagToDTM()
		{
			if (!EPipeLine.CheckForPipeDongle())
			{
				return;
			}
			EPipeLine pipe = GetPipe();
			BaseSurvey survey = GetDataModel().GetSurvey();
			if(survey == null)
			{
				return;
			}
			for (int i = 0; i < m_vPointList_cm.Count; i++)
			{
				if(survey.GetDTMZ(m_vPointList_cm[i].x, m_vPointList_cm[i].y) == -2147483648d)
				{ 
					EVector3D result = m_vPointList_cm[i];
					EVector3D tmp = new EVector3D(m_vPointList_cm[i]);
					EVector3D normal = pipe.getNormalAt(i);
					EVector3D center = pipe.m_vPoints_cm[i];
					double lo = 0;
					double hi = 100;
					for (int k = 10; k > 0; k--)
					{

						double m = ((hi + lo) * 0.5);
						double dist = GetDistanceAt_m(i);
						tmp.set(center.x + normal.x * (dist * m),
							center.y + normal.y * (dist * m),
							0);
						tmp.z = survey.GetDTMZ(tmp.x, tmp.y);
						if (tmp.z == -2147483648d)
						{
							hi = m;
						}
						else
						{
							lo = m;
							result = new EVector3D(tmp);
						}
					}
					m_vPointList_cm[i] = result;
				}
			}
			m_polyline.Update();

		}

		public List<double> GetvKpList()
		{
			return GetPipe().m_vKPList;
		}


		/// <summary>
		/// In a cross profile that snaps to nodes of this line's pipe, only the single flag at the
		/// snap index is added as a clickable element, and Cover flags only where the pipe is
		/// covered. Any other profile draws the whole polyline.
		/// </summary>
		public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
		{
			try
			{
				// If we are looking at the cross profile then snap to nodes on the referenced pipeline.
				var crossProfile = profile.parent as ECrossProfile;
				if(crossProfile != null && crossProfile.snapToNodes)
				{
					if(crossProfile.m_alignToSelectable == getParent<EPipeLine>())
					{
						int index = crossProfile.snapIndex;
						if(0 <= index && index < m_vPointList_cm.Count)
						{
							if(m_type != EDigitizedLine.Types.Cover || m_pipe.m_PipeInformation[index].m_sBurialStatus == "Covered")
							{
								EVector3D p = m_vPointList_cm[index];
								// The per-index colour is forced fully opaque by setting the top,
								// alpha, byte.
								Color c = Color.FromArgb(m_polyline.getColorAtIndex(index) | unchecked((int)0xFF000000));
								double x_px = 0;
								double y_px = 0;
								if (profile.getPixelPosition(p * 0.01, ref x_px, ref y_px))
								{
									var pen = g.CreatePen(c);
									pen.Width = 2 * 1.0;
									var e = new EProfile.ElementInfo
									{
										sel = this,
										x_px = x_px,
										y_px = y_px,
										pen = pen,
										index = index,
										symbol = EProfile.profileDefinition.PointSymbol.Flag
									};
									profile.m_ElementCollection.Add(e);
								}
							}
						}
						return;
					}
				}
				profile.drawPolyline(this, g, m_polyline, EModel.Name, EProfile.profileDefinition.PointSymbol.Flag, false);
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Flags are drawn as point symbols without connecting lines. getSymbolAtIndex decides, per
		/// index, whether a flag symbol appears.
		/// </summary>
		public override void DrawGL(GLParameters glp)
		{
			eGl.PushAttributes(eGl.AttributeMask.LineBit);
			m_polyline.getSymbolAtIndexFunc = getSymbolAtIndex;
			m_polyline.m_dPointSize_m = 1;
			m_polyline.m_bDrawLine = false;
			m_polyline.m_nFlagLight = 2;
			m_polyline.SetColor(m_nColor);
			m_polyline.DrawGL(glp);
			eGl.PopAttributes();
			base.DrawGL(glp);
		}

		/// <summary>
		/// Cover flags show a symbol only where the pipe's burial status is "Covered"; every other
		/// type shows a flag at every index. GetMouseTouchPoint applies the same rule, so hidden
		/// flags cannot be picked either.
		/// </summary>
		EPolyline3D.symbol getSymbolAtIndex(int index)
		{
			if(m_type == EDigitizedLine.Types.Cover)
			{
				if(m_pipe.m_PipeInformation[index].m_sBurialStatus == "Covered")
				{
					return EPolyline3D.symbol.flag;
				}
				else
				{
					return EPolyline3D.symbol.none;
				}
			}
			else
			{
				return EPolyline3D.symbol.flag;
			}
		}

		public override void drawTouchOverlays(GLParameters glp)
		{
			if(glp.StaticPar.DrawFlagOverlay == false)
			{
				return;
			}
			drawTouchSphere(glp);
		}

		/// <summary>
		/// When selected, the line is drawn again with blending. The highlight colour puts 100 into
		/// the top byte, the alpha position, and adds the line colour to it; the original colour is
		/// set back afterwards. Picked range points are shown as arrows labelled with their KP to
		/// three decimals.
		/// </summary>
		public override void DrawTransparentGL(GLParameters glp)
		{
			base.DrawTransparentGL(glp);
			if (IsSelected(this))
			{
				eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
				int col = m_polyline.lineColor.ToArgb();
				uint hightlightCol = 100;
				hightlightCol = hightlightCol << 24;
				hightlightCol = hightlightCol + (uint)col;
				m_polyline.SetColor(hightlightCol);
				eGl.BlendModeHighlight();
				m_polyline.DrawGL(glp);
				m_polyline.SetColor(col);
				EVector3D tce = glp.Camera.TargetENZ_cm;
				for (int i = 0; i < m_vRangePoints.Count; i++)
				{
					EVector3D loc = m_vRangePoints[i];
					if (loc != null)
					{
						double kp = m_vRangeKps[i];
						eGl.PushMatrix();
						eGl.glTranslate(loc.x - tce.x,
									   loc.y - tce.y,
									   loc.z - tce.z);
						glp.DrawArrow(500);
						eGl.glTranslate(0, 0, -500);
						glp.DrawString(kp.ToString("N3") ?? "", 1, 2);
						eGl.PopMatrix();
					}
				}
				eGl.PopAttributes();
			}
		}

		/// <summary>
		/// Draws a white sphere at the touched flag and a text panel with KP, signed offset,
		/// position, depth, survey date and time, and whether the flag was set by the user. A KP of
		/// 1e300 stands for no KP and is shown as "N/A".
		/// </summary>
		void drawTouchSphere(GLParameters glp)
		{
			int i = m_polyline.m_nTouchedIndex;
			if(i < 0 || m_vPointList_cm.Count <= i)
			{
				return;
			}
			double kp = 1e300;
			EPipeLine pipe = GetPipe();
			if(pipe != null && 0 <= i && i < pipe.numberOfRecords)
			{
				kp = pipe.getKpAt(i);
			}
			EVector3D tce = glp.Camera.TargetENZ_cm;
			EVector3D p = m_vPointList_cm[i];
			eGl.PushMatrix(); 
			eGl.glTranslate( p.x - tce.x,
						   p.y - tce.y,
						   p.z - tce.z);
			glp.CameraLightBeg();
			eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
			eGl.glColor((byte)255, (byte)255, (byte)255, (byte)255);
			double szTouch_cm = glp.getSphereSize_cm(p);
			glp.DrawSphere(szTouch_cm);
			eGl.PopAttributes();
			glp.CameraLightEnd();

			//draw close values
			EVector3D flagPos = m_vPointList_cm[i];
			EVector3D pipePos = pipe.m_vPoints_cm[i];
			EVector3D flagNormal = pipe.getNormalAt(i);
			double dist = pipePos.horizontalDistance(flagPos);
			// The horizontal distance is given a sign: it is negative when the flag lies on the
			// side opposite the pipe normal.
			if((flagPos - pipePos).dot(flagNormal) < 0)
			{
				dist *= -1;
			}
			pipe.GetPipeInformationAt(i);
			PipeInformationFormater formater = new PipeInformationFormater(pipe, i);

			string kpString = kp == 1e300 ? "N/A" : EUtil.FormatWithKPUnit(kp);
			string divider = ": ";
			string str = "";
			str += "\nName" + divider + GetLabel();
			str += "\n";
			str += "\n$KP" + divider + kpString;
			str += "\nDistance" + divider + EUtil.FormatWithXYUnit(dist*0.01, true);
			str += "\nEasting" + divider + EUtil.FormatWithXYUnit(m_vPointList_cm[i].x * 0.01, true);
			str += "\nNorthing" + divider + EUtil.FormatWithXYUnit(m_vPointList_cm[i].y * 0.01, true);
			str += "\nDepth" + divider + EUtil.FormatWithZUnit(m_vPointList_cm[i].z * 0.01);
			str += "\n";
			str += "\nDate" + divider + formater.date();
			str += "\nTime" + divider + formater.clock();
			str += "\n";
			str += "\nSource" + divider + (m_vDirtyPointList[i] ? "User" : "Automatic");
			glp.DrawStringPost(str);
			eGl.PopMatrix();

			// For a selected line, draws a bar below all flag lines of the pipe at this index.
			// Each flag gets a vertical tick down to 150 cm below the deepest flag, and a
			// horizontal line joins the outermost positions, measured as signed projections on the
			// normal.
			if(pipe != null && IsSelected(this))
			{
				EVector3D C = pipe.m_vPoints_cm[i];
				EVector3D normal = pipe.getNormalAt(i);
				List<EFlagLine> vFlags = pipe.getSelectables<EFlagLine>();
				double fsMin = 1e300;
				double fsMax = -1e300;
				double depthMax = 1e300;
				foreach(EFlagLine fl in vFlags)
				{
					EVector3D f = fl.m_vPointList_cm[i];
					double distSqr = normal.dot(f - C);
					if(distSqr < fsMin)
					{
						fsMin = distSqr;
					}
					if(distSqr > fsMax)
					{
						fsMax = distSqr;
					}
					if(f.z < depthMax)
					{
						depthMax = f.z;
					}
				}
				EVector3D A = C + normal * fsMin;
				EVector3D B = C + normal * fsMax;
				depthMax = depthMax - 150;
				A.z = depthMax;
				B.z = depthMax;
				eGl.PushMatrix();
				eGl.BeginLines();
				foreach(EFlagLine fl in vFlags)
				{
					EVector3D f = fl.m_vPointList_cm[i];
					eGl.glVertex(f.x - tce.x,
								f.y - tce.y,
								f.z - tce.z);
					eGl.glVertex(f.x - tce.x,
								f.y - tce.y,
								depthMax - tce.z);
				}
				eGl.glVertex(A.x - tce.x,
							A.y - tce.y,
							A.z - tce.z);
				eGl.glVertex(B.x - tce.x,
							B.y - tce.y,
							B.z - tce.z);
				eGl.End();
				eGl.PopMatrix();
			}
		}

		/// <summary>
		/// A changed digitized line triggers realignment only over its KP range, and only if it has
		/// this line's type or feeds this user-defined line's depth. Pipe and Cover digitized lines
		/// never trigger it here, and flags the user moved are kept.
		/// </summary>
		public override void Notify(NotificationType nEvent, object o)
		{
			base.Notify(nEvent, o);
			if(nEvent == NotificationType.OnDigitizedLineChanged)
			{
				EDigitizedLine.ChangeArgs args = (EDigitizedLine.ChangeArgs)o;

				if (args.line.m_type != EDigitizedLine.Types.Pipe)
				{
                    if (args.line.m_type != EDigitizedLine.Types.Cover)
                    {
                        if (LineIsMyType(args.line) || RelyOnLineType(args.line))
                        {
                            AlignFlags_kp(args.kp0, args.kp1, false);
                        }
                    }
				}
			}
		}

		bool RelyOnLineType(EDigitizedLine line)
		{
			// Matches the digitized line's type against the types of the base flag lines, so any
			// digitized line of such a type counts, whatever its name.
			return m_type == EDigitizedLine.Types.UserDefined && depthFrom != DepthFrom.Depth && m_vBaseDepthOn.Any(x => x.m_type == line.m_type);
		}

		/// <summary>
		/// Rebuilds the line from scratch: one flag per pipe point, offset along the pipe normal by
		/// GetDistanceAt_m converted to centimetres, all marked automatic. The parent must be an
		/// EPipeLine. The lists are swapped and aligned while m_polyline is locked, so the polyline
		/// never sees the new points before alignment.
		/// </summary>
		public void NewFlagLine()
		{
			GlobalSingleton.LogMessage("New flag line of type " + m_type.ToString() + " " + EModel.Name);
			EPipeLine pipe = (EPipeLine)m_Parent;
			trackedList<EVector3D> points = new trackedList<EVector3D>("flagline");
			List<bool> dirty = new List<bool>();
			for (int i = 0; i < pipe.m_vPoints_cm.Count; i++)
			{
				EVector3D tmp = pipe.m_vPoints_cm[i] + pipe.getNormalAt(i) * (GetDistanceAt_m(i) * 100);
				points.Add(tmp);
				dirty.Add(false);
			}
			lock (m_polyline)
			{
				m_vPointList_cm = points;
				m_polyline.m_vPoints = m_vPointList_cm;
				m_vDirtyPointList = dirty;
				m_polyline.Update();
				AlignFlags_index(0, pipe.numberOfRecords - 1, false);
			}
		}

		/// <summary>
		/// Converts a KP range into an inclusive index range on the pipe and aligns those records.
		/// </summary>
		public void AlignFlags_kp(double kp0, double kp1, bool DiscardUserMovedFlags)
		{
			GetPipe().CalculateIndexRange(kp0, kp1, out int iBeg, out int iEnd, true);
			AlignFlags_index(iBeg, iEnd, DiscardUserMovedFlags);
		}

		/// <summary>
		/// Types must be equal. For UserDefined the digitized line's stored flag name must also
		/// equal this line's name, since several user-defined lines share one type.
		/// </summary>
		bool LineIsMyType(EDigitizedLine l)
		{
			bool b = l.m_type == m_type;
			if (b && m_type == EDigitizedLine.Types.UserDefined)
			{
				b = l.EModel.m_UserDefinedFlagName == EModel.Name;
			}
			return b;
		}

		/// <summary>
		/// Reports whether the flag, dirty and polyline lists all have one entry per pipe record,
		/// whether every pipe point and normal exists, and whether the type is not Pipe.
		/// </summary>
		public bool sanityCheck()
		{
			bool ok = true;
			EPipeLine pipe = GetPipe();
			int nPos = pipe.numberOfRecords;
			ok &= m_type != EDigitizedLine.Types.Pipe;
			ok &= nPos == m_vPointList_cm.Count;
			ok &= nPos == m_vDirtyPointList.Count;
			ok &= nPos == m_polyline.m_vPoints.Count;
			for (int i = 0; i < nPos; i++)
			{
				ok &= pipe.getNormalAt(i) != null;
				ok &= pipe.m_vPoints_cm[i] != null;
			}
			return ok;
		}

		/// <summary>
		/// Realigns records iBeg to iEnd inclusive. Each cross-section is cut against digitized
		/// lines of this type within the configured maximum distance. The nearest hit wins and is
		/// draped on the terrain if its line asks for it; without a hit the flag goes to the
		/// nominal offset draped on the terrain. Inner seabed flags can then be pulled to the pipe
		/// surface. Every realigned flag is marked automatic.
		/// </summary>
		void AlignFlags_index(int iBeg, int iEnd, bool DiscardUserMovedFlags)
		{
			if (!EPipeLine.CheckForPipeDongle())
			{
				return;
			}
			if (iBeg > iEnd)
			{
				return;
			}
			sanityCheck();
			EPipeLine pipe = GetPipe();
			List<EDigitizedLine> digiLines = GetDigiLinesOfMyType();
			double maxAllowedDistance = GetDataModel().projectSettings.pipeSettings.m_dMaximumFlagDistance_m * 100;

			bool moveToPipeIntersection = GetDataModel().projectSettings.flagSettings.moveToPipeIntersection;

			for (int i = iBeg; i <= iEnd; i++)
			{
				EVector3D normal = pipe.getNormalAt(i);
				if (DiscardUserMovedFlags || !m_vDirtyPointList[i])
				{
					EDigitizedLine line;
					// The plane passes through the pipe point with a horizontal normal at right
					// angles to the pipe normal, so it is the vertical cross-section holding this
					// record's flags.
					EVector3D intersection = getClosesClosestIntersectionPoint(
						new EPlane(pipe.m_vPoints_cm[i],
									new EVector3D(-normal.y, normal.x, 0)),
						digiLines,
						maxAllowedDistance,
						out line,
						pipe.getKpAt(i));

					if (intersection != null)
					{
						m_vPointList_cm[i] = intersection;
						if (line.EModel.drapeFlags)
						{
							drapeq(m_vPointList_cm[i]);
						}
					}
					else //normal guess
					{
						EVector3D guess = (pipe.m_vPoints_cm[i] + normal * (GetDistanceAt_m(i) * 100));
						drapeq(guess);
						m_vPointList_cm[i] = guess;

						if (moveToPipeIntersection)
						{
							if (m_type == EDigitizedLine.Types.LeftSeabedInner)
							{
								moveFlagToPipeIntersection(GetPipe(), i);
							}

							if (m_type == EDigitizedLine.Types.RightSeabedInner)
							{
								moveFlagToPipeIntersection(GetPipe(), i);
							}
						}
					}
					m_vDirtyPointList[i] = false;
				}
			}

			// Flags whose z is still the int.MinValue marker are interpolated along the whole
			// line. Only when that reports none does the range fall back to the pipe centre z.
			int nInvalid = Geometry.InterpolateInvalid_z(m_vPointList_cm, -2147483648d);
			if (nInvalid > 0)
			{
				GlobalSingleton.LogMessage(nInvalid.ToString() + " " + m_type.ToString() + " flags had their z-coordinate interpolated");
			}
			else
			{
				applyPipeDepthToInvalidDepths(m_vPointList_cm, -2147483648d, iBeg, iEnd);
			}

			// User-defined lines based on other lines get their z recomputed last, after all
			// positions are final.
			if (m_type == EDigitizedLine.Types.UserDefined && depthFrom != DepthFrom.Depth)
			{
				handleUserDefined();
			}
			m_polyline.UpdateRange(iBeg, iEnd);
			// Refresh is sent through MF_Invoke, so realignment can be called from a worker
			// command.
			GlobalSingleton.MF_Invoke(() =>
			{
				Refresh(this);
			});
		}

		/// <summary>
		/// Replaces z with the survey DTM value at the point's x and y, using the geometry mode for
		/// this line's type. Without a data model or survey the point is left untouched.
		/// </summary>
		void drapeq(EVector3D p)
		{
			if (p == null)
			{
				return;
			}
			BaseSurvey sur = GetDataModel()?.GetSurvey();
			if (sur == null)
			{
				return;
			}
			string mode = GetDataModel().TypeToGeometryMode(m_type);
			p.z = sur.GetDTMZ(p.x, p.y, 1, true, mode);
		}

        /// <summary>
        /// For a flag below the pipe centre, places it horizontally where that depth meets the
        /// pipe's circular section, keeping z. Example: radius 50 cm and a flag 30 cm below the
        /// centre give sqrt(2500 - 900) = 40 cm from the centre. A flag deeper than the radius gets
        /// a distance of 0.
        /// </summary>
        void moveFlagToPipeIntersection(EPipeLine pipe, int i)
        {
            double r = pipe.getPipeDiameterAt_cm(i) * 0.5;
            double pipeDepth = pipe.m_vPoints_cm[i].z;
            EVector3D oldPos = (EVector3D)m_vPointList_cm[i];
            double flagDepth = pipeDepth - oldPos.z;
            if (flagDepth > 0)
            {
                double flagDist = flagDepth > r ? 0 : Math.Sqrt(r * r - flagDepth * flagDepth); //no pythagoras
                EVector3D pipeXY = (EVector3D)pipe.m_vPoints_cm[i];
                double newZ = oldPos.z;
                EVector3D oldPosXY = oldPos - pipeXY;
                oldPosXY.z = 0;
                oldPosXY.normalize(flagDist); //stay on this line
                EVector3D newPos = pipeXY + oldPosXY;
                newPos.z = newZ;
                m_vPointList_cm[i] = (EVector3D)newPos;
            }
        }

		/// <summary>
		/// Sets each flag's z to the mean, minimum or maximum z of the base lines at the same
		/// index; Depth leaves z as it is. The mean is built by adding each z divided by the number
		/// of base lines. Every base line must have at least as many points as this one.
		/// </summary>
		void handleUserDefined()
		{
			for (int i = 0; i < m_vPointList_cm.Count; i++)
			{
				double sum = 0;

				double min = int.MaxValue;
				double max = int.MinValue;

				foreach(EFlagLine fl in m_vBaseDepthOn)
				{
					sum += fl.m_vPointList_cm[i].z / m_vBaseDepthOn.Count;

					if (fl.m_vPointList_cm[i].z < min)
					{
						min = fl.m_vPointList_cm[i].z;
					}

					if(fl.m_vPointList_cm[i].z > max)
					{
						max = fl.m_vPointList_cm[i].z;
					}
				}

				switch(depthFrom)
				{
					case DepthFrom.Mean:
						m_vPointList_cm[i].z = sum;
						break;
					case DepthFrom.Maximum:
						m_vPointList_cm[i].z = max;
						break;
					case DepthFrom.Minimum:
						m_vPointList_cm[i].z = min;
						break;
				}
			}
			m_polyline.SetColor(m_nColor);
		}

		/// <summary>
		/// Returns the intersection closest to the plane's anchor point among digitized lines whose
		/// KP range contains kp. Hits farther than maxAllowedDistance are ignored, and on equal
		/// distances the first found is kept. When nothing qualifies, both the result and line are
		/// null.
		/// </summary>
		static EVector3D getClosesClosestIntersectionPoint(EPlane plane, List<EDigitizedLine> digiLines, double maxAllowedDistance, out EDigitizedLine line, double kp)
		{
			line = null;
			EVector3D closestIntersection = null;
			double closestDistance = Double.MaxValue;
			foreach (EDigitizedLine item in digiLines)
			{
				if (item == null)
				{
					continue;
				}
				if (kp > item.m_dMaxKP)
				{
					continue;
				}
				if (kp < item.m_dMinKP)
				{
					continue;
				}
				List<EVector3D> intersections = new List<EVector3D>();
				item.getPlaneIntersections(plane, intersections);
				foreach (EVector3D intersection in intersections)
				{
					if (intersection == null)
					{
						continue;
					}
					double distance = intersection.Distance(plane.m_P);
					if (distance > maxAllowedDistance)
					{
						continue;
					}
					if (distance < closestDistance)
					{
						closestDistance = distance;
						closestIntersection = intersection;
						line = item;
					}
				}
			}
			return closestIntersection;
		}

		/// <summary>
		/// Collects every digitized line in the model for which LineIsMyType holds.
		/// </summary>
		List<EDigitizedLine> GetDigiLinesOfMyType()
		{
			List<EDigitizedLine> digiLines = GetDataModel().getSelectables<EDigitizedLine>();
			List<EDigitizedLine> l = new List<EDigitizedLine>();
			foreach (EDigitizedLine item in digiLines)
			{
				if (LineIsMyType(item))
				{
					l.Add(item);
				}
			}
			return l;
		}

		/// <summary>
		/// Gives flags in the clamped range iBeg to iEnd whose z equals the int.MinValue marker the
		/// z of the pipe point at the same index. Nothing happens when the pipe has no points or a
		/// different point count.
		/// </summary>
		void applyPipeDepthToInvalidDepths(List<EVector3D> points, double invalidValue, int iBeg, int iEnd)
		{
			EPipeLine pipe = GetPipe();
			if (pipe == null)
			{
				return;
			}

			List<EVector3D> pipePoints = pipe.m_vPoints_cm;
			if (pipePoints == null)
			{
				return;
			}

			if (pipePoints.Count != points.Count)
			{
				return;
			}

			if (iBeg < 0)
			{
				iBeg = 0;
			}
			if (iEnd > points.Count - 1)
			{
				iEnd = points.Count - 1;
			}

			for (int i = iBeg; i <= iEnd; i++)
			{
				if (points[i].z == -2147483648d)
				{
					points[i].z = pipePoints[i].z;
				}
			}
		}

		/// <summary>
		/// While a flag is being dragged no touch is reported. Snapped points outside the list, or
		/// Cover flags where the pipe is not covered, are not touchable.
		/// </summary>
		public override TouchedObject GetMouseTouchPoint(GLParameters glp)
		{
			if (m_nMouseStatus == 1)
			{
				return null;
			}
			int index;
			EVector3D point = m_polyline.snapMouse(glp, false, out index);
			if (point == null || index < 0 || index >= m_vPointList_cm.Count)
			{
				return null;
			}
			EPipeLine pipe = GetPipe();
			if (pipe == null)
			{
				return null;
			}
			if(m_type == EDigitizedLine.Types.Cover && pipe.m_PipeInformation != null)
			{
				if(0 <= index && index < pipe.m_PipeInformation.Length)
				{
					if(pipe.m_PipeInformation[index].m_sBurialStatus != "Covered")
					{
						return null;
					}
				}
			}
			return new TouchedObject(point, this, null);
		}

		/// <summary>
		/// Index of the flag being dragged, kept fixed from mouse down to mouse up.
		/// </summary>
		int m_nMoveIndex;
		/// <summary>
		/// Dirty flag of the moved point before the move, stored as dirty0 of the undo event.
		/// </summary>
		bool m_bMoveDirty0;

		/// <summary>
		/// Side saved for a mouse-picked trench range, used once OnMouseUp has both KPs.
		/// </summary>
		EFlagLine.SideOfPipe m_SideOfPipe;

		/// <summary>
		/// Starts a drag on the touched flag. The movement plane is vertical, through the pipe
		/// point, with a normal at right angles to the pipe normal. The start position and dirty
		/// state are saved for undo, and camera rotation is turned off so the drag does not turn
		/// the view.
		/// </summary>
		public override bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
		{
			if ((m_type != EDigitizedLine.Types.Pipe) && (m_nMouseStatus == 0))
			{
				EPipeLine pipe = GetPipe();
				if (pipe != null)
				{
					int i = m_polyline.m_nTouchedIndex;
					if (0 <= i && i < m_vPointList_cm.Count)
					{
						EVector3D point = pipe.m_vPoints_cm[i];
						EVector3D normal = pipe.getNormalAt(i);
						m_MovementPlane = new EPlane(point, new EVector3D(normal.y, -normal.x, 0));
						if (m_MovementPlane != null)
						{
							if (m_polyline.m_nTouchedIndex != -1)
							{
								m_MoveP0 = new EVector3D(m_vPointList_cm[m_polyline.m_nTouchedIndex]);
								m_bMoveDirty0 = m_vDirtyPointList[m_polyline.m_nTouchedIndex];
								m_nMouseStatus = 1;
								m_nMoveIndex = m_polyline.m_nTouchedIndex;
								Glp.Camera.m_bLeftMouseRotation = false;
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// While dragging, the mouse ray is cut with the movement plane and split into horizontal
		/// and vertical offsets from the pipe point. A move event with no button pressed ends the
		/// drag as a mouse-up.
		/// </summary>
		public override bool OnMouseMove(GLParameters glp, MouseEventArgs e)
		{
			bool bCatchEvent = false;
			if (m_nMouseStatus == 1)
			{
				if (e.Button == 0)
				{
					OnMouseUp(glp, e);
				}
				else if((m_MovementPlane != null)&& EPipeLine.CheckForPipeDongle())
				{
					//draw a vertical plane through the flag
					//compare flags with existing normal -> left = minus, right = plus
					EVector3D intersectionPoint = null;
					if (m_MovementPlane.RayIntersection3D(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, ref intersectionPoint))
					{
						int i = m_nMoveIndex;
						EVector3D normalDelta = intersectionPoint - m_MovementPlane.m_P;
						EVector3D up = new EVector3D(0, 0, 1);
						EVector3D horVec = up.cross(m_MovementPlane.m_N);
						double horDist = horVec.dot(normalDelta);
						double vertDist = up.dot(normalDelta);
						EPipeLine pipe = GetPipe();
						if (pipe != null)
						{
							double r = pipe.getPipeDiameterAt_cm(i) * 0.5;
							// Inner seabed flags cannot cross to the pipe's inside half. With
							// radius 40 cm, a left inner offset of -10 is clamped to -40 and a
							// right inner offset of 10 to 40.
							if (m_type == EDigitizedLine.Types.LeftSeabedInner && horDist > -r)
							{
                                horDist = -r;
							}
							if (m_type == EDigitizedLine.Types.RightSeabedInner && horDist < r)
							{
                                horDist = r;
							}
							intersectionPoint = horVec * horDist + up * vertDist + m_MovementPlane.m_P;
						}
                        intersectionPoint = fixFlagZ(intersectionPoint, i, m_type, m_vPointList_cm);
						m_vPointList_cm[i] = intersectionPoint;
						m_vDirtyPointList[i] = true;
                    }
				}
				bCatchEvent = true;
			}
			return bCatchEvent;
		}

		/// <summary>
		/// Fixes the position of the point so wont be more right/left than the r
		/// </summary>
		public static EVector3D fixPos(EVector3D p, EVector3D cen, EVector3D N, double pipeRadius_cm, double dist_m)
		{
			// The sign of dist_m picks the side. On the negative side a point closer than the
			// radius along N is replaced by cen minus radius times N, on the positive side by cen
			// plus radius times N, keeping z in both. Example: radius 40, dist_m -1 and dot -10
			// give a point at -40.
			double dot = N.dot(p - cen);
			if (dist_m < 0)
			{
				if (dot <= -pipeRadius_cm)
				{
					return p;
				}
				else
				{   // Create new point so that flag line wont move far away from pipeline. Would else move the intersection of plane and sphere
					EVector3D retp = cen + N * -pipeRadius_cm;
					retp.z = p.z;
					return retp;
				}
			}
			else
			{
				if (dot >= pipeRadius_cm)
				{
					return p;
				}
				else
				{        // Create new point so that flag line wont move far away from pipeline
					EVector3D retp = cen + N * pipeRadius_cm;
					retp.z = p.z;
					return retp;
				}
			}
		}

		/// <summary>
		/// Returns a copy of the position. When flying flags are allowed and Shift is not held, the
		/// z is kept; otherwise z snaps to the survey DTM in the type's geometry mode. If the DTM
		/// has no value there, the flag's current z at index is used.
		/// </summary>
		public static EVector3D fixFlagZ(EVector3D suggestedPosition, int index, EDigitizedLine.Types type, trackedList<EVector3D> vPointListCm)
		{
			EVector3D pos = new EVector3D(suggestedPosition);
			if (GlobalSingleton.DataModel.projectSettings.flagSettings.allowFlyingFlags && (0 == (Control.ModifierKeys & Keys.Shift)))
			{
				return pos;
			}
			BaseSurvey survey = GlobalSingleton.DataModel.GetSurvey();
			if (survey != null)
			{
				string seabedMode = GlobalSingleton.DataModel.TypeToGeometryMode(type);
				double z = survey.GetDTMZ(pos.x, pos.y, seabedMode);
				pos.z = z == -2147483648d ? vPointListCm[index].z : z;
			}
			return pos;
		}

		/// <summary>
		/// Moves one flag to a point clicked in a profile: the click is projected along the plane
		/// normal onto the flag's cross-section plane, kept outside the pipe radius on its side,
		/// and snapped in z. Cover flags are never moved this way. The old state is saved first so
		/// UpdatePoint can record the undo.
		/// </summary>
		public override void onProfileClickToMove(EProfile.profileDefinition profile, EVector3D p, EProfile.ElementInfo ei)
		{
			if(!EPipeLine.CheckForPipeDongle())
			{
				return;
			}
			if(m_type == EDigitizedLine.Types.Cover)
			{
				return;
			}
			if(ei == null)
			{
				return;
			}
			if(p == null)
			{
				return;
			}
			if(0 <= ei.index && ei.index < m_vPointList_cm.Count)
			{
				EPipeLine pipe = GetPipe();
				if(pipe == null)
				{
					return;
				}
				int i = ei.index;
				EVector3D normal = pipe.getNormalAt(i);
				EPlane plane = new EPlane(pipe.m_vPoints_cm[i],
										  new EVector3D(-normal.y, normal.x, 0));
				EVector3D intersection = new EVector3D();
				if(plane.RayIntersection3D(p, plane.m_N, ref intersection))
				{
					intersection = fixPos(intersection, plane.m_P, normal, pipe.getPipeDiameterAt_cm(ei.index) * 0.5, GetDistanceAt_m(ei.index));
					intersection = fixFlagZ(intersection, ei.index, m_type, m_vPointList_cm);
					m_MoveP0 = m_vPointList_cm[ei.index];
					m_bMoveDirty0 = m_vDirtyPointList[ei.index];
					m_vPointList_cm[ei.index] = intersection;
					m_vDirtyPointList[ei.index] = true;
					UpdatePoint(ei.index, true).dirty1 = true;
				}
			}
		}

		/// <summary>
		/// Ends a flag drag by restoring camera rotation and recording the move. Independently,
		/// during a trench range action, each click on the terrain adds a point and its KP; the
		/// second one runs the trench move between the two KPs and clears the action. Clicks with
		/// no terrain hit or no valid KP are ignored.
		/// </summary>
		public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
		{
			if (m_nMouseStatus != 0)
			{
				if (m_nMouseStatus == 1)
				{
					Glp.Camera.m_bLeftMouseRotation = true;
					m_MovementPlane = null;
					m_nMouseStatus = 0;
					UpdatePoint(m_nMoveIndex, true);
					GlobalSingleton.LogMessage("Flag moved");
				}
			}
			object action = Temp.get("FlagRangeAction", false);
			if(action != null && (RangeAction)action == RangeAction.TrenchRangeAction)
			{
				NMRunline RL = GetDataModel().GetKpProvider(null);
				if (RL == null)
				{
					return true;
				}
				if (Glp.m_TerrainIntersectionPoint == null)
				{
					return true;
				}
				EVector3D terrainIntersection_cm = new EVector3D(Glp.m_TerrainIntersectionPoint);
				double kp = RL.PositionToKp(new EVector2D(terrainIntersection_cm.x / 100, terrainIntersection_cm.y / 100));
				if(kp == 1e300)
				{
					return true;
				}
				m_vRangePoints.Add(terrainIntersection_cm);
				m_vRangeKps.Add(kp);
				if (m_vRangeKps.Count == 2)
				{
					// Then we have both start and end
					double startKP = m_vRangeKps[0];
					double endKP = m_vRangeKps[1];

					MoveFlagToTrench(m_SideOfPipe, startKP, endKP);
					GetDataModel().SetCursor(null);
					Temp.set("FlagRangeAction", null);
				}
			}
			return true;
		}

		/// <summary>
		/// Refreshes the polyline and recomputes the pipe information for indices i0 to i1. It does
		/// nothing without a parent pipe, without pipe information, or when the range goes outside
		/// it.
		/// </summary>
		public void UpdateRange(int i0, int i1)
		{
			EPipeLine pipeline = getParent<EPipeLine>();
			if (pipeline == null)
			{
				return;
			}

			if (pipeline.m_PipeInformation == null)
			{
				return;
			}

			if (i0 < 0)
			{
				return;
			}

			if (i1 >= m_pipe.m_PipeInformation.Length)
			{
				return;
			}

			m_polyline.UpdateRange(i0, i1);
			pipeline.CollectPipeInformation_index(i0, i1, true, true, true);
		}

		/// <summary>
		/// Refreshes one index and recomputes the pipe information there; the source and
		/// user-quality fields at that index decide the first two options. When asked, it records
		/// the move from m_MoveP0 to the current point as an undo event, labelled with the moved
		/// distance converted from centimetres to metres.
		/// </summary>
		FlagMovedEvent UpdatePoint(int i, bool registerUndoCommand)
		{
			EPipeLine p = getParent<EPipeLine>();
			if (p == null)
			{
				return null;
			}

			if (p.m_PipeInformation == null)
			{
				return null;
			}

			if (i < 0)
			{
				return null;
			}

			if (i >= m_pipe.m_PipeInformation.Length)
			{
				return null;
			}

			m_polyline.UpdateRange(i, i);
			bool bOnlyOurselves = p.m_PipeInformation[i].m_sBurialSource.ToLower() != "calc";
			bool bDiscardUserMovedFlags = p.m_PipeInformation[i].m_bUserQuality;
			p.CollectPipeInformation_index(i, i, !bDiscardUserMovedFlags, !bOnlyOurselves, true);
            if (registerUndoCommand)
			{
				EVector3D p1 = new EVector3D(m_vPointList_cm[i]);
				FlagMovedEvent ue = new FlagMovedEvent(this);
				ue.m_nIndex = i;
				ue.p0 = m_MoveP0;
				ue.dirty0 = m_bMoveDirty0;
				ue.p1 = p1;
				ue.dirty1 = m_vDirtyPointList[i];
				ue.info = GetLabel() + ", " + GlobalUnitScheme.GetXYValueText(m_MoveP0.Distance(p1) * 0.01, 2);
				GetDataModel().GetHistory().AddEvent(ue, false);
				return ue;
			}
			return null;
		}

		/// <summary>
		/// Undo record for a single flag move: the index plus position and dirty state before and
		/// after.
		/// </summary>
		private class FlagMovedEvent : UserEvent
		{
			public string info;
			public int m_nIndex;
			public EVector3D p0;
			public EVector3D p1;
			public bool dirty0;
			public bool dirty1;

			public FlagMovedEvent(Undoable u) : base(u)
			{ }

			public override string ToString()
			{
				string s = "Flag Moved";
				if (!string.IsNullOrEmpty(info))
				{
					s += ", " + info;
				}
				return s;
			}
		}

		/// <summary>
		/// A single move restores the old position and dirty state when the index still lies in
		/// both lists. A whole-line change replaces both lists with copies of the stored old state,
		/// and the polyline is pointed at the new list.
		/// </summary>
		public override void Undo(UserEvent ue)
		{
            ECrashLog.sLogMessage("FlagLine.Undo() 1");
			base.Undo(ue);
            ECrashLog.sLogMessage("FlagLine.Undo() 2");

			if (ue is FlagMovedEvent)
			{
				FlagMovedEvent me = (FlagMovedEvent)ue;
                ECrashLog.sLogMessage("FlagLine.Undo() 3");
				int i = me.m_nIndex;
                ECrashLog.sLogMessage("FlagLine.Undo() 4");
                if (i < 0 || i >= m_vPointList_cm.Count)
				{
					return;
				}
				if (i < 0 || i >= m_vDirtyPointList.Count)
				{
					return;
				}
				m_vPointList_cm[i] = me.p0;
                ECrashLog.sLogMessage("FlagLine.Undo() 5");
                m_vDirtyPointList[i] = me.dirty0;
                ECrashLog.sLogMessage("FlagLine.Undo() 6");
                UpdatePoint(i, false);
                ECrashLog.sLogMessage("FlagLine.Undo() 7");
            }
			if (ue is FlagLineChangedEvent)
			{
				FlagLineChangedEvent me = (FlagLineChangedEvent)ue;
				m_vPointList_cm = new trackedList<EVector3D>("flagline");
				m_vPointList_cm.AddRange(me.vOldPoints.Select(x => new EVector3D(x)));
				m_polyline.m_vPoints = m_vPointList_cm;
				m_vDirtyPointList = me.vOldDirty.Select(x => x).ToList();
				UpdateRange(0, (int)m_vPointList_cm.Count -1);
			}
		}

		/// <summary>
		/// Applies the stored after-state. It mirrors Undo, except that single moves are not
		/// bounds-checked.
		/// </summary>
		public override void Redo(UserEvent ue)
		{
			base.Redo(ue);
			if (ue is FlagMovedEvent)
			{
				FlagMovedEvent me = (FlagMovedEvent)ue;
				int i = me.m_nIndex;
				m_vPointList_cm[i] = me.p1;
				m_vDirtyPointList[i] = me.dirty1;
				UpdatePoint(i, false);
			}

			if (ue is FlagLineChangedEvent)
			{
				FlagLineChangedEvent me = (FlagLineChangedEvent)ue;
				m_vPointList_cm = new trackedList<EVector3D>("flagline");
				m_vPointList_cm.AddRange(me.vNewPoints.Select(x => new EVector3D(x)));
				m_polyline.m_vPoints = m_vPointList_cm;
				m_vDirtyPointList = me.vNewDirty.Select(x => x).ToList();
				UpdateRange(0, (int)m_vPointList_cm.Count -1);
			}
}

/// <summary>
/// Hands out the live point list, in centimetres, as the fly-through route.
/// </summary>
public override void GetFlyRoute(out List<EVector3D> vRoute, out string sName)
{
	vRoute = m_vPointList_cm;
	sName = EModel.Name;
}

/// <summary>
/// Lists the export columns this line offers, using the model's type and description tables by
/// index. Cover lines add status and cover-related columns, and other types add the KP column.
/// Columns based on the ROV track appear only when a valid provider exists. User-defined lines are
/// labelled by name instead of type.
/// </summary>
public override void GetDataTypes(AsciiExportForm.ExportTypes et)
{
	GetPipe();
	DataModel DM = GetDataModel();
	string[] t = DataModel.m_vTypes;
	string[] d = DataModel.m_vDescription;
	String linetype = lineType.ToString();
	if(m_type == EDigitizedLine.Types.UserDefined)
	{
		linetype = EModel.Name;
	}
	et.Add(t[0], d[0], linetype);
	et.Add(t[1], d[1], linetype);
	et.Add(t[2], d[2], linetype);
	et.Add(t[3], d[3], linetype);
	et.Add(t[4], d[4], linetype);

	et.Add(t[22], d[22], linetype);

	if (DM.GetRovInfoProvider() != null)
	{
		if (DM.GetRovInfoProvider().IsValid())
		{
			et.Add(t[32], d[32], linetype);
			et.Add(t[33], d[33], linetype);
		}
	}

	et.Add(t[43], d[43], linetype);

	if (lineType == EDigitizedLine.Types.Cover)
	{
		et.Add(t[6], d[6], linetype);
		et.Add(t[49], d[49], linetype);
		et.Add(t[50], d[50], linetype);
		et.Add(t[7], d[7], linetype);
		if (DM.GetSurvey() != null)
		{
			et.Add(t[8], d[8], linetype);
		}
        et.Add(t[72], d[72], linetype);
        et.Add(t[80], d[80], linetype);
        et.Add(t[81], d[81], linetype);
		et.Add(t[103], d[103], linetype);
	}
	else
	{
		et.Add(t[5], d[5], linetype);
	}
}

/// <summary>
/// Writes one export column. The range is the whole line, or up to index Antal when Antal is
/// positive and smaller, or the KP range when start and end differ. The column type is the second
/// part of DataType split on the separator, and every stepsize-th index is written.
/// </summary>
public override void GetDataOfType(ColumnData cd, int Antal)
{
	var us = cd.us ?? GlobalUnitScheme.instance;
	int stepsize = cd.nStepSize;
	List<double> kpList = GetvKpList();
	EPipeLine pipeLine = GetPipe();
	EPipeLine.PipeInformation[] tProfile = pipeLine.m_PipeInformation;
	bool desc = pipeLine.IsRovAscending();
	int nBeg = 0;
	int nEnd = m_vPointList_cm.Count - 1;
	if ((Antal > 0) && (Antal < nEnd))
	{
		nEnd = Antal;
	}
	if (cd.dStartKP != cd.dEndKP)
	{
		pipeLine.CalculateIndexRange(cd.dStartKP, cd.dEndKP, out nBeg, out nEnd, false);
	}
	string[] vType = cd.DataType.Split(new string[] { cd.sSep }, StringSplitOptions.RemoveEmptyEntries);
	if (vType.Length < 2)
	{
		return;
	}
	string Type = vType[1];
	string[] t = DataModel.m_vTypes;
	cd.InitProgress((nEnd - nBeg + 1) / stepsize);
	if (Type == t[0]) //Easting
	{
		for (int i = nBeg; i <= nEnd; i += stepsize)
		{
			cd.AddData(us.GetXYValue(m_vPointList_cm[i].x / 100));
		}
	}
	else if (Type == t[1]) //Northing
	{
		for (int i = nBeg; i <= nEnd; i += stepsize)
		{
			cd.AddData(us.GetXYValue(m_vPointList_cm[i].y / 100));
		}
	}
	else if (Type == t[2] || Type == t[103])//Z [Re] 
	{
		for (int i = nBeg; i <= nEnd; i += stepsize)
		{
			double result = us.GetZValue(m_vPointList_cm[i].z / 100);

			if (Type == t[103])
			{
				if(tProfile[i].m_sQuality == "NA")
				{
					result = 0;
				}
				if (tProfile[i].m_sBurialStatus != "Covered")
				{
					result = 0;
				}
			}

			cd.AddData(result);
		}
	}
	else if (Type == t[4]) //sqAbsolute
	{
		EVector3D normal = null;
		List<EVector3D> vPipepoints = pipeLine.m_vPoints_cm;
		for (int i = nBeg; i <= nEnd; i += stepsize)
		{
			normal = pipeLine.getNormalAt(i);
			// The pipe-minus-flag projection is negated when written, giving the flag's offset
			// along the normal: a flag 150 cm out gives -1.5, written as 1.5 m after
			// TransformDeltaX.
			double distance = (vPipepoints[i] - m_vPointList_cm[i]).dot(normal) / 100; //Negative to align with PipeLine
			EPipeLine.TransformDeltaX(cd, desc, ref distance);
			cd.AddData(us.GetXYValue(-distance));
		}
	}
	else if (Type == t[5]) //kp
	{
		for (int i = nBeg; i <= nEnd; i += stepsize)
		{
			double kp = kpList[i];
			kp *= us.GetKPUnitScale();
			cd.AddData(kp);
		}
	}
	else if (Type == t[6] || Type == t[49])//ztop "Top Of Pipe"
	{
		for (int i = nBeg; i <= nEnd; i += stepsize)
		{
			double result = 0;
			if (tProfile != null && (tProfile[i].m_sQuality != "NA" || Type != t[49]))
			{
				// Covered records export the flag z; others export the pipe's top. For t[49],
				// records of quality "NA" give 0.
				result = tProfile[i].m_sBurialStatus == "Covered" ? m_vPointList_cm[i].z / 100 : tProfile[i].m_dTopOfPipe_cm / 100;
			}
			cd.AddData(us.GetZValue(result));
		}
	}
	else if (Type == t[7] || Type == t[72])//Status
	{
		for (int i = nBeg; i <= nEnd; i += stepsize)
		{
			string result = "?";

			if (tProfile != null)
			{
				result = tProfile[i].m_sBurialStatus == "Covered" ? "C" : "P";
				if (Type == t[7])
				{
					if (tProfile[i].m_sQuality == "NA")
					{
						result = "p";
					}
				}
			}
			cd.AddData(result);
		}
	}
    else if(Type == t[80])//Source
    {
        for (int i = nBeg; i <= nEnd; i += stepsize)
        {
            string result = "?";
            if (tProfile != null)
            {
                result = tProfile[i].m_sQuality == "OK" ? "P" : "C";
            }
            cd.AddData(result);
        }
    }
    else if (Type == t[81])//Depth
    {
        for (int i = nBeg; i <= nEnd; i += stepsize)
        {
            double result = 0;
            if (tProfile != null)
            {
                result = tProfile[i].m_sQuality == "NA" ? m_vPointList_cm[i].z / 100 : tProfile[i].m_dTopOfPipe_cm / 100;
            }
            cd.AddData(us.GetZValue(result));
        }
    }
    else if (Type == t[8])//Absolute
	{
		for (int i = nBeg; i <= nEnd; i += stepsize) //Flags don't need status
		{
			double result = 0;
			if (tProfile != null)
			{
				if (tProfile[i].m_sBurialStatus == "Freespan")
				{
					double pipeThickness = pipeLine.getPipeDiameterAt_cm(i);
					// Only for free spans: the inner average seabed minus the top of pipe plus one
					// diameter, in metres and clamped at 0.
					result = (tProfile[i].m_dInnerAverage_cm - (tProfile[i].m_dTopOfPipe_cm + pipeThickness)) / 100;
					if (result < 0)
					{
						result = 0;
					}
				}
			}
			cd.AddData(us.GetZValue(result));
		}
	}
	else if (Type == t[3] || Type == t[22] || Type == t[50])//Flag Absolute "Depth to Seabed"
	{
		for (int i = nBeg; i <= nEnd; i += stepsize)
		{
			double result = 0;
			if (tProfile != null && tProfile[i].m_sQuality != "NA")
			{
				if (!(m_type == EDigitizedLine.Types.Cover && tProfile[i].m_sBurialStatus != "Covered"))
				{
					// Top of pipe minus flag z in metres: a top at -1000 cm and a flag at -900 cm
					// give -1.0. For Cover this is clamped to 0 in the seabed-depth columns; other
					// types flip the sign there, giving 1.0.
					result = (tProfile[i].m_dTopOfPipe_cm - m_vPointList_cm[i].z) / 100;
					if (m_type == EDigitizedLine.Types.Cover)//Top of pipe
					{
						if ((Type == t[50] || Type == t[22]) && result < 0) // depth to seabed + Absolute depth
						{
							result = 0;
						}
					}
					else//Left
					{
						if (Type == t[50] || Type == t[22]) // Flag depth to seabed flipped
						{
							result *= -1;
						}
					}
				}
			}
			cd.AddData(us.GetZValue(result));
		}
	}
    else if (Type == t[32] || Type == t[43])//Rover Vertical 
    {
        for (int i = nBeg; i <= nEnd; i += stepsize)
        {
            double result = 0;
            TrackRecord tr = GetTrackRecord(i);
            if (tr != null)
            {
                // Vertical distance from the track record to the flag in metres, negated for
                // t[43]. Uncovered Cover records give 0.
                result = (tr.z - (m_vPointList_cm[i].z)) / 100;
                if (Type == t[43])
                {
                    result *= -1;
                }
            }
            if (m_type == EDigitizedLine.Types.Cover && GetPipe().m_PipeInformation[i].m_sBurialStatus != "Covered")
            {
                result = 0;
            }
            cd.AddData(us.GetZValue(result));
        }
    }
    else if(Type == t[33])//Rover Horizontal 
	{
		for (int i = nBeg; i <= nEnd; i += stepsize)
		{
			double result = 0;
			TrackRecord tr = GetTrackRecord(i);
			if (tr != null)
			{
				// Horizontal offset from the track record to the flag along the pipe normal, in
				// metres and negated on output like the absolute offset column.
				result = (tr - m_vPointList_cm[i]).dot(GetPipe().getNormalAt(i)) / 100;
			}
			EPipeLine.TransformDeltaX(cd, desc, ref result);
			if (m_type == EDigitizedLine.Types.Cover && GetPipe().m_PipeInformation[i].m_sBurialStatus != "Covered")
			{
				result = 0;
			}
			cd.AddData(us.GetXYValue(-result));
		}
	}
}

TrackRecord GetTrackRecord(int i)
{
	return m_pipe.GetTrackRecord(i);
}

		/// <summary>
		/// Column types containing "depth", in any case, report the geometry mode the pipe uses for
		/// each of the five seabed and cover line types; any other type falls back to the base
		/// class.
		/// </summary>
		public override ExtraInfo GetExtraInfoForType(ColumnData cd)
		{
			string s = cd.DataType;

			ExtraInfo ei = new ExtraInfo();

			if (s.ToLower().Contains("depth"))
		{
			ei.m_sType = "Flag Depth";
			ei.m_vInfo.Add(EDigitizedLine.Types.LeftSeabedInner.ToString() + ": " + m_pipe.exportParameters.leftInnerGeometryMode);
			ei.m_vInfo.Add(EDigitizedLine.Types.RightSeabedInner.ToString() + ": " + m_pipe.exportParameters.rightInnerGeometryMode);
			ei.m_vInfo.Add(EDigitizedLine.Types.LeftSeabedOuter.ToString() + ": " + m_pipe.exportParameters.leftOuterGeometryMode);
			ei.m_vInfo.Add(EDigitizedLine.Types.RightSeabedOuter.ToString() + ": " + m_pipe.exportParameters.rightOuterGeometryMode);
			ei.m_vInfo.Add(EDigitizedLine.Types.Cover.ToString() + ": " + m_pipe.exportParameters.coverGeometryMode);
		}

			if (ei.m_vInfo.Count == 0)
			{
				return base.GetExtraInfoForType(cd);
			}

			return ei;
		}

		/// <summary>
		/// Level adjustment works directly on the flag positions in centimetres.
		/// </summary>
		public override bool LevelAdjust(ENMSelectable.LevelAdjuster.Adjuster Adjuster)
		{
			return Adjuster.Adjust(m_vPointList_cm);
		}

		private delegate void cmd_FindZCompleted_delegate(Command cmd, object obj);

	}
}
