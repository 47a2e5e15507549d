/*
 * A profile model whose path is the route of the data model's current KP provider. It also keeps a
 * reference to the object it was made from. GetDynamicGrid and Serialize add that reference to
 * what the base profile already shows and stores. getProfilePath never reads the reference or xmin
 * and xmax.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel
{
    /// <summary>A profile along the active runline, made from an object's context menu (reference: that object).</summary>
    public class RunlineProfile : EProfile
    {
        public NMReference<E3DLink> reference = new NMReference<E3DLink>();

        public RunlineProfile()
        {
            EModel.Name = "Runline Profile";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "RunlineProfile";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Object", reference, "The object the profile was made from.");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The reference is stored after the base profile's own fields, under the key
            // "Reference".
            ser.SerializeReference(reference, "Reference");
        }

        /// <summary>The active runline's route (cm); none while no runline is active.</summary>
        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            // With no KP provider there is no route, so the profile has no path.
            var runline = GetDataModel().GetKpProvider();
            if (runline == null)
                return null;
            // Only the route is used; the route's name is dropped.
            runline.GetFlyRoute(out List<EVector3D> route, out string name);
            return route;
        }
    }
}
