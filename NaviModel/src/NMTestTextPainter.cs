/*
 * Compares text painters side by side in a docked drawing panel that calls back into this class.
 * onPaint applies the Graphics modes held in Settings. For each of four painters it then draws a 3
 * by 3 grid of alignment boxes and a measured test string, followed by grey ramps and a stepper.
 * The timer repaints every tick and the mouse wheel changes the font size. Clicks on the stepper's
 * plus and minus boxes change its weights, and those hit boxes are built during painting.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Text;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
   //_fullclass
   public class NMTestTextPainter : ENMSelectable, FreeDrawGraphicsForm.IOwner
   {      
      /// <summary>
      /// Holds the Graphics modes and font size used by onPaint; ExposeGui shows each mode as a
      /// radio group and invalidates the form when any of them changes.
      /// </summary>
      class Settings : AutoForm.Host
      {
         private FreeDrawGraphicsForm f;
         internal PixelOffsetMode PixelOffsetMode;
         internal SmoothingMode SmoothingMode;
         internal TextRenderingHint TextRenderingHint;
         internal InterpolationMode InterpolationMode;
         internal System.Drawing.Drawing2D.CompositingQuality CompositingQuality;
         /// <summary>
         /// Changed only by the mouse wheel, in 0.1 steps; it is not shown in the settings window.
         /// </summary>
         internal float fontsize = 10;

         public Settings(FreeDrawGraphicsForm f)
         {
            this.f = f;
         }

         public void ExposeGui(AutoControl.Handler v)
         {
            v.RadioEnum("PixelOffsetMode", ref PixelOffsetMode, false);
            v.RadioEnum("SmoothingMode", ref SmoothingMode, false);
            v.RadioEnum("TextRenderingHint", ref TextRenderingHint, false);
            v.RadioEnum("InterpolationMode", ref InterpolationMode, false);
            v.RadioEnum("CompositingQuality", ref CompositingQuality, false);
            if(v.varsChanged())
               f.Invalidate();
         }
      }

      private FreeDrawGraphicsForm form;
      private Settings settings;
      /// <summary>
      /// Hit boxes of the stepper's plus and minus buttons, filled in by drawStepper during paint
      /// and read by mousedown.
      /// </summary>
      private ERectangle[] rectsp;
      private ERectangle[] rectsm;
      /// <summary>
      /// Stepper weights, one per boundary between its cells; drawStepper resets them to 20
      /// whenever its dirty check on the length fires.
      /// </summary>
      private int[] ww = new int[10];

      public NMTestTextPainter()
      {
         // Settings keeps the form so that changing a mode can invalidate it.
         form = new FreeDrawGraphicsForm(this, DockState.DockRight);
         settings = new Settings(form);
      }

      private void openSettings()
      {
         AutoForm af = new AutoForm(settings, "Settings", 300);
         af.Show(GlobalSingleton.MF);
      }

      public override EDockForm getForm()
      {
         return form;
      }

      public void keydown(KeyEventArgs e)
      {
      }

      public void keydown(PreviewKeyDownEventArgs e)
      {
      }

      public void mousedown(MouseEventArgs e)
      {
         // A click inside plus box i raises weight i and inside minus box i lowers it; weights may
         // drop below zero, and drawStepper clamps the resulting grey to 0..255.
         for(int i = 0; i < rectsp.Length; i++)
         {
            if(rectsp[i].Contains(e.X, e.Y))
               ww[i]++;
         }
         for(int i = 0; i < rectsp.Length; i++)
         {
            if(rectsm[i].Contains(e.X, e.Y))
               ww[i]--;
         }
         form.Invalidate();
      }

      public void mouseleave()
      {
      }

      public void mousemove(MouseEventArgs e)
      {
      }

      public void mouseup(MouseEventArgs e)
      {
      }

      public void mousewheel(MouseEventArgs e)
      {
         // A positive delta adds 0.1 to the font size; any other delta, zero included, subtracts
         // 0.1.
         if(e.Delta > 0)
            settings.fontsize += 0.1f;
         else
            settings.fontsize -= 0.1f;
         form.Invalidate();
      }

      public void onPaint(GraphicsWrapper gw)
      {
         Graphics g = ((FormGraphicsWrapper)gw).g;
         g.Clear(form.BackColor);

         // If Graphics throws on one of the chosen modes, painting stops after the clear.
         try
         {
            g.PixelOffsetMode = settings.PixelOffsetMode;
            g.SmoothingMode = settings.SmoothingMode;
            g.TextRenderingHint = settings.TextRenderingHint;
            g.InterpolationMode = settings.InterpolationMode;
            g.CompositingQuality = settings.CompositingQuality;
         }
         catch(System.Exception)
         {
            return;
         }

         List<EFormsTextPainter> rs = new List<EFormsTextPainter>();
         rs.Add(ControlTextRenderer.instance());
         rs.Add(NormalTextRenderer.instance());
         rs.Add(new CrispTextRenderer());
         rs.Add(new TextureTextRenderer());
         // Each painter gets a 140 pixel column with 10 pixel gaps; this local ww shadows the
         // weight field.
         int ww = 140;
         int hh = 40;
         int xx = 10;
         int space = 10;

         int yy = 0;
         var f = AlvetroFonts.getFont("Roboto", settings.fontsize);
         g.DrawString("Font size = " + settings.fontsize, f, Brushes.White, 0, yy);
         yy += 30;

         g.DrawString("Alignment", f, Brushes.White, 0, yy);
         yy += 30;
         StringFormat sf = new StringFormat();
         sf.Alignment = StringAlignment.Center;

         string[] strs = new string[] { "Mbb ]Gjg", "H 123", "j 123" };
         string testSize = "Mbb ]M";
         int y0 = yy;
         // Translucent white for the guide bands inside each box.
         var wb = new SolidBrush(System.Drawing.Color.White.WithAlpha(40));
         for(int i = 0; i < rs.Count; i++)
         {
            yy = y0;

            EFormsTextPainter r = rs[i];
            g.DrawString(r.GetType().Name, f, Brushes.Yellow, xx + ww / 2, yy, sf);
            yy += 30;
            // j is passed as the first alignment argument and k as the second, with k also picking
            // the sample string, so each column shows all nine combinations. Each j group is 3 *
            // (40 + 10) + 20 = 170 pixels, 510 per column.
            for(int j = 0; j <= 2; j++)
            {
               for(int k = 0; k <= 2; k++)
               {
                  g.FillRectangle(Brushes.DarkRed, xx, yy, ww, hh);
                  // Bands mark a 40 pixel inset from left and right and a 10 pixel inset from top
                  // and bottom, as guides for where aligned text lands.
                  g.FillRectangle(wb, new Rectangle(xx + 40, yy, ww - 80, hh));
                  g.FillRectangle(wb, new Rectangle(xx, yy + 10, ww, hh - 2 * 10));
                  r.DrawString(g, strs[k], f, Brushes.White, new ERectangle(xx, yy, ww, hh), j, k);
                  yy += hh + space;
               }
               yy += space * 2;
            }

            // Below the grid, a box of the size MeasureString reports is filled, so the drawn
            // string can be checked against its measured extent.
            var sz = r.MeasureString(g, f, testSize, false);
            g.FillRectangle(Brushes.DarkRed, xx, yy, sz.w, sz.h);
            r.DrawString(g, testSize, f, Brushes.White, xx, yy, 0, 0);

            xx += ww + space;
         }

         // yy holds the bottom of the last column, so the ramps and stepper start below it.
         yy += 30;
         drawAlphaScale(g, ref yy);
         yy += 30;
         drawStepper(g, ref yy);
      }

      public override bool OnTimer(int ticks)
      {
         // Repaints on every timer tick.
         form.Invalidate();
         return false;
      }

      /// <summary>
      /// Splits a 300 pixel strip into ww.Length + 1 cells, each with grey level 255 times the
      /// weights before it over the total. With ten weights of 20, t = 200 and cell 5 gets 255 *
      /// 100 / 200 = 127. Red dots plot that level in a 300 by 150 frame; blue dots plot
      /// Geometry.screen_to_frac(i / ww.Length) for comparison.
      /// </summary>
      void drawStepper(Graphics g, ref int yy)
      {
         int w = 300;
         ERectangle rr = new ERectangle(0, yy, w, w / 2);
         g.DrawRectangle(Pens.Red, (int)rr.Left, (int)rr.Top, (int)rr.Width, (int)rr.Height);

         yy += (int)rr.Height + 2;

         // When the dirty check fires, the hit-box arrays are resized to match and every weight is
         // reset to 20.
         if(Alvetro.Common.Utils.DirtyCheck.begin(this, "ew").add(ww.Length).isDirty())
         {
            rectsp = new ERectangle[ww.Length];
            rectsm = new ERectangle[ww.Length];

            for(int i = 0; i < ww.Length; i++)
               ww[i] = 20;
         }
         int t = ww.Sum();
         int s = 0;
         for(int i = 0; i <= ww.Length; i++)
         {
            // Integer division splits 300 pixels into 11 cells of 27 or 28 pixels.
            int x1 = (i) * w/(ww.Length + 1);
            int x2 = (i + 1) * w/(ww.Length + 1);

            // A zero total makes every cell black; otherwise the level is clamped to 0..255.
            int v = t > 0 ? System.Math.Max(0, System.Math.Min(255, 255 * s / t)) : 0;
            g.FillRectangle(new SolidBrush(Color.FromArgb(v, v, v)), x1, yy, x2 - x1, 20);

            int y = (int)(rr.Bottom - rr.Height * v / 255.0);
            g.FillRectangle(Brushes.Red, (x1 + x2) / 2 - 2, y - 2, 5, 5);

            var u = Geometry.screen_to_frac(1.0 * i / ww.Length);

            y = (int)System.Math.Round(rr.Bottom - rr.Height * u);

            g.FillRectangle(Brushes.Blue, (x1 + x2) / 2 - 1, y - 1, 3, 3);

            // The last cell has no boundary after it, so it gets no buttons and no weight.
            if(i < ww.Length)
            {
               // Buttons are 16 by 16 squares centred on the cell's right edge x2: the plus box
               // centred 30 pixels below the strip top, the minus box 18 pixels below that.
               ERectangle r = new ERectangle(x2, yy + 20, 0, 0);
               r = r.inflate(8);
               r = r.offset(0, 10);
               g.FillRectangle(Brushes.DarkGreen, (int)r.Left, (int)r.Top, (int)r.Width, (int)r.Height);
               rectsp[i] = r;
               r = r.offset(0, 18);
               g.FillRectangle(Brushes.DarkGreen, (int)r.Left, (int)r.Top, (int)r.Width, (int)r.Height);
               rectsm[i] = r;
               // Weight i is added only after cell i is drawn, so it raises cells i+1 onward and
               // sets the step at this boundary.
               s += ww[i];
            }
         }
      }

      /// <summary>
      /// Draws two rows of 32 ten-pixel squares: a linear ramp c = i * 255 / 31 (i = 16 gives 131),
      /// then the same positions passed through Geometry.screen_to_frac and scaled to 0..255.
      /// </summary>
      void drawAlphaScale(Graphics g, ref int yy)
      {
         int v1 = Geometry.intensity_to_eye(64);
         int v2 = Geometry.intensity_to_eye(128);
         int v3 = Geometry.intensity_to_eye(192);

         int nn = 32;
         int w = 10;
         int xx = 0;
         for(int i = 0; i < nn; i++)
         {
            int c = i * 255 / (nn - 1);
            g.FillRectangle(new SolidBrush(Color.FromArgb(c, c, c)), xx, yy, w, w);
            xx += w;
         }
         xx = 0;
         yy += 30;
         for(int i = 0; i < nn; i++)
         {
            int c = (int)System.Math.Round(Geometry.screen_to_frac(1.0 * i / (nn - 1)) * 255);
            g.FillRectangle(new SolidBrush(Color.FromArgb(c, c, c)), xx, yy, w, w);
            xx += w;
         }
      }

      //_menuaction 0 Tools/Test/TextPainter
      public static void s_onTestTextPainter()
      {
         // Adds the painter to the project and opens its settings window straight away.
         NMTestTextPainter np = new NMTestTextPainter();
         np.addToProject();
         np.openSettings();
      }


   }
}
