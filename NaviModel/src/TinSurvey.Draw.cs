/*
 * Draws a TIN survey in OpenGL from two recorded playlists, one of filled triangles and one of
 * triangle edges. Both are recorded together, relative to the bounding box centre, whenever the
 * flag is dirty or either list is missing. Each draw then plays one or both lists, shifted to the
 * camera target, with the surface or line colour and an alpha taken from the opacity.
 */
using System;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel
{
    public partial class TinSurvey
    {
        /// <summary>
        /// Draws the TIN as its display type asks: the triangles filled (Surface), their edges (Lines),
        /// or both (Triangles). Both are recorded once into playlists around the TIN's centre, again when
        /// the TIN changes (dirtyplaylist), and played at the camera target.
        /// </summary>
        private void safeDrawGL(GLParameters Glp)
        {
            // Nothing is drawn without triangles or when invisible, and nothing is recorded
            // either.
            if (triangles_cm == null || m_currentType == displayType.Invisible)
                return;
            // Vertices are stored relative to the box centre, which beginRecord also receives.
            EVector3D center = GetBoundingBox().Center;
            // Both lists are always recorded together, so surface and lines cannot fall out of
            // step.
            if (dirtyplaylist || !playlistSurface.isRecorded() || !playlistLines.isRecorded())
            {
                playlistSurface.beginRecord(center);
                eGl.BeginTriangles();
                foreach (Triangulator.tinTriangle t in triangles_cm.GetTriangles())
                    foreach (Triangulator.tinPoint p in t.points)
                        eGl.glVertex(p.x - center.x, p.y - center.y, p.z - center.z);
                eGl.End();
                playlistSurface.endRecord();

                playlistLines.beginRecord(center);
                eGl.BeginLines();
                foreach (Triangulator.tinTriangle t in triangles_cm.GetTriangles())
                    for (int i = 0; i < 3; i++)
                    {
                        // Edges 0→1, 1→2 and 2→0 close each triangle; an edge shared by two
                        // triangles is drawn twice.
                        Triangulator.tinPoint a = t.points[i], b = t.points[(i + 1) % 3];
                        eGl.glVertex(a.x - center.x, a.y - center.y, a.z - center.z);
                        eGl.glVertex(b.x - center.x, b.y - center.y, b.z - center.z);
                    }
                eGl.End();
                playlistLines.endRecord();
                // The flag is cleared only after both recordings end.
                dirtyplaylist = false;
            }
            EVector3D target = Glp.Camera.TargetENZ_cm;
            if (m_currentType == displayType.Surface || m_currentType == displayType.Triangles)
            {
                // Opacity 0..1 becomes an alpha byte; for example, 0.5 gives Math.Round(127.5) =
                // 128.
                eGl.glColor(defaultColor, (byte)Math.Round(255 * opacity));
                playlistSurface.playTranslated(target);
            }
            if (m_currentType == displayType.Lines || m_currentType == displayType.Triangles)
            {
                // Line width is set before the line colour and playback, so it applies to the
                // edges.
                eGl.LineWidth((float)thickness_px);
                eGl.glColor(lineColor, (byte)Math.Round(255 * opacity));
                playlistLines.playTranslated(target);
            }
        }
    }
}
