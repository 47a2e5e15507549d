/*
 * Plots a pipe's depth profile against KP inside a GraphicsPanel, using the panel's origin and
 * scale fields to map between KP and pixels. OnPaint works out which point indices lie in the
 * visible KP range, drawPipe reduces them to the lowest z per pixel column and plots that as a
 * single pixel, and the grid is drawn on top. A double-click maps the mouse back to a KP and moves
 * the pipe to the nearest point index through gotoIndex.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
  public partial class PipeProfileControl : GraphicsPanel
  {
    public PipeListingWindow.PipeWindowData pwd;
    public EPipeLine pipe;

    public PipeProfileControl()
    {
      InitializeComponent();
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
      base.OnPaintBackground(e);
    }

    protected override void OnPaint(PaintEventArgs pea)
    {
      base.OnPaint(pea);

      // Drawing needs points and a record count that agree; any mismatch skips both the pipe and
      // the grid.
      if (pipe == null || pipe.m_vPoints_cm == null || pipe.numberOfRecords == 0)
        return;

      if (pipe.m_vPoints_cm.Count == 0)
        return;

      if (pipe.numberOfRecords != pipe.m_vPoints_cm.Count)
        return;

      Graphics g = pea.Graphics;
      int w_px = this.Size.Width;
      int h_px = this.Size.Height;
      double cx = w_px * 0.5;
      double cy = h_px * 0.5;

      // The visible KP range is the origin plus or minus half the width in model units; e.g. width
      // 400 px at 2 px per unit around 1000 gives 900..1100.
      double x0 = m_dOriginx_m - w_px * 0.5 / m_dpxpermx;
      double x1 = m_dOriginx_m + w_px * 0.5 / m_dpxpermx;
      int i0, i1;
      // calculateIndexRange turns that KP range into point indices, which drawPipe clamps.
      pipe.calculateIndexRange(x0, x1, out i0, out i1);

      drawPipe(g, w_px, cx, cy, i0, i1);
      drawGrid(pea);
    }

    private void drawPipe(Graphics g, int w_px, double cx, double cy, int i0,
      int i1)
    {
      try
      {
        if (pipe == null)
          return;
        if (pipe.m_vPoints_cm == null)
          return;
        if (pipe.numberOfRecords == 0)
          return;
        if (pipe.m_vPoints_cm.Count == 0)
          return;
        if (pipe.m_vPoints_cm.Count != pipe.numberOfRecords)
          return;

        // Indices are clamped with Geometry.limit to 0..Count before use.
        i0 = Geometry.limit(i0, 0, pipe.m_vPoints_cm.Count);
        i1 = Geometry.limit(i1, 0, pipe.m_vPoints_cm.Count);

        // One slot per pixel column holds the lowest and highest z mapped there; MaxValue marks a
        // column with no point.
        float[] lowestValue = new float[w_px];
        float[] highestValue = new float[w_px];
        for (int i = 0; i < w_px; i++)
        {
          lowestValue[i] = Single.MaxValue;
          highestValue[i] = Single.MinValue;
        }

        if (i0 < i1)
        {
          double kp;

          for (int i = i0; i <= i1; i++)
          {
            kp = pipe.getKpAt(i);

            // A point mapping outside 0..w_px−1 is skipped.
            int posX = (int)(((double)kp - m_dOriginx_m) * m_dpxpermx + cx);
            if (posX < 0 || posX >= w_px)
              continue;
            float posY = (float)pipe.m_vPoints_cm[i].z;
            if (lowestValue[posX] == Single.MaxValue)
            {
              lowestValue[posX] = posY;
              highestValue[posX] = posY;
            }
            else
            {
              if (posY < lowestValue[posX])
              {
                lowestValue[posX] = posY;
              }

              if (posY > highestValue[posX])
              {
                highestValue[posX] = posY;
              }
            }
          }

          for (int i = 0; i < lowestValue.Length; i++)
          {
            if (lowestValue[i] != Single.MaxValue)
            {
              // Only the lowest z per column is plotted, as a 1x1 black pixel, with y taken from
              // the panel's vertical origin and scale; positions outside -1..8000 are skipped.
              int posY = (int)(((double)lowestValue[i] - m_dOriginy_m) * m_dpxpermy +
                               cy);

              if (i >= -1 && posY >= -1 && i <= 8000 && posY <= 8000)
                g.FillRectangle(Brushes.Black, i, posY, 1, 1);
            }
          }
        }
      }
      catch (IndexOutOfRangeException)
      {
        // Index errors are swallowed; the message is logged only while Temp.timesEncountered for
        // this key reports fewer than 10.
        if (Temp.timesEncountered("2373429478") < 10)
        {
          ECrashLog.sLogMessage("**** IndexOutOfRangeException: " + GetType().ToString() +
                                ".drawPipe()");
        }
      }
    }

    /// <summary>
    /// Fills runs of MaxValue between two known entries by linear interpolation; e.g. [2, Max, Max,
    /// 8] becomes [2, 4, 6, 8]. Gaps before the first or after the last known entry stay MaxValue.
    /// </summary>
    private void interpolate(float[] t)
    {
      int prev = -1;
      float prevVal = 0;
      int end = 0;
      float endVal = 0;

      for (int x = 0; x < t.Length; x++)
      {
        if (t[x] == Single.MaxValue)
        {
          while (t[x] == Single.MaxValue)
          {
            x++;
            if (x == t.Length)
              return;
          }

          end = x;
          endVal = t[x];
          if (prev >= 0)
          {
            int N = end - prev;
            for (int i = 1; i < N; i++)
            {
              t[prev + i] = ((endVal - prevVal) * i / N) + prevVal;
            }
          }
        }

        prev = x;
        prevVal = t[x];
      }
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
      base.OnMouseDoubleClick(e);

      double x, y;
      // x is the click's KP in model coordinates. A miss in m_vKPList returns the complement of
      // the insertion point, e.g. KPs 0, 10, 20 and x 15 give ~2, so index 2; the result is capped
      // at the last record.
      xy2st(e.X, e.Y, out x, out y);
      int iIndex = pipe.m_vKPList.BinarySearch(x);
      if (iIndex < 0)
        iIndex = ~iIndex;
      if (iIndex < 0)
        iIndex = 0;
      if (iIndex > pipe.numberOfRecords - 1)
        iIndex = pipe.numberOfRecords - 1;

      pipe.gotoIndex(iIndex);
    }
  }
}
