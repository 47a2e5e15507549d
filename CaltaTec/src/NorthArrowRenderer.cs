/*
 * Draws a small 3D north indicator into a square viewport at the top left of the window, turned by
 * the camera angles so it follows the view orientation. DrawNorthArrow saves the viewport, both
 * matrix stacks and enable state, sets its own perspective and rotation, and calls one of three
 * style routines. It then restores everything in reverse order. The two textured styles share
 * seven face textures, which are loaded from the install folder on first use and kept in fields.
 * The line style needs no textures and uses only the outline table.
 */
using System;
using System.Drawing;

using Alvetro.Utils;

using static CaltaTec.eGl;

namespace CaltaTec
{
    /// <summary>
    /// Renders camera-independent north arrow in the center-top of the view. 
    /// </summary>
    class NorthArrowRenderer
    {
        /// <summary>
        /// The x,y pairs are half of the arrow outline: the tip (0,1), then (-0.8,-0.4),
        /// (-0.2,-0.4) and the tail corner (-0.5,-1.0). The other half is drawn by negating x.
        /// </summary>
        double[] NorthArrowXY = { 0.0, 1.0, -0.8, -0.4, -0.2, -0.4, -0.5, -1.0 };
        public enum NorthArrowStyle { JetLineStyleArrow = 0, AutoCadBoxAndFloor = 1, ArrowBox = 2 }

        /// <summary>
        /// These stay null until a textured style first draws. Only na_floor is tested, so all
        /// seven are loaded together.
        /// </summary>
        GlTextureMap na_floor, na_s, na_n, na_w, na_e, na_up, na_dn;

        /// <summary>
        /// Renders (camera independent) north arrow in the center-top of the view. 
        /// To be called after prepareModels2D as the viewport is changed within.
        /// </summary>
        public void DrawNorthArrow(int window_x, int window_y, int size_pxl, double xDeg, double yDeg, double zDeg, double zoom)
        {
            // Style is a local set to the line style, so the other two branches run only if this
            // value is changed.
            NorthArrowStyle Style = NorthArrowStyle.JetLineStyleArrow;
            // Viewport is neither a matrix nor part of EnableBit, so it is saved here and set back
            // by hand after the pops.
            int[] viewport = GetViewPort();
            // The modelview matrix is pushed first and the projection second. The end pops them in
            // reverse and leaves modelview mode current, as callers expect.
            PushMatrix(); MatrixModeProjection(); PushMatrix(); // Viewport, nested inside Model

            PushAttributes(AttributeMask.EnableBit);
            // GL window y counts from the bottom, so a lower edge of window_y - size_pxl puts the
            // square against the top. For example, window_y 600 and size 100 cover y 500 to 600 at
            // x 0 to 100.
            Viewport(0, window_y - size_pxl, size_pxl, size_pxl);

            LoadIdentity();
            // The aspect of 1.0 matches the square viewport, so the arrow is not stretched.
            Perspective(60, 1.0f, 1.5f, 20); // near = map, far = camera
            MatrixModeModelView();

            // With depth test off, the arrow draws over whatever the scene left in the depth
            // buffer. The textured styles turn it back on inside their own attribute push.
            DisableDepthTest();
            LoadIdentity();
            // This sets the arrow 5 units in front of the eye, and a positive zoom brings it
            // closer. A zoom above 3.5 puts it nearer than the 1.5 near plane, where it is
            // clipped.
            glTranslate(0, 0, -5 + zoom);
            Scale(2, 2, 2);
            // GL applies these rotations to the vertices last to first. The arrow turns by zDeg
            // about z, then tilts by -xDeg about x, then turns by 90 - yDeg about z.
            Rotate(90 - yDeg, 0, 0, 1);
            Rotate(-xDeg, 1, 0, 0);
            Rotate(zDeg, 0, 0, 1);
            if (Style == NorthArrowStyle.JetLineStyleArrow) drawNorthArrowJetLineStyle();
            if (Style == NorthArrowStyle.AutoCadBoxAndFloor) drawNorthArrowAutoCadBoxAndFloorStyle();
            if (Style == NorthArrowStyle.ArrowBox) drawNorthArrowArrowBoxStyle();
            // This pops the EnableBit pushed above, so depth test returns to the caller's setting.
            PopAttributes();
            PopMatrix(); MatrixModeProjection(); PopMatrix(); MatrixModeModelView(); // Viewport
            Viewport(viewport[0], viewport[1], viewport[2], viewport[3]);
        }
        private void drawNorthArrowJetLineStyle()
        {
            // Line width and colour are changed per pass, so those groups are saved and restored
            // at the end.
            PushAttributes(AttributeMask.CurrentBit, AttributeMask.LineBit);
            for (int j = 0; j < 2; j++) // black and white
            {
                // The wide black pass goes first and the thin white pass over it, which leaves a
                // white line edged in black.
                if (j == 0) { glColor(0, 0, 0); LineWidth(3); }
                else if (j == 1) { glColor(255, 255, 255); LineWidth(1); }

                // The first loop draws the back outline at z -0.1; z is then set to +0.1 for the
                // front outline.
                double z = -0.1;
                for (int i = 0; i < 2; i++) // front and back
                {
                    BeginLineLoop();
                    for (int k = 0; k < NorthArrowXY.Length; k += 2) { glVertex(NorthArrowXY[k], NorthArrowXY[k + 1], z); }
                    // This walks back from k = 6 to 2 with x negated, adding (0.5,-1), (0.2,-0.4)
                    // and (0.8,-0.4). k = 0 is skipped because the mirrored tip is the same point,
                    // so each loop has 7 vertices.
                    for (int k = NorthArrowXY.Length - 2; k > 0; k -= 2) { glVertex(-NorthArrowXY[k], NorthArrowXY[k + 1], z); }
                    z = +0.1; End();
                }
                for (int k = 0; k < NorthArrowXY.Length; k += 2) // sides
                {
                    // Each two-vertex loop is a single segment that joins a front outline vertex
                    // to its back counterpart, on both halves.
                    BeginLineLoop(); glVertex(NorthArrowXY[k], NorthArrowXY[k + 1], +0.1); glVertex(NorthArrowXY[k], NorthArrowXY[k + 1], -0.1); End();
                    BeginLineLoop(); glVertex(-NorthArrowXY[k], NorthArrowXY[k + 1], +0.1); glVertex(-NorthArrowXY[k], NorthArrowXY[k + 1], -0.1); End();
                }
            }
            PopAttributes();
        }

        private void drawNorthArrowAutoCadBoxAndFloorStyle()
        {
            // Texture binding, enables, cull mode and colour all change below, and this push
            // undoes them on return.
            PushAttributes(AttributeMask.TextureBit, AttributeMask.EnableBit, AttributeMask.PolygonBit, AttributeMask.CurrentBit);

            if (na_floor == null) // first time load textures ... 
            {
                String fn = EUtil.GetInstallFolder();
                na_floor = loadTexture(fn + "\\northarrow_floor.png");
                na_s = loadTexture(fn + "\\northarrow_s.png");
                na_n = loadTexture(fn + "\\northarrow_n.png");
                na_e = loadTexture(fn + "\\northarrow_e.png");
                na_w = loadTexture(fn + "\\northarrow_w.png");
                na_up = loadTexture(fn + "\\northarrow_up.png");
                na_dn = loadTexture(fn + "\\northarrow_dn.png");
            }

            // Depth test is re-enabled here so the box faces and floor sort among themselves.
            EnableTexture2D(); EnableDepthTest(); EnableBlend();
            Scale(1.2, 1.2, 1.2);

            double s = 0.35;

            // With front faces culled, only faces turned away from the viewer are drawn, so the
            // far walls of the box show through.
            EnableCullFace(); CullFaceFront();
            glColor(255, 255, 255, 100);
            // The faces follow the axes: south at y = -s, north at y = +s, west at x = -s, east at
            // x = +s, up at z = +s and down at z = -s. Each face is 0.7 wide.
            BindTexture2D(na_s.ID); BeginQuads();
            TexCoord(0, 0); glVertex(-s, -s, +s); TexCoord(1, 0); glVertex(+s, -s, +s); TexCoord(1, 1); glVertex(+s, -s, -s); TexCoord(0, 1); glVertex(-s, -s, -s);
            End();

            BindTexture2D(na_n.ID); BeginQuads();
            TexCoord(0, 0); glVertex(+s, +s, +s); TexCoord(1, 0); glVertex(-s, +s, +s); TexCoord(1, 1); glVertex(-s, +s, -s); TexCoord(0, 1); glVertex(+s, +s, -s);
            End();

            BindTexture2D(na_w.ID); BeginQuads();
            TexCoord(0, 0); glVertex(-s, +s, +s); TexCoord(1, 0); glVertex(-s, -s, +s); TexCoord(1, 1); glVertex(-s, -s, -s); TexCoord(0, 1); glVertex(-s, +s, -s);
            End();
            BindTexture2D(na_e.ID); BeginQuads();
            TexCoord(0, 0); glVertex(+s, -s, +s); TexCoord(1, 0); glVertex(+s, +s, +s); TexCoord(1, 1); glVertex(+s, +s, -s); TexCoord(0, 1); glVertex(+s, -s, -s);
            End();

            BindTexture2D(na_up.ID); BeginQuads();
            TexCoord(0, 0); glVertex(-s, +s, +s); TexCoord(1, 0); glVertex(+s, +s, +s); TexCoord(1, 1); glVertex(+s, -s, +s); TexCoord(0, 1); glVertex(-s, -s, +s);
            End();

            BindTexture2D(na_dn.ID); BeginQuads();
            TexCoord(0, 0); glVertex(+s, +s, -s); TexCoord(1, 0); glVertex(-s, +s, -s); TexCoord(1, 1); glVertex(-s, -s, -s); TexCoord(0, 1); glVertex(+s, -s, -s);
            End();
            // Culling is off for the floor so it shows from above and below.
            DisableCullFace();

            // The floor spans -1 to 1, wider than the ±0.35 box, and lies in the box's bottom
            // plane.
            BindTexture2D(na_floor.ID); BeginQuads();
            TexCoord(0, 0); glVertex(-1, +1, -s); TexCoord(1, 0); glVertex(+1, +1, -s); TexCoord(1, 1); glVertex(+1, -1, -s); TexCoord(0, 1); glVertex(-1, -1, -s);
            End();

            PopAttributes();
        }
        private void drawNorthArrowArrowBoxStyle()
        {
            PushAttributes(AttributeMask.TextureBit, AttributeMask.EnableBit, AttributeMask.PolygonBit, AttributeMask.LineBit, AttributeMask.CurrentBit);

            if (na_floor == null) // first time load textures ... 
            {
                String fn = EUtil.GetInstallFolder();
                na_floor = loadTexture(fn + "\\northarrow_floor.png");
                na_s = loadTexture(fn + "\\northarrow_s.png");
                na_n = loadTexture(fn + "\\northarrow_n.png");
                na_e = loadTexture(fn + "\\northarrow_e.png");
                na_w = loadTexture(fn + "\\northarrow_w.png");
                na_up = loadTexture(fn + "\\northarrow_up.png");
                na_dn = loadTexture(fn + "\\northarrow_dn.png");
            }

            EnableTexture2D(); EnableDepthTest(); EnableBlend();
            Scale(1.2, 1.2, 1.2);
            // Turning 180° about z moves the pointed face, built at -y, to the +y side, so the
            // point ends up on the north side.
            Rotate(180, 0, 0, 1);
            double s = 0.35;

            EnableCullFace(); CullFaceFront();

            glColor(255, 255, 255, 150);

            // Arrow
            BindTexture2D(na_s.ID);
            // e is how far the point sticks out past the box face. Equal to s, it puts the tip at
            // y = -0.7.
            double e = s;
            BeginQuads();
            // The pointed face is two quads that meet at the tip column, (-s,-s) to the tip and
            // the tip to (+s,-s). The texture is split at u 0.5 so each half gets half the image.
            TexCoord(0, 0); glVertex(-s, -s, +s); TexCoord(0.5, 0); glVertex(0 * s, -s - e, +s); TexCoord(0.5, 1); glVertex(0 * s, -s - e, -s); TexCoord(0, 1); glVertex(-s, -s, -s);
            TexCoord(0.5, 0); glVertex(0 * s, -s - e, +s); TexCoord(1, 0); glVertex(+s, -s, +s); TexCoord(1, 1); glVertex(+s, -s, -s); TexCoord(0.5, 1); glVertex(0 * s, -s - e, -s);
            End();
            // Box
            BindTexture2D(na_n.ID); BeginQuads();
            TexCoord(0, 0); glVertex(+s, +s, +s); TexCoord(1, 0); glVertex(-s, +s, +s); TexCoord(1, 1); glVertex(-s, +s, -s); TexCoord(0, 1); glVertex(+s, +s, -s);
            End();

            BindTexture2D(na_w.ID); BeginQuads();
            TexCoord(0, 0); glVertex(-s, +s, +s); TexCoord(1, 0); glVertex(-s, -s, +s); TexCoord(1, 1); glVertex(-s, -s, -s); TexCoord(0, 1); glVertex(-s, +s, -s);
            End();
            BindTexture2D(na_e.ID); BeginQuads();
            TexCoord(0, 0); glVertex(+s, -s, +s); TexCoord(1, 0); glVertex(+s, +s, +s); TexCoord(1, 1); glVertex(+s, +s, -s); TexCoord(0, 1); glVertex(+s, -s, -s);
            End();

            BindTexture2D(na_up.ID); BeginQuads();
            TexCoord(0, 0); glVertex(-s, +s, +s); TexCoord(1, 0); glVertex(+s, +s, +s); TexCoord(1, 1); glVertex(+s, -s, +s); TexCoord(0, 1); glVertex(-s, -s, +s);
            End();

            // Bottom
            BeginTriangles();
            TexCoord(0.1, 0); glVertex(-s, -s + .001, +s);
            TexCoord(0.1, 0.5); glVertex(+s, -s + .001, +s);
            TexCoord(0.1, 1); glVertex(0 * s, -s - e, +s);
            TexCoord(0.1, 1); glVertex(0 * s, -s - e, -s);
            TexCoord(0.1, 0.5); glVertex(+s, -s + .001, -s);
            TexCoord(0.1, 0); glVertex(-s, -s + .001, -s);
            End();
            // ddn moves the bottom face, the second bottom cap and the bottom outline 0.001 below
            // z = -s, so all three share one plane.
            double ddn = -0.001;
            BindTexture2D(na_dn.ID); BeginQuads();
            TexCoord(0, 0); glVertex(+s, +s, -s + ddn); TexCoord(1, 0); glVertex(-s, +s, -s + ddn); TexCoord(1, 1); glVertex(-s, -s, -s + ddn); TexCoord(0, 1); glVertex(+s, -s, -s + ddn);
            End();
            BeginTriangles();
            TexCoord(0.1, 0); glVertex(-s, -s + .001, -s + ddn);
            TexCoord(0.1, 0.5); glVertex(+s, -s + .001, -s + ddn);
            TexCoord(0.1, 1); glVertex(0 * s, -s - e, -s + ddn);
            End();
            DisableCullFace();
            // Black border outline
            DisableTexture2D();
            // Texturing is off for the outline, so it draws in plain black.
            EnableLineSmooth(); LineWidth(1.5f); glColor(0.0, 0.0, 0.0);
            // One loop traces the top outline including the tip, drops at the (-s,+s) corner, and
            // then traces the bottom outline.
            BeginLineLoop();
            glVertex(-s, +s, +s);
            glVertex(+s, +s, +s);
            glVertex(+s, -s, +s);
            glVertex(0 * s, -s - e, +s);
            glVertex(-s, -s, +s);
            glVertex(-s, +s, +s);
            glVertex(-s, +s, -s + ddn);
            glVertex(-s, -s, -s + ddn);
            glVertex(0 * s, -s - e, -s + ddn);
            glVertex(+s, -s, -s + ddn);
            glVertex(+s, +s, -s + ddn);
            glVertex(-s, +s, -s + ddn);
            End();
            // These pairs are the four vertical box edges that join the top and bottom outlines.
            BeginLines();
            glVertex(+s, +s, +s);
            glVertex(+s, +s, -s + ddn);
            glVertex(-s, +s, +s);
            glVertex(-s, +s, -s + ddn);
            glVertex(+s, -s, +s);
            glVertex(+s, -s, -s + ddn);
            glVertex(-s, -s, +s);
            glVertex(-s, -s, -s + ddn);
            End();
            PopAttributes();
        }

        /// <summary>
        /// This reads the file into packed pixels through EUtil, disposes the bitmap, and uploads
        /// the pixels with alpha to a new texture that uses clamp wrap and linear filtering. If the
        /// file is missing or unreadable, Image.FromFile throws and the exception leaves this
        /// method.
        /// </summary>
        private GlTextureMap loadTexture(String fn)
        {
            int width, height;
            int[] pixels;
            using (Bitmap bm = (Bitmap)System.Drawing.Image.FromFile(fn))
            {
                pixels = EUtil.getPixelsFromBitmap(bm, out width, out height);
            }
            GlTextureMap texturename = glGenTextures(); BindTexture2D(texturename.ID);
            eGl.Texture2DWrap(eTextureWrapMode.Clamp);
            Texture2DMinMagFilter(eTextureMinFilter.Linear, eTextureMagFilter.Linear);
            TexImage2DAlpha(width, height, pixels);

            return texturename;
        }
    }
}
