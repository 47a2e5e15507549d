/*
 * Builds the active sound velocity model from a list of providers and hands out the matching
 * converter. Each change of providers or model type runs Update. Update clears the shared
 * SoundVelModel, collects the SvProfile of each active provider that supports the chosen type and
 * generates the model. Only if generation succeeds does it create a Constant or ActiveProfile
 * converter around the model; otherwise GetSvConverter returns null.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.RayTracing;
using Alvetro.Common.ESerializer;

namespace NaviModel.MOVE3.SoundVelocity
{
    public class SoundVelocityModel : ESerializable
    {
        SoundVelModel.ModelTypes          _soundVelocityModelType;
        List<ISoundVelocityProvider>      _soundVelProviderList;
        ISoundVelocityConverter           _soundVelocityConverter;
        SoundVelModel                     _soundVelModel;

        public SoundVelocityModel()
        {
            _soundVelProviderList = new List<ISoundVelocityProvider>();
            // This first run creates the SoundVelModel with no profiles, because the provider list
            // is still empty.
            Update();
        }

        public void AddAndUpdate(List<ISoundVelocityProvider> svProviderList)
        {
            // The caller's list itself isn't kept; its providers are copied into the owned list
            // before the rebuild.
            _soundVelProviderList?.Clear();
            _soundVelProviderList?.AddRange(svProviderList);

            Update();
        }

        public void Update()
        {
            UpdateSoundVelocityModel(_soundVelocityModelType);
        }

        public void Clear()
        {
            _soundVelProviderList?.Clear();
            _soundVelocityConverter = null;
            // Clear does not rebuild, so the converter stays null until Update runs again.
            _soundVelModel.Clear();
        }

        public SoundVelModel.ModelTypes SoundVelocityModelType
        {
            get { return _soundVelocityModelType; }

            set
            {
                _soundVelocityModelType = value;
                Update();
            }
        }
        private void UpdateSoundVelocityModel(SoundVelModel.ModelTypes soundVelocityModelType)
        {
            if (_soundVelModel == null)
                _soundVelModel = new SoundVelModel();
            else
            {
                // The same SoundVelModel instance is reused, and converters built earlier still
                // hold it, so clearing here also empties what they trace through.
                _soundVelModel.Clear();
                _soundVelocityConverter = null;
            }

            // Model types other than these two leave the model empty and the converter null.
            switch (soundVelocityModelType)
            {
                case SoundVelModel.ModelTypes.Constant:
                {
                    foreach (ISoundVelocityProvider svP in _soundVelProviderList)
                    {
                        if (svP.Active && svP.SupportModelType(soundVelocityModelType))
                            _soundVelModel.Add(svP.GetSvProfile());
                    }
                    if (_soundVelModel.GenerateSoundVelModel(SoundVelModel.ModelTypes.Constant))
                        _soundVelocityConverter = new SvConverterConstant(_soundVelModel); 
                    break;
                }

                case SoundVelModel.ModelTypes.ActiveProfile:
                {
                    foreach (ISoundVelocityProvider svP in _soundVelProviderList)
                    {
                        if (svP.Active && svP.SupportModelType(soundVelocityModelType))
                            _soundVelModel.Add(svP.GetSvProfile());
                    }
                    if (_soundVelModel.GenerateSoundVelModel(SoundVelModel.ModelTypes.ActiveProfile))
                        _soundVelocityConverter = new SvConverterActiveProfile(_soundVelModel); 
                    break;
                }
            }
        }
    
        public ISoundVelocityConverter GetSvConverter()
        {
            return _soundVelocityConverter; 
        }

        public void Serialize(ESerializer ser)
        {
            // Only the model type is stored. Loading sets the field directly without Update, so
            // the converter follows the loaded type only after Update or AddAndUpdate runs.
            ser.SerializeEnum<SoundVelModel.ModelTypes>(ref _soundVelocityModelType, "SoundVelocityModelType", SoundVelModel.ModelTypes.Constant);
        }

        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
            throw new NotSupportedException();
        }

        public string GetTypeName()
        {
            return "SoundVelocityModel";
        }
    }
}
