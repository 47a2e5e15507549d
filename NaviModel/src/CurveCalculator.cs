/*
 * Base for selectable cable-curve generators. A subclass returns sample points for a given depth,
 * chute height, seabed slope and cable properties, names itself through GetTypeName, and supplies
 * its property-grid entries and serialization. ToString returns the type name, and adjustToChute
 * is shared for trimming the last point onto the chute height.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static SelroNor.dynamicGridContent;
using SelroNor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    internal abstract class CurveCalculator : IPropertyHost, Alvetro.Common.ESerializer.ESerializable
    {
        public abstract List<EVector2D> getCurve(double depth, double chuteHeight, double seafloorSlope_deg, CableProperties cp);
        public abstract string GetTypeName();
        public abstract void GetDynamicGrid(dynamicGridContent dgc);
        public abstract void Serialize(ESerializer ser);
        public override string ToString()
        {
            return GetTypeName();
        }
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }

        /// <summary>
        /// Moves the last point along segment a–b to where y equals -chuteHeight by linear
        /// interpolation. For example, a.y -4, b.y -6 and chute height 5 give factor 0.5, so the
        /// point lands halfway. A list of fewer than two points comes back empty.
        /// </summary>
        protected static List<EVector2D> adjustToChute(List<EVector2D> v, double chuteHeight)
        {
            if (v.Count < 2)
                return new List<EVector2D>();

            var y = -chuteHeight;
            var a = v[v.Count - 2];
            var b = v[v.Count - 1];
            var factor = (y - a.y) / (b.y - a.y);
            v[v.Count - 1] = a + (b - a) * factor;
            return v;
        }
    }




}
