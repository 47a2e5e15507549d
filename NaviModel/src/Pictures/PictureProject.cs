namespace NaviModel.Pictures
{
    /// <summary>Settings of the photo part of a project.</summary>
    public class PictureProject
    {
        /// <summary>Pictures larger than this (pixels on the longer side) are scaled down before use.</summary>
        public int maxPicRes = 2048;
        /// <summary>Only every stepify-th pixel of a row and column becomes a point.</summary>
        public int stepify = 4;
        /// <summary>Factor on the picture orientation, given to new point cloud settings.</summary>
        public double cameraOrientationFactor = 1;
    }
}
