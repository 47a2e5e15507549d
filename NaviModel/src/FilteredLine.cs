/*
 * Holds a 3D polyline together with a parallel list of KP values, one per point, and keeps the KP
 * minimum and maximum found at construction. The polyline is built once in the constructor, and
 * drawing and plane intersection both use it. FilteredLineQuickTest checks the plane intersection
 * on a two-point line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using static Alvetro.GeneralObject.GPipe;
using System.Linq;
using Alvetro.MGeodesy;

namespace NaviModel
{
    public class FilteredLine
    {
        /// <summary>
        /// Point and KP lists are index-aligned; the constructor replaces both with the caller's
        /// lists instead of copying them.
        /// </summary>
        public readonly List<EVector3D> m_vPoints = new List<EVector3D>();
        public readonly List<double> m_vKp = new List<double>();

        public readonly EPolyline3D m_PolyLine = new EPolyline3D();
        /// <summary>
        /// Stays NaN when built with the parameterless constructor or with a null or empty KP list,
        /// which getKpRange reports as false.
        /// </summary>
        private readonly double  kpmin = Double.NaN;
        private readonly double kpmax = Double.NaN;


        public FilteredLine()
        {
        }

        public FilteredLine(List<EVector3D> points, List<double> kps)
        {
            this.m_vPoints = points;
            this.m_vKp = kps;

            // The KP list is attached as the polyline's per-point attribute, so it must have one
            // entry per point.
            m_PolyLine.SetPoints(points, 0.01);
            m_PolyLine.m_aAttributeArray = kps;

            if (kps != null && kps.Count > 0)
            {
                kpmin = kps.Min();
                kpmax = kps.Max();
            }
        }

     
        internal void DrawGL(GLParameters glp, Color color)
        {
            m_PolyLine.m_nFlagLight = 2;
            m_PolyLine.m_dPointSize_m = 0;
            m_PolyLine.m_bDrawAttributeDirection = true;
            m_PolyLine.SetColor(color);
            m_PolyLine.DrawGL(glp);
        }

        /// <summary>
        /// Returns only the first intersection the polyline reports, or null when the plane misses
        /// the line.
        /// </summary>
        public EVector3D getIntersection(EPlane plane)
        {
            var temp = new List<EVector3D>();
            m_PolyLine.PlaneIntersections(plane, temp);
            if (temp.Count > 0)
                return temp[0];

            return null;
        }

        internal bool getKpRange(out double kpmin, out double kpmax)
        {
            kpmin = this.kpmin;
            kpmax = this.kpmax;
            return (!Double.IsNaN(kpmin) && !Double.IsNaN(kpmax));
        }
    }

    public class FilteredLineQuickTest
    {
        static public bool getIntersection_simpleline()
        {
            bool ok = true;

            var p = new List<EVector3D>();
            var kp = new List<double>();
            p.Add(new EVector3D(0.0, 0, 0));
            p.Add(new EVector3D(1, 0, 0));
            kp.Add(24); kp.Add(23);

            var FL = new FilteredLine(p, kp);

            // Plane through x = 0.5 with its normal along x cuts the segment from (0,0,0) to
            // (1,0,0) at its midpoint, so (0.5,0,0) is expected.
            var plane = new EPlane(new EVector3D(0.5, 0, 0), new EVector3D(1, 0, 0));

            var intersec = FL.getIntersection(plane);
            ok = ok && intersec.equalTo(0.5, 0, 0);


            return ok;
        }
    }

}
