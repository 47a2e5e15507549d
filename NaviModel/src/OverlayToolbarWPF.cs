/*
 * Draws a toolbar into the shared offscreen bitmap on each WPF render and shows the result as an
 * image over the window. Each pass clears the bitmap and clips out any overlapping auto-hide pane.
 * It then draws the toolbar with the cursor position in window coordinates and converts the bitmap
 * for the drawing context.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace NaviModel;

public class OverlayToolbarWPF(Point pos, Size size, Photogrammetry.Overlay.ViewButtonOverlay toolbarOverlay) : OverlayWPF(pos, size)
{
    public Photogrammetry.Overlay.ViewButtonOverlay toolbarOverlay = toolbarOverlay;
    ~OverlayToolbarWPF()
    {
        toolbarOverlay = null;
        Kill();
    }
    protected override void OnRender(DrawingContext dc)
    {
        // Reallocates the bitmap before drawing when it is missing or its size no longer matches
        // the window.
        if (newBitmap()) UpdateOverlayBitmap();

        System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bm);
        g.Clear(System.Drawing.Color.Transparent);
        System.Drawing.Rectangle graphicRec = new((int)Left, (int)Top, (int)Width, (int)Height);
        Alvetro.Utils.FormGraphicsWrapper gw = new(g, graphicRec);

        var mp = System.Windows.Forms.Cursor.Position;
        var localMouse = PointFromScreen(new Point(mp.X, mp.Y));

        CaltaTec.Overlay.Parameters parameters = new ()
        {
            mousex = (int)localMouse.X,
            mousey = (int)localMouse.Y
        };

        SetOverlappedAreaToNoDrawArea(g, graphicRec);
        toolbarOverlay?.getOverlayToolbar().draw(gw, parameters);

        g.Dispose();

        var imageSource = BitmapToImageSource(bm);
        if(imageSource != null) dc.DrawImage(imageSource, new Rect(0, 0, Width, Height));
    }
}
