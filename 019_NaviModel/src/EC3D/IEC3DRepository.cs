using NaviModel.DockableViews;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils.EventHandler;
using NaviModel.WebService.Sync.Export;
using NaviModel.Events.EventHandlers;

namespace NaviModel.EC3D
{
    /// <summary>
    /// Supplies the cleaning methods a user can choose from.
    /// </summary>
    public interface IEC3DRepository
    {
        /// <summary>
        /// Returns the list of cleaning methods available for selection.
        /// </summary>
        List<CleaningMethod> CleaningMethodChoices();
    }
}
