/*
 * Describes a sound-velocity cast at a position and UTC time. Its samples are keyed by depth in a
 * SortedList, so depths stay ascending and unique. Samples are added one depth at a time. Range
 * properties cover depth, sound velocity and each optional CTD quantity, and the Has flags tell
 * whether a quantity is present. Selection filters and linked block IDs are applied to the profile
 * itself, since those methods return nothing.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVProfiles
{
    public interface ISVProfile
    {
        string Name { get; }
        int Id { get; }

        EVector3D Position { get; }
        DateTime TimeStamp_utc { get; }

        SortedList<double, SVPSamplesAtDepth> SVProfileSamples { get; }

        void AddSVPSample(double depth_m, SVPSamplesAtDepth svpSamplesAtDepth);

        ISVModel GetModel(SVModelType modelType);

        void ApplySelectionFilter(ISVPSelectionFilter filter);

        double MinDepth_m { get; }
        double MaxDepth_m { get; }
        double MinSoundVelocity_mps { get; }
        double MaxSoundVelocity_mps { get; }


        bool HasPressureData { get; }
        double MinPressure { get; }
        double MaxPressure { get; }

        bool HasDensityData { get; }
        double MinDensity { get; }
        double MaxDensity { get; }
        bool HasSalinityData { get; }
        double MinSalinity { get; }
        double MaxSalinity { get; }
        bool HasConductivityData { get; }
        double MinConductivity { get; }
        double MaxConductivity { get; }
        bool HasTemperatureData { get; }
        double MinTemperature_celcius { get; }
        double MaxTemperature_celcius { get; }

        void UpdateLinkedIDs(List<int> idList);
        List<int> LinkedIDs { get; }
    }
}
