using System.Drawing;

namespace NaviModel.Workspace
{
    /// <summary>
    /// Every implementer must provide both a lookup key and a bitmap method.
    /// </summary>
    public interface IWorkspaceIcon
    {
        string IconName(); // This is a key that to look up the icon.
        Bitmap Icon(int size); // This is an optional actual bitmap.
    }
}
