using NaviModel.MOVE3.Helper;
using System.Collections.Generic;
using static Alvetro.Utils.Extensions;
using NaviModel.DrawingStructure;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.RayTracing;
using Alvetro.Common.ESerializer;

namespace NaviModel.MOVE3.SoundVelocity
{
    /// <summary>
    /// A source of sound velocity profiles placed at a position.
    /// </summary>
    public interface ISoundVelocityProvider
    {
        /// <summary>
        /// Gets or sets the name of the provider
        /// </summary>
        string Name { get; set; }
        
        /// <summary>
        /// Gets a description of this provider, if available. Else gets the name.
        /// </summary>
        string Description { get; }
        
        /// <summary>
        /// Gets or sets whether this provider is active or not
        /// </summary>
        bool Active { get; set; }
        
        /// <summary>
        /// Gets or sets the position of this provider in space
        /// </summary>
        EVector3D Position { get; set; }

        /// <summary>
        /// Adds/Replaces the profile for this provider
        /// </summary>
        /// <param name="vSoundVelProfile">Profile<Depth (m), Speed (m/s), Attenuation (dB/k)></param>
        void AddProfile(List<EVector3DSoundVel> vSoundVelProfile);
        /// <summary>
        /// Returns the profile entries of depth, speed and attenuation.
        /// </summary>
        List<EVector3DSoundVel> GetProfile();

        List<EVector2D> GetSvModel();
        SoundVelProfile GetSvProfile();

        /// <summary>
        /// Gets or sets the sound velocity in case of constant velocity sound velocity model, used in
        /// time-range conversions particularly. m/s.
        /// </summary>
        double ConstantVelocity { get; set; }

        void Serialize(ESerializer ser);
        /// <summary>
        /// Returns true if this provider can feed the given model type.
        /// </summary>
        bool SupportModelType(SoundVelModel.ModelTypes modelType);
    }
}
