using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry.RayTracing
{
    /// <summary>
    /// A sound velocity profile taken at a position: (depth m, velocity m/s) samples and the model
    /// made from them (sorted by depth, one value per depth). Between samples the velocity is
    /// interpolated linearly; above the first and below the last sample it is held constant.
    /// </summary>
    public class SoundVelProfile
    {
        private readonly List<EVector2D> _measurements = new List<EVector2D>();
        private List<EVector2D> _model = new List<EVector2D>();
        private EVector3D _position = new EVector3D();

        public void SetPosition(EVector3D position)
        {
            _position = position;
        }

        public EVector3D GetPosition() => _position;

        public void Clear()
        {
            _measurements.Clear();
            _model.Clear();
        }

        public void Add(double depth_m, double soundVelocity_mps)
        {
            _measurements.Add(new EVector2D(depth_m, soundVelocity_mps));
            GenerateSoundVelocityModelFromProfileMeasurements();
        }

        /// <summary>Sorts the samples by depth; of samples at the same depth the first one is kept.</summary>
        public void GenerateSoundVelocityModelFromProfileMeasurements()
        {
            _model = _measurements.GroupBy(m => m.x).Select(g => g.First()).OrderBy(m => m.x).ToList();
        }

        public List<EVector2D> GetSoundVelocityModel() => _model;

        public bool IsEmpty => _model.Count == 0;

        /// <summary>Velocity at a depth; NaN for an empty profile.</summary>
        public double GetVelocityAtDepth(double depth_m)
        {
            if (_model.Count == 0)
                return double.NaN;
            if (depth_m <= _model[0].x)
                return _model[0].y;
            for (int i = 1; i < _model.Count; i++)
            {
                if (depth_m <= _model[i].x)
                {
                    var a = _model[i - 1];
                    var b = _model[i];
                    return a.y + (b.y - a.y) * (depth_m - a.x) / (b.x - a.x);
                }
            }
            return _model[_model.Count - 1].y;
        }

        /// <summary>Mean of the model's velocities (the velocity of a constant model).</summary>
        public double GetMeanVelocity() => _model.Count == 0 ? double.NaN : _model.Average(m => m.y);
    }
}
