/*
 * Builds camera feed forms through the ICameraFeedFormFactory interface, handing each one the
 * ENMSelectable given at construction.
 */
using System.Windows.Forms;
using NaviModel.Photogrammetry.Interface;

namespace NaviModel.Photogrammetry.Interface
{
    public class CameraFeedFormFactory : ICameraFeedFormFactory
    {
        readonly ENMSelectable parent;

        public CameraFeedFormFactory(ENMSelectable parent)
        {
            this.parent = parent;
        }

        public ICameraFeedForm Create()
        {
            // Every call makes a new form, and all of them share the same parent instance.
            return new CameraFeedForm(parent);
        }
    }
}
