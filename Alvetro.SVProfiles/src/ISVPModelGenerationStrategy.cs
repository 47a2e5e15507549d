/*
 * Turns depth-sorted profile samples into a model of 2D vectors for one model type, also returning
 * the model's minimum and maximum values.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVProfiles
{
    public interface ISVPModelGenerationStrategy
    {
        SVModelType SVModelType { get; }

        List<EVector2D> GenerateSoundVelocityModelFromProfileMeasurements(SortedList<double, SVPSamplesAtDepth> profile,
            out double minModelValue, out double maxModelValue);
    }
}
