/*
 * Draws a toolbar at the top of the profile window: a centred thumb image while closed, and a
 * centred bar of text buttons while open. menuState holds the open or closed state, and onTimer,
 * polled by its owner, opens or closes the menu and reports when a repaint is needed. onMouseMove
 * records the screen-to-client offset that getMousePosition uses to read the cursor outside mouse
 * events. The drawing code sets the thumb, bar and button rectangles, so hit tests in onTimer and
 * OnMouseUp use the layout from the last draw. A button hit calls onButtonClick with the button's
 * index.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    partial class EProfile
    {
        /// <summary>
        /// A hover-expand toolbar at the top of the window. It opens when the cursor is on the
        /// thumb and closes 1 s after the cursor leaves the bar.
        /// </summary>
        class TopMenu
        {
            /// <summary>
            /// Passed to every control during one draw: the font, and the mouse position in client
            /// pixels.
            /// </summary>
            class DrawSettings
            {
                public Font font;
                public Point mouse;
            }
            class TControl
            {
                /// <summary>
                /// Set by draw and read by OnMouseUp for hit testing.
                /// </summary>
                public Rectangle rect;

                public virtual void draw(Graphics g, Rectangle r, DrawSettings ds)
                {
                }

                public virtual int getPreferedWidth()
                {
                    return 10;
                }
            }

            class TButton : TControl
            {
                string s;
                public TButton(string s)
                {
                    this.s = s;
                }

                public override void draw(Graphics g, Rectangle r, DrawSettings ds)
                {
                    rect = r;
                    // Hover is decided from the mouse position at draw time, so the highlight
                    // changes only on a repaint.
                    Color bColor = rect.Contains(ds.mouse) ? colorbuttonhover : colorbutton;
                    g.FillRectangle(new SolidBrush(bColor), r.Left, r.Top, r.Width, r.Height);
                    int mx = (r.Left + r.Right) / 2;
                    int my = (r.Top + r.Bottom) / 2;

                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;

                    // A translucent black copy 1 px lower, then white text on top, gives a drop
                    // shadow.
                    g.DrawString(s, ds.font, new SolidBrush(Color.FromArgb(120, 0, 0, 0)), mx, my + 1, sf);
                    g.DrawString(s, ds.font, new SolidBrush(Color.White), mx, my, sf);


                }

                public override int getPreferedWidth()
                {
                    // A rough width of 10 px per character plus 20 px.
                    return s.Length * 10 + 20;
                }
            }

            int controlSpacing_px = 5;
            /// <summary>
            /// Static, so every TopMenu shares these colours.
            /// </summary>
            public static Color colormenubg = Color.FromArgb(50, 50, 50);
            public static Color colorbutton = Color.FromArgb(150, 150, 150);
            public static Color colorbuttonhover = Color.FromArgb(180, 180, 180);
            List<TControl> controls = new List<TControl>();
            public void draw(Graphics g, Rectangle r)
            {
                if (menuState == 0)
                    drawThumb(g, r);
                if (menuState == 1)
                    drawMenu(g, r);
            }

            private void drawMenu(Graphics g, Rectangle r)
            {
                int wAll = 0;
                // Two buttons "Zoom" (60 px) and "Fit" (50 px) give 110 + 3 × 5 = 125 px; in a 400
                // px window the bar starts at x = 137.
                for (int n = 0; n < controls.Count; n++)
                {
                    wAll += controls[n].getPreferedWidth();
                }
                wAll += (controls.Count + 1) * controlSpacing_px;
                int h = 30;

                // Centred horizontally, 30 px tall, with 5 px between and around the buttons.
                menuRect = new Rectangle((r.Width - wAll) / 2, 0, wAll, h);
                g.FillRectangle(new SolidBrush(colormenubg), menuRect.Left, menuRect.Top, menuRect.Width, menuRect.Height);

                int cx = menuRect.Left + controlSpacing_px;

                var ds = new DrawSettings();
                ds.font = new System.Drawing.Font("Tahoma", 10, FontStyle.Bold);
                // The mouse position is read from the cursor rather than from an event, so hover
                // also works when drawing happens outside a mouse event.
                ds.mouse = getMousePosition();

                for (int n = 0; n < controls.Count; n++)
                {
                    int w = controls[n].getPreferedWidth();
                    // Buttons are 20 px tall and start 5 px down, leaving 5 px below them in the
                    // 30 px bar.
                    Rectangle rr = new Rectangle(cx, controlSpacing_px, w, 20);
                    controls[n].draw(g, rr, ds);
                    cx += w + controlSpacing_px;
                }
            }

            private void drawThumb(Graphics g, Rectangle r)
            {
                // The thumb is centred at the top. Until it is first drawn, thumbRect is empty and
                // the menu cannot open.
                Image i = Alvetro.Utils.Properties.Resources.ToolbarThumb;
                int x = (r.Width - i.Width) / 2;
                g.DrawImage(i, x, 0);
                thumbRect = new Rectangle(x, 0, i.Width, i.Height);
            }

            /// <summary>
            /// Receives the index of the clicked button, in the order addButton added them.
            /// </summary>
            public delegate void ButtonClick(int i);
            public ButtonClick onButtonClick;
            Rectangle menuRect;
            Rectangle thumbRect;
            /// <summary>
            /// 0 is closed (thumb shown) and 1 is open (buttons shown).
            /// </summary>
            int menuState = 0;

            /// <summary>
            /// DateTime.MinValue means the cursor has not yet left the open menu.
            /// </summary>
            DateTime lastTimeOnMenu = DateTime.MinValue;
            internal void addButton(string s)
            {
                controls.Add(new TButton(s));
            }

            /// <summary>
            /// The offset from screen to client coordinates, refreshed on every mouse move, so the
            /// timer can read the cursor in client pixels.
            /// </summary>
            Point mouseZero;
            /// <summary>
            /// Returns true when the state changed or a repaint is needed.
            /// </summary>
            public bool onTimer()
            {
                bool repaint = false;
                var mp = getMousePosition();
                if (menuState == 0)// normal state
                {
                    if (!Mouse.leftIsCurrentlyDown())
                    {
                        // The menu only opens when no mouse button is pressed over the thumb.
                        if (thumbRect.Contains(mp))
                        {
                            menuState = 1;
                            repaint = true;
                        }
                    }
                }
                else if (menuState == 1)// expanded state
                {
                    if (menuRect.Contains(mp))
                    {
                        lastTimeOnMenu = DateTime.Now;
                    }
                    else
                    {
                        // The first tick off the menu starts the timer for closing it.
                        if (lastTimeOnMenu == DateTime.MinValue)
                        {
                            lastTimeOnMenu = DateTime.Now;
                            repaint = true;
                        }
                        else
                        {
                            // Closes only after more than one second with the cursor off the bar.
                            if ((DateTime.Now - lastTimeOnMenu).TotalSeconds > 1.0)
                            {
                                menuState = 0;
                                repaint = true;
                            }
                        }
                    }
                }

                return repaint;
            }

            private Point getMousePosition()
            {
                // Cursor.Position is in screen coordinates; subtracting mouseZero gives client
                // coordinates, as of the last mouse move.
                var p = Cursor.Position;
                return new Point(p.X - mouseZero.X, p.Y - mouseZero.Y);
            }

            internal void onMouseMove(MouseEventArgs e)
            {
                var p1 = Cursor.Position;
                var p2 = new Point(e.X, e.Y);
                // Screen position minus client position gives the window's client origin on
                // screen.
                mouseZero = new Point(p1.X - p2.X, p1.Y - p2.Y);
            }

            internal bool onMouseClick(MouseEventArgs e)
            {
                // Every button gets false, so EProfile.OnMouseClick always goes on to its own
                // handling.
                if (e.Button != MouseButtons.Left)
                    return false;

                return false;
            }

            /// <summary>
            /// Button hits are checked on mouse up, against the rectangles from the last draw.
            /// </summary>
            internal bool OnMouseUp(MouseEventArgs e)
            {
                if (menuState == 0)
                {
                    // A closed menu never consumes the mouse-up.
                    return false;
                }
                else if (menuState == 1)
                {
                    Point pos = getMousePosition();
                    for (int i = 0; i < controls.Count; i++)
                    {
                        // The first matching rectangle wins, and the event counts as handled even
                        // when no handler is set.
                        if (controls[i].rect.Contains(pos))
                        {
                            if (onButtonClick != null)
                                onButtonClick(i);
                            return true;
                        }
                    }
                }
                return false;
            }

        }
    }
}
