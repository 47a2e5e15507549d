/*
 * Ties a user-picked boundary selectable to a set of area properties, currently a turn radius, so
 * that one region of the model can carry its own radius. NMPropertyArea shows both in the dynamic
 * grid and serializes them. getPropertyArea turns the boundary's polyline collection into a
 * PropertyArea, whose prebuilt line tree answers point-in-polygon queries. getHash folds the
 * boundary shape and the radius into one value.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Utils;

namespace NaviModel
{
    class NMPropertyArea : ENMSelectable
    {
        NMReference<ENMSelectable> boundary = new NMReference<ENMSelectable>();
        AreaProperties props = new AreaProperties();
        public NMPropertyArea()
        {
            EModel.Name = "Property Area";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBoundary("Boundary", boundary);
            dgc.addClass(props);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeSerializable(props, "Properties");
            ser.SerializeReference(boundary, "Boundary");
        }

        public PropertyArea getPropertyArea()
        {
            // Null comes back when no boundary target is set or it yields no polygon;
            // PropertyAreaManager.Add then ignores the result.
            var polygon = boundary.Target?.getPolylineCollectionBoundary(1);
            if (polygon == null) return null;

            return new PropertyArea(polygon, props);
        }

        public override Color GetTextColor()
        {
            // Red text marks an area whose boundary is not set.
            if (boundary.Target == null) return Color.Red;
            
            return base.GetTextColor();
        }

        public int getHash()
        {
            var boundary = this.boundary.Target;
            // An unset boundary gives 0 whatever the radius is.
            if (boundary == null) return 0;

            return 0.xorWithHash(boundary.getPolylineCollectionHash()).xorWithHash(props.getHash());
        }
    }

    class AreaProperties : dynamicGridContent.IPropertyHost, ESerializable
    {
        /// <summary>
        /// Defaults to 10, the same default Serialize uses when the value is absent.
        /// </summary>
        public double radius_m = 10;

        public int getHash()
        {
            return radius_m.GetHashCode();
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addDoubleWithXYUnit("Turn radius", "radius_m", 1, "");
        }

        public string GetTypeName()
        {
            return "AreaProperties";
        }

        public void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref radius_m, "TurnRadius", 10);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
    }

    class PropertyArea
    {
        public Alvetro.Common.MGeometry.EPolygon2D.linetree polygon;
        public AreaProperties props;

        public PropertyArea(Alvetro.Common.MGeometry.EPolygon2D area, AreaProperties props)
        {
            // The tree is built once here, so every Contains call reuses it.
            polygon = area.buildTree();
            this.props = props;
        }

        public bool Contains(Alvetro.Common.MGeometry.EVector3D p)
        {
            return polygon.pointInside(p);
        }
    }
}
