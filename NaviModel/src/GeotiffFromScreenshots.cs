/*
 * Produces georeferenced images of the 2D view by moving the camera over a grid of tiles, taking a
 * screenshot of each and stitching the tiles together. start hides overlays and runs wRun on a
 * progress-form worker thread, and done restores the overlays afterwards. For each requested
 * image, calculateTiles lays out camera poses, and moveto and createScreenShot each hand work to
 * the UI thread and block until it has run. cropEDLaway trims each tile and rewrites its world
 * file, then mergeGeotiffs draws the tiles onto one bitmap that saveGeitiff writes with its world
 * file. Tiles live in a timestamped temp folder that is deleted at the end.
 */
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static CaltaTec.GLParameters;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel {
	public class GeotiffFromScreenshots {
		/// <summary>
		/// Camera pose for one screenshot tile.
		/// </summary>
		private class ViewSetting {
			public EVector3D center;
			public double cellSize_cm;
			public double angle_deg;
		}
		/// <summary>
		/// Describes one output image: its centre, size, rotation and pixel size in cm, and the
		/// file to write.
		/// </summary>
		public class ImageSettings {
			public EVector3D center_cm;
			public double w_cm;
			public double h_cm;
			public double angle_deg;
			public double cellSize_cm;
			public string fn;
		}
		private class Chart {
			public ImageSettings iii;
			public List<ViewSetting> tiles;
		}

		/// <summary>
		/// done runs as the progress form's completion callback, so the overlay state saved here is
		/// restored only after every image has been attempted.
		/// </summary>
		internal void start(CaltaTec.GLParameters.BgMode bgmode, List<ImageSettings> viii, Action onDone) {
			GlobalSingleton.glp.SaveOverlayState();
			GlobalSingleton.glp.DisableOverlay(bgmode);

			WorldFileWriter wfw = new WorldFileWriter();
			Alvetro.Utils.ProgressForm.Start("Geotiff from screenshots", "Creating "+viii.Count+" geotiffs", (ti) => {
				wRun(ti, viii,  wfw, Alvetro.Utils.GlobalUnitScheme.instance, bgmode);
			}, true, () => { done(onDone); }, GlobalSingleton.MF);
		}
		static void wRun(Alvetro.Utils.ProgressForm.ThreadInfo ti, List<ImageSettings> viii, WorldFileWriter wfw, Alvetro.Utils.UnitScheme us, CaltaTec.GLParameters.BgMode bgmode) {
			List<Chart> charts = buildTileLists(viii);
			// Kept as a double so the progress fraction in makeGeotiff uses floating-point
			// division.
			double numviews = charts.Sum(k => k.tiles.Count);
			string dir = Path.Combine(EUtil.getTempFolder(), "tiffs." + DateTime.Now.ToStringGG());
			int totalTileCnt = 0;
			for(int i = 0; i < charts.Count; i++) {
				try {
					string imtilesdir = Path.Combine(dir, i.ToString());
					Directory.CreateDirectory(imtilesdir);
					makeGeotiff(charts[i], imtilesdir, ref totalTileCnt, numviews, ti, wfw, us, bgmode);
				}catch(Exception ex) {
					GlobalSingleton.LogMessage("Couldn't create geotiff. " + ex.Message);
				}
			}
			try {
				EUtil.deleteDirectory(dir);
			} catch(Exception) {
			}
			ti.onProgress(1.0, "DONE");
		}

		static void makeGeotiff(Chart uu, string tilesdir, ref int totalTileCnt, double numviews, Alvetro.Utils.ProgressForm.ThreadInfo ti, WorldFileWriter wfw, Alvetro.Utils.UnitScheme us, CaltaTec.GLParameters.BgMode bgmode) {
			ImageSettings iii = uu.iii;
			List<ViewSetting> tiles = uu.tiles;
			for(int tileIdx = 0; tileIdx < tiles.Count; tileIdx++) {
				// totalTileCnt is shared across all images, so progress covers every tile of every
				// image.
				ti.onProgress((double)totalTileCnt / numviews, "Screenshot " + (totalTileCnt+1) + " of " + numviews);

				string tmpfn = tilesdir + "\\" + tileIdx.ToString("000") + ".png";

				moveto(tiles[tileIdx]);
				createScreenShot(tmpfn);
				// A 15-pixel border is cut from each tile.
				cropEDLaway(tmpfn, 15, wfw, us);

				totalTileCnt++;
			}

			Bitmap bm = mergeImages(tilesdir, iii);
			// The merged canvas starts black; only pixels of the exact colour 0xff000001 become
			// transparent.
			if(bgmode == CaltaTec.GLParameters.BgMode.Transparent) {
				maketransparent(bm);
			}
			saveGeitiff(bm, iii, wfw);
		}
		static unsafe void maketransparent(Bitmap bm) {
			int s_w = bm.Width;
			int s_h = bm.Height;
			// Locking as 32bppArgb makes each pixel one uint, so a flat index up to width*height
			// reaches every pixel.
			BitmapData data = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			uint* pnt = (uint*)data.Scan0;
			int pcount = s_w * s_h;
			for(int i = 0; i < pcount; i++) {
				uint color = pnt[i];
				if(color == 0xff000001)
					pnt[i] = 0x00000000;
			}
			bm.UnlockBits(data);
		}

		static void cropEDLaway(string fn, int cut, WorldFileWriter wfw, Alvetro.Utils.UnitScheme us) {
			// Image.FromFile keeps the file locked, so the source is disposed before im2
			// overwrites the same path.
			Bitmap im = Image.FromFile(fn) as Bitmap;
			Bitmap im2 = im.subImage(cut, cut, im.Width-cut*2, im.Height-cut*2);
			im.Dispose();

			double tlx, tly, rtx, rty, bmx, bmy;
			// Read before the world file is rewritten. tl and rt serve as per-pixel step vectors,
			// so the reference point moves by cut steps along each to match the cropped image's
			// first pixel.
			NMGeoTif.readWorldReference(fn, out tlx, out tly, out rtx, out rty, out bmx, out bmy, us);
			EVector2D tl = new EVector2D(tlx, tly);
			EVector2D rt = new EVector2D(rtx, rty);
			EVector2D bm = new EVector2D(bmx, bmy);
			bm = bm + tl * cut + rt * cut;
			wfw.writeWorldFile(fn, tl, rt, bm);

			im2.Save(fn);
			im2.Dispose();
		}

		static List<Chart> buildTileLists(List<ImageSettings> viii) {
			List<Chart> allframes = new List<Chart>();
			foreach(ImageSettings iii in viii) {
				Chart chart = new Chart();
				chart.iii = iii;
				chart.tiles = calculateTiles(iii);
				allframes.Add(chart);
			}
			return allframes;
		}
		/// <summary>
		/// Takes ownership of bm and disposes it after writing the image and its world file.
		/// </summary>
		static void saveGeitiff(Bitmap bm, ImageSettings iii, WorldFileWriter wfw) {
			bm.Save(iii.fn, EUtil.getImageFormat(iii.fn));
			wfw.writeWorldFile(iii.fn,
				iii.center_cm.to2D() * 0.01,
				-iii.angle_deg,
				iii.cellSize_cm,
				bm.Width,
				bm.Height);
			bm.Dispose();
		}
		static Bitmap mergeImages(string tempdir, ImageSettings iii) {
			return mergeGeotiffs(Directory.GetFiles(tempdir, "*.png"), iii);
		}
		void done(Action onDone) {
			GlobalSingleton.glp.ResetOverlayState();
			if(onDone != null)
				onDone();
		}
		static List<ViewSetting> calculateTiles(ImageSettings iii) {
			// Tiles are rendered at half the output pixel size. For example, a 10 cm output cell
			// and a 1000x800 px window give 5 cm cells and 5000x4000 cm tiles, so a 12000x6000 cm
			// image needs 3x2 tiles.
			double tilescale = 0.5;
			double cellSize_cm = iii.cellSize_cm * tilescale;
			double w_cm = Math.Round(cellSize_cm * GlobalSingleton.glp.Camera.m_nWindowSizeX_px);
			double h_cm = Math.Round(cellSize_cm * GlobalSingleton.glp.Camera.m_nWindowSizeY_px);
			int xcnt = (int)Math.Ceiling(iii.w_cm / w_cm);
			int ycnt = (int)Math.Ceiling(iii.h_cm / h_cm);
			double rw = xcnt * w_cm;
			double rh = ycnt * h_cm;
			EVector2D hor = new EVector2D(iii.angle_deg);
			EVector2D ver = hor.hat() * -1.0;
			List<ViewSetting> allframes = new List<ViewSetting>();
			double overlap = 1.1;
			for(int y = 0; y < ycnt; y++) {
				for(int x = 0; x < xcnt; x++) {
					// 1.1 is multiplier to ensure that enough is visible
					double dhor = -rw * 0.5 + w_cm * 0.5 + x * w_cm;
					double dver = rh * 0.5 - h_cm * 0.5 - y * h_cm;
					ViewSetting vs = new ViewSetting();
					vs.center = iii.center_cm + ver * dhor + hor * dver;
					// Zooming out by 10% makes neighbouring tiles overlap.
					vs.cellSize_cm = cellSize_cm * overlap;
					vs.angle_deg = iii.angle_deg; ;
					allframes.Add(vs);
				}
			}
			return allframes;
		}
		public static Bitmap mergeGeotiffs(IEnumerable<string> geotiffFiles, ImageSettings iii) {

			int width = (int)Math.Ceiling(iii.w_cm / iii.cellSize_cm);
			int height = (int)Math.Ceiling(iii.h_cm / iii.cellSize_cm);
			
			EVector2D hor = new EVector2D(1.0, 0.0);
			hor.rotateDEG(-iii.angle_deg);
			EVector2D ver = hor.hat();

			// The top-left corner of the output image in metres; the tiles' world files are
			// compared against it.
			EVector2D topleft = new EVector2D(iii.center_cm - hor * iii.w_cm * 0.5 + ver * iii.h_cm * 0.5) * 0.01;

			Bitmap mergedImage = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			Graphics graphics = Graphics.FromImage(mergedImage);
			graphics.Clear(Color.Black);
			graphics.InterpolationMode = InterpolationMode.Bicubic;
			foreach(string file in geotiffFiles) {
				using(Image image = Image.FromFile(file)) {
					Bitmap noalpha = Alvetro.Utils.EUtil.removeAlpha(image);

					double tlx, tly, rtx, rty, bmx, bmy;
					NMGeoTif.readWorldReference(file, out tlx, out tly, out rtx, out rty, out bmx, out bmy);
					EVector2D tl = new EVector2D(tlx, tly);
					EVector2D bm = new EVector2D(bmx, bmy);

					EVector2D bottomright = bm;
					// Ratio of the tile's pixel size to the output pixel size. With 5.5 cm tiles
					// and a 10 cm output cell this is 0.55.
					float viewportScale = (float)(tl.len() / (iii.cellSize_cm * 0.01));
					float angle =(float)tl.angleSigned(hor);

					EVector2D mergeTopLeft = topleft;
					// Projects the tile's reference point onto the output axes and converts it to
					// output pixels. The y value is negated because image rows grow downward.
					double dx2 = (bottomright - mergeTopLeft).dot(hor);
					double dy2 = (bottomright - mergeTopLeft).dot(ver);
					double x = dx2 / (iii.cellSize_cm * 0.01);
					double y = dy2 / (iii.cellSize_cm * 0.01);

					graphics.ResetTransform();
					graphics.TranslateTransform((float)x, (float)(-y));
					graphics.RotateTransform(angle);
					graphics.ScaleTransform((float)viewportScale, (float)viewportScale);

					int offset = 2;
					// Source and destination rectangles are the same, so a 2-pixel edge of each
					// tile is left undrawn before the transform is applied.
					RectangleF dr = new RectangleF(offset, offset, noalpha.Width-offset*2, noalpha.Height-offset*2);
					graphics.DrawImage(noalpha, dr, dr, GraphicsUnit.Pixel);
					noalpha.Dispose();
				}
			}
			return mergedImage;
		}

		static void createScreenShot(string fn) {
			waitForDrawCommandsToFinish();

			bool executed = false;
			GlobalSingleton.invoke(delegate () {
				GlobalSingleton.MF.createScreenShot(fn, false);
				executed = true;
			});
			// Polls every 100 ms so the worker does not continue until the capture has run on the
			// UI thread.
			while(!executed) {
				Thread.Sleep(100);
			}
		}

		static void waitForDrawCommandsToFinish() {
			int framecnt = GlobalSingleton.glp.DynamicPar.m_nFrameCount;
			// Returns only after about ten consecutive 100 ms polls in which the frame count stays
			// the same and the draw queue is empty. Any change restarts the count, so it does not
			// return while frames keep advancing.
			for(int i = 0; i < 10; i++) {
				int framecnt2 = GlobalSingleton.glp.DynamicPar.m_nFrameCount;
				if(framecnt2 != framecnt) {
					framecnt = framecnt2;
					i = 0;
				}
				if(GlobalSingleton.glp.m_DrawCmds.queueSize() != 0)
					i = 0;
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Sets the target, distance and rotation together inside one delegate, then blocks until
		/// that delegate has run.
		/// </summary>
		static void moveto(ViewSetting vs) {
			bool executed = false;
			GlobalSingleton.invoke(delegate() {
				EVector3D center = vs.center;
				double d_cm = calculateCameraDistance_cm(vs);
				GlobalSingleton.glp.Camera.SetTarget(center);
				GlobalSingleton.glp.Camera.CameraDistance_cm = d_cm;
				GlobalSingleton.glp.Camera.ZAngle_deg = vs.angle_deg;
				executed = true;
			});
			while(!executed) {
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Switches to 2D display if it is not already in 2D, and returns true in every case.
		/// </summary>
		public static bool Ensure2D(string task) {
			if(!GlobalSingleton.glp.Camera.Display2D) {
				DataModel.s_onToggle2D();
			}
			return true;
		}

		/// <summary>
		/// Distance at which the vertical field of view spans the window height at vs.cellSize_cm
		/// per pixel. For example, 800 px at 5.5 cm gives a half-height of 2200 cm, and with fovy
		/// 45° this is 2200/tan(22.5°), about 5311 cm.
		/// </summary>
		static double calculateCameraDistance_cm(ViewSetting vs) {
			double fovx, fovy;
			GlobalSingleton.glp.Camera.GetFov(out fovx, out fovy);

			double h_cm = GlobalSingleton.glp.Camera.m_nWindowSizeY_px * vs.cellSize_cm * 0.5;
			double a_rad = fovy * 0.5 * Math.PI / 180;
			double d_cm = h_cm / Math.Tan(a_rad);
			return d_cm;
		}

	}
}
