/*
 * Holds one grid cell position as a struct, so the HashSet lookups in the clustering compare x, y
 * and z by value.
 */
namespace Alvetro.Utils.Clustering3D
{
    /// <summary>
    /// from "clustering in 3d- eidoprojection.tgf
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{x} {y} {z}")]
    public struct Voxel
    {
        public short x;
        public short y;
        public int z;

        public Voxel(short x, short y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
