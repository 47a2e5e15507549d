using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using NaviModel.WebService.Sync.Export;
using NaviModel.Events.EventHandlers;
using NaviModel.Common.WPF.Utils;
using Alvetro.Utils.EventHandler;
using SelroNor.FontPicker;

namespace NaviModel.NaviCat
{
    /// <summary>
    /// Where a label is drawn relative to its point.
    /// </summary>
    public enum LabelPosition
    {
        Top,
        Center,
        Bottom
    }
}
