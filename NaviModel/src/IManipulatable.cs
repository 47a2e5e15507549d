/*
 * Contract for an object that a manipulator can rotate about an axis, translate, and place.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public interface IManipulatable
    {
        void ApplyRotation(double angle, Manipulator.Axis axis);
        void ApplyTransformation(EVector3D translation);
        EVector3D GetManipulatorPosition();
    }
}
