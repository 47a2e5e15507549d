using System;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Rectangle of width w_cm and height h_cm around a centre, turned angle_deg counterclockwise.
    /// Corners and bounding box are worked out again whenever the centre, size or angle changes.
    /// </summary>
    public class ERect
    {
        EVector2D m_center;
        double m_w, m_h, m_angle;

        /// <summary>
        /// LowerLeft, LowerRight, UpperRight, UpperLeft (counterclockwise).
        /// </summary>
        public EVector2D[] m_Corners = new EVector2D[4];
        public EBoundingBox m_BoundingBox = new EBoundingBox();

        /// <summary>
        /// A rectangle of no size at (0, 0).
        /// </summary>
        public ERect() : this(new EVector2D(), 0.0, 0.0)
        {
        }

        public ERect(EVector2D center, double w, double h, double angle_deg = 0.0)
        {
            m_center = new EVector2D(center);
            m_w = w;
            m_h = h;
            m_angle = angle_deg;
            update();
        }

        /// <summary>
        /// The XY extent of bb, unturned.
        /// </summary>
        public ERect(EBoundingBox bb) : this(new EVector2D(bb.cx, bb.cy), bb.dx, bb.dy)
        {
        }

        public EVector2D center_cm { get { return new EVector2D(m_center); } set { m_center = new EVector2D(value); update(); } }
        public double x { get { return m_center.x; } set { m_center.x = value; update(); } }
        public double y { get { return m_center.y; } set { m_center.y = value; update(); } }
        public double w_cm { get { return m_w; } set { m_w = value; update(); } }
        public double h_cm { get { return m_h; } set { m_h = value; update(); } }
        public double angle_deg { get { return m_angle; } set { m_angle = value; update(); } }

        public EVector2D LowerLeft { get { return m_Corners[0]; } }
        public EVector2D LowerRight { get { return m_Corners[1]; } }
        public EVector2D UpperRight { get { return m_Corners[2]; } }
        public EVector2D UpperLeft { get { return m_Corners[3]; } }

        void update()
        {
            EVector2D u = new EVector2D(m_w * 0.5, 0.0);
            EVector2D v = new EVector2D(0.0, m_h * 0.5);
            u.rotateDEG(m_angle);
            v.rotateDEG(m_angle);
            m_Corners[0] = m_center - u - v;
            m_Corners[1] = m_center + u - v;
            m_Corners[2] = m_center + u + v;
            m_Corners[3] = m_center - u + v;
            m_BoundingBox = new EBoundingBox();
            foreach (EVector2D c in m_Corners)
                m_BoundingBox.AddXY(c.x, c.y);
        }

        /// <summary>
        /// Inside or on the edge of the turned rectangle.
        /// </summary>
        public bool Contains(double px, double py)
        {
            EVector2D p = new EVector2D(px - m_center.x, py - m_center.y);
            p.rotateDEG(-m_angle);
            return Math.Abs(p.x) <= m_w * 0.5 && Math.Abs(p.y) <= m_h * 0.5;
        }

        public EPolygon2D GetPolygon()
        {
            return new EPolygon2D(this);
        }
    }
}
