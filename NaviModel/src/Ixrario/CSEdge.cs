/*
 * Represents an undirected edge between two records, with equality decided by an injected
 * comparer. It also gives the midpoint and length computed from the endpoints' ToEVector3D_m
 * positions.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel.Ixrario
{
    public class CSEdge<DataRecord> : IEquatable<CSEdge<DataRecord>> where DataRecord : IVector3DConvertable
    {

        public DataRecord a;
        public DataRecord b;
        private IEqualityComparer<DataRecord> comparer;

        public CSEdge(DataRecord a, DataRecord b, IEqualityComparer<DataRecord> comparer)
        {
            this.a = a;
            this.b = b;
            this.comparer = comparer;
        }

        public EVector3D getMean()
        {
            return (a.ToEVector3D_m() + b.ToEVector3D_m()) / 2;
        }
        public double length()
        {
            return (a.ToEVector3D_m() - b.ToEVector3D_m()).len();
        }

        /// <summary>
        /// An edge equals another when the endpoints match in the same order or reversed, so (p,q)
        /// equals (q,p).
        /// </summary>
        public bool Equals(CSEdge<DataRecord> other)
        {
            bool d = comparer.Equals(this.a, other.a) &&
                     comparer.Equals(this.b, other.b);
            bool c = comparer.Equals(this.a, other.b)     &&
                     comparer.Equals(this.b, other.a);
            
            return d|c;
        }


        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            return obj is CSEdge<DataRecord> && Equals((CSEdge<DataRecord>)obj);
        }

        /// <summary>
        /// Combining with &amp; is symmetric, so (p,q) and (q,p) hash the same, matching the
        /// direction-free equality above.
        /// </summary>
        public override int GetHashCode()
        {
            return a.GetHashCode() & b.GetHashCode();
        }

        /// <summary>
        /// Both null gives true and exactly one null gives false before the member Equals is
        /// called, so neither side is dereferenced when null.
        /// </summary>
        static public bool operator ==(CSEdge<DataRecord> left, CSEdge<DataRecord> right)
        {
            // check for null on left side
            if (Object.ReferenceEquals(left, null))
            {
                if (Object.ReferenceEquals(right, null))
                {
                    // null == null = true.
                    return true;
                }
                // Only the left side is null.
                return false;
            }

            if (Object.ReferenceEquals(right, null)) { return false; }

            return left.Equals(right);
        }

        static public bool operator !=(CSEdge<DataRecord> left, CSEdge<DataRecord> right)
        {
            return !(left == right);
        }
    }
}
