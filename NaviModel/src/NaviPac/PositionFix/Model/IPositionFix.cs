using System;

namespace NaviModel.NaviPac.PositionFix.Model
{
    public interface IPositionFix
    {
        //ReadOnly input data
        PositionalFixDataContainer Data { get; }

        //Read/write output data
        PositionFixResult Results { get; set; }

        //ReadOnly Id
        Guid id { get; }

        //ReadOnly StartTimestamp
        DateTime StartTimestamp { get; }
        /// <summary>
        /// Name of the vessel the fix was taken for.
        /// </summary>
        string VesselName { get; }

        /// <summary>
        /// SamplingIsComplete signals that sampling has finished.
        /// </summary>
        int SamplesTaken { get; }
        int SamplesRequested { get; }
        bool SamplingIsComplete { get; }

        //ReadOnly Calculated label
        string GetLabel { get; }
    }
}
