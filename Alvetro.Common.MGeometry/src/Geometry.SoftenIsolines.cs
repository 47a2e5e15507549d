/*
 * Holds smoothing helpers for point sequences. SumKernel keeps a running average over a sliding
 * window of 2r + 1 indices. It reads through KernelArray, which extends a polyline past its ends
 * by point reflection, or by wrapping when the first and last points are equal.
 * ExponentialSmoothing blends incoming points with a time-weighted factor and uses a smoothed
 * trend to predict the next position. The remaining types are small holders and an opt-in recorder
 * of intermediate iterations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {

        public class SumKernel
        {
            private Geometry.KernelArray a;
            private int ibeg;
            private int iend;


            class Avg
            {
                EVector3D sum = new EVector3D();
                int num = 0;

                public void add(EVector3D p)
                {
                    // A null point, which getAt returns for a null or empty list, leaves both the
                    // sum and the count unchanged.
                    if (p == null)
                        return;
                    sum.Add(p);
                    num++;
                }

                public void sub(EVector3D p)
                {
                    if (p == null)
                        return;
                    sum.Sub(p);
                    num--;
                }

                public EVector3D value
                {
                    get
                    {
                        return sum / num;
                    }
                }
            }

            Avg avg = new Avg();

            public SumKernel(List<EVector3D> v, int r)
            {



                a = new Geometry.KernelArray(v);

                // The window starts at -1-r..-1+r so that the first next() shifts it to -r..r,
                // centred on index 0. With r = 1, the first call drops index -2, adds index 1 and
                // averages indices -1, 0 and 1.
                ibeg = -1 - r;
                iend = -1 + r;

                for (int i = ibeg; i <= iend; i++)
                {
                    var p = a.getAt(i);

                    avg.add(p);
                }
            }


            /// <summary>
            /// Each call moves the window one index forward, updating the sum by one subtraction
            /// and one addition, and returns the average centred on the next index.
            /// </summary>
            public EVector3D next()
            {
                avg.sub(a.getAt(ibeg));

                ibeg++;
                iend++;

                avg.add(a.getAt(iend));
                return avg.value;
            }
        }



        public class KernelArray
        {
            private List<EVector3D> v;
            private bool loop = false;

            public KernelArray(List<EVector3D> v)
            {
                this.v = v;
                loop = isloop();
            }

            private bool isloop()
            {
                if (v == null)
                    return false;

                if (v.Count == 0)
                    return false;

                // A list whose first and last points are equal is treated as a closed loop whose
                // last point duplicates the first.
                return v.First().equalTo(v.Last());
            }





            public EVector3D getAt(int i)
            {
                if (v == null)
                    return null;

                if (v.Count == 0)
                    return null;


                if (v.Count == 1)
                    return v[0];

                if (i < 0)
                {
                    // An open line is extended by point reflection through v[0], giving 2·v[0] -
                    // v[-i]. For [A,B,C], index -1 gives 2A - B.
                    if (!loop)
                        return v[0] - (getAt(-i) - v[0]);

                    // Counts modulo Count - 1 because the closing point repeats the first. With 5
                    // stored points, index -1 gives -1 + 4 = 3, the point just before the closing
                    // one.
                    var q = i % (v.Count - 1);
                    q += v.Count - 1;
                    return v[q];

                }

                if (i >= v.Count)
                {
                    if (!loop)
                    {
                        // Reflects through the last point. The mirrored index i1 = i0 - d can be
                        // negative, in which case the recursive getAt reflects through v[0] as
                        // well.
                        var i0 = v.Count - 1;
                        var d = i - i0;
                        var i1 = i0 - d;

                        return v[i0] - (getAt(i1) - v[i0]);
                    }

                    // With 5 stored points in a loop, index 5 maps to v[1], the point after the
                    // closing point.
                    var q = i % (v.Count - 1);

                    return v[q];
                }

                return v[i];
            }


        }


        public class RandomLandscape
        {
            public double cellSize_cm;
            public eList<EVector3D> points;
        }


        /// <summary>
        /// Returns the same Radius for every location.
        /// </summary>
        public class TurnRadiusProvider : ITurnRadiusProvider
        {
            public double Radius;

            public double getTurnRadiusAt(EVector3D eVector3D)
            {
                return Radius;
            }
        }


        public interface ITurnRadiusProvider
        {
            double getTurnRadiusAt(EVector3D eVector3D);
        }

        public class ExponentialSmoothing
        {
            public ExponentialSmoothing(double tau = 500)
            {
                DeltaMove = new EVector3D();
                LastPoint = new EVector3D();
                S_t = new EVector3D();
                // Places the previous time far in the past so that the first update has a large
                // gap and alpha close to 1. With tau = 500, Time_tm1 is -250000, and an update at
                // time 0 gives alpha = 1 - e^-500. This value comes from the tau passed in, before
                // the fallback to 100 below.
                Time_tm1 = -(long)(tau * tau);
                if (Equals(tau, null) || tau <= 0)
                {
                    Tau = 100;
                    return;
                }

                Tau = tau;
            }

            public ExponentialSmoothing(EVector3D startingPoint, double tau = 500)
            {
                DeltaMove = new EVector3D();
                LastPoint = new EVector3D();
                S_t = startingPoint;
                Time_tm1 = -(long)(tau * tau);
                if (Equals(tau, null) || tau <= 0)
                {
                    Tau = 100;
                    return;
                }

                Tau = tau;
            }

            public ExponentialSmoothing(EVector3D startingPoint, long startingTime, double tau = 500)
            {
                DeltaMove = new EVector3D();
                LastPoint = new EVector3D();
                S_t = startingPoint;
                Time_tm1 = startingTime;
                if (Equals(tau, null) || tau <= 0)
                {
                    Tau = 100;
                    return;
                }

                Tau = tau;
            }

            private EVector3D DeltaMove { get; set; }
            private double DeltaTime { get; set; }
            private EVector3D LastPoint { get; set; }
            private EVector3D S_t { get; set; }
            private double Tau { get; set; }

            private long Time_tm1 { get; set; }

            private double CalculateAlpha(long time_t)
            {
                // alpha = 1 - exp(-(t - Time_tm1) / Tau) grows with the elapsed time. A gap equal
                // to Tau gives about 0.63, and no gap gives 0.
                return 1 - Math.Exp(-1 * (time_t - Time_tm1) / Tau);
            }

            public EVector3D GetS_t => S_t;

            public EVector3D Update(EVector3D point, int time_t, int length = 1)
            {
                return Update(point, (long)time_t, length);
            }

            public EVector3D Update(EVector3D point, long time_t, int length = 1)
            {
                // Three branches: with no trend and a zero state, the state is seeded from the
                // point. With no trend but a non-zero state, the trend starts as the latest
                // change. Otherwise, the point is blended with the extrapolated position instead
                // of the old state.
                var alpha = CalculateAlpha(time_t);
                var beta = 1 - alpha;
                var y = alpha;
                if (DeltaMove.isZero())
                {
                    if (S_t.isZero())
                    {
                        S_t = point * y + S_t * beta;
                        LastPoint = S_t;
                        DeltaTime = time_t - Time_tm1;
                    }
                    else
                    {
                        LastPoint = S_t;
                        S_t = point * y + S_t * beta;
                        DeltaMove = S_t - LastPoint;
                        DeltaTime = time_t - Time_tm1;
                    }
                }
                else
                {
                    LastPoint = S_t;
                    S_t = point * y + Predict(time_t) * beta;
                    // The trend and the time step are averaged with weight 1/deltaSmoothing. With
                    // a trend of 3 and a new change of 6, the trend becomes 3·2/3 + 6/3 = 4.
                    DeltaMove = DeltaMove * (1 - 1.0 / deltaSmoothing) + (S_t - LastPoint) * (1.0 / deltaSmoothing);
                    DeltaTime = DeltaTime * (1 - 1.0 / deltaSmoothing) + (time_t - Time_tm1) * (1.0 / deltaSmoothing);
                }

                // Time_tm1 must be updated last, because CalculateAlpha and Predict above measure
                // the gap from the previous time.
                Time_tm1 = time_t;
                return S_t;
            }

            public EVector3D Update(EVector3D[] points, int time_t)
            {
                return Update(points, (long)time_t);
            }

            public EVector3D Update(EVector3D[] points, long time_t)
            {
                // Averages the points: the first non-zero point starts the sum, later points are
                // added, and the sum is divided by the full array length.
                var length = points.Length;
                var point = new EVector3D();
                foreach (var p in points)
                {
                    if (point.isZero())
                        point = p;
                    else point += p;
                }

                point /= length;
                return Update(point, time_t, length);
            }

            private readonly int deltaSmoothing = 3;

            private EVector3D Predict(long time_t)
            {
                // Linear extrapolation: the trend divided by its smoothed time step gives a
                // velocity, which is applied over the gap since the last update.
                return S_t + DeltaMove / DeltaTime * (time_t - Time_tm1);
            }
        }



        private class ListItem : IComparable<ListItem>
        {

            public double t;
            public object p;


            public ListItem(double t, object p)
            {
                this.t = t;
                this.p = p;
            }

            /// <summary>
            /// Orders items by t alone, so the payload p plays no part in sorting.
            /// </summary>
            public int CompareTo(ListItem other)
            {
                return t.CompareTo(other.t);
            }
        }




        public class SmoothedPoint
        {
            public int i;
            public EVector3D p;
        }



        public class SoftenDiagnostics
        {

            public List<List<EVector3D>> iterations;

            /// <summary>
            /// Records nothing unless a caller has set iterations to a list. Each recorded
            /// iteration is a copy of every point, closed with makeLoop when loop is true.
            /// </summary>
            internal void registerIteration(List<EVector3D> uu, bool loop)
            {

                if (iterations != null)
                {
                    var l = uu.Select(k => new EVector3D(k)).ToList();

                    if (loop)
                        l.makeLoop();


                    iterations.Add(l);
                }
            }
        }
    }
}
