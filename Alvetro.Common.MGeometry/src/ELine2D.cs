/*
 * Models an unbounded 2D line as origin _p plus t times direction _v, where f maps t to a point
 * and t maps a point back to the parameter of its perpendicular foot. Project chains the two, and
 * circle intersection is handed to ECircle2D. ERay2D keeps the same parameterization but accepts
 * only t >= 0, snapping |t| < 1e-8 to the origin.
 */
using System;

namespace Alvetro.Common.MGeometry {
    public class ELine2D : I2DParametric {
        protected EVector2D _p, _v, _n;

        public ELine2D( EVector2D p1, EVector2D p2 ) {
            _p = new EVector2D( p1 );
            _v = new EVector2D( p2 - p1 );
            // _n comes from _v.hat() and is normalized only when its length is positive, so a
            // zero-length line keeps a zero normal.
            _n = _v.hat();
            if ( _n.Length > 0 )
                _n.normalize();
        }


        public EVector2D f( double t ) {
            return new EVector2D( _p + _v * t );
        }

        public double t( EVector2D p ) {
            // The parameter is a dot product over the squared length. With origin (0,0), direction
            // (2,0) and p = (1,5), this gives 2/4 = 0.5, and f(0.5) = (1,0). A zero direction
            // returns double.MaxValue instead of dividing by zero.
            double n2 = _v.squaredlen();
            if ( n2 > 0 )
                return _v * ( p - _p ) / n2;

            return double.MaxValue;
        }

        #region // properties

        public EVector2D Origin { get { return _p; } }
        public EVector2D Direction { get { return _v; } }
        public EVector2D Normal { get { return _n; } }

        #endregion

        #region // usefull methods

        public virtual bool Project( EVector2D p, ref EVector2D ip ) {
            ip = f( t( p ) );
            return true;
        }

        public virtual int Intersect( ELine2D line, ref EVector2D ip ) {
            // check determinant (- >len /abs(len))
            double d = _v.dot( line.Normal );
            // This is an exact zero test: a direction orthogonal to the other line's normal
            // reports no intersection, with no tolerance.
            if ( d != 0 ) {
                double t = line.Normal.dot( line.Origin - _p ) / d;
                ip = f( t );
                return 1;
            }

            return 0;
        }

        public int Intersect( ECircle2D cir, ref EVector2D ip, ref EVector2D ipCir ) {
            return cir.Intersect( this, ref ip, ref ipCir );
        }

        #endregion
    }



    public class ERay2D : ELine2D {
        // a line with no negative t values
        public ERay2D( EVector2D p1, double angleRAD ) : base( p1, p1 ) {
            // The base call with p1 twice only sets the origin. The direction becomes the unit x
            // vector rotated by angleRAD, and the normal is rebuilt from it.
            _v = new EVector2D(1,0);
            _v.rotateRAD( angleRAD );
            _n = _v.hat();
        }


        public override bool Project( EVector2D p, ref EVector2D ip ) {

            double t = this.t( p );
            if ( Math.Abs( t ) < 1e-8 ) {
                ip = f( 0 );
                return true;
            }

            if ( t > 0 ) {
                ip = f( t );
                return true;
            }

            return false;
        }

        public override int Intersect( ELine2D line, ref EVector2D ip ) {
            // check determinant (- >len /abs(len))
            double d = _v.dot( line.Normal );
            if ( d != 0 ) {
                double t = line.Normal.dot( line.Origin - _p ) / d;
                if ( Math.Abs( t ) < 1e-8 ) {
                    ip = f( 0 );
                    return 1;
                }
            
                if ( t > 0 ) {
                    ip = f( t );
                    return 1;
                }

            }

            return 0;
        }

    }

}
