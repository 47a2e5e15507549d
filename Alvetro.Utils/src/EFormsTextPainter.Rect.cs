using System.Drawing;

namespace Alvetro.Utils
{
    public abstract partial class EFormsTextPainter
    {
        /// <summary>The text placed in rect: alignx/aligny 0/1/2 put it at the left/centre/right and top/middle/bottom.</summary>
        public void DrawString(Graphics g, string s, Font f, Brush b, ERectangle rect, int alignx, int aligny)
        {
            DrawString(g, s, f, b, rect.Left + rect.Width * 0.5 * alignx, rect.Top + rect.Height * 0.5 * aligny, alignx, aligny);
        }
    }
}
