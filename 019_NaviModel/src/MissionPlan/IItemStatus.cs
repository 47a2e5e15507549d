using Alvetro.Common.ESerializer;
using NaviModel.WPF.ViewModels.ListItemViewModels;
using NaviModel.MissionPlan.ExportBehaviors;
using Alvetro.Utils;
using NaviModel.Util;
using SelroNor;
using static NaviModel.Util.Utilities;
using System.Windows;
using Alvetro.GDAL;
using Alvetro.GDAL.Raster;
using Alvetro.Common.MGeometry;
using SelroNor.MakePopup;
using SelroNor.AutoForm;
using SelroNor.IconMenu;
using Alvetro.Utils.Extensions;
using NaviModel.DrawingStructure;
using NaviModel.WPF.ViewModels;
using NaviModel.Events.EventHandlers;

namespace NaviModel.MissionPlan
{
    /// <summary>
    /// Shows an item's state and status in lists.
    /// </summary>
    public interface IItemStatus
    { 
        /// <summary>
        /// State and Status are read-only here and are set by the implementation.
        /// </summary>
        ItemStateType State { get; }
        ItemStatusType Status { get; }
    }
}
