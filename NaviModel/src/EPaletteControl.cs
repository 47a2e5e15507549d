/*
 * Shows an integer color palette as horizontal bands in a picture box and, when m_bEdit is set,
 * lets the user pick a new color for a band by double-clicking it. SetPalette either stores a copy
 * of a given array or builds a green-to-red gradient with Fade, then renders it through
 * DrawPalette. The timer fits the picture box inside the control, redraws any stored palette on
 * each tick and raises MouseLeave once the cursor has left. Mouse events from the picture box are
 * re-raised as the control's own. Colors are packed ints with blue in the low byte, then green,
 * then red; the top byte is not drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;


namespace NaviModel
{
    /// <summary>
    /// Provides a gui for editing a color pallet.
    /// </summary>
    public partial class EPaletteControl : UserControl
    {
        /// <summary>
        /// Public field for enabling/disabling editing.
        /// </summary>
        public bool m_bEdit = false;

        /// <summary>
        /// Stores the bitmap displaying the color pallet.
        /// </summary>
        private Bitmap m_PaletteImage;

        /// <summary>
        /// Stores the colors represented in the current palette.
        /// </summary>
        private int[] m_PaletteColors = null;

        /// <summary>
        /// Flag that stores if the mouse cursor is inside this panel.
        /// </summary>
        private bool m_bMouseInside = false;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public EPaletteControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the current color-pallet.
        /// </summary>
        public int[] GetPalette()
        {
            return m_PaletteColors;
        }

        /// <summary>
        /// Sets the current color-pallet.
        /// </summary>
        public void SetPalette(int[] vColorArray)
        {
            if (vColorArray == null)
            {
                // A null palette is cleared without redrawing, so the last image stays visible and
                // the timer stops refreshing it.
                m_PaletteColors = null;
                return;
            }

            // The copy keeps later changes to the caller's array from reaching the stored palette.
            m_PaletteColors = new int[vColorArray.Length];
            vColorArray.CopyTo(m_PaletteColors, 0);

            DrawPalette(m_PaletteColors);
        }

        /// <summary>
        /// Sets the amount of required color swaps in the current palette.
        /// </summary>
        public void SetPalette(int nColorCount)
        {

            // nColorCount must be at least 1, because the first element is written
            // unconditionally.
            int[] vColorArray = new int[nColorCount];
            int iCountM1 = vColorArray.Length - 1;

            // Anfangs und Endwerte definiern
            vColorArray[0] = 0x0000FF00;
            // With a count of 1, iCountM1 is 0, so red overwrites the green start value.
            vColorArray[iCountM1] = 0x00FF0000;

            // und dazwischen berechnen
            Fade(0, iCountM1, ref vColorArray);

            // Unlike the array overload, this stores the generated array itself.
            m_PaletteColors = vColorArray;

            DrawPalette(m_PaletteColors);

        }

        /// <summary>
        /// Draws the specified color array.
        /// </summary>
        public void DrawPalette(int[] vColorArray)
        {
            // An empty array leaves the current image in place.
            if (vColorArray.Length == 0) return;

            int nHeight = pictureBox1.Height;
            int nWidth = pictureBox1.Width;

            Bitmap bitmap = new Bitmap(nWidth, nHeight);
            Rectangle rect = new Rectangle(0, 0, nWidth, nHeight);
            BitmapData Img = bitmap.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            int nPixelPos = 0;
            // Writing through a raw pointer requires the project to allow unsafe code.
            unsafe
            {
                byte* p = (byte*)Img.Scan0;

                for (int y = 0; y < nHeight; y++)
                {
                    // Maps each row to an entry in proportion: with 4 colors and a height of 400,
                    // rows 0–99 use entry 0 and rows 100–199 use entry 1. Because y stays below
                    // nHeight, z stays below Length.
                    int z = y * vColorArray.Length / nHeight;

                    byte B255 = (byte)((vColorArray[z]) & 0xFF);
                    byte G255 = (byte)((vColorArray[z] >> 8) & 0xFF);
                    byte R255 = (byte)((vColorArray[z] >> 16) & 0xFF);

                    for (int x = 0; x < rect.Width; x++)
                    {
                        // Format32bppArgb stores each pixel as blue, green, red, alpha, and alpha
                        // 255 makes it opaque. nPixelPos ignores Stride, which holds because a
                        // 32bpp row is exactly width*4 bytes.
                        p[nPixelPos++] = B255;
                        p[nPixelPos++] = G255;
                        p[nPixelPos++] = R255;
                        p[nPixelPos++] = 255;
                    }
                }
            }
            bitmap.UnlockBits(Img);

            // The new image is assigned before the old one is disposed, so the picture box never
            // shows a disposed bitmap.
            Bitmap oldImage = m_PaletteImage;
            m_PaletteImage = bitmap;
            pictureBox1.Image = m_PaletteImage;
            if (oldImage != null) oldImage.Dispose();
            pictureBox1.Update();
        }

        /// <summary>
        /// Fades the colors in a palette between the given indices.
        /// </summary>
        public void Fade(int PaletteColor_From, int PaletteColor_To, ref int[] vPaletteColors)
        {
            // An index outside the array makes the call do nothing.
            if (PaletteColor_From < 0 || PaletteColor_From >= vPaletteColors.Length) return;
            if (PaletteColor_To < 0 || PaletteColor_To >= vPaletteColors.Length) return;

            EVector3D clrAnfang = new EVector3D(vPaletteColors[PaletteColor_From]);
            EVector3D clrEnde = new EVector3D(vPaletteColors[PaletteColor_To]);

            int iAnzahlSchritte = PaletteColor_To - PaletteColor_From;
            // From 0 to 4 gives a per-step difference of a quarter of end minus start.
            EVector3D effects = (clrEnde - clrAnfang) / (double)iAnzahlSchritte;


            int j = 0;
            if (PaletteColor_From < PaletteColor_To)
            {
                // Indices 0 to 3 receive start + step*j. The end index is excluded, so it keeps
                // its own value.
                for (int i = PaletteColor_From; i < PaletteColor_To; i++)
                {
                    vPaletteColors[i] = (clrAnfang + effects * j).GetColor();
                    j++;
                }
            }
            else
            {
                // When From exceeds To, the fill runs from To upward starting at To's color. The
                // step's negative divisor turns it toward From's color, and index From keeps its
                // value.
                for (int i = PaletteColor_To; i < PaletteColor_From; i++)
                {
                    vPaletteColors[i] = (clrEnde + effects * j).GetColor();
                    j++;
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Keeps the 3-pixel margin set by the designer on every side.
            pictureBox1.Height = Height - 6;
            pictureBox1.Width = Width - 6;

            if (m_PaletteColors != null)
                DrawPalette(m_PaletteColors);

            //check if mouse is still inside the panel 
            Point pt = PointToClient(Cursor.Position);            
            if (m_bMouseInside)
            {                
                // The inside flag is only set by picture-box events, so leaving is detected here.
                // OnMouseLeave also triggers EPaletteControl_MouseLeave, which clears the flag
                // again.
                if (!ClientRectangle.Contains(pt))
                {
                    m_bMouseInside = false;
                    OnMouseLeave(new EventArgs());
                }
            }            
        }

        private void pictureBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (m_bEdit)
            {
                // Maps the row to an entry in the same proportion as DrawPalette does.
                int nIndex = m_PaletteColors == null ? 0 : e.Y * m_PaletteColors.Length / pictureBox1.Height;

                ColorDialog cd = new ColorDialog();

                // The chosen color is stored only if a palette exists and the row maps inside it.
                // ToArgb puts alpha in the top byte, which drawing ignores, and the next timer
                // tick shows the change.
                if (cd.ShowDialog() == DialogResult.OK)
                {
                    if (m_PaletteColors != null && nIndex < m_PaletteColors.Length)
                        m_PaletteColors[nIndex] = cd.Color.ToArgb();
                }
            }

            // Forwarded whether or not editing is enabled, after any dialog has closed.
            OnMouseDoubleClick(e);
            
        }

        
        private void pictureBox1_MouseHover(object sender, EventArgs e)
        {            
            m_bMouseInside = true;
            OnMouseHover(e);
                                
        }

        private void EPaletteControl_MouseLeave(object sender, EventArgs e)
        {
            m_bMouseInside = false;
        }

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {                       
            OnMouseDown(e);
            
        }

        private void pictureBox1_MouseEnter(object sender, EventArgs e)
        {
            m_bMouseInside = true;
            OnMouseEnter(e);
        }

        /// <summary>
        /// Re-raising the child's events lets subscribers to this control receive them. Move, up,
        /// enter and hover also mark the cursor as inside for the timer's leave check.
        /// </summary>
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            m_bMouseInside = true;
            OnMouseMove(e);
        }        

        private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            OnMouseClick(e);
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            m_bMouseInside = true;
            OnMouseUp(e);
        }

        /// <summary>
        /// Exposes the inner picture box, whose size and image are rewritten on every timer tick.
        /// </summary>
        public PictureBox getPicture()
        {
            return pictureBox1;
        }

        
    }
}
