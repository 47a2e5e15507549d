/*
 * Holds three public double fields, x, y and r, without any behavior.
 */
namespace Alvetro.Common.MGeometry
{
    public class Circle
    {
        public double x, y, r;
    }
}
