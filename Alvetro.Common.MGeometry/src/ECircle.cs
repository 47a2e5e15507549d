/*
 * Fits circles to 2D points in several ways. GetCircleCenter2D intersects two perpendicular
 * bisectors for the exact circle through three points, and GetCircleValuesFromPoints solves an
 * algebraic least-squares system. GetCircleValuesFromRadius grid-searches a centre for a known
 * radius. The two Levenberg-Marquardt routines refine a centre, and in one case the radius,
 * lowering the private Sigma score step by step, and return (centre x, centre y, radius) packed in
 * an EVector3D. GetCircleStatistics scores a finished fit against its points.
 */
using System.Collections.Generic;
using System;

namespace Alvetro.Common.MGeometry
{
    public class ECircle
    {
        /// <summary>
        /// Working state of a Levenberg-Marquardt fit: centre (cir_a, cir_b), radius cir_r, mean
        /// absolute residual cir_s, and cir_g, the norm of the step's right-hand side. As a struct
        /// it is copied on assignment, so cir_2 = cir_1 takes a snapshot rather than sharing state.
        /// </summary>
        struct CircleFit
        {
            public double cir_a;
            public double cir_b;
            public double cir_r;
            public double cir_s;
            public double cir_i;
            public double cir_j;
            public double cir_g;
        }
        public List<EVector2D> PlaneDataPoints = new List<EVector2D>();

        public static EVector2D GetCircleCenter2D(EVector2D PointA, EVector2D PointB, EVector2D PointC)
        {

            // m_Ab and m_Bc are the slopes of the perpendicular bisectors of AC and CB, the
            // negative reciprocals of those chords' slopes. Equal y values on a chord divide by
            // zero and give infinite or NaN results, as do collinear points, whose matching slopes
            // make the final denominator zero.
            double m_Ab = -(PointA.x - PointC.x) / (PointA.y - PointC.y);
            double m_Bc = -(PointC.x - PointB.x) / (PointC.y - PointB.y);
            // Solves the two bisector equations for x. Example: A(1,0), B(-1,0), C(0,1) give m_Ab
            // = 1 and m_Bc = -1, so x = (0 + 0.5 + 0 - 0.5) / 2 = 0 and then y = 0, the centre of
            // the unit circle.
            double x = (PointA.y / 2 * (-1) + m_Ab * ((PointA.x + PointC.x) / 2) + PointB.y / 2 - m_Bc * ((PointB.x + PointC.x) / 2)) / (m_Ab - m_Bc);
            // y comes from the AC bisector, which passes through the midpoint of A and C.
            double y = m_Ab * x + (PointA.y + PointC.y) / 2 - m_Ab * ((PointA.x + PointC.x) / 2);
            return new EVector2D(x, y);
        }

        public static EVector3D GetCircleValuesFromRadius(List<EVector2D> dataPoints, double radius)
        {
            // An empty list returns null before any division by zero.
            if (dataPoints.Count == 0)
            {
                return null;
            }

            double avrX = 0;
            double avrY = 0;
            int n = 0;
            for (int i = 0; i < dataPoints.Count; i++)
            {
                avrX = dataPoints[i].x;
                avrY = dataPoints[i].y;
                n += 1;
            }

            avrX = avrX / n;
            avrY = avrY / n;

            List<EVector2D> planeDataPoints = new List<EVector2D>();
            for (int i = 0; i < dataPoints.Count; i++)
            {
                double x_ = dataPoints[i].x - avrX;
                double y_ = dataPoints[i].y - avrY;
                EVector2D coord_ = new EVector2D(x_, y_);
                planeDataPoints.Add(coord_);
            }

            double delta, deltaold;
            delta = double.MaxValue;
            double roughX, roughY;
            roughX = 0;
            roughY = 0;

            // Coarse search: every integer centre from -40 to 39 on both axes is scored by the
            // summed absolute gap between each point's distance and the given radius. The strict
            // comparison keeps the first lowest score on ties.
            for (int u = -40; u < 40; u++)
            {
                for (int v = -40; v < 40; v++)
                {
                    double temp_delta = 0;
                    for (int j = 0; j < dataPoints.Count; j++)
                    {
                        temp_delta += Math.Abs(Math.Sqrt(Math.Pow(dataPoints[j].x - u, 2) + Math.Pow(dataPoints[j].y - v, 2)) - radius);

                    }

                    if (temp_delta < delta)
                    {
                        delta = temp_delta;
                        roughX = u;
                        roughY = v;
                    }
                }
            }

            // Fine search: steps of 0.1 from -3.0 to +2.9 around the coarse centre, starting from
            // the coarse score so the result moves only on a strict improvement. Reachable centres
            // therefore lie in [-43, 41.9] on each axis.
            deltaold = delta;
            double bestX = roughX;
            double bestY = roughY;

            for (int u = -30; u < 30; u++)
            {
                for (int v = -30; v < 30; v++)
                {
                    double temp_delta = 0;
                    for (int j = 0; j < dataPoints.Count; j++)
                    {
                        temp_delta += Math.Abs(Math.Sqrt(Math.Pow(dataPoints[j].x - (roughX + 0.1 * u), 2) + Math.Pow(dataPoints[j].y - (roughY + 0.1 * v), 2)) - radius);

                    }

                    if (temp_delta < deltaold)
                    {
                        deltaold = temp_delta;
                        bestX = roughX + 0.1 * u;
                        bestY = roughY + 0.1 * v;
                    }
                }
            }
            // The z component carries the unchanged input radius.
            return new EVector3D(bestX, bestY, radius);
        }

        /// <summary>
        /// Mean absolute radial residual: for centre (0,0), radius 1 and points at distances 1 and
        /// 3, the result is (0 + 2) / 2 = 1. An empty list gives NaN.
        /// </summary>
        private static double Sigma(List<EVector2D> data, CircleFit fit)
        {
            if (data.Count == 0)
            {
                return double.NaN;
            }

            double sum = 0;
            for (int i = 0; i < data.Count; i++)
            {
                sum += Math.Abs(Math.Sqrt(Math.Pow((data[i].x - fit.cir_a), 2) + Math.Pow((data[i].y - fit.cir_b), 2)) - fit.cir_r);
            }
            return sum / data.Count;
        }

        /// <summary>
        /// Levenberg-Marquardt fit in which the radius stays at Circleradius and only the centre
        /// moves, with up to 199 outer iterations. sigma receives the final mean absolute residual.
        /// </summary>
        public static EVector3D GetCircleLevenbergMarquardtFixed(List<EVector2D> dataPoints,
            double Circleradius, ref double sigma)
        {
            double dLambda = 0.001;
            int bStop, i, j, k, nMaxIterations;
            // nMaxIterations caps both the outer count i and, separately, the count k of rejected
            // or invalid trial steps; k is never reset, so it sums rejections over all iterations.
            nMaxIterations = 199;
            // Damping grows tenfold after a rejected step and shrinks to 4% after an accepted one.
            double lambda_mult_inc = 10;
            double lambda_mult_dec = 0.04;
            double lambda;
            double divergence_fence = 1e6;
            double dx, dy, mod_dx_dy, normalized_x, normalized_y;
            double A, B, C, D, E, F, G, H, LLL, LLM, LMM, L1, M1, XX, rA, rB, rW;
            double epsilon = 3.0e-8;
            double bdrt, bdr, diagr, gammar, a0_change, b0_change;
            CircleFit cir_1 = new CircleFit();
            CircleFit cir_2;

            double sumX = 0;
            double sumY = 0;

            // dataPoints must be non-empty, since no points make the averages NaN. A point exactly
            // on the current centre also gives NaN through the normalisation below.
            int nPoints = dataPoints.Count;
            for (int n = 0; n < nPoints; n++)
            {
                sumX += dataPoints[n].x;
                sumY += dataPoints[n].y;
            }

            sumX /= nPoints;
            sumY /= nPoints;

            // Starting guess: the centroid raised by one radius on y, with the given radius.
            cir_1.cir_a = sumX;
            cir_1.cir_b = sumY + Circleradius;
            cir_1.cir_r = Circleradius;
            cir_1.cir_s = Sigma(dataPoints, cir_1);

            lambda = dLambda;
            bStop = 0;
            j = k = i = 0;
            // cir_2 holds the best accepted fit and cir_1 the trial.
            cir_2 = cir_1;

            while (++i < nMaxIterations)
            {
                if (bStop == 1)
                {
                    break;
                }

                // Per outer iteration, G and H average the unit vectors from the centre to the
                // points, LLL, LMM and LLM average their products, and D the distances. Together
                // they form the damped matrix [[LLL+λ, LLM, G], [LLM, LMM+λ, H], [G, H, 1+λ]].
                G = 0;
                H = 0;
                LLL = 0;
                LLM = 0;
                LMM = 0;
                L1 = 0;
                M1 = 0;
                D = 0;

                for (j = 0; j < nPoints; j++)
                {
                    dx = dataPoints[j].x - cir_2.cir_a;
                    dy = dataPoints[j].y - cir_2.cir_b;

                    mod_dx_dy = Math.Sqrt(dx * dx + dy * dy);
                    normalized_x = dx / mod_dx_dy;
                    normalized_y = dy / mod_dx_dy;
                    G += normalized_x;
                    H += normalized_y;
                    LLL += normalized_x * normalized_x;
                    LMM += normalized_y * normalized_y;
                    LLM += normalized_x * normalized_y;
                    D += mod_dx_dy;
                }

                G /= nPoints;
                H /= nPoints;
                LLL /= nPoints;
                LMM /= nPoints;
                LLM /= nPoints;
                D /= nPoints;

                // C and E measure how far centre plus radius times mean direction sits from the
                // centroid on each axis; F is radius minus mean distance.
                C = cir_2.cir_a + cir_2.cir_r * G - sumX;
                E = cir_2.cir_b + cir_2.cir_r * H - sumY;
                F = cir_2.cir_r - D;

                cir_2.cir_g = cir_1.cir_g = Math.Sqrt(C * C + E * E + F * F);

                bool bDone = false;
                while (true)
                {
                    // Cholesky factorisation of the damped 3x3 matrix, then forward and back
                    // substitution on (C, E, F): a0_change, gammar and b0_change are the steps for
                    // x, y and radius. A NaN from a negative square root fails every comparison
                    // below, so such a step ends up rejected.
                    A = LLL + lambda;
                    XX = LLM;
                    B = LMM + lambda;
                    bdrt = Math.Sqrt(A); // Bidiag1
                    M1 = XX / bdrt;
                    L1 = G / bdrt;
                    diagr = Math.Sqrt(B - M1 * M1); // Bidiag2
                    rW = (H - M1 * L1) / diagr;
                    rA = Math.Sqrt(1 + lambda - L1 * L1 - rW * rW);
                    bdr = C / bdrt;
                    rB = (E - M1 * bdr) / diagr;
                    b0_change = (F - L1 * bdr - rW * rB) / rA / rA;
                    gammar = (rB - rW * b0_change) / diagr;
                    a0_change = (bdr - M1 * gammar - L1 * b0_change) / bdrt;

                    // Converged when the summed step size, relative to 1 + radius, drops below
                    // 3e-8; cir_2 is kept as it is.
                    if ((Math.Abs(b0_change) + Math.Abs(a0_change) + Math.Abs(gammar)) / (1 + cir_2.cir_r) < epsilon)
                    {
                        bDone = true;
                        break;
                    }

                    cir_1.cir_a = cir_2.cir_a - a0_change;
                    cir_1.cir_b = cir_2.cir_b - gammar;

                    // A centre more than 1e6 from the origin ends the fit, which returns the last
                    // accepted values, not the diverging trial.
                    if (Math.Abs(cir_1.cir_a) > divergence_fence || Math.Abs(cir_1.cir_b) > divergence_fence)
                    {
                        bStop = 3;
                        bDone = true;
                        break;
                    }

                    // Only the centre takes its step; the radius stays fixed.
                    cir_1.cir_r = cir_2.cir_r;

                    // With the radius fixed this is reachable only for a non-positive
                    // Circleradius; the step is retried with more damping.
                    if (cir_1.cir_r <= 0)
                    {
                        lambda *= lambda_mult_inc;
                        if (++k > nMaxIterations)
                        {
                            bStop = 2;
                            bDone = true;
                            break;
                        }
                        continue;
                    }

                    cir_1.cir_s = Sigma(dataPoints, cir_1);

                    // A trial is accepted only if it lowers the mean absolute residual; acceptance
                    // ends the inner loop and the next outer iteration starts from the new centre.
                    if (cir_1.cir_s < cir_2.cir_s)
                    {
                        lambda *= lambda_mult_dec;
                        cir_2 = cir_1;
                        break;
                    }
                    else
                    {
                        // Too many rejected trials end the fit with the best accepted values.
                        if (++k > nMaxIterations)
                        {

                            sigma = cir_2.cir_s;
                            return new EVector3D(cir_2.cir_a, cir_2.cir_b, cir_2.cir_r);
                        }
                        lambda *= lambda_mult_inc;
                    }
                }

                if (bDone)
                {
                    break;
                }
            }

            cir_2.cir_i = (i);
            cir_2.cir_j = (k);


            sigma = cir_2.cir_s;
            return new EVector3D(cir_2.cir_a, cir_2.cir_b, cir_2.cir_r);
        }

        /// <summary>
        /// Fits centre and radius together by Levenberg-Marquardt, starting from the centroid
        /// raised by Circleradius on y with that radius, with up to 99 outer iterations. The steps
        /// follow GetCircleLevenbergMarquardtFixed; sigma receives the final mean absolute
        /// residual.
        /// </summary>
        public static EVector3D GetCircleLevenbergMarquardt(List<EVector2D> dataPoints,
           double Circleradius, ref double sigma)
        {
            double dLambda = 0.001;
            int bStop, i, j, k, nMaxIterations;
            nMaxIterations = 99;
            double lambda_mult_inc = 10;
            double lambda_mult_dec = 0.04;
            double lambda;
            double divergence_fence = 1e6;
            double dx, dy, mod_dx_dy, normalized_x, normalized_y;
            double A, B, C, D, E, F, G, H, LLL, LLM, LMM, L1, M1, XX, rA, rB, rW;
            double epsilon = 3.0e-8;
            double bdrt, bdr, diagr, gammar, a0_change, b0_change;
            CircleFit cir_1 = new CircleFit();
            CircleFit cir_2;

            double sumX = 0;
            double sumY = 0;

            int nPoints = dataPoints.Count;
            for (int n = 0; n < nPoints; n++)
            {
                sumX += dataPoints[n].x;
                sumY += dataPoints[n].y;
            }

            sumX /= nPoints;
            sumY /= nPoints;

            cir_1.cir_a = sumX;
            cir_1.cir_b = sumY + Circleradius;
            cir_1.cir_r = Circleradius;
            cir_1.cir_s = Sigma(dataPoints, cir_1);

            lambda = dLambda;
            bStop = 0;
            j = k = i = 0;
            cir_2 = cir_1;

            while (++i < nMaxIterations)
            {
                if (bStop == 1)
                {
                    break;
                }

                G = 0;
                H = 0;
                LLL = 0;
                LLM = 0;
                LMM = 0;
                L1 = 0;
                M1 = 0;
                D = 0;

                for (j = 0; j < nPoints; j++)
                {
                    dx = dataPoints[j].x - cir_2.cir_a;
                    dy = dataPoints[j].y - cir_2.cir_b;

                    mod_dx_dy = Math.Sqrt(dx * dx + dy * dy);
                    normalized_x = dx / mod_dx_dy;
                    normalized_y = dy / mod_dx_dy;
                    G += normalized_x;
                    H += normalized_y;
                    LLL += normalized_x * normalized_x;
                    LMM += normalized_y * normalized_y;
                    LLM += normalized_x * normalized_y;
                    D += mod_dx_dy;
                }

                G /= nPoints;
                H /= nPoints;
                LLL /= nPoints;
                LMM /= nPoints;
                LLM /= nPoints;
                D /= nPoints;

                C = cir_2.cir_a + cir_2.cir_r * G - sumX;
                E = cir_2.cir_b + cir_2.cir_r * H - sumY;
                F = cir_2.cir_r - D;

                cir_2.cir_g = cir_1.cir_g = Math.Sqrt(C * C + E * E + F * F);

                bool bDone = false;
                while (true)
                {
                    A = LLL + lambda;
                    XX = LLM;
                    B = LMM + lambda;
                    bdrt = Math.Sqrt(A); // Bidiag1
                    M1 = XX / bdrt;
                    L1 = G / bdrt;
                    diagr = Math.Sqrt(B - M1 * M1); // Bidiag2
                    rW = (H - M1 * L1) / diagr;
                    rA = Math.Sqrt(1 + lambda - L1 * L1 - rW * rW);
                    bdr = C / bdrt;
                    rB = (E - M1 * bdr) / diagr;
                    b0_change = (F - L1 * bdr - rW * rB) / rA / rA;
                    gammar = (rB - rW * b0_change) / diagr;
                    a0_change = (bdr - M1 * gammar - L1 * b0_change) / bdrt;

                    if ((Math.Abs(b0_change) + Math.Abs(a0_change) + Math.Abs(gammar)) / (1 + cir_2.cir_r) < epsilon)
                    {
                        bDone = true;
                        break;
                    }

                    cir_1.cir_a = cir_2.cir_a - a0_change;
                    cir_1.cir_b = cir_2.cir_b - gammar;

                    if (Math.Abs(cir_1.cir_a) > divergence_fence || Math.Abs(cir_1.cir_b) > divergence_fence)
                    {
                        bStop = 3;
                        bDone = true;
                        break;
                    }

                    // Here the radius takes its step too; a step that makes it zero or negative is
                    // retried with ten times the damping.
                    cir_1.cir_r = cir_2.cir_r - b0_change;

                    if (cir_1.cir_r <= 0)
                    {
                        lambda *= lambda_mult_inc;
                        if (++k > nMaxIterations)
                        {
                            bStop = 2;
                            bDone = true;
                            break;
                        }
                        continue;
                    }

                    cir_1.cir_s = Sigma(dataPoints, cir_1);

                    if (cir_1.cir_s < cir_2.cir_s)
                    {
                        lambda *= lambda_mult_dec;
                        cir_2 = cir_1;
                        break;
                    }
                    else
                    {
                        if (++k > nMaxIterations)
                        {
                            sigma = cir_2.cir_s;
                            return new EVector3D(cir_2.cir_a, cir_2.cir_b, cir_2.cir_r);
                        }
                        lambda *= lambda_mult_inc;
                    }
                }

                if (bDone)
                {
                    break;
                }
            }

            cir_2.cir_i = (i);
            cir_2.cir_j = (k);

            sigma = cir_2.cir_s;
            return new EVector3D(cir_2.cir_a, cir_2.cir_b, cir_2.cir_r);
        }

        /// <summary>
        /// Algebraic least-squares fit to x²+y²+Dx+Ey+F=0 using normal equations. The doubled D
        /// and E columns make the result {D/2, E/2, F}, so the centre is (-r[0], -r[1]) and the
        /// radius is sqrt(r[0]²+r[1]²-r[2]), as the callers read it. It returns null when the
        /// matrix cannot be inverted, for example with fewer than three points or with collinear
        /// points.
        /// </summary>
        public static List<double> GetCircleValuesFromPoints(List<EVector2D> v)
        {
            List<double> solution = new List<double>();
            List<double> p = new List<double>();

            double sx = 0;
            double sy = 0;
            double sxx = 0;
            double sxy = 0;
            double syy = 0;
            double n = 0;
            p.Add(0);
            p.Add(0);
            p.Add(0);
            p.Add(0);
            p.Add(0);
            for (int i = 0; i < v.Count; i++)
            {
                double x = v[i].x;
                double y = v[i].y;
                sxx += (x * x);
                sxy += (x * y);
                syy += (y * y);
                sx += x;
                sy += y;
                n++;
                double xx = x * x;
                double yy = y * y;
                // p accumulates Σ(x²+y²)·x, Σ(x²+y²)·y and Σ(x²+y²).
                p[0] += (xx + yy) * x;
                p[1] += (xx + yy) * y;
                p[2] += (xx + yy);
            }

            // Negating moves the quadratic terms to the right-hand side of the linear system.
            p[0] *= -1d;
            p[1] *= -1d;
            p[2] *= -1d;

            var A = new EMatrix(3, 3);
            A[0, 0] = 2 * sxx; A[1, 0] = 2 * sxy; A[2, 0] = 2 * sx;
            A[0, 1] = 2 * sxy; A[1, 1] = 2 * syy; A[2, 1] = 2 * sy;
            A[0, 2] = sx; A[1, 2] = sy; A[2, 2] = n;
            // A null from i() means the matrix is singular, and the caller gets null.
            var Ai = A.i();
            if (Ai == null)
            {
                return null;
            }
            EMatrix B = new EMatrix(2, 2);
            B[0, 0] = A[0, 0]; B[1, 0] = A[1, 0];
            B[0, 1] = A[0, 1]; B[1, 1] = A[1, 1];
            // Multiplies the inverse by p to get the three unknowns.
            for (int row = 0; row < 3; row++)
            {
                solution.Add(0);
                for (int k = 0; k < 3; k++)
                {
                    solution[row] += Ai[row, k] * p[k]; // solution(row. 0)+-Ai(row, k)*p(k, 0)
                }
            }

            return solution;
        }

        /// <summary>
        /// Returns a one-element list holding 1 minus the ratio of the summed squared radial
        /// residuals (distance to (center1, center2) minus radius) to the summed squared deviations
        /// of y from its mean. An empty list gives 0/0 and so NaN; points that all share one y
        /// value leave the denominator zero.
        /// </summary>
        public List<double> GetCircleStatistics(
            List<EVector2D> dataPoints,
            double center1,
            double center2,
            double radius,
            double sigma)
        {

            List<double> distance_center = new List<double>();
            List<double> d = new List<double>();
            double Circleradius = radius;
            for (int i = 0; i < dataPoints.Count; i++)
            {
                double distance = Math.Sqrt(Math.Pow(dataPoints[i].x - center1, 2) + Math.Pow(dataPoints[i].y - center2, 2));
                distance_center.Add(Math.Pow(distance - Circleradius, 2));
            }

            double sum = 0;
            for (int i = 0; i < dataPoints.Count; i++)
            {
                sum += dataPoints[i].y;
            }

            // The guard only avoids dividing by a zero count.
            if (dataPoints.Count > 0)
            {
                sum /= dataPoints.Count;
            }

            double sstot = 0;
            for (int i = 0; i < dataPoints.Count; i++)
            {
                sstot += Math.Pow(dataPoints[i].y - sum, 2);
            }

            List<double> y = new List<double>();
            for (int i = 0; i < dataPoints.Count; i++)
            {
                y.Add(dataPoints[i].y);
            }

            double sserr = 0;
            for (int i = 0; i < distance_center.Count; i++)
            {
                sserr += distance_center[i];
            }

            double r2 = 1.0 - (sserr / sstot);
            d.Add(r2);
            return d;
        }
    }
}
