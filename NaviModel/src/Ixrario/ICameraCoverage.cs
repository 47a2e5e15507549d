/*
 * Contract for a camera-coverage point set identified by a GUID. It answers bounding-box queries,
 * recolours the points it is given, refreshes its node cache, and can be focused or reset. It
 * extends PointSelectable, so selection works through that interface.
 */
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Database.ColorModes;
using System;
using System.Collections.Generic;

namespace NaviModel.Ixrario
{
    public interface ICameraCoverage : PointSelectable
    {
        bool AnyPointWithinGivenBoundingBox(EBoundingBox boundingBox);
        IEnumerable<CameraCoveragePoint> GetCameraCoveragePointsByBoundingBox(EBoundingBox boundingBox);
        void RefreshNodesCache();
        long UpdateCamCoverageColoring(IEnumerable<CameraCoveragePoint> records);
        void Focus();
        void ResetCameraCoverage();
        /// <summary>
        /// The colour mode is chosen by type argument alone, limited to PointcloudColorMode
        /// subclasses, so no instance is passed.
        /// </summary>
        void AssignColorMode<T>() where T : PointcloudColorMode;
        long GetAvailablePoints();
        EBoundingBox GetBoundingBox();
        bool PointsHaveBeenSelected();
        IEnumerable<EVector3D> GetCameraLinkingPoints();
        bool IsReady();
        Guid GUID { get; }
    }
}
