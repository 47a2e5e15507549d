/*
 * Keeps the most recent pipe positions reported by a pipe-tracking instrument and draws them in
 * the 3D view and in profile views. handlePackage turns each package into a world position in
 * centimetres, along with its quality, in two bounded concurrent queues. DrawGL draws a sphere for
 * each cached point, coloured by quality if that option is on. drawProfile projects nearby points
 * onto each profile segment, or shows only the newest point when the profile belongs to the
 * parent. The cache size and colouring option can be edited through the property grid.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using static NaviModel.EProfile;
using NaviModel.Profiles;
using static NaviScanCommunication.NaviScanPackages;
using OpenTK.Graphics.OpenGL4;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NaviModel.NaviScan.Instruments
{
    public class Pipetracker : MountedInstrument
    {
        /// <summary>
        /// Points and qualities are queued in step and trimmed to the same limit, so matching
        /// positions pair a point with its quality.
        /// </summary>
        private ConcurrentQueue<EVector3D> _points = new ConcurrentQueue<EVector3D>();
        private ConcurrentQueue<ushort> _qualities = new ConcurrentQueue<ushort>();

        private int _cacheSize = 100;
        private bool _colorByQuality = false;

        private UInt16 diameter_cm = 10;
        static readonly EVector3D _red = new EVector3D(1,0,0);
        static readonly EVector3D _green = new EVector3D(0, 1, 0);
        
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            Glp.CameraLightBeg();
            int qualityIndex = 0;
            List<float> colorInterpolationFactors = null;
            if (_colorByQuality )
            {
                // Quality maps linearly to a red-to-green factor that is capped at 1; for example,
                // 0 is red, 6 gives 0.4, and 15 or more is fully green.
                colorInterpolationFactors = _qualities.Select(x => Math.Min(x / 15f, 1)).ToList();
            }
            // Snapshot of the points; if the queues differ in length during drawing, points past
            // the end of the factors keep the last colour set.
            foreach (var point in _points.ToList())
            {
                if (colorInterpolationFactors != null && qualityIndex < colorInterpolationFactors.Count)
                {
                    var interpolationFactor = colorInterpolationFactors[qualityIndex];
                    var color = Geometry.interpolate(_red, _green, interpolationFactor);
                    eGl.glColor(color.x, color.y, color.z);
                }
                eGl.PushMatrix();
                // Each point is drawn relative to the camera target and raised by half the
                // diameter, which undoes the lowering in handlePackage.
                eGl.glTranslate(point - Glp.Camera.TargetENZ_cm);
                eGl.glTranslate(0, 0, diameter_cm * 0.5);
                Glp.DrawSphere(diameter_cm);
                eGl.PopMatrix();
                qualityIndex++;
            }
            Glp.CameraLightEnd();
        }

        public void handlePackage(PipeInstrumentData pipe)
        {
            var x_m = pipe.x + pipe.cd.crp_easting;
            var y_m = pipe.y + pipe.cd.crp_northing;
            // The height is lowered by half the pipe diameter in metres; for example, 10 cm gives
            // 10 * 0.005 = 0.05 m.
            var z_m = pipe.z - pipe.diameter_cm * 0.005f;
            var vec = new EVector3D(x_m, y_m, z_m);
            // The position is stored in centimetres, to match the drawing code.
            vec.Scale(100);
            _points.Enqueue(vec);
            _qualities.Enqueue(pipe.quality);

            // Both queues are trimmed after every package, so a smaller cache size takes effect on
            // the next package.
            while (_points.Count > _cacheSize)
                _points.TryDequeue(out var _);
            while (_qualities.Count > this._cacheSize)
                this._qualities.TryDequeue(out var _);
            // The latest package sets the diameter, and it is used for every cached point.
            this.diameter_cm = pipe.diameter_cm;
        }

        public override void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {
            base.drawProfile(g, profile);
            // Points up to this distance from a segment plane, plus the pipe radius, count as near
            // the profile.
            var yMaxHalf = profile.parent.m_thickness * 100;
            // A profile that references this instrument's parent shows only the newest point, on
            // its first segment.
            if (profile.parent is NaviScanProfile naviScanProfile && naviScanProfile.Reference.Target == m_Parent)
            {
                DrawNaviScanProfile(g, profile, naviScanProfile);
                return;
            }
            foreach (var profileSegment in profile.segments)
            {
                var planeCenter = new EVector3D(profileSegment.globalBegin.x, profileSegment.globalBegin.y, profile.z_center_cm);
                var segmentDirection = profileSegment.globalEnd - profileSegment.globalBegin;
                var plane = new EPlane(planeCenter, new EVector3D(segmentDirection.hat(), 0));
                var boundarybox = this.GetBoundingBox();
                // A null bounding box ends drawing for all the remaining segments, not just this
                // one.
                if (boundarybox == null)
                    return;
                // A segment is skipped when its plane is at least half the box diagonal away from
                // the box centre.
                if (Math.Abs(plane.DistanceToPoint(boundarybox.Center)) >= (boundarybox.Diagonal() / 2))
                    continue;
                var pen = g.CreatePen(Color.Yellow);
                var moveVertial = new EPlane(planeCenter, new EVector3D(segmentDirection, 0));
                var segmentLength = profileSegment.len();
                // This is the pipe radius in centimetres; scale turns it into pixels, for example
                // 5 cm at 0.5 cm per pixel gives 10 px.
                var radiusPixel = (this.diameter_cm / 2f);
                var ps = _points.ToList();
                double scale = radiusPixel / profile.x_cm_pr_pixel;
                foreach (var point in ps)
                {
                    var distanceFromPlane = plane.DistanceToPoint(point);
                    if (distanceFromPlane > yMaxHalf + radiusPixel)
                        continue;
                    if (distanceFromPlane < -yMaxHalf - radiusPixel)
                        continue;
                    var movedInPlane = moveVertial.DistanceToPoint(point);
                    // Only points whose distance along the segment lies from 0 to the segment
                    // length are drawn.
                    if (movedInPlane < 0)
                        continue;
                    if (movedInPlane > segmentLength)
                        continue;
                    // Interpolates linearly into the segment's local x range; for example, 5 of 10
                    // along a range from 100 to 300 gives 200.
                    var x = movedInPlane / segmentLength * (profileSegment.localXend - profileSegment.localXbegin) + profileSegment.localXbegin;
                    var y = profile.globalZtoLocalY(point.z);
                    g.DrawEllipse(pen, x - scale, y - scale, scale * 2, scale * 2);
                }
            }
        }

        private void DrawNaviScanProfile(GraphicsWrapper g, profileDefinition profile, NaviScanProfile naviScanProfile)
        {
            // LastOrDefault gives the most recently queued point, or null when nothing has been
            // received.
            var point = _points.LastOrDefault();
            if (point == null)
                return;

            var pen = g.CreatePen(Color.Yellow);
            var segment = profile?.segments?.FirstOrDefault();
            if (segment == null)
                return;

            double spotSize = diameter_cm / 2f / profile.x_cm_pr_pixel;
            profile.globalToLocalCoordinate(point.x, point.y, point.z, segment, out double x, out double y);
            g.DrawEllipse(pen, x - spotSize, y - spotSize, spotSize * 2, spotSize * 2);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The grid refers to these settings by field name, so renaming the fields must keep
            // these entries in step.
            dgc.addInt("Point Cache", nameof(_cacheSize), "", 1, "How many scans to save and display");
            dgc.addBool("Color by quality", nameof(_colorByQuality), "Color the points after the quality reported by the sensor");
        }
    }
}
