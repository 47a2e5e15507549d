/*
 * A profile model whose path is the straight segment between two referenced objects. Both
 * references can be edited in the property grid. They are stored after the base profile's fields,
 * under "Reference" and then "Direction". getProfilePath returns exactly two points, the start and
 * the end. It returns null while either reference has no target, and it never changes xmin or
 * xmax.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel
{
    /// <summary>A profile along the line from one waypoint (reference) through another (direction).</summary>
    public class WaypointProfile : EProfile
    {
        public NMReference<E3DLink> reference = new NMReference<E3DLink>();
        public NMReference<E3DLink> direction = new NMReference<E3DLink>();

        public WaypointProfile()
        {
            EModel.Name = "Waypoint Profile";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "WaypointProfile";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Reference waypoint", reference, "Start of the profile line.");
            dgc.addReference("Direction waypoint", direction, "The profile line runs towards this waypoint.");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(reference, "Reference");
            // Direction is stored after Reference under its own key, so the two are matched by
            // key.
            ser.SerializeReference(direction, "Direction");
        }

        /// <summary>From the reference waypoint to the direction waypoint; none while either is missing.</summary>
        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            E3DLink a = reference.Target, b = direction.Target;
            if (a == null || b == null)
                return null;
            // The path ends at the direction waypoint and goes no further. Both points are taken
            // in centimetres through GetPositionEND_cm.
            return new List<EVector3D>() { a.GetPositionEND_cm(), b.GetPositionEND_cm() };
        }
    }
}
