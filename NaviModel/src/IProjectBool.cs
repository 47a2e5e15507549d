/*
 * Project property shown as a toggle with an icon and a checked state.
 */
using System.Drawing;

namespace NaviModel
{
    public interface IProjectBool : IProjectProperty
    {
        bool isChecked();
        Bitmap Icon();
        void toggle();
    }
}
