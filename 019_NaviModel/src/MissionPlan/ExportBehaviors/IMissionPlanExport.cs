using SelroNor.FalseTabTool;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils.Extensions;
using NaviModel.DrawingStructure.ImageProcessing;
using SelroNor.AutoControl;
using Alvetro.Utils;
using System.Windows;
using NaviModel.WebService.Sync.Export;
using NaviModel.WebService;
using Alvetro.Common.MGeometry;
using Alvetro.Utils.EventHandler;
using NaviModel.Util;
using SelroNor.Wizard;

namespace NaviModel.MissionPlan.ExportBehaviors
{
    /// <summary>
    /// An export that the user starts from a dialog.
    /// </summary>
    public interface IMissionPlanExport
    {
        /// <summary>
        /// File dialog filters for the formats this export offers.
        /// </summary>
        string[] GetFilters();
        void OnExport();
        /// <summary>
        /// Cancels an export that is running.
        /// </summary>
        void Abort();
    }
}
