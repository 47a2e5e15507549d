/*
 * Shows a georeferenced raster image as a textured, semi-transparent quad in the 3D GL view and
 * lets the user position, inspect and export it. Load reads the bitmap and cuts it into bordered
 * GL tiles. It then resolves a world reference from the first source that yields one: a world
 * file, the TIFF header, EXIF tags read through exiftool, or GDAL, with a default at the camera
 * target as the last resort. The shared fields e0_m, n0_m, rotation and the pixel sizes define the
 * pixel-to-metre frame from getImageCS_px2m, which drawing, picking, pins, stamping and indexing
 * all go through. World values are kept in metres, while the camera and GL side work in
 * centimetres, hence the many factors of 100 and 0.01. Context-menu indices must stay in step
 * between GetContextMenuItems and OnContextMenuCommand.
 */
namespace NaviModel
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml.Linq;

    using Alvetro;
    using Alvetro.Common.DTM;
    using Alvetro.Common.ESerializer;
    using Alvetro.Common.MGeometry;
    using SelroNor;
    using static SelroNor.AutoControl;
    using Alvetro.DBIO;
    using Alvetro.Common.Utils;
    using Alvetro.GDAL.Raster;
    using Alvetro.MGeodesy;
    using Alvetro.Utils;
    using CaltaTec;

    using Alvetro.Utils;
    using Alvetro.MGeodesy;

    using NaviModel.ProjectTree;

    public partial class NMGeoTif : ETopping, IManipulatable
    {
        /// <summary>
        /// Type name shared by the static and the instance accessor, so callers without an instance
        /// get the same string.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "GeoTif";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Created by onMoveAndRotate and released in SetSelected when the image is deselected;
        /// while set, its handles join the hit list in collectMouseTouch.
        /// </summary>
        private Manipulator manipulator;
        /// <summary>
        /// Bound to the property grid by its field name through GetDynamicGrid.
        /// </summary>
        private bool drawBorder = false;
        /// <summary>
        /// Z level in metres at which the image is picked and boxed; set from the camera target in
        /// Load, moved by the manipulator's z translation and serialized as "Depth".
        /// </summary>
        double depth_m;
        /// <summary>
        /// Rebuilt from scratch on every Load; each tile owns its own pixel copy and GL texture.
        /// </summary>
        List<Tile> tiles = new List<Tile>();
        /// <summary>
        /// Source bitmap size in pixels, set in Load; width_m, height_m, the bounding box and the
        /// stamp loops all scale by these, so they read zero until an image has loaded.
        /// </summary>
        int bmw, bmh;

        /// <summary>
        /// e0_m and n0_m are the world position in metres of the image origin, which the world-file
        /// convention places at the centre of the top-left pixel; rotation is in degrees, and the
        /// pixel sizes are metres per pixel.
        /// </summary>
        public double e0_m;
        public double n0_m;
        public double rotation;
        public double _pixelSizeX_m;
        public double _pixelSizeY_m;
        /// <summary>
        /// One chunk of at most 254x254 image pixels plus a 1-pixel border on every side; keeps its
        /// pixel array until draw uploads it into a GL texture.
        /// </summary>
        private class Tile
        {
            int x, y;
            int texturew, textureh;
            int[] pixels;
            eGl.GlTextureMap textureid;

            /// <summary>
            /// x and y are the tile's offset in image pixels; the texture size read from the bitmap
            /// includes the 2-pixel border.
            /// </summary>
            public Tile(Bitmap bm, int x, int y)
            {
                this.x = x;
                this.y = y;
                this.pixels = EUtil.getPixelsFromBitmap(bm, out this.texturew, out this.textureh);
                this.clearifonlyzeros();
            }

            /// <summary>
            /// Drops the pixel array when every packed pixel value is 0, for example a tile lying
            /// wholly in a region made transparent by Load, so draw skips it without ever creating
            /// a texture.
            /// </summary>
            public void clearifonlyzeros()
            {
                for (int i = 0; i < this.pixels.Length; i++)
                {
                    if (this.pixels[i] != 0)
                    {
                        return;
                    }
                }

                this.pixels = null;
            }

            /// <summary>
            /// The texture is created lazily on the first draw, because it needs a current GL
            /// context; later calls only rebind it and reset wrap and filter state.
            /// </summary>
            public void draw(GLParameters Glp, DrawSettings ds)
            {
                if (this.pixels == null)
                {
                    return;
                }

                if (this.textureid == null)
                {
                    this.textureid = eGl.glGenTextures();
                    eGl.BindTexture2D(this.textureid.ID);
                    eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);
                    eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear, eGl.eTextureMagFilter.Linear);
                    eGl.TexImage2DAlpha(this.texturew, this.textureh, this.pixels);
                }

                eGl.BindTexture2D(this.textureid.ID);
                // With GL 1.2 or newer, clamping to the edge stops texels from the opposite side
                // of the tile wrapping into its edges.
                if (Glp != null && Glp.m_nGLVersion >= 120)
                {
                    eGl.Texture2DWrap(eGl.eTextureWrapMode.ClampToEdge);
                }

                // Filtering is chosen on every draw, so toggling the Filtering property takes
                // effect without rebuilding textures; with no settings, nearest sampling is used.
                if (ds != null)
                {
                    eGl.Texture2DMinMagFilter(ds.filtering ? eGl.eTextureMinFilter.Linear : eGl.eTextureMinFilter.Nearest);
                }
                else
                {
                    eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Nearest);
                }

                eGl.PushMatrix();
                // Rows grow downward in the image, so y is negated here; the matrix built in
                // draw3d flips the image Y axis back.
                eGl.glTranslate(this.x, -this.y, 0);
                // The quad covers only the tile's inner width and height (texture size minus the
                // border), so neighbouring tiles meet exactly at their pixel offsets. For example,
                // a 200-pixel-wide tile has a 202-pixel texture and a 200-unit quad.
                ERectangle rc = new ERectangle(0, 0, this.texturew - 2, this.textureh - 2);
                ERectangle rtxt = new ERectangle(0.0, 0.0, 1.0, 1.0);
                // Shrinks the 0..1 texture rectangle by one texel width (1/texturew, used for both
                // axes), so sampling starts inside the copied border rather than at the texture
                // edge.
                double d = 1.0 / this.texturew;
                rtxt = rtxt.deflate(d, d);
                eGl.BeginQuads();
                eGl.TexCoord(rtxt.Left, rtxt.Top);
                eGl.glVertex(rc.Left, -rc.Top, 0);
                eGl.TexCoord(rtxt.Right, rtxt.Top);
                eGl.glVertex(rc.Right, -rc.Top, 0);
                eGl.TexCoord(rtxt.Right, rtxt.Bottom);
                eGl.glVertex(rc.Right, -rc.Bottom, 0);
                eGl.TexCoord(rtxt.Left, rtxt.Bottom);
                eGl.glVertex(rc.Left, -rc.Bottom, 0);
                eGl.End();
                eGl.PopMatrix();
            }
        }

        /// <summary>
        /// Percent from 0 to 100, turned into a GL alpha byte by getAlpha and serialized as
        /// "Opacity".
        /// </summary>
        private double opacity_pct = 100.0;

        /// <summary>
        /// Holds the per-image filtering flag; it is exposed to the grid through FILTERING and
        /// serialized as "Filtering".
        /// </summary>
        private DrawSettings ds = new DrawSettings();
        private class DrawSettings
        {
            public bool filtering = true;
        }

        /// <summary>
        /// Ground width in metres is pixel size X times pixel count. Setting it scales both pixel
        /// sizes by the same factor, so the aspect is kept: 0.5 m times 1000 px is 500 m, and
        /// setting 1000 gives f = 2, so both sizes double.
        /// </summary>
        double width_m
        {
            get
            {
                return this._pixelSizeX_m * this.bmw;
            }

            set
            {
                double f = value / (this._pixelSizeX_m * this.bmw);
                this._pixelSizeX_m *= f;
                this._pixelSizeY_m *= f;
            }
        }
        /// <summary>
        /// Unlike width_m, setting the height changes only the Y pixel size, so the image aspect
        /// changes.
        /// </summary>
        double height_m
        {
            get
            {
                return this._pixelSizeY_m * this.bmh;
            }

            set
            {
                this._pixelSizeY_m = value / this.bmh;
            }
        }

        /// <summary>
        /// Named properties over the pixel-size fields, so that the grid entries "pixelSizeX_m" and
        /// "pixelSizeY_m" have members to bind to.
        /// </summary>
        double pixelSizeX_m
        {
            get
            {
                return this._pixelSizeX_m;
            }

            set
            {
                this._pixelSizeX_m = value;
            }
        }
        double pixelSizeY_m
        {
            get
            {
                return this._pixelSizeY_m;
            }

            set
            {
                this._pixelSizeY_m = value;
            }
        }

        #region Drawing and interaction with view

        /// <summary>
        /// Intersects the mouse ray with a horizontal plane at depth_m (in cm) through the image
        /// origin. It then projects the hit onto the image's rotated X axis and downward Y axis and
        /// accepts it only within 0..width_m and 0..height_m. Example at rotation 0: a hit 300 cm
        /// east and 200 cm south of the origin gives x = 3 m and y = 2 m.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            EVector3D origo = new EVector3D(this.e0_m * 100, this.n0_m * 100, this.depth_m * 100);
            EPlane plane = new EPlane(origo, new EVector3D(0, 0, 1));
            EVector3D intersection = plane.rayIntersection(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, true);
            if (intersection == null)
            {
                return null;
            }

            EVector2D xAxis = new EVector2D(1, 0);
            // Image Y points south (rows go down), hence (0, -1) before rotation.
            EVector2D yAxis = new EVector2D(0, -1);
            xAxis.rotateDEG(this.rotation);
            yAxis.rotateDEG(this.rotation);
            EVector2D pt = new EVector2D(intersection - origo);
            double x_m = xAxis.dot(pt) * 0.01;
            double y_m = yAxis.dot(pt) * 0.01;
            if (x_m < 0)
            {
                return null;
            }

            if (y_m < 0)
            {
                return null;
            }

            if (x_m > this.width_m)
            {
                return null;
            }

            if (y_m > this.height_m)
            {
                return null;
            }

            TouchedObject to = new TouchedObject(intersection, this);
            return to;
        }

        /// <summary>
        /// Reloads the file, rebuilding the tiles and re-reading the world reference, which
        /// overwrites any position, rotation or pixel size set since the last load.
        /// </summary>
        public void update()
        {
            this.Load();
        }

        #endregion
        public override ENMSelectable.moveToOptions ableToMoveTo()
        {
            return ENMSelectable.moveToOptions.toAll;
        }

        /// <summary>
        /// Returns false and shows a message on any failure; tiles are reset first, so a failed
        /// load leaves an empty tile list rather than the old one.
        /// </summary>
        protected override bool Load()
        {
            try
            {
                this.tiles = new List<Tile>();
                string fn = this.selFileInfo.filepath;
                Bitmap bm;
                string err;
                // A null bitmap and a non-empty error text both count as failure.
                bm = NMUtilities.LoadImageAsBitmap(fn, out err);
                if (bm == null || err != string.Empty)
                {
                    EMessageBox.ShowError(err, "Load image failed");
                    return false;
                }

                // Makes the bitmap's default transparent colour fully transparent before tiling,
                // so those pixels carry zero alpha in the textures.
                bm.MakeTransparent();
                this.bmw = bm.Width;
                this.bmh = bm.Height;

                // Tile counts use ceiling division, then boundaries are spread evenly by integer
                // division, so every tile is at most 254 pixels wide. Example: bmw = 600 gives 3
                // tiles with edges 0, 200, 400, 600, each 200 wide with a 202-pixel texture.
                int tilesize = 254; // +2 border around each tile = 256
                int ntilesx = (this.bmw + tilesize - 1) / tilesize;
                int ntilesy = (this.bmh + tilesize - 1) / tilesize;
                for (int ity = 0; ity < ntilesy; ity++)
                {
                    int ypxbeg = (this.bmh * ity) / ntilesy;
                    int ypxend = (this.bmh * (ity + 1)) / ntilesy;
                    for (int itx = 0; itx < ntilesx; itx++)
                    {
                        int xpxbeg = (this.bmw * itx) / ntilesx;
                        int xpxend = (this.bmw * (itx + 1)) / ntilesx;
                        int w = xpxend - xpxbeg;
                        int h = ypxend - ypxbeg;
                        int tw = w + 2;
                        int th = h + 2;
                        Bitmap bmtile = new Bitmap(tw, th);
                        Graphics gr = Graphics.FromImage(bmtile);
                        Rectangle srcrc = new Rectangle(xpxbeg, ypxbeg, w, h);
                        // Grows the source rectangle by one pixel on each side, so the tile's
                        // border holds its neighbours' pixels and linear filtering blends across
                        // seams instead of showing lines.
                        srcrc.Inflate(1, 1);
                        Rectangle rc2 = new Rectangle(0, 0, tw, th);
                        gr.DrawImage(bm, rc2, srcrc, GraphicsUnit.Pixel);
                        Tile tile = new Tile(bmtile, xpxbeg, ypxbeg);
                        this.tiles.Add(tile);
                        // The tile has already copied the pixels, so the temporary tile bitmap can
                        // be disposed at once.
                        bmtile.Dispose();
                    }
                }

                bm.Dispose();
                bm = null;
                double xx, xy, yx, yy;
                // The success flag is ignored here; when no reference is found, the default
                // reference at the camera target is applied without notice.
                readWorldReference(fn, out xx, out xy, out yx, out yy, out this.e0_m, out this.n0_m);
                EVector2D vecx = new EVector2D(xx, xy);
                EVector2D vecy = new EVector2D(yx, yy);
                // Rotation comes from the direction of the X pixel vector, and each pixel size
                // from the length of its vector; the Y vector's direction is not used, so any skew
                // is dropped.
                this.rotation = vecx.anglexDEG();
                this.pixelSizeX_m = vecx.len();
                this.pixelSizeY_m = vecy.len();
                EVector2D p0 = new EVector2D(this.e0_m, this.n0_m);
                this.e0_m = p0.x;
                this.n0_m = p0.y;

                // Starts the image at the camera target's height (cm to m), or at 0 when no GL
                // parameters exist yet.
                this.depth_m = GlobalSingleton.glp == null ? 0 : GlobalSingleton.glp.Camera.TargetENZ_cm.z * 0.01;
                // Renames only while the model still carries the default class name, so a name the
                // user gave survives a reload.
                if (this.EModel.Name == base.GetType().Name)
                {
                    this.EModel.Name = Path.GetFileNameWithoutExtension(fn);
                }

                return true;
            }
            catch (Exception x)
            {
                EMessageBox.ShowError(x.Message, "Couldn't load image");
            }

            return false;
        }

        /// <summary>
        /// Registers the image under the images manager and selects it.
        /// </summary>
        public override void addToProject()
        {
            GlobalSingleton.DataModel.GetManager<ImagesManager>(true).AddChild(this);
            Select(this);
        }

        /// <summary>
        /// The order of these items must match the decrement chain in OnContextMenuCommand.
        /// "&amp;&amp;" shows a single ampersand in the menu text, and the test-only item is
        /// appended last.
        /// </summary>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Position from Google Earth...");
            items.Add("Save World File");
            items.Add("Clip to Boundary...");
            items.Add("Make black pixels transparent");
            items.Add("Make stamp as XYZ...");
            items.Add("Pixel Size slider...");
            items.Add("Opacity Slider...");
            items.Add("Move && Rotate");
            items.Add(new ToolStripSeparator());
            ENMSelectable.addSubMenu("Manual positioning", items, this.getManualPositioningItems, this.handleManualPositioningClick);
            if (DataModel.IsTestVersion())
            {
                items.Add("Index to DTM layer...");
            }
        }

        /// <summary>
        /// The base class consumes its own indices and returns what remains. Each block
        /// post-decrements, so exactly one handler fires; for example, a remainder of 2 runs
        /// clip-to-boundary. The leftover index is returned for any further handling.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                onPositionFromGoogleEarth();
            }

            if (nIndex-- == 0)
            {
                this.onSaveWorldFile();
            }

            if (nIndex-- == 0)
            {
                this.onClipToBoundary();
            }

            if (nIndex-- == 0)
            {
                this.onMakeBlackPixelsTransparent();
            }

            if (nIndex-- == 0)
            {
                this.onMakeStampAsXyz();
            }

            if (nIndex-- == 0)
            {
                this.onPixelSizeSlider();
            }

            if (nIndex-- == 0)
            {
                this.onOpacitySlider();
            }

            if (nIndex-- == 0)
            {
                this.onMoveAndRotate();
            }

            // Skips the one menu slot between "Move && Rotate" and the test-only entry, keeping
            // the test item's index aligned.
            --nIndex;
            if (DataModel.IsTestVersion())
            {
                if (nIndex-- == 0)
                {
                    this.onIndexToDtmLayer();
                }
            }

            return nIndex;
        }

        /// <summary>
        /// Dialog model whose fields are edited in place through the refs in ExposeGui.
        /// </summary>
        private class GEViewInfo : AutoForm.Host
        {
            public double e;
            public double n;
            public double rotation;
            public double eyeAltitude;
            public void ExposeGui(AutoControl.Handler v)
            {
                v.DoubleWithXYUnit("Easting", ref this.e);
                v.DoubleWithXYUnit("Northing", ref this.n);
                v.Double("Rotation", ref this.rotation, "deg", 1.0);
                v.DoubleWithZUnit("Eye Altitude", ref this.eyeAltitude);
            }
        }

        /// <summary>
        /// Needs a survey named "Index"; without one nothing happens. The image frame is captured
        /// before the blocking progress job starts, and when the job finishes the survey's tree is
        /// reset so views reload the new tiles.
        /// </summary>
        private void onIndexToDtmLayer()
        {
            DBSurvey sur = GlobalSingleton.DataModel.getDbSurvey("Index");
            if (sur== null)
            {
                return;
            }

            NaviModelBaseDB db = sur.tree.db;
            int id = db.getFileID("image.rgb", true);
            ECoordSystem3D cs = this.getImageCS_px2m();
            ProgressForm.StartBlocking("Index image", "Indexing " + this.GetLabel() + " to db", (ti) => { this.doIndexToDtmLayer(db, id, cs, ti); }, false, () => { this.onIndexingDone(sur); }, GlobalSingleton.MF);
        }

        /// <summary>
        /// Runs inside the progress job: it adds every pixel of the file, placed through the
        /// captured pixel-to-metre frame, into the tile database. It then releases the pixel source
        /// before building parent tiles from the filled level.
        /// </summary>
        private void doIndexToDtmLayer(NaviModelBaseDB db, int id, ECoordSystem3D cs, ProgressForm.ThreadInfo ti)
        {
            TileDB tdb = new TileDB(db, id, 5);
            RgbIndexer idx = new RgbIndexer();
            PixelHost ph = new PixelHost(this.selFileInfo.filepath, cs);
            idx.addImageToDbLayer(tdb, ph, ti.onProgress);
            ph.done();
            idx.buildParentTiles(tdb, null);
        }

        private void onIndexingDone(DBSurvey sur)
        {
            sur.tree.Reset(GlobalSingleton.glp, true);
        }

        /// <summary>
        /// Hands the image to the clip tool, which runs its own interaction.
        /// </summary>
        private void onClipToBoundary()
        {
            new ClipToBoundaryTool(this).run();
        }

        private void onMakeBlackPixelsTransparent()
        {
            new MakeBlackPixelsTransparentTool(this).run();
        }

        /// <summary>
        /// Labels are in the same order as the indices handled by handleManualPositioningClick (0
        /// to 4).
        /// </summary>
        private void getManualPositioningItems(List<string> v)
        {
            v.Add("Image pin 1");
            v.Add("Image pin 2");
            v.Add("World pin 1");
            v.Add("World pin 2");
            v.Add("Apply transformation");
        }

        /// <summary>
        /// Each pin takes the current camera target. Image pins are stored in image pixel
        /// coordinates, so they stay attached to the image as it moves, while world pins stay in
        /// metres. Any exception, such as applying before all four pins are set, ends in a single
        /// generic error message.
        /// </summary>
        private void handleManualPositioningClick(int i)
        {
            try
            {
                if (i-- == 0)
                {
                    this.getSnapPos().posImage_1_px = this.getTargetPositionInImage_px();
                }

                if (i-- == 0)
                {
                    this.getSnapPos().posImage_2_px = this.getTargetPositionInImage_px();
                }

                if (i-- == 0)
                {
                    this.getSnapPos().posWorld_1_m = this.getTargetPositionInWorld_m();
                }

                if (i-- == 0)
                {
                    this.getSnapPos().posWorld_2_m = this.getTargetPositionInWorld_m();
                }

                if (i-- == 0)
                {
                    this.onApplyTransformation();
                }
            }
            catch (Exception)
            {
                EMessageBox.ShowError("Couldn't perform operation", "Manual positioning");
            }
        }

        /// <summary>
        /// Two-pin fit: the image pins are mapped to their current world positions (p12, p13) and
        /// the world pins are taken as they are (p22, p23). The image origin is expressed in the
        /// frame of the image pins and then re-placed in the frame of the world pins, which moves
        /// it with the pin pair. Scale is the ratio of pin distances and rotation the signed angle
        /// between them; image pins 10 m apart with world pins 20 m apart double both pixel sizes.
        /// </summary>
        private void onApplyTransformation()
        {
            ECoordSystem3D imageHost = this.getImageCS_px2m();
            EVector3D p12 = imageHost.TransformC2P(new EVector3D(this.snapPos.posImage_1_px));
            EVector3D p13 = imageHost.TransformC2P(new EVector3D(this.snapPos.posImage_2_px));
            EVector3D p22 = new EVector3D(this.snapPos.posWorld_1_m);
            EVector3D p23 = new EVector3D(this.snapPos.posWorld_2_m);
            ECoordSystem3D warped = createCS(p12, p13);
            ECoordSystem3D source = createCS(p22, p23);
            // cs1 is coorsys for warped image.
            EVector3D imgP = warped.TransformP2C(new EVector3D(this.e0_m, this.n0_m, 0));
            EVector3D targ = source.TransformC2P(imgP);
            EVector3D srcvec = p13 - p12;
            EVector3D trgvec = p23 - p22;
            double scalefactor = trgvec.len() / srcvec.len();
            this.e0_m = targ.x;
            this.n0_m = targ.y;
            this.rotation += new EVector2D(srcvec).angleSigned(new EVector2D(trgvec));
            this.pixelSizeX_m *= scalefactor;
            this.pixelSizeY_m *= scalefactor;
        }

        /// <summary>
        /// X is the unnormalized pin vector, so its length carries the pin distance and a P2C/C2P
        /// round trip between two such frames also transfers scale. Y comes from hat(), the same
        /// call the EXIF readers use to derive the second pixel axis from the first.
        /// </summary>
        public static ECoordSystem3D createCS(EVector3D  p0, EVector3D p1)
        {
            ECoordSystem3D cs = new ECoordSystem3D();
            cs.P = new EVector3D(p0);
            cs.X = new EVector3D(p1 - p0);
            cs.Y = cs.X.hat();
            return cs;
        }

        /// <summary>
        /// Camera target converted from cm to metres and reduced to 2D.
        /// </summary>
        private EVector2D getTargetPositionInWorld_m()
        {
            return new EVector2D(GlobalSingleton.getTargetENZ_cm(null) * 0.01);
        }

        /// <summary>
        /// Pixel-to-world frame in metres: origin at e0/n0, axes scaled by the pixel sizes, rotated
        /// by the negated rotation, and with Y flipped so rows run south. Example at rotation 0
        /// with 0.5 m pixels: pixel (10, 4) maps to (e0 + 5, n0 - 2).
        /// </summary>
        private ECoordSystem3D getImageCS_px2m()
        {
            ECoordSystem3D imageHost = new ECoordSystem3D();
            imageHost.P = new EVector3D(this.e0_m, this.n0_m, 0);
            imageHost.Scale(this.pixelSizeX_m, this.pixelSizeY_m, 1);
            imageHost.RotateZ(-this.rotation);
            imageHost.Y.Scale(-1);
            return imageHost;
        }

        /// <summary>
        /// Inverse of getImageCS_px2m: maps the camera target from world metres back to image pixel
        /// coordinates.
        /// </summary>
        private EVector2D getTargetPositionInImage_px()
        {
            EVector2D worldpos_m = this.getTargetPositionInWorld_m();
            EVector2D posImage_px = new EVector2D(this.getImageCS_px2m().TransformP2C(new EVector3D(worldpos_m)));
            return posImage_px;
        }

        /// <summary>
        /// Creates the pin holder on first use, so pins can be set in any order; drawSnapPoints
        /// draws nothing until this happens.
        /// </summary>
        private SnapPos getSnapPos()
        {
            if (this.snapPos == null)
            {
                this.snapPos = new SnapPos();
            }

            return this.snapPos;
        }

        /// <summary>
        /// World pins are in metres, image pins in image pixel coordinates; each stays null until
        /// its menu entry has been used.
        /// </summary>
        private class SnapPos
        {
            public EVector2D posWorld_1_m;
            public EVector2D posWorld_2_m;
            public EVector2D posImage_1_px;
            public EVector2D posImage_2_px;
        }

        private SnapPos snapPos;

        /// <summary>
        /// Each pin pair shares a colour: a circle marks the world pin and a flag marks where the
        /// image pin currently lies, so the user can see how far the two are apart; unset pins are
        /// skipped by the helpers.
        /// </summary>
        private void drawSnapPoints(GLParameters glp)
        {
            if (this.snapPos == null)
            {
                return;
            }

            Color c1 = Color.FromArgb(255, 50, 0);
            Color c2 = Color.FromArgb(255, 200, 0);
            this.drawCircle(glp, this.snapPos.posWorld_1_m, 10, c1);
            this.drawArrow(glp, this.snapPos.posImage_1_px, 50, c1);
            this.drawCircle(glp, this.snapPos.posWorld_2_m, 10, c2);
            this.drawArrow(glp, this.snapPos.posImage_2_px, 50, c2);
        }

        /// <summary>
        /// A circle of the given on-screen size (pixels) around a world position (metres), drawn
        /// relative to the camera target like the flags.
        /// </summary>
        private void drawCircle(GLParameters glp, EVector2D worldPos_m, double size_px, Color color)
        {
            if (worldPos_m == null)
            {
                return;
            }

            // The pin lies at z = 0; LogicSize_cm turns the pixel size into centimetres at that
            // position, keeping the circle the same size on screen at any zoom.
            EVector3D pos_cm = new EVector3D(worldPos_m) * 100;
            double size_cm = glp.Camera.LogicSize_cm(size_px, pos_cm);
            eGl.PushMatrix();
            eGl.glColor(color);
            eGl.glTranslate(pos_cm - glp.Camera.TargetENZ_cm);
            glp.DrawCircle(size_cm);
            eGl.PopMatrix();
        }

        /// <summary>
        /// Draws the image tiles through the pixel-to-world transform (in cm, relative to the
        /// camera target) at the image's opacity. The tiles negate their own rows, so the matrix
        /// takes the image Y axis back up.
        /// </summary>
        private void draw3d(GLParameters glp)
        {
            // The matrix columns are the image X axis, the negated Y axis, Z, and the origin
            // relative to the camera target, all scaled from metres to cm. Opacity comes from the
            // alpha of the white colour set before the tiles are drawn.
            ECoordSystem3D cs = this.getImageCS_px2m();
            EVector3D p_cm = cs.P * 100 - glp.Camera.TargetENZ_cm;
            eGl.PushMatrix();
            eGl.MultiplyMatrix(new double[]
            {
                cs.X.x * 100, cs.X.y * 100, cs.X.z * 100, 0,
                -cs.Y.x * 100, -cs.Y.y * 100, -cs.Y.z * 100, 0,
                cs.Z.x * 100, cs.Z.y * 100, cs.Z.z * 100, 0,
                p_cm.x, p_cm.y, p_cm.z, 1
            });
            eGl.EnableTexture2D();
            eGl.glColor(Color.White, this.getAlpha());
            foreach (Tile t in this.tiles)
            {
                t.draw(glp, this.ds);
            }

            eGl.DisableTexture2D();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Maps the image pin to world cm through the current image frame, so the flag follows the
        /// image when it is moved, and scales the flag to a constant on-screen size.
        /// </summary>
        private void drawArrow(GLParameters glp, EVector2D imagePos_px, double size_px, Color color)
        {
            if (imagePos_px == null)
            {
                return;
            }

            ECoordSystem3D hostCSImage = this.getImageCS_px2m();
            EVector3D targPos_cm = hostCSImage.TransformC2P(new EVector3D(imagePos_px)) * 100;
            EVector3D camTrg_cm = glp.Camera.TargetENZ_cm;
            double size_cm = glp.Camera.LogicSize_cm(size_px, targPos_cm);
            eGl.PushMatrix();
            glp.CameraLightBeg();
            eGl.glColor(color);
            eGl.glTranslate(targPos_cm - camTrg_cm);
            eGl.Scale(size_cm / 80, size_cm / 80, size_cm / 80);
            glp.DrawFlag();
            glp.CameraLightEnd();
            eGl.PopMatrix();
        }

        /// <summary>
        /// The slider works in whole centimetres (0 to 1000) and sets X and Y to the same value, so
        /// non-square pixels become square; for example, 50 gives 0.5 m for both.
        /// </summary>
        private void onPixelSizeSlider()
        {
            var win = new SliderWindowWithXYValue(this.GetLabel() + " Pixel Size", 0, 1000, (int)(this.pixelSizeX_m * 100), true, 0.01);
            win.onSliderValueChanged += (int index, int val) =>
            {
                this.pixelSizeX_m = val * 0.01;
                this.pixelSizeY_m = val * 0.01;
                GlobalSingleton.updateAllViews();
            };
            win.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// The slider value becomes opacity_pct directly, and all views are redrawn on each change.
        /// </summary>
        private void onOpacitySlider()
        {
            var win = new SliderWindow(this.GetLabel() + " Opacity", 0, 100, (int)this.opacity_pct, false, "%");
            win.onSliderValueChanged += (int index, int val) =>
            {
                this.opacity_pct = val;
                GlobalSingleton.updateAllViews();
            };
            win.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// Stamps every visible image under the same parent, not just this one. It needs a "Burn to
        /// DTM" survey and a depth from the user, and it stores the total and a zero count in Temp
        /// so that each finished job can report progress in onBurnEnd.
        /// </summary>
        private void onMakeStampAsXyz()
        {
            List<NMGeoTif> stamps = this.getParent<ENMSelectable>().getSelectables<NMGeoTif>(true);
            if (stamps.Count == 0)
            {
                EMessageBox.ShowError("None visible!", "Make Stamp");
                return;
            }            

            DBSurvey sur = this.GetDataModel().getDbSurvey("Burn to DTM");
            if (sur == null)
            {
                return;
            }

            double depthofblack = 1;
            if (!EUtil.GetUserValueUseXYUnit("Black pixels of image gets this deep below terrain", "Depth of Black color", ref depthofblack, "recentstampdepth"))
            {
                return;
            }

            Alvetro.Common.Utils.Temp.setInt("stampsTot", stamps.Count);
            Alvetro.Common.Utils.Temp.setInt("stampsCnt", 0);

            foreach (NMGeoTif stamp in stamps)
            {
                stamp.startBurn(sur, depthofblack);
            }
        }

        /// <summary>
        /// Queues the work as a named command; the result returns to the main form through
        /// MF_Invoke in runBurn.
        /// </summary>
        private void startBurn(DBSurvey sur, double depthofblack)
        {
            GlobalSingleton.CmdManager.Add("Stamp XYZ", (o, cb) => this.runBurn(sur, depthofblack, cb));
        }

        /// <summary>
        /// The file bitmap is copied and the original disposed, so the file is not held open while
        /// the pixels are read. Walking starts at the origin, adds dx per column and dy per row,
        /// and keeps a pixel only when none of R, G and B is 255: (0, 0, 0) is kept with gray 255,
        /// while (255, 0, 0) is skipped.
        /// </summary>
        private void runBurn(DBSurvey sur, double depthofblack, progressCallback cb)
        {
            Bitmap bm2 = new Bitmap(this.selFileInfo.filepath);
            Bitmap bm = new Bitmap(bm2);
            bm2.Dispose();

            EVector2D dx = new EVector2D(this.pixelSizeX_m, 0);
            EVector2D dy = new EVector2D(0, -this.pixelSizeY_m);
            dx.rotateDEG(this.rotation);
            dy.rotateDEG(this.rotation);
            List<EVector3D> worldpts = new List<EVector3D>();
            List<byte> stampgrayvals = new List<byte>();

            EVector2D p0 = new EVector2D(this.e0_m, this.n0_m);
            for (int iy = 0; iy < this.bmh; iy++)
            {
                EVector2D pt = new EVector2D(p0);
                for (int ix = 0; ix < this.bmw; ix++)
                {
                    Color c = bm.GetPixel(ix, iy);
                    if (c.R != 255 && c.G != 255 && c.B != 255)
                    {
                        worldpts.Add(new EVector3D(pt));
                        stampgrayvals.Add( (byte) ( 255 - c.R ) );
                    }

                    pt.add(dx);
                }

                p0.add(dy);
            }

            bm.Dispose();
            // Points go to cm for the DTM query; points that get z equal to int.MinValue have no
            // terrain and are left out of the output.
            List<EVector3D> stamppts = Geometry.scale(worldpts, 100);
            sur.GetDTMZ(stamppts, -1, null);
            List<EVector3D> stampoutput = new List<EVector3D>();
            for (int i = 0; i < stamppts.Count; i++)
            {
                EVector3D stamppt = stamppts[i];
                if (stamppt.z != int.MinValue)
                {
                    if (i >= 0 && stampgrayvals.Count > i)
                    {
                        // Adds gray/255 of the depth in cm: a black pixel (gray 255) with a depth
                        // of 1 m shifts z by 100 cm; gray is taken from the red channel only.
                        stamppt.z += 100.0 * stampgrayvals[i] * depthofblack / 255;
                    }

                    stampoutput.Add(stamppt * 0.01);
                }
            }

            // Writes one XYZ file in metres per image, named after its label, into a fixed temp
            // folder.
            EUtil.saveAsXyz(stampoutput, "c:\\temp\\" + this.GetLabel() + ".xyz", 1.0, 1.0);
            GlobalSingleton.MF_Invoke(() => this.onBurnEnd(null, null));
        }

        /// <summary>
        /// Counts finished stamps in Temp. Only when the count reaches the total set in
        /// onMakeStampAsXyz is the summary shown, and choosing its second button opens the folder.
        /// </summary>
        private void onBurnEnd(string error, string ignore)
        {
            int stampsCnt = Alvetro.Common.Utils.Temp.getInt("stampsCnt", 0);
            stampsCnt++;
            Alvetro.Common.Utils.Temp.setInt("stampsCnt", stampsCnt);
            int stampsTot = Alvetro.Common.Utils.Temp.getInt("stampsTot", -1);

            if (stampsCnt == stampsTot)
            {
                if (EMessageBox.Show(stampsCnt + " stamp(s) created", "Make Stamp as XYZ", "Great|Open Containing Folder{folder}") != 0)
                {
                    EUtil.OpenFolder("c:\\temp");
                }
            }
        }

        /// <summary>
        /// The dialog is prefilled from the current bounding-box centre (cm to m), the negated
        /// rotation, and an eye altitude derived from width_m by a fixed ratio. The inverse ratio
        /// turns the entered altitude back into a width, so accepting unchanged values keeps the
        /// width.
        /// </summary>
        private void onPositionFromGoogleEarth()
        {
            GEViewInfo vi = new GEViewInfo();
            EVector3D boxcenter = this.GetBoundingBox().Center;
            vi.e = boxcenter.x * 0.01;
            vi.n = boxcenter.y * 0.01;
            vi.rotation = -this.rotation;
            vi.eyeAltitude = this.width_m * 3920 / 4538;
            AutoForm af = new AutoForm(vi, "Position From Google Earth", 300, false, null, null, 600);
            if (!af.ShowDialog(GlobalSingleton.MF))
            {
                return;
            }

            double geWidth_m = vi.eyeAltitude * 4538 / 3920;
            // Height keeps the image's current metre aspect rather than the pixel aspect.
            double geHeight_m = geWidth_m * (this.height_m / this.width_m);

            EVector3D p = new EVector3D(vi.e, vi.n, 0);
            EVector3D x = new EVector3D(geWidth_m * 0.5, 0, 0);
            EVector3D y = new EVector3D(0, -geHeight_m * 0.5, 0);
            x = x.rotate(vi.rotation, new EVector3D(0, 0, 1));
            y = y.rotate(vi.rotation, new EVector3D(0, 0, 1));
            // The entered point is the image centre; stepping back half the width along X and half
            // the height along the downward Y gives the top-left origin.
            EVector3D targetp = p - x - y;
            this.e0_m = targetp.x;
            this.n0_m = targetp.y;
            this.rotation = -vi.rotation;
            // Example: a width of 1000 m over bmw = 2000 gives 0.5 m pixels.
            this.pixelSizeX_m = geWidth_m / this.bmw;
            this.pixelSizeY_m = geHeight_m / this.bmh;

            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// px and py are single-pixel step vectors. e0/n0 mark the centre of the top-left pixel, so
        /// the first corner is half a pixel back along both. The four corners span bmw by bmh
        /// pixels at z = depth_m, and the box is returned in cm. Example at rotation 0 with 1 m
        /// pixels, origin (0, 0) and 100x50 px: x runs from -0.5 to 99.5 and y from 0.5 to -49.5,
        /// before scaling by 100.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EVector3D px = new EVector3D(this.pixelSizeX_m, 0, 0);
            EVector3D py = new EVector3D(0, -this.pixelSizeY_m, 0);
            px = px.rotate(this.rotation, new EVector3D(0, 0, -1));
            py = py.rotate(this.rotation, new EVector3D(0, 0, -1));

            EVector3D p0 = new EVector3D(this.e0_m, this.n0_m, 0) - px * 0.5 - py * 0.5;
            EVector3D p1 = p0 + px * this.bmw;
            EVector3D p2 = p1 + py * this.bmh;
            EVector3D p3 = p0 + py * this.bmh;
            EBoundingBox bb = new EBoundingBox();
            bb.Add(p0);
            bb.Add(p1);
            bb.Add(p2);
            bb.Add(p3);
            bb.zmin = this.depth_m;
            bb.zmax = this.depth_m;
            bb.Scale(100);
            return bb;
        }

        /// <summary>
        /// Tries the sources in a fixed order and stops at the first non-null result. All six
        /// values pass through the unit scheme's XY conversion into metres, and the return is false
        /// only when the default reference is used.
        /// </summary>
        public static bool readWorldReference(string fn, out double xx, out double xy, out double yx, out double yy, out double e0, out double n0, UnitScheme us = null)
        {
            us = us ?? GlobalUnitScheme.instance;
            bool success = true;
            // Drone photos may have fields like
            // GPS Position: 69 deg 15' 22.78" N, 49 deg 37' 5.24" W
            // Yaw: 171.6073
            // hence, try to find the world reference.

            double[] wr = null;
            if (wr == null)
            {
                wr = Geometry.tryGetWorldReferenceFromWorldFile(fn);
            }

            if (wr == null)
            {
                wr = tryGetWorldReferenceExtractFromHeader(fn);
            }

            if (wr == null)
            {
                wr = tryReadFromEXIF(fn);
            }

            if (wr == null)
            {
                wr = tryGetWorldReferenceExtractFromHeaderGDAL(fn);
            }

            if (wr == null)
            {
                wr = getDefaultWorldReference();
                success = false;
            }

            xx = us.GetXYValueInMeter(wr[0]);
            xy = us.GetXYValueInMeter(wr[1]);
            yx = us.GetXYValueInMeter(wr[2]);
            yy = us.GetXYValueInMeter(wr[3]);
            e0 = us.GetXYValueInMeter(wr[4]);
            n0 = us.GetXYValueInMeter(wr[5]);

            return success;
        }

        /// <summary>
        /// Runs exiftool from the install folder on the file and reads its whole standard output
        /// before waiting for exit. The lines are split into a key/value table, and the three tag
        /// readers are tried in turn; any exception is logged and gives null.
        /// </summary>
        static double[] tryReadFromEXIF(string fn)
        {
            try
            {
                string exifexe = EUtil.GetInstallFolder() + "\\exiftool\\exiftool.exe";

                EProcess p = new EProcess();
                p.StartInfo.FileName = exifexe;
                p.StartInfo.Arguments = "\"" + fn + "\"";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();

                Dictionary<string, string> keyvals = getKeyVals(output.Split('\n'));

                double[] worldfile = null;
                if (worldfile == null)
                {
                    worldfile = worldFileFromLarsStangeDronePicturesGreenland(keyvals);
                }

                if (worldfile == null)
                {
                    worldfile = worldFileFromCathx(keyvals);
                }

                if (worldfile == null)
                {
                    worldfile = worldFileFromCathx_morten_andersen(keyvals);
                }

                return worldfile;
            }
            catch (Exception x)
            {
                GlobalSingleton.LogError("78457612 Could not load georeferencing from exif. " + x.Message);
            }

            return null;
        }

        /// <summary>
        /// Needs both "GPS Latitude" and "GPS Longitude" in degrees-minutes-seconds form; "&amp;"
        /// evaluates both lookups. With a fixed pixel size of 1 mm and rotation 0, the GPS point
        /// becomes the origin directly, with no centring.
        /// </summary>
        private static double[] worldFileFromCathx_morten_andersen(Dictionary<string, string> keyvals)
        {
            bool os = true; // obtain success
            string slat, slon;
            if (!(os & keyvals.TryGetValue("GPS Latitude", out slat) & keyvals.TryGetValue("GPS Longitude", out slon)))
            {
                return null;
            }

            double lat_deg = LocalGeometry.parseDegreesMinutesSeconds_deg(slat);
            double lon_deg = LocalGeometry.parseDegreesMinutesSeconds_deg(slon);

            if (double.IsNaN(lat_deg) || double.IsNaN(lon_deg))
            {
                return null;
            }

            var en_m  = GlobalSingleton.DataModel.GetGeodesy().WGS84LonLat2EN_m(new EVector2D(lon_deg, lat_deg));
            double pixelSizeX_m = 1d / 1000;
            double rot_deg = 0d;
            EVector2D v0 = new EVector2D(pixelSizeX_m, 0.0);
            v0.rotateDEG(-rot_deg);
            EVector2D v1 = v0.hat();
            EVector2D o = en_m;
            double[] res = new double[6];
            res[0] = v0.x;
            res[1] = v0.y;
            res[2] = v1.x;
            res[3] = v1.y;
            res[4] = o.x;
            res[5] = o.y;
            return res;
        }

        /// <summary>
        /// Reads long, lat, yaw and altitude from attribute-style text in the "Comment" tag and the
        /// image size from the EXIF table. The origin is placed so that the GPS position is the
        /// image centre. Any missing or unparsable value ends in the empty catch and gives null.
        /// </summary>
        static double[] worldFileFromCathx(Dictionary<string, string> keyvals)
        {
            try
            {
                string xml;
                if (!keyvals.TryGetValue("Comment", out xml))
                {
                    return null;
                }

                double lon_deg = getValue("long", xml);
                double lat_deg = getValue("lat", xml);
                double yaw = getValue("yaw", xml);
                double altitude = getValue("altitude", xml);
                double w = getValue("Image Width", keyvals);
                double h = getValue("Image Height", keyvals);
                var en_m  = GlobalSingleton.DataModel.GetGeodesy().WGS84LonLat2EN_m(new EVector2D(lon_deg,lat_deg));
                // get the esimated length per pixel
                // This formula provided by cathx gives the pixel width in meters
                double width_m = altitude * 0.00018;
                EVector2D v0 = new EVector2D(width_m, 0.0);
                v0.rotateDEG(-yaw);
                EVector2D v1 = v0.hat();
                EVector2D o = en_m - (v0 * (w * 0.5)) + (v1 * (h * 0.5));
                return new double[] { v0.x, v0.y, v1.x, v1.y, o.x, o.y };
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Parses the value of name="..." in invariant culture; for example, yaw="12.5" yields
        /// 12.5.
        /// </summary>
        private static double getValue(string name, string xml)
        {
            string group = name + "=\"";
            int pos = xml.IndexOf(group);
            if (pos >= 0)
            {
                pos += group.Length;
            }

            int posend = xml.IndexOf("\"", pos);
            return double.Parse(xml.Substring(pos, posend - pos), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Ground width is 2 * altitude * tan(fov / 2): a 90 degree field of view at 100 m gives
        /// 200 m, and over 4000 px that is a 0.05 m cell. The origin is shifted from the centre
        /// position by half the image along each axis. A missing tag becomes NaN, which the final
        /// check turns into null.
        /// </summary>
        private static double[] worldFileFromLarsStangeDronePicturesGreenland(Dictionary<string, string> keyvals)
        {
            EVector2D p = getPosition(keyvals);
            if (p == null )
            {
                return null;
            }

            double w = getValue("Image Width", keyvals);
            double h = getValue("Image Height", keyvals);
            double rot = getValue("Yaw", keyvals);
            double altitude = getValue("GPS Altitude", keyvals);
            double fov = getValue("Field Of View", keyvals);
            double width_m = Math.Tan((fov * 0.5) * Math.PI / 180) * altitude * 2;
            GlobalSingleton.LogMessage("Position = " + p);
            GlobalSingleton.LogMessage("Heading = " + rot);
            double cellsize = width_m / w;
            EVector2D v0 = new EVector2D(cellsize, 0.0);
            v0.rotateDEG(-rot);
            EVector2D v1 = v0.hat();
            EVector2D o = p - (v0 * (w * 0.5)) + (v1 * (h * 0.5));
            double[] res = new double[] { v0.x, v0.y, v1.x, v1.y, o.x, o.y };
            if (new EMatrix(6, 1, res).hasNaN())
            {
                return null;
            }

            return res;
        }

        /// <summary>
        /// Returns NaN when the key is missing or unparsable, so callers can let NaN spread and
        /// check once at the end.
        /// </summary>
        private static double getValue(string key, Dictionary<string, string> exif_table)
        {
            double r = double.NaN;
            string val_s;
            if (!exif_table.TryGetValue(key, out val_s))
            {
                return r;
            }

            double val_d = 0;
            if (!EUtil.Parse(val_s, ref val_d, 1.0))
            {
                return r;
            }

            return val_d;
        }

        /// <summary>
        /// reads the line under the text GPS Position
        /// It reads the two sixes: "69 deg 15' 22.78" N, 49 deg 37' 5.24" W"
        /// </summary>
        /// <param name="exif_table">
        /// A dictionary of named attributes.
        /// </param>
        /// <returns>
        /// The position as easting, northing in meters.
        /// </returns>
        public static EVector2D getPosition(Dictionary<string, string> exif_table)
        {
            string gpsPosition;
            if (!exif_table.TryGetValue("GPS Position", out gpsPosition))
            {
                return null;
            }

            GlobalSingleton.LogMessage(gpsPosition);
            // The first three numbers are latitude degrees, minutes and seconds and the last three
            // are longitude; the hemisphere is inferred only from a W or S anywhere in the text.
            List<double> numbers = extractNumbers(gpsPosition);
            if (numbers.Count != 6)
            {
                return null;
            }

            var geodesy = GlobalSingleton.DataModel.GetGeodesy();
            double lat = Geometry.toDegrees(numbers[0], numbers[1], numbers[2]);
            double lon = Geometry.toDegrees(numbers[3], numbers[4], numbers[5]);
            if (gpsPosition.Contains("W"))
            {
                lon *= -1;
            }

            if (gpsPosition.Contains("S"))
            {
                lat *= -1;
            }

            EVector2D wgs84 = new EVector2D(lon, lat);
            EVector2D p = geodesy.WGS84LonLat2EN_m(wgs84);
            return p;
        }

        /// <summary>
        /// Keeps runs of digits, '.' and '-' and separates runs with a single space; for example,
        /// "69 deg 15' 22.78\" N" becomes "69 15 22.78 " before the line is parsed into numbers.
        /// </summary>
        private static List<double> extractNumbers(string g)
        {
            StringBuilder digits = new StringBuilder();
            bool needSpace = false;
            foreach (var c in g)
            {
                if (isDigit(c))
                {
                    digits.Append(c);
                    needSpace = true;
                    continue;
                }

                if (needSpace)
                {
                    digits.Append(' ');
                }

                needSpace = false;
            }            

            return Geometry.parseLine(digits.ToString());
        }

        /// <summary>
        /// Returns true if the character represent a digit or decimal point or minus.
        /// </summary>
        /// <param name="c">
        /// The character to test
        /// </param>
        /// <returns>
        /// True if digit, decimal point or minus.
        /// </returns>
        public static bool isDigit(char c)
        {
            return ('0' <= c && c <= '9') || c == '.' || c == '-';
        }

        /// <summary>
        /// Splits each line at its first colon only, so values such as times keep their own colons.
        /// Lines without a colon, or starting with one, are skipped, and a repeated key keeps its
        /// last value.
        /// </summary>
        private static Dictionary<string, string> getKeyVals(string[] lines)
        {
            Dictionary<string, string> v = new Dictionary<string, string>();
            foreach (var line in lines)
            {
                int p = line.IndexOf(':');
                if (p <= 0)
                {
                    continue;
                }

                string group = line.Substring(0, p).Trim();
                string value = line.Substring( p + 1 ).Trim();

                v[group] = value;
            }

            return v;
        }

        /// <summary>
        /// One unit per pixel with Y pointing down, and the origin at the camera target in metres;
        /// readWorldReference still passes these values through the unit scheme.
        /// </summary>
        static double[] getDefaultWorldReference()
        {
            double[] worldreference = new double[6];
            EVector3D origo = GlobalSingleton.getTargetENZ_m(new EVector3D(0, 0, 0));
            worldreference[0] = 1;
            worldreference[1] = 0;
            worldreference[2] = 0;
            worldreference[3] = -1;
            worldreference[4] = origo.x;
            worldreference[5] = origo.y;
            return worldreference;
        }

        /// <summary>
        /// Returns null for a default transform, so the caller falls through to the default
        /// reference. Otherwise terms 1, 2, 4 and 5 of the transform fill the axis entries and
        /// terms 0 and 3 the origin; any exception is logged and gives null.
        /// </summary>
        private static double[] tryGetWorldReferenceExtractFromHeaderGDAL(string tiffn)
        {
            double[] worldreference = new double[6];
            try
            {
                RasterFacade rf = new RasterFacade(tiffn, false);
                if (rf.RasterGeoPositionTransformIsDefault())
                {
                    return null;
                }

                double[] transform = rf.RasterGeoPositionTransform;
                worldreference[0] = transform[1];
                worldreference[1] = transform[2];
                worldreference[2] = transform[4];
                worldreference[3] = transform[5];
                worldreference[4] = transform[0];
                worldreference[5] = transform[3];
            }
            catch (Exception x)
            {
                ECrashLog.sLogMessage("Unable to extract geo transform from file: " + tiffn + ". " + x.Message);
                worldreference = null;
            }

            return worldreference;
        }

        /// <summary>
        /// First tries the image reader's pixel-to-geo matrix. If that fails, only .tif/.tiff files
        /// are read with the GeoTIFF reader, whose origin and axes are in lon/lat and are turned
        /// into metre axis vectors as differences of projected points. Both paths then move the
        /// origin to the pixel centre.
        /// </summary>
        private static double[] tryGetWorldReferenceExtractFromHeader(string tiffn)
        {
            try
            {
                ImageReader tr = new tiffImageReader(tiffn);
                tr.readWorldCoordinates(tiffn);
                EMatrix3D m = tr.image_pxl_ToGeo_m;
                return convert_from_tiff_definition_to_worldfile_definition(new double[] { m.data[0], m.data[3], m.data[1], m.data[4], m.data[2], m.data[5] });
            }
            catch (Exception)
            {
            }

            try
            {
                if (tiffn == null)
                {
                    return null;
                }

                string lown = tiffn.ToLower();
                if (!lown.EndsWith(".tif") && !lown.EndsWith(".tiff"))
                {
                    return null;
                }

                GeoTiffReader gtr = new GeoTiffReader(new FileStream(tiffn, FileMode.Open, FileAccess.Read));
                if (gtr.transformMatrix == null)
                {
                    return null;
                }

                EVector3D x_m = new EVector3D(gtr.transformMatrix[0], gtr.transformMatrix[4], gtr.transformMatrix[8]);
                EVector3D y_m = new EVector3D(gtr.transformMatrix[1], gtr.transformMatrix[5], gtr.transformMatrix[9]);

                EVector3D origo_lonlat = new EVector3D(gtr.transformMatrix[3], gtr.transformMatrix[7], gtr.transformMatrix[11]);
                var geodesy = GlobalSingleton.DataModel.GetGeodesy();
                if (geodesy == null)
                {
                    return null;
                }

                // Projecting the origin and origin plus each axis, then subtracting, gives
                // per-pixel step vectors in metres at the image origin.
                var lon0 = geodesy.LonLat2EN_m(origo_lonlat);
                var lon1 = geodesy.LonLat2EN_m(origo_lonlat + x_m);
                var lon2 = geodesy.LonLat2EN_m(origo_lonlat + y_m);
                var lonx = lon1 - lon0;
                var lony = lon2 - lon0;
                return convert_from_tiff_definition_to_worldfile_definition(new double[] { lonx.x, lonx.y, lony.x, lony.y, lon0.x, lon0.y });
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// The tiff world reference definition is as follows
        /// x.x 
        /// x.y
        /// 0
        /// 0
        /// y.x
        /// y.y
        /// 0
        /// 0
        /// origo.x
        /// origo.y
        /// originz ( often missing or ignored)
        /// whereas the worldfile reference definition is
        /// xx
        /// xy
        /// yx
        /// yy
        /// originx at the center of the top left pixel
        /// originy at the center of the top left pixel
        /// </summary>
        /// <param name="a">
        /// The tiff world definition array.
        /// </param>
        /// <returns>
        /// The worldfile definition
        /// </returns>
        public static double[] convert_from_tiff_definition_to_worldfile_definition(double[] a)
        {
            double[] rv = new double[6];
            EVector2D lon_x = new EVector2D(a[0], a[1]);
            EVector2D lon_y = new EVector2D(a[2], a[3]);
            EVector2D worldfileOrigo = new EVector2D(a[4], a[5]) + (lon_x * 0.5) + (lon_y * 0.5);
            rv[0] = lon_x.x;
            rv[1] = lon_x.y;
            rv[2] = lon_y.x;
            rv[3] = lon_y.y;
            rv[4] = worldfileOrigo.x;
            rv[5] = worldfileOrigo.y;
            return rv;
        }

        /// <summary>
        /// Each grid entry names a member of this class as a string, so renaming a field or
        /// property such as "FILTERING" or "width_m" breaks its binding.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Image");
            dgc.addDoubleWithZUnit("Draw Depth", "depth_m", 1, "Image is drawn at this z");
            dgc.addDouble("Opacity", "opacity_pct", "%", 1, "Opacity of the image in percent. 0=Totally Transparent, 100=opaque (not transparant).");
            dgc.addBool("Draw Border", "drawBorder", "Draws a border around the edges of the image.");
            dgc.addBool("Filtering", "FILTERING", "Interpolate pixels through the image.");
            dgc.addCategory("World Referencing");
            dgc.addDouble("Rotation", "rotation", "deg", 1, "Image rotation angle");
            dgc.addDoubleWithXYUnit("Pixel Size X", "pixelSizeX_m", 1, "Size of one image pixel, in X direction. Width of each pixel.");
            dgc.addDoubleWithXYUnit("Pixel Size Y", "pixelSizeY_m", 1, "Size of one image pixel, in Y direction. Height of each pixel.");
            dgc.addDoubleWithXYUnit("Location E", "e0_m", 1, "X Coordinate of upper left corner of the image.");
            dgc.addDoubleWithXYUnit("Location N", "n0_m", 1, "Y Coordinate of upper left corner of the image.");
            dgc.addDoubleWithXYUnit("Image width", "width_m", 1, "");
            dgc.addDoubleWithXYUnit("Image height", "height_m", 1, "");
        }

        /// <summary>
        /// Exposes ds.filtering under a member name the grid can bind to.
        /// </summary>
        private bool FILTERING
        {
            get
            {
                return this.ds.filtering;
            }

            set
            {
                this.ds.filtering = value;
            }
        }

        #region Serialization methods
        /// <summary>
        /// Only display settings are serialized here; position, rotation and pixel size come from
        /// the world file written on save and read again in Load.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref this.depth_m, "Depth", 0);
            ser.SerializeDouble(ref this.opacity_pct, "Opacity", 100);
            ser.SerializeBool(ref this.ds.filtering, "Filtering", true);
        }

        /// <summary>
        /// Writes the world file next to the source image from the bounding-box centre in metres,
        /// the rotation, the X pixel size times 100 and the pixel dimensions, and returns the
        /// writer's result.
        /// </summary>
        public bool onSaveWorldFile()
        {
            WorldFileWriter wfw = new WorldFileWriter();
            EVector2D worldfile_origo = new EVector2D(this.GetBoundingBox().Center * 0.01);
            return wfw.writeWorldFile(this.selFileInfo.filepath, worldfile_origo, this.rotation, this.pixelSizeX_m * 100, this.bmw, this.bmh);
        }
        #endregion

        /// <summary>
        /// Gives the folder in which the image is saved.
        /// </summary>
        /// <returns>
        /// The folder where the file shall be saved.
        /// </returns>
        protected override string GetSaveFolderName()
        {
            return ImagesManager.savefolder;
        }

        /// <summary>
        /// Uses the source file's extension, or null when no path is set.
        /// </summary>
        public override string GetFileExtension()
        {
            string fn = this.selFileInfo.filepath;
            if (fn == null)
            {
                return null;
            }

            return Path.GetExtension(fn);
        }

        protected override void Save()
        {

        }

        /// <summary>
        /// The non-short-circuit "&amp;" runs both the base save and the world-file write even when
        /// one fails; the result is true only if both succeed.
        /// </summary>
        protected override bool DoFileSave(string absolutePath)
        {
            bool res = true;
            return res & base.DoFileSave(absolutePath) & this.onSaveWorldFile();
        }

        /// <summary>
        /// Maps the percentage to a byte and clamps it to 0..255; 50% gives 127.5, which truncates
        /// to 127.
        /// </summary>
        private Byte getAlpha()
        {
            double v = this.opacity_pct * 255.0 / 100;
            if (v < 0)
            {
                v = 0;
            }

            if (v > 255)
            {
                v = 255;
            }

            return (Byte)v;
        }

        /// <summary>
        /// The image is drawn only in the transparent pass, because opacity blending needs it; the
        /// pin markers are drawn after the tiles so they stay visible on top.
        /// </summary>
        public override void DrawTransparentGL(GLParameters Glp)
        {
            this.draw3d( Glp);  
            this.drawSnapPoints( Glp);
        }

        public override void DrawGL(GLParameters Glp)
        {
        }

        /// <summary>
        /// Limits the manipulator to its Z transform tools; it then drives the image through
        /// ApplyRotation, ApplyTransformation and GetManipulatorPosition.
        /// </summary>
        private void onMoveAndRotate()
        {
            this.manipulator = new Manipulator(this, true);
            this.manipulator.EnableTools(Manipulator.TransformType.Z);
            this.manipulator.Enable();
        }

        /// <summary>
        /// Losing selection disables the manipulator and drops it, so its handles vanish from
        /// collectMouseTouch.
        /// </summary>
        public override void SetSelected(bool bSelected)
        {
            if (!bSelected && this.manipulator != null)
            {
                this.manipulator.Disable();
                this.manipulator = null;
            }
        }

        /// <summary>
        /// Rotates the origin about the bounding-box centre (cm to m) around -Z, the same axis
        /// GetBoundingBox uses, and adds the angle, so the image turns in place about its centre.
        /// </summary>
        public void ApplyRotation(double angle, Manipulator.Axis axis)
        {
            EVector3D p0 = new EVector3D(this.e0_m, this.n0_m, 0);
            EVector3D boxcenter = this.GetBoundingBox().Center * 0.01;
            p0 = (p0 - boxcenter).rotate(angle, new EVector3D(0, 0, -1)) + boxcenter;
            this.e0_m = p0.x;
            this.n0_m = p0.y;
            this.rotation += angle;
            this.Refresh();
        }

        /// <summary>
        /// Translation arrives in cm; x and y move the origin, and z moves the draw depth.
        /// </summary>
        public void ApplyTransformation(EVector3D translation)
        {
            this.e0_m += translation.x * 0.01;
            this.n0_m += translation.y * 0.01;
            this.depth_m += translation.z * 0.01;
        }

        /// <summary>
        /// Box centre in cm, which also serves as the rotation pivot.
        /// </summary>
        public EVector3D GetManipulatorPosition()
        {
            return this.GetBoundingBox().Center;
        }

        /// <summary>
        /// Manipulator handles are added after the base entries, so they can be hit while the tool
        /// is active.
        /// </summary>
        public override void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
        {
            base.collectMouseTouch(glp, v);
            if (this.manipulator != null)
            {
                this.manipulator.collectMouseTouch(glp, v);
            }            
        }
    }
}
