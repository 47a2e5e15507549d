/*
 * Mission plan exporter that supplies filter strings, runs the export and can abort it.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using static Alvetro.Utils.Extensions;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using System.Windows;
using Alvetro.Common.MGeometry;

namespace NaviModel.MissionPlan.ExportBehaviors
{
    public interface IMissionPlanExport
    {
        string[] GetFilters();
        void OnExport();
        void Abort();
    }
}
