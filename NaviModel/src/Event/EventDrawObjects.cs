/*
 * Two drawing helpers for events, each holding points in centimetres that are set once in its
 * constructor. Each one draws plain GL line pairs in a single colour and then places a clustered
 * text label. One shows a labelled size line, and the other shows a projected height measured from
 * a track point.
 */
using Alvetro.Common.MGeometry;
using System.Drawing;

namespace NaviModel.Event
{
    internal class SizeLineDrawObject : EventDrawObject
    {
        private readonly EVector3D _p0;
        private readonly EVector3D _p1;
        private readonly Color _color;
        private readonly string _name;

        public SizeLineDrawObject(EVector3D p0, EVector3D p1, Color color, string name)
        {
            this._p0 = p0;
            this._p1 = p1;
            this._color = color;
            this._name = name;
        }

        public string GetName()
        {
            return _name;
        }

        /// <summary>The line from p0 to p1 (centimetres) in its colour, labelled at its middle.</summary>
        public void DrawGL(CaltaTec.GLParameters glp)
        {
            // The colour is set before BeginLines so that every vertex uses it.
            CaltaTec.eGl.glColor(_color);
            CaltaTec.eGl.BeginLines();
            CaltaTec.eGl.glVertex(_p0);
            CaltaTec.eGl.glVertex(_p1);
            CaltaTec.eGl.End();
            // The label is placed at the midpoint of the segment, and its text and colour are
            // passed as delegates.
            glp.DrawStringClustered((_p0 + _p1) * 0.5, () => _name, () => _color);
        }
    }

    internal class ProjectedHeightDrawObject : EventDrawObject
    {
        private readonly EVector3D _Farpoint;
        private readonly EVector3D _TrackPoint;
        private readonly double _ProjectedHeight;
        private readonly EVector3D _CloseSide0;
        private readonly EVector3D _CloseSide1;
        private readonly Color _Color;

        public ProjectedHeightDrawObject(EVector3D farpoint, EVector3D trackPoint, double dProjectedHeight, EVector3D closeSide0, EVector3D closeSide1, Color color)
        {
            _Farpoint = farpoint;
            _TrackPoint = trackPoint;
            _ProjectedHeight = dProjectedHeight;
            _CloseSide0 = closeSide0;
            _CloseSide1 = closeSide1;
            _Color = color;
        }

        public string GetName()
        {
            // The name is fixed, whatever the points or height.
            return "Projected Height";
        }

        /// <summary>
        /// The sight line from the track point to the far point, the near side, and the projected
        /// height raised over the far point (all centimetres), labelled in metres.
        /// </summary>
        public void DrawGL(CaltaTec.GLParameters glp)
        {
            // The height is added to z in centimetres, which is why the label divides it by 100 to
            // show metres.
            EVector3D top = _Farpoint + new EVector3D(0, 0, _ProjectedHeight);
            CaltaTec.eGl.glColor(_Color);
            // The vertices are read in pairs: track to far point, the two near-side points, then
            // far point up to top.
            CaltaTec.eGl.BeginLines();
            CaltaTec.eGl.glVertex(_TrackPoint);
            CaltaTec.eGl.glVertex(_Farpoint);
            CaltaTec.eGl.glVertex(_CloseSide0);
            CaltaTec.eGl.glVertex(_CloseSide1);
            CaltaTec.eGl.glVertex(_Farpoint);
            CaltaTec.eGl.glVertex(top);
            CaltaTec.eGl.End();
            glp.DrawStringClustered(top, () => Alvetro.Utils.EUtil.Format(_ProjectedHeight / 100) + " m", () => _Color);
        }
    }
}
