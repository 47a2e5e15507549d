namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {
        /// <summary>
        /// A point with its optional intensity, as saveAsXyz writes them.
        /// </summary>
        class pp
        {
            public EVector3D vector;
            public double? intensity;
        }
    }
}
