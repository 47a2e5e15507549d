/*
 * Wraps an ImageReader whose pixel-to-metre transform is in the UTM system named by utmStr. The
 * constructor computes the image's UTM and WGS84 bounds and its WGS84 corners. getMercatorBB
 * projects those corners into Web Mercator world pixels at a zoom level, and getMercTiles gives
 * the tile of a pixel box's corner. Pixel values come from the data array, which this class reads
 * but does not fill.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using System.Drawing.Imaging;
using System;
using System.Drawing;

namespace Alvetro.DBIO
{
    public class WebMercatorImage : ImageReader
    {

        public ImageReader img;
        public string utmStr;
        public EBoundingBox bbUTM = new EBoundingBox();
        public EBoundingBox bbWGS84 = new EBoundingBox();
        public EBoundingBox bbMerc = new EBoundingBox();
        public EVector3D coorZeroMerc;
        public EVector3D[] wgsCorners = new EVector3D[4];
        public GeodesyCalculator geo;
        public bool isInMoreUtms;
        public int[][] data;

        public WebMercatorImage(ImageReader img, string utm) 
        {
            this.img = img;
            this.utmStr = utm;
            this.InitCoordinates();
        }

        /// <summary>
        /// Row-major lookup into data; coordinates outside the wrapped image's size return
        /// Int32.MinValue.
        /// </summary>
        public override int this[int x, int y]
        {
            get {
                if (y < 0 || y >= img.height) { return Int32.MinValue; }
                if (x < 0 || x >= img.width) { return Int32.MinValue; }
                return this.data[y][x];
            }
        }

        /// <summary>
        /// Transforms the four image corners, each shifted by half a pixel in x and y, through the
        /// image's pixel-to-metre matrix. The results are added to bbUTM, and their inverse geodesy
        /// conversion gives bbWGS84 and wgsCorners.
        /// </summary>
        public void InitCoordinates() 
        {
            geo = Geodesy.create(utmStr);
            EVector3D[] corners = new EVector3D[4];

            int i = 0;
            corners[i++] = new EVector3D(0, 0, 1);
            corners[i++] = new EVector3D(img.width, 0, 1);
            corners[i++] = new EVector3D(img.width, img.height, 1);
            corners[i++] = new EVector3D(0, img.height, 1);

            foreach (EVector3D corner in corners) 
            {
                corner.x -= 0.5; corner.y -= 0.5;
            }

            int j = 0;
            foreach (EVector3D corner in corners) 
            {
                EVector3D utmPoint = img.image_pxl_ToGeo_m * corner;
                bbUTM.Add(utmPoint);

                EVector3D wgsPoint = geo.ConvertBackward(utmPoint);
                bbWGS84.Add(wgsPoint);
                wgsCorners[j] = wgsPoint;
                j++;
            }
        }
        //bounding box corners in world pixels at a certain level
        public EBoundingBox getMercatorBB(int level) 
        {
            // Levels outside 0..32 return null.
            if (level < 0 || level > 32)
                return null;

            EVector3D pxl = new EVector3D();
            EBoundingBox bbPxl = new EBoundingBox();
            for (int i = 0; i < wgsCorners.Length; i++) 
            {
                pxl = wgsCorners[i];
                // Each corner's y is passed as latitude and x as longitude.
                TileSystem.LatLongToPixelXY(pxl.y, pxl.x, level, out int pixelX, out int pixelY);
                bbPxl.Add(new EVector3D(pixelX, pixelY, 1));
            }

            return bbPxl;
        }

        /// <summary>
        /// Writes data as a 32-bit ARGB bitmap sized by this object's width and height, saving it
        /// as BMP to a fixed folder under the given file name.
        /// </summary>
        public void saveBitmapImage(String fn) 
        {
            Bitmap bitmap = new Bitmap(this.width, this.height, PixelFormat.Format32bppArgb);
            for (int i = 0; i < this.height; i++) 
            {
                for (int j = 0; j < this.width; j++) 
                {
                    Color color = Color.FromArgb(this.data[i][j]);
                    bitmap.SetPixel(j, i, color);
                }
            }
            bitmap.Save("C:\\Users\\surveyor\\Desktop\\Tile Server\\GeoImages\\" + fn, ImageFormat.Bmp);
        }

        public EVector3D getMercTiles(EBoundingBox bb)
        {
            int tileX;
            int tileY;

            // Uses the box's xmin and ymax corner; the returned vector holds the tile x and y with
            // z set to 1.
            TileSystem.PixelXYToTileXY((int)bb.xmin, (int)bb.ymax, out tileX, out tileY);

            return new EVector3D(tileX, tileY, 1);
        }
    }
}
