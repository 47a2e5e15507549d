using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry.RayTracing
{
    /// <summary>The path of one acoustic ray (metres, east/north/depth) and its mean velocity.</summary>
    public class Ray
    {
        private readonly List<EVector3D> _points = new List<EVector3D>();

        public double MeanVelocity_mps { get; internal set; }

        internal void Add(EVector3D p) => _points.Add(p);

        public List<EVector3D> GetRayList() => _points;
    }

    /// <summary>
    /// Converts between one-way travel time and range along the straight line between two points
    /// (east, north, depth in metres) through the model's layered velocities: the travel time is the
    /// sum of slowness over the path, so the range is the time times the harmonic mean velocity.
    /// </summary>
    public class RayTracing
    {
        private const int Steps = 200;
        private readonly SoundVelModel _model;
        private Ray _ray;

        public RayTracing(SoundVelModel model)
        {
            _model = model;
        }

        public Ray GetRay() => _ray;

        public double CalcRangeFromOwt(EVector3D fromPoint, EVector3D toPoint, double dOwt_s)
        {
            return dOwt_s * HarmonicMeanVelocity(fromPoint, toPoint);
        }

        public double CalcOwtFromRange(EVector3D fromPoint, EVector3D toPoint, double dRange_m)
        {
            return dRange_m / HarmonicMeanVelocity(fromPoint, toPoint);
        }

        /// <summary>Harmonic mean of the velocity along from->to (midpoint rule over equal steps).</summary>
        private double HarmonicMeanVelocity(EVector3D from, EVector3D to)
        {
            _ray = new Ray();
            _ray.Add(new EVector3D(from));
            double slownessSum = 0;
            for (int i = 0; i < Steps; i++)
            {
                double depth = from.z + (to.z - from.z) * (i + 0.5) / Steps;
                slownessSum += 1.0 / _model.GetVelocityAtDepth(depth);
            }
            _ray.Add(new EVector3D(to));
            _ray.MeanVelocity_mps = Steps / slownessSum;
            return _ray.MeanVelocity_mps;
        }
    }
}
