using System;
using System.Linq;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry {
    /// <summary>
    /// Finds the rotation and translation that best map PointSet1 onto PointSet2, pairing points by
    /// index.
    /// </summary>
    public class EKabschPointCloudFitting {


        // uses the Kabsch algorithm to determine the closest rotation matrix and translation to move pointset1 to pointset2 that are defined by ID

        // This is a simple Method to calculate a optimal transformation between two point sets. It is based on 

        // Kabsch, W. (1976) "A solution for the best rotation to relate two sets of vectors"


        public void getRotationMatrix( List<EVector3D> PointSet1, List<EVector3D> PointSet2, ref EMatrix3D RotationMatrix, ref EVector3D Translation ) {
            int l1 = PointSet1.Count();
            int l2 = PointSet2.Count();

            // Only the first min(l1, l2) pairs are used; empty input gives NaN centroids.
            int l = Math.Min( l1, l2 );

            // Determine the means

            double X1Mean = 0;
            double Y1Mean = 0;
            double Z1Mean = 0;


            for ( int i = 0 ; i < l ; i++ ) {
                X1Mean += PointSet1[ i ].x;
                Y1Mean += PointSet1[ i ].y;
                Z1Mean += PointSet1[ i ].z;
            }



            EVector3D C1 = new EVector3D( X1Mean / l, Y1Mean / l, Z1Mean / l );


            // Determine the means 2

            double X2Mean = 0;
            double Y2Mean = 0;
            double Z2Mean = 0;


            for ( int i = 0 ; i < l ; i++ ) {
                X2Mean += PointSet2[ i ].x;
                Y2Mean += PointSet2[ i ].y;
                Z2Mean += PointSet2[ i ].z;
            }




            EVector3D C2 = new EVector3D( X2Mean / l, Y2Mean / l, Z2Mean / l );




            // Form Zero Mean matrices

            List<EVector3D> V1 = new List<EVector3D>();
            List<EVector3D> V2 = new List<EVector3D>();


            // in matrix notation V1 - C1 in matlab
            for ( int i = 0 ; i < l ; i++ )
                V1.Add( PointSet1[ i ] - C1 );


            // in matrix notation V2 - C2 in matlab
            for ( int i = 0 ; i < l ; i++ )
                V2.Add( PointSet2[ i ] - C2 );


            // Form the correlation matrix

            EMatrix H = new EMatrix( 3, 3 ); // initialize correlation matrix as 3x3


            // H =   V1' * V2    equivalent to ...use matlab notation

            // H is equal to V1^T * V2

            for ( int i = 0 ; i < 3 ; i++ ) {
                for ( int j = 0 ; j < 3 ; j++ ) {


                    double cVi = 0;

                    for ( int k = 0 ; k < l ; k++ ) // do product of " = A + [A0 A1 A2  *  B0  B1 B2]  "
                    {

                        double A = 0;
                        double B = 0;


                        if ( i == 0 )
                            A = V1[ k ].x;

                        if ( i == 1 )
                            A = V1[ k ].y;

                        if ( i == 2 )
                            A = V1[ k ].z;


                        if ( j == 0 )
                            B = V2[ k ].x;

                        if ( j == 1 )
                            B = V2[ k ].y;

                        if ( j == 2 )
                            B = V2[ k ].z;






                        cVi += A * B;  // C is the new vector

                    }

                    H[ i, j ] = cVi;

                }



            }


            // Compute the Singular Value Decomposition

            EMatrix U, S, Vt;


            H.SVD( out U, out S, out Vt );



            EMatrix EMatrixResult = U * Vt.t();

            // A negative determinant means a reflection; flipping the sign of the last singular
            // direction forces a proper rotation.
            if ( EMatrixResult.det() < 0 ) {
                EMatrix r = EMatrix.Eye( 3 );
                r[ 2, 2 ] = EMatrixResult.det();

                EMatrixResult = U * r * Vt.t();
            }



            RotationMatrix = new EMatrix3D( EMatrixResult );


            // The translation uses the transpose of the rotation, so callers must apply it in that
            // same convention.
            Translation = C2 - RotationMatrix.t() * C1;

        }

    }
}
