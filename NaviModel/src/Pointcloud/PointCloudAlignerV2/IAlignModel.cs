/*
 * Model for aligning a source point list with a target point list. Points are added, updated or
 * removed by index on either list, and PointCloudAligner returns an EMatrix transform. CalcError
 * gives a list of error values for a given matrix. Translation, rotation, scale and both centroids
 * are read-only, and ApplyScaling is the only settable property.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    public interface IAlignModel
    {
        EVector3D TranslationVector { get; }
        EMatrix RotationMatrix { get; }
        double Scale { get; }
        bool ApplyScaling { get; set; }
        eList<EVector3D> srcPC { get; }
        eList<EVector3D> targetPC { get; }
        EVector3D SrcCentroid { get; }
        EVector3D TgtCentroid { get; }
        void AddClouds(eList<EVector3D> src, eList<EVector3D> target);
        void UpdateSrc(eList<EVector3D> src);
        void AddSrcPoint(EVector3D point);
        void UpdateSrcPointAt(int index, EVector3D point);
        void RemoveSrcPoint(int index);
        void UpdateTarget(eList<EVector3D> target);
        void AddTargetPoint(EVector3D point);
        void UpdateTargetPointAt(int index, EVector3D point);
        void RemoveTargetPoint(int index);
        void ConvertPC();
        EMatrix PointCloudAligner();
        eList<double> CalcError(EMatrix tranformationMatrix);
    }
}
