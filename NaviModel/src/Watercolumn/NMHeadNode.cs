/*
 * Represents one head as a child of an NMWaterColumn and turns the parent's fan images and track
 * positions into placed fans. Each lookup asks the parent for an image by ping number, index or
 * nearest time, then for the track position at the image time. It then builds a FanInfo whose
 * frame comes from getFanCSAtTrackRecord. drawgl runs this lookup for the current track record,
 * stores the result in fi and the hovered point in mouse, and draws the fan. Picking, hover text
 * and intensity collection reuse those stored values.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.NaviScan.Instruments;
using OpenTK.Graphics.OpenGL;
using System;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Watercolumn
{
  class NMHeadNode : ENMSelectable
  {
    #region NMHeadNode-Fundamentals

    public int headid;

    /// <summary>
    /// Updated by drawgl and GetMouseTouchPoint; read by getTouchInfoText.
    /// </summary>
    public MouseTouch mouse;
    /// <summary>
    /// The fan from the last drawgl call, or null if there was no image or position.
    /// </summary>
    public FanInfo fi;

    private double mount_right;
    private double mount_forward;
    private double mount_down;
    private double mount_heading;
    private double mount_roll;
    private double mount_pitch;

    private bool drawFanGrid;

    /// <summary>
    /// Returns null when there is no parent, no image for the ping, or no track position at the
    /// image time.
    /// </summary>
    public FanInfo getFanInfoAtPingNumber(int pingno)
    {
      NMWaterColumn wc = getParent<NMWaterColumn>();
      if (wc == null)
        return null;

      FanImage fi = wc?.getFanImageAtPingNumber(headid, pingno);
      if (fi == null)
        return null;

      TrackRecord tr = wc?.getPosition(fi.time);

      return getFanInfo(tr, fi);
    }

    /// <summary>
    /// Returns DateTime.MinValue when there is no parent; NMWaterColumn.fanOutsidePolygon treats
    /// that value as not outside.
    /// </summary>
    internal DateTime getTimeAtIndex(int index)
    {
      NMWaterColumn wc = getParent<NMWaterColumn>();
      if (wc == null)
        return DateTime.MinValue;

      return wc.getTimeAtIndex(headid, index);
    }

    public FanInfo getFanInfoAtIndex(int index)
    {
      NMWaterColumn wc = getParent<NMWaterColumn>();
      if (wc == null)
        return null;

      FanImage fi = wc?.getFanImageAtIndex(headid, index);
      if (fi == null)
        return null;

      TrackRecord tr = wc?.getPosition(fi.time);

      return getFanInfo(tr, fi);
    }

    private FanInfo getFanInfo(TrackRecord tr)
    {
      FanImage fi = getParent<NMWaterColumn>().getFanImageNearestTime(headid, tr.time);
      return getFanInfo(tr, fi);
    }

    private FanInfo getFanInfo(TrackRecord tr, FanImage fi)
    {
      if (fi == null)
        return null;
      if (tr == null)
        return null;

      FanCS fancs = new FanCS(getFanCSAtTrackRecord(tr), fi.abeg, fi.aend, fi.range_m);

      return new FanInfo(fi, fancs);
    }

    /// <summary>
    /// Only the vessel heading and the three mount offsets shape this frame. The offsets are
    /// multiplied by 100 to match the centimetre coordinates used for the camera and track.
    /// </summary>
    public ECoordSystem3D getFanCSAtTrackRecord(TrackRecord tr)
    {
      ECoordSystem3D fanCS = new ECoordSystem3D(tr, 0, 0, tr.m_heading);
      fanCS.Translate(mount_right * 100, mount_forward * 100, mount_down * 100);
      return fanCS;
    }

    #endregion NMHeadNode-Fundamentals

    /// <summary>
    /// Forwarding to the parent lets keys such as space work while a head is selected.
    /// </summary>
    public override bool OnKeyDown(KeyEventArgs e)
    {
      NMWaterColumn wc = getParent<NMWaterColumn>();
      if (wc == null)
        return false;

      return wc.OnKeyDown(e);
    }
    #region NMHeadNode-DrawGL

    private FanRenderer shader2 = new FanRenderer();

    internal void drawgl(GLParameters Glp, TrackRecord tr, PaletteBridge palette, double palette_beg, double palette_end, bool drawTriangleLines, int numTriangles)
    {
      fi = getFanInfo(tr);
      if (fi == null)
        return;

      mouse = fi.fancs.GetMouseTouch(Glp.Camera.PositionENZ_cm, Glp.Camera.MouseRayDirection);

      // The GL transforms are applied in this order: move to the track record relative to the
      // camera target, turn by the vessel heading, shift by the mount offset, then turn by
      // mount_heading.
      GL.PushMatrix();

      eGl.glTranslate(tr - Glp.Camera.TargetENZ_cm);
      eGl.glRotateToMotionSensor(0, 0, tr.m_heading);
      eGl.glTranslate(new EVector3D(mount_right * 100, mount_forward * 100, mount_down * 100));
      eGl.Rotate(mount_heading, 0, 0, 1);

      shader2.numTriangles = numTriangles;
      shader2.abeg = fi.fanImage.abeg;
      shader2.aend = fi.fanImage.aend;
      shader2.drawTriangleLines = drawTriangleLines;

      shader2.palette = palette;
      // Range is converted to the same ×100 scale as the mount offsets.
      shader2.radius = fi.fanImage.range_m * 100;
      shader2.DrawGL(Glp, fi.fanImage.image.pixels, fi.fanImage.image.w, fi.fanImage.image.h, palette_beg, palette_end);
      if (drawFanGrid)
      {
        drawGrid(Glp);
      }
      GL.PopMatrix();
    }

    /// <summary>
    /// Appends the non-NaN pixels of the last drawn fan. It adds nothing if no fan has been drawn
    /// yet.
    /// </summary>
    internal void collectIntensities(System.Collections.Generic.List<float> i)
    {
      var l = fi?.fanImage?.image?.pixels;
      if (l == null)
        return;
      i.AddRange(l.Where(k => !float.IsNaN(k)));
    }

    #endregion NMHeadNode-DrawGL

    #region NMHeadNode-Touchable

    public override TouchedObject GetMouseTouchPoint(GLParameters glp)
    {
      // Uses the fan from the last draw, so nothing can be picked before the first draw.
      mouse = fi?.fancs?.GetMouseTouch(glp.Camera.PositionENZ_cm, glp.Camera.MouseRayDirection);
      if (mouse == null)
        return null;
      return new TouchedObject(mouse.p, this, null);
    }

    public override string getTouchInfoText(TouchedObject to)
    {
      string s = GetLabel();
      if (mouse != null)
        s += $" Head={headid} Angle={mouse.angle_deg:F1} Range={mouse.range_m.FormatWithXYUnit(true)}";
      return s;
    }

    #endregion NMHeadNode-Touchable

    #region NMHeadNode-DynamicGrid

    private void drawGrid(GLParameters Glp)
    {
      double abeg = fi.fanImage.abeg;
      double aend = fi.fanImage.aend;

      GL.PushMatrix();
      GL.Rotate(90f, 1.0f, 0.0f, 0.0f);

      WedgeDrawing.drawGrid(Glp, fi.fanImage.range_m * 100, abeg, aend, false);

      GL.PopMatrix();
    }

    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
      base.GetDynamicGrid(dgc);
      dgc.addCategory("Mounting");
      // Each slider refers to its field by name, so the strings follow the field names.
      dgc.addSliderWithXYUnit("Right", "mount_right", -10.0, 10.0, "", false);
      dgc.addSliderWithXYUnit("Forward", "mount_forward", -10.0, 10.0, "", false);
      dgc.addSliderWithXYUnit("Down", "mount_down", -10.0, 10.0, "", false);
      dgc.addSlider("Roll", "mount_roll", "deg", 1.0, -90.00, 90.00, "", false);
      dgc.addSlider("Pitch", "mount_pitch", "deg", 1.0, -90.00, 90.00, "", false);
      dgc.addSlider("Heading", "mount_heading", "deg", 1.0, -360.00, 360.00, "", false);
      dgc.addBool("Grid", "drawFanGrid", "");
    }

    #endregion NMHeadNode-DynamicGrid

    /// <summary>
    /// The key strings and defaults are what saved projects contain; a missing key loads as 0 or
    /// false.
    /// </summary>
    public override void Serialize(ESerializer ser)
    {
      base.Serialize(ser);
      ser.SerializeInt(ref headid, "HeadID", 0);
      ser.SerializeDouble(ref mount_right, "MountRight", 0.0);
      ser.SerializeDouble(ref mount_forward, "MountForward", 0.0);
      ser.SerializeDouble(ref mount_down, "MountDown", 0.0);
      ser.SerializeDouble(ref mount_roll, "MountRoll", 0.0);
      ser.SerializeDouble(ref mount_pitch, "MountPitch", 0.0);
      ser.SerializeDouble(ref mount_heading, "MountHeading", 0.0);
      ser.SerializeBool(ref drawFanGrid, "DrawGrid", false);
    }
  }
}
