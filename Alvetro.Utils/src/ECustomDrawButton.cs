/*
 * A flat Windows Forms button that paints itself as a rounded rectangle in a theme color, with
 * text and an optional image. Mouse enter and leave toggle a hot flag that brightens the fill, and
 * getColor picks the base fill from enabled state, focus, and whether the button is its form's
 * accept button. OnPaint clears to the parent's back color, draws the rounded fill, then lays out
 * image and text according to TextImageRelation, drawing a translucent copy of the image when the
 * button is disabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils {
    class ECustomDrawButton : Button {
        public ECustomDrawButton() :
            base() {
            FlatStyle = FlatStyle.Flat;
            // UserPaint hands all drawing to OnPaint; OptimizedDoubleBuffer with
            // AllPaintingInWmPaint draws off-screen to avoid flicker, and ResizeRedraw repaints on
            // every resize.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnMouseEnter(EventArgs e) {
            base.OnMouseEnter(e);
            hot = true;
        }
        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            hot = false;
        }
        protected override void OnPaint(PaintEventArgs pevent) {
            var col = getColor();
            // Disabled text keeps ForeColor but at alpha 100.
            var textCol = Enabled ? ForeColor : ForeColor.WithAlpha(100);
            if (hot) col = EUtil.boostColor(col);

            // Clearing to the parent's color makes the corners outside the rounded shape blend
            // into the background.
            pevent.Graphics.FillRectangle(new SolidBrush(Parent.BackColor), ClientRectangle);
            var r = new ERectangle(0, 0, Width, Height);
            pevent.Graphics.FillRectangleRounded(new SolidBrush(col), r, 4);

            if (Image != null) {
                var II = Image as Bitmap;
                // When disabled a new faded bitmap is created for drawing, so only that copy is
                // disposed afterwards and the button's own Image stays intact.
                bool dispose = !Enabled;
                if (dispose) II = II.scalePixels(255, 255, 255, 100);

                if (TextImageRelation == TextImageRelation.TextBeforeImage) {
                    var stringWidth = pevent.Graphics.MeasureString(Text, Font).Width;
                    // The measured text width and the image width drive the split of the button
                    // into a text area r1 and an image area r2.
                    r.SplitInTwoHorizontal(stringWidth, II.Width, 10, out var r1, out var r2);

                    r2 = r2.inflateToHeight_(II.Height);
                    pevent.Graphics.DrawImage(
                        II,
                        (int)r2.Left,
                        (int)r2.Top);

                    pevent.Graphics.DrawString(
                        Text,
                        Font,
                        new SolidBrush(textCol),
                        r1.CenterX, r1.CenterY,
                        1, 1);
                } else {
                    if (string.IsNullOrEmpty(Text)) {
                        // With no text, only the image is drawn, at the top-left corner of r2.
                        var r2 = r.inflateTo(II.Width, II.Height);
                        pevent.Graphics.DrawImage(
                            II,
                            (int)r2.Left,
                            (int)r2.Top);
                    } else {
                        pevent.Graphics.DrawString(
                        Text,
                        Font,
                        new SolidBrush(textCol),
                        r.CenterX, r.CenterY,
                        1, 1);
                        // y is the vertical margin that centres the image and is reused as the
                        // left margin: Height 30 with a 16-pixel image gives y 7, drawing at (7,
                        // 7).
                        int y = (Height - II.Height) / 2;
                        pevent.Graphics.DrawImage(II, y, y);
                    }
                }

                if (dispose) II.Dispose();
            } else {
                var f = new StringFormat();
                f.Alignment = StringAlignment.Center;
                f.LineAlignment = StringAlignment.Center;
                pevent.Graphics.DrawString(
                        Text,
                        Font,
                        new SolidBrush(textCol),
                        r.CenterX, r.CenterY,
                        1, 1);
            }


        }

        private Color ColorNormal => AlvetroThemeColors.ButtonNormal;
        private Color ColorFocused => AlvetroThemeColors.ButtonFocused;
        bool hot;

        /// <summary>
        /// Order matters: disabled wins over focus, and an accept button looks focused unless
        /// another button holds focus, e.g. while a text box has focus, OK shows the focused color.
        /// </summary>
        private Color getColor() {
            if (!Enabled) return ColorNormal.WithAlpha(100);
            if (Focused) return (ColorFocused);
            var f = getMyForm();
            if (f is Form && this == f.AcceptButton) {
                if (FindFocusedControl(f) is Button) {
                    return ColorNormal;
                } else {
                    return ColorFocused;
                }
            }
            return ColorNormal;
        }
        private Form getMyForm() {
            var c = Parent;
            // Walks up at most ten parent levels; a null parent stays null through c?.Parent and
            // the method returns null.
            for (int i = 0; i < 10; i++) {
                var f = c as Form;
                if (f != null) return f;
                c = c?.Parent;
            }
            return null;
        }


        /// <summary>
        /// Descends through ActiveControl of nested containers to the innermost focused control; a
        /// control that is not a container is returned as given.
        /// </summary>
        public static Control FindFocusedControl(Control control) {
            var container = control as IContainerControl;
            while (container != null) {
                control = container.ActiveControl;
                container = control as IContainerControl;
            }
            return control;
        }

    }
}
