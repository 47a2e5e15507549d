/*
 * Project property shown as an icon button that runs an action.
 */
using System.Drawing;

namespace NaviModel
{
    public interface IProjectButton : IProjectProperty
    {
        Bitmap Icon();
        void execute();
    }
}
