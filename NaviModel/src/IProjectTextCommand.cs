/*
 * Project property with an icon whose command takes a text argument.
 */
using System.Drawing;

namespace NaviModel
{
    public interface IProjectTextCommand : IProjectProperty
    {
        Bitmap Icon();
        void execute(string s);
    }
}
