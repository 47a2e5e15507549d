/*
 * Provides an interactive 3D gizmo that moves and rotates a host object through the mouse.
 * collectMouseTouch casts the mouse ray against the axis arrows, plane squares and rotation rings,
 * and keeps the hit nearest the camera as the hover tool. OnMouseDown turns that hover into the
 * active mode. OnMouseMove then moves the gizmo point or updates the ring angle, and
 * ApplyTempTransformations previews the change on the GL matrix. OnMouseUp commits the change to
 * the host through ApplyTransformation or ApplyRotation and re-reads the host position. MovePivot
 * switches to a pivot mode where only the gizmo moves, and the new point is reported through
 * onPivotMoved when the dialog closes.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{


	/// <summary>
	/// The host is held only through a WeakReference, so the gizmo does not keep it alive; each use
	/// reads _host.Target again, and OnMouseUp skips the commit when that is null.
	/// </summary>
	public class Manipulator : ENMSelectable, ITool
	{
		/// <summary>
		/// Passed to IManipulatable.ApplyRotation in OnMouseUp to name the rotation axis.
		/// </summary>
		public enum Axis { X, Y, Z }

		/// <summary>
		/// The flags are combined only in _enabledTools; _transformHover and _transformMode always
		/// hold a single value, because they are compared with == throughout.
		/// </summary>
		[Flags]
		public enum TransformType
		{
			None = 0,
			X = 1,
			Y = 2,
			Z = 4,
			RotX = 8,
			RotY = 16,
			RotZ = 32,
			XY = 64,
			YZ = 128,
			XZ = 256
		}

		/// <summary>
		/// Set by Enable and Disable; while false, collectMouseTouch returns at once and the gizmo
		/// can never be hovered or dragged.
		/// </summary>
		public bool IsEnabled;
		/// <summary>
		/// Chosen by collectMouseTouch as the candidate nearest the camera; OnMouseDown starts a
		/// drag only when this is not None.
		/// </summary>
		private TransformType _transformHover = TransformType.None;
		/// <summary>
		/// None while idle and one tool during a drag. collectMouseTouch does nothing while this is
		/// set, so the hover stays frozen until OnMouseUp resets it to None.
		/// </summary>
		private TransformType _transformMode = TransformType.None;
		/// <summary>
		/// The ring angle at the moment the drag started; it is the reference for snapping and for
		/// the committed rotation delta.
		/// </summary>
		private double _rotStartAngle = 0;
		/// <summary>
		/// Set on the mouse down that starts a drag, so the first OnMouseMove records
		/// _mouseTranslateOffset instead of moving the point.
		/// </summary>
		private bool _firstMouseDown = false;

		/// <summary>
		/// Distance between the first ray hit and the pivot during a translate drag; it is
		/// subtracted on every move so the gizmo does not jump under the cursor.
		/// </summary>
		private EVector3D _mouseTranslateOffset = new EVector3D();

		/// <summary>
		/// Current gizmo position; translate drags move it, and OnMouseUp commits the difference
		/// from _oldDrawPoint.
		/// </summary>
		private EVector3D _drawPoint;
		/// <summary>
		/// Gizmo position at the last sync with the host; _drawPoint minus this value is the
		/// pending translation.
		/// </summary>
		private EVector3D _oldDrawPoint;
		/// <summary>
		/// Offset from _drawPoint to the last ring hit found by MouseOverRotate; collectMouseTouch
		/// reads it right after each successful call.
		/// </summary>
		private EVector3D _rotInter = new EVector3D();
		private Dictionary<EVector3D, TransformType> _possibleMouseOver = new Dictionary<EVector3D, TransformType>();

		/// <summary>
		/// Gizmo size in world units: it scales the arrows and rings and sets every hit tolerance.
		/// </summary>
		private double _dLogicSize;

		WeakReference _host;
		/// <summary>
		/// _angleX, _angleY and _angleZ are recomputed by each DrawRotateTool from the
		/// camera-to-pivot vector; they decide which half of each ring is coloured and which half
		/// can be picked.
		/// </summary>
		double _angleX = 0;
		double _angleY = 0;
		double _angleZ = 0;
		/// <summary>
		/// Ring angle under the cursor while hovering, or dragged to while rotating; it places the
		/// rotation pipe, and its difference from _rotStartAngle is the rotation.
		/// </summary>
		double _rotInterAngleX = 0;
		double _rotInterAngleY = 0;
		double _rotInterAngleZ = 0;

		/// <summary>
		/// Recorded on the first DrawTranslateTool call and replayed for every arrow and its
		/// outline.
		/// </summary>
		GLPlayList m_arrowList = new GLPlayList();

		public delegate void onPivotMoved_del(EVector3D newPivot);
		/// <summary>
		/// Must be set before MovePivot, which throws otherwise; it is called with _drawPoint when
		/// the pivot dialog closes with the first button.
		/// </summary>
		public onPivotMoved_del onPivotMoved;

		/// <summary>
		/// All nine tools by default; the constructor narrows this for 2D, and MovePivot swaps it
		/// out for a while.
		/// </summary>
		TransformType _enabledTools = Manipulator.GetAllTools();
		public static TransformType GetAllMovementTools() { return TransformType.X | TransformType.Y | TransformType.Z | TransformType.XY | TransformType.YZ | TransformType.XZ; }
		public static TransformType GetAllRotationTools() { return TransformType.RotX | TransformType.RotY | TransformType.RotZ; }
		public static TransformType GetAllTools() { return GetAllMovementTools() | GetAllRotationTools(); }


		/// <summary>
		/// Reads the host position at once, so host must not be null. In 2D mode only X, Y, XY and
		/// RotZ stay enabled, so Z, the vertical planes and the X/Y rings are never hit-tested.
		/// </summary>
		public Manipulator(IManipulatable host, bool only2D = false)
		{
			_host = new WeakReference(host);
			UpdateManipulatorPosition();
			_oldDrawPoint = _drawPoint;

			if (host is ESelectable)
				m_Parent = host as ESelectable;

			if (only2D)
			{
				_enabledTools = TransformType.X | TransformType.Y | TransformType.RotZ | TransformType.XY;
			}
		}

		bool _pivotMode = false;
		TransformType _oldEnabledTools = TransformType.None;
		System.Windows.Forms.Form _pivotForm = null;

		/// <summary>
		/// The pivot dialog made by MovePivot is owned here and disposed with the gizmo.
		/// </summary>
		public override void Dispose()
		{
			if (_pivotForm != null)
				_pivotForm.Dispose();

			base.Dispose();
		}

		/// <summary>
		/// Resets both points to the host position, which clears any pending translation that
		/// OnMouseUp would commit.
		/// </summary>
		public void UpdateManipulatorPosition()
		{
			IManipulatable host = _host.Target as IManipulatable;
			_drawPoint = host.GetManipulatorPosition();
			_oldDrawPoint = _drawPoint;
		}

		public bool IsActive()
		{
			return _transformMode != TransformType.None;
		}

		/// <summary>
		/// EnableTools ORs flags in and DisableTools masks them out; both return the resulting set.
		/// From all tools, DisableTools(GetAllRotationTools()) leaves the six movement flags.
		/// </summary>
		public TransformType EnableTools(TransformType tools)
		{
			_enabledTools |= tools;
			return _enabledTools;
		}

		public TransformType DisableTools(TransformType tools)
		{
			_enabledTools = _enabledTools & ~tools;
			return _enabledTools;
		}

		/// <summary>
		/// Clears the data model's current input listener before registering this gizmo, so the two
		/// do not both receive input.
		/// </summary>
		public void Enable()
		{
			GetDataModel().SetInputListenerToNothing();
			GetDataModel().SetManipulator(this);
			IsEnabled = true;
		}

		public void Disable()
		{
			GetDataModel().SetManipulator(null);
			IsEnabled = false;
		}

		/// <summary>
		/// The arrow is modelled once along local Z at unit size: a shaft of radius 0.025 from 0 to
		/// 0.8, then a cone of base radius 0.075 from 0.8 to 1.0. The two glTranslate calls add
		/// 0.77 and 0.03.
		/// </summary>
		void DrawTranslateTool(GLParameters glp)
		{
			if (!m_arrowList.isRecorded())
			{
				int unitSize = 1;
				double mainLength = unitSize * 0.05;
				double headSize = unitSize * 0.15;
				double size = unitSize * 0.20;
				double headLength = size * 0.15;
				double lineStrength = unitSize - size;

				m_arrowList.beginRecord();
				eGl.PushMatrix();
				eGl.DrawCylinder(mainLength / 2.0, mainLength / 2.0, lineStrength, 12, false);
				eGl.glTranslate(0, 0, lineStrength - headLength);
				eGl.glTranslate(0, 0, headLength);
				eGl.DrawCylinder(headSize / 2.0, 0, size, 12, false);
				eGl.PopMatrix();
				m_arrowList.endRecord();
			}
			eGl.PushMatrix();

			// Scaling by _dLogicSize turns the unit arrow into gizmo size. Rotating 90° about Y
			// points local Z along world X for the first arrow.
			eGl.Scale(_dLogicSize, _dLogicSize, _dLogicSize);
			eGl.Rotate(90, 0, 1, 0);
			// X
			{
				const int factor = 1;
				eGl.PushMatrix();
				// Each arrow is first drawn in black, 1.2 times wider, and then drawn again in
				// colour on top, which gives it a dark outline.
				eGl.Scale(1.2 * factor, 1.2 * factor, 1 * factor);
				eGl.glColor(0, 0, 0);
				m_arrowList.play();
				eGl.PopMatrix();
				// Colour choice: yellow when hovered while idle, grey while another tool that does
				// not move along X is active, and red otherwise.
				if (_transformHover == TransformType.X && _transformMode == TransformType.None)
					eGl.glColor(255 * factor, 255 * factor, 0 * factor);
				else
					if ((_transformMode != TransformType.None) &&
						(_transformMode != TransformType.X) &&
						(_transformMode != TransformType.XY) &&
						(_transformMode != TransformType.XZ))
					eGl.glColor(200 * factor, 200 * factor, 200 * factor);
				else
					eGl.glColor(255 * factor, 0 * factor, 0 * factor);
				m_arrowList.play();
				// While X, XY or XZ is being dragged, a long line along the axis is drawn as a
				// guide; it is ±10000 local units, which the earlier scale multiplies by
				// _dLogicSize.
				if ((_transformMode == TransformType.X) ||
					(_transformMode == TransformType.XY) ||
					(_transformMode == TransformType.XZ))
				{
					{
						eGl.glColor(255 * factor, 0 * factor, 0 * factor);
						eGl.BeginLines();
						eGl.glVertex(0 * factor, 0 * factor, -10000 * factor);
						eGl.glVertex(0 * factor, 0 * factor, 10000 * factor);
						eGl.End();

					}
				}
			}
			// Combined with the earlier Rotate(90, 0,1,0), rotating -90° about X maps local Z onto
			// world Y for the second arrow.
			eGl.Rotate(-90, 1, 0, 0);
			// Y
			{
				const int factor = 1;
				eGl.PushMatrix();
				eGl.Scale(1.2 * factor, 1.2 * factor, 1 * factor);
				eGl.glColor(0 * factor, 0 * factor, 0 * factor);
				m_arrowList.play();
				eGl.PopMatrix();
				if (_transformHover == TransformType.Y && _transformMode == TransformType.None)
					eGl.glColor(255 * factor, 255 * factor, 0 * factor);
				else
					if ((_transformMode != TransformType.None) &&
						(_transformMode != TransformType.Y) &&
						(_transformMode != TransformType.XY) &&
						(_transformMode != TransformType.YZ))
					eGl.glColor(200 * factor, 200 * factor, 200 * factor);
				else
					eGl.glColor(0 * factor, 255 * factor, 0 * factor);
				m_arrowList.play();
				if ((_transformMode == TransformType.Y) ||
					(_transformMode == TransformType.XY) ||
					(_transformMode == TransformType.YZ))
				{
					{
						eGl.glColor(0 * factor, 255 * factor, 0 * factor);
						eGl.BeginLines();
						eGl.glVertex(0 * factor, 0 * factor, -10000 * factor);
						eGl.glVertex(0 * factor, 0 * factor, 10000 * factor);
						eGl.End();

					}
				}
			}
			// After this third rotation, local Z again lies along world Z for the last arrow.
			eGl.Rotate(-90, 0, 1, 0);
			// Z
			{
				const int factor = 1;
				eGl.PushMatrix();
				eGl.Scale(1.2 * factor, 1.2 * factor, 1 * factor);
				eGl.glColor(0 * factor, 0 * factor, 0 * factor);
				m_arrowList.play();
				eGl.PopMatrix();
				// Only the Z arrow checks its enabled flag, and only for the coloured pass; when Z
				// is off, the black outline copy is still drawn.
				if (_enabledTools.HasFlag(TransformType.Z))
				{
					if (_transformHover == TransformType.Z && _transformMode == TransformType.None)
						eGl.glColor(255 * factor, 255 * factor, 0 * factor);
					else
						if ((_transformMode != TransformType.None) &&
							(_transformMode != TransformType.Z) &&
							(_transformMode != TransformType.XZ) &&
							(_transformMode != TransformType.YZ))
						eGl.glColor(200 * factor, 200 * factor, 200 * factor);
					else
						eGl.glColor(0 * factor, 0 * factor, 255 * factor);
					m_arrowList.play();
					if ((_transformMode == TransformType.Z) ||
						(_transformMode == TransformType.XZ) ||
						(_transformMode == TransformType.YZ))
					{
						{
							eGl.glColor(0 * factor, 0 * factor, 255 * factor);
							eGl.BeginLines();
							eGl.glVertex(0 * factor, 0 * factor, -10000 * factor);
							eGl.glVertex(0 * factor, 0 * factor, 10000 * factor);
							eGl.End();

						}
					}
				}



			}
			eGl.PopMatrix();

			eGl.PushMatrix();
			// This block is outside the scaled matrix, so the 0.3 square size is multiplied by
			// _dLogicSize directly, which matches the 0.3 limit in MouseOverTranslatePlane.
			double halfSize = 0.3 * _dLogicSize;
			eGl.glColor(255, 255, 0);

			if (_transformHover == TransformType.XY)
				eGl.glRect(0, 0, halfSize, halfSize);

			// Rotating 90° about X turns the local XY rectangle into the XZ plane; the next 90°
			// about Y turns it into the YZ plane.
			eGl.Rotate(90, 1, 0, 0);
			if (_transformHover == TransformType.XZ)
				eGl.glRect(0, 0, halfSize, halfSize);

			eGl.Rotate(90, 0, 1, 0);
			if (_transformHover == TransformType.YZ)
				eGl.glRect(0, 0, halfSize, halfSize);


			eGl.PopMatrix();
		}
		/// <summary>
		/// Draws nothing during a drag. Otherwise it draws yellow outlines along the two outer
		/// edges of each enabled plane square and a translucent fill inset by 3% of the gizmo size.
		/// </summary>
		void DrawTransparentTranslateTool()
		{
			if (_transformMode != TransformType.None)
				return;

			eGl.PushMatrix();
			eGl.glColor(255, 255, 0);
			double halfSize = 0.3 * _dLogicSize;

			eGl.glColor(255, 255, 0);
			if (_enabledTools.HasFlag(TransformType.XY))
			{
				eGl.BeginLineStrip();
				eGl.glVertex(halfSize, 0, 0);
				eGl.glVertex(halfSize, halfSize, 0);
				eGl.glVertex(0, halfSize, 0);
				eGl.End();
			}
			if (_enabledTools.HasFlag(TransformType.YZ))
			{				
				eGl.BeginLineStrip();
				eGl.glVertex(0, halfSize, 0);
				eGl.glVertex(0, halfSize, halfSize);
				eGl.glVertex(0, 0, halfSize);
				eGl.End();
			}
			if (_enabledTools.HasFlag(TransformType.XZ))
			{
				eGl.BeginLineStrip();
				eGl.glVertex(0, 0, halfSize);
				eGl.glVertex(halfSize, 0, halfSize);
				eGl.glVertex(halfSize, 0, 0);
				eGl.End();
			}
			eGl.glColor(255, 255, 0, 100);
			double hs = _dLogicSize * 0.03;

			if (_enabledTools.HasFlag(TransformType.XY))
				eGl.glRect(hs, hs, halfSize, halfSize);

			eGl.Rotate(90, 1, 0, 0);
			if (_enabledTools.HasFlag(TransformType.YZ))
				eGl.glRect(hs, hs, halfSize, halfSize);

			eGl.Rotate(90, 0, 1, 0);
			if (_enabledTools.HasFlag(TransformType.XZ))
				eGl.glRect(hs, hs, halfSize, halfSize);


			eGl.PopMatrix();
		}

		/// <summary>
		/// The ring angles come from the camera-to-pivot vector at each draw, so the coloured
		/// halves follow the camera. The first pass draws every enabled ring in the background
		/// colour at line width 2, then the second pass draws the coloured and grey halves at width
		/// 1 on top.
		/// </summary>
		void DrawRotateTool(GLParameters glp)
		{
			var v = _drawPoint - glp.Camera.PositionENZ_cm;
			_angleX = Math.Atan2(v.z, v.y - 1) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
			_angleY = Math.Atan2(v.z, v.x - 1) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
			_angleZ = Math.Atan2(v.y, v.x - 1) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;

			double rotCircleSize = _dLogicSize;

			eGl.PushMatrix();
			eGl.LineWidth(2);
			eGl.glColor(glp.getBackgroundColor());

			// RotZ uses the local XY plane; after the rotations below, RotY uses XZ and RotX uses
			// YZ, the same planes MouseOverRotate tests.
			if (_enabledTools.HasFlag(TransformType.RotZ))
				DrawCircle(rotCircleSize, _angleZ);

			eGl.Rotate(90, 1, 0, 0);
			if (_enabledTools.HasFlag(TransformType.RotY))
				DrawCircle(rotCircleSize, _angleY);

			eGl.Rotate(90, 0, 1, 0);
			if (_enabledTools.HasFlag(TransformType.RotX))
				DrawCircle(rotCircleSize, _angleX);


			eGl.LineWidth(1);
			eGl.PopMatrix();

			eGl.PushMatrix();

			if (_enabledTools.HasFlag(TransformType.RotZ))
			{
				eGl.glColor(0, 0, 255);
				DrawCircle(rotCircleSize, _angleZ);
				if (_transformHover == TransformType.RotZ)
					DrawRotationPipe(_rotInterAngleZ);
				eGl.glColor(100, 100, 100);
				// The grey half covers angle+270 to angle+450, centred on the ring angle itself;
				// the coloured half is centred on angle+180.
				DrawCircle(rotCircleSize, _angleZ + 180);
			}

			eGl.Rotate(90, 1, 0, 0);
			if (_enabledTools.HasFlag(TransformType.RotY))
			{
				eGl.glColor(0, 255, 0);
				DrawCircle(rotCircleSize, _angleY);
				if (_transformHover == TransformType.RotY)
					DrawRotationPipe(_rotInterAngleY);
				eGl.glColor(100, 100, 100);
				DrawCircle(rotCircleSize, _angleY + 180);
			}

			eGl.Rotate(90, 0, 1, 0);
			if (_enabledTools.HasFlag(TransformType.RotX))
			{
				eGl.glColor(255, 0, 0);
				DrawCircle(rotCircleSize, _angleX);
				if (_transformHover == TransformType.RotX)
					DrawRotationPipe(_rotInterAngleX);
				eGl.glColor(100, 100, 100);
				DrawCircle(rotCircleSize, _angleX + 180);
			}

			eGl.PopMatrix();
		}

		/// <summary>
		/// Draws half a circle in the local XY plane, with vertices every 5° from angle+90 toward
		/// angle+270, centred on the direction angle+180.
		/// </summary>
		void DrawCircle(double radius, double angle)
		{
			eGl.BeginLineStrip();
			for (double a = angle + 90; a <= angle + 270; a += 5)
			{
				double rad = a * Alvetro.Common.MGeometry.Geometry.DEG2RAD;
				eGl.glVertex(Math.Cos(rad) * radius, Math.Sin(rad) * radius);
			}
			eGl.End();
		}

		/// <summary>
		/// Builds a short arc at the ring radius from rotAngle-10 in 8° steps, which gives three
		/// points at -10, -2 and +6. It draws a pipe of radius 0.1·size through them, with a sphere
		/// at each end.
		/// </summary>
		void DrawRotationPipe(double rotAngle)
		{
			eGl.PushMatrix();
			eGl.LineWidth(8);

			List<EVector3D> positions = new List<EVector3D>();
			for (double a = rotAngle - 10; a <= rotAngle + 10; a += 8)
			{
				double rad = a * Alvetro.Common.MGeometry.Geometry.DEG2RAD;
				positions.Add(new EVector3D(Math.Cos(rad) * _dLogicSize, Math.Sin(rad) * _dLogicSize, 0));
			}
			WGle.gle.DrawPipe(eGl.newPositionArray(positions, null), positions.Count, _dLogicSize * 0.1);

			eGl.glTranslate(positions[0]);
			GlobalSingleton.glp.DrawSphere(_dLogicSize * 0.1);
			// glTranslate adds to the earlier move to positions[0], so translating by last minus
			// first lands on the last point.
			eGl.glTranslate(positions.Last() - positions[0]);
			GlobalSingleton.glp.DrawSphere(_dLogicSize * 0.1);

			eGl.LineWidth(1);
			eGl.PopMatrix();
		}

		/// <summary>
		/// Fills a fan from the centre between _rotStartAngle and toAngleDeg, the short way round.
		/// For a start of 350 and a target of 10, start becomes -10 and the fan runs -10…10 in 1°
		/// steps.
		/// </summary>
		void DrawAnglePolygon(double toAngleDeg)
		{
			eGl.PushMatrix();
			eGl.BeginPolygon();
			eGl.glVertex(0, 0);

			double start = _rotStartAngle;
			double stop = toAngleDeg;
			if (stop - start > 180)
				stop -= 360;
			else if (start - stop > 180)
				start -= 360;

			// The loop only counts upward, so a reversed pair is swapped first.
			if (stop - start < 0)
			{
				double tmp = stop;
				stop = start;
				start = tmp;
			}

			for (double a = start; a <= stop; a += 1)
			{
				double rad = a * Alvetro.Common.MGeometry.Geometry.DEG2RAD;
				eGl.glVertex(Math.Cos(rad) * _dLogicSize, Math.Sin(rad) * _dLogicSize);
			}
			double radToAngle = stop * Alvetro.Common.MGeometry.Geometry.DEG2RAD;
			eGl.glVertex(Math.Cos(radToAngle) * _dLogicSize, Math.Sin(radToAngle) * _dLogicSize);
			eGl.End();

			eGl.glColor(255, 255, 255, 255);
			// The span text is placed at the end of the target radius, not at the swapped stop
			// angle.
			double radToAngle2 = toAngleDeg * Alvetro.Common.MGeometry.Geometry.DEG2RAD;
			eGl.glTranslate(Math.Cos(radToAngle2) * _dLogicSize, Math.Sin(radToAngle2) * _dLogicSize, 0);
			string s = string.Format("{0:0.##}�", (stop - start));
			GlobalSingleton.glp.DrawStringPost(s, 2);

			eGl.PopMatrix();
		}

		/// <summary>
		/// Hit-tests against the axis points pivot+(1,0,0), +(0,1,0) and +(0,0,1). Each hit is
		/// added both to v for the global picker and to _possibleMouseOver for choosing the hover
		/// locally.
		/// </summary>
		public override void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
		{
			if (_transformMode != TransformType.None)
			{
				return;
			}

			if (!IsEnabled)
				return;

			_possibleMouseOver.Clear();

			EVector3D p = glp.Camera.MouseRaySource;
			EVector3D d = glp.Camera.MouseRayDirection;
			if (p == null || d == null)
				return;

			_transformHover = TransformType.None;

			EVector3D x = new EVector3D(_drawPoint);
			x.x += 1;
			if (_enabledTools.HasFlag(TransformType.X) & MouseOverTranslate(x))
			{
				// Axis touch points are moved 10 gizmo sizes back along the ray toward the camera;
				// plane hits below are reported at their real intersection point.
				_possibleMouseOver.Add(x - d * (_dLogicSize * 10), TransformType.X);
				v.Add(new TouchedObject(x - d * (_dLogicSize * 10), this, "Drag X"));
			}


			EVector3D y = new EVector3D(_drawPoint);
			y.y += 1;
			if (_enabledTools.HasFlag(TransformType.Y) & MouseOverTranslate(y))
			{
				_possibleMouseOver.Add(y - d * (_dLogicSize * 10), TransformType.Y);
				v.Add(new TouchedObject(y - d * (_dLogicSize * 10), this, "Drag Y"));
			}

			EVector3D z = new EVector3D(_drawPoint);
			z.z += 1;

			if (_enabledTools.HasFlag(TransformType.Z) & MouseOverTranslate(z))
			{
				_possibleMouseOver.Add(z - d * (_dLogicSize * 10), TransformType.Z);
				v.Add(new TouchedObject(z - d * (_dLogicSize * 10), this, "Drag Z"));
			}

			EVector3D intersectionPoint;
			if (_enabledTools.HasFlag(TransformType.XY) & MouseOverTranslatePlane(x, y, out intersectionPoint))
			{
				_possibleMouseOver.Add(intersectionPoint, TransformType.XY);
				v.Add(new TouchedObject(intersectionPoint, this, "Drag horizontal XY"));
			}
			if (_enabledTools.HasFlag(TransformType.XZ) & MouseOverTranslatePlane(x, z, out intersectionPoint))
			{
				_possibleMouseOver.Add(intersectionPoint, TransformType.XZ);
				v.Add(new TouchedObject(intersectionPoint, this, "Drag vertical XZ"));
			}
			if (_enabledTools.HasFlag(TransformType.YZ) & MouseOverTranslatePlane(y, z, out intersectionPoint))
			{
				_possibleMouseOver.Add(intersectionPoint, TransformType.YZ);
				v.Add(new TouchedObject(intersectionPoint, this, "Drag vertical YZ"));
			}

			if (_enabledTools.HasFlag(TransformType.RotX) & MouseOverRotate(x))
			{
				// Angle of the ring hit in degrees, wrapped into [0, 360), then compared with
				// _angleX after folding the difference into ±180. Only hits more than 90° away
				// count, which is the coloured half. With _angleX = 30, a hit at 250 folds to -140
				// and counts; a hit at 60 gives 30 and is ignored.
				double rotAngle = Math.Atan2(_rotInter.z, _rotInter.y - 1) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
				if (rotAngle < 0)
					rotAngle += 360;
				double diff = rotAngle - _angleX;
				if (diff > 180)
					diff -= 360;
				if (diff < -180)
					diff += 360;
				if (Math.Abs(diff) > 90)
				{
					_rotInterAngleX = rotAngle;
					_possibleMouseOver.Add(_rotInter + _drawPoint - d * (_dLogicSize * 10), TransformType.RotX);
					v.Add(new TouchedObject(_rotInter + _drawPoint - d * (_dLogicSize * 10), this, "Rotate X"));
				}
			}
			if (_enabledTools.HasFlag(TransformType.RotY) & MouseOverRotate(y))
			{
				double rotAngle = Math.Atan2(_rotInter.z, _rotInter.x - 1) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
				if (rotAngle < 0)
					rotAngle += 360;
				double diff = rotAngle - _angleY;
				if (diff > 180)
					diff -= 360;
				if (diff < -180)
					diff += 360;
				if (Math.Abs(diff) > 90)
				{
					_rotInterAngleY = rotAngle;
					_possibleMouseOver.Add(_rotInter + _drawPoint - d * (_dLogicSize * 10), TransformType.RotY);
					v.Add(new TouchedObject(_rotInter + _drawPoint - d * (_dLogicSize * 10), this, "Rotate Y"));
				}
			}
			if (_enabledTools.HasFlag(TransformType.RotZ) & MouseOverRotate(z))
			{
				double rotAngle = Math.Atan2(_rotInter.y, _rotInter.x - 1) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
				if (rotAngle < 0)
					rotAngle += 360;
				double diff = rotAngle - _angleZ;
				if (diff > 180)
					diff -= 360;
				if (diff < -180)
					diff += 360;
				if (Math.Abs(diff) > 90)
				{
					_rotInterAngleZ = rotAngle;
					_possibleMouseOver.Add(_rotInter + _drawPoint - d * (_dLogicSize * 10), TransformType.RotZ);
					v.Add(new TouchedObject(_rotInter + _drawPoint - d * (_dLogicSize * 10), this, "Rotate Z"));
				}
			}
			// The candidate whose key is nearest the camera position wins, measured by squared
			// distance.
			if (_possibleMouseOver.Any())
			{
				double min = double.MaxValue;
				KeyValuePair<EVector3D, TransformType> val = new KeyValuePair<EVector3D, TransformType>();
				foreach (var a in _possibleMouseOver)
				{
					double dist = a.Key.SquaredDistance(glp.Camera.PositionENZ_cm);
					if (dist < min)
					{
						min = dist;
						val = a;
					}
				}
				_transformHover = val.Value;
			}
		}

		/// <summary>
		/// Intersects the ray with the plane through the pivot whose normal is the unit axis. The
		/// ray must hit within 0.9–1.1 times the gizmo size of the pivot: for a size of 2, a hit
		/// from 1.8 to 2.2 away.
		/// </summary>
		private bool MouseOverRotate(EVector3D dir)
		{
			EVector3D p = GlobalSingleton.glp.Camera.MouseRaySource; // p + v*t
			EVector3D v = GlobalSingleton.glp.Camera.MouseRayDirection;

			EPlane pl = new EPlane(_drawPoint, dir - _drawPoint);
			EVector3D delta = pl.rayIntersection(p, v, true);
			if (delta == null)
				return false;

			double l = delta.Distance(_drawPoint);
			if (l >= 0.9 * _dLogicSize && l <= 1.1 * _dLogicSize)
			{
				_rotInter = delta - _drawPoint;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Check if the mouse ray passes within 5% of the manipulator size of the axis, along the positive axis up to the manipulator size
		/// </summary>
		private bool MouseOverTranslate(EVector3D dir)
		{
			// The null-conditional guards cover a missing GlobalSingleton.glp; the line-line test
			// then relates the axis line from _drawPoint to dir to the mouse ray.
			EVector3D p = GlobalSingleton.glp?.Camera.MouseRaySource; // p + v*t
			EVector3D v = GlobalSingleton.glp?.Camera.MouseRayDirection;
			if (p == null || v == null)
				return false;
			if (Geometry.CalculateLineLineIntersection(_drawPoint, dir, p, p + v, out EVector3D delta1, out EVector3D delta2, out double mua, out double mub))
			{
				double dist = delta1.Distance(delta2);
				// mua is the position along the axis line, whose segment is one unit long; it must
				// lie in (0, size] so only the arrow, not the negative axis, is hit.
				if (mua > 0 && mua <= _dLogicSize && dist < 0.05 * _dLogicSize)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The square's plane normal is the cross product of the two axis offsets. A hit counts
		/// when its projections on both axes lie in (0, 0.3·size]: with size 10, an XY offset of
		/// (2,1,0) gives 2 and 1 and is a hit.
		/// </summary>
		private bool MouseOverTranslatePlane(EVector3D dir1, EVector3D dir2, out EVector3D intersectPoint)
		{
			EVector3D p = GlobalSingleton.glp.Camera.MouseRaySource; // p + t*v
			EVector3D v = GlobalSingleton.glp.Camera.MouseRayDirection;

			EVector3D c = (dir1 - _drawPoint).cross(dir2 - _drawPoint);
			EPlane pl = new EPlane(_drawPoint, c);

			intersectPoint = pl.rayIntersection(p, v, true);
			if (intersectPoint == null)
				return false;

			EVector3D delta = intersectPoint - _drawPoint;

			double m1 = (dir1 - _drawPoint).dot(delta);
			double m2 = (dir2 - _drawPoint).dot(delta);

			if (m1 > 0 && m1 <= _dLogicSize * 0.3 &&
				m2 > 0 && m2 <= _dLogicSize * 0.3)
				return true;

			return false;
		}

		/// <summary>
		/// During a drag, this handles the move and returns true. When idle, it refreshes the hover
		/// and passes the event to the base class.
		/// </summary>
		public override bool OnMouseMove(GLParameters glp, MouseEventArgs e)
		{
			if (_transformMode != TransformType.None)
			{
				EVector3D p = glp.Camera.MouseRaySource;
				EVector3D d = glp.Camera.MouseRayDirection;
				EVector3D intPoint = new EVector3D();
				EVector3D dir = new EVector3D(0, 0, 1);


				if (_transformMode == TransformType.RotX || _transformMode == TransformType.RotY || _transformMode == TransformType.RotZ)
				{
					if (_transformMode == TransformType.RotX)
					{
						EVector3D rotX = new EVector3D(1, 0, 0);
						EPlane xPlane = new EPlane(_drawPoint, rotX);
						if (xPlane.RayIntersection3D(p, d, ref intPoint))
						{
							intPoint -= _drawPoint;
							// Ring angle in degrees in the YZ plane through the pivot, wrapped
							// into [0, 360).
							double val = Math.Atan2(intPoint.z, intPoint.y - 1) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;

							if (val < 0)
								val += 360;
							// With Ctrl held, the angle snaps to 45° steps from the start. For a
							// start of 10 and val 62, the difference 52 % 45 gives 7 and val
							// becomes 55; for val 80, 70 % 45 gives 25, folds to -20, and val
							// becomes 90.
							if (Alvetro.Utils.KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.ControlKey).IsPressed)
							{
								double diff = GetDegreesBetweenAngles(_rotStartAngle, val) % 45;

								if (diff > 22)
									diff -= 45;
								if (diff < -22)
									diff += 45;

								if (diff < 23 && diff > -23)
									val -= diff;
							}
							if (Alvetro.Utils.KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.ShiftKey).IsPressed)
							{
								// With Shift held, the fractional part of the difference from the
								// start is removed, so the rotation moves in whole degrees; C# %
								// keeps the sign of its dividend.
								double diff = GetDegreesBetweenAngles(_rotStartAngle, val) % 1;

								val -= diff;
							}

							_rotInterAngleX = val;
						}

						return true;
					}
					else
						if (_transformMode == TransformType.RotY)
					{
						EVector3D rotY = new EVector3D(0, 1, 0);
						EPlane yPlane = new EPlane(_drawPoint, rotY);
						if (yPlane.RayIntersection3D(p, d, ref intPoint))
						{
							intPoint -= _drawPoint;
							double val = Math.Atan2(intPoint.z - 1, intPoint.x) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
							if (val < 0)
								val += 360;
							if (Alvetro.Utils.KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.ControlKey).IsPressed)
							{
								double diff = GetDegreesBetweenAngles(_rotStartAngle, val) % 45;

								if (diff > 22)
									diff -= 45;
								if (diff < -22)
									diff += 45;

								if (diff < 23 && diff > -23)
									val -= diff;
							}
							if (Alvetro.Utils.KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.ShiftKey).IsPressed)
							{
								double diff = GetDegreesBetweenAngles(_rotStartAngle, val) % 1;

								val -= diff;
							}

							_rotInterAngleY = val;
						}

						return true;
					}
					else
							if (_transformMode == TransformType.RotZ)
					{
						EPlane zPlane = new EPlane(_drawPoint, dir);
						if (zPlane.RayIntersection3D(p, d, ref intPoint))
						{
							intPoint -= _drawPoint;
							double val = Math.Atan2(intPoint.y, intPoint.x - 1) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
							if (val < 0)
								val += 360;
							if (Alvetro.Utils.KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.ControlKey).IsPressed)
							{
								double diff = GetDegreesBetweenAngles(_rotStartAngle, val) % 45;

								if (diff > 22)
									diff -= 45;
								if (diff < -22)
									diff += 45;

								if (diff < 23 && diff > -23)
									val -= diff;
							}
							if (Alvetro.Utils.KeyboardInfo.GetKeyState(System.Windows.Forms.Keys.ShiftKey).IsPressed)
							{
								double diff = GetDegreesBetweenAngles(_rotStartAngle, val) % 1;

								val -= diff;
							}

							_rotInterAngleZ = val;
						}

						return true;
					}
				}
				else
				{
					// Translate drags copy only the dragged coordinates from a ray-plane hit into
					// temp; the other coordinates keep the pivot's values.
					EVector3D temp = new EVector3D(_drawPoint);

					EVector3D unitX = new EVector3D(1, 0, 0);
					EVector3D unitY = new EVector3D(0, 1, 0);
					EVector3D unitZ = new EVector3D(0, 0, 1);
					EPlane planeX = new EPlane(_drawPoint, unitX);
					EPlane planeY = new EPlane(_drawPoint, unitY);
					EPlane planeZ = new EPlane(_drawPoint, unitZ);

					EPlane pl = planeZ;

					switch (_transformMode)
					{
						case TransformType.XY:
							pl = planeZ;
							break;
						case TransformType.XZ:
							pl = planeY;
							break;
						case TransformType.YZ:
							pl = planeX;
							break;
						// For a single axis, the plane must contain that axis. The camera's
						// forward vector, with the dragged component zeroed, is measured against a
						// reference axis; inside the 80–100 or 260–280 bands the vertical plane is
						// used, otherwise the horizontal one.
						case TransformType.X:
							double tempAng = new EVector3D(glp.Camera.m_CamZ) { x = 0 }.Angle(unitZ);
							if ((tempAng > 80 && tempAng < 100) || (tempAng > 260 && tempAng < 280))
								pl = planeY;
							else
								pl = planeZ;
							break;
						case TransformType.Y:
							tempAng = new EVector3D(glp.Camera.m_CamZ) { y = 0 }.Angle(unitZ);
							if ((tempAng > 80 && tempAng < 100) || (tempAng > 260 && tempAng < 280))
								pl = planeX;
							else
								pl = planeZ;
							break;
						case TransformType.Z:
							// For Z, both candidate planes are vertical, and the bands are 45–135
							// and 225–315 measured from unit X.
							tempAng = new EVector3D(glp.Camera.m_CamZ) { z = 0 }.Angle(unitX);
							if ((tempAng > 45 && tempAng < 135) || (tempAng > 225 && tempAng < 315))
								pl = planeY;
							else
								pl = planeX;
							break;

					}
					if (pl.RayIntersection3D(p, d, ref intPoint))
					{
						if ((_transformMode == TransformType.XY) ||
							(_transformMode == TransformType.XZ) ||
							(_transformMode == TransformType.X))
							temp.x = intPoint.x;
						if ((_transformMode == TransformType.XY) ||
							(_transformMode == TransformType.YZ) ||
							(_transformMode == TransformType.Y))
							temp.y = intPoint.y;
						if ((_transformMode == TransformType.XZ) ||
							(_transformMode == TransformType.YZ) ||
							(_transformMode == TransformType.Z))
							temp.z = intPoint.z;
					}

					// On the first move, the offset between the hit and the pivot is saved, so the
					// pivot does not jump. With the pivot at x=5 and a first hit at 5.4, the
					// offset is 0.4 and the point stays at 5; a later hit at 6.4 puts it at 6.
					if (_firstMouseDown)
						_mouseTranslateOffset = temp - _drawPoint;
					_firstMouseDown = false;
					_drawPoint = temp - _mouseTranslateOffset;
					return true;
				}
			}

			try
			{
				// hack to update the transformHover before actually using it.
				collectMouseTouch(glp, new List<TouchedObject>());
			}
			catch (Exception)
			{
				// ignore.
			}
			// The hover is refreshed before the base handler runs, so a following OnMouseDown sees
			// the tool under the cursor; exceptions from the picker are swallowed.
			return base.OnMouseMove(glp, e);
		}

		public override bool OnMouseDown(GLParameters glp, MouseEventArgs e)
		{
			// Only a left click over a hovered tool starts a drag. Camera mouse rotation is
			// switched off so the same drag does not orbit the view.
			if (e.Button == MouseButtons.Left && _transformHover != TransformType.None)
			{
				if (_transformMode == TransformType.None)
					_firstMouseDown = true;

				glp.Camera.m_bLeftMouseRotation = false;
				glp.Camera.m_bRightMouseRotation = false;

				_transformMode = _transformHover;
				// The current ring angle becomes the start reference, so the committed rotation is
				// measured from where the ring was grabbed.
				if (_transformMode == TransformType.RotX)
					_rotStartAngle = _rotInterAngleX;
				if (_transformMode == TransformType.RotY)
					_rotStartAngle = _rotInterAngleY;
				if (_transformMode == TransformType.RotZ)
					_rotStartAngle = _rotInterAngleZ;

				return true;
			}

			return base.OnMouseDown(glp, e);
		}

		/// <summary>
		/// Any left button release commits the drag. Camera rotation is restored, and true is
		/// returned for every button.
		/// </summary>
		public override bool OnMouseUp(GLParameters glp, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				glp.Camera.m_bLeftMouseRotation = true;
				glp.Camera.m_bRightMouseRotation = true;

				IManipulatable manipulatable = _host.Target as IManipulatable;

				// In pivot mode nothing is applied to the host; only _transformMode is cleared.
				if (manipulatable != null && !_pivotMode)
				{
					EVector3D dif = _drawPoint - _oldDrawPoint;

					if (!dif.isZero())
					{
						manipulatable.ApplyTransformation(dif);
					}

					if (_transformMode == TransformType.RotX || _transformMode == TransformType.RotY || _transformMode == TransformType.RotZ)
					{
						Axis rotAxis = _transformMode == TransformType.RotX ? Axis.X : _transformMode == TransformType.RotY ? Axis.Y : Axis.Z;
						// The rotation is the end angle minus the start: RotZ from 30 to 75 gives
						// ApplyRotation(45, Z). RotY is negated, which matches the -Y axis used in
						// the preview.
						double angle = _transformMode == TransformType.RotX ? _rotInterAngleX : _transformMode == TransformType.RotY ? _rotInterAngleY : _transformMode == TransformType.RotZ ? _rotInterAngleZ : 0;
						angle -= _rotStartAngle;

						if (_transformMode == TransformType.RotY)
							angle *= -1;

						if (angle != 0)
						{
							manipulatable.ApplyRotation(angle, rotAxis);
						}
					}

					// Re-reading the host position makes both points equal again, so the next drag
					// starts with no pending translation.
					_drawPoint = manipulatable.GetManipulatorPosition();
					_oldDrawPoint = _drawPoint;
				}
				_transformMode = TransformType.None;
			}

			return true;
		}

		public override bool OnKeyDown(KeyEventArgs e)
		{
			// Escape disables the gizmo; when the host is a MemoryPointCloud, its current tool is
			// also reset.
			if (e.KeyCode == Keys.Escape)
			{
				// cancel transform
				Disable();
				MemoryPointCloud pc = _host.Target as MemoryPointCloud;
				if (pc != null)
					pc.CurrentTool = PointCloudTools.None;
				e.Handled = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Previews the drag on the current GL matrix without changing the host; it does nothing
		/// when idle or in pivot mode. Translations shift by the pending difference.
		/// </summary>
		public void ApplyTempTransformations()
		{
			if (_transformMode == TransformType.None)
				return;
			if (_pivotMode)
				return;

			switch (_transformMode)
			{
				case TransformType.X:
				case TransformType.Y:
				case TransformType.Z:
				case TransformType.XY:
				case TransformType.YZ:
				case TransformType.XZ:
					{
						eGl.glTranslate(_drawPoint - _oldDrawPoint);
					}
					break;
				case TransformType.RotX:
				case TransformType.RotY:
				case TransformType.RotZ:
					{
						// The rotation is placed between a translation by back and its inverse, so
						// it turns about the point reached by back rather than the matrix origin.
						EVector3D back = _oldDrawPoint - GlobalSingleton.glp.Camera.TargetENZ_cm;
						eGl.glTranslate(back);
						if (_transformMode == TransformType.RotX)
							eGl.Rotate(_rotInterAngleX - _rotStartAngle, 1, 0, 0);
						if (_transformMode == TransformType.RotY)
							eGl.Rotate(_rotInterAngleY - _rotStartAngle, 0, -1, 0);
						if (_transformMode == TransformType.RotZ)
							eGl.Rotate(_rotInterAngleZ - _rotStartAngle, 0, 0, 1);
						eGl.glTranslate(back * -1);
					}
					break;
			}

		}

		/// <summary>
		/// Signed smallest difference from angleA to angleB in degrees: 350 to 10 gives 20, and 10
		/// to 350 gives -20.
		/// </summary>
		private double GetDegreesBetweenAngles(double angleA, double angleB)
		{
			double start = angleA;
			double stop = angleB;
			if (stop - start > 180)
				stop -= 360;
			else if (start - stop > 180)
				start -= 360;
			return stop - start;
		}

		/// <summary>
		/// Outside pivot mode the host supplies the context menu; in pivot mode, or if the host is
		/// gone or not an ENMSelectable, the base class does.
		/// </summary>
		public override ENMSelectable GetContextMenuHost()
		{
			if (!_pivotMode)
			{
				ENMSelectable host = _host.Target as ENMSelectable;
				if (host != null)
					return host;
			}
			return base.GetContextMenuHost();
		}

		public override int OnContextMenuCommand(int nIndex)
		{
			// Commands go to whichever object GetContextMenuHost chose.
			return GetContextMenuHost().OnContextMenuCommand(nIndex);
		}

		/// <summary>
		/// Selecting the gizmo in pivot mode enables it again. Deselecting disables it and disposes
		/// it, which also closes any pivot dialog.
		/// </summary>
		public override void SetSelected(bool bSelected)
		{
			if (bSelected)
			{
				if (_pivotMode)
					Enable();
			}
			else
			{
				Disable();
				Dispose();
			}
			base.SetSelected(bSelected);
		}

		public void MovePivot()
		{
			if (onPivotMoved == null)
				throw new Exception("Tried to move pivot, without delegate");
			// Saves the current tool set and restricts the gizmo to movement tools while the pivot
			// is placed; the Closing handler restores the set.
			_pivotMode = true;
			_oldEnabledTools = _enabledTools;
			_enabledTools = Manipulator.GetAllMovementTools();
			EMessageBox.Show("You can now move the pivot point around. When applied, this will be the new pivot for rotations and movement on this object.", "Moving Pivot", "Apply|Cancel", MessageIcon.Question, false, out _pivotForm);
			_pivotForm.Top = 0;
			// On close, the gizmo is disabled and the tools are restored. Result 0, the first of
			// the listed buttons, reports _drawPoint through onPivotMoved. The host is then
			// selected again and this gizmo is disposed.
			_pivotForm.Closing += (object sender, System.ComponentModel.CancelEventArgs args) => {
				int result = (sender as EMessageBox).result;
				
				Disable();

				_enabledTools = _oldEnabledTools;
				_pivotMode = false;

				if (result == 0 && onPivotMoved != null)
					onPivotMoved(_drawPoint);

				Select((ESelectable)_host.Target);
				Dispose();
			};
		}

		/// <summary>
		/// xPos, yPos and zPos are bound by name in GetDynamicGrid; their setters write _drawPoint
		/// directly without touching _oldDrawPoint.
		/// </summary>
		double xPos
		{
			get { return _drawPoint.x; }
			set { _drawPoint.x = value; }
		}
		double yPos
		{
			get { return _drawPoint.y; }
			set { _drawPoint.y = value; }
		}
		double zPos
		{
			get { return _drawPoint.z; }
			set { _drawPoint.z = value; }
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addCategory("Position");
			// nameof keeps the grid bound to the position properties if they are renamed; each row
			// steps by 0.01.
			dgc.addDoubleWithXYUnit("Easting", nameof(xPos), 0.01, "Easting of manipulator pivot");
			dgc.addDoubleWithXYUnit("Northing", nameof(yPos), 0.01, "Northing of manipulator pivot");
			dgc.addDoubleWithZUnit("Depth", nameof(zPos), 0.01, "Depth of manipulator pivot");
		}
	}
}
