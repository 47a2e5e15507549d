using Alvetro.Common.MGeometry;
using System.Linq;
namespace Alvetro.Common.PointCloud
{
    /// <summary>
    /// Translation and pivot are in centimetres, the point offset is in metres, and the rotation
    /// and scale are held together in RotationScaleMatrix.
    /// </summary>
    public interface IPCTransformation
    {
        /// <summary>
        /// In cm
        /// </summary>
        double TranslationX_cm { get; set; }
        /// <summary>
        /// In cm
        /// </summary>
        double TranslationY_cm { get; set; }
        /// <summary>
        /// In cm
        /// </summary>
        double TranslationZ_cm { get; set; }
        /// <summary>
        /// Angles are in degrees. The loader only uses RotationScaleMatrix, so these values affect
        /// points only through that matrix.
        /// </summary>
        float RotationX_deg { get; set; }
        float RotationY_deg { get; set; }
        float RotationZ_deg { get; set; }
        /// <summary>
        /// Acts upon the pivot not the scene as a whole
        /// </summary>
        float ScaleX { get; set; }
        /// <summary>
        /// Acts upon the pivot not the scene as a whole
        /// </summary>
        float ScaleY { get; set; }
        /// <summary>
        /// Acts upon the pivot not the scene as a whole
        /// </summary>
        float ScaleZ { get; set; }
        /// <summary>
        /// From navigation matrix, pivot translation removed since that is done by translationXYZ
        /// in cm
        /// </summary>
        EVector3D Pivot_cm { get; }
        /// <summary>
        /// RS = combined of Rotation and Scale. The translation is missing in the Matrix
        /// Since translation is basically identical to the pivot movement
        /// </summary>
        EMatrix3D RotationScaleMatrix { get; }

        /// <summary>
        /// When loading stuff from scans in memory, they tend to stay in their respective world coordinates
        /// and not in the origin of the loaded data. This will allow you to add that offset transformation.
        /// This offset should only ever be changed once upon loading data.
        /// In meters
        /// </summary>
        EVector3D PointOffset_m { get; set; }
    }
}
