/*
 * Defines the contract for extracting 3D points from a wedge packet, given an interpolated
 * position in metres and a gyro heading.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using SelroNor;
using static NaviScanCommunication.NaviScanPackages;
using static SelroNor.dynamicGridContent;

//NaviModel
namespace NaviModel.NaviScan.Instruments
{
    public abstract class WedgePointExtractor : IPropertyHost
    {
        public abstract List<EVector3D> getWedgePoints(EVector3D interpolatedPos_m,
                                            double interpolatedGyro,
                                            WedgeInstrumentDataV2Full packet);

        /// <summary>
        /// Subclasses may override this to expose their own settings.
        /// </summary>
        public virtual void GetDynamicGrid(dynamicGridContent dgc)
        { }
    }
}
