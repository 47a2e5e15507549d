/*
 * Describes a sound-velocity model over depth: its value and depth ranges, its layers as 2D
 * vectors, and value lookup by depth.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVProfiles
{
    public interface ISVModel
    {
        SVModelType ModelType { get; }
        double MinValue { get; }
        double MaxValue { get; }

        double MinDepth_m { get; }
        double MaxDepth_m { get; }

       List<EVector2D> GetConstantModelLayers();

        double GetModelValueAtDepth(double depth_m);
    }
}
