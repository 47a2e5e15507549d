/*
 * Holds small helper types: Norm pairs a normal with a centre, NormComparer orders Norms by
 * squaredd, and OcIndex is a tree node.
 */
namespace Alvetro.Common.MGeometry
{
    using System;
    using System.Collections.Generic;

    public static partial class Geometry
    {

        /// <summary>
        /// Sorts ascending by squaredd, which the Norm constructor leaves at 0 until a caller sets
        /// it.
        /// </summary>
        public class NormComparer : IComparer<Norm>
        {
            public int Compare(Norm x, Norm y)
            {
                return x.squaredd.CompareTo(y.squaredd);
            }
        }

        public class Norm
        {
            public EVector3D normal;
            public EVector3D center;
            public double squaredd;

            public Norm(EVector3D n, EVector3D c)
            {
                normal = n;
                center = c;
            }
        }

        /// <summary>
        /// From and To bound a range of indices, and Children and BB give the nested nodes and
        /// their bounding box.
        /// </summary>
        public struct OcIndex
        {
            public int From;
            public int To;
            public OcIndex[] Children;
            public EBoundingBox BB;
        }
    }
}
