/*
 * Draws the image's bitmap source itself, stretched to the control's render size, and converts it
 * to grayscale before drawing whenever the control is disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Alvetro.Utils.WPF.Effects
{
    public class DisabledImage: Image
    {
        protected override void OnRender(DrawingContext dc)
        {
            // Sources that are not bitmaps give null here, so nothing at all is drawn for them.
            BitmapSource image = Source as BitmapSource;
            
            if (image == null)
            {
                return;
            }

            if(!IsEnabled)
                image = new FormatConvertedBitmap(image, PixelFormats.Gray32Float, null, 0);

            dc.DrawImage(image, new Rect(new Point(), RenderSize));
        }
    }  
}
