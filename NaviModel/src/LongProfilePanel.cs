/*
 * Plots pipe-related data in a Windows Forms control, with KP on the horizontal axis and elevation
 * on the vertical axis, and handles pan, zoom and pipetracker editing input. OnPaint fills the
 * shared m_Lpd view state (size, graphics, vertical centre) and DrawItems then paints the layers
 * in order, each later layer over the earlier ones. Every polyline goes through GetPointLine and
 * getPixelPosition, which turn KP and cm elevations into pixels through m_Lpd and, when
 * m_bPipeDatum is set, make heights relative to the pipe bottom. Mouse, wheel and key handlers
 * change the centre and scales in m_Lpd and call updateCamera to push them to the 3D camera when
 * following is on. Notify with ViewUpdate compares a snapshot of view values and invalidates only
 * when something changed.
 */
#region Using

using Alvetro.Common.MGeometry;
using static SelroNor.EDockForm;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Event;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Utils;
#endregion
namespace NaviModel
{
	/// <summary>
	/// Listens for the active event collection so NewActiveChild can swap the collection that
	/// DrawEvents reads.
	/// </summary>
	public class LongProfilePanel : UserControl, ProjectTree.EventManager.IActiveEventCollectionListner
	{
		/// <summary>
		/// Per-paint bundle of the first loaded pipe and the pipetracker manager; OnPaint builds a
		/// new one for each paint and hands it to every draw method.
		/// </summary>
		private class drawParams
		{
			public EPipeLine pipe;
			public PipetrackerManager ptm;
		}

		/// <summary>
		/// Chooses what Zoom fits the view to: the loaded pipe's KP and elevation span, or all
		/// pipetracker records.
		/// </summary>
		public enum ZoomMode
		{
			AllPipe,
			AllPipetracker
		}

		/// <summary>
		/// Shared view state: pixel size, centre, scales, font and graphics. Every draw and
		/// conversion method reads it; OnPaint, zoom, pan and camera notifications write it.
		/// </summary>
		public readonly LongProfileWindow.DrawParameters m_Lpd = new LongProfileWindow.DrawParameters();

		/// <summary>
		/// True from a middle-button press until its release; while set, OnMouseMove pans instead
		/// of publishing the mouse cursor.
		/// </summary>
		private bool m_Pan;

		/// <summary>
		/// Press position and view centre captured at the middle-button press, so each move offsets
		/// from the start of the drag rather than adding up small steps.
		/// </summary>
		private Point m_MouseDown_px;

		private double downCenterx;

		private double downCentery_cm;

		private readonly TickedAxis m_TickedAxisX = new TickedAxis();

		private readonly TickedAxis m_TickedAxisY = new TickedAxis();

		/// <summary>
		/// Forces an Invalidate on the next ViewUpdate even when the snapshot is unchanged; camera
		/// notifications set it and Notify clears it after invalidating.
		/// </summary>
		public bool m_bDirty = true;

		/// <summary>
		/// Holds the values of the previous ViewUpdate so Notify can tell whether any view value
		/// changed.
		/// </summary>
		private DirtyCheck dirtyCheck = new DirtyCheck();

		/// <summary>
		/// Only the first entry is drawn, used as the height datum and used to pick the vertical
		/// centre.
		/// </summary>
		private List<EPipeLine> m_vPipes = new List<EPipeLine>();

		/// <summary>
		/// Cache of digitized lines, filtered by the current toggles; DrawDigitizedLine replaces it
		/// when re-querying.
		/// </summary>
		private List<EDigitizedLine> m_DigitizedLines = new List<EDigitizedLine>();

		public bool m_bDrawgridLines = true;

		/// <summary>
		/// Visibility filters keyed by name; lineEnabled looks lines up by enum or flag-line model
		/// name, DrawEvents looks events up by model name.
		/// </summary>
		public shownlib showlines = new shownlib();

		public shownlib showevents = new shownlib();

		public bool m_bDrawground = true;

		public bool m_bShowNaPipe = true;

		/// <summary>
		/// When set, heights are drawn relative to the pipe bottom (centre z minus half the
		/// diameter) and OnPaint puts the vertical centre at 0.
		/// </summary>
		public bool m_bPipeDatum;

		/// <summary>
		/// Compared with the current time in DrawDigitizedLine to decide whether to re-query the
		/// digitized lines.
		/// </summary>
		private DateTime m_LastDigiCheck = DateTime.Now;

		private Event.EventCollection evCollection;

		/// <summary>
		/// Lets DrawEvents register as listener and fetch the active collection only once, even
		/// when no collection exists yet.
		/// </summary>
		private bool bCheckForEventCollection = true;

		/// <summary>
		/// Last mouse position in pixels while the pipetracker is being edited; centre of the 42 px
		/// edit circle and of the click selection.
		/// </summary>
		private Point _InvalidationPoint = new Point(0, 0);

		private IContainer components;

		/// <summary>
		/// When true, flag lines pass through RemoveDublicateYValues before drawing.
		/// </summary>
		private static bool bTest = true;

		/// <summary>
		/// Looked up from the data model on each access and may be null, so callers copy it to a
		/// local and test it.
		/// </summary>
		private PipetrackerManager _pipManager => GlobalSingleton.DataModel.getSelectable<PipetrackerManager>();

		/// <summary>
		/// The control paints itself opaque and double-buffered, so OnPaint must cover the whole
		/// client area; DrawItems does that with the background and bottom-strip fills.
		/// ResizeRedraw repaints on every resize.
		/// </summary>
		public LongProfilePanel()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, value: true);
		}

		/// <summary>
		/// Clears both visibility filters and the cached lines; with the pipe list empty, later
		/// paints have no pipe and no pipe datum.
		/// </summary>
		public void Reset()
		{
			showlines.reset();
			showevents.reset();
			m_DigitizedLines.Clear();
			m_vPipes.Clear();
		}

		/// <summary>
		/// Replaces any earlier pipes, so the panel always holds at most this one pipe after the
		/// call.
		/// </summary>
		public void LoadPipes(EPipeLine pipe)
		{
			m_vPipes = new List<EPipeLine>
			{
				pipe
			};
		}

		/// <summary>
		/// Skips painting until a data model exists. Sets up m_Lpd for this paint, chooses the
		/// vertical centre, then draws all layers through DrawItems.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (GlobalSingleton.DataModel == null)
			{
				return;
			}
			Graphics graphics = e.Graphics;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			LongProfilePanel.drawParams drawParams = new LongProfilePanel.drawParams();
			m_Lpd.w_px = ClientRectangle.Width;
			// The bottom 20 px are kept for the KP labels, so h_px is the plot height and every
			// layer is drawn above it.
			m_Lpd.h_px = ClientRectangle.Height - 20;
			m_Lpd.g = graphics;
			drawParams.pipe = m_vPipes.FirstOrDefault();
			// In pipe-datum mode the pipe bottom is height 0, so the view centres on it; otherwise
			// the centre follows the elevation at the centre KP.
			if (m_bPipeDatum && drawParams.pipe != null)
			{
				m_Lpd.m_dCenterY_m = 0.0;
			}
			else
			{
				double convenientZForKP_m = getConvenientZForKP_m(m_Lpd.m_dCenterX_Kp);
				// 1E+300 means no elevation was found; the previous vertical centre is then kept.
				if (convenientZForKP_m != 1E+300)
				{
					m_Lpd.m_dCenterY_m = convenientZForKP_m;
				}
			}
			// The label font is created once and reused by every later paint.
			if (m_Lpd.f == null)
			{
				Font font = EUtil.newFont("verdana", 8f);
				m_Lpd.f = font;
			}
			drawParams.ptm = _pipManager;
			DrawItems(graphics, drawParams);
		}

		/// <summary>
		/// Later layers paint over earlier ones. The ground hatch comes after the cursors, the
		/// bottom strip fill covers anything drawn below h_px, and the axis labels, scale text and
		/// edit circle go last so nothing covers them. DrawFlagLines hands back the inner average
		/// line, which DrawGround uses as the ground.
		/// </summary>
		private void DrawItems(Graphics g, LongProfilePanel.drawParams dp)
		{
			g.FillRectangle(new SolidBrush(AlvetroThemeColors.GraphBackground), 0, 0, m_Lpd.w_px, m_Lpd.h_px);
			DrawPipe(g, dp);
			DrawFlagLines(g, dp, out var ground);
			DrawRov(g, dp);
			DrawEvents(g, dp);
			DrawDigitizedLine(g, dp);
			DrawPipeTracker(g, dp);
			DrawTarget(g, GlobalSingleton.DataModel.m_dCameraTargetKp, 0, m_Lpd.h_px, GlobalSingleton.getTargetCursorColor());
			DrawTarget(g, GlobalSingleton.DataModel.m_dMouseMoveKp, 0, m_Lpd.h_px, GlobalSingleton.getMouseCursorColor());
			DrawTarget(g, GlobalSingleton.DataModel.m_dVideoCursorKp, 0, m_Lpd.h_px, Color.Orange);
			DrawGround(g, ground, m_Lpd.h_px, dp.pipe);
			g.FillRectangle(new SolidBrush(SystemColors.Control), 0, m_Lpd.h_px, m_Lpd.w_px, 20);
			DrawGridLines(g);
			DrawScaleFactor(g);
			DrawInvalidateCircle(g, dp);
		}

		/// <summary>
		/// Draws only while the cursor is inside the panel and the pipetracker is being edited: a 4
		/// px black ring under a 2 px ring in the edit colour. The 42 px radius matches the
		/// squared-distance limit 1764 (42 × 42) used by doMouseClickEdit and vInside.
		/// </summary>
		private void DrawInvalidateCircle(Graphics g, LongProfilePanel.drawParams dp)
		{
			PipetrackerManager ptm = dp.ptm;
			if (base.ClientRectangle.Contains(PointToClient(Control.MousePosition)) && ptm != null && ptm.isEditing())
			{
				Pen blackPen = new Pen(Color.Black, 4f);
				g.DrawEllipse(blackPen, _InvalidationPoint.X - 42, _InvalidationPoint.Y - 42, 84, 84);
				Pen editPen = new Pen(ptm.getEditColor(), 2f);
				g.DrawEllipse(editPen, _InvalidationPoint.X - 42, _InvalidationPoint.Y - 42, 84, 84);
			}
		}

		/// <summary>
		/// Clears the shared touch info so other views stop showing this panel's cursor, and
		/// repaints.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			MouseTouchInfo.SetTouchNothing();
			Invalidate();
		}

		/// <summary>
		/// Builds a ground line from the survey DTM when no inner average flag line is available.
		/// Positions come from the KP provider in metres and are scaled by 100 to cm for the
		/// survey; GetDTMZ fills in their z, which is then read back from the same list.
		/// </summary>
		private void GetGroundFromDTM(out Point[] vGround, EPipeLine pipe)
		{
			NMRunline kpProvider = GlobalSingleton.DataModel.GetKpProvider();
			BaseSurvey survey = GlobalSingleton.DataModel.GetSurvey();
			double dKpMinX = m_Lpd.m_dKpMinX;
			double dKpMaxX = m_Lpd.m_dKpMaxX;
			// Returns null without a KP provider, a survey or a view width; a zero-width view
			// would also give kpStep 0 and a loop that never advances.
			if (kpProvider == null || survey == null || dKpMinX == dKpMaxX)
			{
				vGround = null;
				return;
			}
			// Samples the view at 1/1000 of its KP width, so about a thousand points. stepCm is the
			// same step in cm (1 KP is 100000 cm) and is never below the survey cell size. A 2 KP
			// wide view gives a 0.002 KP step and stepCm = 200 cm.
			double kpStep = Math.Abs(dKpMaxX - dKpMinX) / 1000.0;
			int stepCm = (int)(kpStep * 100000.0);
			int cellsize = survey.GetCellsize();
			if (stepCm < cellsize)
			{
				stepCm = cellsize;
			}
			List<double> kps = new List<double>();
			List<EVector3D> positions = new List<EVector3D>();
			// KPs with no position are dropped from both lists together, so kps[i] and
			// positions[i] stay matched by index.
			for (double kp = dKpMinX; kp <= dKpMaxX; kp += kpStep)
			{
				EVector3D angle_deg;
				EVector3D eVector3D = kpProvider.kpToPosition(kp, out angle_deg);
				if (eVector3D != null)
				{
					kps.Add(kp);
					positions.Add(eVector3D * 100.0);
				}
			}
			survey.GetDTMZ(positions, stepCm, null);
			List<Point> groundPoints = new List<Point>();
			for (int i = 0; i < positions.Count; i++)
			{
				double z = positions[i].z;
				// Points whose z equals int.MinValue are skipped; z is in cm and is converted to
				// metres for getPixelPosition.
				if (z != -2147483648.0)
				{
					double dz_meter = z * 0.01;
					getPixelPosition(kps[i], dz_meter, pipe, out var dx_px, out var dy_px);
					int x = (int)dx_px;
					int y = (int)dy_px;
					groundPoints.Add(new Point(x, y));
				}
			}
			vGround = groundPoints.ToArray();
		}

		/// <summary>
		/// Draws the filtered line of each PipeTrackerRange in FilterColor, then the raw draw
		/// ranges coloured by quality. Each part is drawn only when both the manager flag and the
		/// matching line toggle are on.
		/// </summary>
		private void DrawPipeTracker(Graphics g, LongProfilePanel.drawParams dp)
		{
			EPipeLine pipe = dp.pipe;
			PipetrackerManager ptm = dp.ptm;
			if (ptm == null)
			{
				return;
			}
			if (ptm.m_bDrawFiltered && lineEnabled(LongProfileWindow.ExtraLines.PipetrackerFiltered))
			{
				List<ENMSelectable> list = ptm.wGetChildsOfType(typeof(PipeTrackerRange));
				Pen filterPen = new Pen(ptm.FilterColor, 2f);
				foreach (PipeTrackerRange item in list)
				{
					List<int> filteredIndexes;
					List<Point> filteredPoints = GetPointLine(pipe, item.filteredLine.m_PolyLine.m_vPoints, item.filteredLine.m_vKp, m_Lpd.m_dKpMinX, m_Lpd.m_dKpMaxX, out filteredIndexes);
					// DrawLines needs at least two points.
					if (filteredPoints.Count >= 2)
					{
						try
						{
							g.DrawLines(filterPen, filteredPoints.ToArray());
						}
						catch (Exception)
						{
						}
					}
				}
			}
			if (!ptm.m_bDrawRaw || !lineEnabled(LongProfileWindow.ExtraLines.Pipetracker))
			{
				return;
			}
			Pen goodPen = new Pen(ptm.colorGood, 2f);
			Pen badPen = new Pen(ptm.colorBad, 2f);
			// GetPointLine thins points, so rawIndexes maps each kept point back to its source
			// index and quality.
			foreach (PipContainer drawRange in ptm.drawRanges)
			{
				List<int> rawIndexes;
				List<Point> rawPoints = GetPointLine(pipe, drawRange.m_vPoints, drawRange.m_vKp, m_Lpd.m_dKpMinX, m_Lpd.m_dKpMaxX, out rawIndexes);
				// An exception in one range stops the rest of that range only; the other ranges
				// are still drawn.
				try
				{
					for (int i = 1; i < rawPoints.Count; i++)
					{
						// A quality of at least 16 uses the good colour. When the two ends of a
						// segment differ, a gradient pen blends from the start colour to the end
						// colour.
						Pen startPen = ((drawRange.m_vQuality[rawIndexes[i - 1]] >= 16.0) ? goodPen : badPen);
						Pen segmentPen = ((drawRange.m_vQuality[rawIndexes[i]] >= 16.0) ? goodPen : badPen);
						if (startPen.Color != segmentPen.Color)
						{
							segmentPen = new Pen(new LinearGradientBrush(rawPoints[i - 1], rawPoints[i], startPen.Color, segmentPen.Color), 2f);
						}
						g.DrawLine(segmentPen, rawPoints[i - 1], rawPoints[i]);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Pipe-type digitized lines need the DigitizedPipe toggle, all others need DigitizedLines.
		/// The list is re-queried with the current toggles when more than a second has passed since
		/// m_LastDigiCheck.
		/// </summary>
		private void DrawDigitizedLine(Graphics g, LongProfilePanel.drawParams dp)
		{
			bool pipeon = lineEnabled(LongProfileWindow.ExtraLines.DigitizedPipe);
			bool lineon = lineEnabled(LongProfileWindow.ExtraLines.DigitizedLines);
			if (!pipeon && !lineon)
			{
				return;
			}
			EPipeLine pipe = dp.pipe;
			if ((DateTime.Now - m_LastDigiCheck).TotalMilliseconds > 1000.0)
			{
				m_DigitizedLines = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().Where((EDigitizedLine x) => (x.m_type == EDigitizedLine.Types.Pipe && pipeon) || (x.m_type != EDigitizedLine.Types.Pipe && lineon)).ToList();
			}
			if (m_DigitizedLines.Count == 0)
			{
				return;
			}
			for (int i = 0; i < m_DigitizedLines.Count; i++)
			{
				Color color = m_DigitizedLines[i].color;
				List<int> vIndexes;
				List<Point> pointLine = GetPointLine(pipe, m_DigitizedLines[i].m_vPointList_cm, m_DigitizedLines[i].m_vKP, m_Lpd.m_dKpMinX, m_Lpd.m_dKpMaxX, out vIndexes);
				if (pointLine.Count <= 1)
				{
					continue;
				}
				Pen pen = new Pen(color, 2f);
				try
				{
					g.DrawLines(pen, pointLine.ToArray());
				}
				catch (Exception arg)
				{
					// A drawing failure is written to the crash log and the next line is still
					// drawn.
					ECrashLog.writeLogLine(arg.Message);
				}
			}
		}

		/// <summary>
		/// Shows the vertical exaggeration: vertical px per metre over horizontal px per metre (px
		/// per KP / 1000). With 5 px/m and 500 px/KP it is 1000 × 5 / 500 = 10, shown as "1:10".
		/// Decimals: 0 from 2 up, 1 in [1, 2), 2 in [0.1, 1), 5 below 0.1. The text is drawn in
		/// yellow at the top edge, starting at the horizontal centre pixel.
		/// </summary>
		private void DrawScaleFactor(Graphics g)
		{
			Font f = EUtil.newFont("tahoma", 15f);
			double exaggeration = 1000.0 * m_Lpd.m_dPxperMeter / m_Lpd.m_dPxperKp;
			StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Center;
			int decimals = 0;
			if (exaggeration < 2.0)
			{
				decimals = 1;
			}
			if (exaggeration < 1.0)
			{
				decimals = 2;
			}
			if (exaggeration < 0.1)
			{
				decimals = 5;
			}
			string label = exaggeration.ToString("F" + decimals, CultureInfo.InvariantCulture);
			g.DrawString("1:" + label, f, Brushes.Yellow, (int)Math.Round(m_Lpd.m_dCenterX_px), 0f);
		}

		/// <summary>
		/// Uses the given ground line, else the DTM. The polygon drops from the last point to y1,
		/// goes back under the first point and closes there. With ground (10,50),(200,80) and y1 =
		/// 300 it is (10,50),(200,80),(200,300),(10,300),(10,50). The hatch has a transparent
		/// background, so layers below stay visible.
		/// </summary>
		private void DrawGround(Graphics g, Point[] vGround, int y1, EPipeLine pipe)
		{
			if (!m_bDrawground)
			{
				return;
			}
			if (vGround == null || vGround.Length == 0)
			{
				GetGroundFromDTM(out vGround, pipe);
			}
			if (vGround == null || vGround.Length == 0)
			{
				return;
			}
			Point belowLast = new Point(vGround[vGround.Length - 1].X, y1);
			Point belowFirst = new Point(vGround[0].X, y1);
			Point firstPoint = vGround[0];
			Point[] polygon = new Point[vGround.Length + 3];
			vGround.CopyTo(polygon, 0);
			polygon[vGround.Length] = belowLast;
			polygon[vGround.Length + 1] = belowFirst;
			polygon[vGround.Length + 2] = firstPoint;
			HatchBrush brush = new HatchBrush(HatchStyle.Percent30, Color.SandyBrown, Color.Transparent);
			try
			{
				g.FillPolygon(brush, polygon);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Called after the bottom strip is filled, so the KP labels placed in that strip remain
		/// visible.
		/// </summary>
		private void DrawGridLines(Graphics g)
		{
			XAxisLines(g);
			YAxisLines(g);
		}

		/// <summary>
		/// Listener callback; the next paint draws events from the new collection.
		/// </summary>
		public void NewActiveChild(Event.EventCollection newCollection)
		{
			evCollection = newCollection;
		}

		/// <summary>
		/// The first call registers this panel as listener and takes the active collection, once
		/// only. Events whose model name is hidden, that have no parent, or whose KP lies outside
		/// the view are skipped. Each event becomes a 10 px circle in its symbol colour.
		/// </summary>
		private void DrawEvents(Graphics g, LongProfilePanel.drawParams dp)
		{
			EPipeLine pipe = dp.pipe;
			if (evCollection == null && bCheckForEventCollection)
			{
				ProjectTree.EventManager.AddActiveChildListner(this);
				evCollection = ProjectTree.EventManager.ActiveChild;
				bCheckForEventCollection = false;
			}
			if (evCollection == null)
			{
				return;
			}
			foreach (Event.Event @event in evCollection.GetEvents())
			{
				if (!showevents.enabled(@event.EModel.Name) || @event.m_Parent == null)
				{
					continue;
				}
				// The event location is in metres and GetKp takes cm, hence the factor 100.
				double kp = GlobalSingleton.DataModel.GetKp(@event.Location_m.x * 100.0, @event.Location_m.y * 100.0);
				if (!(kp < m_Lpd.m_dKpMinX) && !(kp > m_Lpd.m_dKpMaxX))
				{
					int x = (int)(float)m_Lpd.Kp2Px(kp);
					double eventZ = @event.Location_m.z;
					// Pipe-datum height uses the pipe point at or after the event KP, not an
					// interpolation. For pipe KPs [0, 1, 2] and KP 1.5, BinarySearch returns the
					// complement of 2, giving index 2. Both clamps keep the index inside both pipe
					// lists.
					if (m_bPipeDatum && pipe != null)
					{
						int pipeIndex = pipe.m_vKPList.BinarySearch(kp);
						if (pipeIndex < 0)
						{
							pipeIndex = ~pipeIndex;
						}
						pipeIndex = Math.Min(pipeIndex, pipe.m_vKPList.Count - 1);
						pipeIndex = Math.Min(pipeIndex, pipe.m_vPoints_cm.Count - 1);
						eventZ -= (pipe.m_vPoints_cm[pipeIndex].z - pipe.getPipeDiameterAt_cm(pipeIndex) / 2.0) * 0.01;
					}
					int y = (int)(float)m_Lpd.Meter2Px(eventZ);
					Pen pen = new Pen(@event.m_EventGui.SymbolColor, 2f);
					try
					{
						g.DrawEllipse(pen, x - 5, y - 5, 10, 10);
					}
					catch (OverflowException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Draws a full-height vertical line at the KP, only when the KP lies inside the view; used
		/// for the camera target, mouse and video cursors.
		/// </summary>
		private void DrawTarget(Graphics g, double dKp, int y0, int y1, Color col)
		{
			if (!(dKp < m_Lpd.m_dKpMinX) && !(dKp > m_Lpd.m_dKpMaxX))
			{
				int x = (int)(float)m_Lpd.Kp2Px(dKp);
				Pen pen = new Pen(col, 2f);
				try
				{
					g.DrawLine(pen, x, y0, x, y1);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// With no pipe nothing is drawn and ground is empty. Otherwise draws the flag lines and
		/// cover, draws the inner and outer averages, and returns the inner average as ground
		/// (empty when there is no inner pair).
		/// </summary>
		private void DrawFlagLines(Graphics g, LongProfilePanel.drawParams dp, out Point[] ground)
		{
			EPipeLine pipe = dp.pipe;
			EFlagLine innerLeft = null;
			EFlagLine innerRight = null;
			EFlagLine outerLeft = null;
			EFlagLine outerRight = null;
			EFlagLine cover = null;
			ground = new Point[0];
			if (pipe != null)
			{
				DrawFlagLines(pipe, ref innerLeft, ref innerRight, ref outerLeft, ref outerRight, ref cover, g);
				DrawCover(g, cover, pipe);
				ground = DrawAverageFlag(g, pipe, innerLeft, innerRight, LongProfileWindow.ExtraLines.InnerAverage) ?? new Point[0];
				DrawAverageFlag(g, pipe, outerLeft, outerRight, LongProfileWindow.ExtraLines.OuterAverage);
			}
		}

		/// <summary>
		/// Draws only the parts of the cover line where the pipe information at the same index has
		/// burial status "Covered"; the pipe information list must have an entry for every cover
		/// point index. Runs of more than two points become segments. For statuses C,C,C,N,C,C the
		/// first three points form a segment and the final run of two is dropped.
		/// </summary>
		private void DrawCover(Graphics g, EFlagLine cover, EPipeLine pipe)
		{
			if (cover == null || !lineEnabled(cover.EModel.Name))
			{
				return;
			}
			List<List<Point>> coveredSegments = new List<List<Point>>();
			Point[] linePoints = GetPointLine(pipe, cover.m_vPointList_cm, cover.GetvKpList(), m_Lpd.m_dKpMinX, m_Lpd.m_dKpMaxX, out var vIndexes).ToArray();
			if (linePoints.Length < 2)
			{
				return;
			}
			List<Point> currentSegment = new List<Point>();
			for (int i = 0; i < vIndexes.Count; i++)
			{
				if (pipe.m_PipeInformation[vIndexes[i]].m_sBurialStatus == "Covered")
				{
					currentSegment.Add(linePoints[i]);
				}
				else
				{
					if (currentSegment.Count > 2)
					{
						coveredSegments.Add(currentSegment);
					}
					currentSegment = new List<Point>();
				}
			}
			if (currentSegment.Count > 2)
			{
				coveredSegments.Add(currentSegment);
			}
			Pen pen = new Pen(Color.FromArgb(cover.col.R, cover.col.G, cover.col.B), 2f);
			try
			{
				foreach (Point[] item in coveredSegments.Select((List<Point> vCoverSegment) => vCoverSegment.ToArray()))
				{
					g.DrawLines(pen, item);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Draws the ROV track in its own colour when the ROV info provider is an ETrack and the
		/// Track toggle is on. Geometry.Sort is applied to the points and KPs together before they
		/// become a line.
		/// </summary>
		private void DrawRov(Graphics g, LongProfilePanel.drawParams dp)
		{
			EPipeLine pipe = dp.pipe;
			ETrack eTrack = GlobalSingleton.DataModel.GetRovInfoProvider() as ETrack;
			if (eTrack == null || !lineEnabled(LongProfileWindow.ExtraLines.Track))
			{
				return;
			}
			List<EVector3D> vPoints;
			List<double> vkp;
			eTrack.GetRoughTrack(out vPoints, out vkp);
			Geometry.Sort(vPoints, vkp);
			List<Point> pointLine = GetPointLine(pipe, vPoints, vkp, m_Lpd.m_dKpMinX, m_Lpd.m_dKpMaxX);
			if (pointLine.Count >= 2)
			{
				Point[] points = pointLine.ToArray();
				Pen pen = new Pen(eTrack.Color, 2f);
				try
				{
					g.DrawLines(pen, points);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Every flag line is classified first, hidden ones too, so the average and cover lines are
		/// found even when not drawn. For each type the last line found wins. Cover lines are left
		/// to DrawCover, and outer seabed lines are dotted.
		/// </summary>
		private void DrawFlagLines(EPipeLine pipe, ref EFlagLine innerLeft, ref EFlagLine innerRight, ref EFlagLine outerLeft, ref EFlagLine outerRight, ref EFlagLine cover, Graphics g)
		{
			foreach (EFlagLine selectable in pipe.getSelectables<EFlagLine>())
			{
				GetFlagTypes(selectable, ref innerLeft, ref innerRight, ref outerLeft, ref outerRight, ref cover);
				if (!lineEnabled(selectable.EModel.Name) || selectable.m_type == EDigitizedLine.Types.Cover)
				{
					continue;
				}
				Point[] points = GetPointLine(pipe, selectable.m_vPointList_cm, selectable.GetvKpList(), m_Lpd.m_dKpMinX, m_Lpd.m_dKpMaxX).ToArray();
				if (points.Length < 2)
				{
					continue;
				}
				Pen pen = new Pen(Color.FromArgb(selectable.col.R, selectable.col.G, selectable.col.B), 2f);
				if (selectable.m_type == EDigitizedLine.Types.LeftSeabedOuter || selectable.m_type == EDigitizedLine.Types.RightSeabedOuter)
				{
					pen.DashStyle = DashStyle.Dot;
				}
				try
				{
					if (bTest)
					{
						points = RemoveDublicateYValues(points);
					}
					g.DrawLines(pen, points);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Collapses flat runs: a point with the same Y as the last two kept points replaces the
		/// last one. For Y values 5,5,5,5,7 the points kept are p0, p3 and p4, so a flat run keeps
		/// only its first and last points and the drawn shape is unchanged.
		/// </summary>
		private static Point[] RemoveDublicateYValues(IList<Point> vAPoints)
		{
			List<Point> list = new List<Point>();
			for (int i = 0; i < vAPoints.Count; i++)
			{
				if (i > 1)
				{
					Point lastKept = list.Last();
					Point beforeLastKept = list[list.Count - 2];
					if (vAPoints[i].Y == lastKept.Y && beforeLastKept.Y == lastKept.Y)
					{
						list[list.Count - 1] = vAPoints[i];
					}
					else
					{
						list.Add(vAPoints[i]);
					}
				}
				else
				{
					list.Add(vAPoints[i]);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Needs both sides. Returns the average points even when the line is hidden, so the inner
		/// average still serves as ground; returns null with fewer than two points.
		/// </summary>
		private Point[] DrawAverageFlag(Graphics g, EPipeLine pipe, EFlagLine flagLeft, EFlagLine flagRight, LongProfileWindow.ExtraLines lineName)
		{
			if (flagLeft != null && flagRight != null)
			{
				Point[] averagePoints = GetAveragePoints(pipe, flagLeft, flagRight);
				if (averagePoints == null || averagePoints.Length < 2)
				{
					return null;
				}
				if (lineEnabled(lineName))
				{
					Pen pen = new Pen(LongProfileWindow.GetExtraLineColor(lineName), 2f);
					try
					{
						g.DrawLines(pen, averagePoints);
					}
					catch (Exception)
					{
					}
				}
				return averagePoints;
			}
			return null;
		}

		/// <summary>
		/// Stores the line in the slot matching its type; the other slots are left as they are.
		/// </summary>
		private static void GetFlagTypes(EFlagLine flagline, ref EFlagLine innerLeft, ref EFlagLine innerRight, ref EFlagLine outerLeft, ref EFlagLine outerRight, ref EFlagLine cover)
		{
			if (flagline.m_type == EDigitizedLine.Types.LeftSeabedInner)
			{
				innerLeft = flagline;
			}
			if (flagline.m_type == EDigitizedLine.Types.RightSeabedInner)
			{
				innerRight = flagline;
			}
			if (flagline.m_type == EDigitizedLine.Types.LeftSeabedOuter)
			{
				outerLeft = flagline;
			}
			if (flagline.m_type == EDigitizedLine.Types.RightSeabedOuter)
			{
				outerRight = flagline;
			}
			if (flagline.m_type == EDigitizedLine.Types.Cover)
			{
				cover = flagline;
			}
		}

		/// <summary>
		/// Averages left and right points index by index and uses the left line's KPs. If the right
		/// line has fewer points, the indexing throws and null is returned.
		/// </summary>
		private Point[] GetAveragePoints(EPipeLine pipe, EFlagLine innerLeft, EFlagLine innerRight)
		{
			try
			{
				List<EVector3D> list = innerLeft.m_vPointList_cm.Select((EVector3D t, int i) => (t + innerRight.m_vPointList_cm[i]) / 2.0).ToList();
				return GetPointLine(pipe, list, innerLeft.GetvKpList(), m_Lpd.m_dKpMinX, m_Lpd.m_dKpMaxX).ToArray();
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Same as the overload below, with the source indexes discarded.
		/// </summary>
		private List<Point> GetPointLine(EPipeLine pipe, IReadOnlyList<EVector3D> vPointsxyz, List<double> vKps, double dKpMinX, double dKpMaxX)
		{
			List<int> vIndexes = new List<int>();
			return GetPointLine(pipe, vPointsxyz, vKps, dKpMinX, dKpMaxX, out vIndexes);
		}

		/// <summary>
		/// Returns pixel points for the indexes whose KP lies in [dKpMinX, dKpMaxX], widened by one
		/// index on each side so the line reaches the view edges. vIndexes holds the source index
		/// of each kept point. Returns empty when the lists are null, empty or of different
		/// lengths, or when the pipe's KP and point counts differ; an exception returns the points
		/// found so far.
		/// </summary>
		private List<Point> GetPointLine(EPipeLine pipe, IReadOnlyList<EVector3D> vPointsxyz, List<double> vKps, double dKpMinX, double dKpMaxX, out List<int> vIndexes)
		{
			vIndexes = new List<int>();
			List<Point> list = new List<Point>();
			try
			{
				if (vPointsxyz == null || vKps == null || vPointsxyz.Count == 0 || vPointsxyz.Count != vKps.Count)
				{
					return list;
				}
				if (pipe != null && pipe.m_vKPList.Count != pipe.m_vPoints_cm.Count)
				{
					return list;
				}
				// If no KP is in range, firstIndex stays at Count and lastIndex at 0; with five
				// points they end at 4 and 1 after the widening, so nothing is added.
				int firstIndex = vKps.Count;
				int lastIndex = 0;
				for (int i = 0; i < vKps.Count; i++)
				{
					double candidateKp = vKps[i];
					if (dKpMinX <= candidateKp && candidateKp <= dKpMaxX)
					{
						firstIndex = Math.Min(firstIndex, i);
						lastIndex = Math.Max(lastIndex, i);
					}
				}
				// For KPs [0,1,2,3,4] and view [1.5, 2.5], only index 2 is inside, so indexes 1 to
				// 3 are drawn and the line runs past both edges.
				firstIndex--;
				lastIndex++;
				firstIndex = Geometry.limit(firstIndex, 0, vKps.Count - 1);
				lastIndex = Geometry.limit(lastIndex, 0, vKps.Count - 1);
				// Starts far off screen so the first point is always kept.
				Point lastKept = new Point(-10000, -100000);
				for (int j = firstIndex; j <= lastIndex; j++)
				{
					double kp = vKps[j];
					double dz_meter = vPointsxyz[j].z * 0.01;
					getPixelPosition(kp, dz_meter, pipe, out var dx_px, out var dy_px);
					int pixelX = (int)Math.Round(dx_px);
					int pixelY = (int)Math.Round(dy_px);
					int deltaX = Math.Abs(pixelX - lastKept.X);
					int deltaY = Math.Abs(pixelY - lastKept.Y);
					// A point is kept only if it moves more than 2 px in x or y from the last kept
					// point, which thins dense data to what can be seen.
					if (deltaX > 2 || deltaY > 2)
					{
						vIndexes.Add(j);
						Point keptPoint = new Point(pixelX, pixelY);
						list.Add(keptPoint);
						lastKept = keptPoint;
					}
				}
			}
			catch (Exception)
			{
			}
			return list;
		}

		/// <summary>
		/// In pipe-datum mode PointAlongLine gives the lower pipe index and the fraction toward the
		/// next one. Pipe z and diameter are interpolated and the pipe bottom is subtracted: with z
		/// 1000 and 1200 cm, fraction 0.5 and diameter 40 cm, the bottom is 1100 − 20 = 1080 cm and
		/// 10.8 m is subtracted. Outside the pipe indexes the height is left unchanged.
		/// </summary>
		private void getPixelPosition(double dx_kp, double dz_meter, EPipeLine pipe, out double dx_px, out double dy_px)
		{
			if (m_bPipeDatum && pipe != null)
			{
				Geometry.PointAlongLine(pipe.m_vKPList, dx_kp, out var loindex, out var t_hi);
				if (loindex + 1 >= 0 && pipe.m_vPoints_cm.Count > loindex + 1)
				{
					double zHi = pipe.m_vPoints_cm[loindex + 1].z;
					double zLo = pipe.m_vPoints_cm[loindex].z;
					double diameterHi = pipe.getPipeDiameterAt_cm(loindex + 1);
					double diameterLo = pipe.getPipeDiameterAt_cm(loindex);
					double diameter_cm = (diameterHi - diameterLo) * t_hi + diameterLo;
					double z_cm = (zHi - zLo) * t_hi + zLo;
					dz_meter -= (z_cm - diameter_cm * 0.5) * 0.01;
				}
			}
			dx_px = m_Lpd.Kp2Px(dx_kp);
			dy_px = m_Lpd.Meter2Px(dz_meter);
		}

		/// <summary>
		/// Outlines and fills each pipe piece from GetPipePolygon in the pipe colour, skipping
		/// pieces with fewer than two points.
		/// </summary>
		private void DrawPipe(Graphics g, LongProfilePanel.drawParams dp)
		{
			EPipeLine pipe = dp.pipe;
			if (pipe == null || pipe.m_vPoints_cm.Count <= 0 || !lineEnabled(LongProfileWindow.ExtraLines.Pipe))
			{
				return;
			}
			IEnumerable<List<Point>> pipePolygon = GetPipePolygon(pipe, m_Lpd.m_dKpMinX, m_Lpd.m_dKpMaxX);
			Color extraLineColor = LongProfileWindow.GetExtraLineColor(LongProfileWindow.ExtraLines.Pipe);
			Pen pen = new Pen(extraLineColor);
			SolidBrush brush = new SolidBrush(extraLineColor);
			foreach (List<Point> item in pipePolygon)
			{
				if (item.Count < 2)
				{
					continue;
				}
				Point[] outline = item.ToArray();
				try
				{
					g.DrawPolygon(pen, outline);
					g.FillPolygon(brush, outline);
				}
				catch (OverflowException)
				{
				}
			}
		}

		/// <summary>
		/// Collects bottom and top edge points for each pipe vertex near the view. Each piece must
		/// have more than one point. A ring is the bottom edge left to right, then the top edge in
		/// reverse: bottom (0,10),(5,10) and top (0,8),(5,8) give (0,10),(5,10),(5,8),(0,8).
		/// </summary>
		private IEnumerable<List<Point>> GetPipePolygon(EPipeLine pipe, double dMinKp, double dMaxKp)
		{
			List<List<Point>> bottomEdges = new List<List<Point>>();
			List<List<Point>> topEdges = new List<List<Point>>();
			List<List<Point>> rings = new List<List<Point>>();
			List<Point> bottomEdge = new List<Point>();
			List<Point> topEdge = new List<Point>();
			int startIndex = 0;
			int endIndex = 0;
			// BinarySearch needs ascending KPs. The complement of a negative result is the
			// insertion index. The span is widened by one point before the view. The loop stops
			// before endIndex.
			startIndex = pipe.m_vKPList.BinarySearch(dMinKp);
			if (startIndex < 0)
			{
				startIndex = ~startIndex;
			}
			endIndex = pipe.m_vKPList.BinarySearch(dMaxKp);
			if (endIndex < 0)
			{
				endIndex = ~endIndex;
			}
			if (startIndex > 0)
			{
				startIndex--;
			}
			if (endIndex < pipe.m_vKPList.Count - 1)
			{
				endIndex++;
			}
			for (int i = startIndex; i < endIndex; i++)
			{
				double kp = pipe.m_vKPList[i];
				double bottomZ = (pipe.m_vPoints_cm[i].z - pipe.getPipeDiameterAt_cm(i) / 2.0) * 0.01;
				double topZ = (pipe.m_vPoints_cm[i].z + pipe.getPipeDiameterAt_cm(i) / 2.0) * 0.01;
				if (m_bPipeDatum)
				{
					// Relative to its own bottom, the pipe spans 0 up to its diameter in metres.
					topZ -= bottomZ;
					bottomZ = 0.0;
				}
				double xPx = m_Lpd.Kp2Px(kp);
				double bottomPx = m_Lpd.Meter2Px(bottomZ);
				double topPx = m_Lpd.Meter2Px(topZ);
				int x = (int)xPx;
				int yBottom = (int)bottomPx;
				int yTop = (int)topPx;
				// With NA pipe hidden, an NA-quality point ends the current piece and the next
				// visible point starts a new one.
				if (pipe.m_PipeInformation[i].m_sQuality == "NA" && !m_bShowNaPipe)
				{
					if (bottomEdge.Count > 1)
					{
						bottomEdges.Add(bottomEdge);
						topEdges.Add(topEdge);
						bottomEdge = new List<Point>();
						topEdge = new List<Point>();
					}
				}
				else
				{
					bottomEdge.Add(new Point(x, yBottom));
					topEdge.Add(new Point(x, yTop));
				}
			}
			if (bottomEdge.Count > 1)
			{
				bottomEdges.Add(bottomEdge);
				topEdges.Add(topEdge);
			}
			for (int j = 0; j < bottomEdges.Count; j++)
			{
				List<Point> collection = bottomEdges[j];
				List<Point> ringTop = topEdges[j];
				List<Point> ring = new List<Point>();
				ring.AddRange(collection);
				for (int topIndex = ringTop.Count - 1; topIndex >= 0; topIndex--)
				{
					ring.Add(ringTop[topIndex]);
				}
				rings.Add(ring);
			}
			return rings;
		}

		/// <summary>
		/// True when index i or one of its neighbours lies in the view, or when the view lies
		/// strictly between the two neighbours. For KPs [0,10,20], view [2,3] and i = 1, no KP is
		/// inside, but 2 &gt; 0 and 3 &lt; 20, so the result is true.
		/// </summary>
		private static bool IsPointOnScreen(int i, List<double> vKpList, double dMinKp, double dMaxKp)
		{
			bool prevOnScreen = false;
			bool currentOnScreen = false;
			bool nextOnScreen = false;
			bool spansView = false;
			double kp = vKpList[i];
			if (kp >= dMinKp && kp <= dMaxKp)
			{
				currentOnScreen = true;
			}
			if (i != 0)
			{
				kp = vKpList[i - 1];
				if (kp >= dMinKp && kp <= dMaxKp)
				{
					prevOnScreen = true;
				}
			}
			if (i != vKpList.Count - 1)
			{
				kp = vKpList[i + 1];
				if (kp >= dMinKp && kp <= dMaxKp)
				{
					nextOnScreen = true;
				}
				if (i != 0 && dMinKp > vKpList[i - 1] && dMaxKp < vKpList[i + 1])
				{
					spansView = true;
				}
			}
			return prevOnScreen | currentOnScreen | nextOnScreen | spansView;
		}

		/// <summary>
		/// Aims for one label per 40 px of plot height (integer division: 400 px gives 10). Centre,
		/// height and spacing are converted to display units for the TickedAxis, and each tick is
		/// converted back to metres for placement. Ticks at or below the bottom strip are skipped.
		/// Labels sit at the left, with grid lines starting at the label's right edge.
		/// </summary>
		private void YAxisLines(Graphics g)
		{
			double labelCount = m_Lpd.h_px / 40;
			double labelDist = m_Lpd.h_m / labelCount;
			double dMin_in_m = GlobalUnitScheme.GetXYValue(m_Lpd.m_dCenterY_m);
			double dMax_in_m = GlobalUnitScheme.GetXYValue(m_Lpd.h_m);
			double dLabelDist_in_m = GlobalUnitScheme.GetXYValue(labelDist);
			m_TickedAxisY.Setup(dMin_in_m, dMax_in_m, dLabelDist_in_m);
			Brush brush = new SolidBrush(AlvetroThemeColors.GraphText);
			foreach (double v in m_TickedAxisY.m_vTicks)
			{
				double xYValueInMeter = GlobalUnitScheme.GetXYValueInMeter(v);
				string xYValueText = GlobalUnitScheme.GetXYValueText(xYValueInMeter, 2, true, true);
				SizeF sizeF = g.MeasureString(xYValueText, m_Lpd.f);
				float tickY = (float)m_Lpd.Meter2Px(xYValueInMeter);
				if (tickY < (float)(Height - 20))
				{
					g.DrawString(xYValueText, m_Lpd.f, brush, 0f, tickY - sizeF.Height * 0.5f);
					if (m_bDrawgridLines)
					{
						g.DrawLine(Pens.DimGray, 0f + sizeF.Width, tickY, m_Lpd.w_px, tickY);
					}
				}
			}
		}

		/// <summary>
		/// Aims for one label per 80 px of width, in KP display units. Labels go in the bottom
		/// strip, 3 px below the plot, and grid lines span the full plot height.
		/// </summary>
		private void XAxisLines(Graphics g)
		{
			double labelCount = m_Lpd.w_px / 80;
			double labelDist = m_Lpd.w_kp / labelCount;
			double dMin_in_m = GlobalUnitScheme.GetKPValue(m_Lpd.m_dCenterX_Kp);
			double dMax_in_m = GlobalUnitScheme.GetKPValue(m_Lpd.w_kp);
			double dLabelDist_in_m = GlobalUnitScheme.GetKPValue(labelDist);
			m_TickedAxisX.Setup(dMin_in_m, dMax_in_m, dLabelDist_in_m);
			Brush brush = new SolidBrush(AlvetroThemeColors.GraphText);
			foreach (double v in m_TickedAxisX.m_vTicks)
			{
				double kPValueInKP = GlobalUnitScheme.GetKPValueInKP(v);
				string label = EUtil.FormatWithKPUnit(kPValueInKP, 3, false);
				SizeF sizeF = g.MeasureString(label, m_Lpd.f);
				float tickX = (float)m_Lpd.Kp2Px(kPValueInKP);
				g.DrawString(label, m_Lpd.f, brush, tickX - sizeF.Width * 0.5f, m_Lpd.h_px + 3);
				if (m_bDrawgridLines)
				{
					g.DrawLine(Pens.DimGray, tickX, 0f, tickX, m_Lpd.h_px);
				}
			}
		}

		/// <summary>
		/// Turns the wheel delta into a scale factor and zooms with it, so Shift also applies here.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			double scaleMagnitudeFromMouseWheelDelta = EUtil.getScaleMagnitudeFromMouseWheelDelta(e.Delta);
			doZoom(scaleMagnitudeFromMouseWheelDelta);
		}

		/// <summary>
		/// A middle press starts panning from the current centre. A left press during pipetracker
		/// editing validates or rejects the records under the edit circle.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Middle)
			{
				m_Pan = true;
				m_MouseDown_px = e.Location;
				downCenterx = m_Lpd.m_dCenterX_Kp;
				downCentery_cm = m_Lpd.m_dCenterY_m * 100.0;
			}
			if (e.Button == MouseButtons.Left)
			{
				PipetrackerManager pipManager = _pipManager;
				if (pipManager != null && pipManager.isEditing())
				{
					doMouseClickEdit();
				}
			}
		}

		/// <summary>
		/// Converts every pipetracker record to pixels with the same getPixelPosition used for
		/// drawing, so pipe-datum mode matches what is on screen. Records within 42 px of
		/// _InvalidationPoint (squared distance under 1764) are collected, then rejected in reject
		/// mode and validated otherwise.
		/// </summary>
		private void doMouseClickEdit()
		{
			PipetrackerManager pipManager = _pipManager;
			if (pipManager == null)
			{
				return;
			}
			EPipeLine ePipeLine = m_vPipes.FirstOrDefault();
			PipContainer allRecords = pipManager.getAllRecords();
			EVector2D eVector2D = new EVector2D(_InvalidationPoint.X, _InvalidationPoint.Y);
			List<int> list = new List<int>();
			for (int i = 0; i < allRecords.m_vPoints.Count; i++)
			{
				double kp = allRecords.m_vKp[i];
				double dz_meter = allRecords.m_vPoints[i].z * 0.01;
				getPixelPosition(kp, dz_meter, ePipeLine, out var dx_px, out var dy_px);
				EVector2D b = new EVector2D(dx_px, dy_px);
				if (eVector2D.SquaredDistance(b) < 1764.0)
				{
					list.Add(i);
				}
			}
			if (pipManager.isRejectMode())
			{
				pipManager.Invalidate(list);
			}
			else
			{
				pipManager.Validate(list);
			}
		}

		/// <summary>
		/// Midpoint between index i and the next one; for [2, 10] and i = 0 it is 6. For the last
		/// index it returns the last value.
		/// </summary>
		private static int getRangeEnd(List<int> vIndexes, int i)
		{
			if (i < vIndexes.Count - 1)
			{
				return (vIndexes[i] + vIndexes[i + 1]) / 2;
			}
			return vIndexes.Last();
		}

		/// <summary>
		/// One flag per point: true when the point lies within 42 px of the edit circle centre.
		/// </summary>
		private List<bool> vInside(List<Point> vPoints)
		{
			List<bool> list = new List<bool>(vPoints.Count);
			double radiusSquared = 1764.0;
			EVector2D eVector2D = new EVector2D(_InvalidationPoint.X, _InvalidationPoint.Y);
			for (int i = 0; i < vPoints.Count; i++)
			{
				EVector2D b = new EVector2D(vPoints[i].X, vPoints[i].Y);
				bool item = eVector2D.SquaredDistance(b) < radiusSquared;
				list.Add(item);
			}
			return list;
		}

		/// <summary>
		/// Appends i0 through i1 inclusive, skipping i0 when it already ends the list: v = [3,4,5]
		/// with addRange(5, 7) adds only 6 and 7.
		/// </summary>
		private void addRange(List<int> v, int i0, int i1)
		{
			if (v.Count > 0 && v.Last() == i0)
			{
				i0++;
			}
			for (int j = i0; j <= i1; j++)
			{
				v.Add(j);
			}
		}

		/// <summary>
		/// Euclidean distance test that includes the boundary.
		/// </summary>
		private bool Contains(Point invalidationCentrum, int invalidationSize, Point point)
		{
			EVector2D centerVec = new EVector2D(invalidationCentrum.X, invalidationCentrum.Y);
			EVector2D pointVec = new EVector2D(point.X, point.Y);
			double distance = centerVec.Distance(pointVec);
			return distance <= (double)invalidationSize;
		}

		/// <summary>
		/// Panning is horizontal only: a drag of 100 px to the right at 500 px/KP lowers the centre
		/// by 0.2 KP. Without panning, the KP under the mouse is published as the touch position
		/// and all views update. During editing the point is stored and Refresh repaints at once,
		/// so the circle follows the mouse.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (m_Pan)
			{
				double deltaX = e.Location.X - m_MouseDown_px.X;
				double deltaY = e.Location.Y - m_MouseDown_px.Y;
				double kpOffset = deltaX / m_Lpd.m_dPxperKp;
				_ = deltaY / m_Lpd.m_dPxperMeter;
				m_Lpd.m_dCenterX_Kp = downCenterx - kpOffset;
				updateCamera();
			}
			else
			{
				EVector3D eVector3D = GlobalSingleton.getConvenientPositionForKP_cm(m_Lpd.Px2Kp(e.Location.X));
				MouseTouchInfo.SetTouch(this, GlobalSingleton.DataModel.GetKpProvider(), eVector3D);
				GlobalSingleton.updateAllViews();
			}
			PipetrackerManager pipManager = _pipManager;
			if (pipManager != null && pipManager.isEditing())
			{
				_InvalidationPoint = new Point(e.X, e.Y);
				Refresh();
			}
		}

		/// <summary>
		/// Pushes the centre KP and, as a width in metres (w_kp × 1000), the zoom to the 3D view,
		/// each only when its follow flag is set.
		/// </summary>
		public void updateCamera()
		{
			if (m_Lpd._followPos)
			{
				GlobalSingleton.gotokp(m_Lpd.m_dCenterX_Kp);
			}
			if (m_Lpd._followZoom)
			{
				GlobalSingleton.glp.Camera.screenWidth_m = m_Lpd.w_kp * 1000.0;
			}
		}

		/// <summary>
		/// Moves the shared camera to the KP under the given pixel x.
		/// </summary>
		public void gotokp_px(double px)
		{
			if (m_Lpd != null)
			{
				GlobalSingleton.gotokp(m_Lpd.Px2Kp(px));
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Middle)
			{
				m_Pan = false;
			}
		}

		/// <summary>
		/// doZoom divides both scales by the factor, so this multiplies px per KP and px per metre
		/// by 2/3.
		/// </summary>
		public void onZoomIn()
		{
			doZoom(1.5);
		}

		/// <summary>
		/// Multiplies both scales by 1.5 through doZoom.
		/// </summary>
		public void onZoomOut()
		{
			doZoom(2.0 / 3.0);
		}

		/// <summary>
		/// Centres on the runline with a 5% margin, horizontally only. Start 10 and end 20 with a
		/// 1050 px panel give centre 15, span 10.5 and 100 px/KP.
		/// </summary>
		public void ZoomRunline()
		{
			NMRunline kpProvider = GlobalSingleton.DataModel.GetKpProvider("Zoom to runline");
			if (kpProvider == null)
			{
				return;
			}
			double startKP = kpProvider.StartKP;
			double endKP = kpProvider.EndKP;
			double margin = 1.05;
			double centerKp = (startKP + endKP) * 0.5;
			double spanKp = (endKP - startKP) * margin;
			m_Lpd.m_dCenterX_Kp = centerKp;
			m_Lpd.m_dPxperKp = (double)ClientRectangle.Width / spanKp;
			updateCamera();
		}

		/// <summary>
		/// Fits 90% of the width and of the plot height (client height minus the 20 px strip) to
		/// the chosen bounds; z bounds are in cm and converted to metres. KP 0 to 10 on a 1000 px
		/// panel gives 90 px/KP centred at KP 5.
		/// </summary>
		public void Zoom(ZoomMode zoomMode)
		{
			minmaxd kpRange = new minmaxd();
			minmaxd zRange = new minmaxd();
			if (zoomMode == ZoomMode.AllPipe)
			{
				if (m_vPipes.Count == 0)
				{
					EMessageBox.ShowError("No pipeline", "Zoom to pipe");
					return;
				}
				expandBoundsPipe(kpRange, zRange);
			}
			if (zoomMode == ZoomMode.AllPipetracker)
			{
				if (_pipManager == null)
				{
					EMessageBox.ShowError("No pipetracker data", "Zoom to pipetracker");
					return;
				}
				expandBoundsPipetracker(kpRange, zRange);
			}
			double min = kpRange.min;
			double max = kpRange.max;
			double minZ = zRange.min * 0.01;
			double maxZ = zRange.max * 0.01;
			double centerKp = (min + max) * 0.5;
			double pxPerKp = 0.9 * (double)ClientRectangle.Width / (max - min);
			double centerZ = (minZ + maxZ) * 0.5;
			double pxPerMeter = 0.9 * (double)(ClientRectangle.Height - 20) / (maxZ - minZ);
			m_Lpd.m_dPxperKp = pxPerKp;
			m_Lpd.m_dPxperMeter = pxPerMeter;
			m_Lpd.m_dCenterX_Kp = centerKp;
			m_Lpd.m_dCenterY_m = centerZ;
			updateCamera();
		}

		/// <summary>
		/// KP range from each pipe's minKP and maxKP; z range from the pipe centre plus and minus
		/// half the diameter, in cm. An exception leaves the ranges as far as they got.
		/// </summary>
		private void expandBoundsPipe(minmaxd rangekp, minmaxd rangez)
		{
			try
			{
				foreach (EPipeLine vPipe in m_vPipes)
				{
					for (int i = 0; i < vPipe.m_vPoints_cm.Count; i++)
					{
						if (rangekp != null)
						{
							rangekp.add(vPipe.minKP);
							rangekp.add(vPipe.maxKP);
						}
						if (rangez != null)
						{
							double halfDiameter = vPipe.getPipeDiameterAt_cm(i) * 0.5;
							double pointZ = vPipe.m_vPoints_cm[i].z;
							rangez.add(pointZ - halfDiameter);
							rangez.add(pointZ + halfDiameter);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Expands the ranges with the KP and z of every raw pipetracker record.
		/// </summary>
		private void expandBoundsPipetracker(minmaxd rangekp, minmaxd rangez)
		{
			if (_pipManager == null)
			{
				return;
			}
			PipContainer allRecords = _pipManager.getAllRecords();
			for (int i = 0; i < allRecords.m_vKp.Count; i++)
			{
				if (rangekp != null)
				{
					rangekp.add(allRecords.m_vKp[i]);
				}
				if (rangez != null)
				{
					rangez.add(allRecords.m_vPoints[i].z);
				}
			}
		}

		/// <summary>
		/// With Shift the factor is inverted and only the vertical scale changes: 1.5 with Shift
		/// multiplies px per metre by 1.5. Without Shift both scales are divided by the factor.
		/// </summary>
		protected void doZoom(double frac)
		{
			if ((ModifierKeys & Keys.Shift) != 0)
			{
				frac = 1.0 / frac;
			}
			else
			{
				m_Lpd.m_dPxperKp *= 1.0 / frac;
			}
			m_Lpd.m_dPxperMeter *= 1.0 / frac;
			updateCamera();
		}

		/// <summary>
		/// A camera change only updates the view state and sets m_bDirty; the repaint happens at
		/// the next ViewUpdate. ViewUpdate snapshots cursor KPs, scales, centre, toggles and unit
		/// scales, and invalidates when any of them changed or m_bDirty was set.
		/// </summary>
		public void Notify(NotifyCode nCode, DataModel dm)
		{
			switch (nCode)
			{
			case NotifyCode.CameraPositionChanged:
				onCameraChangedNotification(dm);
				break;
			case NotifyCode.ViewUpdate:
				dirtyCheck.begin();
				dirtyCheck.add(dm.m_dMouseMoveKp);
				dirtyCheck.add(dm.m_dVideoCursorKp);
				dirtyCheck.add(dm.m_dCameraTargetKp);
				dirtyCheck.add(m_Lpd.m_dPxperMeter);
				dirtyCheck.add(m_Lpd.m_dPxperKp);
				dirtyCheck.add(m_Lpd.m_dCenterX_Kp);
				dirtyCheck.add(m_Lpd.m_dCenterY_m);
				dirtyCheck.add(m_bDrawgridLines);
				dirtyCheck.add(m_bDrawground);
				dirtyCheck.add(m_bPipeDatum);
				dirtyCheck.add(GlobalUnitScheme.GetKPUnitScale());
				dirtyCheck.add(GlobalUnitScheme.GetZUnitScale());
				m_bDirty |= dirtyCheck.isDirty();
				if (m_bDirty)
				{
					Invalidate();
					m_bDirty = false;
				}
				break;
			}
		}

		/// <summary>
		/// Follows the 3D camera: the target position in cm is converted to metres for GetKp, and
		/// 1E+300 means no KP, so the centre is kept. The camera's screen width in metres becomes
		/// w_kp in KP.
		/// </summary>
		private void onCameraChangedNotification(DataModel dm)
		{
			ECamera camera = GlobalSingleton.glp?.Camera;
			if (camera == null)
			{
				return;
			}
			if (m_Lpd._followPos)
			{
				EVector3D targetENZ_cm = camera.TargetENZ_cm;
				double kp = dm.GetKp(targetENZ_cm * 0.01);
				if (kp != 1E+300)
				{
					m_Lpd.m_dCenterX_Kp = kp;
				}
			}
			if (m_Lpd._followZoom)
			{
				m_Lpd.w_kp = camera.screenWidth_m * 0.001;
			}
			m_bDirty = true;
		}

		/// <summary>
		/// Sets whether pan and zoom here drive the 3D camera, and whether camera changes drive
		/// this view.
		/// </summary>
		public void Follow3D(bool followPos, bool followZoom)
		{
			m_Lpd._followPos = followPos;
			m_Lpd._followZoom = followZoom;
		}

		/// <summary>
		/// Makes vertical px per metre equal to horizontal px per metre, so the scale text shows
		/// 1:1.
		/// </summary>
		internal void isotropic()
		{
			m_Lpd.m_dPxperMeter = m_Lpd.m_dPxperKp * 0.001;
		}

		/// <summary>
		/// Sets the vertical exaggeration to second / first: setScale(1, 10) makes px per metre ten
		/// times the horizontal value, which DrawScaleFactor shows as 1:10.
		/// </summary>
		public void setScale(double first, double second)
		{
			double exaggeration = second / first;
			m_Lpd.m_dPxperMeter = m_Lpd.m_dPxperKp * 0.001 * exaggeration;
		}

		/// <summary>
		/// Forwards arrow keys to OnKeyDown here, then passes them on to the base handling.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message m, Keys keyData)
		{
			if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right)
			{
				KeyEventArgs e = new KeyEventArgs(keyData);
				OnKeyDown(e);
			}
			return base.ProcessCmdKey(ref m, keyData);
		}

		/// <summary>
		/// Escape stops editing and Space toggles the reject mode, each only during editing; Left
		/// and Right pan by a tenth of the panel width.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			PipetrackerManager pipManager = _pipManager;
			if (e.KeyData == Keys.Escape && pipManager != null && pipManager.isEditing())
			{
				pipManager.StopManipulatingQuality();
				Invalidate();
			}
			if (e.KeyData == Keys.Space && pipManager != null && pipManager.isEditing())
			{
				pipManager.onToggleInvalidateMode();
				Invalidate();
			}
			if (e.KeyData == Keys.Left)
			{
				onPan(-0.1, 0.0);
			}
			if (e.KeyData == Keys.Right)
			{
				onPan(0.1, 0.0);
			}
		}

		/// <summary>
		/// Moves the centre by a fraction of the panel width: 0.1 of 1000 px at 500 px/KP is 0.2
		/// KP.
		/// </summary>
		public void onPan(double fracx, double fracy)
		{
			double panelWidth = base.Width;
			double kpOffset = fracx * panelWidth / m_Lpd.m_dPxperKp;
			m_Lpd.m_dCenterX_Kp += kpOffset;
			updateCamera();
		}

		/// <summary>
		/// Returns an elevation in metres for the KP, or 1E+300 if none is found. The first pipe is
		/// tried first: its end heights outside its KP range, interpolated inside. Then the
		/// filtered pipetracker point, then the shared convenient position.
		/// </summary>
		private double getConvenientZForKP_m(double kp)
		{
			if (kp == 1E+300)
			{
				return 1E+300;
			}
			List<EPipeLine> vPipes = m_vPipes;
			if (vPipes.Any() && vPipes[0].m_vPoints_cm.Count > 0)
			{
				if (kp < vPipes[0].m_vKPList.First())
				{
					return vPipes[0].m_vPoints_cm.First().z * 0.01;
				}
				if (kp > vPipes[0].m_vKPList.Last())
				{
					return vPipes[0].m_vPoints_cm.Last().z * 0.01;
				}
				EVector3D pipePoint = Geometry.PointAlongLine(vPipes[0].m_vPoints_cm, vPipes[0].m_vKPList, kp);
				if (pipePoint != null)
				{
					return pipePoint.z * 0.01;
				}
			}
			PipetrackerManager pipManager = _pipManager;
			if (pipManager != null)
			{
				EVector3D filteredPointAtKp = pipManager.getFilteredPointAtKp(kp);
				if (filteredPointAtKp != null)
				{
					return filteredPointAtKp.z * 0.01;
				}
			}
			EVector3D convenientPosition = GlobalSingleton.getConvenientPositionForKP_cm(kp);
			if (convenientPosition != null)
			{
				return convenientPosition.z * 0.01;
			}
			return 1E+300;
		}

		/// <summary>
		/// Uses the enum name as the key, so enum lines and named flag lines share the same filter.
		/// </summary>
		internal bool lineEnabled(LongProfileWindow.ExtraLines type)
		{
			return showlines.enabled(type.ToString());
		}

		internal bool lineEnabled(string name)
		{
			return showlines.enabled(name);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.Name = "LongProfilePanel";
			ResumeLayout(false);
		}
	}
}
