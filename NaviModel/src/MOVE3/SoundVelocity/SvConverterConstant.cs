/*
 * Converter used for the Constant model type. Its body matches SvConverterActiveProfile, so the
 * constant behaviour comes from the SoundVelModel it wraps, which SoundVelocityModel generates for
 * the Constant type.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.RayTracing;

namespace NaviModel.MOVE3.SoundVelocity
{
    public class SvConverterConstant : ISoundVelocityConverter
    {
        SoundVelModel                       _soundVelModel;
        Ray                                 _ray;

        public SvConverterConstant(SoundVelModel soundVelModel)
        {
            // The model is held by reference, and SoundVelocityModel reuses and clears it on each
            // rebuild.
            _soundVelModel = soundVelModel;
        }

        // Derived from ISoundVelocityConverter:
        public List<EVector2D> GetSvModel()
        {
            return _soundVelModel?.GetSoundVelModel();
        }
        public SoundVelProfile GetSvProfile()
        {
            return _soundVelModel?.GetSoundVelProfile();
        }
        
        public Ray GetRay()
        {
            return _ray;
        }

        public double CalcRangeFromOwt(EVector3D fromPoint, EVector3D toPoint, double dOwt_s)
        {
            // A new RayTracing per call keeps conversions independent; only the resulting ray
            // outlives the call.
            RayTracing rayTracing = new RayTracing(_soundVelModel);
            double dRange_m = rayTracing.CalcRangeFromOwt(fromPoint, toPoint, dOwt_s);
            _ray = rayTracing.GetRay();
            return dRange_m;
        }
        
        public double CalcOwtFromRange(EVector3D fromPoint, EVector3D toPoint, double dRange_m)
        {
            RayTracing rayTracing = new RayTracing(_soundVelModel);
            double dRangeOwt_s = rayTracing.CalcOwtFromRange(fromPoint, toPoint, dRange_m);
            _ray = rayTracing.GetRay();
            return dRangeOwt_s;
        }
    }
}
