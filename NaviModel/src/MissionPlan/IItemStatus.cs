/*
 * Read-only view of an item's state and status. Implementers only expose them, since neither
 * property has a setter.
 */
using Alvetro.Common.ESerializer;
using NaviModel.MissionPlan.ExportBehaviors;
using Alvetro.Utils;
using SelroNor;
using System.Windows;
using Alvetro.GDAL;
using Alvetro.GDAL.Raster;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoForm;
using static Alvetro.Utils.Extensions;
using NaviModel.DrawingStructure;
using NaviModel.WPF.ViewModels;

namespace NaviModel.MissionPlan
{
    public interface IItemStatus
    { 
        ItemStateType State { get; }
        ItemStatusType Status { get; }
    }
}
