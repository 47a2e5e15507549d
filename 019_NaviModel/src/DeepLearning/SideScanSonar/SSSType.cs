using Alvetro.Common.ESerializer;
using static SelroNor.AutoControl;
using SelroNor;
using static Alvetro.Utils.Extensions;
using static NaviModel.Events.EventHandlers.ExportEventDefinition;
using Alvetro.Common.MGeometry;
using NaviModel.GPRHazard.Export;
using Alvetro.DBIO.Filtering.FilterUtils;
using NaviModel.GPRHazard.Utils;
using Alvetro.SVProfiles;
using static Alvetro.AlvetroLock;
using Alvetro.DBIO;
using NaviModel.DTM.ExtraAttributes;
using NaviModel.Util;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.RecordLayer;

namespace NaviModel.DeepLearning.SideScanSonar
{
    /// <summary>
    /// Side scan sonar classification results; the explicit values start at 1.
    /// </summary>
    public enum SSSType
    {
        Target = 1,
        Natural = 2,
        Unknown = 3,
        /// <summary>
        /// Given to objects whose type cannot be classified.
        /// </summary>
        TypeNotSupported = 4
    }
}
