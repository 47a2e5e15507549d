/*
 * Draws a scrollable, spreadsheet-like table of one pipe's points, one row per point, with a fixed
 * set of columns followed by one column per cross-profile analyzer data type. getColumnInfo is the
 * single source of column content: with point index -1 it yields a header name, otherwise a cell's
 * text and background color, and it returns false past the last column, which is how printHeader
 * discovers the column count. OnPaint re-centres the visible window around pwd.iCurrentPipeIndex,
 * draws the header, then draws rows until the control is full. Mouse, wheel and key input compute
 * a target index and pass it to pipe.gotoIndex; this class does not change pwd itself.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
  public partial class PipeListingControl : UserControl
  {
    /// <summary>
    /// Row height in pixels; OnPaint resets it to 13 before each layout, and OnDoubleClick uses it
    /// to turn a click's Y into a row.
    /// </summary>
    private int rowHeight = 15;
    /// <summary>
    /// Header height in pixels, recomputed by printHeader as 15 per word line of the tallest column
    /// name; OnDoubleClick subtracts it to find the clicked row.
    /// </summary>
    private int headerHeight = 45;
    /// <summary>
    /// Shared view state; only iCurrentPipeIndex is read here, as the highlighted row and the base
    /// for wheel and key steps.
    /// </summary>
    public PipeListingWindow.PipeWindowData pwd;
    /// <summary>
    /// The listed pipe; a row's point index is used for both m_PipeInformation and m_vPoints_cm.
    /// </summary>
    public EPipeLine pipe;
    /// <summary>
    /// Cached header captions and per-column pixel widths, kept parallel by index; null until the
    /// first printHeader call.
    /// </summary>
    private List<string> columnNames;
    private List<int> columnWidth;

    /// <summary>
    /// Index of the point shown in the first data row; kept between paints so the table only
    /// scrolls when the current point nears an edge.
    /// </summary>
    private int iStart;

    public PipeListingControl()
    {
      InitializeComponent();
      // Owner-drawn and double buffered, with a full repaint on resize since the visible row count
      // depends on the height.
      SetStyle(ControlStyles.UserPaint
        | ControlStyles.ResizeRedraw
        | ControlStyles.AllPaintingInWmPaint
        | ControlStyles.OptimizedDoubleBuffer, true);
    }

    /// <summary>
    /// Builds the column cache when needed, draws the header cells left to right and advances y
    /// below them; it must run before the data rows because OnPaint loops over columnNames and
    /// columnWidth.
    /// </summary>
    private void printHeader(Graphics g, ref int y, Font f, StringFormat sf)
    {
      // The cache is rebuilt on first use or when DirtyCheck reports that the XY unit scale
      // differs from the last call under this key, since the DCC header carries that unit.
      if (Alvetro.Common.Utils.DirtyCheck.begin(this, "gghtr")
           .add(GlobalUnitScheme.GetXYUnitScale())
           .isDirty() || columnNames == null)
      {
        columnNames = new List<string>();
        columnWidth = new List<int>();
        ColumnInfo ci = new ColumnInfo();
        headerHeight = 0;
        int c = 0;
        // Walks columns from 0 until getColumnInfo returns false; each width is the widest
        // space-separated word plus 10 px, so captions wrap one word per line, and the height is
        // 15 px per word, e.g. "Flexion Horizontal (deg)" gives three lines and 45 px.
        while (getColumnInfo(c++, -1, ci))
        {
          string[] names = ci.name.Split(' ');
          int maxColW = 0;
          for (int i = 0; i < names.Length; i++)
          {
            maxColW = System.Math.Max(maxColW, colw(names[i], g, f));
          }
          headerHeight = System.Math.Max(headerHeight, names.Length * 15);
          columnNames.Add(ci.name);
          columnWidth.Add(maxColW);
        }
      }

      Rectangle r = new Rectangle(0, y, columnWidth[0], headerHeight);
      for (int i = 0; i < columnNames.Count; i++)
      {
        r.Width = columnWidth[i];
        g.DrawString(columnNames[i], f, new SolidBrush(SystemColors.WindowText), r, sf);
        g.DrawRectangle(Pens.Black, r);
        // Each cell starts where the previous one ended; r.Height is headerHeight, so y lands just
        // below the header.
        r.Offset(r.Width, 0);
      }

      y += r.Height;
    }

    private int colw(String s, Graphics g, Font f)
    {
      // Measured text width plus 10 px of padding, truncated to whole pixels.
      return (int)(g.MeasureString(s, f).Width + 10);
    }

    /// <summary>
    /// Output holder reused across calls: name is filled for headers, text and color for cells;
    /// color 0 means no background.
    /// </summary>
    private class ColumnInfo
    {
      public string text;
      public string name;
      public int color;
    }

    /// <summary>
    /// The column is chosen by comparing iType with t++ in each branch, so a column's number is its
    /// position in this chain: 16 fixed columns (0..15), then one per cross-profile data type from
    /// 16 on. iPipeIndex -1 asks for the header name; any other value fills text and color for that
    /// point. Returns false past the last column or when any exception is thrown, which ends header
    /// enumeration in printHeader.
    /// </summary>
    private bool getColumnInfo(int iType, int iPipeIndex, ColumnInfo ci)
    {
      try
      {
        // Cleared first because ci is reused across columns; branches that set no color leave the
        // cell unfilled.
        ci.color = 0;

        int t = 0;
        if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Count (#)"; return true;}
          ci.text = (iPipeIndex + 1).ToString();
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Burial"; return true;}
          // Colors are ARGB ints with full alpha; 255 << 8 is the green channel and 255 << 16 the
          // red one, later dimmed by makeColorLessScreaming.
          if (pipe.m_PipeInformation[iPipeIndex].m_sBurialStatus =="Covered")
            ci.color = 255 << 24 | 255 << 16 | 255 << 8;
          else if (pipe.m_PipeInformation[iPipeIndex].m_sBurialStatus =="Exposed")
            ci.color = 255 << 24 | 255 << 8;
          else if (pipe.m_PipeInformation[iPipeIndex].m_sBurialStatus == "Freespan")
            ci.color = 255 << 24 | 255 << 16 | 255 << 0;
          ci.text = pipe.m_PipeInformation[iPipeIndex].m_sBurialStatus;
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Quality"; return true;}
          if (pipe.m_PipeInformation[iPipeIndex].m_sQuality == "NA")
            ci.color = 255 << 24 | 255 << 16;
          else if (pipe.m_PipeInformation[iPipeIndex].m_sQuality == "OK")
            ci.color = 255 << 24 | 255 << 8;
          ci.text = pipe.m_PipeInformation[iPipeIndex].m_sQuality;
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Source"; return true;}
          if (pipe.getBasedOnAt(iPipeIndex) == "CoverLine")
            ci.color = 0xD06060;
          else if (pipe.getBasedOnAt(iPipeIndex) == "Digitized")
            ci.color = 0x60D060;
          else if (pipe.getBasedOnAt(iPipeIndex) == "Pipe_tracker")
            ci.color = 0xD060D0;
          else if (pipe.getBasedOnAt(iPipeIndex) == "Runline")
            ci.color = 0x008B08;
          ci.text = pipe.getBasedOnAt(iPipeIndex);
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Flexion Horizontal (deg)"; return true;}
          // A flexion at or below the project's acceptable limit is green, above it red; the value
          // is shown with two decimals.
          ci.color = pipe.m_PipeInformation[iPipeIndex].m_dFlexH <=
                     GlobalSingleton.DataModel.projectSettings.pipeSettings
                       .m_dAcceptableFlexH_deg
            ? 255 << 24 | 255 << 8
            : 255 << 24 | 255 << 16;
          ci.text = pipe.m_PipeInformation[iPipeIndex].m_dFlexH.ToString("F2");
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Flexion Vertical (deg)"; return true;}
          ci.color = pipe.m_PipeInformation[iPipeIndex].m_dFlexV <=
                     GlobalSingleton.DataModel.projectSettings.pipeSettings
                       .m_dAcceptableFlexV_deg
            ? 255 << 24 | 255 << 8
            : 255 << 24 | 255 << 16;
          ci.text = pipe.m_PipeInformation[iPipeIndex].m_dFlexV.ToString("F2");
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Flexion Inline (deg)"; return true;}
          ci.color =
            pipe.m_PipeInformation[iPipeIndex].m_dAngle <=
            GlobalSingleton.DataModel.projectSettings.pipeSettings
              .m_dAcceptableFlexion_deg
              ? 255 << 24 | 255 << 8 // green
              : 255 << 24 | 255 << 16; // red
          ci.text = pipe.m_PipeInformation[iPipeIndex].m_dAngle.ToString("F2");
          return true;
        }
        else if (iType == t++)
        {
          // Header is the KP unit's short name; the cell is the KP at this point with three
          // decimals, formatted by EUtil.
          if (iPipeIndex == -1)
          {ci.name = GlobalUnitScheme.GetKPUnitShortName(); return true;}

          double kp = pipe.getKpAt(iPipeIndex);
          ci.text = (EUtil.FormatWithKPUnit(kp, 3, false));
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "DCC (" + GlobalUnitScheme.GetXYUnitShortName() + ")"; return true;}

          double dcc = pipe.getDccAt(iPipeIndex);
          // NaN from getDccAt is shown as NA instead of a number.
          ci.text = double.IsNaN(dcc) ? "NA" : EUtil.FormatWithXYUnit(dcc, false);
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Easting (m)"; return true;}
          // Point coordinates are stored in centimetres; multiplying by 0.01 shows metres, e.g.
          // 123456 cm becomes 1234.56.
          ci.text = (pipe.m_vPoints_cm[iPipeIndex].x * 0.01).ToString("F2");
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Northing (m)"; return true;}
          ci.text = (pipe.m_vPoints_cm[iPipeIndex].y * 0.01).ToString("F2");
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Depth (m)"; return true;}
          ci.text =
            (pipe.m_PipeInformation[iPipeIndex].m_dTopOfPipe_cm * 0.01).ToString("F3");
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Left outer (m)"; return true;}
          // Without a left outer seabed flag line the cell reads N/A; otherwise it shows that
          // line's z at the same point index in metres, tinted when the point is flagged in
          // m_vDirtyPointList.
          EFlagLine flagLine = pipe.getFlagLine(EDigitizedLine.Types.LeftSeabedOuter);
          if (flagLine == null)
          {
            ci.text = "N/A";
            return true;
          }
          double lo = flagLine.m_vPointList_cm[iPipeIndex].z;
          if (flagLine.m_vDirtyPointList[iPipeIndex])
          {
            ci.color = 0x8080F0;
          }
          ci.text = (lo * 0.01).ToString("F2");
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Left inner (m)"; return true;}
          // Same pattern as the left outer column, for the other three seabed lines.
          EFlagLine flagLine = pipe.getFlagLine(EDigitizedLine.Types.LeftSeabedInner);
          if (flagLine == null)
          {
            ci.text = "N/A";
            return true;
          }
          double li = flagLine.m_vPointList_cm[iPipeIndex].z;
          if (flagLine.m_vDirtyPointList[iPipeIndex])
          {
            ci.color = 0x8080F0;
          }
          ci.text = (li * 0.01).ToString("F2");
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Right inner (m)"; return true;}
          EFlagLine flagLine = pipe.getFlagLine(EDigitizedLine.Types.RightSeabedInner);
          if (flagLine == null)
          {
            ci.text = "N/A";
            return true;
          }
          double ri = flagLine.m_vPointList_cm[iPipeIndex].z;
          if (flagLine.m_vDirtyPointList[iPipeIndex])
          {
            ci.color = 0x8080F0;
          }
          ci.text = (ri * 0.01).ToString("F2");
          return true;
        }
        else if (iType == t++)
        {
          if (iPipeIndex == -1)
          {ci.name = "Right outer (m)"; return true;}
          EFlagLine flagLine = pipe.getFlagLine(EDigitizedLine.Types.RightSeabedOuter);
          if (flagLine == null)
          {
            ci.text = "N/A";
            return true;
          }
          double ro = flagLine.m_vPointList_cm[iPipeIndex].z;
          if (flagLine.m_vDirtyPointList[iPipeIndex])
          {
            ci.color = 0x8080F0;
          }
          ci.text = (ro * 0.01).ToString("F2");
          return true;
        }
        else
        {
          // Columns past the fixed ones come from the analyzer's data types in the order
          // GetDataTypes returns them; t keeps counting, so type i is column 16 + i.
          var dataTypes = GlobalSingleton.DataModel.CrossProfileAnalyzerData
            .GetDataTypes();

          for (int i = 0; i < dataTypes.Count; i++)
          {
            if (iType == t++)
            {
              if (iPipeIndex == -1)
              {
                // The newline puts analyzer and data type on separate header lines.
                ci.name = string.Format("{0}\n{1}", dataTypes[i].CrossProfileAnalyzer,
                  dataTypes[i].DataType);
                return true;
              }
              // Data is looked up by the point's scan profile centre; a null result shows as an
              // empty cell.
              string xPipeData = GlobalSingleton.DataModel.CrossProfileAnalyzerData.GetData(
                pipe.m_PipeInformation[iPipeIndex].m_ScanProfileCenterPoint,
                dataTypes[i].CrossProfileAnalyzer, dataTypes[i].DataType);
              ci.text = (xPipeData == null) ? String.Empty : xPipeData;
              return true;
            }
          }
        }
      }
      catch (Exception)
      {
      }
      // Reached past the last column or after a swallowed exception.
      return false;
    }

    protected override void OnPaint(PaintEventArgs pea)
    {
      HiPerfTimer.GetTime_ms();

      int w = ClientSize.Width;
      int h = ClientSize.Height;
      Rectangle r = new Rectangle(0, 0, w, h);
      Font f = EUtil.newFont("tahoma", 9f);
      StringFormat sf = new StringFormat();
      sf.Alignment = StringAlignment.Center;
      sf.LineAlignment = StringAlignment.Center;

      Graphics g = pea.Graphics;

      // Only a message is drawn when the pipe is not in the data model tree or has no point
      // information.
      if (!GlobalSingleton.DataModel.residentInTree(pipe))
      {g.DrawString("<NO PIPE>", f, Brushes.White, r, sf); return;}

      if (pipe.m_PipeInformation == null)
      {g.DrawString("<NO PIPE INFORMATION>", f, Brushes.White, r, sf); return;}

      StringFormat sfl = new StringFormat();
      sfl.LineAlignment = StringAlignment.Center;
      sfl.Alignment = StringAlignment.Near;

      StringFormat sfr = new StringFormat();
      sfr.LineAlignment = StringAlignment.Center;
      sfr.Alignment = StringAlignment.Far;

      rowHeight = 13;

      // rows is the number of row slots in the height; if the current point falls within a quarter
      // of the rows from either edge, the view re-centres on it. Example: height 260 gives 20 rows
      // and borders 5 and 15; current index 40 with iStart 20 gives iIndex 20, so iStart becomes
      // 30.
      int rows = h / rowHeight;
      int iIndex = pwd.iCurrentPipeIndex - iStart;

      int iEdgePix = rows / 4;
      int iFirstBorder = iEdgePix;
      int iLastBorder = rows - iEdgePix;

      if (iIndex >= iLastBorder)
      {
        iStart = pwd.iCurrentPipeIndex - (rows / 2);
        // Clamped so the first row never goes before point 0.
        if (iStart < 0) iStart = 0;
      }

      else if (iIndex <= iFirstBorder)
      {
        iStart = pwd.iCurrentPipeIndex - (rows / 2);
        if (iStart < 0) iStart = 0;
      }

      int y = 0;
      // The header fills columnNames and columnWidth and moves y to the first data row, so it must
      // come before the row loop.
      printHeader(g, ref y, f, sfr);

      SolidBrush backBrush = new SolidBrush(Color.Black);
      SolidBrush foreBrush = new SolidBrush(SystemColors.WindowText);
      // Rows are drawn from iStart until the points run out or y reaches the bottom.
      for (int p = iStart; p < pipe.m_PipeInformation.Length; p++)
      {
        r = new Rectangle(0, y, columnWidth[0], rowHeight);
        ColumnInfo ci = new ColumnInfo();
        for (int col_i = 0; col_i < columnNames.Count; col_i++)
        {
          getColumnInfo(col_i, p, ci);
          // Background colors are dimmed before filling; a result of 0 leaves the cell unfilled.
          ci.color = makeColorLessScreaming(ci.color);

          if (ci.color != 0)
          {
            // Alpha is forced to opaque, so colors given without an alpha byte, such as 0xD06060,
            // still draw.
            backBrush.Color = Color.FromArgb(unchecked((int)0xff000000) | (ci.color));
            g.FillRectangle(backBrush, r.Left, r.Top, columnWidth[col_i], r.Height);
          }

          // Columns widen to fit the widest cell text seen so far; widths stay in the cache, so
          // the table does not narrow until the header is rebuilt.
          columnWidth[col_i] = System.Math.Max(columnWidth[col_i], colw(ci.text, g, f));
          r.Width = columnWidth[col_i];
          g.DrawString(ci.text, f, foreBrush, r, sfr);
          g.DrawRectangle(Pens.Black, r);
          r.Offset(r.Width, 0);
        }

        // The current point gets a red outline across all columns drawn in this row, inset by one
        // pixel.
        if (p == pwd.iCurrentPipeIndex)
        {
          Rectangle rh = new Rectangle(1, r.Top + 1, r.Left - 2, r.Height - 2);
          g.DrawRectangle(new Pen(Color.FromArgb(200, 255, 0, 0), 1f),
            rh);
        }
        y += r.Height;
        // Stops once y reaches the bottom; the last row may be partly clipped.
        if (y >= h)
          break;
      }

      HiPerfTimer.GetTime_ms();
    }

    /// <summary>
    /// Keeps the alpha byte and scales each RGB channel to 40% with integer division; e.g.
    /// 0xFF00FF00 becomes 0xFF006600 (255*40/100 = 102 = 0x66).
    /// </summary>
    private int makeColorLessScreaming(int color)
    {
      int r = (color & 0x00ff0000) >> 16;
      int g = (color & 0x0000ff00) >> 8;
      int b = (color & 0x000000ff);
      r = r * 40 / 100;
      g = g * 40 / 100;
      b = b * 40 / 100;
      color &= unchecked((int)0xff000000);

      color |= r << 16;
      color |= g << 8;
      color |= b;
      return color;
    }

    protected override void OnDoubleClick(EventArgs e)
    {
      base.OnDoubleClick(e);
      // Clicked row is (Y - headerHeight) / rowHeight, offset by iStart; e.g. Y 71 with header 45
      // and rows 13 gives row 2.
      int iIndex = (((MouseEventArgs)e).Y - headerHeight) / rowHeight;

      int iPipeIndex = iStart + iIndex;

      if (pipe != null)
        pipe.gotoIndex(iPipeIndex);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      base.OnMouseWheel(e);

      // Wheel steps 5 points, or 1 with Ctrl held; a positive Delta moves to earlier points.
      int dct = (Control.ModifierKeys & Keys.Control) != 0 ? 1 : 5;
      if (e.Delta > 0) dct *= -1;

      pipe.gotoIndex(pwd.iCurrentPipeIndex + dct);
    }

    /// <summary>
    /// Up and Down move one point, Page Up and Page Down five; the key is still passed to the base
    /// class afterwards.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message m, Keys keyData)
    {
      int dct = 0;
      if (keyData == Keys.Up) dct = -1;
      if (keyData == Keys.Prior) dct = -5;
      if (keyData == Keys.Down) dct = 1;
      if (keyData == Keys.Next) dct = 5;
      if (dct != 0)
      {
        pipe.gotoIndex(pwd.iCurrentPipeIndex + dct);
      }

      return base.ProcessCmdKey(ref m, keyData);
    }
  }
}
