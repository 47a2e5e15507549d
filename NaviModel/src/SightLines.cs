/*
 * Draws line-of-sight lines between every pair of transponder positions supplied by a Host, plus
 * optional mounting symbols under each transponder. DrawGL refills a pool of SightLine objects
 * each frame, and each SightLine recomputes its terrain check on a background task only when one
 * of its ends moves. DrawTransparentGL then renders the terrain segments that task produced. Stand
 * symbols are rebuilt from survey terrain heights only when a hash of all transponder coordinates
 * changes. LosSettings holds and serializes the matching two options, a flag and a StandStyle.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvetro;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
    public class SightLines
    {
        /// <summary>
        /// Stands are drawn whatever the line-of-sight flag says; only the pair lines depend on
        /// shouldDrawLOS.
        /// </summary>
        public void DrawGL(GLParameters glp, Host host)
        {
            if (host.shouldDrawLOS())
            {
                drawLines(glp, host);
            }

            drawStands(glp, host);
        }

        /// <summary>
        /// Reuses SightLine objects by their position in slines, so a pair keeps the same object
        /// while the transponder order is stable, which lets update skip recomputing when neither
        /// end moved. With n transponders this gives n*(n-1)/2 lines; e.g. 4 transponders give
        /// pairs 01,02,03,12,13,23, so 6 lines.
        /// </summary>
        private void drawLines(GLParameters glp, Host host)
        {
            var useIndex = 0;

            var count = host.getTransponderCount();

            for (var a = 0; a < count; a++)
            {
                for (var b = a + 1; b < count; b++)
                {
                    SightLine s = null;

                    if (useIndex < slines.Count)
                    {
                        s = slines[useIndex];
                    }
                    else
                    {
                        s = new SightLine();
                        slines.Add(s);
                    }

                    s.update(host.getTransponderPosition(a), host.getTransponderPosition(b));

                    useIndex++;
                }
            }

            // Drops pooled lines beyond the current pair count; with 0 or 1 transponder useIndex
            // stays 0 and the list is emptied.
            slines.RemoveRange(useIndex, slines.Count - useIndex);
            foreach (var s in slines)
            {
                s.DrawGL(glp);
            }
        }

        private void drawStands(GLParameters glp, Host host)
        {
            var standStyle = host.getStandStyle();
            // None skips both the stand cache refresh and all stand drawing.
            if (standStyle == StandStyle.None)
            {
                return;
            }

            updateStandList(host);

            // Saves line attributes so the width changes made in the draw helpers are undone;
            // PopAttributes at the end must stay paired with this push.
            CaltaTec.eGl.PushAttributes(CaltaTec.eGl.AttributeMask.LineBit);

            CaltaTec.eGl.glColor(255, 255, 0);

            // Vertices are emitted relative to the camera target, so every position is offset by
            // center before drawing.
            var center = glp.Camera.TargetENZ_cm;

            if (standStyle == StandStyle.Stand)
            {
                drawAsStands(glp, center);
            }

            if (standStyle == StandStyle.Float)
            {
                drawAsLines(glp, center);
            }

            CaltaTec.eGl.PopAttributes();
        }

        /// <summary>
        /// Draws each stand as one segment from the transponder position to the terrain z at the
        /// same x and y; stands whose seafloor value is less than pos.z (negative height) are
        /// skipped.
        /// </summary>
        private void drawAsLines(GLParameters glp, EVector3D center)
        {
            for (var lii = 0; lii < stands.Count; lii++)
            {
                var stand = stands[lii];
                if (stand.height() < 0)
                {
                    continue;
                }

                var sp = stand.pos;
                var seafloorPos = new EVector3D(sp.x, sp.y, stand.seafloor);
                // Width is the screen size in pixels of 5 units at the transponder, clamped to
                // 1..10 so distant stands stay visible and near ones stay thin.
                CaltaTec.eGl.LineWidth((float)Geometry.limit(glp.Camera.ScreenSize_px(5, sp), 1, 10));
                CaltaTec.eGl.BeginLines();
                CaltaTec.eGl.glVertex(sp - center);
                CaltaTec.eGl.glVertex(seafloorPos - center);
                CaltaTec.eGl.End();
            }
        }

        /// <summary>
        /// Draws a four-legged frame: legs start at the transponder position, each tilted 15
        /// degrees off the z axis and spread 90 degrees apart around z starting at 45, and two line
        /// loops join the legs.
        /// </summary>
        private void drawAsStands(GLParameters glp, EVector3D center)
        {
            for (var lii = 0; lii < stands.Count; lii++)
            {
                var stand = stands[lii];
                var pos = stand.pos;
                var height = stand.height();
                if (height < 0)
                {
                    continue;
                }

                // Dividing by cos 15° makes each tilted leg span exactly height along z; e.g.
                // height 100 gives a leg of about 103.5.
                var legLength = height / Math.Cos(15 / 180.0 * Math.PI);
                CaltaTec.eGl.LineWidth((float)Geometry.limit(glp.Camera.ScreenSize_px(5, pos), 1, 10));
                CaltaTec.eGl.PushMatrix();
                // After this translate the origin, bottom, is the transponder position itself.
                CaltaTec.eGl.glTranslate(pos - center);
                var top = new EVector3D(0, 0, legLength).rotate(-15, new EVector3D(0, 1, 0));
                var bottom = new EVector3D(0, 0, 0);
                var p0 = top.rotate(45, new EVector3D(0, 0, 1));
                var p1 = top.rotate(135, new EVector3D(0, 0, 1));
                var p2 = top.rotate(225, new EVector3D(0, 0, 1));
                var p3 = top.rotate(315, new EVector3D(0, 0, 1));
                CaltaTec.eGl.BeginLines();
                CaltaTec.eGl.glVertex(bottom);
                CaltaTec.eGl.glVertex(p0);

                CaltaTec.eGl.glVertex(bottom);
                CaltaTec.eGl.glVertex(p1);

                CaltaTec.eGl.glVertex(bottom);
                CaltaTec.eGl.glVertex(p2);

                CaltaTec.eGl.glVertex(bottom);
                CaltaTec.eGl.glVertex(p3);
                CaltaTec.eGl.End();

                // Runs for scale 100 and 90 only, drawing one loop through the leg ends and one a
                // tenth of the way back toward bottom.
                for (var scale = 100; scale >= 90; scale -= 10)
                {
                    var q0 = (p0 - bottom) * (scale / 100.0) + bottom;
                    var q1 = (p1 - bottom) * (scale / 100.0) + bottom;
                    var q2 = (p2 - bottom) * (scale / 100.0) + bottom;
                    var q3 = (p3 - bottom) * (scale / 100.0) + bottom;
                    CaltaTec.eGl.BeginLineLoop();
                    CaltaTec.eGl.glVertex(q0);
                    CaltaTec.eGl.glVertex(q1);
                    CaltaTec.eGl.glVertex(q2);
                    CaltaTec.eGl.glVertex(q3);
                    CaltaTec.eGl.End();
                }

                CaltaTec.eGl.PopMatrix();
            }
        }

        /// <summary>
        /// Rebuilds stands only when the coordinate hash changes, so the survey terrain lookup is
        /// not repeated every frame for positions that did not move.
        /// </summary>
        private void updateStandList(Host host)
        {
            var count = host.getTransponderCount();

            var h = new Hash();
            for (var i = 0; i < count; i++)
            {
                var p = host.getTransponderPosition(i);
                h.add(p.x);
                h.add(p.y);
                h.add(p.z);
            }

            if (h.val == hash)
            {
                return;
            }

            hash = h.val;

            var points = new List<EVector3D>();
            for (var i = 0; i < count; i++)
            {
                // Copies each position because GetDTMZ overwrites z in the list with the terrain
                // height.
                var p = new EVector3D(host.getTransponderPosition(i));
                points.Add(p);
            }

            // Keeps the transponder z values before the terrain lookup replaces them in points.
            var zs = points.Select(k => k.z).ToList();

            var sur = GlobalSingleton.DataModel.getSurvey(null);
            // Without a survey z stays unchanged, so seafloor equals pos.z and every stand has
            // height 0.
            sur?.GetDTMZ(points);

            stands.Clear();
            for (var i = 0; i < points.Count; i++)
            {
                var s = new Stand();
                s.pos = new EVector3D(points[i].x, points[i].y, zs[i]);
                s.seafloor = points[i].z;
                stands.Add(s);
            }
        }

        /// <summary>
        /// Draws the terrain segments of every pooled line; the pool itself is only refilled in
        /// drawLines.
        /// </summary>
        public void DrawTransparentGL(GLParameters glp)
        {
            foreach (var s in slines)
            {
                s.DrawTransparentGL(glp);
            }
        }

        public interface Host
        {
            int getTransponderCount();

            EVector3D getTransponderPosition(int index);

            StandStyle getStandStyle();

            bool shouldDrawLOS();
        }

        public enum StandStyle
        {
            None,
            Stand,
            Float
        }

        private class Stand
        {
            public EVector3D pos;

            public double seafloor;

            /// <summary>
            /// Positive when seafloor exceeds pos.z; both draw methods skip negative values.
            /// </summary>
            public double height()
            {
                return seafloor - pos.z;
            }
        }

        /// <summary>
        /// Hash of all transponder coordinates at the last stand rebuild.
        /// </summary>
        private int hash;

        private List<SightLine> slines = new List<SightLine>();

        private List<Stand> stands = new List<Stand>();

        private class SightLine
        {
            private EVector3D a;
            private EVector3D b;

            private DrawData dd;

            /// <summary>
            /// Stores the new ends and, when either changed and a survey exists, recomputes dd on a
            /// thread-pool task from copies of the ends. Until that task finishes dd keeps its
            /// previous value or stays null, and without a survey it is not recomputed.
            /// </summary>
            public void update(EVector3D a, EVector3D b)
            {
                var dirty = false;
                dirty |= set(a, ref this.a);
                dirty |= set(b, ref this.b);
                if (dirty)
                {
                    var ss = GlobalSingleton.DataModel.getSurvey(null);
                    if (ss != null)
                    {
                        Task.Run(() =>
                        {
                            updateDrawData(new EVector3D(a), new EVector3D(b), ss);
                        });
                    }
                }
            }

            private void updateDrawData(EVector3D t0, EVector3D t1, BaseSurvey ss)
            {
                dd = dddd(t0, t1, ss);
            }

            /// <summary>
            /// Densifies the segment with Geometry.interpolatePolyline, keeps each sample's own z
            /// in linez, then replaces the sample z values with terrain heights.
            /// </summary>
            private static DrawData dddd(EVector3D t0, EVector3D t1, BaseSurvey ss)
            {
                var line = new List<EVector3D>();
                line.Add(t0);
                line.Add(t1);
                line = Geometry.interpolatePolyline(line, 20, true, true);
                var linez = line.Select(k => k.z).ToList();

                ss.GetDTMZ(line, 0);

                // Checked before InterpolateInvalid_z so samples with no terrain value
                // (int.MinValue) cannot count as a crossing.
                var lineIsVisible = !dtm_crosses(line, linez);

                Geometry.InterpolateInvalid_z(line);


                // Segments are built from the terrain points themselves, covering the samples
                // where the line z exceeds the terrain z, the same test dtm_crosses uses.
                var shadowlines = splitIntoShadowLines(line, linez);

                foreach (var ls in shadowlines)
                {
                    foreach (var v in ls)
                    {
                        // Every segment point is shifted by -5 in z; these points are shared with
                        // line, which is not used afterwards.
                        v.z -= 5;
                    }
                }

                var hlines = new List<EPolyline3D>();
                foreach (var ls in shadowlines)
                {
                    hlines.Add(new EPolyline3D(ls));
                }

                return new DrawData(lineIsVisible, hlines);
            }


            /// <summary>
            /// Groups consecutive samples whose line z exceeds the terrain z into separate runs,
            /// and a non-matching sample closes the current run; e.g. matches at indices 2, 3 and 5
            /// give [[v2,v3],[v5]].
            /// </summary>
            private static List<List<EVector3D>> splitIntoShadowLines(List<EVector3D> v, List<double> linez)
            {
                var result = new List<List<EVector3D>>();

                List<EVector3D> subLine = null;
                for (var lii = 0; lii < v.Count; lii++)
                {
                    if (linez[lii] > v[lii].z)
                    {
                        if (subLine == null)
                        {
                            subLine = new List<EVector3D>();
                            result.Add(subLine);
                        }

                        subLine.Add(v[lii]);
                    }
                    else
                    {
                        subLine = null;
                    }
                }

                return result;
            }

            /// <summary>
            /// Returns true at the first valid terrain sample whose z is less than the line z at
            /// the same index.
            /// </summary>
            private static bool dtm_crosses(List<EVector3D> dtm, List<double> line)
            {
                for (var a = 0; a < line.Count; a++)
                {
                    if (dtm[a].z != int.MinValue && dtm[a].z < line[a])
                    {
                        return true;
                    }
                }

                return false;
            }

            private class DrawData
            {
                public readonly bool good;
                public readonly List<EPolyline3D> shadowlines;
                public DrawData(bool good, List<EPolyline3D> lines)
                {
                    this.good = good;
                    this.shadowlines = lines;
                }
            }

            /// <summary>
            /// Stores k itself, not a copy, and reports whether it differs from the previous value;
            /// a null current always counts as changed.
            /// </summary>
            private bool set(EVector3D k, ref EVector3D current)
            {
                if (current == null || !current.equalTo(k))
                {
                    current = k;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Reads dd once into a local because the background task can replace it at any time;
            /// nothing is drawn until both ends are set and a first result exists, then lime means
            /// no crossing and red means one was found.
            /// </summary>
            public void DrawGL(GLParameters glp)
            {
                var draw = dd;

                if (a == null)
                {
                    return;
                }

                if (b == null)
                {
                    return;
                }

                if (draw == null)
                {
                    return;
                }

                var color = draw.good ? System.Drawing.Color.Lime : System.Drawing.Color.Red;
                glp.DrawLine(a, b, color, 3d);
            }

            /// <summary>
            /// Renders every terrain segment in black at alpha 30 and width 4.
            /// </summary>
            public void DrawTransparentGL(GLParameters glp)
            {
                var draw = dd;
                if (draw == null)
                {
                    return;
                }

                var lines = draw.shadowlines;
                if (lines == null)
                {
                    return;
                }

                CaltaTec.eGl.PushAttributes(CaltaTec.eGl.AttributeMask.HintBit);
                CaltaTec.eGl.LineWidth(4);
                foreach (var line in lines)
                {
                    line.SetColor(System.Drawing.Color.Black.WithAlpha(30));
                    line.DrawGL(glp);
                }
                CaltaTec.eGl.PopAttributes();
            }
        }

        public class LosSettings : dynamicGridContent.IPropertyHost, ESerializable
        {
            public bool drawLos = true;
            public StandStyle standstyle = StandStyle.Stand;

            /// <summary>
            /// The second argument of each add call matches a field name, so renaming a field needs
            /// its string changed too.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addBool("Transponder line of sight", "drawLos");
                dgc.addEnum("Transponder mounting", "standstyle");
            }

            public string GetTypeName()
            {
                return null;
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }

            public void Serialize(ESerializer ser)
            {
                // Keys DrawLOS and StandStyle use the same defaults as the field initializers.
                ser.SerializeBool(ref this.drawLos, "DrawLOS", true);
                ser.SerializeEnum(ref this.standstyle, "StandStyle", StandStyle.Stand);
            }
        }
    }
}
