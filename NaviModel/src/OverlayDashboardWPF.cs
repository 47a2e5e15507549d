
/*
 * Hosts a dashboard overlay in WPF by drawing into a GDI+ bitmap and showing that bitmap as an
 * image. UpdateOverlay refreshes window state and finds the dashboard, which is the
 * OverlayDashboard whose parent model name matches the painter's. OnRender then draws nothing
 * until that dashboard is found. Otherwise it clears the shared bitmap, masks overlapped areas and
 * hands the graphics to the painter.
 */
using NaviModel.VideoDisplay.InterfacesAbstractsStructs;

using System.Drawing;
using System.Drawing.Drawing2D;
using System;
using System.Windows.Media;
using System.Windows;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using System.Linq;
using System.Drawing.Text;

namespace NaviModel {
  public class OverlayDashboardWPF : OverlayWPF {
    /// <summary>
    /// Painter that draws the overlay content; it must also be an ENMSelectable, because
    /// GetDashboard casts it to one to read its parent model name.
    /// </summary>
    private IOverlayPainter paintowner;
    /// <summary>
    /// Cached dashboard; while it is null, OnRender skips drawing.
    /// </summary>
    private OverlayDashboard od;
    #region ctors
    public OverlayDashboardWPF(System.Windows.Point pos, System.Windows.Size size, IOverlayPainter paintowner) : base(pos, size) {
      this.paintowner = paintowner;
    }
    /// <summary>
    /// Kill also runs during finalization, so the painter reference is released even without an
    /// explicit Kill call.
    /// </summary>
    ~OverlayDashboardWPF() {
      Kill();
    }
    #endregion ctors

    #region Overriden Methods
    /// <summary>
    /// The visual is invalidated before the early return, so a re-render is requested even when the
    /// controller is missing, disposed or not yet initiated.
    /// </summary>
    public override void UpdateOverlay() {
      this.InvalidateVisual();
      if (_controller == null || _controller.IsDisposed || !isInitiated) {
        return;
      }

      parentManagerForm = GetManagerForm();
      isParentManagerWindowAutoHiden = IsAutoHiden(parentManagerForm);
      isWindowFloating = IsWindowFloating();

      ChangeVisibility();
      if (newDashboard()) {
        od = GetDashboard();
      }

      ResizeForm();
    }

    /// <summary>
    /// Returns the cached dashboard if there is one; otherwise it returns the first selectable
    /// dashboard whose parent model name equals the painter's, or null when none matches.
    /// </summary>
    internal OverlayDashboard GetDashboard() {
      if (od != null) {
        return od;
      }
      foreach (OverlayDashboard c in GlobalSingleton.DataModel.getSelectables<OverlayDashboard>()) {
        if (((ENMSelectable)paintowner).m_Parent.EModel.Name == c.m_Parent.EModel.Name) {
          return c;
        }
      }
      return null;
    }

    private bool newDashboard() {
      if (od == null) {//if od is null, we should always update
        return true;
      }
      return !GlobalSingleton.DataModel.getSelectables<OverlayDashboard>().Contains(od); //update only if od does not exist anymore
    }

    protected override void OnRender(System.Windows.Media.DrawingContext dc) {
      if (od == null) {
        return;
      }
      if (newBitmap()) {
        UpdateOverlayBitmap();
      }

      // The Graphics object is disposed after painting; the bitmap itself persists between
      // renders.
      Graphics g = Graphics.FromImage(bm);
      g.Clear(System.Drawing.Color.Transparent);
      Rectangle r = new Rectangle(
        (int)Left,
        (int)Top,
        (int)Width,
        (int)Height
        );

      var gw = new FormGraphicsWrapper(g, r);
      // Overlapped regions are excluded before the painter draws, so they stay transparent.
      SetOverlappedAreaToNoDrawArea(g, r);
      paintowner.paintOverlay(gw);


      g.Dispose();

      var img = BitmapToImageSource(bm);
      if (img != null) {
        // The image is stretched to the element's full current size starting at its own origin, no
        // matter where the rectangle passed to the painter lies.
        dc.DrawImage(img, new Rect(0, 0, this.Width, this.Height));
      }

      base.OnRender(dc);
    }
    public override void Kill() {
      paintowner = null;
      base.Kill();
    }
    #endregion Overriden Methods
  }
}
