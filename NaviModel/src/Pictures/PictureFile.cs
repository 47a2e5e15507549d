/*
 * Holds one project picture; its name and content hash are read once at construction.
 */
namespace NaviModel.Pictures
{
    /// <summary>A picture of the project.</summary>
    public class PictureFile
    {
        public readonly PictureFileInfo fi;

        public PictureFile(string fullName)
        {
            fi = new PictureFileInfo(fullName);
        }
    }
}
