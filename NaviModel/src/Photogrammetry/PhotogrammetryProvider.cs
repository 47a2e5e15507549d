/*
 * Contract that creates processes and finds them again by name. CreateNewSFM takes a list of
 * SFMParameters, CreateNewDense takes an sfm_path and depth map settings, and SetLocalCache takes
 * a path.
 */
using System.Collections.Generic;
using PhotogrammetryUtils.NodeAliceVision;

namespace NaviModel.Photogrammetry
{
    public interface PhotogrammetryProvider
    {
        PhotogrammetryProcess CreateNewSFM(string name, List<SFMParameters> files);

        PhotogrammetryProcessDense CreateNewDense(string name, string sfm_path, DepthMapEstimationProp depthMapProp);

        PhotogrammetryProcess GetProcessSFM(string name);

        PhotogrammetryProcessDense GetProcessDense(string name);

        void SetLocalCache(string path);
    }
}
