/*
 * Adds a test item that draws an 80×80 bitmap holding a red diagonal and the current time, then
 * shows it as a textured quad. OnTimer requests a redraw of all views on every tick, so the time
 * text keeps changing.
 */
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Drawing;

namespace NaviModel.eboss{
	class TextureTest : ENMSelectable {
		TextureMapper bp = new TextureMapper();
		int w = 80;
		int h = 80;
		Bitmap bm;
		public TextureTest() {
		}
		public override void DrawGL(GLParameters Glp) {
			// Rebuilds the bitmap only when it is missing or its size differs from w and h.
			if (bm == null || bm.Width != w || bm.Height != h) updateBitmap();
			Graphics g = Graphics.FromImage(bm);
			g.Clear(Color.Transparent);
			g.DrawLine(Pens.Red, 0, 0, w, h);
			g.DrawString(DateTime.Now.ToStringHH(), GlobalSingleton.MF.Font, Brushes.Yellow, 0, 0);
			draw();
			g.Dispose();
		}

		public override bool OnTimer(int ticks) {
			GlobalSingleton.updateAllViews();
			return false;
		}

		void draw() {
			bp.startTextureMapping(bm);
			eGl.PushMatrix();
			eGl.glTranslate(0, 0, 0);
			// Negates y before the quad is emitted, so the quad from (0,0) to (w,h) covers y from
			// 0 to -h in the current frame.
			eGl.Scale(1, -1, 1);
			eGl.BeginQuads();
			eGl.TexCoord(0, 0);
			eGl.glVertex(0, 0);
			eGl.TexCoord(1, 0);
			eGl.glVertex(w, 0);
			eGl.TexCoord(1, 1);
			eGl.glVertex(w, h);
			eGl.TexCoord(0, 1);
			eGl.glVertex(0, h);
			eGl.End();
			eGl.PopMatrix();
			bp.endTextureMapping();
		}

		private void updateBitmap() {
			if (bm != null) bm.Dispose();
			try {
				bm = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			}
			catch (ArgumentException) {
			}//Width and height must be greater than zero.
		}

		public static void s_onTextureTest() {
			TextureTest rt = new TextureTest();
			rt.addToProject();
		}
	}
}
