/*
 * Holds a point as three public doubles and subtracts two points component by component; the
 * two-argument constructor sets Z to zero.
 */
namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Helper_Classes
{
    public class Vector
    {
        public double X;
        public double Y;
        public double Z;


        public Vector(double x, double y)
        {
            X = x;
            Y = y;
            Z = 0;
        }
        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Returns a new Vector equal to v2 minus v1, so neither operand is changed.
        /// </summary>
        public static Vector operator -(Vector v2, Vector v1)
        {
            return new Vector(v2.X - v1.X, v2.Y - v1.Y, v2.Z - v1.Z);
        


        }
    }
}
