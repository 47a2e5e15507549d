/*
 * Where a label is placed: top, center or bottom.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel.NaviCat
{
    public enum LabelPosition
    {
        Top,
        Center,
        Bottom
    }
}
