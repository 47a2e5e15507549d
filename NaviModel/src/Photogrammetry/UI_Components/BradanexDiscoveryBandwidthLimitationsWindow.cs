/*
 * Shows a fixed help panel for bandwidth problems. ExposeGui lays out a drawn warning icon, a
 * header and static advice labels, and DrawIcon is the callback the handler invokes to paint the
 * icon.
 */
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using System.Drawing;
using Alvetro.Utils;

namespace NaviModel.Photogrammetry.UI_Components
{
    internal class BradanexDiscoveryBandwidthLimitationsWindow : Host
    {
        private const int Size = 128;

        private void DrawIcon(Graphics graphics, ERectangle rectangle)
        {
            Icon icon = new Icon(SystemIcons.Warning, Size, Size);
            Bitmap iconBitmap = icon.ToBitmap();
            // Centers the icon in the given area using double arithmetic, then truncates. For a
            // center of (200, 150) the bounds are (136, 86, 128, 128).
            Rectangle imageBounds = new Rectangle((int)(rectangle.CenterX - Size / 2d), (int)(rectangle.CenterY - Size / 2d), Size, Size);
            graphics.DrawImage(iconBitmap, imageBounds);
        }

        public void ExposeGui(Handler handler)
        {
            handler.CustomDraw("icon", Size, DrawIcon);
            handler.LabelHeader("Bandwidth limitations");
            handler.Label("Try the following:");
            handler.Label("   * Adjust camera settings: saving rates, FPS rates or stereo frame rates.");
            handler.Label("   * Check tether: ensure a secure connection.");
            handler.Label("   * Reboot camera.");
            handler.Label("Contact support if issues persist.");
        }
    }
}
