/*
 * Contract for a source of heading, pitch and roll as doubles, which raises AttitudeDataUpdated
 * and reports as a DateTime when data last arrived.
 */
using System;

namespace NaviModel.Photogrammetry.AttitudeDataProvider
{
    public interface IAttitudeDataProvider
    {
        event EventHandler AttitudeDataUpdated;
        DateTime GetLatestDataReceived();
        double GetHeading();
        double GetPitch();
        double GetRoll();
    }
}
