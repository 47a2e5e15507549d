/*
 * Sound velocity provider for a single constant velocity, which defaults to 1500 m/s. Whichever
 * form a caller asks for (sample list, 2D model or SoundVelProfile), it builds a fresh one-entry
 * result at 0 from the stored constant. It takes part only in the Constant model type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.RayTracing;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using NaviModel.MOVE3.Helper;

namespace NaviModel.MOVE3.SoundVelocity
{
    public class SoundVelocityConstantProvider : ISoundVelocityProvider, ESerializable
    {
        string _name;
        bool _active;
        EVector3D _position;
        double _constSoundVel_mps = 1500.0;

        public SoundVelocityConstantProvider()
        {
            // The default instance is nameless and inactive, so SoundVelocityModel skips it until
            // it is activated.
            Name     = string.Empty;
            Position = new EVector3D();
            Active   = false;
        }
        public SoundVelocityConstantProvider(EVector3D position, string sName, bool bActive)
        {
            Name     = sName;
            Position = new EVector3D(position);
            Active   = bActive;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Description
        {
            get { return "Constant Sound Velocity"; }
        }
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }
        public EVector3D Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public void AddProfile(List<EVector3DSoundVel> vSoundVelProfile)
        {
            // Only the first sample's velocity is kept and the rest of the list is ignored; an
            // empty list makes First throw InvalidOperationException.
            double sv = vSoundVelProfile.First().m_dSoundVelocity_mps;
            _constSoundVel_mps = sv;
        }
        public List<EVector3DSoundVel> GetProfile()
        {
            List<EVector3DSoundVel> vSoundVelProfile = new List<EVector3DSoundVel>();
            // Each call returns a new list with one sample at the provider's x and y and z 0,
            // carrying the constant.
            EVector3DSoundVel sv = new EVector3DSoundVel(Position.x, Position.y, 0.0, _constSoundVel_mps);
            vSoundVelProfile.Add(sv);
            return vSoundVelProfile;
        }

        public List<EVector2D> GetSvModel()
        {
            // The model is the single pair (0, velocity).
            return new List<EVector2D> { new EVector2D(0.0, _constSoundVel_mps) };
        }

        public SoundVelProfile GetSvProfile()
        {
            SoundVelProfile svProfile = new SoundVelProfile();
            svProfile.Add(0.0, _constSoundVel_mps);
            return svProfile;
        }

        public double ConstantVelocity
        {
            get {return _constSoundVel_mps;} 
            set { _constSoundVel_mps = value; }
        }

        /// <summary>
        /// Only Constant is supported, so SoundVelocityModel uses this provider for no other model
        /// type.
        /// </summary>
        public bool SupportModelType(SoundVelModel.ModelTypes modelType)
        {
            switch (modelType)
            {
                case SoundVelModel.ModelTypes.Constant:
                    return true;

                case SoundVelModel.ModelTypes.ActiveProfile:
                    return false;
            }

            return false;
        }
        public string GetTypeName()
        {
            return "SoundVelocityConstant";
        }
        public void Serialize(ESerializer ser)
        {
            // The first three keys match those of the profile provider; ConstantSoundVel holds the
            // velocity.
            ser.SerializeString(ref _name, "SVName", string.Empty);
            ser.SerializeBool(ref _active, "SVActive", true);
            ser.SerializeVector(ref _position, "SVPosition", new EVector3D());
            ser.SerializeDouble(ref _constSoundVel_mps, "ConstantSoundVel", 1500.0);
        }
        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
            throw new NotSupportedException();
        }
    }
}
