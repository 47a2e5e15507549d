using CaltaTec;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>
        /// The terrain of a survey touched by the mouse: the intersection point, the survey (owner) as the
        /// touched object, and the per-view instance whose cells and files the touch text describes.
        /// </summary>
        class TT : TouchedObject
        {
            public readonly DBSurvey instance;

            public TT(DBSurvey instance, EMouseIntersectionPoint3D mi, DBSurvey owner) : base(mi, owner)
            {
                this.instance = instance;
            }
        }
    }
}
