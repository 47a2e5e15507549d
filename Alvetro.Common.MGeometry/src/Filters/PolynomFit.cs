/*
 * Fits polynomials to 2D points by least squares. fit solves the normal equations once over all
 * points, while RunningLeastSquare keeps exponentially weighted normal-equation sums and solves
 * them again after each sample.
 */
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry.Filters
{
  public class PolynomFit
  {
    /// <summary>
    /// Returns coefficients lowest power first, with dimensions coefficients in all. Example:
    /// (0,1), (1,3), (2,5) with dimensions 2 give [1, 2]. Returns null when M.i() yields null.
    /// </summary>
    public static double[] fit(List<EVector2D> point, int dimensions)
    {
      EMatrix m = new EMatrix(point.Count, dimensions);
      EMatrix b = new EMatrix(point.Count, 1);
      int y = 0, x;
      for (; y < point.Count; y++)
      {
        double v = 1;
        for (x = 0; x < dimensions; x++)
        {
          m[y, x] = v;
          v *= point[y].x;
        }
        b[y, 0] = point[y].y;
      }
      EMatrix M = m.t() * m;
      M = M.i();
      if (M == null)
        return null;
      m = M * m.t() * b;
      double[] reval = new double[dimensions];
      y = 0;
      for (; y < dimensions; y++)
        reval[y] = m[y, 0];
      return reval;
    }
  }

  public class RunningLeastSquare
  {
    EMatrix L;
    EMatrix R;
    int order;
    double ff;
    double ff1_inv;

    public RunningLeastSquare(int order, double forgetFactor)
    {
      ff = forgetFactor;
      ff1_inv = 1 / (forgetFactor + 1);
      this.order = order;
      L = new EMatrix(order + 1, order + 1);
      R = new EMatrix(order + 1, 1);
    }

    /// <summary>
    /// Each sample is blended in as (old*ff + new) / (ff + 1). L[o2,o] tracks X^(o+o2) and R[o]
    /// tracks Y*X^o. v needs order+1 entries and keeps its old values when L.i() yields null.
    /// </summary>
    public void measure(double X, double Y, double[] v)
    {
      double x = 1;
      int o, o2;
      for (o = 0; o <= order; o++)
      {
        R[o, 0] = (R[o, 0] * ff + Y * x) * ff1_inv;
        double xx = 1;
        for (o2 = 0; o2 <= order; o2++)
        {
          L[o2, o] = (L[o2, o] * ff + xx * x) * ff1_inv;
          xx *= X;
        }
        x *= X;
      }
      EMatrix LL = L.i();
      if (LL == null)
        return;
      LL *= R;
      for (o = 0; o <= order; o++)
        v[o] = LL[o, 0];
    }
  }
}
