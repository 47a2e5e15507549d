/*
 * Keeps a moving track as two parallel lists, positions in track and their times in trackt, which
 * stay aligned index for index. Each call appends the position if it moved, trims entries older
 * than the time window, and draws what remains relative to the camera target. The OpenGL
 * attributes changed for drawing are pushed first and popped afterwards.
 */
using System;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel
{
    public abstract partial class E3DLink
    {
        private partial class TrackDrawing
        {
            /// <summary>
            /// Adds the present position (metres) to the track when it moved, drops the points older than
            /// trackLength_min (unless IgnoreTimeLimit) and draws the track in the style (as dots or a line).
            /// </summary>
            public void DrawGL(GLParameters Glp, int trackLength_min, eGLLineStyle style, EVector3D position_m)
            {
                DateTime now = DateTime.Now;
                // Only a position that differs from the last one is stored, so a vessel at rest
                // adds no points.
                if (position_m != null && (track.Count == 0 || track[track.Count - 1].Distance(position_m) > 0))
                {
                    track.Add(new EVector3D(position_m));
                    trackt.Add(now);
                }
                if (!IgnoreTimeLimit)
                {
                    // This finds the first entry inside the window. With a 5 minute window and
                    // stamps 7, 6, 4 and 1 minutes old, it gives index 2, and the two oldest
                    // points are dropped. When no entry is recent enough, the result is -1 and the
                    // whole track is cleared.
                    int old = trackt.FindIndex(t => (now - t).TotalMinutes <= trackLength_min);
                    int n = old < 0 ? trackt.Count : old;
                    track.RemoveRange(0, Math.Min(n, track.Count));
                    trackt.RemoveRange(0, n);
                }
                // A line or dot set needs at least two points, so shorter tracks draw nothing.
                if (track.Count < 2)
                    return;
                EVector3D t_cm = Glp.Camera.TargetENZ_cm;
                eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.PointBit, eGl.AttributeMask.CurrentBit);
                eGl.DisableLighting();
                style.ApplyAssociationLineStyle();
                if (style.AsUnconnectedDots)
                {
                    eGl.PointSize(Math.Max(2, style.Width));
                    eGl.BeginPoints();
                }
                else
                    eGl.BeginLineStrip();
                foreach (var p in track)
                    eGl.glVertex(p.x * 100 - t_cm.x, p.y * 100 - t_cm.y, p.z * 100 - t_cm.z);
                eGl.End();
                eGl.PopAttributes();
            }
        }
    }
}
