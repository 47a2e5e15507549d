/*
 * Exposes a sound velocity model, profile and ray, and converts between an Owt value in seconds
 * and a range in metres along the path between two points.
 */
using NaviModel.MOVE3.Helper;
using System.Collections.Generic;
using static Alvetro.Utils.Extensions;
using NaviModel.DrawingStructure;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.RayTracing;

namespace NaviModel.MOVE3.SoundVelocity
{
    public interface ISoundVelocityConverter
    {
        List<EVector2D> GetSvModel();
        SoundVelProfile GetSvProfile();
        Ray GetRay();
        double CalcRangeFromOwt(EVector3D fromPoint, EVector3D toPoint, double dOwt_s);
        double CalcOwtFromRange(EVector3D fromPoint, EVector3D toPoint, double dRange_m);
    }
}
