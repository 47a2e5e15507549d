using Alvetro.Common.MGeometry;
using NaviModel.Geofences;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace NaviModel
{
  /// <summary>
  /// Lawn mower pattern path planner.
  /// </summary>
	public class LawnMowerPatternPath : IMerlin
	{
    // IMerlin
    /// <summary>
    /// Gets the path for survey with the specified parameters.
    /// </summary>
    /// <param name="input">The Input.</param>
    /// <returns>A list of EVector3Ds.</returns>
    public List<EVector3D> getPathForSurvey(JsonRovMissionClasses.JSurvey input)
    {
      // The survey area is taken as easting/northing in metres, and its height is dropped.
      List<EVector2D> boundary_m = input.area.Select(k => new EVector2D(k.easting_m, k.northing_m)).ToList();

      // Zero turn radius with no arched corners gives sharp turns at the line ends.
      LawnMowerLineSettings settings = new LawnMowerLineSettings() { lineDistance = input.linespacing, direction_deg = input.surveydirection, turnRadius = 0, useArchedCorners = false };


      // Every no-go zone in the project is treated as a hole, whether or not it overlaps this
      // area.
      var exclusionZones = ExclusionZone.GetAllNoGoZonesInProject();

      List<List<EVector2D>> holes = new List<List<EVector2D>>();

      if (exclusionZones != null && exclusionZones.Any())
      {
        // Zone polygons are stored in centimetres and are scaled by 0.01 to metres to match the
        // boundary.
        holes = exclusionZones.Select(o => Geometry.scale(o.GetHostBoundaryPolygon_cm().getPoints(), 0.01)).ToList();
      }

      var path_2d = Geometry.MakeLawnMoverPattern(boundary_m, holes, settings);
      var path_m = Geometry.ConvertTo3D(path_2d, 0).ToList();

      return path_m;
    }
  }

}
