/*
 * Wraps a degree-1 Polynom.FitPolynomial fit of 2D points; y evaluates the fit and dydx returns
 * its slope.
 */
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    public class BestFitLine
    {
        private List<double> constants;
        private double x0;
        public BestFitLine(List<EVector2D> xy)
        {
            // With null or fewer than two points, constants stays null and both y and dydx return
            // NaN.
            if (xy == null || xy.Count < 2)
            {
                return;
            }
            this.constants = Polynom.FitPolynomial(xy, 1);
            this.x0 = xy[0].x;
        }
        public double y(double x)
        {
            if (this.constants == null)
            {
                return double.NaN;
            }

            // Evaluates the coefficients as powers of x − x0, constant term first, where x0 is the
            // first point's x.
            x -= this.x0;
            var res = constants[0];
            double xn = 1d;
            for (int i = 1; i < constants.Count; i++)
            {
                xn *= x;
                res += constants[i] * xn;
            }
            return res;
        }
        public double dydx()
        {
            if (this.constants == null)
            {
                return double.NaN;
            }
            return constants[1];
        }
    }
}
