/*
 * Keeps an editable 3D polyline of points in centimetres, draws it with OpenGL and in 2D profile
 * views, and edits it through mouse and keyboard events. Mouse handlers switch a shared mode
 * between idle, adding and dragging: OnMouseMove updates the insertion preview or moves the hit
 * point, DrawGL applies snapping and redraws, and OnMouseUp commits the insert or ends the drag.
 * The point list, hit index, current index, insertion index and insertion point are shared by all
 * handlers, and -1 marks "none" for each index. Subclasses supply snapping, looping, line
 * diameter, node arrows, and hooks that run after points are added, moved or removed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using OpenTK.Graphics.OpenGL;

using GL = OpenTK.Graphics.OpenGL.GL;

namespace NaviModel
{
	/// <summary>
	/// Abstract base for digitized polylines; the virtual members returning false, null or -1 are
	/// the defaults that derived types override.
	/// </summary>
	public abstract class EDigitizer : ETopping
	{
		/// <summary>
		/// Selects how OnMouseMove moves the hit point. terrain follows the mouse touch position,
		/// vertically changes only z, and the two "towards" modes slide the point along the segment
		/// to a neighbour.
		/// </summary>
		public enum dragmode
		{
			nothing,
			terrain,
			vertically,
			towardsprevious,
			towardsnext
		}

		/// <summary>
		/// Screen-pixel sizes converted to cm at a point's depth. A hovered point is released once
		/// the mouse ray is farther than manipDistance_px from it, and half of manipHeadSize_px is
		/// the hit radius used by sphereHit.
		/// </summary>
		public static double manipDistance_px = 55;
		public static double manipHeadSize_px = 18;

		/// <summary>
		/// Raised by SetCurrentPoint with the new index, which is -1 when no point is current.
		/// </summary>
		public Action<int> CurrentPointChanged;
		public void SetCurrentPoint(int index) { m_nCurrentPoint = index; if (CurrentPointChanged != null) CurrentPointChanged(index); }
		/// <summary>
		/// nothing is hover and select, adding previews and inserts new points on click, and
		/// dragging moves the point at m_nHitIndex.
		/// </summary>
		public enum mousemode
		{
			nothing,
			adding,
			dragging
		}
		public mousemode m_eMouseMode = mousemode.nothing;
		public dragmode m_eDragMode = dragmode.nothing;
		public class StatusRange
		{
			public double kp0 = int.MinValue;
			public double kp1 = int.MinValue;
		}

		/// <summary>
		/// Preview position for the next inserted point. While dragging, DrawGL copies it into the
		/// dragged point. It is null when there is nothing to preview.
		/// </summary>
		protected EVector3D m_InsertionPoint = null;
		public bool m_bClosed = false;

		public EDigitizedLineProfile AttachedProfile { get; set; }
		public virtual bool StartDigitizing() { return false; }

		/// <summary>
		/// Entries may be null; drawing and hit testing skip them.
		/// </summary>
		public List<EVector3D> m_vPointList_cm = new List<EVector3D>();
		public EPolyline3D m_Polyline = null;

		private EPlane dragPlane;
		/// <summary>
		/// Holds the hit point's object as it was when hit. Vertical and "towards" drags replace
		/// the list entry instead of mutating it, so this keeps the start position.
		/// </summary>
		private EVector3D dragBeginPos;
		/// <summary>
		/// Handle positions tested by UpdateHitIndex; a null handle is never hit.
		/// </summary>
		protected EVector3D manipvertical;
		protected EVector3D manipnext;
		protected EVector3D manipprev;
		/// <summary>
		/// Copy of the dragged point's position when the drag began, or of the last removed point.
		/// DrawGL draws dashed lines from it to the neighbours.
		/// </summary>
		protected EVector3D m_FromPoint;

		protected int m_nHitIndex = -1;
		protected int m_nCurrentPoint = -1;
		/// <summary>
		/// List index at which the preview point would be inserted, in the range 0..Count, where
		/// Count means append.
		/// </summary>
		protected int m_nInsertionIndex = -1;

		/// <summary>
		/// While adding or dragging, a non-null snap result replaces the insertion point, and a
		/// null result keeps the previous one. While dragging, the hit point is overwritten with a
		/// copy of that snapped point, so the snap overrides OnMouseMove's position each frame. The
		/// project is also marked dirty on every frame of a drag.
		/// </summary>
		public override void DrawGL(GLParameters Glp)
		{
			if ((m_eMouseMode == mousemode.adding) || (m_eMouseMode == mousemode.dragging))
			{
				EVector3D pnt = SnapInsertionPoint(Glp);
				if (pnt != null)
				{
					m_InsertionPoint = pnt;
				}
			}
			if ((m_eMouseMode == mousemode.dragging) && (0 <= m_nHitIndex) && (m_nHitIndex < m_vPointList_cm.Count))
			{
				GetDataModel().ProjectDirty = true;
				if (m_InsertionPoint != null)
					m_vPointList_cm[m_nHitIndex] = new EVector3D(m_InsertionPoint);
				if (m_FromPoint != null)
				{
					int[] adjacentPointIndices = { m_nHitIndex - 1, m_nHitIndex + 1 };

					EVector3D camPos = Glp.Camera.TargetENZ_cm;

					// Stipple factor 1 with pattern 0xFF draws 8 pixels and skips 8, giving dashed
					// guide lines from the original position to each existing neighbour. Vertices
					// are offset by the camera target, as in the rest of the drawing code.
					eGl.PushAttributes(eGl.AttributeMask.LineBit);
					GL.Enable(EnableCap.LineStipple);
					GL.LineStipple(1, 0xFF);
					foreach (int adjacentPointIndex in adjacentPointIndices)
					{
						if (0 <= adjacentPointIndex && adjacentPointIndex < m_vPointList_cm.Count)
						{
							EVector3D p0 = m_FromPoint;
							EVector3D p1 = m_vPointList_cm[adjacentPointIndex];
							eGl.BeginLines();
							eGl.glVertex(p0.x - camPos.x, p0.y - camPos.y, p0.z - camPos.z);
							eGl.glVertex(p1.x - camPos.x, p1.y - camPos.y, p1.z - camPos.z);
							eGl.End();
						}
					}
					eGl.PopAttributes();
				}
			}
			Draw3D(Glp);
		}

		/// <summary>
		/// Marks where the polyline crosses each profile section. Each polyline segment is
		/// intersected in xy with the segment's global line. intr.x is used as the parameter along
		/// the polyline segment to interpolate z, and intr.y as the parameter along the profile
		/// segment to place x. Both must lie in 0..1.
		/// </summary>
		public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
		{
			int i;
			GraphicsWrapper.GraphicsPen PEN = g.CreatePen(Color.White);

			foreach (EProfile.profileSegment S in profile.segments)
			{
				EVector2D G, H;
				EVector2D T1 = new EVector2D();
				EVector2D T0 = new EVector2D();
				G = S.globalEnd - S.globalBegin;
				H = new EVector2D(S.globalBegin);
				for (i = 1; i < m_vPointList_cm.Count; i++)
				{
					T0.x = m_vPointList_cm[i - 1].x;
					T0.y = m_vPointList_cm[i - 1].y;

					T1.x = m_vPointList_cm[i].x - m_vPointList_cm[i - 1].x;
					T1.y = m_vPointList_cm[i].y - m_vPointList_cm[i - 1].y;
					EVector2D intr = EVector2D.intersect(T0, T1, H, G);
					if ((intr != null) && (intr.x >= 0) && (intr.y >= 0) && (intr.x <= 1) && (intr.y <= 1))
					{
						double x = S.localXend - S.localXbegin;
						x *= intr.y;
						PEN.Color = Color.FromArgb(0x00FFFFFF >> 16 & 0xff, 0x00FFFFFF >> 8 & 0xFF, 0x00FFFFFF & 0xFF);
						double r = 2;
						// Height in pixels is the interpolated z minus z_center, plus half the
						// view height, divided by cm per pixel. For example, with z=500, centre
						// 400, height 1000 and 10 cm/px, the result is (500-400+500)/10 = 60.
						double y = m_vPointList_cm[i - 1].z;
						y += intr.x * (m_vPointList_cm[i].z - m_vPointList_cm[i - 1].z);
						y -= profile.z_center_cm;
						y += profile.z_height_cm * 0.5;
						y /= profile.z_cm_pr_pixel;
						r /= profile.z_cm_pr_pixel;
						double rx = 2;
						r = 2;
						double diam = getLineDiameter() * 0.5;
						double diampix = 0;
						if (getLineDiameter() != -1)
								diampix = 0.5 * getLineDiameter() / profile.z_cm_pr_pixel;

						// The marker radius is 2 px unless a positive line diameter exists; then
						// it is half the diameter in pixels, and the ellipse is shifted by the
						// same amount.
						if (diam > 0)
						{
							rx = diam / profile.z_cm_pr_pixel;
							r = rx;
						}

						g.DrawEllipse(PEN, x - rx + S.localXbegin,	  y - r + diampix, 2.0 * rx + 1, 2.0 * r + 1);
					}
				}
			}
		}
		/// <summary>
		/// -1 means the line has no diameter. Callers divide other values by cm per pixel, so they
		/// are in cm.
		/// </summary>
		public virtual double getLineDiameter()
		{
			return -1;
		}


		protected double getSphereSize_cm(GLParameters glp, EVector3D p)
		{
			return glp.getSphereSize_cm(p);
		}

		/// <summary>
		/// Drawing order is the polyline (including the insertion preview), optional vertex points,
		/// node arrows, spheres when selected, insertion guides, and then the base drawing.
		/// </summary>
		public void Draw3D(GLParameters Glp)
		{
			EVector3D pos = Glp.Camera.TargetENZ_cm;
			if (m_vPointList_cm == null) return;
			eGl.PushMatrix();

			if (m_vPointList_cm.Count > 0)
				{
				double[] allPoints = getPointsAsXyzArray(Glp, pos, out int numPoints);
				float w = eGl.getLineWidth();
				// For lines wider than 1.5 px, the vertices are also drawn as points 0.5 px
				// narrower than the line.
				bool addEndpoints = w > 1.5f;
				if (w > 1.5f)
					eGl.PointSize(w - 0.5f);
				PrimitiveType type = isLoop() ? PrimitiveType.LineLoop : PrimitiveType.LineStrip;
				OpenTK.Graphics.OpenGL.GL.EnableClientState(ArrayCap.VertexArray);
				OpenTK.Graphics.OpenGL.GL.VertexPointer(3, VertexPointerType.Double, 0, allPoints);
				OpenTK.Graphics.OpenGL.GL.DrawArrays(type, 0, numPoints);
				if (addEndpoints) OpenTK.Graphics.OpenGL.GL.DrawArrays(PrimitiveType.Points, 0, numPoints);
				OpenTK.Graphics.OpenGL.GL.DisableClientState(ArrayCap.VertexArray);

			}
			eGl.PopMatrix();

			if (nodeArrowsEnabled(Glp))
			{
				for(int iCur=0;iCur<m_vPointList_cm.Count;iCur++)   //arrows first so they are always below sphere
				{
					EVector3D p = m_vPointList_cm[iCur];
					if (p == null) continue;
					eGl.PushMatrix();
					eGl.glTranslate(p.x - pos.x, p.y - pos.y, p.z - pos.z);
					float[] orgcolor=null;
					if (m_nCurrentPoint == iCur)
						{
						orgcolor= eGl.getCurrentColor();
						eGl.glColor((byte)0xEB, (byte)0xB4, (byte)0x00);
						}
					// An arrow is drawn only where 100 cm projects to more than 2 px on screen.
					if (Glp.Camera.ScreenSize_px(100, p) > 2)
						{
						Glp.DrawArrow(100);
						}
					if (m_nCurrentPoint == iCur)
						{
						eGl.glColor(orgcolor);
						}
					eGl.PopMatrix();
				}
			}


			if (IsSelected(this))  //draw spheres
			{
				// Interior points whose sphere would reach a neighbour are collected here and
				// drawn later as 5 px points instead of spheres. The first and last points skip
				// this test and keep their spheres.
				List<int> inRow=new List<int>(m_vPointList_cm.Count);
				Glp.CameraLightBeg();
				float[] orgcol= eGl.getCurrentColor();
				for (int iCur = 0; iCur < m_vPointList_cm.Count; iCur++)
				{
					EVector3D p = m_vPointList_cm[iCur];
					if (p == null) continue;
					double sphereSize = getSphereSize_cm(Glp, p);
					if (sphereSize <= 0) continue;

					if (0 < iCur && iCur < m_vPointList_cm.Count-1)  
						{
						// This holds the squared sphere size, compared with squared distances. For
						// example, with a 20 cm sphere, a neighbour 15 cm away gives 225 < 400, so
						// the point is drawn as a dot.
						double diam = sphereSize * sphereSize;
						if (m_vPointList_cm[iCur].SquaredDistance(m_vPointList_cm[iCur + 1]) < diam)
							{
							inRow.Add(iCur);
							continue;
							}
						if (m_vPointList_cm[iCur].SquaredDistance(m_vPointList_cm[iCur - 1]) < diam)
							{
							inRow.Add(iCur);
							continue;
							}
						}


					eGl.PushMatrix();
					eGl.glTranslate(p.x - pos.x, p.y - pos.y, p.z - pos.z);

					float[] orgcolor = null;
					// orgcol is read once before the loop, so every recoloured sphere restores the
					// colour that was current before the loop.
					if (setPointColor(iCur))
						{
						orgcolor=orgcol;
						}
					Glp.DrawSphere(sphereSize, true);

					// The second sphere 100 cm below is the vertical-drag handle. UpdateHitIndex
					// tests the same 100 cm offset and the same 50 cm size limit, so the two must
					// change together.
					if (nodeArrowsEnabled(Glp) && sphereSize < 50)
					{
						eGl.glTranslate(0,0,-100);
						Glp.DrawSphere(sphereSize);
					}

					if (orgcolor != null)
					{
						eGl.glColor(orgcolor);
					}
					eGl.PopMatrix();
				}
				Glp.DrawSphereManip(m_InsertionPoint, 1);
				Glp.CameraLightEnd();

				if (inRow.Count > 0)
					{
					eGl.PushAttributes(eGl.AttributeMask.PointBit);
					eGl.PointSize(5);
					eGl.BeginPoints();
						foreach(int i in inRow)
							{
							eGl.glVertex(m_vPointList_cm[i] - pos);
							}
					eGl.End();
					eGl.PopAttributes();
					}

				}
			if (m_eMouseMode == mousemode.adding)
			{
				drawInsertionPointGuides(Glp);
			}
			base.DrawGL(Glp);
		}



		protected virtual bool isLoop()
		{
			return false;
		}

		/// <summary>
		/// Tries the copy up to three times and ignores any exception. If all three attempts fail,
		/// it returns an empty array and num 0.
		/// </summary>
		public double[] getPointsAsXyzArray(GLParameters Glp, EVector3D c, out int num)
		{
			num = 0;
			for (int i = 0; i < 3; i++)
			{
				double[] res;
				try
				{
					res = getPointsAsXyzArray_risky(Glp, c, out num);
				}
				catch (Exception)
				{
					continue;
				}
				return res;
			}

			num = 0;
			return new double[0];

		}

		/// <summary>
		/// Priority is current point first, then the first point, then the last point. A true
		/// result tells the caller that the colour was changed and must be restored.
		/// </summary>
		protected virtual bool setPointColor(int iCur)
		{
			if (m_nCurrentPoint == iCur)
			{
				eGl.glColor((byte)0xEB, (byte)0xB4, (byte)0x00);
				return true;
			}
			if (iCur == 0)
			{
				eGl.glColor((byte)0x00, (byte)0xFF, (byte)0x00);
				return true;
			}
			if (iCur == m_vPointList_cm.Count-1)
			{
				eGl.glColor((byte)0xFF, (byte)0x00, (byte)0x00);
				return true;
			}
			return false;
		}

		private double[] getPointsAsXyzArray_risky(GLParameters Glp, EVector3D c, out int num)
		{
			// The buffer has room for Count+1 triples, which leaves one slot for the insertion
			// preview.
			double[] data = Glp.bufferpool.getDoubleArray((m_vPointList_cm.Count + 1) * 3);
			int actual = 0;
			int p = 0;
			for (; p < m_vPointList_cm.Count; p++)
			{
				EVector3D e = m_vPointList_cm[p];
				if (e == null) continue;
				// The preview is emitted just before the point at m_nInsertionIndex. For points
				// A,B,C with index 1, the output is A,I,B,C and num is 4. If the point at that
				// index is null, no preview is emitted.
				if (p == m_nInsertionIndex && m_InsertionPoint != null)
				{
					data[actual++] = m_InsertionPoint.x - c.x;
					data[actual++] = m_InsertionPoint.y - c.y;
					data[actual++] = m_InsertionPoint.z - c.z;
				}
				data[actual++] = e.x - c.x;
				data[actual++] = e.y - c.y;
				data[actual++] = e.z - c.z;
			}
			// After the loop p equals Count, so an index equal to Count appends the preview after
			// the last point.
			if (p == m_nInsertionIndex && m_InsertionPoint != null)
			{
				data[actual++] = m_InsertionPoint.x - c.x;
				data[actual++] = m_InsertionPoint.y - c.y;
				data[actual++] = m_InsertionPoint.z - c.z;
			}
			num = actual / 3;
			return data;
		}

		protected void drawInsertionPointGuides(GLParameters Glp)
		{
			if (m_InsertionPoint == null) return;
			if (m_nInsertionIndex == -1) return;
			// Guides are shown for MeasureObject instances, and for other types only when the
			// range/bearing display setting is on.
			if (GetType() != typeof(MeasureObject) && !Glp.StaticPar.DrawDigitizingRangeBearing) return;
			EVector3D pos = Glp.Camera.TargetENZ_cm;
			EVector3D insP = m_InsertionPoint;
			eGl.PushMatrix();
			eGl.glTranslate(insP.x - pos.x, insP.y - pos.y, insP.z - pos.z);
			Glp.DrawArrow(100);
			// Range is measured from the point before the insertion slot, and the bearing uses the
			// point before that. For example, index 3 gives range from point 2 and bearing against
			// point 1. Inserting at index 0 uses points 0 and 1 instead.
			int i0 = m_nInsertionIndex - 1;
			int i1 = i0 - 1;
			if (m_nInsertionIndex == 0)
			{
				i0 = 0;
				i1 = 1;
			}
			EVector3D P2 = m_InsertionPoint;
			if (0 <= i0 && i0 < m_vPointList_cm.Count)
			{
				EVector3D P1 = m_vPointList_cm[i0];
				// The distance is converted from cm to metres. The text is then drawn 100 cm below
				// the arrow's origin.
				double d_m = P1.Distance(m_InsertionPoint) * 0.01;
				eGl.glTranslate(0, 0, -100);
				DrawDataString(Glp, i1, P2, P1, ref d_m);
			}
			eGl.PopMatrix();
		}

		/// <summary>
		/// The index parameter receives the point before P1. The bearing is the angle between the
		/// previous segment P0→P1 and the new segment P1→P2, and it is added only when both
		/// segments have nonzero length.
		/// </summary>
		protected virtual void DrawDataString(GLParameters Glp, int i0, EVector3D P2, EVector3D P1, ref double d_m)
		{
			string rngBrgString = GlobalUnitScheme.GetXYValueText(d_m, 2, true, true);
			if (0 <= i0 && i0 < m_vPointList_cm.Count)
			{
				EVector3D P0 = m_vPointList_cm[i0];
				EVector3D P2_P1 = P2 - P1;
				EVector3D P1_P0 = P1 - P0;
				if (P2_P1.len() > 0 && P1_P0.len() > 0)
				{
					double bearing_deg = P1_P0.Angle(P2_P1);
					rngBrgString += "\n" + bearing_deg.ToString("N") + "deg";
				}
			}
			Glp.DrawStringPost(rngBrgString, 1, 2, true);
		}

		/// <summary>
		/// Node arrows and their handles are disabled in 2D display.
		/// </summary>
		private bool nodeArrowsEnabled(GLParameters glp)
		{
			return nodeArrowsEnabled() && !glp.Camera.Display2D;
		}

		protected virtual bool nodeArrowsEnabled()
		{
			return false;
		}

		/// <summary>
		/// A line still being added with fewer than two points is removed from its parent. All
		/// hover, insert and current-point state is then reset to none.
		/// </summary>
		public override void LostInputListener()
		{
			if (m_eMouseMode == mousemode.adding)
			{
				if (m_vPointList_cm.Count < 2)
				{
					ENMSelectable p = m_Parent as ENMSelectable;
					if (p != null)
						p.RemoveChild(this, RemoveEvents.ParentInitiated);
				}
			}
			SetCurrentPoint(-1);
			m_InsertionPoint = null;
			m_nInsertionIndex = -1;
			m_nHitIndex = -1;
			m_eMouseMode = mousemode.nothing;
		}

		public override bool OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyData == System.Windows.Forms.Keys.Escape)
			{
				GetDataModel().SetInputListenerToNothing();
				return true;
			}
			// KeyData includes the modifiers, so Shift+Delete and plain Delete match separately.
			// Plain Delete is consumed only when a point is current; otherwise the key goes to the
			// base handler.
			if (e.KeyData == (System.Windows.Forms.Keys.Delete | System.Windows.Forms.Keys.Shift))
			{
				onSplitLine();
				return true;
			}
			if (e.KeyData == System.Windows.Forms.Keys.Delete)
			{
				if (m_nCurrentPoint != -1)
				{
					removeCurrentPoint();
					return true;
				}
			}
			return base.OnKeyDown(e);
		}

		/// <summary>
		/// The first and last points cannot be split. Dialog choice 0 keeps the node on both sides,
		/// 1 removes it, and 2 cancels. The object must be an EDigitizedLine, or the cast throws.
		/// </summary>
		protected void onSplitLine()
		{
			if (m_nCurrentPoint <= 0 || m_nCurrentPoint >= m_vPointList_cm.Count - 1)
			{
				EMessageBox.ShowError("Can not split at end points", "Split line");
				return;
			}
			int i0 = EMessageBox.Show("Keep node on both sides or remove node and leave a gap?", "Split Line", "Split line|Remove node|Cancel");
			if (i0 == 2) return;

			ProjectTree.LinesManager.Split((EDigitizedLine)this, m_nCurrentPoint, i0==0);
		}

		/// <summary>
		/// Hit when the mouse ray passes within half of manipHeadSize_px, converted to cm at p's
		/// depth, of p. It reads the global camera, not a passed-in one.
		/// </summary>
		bool sphereHit(EVector3D p)
		{
			if (p == null) return false;
			ECamera c = GlobalSingleton.glp.Camera;
			double distToCamera = c.LogicSizeFast_cm(manipHeadSize_px * 0.5, p);

			return p.SquaredDistanceToLine(c.MouseRaySource, c.MouseRayDirection) < distToCamera * distToCamera;
		}

		/// <summary>
		/// The point number is shown 1-based and followed by the active drag mode.
		/// </summary>
		public override string getTouchInfoText(TouchedObject to)
		{
			string txt = GetLabel();
			if (m_nHitIndex != -1)
			{
				txt += " (Point " + (m_nHitIndex + 1) + ")";
				if (m_eDragMode == dragmode.terrain)
					txt += " Drag Terrain";
				else if (m_eDragMode == dragmode.vertically)
					txt += " Drag Vertical";
				else if (m_eDragMode == dragmode.towardsnext)
					txt += " Drag Towards Next";
				else if (m_eDragMode == dragmode.towardsprevious)
					txt += " Drag Towards Previous";
			}
			return txt;
		}

		/// <summary>
		/// m_nHitIndex is not cleared at the start. A hovered point stays hit until the ray moves
		/// beyond manipDistance_px from it or another point is hit. In the scan, the last sphere
		/// hit wins, while a hit on a vertical handle returns at once.
		/// </summary>
		protected void UpdateHitIndex(GLParameters glp)
		{
			EVector3D L1 = glp.Camera.MouseRaySource;
			EVector3D L2 = glp.Camera.MouseRayDirection;
			if (L1 == null) return;
			if (L2 == null) return;
			m_eDragMode = dragmode.nothing;
			for (int k = 0; k < m_vPointList_cm.Count; k++)
			{
				EVector3D p = m_vPointList_cm[k];
				if (p == null) continue;
				if (sphereHit(p))
				{
					m_nHitIndex = k;
					m_eDragMode = dragmode.terrain;
				}

				if (nodeArrowsEnabled(glp) && glp.getSphereSize_cm(p) < 50)
				{
					p = new EVector3D(p);
					p.z -= 100;

					if (sphereHit(p))
						{
						m_nHitIndex = k;
						m_eDragMode = dragmode.vertically;
						// The plane normal is the camera's z axis flattened to horizontal, which
						// gives a vertical plane facing the viewer. Moving the mouse up or down
						// then changes the hit height.
						EVector3D m_n = new EVector3D(glp.Camera.m_CamZ);
						m_n.z = 0;
						dragPlane = new EPlane(p, m_n);
						dragBeginPos = m_vPointList_cm[k];
						return;
						}
				}
			}

			if (m_nHitIndex != -1)
			{
				if (0 <= m_nHitIndex && m_nHitIndex < m_vPointList_cm.Count)
				{
					EVector3D p0 = m_vPointList_cm[m_nHitIndex];
					double maxDistance = glp.Camera.LogicSize_cm(manipDistance_px, p0);
					if (p0.SquaredDistanceToLine(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection) > maxDistance * maxDistance)
					{
						m_nHitIndex = -1;
						return;
					}
					// Handle checks run in order (vertical, previous, next), so a later hit
					// overrides the mode and plane set by an earlier one.
					if (manipvertical != null)
						if (sphereHit(manipvertical))
						{
							m_eDragMode = dragmode.vertically;
							EVector3D m_n = new EVector3D(glp.Camera.m_CamZ);
							m_n.z = 0;
							dragPlane = new EPlane(manipvertical, m_n);
							dragBeginPos = p0;
						}
					if (manipprev != null)
					{
						int iPrev = m_nHitIndex - 1;
						if (0 <= iPrev && iPrev < m_vPointList_cm.Count)
						{
							EVector3D indir1 = (m_vPointList_cm[iPrev] - p0).normalize();
							if (sphereHit(manipprev))
							{
								m_eDragMode = dragmode.towardsprevious;
								EVector3D n = new EVector3D(0, 0, -1);
								// The plane normal is perpendicular to the segment direction, so
								// the plane contains the segment and its horizontal perpendicular.
								EVector3D m_n = indir1.cross(n);
								EVector3D m_n0 = indir1.cross(m_n);
								dragPlane = new EPlane(manipprev, m_n0);
								dragBeginPos = p0;
							}
						}
					}
					if (manipnext != null)
					{
						int iNext = m_nHitIndex + 1;
						if (0 <= iNext && iNext < m_vPointList_cm.Count)
						{
							EVector3D indir2 = (m_vPointList_cm[iNext] - p0).normalize();
							if (sphereHit(manipnext))
							{
								m_eDragMode = dragmode.towardsnext;
								EVector3D n = new EVector3D(0, 0, -1);
								EVector3D m_n = indir2.cross(n);
								EVector3D m_n0 = indir2.cross(m_n);
								dragPlane = new EPlane(manipnext, m_n0);
								dragBeginPos = p0;
							}
						}
					}
				}
				else
				{
					m_nHitIndex = -1;
				}
			}
		}

		/// <summary>
		/// True when the handle projects more than 15 px from the hit point on screen. It returns
		/// false when a projection is missing or an exception occurs.
		/// </summary>
		protected bool enableManipulator(GLParameters glp, EVector3D manip)
		{
			try
			{
				if (m_vPointList_cm == null) return false;
				if (m_nHitIndex < 0) return false;
				if (m_nHitIndex >= m_vPointList_cm.Count) return false;
				EVector2D P0 = glp.Camera.ProjectToScreen(m_vPointList_cm[m_nHitIndex]);
				EVector2D P1 = glp.Camera.ProjectToScreen(manip);
				if (P0 == null) return false;
				if (P1 == null) return false;
				return P0.Distance(P1) > 15;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Deselecting clears the current point and the insertion preview. Selecting changes
		/// nothing here.
		/// </summary>
		public override void SetSelected(bool bSelected)
		{
			if (!bSelected)
			{
				SetCurrentPoint(-1);
				m_InsertionPoint = null;
				m_nInsertionIndex = -1;
			}
		}

		/// <summary>
		/// A null result leaves the insertion point from OnMouseMove unchanged.
		/// </summary>
		protected virtual EVector3D SnapInsertionPoint(GLParameters glp)
		{
			return null;
		}

		protected virtual bool FlyToNewPoint()
		{
			return false;
		}

		/// <summary>
		/// Takes the mouse touch position, or else the ray's hit on a horizontal plane through the
		/// camera target. It then chooses where the new point goes: index 0 with no current point,
		/// append when the last point is current, and otherwise before the current point.
		/// </summary>
		protected void UpdateInsertionPoint(GLParameters glp)
		{
			int num_p = m_vPointList_cm.Count - 1;
			EVector3D pos = MouseTouchInfo.Position_cm;
			if (pos == null)
			{
				EPlane plane = new EPlane(glp.Camera.TargetENZ_cm, new EVector3D(0, 0, 1));
				plane.RayIntersection3D(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, ref m_InsertionPoint);
			}
			else
			{
				m_InsertionPoint = new EVector3D(pos);
			}
			snapToGridOnShift(glp, m_InsertionPoint);
			m_nInsertionIndex = m_nCurrentPoint;
			if (m_nCurrentPoint == -1)
			{
				m_nInsertionIndex = 0;
				return;
			}
			if (m_nCurrentPoint == num_p)
			{
				m_nInsertionIndex = num_p + 1;
			}
			// For interior points, the insertion moves after the current point when the mouse lies
			// in the prev→next direction. For example, with points at x=0,10,20, current 1 and
			// mouse at 14, the dot product is 4·20>0, so the index becomes 2. A mouse at 6 keeps
			// index 1.
			if (m_InsertionPoint != null && 0 < m_nInsertionIndex && m_nInsertionIndex < num_p)
			{
				EVector3D p0 = m_vPointList_cm[m_nInsertionIndex - 1];
				EVector3D p1 = m_vPointList_cm[m_nInsertionIndex];
				EVector3D p2 = m_vPointList_cm[m_nInsertionIndex + 1];
				EVector3D d0_m = m_InsertionPoint - p1;
				EVector3D d1_m = p2 - p0;
				if (d0_m.dot(d1_m) > 0)
				{
					m_nInsertionIndex++;
				}
			}
		}

		/// <summary>
		/// With Shift held, x and y are rounded to a grid anchored at the first point, or at the
		/// origin when the list is empty; z is untouched. The step is a nice value for 50 px,
		/// converted to metres for FindNiceStep and back to cm. Math.Round rounds halves to even:
		/// with step 100, anchor 30 and p.x=280, 2.5 rounds to 2, giving 230.
		/// </summary>
		private void snapToGridOnShift(GLParameters glp, EVector3D p)
		{
			if (KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.ShiftKey).IsPressed)
			{
				double grid_m = Geometry.FindNiceStep(glp.Camera.LogicSize_cm(50, p) * .01, GlobalUnitScheme.GetXYUnitScale()) * 100;
				double x_m = 0;
				double y_m = 0;
				if (m_vPointList_cm.Count > 0)
				{
					x_m = m_vPointList_cm[0].x;
					y_m = m_vPointList_cm[0].y;
				}
				double dx_m = p.x - x_m;
				double dy_m = p.y - y_m;
				p.x = x_m + Math.Round(dx_m / grid_m) * grid_m;
				p.y = y_m + Math.Round(dy_m / grid_m) * grid_m;
			}
		}

		/// <summary>
		/// Ends adding and reports the full index range to UpdateData. The mode is nothing after
		/// the first block, so the dragging branch can only run when the first one did not.
		/// </summary>
		public override bool OnDoubleClick(GLParameters Glp, EventArgs e)
		{
			if (m_eMouseMode == mousemode.adding)
			{
				GetDataModel().SetInputListenerToNothing();
				m_eMouseMode = mousemode.nothing;
				m_nInsertionIndex = -1;
				UpdateData(0, m_vPointList_cm.Count - 1);
			}
			if (m_eMouseMode == mousemode.dragging)
			{
				GlobalSingleton.DataModel.SetInputListener(this, null, "SquareCross.cur");
				m_eMouseMode = mousemode.adding;
			}
			return true;
		}

		/// <summary>
		/// Receives the first and last index of changed points; OnDoubleClick passes 0 and Count-1.
		/// </summary>
		protected virtual void UpdateData(int i0, int i1)
		{
		}

		/// <summary>
		/// Called after a drag is released without merging into a neighbour.
		/// </summary>
		protected virtual void OnPointMoved()
		{
		}

		protected virtual void OnPointAdded(int nIndex, EVector3D p)
		{
		}

		protected virtual void OnPointRemoved()
		{
		}




		/// <summary>
		/// While dragging, the mouse snaps only to touchLines, which exclude the dragged point.
		/// When selected and idle, a hovered point replaces the polyline snap result.
		/// </summary>
		public override TouchedObject GetMouseTouchPoint(GLParameters glp)
		{
			if (m_Polyline == null) return null;
			if (m_vPointList_cm == null) return null;
			EVector3D p = null;
			int cookie;
			if (m_eMouseMode == mousemode.dragging)
            {
				foreach(EPolyline3D poly in touchLines)
                {
					p = poly.snapMouse(glp, true, out cookie);
					if (p != null) break;
				}
            }
			else
				p = m_Polyline.snapMouse(glp, true, out cookie);
			if (IsSelected(this) && m_eMouseMode == mousemode.nothing )
				{
				UpdateHitIndex(glp);
				if (m_nHitIndex != -1)
					{
					p = m_vPointList_cm[m_nHitIndex];
					}
				}
			if (p == null) return null;
			return new TouchedObject(p, this);
		}

		public override bool OnMouseMove(GLParameters glp, System.Windows.Forms.MouseEventArgs e)
		{
			bool ret = false;
			EVector3D raySource = glp.Camera.MouseRaySource;
			EVector3D rayDir = glp.Camera.MouseRayDirection;
			// Hover input goes to the base handler only when idle. Adding and dragging always
			// report the move as handled.
			if (m_eMouseMode == mousemode.nothing)
			{
				ret |= base.OnMouseMove(glp, e);
			}
			if (m_eMouseMode == mousemode.adding)
			{
				ret = true;
			}
			else if (m_eMouseMode == mousemode.dragging)
			{
				EVector3D newpos = null;
				if (m_eDragMode == dragmode.vertically)
				{
					if (dragPlane.RayIntersection3D(raySource, rayDir, ref newpos))
					{
						EVector3D m_u = new EVector3D(0, 0, 1);
						// Only the height difference between the ray's plane hit and the plane
						// origin is added, so x and y keep their start values.
						double distin_m = (newpos - dragPlane.m_P).dot(m_u);
						EVector3D n = new EVector3D(dragBeginPos);
						n.z += distin_m;
						m_vPointList_cm[m_nHitIndex] = n;
					}
				}
				else if (m_eDragMode == dragmode.towardsprevious)
				{
					if (dragPlane.RayIntersection3D(raySource, rayDir, ref newpos))
					{
						int dmy = m_nHitIndex - 1;
						if (0 <= dmy && dmy < m_vPointList_cm.Count)
						{
							// The point moves from its start position along the vector from the
							// handle to the neighbour, scaled by project's result for the plane
							// hit.
							EVector3D indir = m_vPointList_cm[dmy] - dragPlane.m_P;
							EVector3D viewdir = newpos - dragPlane.m_P;
							double scale = indir.project(viewdir);

							m_vPointList_cm[m_nHitIndex] = dragBeginPos + indir * scale;
						}
					}
				}
				else if (m_eDragMode == dragmode.towardsnext)
				{
					if (dragPlane.RayIntersection3D(raySource, rayDir, ref newpos))
					{
						int dmy = m_nHitIndex + 1;
						if (0 <= dmy && dmy < m_vPointList_cm.Count)
						{
							EVector3D indir = m_vPointList_cm[dmy] - dragPlane.m_P;
							EVector3D viewdir = newpos - dragPlane.m_P;
							double scale = indir.project(viewdir);

							m_vPointList_cm[m_nHitIndex] = dragBeginPos + indir * scale;
						}
					}
				}
				else if (m_eDragMode == dragmode.terrain)
				{
					if (0 <= m_nHitIndex && m_nHitIndex < m_vPointList_cm.Count)
					{
						// Terrain drag mutates the point in place. It uses the touch position, or
						// else the ray's hit on a horizontal plane through the point. If neither
						// exists, it returns without moving.
						EVector3D hit = MouseTouchInfo.Position_cm;
						if (hit == null)
						{
							EVector3D dy = new EVector3D(m_vPointList_cm[m_nHitIndex]);
							EVector3D newhit = null;
							EPlane dx = new EPlane(dy, new EVector3D(0, 0, 1));
							if (!dx.RayIntersection3D(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, ref newhit) || newhit == null)
								return true;
							m_vPointList_cm[m_nHitIndex].x = newhit.x;
							m_vPointList_cm[m_nHitIndex].y = newhit.y;
							m_vPointList_cm[m_nHitIndex].z = newhit.z;
						}
						else
						{
							m_vPointList_cm[m_nHitIndex].x = hit.x;
							m_vPointList_cm[m_nHitIndex].y = hit.y;
							m_vPointList_cm[m_nHitIndex].z = hit.z;
						}
						snapToGridOnShift(glp, m_vPointList_cm[m_nHitIndex]);
					}
				}
				ret = true;
			}
			if (m_eMouseMode == mousemode.adding)
			{
				UpdateInsertionPoint(glp);
			}
			return ret;
		}

		/// <summary>
		/// A left press on a hovered point while idle starts a drag. It builds touchLines from the
		/// points before and after the hit one, and stores the original position for the guide
		/// lines. It returns true in every case.
		/// </summary>
		public override bool OnMouseDown(GLParameters Glp, System.Windows.Forms.MouseEventArgs e)
		{
			if ((e.Button == System.Windows.Forms.MouseButtons.Left) && m_eMouseMode == mousemode.nothing && 0 <= m_nHitIndex && m_nHitIndex < m_vPointList_cm.Count)
			{
				touchLines = new List<EPolyline3D>(2);
				if (m_nHitIndex > 0)
					{
					List <EVector3D> range = m_vPointList_cm.GetRange(0, m_nHitIndex);
					EPolyline3D poly = new EPolyline3D();
					poly.SetPoints(range);
					touchLines.Add(poly);
					}
				if (m_nHitIndex < m_vPointList_cm.Count-1)
					{
					List<EVector3D> range = m_vPointList_cm.GetRange(m_nHitIndex+1, m_vPointList_cm.Count -1 - m_nHitIndex);
					EPolyline3D poly = new EPolyline3D();
					poly.SetPoints(range);
					touchLines.Add(poly);
					}
				m_FromPoint = new EVector3D(m_vPointList_cm[m_nHitIndex]);
				m_eMouseMode = mousemode.dragging;
				SetCurrentPoint(m_nHitIndex);
				m_InsertionPoint = null;
				m_nInsertionIndex = -1;
			}
			if (m_eMouseMode == mousemode.dragging)
			{
				GlobalSingleton.LogMessage(GetTypeName() + " [" + GetLabel() + "]: Dragging point " + (m_nCurrentPoint + 1) + "/" + m_vPointList_cm.Count);
			}
			return true;
		}

		public override bool OnMouseUp(GLParameters Glp, System.Windows.Forms.MouseEventArgs e)
		{
			// A click while adding inserts the preview unless AllowNewPoints refuses or the point
			// equals the one already at that index. A release after a real drag (not a click)
			// merges the point into an identical neighbour or reports the move.
			if ((e.Button == System.Windows.Forms.MouseButtons.Left) && (m_eMouseMode != mousemode.nothing))
			{
				if (m_eMouseMode == mousemode.adding)
				{
					if (Glp.m_bClicked)
					{
						if ((m_InsertionPoint != null) && (0 <= m_nInsertionIndex) && (m_nInsertionIndex <= m_vPointList_cm.Count) && AllowNewPoints() && !samePoint())
						{
							m_vPointList_cm.Insert(m_nInsertionIndex, m_InsertionPoint);
							SetCurrentPoint(m_nInsertionIndex);
							OnPointAdded(m_nCurrentPoint, m_InsertionPoint);
							if (FlyToNewPoint())
								Glp.Camera.FlyTo(m_InsertionPoint.x, m_InsertionPoint.y, m_InsertionPoint.z);
						}
					}
				}
				else if (m_eMouseMode == mousemode.dragging)
				{
					if (Glp.m_bClicked == false)
					{
						if (snappedToPrev())
						{
							removeCurrentPoint();
							// removeCurrentPoint may already have clamped the current index when
							// the last point was removed. The check avoids decrementing it twice.
							// This decrement sets the field directly, without raising
							// CurrentPointChanged. For example, dragging point 3 onto point 2 of
							// five points removes 3 and leaves current and hit at 2.
							if (m_nCurrentPoint == m_nHitIndex)
								m_nCurrentPoint--;
							m_nHitIndex--;
						}
						else if (snappedToNext())
						{
							// Merging into the next point needs no index change, because that
							// point shifts down into the removed slot.
							removeCurrentPoint();
						}
						else
						{
							OnPointMoved();
						}
					}
					m_InsertionPoint = null;
					m_nInsertionIndex = -1;
					m_eMouseMode = mousemode.nothing;
					// The drag ends with left-mouse camera rotation set back on.
					Glp.Camera.m_bLeftMouseRotation = true;
				}
			}
			return true;
		}

		/// <summary>
		/// Compares only with the point that the insert would push forward. Appending or an empty
		/// list never counts as a duplicate.
		/// </summary>
		private bool samePoint()
		{
			if (m_vPointList_cm.Count == 0) return false;
			if (m_vPointList_cm.Count == m_nInsertionIndex) return false;
			return m_vPointList_cm[m_nInsertionIndex].equalTo(m_InsertionPoint);
		}

		/// <summary>
		/// Stores the removed position, rebuilds the bounding box from the remaining points, then
		/// runs the hook. The current index is clamped to the new last index, which is -1 when the
		/// list becomes empty.
		/// </summary>
		protected virtual void removeCurrentPoint()
		{
			if (0 <= m_nCurrentPoint && m_nCurrentPoint < m_vPointList_cm.Count)
			{
				m_FromPoint = new EVector3D(m_vPointList_cm[m_nCurrentPoint]);
				m_vPointList_cm.RemoveAt(m_nCurrentPoint);
				m_BoundingBox_cm.Reset();
				m_BoundingBox_cm.Add(m_vPointList_cm);
				OnPointRemoved();
				if (m_nCurrentPoint >= m_vPointList_cm.Count)
				{
					SetCurrentPoint(m_vPointList_cm.Count - 1);
				}
			}
		}

		/// <summary>
		/// True when the hit point equals its predecessor by equalTo, meaning it was dropped onto
		/// it.
		/// </summary>
		private bool snappedToPrev()
		{
			if (0 <= m_nHitIndex && m_nHitIndex < m_vPointList_cm.Count)
			{
				int nPrev = m_nHitIndex - 1;
				if (nPrev >= 0)
				{
					if (m_vPointList_cm[nPrev].equalTo(m_vPointList_cm[m_nHitIndex]))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool snappedToNext()
		{
			if (0 <= m_nHitIndex && m_nHitIndex < m_vPointList_cm.Count)
			{
				int nNext = m_nHitIndex + 1;
				if (nNext < m_vPointList_cm.Count)
				{
					if (m_vPointList_cm[nNext].equalTo(m_vPointList_cm[m_nHitIndex]))
					{
						return true;
					}
				}
			}
			return false;
		}

		public virtual bool AllowNewPoints() { return true; }

		public override bool LevelAdjust(ENMSelectable.LevelAdjuster.Adjuster Adjuster)
		{
			return Adjuster.Adjust(m_vPointList_cm);
		}

		/// <summary>
		/// Rebuilt at each drag start, with at most two polylines.
		/// </summary>
		protected List<EPolyline3D> touchLines = new List<EPolyline3D>();
	}
}
