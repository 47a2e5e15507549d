/*
 * Abstract base for route-planner vessel types that appear in the property grid and the
 * serializer. Everything except the type name defaults to doing nothing, and ToString shows the
 * type name in lists.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    abstract class RoutePlannerVessel : SelroNor.dynamicGridContent.IPropertyHost, ESerializable
    {
        public abstract string GetTypeName();
        public virtual void draw()
        {           
        }

        public virtual void Serialize(ESerializer ser)
        {
        }

        public virtual void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
        }

        public override string ToString()
        {
            return GetTypeName();
        }

        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
            
        }
    }
}
