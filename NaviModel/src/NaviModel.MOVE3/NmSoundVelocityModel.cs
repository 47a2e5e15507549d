using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.GeodeticNetworks.Readers;
using NaviModel.MOVE3.SoundVelocity;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// The sound velocity node of a network project: its providers (constant or profile) and the
    /// model/converter the acoustic observations convert travel times with.
    /// </summary>
    public class NmSoundVelocityModel : ENMSelectable
    {
        private readonly SoundVelocityModel _model = new SoundVelocityModel();
        private readonly List<ISoundVelocityProvider> _providers = new List<ISoundVelocityProvider>();

        public NmSoundVelocityModel()
        {
            EModel.Name = "Sound Velocity";
        }

        public static string s_GetTypeName()
        {
            return "NmSoundVelocityModel";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public bool HasActiveSoundVelocityProviders()
        {
            return _providers.Any(p => p.Active);
        }

        public ISoundVelocityConverter GetSvConverter()
        {
            return _model.GetSvConverter();
        }

        /// <summary>
        /// Takes the imported network's sound velocity at the network position as an active constant provider.
        /// </summary>
        public void ImportGeodeticNetwork(IGeodeticNetworkReader networkReader, int projectNumber, string projectName, EVector3D position_m)
        {
            IGeodeticNetworkSoundVelocityModel sv = networkReader?.GetSoundVelocityModel(projectName, position_m);
            if (sv == null)
                return;
            var provider = new SoundVelocityConstantProvider(position_m, projectName, true);
            provider.ConstantVelocity = sv.SoundVelocity_mps;
            _providers.Add(provider);
            _model.AddAndUpdate(_providers);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            _model.Serialize(ser);
        }
    }
}
