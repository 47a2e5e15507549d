/*
 * Holds a model's placement as nine floats. ESerializer reads or writes them through Serialize,
 * and they are exposed both as float properties and, through ITransformation, as doubles, with
 * translation also given in metres. The Update methods change a single value in memory only;
 * nothing reaches the file until Serialize runs again.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;

namespace CaltaTec.Model3DStructure
{
    /// <summary>
    /// The user's placement of a whole model: rotation (degrees, about x, y, z), scale per axis and translation
    /// (cm); stored in the model's meta file under "Positioning".
    /// </summary>
    public class E3DModelTreeHandler : ESerializable, ITransformation
    {
        private float rotX_deg, rotY_deg, rotZ_deg;
        /// <summary>
        /// The initial values match the defaults that Serialize names: rotation 0, scale 1 and
        /// translation 0. A new handler therefore holds the identity placement.
        /// </summary>
        private float scaleX = 1, scaleY = 1, scaleZ = 1;
        private float transX_cm, transY_cm, transZ_cm;

        public float RotX_deg { get { return rotX_deg; } }
        public float RotY_deg { get { return rotY_deg; } }
        public float RotZ_deg { get { return rotZ_deg; } }
        public float ScaleX { get { return scaleX; } }
        public float ScaleY { get { return scaleY; } }
        public float ScaleZ { get { return scaleZ; } }
        public float TransX_cm { get { return transX_cm; } }
        public float TransY_cm { get { return transY_cm; } }
        public float TransZ_cm { get { return transZ_cm; } }

        double ITransformation.RotX_deg => rotX_deg;
        double ITransformation.RotY_deg => rotY_deg;
        double ITransformation.RotZ_deg => rotZ_deg;
        double ITransformation.ScaleX => scaleX;
        double ITransformation.ScaleY => scaleY;
        double ITransformation.ScaleZ => scaleZ;
        double ITransformation.TransX_cm => transX_cm;
        double ITransformation.TransY_cm => transY_cm;
        double ITransformation.TransZ_cm => transZ_cm;
        /// <summary>
        /// Converts centimetres to metres: 250 cm gives 2.5. The float is widened to double before
        /// the multiplication.
        /// </summary>
        double ITransformation.TransX_m => transX_cm * 0.01;
        double ITransformation.TransY_m => transY_cm * 0.01;
        double ITransformation.TransZ_m => transZ_cm * 0.01;

        public void UpdateRotX(float deg) { rotX_deg = deg; }
        public void UpdateScaleX(float s) { scaleX = s; }
        public void UpdateScaleY(float s) { scaleY = s; }
        public void UpdateScaleZ(float s) { scaleZ = s; }

        public void Serialize(ESerializer ser)
        {
            // The key names are what the file stores, so renaming one leaves values already
            // written under the old name unread.
            ser.SerializeFloat(ref rotX_deg, "RotX", 0);
            ser.SerializeFloat(ref rotY_deg, "RotY", 0);
            ser.SerializeFloat(ref rotZ_deg, "RotZ", 0);
            ser.SerializeFloat(ref scaleX, "ScaleX", 1);
            ser.SerializeFloat(ref scaleY, "ScaleY", 1);
            ser.SerializeFloat(ref scaleZ, "ScaleZ", 1);
            ser.SerializeFloat(ref transX_cm, "TransX", 0);
            ser.SerializeFloat(ref transY_cm, "TransY", 0);
            ser.SerializeFloat(ref transZ_cm, "TransZ", 0);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return null;
        }
    }
}
