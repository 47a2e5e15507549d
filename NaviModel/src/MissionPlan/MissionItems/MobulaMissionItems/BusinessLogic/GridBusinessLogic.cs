/*
 * Builds the vertices of a regular polygon for the grid survey paths, each placed sideLength from
 * the centre at evenly spaced angles starting at the heading, all at the centre's Z.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using CaltaTec;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;

namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems.BusinessLogic;

public class GridBusinessLogic
{
    public static List<EVector3D> CreatePolygon(int numberOfSides, double sideLength,
        EVector3D center, double headingDegrees, bool reverse)
    {
        var points = new List<EVector3D>();
        var newHeading = headingDegrees * Math.PI / 180;

        for (int i = 0; i < numberOfSides; i++)
        {
            // With 4 sides and heading 90, the vertex angles are 90, 180, 270 and 360 degrees.
            var angle = (2 * Math.PI * i) / numberOfSides + newHeading;

            double x = center.X + sideLength * Math.Cos(angle);
            double y = center.Y + sideLength * Math.Sin(angle);
            double z = center.Z;

            points.Add(new EVector3D(x, y, z));
        }

        if (reverse)
        {
            points.Reverse();
        }

        return points;
    }
}
