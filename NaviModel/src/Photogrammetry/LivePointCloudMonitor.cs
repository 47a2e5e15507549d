/*
 * Displays the live SLAM landmark cloud in the 3D view and in profile sections. setMap copies a
 * map's landmarks into per-instance arrays: positions scaled by 100, colors, and an intensity
 * buffer. It grows a bounding box from well-observed landmarks and keyframe camera centres, then
 * stores float positions relative to that box's centre. DrawGL culls against the box and draws the
 * floats and colors through two lazily created GPU buffers, translated back by the box centre.
 * drawProfile reads the unshifted double list instead, and OnRemoved deletes the buffers.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using static NaviModel.EProfile;
using NaviModelSLAMrpc;
using SLAMBridge;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NaviModel.Photogrammetry
{
    public class LivePointCloudMonitor : ENMSelectable
    {

        /// <summary>
        /// Shared by all instances; each DrawGL call overwrites it with the current time.
        /// </summary>
        static DateTime drawGL = DateTime.Now;
        /// <summary>
        /// Three floats per point, stored as offsets from bb's centre; this is the array handed to
        /// the GPU buffers.
        /// </summary>
        private float[] inputPoints_f;
        private byte[] inputColors;
        private byte[] inputIntesity;


        private int numberof_points= 0;
        private int pointSize_px = 2;
        /// <summary>
        /// Same scaled positions, not recentred, as interleaved x, y, z values; drawProfile reads
        /// these.
        /// </summary>
        private List<double> inputPoints = new List<double>();
        EBoundingBox bb = new EBoundingBox();

        /// <summary>
        /// -1 means not generated yet. DrawWithVBO creates both buffers on its first successful
        /// pass and OnRemoved deletes them.
        /// </summary>
        int positionVbo = -1;
        int colorVbo = -1;

        public LivePointCloudMonitor()
        {
        }

        public LivePointCloudMonitor(string name)
        {
            EModel.Name = name;
        }

        /// <summary>
        /// Rebuilds all drawing data from slam_map and returns its landmark count. The new arrays
        /// replace the stored ones only when the map has at least one landmark, so an empty map
        /// keeps the previous cloud on screen while numberof_points becomes 0.
        /// </summary>
        public int setMap(SLAMMap slam_map)
        {
            numberof_points = slam_map.landmarks.Count;

            var timeout = DateTime.Now;
            EBoundingBox bb = new EBoundingBox();

            // Three slots per landmark: x, y, z for positions and R, G, B for colors.
            int vectorSize = slam_map.landmarks.Count * 3;
            List<double> points = new List<double>(vectorSize);
            byte[] colors = new byte[vectorSize];

            byte[] intensity = new byte[vectorSize];

            int siter = 0;
            int sinter = 0;

            foreach (var id in slam_map.landmarks.Keys)
            {
                var point = slam_map.landmarks[id];
                point.heat_level -= 1;

                // Each p_0 entry is multiplied by 100, so 1.25 becomes 125. Keyframe centres below
                // use the same factor, which keeps the box in the same units.
                double p_x = point.p_0[0, 0] * 100;
                double p_y = point.p_0[1, 0] * 100;
                double p_z = point.p_0[2, 0] * 100;
                points.Add(p_x);
                points.Add(p_y);
                points.Add(p_z);

                colors[siter++] = point.R;
                colors[siter++] = point.G;
                colors[siter++] = point.B;

                // Only landmarks with projection_size above 2 enlarge the box and get a bright
                // value. For example, 5 gives min(220 + 15, 254) = 235, and 12 or more caps at
                // 254; all others get 55.
                if (point.projection_size > 2)
                {
                    bb.Add(p_x, p_y, p_z);

                    var v = (byte)Math.Min((220 + 3 * point.projection_size), 254);
                    intensity[sinter++] = 0;
                    intensity[sinter++] = 0;
                    intensity[sinter++] = v;
                }
                else
                {
                    intensity[sinter++] = 0;
                    intensity[sinter++] = 0;
                    intensity[sinter++] = 55;
                }
            }

            foreach (var key in slam_map.keyframes.Keys)
            {
                var point = slam_map.keyframes[key];
                point.heat_level -= 1;

                // Homogeneous origin. Multiplying it by the inverted keyframe pose gives that
                // keyframe's camera centre, so the box covers the trajectory as well as the cloud.
                var center = new EMatrix(4, 1) { 0, 0, 0, 1 };
                var p0_camera = SE3.invH(point.H_kf_0) * center;
                bb.Add(p0_camera[0, 0] * 100, p0_camera[1, 0] * 100, p0_camera[2, 0] * 100);
            }

            // Subtracts the box centre before the float conversion, so the floats are offsets from
            // the centre; DrawWithVBO adds the centre back as a translation.
            if (points.Count > 0)
            {
                var bb_c = bb.Center;
                int i_local = 0;
                int c = 0;
                var front = new float[points.Count];
                foreach (var point in points)
                {
                    front[c++] = (float)(point - bb_c[i_local]);
                    // Cycles 0, 1, 2, so each value subtracts the matching axis of the centre.
                    i_local = ++i_local % 3;
                }

                inputIntesity = intensity;
                inputPoints_f = front;
                inputPoints = points;
                inputColors = colors;
                this.bb = bb;
            }

            var ms_used = (DateTime.Now - timeout).TotalMilliseconds;

            GlobalSingleton.updateAllViews();

            return numberof_points;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Pointcloud info");
            // The second argument is the field's name as a string, matching pointSize_px here and
            // numberof_points below.
            dgc.addInt("PointSize_px", "pointSize_px", "", 1, "Define the size of points");
            dgc.addInt("Number of live points:", "numberof_points", "", 1, "");
        }

        public override void DrawGL(GLParameters Glp)
        {
            drawGL = DateTime.Now;
            base.DrawGL(Glp);
            DrawWithVBO(Glp);
            
        }

        private void DrawWithVBO(GLParameters Glp)
        {
            try
            {
                // Nothing is drawn when the whole box lies outside the camera view.
                if (Glp.Camera.CalculateClipCode(bb) == ECamera.ClipCode.Outside)
                {
                    return;
                }

                var points = inputPoints_f;
                var colors = inputColors;
                var intesity = inputIntesity;

                if (points == null) return;
                // Needs more than three floats, that is, more than one point.
                if (points.Length <= 3) return;

                var camera_origin = Glp.Camera.TargetENZ_cm;
                var bb_c = bb.Center;

                // Both buffers are generated together, once.
                if (positionVbo == -1 && colorVbo == -1)
                {
                    positionVbo = eGl.GenBuffer();
                    colorVbo = eGl.GenBuffer();
                }
                
                eGl.PushMatrix();
                // Points are stored relative to the box centre, so translating by centre minus
                // camera target places them correctly around the camera target.
                eGl.glTranslate(bb_c - camera_origin);
                eGl.PointSize(pointSize_px);
                eGl.RenderPointsWithColorUsingVBO(positionVbo, colorVbo, points, colors);
                eGl.PopMatrix();
            }
            catch (Exception e)
            {
                // Any exception while drawing is swallowed, so that frame simply shows no cloud.
                e.ToString(); 
            }
        }

        public override void OnRemoved(SelroNor.ESelectable.RemoveEvents mode)
        {
            eGl.DeleteBuffer(positionVbo);
            eGl.DeleteBuffer(colorVbo);
            base.OnRemoved(mode);
        }
        
       

        /// <summary>
        /// For each profile segment, draws an orange square for every stored point that lies within
        /// the profile thickness across the segment and between the segment's ends along it.
        /// </summary>
        public override void drawProfile(GraphicsWrapper g, profileDefinition p)
        {
            foreach (var s in p.segments)
            {
                var P = new EVector3D(s.globalBegin.x, s.globalBegin.y, p.z_center_cm);
                var v = s.globalEnd - s.globalBegin;
                // Plane1's distance serves as the offset across the segment and is tested against
                // the thickness. Plane2, whose normal lies along the segment, gives the distance
                // from the start, which must lie between 0 and len.
                var Plane1 = new EPlane(P, new EVector3D(v.hat(), 0));

                // m_thickness times 100, to match the scaled point units.
                double dist_cm = p.parent.m_thickness * 100;

                var brush = g.CreateBrush(Color.Orange);

                var Plane2 = new EPlane(P, new EVector3D(v, 0));

                double len = s.len();

                // Half side of each square: pointSize_px 2 gives 1.5, which draws a 3-unit square.
                double w_dist = (pointSize_px + 1) / 2.0;

                var points = new List<EVector3D>();
                var heats = new List<double>();

                var points_double = inputPoints;

                List<EVector3D> points_ = new List<EVector3D>();
                // Regroups the flat list into vectors three values at a time; the list length is
                // expected to be a multiple of three.
                using (var e1 = points_double.GetEnumerator())
                {
                    while (e1.MoveNext())
                    {
                        var x = e1.Current;
                        e1.MoveNext();
                        var y = e1.Current;
                        e1.MoveNext();
                        var z = e1.Current;

                        points_.Add(new EVector3D(x, y, z));
                    }
                }

                foreach (var point in points_)
                {
                    if (Math.Abs(Plane1.DistanceToPoint(point)) < dist_cm)
                    {
                        double d2 = Plane2.DistanceToPoint(point);
                        if (d2 > 0 && d2 < len)
                        {
                            // Maps distance along the segment linearly into local X. Halfway along
                            // a segment from localX 0 to 10 gives 5.
                            double x = d2 / len * (s.localXend - s.localXbegin) + s.localXbegin;
                            double y = p.globalZtoLocalY(point.z);

                            g.FillRectangle(brush, x - w_dist, y - w_dist, w_dist * 2, w_dist * 2);
                        }
                    }
                }
            }
        }

        public override EBoundingBox GetBoundingBox()
        {
            // Box from the last setMap call that had landmarks.
            return bb;
        }
    }
}
