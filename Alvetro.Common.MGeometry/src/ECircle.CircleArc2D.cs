using System;

namespace Alvetro.Common.MGeometry {
    public class ECircle2D : I2DParametric {
        protected EVector2D _center;
        protected double _radius;

        /// <summary>
        /// The sign of the radius is dropped.
        /// </summary>
        public ECircle2D( EVector2D c, double r ) {
            _center = new EVector2D( c );
            _radius = Math.Abs( r );
        }

        public EVector2D f( double t ) {
            throw new NotSupportedException();
        }

        public double t( EVector2D p ) {
            throw new NotSupportedException();
        }

        #region // properties

        public EVector2D Center { get { return _center; } }

        #endregion

        #region // usefull methods

        /// <summary>
        /// Returns the nearer of the two points where the line through p and the centre crosses the
        /// circle.
        /// </summary>
        public virtual bool Project( EVector2D p, ref EVector2D ip ) {
            // if the point is the center it's not possible to intersect
            if ( p.equalTo( _center ) )
                return false;

            // create a ray from p to cir.Center and intersect with cir
            ELine2D r = new ELine2D( p, _center );
            EVector2D ip1 = null;
            EVector2D ip2 = null;
            switch ( this.Intersect( r, ref ip1, ref ip2 ) ) {
                case 1: {
                        ip = ip1;
                        return true;
                    }
                case 2: {
                        if ( p.SquaredDistance( ip1 ) < p.SquaredDistance( ip2 ) )
                            ip = ip1;
                        else
                            ip = ip2;

                        return true;
                    }
            }

            return false;
        }


        /// <summary>
        /// Works relative to the centre using the standard discriminant r²·d² - det², where d is
        /// the squared length of the direction. The order of the returned points depends on the
        /// sign of dy.
        /// </summary>
        public virtual int Intersect( ELine2D line, ref EVector2D ip1, ref EVector2D ip2 ) {
            // ok, this is basically the old fashioned way of intersecting a line and a circle.
            // using a distance formula which requires stupid square roots.
            // start by converting all these silly line segments with point of origin with offset 'c' to a fixed origin of (0,0)

            EVector2D p1 = line.Origin - _center;
            EVector2D p2 = line.Origin + line.Direction - _center;

            double dx = p2.x - p1.x;
            double dy = p2.y - p1.y;
            double det = EVector2D.det( p1, p2 );// p1.x * p2.y - p2.x*p1.y; // eh yea, you know the one
            double d = p1.SquaredDistance( p2 ); // d formula, you know pythagoras
            double dr = _radius * _radius * d - det * det; // shamless stolen distanceformula, here we determine if we got any sqrts to deal with


            // Positive gives two points, exactly zero gives a tangent, negative gives none.
            if ( dr > 0 ) // if it's greater than 0 we got two intersections
            {
                double sqrt = Math.Sqrt( dr ); // well, sqrt man
                double sqrdy = dx * sqrt; // get them sqrt values (note: normal division)
                double sqrdx = Math.Abs( dy * sqrt );
                // gj with the calcs
                p1.x = det * dy;
                p2.x = p1.x;
                if ( dy < 0.0 ) {
                    p1.x -= sqrdy;
                    p2.x += sqrdy;
                } else {
                    p1.x += sqrdy;
                    p2.x -= sqrdy;
                }
                p1.y = -det * dx;
                p2.y = p1.y;
                p1.y += sqrdx;
                p2.y -= sqrdx;

                p1 /= d;// hey, its ok to do this with vectors!
                p2 /= d;
                p1 += _center; //yea, we gotta make end result offset compatible in case origin was off origo.
                p2 += _center;

                // gratz!
                ip1 = p1;
                ip2 = p2;
                return 2;
            }
            if ( dr == 0.0 ) // also know as "that was lused"
            {
                p1.x = det * dy;
                p1.y = -det * dx;
                p1 /= d;
                p1 += _center;

                ip1 = p1;
                return 1;
            }

            return 0;
        }

        #endregion
    }

    public class EArc2D : ECircle2D {
        protected double _startAngle;
        protected double _endAngle;

        /// <summary>
        /// arcLength is in radians, measured counterclockwise from start. If the end angle comes
        /// out below the start, it is lifted by 2π.
        /// </summary>
        public EArc2D( EVector2D c, double r, EVector2D start, double arcLength ) : base( c, r ) {

            _startAngle = ( start - _center ).anglexRAD();
            _endAngle = _startAngle + arcLength;
            if ( _startAngle > _endAngle )
                _endAngle += 2.0 * Math.PI;
        }

        #region // usefull methods

        /// <summary>
        /// Filters the circle hits to those on the arc. A single surviving hit is always put in
        /// ip1.
        /// </summary>
        public override int Intersect( ELine2D line, ref EVector2D ip1, ref EVector2D ip2 ) {
            int n = base.Intersect( line, ref ip1, ref ip2 );
            switch ( n ) {
                case 1: {
                        // compute the anglex and compare
                        if ( !Intersect( ( ip1 - _center ).anglexRAD() ) )
                            ip1 = null;

                        return ip1 != null ? 1 : 0;
                    }
                case 2: {
                        if ( !Intersect( ( ip1 - _center ).anglexRAD() ) )
                            ip1 = null;
                        if ( !Intersect( ( ip2 - _center ).anglexRAD() ) )
                            ip2 = null;

                        if ( ip1 != null && ip2 != null )
                            return 2;
                        else if ( ip1 != null )
                            return 1;
                        else if ( ip2 != null ) {
                            ip1 = ip2;
                            return 1;
                        }

                        break;
                    }
            }

            return 0;
        }

        /// <summary>
        /// Also tries angle + 2π, because the arc range may extend past 2π.
        /// </summary>
        public bool Intersect( double angle ) {
            if ( angle >= _startAngle && angle <= _endAngle )
                return true;

            angle += 2.0 * Math.PI;
            if ( angle >= _startAngle && angle <= _endAngle )
                return true;

            return false;
        }

        #endregion

        #region // properties

        public double StartAngle { get { return _startAngle; } }
        public double EndAngle { get { return _endAngle; } }

        #endregion
    }


}
