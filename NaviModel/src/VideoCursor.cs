/*
 * Marks the current video position in the 3D scene, draws a laser fan and camera overlays around
 * it, and keeps it in step with video time. The constructor links its easting, northing and depth
 * to the "Video" live data channel. SetMySyncDateTime writes track records into that channel, and
 * GetMySyncDateTime maps the position back to a time. Drawing works in centimetres, while
 * properties and live data use metres, so values are scaled by 100 or 0.01 where they cross over.
 */
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using NaviModel.Runline;
using NaviModel.VideoImaging;
using System.Drawing;

namespace NaviModel
{
	public class VideoCursor : E3DLink
	{
		bool m_bThreeLasers = false;

		double m_dLaserPitchAngle = 0;
		double m_dLaserDeltaX = 0, m_dLaserDeltaY = 0, m_dLaserDeltaZ = 0;

		bool m_bDrawLaser = true;
		double m_dWedgeAngle = 60;
		Color m_LaserColor = Color.FromArgb(200,255,200);

        public static new string s_GetTypeName()
        {
            return "TRACKOBJECT";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Adds a Laser category after the base entries, and each entry names its backing field
        /// through nameof.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
		{
            base.GetDynamicGrid(dgc);

			dgc.addCategory("Laser");
			dgc.addBool("Enabled", nameof(m_bDrawLaser), "Laser beam, forming a triangular surface out from cursor position, typically used for pipe inspections where laser beams draw lines on the pipe for more accurate positioning.");
			dgc.addBool("3 Lasers", nameof(m_bThreeLasers), "Should 3 lasers be displayed.");
			dgc.addDouble("Angle", nameof(m_dLaserPitchAngle), "deg", 1, "Angle of the laser beam.");
			dgc.addDouble("Wedge Angle", nameof(m_dWedgeAngle), "deg", 1, "Opening angle of the laser");
			dgc.addColor("Color", nameof(m_LaserColor), "Color of the laser beam");
			dgc.addDoubleWithXYUnit("Mounting X", nameof(m_dLaserDeltaX), 0.01, "Laser beam mounting X, positive pointing right.");
			dgc.addDoubleWithXYUnit("Mounting Y", nameof(m_dLaserDeltaY), 0.01, "Laser beam mounting Y, positive pointing forward.");
			dgc.addDoubleWithZUnit("Mounting Z", nameof(m_dLaserDeltaZ), 0.01, "Laser beam mounting Z, positive pointing up.");
		}

		public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add(new System.Windows.Forms.ToolStripSeparator());
			items.Add("Export Video Image");
			items.Add("Export Video Clip");
		}
		/// <summary>
		/// The base handles its own items first and returns an index relative to the items added
		/// here, and each post-decrement test uses up one slot. For example, if the base returns 1,
		/// the first test fails and the index drops to 0, then the second test matches and exports
		/// a clip, and -1 is returned. Positions are scaled by 100 to centimetres.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0) // Export Video Image
			{
				Event.Event.ExportVideoImageAtTarget(
					new EVector3D(Easting, Northing, Depth) * 100,
					GlobalSingleton.DataModel.getSelectables<VideoImaging.ImagingSeries>(),
                    new HashSet<string>(),
                    null,
					true);
			}
			if (nIndex-- == 0) // Export Video Clip
			{
				Event.Event.ExportVideoAtTarget(new EVector3D(Easting, Northing, Depth) * 100);
			}
			return nIndex;
		}
		protected override bool hasRelocateToTarget() { return false; }
		public override string getSyncName() { return "VideoCursor"; }
        /// <summary>
        /// Returns DateTime.MinValue when there is no ROV info provider, and otherwise looks up the
        /// time at which the track passed the cursor's position.
        /// </summary>
        public override DateTime GetMySyncDateTime()
        {
			if (GlobalSingleton.DataModel.GetRovInfoProvider() == null)
				return DateTime.MinValue;

            return GlobalSingleton.DataModel.getTimeForPosition(GetPositionEND_cm());
        }
		
		/// <summary>
		/// Moves the cursor to the track record at dt. It stops early when the provider is not an
		/// ETrack, when dt is not on the track line, or when the cursor has no position. The test
		/// record?.Equals(position) != false also stops it both when the record is null and when
		/// the record equals the current position.
		/// </summary>
		public override void SetMySyncDateTime(DateTime dt)
        {
			var track = GlobalSingleton.DataModel.GetRovInfoProvider() as ETrack;

			if (track == null)
				return;
			if (!track.TimeOnTrackLineExists(dt))
				return;

			var record = track.GetNavRecord(dt);

			var position = GetPositionEND_cm();
			if (position == null)
				return;
			if (record?.Equals(position) != false)
				return;

			// The record is in centimetres and is scaled to metres, and the attitude goes to the
			// same channel so the drawn heading matches the position.
			GlobalSingleton.LiveDataHandler.AddPosition(this, record * 0.01, "Position", "Video");
			GlobalSingleton.LiveDataHandler.AddData(this, record.m_heading, "Gyro", "Video");
			GlobalSingleton.LiveDataHandler.AddData(this, record.m_roll, "Roll", "Video");
			GlobalSingleton.LiveDataHandler.AddData(this, record.m_pitch, "Pitch", "Video");

			GlobalSingleton.updateAllViews(this);
		}
		
		public VideoCursor()
            : base("Video Cursor")
        {
            LiveDataName = "Video";
            SetEastingLink(this, "Position.Easting");
            SetNorthingLink(this, "Position.Northing");
            SetDepthLink(this, "Position.Depth");
        }

		/// <summary>
		/// Draws the base sphere under camera lighting. Then, only when the position is valid and a
		/// KP provider exists, it stores the KP in the data model and draws the camera cursors.
		/// </summary>
		public override void DrawGL(GLParameters Glp)
		{
			Glp.CameraLightBeg();
			base.DrawGL(Glp);
			Glp.CameraLightEnd();

			EVector3D VideoPoint = GetPositionEND_cm();

			if (EVector3D.isValid(VideoPoint))
            {
				var kp = getKp(VideoPoint);

				if (kp != null)
                {
					GetDataModel().m_dVideoCursorKp = kp.Value;
					drawVideoCursor(Glp, VideoPoint);
				}
			}
		}

		protected override Color GetSphereColor()
		{
			if (isRed())
				return AlvetroThemeColors.Red;

			return base.GetSphereColor();
		}
		/// <summary>
		/// The cursor is red when there is no track, when the track has no data, or when the
		/// position lies at the track's start or end. An invalid position is never red.
		/// </summary>
		bool isRed()
		{
			EVector3D VideoPoint = GetPositionEND_cm();

			if (!EVector3D.isValid(VideoPoint))
				return false;

            var track = GlobalSingleton.DataModel.GetRovInfoProvider() as ETrack;

			if (track == null)
				return true;

			if (!track.hasData())
				return true;

			return track.atStartOrEnd(VideoPoint);
		}

		/// <summary>
		/// Converts the centimetre point to horizontal metres for the runline, and returns null
		/// when the data model or the KP provider is missing.
		/// </summary>
		double? getKp(EVector3D m_VideoPoint)
        {
			EVector2D p = new EVector2D(m_VideoPoint.x / 100, m_VideoPoint.y / 100);
			NMRunline kp = GetDataModel()?.GetKpProvider();

			if (kp == null)
				return null;

			return kp.PositionToKp(p);
		}

		/// <summary>
		/// Packs the position and the current attitude into one record for every visible camera
		/// that has parameters. The form's mouse position is passed as null when there is no form.
		/// </summary>
		void drawVideoCursor(GLParameters Glp, EVector3D m_VideoPoint)
		{
			var record = new TrackRecord
			{
				x = m_VideoPoint.x,
				y = m_VideoPoint.y,
				z = m_VideoPoint.z,
				m_heading = Gyro,
				m_pitch = Pitch,
				m_roll = Roll
			};

			foreach (var cursor in GetDataModel().getSelectables<VideoImaging.ImagingSeries>())
			{
				if (cursor.m_bVisible && cursor.cameraParameters != null)
					cursor.cameraParameters.DrawCursor(Glp, record, ((VideoForm)cursor.getForm())?.mousepos_px); 
			}

            foreach (var normalVideo in GetDataModel().getSelectables<ProjectTree.VideoManager.VideoType>())
            {
                if (normalVideo.m_bVisible && normalVideo.cameraParameters != null)
                    normalVideo.cameraParameters.DrawCursor(Glp, record, ((VideoForm)normalVideo.getForm())?.mousepos_px);
            }
        }

		/// <summary>
		/// Moves to the cursor relative to the camera target and applies roll, pitch and gyro, so
		/// the lasers, arms and frusta are drawn in the vehicle frame. The matrix push and pop
		/// restore the caller's transform.
		/// </summary>
		public override void DrawTransparentGL(GLParameters Glp)
		{
			eGl.PushMatrix();

			EVector3D cameraPoint = Glp.Camera.TargetENZ_cm;
			eGl.glTranslate(Easting * 100 - cameraPoint.x, Northing * 100 - cameraPoint.y, Depth * 100 - cameraPoint.z);
			
			eGl.glRotateToMotionSensor(Roll, Pitch, Gyro);

			if (m_bDrawLaser)
				drawLaser(Glp);

			foreach(var camera in GetDataModel().getSelectables<VideoImaging.ImagingSeries>())
            {
				if (camera.m_bVisible && camera.cameraParameters != null)
                {
                    camera.cameraParameters.DrawMountingArm(Glp);
                    camera.cameraParameters.DrawFrustum(Glp);
                }
			}

            foreach (var normalVideo in GetDataModel().getSelectables<ProjectTree.VideoManager.VideoType>())
            {
                if (normalVideo.m_bVisible && normalVideo.cameraParameters != null)
                {
                    normalVideo.cameraParameters.DrawMountingArm(Glp);
                    normalVideo.cameraParameters.DrawFrustum(Glp);
                }
            }

            drawImages(Glp);

			eGl.PopMatrix();
		}

		/// <summary>
		/// The apex is drawn at alpha 170 and the far edge at alpha 0, so the fan fades outward.
		/// Its corners are a point 950 ahead rotated by plus and minus half the wedge angle: with
		/// 60 degrees this gives about 475 to each side and 823 ahead.
		/// </summary>
		void drawLaser(GLParameters Glp)
		{
			byte r = m_LaserColor.R;
			byte g = m_LaserColor.G;
			byte b = m_LaserColor.B;

			var p1 = new EVector2D(0, 950);
			var p2 = new EVector2D(0, 950);
			p1.rotateDEG(m_dWedgeAngle * 0.5);
			p2.rotateDEG(-m_dWedgeAngle * 0.5);
			
			eGl.PushMatrix();
			eGl.glTranslate(m_dLaserDeltaX, m_dLaserDeltaY, -m_dLaserDeltaZ);
			eGl.Rotate(m_dLaserPitchAngle, -1, 0, 0);
			eGl.BeginTriangles();
			eGl.glColor(r, g, b, 170);
			eGl.glVertex(0, 0, 0);
			eGl.glColor(200, 255, 200, 0);
			eGl.glVertex(p1.x, 0, p1.y);
			eGl.glVertex(p2.x, 0, p2.y);
			eGl.End();

			eGl.glColor(0xff, 0xff, 0xff, 0xff);
			eGl.PopMatrix();

			// Adds two more fans, each a fixed 400 by 800 triangle, turned 90 degrees to either
			// side about Z and tilted 15 degrees, sharing the main fan's mount and pitch.
			if (m_bThreeLasers)
			{
				eGl.PushMatrix();

				eGl.glTranslate(m_dLaserDeltaX, m_dLaserDeltaY, -m_dLaserDeltaZ);
				eGl.Rotate(m_dLaserPitchAngle, -1, 0, 0);
				eGl.Rotate(90, 0, 0, 1);
				eGl.Rotate(15, 1, 0, 0); // Static mounting angle of 15 deg
				eGl.BeginTriangles();
				eGl.glColor(r, g, b, 170);
				eGl.glVertex(0, 0, 0);
				eGl.glColor(200, 255, 200, 0);
				eGl.glVertex(-200, 0, 800);
				eGl.glVertex(200, 0, 800);
				eGl.End();

				eGl.glColor(0xff, 0xff, 0xff, 0xff);
				eGl.PopMatrix();

				eGl.PushMatrix();

				eGl.glTranslate(m_dLaserDeltaX, m_dLaserDeltaY, -m_dLaserDeltaZ);
				eGl.Rotate(m_dLaserPitchAngle, -1, 0, 0);
				eGl.Rotate(-90, 0, 0, 1);
				eGl.Rotate(15, 1, 0, 0); // Static mounting angle of 15 deg
				eGl.BeginTriangles();
				eGl.glColor(r, g, b, 170);
				eGl.glVertex(0, 0, 0);
				eGl.glColor(200, 255, 200, 0);
				eGl.glVertex(-200, 0, 800);
				eGl.glVertex(200, 0, 800);
				eGl.End();

				eGl.glColor(0xff, 0xff, 0xff, 0xff);
				eGl.PopMatrix();
			}
		}
		void drawImages(GLParameters Glp)
		{
			var camers = GlobalSingleton.DataModel.getSelectables<VideoImaging.ImagingSeries>();
			
			if (camers == null) return;
			if (camers.Count == 0) return;

			var types = new List<CameraType>();

			foreach (var camera in camers)
				types.Add(camera.cameraTypeForDraping);
		}
		/// <summary>
		/// Draws an L-shaped arm along X, then Y, then Z to the mount offset (metres scaled to
		/// centimetres), with a sphere at its end. For each nearest image view with the same name,
		/// it also draws axes, a 100 by 80 frame at distance 100 and rays ten times longer. A
		/// camera whose offsets are all zero is skipped.
		/// </summary>
		void drawCamera(CameraType type, GLParameters Glp)
		{
			if (type.posx_m == 0 && type.posy_m == 0 && type.posz_m == 0)
				return;

			EVector3D cameraPoint = Glp.Camera.TargetENZ_cm;

			eGl.PushAttributes(eGl.AttributeMask.CurrentBit);

			eGl.BeginLineStrip();
			eGl.glVertex(0, 0, 0);
			eGl.glVertex(type.posx_m * 100, 0, 0);
			eGl.glVertex(type.posx_m * 100, type.posy_m * 100, 0);
			eGl.glVertex(type.posx_m * 100, type.posy_m * 100, type.posz_m * 100);
			eGl.End();

			eGl.glColor(100, 100, 255);
			eGl.PushMatrix();
			eGl.glTranslate(type.posx_m * 100, type.posy_m * 100, type.posz_m * 100);
			Glp.CameraLightBeg(); Glp.DrawSphere(10); Glp.CameraLightEnd();

			string name = type.m_sName;
			foreach (NMNearestImageView view in GetDataModel().GetViews().getSelectables<NMNearestImageView>())
			{
				if (view.EModel.Name == name)
				{
					eGl.PushMatrix();
					eGl.Rotate(-90, 1, 0, 0);
					eGl.Rotate(type.heading, 0, 1, 0);
					eGl.Rotate(type.pitch, -1, 0, 0);
					Glp.DrawCoordinateSystem(false, 100);

					double X = 50;
					double Y = 40;
					EVector3D cP0 = new EVector3D(-X, -Y, 100);
					EVector3D cP1 = new EVector3D(-X, Y, 100);
					EVector3D cP2 = new EVector3D(X, Y, 100);
					EVector3D cP3 = new EVector3D(X, -Y, 100);

					eGl.BeginLineLoop();
					eGl.glVertex(cP0); eGl.glVertex(cP1); eGl.glVertex(cP2); eGl.glVertex(cP3);
					eGl.End();

					eGl.BeginLines();
					eGl.glVertex(0, 0, 0); eGl.glVertex(cP0 * 10);
					eGl.glVertex(0, 0, 0); eGl.glVertex(cP1 * 10);
					eGl.glVertex(0, 0, 0); eGl.glVertex(cP2 * 10);
					eGl.glVertex(0, 0, 0); eGl.glVertex(cP3 * 10);
					eGl.End();

					eGl.PopMatrix();
				}
			}
			eGl.PopMatrix();

			eGl.PopAttributes();
		}

		/// <summary>
		/// Adds the time at the position in two formats, and adds the KP with two decimals only
		/// when a KP exists and is not 1e300.
		/// </summary>
		protected override string GetTextInformation(GLParameters Glp)
		{
			string str = base.GetTextInformation(Glp);

            DateTime timeForPosition = GlobalSingleton.DataModel.getTimeForPosition(GetPositionEND_cm(), false);

			var kp = getKp(GetPositionEND_cm());

			str += "\n" + timeForPosition.ToStringVV();
			str += "\n" + timeForPosition.ToStringHH();

			if (kp.HasValue && kp.Value != 1e300)
			{
				str += "\n" + EUtil.FormatWithKPUnit(kp.Value, 2);
			}

			return str;
		}
	}
}
