/*
 * Paints the toolbar panel background in the theme color and draws a workspace logo,
 * right-aligned, scaled to fit the panel height. The logo is loaded and recolored with the theme's
 * logo color once, then cached. Clearing tolerates repeated graphics failures until fifty come in
 * a row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
  internal class ToolbarLogoRenderer : ToolStripProfessionalRenderer
  {
    private Bitmap logobm;
    private int num;

    public ToolbarLogoRenderer() => this.RoundedEdges = false;

    /// <summary>
    /// A successful clear resets the failure counter. An ExternalException is ignored until the
    /// 50th consecutive failure, which is logged and rethrown.
    /// </summary>
    private void clear(Graphics g)
    {      
      try
      {
        g.Clear(ThemeManager.current.getColor("Toolbar.Background.Color", SystemColors.Control));
        num = 0;
      }
      catch (System.Runtime.InteropServices.ExternalException ex)
      {
        num++;
        if (num == 50)
        {
          Alvetro.Utils.ECrashLog.sLogMessage("fgjvngthce ExternalException thrown 50 times... Giving up now and reporting... (NaviModel_Producer -> 4.1.0.11679 -> [4219623428])");
          throw ex;
        }
      }
    }

    protected override void OnRenderGrip(ToolStripGripRenderEventArgs e) => base.OnRenderGrip(e);

    protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) => base.OnRenderToolStripBorder(e);

    protected override void OnRenderItemBackground(ToolStripItemRenderEventArgs e) => base.OnRenderItemBackground(e);

    protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e) => base.OnRenderMenuItemBackground(e);

    protected override void OnRenderToolStripPanelBackground(ToolStripPanelRenderEventArgs e)
    {
      base.OnRenderToolStripPanelBackground(e);
      // A panel with no rows gets only the base painting.
      if (!((IEnumerable<ToolStripPanelRow>) e.ToolStripPanel.Rows).Any<ToolStripPanelRow>())
        return;
      this.clear(e.Graphics);
      // A failed or absent logo leaves logobm null, so loading is retried on every paint.
      if (this.logobm == null)
      {
        try
        {
          string toolbarLogo = GlobalSingleton.CurrentWorkspace.GetToolbarLogo();
          if (toolbarLogo != null)
            this.logobm = Image.FromFile(toolbarLogo) as Bitmap;
        }
        catch (Exception)
        {
        }
        if (this.logobm != null)
        {
          Color color = ThemeManager.current.getColor("Toolbar.Logo.Color", Color.White);
          this.logobm = Alvetro.Utils.EUtil.scalePixels(this.logobm, color);
        }
      }
      if (this.logobm == null)
        return;
      int top = e.ToolStripPanel.Bounds.Top;
      int y = e.ToolStripPanel.Bounds.Height;
      // A taller panel centers the logo at its own height. Otherwise the logo shrinks to the panel
      // height. Width stays proportional: a 100x20 logo in a 40-high panel moves down 10 and stays
      // 100 wide, and in a 10-high panel it becomes 50 wide.
      if (y > this.logobm.Height)
      {
        top += (y - this.logobm.Height) / 2;
        y = this.logobm.Height;
      }
      int width = y * this.logobm.Width / this.logobm.Height;
      e.Graphics.DrawImage((Image) this.logobm, e.ToolStripPanel.Width - width, top, width, y);
    }
  }
}
