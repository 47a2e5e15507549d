namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Anything with a 3D position read as X, Y, Z (a point record, a hull vertex).
    /// </summary>
    public interface IVec3D
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    /// <summary>
    /// A position that gives itself as an EVector3D in metres or in centimetres.
    /// </summary>
    public interface IVector3DConvertable
    {
        EVector3D ToEVector3D_m();
        EVector3D ToEVector3D_cm();
    }
}
