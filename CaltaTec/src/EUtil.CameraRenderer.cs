/*
 * Draws camera overlays with OpenGL through the eGl wrapper: a dotted view-zone circle, a circle
 * around the mouse ray, and an RGB axis gizmo at the target. Each method pushes the GL attribute
 * groups it changes and pops them on exit, so colour, line style, depth test and lighting settings
 * do not leak into later drawing. The ray circle's vertices are offset by the camera target, so it
 * assumes the current matrix is centred on TargetENZ_cm.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM;
using Alvetro.Common.Utils;
using Alvetro.Common.BasicStructure;
using Alvetro.Utils;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    public class CameraRenderer
    {
	    public static void DrawGL(ECamera cam, GLParameters glp)
	    {
            // Only drawn when the camera follows and its view zone is switched on; otherwise the
            // method does nothing.
            if (cam.isFollowEnabled() && cam.viewZone)
            {
                double boxRadius = cam.getViewBoxRadius_cm();
                // Saving the line and current-colour state lets the stipple and colour below be
                // undone by PopAttributes.
                eGl.PushAttributes(
                     eGl.AttributeMask.LineBit,
                     eGl.AttributeMask.CurrentBit);

                eGl.LineStripple(4, 0xAAAA);
                eGl.glColor(0, 176, 220, 100);

                glp.DrawCircle(boxRadius);

                eGl.PopAttributes();

            }
	    }

	    public static void DrawMouseRayCone(ECamera cam, double dOpening)
	    {
		    // EnableBit is saved so the depth test disabled below is restored by PopAttributes.
		    eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);
		    eGl.PushMatrix();

		    eGl.DisableDepthTest();

		    EVector3D a = new EVector3D(cam.MouseRayDirection);
		    // b and c are cross products taken before normalizing, so both stay perpendicular to
		    // the ray whatever the input lengths; b is zero-length when the ray is parallel to
		    // m_CamY.
		    EVector3D b = a.cross(cam.m_CamY);
		    EVector3D c = a.cross(b);
		    b.normalize(1.0);
		    c.normalize(1.0);
		    a.normalize(1.0);

		    // The circle radius grows with camera distance: a distance of 1000 cm and an opening
		    // of 0.05 give a 50 cm radius.
		    double tr = cam.CameraDistance_cm * dOpening;
		    EVector3D org = cam.MouseRaySource + cam.m_MouseRayDirection * cam.CameraDistance_cm;
		    eGl.BeginLineLoop();
		    int n = 64;
		    double d = 2 * System.Math.PI / n;
		    // Draws 64 points spaced 2π/64 apart in the plane spanned by b and c, closed by the
		    // line loop.
		    for (int i = 0; i < n; ++i)
		    {
			    double ang = i * d;
			    double u = tr * System.Math.Cos(ang);
			    double v = tr * System.Math.Sin(ang);
			    eGl.glVertex(org + b * u + c * v - cam.TargetENZ_cm);
		    }
		    eGl.End();

		    eGl.PopAttributes();
		    eGl.PopMatrix();
	    }

	    public static void DrawCoordinateSystemAtTarget(double dSize_cm)
	    {
            // The cone length is 15% of the axis length and its radius is 20% of that: for
            // dSize_cm = 100, size = 15, nWidth = 3 and len = 85, so shaft plus cone is 100.
            double size = dSize_cm * 0.15;
		    double nWidth = size * 0.2;
		    eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.CurrentBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.LightingBit, eGl.AttributeMask.PolygonBit);

		    eGl.LineWidth(1);
		    double len = dSize_cm - size;

		    eGl.PushMatrix();

		    byte[] vColors = new byte[]    { (byte)255, (byte)0, (byte)0,    (byte)0, (byte)255, (byte)0,    (byte)0, (byte)0, (byte)255 };

		    eGl.BeginCameraLight(0.2, 0.5, 0.5, null);
		    eGl.PushMatrix();
		    {
				    int i;
				    for (i = 0; i < 3; ++i)
				    {
					    eGl.glColor(vColors[i * 3], vColors[i * 3 + 1], vColors[i * 3 + 2]);
					    eGl.PushMatrix();

					    // A cylinder runs along +Z, so rotating 90° about Y points the i = 0 cone
					    // along +X, rotating -90° about X points i = 1 along +Y, and i = 2 stays
					    // on +Z.
					    if (i == 0) eGl.Rotate(90, 0,1,0);
					    if (i == 1) eGl.Rotate(-90, 1, 0,0);
                        eGl.glTranslate(0, 0, len);

                        // A top radius of 0 turns the 8-sided cylinder into a cone tip at the end
                        // of each shaft.
                        eGl.DrawCylinder(nWidth, 0, size, 8, true);

					    eGl.PopMatrix();
				    }

                eGl.PopMatrix();
            }
		    // Lighting and texturing are switched off so the shafts get flat red, green and blue
		    // colours; PopAttributes restores both.
		    eGl.DisableLighting();
		    eGl.DisableTexture2D();
		    eGl.BeginLines();

		    eGl.glColor(vColors[0], vColors[1], vColors[2]);
            eGl.glVertex(0, 0, 0); 
            eGl.glVertex(len, 0, 0);

		    eGl.glColor(vColors[3], vColors[4], vColors[5]);
            eGl.glVertex(0, 0, 0); 
            eGl.glVertex(0, len, 0);

		    eGl.glColor(vColors[6], vColors[7], vColors[8]);
            eGl.glVertex(0, 0, 0); 
            eGl.glVertex(0, 0, len);

		    eGl.End();
		    eGl.PopMatrix();
            eGl.EndCameraLight();
            eGl.PopAttributes();
	    }
    }
}
