using System.Windows.Forms;
using System.Drawing;

namespace NaviModel.Template_Form
{
    /// <summary>
    /// The Highlighter draws a framing around an control to signify an action.
    /// </summary>
    public class Highlighter : Control
    {
        public System.Drawing.Color Color = System.Drawing.SystemColors.Highlight;

        /// <summary>
        /// Sets the target control.
        /// </summary>
        /// <param name="control"> The target control. </param>
        public void SetTarget(Control control)
        {
            Color = System.Drawing.SystemColors.Highlight;
            this.Visible = true;

            System.Drawing.Rectangle rect = control.Bounds;
            // Grows the frame three pixels on each side so it shows around the target's edges.
            rect.Inflate(3, 3);
            this.Bounds = rect;
        }

        /// <summary>
        /// Paints the highlighter when it renders.
        /// </summary>
        /// <param name="e"> The rendering event. </param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Fills the whole clip area; the frame effect only appears where the target control
            // covers the centre.
            e.Graphics.FillRectangle(new SolidBrush(Color), e.ClipRectangle);
        }
    }
}
