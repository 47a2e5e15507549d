/*
 * Sound velocity provider backed by a measured profile, taking part only in the ActiveProfile
 * model type. It keeps the raw list of position-and-velocity samples and a SoundVelProfile built
 * from them. AddProfile is the one place that rebuilds the SoundVelProfile, and Serialize calls it
 * after loading, so both paths leave the two forms matching.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.RayTracing;
using Alvetro.Common.ESerializer;
using static Alvetro.Common.MGeometry.RayTracing.SoundVelModel;
using NaviModel.MOVE3.Helper;

namespace NaviModel.MOVE3.SoundVelocity
{
    public class SoundVelocityProfileProvider : ISoundVelocityProvider, ESerializable
    {
        string                              _name;
        bool                                _active;
        EVector3D                           _position;
        SoundVelProfile                     _svProfile = new SoundVelProfile();
        List<EVector3DSoundVel>             _vSoundVelProfile = new List<EVector3DSoundVel>();

        public SoundVelocityProfileProvider()
        {
            _name     = string.Empty;
            _active   = false;
            _position = new EVector3D();
        }
        /// <summary>
        /// Position goes through its setter, which also passes it to the profile; the default
        /// constructor writes the field directly and never calls SetPosition.
        /// </summary>
        public SoundVelocityProfileProvider(EVector3D position, string sName, bool bActive)
        {
            Name     = sName;
            Position = new EVector3D(position);
            Active   = bActive;

            _svProfile.SetPosition(Position);
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Description
        {
            get { return "Sound Velocity Profile"; }
        }
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }
        public EVector3D Position
        {
            get { return _position; }
            set { _position = value;
                  // Keeps the profile's position in step with the provider's.
                  _svProfile.SetPosition(_position); }
        }

        public void AddProfile(List<EVector3DSoundVel> vSoundVelProfile)
        {
            // The caller's list itself is stored, not copied, so GetProfile returns it. Later
            // edits by the caller show up there but reach the SoundVelProfile only through another
            // AddProfile.
            _vSoundVelProfile = vSoundVelProfile; 

            _svProfile.Clear();

            foreach (var sv in vSoundVelProfile)
            {
                // Each sample becomes a (z, velocity) pair, and the model is generated only once
                // all samples are in.
                _svProfile.Add(sv.z, sv.m_dSoundVelocity_mps);
            }
            _svProfile.GenerateSoundVelocityModelFromProfileMeasurements();
        }
        public List<EVector3DSoundVel> GetProfile()
        {
            return _vSoundVelProfile;
        }

        public SoundVelProfile GetSvProfile()
        {
            return _svProfile;
        }

        public List<EVector2D> GetSvModel()
        {
            return _svProfile.GetSoundVelocityModel();
        }

        public double ConstantVelocity
        {
            get {
                    // Takes the arithmetic mean of all sample velocities, so 1480 and 1500 give
                    // 1490; with no samples it is 0/0, which is NaN.
                    int iCount = 0;
                    double dConstantVelocity = 0.0;
                    foreach (var sv in _vSoundVelProfile)
                    {
                        dConstantVelocity += sv.m_dSoundVelocity_mps;
                        iCount++;
                    }

                    return dConstantVelocity / iCount; 
                }
            // The value is derived from the samples, so assignment throws.
            set { throw new NotSupportedException(); }
        }

        public bool SupportModelType(SoundVelModel.ModelTypes modelType)
        {
            switch (modelType)
            {
                case SoundVelModel.ModelTypes.Constant:
                    return false;

                case SoundVelModel.ModelTypes.ActiveProfile:
                    return true;
            }

            return false;
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref _name, "SVName", string.Empty);
            ser.SerializeBool(ref _active, "SVActive", true);
            ser.SerializeVector(ref _position, "SVPosition", new EVector3D());
            ser.SerializeList<EVector3DSoundVel>(ref _vSoundVelProfile, "SVProfileList");
            // Only the raw list is stored, so after loading the SoundVelProfile is rebuilt from
            // it; saving changes nothing.
            if (ser.IsLoading())
                AddProfile(_vSoundVelProfile);
        }
        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
            throw new NotSupportedException();
        }
        public string GetTypeName()
        {
            return "SoundVelocityProfile";
        }
    }
}
