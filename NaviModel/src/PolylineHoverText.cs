/*
 * Shows a label for the vertex of a well polyline under the pointer once the pointer has stayed on
 * the same vertex for more than half a second. Each update compares the touched vertex with the
 * stored index and restarts the timer on any change. DrawGL draws the text only while the index,
 * position and text are all set.
 */
using System;

using CaltaTec;
using OpenTK.Graphics.OpenGL;

using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
  class PolylineHoverText
  {
    public int index = -1;
    public String text;
    public EVector3D pos_m;
    public DateTime touchTime;
    /// <summary>
    /// Returns true only on the call that first creates the text, and any exception clears the
    /// state and returns false.
    /// </summary>
    public bool updateHoverText(EPolyline3D polyline, String name)
    {
      try
      {
        return unsafeUpdateHoverText(polyline, name);
      }
      catch (Exception) { }
      index = -1; text = null; pos_m = null; return false;
    }
    bool unsafeUpdateHoverText(EPolyline3D polyline, String name)
    {
      GLParameters glp = GlobalSingleton.glp;
      if (glp == null || glp.StaticPar.DrawWellPathOverlay == false)
      {
        index = -1; text = null; pos_m = null; return false;
      }
      int i = getTouchedIndex(polyline);
      bool changed = index != i;
      index = i;

      // A new or lost vertex restarts the delay.
      if (changed || index == -1)
      {
        text = null;
        pos_m = null;
        touchTime = DateTime.Now;
        return false;
      }
      if (text == null)
      {
        if ((DateTime.Now - touchTime).TotalSeconds > 0.5)
        {
          pos_m = polyline.m_vPoints[i];
          text = "Name: " + name + "\nSurvey record: "+(i+ 1) + "\nTVD: " + EUtil.FormatWithZUnit(pos_m.z);
          return true;
        }

      }
      return false;
    }

    /// <summary>
    /// Rounds the touch point to the nearer vertex, e.g. segment index 4 at fraction 0.7 gives
    /// vertex 5.
    /// </summary>
    private static int getTouchedIndex(EPolyline3D p)
    {
      if (p == null) return -1;
      int i = p.m_nTouchAlongIndex;
      if (i == -1) return -1;
      if (p.m_dTouchAlongFraction > 0.5) i++;
      return i;
    }

    internal void DrawGL(GLParameters glp)
    {
      if (index == -1) return;
      if (pos_m == null) return;
      if (text == null) return;

      GL.PushMatrix();
      eGl.glTranslate(pos_m*EUnit.m_cm_per_m - glp.Camera.TargetENZ_cm);
      glp.DrawStringPost(text, 1, 1, true, true, null, null);
      glp.CameraLightBeg();
      glp.CameraLightEnd();
      GL.PopMatrix();
    }
  }
}
