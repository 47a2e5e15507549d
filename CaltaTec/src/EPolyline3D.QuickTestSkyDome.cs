/*
 * Two separate parts share this file. The first is a set of static self-checks on EPolyline3D:
 * each builds a small polyline, queries it and returns a bool, and combines its checks with
 * non-short-circuit & so every condition is evaluated. The second is ESkyDome. Its constructor
 * reads a heading and horizon angle from a text file next to the executable, and writes a default
 * file if reading fails. On the first Render it loads a png into a power-of-two GL texture, clears
 * the screen with a colour averaged from one image row, and records the dome mesh into a play list
 * once. Every later frame replays that list under the camera rotation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using IO = System.IO;

namespace CaltaTec
{
    public class EPolyline3DQuickTest
    {
        /// <summary>
        /// A two-point polyline cut by a plane through its first vertex, with the normal along the
        /// segment, must yield exactly one hit within 1e-6 of that vertex.
        /// </summary>
        public static bool PlaneIntersections_FirstPoint_OneIntersection()
        {
            List<EVector3D> points = new List<EVector3D>();
            points.Add(new EVector3D(0, 0, 0));
            points.Add(new EVector3D(0, 1, 0));

            var pl = new EPolyline3D(points, 0.01);

            var plane = new EPlane(points[0], new EVector3D(0, 1, 0));
            List<EVector3D> intersections = new List<EVector3D>();
            pl.PlaneIntersections(plane, intersections);

            return
                true &
                intersections.Count == 1 &
                intersections[0].Distance(points[0]) < 0.000001;
        }
        public static bool PlaneIntersections_LastPoint_OneIntersection()
        {
            List<EVector3D> points = new List<EVector3D>();
            points.Add(new EVector3D(0, 0, 0));
            points.Add(new EVector3D(0, 1, 0));

            var pl = new EPolyline3D(points, 0.01);

            // Same setup as the first-point case, but the plane passes through the second vertex,
            // so the end of the last segment must be reported once.
            var plane = new EPlane(points[1], new EVector3D(0, 1, 0));
            List<EVector3D> intersections = new List<EVector3D>();
            pl.PlaneIntersections(plane, intersections);

            return
                true &
                intersections.Count == 1 &
                intersections[0].Distance(points[1]) < 0.000001;
        }
        /// <summary>
        /// Runs 360 cases built from the loop index. The plane normal comes from dirXY rather than
        /// from p1 - p0, so each endpoint plane meets the segment at an angle that changes from
        /// case to case.
        /// </summary>
        public static bool PlaneIntersections_RotatingSegment_CheckEndpoints()
        {
            bool ret = true;
            for (int i = 0; i < 360; i++)
            {
                var dirXY = new EVector2D(i);
                var p0 = new EVector3D(500, 0, 0);
                var p1 = new EVector3D(900 + dirXY.x, dirXY.y, 0);
                List<EVector3D> points = new List<EVector3D>();
                points.Add(p0);
                points.Add(p1);

                EPolyline3D pl = new EPolyline3D(points, 0.01);

                // Both endpoints are checked against planes with the same normal, so a case fails
                // if either end is missed or reported twice.
                ret &= checkIntersection( new EPlane(points[0], new EVector3D(dirXY, 0)), points[0], pl);
                ret &= checkIntersection( new EPlane(points[1], new EVector3D(dirXY, 0)), points[1], pl);
            }

            return ret;
        }
        /// <summary>
        /// Fails when the count is anything other than one, or when the single hit lies more than
        /// 1e-7 from the expected point. This tolerance is ten times tighter than in the first two
        /// tests.
        /// </summary>
        private static bool checkIntersection(EPlane plane, EVector3D expectedIntersectionPoint, EPolyline3D polyline)
        {
            List<EVector3D> intersections = new List<EVector3D>();
            polyline.PlaneIntersections(plane, intersections);

            if (intersections.Count != 1)
            {
                return false;
            }

            if (intersections[0].Distance(expectedIntersectionPoint) > 0.0000001)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Builds 100 collinear vertices one unit apart along x at y=900. Each plane with normal
        /// (1,0,0) passes through a vertex, and 98 of those vertices are shared by two adjacent
        /// segments.
        /// </summary>
        public static bool SimpleCheck()
        {
            bool test = true;
            var points = new List<EVector3D>();
            for (int i = 0; i < 100; i++)
            {
                points.Add(new EVector3D(500 + i, 900, 0));
            }
            var pl = new EPolyline3D(points, 0.01);

            foreach (var p in points)
            {
                var plane = new EPlane(p, new EVector3D(1, 0, 0));
                List<EVector3D> intersections = new List<EVector3D>();
                pl.PlaneIntersections(plane, intersections);

                // A shared interior vertex lies on both neighbouring segments, so this count shows
                // that it is not reported twice.
                test &= intersections.Count == 1;
                test &= intersections[0].Distance(p) < 0.0000001;
            }

            return test;

        }
        public EPolyline3DQuickTest() { }

        /// <summary>
        /// Queries the polyline's m_DrawRoot twice with the same point. With 51 both candidates are
        /// expected and with 49 none, so the switch-over lies between those two values.
        /// </summary>
        public static bool aa()
        {
            var pl = new EPolyline3D(
                new List<EVector3D>() { 
                    new EVector3D(5,0,0),
                    new EVector3D(5,1,0) },1);

            bool test = true;
            List<int> collectedCandites = new List<int>();

            // Clearing before each call keeps each count limited to its own query.
            collectedCandites.Clear();
            pl.m_DrawRoot.CollectCandidates(collectedCandites, new EVector3D(400, 50, 0), 51);
            test &= collectedCandites.Count == 2;

            collectedCandites.Clear();
            pl.m_DrawRoot.CollectCandidates(collectedCandites, new EVector3D(400, 50, 0), 49);
            test &= collectedCandites.Count == 0;

            return test;
        }
    }
    public class ESkyDome
    {
        /// <summary>
        /// Elevation angle, in degrees, that the image covers. DrawDomeNow spreads its 32 rings
        /// evenly from 0 to this value; with 90, each ring is 2.8125 degrees apart.
        /// </summary>
        private double m_dDomeImageBottomAngle = 0;
        private double m_dDomeHeading = 0;
        /// <summary>
        /// Texture size in pixels as uploaded, after rounding up to a power of two. DrawDomeNow
        /// uses the height to inset the vertical texture coordinate.
        /// </summary>
        int m_nSkyW_px;
        int m_nSkyH_px;
        private string m_sTextureFilepath;
        /// <summary>
        /// Grey 100,100,100 until LoadTexture replaces it with the average of one texture row.
        /// Render clears the screen with it, so any pixels the dome does not cover show this
        /// colour.
        /// </summary>
        private byte[] m_cSkyBackgroundColor;

        public byte[] SkyBackgroundColor { get => m_cSkyBackgroundColor; }

        public eGl.GlTextureMap m_nTextureName = new eGl.GlTextureMap();
        /// <summary>
        /// Holds the dome geometry. It is recorded on the first textured Render and only replayed
        /// after that.
        /// </summary>
        GLPlayList m_nDomeList = new GLPlayList();

        public ESkyDome()
        {
            // The image path is the executable's folder plus dome2.png; its settings file is the
            // same path with a txt extension.
            string texturePath = IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            texturePath += "\\dome2.png";

            m_dDomeImageBottomAngle =  90.0f;
            m_dDomeHeading = 170;
            // The out parameters always overwrite both angles, so afterwards they hold either the
            // file's values or the reader's defaults of 0 and 90.
            readDomeInfoFile(IO.Path.ChangeExtension(texturePath, "txt"),
                out m_dDomeHeading,
                out m_dDomeImageBottomAngle);

            m_cSkyBackgroundColor = new byte[3];
            m_cSkyBackgroundColor[0] = 100;
            m_cSkyBackgroundColor[1] = 100;
            m_cSkyBackgroundColor[2] = 100;
            m_sTextureFilepath = texturePath;
        }

        /// <summary>
        /// Reads key=value lines, trimming and lower-casing both sides. Lines that do not split
        /// into exactly two parts are ignored, which also covers the header lines.
        /// </summary>
        private static void readDomeInfoFile(string fn, out double heading, out double bottom)
        {
            heading = 0;
            bottom = 90;

            IO.StreamReader sr = null;
            IO.StreamWriter sw = null;

            try
            {
                sr = new IO.StreamReader(fn);
                // Counts successful assignments, not distinct keys. Reading stops once two values
                // have been accepted, so two valid heading lines would also end the loop.
                int set_veri = 0;

                do
                {
                    var line = sr.ReadLine();
                    // Reaching the end of the file with fewer than two values keeps the defaults
                    // for the missing ones and does not rewrite the file.
                    if (line == null) {break; }

                    var parts = line.Split(new char[] { '=' });
                    if (parts.Length == 2)
                    {
                        string key = parts[0].Trim().ToLower();
                        string val = parts[1].Trim().ToLower();
                        double vald;

                        if (key == "horizon")
                        {
                            // A horizon value is accepted only between 1 and 180 inclusive.
                            // Parsing here and the ToString calls below both use the current
                            // culture, so a rewritten file reads back the same way.
                            if (Double.TryParse(val, out vald) && 1 <= vald && vald <= 180)
                            {
                                bottom = vald;
                                set_veri++;
                            }
                        }
                        if (key == "heading")
                        {
                            if (Double.TryParse(val, out vald))
                            {
                                heading = vald;
                                set_veri++;
                            }
                        }
                    }

                } while (set_veri != 2);

            }
            catch (Exception)
            {
                // Any exception while opening or reading, such as a missing file, leads here. The
                // file is then replaced with a header and the values held at that moment, which
                // may include one already read.
                try
                {
                    sw = new IO.StreamWriter(fn);
                    sw.WriteLine("#-------------------------------------------------------#");
                    sw.WriteLine("# This file holds parameters to map the dome.jpg image  #");
                    sw.WriteLine("# to the sky dome. Search 'Equirectangular' in Google   #");
                    sw.WriteLine("# to find images in the right projection. It may be a   #");
                    sw.WriteLine("# good idea to search for large images only.            #");
                    sw.WriteLine("#-------------------------------------------------------#");
                    sw.WriteLine("horizon=" + bottom.ToString());
                    sw.WriteLine("heading=" + heading.ToString());
                }
                catch (Exception) { }
            }
            // Both readers are closed only after the try and catch, so the writer is flushed and
            // closed after the defaults are written.
            if (sr != null) sr.Close();
            if (sw != null) sw.Close();
        }

        /// <summary>
        /// Builds the GL texture from the image file. If the file cannot be opened, no texture is
        /// generated here, so Render calls this again while isValid stays false.
        /// </summary>
        private void LoadTexture()
        {
            Bitmap bmp = null, bmp2 = null;

            try
            {
                bmp = new Bitmap(m_sTextureFilepath);
            }
            catch (Exception) { }

            if (bmp != null)
            {
                int TextureMaxsize = eGl.GetTextureMaxSize();

                m_nSkyW_px = 1;
                m_nSkyH_px = 1;

                while (m_nSkyW_px < bmp.Width) m_nSkyW_px *= 2;
                while (m_nSkyH_px < bmp.Height) m_nSkyH_px *= 2;

                if (m_nSkyW_px > TextureMaxsize) m_nSkyW_px = TextureMaxsize;
                if (m_nSkyH_px > TextureMaxsize) m_nSkyH_px = TextureMaxsize;

                if (0 < m_nSkyW_px && 0 < m_nSkyH_px)
                {
                    try
                    {
                        // Scales the image to the power-of-two size, which may stretch it
                        // unevenly.
                        bmp2 = new Bitmap(bmp, m_nSkyW_px, m_nSkyH_px);
                    }
                    catch (Exception) { return; }
                }
            }

            if (bmp2 != null)
            {
                m_nSkyW_px = bmp2.Width;
                m_nSkyH_px = bmp2.Height;

                // Rotate180FlipX amounts to a vertical mirror. The bottom image row therefore
                // becomes row 0, which is the first row GL receives, at texture coordinate v = 0.
                bmp2.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp2.Width, bmp2.Height);

                // The bits stay locked until after TexImage2D, so Scan0 points at valid pixel data
                // while it is copied.
                System.Drawing.Imaging.BitmapData bmp2_data = bmp2.LockBits(rect,
                    System.Drawing.Imaging.ImageLockMode.ReadOnly,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                m_nTextureName.genTexture();
                eGl.BindTexture2D(m_nTextureName.ID);
                // Repeat wrapping lets the horizontal coordinate run fully from 0 to 1 around the
                // dome seam.
                eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);
                eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
                eGl.TextureEnvMode_Replace();
                eGl.TexImage2D(m_nSkyW_px, m_nSkyH_px, bmp2_data.Scan0);
                bmp2.UnlockBits(bmp2_data);

                // Averages row 0 after the flip, which is the row sampled at the dome's lower
                // edge. Integer division truncates, so sums of 130,000 red over 1024 pixels give
                // 126.
                int accum_R = 0, accum_G = 0, accum_B = 0;
                for (int i = 0; i < m_nSkyW_px; i++)
                {
                    var c = bmp2.GetPixel(i, 0);
                    accum_R += c.R;
                    accum_G += c.G;
                    accum_B += c.B;
                }

                accum_R /= m_nSkyW_px;
                accum_G /= m_nSkyW_px;
                accum_B /= m_nSkyW_px;

                m_cSkyBackgroundColor[0] = (byte)accum_R;
                m_cSkyBackgroundColor[1] = (byte)accum_G;
                m_cSkyBackgroundColor[2] = (byte)accum_B;

                if (bmp2 != null)
                {
                    bmp2.Dispose();
                }
                if (bmp != null)
                {
                    bmp.Dispose();
                }
            }
        }

        /// <summary>
        /// Renders the sky behind the scene: it loads the texture if needed, clears with the
        /// background colour and draws the dome. An outer attribute push around the whole method
        /// restores the texture state on exit.
        /// </summary>
        public void Render(ECamera cam)
        {
            eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.TextureBit });

            double heading = cam.ZAngle_deg;
            double elevation = cam.XAngle_deg;
            double bank = cam.YAngle_deg;

            if (!m_nTextureName.isValid())
            {
                LoadTexture();
            }
            float r = 0, g = 0, b = 0;

            r = m_cSkyBackgroundColor[0] / 255.0f;
            g = m_cSkyBackgroundColor[1] / 255.0f;
            b = m_cSkyBackgroundColor[2] / 255.0f;

            eGl.Clear(r, g, b, 1f);

            if (m_nTextureName.isValid())
            {
                eGl.PushMatrix();
                eGl.PushAttributes(new eGl.AttributeMask[] {
                        eGl.AttributeMask.CurrentBit,
                        eGl.AttributeMask.EnableBit,
                        eGl.AttributeMask.TextureBit});

                eGl.EnableTexture2D();

                // With the depth test disabled the dome writes no depth, so geometry drawn later
                // is never hidden behind it.
                eGl.DisableDepthTest();
                eGl.TextureEnvMode_Replace();
                eGl.BindTexture2D(m_nTextureName.ID);
                eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
                // Loading identity drops the camera translation, so only rotation applies and the
                // unit-radius dome stays centred on the viewer.
                eGl.LoadIdentity();
                // Bank is applied about z, then elevation about x, then heading about y. The 90
                // degree offsets align the dome's up axis, y, with the camera frame.
                eGl.Rotate(-(bank) + 90, 0, 0, 1);
                eGl.Rotate(-(elevation) + 90, 1, 0, 0);
                eGl.Rotate(heading, 0, 1, 0);

                // Recording happens once, with the heading, horizon and texture height current at
                // that time.
                if (!m_nDomeList.isRecorded())
                {
                    m_nDomeList.beginRecord();

                    DrawDomeNow(m_dDomeHeading, m_dDomeImageBottomAngle, m_nSkyH_px);

                    m_nDomeList.endRecord();
                }
                
                //work-around to place the dome here even if a near clipping plane is active
                double fovy_deg;
                double fovx_deg;
                cam.GetFov(out fovx_deg, out fovy_deg);
                float mSizeX = cam.m_nWindowSizeX_px;
                float mSizeY = cam.m_nWindowSizeY_px;
                // Saves the projection and replaces it with a perspective of near 0.001 and far
                // 100000. The dome's vertices lie one unit out, so they fall inside that range.
                double[] projBak = eGl.GetModelProjectionMatrix();
                eGl.MatrixModeProjection();
                eGl.LoadIdentity();
                eGl.Perspective((float)fovy_deg, mSizeX / mSizeY, 0.001f, 100000.0f);
                eGl.MatrixModeModelView();
                m_nDomeList.play();
                // Restores the saved projection so the scene's own clipping planes apply again
                // after the dome is drawn.
                eGl.MatrixModeProjection();
                eGl.LoadIdentity();
                eGl.LoadMatrix(projBak);
                eGl.MatrixModeModelView();

                // The pops mirror the pushes in reverse order: inner attributes, then the matrix.
                // The outer attributes are popped last, below.
                eGl.PopAttributes();
                eGl.PopMatrix();
            }
            eGl.PopAttributes();
        }

        /// <summary>
        /// Builds a 33 by 65 grid of 2145 unit-sphere points. Each ring's y is the cosine of its
        /// elevation and its horizontal radius is the sine. Column 64 repeats column 0's direction,
        /// 360 degrees on, so the last quad can use texture coordinate 1 without wrapping back to
        /// 0.
        /// </summary>
        private static void DrawDomeNow(double m_dDomeHeading, double m_dDomeImageBottomAngle, int m_nSkyH_px)
        {
            int horizontal_ticks = 64;
            int vertical_ticks = 32;

            int point_stride = horizontal_ticks + 1;
            int num_of_points = (vertical_ticks + 1) * (horizontal_ticks + 1);

            List<EVector3D> dome_points = new List<EVector3D>(num_of_points);
            for (int k = 0; k < num_of_points; k++)
            {
                dome_points.Add(new EVector3D());
            }

            int cidx;

            int j, i;
            for (j = 0, cidx = 0; j <= vertical_ticks; j++)
            {
                EVector2D elevation = new EVector2D(1, 0);
                double elevation_angle_deg = j * m_dDomeImageBottomAngle / vertical_ticks;
                elevation.rotateDEG(elevation_angle_deg);

                for (i = 0; i <= horizontal_ticks; i++, cidx++)
                {
                    EVector2D heading = new EVector2D(elevation.y, 0);
                    double heading_angle_deg = (i) * 360.0 / horizontal_ticks;
                    // m_dDomeHeading shifts where the image's left edge points around the vertical
                    // axis.
                    heading_angle_deg += m_dDomeHeading;
                    heading.rotateDEG(-heading_angle_deg);

                    dome_points[cidx].set(heading.y, elevation.x, heading.x);
                }
            }

            // mp = (H-1)/H; for H = 512 it is 0.998046875. The vertical coordinate then runs from
            // 1 at the first ring down to 1/512 at the lower edge, rather than to 0.
            float mp = (float)(m_nSkyH_px - 1) / (float)m_nSkyH_px;

            cidx = 0;
            eGl.BeginQuads();
            for (j = 0; j < vertical_ticks; j++)
            {
                for (i = 0; i < horizontal_ticks; i++)
                {
                    // cidx is the quad's top-left point. The point one stride ahead is the same
                    // column in the next ring.
                    EVector3D p00 = dome_points[cidx + 0];
                    EVector3D p10 = dome_points[cidx + 1];
                    EVector3D p11 = dome_points[cidx + 1 + point_stride];
                    EVector3D p01 = dome_points[cidx + 0 + point_stride];

                    float t0 = (i + 0) / (float)horizontal_ticks;
                    float t1 = (i + 1) / (float)horizontal_ticks;

                    float u1 = 1 - mp * (j + 0) / (float)vertical_ticks;
                    float u0 = 1 - mp * (j + 1) / (float)vertical_ticks;

                    eGl.TexCoord(t0, u1); eGl.glVertex(p00.x, p00.y, p00.z);
                    eGl.TexCoord(t1, u1); eGl.glVertex(p10.x, p10.y, p10.z);
                    eGl.TexCoord(t1, u0); eGl.glVertex(p11.x, p11.y, p11.z);
                    eGl.TexCoord(t0, u0); eGl.glVertex(p01.x, p01.y, p01.z);

                    cidx += 1;
                }
                // Skips the duplicate last column. For example, after quad i=63, cidx reaches 64
                // and becomes 65, the start of the next ring.
                cidx += 1;
            }
            eGl.End();
        }
    }
}
