/*
 * Wraps one texture for drawing a pixel buffer or a bitmap in GL. The texture is reallocated only
 * when the image size changes. Each startTextureMapping call uploads the current pixels and must
 * be paired with endTextureMapping, which restores the attributes saved in beginMapping.
 */
using CaltaTec;
using System.Drawing;
using System.Drawing.Imaging;

namespace NaviModel.eboss {
	partial class TextureMapper {
		eGl.GlTextureMap id;
		int w, h;
		void initTextureMemory(int[] pixels, int w, int h) {
			// w and h start at 0, so the first non-empty image allocates the texture; an image of
			// the same size reuses it.
			if (this.w != w || this.h != h) {
				this.w = w;
				this.h = h;
				if (id != null) id.delete();
				id = eGl.glGenTextures();
				eGl.BindTexture2D(id.ID);
				eGl.TexImage2DAlpha(w, h, pixels);
			}
		}
		void initTextureMemory(Bitmap bm) {
			if (bm.Width != w || bm.Height != h) {
				w = bm.Width;
				h = bm.Height;
				if (id != null)
					id.delete();
				id = eGl.glGenTextures();
				eGl.BindTexture2D(id.ID);
				// Locked as 32-bit ARGB so the raw rows can be handed to the texture upload, then
				// unlocked.
				var bmd = bm.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				eGl.TexImage2DAlpha(w, h, bmd.Scan0);
				bm.UnlockBits(bmd);

			}
		}
		/// <summary>
		/// Loads the w x h ARGB pixels into the texture and switches 2D texturing on with it bound;
		/// endTextureMapping switches it off again.
		/// </summary>
		public void startTextureMapping(int[] pixels, int w, int h) {
			initTextureMemory(pixels, w, h);
			beginMapping();
			eGl.TexImage2DAlpha(w, h, pixels);
		}
		public void startTextureMapping(Bitmap bm) {
			initTextureMemory(bm);
			beginMapping();
			var bmd = bm.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			eGl.TexImage2DAlpha(w, h, bmd.Scan0);
			bm.UnlockBits(bmd);
		}
		void beginMapping() {
			// Saves the enable and texture state so endTextureMapping can pop it back.
			eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.TextureBit);
			eGl.EnableTexture2D();
			eGl.BindTexture2D(id.ID);
			eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
		}
		public void endTextureMapping() {
			eGl.PopAttributes();
		}
		public void TexCoord_px(double x_px, double y_px) {
			// Turns pixel positions into 0..1 texture coordinates; for example, 40 on an
			// 80-pixel-wide texture gives 0.5.
			eGl.TexCoord(x_px / w, y_px / h);
		}
	}
}
