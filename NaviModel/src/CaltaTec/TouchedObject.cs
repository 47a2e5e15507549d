using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    /// <summary>
    /// One hit of the mouse ray in a view: where it touched (in cm), what it touched (null for the
    /// plane through the camera target) and an optional description of the touch, such as the
    /// manipulator handle ("Drag X") or a pseudo surface. The view sorts its hits by
    /// m_dSquaredDistance_cm2, the squared distance from the camera.
    /// </summary>
    public class TouchedObject
    {
        public EVector3D m_TouchPosition;
        public object m_Object;
        public string m_sDescription;
        public double m_dSquaredDistance_cm2;

        /// <summary>
        /// Set for a point on a surface that only stands in for data (nothing real was hit there).
        /// </summary>
        public bool isPseudoPoint;

        public TouchedObject(EVector3D touchPosition_cm, object touchedObject, string description = null)
        {
            m_TouchPosition = touchPosition_cm;
            m_Object = touchedObject;
            m_sDescription = description;
        }

        /// <summary>
        /// The status bar text of the touch: the touched object's own text for this touch, else the
        /// description.
        /// </summary>
        public string GetStatusText()
        {
            if (m_Object is ITouchable touchable)
            {
                return touchable.getTouchInfoText(this);
            }
            return m_sDescription ?? "";
        }
    }
}
