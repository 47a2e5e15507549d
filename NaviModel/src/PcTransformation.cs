/*
 * Holds a point cloud's transform as an IPCTransformation. Translation, rotation in degrees and
 * scale are copied from a model tree handler, the pivot is taken from the waypoint manipulation's
 * translation, and a point offset is stored alongside. The constructor fills all values and then
 * builds RotationScaleMatrix once from them.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;

#pragma warning disable CS0693
namespace NaviModel

#pragma warning restore CS0693
{
    class PcTransformation : IPCTransformation
    {
        public double TranslationX_cm { get; set; }
        public double TranslationY_cm { get; set; }
        public double TranslationZ_cm { get; set; }

        public float RotationX_deg { get; set; }
        public float RotationY_deg { get; set; }
        public float RotationZ_deg { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public float ScaleZ { get; set; }

        public Alvetro.Common.MGeometry.EVector3D Pivot_cm { get;  }

        public Alvetro.Common.MGeometry.EMatrix3D RotationScaleMatrix { get;  }

        public Alvetro.Common.MGeometry.EVector3D PointOffset_m { get; set; }

        public PcTransformation(CaltaTec.Model3DStructure.E3DModelTreeHandler treeHandler, NaviModel.Models3D.E3DModelUtilities.WaypointManipulation wpManip, EVector3D pointOffset_cm)
        {
            // Stored exactly as passed.
            PointOffset_m = pointOffset_cm;
            Pivot_cm = new EVector3D(wpManip.TransX_cm, wpManip.TransY_cm, wpManip.TransZ_cm);

            // Translations pass through float, so they keep only single precision even though the
            // properties are double.
            TranslationX_cm = (float)treeHandler.TransX_cm;
            TranslationY_cm = (float)treeHandler.TransY_cm;
            TranslationZ_cm = (float)treeHandler.TransZ_cm;
            RotationX_deg = (float)treeHandler.RotX_deg;
            RotationY_deg = (float)treeHandler.RotY_deg;
            RotationZ_deg = (float)treeHandler.RotZ_deg;
            ScaleX = (float)treeHandler.ScaleX;
            ScaleY = (float)treeHandler.ScaleY;
            ScaleZ = (float)treeHandler.ScaleZ;

            // Computed only here. Later changes to the rotation or scale properties do not update
            // it; GetRotationMatrix gives a fresh matrix.
            RotationScaleMatrix = GetRotationMatrix();
        }

        /// <summary>
        /// Multiplies diagonal entries 0, 4 and 8 of the identity by the three scales, then
        /// multiplies the rotation built from the Z, Y and X angles with that matrix.
        /// </summary>
        public EMatrix3D GetRotationMatrix()
        {
            EMatrix3D scaleMatrix = EMatrix3D.EYE();
            scaleMatrix.data[0] *= ScaleX;

            scaleMatrix.data[4] *= ScaleY;

            scaleMatrix.data[8] *= ScaleZ;

            var rotMatrix = new EMatrix3D(RotationZ_deg, RotationY_deg, RotationX_deg, 0);
            return rotMatrix * scaleMatrix;
        }
    }
}
