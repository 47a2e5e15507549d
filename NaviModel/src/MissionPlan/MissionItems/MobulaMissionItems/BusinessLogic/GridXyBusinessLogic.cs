/*
 * Turns the grid settings into a horizontal survey path from p0. In polygon mode a polygon around
 * p0 is filled by the lawn-mower pattern, and the lines are lifted to 3D at p0's depth. Otherwise
 * legs zigzag along Y with steps along X, and the result is rotated about p0 by the heading.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using CaltaTec;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;

namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems.BusinessLogic;

public class GridXyBusinessLogic
{
    public static EPolyline3D GetPath(EVector3D p0, GridModel gModel, GridXyModel model,
        LawnMowerLineSettings lms)
    {
        if (p0 == null)
        {
            return new EPolyline3D(1);
        }

        var points = new List<EVector3D>();

        if (gModel.UsePolygon)
        {
            // Lengths are scaled by 100 to match p0, while p0.z is scaled by 0.01, the inverse
            // factor, for the 2D-to-3D conversion.
            var polygon =
                GridBusinessLogic.CreatePolygon(gModel.NoOfSides, gModel.SurveyedLegLength * 100, p0,
                    gModel.Heading_deg, gModel.PortDirection);
            foreach (List<EVector2D> line in LawnMowerLineSettings.GetLawnMowerPattern(lms, polygon))
            {
                points.AddRange(Geometry.ConvertTo3D(line, p0.z * 0.01));
            }

            return new EPolyline3D(points, 1);
        }
        else
        {
            points = new List<EVector3D>()
            {
                p0,
            };

            for (int i = 0; i < gModel.NoOfLegs; i++)
            {
                // Legs alternate between +Y and -Y. For example, 3 legs of 15 give +1500, step,
                // -1500, step, +1500.
                var direction = i % 2 == 0 ? 1 : -1;
                var newPoint = points.Last() + new EVector3D(0,
                    gModel.SurveyedLegLength * 100 * direction, 0);
                points.Add(newPoint);

                // No step follows the last leg, so 3 legs give 1 + 3 + 2 = 6 points.
                if (i != gModel.NoOfLegs - 1)
                {
                    var direction2 = gModel.PortDirection ? 1 : -1;
                    newPoint = points.Last() + new EVector3D(
                        gModel.StepWidth * 100 * direction2, 0, 0);
                    points.Add(newPoint);
                }
            }

            // Starts at 1 because p0 is the rotation pivot.
            for (int i = 1; i < points.Count; i++)
            {
                var p = points[i];
                points[i] = (p - p0).rotate(gModel.Heading_deg, new EVector3D(0, 0, 1)) + p0;
            }

            return new EPolyline3D(points, 0.01);
        }
    }
}
