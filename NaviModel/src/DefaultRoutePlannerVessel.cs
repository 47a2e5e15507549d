/*
 * Simple vessel model for the route planner, made of a width and length in metres. The two values
 * are serialized with defaults, exposed in the property grid and drawn in OpenGL as a closed
 * five-point outline.
 */
using Alvetro.Common.ESerializer;
using static SelroNor.dynamicGridContent;
using OpenTK.Graphics.OpenGL;
using SelroNor;

namespace NaviModel
{
    internal class DefaultRoutePlannerVessel : RoutePlannerVessel
    {
        public double vessel_width_m = 32;
        public double vessel_length_m = 100;
        public DefaultRoutePlannerVessel() { }

        public override string GetTypeName()
        {

            return "Simple";
        }

        /// <summary>
        /// The stern edge sits on y = 0, centred on x = 0. The sides run to 80% of the length and
        /// meet at the bow point. With width 32 and length 100, the corners are at (±16, 80) and
        /// the bow at (0, 100).
        /// </summary>
        public override void draw()
        {
            var w = vessel_width_m * 0.5;
            GL.Begin(PrimitiveType.LineLoop);
            GL.Vertex3(-w, 0, 0);
            GL.Vertex3(-w, vessel_length_m * 0.8, 0);
            GL.Vertex3(0, vessel_length_m, 0);
            GL.Vertex3(w, vessel_length_m * 0.8, 0);
            GL.Vertex3(w, 0, 0);
            GL.End();
        }

        /// <summary>
        /// Base fields are written first; the defaults 32 and 100 match the field initializers.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref vessel_width_m, "VesselWidth", 32);
            ser.SerializeDouble(ref vessel_length_m, "VesselLength", 100);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The second argument of each call is the field's name as written in this class.
            dgc.addDoubleWithXYUnit("Width", "vessel_width_m");
            dgc.addDoubleWithXYUnit("Length", "vessel_length_m");
        }

      
    }
}
