/*
 * Indexes a folder of georeferenced images on a background thread, draws them as textured quads at
 * a chosen depth in the 3D view, and can composite them onto chart PNG files. The indexing thread
 * builds one GeoImage per readable file and queues it in newImages under a lock. Each DrawGL call
 * moves queued images into geoImages and sorts them nearest-first to the camera target. It then
 * starts at most one background load at a time, tracked by nextLoad, and frees pixels from images
 * that fall outside the near counts. Depth values found in TIFF geo keys become a track, handed to
 * the UI thread when indexing ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using CaltaTec;
using static CaltaTec.eGl;
using Alvetro.DBIO;
using Alvetro.Utils;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

namespace NaviModel {
	public partial class GeoImageLibrary : ENMSelectable {
		public string folder;
		/// <summary>
		/// Filled by the indexing thread under a lock on this list, then drained into geoImages by
		/// DrawGL.
		/// </summary>
		List<GeoImage> newImages = new List<GeoImage>();
		/// <summary>
		/// Re-sorted on each draw by squared distance to the camera target, so index 0 is the image
		/// nearest the target at the last draw.
		/// </summary>
		List<GeoImage> geoImages = new List<GeoImage>();
		/// <summary>
		/// The one image whose load task is running, or null when none; DrawGL starts a new load
		/// only while this is null.
		/// </summary>
		GeoImage nextLoad = null;
		DrawSettings ds = new DrawSettings();

		static public string s_GetTypeName ( ) {
			return "GeoImageLibrary";
		}
		override public string GetTypeName ( ) {
			return s_GetTypeName ( );
		}
		public override void addToProject ( ) {
			GlobalSingleton.DataModel.GetGeoImagManager(true).AddChild(this);
			Select(this);
		}
		/// <summary>
		/// Indexing runs on a lowest-priority thread; a missing folder silently leaves the library
		/// empty.
		/// </summary>
		internal void startIndexing ( ) {
			if ( !Directory.Exists ( folder ) ) return;
			Thread t = new Thread(() => wIndexLibrary(folder, GlobalUnitScheme .instance));
			t.Name = "Geo Image Indexing";
			t.Priority = ThreadPriority.Lowest;
			t.Start ( );
		}
		public override void OnAdded ( ) {
			startIndexing ( );
			base.OnAdded ( );
		}
		public override void GetContextMenuItems(ToolStripItemCollection items) {
			base.GetContextMenuItems(items);
			items.Add("Save charts");
			items.Add("Explore nearest image");
		}
		/// <summary>
		/// The base consumes its own items and returns the remaining index; each test compares
		/// before decrementing, so 0 means Save charts and 1 means Explore. For example, a
		/// remaining 1 fails the first test, becomes 0 and matches the second, and -1 is returned.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex) {
			nIndex = base.OnContextMenuCommand(nIndex);
			if(nIndex-- == 0) onSaveCharts ( );
			if(nIndex-- == 0) onExploreNearestImage ( );
			return nIndex;
		}
		/// <summary>
		/// Because of the draw-time sort, this opens the folder of the image nearest the camera
		/// target.
		/// </summary>
		void onExploreNearestImage() {
			if(geoImages.Count == 0) {
				EMessageBox.ShowError("There are no images in this library", "Explore nearest image");
				return;
			}
			EUtil.OpenFolder(geoImages[0].fn);
		}
		/// <summary>
		/// Requires exactly one chart series holding at least one chart; with several libraries the
		/// user picks which ones, and their images are pooled before the export runs under a
		/// progress form.
		/// </summary>
		void onSaveCharts ( ) {
			string task = "Save Charts";
			List<ChartSeries> cs = GetDataModel().getSelectables<ChartSeries>(true);
			if(cs.Count == 0) { EMessageBox.ShowError("You must create some charts. Click new chart in the tools toolbar to create a chart", task); return; }
			if(cs.Count>1) { EMessageBox.ShowError("Please ensure that you have one, and only one, chart series visible in the project", task); return; }
			List<Chart> charts = cs[0].getSelectables<Chart>(true);
			if(charts.Count == 0) { EMessageBox.ShowError("No charts in chart series", task); return; }
			List<GeoImageLibrary> libs = GetDataModel().getSelectables<GeoImageLibrary>();
			if(libs.Count>1) {
				libs = GetDataModel().getSelectablesFromUser<GeoImageLibrary>("Select Image Libraries", g => true, g => g==this);
				if(libs == null) return;
			}
			List<GeoImage> images = new List<GeoImage>();
			foreach(GeoImageLibrary l in libs) images.AddRange(l.geoImages);
			string targetFolder = EUtil.GetUserFolder("Please select output folder", task, task + " Folder", @"C:\temp\charts");
			if(targetFolder == null) return;
			WorldFileWriter wfw = new WorldFileWriter();
			ProgressForm.Start(task, "Looking through images",
				ti => exportCharts(ti, targetFolder, charts, task, images, wfw),
				true, null,
				GlobalSingleton.MF);
		}
		/// <summary>
		/// GDI+ failures surface as ExternalException; these and argument errors become a message,
		/// and anything else propagates.
		/// </summary>
		void exportCharts(ProgressForm.ThreadInfo ti, string targetFolder, List<Chart> charts, string task, List<GeoImage> images, WorldFileWriter wfw) {
			try { exportCharts_nocatch(ti, targetFolder, charts, images, wfw); } catch(ArgumentException a) {
				EMessageBox.ShowError("Couldn't create charts!\n\n" + a.Message, task);
			} catch(ExternalException e) {
				EMessageBox.ShowError("Couldn't create charts!\n\n" + e.Message, task);
			}
		}
		/// <summary>
		/// Chart PNGs accumulate every image that touches them: a chart's file is created on its
		/// first hit and reloaded and drawn onto for each later image. Deleting the existing PNGs
		/// first keeps a previous export's pixels out of the result.
		/// </summary>
		static void exportCharts_nocatch(ProgressForm.ThreadInfo ti, string targetFolder, List<Chart> charts, List<GeoImage> images, WorldFileWriter wfw) {
			for(int i = 0; i < charts.Count; i++) {
				string cfn = Path.Combine(targetFolder, charts[i].GetLabel() + ".png");
				if(File.Exists(cfn)) File.Delete(cfn);
			}
			for(int i = 0; i < images.Count; i++) {
				// Progress counts finished images, e.g. the 3rd of 10 reports 0.3.
				double percent = (double)(i+1) / images.Count;
				ti.onProgress(percent, "Rendering Charts "+(i+1)+"/"+images.Count);
				GeoImage gi = images[i];
				Bitmap imageBitmap = null;
				for(int j = 0; j < charts.Count; j++) {
					Chart c = charts[j];
					if(c.getPolylineCollectionBoundary(0.01).Touch(gi.bb)) {
						// Each source image is decoded once, shared by every chart it touches, and
						// disposed after the chart loop.
						if(imageBitmap == null) imageBitmap = EUtil.ImageFromFile(gi.fn);
						//Image png
						Bitmap chartBitmap = null;
						string chartFilename = Path.Combine(targetFolder, c.GetLabel() + ".png");
						if(File.Exists(chartFilename))
							chartBitmap = EUtil.ImageFromFile(chartFilename);
						else {
							chartBitmap = new Bitmap(c.resx, c.resy, PixelFormat.Format32bppArgb);
							// The world file is written only when the PNG is new; the chart centre
							// is converted from cm to m.
							wfw.writeWorldFile(chartFilename, c.m_Rectangle.center_cm * 0.01, c.m_Rectangle.angle_deg, c.m_nCellSize_cm, c.resx, c.resy);
						}
						Graphics g = Graphics.FromImage(chartBitmap);
						g.DrawRectangle(Pens.Black, 0, 0, chartBitmap.Width, chartBitmap.Height);
						EVector2D cp, crx, cry, gip, girx, giry;
						double chart_pixelSize;
						double gi_pixelSizex, gi_pixelSizey;
						getChartVectors(c, out cp, out crx, out cry, out chart_pixelSize);
						getImageVectors(gi, out gip, out girx, out giry, out gi_pixelSizex, out gi_pixelSizey);
						// Projects the image origin onto the chart's unit axes from its upper-left
						// corner and divides by the cell size to get chart pixels, e.g. 500 cm
						// along the chart x axis with 10 cm cells gives tx = 50.
						double tx = crx.dot(gip - cp) / c.m_nCellSize_cm;
						double ty = cry.dot(gip - cp) / c.m_nCellSize_cm;
						double rot = crx.angleSigned(girx);
						// Image pixel size over chart cell size, e.g. 20 cm image pixels on 10 cm
						// cells draw at scale 2.
						double scalex = gi_pixelSizex / chart_pixelSize;
						double scaley = gi_pixelSizey / chart_pixelSize;
						g.TranslateTransform((float)tx, (float)ty);
						g.RotateTransform(-(float)rot);
						g.ScaleTransform((float)scalex, (float)scaley);
						g.DrawImage(imageBitmap, 0, 0);
						chartBitmap.Save(chartFilename);
						chartBitmap.Dispose();
					}
				}
				if(imageBitmap!=null) {
					imageBitmap.Dispose();
					imageBitmap = null;
				}
			}
			// This runs on the progress thread, so the completion dialog is sent to the UI thread.
			GlobalSingleton.MF_Invoke(() => exportChartsDone(targetFolder));
		}
		/// <summary>
		/// World-file values are in metres: the origin becomes cm, the axis lengths become pixel
		/// sizes in cm, and the axes are then reduced to unit directions, e.g. rx (0.5, 0) gives 50
		/// cm and (1, 0).
		/// </summary>
		private static void getImageVectors(GeoImage gi, out EVector2D gip, out EVector2D girx, out EVector2D giry, out double pixelSizex, out double pixelSizey) {
			gip = new EVector2D(gi.e0 * 100, gi.n0 * 100);
			girx = new EVector2D(gi.rx.x, gi.rx.y);
			giry = new EVector2D(gi.ry.x, gi.ry.y);
			pixelSizex = girx.len() * 100;
			pixelSizey = giry.len() * 100;
			girx.normalize(1);
			giry.normalize(1);
		}
		/// <summary>
		/// Chart axes run from the rectangle's upper-left corner toward its upper-right and
		/// lower-left corners; one chart pixel equals one cell.
		/// </summary>
		private static void getChartVectors(Chart chart, out EVector2D chartp, out EVector2D chartrx, out EVector2D chartry, out double pixelSize) {
			ERect r = chart.m_Rectangle;
			chartp = r.UpperLeft;
			chartrx = r.UpperRight - r.UpperLeft;
			chartry = r.LowerLeft - r.UpperLeft;
			chartrx.normalize(1);
			chartry.normalize(1);
			pixelSize = chart.m_nCellSize_cm;
		}
		static void exportChartsDone(string targetFolder) {
			// Button 0 is OK; any other choice opens the folder.
			if(EMessageBox.Show(targetFolder, "Charts saved", "OK|Open Folder{folder}", MessageIcon.Information, null) == 0) return;
			EUtil.OpenFolder(targetFolder);
		}
		/// <summary>
		/// Tests images in their last sorted order, so the first hit is the nearest to the camera
		/// target.
		/// </summary>
		public override TouchedObject GetMouseTouchPoint (GLParameters glp ) {
			foreach(GeoImage gi in geoImages) {
				EVector3D p = gi.getMouseIntersection(glp);
				if(!ReferenceEquals(p, null)) return new TouchedObject(p, this, null);
			}
			return null;
		}
		/// <summary>
		/// Only the folder and view settings are stored, not the image list; loading re-indexes the
		/// folder.
		/// </summary>
		public override void Serialize(ESerializer ser) {
			base.Serialize(ser);
			ser.SerializeFile(ref folder, "Folder");
			ser.SerializeDouble(ref ds.drawDepth_m, "Depth");
			ser.SerializeBool(ref ds.drawFilename, "Name");
			ser.SerializeInt(ref ds.framemode, "Frame");
			ser.SerializeInt(ref numImages, "NumImages", 5);
			ser.SerializeInt(ref numThumbs, "NumPreviewImages", 20);
			if(ser.IsLoading())
				startIndexing();
		}
		public partial class GeoImage {
			public double e0, n0; // world file
			public int w_px, h_px; // of image file
			public double w_cm, h_cm;
			/// <summary>
			/// Per-pixel step vectors in metres along the image's columns and rows, taken from the
			/// first four world-file values.
			/// </summary>
			public EVector3D rx, ry;
			/// <summary>
			/// In cm, enclosing all four corners.
			/// </summary>
			public EBoundingBox bb;
			public string fn; // full filename
			/// <summary>
			/// wload replaces this object whole, so readers that copy it into a local see one
			/// consistent set of pixels and textures.
			/// </summary>
			public Data data = new Data();
			double z_fighting_offset; // 0..1  should really be 0..ray_depth_range
			public class Data {
				/// <summary>
				/// 0 means nothing loaded, 1 means preview loaded, 2 means full pixels attempted,
				/// as set by wload and clear.
				/// </summary>
				public int state;
				public int[] pixels;
				public int thumbw_px, thumbh_px;
				public int[] pixelsThumb;
				public GlTextureMap textureid = new GlTextureMap();
				public GlTextureMap thumbid = new GlTextureMap();
			}
			/// <summary>
			/// worldFile holds the x step (east, north), the y step, then the origin. For example,
			/// rx (0.1, 0) with 2000 px gives w_cm = 20000.
			/// </summary>
			public GeoImage(string tiffn, double[] worldFile, int w_px, int h_px) {
				this.fn = tiffn;
				this.rx = new EVector3D(worldFile[0], worldFile[1], 0);
				this.ry = new EVector3D(worldFile[2], worldFile[3], 0);
				this.e0 = worldFile[4];
				this.n0 = worldFile[5];
				this.w_px = w_px;
				this.h_px = h_px;
				this.w_cm = (rx * w_px).len() * 100;
				this.h_cm = (ry * h_px).len() * 100;
				this.bb = calcBoundingBox_cm();
			}
			/// <summary>
			/// Adds all four corners of the parallelogram, so rotated or sheared images are fully
			/// enclosed, at z = 0.
			/// </summary>
			EBoundingBox calcBoundingBox_cm() {
				EVector3D p = new EVector3D(e0 * 100, n0 * 100, 0);
				EVector3D p1 = p + rx * 100 * w_px;
				EVector3D p2 = p1 + ry * 100 * h_px;
				EVector3D p3 = p + ry * 100 * h_px;
				EBoundingBox bb = new EBoundingBox();
				bb.Add(p);
				bb.Add(p1);
				bb.Add(p2);
				bb.Add(p3);
				return bb;
			}
			/// <summary>
			/// Builds a new Data and swaps it in at the end, reusing pixels, textures and previews
			/// already loaded. A full image that fails to load leaves pixels null while the state
			/// is still recorded, so it is not retried and the preview is drawn instead.
			/// </summary>
			internal void wload(int state) {
				Data d = new Data();
				d.state = state;
				Bitmap tiff = null, tiffThumb = null;
				if(state > 1) {
					if(data.pixels != null) {
						d.pixels = data.pixels;
						d.textureid = data.textureid;
					} else {
						try {
							tiff = System.Drawing.Image.FromFile(fn) as Bitmap;
							int width, height;
							int[] ppixels = EUtil.getPixelsFromBitmap(tiff, out width, out height);
							makeBlackPixelsTransparent(ppixels);
							d.pixels = ppixels;
						} catch(OutOfMemoryException) {
						} catch(System.IO.FileNotFoundException) {
						}
					}
				}
				if(state > 0) {
					if(data.pixelsThumb != null) {
						d.pixelsThumb = data.pixelsThumb;
						d.thumbid = data.thumbid;
						d.thumbw_px = data.thumbw_px;
						d.thumbh_px = data.thumbh_px;
					} else {
						try {
							if(tiff == null)
								tiff = System.Drawing.Image.FromFile(fn) as Bitmap;
							int thumbWidth = 128;
							// Keeps the aspect ratio, e.g. 1024x768 gives a 128x96 preview.
							int thumbHeight = thumbWidth * tiff.Height / tiff.Width;
							tiffThumb = new Bitmap(thumbWidth, thumbHeight, PixelFormat.Format32bppArgb);
							Graphics g = Graphics.FromImage(tiffThumb);
							g.DrawImage(tiff, 0, 0, thumbWidth, thumbHeight);
							int width, height;
							int[] ppixels = EUtil.getPixelsFromBitmap(tiffThumb, out width, out height);
							makeBlackPixelsTransparent(ppixels);
							d.pixelsThumb = ppixels;
							d.thumbw_px = width;
							d.thumbh_px = height;
						} catch(OutOfMemoryException) {
						}
					}
				}
				if(tiff != null) tiff.Dispose();
				if(tiffThumb != null) tiffThumb.Dispose();
				data = d;
			}
			/// <summary>
			/// Draws the image (the full pixels when loaded, else the preview) as a textured
			/// parallelogram along its world-file axes at the drawing depth, relative to the camera
			/// target, with its outline (framemode above 0) and its file name when asked.
			/// </summary>
			internal void DrawGL(GLParameters glp, DrawSettings ds) {
				Data d = data;
				int[] px = d.pixels ?? d.pixelsThumb;
				if(px == null) return;
				bool full = d.pixels != null;
				GlTextureMap tex = full ? d.textureid : d.thumbid;
				// ID 0 means no texture yet; textures are created here on the drawing thread
				// because pixels arrive from a background task.
				if(tex.ID == 0) {
					tex.genTexture();
					eGl.BindTexture2D(tex.ID);
					eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
					eGl.TexImage2DAlpha(full ? w_px : d.thumbw_px, full ? h_px : d.thumbh_px, px);
				}
				// Vertices are relative to the camera target, which is added back for the label
				// position.
				EVector3D p0 = new EVector3D(e0 * 100, n0 * 100, -ds.drawDepth_m * 100 + getStupidSortingOffset(glp)) - glp.Camera.TargetENZ_cm;
				EVector3D p1 = p0 + rx * 100 * w_px;
				EVector3D p2 = p1 + ry * 100 * h_px;
				EVector3D p3 = p0 + ry * 100 * h_px;
				eGl.EnableTexture2D();
				eGl.BindTexture2D(tex.ID);
				eGl.glColor(Color.White);
				eGl.BeginQuads();
				eGl.TexCoord(0, 0); eGl.glVertex(p0);
				eGl.TexCoord(1, 0); eGl.glVertex(p1);
				eGl.TexCoord(1, 1); eGl.glVertex(p2);
				eGl.TexCoord(0, 1); eGl.glVertex(p3);
				eGl.End();
				eGl.DisableTexture2D();
				if(ds.framemode > 0) {
					eGl.BeginLineLoop();
					eGl.glVertex(p0); eGl.glVertex(p1); eGl.glVertex(p2); eGl.glVertex(p3);
					eGl.End();
				}
				if(ds.drawFilename)
					glp.DrawStringClustered((p0 + p2) * 0.5 + glp.Camera.TargetENZ_cm, () => System.IO.Path.GetFileName(fn));
			}
			static void makeBlackPixelsTransparent(int[] p) {
				for(int i = 0; i < p.Length; i++) {
					if((p[i] & 0x00ffffff) == 0)           // Black pixel
						p[i] &= 0x00ffffff;                // zero the alpha component
				}
			}
			/// <summary>
			/// Intersects the mouse ray with a horizontal plane at the box's lowest z. The hit must
			/// not fall behind the start of any edge, measured along that edge, which bounds it to
			/// a rectangular image.
			/// </summary>
			internal EVector3D getMouseIntersection(GLParameters glp) {
				EPlane p = new EPlane(new EVector3D(e0 * 100, n0 * 100, bb.zmin), new EVector3D(0, 0, 1));
				EVector3D raySource = glp.Camera.MouseRaySource;
				EVector3D rayDir = glp.Camera.MouseRayDirection;
				EVector3D intersection = p.rayIntersection(raySource, rayDir, true);
				if(ReferenceEquals(intersection, null)) return null;
				EVector3D p0 = new EVector3D(e0 * 100, n0 * 100, bb.zmin);
				EVector3D p1 = p0 + rx * w_px * 100;
				EVector3D p2 = p1 + ry * h_px * 100;
				EVector3D p3 = p0 + ry * h_px * 100;
				if((p1 - p0).dot(intersection - p0) < 0) return null;
				if((p2 - p1).dot(intersection - p1) < 0) return null;
				if((p3 - p2).dot(intersection - p2) < 0) return null;
				if((p0 - p3).dot(intersection - p3) < 0) return null;
				return intersection;
			}
			/// <summary>
			/// A random fraction in [0,1) is chosen once per image, with 0 meaning unset. It is
			/// scaled by camera distance so coplanar images get distinct depths; full-resolution
			/// images take the opposite sign from previews. For example, 0.5 at 10000 cm gives 10
			/// cm.
			/// </summary>
			double getStupidSortingOffset(GLParameters glp) {
				if(ReferenceEquals(glp, null)) return 0;
				if(z_fighting_offset == 0)
					z_fighting_offset = DataModel.random.NextDouble();
				double _z_fighting_offset = z_fighting_offset;
				Data d = data;
				if(d != null && d.pixels != null) _z_fighting_offset *= -1;
				return getzoffset(_z_fighting_offset, glp);
			}
			double getzoffset(double sortfrac, GLParameters glp) {
				return sortfrac * glp.Camera.CameraDistance_cm * 0.002;
			}
			/// <summary>
			/// Unlike wload, this changes data in place, dropping pixels and textures above the
			/// given state.
			/// </summary>
			internal void clear(int state) {
				if(state < 2) {
					data.pixels = null;
					data.textureid.delete();
				}
				if(state < 1) {
					data.pixelsThumb = null;
					data.thumbid.delete();
				}
				data.state = state;
			}
		}
		/// <summary>
		/// Runs as a task; clearing nextLoad lets the next draw pick another image to load.
		/// </summary>
		void wload(int state) {
			try {
				nextLoad.wload(state);
			} catch(Exception) {
				// An unreadable file counts as loaded, like a missing full image, so it is not
				// picked again ahead of the images after it.
				nextLoad.data.state = state;
			}
			nextLoad = null;
			GlobalSingleton.updateAllViews();
		}
		/// <summary>
		/// Caches one open stream and the first 100 header bytes so each format probe reuses them;
		/// the stream is rewound on reuse and must be closed with close.
		/// </summary>
		class ImageInfo {
			public string fn;
			FileStream fs;
			public ImageInfo(string fn) { this.fn = fn; }
			public FileStream getFileStream() {
				if(fs != null) {
					fs.Position = 0;
					return fs;
				}
				fs = new FileStream(fn, System.IO.FileMode.Open, FileAccess.Read);
				return fs;
			}
			public void close() {
				if(fs != null) fs.Dispose();
				fs = null;
			}
			string _extension;
			public string extension {
				get {
					if(_extension != null) return _extension;
					_extension = Path.GetExtension(fn).ToLower();
					return _extension;
				}
			}
			byte[] _header;
			public byte[] header {
				get {
					if(_header != null) return _header;
					_header = new byte[100];
					getFileStream().Read(_header, 0, 100);
					return _header;
				}
			}
		}
		/// <summary>
		/// Files are probed in sorted order as TIFF, then PNG, then JPEG, and the first reader that
		/// succeeds wins. Each image is queued for DrawGL as soon as it is built. Track points are
		/// interpolated and passed to the UI thread after the loop.
		/// </summary>
		void wIndexLibrary(string folder, UnitScheme us) {
			List<string> list = new List<string>(Directory.GetFiles(folder));
			list.Sort();
			string[] d = list.ToArray();
			newImages = new List<GeoImage>();
			geoImages = new List<GeoImage>();
			List<EVector3D> track_m = new List<EVector3D>();
			for(int i = 0; i < d.Length; i++) {
				string tiffn = d[i];
				if(tiffn == null) continue;
				GeoImage gi = null;
				ImageInfo ii = new ImageInfo(tiffn);
				if(gi == null) gi = geoImageFromTif(ii, track_m, us);
				if(gi == null) gi = geoImageFromPng(ii);
				if(gi == null) gi = geoImageFromJpg(ii);
				ii.close();
				if(gi != null) {
					lock(newImages) newImages.Add(gi);
					GlobalSingleton.updateAllViews();
				}
			}
			Geometry.InterpolateInvalid_z(track_m, -2147483648.0);
			GlobalSingleton.MF_Invoke(() => indexingEnd(track_m));
		}
		static GeoImage geoImageFromPng(ImageInfo ii) {
			if(ii.extension != ".png") return null;
			double e0, n0, rx_east, rx_nrth, ry_east, ry_nrth;
			if(!NMGeoTif.readWorldReference(ii.fn, out rx_east, out rx_nrth, out ry_east, out ry_nrth, out e0, out n0))
				return null;
			// PNG header width and height are big-endian at offsets 16 and 20.
			int w = getInt(ii.header, 16);
			int h = getInt(ii.header, 20);
			double[] world = {
				rx_east, rx_nrth,
				ry_east, ry_nrth,
				e0, n0
			};
			GeoImage gi = new GeoImage(ii.fn, world, w, h);
			return gi;
		}
		/// <summary>
		/// Reads only the frame size through the WPF decoder; any failure returns null.
		/// </summary>
		static GeoImage geoImageFromJpg(ImageInfo ii) {
			try {
				if(ii.extension != ".jpg") return null;
				double e0, n0, rx_east, rx_nrth, ry_east, ry_nrth;
				if(!NMGeoTif.readWorldReference(ii.fn, out rx_east, out rx_nrth, out ry_east, out ry_nrth, out e0, out n0))
					return null;
				int height, width;
				using(FileStream fs = File.OpenRead(ii.fn)) {
					BitmapDecoder img = BitmapDecoder.Create(fs, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);
					height = img.Frames[0].PixelHeight;
					width = img.Frames[0].PixelWidth;
				}
				double[] world = {
					rx_east, rx_nrth,
					ry_east, ry_nrth,
					e0, n0
				};
				GeoImage gi = new GeoImage(ii.fn, world, width, height);
				return gi;
			} catch(Exception) {
			}
			return null;
		}
		/// <summary>
		/// Big-endian, e.g. bytes 00 00 04 00 give 1024.
		/// </summary>
		static int getInt(byte[] bytes, int startIndex) {
			int ret = 0;
			int s = startIndex;
			for(int i=0;i<4;i++) { // 32 bit integer
				ret <<= 8;
				ret |= bytes[s++];
			}
			return ret;
		}
		/// <summary>
		/// Any reader failure returns null so the PNG and JPEG probes run next.
		/// </summary>
		static GeoImage geoImageFromTif(ImageInfo ii, List<EVector3D> track_m, UnitScheme us) {
			try {
				GeoTiffReader gtr = new GeoTiffReader(ii.getFileStream());
				double e0, n0, rx_east, rx_nrth, ry_east, ry_nrth;
				NMGeoTif.readWorldReference(ii.fn, out rx_east, out rx_nrth, out ry_east, out ry_nrth, out e0, out n0, us);
				double[] world = { rx_east, rx_nrth, ry_east, ry_nrth, e0, n0 };
				GeoImage gi = new GeoImage(ii.fn, world, gtr.Width, gtr.Height);
				if (gtr.geoKeyDirectoryEntries != null && gtr.geoDirectoryData != null) {
					foreach (GeoTiffReader.GeoKeyDirectoryEntry e in gtr.geoKeyDirectoryEntries) {
						// Each matching key adds a track point at the image centre in metres, with
						// the negated stored value as z.
						if (e.keyid == 40000 && e.offset < gtr.geoDirectoryData.Length) {
							EVector3D p = gi.bb.Center * 0.01;
							p.z = -gtr.geoDirectoryData[e.offset];
							track_m.Add(p);
						}
					}
				}
				return gi;
			} catch(Exception) {
			}
			return null;
		}

		private void indexingEnd(List<EVector3D> track_m) {
			if (track_m == null || track_m.Count == 0) return;
			addNewTrack(track_m);
		}

		/// <summary>
		/// Points are converted from m to cm, and times are made up at a fixed 1 m/s, so a point 25
		/// m from the previous one comes 25 s later.
		/// </summary>
		private void addNewTrack(List<EVector3D> track_m) {
			List<TrackRecord> ltr = new List<TrackRecord>();
			for (int i = 0; i < track_m.Count; i++) {
				TrackRecord tr = new TrackRecord();
				EVector3D v = track_m[i] * 100;
				tr.x = v.x;
				tr.y = v.y;
				tr.z = v.z;
				if (ltr.Count == 0)
					tr.time = new DateTime(1980, 1, 1);
				else {
					TrackRecord prev = ltr[ltr.Count - 1];
					double distance_m = tr.Distance((EVector3D)prev) * 0.01;
					double speed_mps = 1;
					tr.time = prev.time.AddSeconds(distance_m / speed_mps);
				}
				ltr.Add(tr);
			}
			GetDataModel().addTrackData(ltr, null);
		}

		/// <summary>
		/// After the sort, the first numImages images need state 2 and the next numThumbs need
		/// state 1, while the rest need 0. With the defaults, index 3 needs 2, index 10 needs 1 and
		/// index 30 needs 0. Images above their need are cleared at once, and the image being
		/// loaded is skipped so it is not cleared mid-load.
		/// </summary>
		public override void DrawGL(GLParameters glp) {
			eGl.PushAttributes(eGl.AttributeMask.EnableBit);
			lock(newImages) { // this matters when indexing a new folder
				if(newImages.Count > 0) {
					geoImages.AddRange(newImages);
					newImages.Clear();
				}
			}
			EVector3D target = glp.Camera.TargetENZ_cm;
			List<double> maglist = new List<double>();
			foreach(GeoImage gi in geoImages) {
				double mag = gi.bb.Center.SquaredDistance(target);
				maglist.Add(mag);
			}
			Geometry.Sort(geoImages, maglist);
			for(int i = 0; i < this.geoImages.Count; i++) {
				if(nextLoad != geoImages[i]) {
					int requiredState = 0;
					if(i < numImages + numThumbs) requiredState++; // pixels
					if(i < numImages) requiredState++; // textures
					if(requiredState > geoImages[i].data.state) {
						if(nextLoad == null) {
							nextLoad = geoImages[i];
							// requiredState is declared inside the loop, so each task captures its
							// own value.
							Task.Factory.StartNew(() => wload(requiredState));
						}
					} else if(requiredState < geoImages[i].data.state) {
						geoImages[i].clear(requiredState);
					}
				}
				geoImages[i].DrawGL(glp, ds);
			}
			eGl.PopAttributes();
		}
		public override EBoundingBox GetBoundingBox ( ) {
			EBoundingBox bb = new EBoundingBox();
			foreach(GeoImage gi in geoImages) bb.Add(gi.bb);
			return bb;
		}
		/// <summary>
		/// The internal names passed here must match the fields and properties below.
		/// </summary>
		public override void GetDynamicGrid ( dynamicGridContent dgc ) {
			base.GetDynamicGrid ( dgc );
			dgc.addString ( "Folder", "folder", "Folder of images" );
			dgc.addCategory ( "Viewing" );
			dgc.addBool ( "Draw Name", "DRAW_NAME", "Draw filename on images in the center of the view." );
			dgc.addDoubleWithZUnit ( "Depth", "DRAW_DEPTH", 1, "Draw the images flat at this depth" );
			dgc.addInt("Number of images (High)", "numImages", "", 1, "Maximum number of images to load at full resolution.");
			dgc.addInt("Number of images (Low)", "numThumbs", "", 1, "Number of preview images to draw further away from center of the screen.");
			dgc.addList("Preview", ds, "framemode", new String[] { "None", "Dot", "Frame" },
				"How to draw images that are furthest away from screen center.");
		}
		int numImages = 5;
		int numThumbs = 20;
		/// <summary>
		/// These wrappers expose the draw settings under the names used by the property grid.
		/// </summary>
		double DRAW_DEPTH { get { return ds.drawDepth_m; } set { ds.drawDepth_m = value; } }
		bool DRAW_NAME { get { return ds.drawFilename; } set { ds.drawFilename = value; } }
		public class DrawSettings {
			public bool drawFilename;
			public double drawDepth_m;
			/// <summary>
			/// 0, 1 and 2 follow the None, Dot and Frame list; DrawGL draws an outline for any
			/// value above 0.
			/// </summary>
			public int framemode=1;
		}
	}
}
