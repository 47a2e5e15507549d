/*
 * Loop helpers for lists: a list counts as a loop when its last element repeats its first, and
 * makeLoop appends a copy of the first element. hash delegates to Geometry.calculateHash.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry {
    public static partial class extensions {

        public static int hash( this IEnumerable<EVector3D> v ) {
            return Geometry.calculateHash( v );
        }

        public static int hash( this IEnumerable<List<EVector3D>> vv ) {
            return Geometry.calculateHash( vv );
        }

        public static bool isLoop( this IList<EVector3D> v ) {
            if ( v == null )
                return false;

            if ( v.Count < 2 )
                return false;

            // Point lists need only two entries and compare through equalTo, while the double and
            // int overloads need three and use exact ==.
            return v.First().equalTo( v.Last() );
        }

        public static void makeLoop( this List<EVector3D> v ) {
            if ( v == null )
                return;

            if ( v.Count < 2 )
                return;

            // The copy is appended unconditionally, so calling makeLoop on a list that is already
            // a loop repeats the first point again.
            v.Add( new EVector3D( v[ 0 ] ) );
        }

        public static bool isLoop( this List<double> v ) {
            if ( v == null )
                return false;

            if ( v.Count < 3 )
                return false;

            return v.First() == v.Last();
        }

        /// <summary>
        /// Add the first value to make a looped vector
        /// </summary>
        /// <param name="v"></param>
        public static void makeLoop( this List<double> v ) {
            if ( v == null )
                return;

            if ( v.Count < 2 )
                return;

            v.Add( v[ 0 ] );
        }

        public static bool isLoop( this List<int> v ) {
            if ( v == null )
                return false;

            if ( v.Count < 3 )
                return false;

            return v.First() == v.Last();
        }

    }
}
