using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry.RayTracing
{
    /// <summary>
    /// The sound velocity model acoustic ranges are converted with: made from the active profiles,
    /// either as one constant velocity (their mean) or as the first active profile itself.
    /// </summary>
    public class SoundVelModel
    {
        public enum ModelTypes
        {
            Constant,
            ActiveProfile
        }

        private readonly List<SoundVelProfile> _profiles = new List<SoundVelProfile>();
        private SoundVelProfile _model;

        public ModelTypes ModelType { get; private set; }

        public void Clear()
        {
            _profiles.Clear();
            _model = null;
        }

        public void Add(SoundVelProfile profile)
        {
            if (profile != null)
                _profiles.Add(profile);
        }

        /// <summary>Builds the model; false when no added profile has samples.</summary>
        public bool GenerateSoundVelModel(ModelTypes type)
        {
            ModelType = type;
            var usable = _profiles.Where(p => !p.IsEmpty).ToList();
            if (usable.Count == 0)
            {
                _model = null;
                return false;
            }
            if (type == ModelTypes.Constant)
            {
                _model = new SoundVelProfile();
                _model.Add(0.0, usable.Average(p => p.GetMeanVelocity()));
            }
            else
            {
                _model = usable.First();
            }
            return true;
        }

        public SoundVelProfile GetSoundVelProfile() => _model;

        /// <summary>The generated model as (depth m, velocity m/s) points; null when none was generated.</summary>
        public List<EVector2D> GetSoundVelModel() => _model?.GetSoundVelocityModel();

        /// <summary>Velocity at a depth in the generated model; NaN when none was generated.</summary>
        public double GetVelocityAtDepth(double depth_m) => _model?.GetVelocityAtDepth(depth_m) ?? double.NaN;
    }
}
