/*
 * Builds two trencher profiles that cut through the vehicle's current position, one along its
 * heading and one across it. Each call to getProfilePath rebuilds the path from host.Target, so
 * the line follows the vehicle. Both return null while there is no target or no vehicle position.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.GDAL;
using Alvetro.GeneralObject;
using Alvetro.Common.Model;
using Alvetro.Common.PointCloud;
using Alvetro.Utils;

namespace NaviModel
{   
    class TrencherAlongProfile : TrencherProfile
    {
        public TrencherAlongProfile() { }

        public TrencherAlongProfile(TrenchingRoute r) : base(r) { EModel.Name = "Trencher Long Profile"; }

        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            var d = host.Target?.currentVehiclePosition();
            if (d == null)
                return null;
            var a = d.getPosition_cm();
            var hdg = new EVector3D(d.getHeadingVector());
            // The ends lie 1000 heading-vector lengths ahead of and behind the position. xmin and
            // xmax are left as passed in.
            return new List<EVector3D>() { a + hdg * -1000, a + hdg * 1000 };
        }
    }

    class TrencherCrossProfile : TrencherProfile
    {
        public TrencherCrossProfile() { }

        public TrencherCrossProfile(TrenchingRoute r) : base(r) { EModel.Name = "Trencher Cross Profile"; }

        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            var d= host.Target?.currentVehiclePosition();
            if (d == null)
                return null;
            var a = d.getPosition_cm();
            // The same path as the along profile, built on hatcw of the heading vector instead of
            // the heading itself.
            var hdg = new EVector3D(d.getHeadingVector().hatcw());
            return new List<EVector3D>() { a + hdg * -1000, a + hdg * 1000 };
        }
    }
}
