/*
 * Smooths a time-ordered series of 3D points with a forward-backward Kalman smoother and writes a
 * blended estimate into each point, including points that carry only a time. Callers add points
 * with addPoints or setDisplayPoints, call Recalc, and then read results through GetPoints or
 * getDisplayPoints. Recalc sorts the points by time and runs two constant-velocity filters on
 * separate threads in two phases. In the first phase each filter fits the points in opposite time
 * directions. In the second phase each filter walks back over the same points and records
 * estimates. RunDone counts finished threads under lockObject and releases the semaphore after
 * each pair, so Recalc can wait between phases.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Alvetro.Common.MGeometry.Filters
{
  public class LineFilter
  {
    private List<LineFilterPoint> points = new List<LineFilterPoint>();

    /// <summary>
    /// Earliest and latest point times from the last Recalc that had at least three points; the
    /// accessors scale them by 1000.
    /// </summary>
    private double minTime;
    private double maxTime;
    /// <summary>
    /// Counts threads finished in the current phase and goes back to zero when it reaches two.
    /// </summary>
    private int m_nRunCount;
    /// <summary>
    /// Starts with no permits and a maximum of one; RunDone releases it once per finished pair of
    /// threads, so each WaitOne in Recalc blocks until both threads of that phase are done.
    /// </summary>
    private Semaphore waitForThreadsSema = new Semaphore(0, 1);
    private readonly Object lockObject = new Object();
    /// <summary>
    /// Each first-pass thread stores here the time of the last point it measured, and its second
    /// pass starts from that time.
    /// </summary>
    private double dForwardTime;
    private double dBackwardTime;

    /// <summary>
    /// Used as the second state's parameter for x and y, and verticalFlex for z, when Recalc builds
    /// its filters; setFlexibility changes them for later runs.
    /// </summary>
    private double horizontalFlex = 0.001;
    private double verticalFlex = 0.001;

    public enum OptionsTypes
    {
      None = 0,
      PointBias
    };

    public enum LineType
    {
      Forward = 0,
      Backward
    };

    /// <summary>
    /// Holds one sample: its source measurement (null for time-only points), its per-axis quality
    /// used as measurement error, its time and its result. FP and FQ keep the first directional
    /// estimate and its error until the second one arrives.
    /// </summary>
    public class LineFilterPoint
    {
      public OptionsTypes type;
      public EVector3D sourcePoint, resultPoint;
      public EVector3D quality;
      public double time;
      private EVector3D FP, FQ;

      private double pointWeight(double pointA, double QA, double pointB, double QB)
      {
        // Each estimate is weighted by the other one's error, so the estimate with lower error
        // dominates. Example: pointA 0 with QA 1 and pointB 10 with QB 3 give (0*3 + 10*1) / 4 =
        // 2.5.
        return (pointA * QB + pointB * QA) / (QA + QB);
      }

      private EVector3D pointWeight(EVector3D pointA, EVector3D QA, EVector3D pointB, EVector3D QB)
      {
        return new EVector3D(
         pointWeight(pointA.x, QA.x, pointB.x, QB.x),
         pointWeight(pointA.y, QA.y, pointB.y, QB.y),
         pointWeight(pointA.z, QA.z, pointB.z, QB.z)
        );
      }

      /// <summary>
      /// FirstRecalcRun calls this on every point, so the next two measure calls start fresh.
      /// </summary>
      internal void reset()
      {
        FP = FQ = null;
      }

      /// <summary>
      /// In the second pass each direction calls this once. The first call only stores its
      /// estimate. The second call blends with the stored estimate into resultPoint and then stores
      /// its own. resultPoint keeps its old value until both directions have reported.
      /// </summary>
      internal void measure(EVector3D p, EVector3D q)
      {
        if (FP != null)
        {
          resultPoint = pointWeight(FP, FQ, p, q);
        }
        FP = p;
        FQ = q;
      }
    }




    [Obsolete("Use addPoint(LineFilterPoint)")]
    public LineFilterPoint addPoint(EVector3D p, EVector3D q, int p_2, int p_3, double kp)
    {
      LineFilterPoint point = new LineFilterPoint();
      point.sourcePoint = p;
      // Quality is kept as the per-axis square root of q.
      point.quality = new EVector3D(Math.Sqrt(q.x), Math.Sqrt(q.y), Math.Sqrt(q.z));
      point.time = kp / 1000.0;
      points.Add(point);

      return point;
    }

    [Obsolete("Use removePoint(LineFilterPoint)")]
    public void removePoint(LineFilterPoint p)
    {
      points.Remove(p);
    }

    public double lastRecalcMinTime()
    {
      return minTime * 1000; ;
    }

    public double lastRecalcMaxTime()
    {
      return maxTime * 1000;
    }

    private class kpsorter : IComparer<LineFilterPoint>
    {
      public int Compare(LineFilterPoint x, LineFilterPoint y)
      {
        return x.time.CompareTo(y.time);
      }
    }

    /// <summary>
    /// Writes the results of points that have no source measurement into the output, in list order.
    /// Existing entries are overwritten through set and extra results are appended. Entries past
    /// the last one written stay as they were.
    /// </summary>
    public void getDisplayPoints(List<EVector3D> m_vFilterResult_cm)
    {
      int i = 0;
      foreach (LineFilterPoint p in points)
      {
        if (p.resultPoint != null && p.sourcePoint == null)
        {
          if (i < m_vFilterResult_cm.Count)
            m_vFilterResult_cm[i].set(p.resultPoint);
          else
            m_vFilterResult_cm.Add(p.resultPoint);
          i++;
        }
      }
    }

    /// <summary>
    /// Negates the velocity row of every axis, so the filter can continue in the opposite time
    /// direction while loop still receives a positive dt.
    /// </summary>
    public static void reverse(lineKalmanFilter kf)
    {
      kf.reverse();
    }

    /// <summary>
    /// Builds three per-axis filters with two states each. Position starts at 0 and the second
    /// state gets the flex value. Position is set to follow the second state with factor 1: index 3
    /// becomes row 1 after setDerivited3D divides by 3. The initial position error of 1e6 lets the
    /// first measurement dominate.
    /// </summary>
    private lineKalmanFilter createFilter(double horizontalFlex, double verticalFlex)
    {
      lineKalmanFilter kf = new lineKalmanFilter();
      kf.addState3D(0, 0, 0);
      kf.addState3D(horizontalFlex, horizontalFlex, verticalFlex);
      kf.setDerivited3D(0, 3, 1);
      kf.setError(1000000, 1000000, 1000000);
      return kf;
    }

    public void Recalc()
    {
      Recalc(points);
    }

    /// <summary>
    /// With fewer than three points, Recalc returns before touching any result or the min and max
    /// times.
    /// </summary>
    public void Recalc(IEnumerable<LineFilterPoint> points)
    {
      lineKalmanFilter filterForward = createFilter(horizontalFlex, verticalFlex);
      lineKalmanFilter filterBackward = createFilter(horizontalFlex, verticalFlex);
      // Sorting a copy leaves the caller's sequence and the internal list in their original order.
      List<LineFilterPoint> vPointsForward = new List<LineFilterPoint>(points);

      if (vPointsForward.Count < 3)
        return;

      vPointsForward.Sort(new kpsorter());
      List<LineFilterPoint> vPointsBackward = new List<LineFilterPoint>(vPointsForward);
      vPointsBackward.Reverse();
      minTime = vPointsForward[0].time;
      maxTime = vPointsForward[vPointsForward.Count - 1].time;

      // Phase one: the forward filter fits the points in ascending time and the backward filter in
      // descending time, and each filter is reversed at its end.
      StartFilterThread(LineType.Forward, vPointsForward, filterForward, "KalmanForwardThread");
      StartFilterThread(LineType.Backward, vPointsBackward, filterBackward, "KalmanBackwardThread");
      waitForThreadsSema.WaitOne();

      // Phase two swaps the lists. Each reversed filter walks back over the points it just fitted,
      // starting from the time stored by RunDone, so every point gets one estimate from each
      // filter.
      StartFilterThread(LineType.Forward, vPointsBackward, filterForward, "KalmanForwardThread", dForwardTime);
      StartFilterThread(LineType.Backward, vPointsForward, filterBackward, "KalmanBackwardThread", dBackwardTime);
      waitForThreadsSema.WaitOne();
    }

    /// <summary>
    /// When dStartTime is int.MinValue, RunObject.Start runs the first pass; any other value runs
    /// the second pass. Each call starts a new thread.
    /// </summary>
    private void StartFilterThread(LineType lineType, List<LineFilterPoint> points, lineKalmanFilter kalmanFilter, String sThreadName, double dStartTime = int.MinValue)
    {
      RunObject run = new RunObject(lineType, kalmanFilter, points, dStartTime);
      run.m_Done += RunDone;
      Thread t = new Thread(run.Start);
      t.Name = sThreadName;
      t.Start();
    }

    /// <summary>
    /// Runs on the worker thread. The semaphore is released outside the lock, only after the second
    /// completion of a phase.
    /// </summary>
    private void RunDone(LineType lineType, lineKalmanFilter filter, List<LineFilterPoint> points, double startTime)
    {
      bool semaSet = false;

      lock (lockObject)
      {
        if (lineType == LineType.Forward)
          dForwardTime = startTime;
        if (lineType == LineType.Backward)
          dBackwardTime = startTime;

        m_nRunCount++;
        if (m_nRunCount == 2)
        {
          m_nRunCount = 0;
          semaSet = true;
        }
      }

      if (semaSet)
      {
        waitForThreadsSema.Release();
      }
    }

    /// <summary>
    /// At each point the filter measures if there is a source, then predicts over the time gap to
    /// the previous point, starting from startTime. Example: startTime 5 and points at 5, 3, 1 give
    /// dt values 0, 2, 2. Time-only points only predict. The result is written under lock(p)
    /// because the other thread writes the same point.
    /// </summary>
    private static void SecondRecalcRun(List<LineFilterPoint> vPoints, lineKalmanFilter kalmanFilter, double startTime)
    {
      double dateMs = startTime;

      foreach (LineFilterPoint p in vPoints)
      {
        if (p.sourcePoint != null)
        {
          kalmanFilter.measure3D(0, p.sourcePoint, p.quality);
        }
        kalmanFilter.loop(Math.Abs(dateMs - p.time));
        lock (p)
        {
          p.measure(kalmanFilter.getStateData3D(0), kalmanFilter.getStateError3D(0));
        }

        dateMs = p.time;
      }
    }

    /// <summary>
    /// Seeds the position from the first point that has a source, so the first dt is 0. Points
    /// without a source are reset but not measured. Returns the time of the last measured point, or
    /// double.MinValue if no point had a source.
    /// </summary>
    private static double FirstRecalcRun(List<LineFilterPoint> vPoints, lineKalmanFilter kalmanFilter)
    {
      double dLastMs = double.MinValue;

      foreach (LineFilterPoint p in vPoints)
      {
        p.reset();
        if (p.sourcePoint != null)
        {
          if (dLastMs == double.MinValue)
          {
            // xWrapper sends row y to axis y%3 and state row y/3, so rows 0 to 2 are the x, y and
            // z positions.
            kalmanFilter.x[0, 0] = p.sourcePoint.x;
            kalmanFilter.x[1, 0] = p.sourcePoint.y;
            kalmanFilter.x[2, 0] = p.sourcePoint.z;
            dLastMs = p.time;
          }
          kalmanFilter.measure3D(0, p.sourcePoint, p.quality);
          kalmanFilter.loop(Math.Abs(p.time - dLastMs));
          dLastMs = p.time;
        }
      }

      reverse(kalmanFilter);

      return dLastMs;
    }

    public void setFlexibility(double dHorizontalFlex, double dVerticalFlex)
    {
      horizontalFlex = dHorizontalFlex;
      verticalFlex = dVerticalFlex;
    }

    public void updatePoint(LineFilterPoint pt, EVector3D p, EVector3D q, int p_2, double kp)
    {
      pt.sourcePoint = p;
      pt.quality = new EVector3D(Math.Sqrt(q.x), Math.Sqrt(q.y), Math.Sqrt(q.z));
      pt.time = kp * 1000;
    }

    public void addPoints(
      List<EVector3D> BiasPoints,
      List<EVector3D> BiasQuality,
      List<LineFilterPoint> BiasId,
      List<OptionsTypes> BiasOptions,
      List<double> BiasTime)
    {
      int n = BiasPoints.Count;
      for (int i = 0; i < n; i++)
      {
        LineFilterPoint p = new LineFilterPoint();
        BiasId.Add(p);
        p.sourcePoint = BiasPoints[i];
        EVector3D qq = BiasQuality[i];
        p.quality = new EVector3D(Math.Sqrt(qq.x), Math.Sqrt(qq.y), Math.Sqrt(qq.z));
        p.type = BiasOptions[i];
        p.time = BiasTime[i] * 1000;
        points.Add(p);
      }
    }

    public void GetPoints(List<EVector3D> m_vKalmanPoints_m, List<LineFilterPoint> idlist)
    {
      foreach (LineFilterPoint pt in idlist)
      {
        m_vKalmanPoints_m.Add(pt.resultPoint);
      }
    }

    public void setDisplayPoints(List<double> list)
    {
      foreach (double p in list)
      {
        LineFilterPoint display_point = new LineFilterPoint();
        display_point.time = p * 1000;
        display_point.type = OptionsTypes.PointBias;
        points.Add(display_point);
      }
    }

    /// <summary>
    /// Carries one pass's inputs to its thread; Start picks the pass from the startTime sentinel
    /// and reports through m_Done.
    /// </summary>
    class RunObject
    {
      private lineKalmanFilter filter;
      private List<LineFilterPoint> points;
      public double startTime = int.MinValue;
      public LineType lineType;

      public RunObject(LineType lineType, lineKalmanFilter filter, List<LineFilterPoint> points, double startTime = int.MinValue)
      {
        this.lineType = lineType;
        this.filter = filter;
        this.points = points;
        this.startTime = startTime;
      }

      public delegate void Done(LineType lineType, lineKalmanFilter filter, List<LineFilterPoint> points, double startTime);
      public Done m_Done;

      public void Start()
      {
        if (startTime == int.MinValue)
          startTime = FirstRecalcRun(points, filter);
        else
          SecondRecalcRun(points, filter, startTime);
        if (m_Done != null)
          m_Done(lineType, filter, points, startTime);
      }
    }

    /// <summary>
    /// Models 3D motion as three independent 1D Kalman filters, each with a position row and a
    /// velocity row. x shows them as one six-row column in which row y is axis y%3, state y/3.
    /// </summary>
    public class lineKalmanFilter
    {
      public xWrapper x;
      private lineKalmanFilter1D[] filter;

      public lineKalmanFilter()
      {
        filter = new lineKalmanFilter1D[3];
        filter[0] = new lineKalmanFilter1D();
        filter[1] = new lineKalmanFilter1D();
        filter[2] = new lineKalmanFilter1D();
        x = new xWrapper();
        x.filter = filter;
      }

      public void reverse()
      {
        filter[0].x[1, 0] = -filter[0].x[1, 0];
        filter[1].x[1, 0] = -filter[1].x[1, 0];
        filter[2].x[1, 0] = -filter[2].x[1, 0];
      }

      public class lineKalmanFilter1D : Kalman
      {
        /// <summary>
        /// Sets a constant-velocity transition PHI = [[1, dt], [0, 1]] and derives process noise
        /// from W[1,1]. Example with dt 2 and W[1,1] 1: Q is [[4/3, -2], [2, 2]] before PHI*Q and
        /// [[16/3, 2], [2, 2]] after it.
        /// </summary>
        public override void init_PHI(double dt)
        {
          PHI = EMatrix.Eye(2);
          PHI[0, 1] = dt;

          Q = new EMatrix(2, 2);
          double dWt = dt * W[1, 1];
          Q[1, 1] = dWt;
          dWt *= dt / 2;
          Q[0, 1] = -dWt;
          Q[1, 0] = dWt;
          dWt *= dt * 2 / 6;
          Q[0, 0] = dWt;
          Q = PHI * Q;
        }
      }

      public class xWrapper
      {
        public lineKalmanFilter1D[] filter;

        public double this[int y, int x]
        {
          get
          {
            return filter[y % 3].x[y / 3, x];
          }

          set
          {
            filter[y % 3].x[y / 3, x] = value;
          }
        }
      }

      internal void addState3D(double fx, double fy, double fz)
      {
        filter[0].addState(fx);
        filter[1].addState(fy);
        filter[2].addState(fz);
      }

      /// <summary>
      /// Dividing by 3 turns the 3D row numbers into per-axis rows.
      /// </summary>
      internal void setDerivited3D(int state, int dState, double factor)
      {
        filter[0].setDerivited(state / 3, dState / 3, factor);
        filter[1].setDerivited(state / 3, dState / 3, factor);
        filter[2].setDerivited(state / 3, dState / 3, factor);
      }

      internal void setError(double px, double py, double pz)
      {

        filter[0].P[0, 0] = px;
        filter[1].P[0, 0] = py;
        filter[2].P[0, 0] = pz;
      }

      /// <summary>
      /// Each axis is measured with its own quality component as its error.
      /// </summary>
      internal void measure3D(int state, EVector3D val, EVector3D error)
      {
        filter[0].measure(state, val.x, error.x);
        filter[1].measure(state, val.y, error.y);
        filter[2].measure(state, val.z, error.z);
      }

      internal void loop(double dt)
      {
        filter[0].loop(dt);
        filter[1].loop(dt);
        filter[2].loop(dt);
      }

      internal EVector3D getStateData3D(int state)
      {
        return new EVector3D(filter[0].getStateData(state), filter[1].getStateData(state), filter[2].getStateData(state));
      }

      internal EVector3D getStateError3D(int state)
      {
        return new EVector3D(filter[0].getStateError(state), filter[1].getStateError(state), filter[2].getStateError(state));
      }
    }
  }
}
