using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Alvetro.Common.MGeometry
{
    public static partial class extensions
    {
        /// <summary>
        ///	Get the item in a vector at position nearest in value to given item.
        /// </summary>
        public static T BinarySearchForNearestObject<T>( this List<T> v, double item, Func<T, double> gg, bool extrapolate ) where T : class
        {
            int index = BinarySearchForNearestIndex(v,item,gg,extrapolate);

            if ( index == -1 ) // failed search
                return null;

            return v[ index ];
        }

        /// <summary>
        /// Assumes v is sorted ascending by gg. Returns -1 for an empty list, or when the item lies
        /// outside the range and extrapolate is false.
        /// </summary>
        public static int BinarySearchForNearestIndex<T>( this List<T> v, double item, Func<T, double> gg, bool extrapolate )
        {

            if ( v.Count == 0 ) // empty list
                return -1;            

            if ( v.Count == 1 ) // list with one item
                return 0;            

            // Here upper is the low index and lower the high one; the names are swapped against
            // the values they hold.
            int upper = 0;
            int lower = v.Count - 1;
            int middle = 0;

            double elower = gg( v[ upper ] );
            double eupper = gg( v[ lower ] );

            double emiddle = 0.0;

            // check if item is within list object range
            if ( !extrapolate )
            {
                if ( item < elower ) // below lower
                    return -1;

                if ( item > eupper ) // above upper
                    return -1;

            }

            // first do a Binary search for value
            while ( ( lower - upper > 1 ) )
            {

                middle = ( lower + upper ) / 2;

                emiddle = gg( v[ middle ] );

                if ( item > emiddle ) /// middle is lower than value

                {
                    upper = middle;
                    elower = emiddle;
                }
                else
                if ( item < emiddle ) /// middle is higher than value

                {
                    lower = middle;
                    eupper = emiddle;
                }
                else
                {
                    // not close enough to approximate .. exact hit... therefore we return
                    return middle;
                }

            }

            // We have now narrowed the values so that they are closest to item, now we need to select the best approximation and need to swap to approximation

            // shift boundaries

            double dL = item - elower; // distance between item and current lower bound
            double dU = eupper - item; // distance between item and current upper bound


            // On a tie the lower index wins; for 1, 3 and item 2 index 0 is returned.
            if ( dL <= dU )
                return upper;
            else // dL > dU
                return lower;
        }

        public static bool IsSorted( this List<double> v )
        {
            // determine our sorting order
            return Geometry.IsSorted( v, true );
        }

        /// <summary>
        /// Gives i, the low index of the bracketing pair, and frac, the position between them; for
        /// 10 and 20 with item 15 that is i = 0 and frac = 0.5. When extrapolating, frac falls
        /// outside 0..1.
        /// </summary>
        public static bool BinarySearchForIndexAndFrac<T>( this List<T> v, double item, Func<T, double> gg, bool extrapolate, out int i, out double frac )
        {
            // initialize output values
            i = 0;
            frac = 0.0;             

            // Fewer than two entries give no interval to interpolate in.
            if ( v.Count < 2 ) // list with one item
                return false;

            int upper = 0;
            int lower = v.Count - 1;
            int middle = 0;

            double elower = gg( v[ upper ] );
            double eupper = gg( v[ lower ] );

            double emiddle = 0.0;

            // check if item is within list object range
            if ( !extrapolate )
            {
                if ( item < elower ) // below lower
                    return false;

                if ( item > eupper ) // above upper
                    return false;

            }
         
           // first do a Binary search for value
            while ( ( lower - upper > 1 ) )
            {

                middle = ( lower + upper ) / 2;

                emiddle = gg( v[ middle ] );

                if ( item > emiddle ) /// middle is lower than value

                {
                    upper = middle;
                    elower = emiddle;
                }
                else
                if ( item < emiddle ) /// middle is higher than value

                {
                    lower = middle;
                    eupper = emiddle;
                }
                else
                {
                    // not close enough to approximate .. exact hit... therefore we return
                    i = middle;
                    frac = 0;
                    return true;

                }

            }

            // We have now narrowed the values so that they are closest to item, now we need to calculate parameters

            i = upper;
            // Equal neighbouring keys make the divisor zero, so frac becomes NaN or infinite.
            frac = ( item - elower ) / ( eupper - elower );

            return true;
        }

        /// <summary>
        ///	Get the index of an item in a vector at position nearest in value to given item.
        /// </summary>
        /// <param name="v">Vector of doubles</param>
        /// <param name="item">A double proposing to be in the vector</param>
        public static int BinarySearchForNearest( this List<double> v, double item )
        {

            // List.BinarySearch needs ascending order and returns the bitwise complement of the
            // insertion point when the item is missing.
            int getIndex = v.BinarySearch( item );
            if ( getIndex < 0 )
                getIndex = (~getIndex); // if not found, index of match point

            if ( getIndex == 0 ) // on the left edge
            {
                return getIndex;
            }

            if ( getIndex == v.Count ) // on the right edge
            {
                return ( v.Count - 1 );
            }


            // at this point we are exactly in right place, however, we want to insert between two entities rather than at one of the edges

            double dL = v[ getIndex ] - item; // distance to right side
            double dR = ( item - v[ getIndex - 1 ] ); // distance to left side

            // we should return lower returning only one at nearest proximity

            return dL < dR ? getIndex : getIndex - 1;

        }


        /// <summary>
        ///	Get the index of an item in a vector at position nearest in value to given item.
        /// </summary>
        public static int BinarySearchForNearest( this List<int> v, int item )
        {

            int getIndex = v.BinarySearch( item );
            if ( getIndex < 0 )
                getIndex = ( ~getIndex ); // if not found, index of match point

            if ( getIndex == 0 ) // on the left edge
            {
                return getIndex;
            }

            if ( getIndex == v.Count ) // on the right edge
            {
                return ( v.Count - 1 );
            }


            // at this point we are exactly in right place, however, we want to insert between two entities rather than at one of the edges

            double dL = v[ getIndex ] - item; // distance to right side
            double dR = ( item - v[ getIndex - 1 ] ); // distance to left side

            // we should return lower returning only one at nearest proximity

            return dL < dR ? getIndex : getIndex - 1;

        }

        #region// read & write

        /// <summary>
        /// Writes X, Y and Z as three doubles; ReadEVector3D must read them back in the same order.
        /// </summary>
        public static void Write( this BinaryWriter bw, EVector3D vector )
        {
            bw.Write( vector.X );
            bw.Write( vector.Y );
            bw.Write( vector.Z );
        }

        public static EVector3D ReadEVector3D( this BinaryReader br )
        {
            double x = br.ReadDouble();
            double y = br.ReadDouble();
            double z = br.ReadDouble();

            return new EVector3D( x, y, z );
        }
        #endregion
    }
}
