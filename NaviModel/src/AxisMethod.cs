/*
 * Defines the pluggable x axis for the along-line graph. By default the axis is the along-line
 * distance from Geometry.calculateDal, labelled "DAL", with hash 0 and a plain unit formatter;
 * subclasses override any of these.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Common.ESerializer;
using System.Collections.Generic;
using static Alvetro.Utils.GraphPainter;

namespace NaviModel
{
    abstract class AxisMethod : dynamicGridContent.IPropertyHost, ESerializable
    {
        public abstract string GetTypeName();

        public virtual string getLabelX() { return "DAL"; }
        public virtual int getHash() { return 0; }

        public virtual List<double> getAxisValues(List<EVector3D> v)
        {
            return Geometry.calculateDal(v);
        }

        public virtual numberFormatter getNumberFormater()
        {
            return new XYUnitFormatter();
        }

        public virtual void GetDynamicGrid(dynamicGridContent dgc) { }
        public virtual void Serialize(ESerializer ser) { }

        /// <summary>
        /// Axis methods serialize only their own fields; list serialization is not supported and
        /// throws.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            throw new System.NotSupportedException();
        }
    }
}
