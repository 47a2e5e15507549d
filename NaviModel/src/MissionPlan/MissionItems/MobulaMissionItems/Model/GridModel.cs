/*
 * Holds the grid settings that the XY and Z path builders share: heading, leg and step sizes, leg
 * count, direction and polygon options.
 */
namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;

public class GridModel
{
    public double Heading_deg { get; set; }
    public double SurveyedLegLength { get; set; }
    public double StepWidth { get; set; }
    public int NoOfLegs { get; set; }
    public bool PortDirection { get; set; }
    public bool UsePolygon { get; set; }
    public int NoOfSides { get; set; }
}
