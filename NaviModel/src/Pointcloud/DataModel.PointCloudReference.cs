using Alvetro.Common.MGeometry;
using OpenTK;

namespace NaviModel
{
    partial class DataModel
    {
        /// <summary>
        /// The location that point positions held in floats (MemoryPointCloud.PointInfo.three) are taken relative
        /// to, so that they keep centimetre precision: the origin of the project's projection in centimetres (none
        /// without a geodesy), the same base a new memory point cloud's root is centred on.
        /// </summary>
        public EVector3D PtCloudLocRef
        {
            get
            {
                var reference = new EVector3D(0, 0, 0);
                var g = GetGeodesy();
                if (g != null)
                {
                    reference.x += g.GetAlvetroReferenceSystem().Projection.Easting * 100;
                    reference.y += g.GetAlvetroReferenceSystem().Projection.Northing * 100;
                }
                return reference;
            }
        }

        /// <summary>The transform from positions relative to PtCloudLocRef to world positions.</summary>
        public PointCloudTransform GetTransform()
        {
            return new PointCloudTransform(PtCloudLocRef);
        }

        /// <summary>Turns a position relative to a reference location back into a world position (EVector3D, cm).</summary>
        public class PointCloudTransform
        {
            private readonly EVector3D reference;

            public PointCloudTransform(EVector3D reference)
            {
                this.reference = reference;
            }

            public object invoke(Vector3 p)
            {
                return new EVector3D(p.X + reference.x, p.Y + reference.y, p.Z + reference.z);
            }
        }
    }
}
