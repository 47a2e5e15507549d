/*
 * Disposable contract for a navigation source. It raises NavDataUpdated, reports its status and
 * last receipt time, gives latitude, longitude, altitude and depth as doubles, and hands out an
 * IAttitudeDataProvider.
 */
using System;
using NaviModel.Photogrammetry.AttitudeDataProvider;

namespace NaviModel.Photogrammetry.NavDataProvider
{
    public interface INavDataProvider : IDisposable
    {
        event EventHandler NavDataUpdated;
        IAttitudeDataProvider AttitudeProvider();
        DateTime GetLatestDataReceived();
        NavDataStatus GetStatus();
        double GetLatitude();
        double GetLongitude();
        double GetAltitude();
        double GetDepth();
    }
}
