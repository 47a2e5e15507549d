/*
 * Holds the height by which the Z path's start is lowered.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;

public class GridZModel
{
    public double Height { get; set; }    
}
