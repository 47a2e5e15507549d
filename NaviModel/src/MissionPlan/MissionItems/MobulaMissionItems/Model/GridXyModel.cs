/*
 * Holds the lawn-mower line settings that polygon-mode XY paths use.
 */
namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;

public class GridXyModel
{
    public LawnMowerLineSettings LawnMowerLineSettings { get; set; } = new LawnMowerLineSettings();
}
