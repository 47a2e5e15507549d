/*
 * Builds a vertical survey path that starts below p0 by the model's height. Without a polygon,
 * legs zigzag along Y, with each step raising Z by the step width. The points are then rotated
 * about the lowered start by the heading. With a polygon, each edge is walked, including the
 * closing edge back to the first vertex. Each edge is then repeated NoOfLegs times upward, with
 * the direction reversed on every pass.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using CaltaTec;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;

namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems.BusinessLogic;

public class GridZBusinessLogic
{
    public static EPolyline3D GetPath(EVector3D p0, GridModel gModel, GridZModel model)
    {
        if (p0 == null)
        {
            return new EPolyline3D(1);
        }

        var points = new List<EVector3D>();

        // A lowered copy: the caller's p0 stays as it was, so each call starts from it again.
        p0 = new EVector3D(p0.x, p0.y, p0.z - model.Height * 100);

        if (!gModel.UsePolygon)
        {
            points.Add(p0);
            for (int i = 0; i < gModel.NoOfLegs; i++)
            {
                var direction = i % 2 == 0 ? 1 : -1;
                // With PortDirection false every leg is flipped, so leg 0 runs along -Y.
                direction = gModel.PortDirection ? direction : direction * -1;

                var newPoint = points.Last() + new EVector3D(0,
                    gModel.SurveyedLegLength * 100 * direction, 0);
                points.Add(newPoint);

                if (i != gModel.NoOfLegs - 1)
                {
                    // up down is always positive
                    newPoint = points.Last() + new EVector3D(0, 0,
                        gModel.StepWidth * 100 * 1);
                    points.Add(newPoint);
                }
            }

            for (int i = 1; i < points.Count; i++)
            {
                var p = points[i];
                points[i] = (p - p0).rotate(gModel.Heading_deg, new EVector3D(0, 0, 1)) + p0;
            }
        }
        else
        {
            var polygon =
                GridBusinessLogic.CreatePolygon(gModel.NoOfSides, gModel.SurveyedLegLength * 100,
                    p0, gModel.Heading_deg, gModel.PortDirection);

            // Covers the edges from vertex i to i+1, and the closing edge is added inside the last
            // iteration. With fewer than 2 vertices this loop never runs and no points are added.
            for (int i = 0; i < polygon.Count - 1; i++)
            {
                var start = polygon[i];
                var end = polygon[i + 1];
                points.Add(start);
                points.Add(end);

                for (int j = 0; j < gModel.NoOfLegs; j++)
                {
                    var newPoint = end + new EVector3D(0, 0,
                        gModel.StepWidth * 100 * 1);
                    points.Add(newPoint);

                    var newPoint2 = start + new EVector3D(0, 0,
                        gModel.StepWidth * 100 * 1);
                    points.Add(newPoint2);

                    // Both ends are raised by the step width and then swapped, so each pass runs
                    // the edge backwards. For edge A to B with two legs the points are A, B, B+s,
                    // A+s, A+2s, B+2s.
                    end = newPoint2;
                    start = newPoint;
                }

                // On the last edge, the edge from the final vertex back to vertex 0 is also
                // stacked the same way.
                if (i == polygon.Count - 2)
                {
                    start = polygon[i + 1];
                    end = polygon[0];

                    points.Add(start);
                    points.Add(end);

                    for (int j = 0; j < gModel.NoOfLegs; j++)
                    {
                        var newPoint = end + new EVector3D(0, 0,
                            gModel.StepWidth * 100 * 1);
                        points.Add(newPoint);

                        var newPoint2 = start + new EVector3D(0, 0,
                            gModel.StepWidth * 100 * 1);
                        points.Add(newPoint2);

                        end = newPoint2;
                        start = newPoint;
                    }
                }
            }
        }

        return new EPolyline3D(points, 0.01);
    }
}
