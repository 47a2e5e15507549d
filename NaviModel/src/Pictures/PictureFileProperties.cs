namespace NaviModel.Pictures
{
    /// <summary>The program's own edits of one picture: its privacy mask.</summary>
    public class PictureFileProperties
    {
        /// <summary>True once the privacy mask image has been made.</summary>
        public bool privacyMaskComplete;
        /// <summary>The privacy mask image, 4 bytes (BGRA) per pixel.</summary>
        public byte[] privacyMaskImageData;
        /// <summary>The privacy mask as a greyscale PNG file.</summary>
        public byte[] privacyMaskPNG;
    }
}
