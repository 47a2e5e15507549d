/*
 * Small tolerance-based checks on doubles, plus bounds-checked array helpers.
 */
using System;

namespace Alvetro.Common.MGeometry {
    public static partial class extensions {


        public static bool isApprox( this double k, double thisvalue ) {
            return Math.Abs( thisvalue - k ) < 1e-8;
        }

        public static bool isInteger( this double m ) {

            // m counts as integral when rounding to a whole number and rounding to ten decimals
            // agree: 3.00000000001 passes, while 2.5 fails because Math.Round gives 2.
            double val1 = Math.Round( m );
            double val2 = Math.Round( m, 10 );

            return val1 == val2;
        }

        public static bool isInRange( this double m, double a, double b ) {

            // Scaling by 1e6 and rounding widens the range by about half a millionth: m =
            // 1.0000004 with b = 1 gives 1000000 and passes.
            double _m = Math.Round( m * 1000000 );
            double _a = Math.Round( a * 1000000 );
            double _b = Math.Round( b * 1000000 );

            return _a <= _m && _m <= _b;
        }

        public static bool equals( this long[] a, long[] b ) {
            // A null b returns false, while a null a throws when its Length is read.
            if ( b == null )
                return false;
            if ( a.Length != b.Length )
                return false;
            for ( int i = 0; i < a.Length; ++i ) {
                if ( a[ i ] != b[ i ] )
                    return false;
            }

            return true;
        }

        public static bool isDigit( this char m ) {
            return ( '0' <= m && m <= '9' );
        }

        public static bool fitsIndex( this string[] a, int index ) {
            return ( 0 <= index && index < a.Length );
        }

        public static bool get( this string[] a, int index, out string s ) {
            if ( 0 <= index && index < a.Length ) {
                s = a[ index ];
                return true;
            } else {
                // s is null whenever the index is out of range.
                s = null;
                return false;
            }
        }

    }
}
