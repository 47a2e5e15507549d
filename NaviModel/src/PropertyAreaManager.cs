/*
 * Answers the turn radius at a point: the first added PropertyArea that contains the point wins,
 * otherwise the global radius given at construction is used.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.Geometry;
using System;
using System.Collections.Generic;

namespace NaviModel
{
    class PropertyAreaManager : ITurnRadiusProvider
    {
        public List<PropertyArea> v = new List<PropertyArea>();
        AreaProperties global = new AreaProperties();

        public PropertyAreaManager(double radius_m)
        {
            global.radius_m = radius_m;
        }

        public double getTurnRadiusAt(EVector3D p)
        {
            foreach (PropertyArea pa in v)
            {
                // The point is scaled by 0.01 for the area test and the radius by 100 on return,
                // so a radius_m of 10 comes back as 1000 in the query point's units.
                if (pa.Contains(p*0.01))
                {
                    return pa.props.radius_m * 100;
                }
            }
            return global.radius_m * 100;
        }

        public bool lockz(EVector3D p)
        {
            return false;
        }

        internal void Add(PropertyArea pa)
        {
            if (pa == null) return;
            v.Add(pa);
        }
    }
}
