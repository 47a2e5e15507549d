/*
 * Value-type set of point cloud display options (color mode, point size, shader attributes, a
 * memory release period in frames, octree drawing), plus a translation in centimetres, a rotation
 * in degrees and a scale for each axis.
 */
using System.Collections.Generic;

namespace NaviModel.Photogrammetry
{
    using Pointcloud.Database.ColorModes;

    public struct PointcloudSettings
    {
        public PointcloudColorMode ColorMode { get; set; }
        public int pointSize { get; set; }
        /// <summary>
        /// Copying the struct copies only this reference, so all copies share one attribute list.
        /// </summary>
        public List<string> ShaderAttributes{ get; set; }
        public int MemoryReleaseInFrames { get; set; }
        public bool DrawOctree { get; set; }

        public double TranslationX_cm { get; set; }
        public double TranslationY_cm { get; set; }
        public double TranslationZ_cm { get; set; }

        public float RotationX_deg { get; set; }
        public float RotationY_deg { get; set; }
        public float RotationZ_deg { get; set; }

        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public float ScaleZ { get; set; }
    }
}
