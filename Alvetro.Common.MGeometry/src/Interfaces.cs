namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Anything with a 2D position.
    /// </summary>
    public interface ivec2d
    {
        void get2dpos(out double x, out double y);
    }

    /// <summary>
    /// Anything with a 3D position, as stored in an ETouchTree.
    /// </summary>
    public interface iLocation
    {
        EVector3D GetLocation();
    }

    /// <summary>
    /// A 2D curve as a function of its parameter t, and the parameter of a point.
    /// </summary>
    public interface I2DParametric
    {
        EVector2D f(double t);
        double t(EVector2D p);
    }

    /// <summary>
    /// A 3D curve as a function of its parameter t, and the parameter of a point.
    /// </summary>
    public interface I3DParametric
    {
        EVector3D f(double t);
        double t(EVector3D p);
    }

    /// <summary>
    /// Owner of values that EAnimationManager steps frame by frame.
    /// </summary>
    public interface IAnimatable
    {
        void SetAnimatingVariable(string sName, double dValue);
        void AnimationDone(string sName);
    }

    /// <summary>
    /// A volume that ETouchTree tests boxes and points against.
    /// </summary>
    public interface ITouchVolume
    {
        int calculateClipCodeToBox(EBoundingBox bb);
        bool pointinside(EVector3D p);
    }

    /// <summary>
    /// An object that a NearestCandidate refers to.
    /// </summary>
    public interface INearestCandidate
    {
    }

    /// <summary>
    /// Progress report: fraction done in 0..1 and an optional text.
    /// </summary>
    public delegate void progressCallback(double fraction, string text);

    /// <summary>
    /// Progress report: fraction done in 0..1.
    /// </summary>
    public delegate void geometryProgress(double fraction);
}
