/*
 * Runs a linear Kalman filter whose state vector grows as states are added, with continuous
 * dynamics in F and drift variances in W. Callers add states, link derivatives in F and record the
 * cycle's measurements with measure. They then call loop, which discretizes the model into PHI and
 * Q, predicts, applies the measurement update, and clears H and the measurement count.
 */
using System;

namespace Alvetro.Common.MGeometry {
    public class Kalman {
        public EMatrix z; // measurement vector
        public EMatrix x; // state vector
        public EMatrix P; // system state covariance
        public EMatrix H; // measurement sensitivity matrix
        public EMatrix R; // measurement disturbance
        public EMatrix F; // state sensitivity matrix
        public EMatrix PHI; // state transition matrix
        public EMatrix Q; // system disturbance
        public EMatrix W; // state disturbance
        // System disturbance (Q) is
        // computed internally

        int measurements = 0; //Number of measurements

        /// <summary>
        /// The measurements counter is not copied, so a copy writes its next measurement into row 0
        /// of z, H and R.
        /// </summary>
        public Kalman( Kalman copyFrom ) {
            z = new EMatrix( copyFrom.z );
            x = new EMatrix( copyFrom.x );
            P = new EMatrix( copyFrom.P );
            H = new EMatrix( copyFrom.H );
            R = new EMatrix( copyFrom.R );
            F = new EMatrix( copyFrom.F );
            PHI = new EMatrix( copyFrom.PHI );
            Q = new EMatrix( copyFrom.Q );
            W = new EMatrix( copyFrom.W );
        }

        public Kalman() {
            z = new EMatrix();
            x = new EMatrix();
            P = new EMatrix();
            H = new EMatrix();
            R = new EMatrix();
            F = new EMatrix();
            PHI = new EMatrix();
            Q = new EMatrix();
            W = new EMatrix();
        }

        public int addState( double drift ) {
            // F is square, so its size is the current state count and becomes the new state's
            // index.
            int pos = F.X;

            F.resize( pos + 1, pos + 1 );
            x.resize( pos + 1, 1 );
            P.resize( pos + 1, pos + 1 );
            W.resize( pos + 1, pos + 1 );
            H.resize( z.Y, pos + 1 );

            // The large initial variance lets the first measurements set the state, and W holds
            // drift squared as process noise.
            P[ pos, pos ] = 1e4; // arbitrary large
            W[ pos, pos ] = drift * drift;

            return pos;
        }

        public EVector3D getStateData3D( int state ) {
            return new EVector3D( x[ state, 0 ], x[ state + 1, 0 ], x[ state + 2, 0 ] );
        }

        public double getStateData( int state ) {
            return x[ state, 0 ];
        }

        public EVector3D getStateError3D( int state ) {
            return new EVector3D( P[ state, state ], P[ state + 1, state + 1 ], P[ state + 2, state + 2 ] );
        }

        public double getStateError( int state ) {
            return P[ state, state ];
        }

        public int addState3D( double driftX, double driftY, double driftZ ) {
            int pos = F.X;

            F.resize( pos + 3, pos + 3 );
            x.resize( pos + 3, 1 );
            P.resize( pos + 3, pos + 3 );
            W.resize( pos + 3, pos + 3 );
            H.resize( z.Y, pos + 3 );

            P[ pos, pos ] = 1e2; // arbitrary large
            P[ pos + 1, pos + 1 ] = 1e2;
            P[ pos + 2, pos + 2 ] = 1e2;

            W[ pos, pos ] = driftX * driftX;
            W[ pos + 1, pos + 1 ] = driftY * driftY;
            W[ pos + 2, pos + 2 ] = driftZ * driftZ;
            return pos;
        }

        /// <summary>
        /// Links three consecutive states: setDerivited3D(p, v, 1) makes each position component
        /// change at the rate of the matching velocity component.
        /// </summary>
        public void setDerivited3D( int state, int dState, double factor ) {
            F[ state, dState ] = factor;
            F[ state + 1, dState + 1 ] = factor;
            F[ state + 2, dState + 2 ] = factor;
        }

        public void setDerivited( int state, int dState, double factor ) {
            F[ state, dState ] = factor;
        }

        public void measure( int state, double value, double error ) {
            // Rows of z, H and R grow only when needed, so once loop resets the counter, earlier
            // rows are overwritten in place. Each call fills one row, with H selecting the
            // measured state and R holding error squared.
            if ( z.Y <= measurements )
                z.resize( measurements + 1, 1 );
            if ( H.Y <= measurements )
                H.resize( measurements + 1, H.X );
            if ( R.Y <= measurements )
                R.resize( measurements + 1, measurements + 1 );
            z[ measurements, 0 ] = value;
            R[ measurements, measurements ] = error * error;
            H[ measurements, state ] = 1;
            measurements++;
        }

        public void measure3D( int state, EVector3D val, EVector3D error ) {
            measure( state, val.x, error.x );
            measure( state + 1, val.y, error.y );
            measure( state + 2, val.z, error.z );
        }

        public virtual void init_PHI( double dt ) {
            EMatrix Phi_Q = ( new EMatrix( x.Y * 2, x.Y * 2 ) ) ;

            int px = x.Y;

            // Van Loan construction: -F, W and F transposed are placed as blocks of a 2n by 2n
            // matrix, scaled by dt and exponentiated. PHI is the transposed lower-right block, and
            // Q is PHI times the upper-right block.
            Phi_Q.insert( 0, 0, -F );
            Phi_Q.insert( 0, px, W );
            Phi_Q.insert( px, px, F.t() );
            Phi_Q *= dt;
            Phi_Q = Phi_Q.ExpMatrix( 200 );
            PHI = Phi_Q.range( px, px, px, px ).t();
            Q = PHI * Phi_Q.range( 0, px, px, px );
        }

        public EMatrix loop( double dt ) // *** performs a pass, returns estimate
        {
            init_PHI( dt );

            EMatrix Y;
            // Ht is the same object as H, not its transpose; Y holds the transpose.
            EMatrix Ht = H;

            P = PHI * P * PHI.t() + Q;
            x = PHI * x;
            Y = Ht.t();
            EMatrix K;
            try {
                K = ( P * Y ) * ( Ht * P * Y + R ).i();
            } catch ( Exception ) {
                // If the innovation matrix cannot be inverted, P is reset to identity and the gain
                // is retried. A second failure returns the predicted H*x and keeps the
                // measurements for the next call.
                P = EMatrix.Eye( P.X );
                try {
                    K = ( P * Y ) * ( Ht * P * Y + R ).i();
                } catch ( Exception ) {
                    return H * x;

                }

            }

            x = x + K * ( z - Ht * x );
            P = P - K * Ht * P;
            // The estimate is taken in measurement space before H is zeroed.
            EMatrix r = H * x;
            H *= 0; // setting the matrix size to zero -> insert does also set the size of the matrix
            measurements = 0;

            return r;
        }

        public EMatrix predict( double dt, out EMatrix covar ) // returns estimate without measuring. returns covarianve of prediction
        {
            // Leaves x and P unchanged but overwrites PHI and Q through init_PHI.
            init_PHI( dt );
            covar = EMatrix.Diag( PHI * P * PHI.t() + Q );
            return PHI * x;
        }
    }
}
