using CaltaTec;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel
{
  /// <summary>
  /// Drawing helpers for mission geometry in the 3D view.
  /// </summary>
  class RovUtil
  {
    /// <summary>
    /// Draws the loop with the specified parameters.
    /// </summary>
    /// <param name="glp">The Glp.</param>
    /// <param name="loop">The Loop.</param>
    public static void drawLoop(GLParameters glp, NMReference<EDigitizedLine> loop)
    {
      // Points are drawn relative to the camera target, in centimetres, to keep coordinates small
      // near the view.
      EVector3D tr = glp.Camera.TargetENZ_cm;
      List<EVector3D> points = loop?.Target?.m_vPointList_cm;
      // A missing reference or target draws nothing.
      if (points == null) return;


      // Colour, line and enable state are pushed and popped so this drawing does not change state
      // for later drawing.
      CaltaTec.eGl.PushAttributes(eGl.AttributeMask.CurrentBit | eGl.AttributeMask.LineBit | eGl.AttributeMask.EnableBit);
      CaltaTec.eGl.glColor(1, 1, 0);
      CaltaTec.eGl.LineWidth(4.0f);
      // A line loop closes the last point back to the first. drawLine uses a strip and leaves it
      // open.
      CaltaTec.eGl.BeginLineLoop();
      for (int i = 0; i < points.Count; i++)
      {
        CaltaTec.eGl.glVertex(points[i] - tr);
      }
      CaltaTec.eGl.End();
      CaltaTec.eGl.PopAttributes();
    }

    /// <summary>
    /// Draws the line with the specified parameters.
    /// </summary>
    /// <param name="glp">The Glp.</param>
    /// <param name="line">The Line.</param>
    public static void drawLine(GLParameters glp, NMReference<EDigitizedLine> line)
    {
      EVector3D tr = glp.Camera.TargetENZ_cm;
      List<EVector3D> points = line?.Target?.m_vPointList_cm;
      if (points == null) return;

      CaltaTec.eGl.PushAttributes(eGl.AttributeMask.CurrentBit | eGl.AttributeMask.LineBit | eGl.AttributeMask.EnableBit);
      CaltaTec.eGl.glColor(1, 1, 0);
      CaltaTec.eGl.LineWidth(4.0f);
      CaltaTec.eGl.BeginLineStrip();
      for (int i = 0; i < points.Count; i++)
      {
        CaltaTec.eGl.glVertex(points[i] - tr);
      }
      CaltaTec.eGl.End();
      CaltaTec.eGl.PopAttributes();
    }

    /// <summary>
    /// Draws the path with the specified parameters.
    /// </summary>
    /// <param name="glp">The Glp.</param>
    /// <param name="path_m">The path in meters.</param>
    public static void drawPath(GLParameters glp, List<EVector3D> path_m)
    {
      // Unlike drawLine, the input here is in metres and has no null check, so a null path throws.
      EVector3D tr = glp.Camera.TargetENZ_cm;
      CaltaTec.eGl.PushAttributes(eGl.AttributeMask.CurrentBit | eGl.AttributeMask.LineBit | eGl.AttributeMask.EnableBit);
      CaltaTec.eGl.glColor(1, 0, 0);
      CaltaTec.eGl.LineStripple(4, 0xAAAA);
      CaltaTec.eGl.LineWidth(2.0f);

      CaltaTec.eGl.BeginLineStrip();
      foreach (EVector3D p in path_m)
      {
        // Scaling by 100 converts metres to the centimetres used by the camera target.
        CaltaTec.eGl.glVertex(p * 100 - tr);
      }

      CaltaTec.eGl.End();
      CaltaTec.eGl.PopAttributes();
    }
  }
}
