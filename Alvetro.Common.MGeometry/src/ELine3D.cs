/*
 * Models a 3D line as origin plus t times direction, mirroring the 2D line's f and t pair, and
 * finds the mutually closest points of two lines. A 2D line is first lifted into EVector3D values
 * before that test.
 */
namespace Alvetro.Common.MGeometry {
    public class ELine3D : I3DParametric {
        protected EVector3D _p, _v;

        public ELine3D( EVector3D p1, EVector3D p2 ) {
            _p = new EVector3D( p1 );
            _v = new EVector3D( p2 - p1 );
        }

        public ELine3D( ELine3D line ) {
            _p = new EVector3D( line.Origin );
            _v = new EVector3D( line.Direction );
        }

        public ELine3D( ELine2D line ) {
            _p = new EVector3D( line.Origin );
            _v = new EVector3D( line.Direction );
        }

        #region // properties

        public EVector3D Origin { get { return _p; } }
        public EVector3D Direction { get { return _v; } }

        #endregion

        #region // implement methods

        public EVector3D f( double t ) {
            return new EVector3D( _p + _v * t );
        }

        public double t( EVector3D p ) {

            double n2 = _v.squaredlen();
            if ( n2 > 0 )
                return _v * ( p - _p ) / n2;

            return double.MaxValue;
        }

        #endregion

        #region // usefull methods

        public virtual bool Project( EVector3D p, ref EVector3D ip ) {
            ip = f( t( p ) );
            return true;
        }

        public virtual int Intersect( ELine2D line, ref EVector3D ip, ref EVector3D ipLine ) {
            ELine3D line3D = new ELine3D( line );
            return Intersect( line3D, ref ip, ref ipLine );
        }

        public virtual int Intersect( ELine3D line, ref EVector3D ip, ref EVector3D ipLine ) {
            // based on algorithm from comp.graphics.algorithms Frequently Asked Questions
            double a = this.Direction.dot( this.Direction );
            double b = this.Direction.dot( line.Direction );
            double c = line.Direction.dot( line.Direction );
            // d = |u|²|v|² - (u·v)² is zero for parallel or zero-length directions. Those cases
            // return 0 and leave ip and ipLine untouched.
            double d = c * a - b * b;
            
            if ( d > 0 ) {
                double e = 1 / d;
                EVector3D t = this.Origin - line.Origin;
                double tu = t.dot( this.Direction );
                double tv = t.dot( line.Direction );
                // s0 and s1 are the parameters of the mutually closest points, and 1 is returned
                // even for skew lines, where the two points differ. Example: this origin (0,0,0)
                // with direction (1,0,0), and other origin (0,1,1) with direction (0,1,0), give tu
                // = 0, tv = -1, s0 = 0 and s1 = -1, so ip = (0,0,0) and ipLine = (0,0,1).
                double s0 = ( b * tv - c * tu ) * e; // sc
                ip = this.f( s0 );
                double s1 = ( a * tv - b * tu ) * e; // tc
                ipLine = line.f( s1 );
                return 1;
            }

            return 0;
        }

        #endregion
    }

}
